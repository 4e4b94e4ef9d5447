/*
 * Base for the per-column total items: it holds the column, view, chosen total type, format and
 * display field, and it supplies the null-skipping check and the shorter GetTotalString overloads.
 */
using System;
using System.Data;

namespace GingerCore.Data
{
    public abstract class DataViewTotalItemBase
    {
        public abstract void SetZero();
        public abstract void Read(Int32 rowIndex);
        public abstract String GetTotalString(TotalType total, String format);

        public DataColumn Column { get; set; }
        public DataView View { get; set; }
        public TotalType TypeTotal { get; set; }
        
        public DataField Field { get; set; }
        public string Format { get; set; }

        public bool Ignore(Int32 rowIndex)
        {
            // Null and DBNull cells are skipped before any cast, so they never reach the sum,
            // count, min or max.
            if (View[rowIndex].Row[Column] == null) return true;
            if (View[rowIndex].Row[Column].Equals(DBNull.Value)) return true;
            return false;
        }

        public string GetTotalString(string format)
        {
            return GetTotalString(TypeTotal, format);
        }
        /// <summary>
        /// Uses the item's own TypeTotal and Format.
        /// </summary>
        public string GetTotalString()
        {
            return GetTotalString(Format);
        }
    }
}
