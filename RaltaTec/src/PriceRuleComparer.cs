/*
 * Holds price-selection rules that pick a price from candidate offers after ordering them with
 * OfferServiceBase.SortOfferRowsByPrice. Each rule takes the first, second or last element, or
 * averages all prices. With no offers, each returns false, price 0 and a null offer. None has
 * settings, so serialization gives an empty string and FromSerializeString ignores its input.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    #region Min
    [ConfigDescriptionAttribute("Правило минимальной цены")]
    public class SelfOfferSelectMinOffer : ISelfOfferPriceRule
    {
        public bool UseSalePrice { get { return false; } }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// Takes the first offer after the shared sort. A null list throws when Count is read.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList senderList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0) return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
            price = availableOffers[0].Price;
            selectedOffer = availableOffers[0];
            return true;
        }

        public string ToSeraializeString()
        {
            return String.Empty;
        }
    }
    #endregion

    #region Second
    [ConfigDescriptionAttribute("Правило второй цены")]
    public class SelfOfferSelectSecondOffer : ISelfOfferPriceRule
    {
        public bool UseSalePrice { get { return false; } }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// Takes the second offer after sorting, or the first when only one is present.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList senderList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0) return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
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
            return String.Empty;
        }
    }
    #endregion

    #region Middle
    [ConfigDescriptionAttribute("Правило средней цены")]
    public class SelfOfferSelectMiddleOffer : ISelfOfferPriceRule
    {
        public bool UseSalePrice { get { return false; } }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// Returns the arithmetic mean of all prices, so the sort does not change the result. For
        /// 100, 200 and 600 the price is 300. With two or more offers, selectedOffer stays null
        /// even though true is returned.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList senderList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0) return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
            if (availableOffers.Count == 1)
            {
                price = availableOffers[0].Price;
                selectedOffer = availableOffers[0];
            }
            else
            {
                decimal s;
                s = 0;
                decimal d;
                d = 0;
                foreach (IOfferRow row in availableOffers)
                {
                    s += row.Price;
                    d++;
                }
                // d counts the offers and is at least 2 here, so the division is defined.
                price = s / d;
            }
            return true;
        }

        public string ToSeraializeString()
        {
            return String.Empty;
        }
    }
    #endregion

    #region Max
    [ConfigDescriptionAttribute("Правило максимальной цены")]
    public class SelfOfferSelectMaxOffer : ISelfOfferPriceRule
    {
        public bool UseSalePrice { get { return false; } }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// Takes the last offer after sorting.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList senderList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0) return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
            price = availableOffers[availableOffers.Count-1].Price;
            selectedOffer = availableOffers[availableOffers.Count - 1];
            return true;
        }

        public string ToSeraializeString()
        {
            return String.Empty;
        }
    }
    #endregion

    #region Component
    [ConfigDescriptionAttribute("Выбор минимальной цены предложения")]
    public class SelfOfferSelectMinOfferComponent : GingerComponentBase, ISelfOfferPriceRule
    {
        public bool UseSalePrice { get { return false; } }

        public void FromSerializeString(string value)
        {
        }

        /// <summary>
        /// Same selection as SelfOfferSelectMinOffer, in component form.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList senderList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0) return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
            price = availableOffers[0].Price;
            selectedOffer = availableOffers[0];
            return true;
        }

        public string ToSeraializeString()
        {
            return String.Empty;
        }

        /// <summary>
        /// There are no instance properties to prepare, so initialization always reports success.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
    #endregion
}
