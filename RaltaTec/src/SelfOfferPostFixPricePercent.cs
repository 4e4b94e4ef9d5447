/*
 * Derives two prices from a row's Price. The raw real price is Price less Discount percent. The
 * virtual price grosses that raw price up so that taking DiscountVirtual percent off it gives back
 * the raw price. The real price is the virtual price less DiscountVirtual percent. Both results go
 * through RounderPrice with VirtualRoundLimit, and serialization does nothing.
 */
using System;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    public class SelfOfferPostFixPricePercent : ISelfOfferPostFixPrice
    {

        private decimal GetRealPriceRaw(SelfOfferRow row)
        {            
            return row.Price * (100 - Discount) / 100; 
        }

        #region ISelfOfferPostFixPrice Members

        public int VirtualRoundLimit { get; set; }

        public decimal Discount { get; set; }

        public decimal DiscountVirtual { get; set; }

        public void FromSerializeString(string value)
        {            
        }

        public decimal GetRealPrice(SelfOfferRow row)
        {
            return RounderPrice.Round(GetVirtualPrice(row) * (100 - DiscountVirtual) / 100, VirtualRoundLimit, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// For example, Price 1000, Discount 10, DiscountVirtual 25 and limit 0 give a raw 900, a
        /// virtual 900 × 100 / 75 = 1200, and a real price of 900.
        /// </summary>
        public decimal GetVirtualPrice(SelfOfferRow row)
        {            
            return RounderPrice.Round(GetRealPriceRaw(row) * 100 / (100 - DiscountVirtual), VirtualRoundLimit, MidpointRounding.AwayFromZero);

        }

        public string ToSerializeString()
        {
            return string.Empty;
        }
        #endregion
    }
}
