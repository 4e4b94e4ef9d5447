/*
 * Carries a total item together with its index for total-related events.
 */
using System;

namespace GingerCore.DataObjects
{
    public class DataObjectsTotalEventArgs : EventArgs
    {
        public DataObjectsTotalEventArgs(DataObjectsTotalItemBase item, int index)
        {
            Item = item;
            ItemIndex = index;
        }

        public DataObjectsTotalItemBase Item { get; }

        public int ItemIndex { get; }
    }
}
