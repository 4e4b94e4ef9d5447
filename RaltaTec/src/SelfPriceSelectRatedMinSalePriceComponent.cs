/*
 * Price rule that prefers offers from better-rated documents. Offers are sorted by their
 * document's Rate descending, and by SalePrice ascending within equal rates. The first offer with
 * a positive SalePrice is chosen, and its SalePrice is returned rather than its Price.
 */
using System;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDescription("Выбор минимальной продажной цены по рейтигу предложения")]
    public class SelfPriceSelectRatedMinSalePriceComponent : GingerComponentBase, ISelfOfferPriceRule
    {

        /// <summary>
        /// Negating CompareTo turns the rate comparison into descending order, while ties on rate
        /// fall back to ascending SalePrice.
        /// </summary>
        private int compareOfferRows(IOfferRow r1, IOfferRow r2)
        {
            if (r1.Document.Rate.Equals(r2.Document.Rate))
                return r1.SalePrice.CompareTo(r2.SalePrice);
            else
                return (r1.Document.Rate.CompareTo(r2.Document.Rate) * -1);
        }
        #region IPriceRule Members

        public bool UseSalePrice
        {
            get { return true; }
        }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// Reorders the caller's list and ignores alteredRule. An empty list, or one where no
        /// SalePrice is positive, returns false. For example, offers rated 5/sale 0, 5/sale 120 and
        /// 3/sale 90 yield 120, because rating outranks the lower price.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList ownerList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            availableOffers.Sort(new Comparison<IOfferRow>(compareOfferRows));
            for (int i = 0; i < availableOffers.Count; i++)
            {
                if (availableOffers[i].SalePrice > decimal.Zero)
                {
                    price = availableOffers[i].SalePrice;
                    selectedOffer = availableOffers[i];
                    return true;
                }
            }
            return false;
        }

        public string ToSeraializeString()
        {
            return string.Empty;
        }

        #endregion

        protected override bool InitInstanceProperties()
        {            
            return true;
        }
    }
}
