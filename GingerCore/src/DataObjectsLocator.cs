/*
 * Finds the positions in a data-objects collection whose display text for one chosen field matches
 * a pattern, ignoring case under the current culture. FetchResult fills ResultList and remembers
 * the field. GetResultDisplayName and GetResultDataObjectIndex then turn a position in that list
 * back into text or a collection index, so FetchResult must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore
{
    // Класс организует поиск объектов в коллекции данных
    public class DataObjectsLocator
    {
        /// <summary>
        /// Collection indices of the matches, in ascending collection order; each FetchResult
        /// replaces them.
        /// </summary>
        public List<int> ResultList  = new List<int>();

        public enum SearchMethod
        {
            exactly,
            fromBegin,
            fromEnd,
            anyPart
        }

        private IGingerDataObjectsCollection _collection;

        public DataObjectsLocator(IGingerDataObjectsCollection collection)
        {
            _collection = collection;
        }

        
        private static int compare_data_fields(DataField f1, DataField f2)
        {
            return f1.Caption.CompareTo(f2.Caption);
        }

        /// <summary>
        /// Offers only visible comparer fields, sorted by Caption, and an empty array when there is
        /// no collection.
        /// </summary>
        public DataField[] GetAvailableFields()
        {
            if (_collection == null) { return new DataField[0]; }
            List<DataField> r = new List<DataField>();
            foreach (DataField df in _collection.DataFields)
            {
                if (df.Visible && df.IsComparer) r.Add(df as DataField);
            }
            r.Sort(compare_data_fields);
            return r.ToArray();
        }

        public DataField[] Fields { get;}

        /// <summary>
        /// Compares displayed text, not stored values, and skips blank display texts, so an empty
        /// pattern with exactly finds nothing. Any method other than the first three is treated as
        /// anyPart. Example: for text "Cab" and pattern "ab", fromEnd and anyPart match, while
        /// fromBegin and exactly do not.
        /// </summary>
        public void FetchResult(string pattern, SearchMethod method, DataField searchField)
        {
            ResultList.Clear();
            _selectedField = searchField;
            for (int i = 0; i < _collection.Count; i++)
            {
                object val = _collection.GetValue(searchField, i);
                string sval = searchField.GetDisplayValue(val);
                if (String.IsNullOrWhiteSpace(sval)) continue;
                if (method == SearchMethod.exactly)
                {
                    if (pattern.Equals(sval, StringComparison.CurrentCultureIgnoreCase))
                    {
                        ResultList.Add(i);
                    }
                }
                else if (method == SearchMethod.fromBegin)
                {
                    if (sval.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    {
                        ResultList.Add(i);
                    }
                }
                else if (method == SearchMethod.fromEnd)
                {
                    if (sval.EndsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    {
                        ResultList.Add(i);
                    }
                }
                else if (sval.Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                {
                    ResultList.Add(i);
                }
            }
        }

        private DataField _selectedField = null;

        /// <summary>
        /// Recomputes the text from the collection, so it shows current values; a position outside
        /// the results gives an empty string.
        /// </summary>
        public string GetResultDisplayName(int resultIndex)
        {
            if (resultIndex < 0 || resultIndex >= ResultList.Count)
            {
                return string.Empty;
            }
            return _selectedField.GetDisplayValue(_collection.GetValue(_selectedField, ResultList[resultIndex]));
        }

        /// <summary>
        /// -1 marks a position outside the current results.
        /// </summary>
        public int GetResultDataObjectIndex(int resultIndex)
        {
            if (resultIndex < 0 || resultIndex >= ResultList.Count)
            {
                return -1;
            }
            return ResultList[resultIndex];
        }

    }
}
