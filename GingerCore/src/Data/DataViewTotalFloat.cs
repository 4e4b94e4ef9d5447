/*
 * Totals a float (Single) column the same way as the decimal and double items: Read accumulates
 * sum, min, max and count, and GetTotalString formats one of them on request.
 */
using System;

namespace GingerCore.Data
{
    public class DataViewTotalFloat : DataViewTotalItemBase
    {
        private Single sum = 0;
        private Single min = 0;
        private Single max = 0;
        private bool hasValue = false;
        private int count = 0;

        public override string GetTotalString(TotalType total, string format)
        {
            if (View.Count == 0) return string.Empty;
            // The Single sum is widened to double before dividing, so the average is computed at
            // double precision.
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

            // Unboxing requires the cell to hold a Single; a boxed value of another numeric type
            // throws here.
            Single value = (Single)View[rowIndex].Row[Column];
            sum += value;
            if (!hasValue || value < min) min = value;
            if (!hasValue || value > max) max = value;
            hasValue = true;
            count++;
        }

        public override void SetZero()
        {
            sum = 0f;
            min = 0f;
            max = 0f;
            hasValue = false;
            count = 0;
        }
    }
}
