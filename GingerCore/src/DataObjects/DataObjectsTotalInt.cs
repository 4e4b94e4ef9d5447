/*
 * Accumulates an int column's sum, minimum, maximum and count over the view's rows and formats one
 * of them as a total string. Unlike the other numeric totals, the sum is always formatted with the
 * given format and never through the field's display value.
 */
using GingerCore.Data;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalInt : DataObjectsTotalItemBase
    {
        private int sum;
        private int min;
        private int max;
        private int count;
        private bool hasValue;
        public override string GetTotalString(DataObjectsTotalType total, string format)
        {
            if (this.View.Count == 0)
                return string.Empty;
            // Average in double: a sum of 7 over 2 rows gives 3.5, not 3.
            if (total == DataObjectsTotalType.avg)
                return this.count == 0 ? string.Empty : ((double)this.sum / (double)this.count).ToString(format);
            if (total == DataObjectsTotalType.max)
                return this.max.ToString(format);
            if (total == DataObjectsTotalType.min)
                return this.min.ToString(format);
            return this.sum.ToString(format);
        }

        public override void Read(int rowIndex)
        {
            if (this.Ignore(rowIndex))
                return;
            // Values that cannot be turned into an integer count as 0 and still raise the count;
            // the sum is held in an int.
            int num = ValueUtils.ValueAsInteger(((IGingerObjectList)this.View).GetValue(this.Field, rowIndex), 0);
            this.sum += num;
            this.count++;
            if (!this.hasValue || num < this.min)
                this.min = num;
            if (this.hasValue && num <= this.max)
                return;
            this.max = num;
            this.hasValue = true;
        }

        public override void SetZero()
        {
            this.sum = 0;
            this.min = 0;
            this.max = 0;
            this.count = 0;
            this.hasValue = false;
        }
    }
}
