/*
 * Component form of the minimum-calculated-sale-price rule. Offers are ordered by SalePrice when
 * it is nonzero, otherwise by AverageList's estimate from Price, and the cheapest offer's Price is
 * returned.
 */
using System;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{        
    public class SelfPriceSelectMinCalculatedSalePriceComponent : GingerComponentBase, ISelfOfferPriceRule
    {
        /// <summary>
        /// Assigned in SelectPrice before sorting, because compareOfferRows reads AverageList
        /// through it.
        /// </summary>
        SelfOfferRowList _ownerList;

        private decimal GetSalePrice(IOfferRow row)
        {
            if (row.SalePrice != decimal.Zero)
                return row.SalePrice;
            else
                return _ownerList.AverageList.Calculate(row.Price);
        }

        private int compareOfferRows(IOfferRow r1, IOfferRow r2)
        {
            return GetSalePrice(r1).CompareTo(GetSalePrice(r2));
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
        /// Reorders the caller's list in place; alteredRule is not consulted, and an empty list
        /// gives false, price 0 and a null offer.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList ownerList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            _ownerList = ownerList;
            if (availableOffers.Count == 0)
                return false;
            availableOffers.Sort(new Comparison<IOfferRow>(compareOfferRows));
            // The returned price is the purchase Price, even though the sort was by sale price.
            price = availableOffers[0].Price;
            selectedOffer = availableOffers[0];
            return true;
        }

        public string ToSeraializeString()
        {
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Returns true because nothing needs loading before use.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
