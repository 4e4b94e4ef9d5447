/*
 * Key/value string store that round-trips through one text form. Entries live in a
 * case-insensitive sorted list, and reading SerializeString writes them as key=value pairs joined
 * by ';' in key order. Assigning SerializeString clears the store and rebuilds it from such text.
 * Add and the indexer setter overwrite an existing key, and reading a missing key gives an empty
 * string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GingerCore.Config
{
    public class ConfigKeyValueStringCollection: IConfigCollection 
    {
        /// <summary>
        /// Sorting puts the serialized output in key order, and the comparer makes "Name" and
        /// "NAME" the same entry.
        /// </summary>
        readonly SortedList<string, string> _dict = new SortedList<string, string> (StringComparer.CurrentCultureIgnoreCase);

        private string GetValue(string key)
        {
            if (_dict.ContainsKey(key)) return _dict[key];
            return string.Empty;
        }

        private string GetString()
        {
            StringBuilder sb = new StringBuilder();
            int cc = 0;
            foreach(string s in _dict.Keys)
            {
                if (cc > 0) sb.Append(";");
                sb.Append(s);
                sb.Append("=");
                // ';' внутри значения пишется как ';;'
                sb.Append(_dict[s].Replace(";", ";;"));
                cc++;
            }
            return sb.ToString();
        }

        private void SetString(string value)
        {
            _dict.Clear();
            if (string.IsNullOrEmpty(value)) return;
            // разделитель - одиночная ';' или последняя ';' нечётной серии, ';;' - это ';' значения
            string[] parts = Regex.Split(value, "(?<=(?<!;)(?:;;)*);(?!;)");
            for (int i = 0; i < parts.Length; i++)
            {
                AddPair(parts[i].Replace(";;", ";"));
            }
        }

        /// <summary>
        /// Splits at the first '=', so a value may itself contain '='. A piece without '=' is
        /// dropped, such as the empty piece after a trailing ';'. If a key appears twice in the
        /// text, the first value is kept.
        /// </summary>
        private void AddPair(string pair)
        {
            int eq = pair.IndexOf('=');
            if (eq < 0) return;
            string key = pair.Substring(0, eq);
            if (_dict.ContainsKey(key)) return;
            string val = pair.Substring(eq + 1);
            _dict.Add(key, val); 
        }

        public string SerializeString
        {
            get { return GetString(); }
            set { SetString(value); }
        }

        public void Add(string key, object value)
        {
            // A null value is stored as an empty string, so it reads back the same as a missing
            // key.
            if (value == null)
            {
                if (_dict.ContainsKey(key)) _dict[key] = string.Empty;
                else 
                    _dict.Add(key, string.Empty);
                return;
            }

            if (_dict.ContainsKey(key)) _dict[key] = value.ToString();
            else
                _dict.Add(key, value.ToString());
        }

        public void Remove(string key)
        {
            if (_dict.ContainsKey(key)) _dict.Remove(key);
        }

        public int Count
        {
            get { return _dict.Count;}
        }

        public string [] Keys
        {
            get { return _dict.Keys.ToArray(); }
        }

        public string GetKeyByIndex(int index)
        {
            return _dict.Keys[index];
        }

        public string this [string key]
        {
            get { return GetValue(key);}
            set{ Add(key, value); }
        }
    }
}
