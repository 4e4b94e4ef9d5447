/*
 * Contract that returns a decimal order quantity for a given offer row.
 */
namespace RaltaTec
{
    public interface IOfferOrderAloneCollection
    {
        decimal GetOrderQuantity(IOfferRow row);
    }
}
