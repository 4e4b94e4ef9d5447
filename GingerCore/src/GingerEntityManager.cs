/*
 * Default entity manager. It turns key values of a configured entity into display text and builds
 * CompaundItem values from a table controller, a context or a data row. SetAppManager must run
 * first: it stores the app manager, takes the ConfigEntityInfo and creates the formatter. The
 * table controller is then fetched lazily from the app manager by DataControllerID and cached.
 * Display text comes from DisplayDataPropertyName, which may list several ';'-separated columns
 * that are joined with spaces. Keys not found in the table fall back to MissingFormatString or the
 * plain key text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using GingerCore.Config;

namespace GingerCore
{
    public class GingerEntityManager : IEntityManager
    {
        #region Private methods

        /// <summary>
        /// Получить ссылку на контроллер
        /// </summary>
        /// <returns>Заполненный контроллер с данными</returns>
        private IDataTableController GetTableController()
        {
            // A DataControllerID of zero means no controller is configured, and callers then fall
            // back to the key text or null.
            if(Config.DataControllerID == 0)
            {
                return null;
            }
            // Fetched once and cached. If the result is not a table controller, the cast gives
            // null and the fetch is repeated on the next call.
            if(_controller == null)
            {
                _controller = AppManager.GetDataController(Config.DataControllerID, null) as IDataTableController;
            }
            return _controller;
        }

        /// <summary>
        /// Получить отображаемое значение свойства для ключевого значения с помощью обращения к контроллеру
        /// </summary>
        /// <param name="keyValue">Key value</param>
        /// <returns>Display value; empty string for an empty key</returns>
        private string GetDisplayValueFromController(object keyValue)
        {
            if(ValueUtils.IsNullOrDBNull(keyValue))
            {
                return String.Empty;
            }
            IDataTableController controller = GetTableController();
            if(controller == null)
            {
                return keyValue.ToString();
            }
            // Rows.Find needs a primary key, so without one the key text is shown unchanged.
            if(controller.Table.PrimaryKey.Length == 0)
            {
                return keyValue.ToString();
            }
            // Blank string keys show as empty instead of being looked up.
            if(keyValue.GetType().Equals(typeof(string)) && String.IsNullOrWhiteSpace(keyValue.ToString()))
            {
                return String.Empty;
            }
            DataRow row = controller.Table.Rows.Find(keyValue);
            if(row == null)
            {
                return GetNotFoundDisplayValue(keyValue);
            }
            string value;
            if(GetDisplayValueFromDataRow(row, out value))
            {
                return value;
            }
            return GetNotFoundDisplayValue(keyValue);
        }

        /// <summary>
        /// The key is passed as argument {0}; for example, "?{0}" with key 17 gives "?17". A blank
        /// format string shows the key text.
        /// </summary>
        private string GetNotFoundDisplayValue(object keyValue)
        {
            if(String.IsNullOrWhiteSpace(_config.MissingFormatString))
            {
                return keyValue.ToString();
            }
            return String.Format(_config.MissingFormatString, keyValue);
        }

        /// <summary>
        /// With a single name, returns the column's value as text whenever the column exists, even
        /// if the value is empty. With several names, "First;Last" over the values "Ann" and "Lee"
        /// gives "Ann Lee". Names without a matching column are skipped, and the method fails when
        /// nothing was appended.
        /// </summary>
        private bool GetDisplayValueFromDataRow(DataRow row, out string result)
        {
            result = null;
            if(String.IsNullOrWhiteSpace(_config.DisplayDataPropertyName))
            {
                return false;
            }
            if(_config.DisplayDataPropertyName.Contains(";"))
            {
                string[] names = _config.DisplayDataPropertyName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder sb = new StringBuilder();
                for(int i = 0; i < names.Length; i++)
                {
                    int ind = row.Table.Columns.IndexOf(names[i]);
                    if(ind >= 0)
                    {
                        if(sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        // Formatting comes from the cached _controller's DataField of that name,
                        // when one exists; otherwise the raw value is converted to text.
                        DataField field = _controller.DataFields.Find(names[i]);
                        if(field == null)
                        {
                            sb.Append(ValueUtils.ValueToString(row[ind]));
                        }
                        else
                        {
                            sb.Append(field.GetDisplayValue(row[ind]));
                        }
                    }
                }
                if(sb.Length > 0)
                {
                    result = sb.ToString();
                    return true;
                }
                return false;
            }
            int index = row.Table.Columns.IndexOf(_config.DisplayDataPropertyName);
            if(index >= 0)
            {
                result = ValueUtils.ValueToString(row[index]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the data-row version, but values are read from the context by name, with
        /// no field formatting.
        /// </summary>
        private bool GetDisplayValueFromContext(GingerContext context, out string result)
        {
            result = null;
            if(String.IsNullOrWhiteSpace(_config.DisplayDataPropertyName))
            {
                return false;
            }
            if(_config.DisplayDataPropertyName.Contains(";"))
            {
                string[] names = _config.DisplayDataPropertyName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder sb = new StringBuilder();
                for(int i = 0; i < names.Length; i++)
                {
                    if(context.Contains(names[i]))
                    {
                        if(sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        sb.Append(context.GetStringOrEmpty(names[i]));
                    }
                }
                if(sb.Length > 0)
                {
                    result = sb.ToString();
                    return true;
                }
                return false;
            }
            if(context.Contains(_config.DisplayDataPropertyName))
            {
                result = context.GetStringOrEmpty(_config.DisplayDataPropertyName);
                return true;
            }
            return false;
        }

        #endregion

        #region IEntityManager Members

        public IGingerFormatter Formatter
        {
            get
            {
                return _formatter;
            }
        }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Returns false when the app manager is null or configItem is not a ConfigEntityInfo, and
        /// the previous config is kept. The error text uses the previous config's DisplayName, if
        /// any. The formatter is created only on success.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            _appManager = value;
            if(_appManager == null)
            {
                return false;
            }

            if(configItem is ConfigEntityInfo)
            {
                _config = configItem as ConfigEntityInfo;
            }
            else
            {
                _appManager.SendConfigurationError(_config?.DisplayName + " IS NOT ConfigEntityInfo");
                return false;
            }

            _formatter = new EntityFormatter(this);
            return true;
        }

        /// <summary>
        /// Replaces only the configuration; the app manager, the formatter and the cached table
        /// controller stay as they were. A wrong type throws.
        /// </summary>
        public void SetConfig(ConfigItem configItem)
        {
            if(configItem is ConfigEntityInfo)
            {
                _config = configItem as ConfigEntityInfo;
            }
            else
            {
                throw new Exception("Invalid configuration");
            }
        }

        public string GetEntityDisplayName(object keyValue)
        {
            if(ValueUtils.IsNullOrDBNull(keyValue))
            {
                return String.Empty;
            }
            return GetDisplayValueFromController(keyValue);
        }

        /// <summary>
        /// result always receives a new CompaundItem holding initialValue, so callers get an object
        /// even when false is returned. With one reference book, that book is used directly. With
        /// several, the user picks one, and cancelling returns false. On success, Notion is set to
        /// the entity name.
        /// </summary>
        public bool Select(out CompaundItem result, object initialValue = null)
        {
            result = new CompaundItem(initialValue);
            if(AppManager == null)
            {
                return false;
            }

            ConfigReferenceBook[] books = AppManager.ConfigManager.GetReferenceBooksOfEntity(ConfigID);
            if(books.Length == 0)
            {
                AppManager.SendMessage("No reference for entity " + GetDisplayName(), "Configuration error", MessageLevel.critical);
                return false;
            }

            int index = books[0].ID;
            if(books.Length > 1)
            {
                // Нужно выбрать
                if(AppManager.VisualComponentsManager.SelectItem(books, "Select refeference", String.Empty, out object refItem, "DisplayName"))
                {
                    index = ((ConfigReferenceBook)refItem).ID;
                }
                else
                {
                    return false;
                }
            }

            if(AppManager.SelectCompaundItem(index, out result, initialValue, null))
            {
                result.Notion = _config.EntityName;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the context lacks the key property. A name is looked up only when the
        /// configured DisplayName is non-empty. If that is empty, or none of the listed properties
        /// is in the context, the item carries just the key.
        /// </summary>
        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            if(!context.Contains(_config.KeyDataPropertyName))
            {
                return null;
            }
            if(!String.IsNullOrEmpty(_config.DisplayName))
            {
                if (GetDisplayValueFromContext(context, out string name))
                {
                    return new CompaundItem(context[_config.KeyDataPropertyName], name, _config.EntityName);
                }
            }
            return new CompaundItem(context[_config.KeyDataPropertyName]);
        }

        /// <summary>
        /// Returns null when the row's table lacks the key column. Here the name lookup depends on
        /// DisplayDataPropertyName rather than on DisplayName.
        /// </summary>
        public CompaundItem ProduceCompaundItem(DataRow row)
        {
            int index = row.Table.Columns.IndexOf(_config.KeyDataPropertyName);
            if(index < 0)
            {
                return null;
            }
            if(!String.IsNullOrEmpty(_config.DisplayDataPropertyName))
            {
                if (GetDisplayValueFromDataRow(row, out string name))
                {
                    return new CompaundItem(row[_config.KeyDataPropertyName], name, _config.EntityName);
                }
            }
            return new CompaundItem(row[_config.KeyDataPropertyName]);
        }

        #endregion

        public ConfigEntityInfo Config
        {
            get
            {
                return _config;
            }
        }

        public GingerAppManager AppManager
        {
            get
            {
                return _appManager;
            }
        }

        #region IEntityManager Members

        public bool IsSimpleList
        {
            get
            {
                return _config.IsSimpleList;
            }
        }

        /// <summary>
        /// Returns null for an empty key, a missing controller, an unknown column or a key that is
        /// not found. Otherwise it returns the raw cell value, which may be DBNull.
        /// </summary>
        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            if (keyValue == null)
            {
                return null;
            }
            if (String.IsNullOrEmpty(keyValue.ToString()))
            {
                return null;
            }
            IDataTableController tableController = GetTableController();
            if (tableController == null)
            {
                return null;
            }
            int index = tableController.Table.Columns.IndexOf(propertyName);
            if (index < 0)
            {
                return null;
            }
            DataRow row = tableController.Table.Rows.Find(keyValue);
            if (row == null)
            {
                return null;
            }
            return row[index];
        }

        /// <summary>
        /// The change goes through the controller's SetValue for the named DataField, and its
        /// result is returned. Any failed lookup step returns false.
        /// </summary>
        public bool SetItemPropertyValue(object keyValue, string propertyName, object newValue)
        {
            if (keyValue == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(keyValue.ToString()))
            {
                return false;
            }
            IDataTableController tableController = GetTableController();
            if (tableController == null)
            {
                return false;
            }
            DataRow row = tableController.Table.Rows.Find(keyValue);
            if (row == null)
            {
                return false;
            }
            DataField field = tableController.DataFields.Find(propertyName);
            if (field == null)
            {
                return false;
            }
            return tableController.SetValue(row, field, newValue);
        }

        /// <summary>
        /// Scans rows linearly and compares each cell with Equals, so the boxed types must match:
        /// an Int32 5 does not equal an Int64 5. Entries are null when the table has no key column.
        /// Without a controller, the result is an empty array.
        /// </summary>
        public CompaundItem[] GetItems(string propertyName, object propertyValue)
        {
            List<DataRow> foundRows = new List<DataRow>();
            if (GetTableController() != null)
            {
                for(int r = 0; r<_controller.Table.Rows.Count; r++)
                {
                    if(_controller.Table.Rows[r][propertyName].Equals(propertyValue))
                    {
                        foundRows.Add(_controller.Table.Rows[r]);
                    }
                }
            }
            CompaundItem[] result = new CompaundItem[foundRows.Count];
            for(int i = 0; i<foundRows.Count; i++)
            {
                result[i] = ProduceCompaundItem(foundRows[i]);
            }
            return result;
        }

        /// <summary>
        /// Orders items by display name using culture-aware string comparison.
        /// </summary>
        private static int compare_compaund_item(CompaundItem item1, CompaundItem item2)
        {
            return item1.DisplayName.CompareTo(item2.DisplayName);
        }

        /// <summary>
        /// Builds an item for every row and sorts them by display name; without a controller the
        /// result is empty.
        /// </summary>
        public CompaundItem[] GetItems()
        {
            if(GetTableController() == null)
            {
                return new CompaundItem[0];
            }
            List<CompaundItem> items = new List<CompaundItem>(GetTableController().Table.Rows.Count);
            for(int r = 0; r<_controller.Table.Rows.Count; r++)
            {
                items.Add(ProduceCompaundItem(_controller.Table.Rows[r]));
            }
            items.Sort(compare_compaund_item);
            return items.ToArray();
        }

        #endregion

        #region IEntityManager Members


        /// <summary>
        /// Returns the key of the first row whose display text matches, or null. By default the
        /// match ignores case under the current culture.
        /// </summary>
        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
            if(String.IsNullOrWhiteSpace(displayValue))
            {
                return null;
            }
            if(GetTableController() == null)
            {
                return null;
            }
            foreach(DataRow row in _controller.Table.Rows)
            {
                if(GetDisplayValueFromDataRow(row, out string v))
                {
                    if(ignoreCase)
                    {
                        if(displayValue.Equals(v, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return row[_config.KeyDataPropertyName];
                        }
                    }
                    else
                    {
                        if(displayValue.Equals(v))
                        {
                            return row[_config.KeyDataPropertyName];
                        }
                    }
                }
            }

            return null;
        }

        public bool IsPropertyExist(string dataProperty)
        {
            if(String.IsNullOrWhiteSpace(dataProperty))
            {
                return false;
            }
            IDataTableController controller = GetTableController();
            if(controller == null)
            {
                return false;
            }
            // Checks the controller's field definitions, not the table's columns.
            return controller.DataFields.Contains(dataProperty);
        }

        public DataField GetSourceDataFieldClone(string dataProperty)
        {
            if(String.IsNullOrWhiteSpace(dataProperty))
            {
                return null;
            }
            IDataTableController controller = GetTableController();
            if(controller == null)
            {
                return null;
            }
            DataField field = controller.DataFields.Find(dataProperty);
            if(field == null)
            {
                return null;
            }
            // Returns a copy, so the caller can change it without affecting the controller's
            // field.
            return field.Clone();
        }

        #endregion

        #region Members


        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Drops only the app manager reference; the config, formatter and cached controller
        /// remain.
        /// </summary>
        public void Release()
        {
            if (_appManager != null)
            {
                _appManager = null;
            }
        }

        /// <summary>
        /// Set by SetAppManager or SetConfig and read by the lookup helpers.
        /// </summary>
        internal ConfigEntityInfo _config;
        private GingerAppManager _appManager;
        private EntityFormatter _formatter;
        private IDataTableController _controller;
        #endregion
    }
}
