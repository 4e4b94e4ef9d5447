/*
 * Orders reference items by display text with string.CompareTo, matching
 * ReferenceItemDataRow.CompareTo.
 */
using System;
using System.Collections.Generic;

namespace GingerCore
{
    public class ReferenceItemSortComparer : IComparer<IReferenceItem> 
    {
        public int Compare(IReferenceItem x, IReferenceItem y)
        {
            return x.DisplayValue.CompareTo(y.DisplayValue);
        }
    }
}
