/*
 * Builds an offer row from one delimited text line whose first five cells hold comment, barcode,
 * native price, native ID and native name in that order. ReadString splits the line, parses the
 * price and maps each positive field ID to its cell position. The getters then read cells
 * directly, and additional values are found through that map.
 */
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    public class OfferRowInternalStringBased: OfferRowBase
    {

        public OfferRowInternalStringBased(IOfferDocument doc, string internalString, char[] splitChars, int[] sortedFieldsID ) : base(doc)
        {
            ReadString(internalString, splitChars, sortedFieldsID);
        }

        /// <summary>
        /// Leaves cells unset, so ReadString must run before any getter that indexes cells.
        /// </summary>
        public OfferRowInternalStringBased(IOfferDocument doc) : base(doc)
        {

        }

        public void ReadString(string internalFormatString, char[] splitChars, int[] sortedFieldsID)
        {
            cells = internalFormatString.Split(splitChars);
            // Cleared first so a second ReadString on the same row does not meet keys left from
            // the previous line.
            _fieldIDToOrderDict.Clear();
            for (int i = 0; i < sortedFieldsID.Length; i++)
            {
                // Stops when the line has fewer cells than field IDs; e.g. two cells with five IDs
                // map positions 0 and 1 only, and the native price is not parsed.
                if (cells.Length <= i)
                    break;
                // decimal.Parse uses the current culture and throws on an empty or non-numeric
                // price cell.
                if (i == _nativePriceIndex)
                    _nativePrice = decimal.Parse(cells[i]);

                // Only positive IDs are mapped; a repeated positive ID makes Add throw.
                if (sortedFieldsID[i] > 0)
                    _fieldIDToOrderDict.Add(sortedFieldsID[i], i);
            }
        }


        protected override string GetBarCode()
        {
            return cells[_barCodeCellIndex];
        }

        protected override string GetNativeID()
        {
            return cells[_nativeIDCellIndex];
        }

        protected override string GetNativeName()
        {
            return cells[_nativeNameCellIndex];
        }

        protected override decimal GetNativePrice()
        {
            return _nativePrice;
        }

        protected override void SetNativePrice(decimal value)
        {
            _nativePrice = value;
        }

        protected override string GetComment()
        {
            return cells[_commentCellIndex];
        }

        protected override string GetAdditionalValue(int id)
        {
            if (this._fieldIDToOrderDict.ContainsKey(id))
                return cells[_fieldIDToOrderDict[id]];
            else
                return string.Empty;
        }

        public override bool IsValid()
        {
            if (string.IsNullOrEmpty(this.NativeName))
                return false;
            // A zero native price marks the row invalid, as does an empty name.
            if (this.NativePrice == decimal.Zero)
                return false;
            return true;
        }

        protected override int GetSourceRowIndex()
        {
            return -1;
        }

        protected override int GetSourceTableIndex()
        {
            return -1;
        }

        public override bool SetIgnored(bool value)
        {
            return false;
        }

        protected override bool SetProductID(object productID)
        {
            return false;
        }



        decimal _nativePrice;

        string[] cells;

        static int _nativeNameCellIndex = 4;

        static int _nativeIDCellIndex = 3;

        static int _nativePriceIndex = 2;


        static int _barCodeCellIndex = 1;

        static int _commentCellIndex = 0;

#region Internal order table string based like:
//Comment
//Barcode
//Native price
//Native id
//Native name
#endregion

        System.Collections.Generic.SortedList<int,int>  _fieldIDToOrderDict = new SortedList<int,int>();



    }
}
