/*
 * Maps string values taken from chosen row fields to the rows that hold them, for exact and
 * partial lookups. AddOfferRow and ResetIndex fill the map through AddKey. RemoveOfferRow and
 * RemoveKey take rows out and delete any key left with no rows. The Select methods and GetLexems
 * read the map. Keys are compared case-insensitively under the current culture, so "abc" and "ABC"
 * share one list.
 */
using System;
using System.Collections.Generic;
using GingerCore;

namespace RaltaTec
{
    public class IndexArticuls
    {
        private readonly Dictionary<string, List<IOfferRow>> _dict = new Dictionary<string, List<IOfferRow>>(StringComparer.CurrentCultureIgnoreCase);

        public bool IndexCreated
        {
            // True once any key exists; an index built only from rows with empty values stays
            // false.
            get { return (_dict.Count > 0); }
        }

        public bool Contains(string value)
        {
            return _dict.ContainsKey(value);
        }

        internal void AddKey(string value, IOfferRow row)
        {
            if (_dict.ContainsKey(value))
            {
                _dict[value].Add(row);
            }
            else
            {
                var newRows = new List<IOfferRow>();
                newRows.Add(row);
                _dict.Add(value, newRows);
            }
        }

        /// <summary>
        /// Each distinct value of a row is indexed once: values already seen in upper case are
        /// skipped, so a row whose two fields hold "ab" and "AB" appears only once in that key's
        /// list. Empty values are not indexed, and calling this again for the same row adds the row
        /// again.
        /// </summary>
        internal void AddOfferRow(int[] fieldsID, IOfferRow row)
        {
            string[] values = row.GetStringValues(fieldsID);
            List<string> tmp = new List<string>();
            for (int i = 0; i < values.Length; i++)
            {
                if (!String.IsNullOrEmpty(values[i]) && !tmp.Contains(values[i].ToUpper()))
                {
                    AddKey(values[i], row);
                    tmp.Add(values[i].ToUpper());
                }

            }
            tmp.Clear();
        }

        /// <summary>
        /// Scans every key, because there is no reverse map from a row to its keys. List.Remove
        /// drops only the first occurrence of the row.
        /// </summary>
        internal void RemoveOfferRow(IOfferRow row)
        {
            var emptyLines = new List<string>();
            foreach (var key in _dict.Keys)
            {
                if (_dict[key].Contains(row))
                {
                    _dict[key].Remove(row);

                    if (_dict[key].Count == 0)
                    {
                        emptyLines.Add(key);
                    }
                }

            }
            // Keys are deleted after the scan because removing entries from _dict while
            // enumerating its Keys would throw.
            foreach (string key in emptyLines)
            {
                _dict.Remove(key);
            }
        }

        /// <summary>
        /// Rebuilds the index from scratch, so rows indexed earlier but absent from rows are gone
        /// afterwards.
        /// </summary>
        internal void ResetIndex(List<IOfferRow> rows, int[] indexFieldsID)
        {
            Clear();
            for (int i = 0; i < rows.Count; ++i)
            {
                AddOfferRow(indexFieldsID, rows[i]);
            }
        }

        internal void RemoveKey(string value, IOfferRow row)
        {
            if (_dict.ContainsKey(value) && _dict[value].Contains(row))
            {
                _dict[value].Remove(row);
                if (_dict[value].Count == 0)
                {
                    _dict.Remove(value);
                }
            }
        }

        public List<IOfferRow> Select(string value)
        {
            if (Contains(value))
            {
                // Returns the stored list itself, so any change the caller makes to it alters the
                // index.
                return _dict[value];
            }

            return new List<IOfferRow>();
        }

        /// <summary>
        /// Returns the union of rows for all given values that exist as keys. Values with no key
        /// are skipped, and if none match the result is an empty set. The set compares rows using
        /// IOfferRow's own equality.
        /// </summary>
        public HashSet<IOfferRow> SelectHash(string[] values)
        {
            HashSet<IOfferRow> ret = null;

            for (int i = 0; i < values.Length; i++)
            {
                if (_dict.ContainsKey(values[i]))
                {
                    if (ret == null)
                    {
                        ret = new HashSet<IOfferRow>(_dict[values[i]]);
                    }
                    else
                    {
                        ret.UnionWith(_dict[values[i]]);
                    }

                }
            }
            if (ret == null)
            {
                ret = new HashSet<IOfferRow>();
            }
            return ret;
        }


        public void Clear()
        {
            _dict.Clear();
        }

        public string[] GetLexems()
        {
            string[] ret = new string[_dict.Count];
            _dict.Keys.CopyTo(ret, 0);
            return ret;
        }

        /// <summary>
        /// Checks each key against template in order: prefix first, then suffix if checkEnds is
        /// set, then substring if checkContains is set, adding each key at most once. An empty
        /// template matches every key as a prefix.
        /// </summary>
        public string[] GetLexems(string template, bool checkContains = false,bool checkEnds = false)
        {
            List<string> ret = new List<string>();
            foreach (var key in _dict.Keys)
            {
                if (key.StartsWith(template, StringComparison.CurrentCultureIgnoreCase))
                {
                    ret.Add(key);
                    continue;
                }

                if (checkEnds && key.EndsWith(template, StringComparison.CurrentCultureIgnoreCase))
                {
                    ret.Add(key);
                    continue;
                }
                if (checkContains)
                {
                    if (key.IndexOf(template, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        ret.Add(key);
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Collects every key that contains template anywhere, which also covers prefix and suffix
        /// matches, then unions their rows.
        /// </summary>
        public HashSet<IOfferRow> SelectAllEntries(string template)
        {
            string[] values = GetLexems(template, true, false);

            return SelectHash(values);
        }
    }
}
