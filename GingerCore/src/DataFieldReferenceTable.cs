/*
 * Turns a stored key into text taken from a row of another table controller, with an optional
 * application-wide cache of the resulting strings. The referenced field names are kept as an array
 * and exposed as one ';'-separated string. GetDisplayValue resolves the key to a row and the row
 * to text. Both the formatter and Compare go through it, so sorting follows the shown text rather
 * than the key.
 */
using System;
using System.Linq;
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    /// Ссылка на таблицу
    [ConfigDisplayName("Ссылочное на таблицу")]
    public class DataFieldReferenceTable: DataField
    {
        /// <summary>
        /// Parsed form of RefDisplayFieldNames; when it is empty the raw key is shown. Example:
        /// "Code;Name" becomes {"Code", "Name"}.
        /// </summary>
        private string[] refFieldNames = new string[0];

        private string GetRefDisplayFieldNames()
        {
            return StringUtils.ArrayToString(refFieldNames, ";");
        }
        private void SetRefDisplayFieldNames(string value)
        {
            refFieldNames = StringUtils.StringToArray(value, ";");
        }

        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDescription("Контролер таблицы - источника записей. Должен быть загружен.")]
        public int RefTableControllerID
        { get; set; }

        /// Поля таблицы источника для отображения текста
        /// Разделитель - символ ';'
        [Configurable]
        [PropertyDescription("Поля таблицы источника для отображения текста. Если пусто или строка не найдена - текущее значение")]
        public string RefDisplayFieldNames
        {
            get { return GetRefDisplayFieldNames(); }
            set { SetRefDisplayFieldNames(value); }
        }

        [Configurable]
        [PropertyDisplayName("Контекст приложения")]
        [PropertyDescription("Данные этого поля обновляют текущий контекст приложения")]
        public bool AppContextSender
        { get; set; }

        [Configurable]
        [PropertyDescription("Использоавть кэш приложения для поиска отображаемых значений")]
        public bool UseAppDisplayValuesCashe
        { get; set; }

        /// <summary>
        /// The field sends application context only when it has a nonzero context entity ID and
        /// AppContextSender is set.
        /// </summary>
        protected override bool GetIsContextSender()
        {
            if (GetContextEntityID() == 0) return false;
            return AppContextSender;
        }

        /// <summary>
        /// Created on the first GetFormatter call and reused for the life of this field.
        /// </summary>
        ReferenceTableFieldFormatter _formatter = null;

        protected override IGingerFormatter GetFormatter()
        {
            if (_formatter == null) _formatter = new ReferenceTableFieldFormatter(this);
            return _formatter;
        }

        protected override bool GetIsFormatable()
        {
            return true;
        }

        /// <summary>
        /// Falls back to the key's own text when there are no field names, no controller ID, no
        /// field set, no controller or no matching row; null or DBNull gives an empty string. The
        /// cache, when enabled, is consulted before the referenced table.
        /// </summary>
        public override string GetDisplayValue(object val)
        {
            if (ValueUtils.IsNullOrDBNull(val)) return string.Empty;
            if (refFieldNames.Length == 0) return val.ToString();
            if (RefTableControllerID == 0) return val.ToString();
            if (FieldSet == null) return val.ToString();
            string cachedDisplay;
            if (UseAppDisplayValuesCashe && FieldSet.AppManager.DisplayValuesCashe.Find(
                GingerObjectCategory.table, RefTableControllerID, val, out cachedDisplay))
            {
                return cachedDisplay;
            }
            IDataTableController tbc = FieldSet.AppManager.GetDataController(RefTableControllerID) as IDataTableController;
            if (tbc == null) return val.ToString();
            // Rows.Find looks the key up by the referenced table's primary key, so val has to
            // match that key's type.
            DataRow r = tbc.Table.Rows.Find(val);
            if (r == null) return val.ToString();
            // With one name the text comes from that field's own GetDisplayValue, so its
            // formatting applies, and a missing field name shows the key. Example: key 7 and names
            // {"Name"}, where row 7 has Name "Oak", gives "Oak", which is then cached.
            if (refFieldNames.Length == 1)
            {
                if (tbc.DataFields.Contains(refFieldNames[0]))
                {
                    DataField referenceField = tbc.DataFields.Find(refFieldNames[0]);
                    string fieldDisplay = referenceField.GetDisplayValue(tbc.GetValue(r, referenceField));
                    if (UseAppDisplayValuesCashe)
                    {
                        FieldSet.AppManager.DisplayValuesCashe.Add(GingerObjectCategory.table, RefTableControllerID, val, fieldDisplay);
                    }
                    return fieldDisplay;
                }
                return val.ToString();
            }
            // With several names DataFieldSet builds the combined string; a blank result is
            // returned but not cached, so it is looked up again next time.
            string rowDisplay = tbc.DataFields.GetDisplayString(r, refFieldNames);
            if (UseAppDisplayValuesCashe && !string.IsNullOrWhiteSpace(rowDisplay))
            {
                FieldSet.AppManager.DisplayValuesCashe.Add(GingerObjectCategory.table, RefTableControllerID, val, rowDisplay);
            }
            return rowDisplay;
        }

        protected override DataFieldEditRule GetEditRule()
        {
            return DataFieldEditRule.tableRow;
        }

        /// <summary>
        /// Compares the display texts with culture-sensitive ordering, so rows sort by the
        /// referenced text and not by key.
        /// </summary>
        public override int Compare(DataRow x, DataRow y)
        {
            return GetDisplayValue(GetValue(x)).CompareTo(GetDisplayValue(GetValue(y)));
        }

        /// <summary>
        /// Returns the internal array itself, so changing its elements changes what this field
        /// displays.
        /// </summary>
        public string[] GetReferedFieldNames()
        {
            return refFieldNames;
        }
    }
}
