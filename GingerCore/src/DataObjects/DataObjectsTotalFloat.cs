/*
 * Accumulates a float column's sum, minimum, maximum and count over the view's rows and formats
 * one of them as a total string. Minimum and maximum comparisons are done in double, and the
 * average divides the sum, as a double, by the count.
 */
using GingerCore.Data;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalFloat : DataObjectsTotalItemBase
    {
        private float sum;
        private float min;
        private float max;
        private int count;
        private bool hasValue;
        /// <summary>
        /// An empty view gives an empty string, and an unformatted sum uses the field's display
        /// formatting when a field is set.
        /// </summary>
        public override string GetTotalString(DataObjectsTotalType total, string format)
        {
            if (this.View.Count == 0)
                return string.Empty;
            if (total == DataObjectsTotalType.avg)
                return this.count == 0 ? string.Empty : ((double)this.sum / (double)this.count).ToString(format);
            if (total == DataObjectsTotalType.max)
                return this.max.ToString(format);
            if (total == DataObjectsTotalType.min)
                return this.min.ToString(format);
            if (string.IsNullOrWhiteSpace(format) && this.Field != null)
                return this.Field.GetDisplayValue(this.sum);
            return this.sum.ToString(format);
        }

        public override void Read(int rowIndex)
        {
            if (this.Ignore(rowIndex))
                return;
            // Unboxes the cell value directly, so the column must hold boxed floats.
            float num = (float)((IGingerObjectList)this.View).GetValue(this.Field, rowIndex);
            this.sum += num;
            this.count++;
            // The first value sets both bounds, because hasValue is set only after the maximum;
            // later values move a bound only when they pass it.
            if (!this.hasValue || (double)num < (double)this.min)
                this.min = num;
            if (this.hasValue && (double)num <= (double)this.max)
                return;
            this.max = num;
            this.hasValue = true;
        }

        public override void SetZero()
        {
            this.sum = 0.0f;
            this.min = 0.0f;
            this.max = 0.0f;
            this.count = 0;
            this.hasValue = false;
        }
    }
}
