/*
 * Holds one ordered offer line: name, native price, quantity, and an optional native id and
 * barcode. It is built either from raw values or by copying them from an IOfferRow.
 */
using RaltaTec.ZenlaToCore;
using System;

namespace RaltaTec
{
    /// <summary>
    /// Строка с данными о товарах из оффера
    /// </summary>
    public class OfferOrderRow
    {
        public OfferOrderRow(string nativeName, decimal quant, decimal nativePrice, string id = null, string barcode = null)
        {
            NativeName = nativeName;
            Quantaty = quant;
            NativePrice = nativePrice;

            // A null or empty id and barcode are both stored as String.Empty, so readers never get
            // null for these two values.
            if (String.IsNullOrEmpty(id))
            {
                NativeID = String.Empty;
            }
            else
            {
                NativeID = id;
            }

            if (String.IsNullOrEmpty(barcode))
            {
                BarCode = String.Empty;
            }
            else
            {
                BarCode = barcode;
            }
        }

        /// <summary>
        /// Copies the row's values at construction; later edits of the row are not reflected here.
        /// </summary>
        public OfferOrderRow(IOfferRow row, decimal quant)
        {
            NativeName = row.NativeName;
            Quantaty = quant;
            NativePrice = row.NativePrice;

            if (String.IsNullOrEmpty(row.NativeID))
            {
                NativeID = String.Empty;
            }
            else
            {
                NativeID = row.NativeID;
            }

            if (String.IsNullOrEmpty(row.BarCode))
            {
                BarCode = String.Empty;
            }
            else
            {
                BarCode = row.BarCode;
            }
        }

        public string NativeID { get; }
        public string BarCode { get; }
        public string NativeName { get; }
        /// <summary>
        /// Quantity is the only value that can change after construction.
        /// </summary>
        public decimal Quantaty { get; set; }
        public decimal NativePrice { get; }
    }

}
