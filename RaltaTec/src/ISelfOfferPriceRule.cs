/*
 * Price rule that can be saved to and loaded from a string. It picks a price and an offer from the
 * available offers, optionally through alteredRule, and has a flag for using the sale price.
 */
using GingerCore;

namespace RaltaTec
{
    public interface ISelfOfferPriceRule : IPriceRule
    {
        string ToSeraializeString();
        void FromSerializeString(string value);
        bool SelectPrice(SelfOfferRowList ownerList, System.Collections.Generic.List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null);
        bool UseSalePrice { get; }
    }
}
