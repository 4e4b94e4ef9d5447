/*
 * Keeps a set of selected keys as strings, so keys with the same ToString count once, and converts
 * the set to and from a delimited string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GingerCore
{
    public class SelectedKeySet : ISelectedKeysSet
    {
        /// <summary>
        /// Replaces the contents. For "3;; 7" the parts are "3", "" and " 7"; the blank part is
        /// skipped and " 7" keeps its space. Blank input leaves the set empty, and input without
        /// the delimiter becomes one key.
        /// </summary>
        protected virtual void SetStringValue(string value)
        {
            _set.Clear();
            if (string.IsNullOrWhiteSpace(value))
                return;
            if (value.Contains(Delimeter))
            {
                foreach (string word in value.Split(Delimeter))
                {
                    if (string.IsNullOrWhiteSpace(word))
                        continue;
                    _set.Add(word);
                }
            }
            else
            {
                foreach(char c in value)
                {
                    if (c != Delimeter)
                        continue;
                    return;
                }
                _set.Add(value);
            }
        }

        /// <summary>
        /// Joins the keys in the hash set's enumeration order with the current delimiter.
        /// </summary>
        protected virtual string GetStringValue()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string id in _set)
            {
                if (sb.Length > 0)
                    sb.Append(Delimeter);
                sb.Append(id);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null and DBNull are ignored; other keys are stored by ToString, so the int 5 and the
        /// string "5" are one key.
        /// </summary>
        public void Add(object key)
        {
            if (ValueUtils.IsNullOrDBNull(key))
                return;
            _set.Add(key.ToString());
        }

        public void Remove(object key)
        {
            if (ValueUtils.IsNullOrDBNull(key))
                return;
            _set.Remove(key.ToString());
        }

        public bool Contains(object key)
        {
            if (ValueUtils.IsNullOrDBNull(key))
                return false;
            return _set.Contains(key.ToString());
        }

        public int Count
        {
            get { return _set.Count; }
        }

        public string StringValue
        {
            get { return GetStringValue(); }
            set { SetStringValue(value); }
        }

        HashSet<string> _set = new HashSet<string>();

        /// <summary>
        /// Used both for parsing and joining; changing it after loading affects only later
        /// conversions.
        /// </summary>
        public char Delimeter
        {
            get; set;
        } = ';';
    }
}
