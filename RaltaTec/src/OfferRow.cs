/*
 * Holds one offer as a row of text cells and checks whether it names a product and carries a
 * positive price. The constructor wraps each value in a cell numbered by its position. Validate
 * then reads the owning grid's product-name columns and native-price column, keeps the
 * product-name columns that exist and pass their cell check, and parses the price cell into
 * NativePrice. ProductName joins the kept columns, so it is empty until Validate has run and kept
 * at least one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RaltaTec
{
    public class OfferRow
    {
        /// <summary>
        /// Lexems collection
        /// </summary>
        private readonly List<OfferCell> _lstCells = new List<OfferCell>();

        /// <summary>
        /// Product name indexes in the lexems collection
        /// </summary>
        private readonly List<int> _lstProductNameIndexes = new List<int>();

        /// <summary>
        /// Determine that product name columns are valid
        /// </summary>
        /// <returns></returns>
        private bool IsValidProductName()
        {
            // With no kept column there is no name, so the row fails.
            if (_lstProductNameIndexes.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < _lstProductNameIndexes.Count; i++)
            {
                // An index beyond this row's cells counts as missing, so a short row fails here
                // instead of throwing.
                if(_lstProductNameIndexes[i] >= _lstCells.Count)
                {
                    return false;
                }
                // Every kept column must also hold a non-empty value.
                if (string.IsNullOrEmpty(_lstCells[_lstProductNameIndexes[i]].Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determine that price is valid
        /// </summary>
        /// <returns></returns>
        private bool IsValidPrice()
        {
            // The price must be strictly above zero; a failed parse leaves NativePrice at 0, so
            // such a row is rejected.
            return NativePrice > 0;
        }

        /// <summary>
        /// Keeps only the digits and puts the current culture's decimal separator where the last
        /// '.' or ',' stood. For "1.234,50" the last separator is the comma, giving 1234 and 50
        /// around the separator, that is 1234.50. A sign or any other character is dropped, so "-5"
        /// parses as 5.
        /// </summary>
        private bool ParseMoneyCell(OfferCell cell, out decimal res)
        {
            if (!cell.IsValid())
            {
                // A cell that fails its check yields 0 and false, which Validate treats as having
                // no price.
                res = 0.0M;
                return false;
            }
            StringBuilder sb = new StringBuilder();
            int lastSeparator = cell.Value.LastIndexOfAny(new[] { '.', ',' });
            for(int i = 0; i < cell.Value.Length; i++)
            {
                if (char.IsDigit(cell.Value[i]))
                {
                    sb.Append(cell.Value[i]);
                }
                if(i == lastSeparator)
                {
                    sb.Append(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
            }
            // TryParse also uses the current culture, so the inserted separator reads as the
            // decimal point; an empty builder fails and leaves res at 0.
            return decimal.TryParse(sb.ToString(), out res);
        }

        /// <summary>
        /// Internal verify and parse price
        /// </summary>
        /// <returns></returns>
        internal bool Validate()
        {
            // Results from any earlier call are reset first, so a failed run never leaves a stale
            // price, name list or Validated flag.
            Validated = false;
            _lstProductNameIndexes.Clear();
            NativePrice = 0.0M;
            int[] productNameColumns = Grid.ColumnsProductNameIndexes;
            int nativePriceColumn = Grid.ColumnNativePriceIndex;
            if (productNameColumns.Length == 0)
            {
                return false;
            }
            // The price column must exist in this row, otherwise no later step runs.
            if (nativePriceColumn < 0 || nativePriceColumn >= _lstCells.Count)
            {
                return false;
            }
            for(int i = 0; i < productNameColumns.Length; i++)
            {
                // Negative or out-of-range columns and cells that fail their check are skipped
                // rather than failing the row; the next check rejects the row if none remain.
                if (productNameColumns[i] >= 0 && productNameColumns[i] < _lstCells.Count && _lstCells[productNameColumns[i]].IsValid())
                {
                    _lstProductNameIndexes.Add(productNameColumns[i]);
                }
            }
            if(!IsValidProductName())
            {
                return false;
            }
            if (ParseMoneyCell(_lstCells[nativePriceColumn], out decimal val))
            {
                NativePrice = val;
            }
            // Validated ends true only when a name was kept and the parsed price is above zero.
            Validated = IsValidPrice();
            return Validated;
        }

        /// <summary>
        /// Get Product name
        /// </summary>
        /// <returns></returns>
        private string GetProductName()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _lstProductNameIndexes.Count; i++)
            {
                if(i > 0)
                {
                    // Columns are joined with single spaces, in the order the grid lists them.
                    sb.Append(" ");
                }
                sb.Append(_lstCells[_lstProductNameIndexes[i]]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="values"></param>
        public OfferRow(OfferGrid grid, string[] values)
        {
            Grid = grid;
            // Index is the grid's row count at the moment this row is built.
            Index = Grid.RowCount;
            Validated = false;
            NativePrice = 0.0M;
            for (int i = 0; i < values.Length; i++)
            {
                // IndexColumn equals the value's position, so cell i stands for column i, matching
                // the grid column indexes that Validate uses.
                OfferCell cell = new OfferCell(this)
                {
                    Value = values[i],
                    IndexColumn = _lstCells.Count
                };
                _lstCells.Add(cell);
            }
        }

        /// <summary>
        /// Grid which owns the row
        /// </summary>
        public OfferGrid Grid { get; }

        /// <summary>
        /// Index
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Product name of offer
        /// </summary>
        public string ProductName => GetProductName();

        /// <summary>
        /// Price of offer
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Native price of offer
        /// </summary>
        public decimal NativePrice { get; private set; }

        /// <summary>
        /// Indicate that verification has ever been
        /// </summary>
        public bool Validated { get; private set; }
    }
}
