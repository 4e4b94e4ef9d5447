/*
 * Request line holding an offer row ID with the requested quantity and price.
 */
namespace RaltaTec
{
    public interface IRequestData
    {
        int OfferRowID { get; }
        decimal RequestQuant { get; }
        decimal RequestPrice { get; }
    }
}
