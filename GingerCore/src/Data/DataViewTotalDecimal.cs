/*
 * Totals a decimal column: Read adds each non-null cell to a running sum, tracks the min and max
 * and counts the rows, and GetTotalString formats whichever total is asked for.
 */
using System;

namespace GingerCore.Data
{
    public class DataViewTotalDecimal : DataViewTotalItemBase
    {
        private Decimal sum = 0;
        private Decimal min = 0;
        private Decimal max = 0;
        private bool hasValue = false;
        private int count = 0;

        public override string GetTotalString(TotalType total, string format)
        {
            if (View.Count == 0) return string.Empty;
            // The average is computed in double; for example, a sum of 10 over 4 counted rows
            // gives 2.5, and with no counted rows the result is empty.
            if (total == TotalType.avg) return count == 0 ? string.Empty : ((Double)sum / count).ToString(format);
            if (total == TotalType.max) return max.ToString(format);
            if (total == TotalType.min) return min.ToString(format);
            if (string.IsNullOrWhiteSpace(format) && Field != null)
            {
                return Field.GetDisplayValue(sum);
            }
            return sum.ToString(format);
        }

        public override void Read(Int32 rowIndex)
        {
            if (Ignore(rowIndex)) return;

            // The cell is unboxed directly, so it must hold a decimal.
            Decimal value = (Decimal)View[rowIndex].Row[Column];
            sum += value;
            // hasValue lets the first value seed both min and max; without it, values of -5 and -1
            // would leave max at its starting 0.
            if (!hasValue || value < min) min = value;
            if (!hasValue || value > max) max = value;
            hasValue = true;
            count++;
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
