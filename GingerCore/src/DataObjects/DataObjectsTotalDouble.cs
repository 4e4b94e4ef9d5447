/*
 * Accumulates a double column's sum, minimum, maximum and count over the view's rows and formats
 * one of them as a total string. SetValue holds the accumulation, so subclasses that read values
 * differently can reuse it.
 */
using GingerCore.Data;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalDouble : DataObjectsTotalItemBase
    {
        private double sum;
        private double min;
        private double max;
        private bool hasValue;
        private int count;

        /// <summary>
        /// The first value sets both minimum and maximum, since hasValue is set only after the
        /// maximum. Example: 2.5, -1 and 4 give min -1, max 4, sum 5.5 and an average of about
        /// 1.83.
        /// </summary>
        protected void SetValue(double value)
        {
            this.sum += value;
            this.count++;
            if (!this.hasValue || value < this.min)
                this.min = value;
            if (this.hasValue && value <= this.max)
                return;
            this.max = value;
            this.hasValue = true;
        }

        /// <summary>
        /// An empty view gives an empty string, and an unformatted sum uses the field's display
        /// formatting when a field is set.
        /// </summary>
        public override string GetTotalString(DataObjectsTotalType total, string format)
        {
            if (this.View.Count == 0)
                return string.Empty;
            if (total == DataObjectsTotalType.avg)
                return this.count == 0 ? string.Empty : (this.sum / (double)this.count).ToString(format);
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
            // Unboxes the cell value straight to double, so the column must hold boxed doubles.
            double num = (double)((IGingerObjectList)this.View).GetValue(this.Field, rowIndex);
            this.SetValue(num);
        }

        public override void SetZero()
        {
            this.sum = 0.0;
            this.min = 0.0;
            this.max = 0.0;
            this.hasValue = false;
            this.count = 0;
        }
    }
}
