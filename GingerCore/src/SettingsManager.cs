/*
 * Keeps settings in one in-memory DataSet named "Settings": form positions and sizes, per-owner
 * field layouts, and typed name/value properties grouped by an integer ID in five tables (strings,
 * booleans, integers, floats and decimals). Each save finds the row by its primary key, creates it
 * if absent, writes the value and calls AcceptChanges, so rows are left committed rather than
 * pending. Higher-level methods choose a table by the value's .NET type. Reflected
 * UserPropertyAttribute properties, ValueController sets, integer arrays packed into strings and
 * config items serialized to XML all end up in these same tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Xml;
using GingerCore.Config;

namespace GingerCore
{
    public class SettingsManager
    {
        /// <summary>
        /// Each field refers to a table inside DataSet. The five typed property tables share the
        /// key (ID, PropertyName), so one ID can hold the same property name once per value type.
        /// </summary>
        private readonly DataTable _formsTable;
        private readonly DataTable _fieldsTable;
        private readonly DataTable _stringsTable;      
        private readonly DataTable _booleanTable;
        private readonly DataTable _intTable;
        private readonly DataTable _floatsTable;
        private readonly DataTable _decimalsTable;

        /// <summary>
        /// These are the table and column names inside DataSet; renaming one changes the schema of
        /// every row read or written through it.
        /// </summary>
        private static readonly string TABLE_FORMS = "Forms";
        private static readonly string COLUMN_ID = "ID";
        private static readonly string COLUMN_LOCATION_LEFT = "LocationLeft";
        private static readonly string COLUMN_LOCATION_TOP = "LocationTop";
        private static readonly string COLUMN_SIZE_WIDTH = "SizeWidth";
        private static readonly string COLUMN_SIZE_HEIGTH = "SizeHeight";

        private static readonly string TABLE_FIELDS = "Fields";
        /// <summary>
        /// Ties a field layout row to the OwnerID of the SettingFieldsSet it was stored from.
        /// </summary>
        private static readonly string COLUMN_OWNER_ID = "OwnerID";
        private static readonly string COLUMN_FORMAT = "Format";
        private static readonly string COLUMN_HIDDEN = "Hidden";
        private static readonly string COLUMN_ORDER = "Order";
        private static readonly string COLUMN_FROZEN = "Frozen";

        private static readonly string TABLE_STRINGS = "Strings";
        private static readonly string TABLE_BOOLEANS = "Booleans";
        private static readonly string TABLE_INTEGERS = "Integers";
        private static readonly string TABLE_FLOATS = "Floats";
        private static readonly string TABLE_DECIMALS = "Decimals";

        private static readonly string COLUMN_PROPERTY_NAME = "PropertyName";
        private static readonly string COLUMN_PROPERTY_VALUE = "PropertyValue";


        /// <summary>
        /// Builds the whole schema up front. Each table gets a primary key so that the Rows.Find
        /// calls in the methods below can look rows up.
        /// </summary>
        public SettingsManager()
        {
            DataSet = new DataSet("Settings");

            //Создание таблицы хранения позиций
            _formsTable = DataSet.Tables.Add(TABLE_FORMS);

            DataColumn col = _formsTable.Columns.Add(COLUMN_ID, typeof(string));
            col.AllowDBNull = false;
            _formsTable.Columns.Add(COLUMN_LOCATION_LEFT, typeof(int));
            _formsTable.Columns.Add(COLUMN_LOCATION_TOP, typeof(int));
            _formsTable.Columns.Add(COLUMN_SIZE_WIDTH, typeof(int));
            _formsTable.Columns.Add(COLUMN_SIZE_HEIGTH, typeof(int));
            // Forms are keyed by the form name string alone, so each form has at most one stored
            // bounds row.
            _formsTable.PrimaryKey = new DataColumn[] { col };

            //Создание таблицы стилей
            _fieldsTable = DataSet.Tables.Add(TABLE_FIELDS);
            DataColumn idColumn = _fieldsTable.Columns.Add(COLUMN_ID, typeof(string));
            idColumn.AllowDBNull = false;
            DataColumn ownerIDColumn = _fieldsTable.Columns.Add(COLUMN_OWNER_ID, typeof(int));
            ownerIDColumn.AllowDBNull = false;
            // The defaults fill the value columns of a row created with only ID and OwnerID, so
            // they hold no nulls before being set.
            ownerIDColumn.DefaultValue = 0;
            _fieldsTable.Columns.Add(COLUMN_SIZE_WIDTH, typeof(int)).DefaultValue = 0;
            _fieldsTable.Columns.Add(COLUMN_SIZE_HEIGTH, typeof(int)).DefaultValue = 0;
            _fieldsTable.Columns.Add(COLUMN_FORMAT, typeof(string)).DefaultValue = string.Empty;
            _fieldsTable.Columns.Add(COLUMN_HIDDEN, typeof(bool)).DefaultValue = false;
            _fieldsTable.Columns.Add(COLUMN_ORDER, typeof(int)).DefaultValue = 0;
            _fieldsTable.Columns.Add(COLUMN_FROZEN, typeof(bool)).DefaultValue = false;
            // The composite key (ID, OwnerID) lets the same field name appear for several owners,
            // once for each.
            _fieldsTable.PrimaryKey = new DataColumn[] { idColumn, ownerIDColumn };
                        
            //Строковые свойства
            _stringsTable = DataSet.Tables.Add(TABLE_STRINGS);
            col = _stringsTable.Columns.Add(COLUMN_ID, typeof(int));
            col.AllowDBNull = false;
            DataColumn propertyNameColumn = _stringsTable.Columns.Add(COLUMN_PROPERTY_NAME, typeof(string));
            propertyNameColumn.AllowDBNull = false;

            _stringsTable.Columns.Add(COLUMN_PROPERTY_VALUE, typeof(string));

            // One row per (ID, PropertyName); the four typed tables below repeat this shape with a
            // different value column type.
            _stringsTable.PrimaryKey = new DataColumn[] { col, propertyNameColumn };

            //булевые свойства
            _booleanTable = DataSet.Tables.Add(TABLE_BOOLEANS);
            col = _booleanTable.Columns.Add(COLUMN_ID, typeof(int));
            col.AllowDBNull = false;
            propertyNameColumn = _booleanTable.Columns.Add(COLUMN_PROPERTY_NAME, typeof(string));
            propertyNameColumn.AllowDBNull = false;

            _booleanTable.Columns.Add(COLUMN_PROPERTY_VALUE, typeof(bool));

            _booleanTable.PrimaryKey = new DataColumn[] { col, propertyNameColumn };

            //Численные свойства
            _intTable = DataSet.Tables.Add(TABLE_INTEGERS);
            col = _intTable.Columns.Add(COLUMN_ID, typeof(int));
            col.AllowDBNull = false;
            propertyNameColumn = _intTable.Columns.Add(COLUMN_PROPERTY_NAME, typeof(string));
            propertyNameColumn.AllowDBNull = false;

            _intTable.Columns.Add(COLUMN_PROPERTY_VALUE, typeof(int));

            _intTable.PrimaryKey = new DataColumn[] { col, propertyNameColumn };

            //Вещественные свойства
            _floatsTable = DataSet.Tables.Add(TABLE_FLOATS);
            col = _floatsTable.Columns.Add(COLUMN_ID, typeof(int));
            col.AllowDBNull = false;
            propertyNameColumn = _floatsTable.Columns.Add(COLUMN_PROPERTY_NAME, typeof(string));
            propertyNameColumn.AllowDBNull = false;

            _floatsTable.Columns.Add(COLUMN_PROPERTY_VALUE, typeof(float));

            _floatsTable.PrimaryKey = new DataColumn[] { col, propertyNameColumn };

            //Вещественные свойства с фиксированной точкой
            _decimalsTable = DataSet.Tables.Add(TABLE_DECIMALS);
            col = _decimalsTable.Columns.Add(COLUMN_ID, typeof(int));
            col.AllowDBNull = false;
            propertyNameColumn = _decimalsTable.Columns.Add(COLUMN_PROPERTY_NAME, typeof(string));
            propertyNameColumn.AllowDBNull = false;

            _decimalsTable.Columns.Add(COLUMN_PROPERTY_VALUE, typeof(decimal));

            _decimalsTable.PrimaryKey = new DataColumn[] { col, propertyNameColumn };
        }

        /// <summary>
        /// Get-only, so the set and the tables created in the constructor stay the ones the fields
        /// above refer to.
        /// </summary>
        public DataSet DataSet { get; }

        #region Свойства форм

        /// <summary>
        /// Upserts the bounds of the form named sf.FormName and writes all four values each time,
        /// so SettingFormRestore can cast them to int without meeting DBNull.
        /// </summary>
        public void SettingFormStore(SettingForm sf)
        {
            DataRow row = _formsTable.Rows.Find(sf.FormName);
            if (row == null)
            {
                row = _formsTable.NewRow();
                row[COLUMN_ID] = sf.FormName;
                _formsTable.Rows.Add(row);
            }

            row[COLUMN_LOCATION_LEFT] = sf.Left;
            row[COLUMN_LOCATION_TOP] = sf.Top;
            row[COLUMN_SIZE_WIDTH] = sf.Width;
            row[COLUMN_SIZE_HEIGTH] = sf.Height;

            row.AcceptChanges();
        }

        /// <summary>
        /// Copies stored bounds back into sf; when no row exists for the form name, sf keeps the
        /// values it already had.
        /// </summary>
        public void SettingFormRestore(SettingForm sf)
        {
            DataRow row = _formsTable.Rows.Find(sf.FormName);
            if (row != null)
            {
                sf.Left = (int)row[COLUMN_LOCATION_LEFT];
                sf.Top = (int)row[COLUMN_LOCATION_TOP];
                sf.Width = (int)row[COLUMN_SIZE_WIDTH];
                sf.Height = (int)row[COLUMN_SIZE_HEIGTH];
            }
        }
        #endregion

        #region Свойства полей

        /// <summary>
        /// Deletes every field row of the owner using a filter string such as "OwnerID = 7".
        /// Committing afterwards removes the deleted rows from the table outright.
        /// </summary>
        private void RemoveFieldsStore(SettingFieldsSet sfs)
        {
            DataRow[] rows = _fieldsTable.Select(COLUMN_OWNER_ID + " = " + sfs.OwnerID.ToString());
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].Delete();
            }
            _fieldsTable.AcceptChanges();
        }

        /// <summary>
        /// Replaces an owner's field layout. Old rows are dropped first so keys no longer in sfs do
        /// not survive; then one row per key is written and committed.
        /// </summary>
        public void SettingFieldsStore(SettingFieldsSet sfs)
        {
            RemoveFieldsStore(sfs);
            foreach (string key in sfs.Keys)
            {
                // After RemoveFieldsStore no row of this owner is left, so the lookup normally
                // misses and each key gets a new row.
                DataRow row = _fieldsTable.Rows.Find(new object[] { key, sfs.OwnerID });
                if (row == null)
                {
                    row = _fieldsTable.NewRow();
                    row[COLUMN_ID] = key;
                    row[COLUMN_OWNER_ID] = sfs.OwnerID;
                    _fieldsTable.Rows.Add(row);
                }
                row[COLUMN_SIZE_WIDTH] = sfs[key].Width;
                row[COLUMN_SIZE_HEIGTH] = sfs[key].Height;
                row[COLUMN_FORMAT] = sfs[key].Format;
                row[COLUMN_HIDDEN] = sfs[key].Hidden;
                row[COLUMN_ORDER] = sfs[key].Order;
                row[COLUMN_FROZEN] = sfs[key].Frozen;
                row.AcceptChanges();
            }
        }

        /// <summary>
        /// Merges the stored rows for sfs.OwnerID into sfs: keys it lacks are added and the six
        /// values of each stored key are overwritten. Keys in sfs without stored rows are left as
        /// they were.
        /// </summary>
        public void SettingFieldsRestore(SettingFieldsSet sfs)
        {
            DataRow[] rows = _fieldsTable.Select(COLUMN_OWNER_ID + " = " + sfs.OwnerID.ToString());
            foreach (DataRow row in rows)
            {
                string key = row[COLUMN_ID].ToString();
                if (sfs.ContainsKey(key) == false)
                {
                    sfs.Add(key);
                }
                sfs[key].Width = (int)row[COLUMN_SIZE_WIDTH];
                sfs[key].Height = (int)row[COLUMN_SIZE_HEIGTH];
                sfs[key].Format = row[COLUMN_FORMAT].ToString();
                sfs[key].Hidden = (bool)row[COLUMN_HIDDEN];
                sfs[key].Order = (int)row[COLUMN_ORDER];
                // Frozen is read through ValueUtils.ValueAsBool with false as the fallback, unlike
                // Hidden, which is cast directly.
                sfs[key].Frozen = ValueUtils.ValueAsBool(row[COLUMN_FROZEN], false);
            }
        }
        
        /// <summary>
        /// Returns a fresh set for the owner ID filled only from stored rows; an ID with no rows
        /// gives an empty set.
        /// </summary>
        public SettingFieldsSet GetSettingFields(int id)
        {
            SettingFieldsSet retVal = new SettingFieldsSet(id);
            SettingFieldsRestore(retVal);
            return retVal;
        }
        #endregion

        #region Свойства

        /// <summary>
        /// Upserts a string property. Null and empty values are both stored as an empty string, so
        /// a later read cannot tell them apart.
        /// </summary>
        public void SaveStringProperty(int id, string propertyName, string propertyValue)
        {
            DataRow row = _stringsTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                row = _stringsTable.NewRow();
                row[COLUMN_ID] = id;
                row[COLUMN_PROPERTY_NAME] = propertyName;
                row[COLUMN_PROPERTY_VALUE] = string.Empty;
                _stringsTable.Rows.Add(row);
            }
            if (string.IsNullOrEmpty(propertyValue))
            {
                row[COLUMN_PROPERTY_VALUE] = string.Empty;
            }
            else
            {
                row[COLUMN_PROPERTY_VALUE] = propertyValue;
            }
            row.AcceptChanges();
        }

        /// <summary>
        /// A missing row returns missingPropertyValue, or an empty string when that is null or
        /// empty; an existing row returns its stored text. With no row for (3, "Title") and a
        /// fallback of "Untitled", the result is "Untitled". After SaveStringProperty(3, "Title",
        /// null), the result is an empty string.
        /// </summary>
        public string ReadStringProperty(int id, string propertyName, string missingPropertyValue = null)
        {
            DataRow row = _stringsTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                if (string.IsNullOrEmpty(missingPropertyValue))
                {
                    return string.Empty;
                }
                else
                {
                    return missingPropertyValue;
                }
            }
            else
            {
                return row[COLUMN_PROPERTY_VALUE].ToString();
            }
        }

        /// <summary>
        /// Upserts an int property; the placeholder 0 on a new row is overwritten at once by
        /// propertyValue.
        /// </summary>
        public void SaveIntegerProperty(int id, string propertyName, int propertyValue)
        {
            DataRow row = _intTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                row = _intTable.NewRow();
                row[COLUMN_ID] = id;
                row[COLUMN_PROPERTY_NAME] = propertyName;
                row[COLUMN_PROPERTY_VALUE] = 0;
                _intTable.Rows.Add(row);
            }
            row[COLUMN_PROPERTY_VALUE] = propertyValue;
            row.AcceptChanges();
        }

        /// <summary>
        /// Returns the stored int, unboxed directly, or misssingPropertyValue when no (id,
        /// propertyName) row exists.
        /// </summary>
        public int ReadIntegerProperty(int id, string propertyName, int misssingPropertyValue = 0)
        {
            DataRow row = _intTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                return misssingPropertyValue;
            }
            else
            {
                return (int)row[COLUMN_PROPERTY_VALUE];
            }
        }

        /// <summary>
        /// Same upsert pattern as SaveIntegerProperty, applied to the booleans table.
        /// </summary>
        public void SaveBooleanProperety(int id, string propertyName, bool propertyValue)
        {
            DataRow row = _booleanTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                row = _booleanTable.NewRow();
                row[COLUMN_ID] = id;
                row[COLUMN_PROPERTY_NAME] = propertyName;
                row[COLUMN_PROPERTY_VALUE] = false;
                _booleanTable.Rows.Add(row);
            }
            row[COLUMN_PROPERTY_VALUE] = propertyValue;
            row.AcceptChanges();
        }

        public bool ReadBooleanProperty(int id, string propertyName, bool missingPropertyValue = false)
        {
            DataRow row = _booleanTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                return missingPropertyValue;
            }
            else
            {
                return (bool)row[COLUMN_PROPERTY_VALUE];
            }
        }

        /// <summary>
        /// Same upsert pattern for the floats table; the placeholder is replaced by propertyValue
        /// before the commit.
        /// </summary>
        public void SaveFloatProperty(int id, string propertyName, float propertyValue)
        {
            DataRow row = _floatsTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                row = _floatsTable.NewRow();
                row[COLUMN_ID] = id;
                row[COLUMN_PROPERTY_NAME] = propertyName;
                row[COLUMN_PROPERTY_VALUE] = 0;
                _floatsTable.Rows.Add(row);
            }
            row[COLUMN_PROPERTY_VALUE] = propertyValue;
            row.AcceptChanges();
        }

        public float ReadFloatProperty(int id, string propertyName, float missingPropertyValue = 0)
        {
            DataRow row = _floatsTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                return missingPropertyValue;
            }
            else
            {
                return (float)row[COLUMN_PROPERTY_VALUE];
            }
        }

        public void SaveDecimalProperty(int id, string propertyName, decimal propertyValue)
        {
            DataRow row = _decimalsTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                row = _decimalsTable.NewRow();
                row[COLUMN_ID] = id;
                row[COLUMN_PROPERTY_NAME] = propertyName;
                row[COLUMN_PROPERTY_VALUE] = 0;
                _decimalsTable.Rows.Add(row);
            }
            row[COLUMN_PROPERTY_VALUE] = propertyValue;
            row.AcceptChanges();
        }

        /// <summary>
        /// Returns the stored decimal, or missingPropertyValue when the (id, propertyName) row is
        /// absent.
        /// </summary>
        public decimal ReadDecimalProperty(int id, string propertyName, decimal missingPropertyValue = 0)
        {
            DataRow row = _decimalsTable.Rows.Find(new object[] { id, propertyName });
            if (row == null)
            {
                return missingPropertyValue;
            }
            else
            {
                return (decimal)row[COLUMN_PROPERTY_VALUE];
            }
        }

        #endregion

        #region Настройки пользователя

        /// <summary>
        /// Saves under the component's ConfigID, the same ID that
        /// RestoreGingerComponentUserProperties reads with.
        /// </summary>
        public void SaveGingerComponentUserProperties(IGingerComponent component)
        {
            SaveUserProperties(component.ConfigID, component);
        }

        /// <summary>
        /// Walks the properties carrying UserPropertyAttribute and stores each one in the table
        /// that matches its declared type. Bool, int, float and decimal have their own tables; any
        /// other type is stored as text via Convert.ToString, which turns null into an empty
        /// string. The property name becomes PropertyName under the given id.
        /// </summary>
        public void SaveUserProperties(int id, object component)        {
            PropertyInfo[] infos = ReflectionUtils.ExtractPropertiesByAttribute(component.GetType(), typeof(UserPropertyAttribute));
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].PropertyType == typeof(bool))
                {
                    SaveBooleanProperety(id, infos[i].Name, (bool)infos[i].GetValue(component));
                }
                else if (infos[i].PropertyType == typeof(int))
                {
                    SaveIntegerProperty(id, infos[i].Name, (int)infos[i].GetValue(component));
                }
                else if (infos[i].PropertyType == typeof(float))
                {
                    SaveFloatProperty(id, infos[i].Name, (float)infos[i].GetValue(component));
                }
                else if (infos[i].PropertyType == typeof(decimal))
                {
                    SaveDecimalProperty(id, infos[i].Name, (decimal)infos[i].GetValue(component));
                }
                else 
                {
                    SaveStringProperty(id, infos[i].Name, Convert.ToString(infos[i].GetValue(component)));
                }
            }
        }

        /// <summary>
        /// Stores each ValueController under vc.Field.FieldName, picking the table by the field's
        /// DataType with the same type rules as SaveUserProperties.
        /// </summary>
        public void SaveValueControllerSet(int id, ValueControllerSet vcs)
        {
            for (int i = 0; i < vcs.Count; i++)
            {
                ValueController vc = vcs[i];
                if (vc.Field.DataType == typeof(bool))
                {
                    SaveBooleanProperety(id, vc.Field.FieldName, vc.ValueAsBoolean());
                }
                else if (vc.Field.DataType == typeof(int))
                {
                    SaveIntegerProperty(id, vc.Field.FieldName, vc.ValueAsInteger());
                }
                else if (vc.Field.DataType == typeof(float))
                {
                    SaveFloatProperty(id, vc.Field.FieldName, vc.ValueAsFloat());
                }
                else if (vc.Field.DataType == typeof(decimal))
                {
                    SaveDecimalProperty(id, vc.Field.FieldName, vc.ValueAsDecimal());
                }
                else 
                {
                    SaveStringProperty(id, vc.Field.FieldName, vc.ValueAsString());
                }
            }

        }

        public void RestoreGingerComponentUserProperties(IGingerComponent comp)
        {
            ReadUserProperties(comp.ConfigID, comp);
        }

        /// <summary>
        /// Sets each UserPropertyAttribute property from its stored value, or from its default when
        /// nothing is stored, so a component never saved still receives its attribute defaults.
        /// Types other than bool, int, float and decimal are read back as strings.
        /// </summary>
        public void ReadUserProperties(int id, object comp)
        {
            PropertyInfo[] infos = ReflectionUtils.ExtractPropertiesByAttribute(comp.GetType(), typeof(UserPropertyAttribute));
            for (int i = 0; i < infos.Length; i++)
            {
                ReflectionUtils.TrySetPropertyValue(comp, infos[i].Name, GetUserPropertyValueStoredOrDefault(id, infos[i]));
            }
        }

        /// <summary>
        /// Returns the fallback value of a property. Without PropertyDefaultValueAttribute it is
        /// false, 0, 0.0f, 0.0m or an empty string, boxed with exactly the property's type. This
        /// matters because GetUserPropertyValueStoredOrDefault unboxes it with a direct cast, and a
        /// boxed int 0 would make (float) throw InvalidCastException. With the attribute, its Value
        /// is converted through ValueUtils with those same fallbacks.
        /// </summary>
        public object GetUserPropertyDefaultValue(PropertyInfo info)
        {
            Attribute attr = info.GetCustomAttribute(typeof(PropertyDefaultValueAttribute));
            if (attr == null)
            {
                if (info.PropertyType == typeof(bool))
                {
                    return false;
                }
                else if (info.PropertyType == typeof(int))
                {
                    return 0;
                }
                else if (info.PropertyType == typeof(float))
                {
                    return 0.0f;
                }
                else if (info.PropertyType == typeof(decimal))
                {
                    return 0.0m;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                object value = ((PropertyDefaultValueAttribute)attr).Value;
                if (info.PropertyType == typeof(bool))
                {
                    return ValueUtils.ValueAsBool(value, false);
                }
                else if (info.PropertyType == typeof(int))
                {
                    return ValueUtils.ValueAsInteger(value, 0);
                }
                else if (info.PropertyType == typeof(float))
                {
                    return ValueUtils.ValueAsFloat(value, 0.0f);
                }
                else if (info.PropertyType == typeof(decimal))
                {
                    return ValueUtils.ValueAsDecimal(value, 0.0m);
                }
                else
                {
                    return ValueUtils.ValueToString(value);
                }
            }
        }

        /// <summary>
        /// Chooses the read method by property type and passes the default as the missing-value
        /// fallback, so a stored row always takes precedence over the default.
        /// </summary>
        public object GetUserPropertyValueStoredOrDefault(int id, PropertyInfo info)
        {
            if (info.PropertyType == typeof(bool))
            {
                return ReadBooleanProperty(id, info.Name, (bool)GetUserPropertyDefaultValue(info));
            }
            else if (info.PropertyType == typeof(int))
            {
                return ReadIntegerProperty(id, info.Name, (int)GetUserPropertyDefaultValue(info));
            }
            else if (info.PropertyType == typeof(float))
            {
                return ReadFloatProperty(id, info.Name, (float)GetUserPropertyDefaultValue(info));
            }
            else if (info.PropertyType == typeof(decimal))
            {
                return ReadDecimalProperty(id, info.Name, (decimal)GetUserPropertyDefaultValue(info));
            }
            else
            {
                return ReadStringProperty(id, info.Name, (string)GetUserPropertyDefaultValue(info));
            }
        }
        #endregion

        #region Set/Get values arrays

        /// <summary>
        /// Packs the array into one string property joined by semicolons, so {3, 0, 7} becomes
        /// "3;0;7". Null and empty arrays are both stored as an empty string.
        /// </summary>
        public void SaveIntegerArray(int id, string propertyName, int[] array)
        {
            if (array == null)
            {
                SaveStringProperty(id, propertyName, string.Empty);
                return;
            }
            if (array.Length == 0)
            {
                SaveStringProperty(id, propertyName, string.Empty);
                return;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(";");
                }
                sb.Append(array[i]);
            }
            SaveStringProperty(id, propertyName, sb.ToString());
        }

        /// <summary>
        /// Splits the stored text on semicolons and parses each part. A parsed 0 is replaced by
        /// replaceZeroValue only when that value is positive, while an unparsable part always
        /// becomes replaceZeroValue. So "3;0;x" gives {3, 5, 5} with replaceZeroValue 5 and {3, 0,
        /// 0} with the default 0. A missing or empty property yields an empty array.
        /// </summary>
        public int[] ReadIntegerArray(int id, string  propertyName, int replaceZeroValue = 0)
        {
            var val = ReadStringProperty(id, propertyName);
            if (string.IsNullOrEmpty(val))
            {
                return new int[0]; ;
            }
            string[] arr = val.Split(';');
            int[] result = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                int attempt;
                if (int.TryParse(arr[i], out attempt))
                {
                    if ((attempt == 0) && (replaceZeroValue > 0))
                    {
                        result[i] = replaceZeroValue;
                    }
                    else
                    {
                        result[i] = attempt;
                    }
                }
                else
                {
                    result[i] = replaceZeroValue;
                }
            }
            return result;
        }

        #endregion

        #region Получение контекста

        /// <summary>
        /// Scans the rows in order and collects the property names stored for the id. id.Equals
        /// matches only a boxed int equal to id, which is what the int ID column holds.
        /// </summary>
        private string[] GetPropertyNames(DataTable settingsTable, int id)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < settingsTable.Rows.Count; i++)
            {
                if (id.Equals(settingsTable.Rows[i][COLUMN_ID]))
                {
                    result.Add(settingsTable.Rows[i][COLUMN_PROPERTY_NAME].ToString());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Lists only the string and int tables; any other value reaches the default branch of
        /// GetPropertyNames and yields an empty array.
        /// </summary>
        public enum SettingPropertyType
        {
            stringProperty,
            intProperty,
        };

        public string[] GetPropertyNames(SettingPropertyType propertyType, int id)
        {
            switch (propertyType)
            {
                case SettingPropertyType.stringProperty:
                    return GetPropertyNames(_stringsTable, id);
                case SettingPropertyType.intProperty:
                    return GetPropertyNames(_intTable, id);
                default:
                    return new string[] { };
            }
        }

        /// <summary>
        /// Gathers every property of the id from all five typed tables into one context, adding
        /// strings, booleans, integers, floats and decimals in that order; each value keeps the
        /// type of its column.
        /// </summary>
        public GingerContext GetPropertiesContext(int id)
        {
            GingerContext result = new GingerContext();
            AddContextTableValues(_stringsTable, id, result);
            AddContextTableValues(_booleanTable, id, result);
            AddContextTableValues(_intTable, id, result);
            AddContextTableValues(_floatsTable, id, result);
            AddContextTableValues(_decimalsTable, id, result);

            return result;
        }

        /// <summary>
        /// Selects rows with a filter string such as "ID = 12" and adds each row's name and raw
        /// value to the context.
        /// </summary>
        private void AddContextTableValues(DataTable settingTable, int id, GingerContext context)
        {
            DataRow[] rows = settingTable.Select(COLUMN_ID + " = " + id.ToString());
            foreach (DataRow row in rows)
            {
                context.Add(row[COLUMN_PROPERTY_NAME].ToString(), row[COLUMN_PROPERTY_VALUE]);
            }
        }

        #endregion

        #region Дополнительные методы

        /// <summary>
        /// Stores a single controller like SaveValueControllerSet does, but under
        /// vc.DataPropertyName instead of vc.Field.FieldName.
        /// </summary>
        public void SaveValueController(int id, ValueController vc)
        {
            if (vc.Field.DataType.Equals(typeof(bool)))
            {
                SaveBooleanProperety(id, vc.DataPropertyName, vc.ValueAsBoolean());
            }
            else if (vc.Field.DataType.Equals(typeof(int)))
            {
                SaveIntegerProperty(id, vc.DataPropertyName, vc.ValueAsInteger());
            }
            else if (vc.Field.DataType.Equals(typeof(decimal)))
            {
                SaveDecimalProperty(id, vc.DataPropertyName, vc.ValueAsDecimal());
            }
            else if (vc.Field.DataType.Equals(typeof(float)))
            {
                SaveFloatProperty(id, vc.DataPropertyName, vc.ValueAsFloat());
            }
            else 
            {
                SaveStringProperty(id, vc.DataPropertyName, vc.ValueAsString());
            }
        }

        /// <summary>
        /// Deletes the (id, key) string row and commits, which removes it from the table outright;
        /// a missing row is left as a no-op.
        /// </summary>
        public void DeleteStringProperty(int id, string key)
        {
            DataRow row = _stringsTable.Rows.Find(new object[] { id, key });
            if (row != null)
            {
                row.Delete();
                _stringsTable.AcceptChanges();
            }
        }

        #endregion

        #region Config item user properties

        /// <summary>
        /// Serializes the item's UserPropertyAttribute properties to XML and stores the text as the
        /// string property "UserProperties" under item.ID. When the document has no root element,
        /// nothing is written and any earlier stored value stays.
        /// </summary>
        public void SaveConfigItemUserProperties(ConfigItem item)
        {
            XmlDocument doc = ReflectionUtils.GetPropertiesXML(item, typeof(UserPropertyAttribute));
            if (doc.DocumentElement != null)
            {
                SaveStringProperty(item.ID, "UserProperties", doc.OuterXml);
            }
        }

        /// <summary>
        /// Reads back the XML written by SaveConfigItemUserProperties and applies it to the item. A
        /// missing or blank value, or text that fails to parse, leaves the item unchanged.
        /// </summary>
        public void LoadConfigItemUserProperties(ConfigItem item)
        {
            string strData = ReadStringProperty(item.ID, "UserProperties", string.Empty);
            if (string.IsNullOrWhiteSpace(strData)) { return; }

            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external resources such as
            // referenced DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(strData);
            }
            catch
            {
                return;
            }

            ReflectionUtils.SetPropertiesFromXML(item, doc, typeof(UserPropertyAttribute));
        }
        #endregion
    }

    /// <summary>
    /// Carries a form's name and bounds to and from SettingFormStore and SettingFormRestore, with
    /// FormName as the lookup key.
    /// </summary>
    public class SettingForm
    {
        public string FormName { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
