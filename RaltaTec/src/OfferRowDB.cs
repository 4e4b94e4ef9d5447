/*
 * Wraps one DataRow as an offer row for a document. The constructor rejects a null row and caches
 * name, price, product ID and row ID once. Barcode, comment, native ID and the source indexes are
 * read from the row on every call, giving an empty string or -1 when the column is absent. The
 * price and product-ID setters change only the cached fields and never write back to the DataRow.
 */
using System;
using GingerCore;
using System.Data;

namespace RaltaTec
{
    public class OfferRowDB : OfferRowBase
    {

        DataRow _rowBase;
        string _nativeName;
        decimal _nativePrice;
        object _productID;
        int _rowID;


        /// <summary>
        /// Copies four values out of the row into fields. The price falls back to zero through
        /// ValueAsDecimal, and the row ID is 0 when the table has no RowID column, so GetRowID
        /// never touches a missing column.
        /// </summary>
        void ResetSource()
        {
            _nativeName = _rowBase["NativeName"].ToString();
            _nativePrice = ValueUtils.ValueAsDecimal(_rowBase["NativePrice"], decimal.Zero);
            // Stored as a string here, though SetProductID may later replace it with any object.
            _productID = _rowBase["ProductID"].ToString();
            if (_rowBase.Table.Columns.IndexOf("RowID") < 0)
                _rowID = 0;
            else
                _rowID = ValueUtils.ValueAsInteger(_rowBase["RowID"], 0);
        }

        public OfferRowDB(IOfferDocument document, DataRow rowBase)
            : base(document)
        {
            _rowBase = rowBase;
            if (_rowBase == null)
                throw new Exception("Database row is null");
            ResetSource();
        }

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Looks the column up by name, so a table without an optional column yields an empty
        /// string instead of an exception.
        /// </summary>
        string GetValueByColumnName(string columnName)
        {
            int columnIndex = _rowBase.Table.Columns.IndexOf(columnName);
            if (columnIndex < 0)
                return string.Empty;
            return _rowBase[columnIndex].ToString();
        }


        protected override string GetBarCode()
        {
            return GetValueByColumnName("BarCode");
        }

        protected override string GetComment()
        {
            return GetValueByColumnName("Comment");
        }

        protected override string GetNativeID()
        {
            return GetValueByColumnName("NativeID");
        }

        protected override string GetNativeName()
        {
            return _nativeName;
        }

        protected override decimal GetNativePrice()
        {
            return _nativePrice;
        }

        /// <summary>
        /// Changes only the cached value; the underlying DataRow keeps its original price.
        /// </summary>
        protected override void SetNativePrice(decimal value)
        {
            _nativePrice = value;
        }

        protected override object GetProductID()
        {
            return _productID;
        }

        protected override int GetSourceRowIndex()
        {
            if (_rowBase.Table.Columns.IndexOf("SourceRowIndex") < 0)
                return -1;
            return ValueUtils.ValueAsInteger(_rowBase["SourceRowIndex"], -1);
        }

        protected override int GetSourceTableIndex()
        {
            if (_rowBase.Table.Columns.IndexOf("SourceTableIndex") < 0)
                return -1;
            return ValueUtils.ValueAsInteger(_rowBase["SourceTableIndex"], -1);
        }


        public override bool SetIgnored(bool value)
        {
            return false;
        }

        /// <summary>
        /// A null ID is stored as the integer 0, and the call reports success in every case.
        /// </summary>
        protected override bool SetProductID(object productID)
        {
            if (productID == null)
                _productID = 0;
            else
                _productID = productID;
            return true;
        }

        public override int GetRowID()
        {
            return _rowID;
        }
    }
}
