/*
 * Rule objects and a lookup table for placing data on Excel sheets by 1-based sheet, row and
 * column positions. A mapping is kept as one string of 'position=field' pairs separated by
 * semicolons and is parsed again on every call. ExcelExportDictinary loads a DataTable into a map
 * from the text of a key column to a record of column position and value, which is then queried
 * with GetValue.
 */
using ExcelDataReader.Log;
using System;
using System.Collections.Generic;
using System.Linq;

using GingerCore;
using GingerCore.Config;

using System.Data;

namespace DataServices
{
    public class ExcelExportDictinayValuesRules : GingerSerialObjectBase
    {
        [Configurable]
        [PropertyDisplayName("Номер листа")]
        [PropertyDescription("Порядковый номер листа в книге начиная с 1")]
        public int WorkSheetPosition { get; set; }


        [Configurable]
        [PropertyDisplayName("Номер первой строки")]
        [PropertyDescription("Порядковый номер первой строки с данными начиная с 1")]
        public int FirstRowPosition { get; set; }

        [Configurable]
        [PropertyDisplayName("Номер колонки ключа")]
        [PropertyDescription("Порядковый номер (от 1) колонки с ключевыми значениями.")]
        public int KeyColumnPosition { get; set; }

        [Configurable]
        [PropertyDisplayName("Ключевое поле")]
        [PropertyDescription("Название поля с ключевыми данными в источнике")]
        public string KeyDataColumn { get; set; }

        [Configurable]
        [PropertyDisplayName("Мэппинг колонок записи")]
        [PropertyDescription("Строка формата 'Номер=Поле;Номер=Поле' где Поле - имя данных в сточнике, а Номер - позиция (c 1) колонки в листе excel")]
        public string MappingDictSerialize { get; set; }

        /// <summary>
        /// Parses MappingDictSerialize into position → field name. Entries without exactly one '='
        /// or with a non-integer position are skipped, and a repeated position keeps the last
        /// field. Example: '2=Name;5=Price;2=Code;x=Qty' gives {2: Code, 5: Price}.
        /// </summary>
        public Dictionary<int, string> GetMapping()
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            string[] items = StringUtils.StringToArray(MappingDictSerialize, ";");
            foreach (string pair in items)
            {
                string[] parts = pair.Split('=');
                int position;
                if (parts.Length == 2 && Int32.TryParse(parts[0], out position))
                    dict[position] = parts[1];
            }

            return dict;
        }

        /// <summary>
        /// Collects each position that GetMapping would accept, once; the array follows HashSet
        /// order, which is not guaranteed to be sorted.
        /// </summary>
        public int[] GetOutputColumnPositions()
        {
            HashSet<int> set = new HashSet<int>();
            string[] items = StringUtils.StringToArray(MappingDictSerialize, ";");
            foreach (string pair in items)
            {
                string[] parts = pair.Split('=');
                int position;
                if (parts.Length == 2 && Int32.TryParse(parts[0], out position))
                    set.Add(position);
            }

            return set.ToArray();
        }

    }

    public class ExcelExportDataTableRules : GingerSerialObjectBase
    {
        [Configurable]
        [PropertyDisplayName("Номер листа")]
        [PropertyDescription("Порядковый номер листа в книге начиная с 1")]
        public int WorkSheetPosition { get; set; }


        [Configurable]
        [PropertyDisplayName("Номер первой строки")]
        [PropertyDescription("Порядковый номер первой строки с данными начиная с 1")]
        public int FirstRowPosition { get; set; }

        [Configurable]
        [PropertyDisplayName("Мэппинг колонок записи")]
        [PropertyDescription("Строка формата 'Номер=Поле;Номер=Поле' где Поле - имя данных в сточнике, а Номер - позиция (c 1) колонки в листе excel")]
        public string MappingDictSerialize { get; set; }

        /// <summary>
        /// Parses the same string the other way round, field name → position. Names compare
        /// case-insensitively under the current culture, the first occurrence wins and empty names
        /// are dropped. Example: '2=Price;5=price;7=' gives {Price: 2}.
        /// </summary>
        public Dictionary<string, int> GetMapping()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
            string[] items = StringUtils.StringToArray(MappingDictSerialize, ";");
            foreach (string pair in items)
            {
                string[] parts = pair.Split('=');
                int position;
                if (parts.Length == 2 && int.TryParse(parts[0], out position))
                {
                    string key = parts[1];
                    if (!string.IsNullOrEmpty(key) && !dict.ContainsKey(key))
                        dict.Add(key, position);
                }
            }

            return dict;
        }

    }

    public class ExcelExportModifyRemoveRules : GingerSerialObjectBase
    {
        [Configurable]
        [PropertyDisplayName("Номер листа")]
        [PropertyDescription("Порядковый номер листа в книге начиная с 1")]
        public int WorkSheetPosition { get; set; }


        [Configurable]
        [PropertyDisplayName("Номер первой строки")]
        [PropertyDescription("Порядковый номер первой строки с данными начиная с 1")]
        public int FirstRowPosition { get; set; }

        [Configurable]
        [PropertyDisplayName("Колонка со значениями")]
        [PropertyDescription("Порядковый номер колонки с проверяемым значением начиная с 1")]
        public int CheckValueColumn { get; set; }

    }

    /// <summary>
    /// The outer key is the text of a source key value; the inner key is the 1-based sheet column
    /// from the mapping and holds the raw value from the source row.
    /// </summary>
    public class ExcelExportDictinary : Dictionary<string, Dictionary<int, object>>
    {
        public void LoadDataTable(DataTable table, string KeyColumnName, Dictionary<int, string> mappingDict)
        {
            // Throws if the key field is missing, before any existing content is cleared.
            int keyColumn = table.Columns.IndexOf(KeyColumnName);
            if (keyColumn < 0)
                throw new Exception(string.Format("Не найден ключевой столбец {0}", KeyColumnName));

            Clear();

            for (int r = 0; r < table.Rows.Count; r++)
            {
                string keySource = ValueUtils.ValueToString(table.Rows[r][keyColumn]);

                // Reading stops at the first row with a blank key, so later rows are not loaded
                // even if their keys are filled.
                if (string.IsNullOrWhiteSpace(keySource))
                    break;

                Dictionary<int, object> recordDict;
                // Rows that share a key merge into one record, and for the same position the later
                // row's value replaces the earlier one.
                if (this.ContainsKey(keySource))
                    recordDict = this[keySource];
                else
                {
                    recordDict = new Dictionary<int, object>();
                    this.Add(keySource, recordDict);
                }

                foreach (int key in mappingDict.Keys)
                {
                    // Mapped fields that are absent from the table are skipped without error, and
                    // those positions stay unset for the key.
                    int columIndex = table.Columns.IndexOf(mappingDict[key]);
                    if (columIndex >= 0)
                    {
                        // A database null is stored as DBNull.Value rather than null, and GetValue
                        // returns it unchanged.
                        object value = table.Rows[r][columIndex];
                        recordDict[key] = value;
                    }
                }
            }
        }

        public void LoadDataTable(DataTable tbl, ExcelExportDictinayValuesRules rules)
        {
            LoadDataTable(tbl, rules.KeyDataColumn, rules.GetMapping());
        }

        /// <summary>
        /// Converts the key the same way LoadDataTable does, so a lookup matches only a loaded key
        /// with identical text.
        /// </summary>
        public object GetValue(object key, int columnPosition)
        {
            if (key == null) return null;

            string strKey = ValueUtils.ValueToString(key);

            if (string.IsNullOrWhiteSpace(strKey)) return null;

            // Both an unknown key and an unmapped position give null, the same result as a blank
            // key.
            if (this.ContainsKey(strKey) && this[strKey].ContainsKey(columnPosition))
                return this[strKey][columnPosition];

            return null;
        }

    }

}
