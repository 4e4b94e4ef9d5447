/*
 * Totals an object column by parsing each cell's text as a double and reusing the inherited
 * accumulation.
 */
using System;

namespace GingerCore.Data
{
    public class DataViewTotalUnkown : DataViewTotalDouble
    {
        public override void Read(int rowIndex)
        {
            if (Ignore(rowIndex)) return;

            object value = View[rowIndex].Row[Column];
            if (ValueUtils.IsNullOrDBNull(value)) return;

            double val;
            // A cell that does not parse is skipped and not counted.
            if (Double.TryParse(value.ToString(), out val)){
                SetValue(val);
            }            
        }
    }
}
