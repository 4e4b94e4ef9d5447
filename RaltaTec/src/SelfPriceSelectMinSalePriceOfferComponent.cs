/*
 * Component form of the positive-sale-price rule. Rows with SalePrice above zero are copied and
 * sorted, and the first one's Price and row are returned. If none qualify, alteredRule receives
 * the whole original list, or the result is false when no alteredRule is given.
 */
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDescription("Выбор минимальной продажной цены не равной 0")]
    public class SelfPriceSelectMinSalePriceOfferComponent : GingerComponentBase, ISelfOfferPriceRule
    {
        public bool UseSalePrice
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true because the rule has no settings to load.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;
        }

        public void FromSerializeString(string value)
        {
        }

        public string ToSeraializeString()
        {
            return string.Empty;
        }

        public bool SelectPrice(SelfOfferRowList senderList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0)
                return false;
            // The filtered copy is what gets sorted, so availableOffers keeps its order for the
            // alteredRule fallback and for the caller.
            List<IOfferRow> lst = new List<IOfferRow>();
            foreach (IOfferRow row in availableOffers)
            {
                if (row.SalePrice > decimal.Zero)
                    lst.Add(row);
            }
            if (lst.Count == 0)
            {
                if (alteredRule != null)
                    return alteredRule.SelectPrice(senderList, availableOffers, out price, out selectedOffer);
                else
                    return false;
            }
            OfferServiceBase.SortOfferRowsBySalePrice(lst);
            // The price comes from Price, even though selection was by SalePrice.
            price = lst[0].Price;
            selectedOffer = lst[0];
            return true;
        }
    }
}
