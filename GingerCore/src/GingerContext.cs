/*
 * Provides a sorted, case-insensitive name/value bag used as a parameter and value context. Keys
 * are normalized so that a leading '@' is dropped on both store and lookup. Constructors fill it
 * from a data row, chosen row columns, reflected properties or another context. Methods then read
 * values with null or DBNull fallbacks, merge contexts, parse simple 'key=value' text and XML, and
 * export to a one-row DataTable or a ';'-separated string. ReplaceContextByValues and
 * ExtractStringEntries handle '[Key]' placeholders in text, and StringEntry exposes the same
 * parsing with its own replacement step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GingerCore
{
    public class GingerContext:IGingerValuesContext
    {
        /// <summary>
        /// Keys compare with the current culture ignoring case and enumerate in sorted order, which
        /// fixes the column order of ToTable and the pair order of GetCsvString.
        /// </summary>
        private readonly SortedDictionary<string, object> _dict = 
            new SortedDictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);

        
        public GingerContext()
        {


        }

        public GingerContext(string ignoredPrefix)
        {
            IgnoredPrefix = ignoredPrefix;
        }

        public GingerContext(string key, object value)
        {
            Add(key, value);
        }

        /// <summary>
        /// Takes every column of the row. A later column whose name differs only in case, or by a
        /// leading '@', overwrites the earlier one.
        /// </summary>
        public GingerContext(DataRow row)
        {
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
               
                this.AddOrUpdate(row.Table.Columns[i].ColumnName, row[i]);
            }

        }

        /// <summary>
        /// Only keys that name a column of the row are taken; other keys are skipped without error.
        /// </summary>
        public GingerContext(string[] keys, DataRow row)
        {
            foreach (var key in keys)
            {
                if (row.Table.Columns.IndexOf(key) >= 0)
                {
                   
                    AddOrUpdate(key, row[key]);
                }
            }
        }

        /// <summary>
        /// Constructor creates Ginger Context with properties of the object tagged for attribute
        /// </summary>
        /// <param name="inst">instance of object</param>
        /// <param name="propertyAttribute">attribute of property</param> 
        public GingerContext(object inst, Type propertyAttribute)
        {
            var props = ReflectionUtils.ExtractPropertiesByAttribute(inst.GetType(), propertyAttribute);
            // Property names become keys and their values are read once here, so later property
            // changes do not reach the context.
            foreach (var pInfo in props)
            {
                Add(pInfo.Name, pInfo.GetValue(inst));
            } 
        }
        /// <summary>
        /// Constructor creates Ginger Context with all properties of the item
        /// </summary>
        /// <param name="item">instance of object implement IGingerItem</param>
        public GingerContext(IGingerItem item)
        {
            // Reads every public property of the runtime type, not only those declared by
            // IGingerItem.
            foreach (var pInfo in item.GetType().GetProperties())
            {
                Add(pInfo.Name, pInfo.GetValue(item));
            }
        }

        /// <summary>
        /// Constructor creates Ginger Context with copying the values from existed context
        /// </summary>
        /// <param name="sourceContext">context to copy the values from</param>
        public GingerContext(IGingerValuesContext sourceContext)
        {
            // A null or empty source leaves the new context empty.
            if(sourceContext==null)
            {
                return;
            }
            if (sourceContext.IsEmpty)
            {                
               return;
            }
            foreach (var skey in sourceContext.Keys)
            {
                Add(skey, sourceContext[skey]);
            }
        }







        /// <summary>
        /// Never fails on duplicates: an existing key, after '@' normalization and case folding, is
        /// overwritten.
        /// </summary>
        public void Add(string key, object value)
        {
            AddOrUpdate(key, value);
        }

        /// <summary>
        /// Skips blank keys and null or DBNull values, so an existing entry is never overwritten
        /// with a missing value.
        /// </summary>
        public void AddNotEmpty(string key, object value)
        {
            if(string.IsNullOrWhiteSpace(key))
            {
                return;
            }
            if(ValueUtils.IsNullOrDBNull(value))
            {
                return;
            }
            Add(key, value);
        }

        public void Remove(string key)
        {
            string checkedKey = GetCheckedKey(key);
            if (_dict.ContainsKey(checkedKey))
            {
                _dict.Remove(checkedKey);
            }
        }
        
        /// <summary>
        /// Null or empty keys are reported absent before any normalization.
        /// </summary>
        public bool Contains(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            return _dict.ContainsKey(GetCheckedKey(key));
        }

        public string[] Keys
        {
            get
            {
                return GetKeys();
            }
        }

        /// <summary>
        /// Missing keys and keys stored with null both return null, so the indexer cannot tell them
        /// apart; Contains can.
        /// </summary>
        private object GetThis(string key)
        {
            string checkedKey = GetCheckedKey(key);
            if (_dict.ContainsKey(checkedKey))
            {
                return _dict[checkedKey];
            }
            return null;
        }

        /// <summary>
        /// True when every value counts as empty by ValueUtils.IsNullOrEmpty, and also when there
        /// are no entries at all.
        /// </summary>
        private bool getAllValuesIsEmpty()
        {
            foreach(string key in _dict.Keys)
            {
                if(!ValueUtils.IsNullOrEmpty(_dict[key]))
                {
                    return false;
                }
            }
            return true;
        }


        public object this[string key]  // indexer declaration
        {
            get
            {
                return GetThis(key);               
            }
        }

        public string IgnoredPrefix { get; set; }

        public bool IsEmpty { get { return _dict.Keys.Count==0; } }

        public bool IsAllValuesEmpty { get { return getAllValuesIsEmpty(); } }

        /// <summary>
        /// Replaces each '[Key]' placeholder whose key is present with the value's ToString.
        /// Placeholders for missing keys or null values stay as written. Example: with Id=5, 'WHERE
        /// id=[Id] AND x=[X]' becomes 'WHERE id=5 AND x=[X]'. string.Replace swaps every occurrence
        /// of the same placeholder at once.
        /// </summary>
        public string ReplaceContextByValues(string sourceString)
        {    
            StringEntry[] entries=ExtractStringEntries(sourceString);

            for (int j = 0; j < entries.Length; j++)
            {
                if (this.Contains(entries[j].KeyEntry))
                {
                    object currOV = GetThis(entries[j].KeyEntry);
                    if (currOV != null)
                    {
                        sourceString = sourceString.Replace(entries[j].FullEntry, currOV.ToString());
                    }
                }
            }
            return sourceString;
        }

        /// <summary>
        /// Builds a one-row table with one column per key in sorted order, typed by the value's
        /// runtime type or object for null. AcceptChanges leaves the row Unchanged.
        /// </summary>
        public DataTable ToTable(string tableName)
        {           
            DataTable table = new DataTable(tableName);
            foreach(string key in _dict.Keys)
            {
                // Create new DataColumn, set DataType 
                // and ColumnName and add to DataTable.    
                DataColumn column = new DataColumn(key, _dict[key] == null ? typeof(object) : _dict[key].GetType());                  
                // Add the Column to the DataColumnCollection.
                table.Columns.Add(column);
            }

            DataRow row= table.NewRow();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Null values are stored as DBNull, the form a DataRow cell uses for a missing
                // value.
                row[i] = this[table.Columns[i].ColumnName] ?? System.DBNull.Value;
            }
            table.Rows.Add(row);
            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// Parses 'k1=v1;k2=v2' into string values. Pairs without exactly one '=' are dropped, so
        /// 'a=b=c' or 'flag' add nothing, and empty segments from ';;' are skipped.
        /// </summary>
        public void ReadCsvString(string value, bool clearBefore)
        {
            if(clearBefore)
            {
                this.Clear();
            }
            string[] items = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string item in items)
            {
                string[] values=item.Split(new char[] { '=' });
                if(values.Length==2)
                {
                    this.Add(values[0], values[1]);
                }
            }
        }

        /// <summary>
        /// Writes the format ReadCsvString reads, keys in sorted order. Null values append nothing,
        /// and ';' or '=' inside values is written as is.
        /// </summary>
        public string GetCsvString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in _dict.Keys)
            {
                if(sb.Length>0)
                {
                    sb.Append(";");
                }
                sb.Append(key);
                sb.Append("=");
                sb.Append(_dict[key]);
            }
            return sb.ToString();
        }

        public void Clear()
        {
            _dict.Clear();
        }

        /// <summary>
        /// Returns DBNull only for missing keys; a stored null comes back as null.
        /// </summary>
        public object GetValueOrDBNull(string key)
        {
            string checkedKey = GetCheckedKey(key);            
            if (_dict.ContainsKey(checkedKey))
            {
                return _dict[checkedKey];
            }
            return System.DBNull.Value;
        }

        /// <summary>
        /// Missing keys and null values both give an empty string.
        /// </summary>
        public string GetStringOrEmpty(string key)
        {
            string checkedKey = GetCheckedKey(key);
            if (_dict.ContainsKey(checkedKey))
            {
                if(_dict[checkedKey]==null)
                {
                    return string.Empty;
                }
                return _dict[checkedKey].ToString();
            }
            return string.Empty;
        }

        public string GetStringOrDefault(string key, string defaultValue)
        {
            string checkedKey = GetCheckedKey(key);
            if (_dict.ContainsKey(checkedKey))
            {
                if (_dict[checkedKey] == null)
                {
                    return defaultValue;
                }
                return _dict[checkedKey].ToString();
            }
            return defaultValue;
        }

        /// <summary>
        /// Copies entries into string properties of inst whose names match a key, with '@'
        /// normalization and case folding. With notEmpty, blank or whitespace values leave the
        /// property unchanged.
        /// </summary>
        public void FillStringProperties(object inst, bool notEmpty=true)
        { 
            foreach(PropertyInfo pInfo in inst.GetType().GetProperties())
            {
                if(pInfo.PropertyType.Equals(typeof(string)))
                {
                    string value=GetCheckedKey(pInfo.Name);
                    if(_dict.ContainsKey(value))
                    {
                        string strV=ValueUtils.ValueToString(_dict[value]);
                        if(!notEmpty || !string.IsNullOrWhiteSpace(strV))
                        {
                            pInfo.SetValue(inst, strV);
                        }
                    }                  
                }
            }
        }

        /// <summary>
        /// Merges another context into this one. New keys are added, and existing keys are
        /// overwritten only when overWrite is true.
        /// </summary>
        public void Join(IGingerValuesContext mergeContext, bool overWrite = true)
        {
            if(mergeContext==null)
            {
                return;
            }
            foreach(var key in mergeContext.Keys)
            {
                if(this.Contains(key))
                {
                    if(overWrite)
                    {
                        _dict[key] = mergeContext[key];
                    }
                }
                else
                {
                    Add(key, mergeContext[key]);
                }
            }
        }

        /// <summary>
        /// Parses filters like 'A = 1 AND B = 2' into trimmed pairs. The separator must be ' AND '
        /// in uppercase with spaces. A part with zero or several '=' is ignored, and empty sides
        /// are removed by the split, so 'A=' adds nothing.
        /// </summary>
        public void ParseConfigFilter(string filterString)
        {
            string[] filters = filterString.Split(new string[] { " AND " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string filter in filters)
            {
                string[] values = filter.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 2)
                {
                    this.Add(values[0].Trim(), values[1].Trim());
                }
            }
        }

        /// <summary>
        /// Appends variant to an existing non-blank value with the delimiter, giving e.g. 'x;y';
        /// otherwise it sets or adds the value.
        /// </summary>
        private void AddVariantString(string key, string variant, string delimeter = ";")
        {
            if (Keys.Contains(key,StringComparer.CurrentCultureIgnoreCase))
            {
                string currV=_dict[key].ToString();
                if (!string.IsNullOrWhiteSpace(currV))
                {
                    _dict[key] = currV + delimeter + variant;
                }
                else
                {
                    _dict[key] = variant;
                }
            }
            else
            {
                this.Add(key, variant);
            }
        }

        /// <summary>
        /// Collects 'Type = A OR Type = B' into one key holding 'A;B', the multi-value form that
        /// EnumContains reads.
        /// </summary>
        public void ParseConfigFilterVariants(string filterString)
        {
            string[] filters = filterString.Split(new string[] { " OR " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string filter in filters)
            {
                string[] values = filter.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 2)
                {
                    AddVariantString(values[0].Trim(), values[1].Trim());
                }
            }
        }

        /// <summary>
        /// Checks whether the key's value, a single name or a ';'-separated list, includes
        /// enumValue once both are parsed as enumType. Example: stored 'Read;Write' with enumValue
        /// Write gives true. Enum.Parse throws on names not defined in the enum.
        /// </summary>
        public bool EnumContains(string key, Type enumType, object enumValue)
        {
            if(!Keys.Contains(key,StringComparer.CurrentCultureIgnoreCase))
            {
                return false;
            }
            object value = _dict[key];
            if(ValueUtils.IsNullOrDBNull(value))
            {
                return false;
            }
            if(ValueUtils.IsNullOrDBNull(enumValue))
            {
                return false;
            }
            string svalue=value.ToString();
            if(svalue.Contains(";"))
            {
                string[] svalues = svalue.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach(string item in svalues)
                {
                    if(Enum.Parse(enumType, enumValue.ToString()).Equals(Enum.Parse(enumType, item)))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (Enum.Parse(enumType, enumValue.ToString()).Equals(Enum.Parse(enumType, svalue)))
                {
                    return  true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves values written as '[PropertyName]' to that property's current value on inst.
        /// Other values, and names with no public property, are left unchanged. Keys are copied to
        /// an array first because the dictionary is written inside the loop.
        /// </summary>
        public void ReplaceEntryByPropertyValue(object inst)
        {
            Type instType = inst.GetType();
            if(instType==null)
            {
                return;
            }
            foreach (string key in _dict.Keys.ToArray())
            {
                if (_dict[key] != null)
                {
                    string currStrV = _dict[key].ToString();
                    if (currStrV.StartsWith("[") && currStrV.EndsWith("]"))
                    {
                        string propName = currStrV.Substring(1, currStrV.Length - 2);
                        PropertyInfo property = instType.GetProperty(propName);
                        if (property != null)
                        {
                            _dict[key] = property.GetValue(inst);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies sourceKey from source under key as a string; with notEmptyOnly, blank values are
        /// not imported.
        /// </summary>
        public void ImportStringKeyValue(string key, string sourceKey, GingerContext source, bool notEmptyOnly = true)
        {
            if(string.IsNullOrWhiteSpace(key))
            {
                return;
            }
            if(source.Contains(sourceKey))
            {
                string value=source.GetStringOrEmpty(sourceKey);
                if(notEmptyOnly && string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                this.Add(key, value);
            }
        }

        /// <summary>
        /// Reads each direct child element of the root as a key, with its inner text as the value;
        /// nested elements contribute only their text. With overWrite false, existing keys keep
        /// their values. A null XmlResolver stops external resources from being resolved while
        /// loading.
        /// </summary>
        public void ImportXML(string xmlText, bool overWrite = true)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlText);
            System.Xml.XmlNodeList childNodes = doc.DocumentElement.ChildNodes;
            foreach (System.Xml.XmlNode node in childNodes)
            {
                if (node.NodeType == System.Xml.XmlNodeType.Element && (!Contains(node.Name) || overWrite))
                {
                    Add(node.Name, node.InnerText);
                }
            }
        }

        #region PRIVATE       
        


        /// <summary>
        /// Constructors and Add route their writes through here, so '@' normalization happens in
        /// one place and the dictionary's comparer handles case.
        /// </summary>
        private void AddOrUpdate(string key, object value)
        {
            string checkedKey = GetCheckedKey(key);
            if (_dict.ContainsKey(checkedKey))
            {
                _dict[checkedKey] = value;
            }
            else
            {
                _dict.Add(checkedKey, value);
            }
        }

        private string GetCheckedKey(string key)
        {
            if(key.StartsWith("@"))
            {
                return key.Substring(1);
            }
            return key;
        }

        /// <summary>
        /// Scans for '[' ... ']' pairs. A new '[' restarts the entry, so in 'a[[b]' the entry is
        /// '[b]' with Start 2 and End 4. A ']' with no open '[' is ignored, as is an unclosed '['.
        /// The second pass fills FullEntry with the brackets and KeyEntry without them, so '[]'
        /// yields an empty key. StringEntry is a class, so updating currEntry updates the list
        /// item.
        /// </summary>
        internal static StringEntry[] ExtractStringEntries(string value)
        {
            List<StringEntry> output = new List<StringEntry>();
            bool entryStart = false;
            int startIndex = -1;            
            for (int i = 0; i < value.Length; i++)
            {                
                if(value[i].Equals('['))
                {
                    entryStart = true;
                    startIndex = i;                    
                }
                else if (value[i].Equals(']'))
                {                    
                    if(entryStart)
                    {
                        StringEntry newEntry = new StringEntry();
                        newEntry.Start = startIndex;
                        newEntry.End = i;
                        output.Add(newEntry);
                        startIndex = -1;
                        entryStart = false;
                    }
                }               
            }
            for (int i = 0; i < output.Count; i++)
            {
                StringEntry currEntry=output[i];
                currEntry.FullEntry = value.Substring(currEntry.Start, currEntry.End + 1- currEntry.Start);
                currEntry.KeyEntry= currEntry.FullEntry.Substring(1, currEntry.FullEntry.Length-2);                
            }
            return output.ToArray();
        }

        private string[] GetKeys()
        {
            return _dict.Keys.ToArray();
        }
        #endregion





        /// <summary>
        /// Returns a new instance on each call, so callers can fill it without affecting one
        /// another.
        /// </summary>
        public static GingerContext Empty()
        {
            return new GingerContext();
        }
    }

    /// <summary>
    /// Describes one '[Key]' placeholder. Start and End are the bracket indices, FullEntry includes
    /// the brackets, KeyEntry excludes them, and ReplaceValue is set by callers before Replace.
    /// </summary>
    public class StringEntry
    {
        public string FullEntry;
        public string KeyEntry;
        public int Start;
        public int End;
        public string ReplaceValue;

        /// Вхождения вида [Key] в строке
        public static StringEntry[] Extract(string value)
        {
            return GingerContext.ExtractStringEntries(value);
        }

        /// Заменяет вхождения, для которых задано ReplaceValue
        public static string Replace(string value, StringEntry[] entries)
        {
            // Entries without ReplaceValue are left untouched. Every occurrence of a FullEntry is
            // replaced at once, so several entries for the same placeholder give the same result
            // as one.
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i].ReplaceValue != null)
                    value = value.Replace(entries[i].FullEntry, entries[i].ReplaceValue);
            }
            return value;
        }
    }
}
