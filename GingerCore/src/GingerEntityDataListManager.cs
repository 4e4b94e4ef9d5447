/*
 * Serves an entity by mapping its key and display-name fields onto a data list controller, and
 * provides a formatter that turns keys into names. SetAppManager wires everything: it takes the
 * ConfigEntityInfo, applies extended properties, fetches the controller by DataListControllerID
 * and resolves the key and name DataFields named in the config. The other members use the
 * controller and those fields without checks, so they assume setup succeeded. GetEntityDisplayName
 * keeps a key-to-name cache that lasts until Release, which Dispose also calls. The formatter
 * forwards every formatting request back to GetEntityDisplayName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.Config;

namespace GingerCore
{
    public class GingerEntityDataListManager : IEntityManager
    {
        [Configurable(typeof(ConfigDataListController))]
        public int DataListControllerID { get; set; }

        public IGingerFormatter Formatter { get; private set; }

        public ConfigEntityInfo Config { get; private set; }
        /// <summary>
        /// Read from the entity configuration rather than from a property of this manager; false
        /// before SetAppManager has stored a config.
        /// </summary>
        public bool IsSimpleList => this.Config != null && this.Config.IsSimpleList;

        public int ConfigID => this.Config == null ? 0 : this.Config.ID;

        public GingerAppManager AppManager { get; set; }
        public void Dispose()
        {
            this.Release();
        }
        /// <summary>
        /// Converts the name field with ValueUtils.ValueToString, compares it using ordinal rules,
        /// and returns the key field of the first match. Null when nothing matches.
        /// </summary>
        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
            for (int i = 0; i < this._controller.Count; i++)
            {
                var item = this._controller.GetItem(i);
                if(item !=null && string.Equals(displayValue, ValueUtils.ValueToString(item.GetValue(this._nameField)), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    return item.GetValue(this._keyField);
            }
            return null;
        }
        public string GetDescription()
        {
            return this.Config == null ? string.Empty : this.Config.Description;
        }
        public string GetDisplayName()
        {
            return this.Config == null ? string.Empty : this.Config.DismissValue;
        }
        /// <summary>
        /// A null key gives an empty string. A found key's name is cached in _dict, so repeat
        /// lookups skip the scan. A key with no row returns the key's own string form and is not
        /// cached, so it is scanned again next time. Cached names are reused until Release, even if
        /// the underlying item changes.
        /// </summary>
        public string GetEntityDisplayName(object keyValue)
        {
            if (keyValue == null) return string.Empty;
            if (this._dict.ContainsKey(keyValue)) return this._dict[keyValue];
            for (int i = 0; i < this._controller.Count; i++)
            {
                var obj = this._controller.GetItem(i);
                if (obj != null && object.Equals(obj.GetValue(this._keyField), keyValue))
                {
                    var name = ValueUtils.ValueToString(obj.GetValue(this._nameField));
                    this._dict.Add(keyValue, name);
                    return name;
                }
            }
            return ValueUtils.ValueToString(keyValue);
        }
        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Each CompaundItem is built from the raw item plus the key and name fields resolved in
        /// SetAppManager.
        /// </summary>
        public CompaundItem[] GetItems()
        {
            var list = new List<CompaundItem>();
            for (int i = 0; i < this._controller.Count; i++)
            {
                list.Add(new CompaundItem(this._controller.GetItem(i), this._keyField, this._nameField));
            }
            return list.ToArray();
        }
        public CompaundItem[] GetItems(string propertyName, object propertyValue)
        {
            // The property is resolved to a DataField first; an unknown property name yields an
            // empty array rather than an error.
            var dataField = this._controller.DataFields.Find(propertyName);
            if (dataField == null) return new CompaundItem[0];
            var list = new List<CompaundItem>();
            for (int i = 0; i < this._controller.Count; i++)
            {
                if (object.Equals(this._controller.GetItem(i).GetValue(dataField), propertyValue))
                {
                    list.Add(new CompaundItem(this._controller.GetItem(i), this._keyField, this._nameField));
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Adds a new item to the controller from the context instead of looking one up. Returns
        /// null when the controller does not allow adding or when the add produced no item.
        /// </summary>
        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            if (!this._controller.AllowAdd) return null;
            var item = _controller.Add(context);
            if (item != null)
                return new CompaundItem(item, this._keyField, this._nameField);
            return null;
        }
        /// <summary>
        /// Clearing the cache forces later GetEntityDisplayName calls to rescan the controller.
        /// </summary>
        public void Release()
        {
            _dict.Clear();
        }

        /// <summary>
        /// Always returns false with an empty item.
        /// </summary>
        public bool Select(out CompaundItem result, object initialValue = null)
        {
            result = CompaundItem.EmptyItem();
            return false;
        }
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null) return false;
            this.Config = config as ConfigEntityInfo;

            if (this.Config == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }
            this.Config.GetExtendedConfigProperties().Apply(this);
            this._controller = this.AppManager.GetDataController(this.DataListControllerID) as IDataListController;
            if (this._controller == null)
            {
                this.AppManager.SendConfigurationError("Не найден список для источника сущностей", this.GetDisplayName());
                return false;
            }
            // Both fields are looked up by the names given in the configuration. If either is
            // missing, setup stops with a configuration error.
            this._keyField = this._controller.DataFields.Find(this.Config.KeyDataPropertyName);
            this._nameField = this._controller.DataFields.Find(this.Config.DisplayDataPropertyName);
            if (this._keyField == null || this._nameField == null)
            {
                this.AppManager.SendConfigurationError("Не найдены обязательные поля ключа и/или названия", this.GetDisplayName());
                return false;
            }
            // Created last, so Formatter stays null whenever any earlier step failed.
            this.Formatter = (IGingerFormatter)new GingerEntityDataListFormatter(this);
            return true;
        }

        private IDataListController _controller;
        private DataField _keyField;
        private DataField _nameField;
        /// <summary>
        /// Caches display names by key using object equality, so differently boxed numeric types,
        /// such as int 5 and long 5, are separate entries.
        /// </summary>
        private Dictionary<object, string> _dict = new Dictionary<object, string>();
    }

    /// <summary>
    /// Acts as its own ICustomFormatter. When it is passed as an IFormatProvider to string.Format,
    /// GetFormat hands back this object, and Format then replaces each argument with the entity's
    /// display name, ignoring the format string.
    /// </summary>
    public class GingerEntityDataListFormatter : IGingerFormatter, IFormatProvider, ICustomFormatter
    {
        public GingerEntityDataListManager Manager { get; }

        public GingerEntityDataListFormatter(GingerEntityDataListManager value)
        {
            this.Manager = value;
        }

        /// <summary>
        /// Both flags are fixed as false for this formatter.
        /// </summary>
        public bool AllowCreate => false;

        public bool AllowDismiss => false;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return this.Manager.GetEntityDisplayName(arg);
        }

        public string GetDisplayValue(object value)
        {
            return this.Manager.GetEntityDisplayName(value);
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
            return null;
        }
    }
}
