/*
 * Price adjustment that can be saved to and loaded from a string; it carries a discount and gives
 * virtual and real prices for each row.
 */
namespace RaltaTec
{
    public interface ISelfOfferPostFixPrice
    {
        string ToSerializeString();

        void FromSerializeString(string value);

        decimal Discount { get; }

        decimal GetVirtualPrice(SelfOfferRow row);

        decimal GetRealPrice(SelfOfferRow row);
    }
}
