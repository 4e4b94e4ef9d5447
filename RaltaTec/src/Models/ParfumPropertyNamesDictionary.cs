/*
 * Maps each name or translation, ignoring case, to the set of items that carry it, and feeds every
 * multi-word name to a joiner. Append indexes an item. GetOrderedLexems splits an input and lets
 * the joiner combine the tokens. The right-to-left search tests every contiguous run of those
 * tokens as a key, skips items listed in _exceptedID, sorts the candidates, and removes candidates
 * named in an earlier candidate's exceptions. Subclasses fill _exceptedID just before a
 * right-to-left search, and the search clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.ZenlaTo;


namespace RaltaTec.Models
{
    public class ParfumPropertyNamesDictionary<T> : Dictionary<string, HashSet<T>> where T : IZenlaToGingerItem
    {
        private RaltaTec.ZenlaToCore.LexemJoinManager _joiner = new ZenlaToCore.LexemJoinManager();
        /// <summary>
        /// Item ids that AddRelevantRightToLeft skips.
        /// </summary>
        protected List<long> _exceptedID = new List<long>();
        public ParfumPropertyNamesDictionary() : base(StringComparer.CurrentCultureIgnoreCase)
        {

        }
        /// <summary>
        /// A name shared by several items maps to all of them, and each item is stored only once
        /// per name.
        /// </summary>
        private void addLexem( string lexem,T item)
        {
            if (ContainsKey(lexem))
            {
                if (!this[lexem].Contains(item))
                {
                    this[lexem].Add(item);
                }
            }
            else
            {
                var hs = new HashSet<T>();
                hs.Add(item);
                Add(lexem, hs);
            }
            if (lexem.Contains(' '))
            {
                _joiner.AppendSource(lexem);
            }
        }
        private IOrderedEnumerable<string> getSortedArray(string[] lexems)
        {
            return lexems.OrderBy((s) => { return s; });
        }
        private string getConcat(IOrderedEnumerable<string> values)
        {
            return String.Concat(values);
        }
        /// <summary>
        /// Builds a key that ignores token order: ["b","a"] gives "ab". ["a","b"] and ["ab"] give
        /// the same key.
        /// </summary>
        protected string GetHashKey(string[] lexems)
        {

            return getConcat(getSortedArray(lexems));
        }

        /// <summary>
        /// Joins tokens 0 through rightEnd with single spaces: ["A","B","C"] with 1 gives "A B".
        /// </summary>
        private string getTestingKey(string[] orderedLexem, int rightEnd)
        {
            StringBuilder sb = new StringBuilder();
            for (int j = 0; j <= rightEnd; j++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(orderedLexem[j]);

            }
            return sb.ToString();
        }

        /// <summary>
        /// Sorts by start and then by length, both ascending. The caller reverses the result, so
        /// the rightmost and longest candidates come first.
        /// </summary>
        private static int sort_parfum_properties_right_to_left(ParfumPropertyLexem<T> item1, ParfumPropertyLexem<T> item2)
        {
           if (item1.Start == item2.Start)
            {
                return item1.Length.CompareTo(item2.Length);
            }
           return item1.Start.CompareTo(item2.Start);
        }

        /// <summary>
        /// Sorts by ascending start, then by longer length first, then by more spaces first.
        /// </summary>
        private static int sort_parfum_properties_left_to_right(ParfumPropertyLexem<T> item1, ParfumPropertyLexem<T> item2)
        {
            if (item1.Start == item2.Start)
            {
                if (item1.Length == item2.Length)
                {
                    return item1.SpacesCount.CompareTo(item2.SpacesCount)*-1;
                }
                return item1.Length.CompareTo(item2.Length) * -1;
            }
            return item1.Start.CompareTo(item2.Start);
        }

        private bool EqualByLexems(string[] keyLexems,string name)
        {
            if (!name.Contains(' '))
            {
                return false;
            }
            var nameLexems = new List<string>(StringUtils.Tokenize(name, StringUtils.TokenizeDelimeters()));
            if (keyLexems.Length != nameLexems.Count)
            {
                return false;
            }
            foreach (var k in keyLexems)
            {
                if (!nameLexems.Contains(k, StringComparer.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
        private bool ContainsLexems(string key, out HashSet<T> result)
        {
            string[] keyLexems = null;
            result = null;
            foreach (var e in Keys)
            {
                result = this[e];
                if (key.Equals(e, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                if (!key.Contains(' '))
                {
                    continue;
                }
                if (keyLexems == null)
                {
                    keyLexems = StringUtils.Tokenize(key, StringUtils.TokenizeDelimeters());
                }
                if (EqualByLexems(keyLexems, e))
                {
                    return true;
                }
            }
            return false;
        }
        public void Append(T item)
        {
            addLexem(item.base_name, item);
            if (item.translations != null)
            {
                foreach (var i in item.translations)
                {
                    addLexem(i, item);
                }
            }
        }

        public string[] GetOrderedLexems(string source)
        {

            var al = source.Split(StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries);
            
            
            return _joiner.Combine(al,false);
        }

        /// <summary>
        /// For ["A","B"] it tests "A B" and "A" at start 0, then recurses and tests "B" at start 1.
        /// Each candidate's Length is i + 1 tokens.
        /// </summary>
        protected void AddRelevantRightToLeft(string[] orderedLexems, List<ParfumPropertyLexem<T>> result, int startPosition)
        {
            if (orderedLexems == null)
            {
                return;
            }
            if (orderedLexems.Length == 0)
            {
                return;
            }

            for (int i = orderedLexems.Length - 1; i >= 0; i--)
            {
                var key = getTestingKey(orderedLexems, i);
                if (ContainsKey(key))
                {
                    foreach (var t in this[key])
                    {
                        if (_exceptedID.Contains(t.ItemID))
                        {
                            continue;
                        }
                        var pl = new ParfumPropertyLexem<T>(key, t, startPosition, i + 1);
                        result.Add(pl);
                    }
                }
            }
            // The recursion stops once a single token has been tested.
            var newArr = new string[orderedLexems.Length - 1];
            if (newArr.Length == 0)
            {
                return;
            }
            for (int j = 1; j < orderedLexems.Length; j++)
            {
                newArr[j - 1] = orderedLexems[j];
            }

            AddRelevantRightToLeft(newArr, result, startPosition + 1);

        }

        private void AddRelevantLeftToRight(string[] orderedLexems, List<ParfumPropertyLexem<T>> result, int startPosition)
        {
            if (orderedLexems == null ) { return; }
            if( orderedLexems.Length == 0) { return; }

            for (int i = startPosition; i< orderedLexems.Length; i++)
            {
                var key = getTestingKey(orderedLexems, i);
                if (ContainsKey(key))
                {
                    foreach (var t in this[key])
                    {
                        var pl = new ParfumPropertyLexem<T>(key, t, startPosition, i + 1);
                        result.Add(pl);
                    }
                }
                HashSet<T> hs;
                if (ContainsLexems(key,out hs))
                {
                    foreach (var t in hs)
                    {
                        var pl = new ParfumPropertyLexem<T>(key, t, startPosition, i + 1);
                        result.Add(pl);
                    }
                }
            }
            var newArr = new string[orderedLexems.Length - 1];
            if (newArr.Length == 0)
            {
                return;
            }
            for (int j = 1; j < orderedLexems.Length; j++)
            {
                newArr[j - 1] = orderedLexems[j];
            }

            AddRelevantLeftToRight(newArr, result, startPosition + 1);
        }

        /// <summary>
        /// Searches only from startPosition onward, so an exception removes only a candidate that
        /// sorts after the item listing it. Only the first matching text is returned.
        /// </summary>
        private ParfumPropertyLexem<T> getExcept(List<ParfumPropertyLexem<T>> collection, string except, int startPosition)
        {
            for (int i = startPosition; i < collection.Count; i++)
            {
                if (collection[i].Lexem.Equals(except, StringComparison.CurrentCultureIgnoreCase))
                {
                    return collection[i];
                }
            }
            return null;
        }

        public List<ParfumPropertyLexem<T>> FindRelevantRightToLeft(string[] orderedLexem)
        {
            List<ParfumPropertyLexem<T>> result = new List<ParfumPropertyLexem<T>>();



            AddRelevantRightToLeft(orderedLexem, result,0);
            result.Sort(sort_parfum_properties_right_to_left);
            // After the reverse, candidates are ordered by start descending, then by length
            // descending.
            result.Reverse();

            // The set collects each candidate once. Removal waits until after the loop so the
            // indices used by getExcept stay stable.
            HashSet<ParfumPropertyLexem<T>> excepted = new HashSet<ParfumPropertyLexem<T>>();

            for (int i = 0; i < result.Count; i++)
            {
                var item = result[i];
                var exceptions = item.Item.exceptions;
                if (exceptions == null)
                {
                    continue;
                }
                if (exceptions.Length == 0)
                {
                    continue;
                }

                foreach (var ex in exceptions)
                {
                    var exceptedItem = getExcept(result, ex, i + 1);
                    if (exceptedItem != null)
                    {
                        excepted.Add(exceptedItem);
                    }
                }
            }
            foreach (var item in excepted)
            {
                result.Remove(item);
            }
            // Clears the exclusions so they apply only to this search.
            _exceptedID.Clear();
            return result;
        }

        /// <summary>
        /// Gathers the same candidates but orders them leftmost first, with longer and more-spaced
        /// matches ahead. Exceptions therefore remove candidates further to the right.
        /// </summary>
        public List<ParfumPropertyLexem<T>> FindRelevantLeftToRight(string[] orderedLexem)
        {
            List<ParfumPropertyLexem<T>> result = new List<ParfumPropertyLexem<T>>();

            AddRelevantRightToLeft(orderedLexem, result,0);
            result.Sort(sort_parfum_properties_left_to_right);
            HashSet<ParfumPropertyLexem<T>> excepted = new HashSet<ParfumPropertyLexem<T>>();

            for (int i = 0; i < result.Count; i++)
            {
                var item = result[i];
                var exceptions = item.Item.exceptions;
                if (exceptions == null)
                {
                    continue;
                }
                if (exceptions.Length == 0)
                {
                    continue;
                }

                foreach (var ex in exceptions)
                {
                    var exceptedItem = getExcept(result, ex, i + 1);
                    if (exceptedItem != null)
                    {
                        excepted.Add(exceptedItem);
                    }
                }

            }
            foreach (var item in excepted)
            {
                result.Remove(item);
            }
            return result;
        }
    }
}
