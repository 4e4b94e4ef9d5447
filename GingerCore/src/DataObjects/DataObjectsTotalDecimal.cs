/*
 * Accumulates a decimal column's sum, minimum, maximum and count over the view's rows and formats
 * one of them as a total string. Read runs once per row, and SetZero resets the state before a new
 * pass. Values that ValueUtils cannot turn into a decimal count as zero and still raise the count.
 */
using System;
using GingerCore.Data;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalDecimal : DataObjectsTotalItemBase
    {
        private decimal sum;
        private decimal min;
        private decimal max;
        private int count;
        private bool hasValue;
        /// <summary>
        /// An empty view gives an empty string, and the average is computed in double. A sum with
        /// no format uses the field's display formatting when a field is set.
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
            decimal num = ValueUtils.ValueAsDecimal(((IGingerObjectList)this.View).GetValue(this.Field, rowIndex), Decimal.Zero);
            this.sum += num;
            this.count++;
            // The first value sets both minimum and maximum, because hasValue is set only after
            // the maximum is updated. Example: 5, 3 and 8 give min 3, max 8, sum 16 and an average
            // of about 5.33.
            if (!this.hasValue || num < this.min)
                this.min = num;
            if (this.hasValue && num <= this.max)
                return;
            this.max = num;
            this.hasValue = true;
        }

        public override void SetZero()
        {
            this.sum = new Decimal();
            this.min = new Decimal();
            this.max = new Decimal();
            this.count = 0;
            this.hasValue = false;
        }
    }
}
