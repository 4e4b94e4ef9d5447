/*
 * Treats reference items as equal when their key values are equal, using the key's own Equals and
 * GetHashCode, regardless of display text.
 */
using System;
using System.Collections.Generic;

namespace GingerCore
{
    public class ReferenceItemEqualityComparer : IEqualityComparer<IReferenceItem>
    {
        public bool Equals(IReferenceItem x, IReferenceItem y)
        {
            return x.KeyValue.Equals(y.KeyValue);
        }

        public int GetHashCode(IReferenceItem obj)
        {
            return obj.KeyValue.GetHashCode();
        }
    }
}
