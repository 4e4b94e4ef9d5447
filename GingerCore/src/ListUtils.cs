/*
 * Converts lists to and from delimited strings and turns object arrays into string or integer
 * lists, skipping null and blank entries.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GingerCore
{
    public static class ListUtils
    {
        /// <summary>
        /// Puts the delimiter only between items: [a, b, c] with ; gives a;b;c, and an empty list
        /// gives an empty string.
        /// </summary>
        public static string ToSerializeString(this List<string> list, string delimeter)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) result.Append(delimeter);
                result.Append(list[i]);
            }

            return result.ToString();
        }

        public static List<string> FromSerializeString(this string serializeString, string delimeter)
        {
            List<string> result = new List<string>();

            // Empty segments are dropped, so a;;b gives [a, b] and an empty string gives an empty
            // list; empty items written by ToSerializeString do not come back.
            string[] items = serializeString.Split(new string[] { delimeter }, StringSplitOptions.RemoveEmptyEntries);

            result.AddRange(items);

            return result;
        }

        public static List<string> ToStringList(object[] values, bool unique = false)
        {
            List<string> result = new List<string>(values.Length);

            foreach (object item in values)
            {
                if (item != null)
                {
                    string str = item.ToString();
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        // Uniqueness is checked on exact text against the list built so far.
                        if (!unique || !result.Contains(str))
                        {
                            result.Add(str);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps only items that survive ToStringList and parse as int, so [1, null, x, 2] gives
        /// [1, 2]. With unique, duplicates are removed by text before parsing, so 1 and 01 both
        /// stay.
        /// </summary>
        public static List<int> ToIntList(object[] values, bool unique = false)
        {
            List<string> prelist = ToStringList(values, unique);
            List<int> result = new List<int>();
            for (int i = 0; i < prelist.Count; i++)
            {
                int num;
                if (int.TryParse(prelist[i], out num))
                {
                    result.Add(num);
                }
            }

            return result;
        }
    }
}
