/*
 * Picks an offer by ranking offers by their document's Rate, highest first, with ties broken by
 * lower price, and then returns the first one with a positive price. Sorting reorders the caller's
 * list in place. There are no settings, so serialization is empty and initialization always
 * succeeds.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    [ConfigDescription("Выбор минимальной цены предложения с учетом рейтинга")]
    public class SelfOfferSelectedRatedMinOfferComponent : GingerComponentBase, ISelfOfferPriceRule
    {
        /// <summary>
        /// Multiplying by -1 reverses the rate order. Rates 5 and 3 put the rate-5 offer first
        /// whatever its price, and equal rates fall back to ascending price.
        /// </summary>
        private int compareOfferRows(IOfferRow r1, IOfferRow r2)
        {
            if (r1.Document.Rate.Equals(r2.Document.Rate))
            {
                return r1.Price.CompareTo(r2.Price);
            }
            return r1.Document.Rate.CompareTo(r2.Document.Rate) * -1;
        }

        public bool UseSalePrice { get { return false; } }

        public void FromSerializeString(string value)
        {
        }

        public bool SelectPrice(SelfOfferRowList ownerList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            // An empty list skips the loop and returns false with price 0.
            availableOffers.Sort(compareOfferRows);
            for (int i = 0; i < availableOffers.Count; i++)
            {
                // Zero or negative prices are skipped. A rate-5 offer priced 0 gives way to the
                // next offer in order, such as a rate-3 offer priced 10.
                if (availableOffers[i].Price > 0)
                {
                    price = availableOffers[i].Price;
                    selectedOffer = availableOffers[i];
                    return true;
                }
            }
            return false;
        }

        public string ToSeraializeString()
        {
            return String.Empty;
        }

        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }

}
