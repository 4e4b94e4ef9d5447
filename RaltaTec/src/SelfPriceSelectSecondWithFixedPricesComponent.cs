/*
 * Extends the second-price rule with per-product fixed prices loaded when the component
 * initializes. After the second row in price order is chosen, the price is replaced by the fixed
 * price of the first row whose product has one. The selected offer stays the second-price row,
 * even when the price comes from the fixed list.
 */
using System.Data;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDescription("Выбор второй цены с учетом фикс цен")]
    public class SelfPriceSelectSecondWithFixedPricesComponent : SelfPriceSelectSecondMinOfferComponent
    {
        /// <summary>
        /// Maps ProductID to its fixed price; it is emptied and refilled on each LoadFixedList
        /// call.
        /// </summary>
        Dictionary<int, decimal> _fixedDict = new Dictionary<int, decimal>();

        [Configurable(typeof(ConfigCommand))]
        public int SelectFixPriceCommandID { get; set; }

        [Configurable]
        [PropertyDefaultValue("ProductID")]
        public string FieldProductID { get; set; }

        [Configurable]
        [PropertyDefaultValue("Price")]
        public string FieldFixedPrice { get; set; }


        /// <summary>
        /// Returns false when the reader cannot be obtained, which makes InitInstanceProperties
        /// fail. A ProductID repeated in the results makes Dictionary.Add throw ArgumentException,
        /// and the reader is still closed by the finally block.
        /// </summary>
        private bool LoadFixedList()
        {
            _fixedDict.Clear();
            IDataReader reader;            
            if (AppManager.ExecuteReader(out reader, SelectFixPriceCommandID, new GingerContext()))
            {
                try
                {
                    int ordProductID = reader.GetOrdinal(FieldProductID);
                    int ordFixedPrice = reader.GetOrdinal(FieldFixedPrice);
                    while (reader.Read())
                    {
                        _fixedDict.Add(reader.GetInt32(ordProductID), reader.GetDecimal(ordFixedPrice));
                    }
                }
                finally
                {
                    reader.Close();
                }
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Checks rows in their current order and returns the first match, skipping product IDs
        /// that convert to zero or less; a result of zero means no fixed price applies.
        /// </summary>
        private decimal GetFixedPrice(List<IOfferRow> lst)
        {
            foreach (IOfferRow row in lst)
            {
                int prodID = ValueUtils.ValueAsInteger(row.ProductID, 0);
                if (prodID > 0 && _fixedDict.ContainsKey(prodID))
                {
                    return _fixedDict[prodID];
                }
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Initialization succeeds only if the fixed-price list loads.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return LoadFixedList();
        }

        public override bool SelectPrice(SelfOfferRowList ownerList, List<IOfferRow> availableOffers, out decimal price, out IOfferRow selectedOffer, ISelfOfferPriceRule alteredRule = null)
        {
            price = 0;
            selectedOffer = null;
            if (availableOffers.Count == 0)
                return false;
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
            decimal fixpr = GetFixedPrice(availableOffers);
            // Only a positive fixed price replaces the chosen price, so a zero entry in the list
            // never overrides the second price.
            if (fixpr > decimal.Zero)
                price = fixpr;
            return true;
        }
    }
}
