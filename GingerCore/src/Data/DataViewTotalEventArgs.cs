/*
 * Carries a DataViewTotalItemBase and an integer index as event data; both are set at construction
 * and stay read-only.
 */
using System;

namespace GingerCore.Data
{
    public class DataViewTotalEventArgs : EventArgs
    {
        public DataViewTotalEventArgs(DataViewTotalItemBase item, Int32 index)
        {
            Item = item;
            ItemIndex = index;
        }

        public DataViewTotalItemBase Item { get; }
        public Int32 ItemIndex { get; }
    }
}
