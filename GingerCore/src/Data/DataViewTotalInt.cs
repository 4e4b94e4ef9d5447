/*
 * Totals an integer column; unlike the other items, it converts each cell through
 * ValueUtils.ValueAsInteger, with 0 as the fallback argument, instead of unboxing.
 */
using System;

namespace GingerCore.Data
{
    public class DataViewTotalInt : DataViewTotalItemBase
    {
        private Int32 sum = 0;
        private Int32 min = 0;
        private Int32 max = 0;
        private bool hasValue = false;
        private int count = 0;

        public override string GetTotalString(TotalType total, string format)
        {
            if (View.Count == 0) return string.Empty;
            // Multiplying by 1.0 makes the division floating point, so a sum of 7 over 2 rows
            // gives 3.5 rather than 3.
            if (total == TotalType.avg) return count == 0 ? string.Empty : ((sum * 1.0) / count).ToString(format);
            if (total == TotalType.max) return max.ToString(format);
            if (total == TotalType.min) return min.ToString(format);
            // There is no Field branch here, so the sum is always formatted with the given format
            // string.
            return sum.ToString(format);
        }

        public override void Read(int rowIndex)
        {
            if (Ignore(rowIndex)) return;

            Int32 value = ValueUtils.ValueAsInteger(View[rowIndex].Row[Column], 0);
            sum += value;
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
