/*
 * Double totals for columns of unknown type: each value's text is parsed as a double, and null,
 * DBNull or unparsable values are skipped without being counted.
 */
using GingerCore.Data;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalUnkown : DataObjectsTotalDouble
    {
        public override void Read(int rowIndex)
        {
            if (this.Ignore(rowIndex))
                return;
            object obj = ((IGingerObjectList)this.View).GetValue(this.Field, rowIndex);
            if (ValueUtils.IsNullOrDBNull(obj))
                return;
            double result;
            if (!double.TryParse(obj.ToString(), out result))
                return;
            this.SetValue(result);
        }
    }
}
