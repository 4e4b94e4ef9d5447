/*
 * Totals a double column; SetValue holds the accumulation so that DataViewTotalUnkown can reuse it
 * after its own parsing.
 */
using System;

namespace GingerCore.Data
{
    public class DataViewTotalDouble : DataViewTotalItemBase
    {
        private Double sum = 0;
        private Double min = 0;
        private Double max = 0;
        private bool hasValue = false;
        private int count = 0;

        /// <summary>
        /// Adds one value to the sum and the count and widens min and max; for example, 3 then -1
        /// give a sum of 2, a min of -1, a max of 3 and a count of 2.
        /// </summary>
        protected void SetValue(Double value)
        {
            sum += value;
            if (!hasValue || value < min) min = value;
            if (!hasValue || value > max) max = value;
            hasValue = true;
            count++;
        }

        public override string GetTotalString(TotalType total, string format)
        {
            // An empty view gives empty text for every total, while a view whose cells are all
            // null shows 0 for sum, min and max, which is where SetZero left them.
            if (View.Count == 0) return string.Empty;
            if (total == TotalType.avg) return count == 0 ? string.Empty : ((sum * 1.0D) / count).ToString(format);
            if (total == TotalType.max) return max.ToString(format);
            if (total == TotalType.min) return min.ToString(format);

            if (string.IsNullOrWhiteSpace(format) && Field != null)
            {
                return Field.GetDisplayValue(sum);
            }
            return sum.ToString(format);
        }

        public override void Read(int rowIndex)
        {
            if (Ignore(rowIndex)) return;

            Double value = (Double)View[rowIndex].Row[Column];
            SetValue(value);
        }

        public override void SetZero()
        {
            sum = 0;
            min = 0;
            max = 0;
            hasValue = false;
            count = 0;
        }
    }
}
