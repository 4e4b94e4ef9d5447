/*
 * Marker attribute with no data; only its presence on a property matters.
 */
using System;

namespace GingerCore.Config
{
    public class ParentConfigIDAttribute: Attribute
    {
        public ParentConfigIDAttribute()
        {
            
        }
    }
}
