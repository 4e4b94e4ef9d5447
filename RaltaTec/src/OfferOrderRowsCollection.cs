using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    /// <summary>
    /// Collection that save dictionary: key-native name of product and value - quantaty of order product
    /// </summary>
    public class OfferOrderRowsCollection: SortedDictionary<string, OfferOrderRow>
    {
        public OfferOrderRowsCollection():base(StringComparer.CurrentCultureIgnoreCase)
        { }

        /// <summary>
        /// Add quantaty to value in collection, if quantity is 0 or less - previous value will be deleted
        /// </summary>
        /// <param name="row">Line of price-list</param>
        /// <param name="quant">Zero or postive quantaty value</param>
        public void SetOrderQuantaty(IOfferRow row, decimal quant)
        {
            if (quant <= decimal.Zero)
            {
                if (ContainsKey(row.NativeName))
                    Remove(row.NativeName);

                return;
            }

            if (ContainsKey(row.NativeName))
                this[row.NativeName].Quantaty += quant;
            else
            {
                OfferOrderRow newRow = new OfferOrderRow(row, quant);
                Add(newRow.NativeName, newRow);
            }
        }

        /// <summary>
        /// Getting quantaty value for product with native name. Return 0 if value not found.
        /// </summary>
        /// <param name="nativeName">Native name of product</param>
        /// <returns>Quantity value or zero</returns>
        public decimal GetOrderQuant(string nativeName)
        {
            if (ContainsKey(nativeName))
                return this[nativeName].Quantaty;
            else
                return decimal.Zero;
        }

        /// <summary>
        /// Getting array of values from collection
        /// </summary>
        /// <returns>Array of OfferRowData</returns>
        public OfferOrderRow[] GetOrderRows()
        {
            OfferOrderRow[] outArr = new OfferOrderRow[this.Values.Count];
            Values.CopyTo(outArr, 0);
            return outArr;
        }
    }
}
