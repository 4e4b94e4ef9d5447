/*
 * Turns one semicolon-separated text line into an offer row whose fields are read through the
 * document's column mapper. Each constructor splits the line, strips one surrounding quote from
 * each cell and calls ResetSource, which caches the name and price. Barcode, comment, ID and
 * additional values are instead read from the cells on each call. The mapper must therefore be
 * configured before rows are built, and a later mapping change leaves the cached names and prices
 * of existing rows as they were.
 */
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    public class OfferRowStringBased : OfferRowBase
    {
        private string[] cells;
        private string _naitiveName;
        private decimal _nativePrice;

        /// <summary>
        /// Runs only from the constructors. The price becomes 0 when its column is unmapped or lies
        /// past this line's cells (for example, index 5 on a 3-cell line), so IsValid then rejects
        /// the row.
        /// </summary>
        void ResetSource()
        {
            if (Document.Mapper.NativeName.HaveSource())
            {
                _naitiveName = Document.Mapper.NativeName.GetNativeName(cells);
            }
            else
            {
                _naitiveName = string.Empty;
            }

            if (Document.Mapper.NativePrice.HaveSource())
            {
                if (Document.Mapper.NativePrice.SourceIndex < cells.Length)
                {
                    _nativePrice = Document.Mapper.NativePrice.GetPrice(cells[Document.Mapper.NativePrice.SourceIndex]);
                }
                else
                {
                    _nativePrice = 0.0M;
                }
            }
            else
            {
                _nativePrice = 0.0M;
            }
        }

        /// <summary>
        /// Splits on the separator only outside quotes and keeps the quote characters in the cells.
        /// A quote toggles quoting when already quoted, at a cell's start, or right after another
        /// quote. Tracing a;"b;c";d gives a, "b;c" and d. A trailing separator adds an empty last
        /// cell, and an empty line yields one empty cell.
        /// </summary>
        internal static string[] SplitRow(string sourceRow, char separator = ';')
        {
            List<string> result = new List<string>();
            bool inQuotes = false;
            int start = 0;
            for (int i = 0; i < sourceRow.Length; i++)
            {
                if (sourceRow[i] == '"' && (inQuotes || i == start || sourceRow[i - 1] == '"'))
                {
                    inQuotes = !inQuotes;
                }
                else if (sourceRow[i] == separator && !inQuotes)
                {
                    result.Add(sourceRow.Substring(start, i - start));
                    start = i + 1;
                }
            }
            result.Add(sourceRow.Substring(start));
            return result.ToArray();
        }

        public OfferRowStringBased(IOfferDocument doc, string sourceRow) : base(doc)
        {
            cells = SplitRow(sourceRow);
            for (int i = 0; i < cells.Length; i++)
            {
                // Only one quote is removed at each end, so "a""b" becomes a""b and inner doubled
                // quotes stay as they are.
                if (cells[i].StartsWith("\""))
                {
                    cells[i] = cells[i].Substring(1);
                }
                if (cells[i].EndsWith("\""))
                {
                    cells[i] = cells[i].Substring(0, cells[i].Length - 1);
                }
            }
            ResetSource();
        }

        public OfferRowStringBased(OfferRowsCollection collection, string sourceRow) : base(collection)
        {
            cells = SplitRow(sourceRow);
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].StartsWith("\""))
                {
                    cells[i] = cells[i].Substring(1);
                }
                if (cells[i].EndsWith("\""))
                {
                    cells[i] = cells[i].Substring(0, cells[i].Length - 1);
                }
            }
            ResetSource();
        }

        /// <summary>
        /// Loaders use this to drop lines whose name is empty or whose price is 0.
        /// </summary>
        public override bool IsValid()
        {
            if (string.IsNullOrEmpty(NativeName))
            {
                return false;
            }

            if (NativePrice == 0M)
            {
                return false;
            }

            return true;
        }

        protected override string GetBarCode()
        {
            // Both checks guard the index, so an unmapped or out-of-range column gives an empty
            // string instead of throwing.
            if (Document.Mapper.BarCode.HaveSource() && Document.Mapper.BarCode.SourceIndex < cells.Length)
            {
                return cells[Document.Mapper.BarCode.SourceIndex];
            }
            return string.Empty;
        }

        protected override string GetComment()
        {
            if (Document.Mapper.Comment.HaveSource() && Document.Mapper.Comment.SourceIndex < cells.Length)
            {
                return cells[Document.Mapper.Comment.SourceIndex];
            }
            return string.Empty;
        }

        protected override string GetNativeID()
        {
            if (Document.Mapper.NativeID.HaveSource() && Document.Mapper.NativeID.SourceIndex < cells.Length)
            {
                return cells[Document.Mapper.NativeID.SourceIndex];
            }
            return string.Empty;
        }

        protected override string GetNativeName()
        {
            return _naitiveName;
        }

        protected override Decimal GetNativePrice()
        {
            return _nativePrice;
        }

        protected override void SetNativePrice(decimal value)
        {
            _nativePrice = value;
        }

        /// <summary>
        /// The quantity is held by the document for this row, so reading and setting it both go
        /// through Document.
        /// </summary>
        protected override Decimal GetOrderQuantaty()
        {
            return Document.GetOrdered(this);
        }

        /// <summary>
        /// A text line has no table or row position, so -1 is returned here and for the table
        /// index.
        /// </summary>
        protected override int GetSourceRowIndex()
        {
            return -1;
        }

        protected override int GetSourceTableIndex()
        {
            return -1;
        }

        protected override void SetOrderQuantaty(Decimal value)
        {
            Document.SetOrdered(this, value);
        }

        /// <summary>
        /// Returns an empty string for an unknown id or an unmapped column. Custom columns compute
        /// their value from this row's cells. Any other column type returns the column info's
        /// serialized string, which does not depend on the row.
        /// </summary>
        protected override string GetAdditionalValue(int id)
        {
            OfferColumnInfoBase columnInfo = Document.Mapper.GetMappingColumnInfo(id);
            if (columnInfo == null)
            {
                return string.Empty;
            }
            if (columnInfo.HaveSource())
            {
                if (columnInfo.ColumnType == OfferColumnType.custom)
                {
                    return ((OfferColumnInfoCustom)columnInfo).GetStringValue(cells);
                }
                else
                {
                    return columnInfo.GetSerializeString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Always returns false without storing the value, and SetProductID below behaves the same.
        /// </summary>
        public override bool SetIgnored(bool value)
        {
            return false;
        }


        protected override bool SetProductID(object productID)
        {
            return false;
        }


    }
}
