/*
 * Computes offer-document totals in two steps. Calculate copies the row count, the ordered-row
 * count and two order sums from Document into fields, then raises Calculated. GetTotalStrings
 * formats those stored values into three display lines.
 */
using System;
using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// Итоги по прайс-листу: число предложений, заказанные позиции и суммы заказа
    /// </summary>
    public class OfferDocumentTotal : ITotalCalculator
    {
        int _rowsCount;
        int _orderedCount;
        decimal _orderNativeSum;
        decimal _orderBaseSum;

        /// <summary>
        /// Прайс-лист
        /// </summary>
        public IOfferDocument Document { get; set; }

        /// <summary>
        /// This matches the three lines that GetTotalStrings returns.
        /// </summary>
        public int Count { get { return 3; } }

        public bool Enable { get; set; } = true;

        public event EventHandler Calculated;

        /// <summary>
        /// Document must be set before this runs. Until Calculate has run once, GetTotalStrings
        /// reports zeros.
        /// </summary>
        public void Calculate()
        {
            _rowsCount = Document.Rows.Count;
            _orderedCount = Document.GetOrderedRows().Count;
            _orderNativeSum = Document.GetOrderNativeSum();
            _orderBaseSum = Document.GetOrderBaseSum();
            Calculated?.Invoke(this, new EventArgs());
        }

        public string[] GetTotalStrings()
        {
            // The spaces in the sum pattern are literal separators, so large sums come out grouped
            // in threes with two decimals.
            return new string[]
            {
                string.Format("Предложений: {0}", _rowsCount),
                string.Format("Заказано позиций: {0}", _orderedCount),
                string.Format("Сумма заказа: {0:### ### ##0.00} (по базовой цене {1:### ### ##0.00})", _orderNativeSum, _orderBaseSum)
            };
        }
    }
}
