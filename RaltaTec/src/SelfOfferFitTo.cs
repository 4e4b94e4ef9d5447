/*
 * Price rule that picks one offer from a list sorted by OfferServiceBase.SortOfferRowsByPrice and
 * can adjust its price. ToSeraializeString stores the four PropertySerializable settings as XML,
 * and FromSerializeString reads them back. SelectPrice uses these settings to choose the offer and
 * compute the price.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Xml;

namespace RaltaTec
{
    public class SelfOfferFitTo : ISelfOfferPriceRule
    {
        [PropertySerializable()]
        public bool FitTo { get; set; }

        [PropertySerializable()]
        public int FitPriceIndex { get; set; } = 1;

        [PropertySerializable()]
        public decimal FitPriceKoef { get; set; } = 1;

        [PropertySerializable()]
        public decimal FitPriceDiscount { get; set; }

        public bool UseSalePrice { get { return false; } }

        public string ToSeraializeString()
        {
            XmlDocument doc = new XmlDocument();
            // The root element is named after the runtime type, and FillXMLNodeChildProperties
            // fills it from the properties marked PropertySerializable.
            XmlElement typeNode = doc.CreateElement(this.GetType().Name);
            doc.AppendChild(typeNode);
            typeNode.FillXMLNodeChildProperties(this, typeof(PropertySerializableAttribute));
            return doc.OuterXml;
        }

        public void FromSerializeString(string value)
        {
            // Empty or malformed input leaves the current settings unchanged.
            if (String.IsNullOrWhiteSpace(value)) return;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(value);
            }
            catch
            {
                return;
            }
            this.SetPropertiesFromXML(doc, typeof(PropertySerializableAttribute));
        }

        /// <summary>
        /// With FitTo off, the first offer after the sort is taken at its own price. With FitTo on,
        /// FitPriceIndex counts from 1: index 3 over five offers picks the third, and over two
        /// offers picks the last. A price of 100 with koef 1.1 and discount 5 becomes 100*1.1-5 =
        /// 105, and a koef or discount of zero or less is ignored. An empty offer list returns
        /// false, with price 0 and no offer.
        /// </summary>
        public bool SelectPrice(SelfOfferRowList ownerList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            int findex = FitPriceIndex - 1;
            if (!FitTo) findex = 0;
            if (findex < 0) findex = 0;
            if (availableOffers.Count == 0) return false;
            OfferServiceBase.SortOfferRowsByPrice(availableOffers);
            if (availableOffers.Count <= findex)
            {
                selectedOffer = availableOffers[availableOffers.Count - 1];
            }
            else
            {
                selectedOffer = availableOffers[findex];
            }
            price = selectedOffer.Price;
            if (FitPriceKoef > 0 && FitTo)
            {
                price *= FitPriceKoef;
            }
            if (FitPriceDiscount > 0 && FitTo)
            {
                price -= FitPriceDiscount;
            }
            return true;
        }
    }
}
