/*
 * Stores an integer key in a record field and shows it through a lookup table parsed from a
 * semicolon-separated key=name string. Setting KeyValueSerializeString rebuilds the table.
 * GetDisplayValue, ValidateValue and GetCompaundItemsForSelect all read that table, and the cached
 * formatter hands display requests back to this field.
 */
#region using
using GingerCore.Config;
using System;
using System.Collections.Generic;


#endregion using

namespace GingerCore
{
    /// <summary> Поле записи содержащее значение - ключ, которое можно соотнести со словарем</summary>
    public class DataFieldKeyValuePair: DataField
    {
        DataFieldKeyValuePairFormatter _formatter;
        public DataFieldKeyValuePair()
        {

        }

        /// <summary>
        /// Key-to-name lookup, filled only by SetSerializeString. The first name for a key wins and
        /// later duplicates are dropped.
        /// </summary>
        private Dictionary<int, string> _dict = new Dictionary<int, string>();
        private void TryAddKeyValue(string key, string val)
        {
            int k; 
            // Keys that are not integers are skipped without any report.
            if (int.TryParse(key, out k) && !_dict.ContainsKey(k))
                _dict.Add(k, val);              
        }

        private string _src;

        private void SetSerializeString(string value)
        {
            // Keeps the raw text so the getter returns exactly what was set, even if parts of it
            // were skipped while parsing.
            _src = value;
            _dict.Clear();
            if (string.IsNullOrWhiteSpace(value))
                return;
            string[] pairs = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                // Empty pieces are removed, so "3=" yields one piece and maps 3 to "3", and
                // anything after a second "=" is ignored. Example: "0=A;5=B;7" gives 0→A, 5→B and
                // 7→7.
                string[] keyValue = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (keyValue.Length == 0)
                    continue;
                if (keyValue.Length == 1)
                    TryAddKeyValue(keyValue[0], keyValue[0]);
                else
                    TryAddKeyValue(keyValue[0], keyValue[1]);                
            }                
        }

        [Configurable]
        [PropertyDisplayName("Строка значений")]
        [PropertyDescription("Формат <значение>=<отображаемое имя>;... . Напромер 0=Нет;100=Да")]
        public string KeyValueSerializeString { get { return _src; } set { SetSerializeString(value); } }

        [Configurable]
        [PropertyDisplayName("Пустые значения")]
        [PropertyDescription("Разрешить пустые значения")]
        [PropertyDefaultValue(false)]
        public bool AllowEmptyKey { get; set; }

        /// <summary>
        /// Empty values are accepted exactly when AllowEmptyKey is set.
        /// </summary>
        protected override bool GetAllowDBNull()
        {
            return AllowEmptyKey;
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gInt;
        }

        protected override Type GetDataType()
        {
            return typeof(int);
        }

        protected override bool GetIsFormatable()
        {
            return true;
        }
        
        protected override IGingerFormatter GetFormatter()
        {
            // Created once per field and then reused. It keeps a reference to this field, so it
            // reflects later changes to the lookup.
            if (_formatter == null)
                _formatter = new DataFieldKeyValuePairFormatter(this);
            return _formatter;
        }
        protected override bool GetIsCompaund()
        {
            return true;
        }
        public override CompaundSelectType GetCompaundSelectorType()
        {
            return CompaundSelectType.keyValuePair;
        }

        public override string GetDisplayValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val))
                return string.Empty;
            int k; 
            // A key missing from the lookup, or a value that is not an integer, shows as its own
            // text rather than as empty.
            if (int.TryParse(val.ToString(), out k) && _dict.ContainsKey(k))
                return _dict[k];

            return val.ToString(); 
        }

        public override bool ValidateValue(object val, out string errorMessage)
        {
            errorMessage = string.Empty;
            // errorMessage stays empty in every case. Null and DBNull are decided by AllowDBNull;
            // any other value must parse to an integer present in the lookup.
            if (ValueUtils.IsNullOrDBNull(val))
                return AllowDBNull;
            int k;
            return int.TryParse(val.ToString(), out k) && _dict.ContainsKey(k);          
        }

        public CompaundItem[] GetCompaundItemsForSelect()
        {
            // Items are ordered with CompaundItemNameCompare, not by key or by insertion order.
            if (_dict.Count == 0)
                return new CompaundItem[] { };
            List<CompaundItem> list = new List<CompaundItem>(_dict.Count);
            foreach (int k in _dict.Keys)
                list.Add(new CompaundItem(k, _dict[k]));
            list.Sort(new CompaundItemNameCompare());            
            return list.ToArray();
        }
    }
}
