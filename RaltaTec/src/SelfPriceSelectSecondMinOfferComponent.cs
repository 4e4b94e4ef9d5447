/*
 * Price rule that sorts offers in place with OfferServiceBase.SortOfferRowsByPrice and takes the
 * second row, or the only row when there is just one. UseSalePrice is false because the rule works
 * on Price alone. SelectPrice is virtual so that a derived rule can replace it.
 */
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDescription("Выбор второй цены предложений")]
    public class SelfPriceSelectSecondMinOfferComponent : GingerComponentBase, ISelfOfferPriceRule
    {
        #region IPriceRule Members

        public bool UseSalePrice
        {
            get { return false; }
        }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// An empty list returns false with price 0 and a null offer; alteredRule is not used.
        /// </summary>
        public virtual bool SelectPrice(SelfOfferRowList ownerList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0)
                return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
            // A single offer has no second place, so that offer is used instead.
            if (availableOffers.Count == 1)
            {
                price = availableOffers[0].Price;
                selectedOffer = availableOffers[0];
            }
            else
            {

                price = availableOffers[1].Price;
                selectedOffer = availableOffers[1];
            }
            return true;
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
