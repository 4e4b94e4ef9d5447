/*
 * Read-only product offer with an untyped ID, a name and a decimal price.
 */
namespace RaltaTec
{
    public interface IProductOffer
    {
        object ProductOfferID { get; }
        string ProductOfferName { get; }
        decimal ProductOfferPrice { get; }
    }
}
