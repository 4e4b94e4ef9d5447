/*
 * A string list whose Add skips null, empty and duplicate entries, comparing without regard to
 * case and keeping the first spelling; AddRange sends each array item through that check.
 */
#region using

using System;
using System.Collections.Generic;

#endregion using

namespace RaltaTec.ZenlaToCore
{
    public class UniqueStringList : List<string>
    {
        #region Construction

        public UniqueStringList()
        {
        }

        #endregion Construction
        #region Methods 

        /// <summary>
        /// Add hides List.Add with new, so calls made through a List&lt;string&gt; reference skip
        /// the check. Example: after "Apple", adding "APPLE" is ignored.
        /// </summary>
        public new void Add(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            for (int i = 0; i < Count; i++)
            {
                if (this[i].Equals(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }

            base.Add(value);
        }

        public void AddRange(string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                Add(values[i]);
            }
        }

        #endregion Methods
    }
}
