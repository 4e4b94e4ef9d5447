/*
 * Dictionary of data fields keyed by name, with keys compared ignoring case under the current
 * culture.
 */
using System;
using System.Collections.Generic;

namespace GingerCore
{
    public class DataFieldSelection : Dictionary<string, DataField>
    {
        public DataFieldSelection() : base(StringComparer.CurrentCultureIgnoreCase)
        {
        }
    }
}
