/*
 * Serves entity lookups for a configured entity by reading items from a data list controller whose
 * ID comes from configuration. SetAppManager has to run first: it stores the app manager, takes a
 * ConfigEntityInfo, applies extended properties and then requires the configured controller type
 * to implement INameService. The controller and formatter are created lazily and cached on first
 * use. Display names come from INameService.GetName, while lookups by display text or by property
 * value scan the controller's items as IGingerItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.Config;

namespace GingerCore
{
    public class EntityManagerTyped<T> : IEntityManager where T : IGingerItem
    {
        private IDataListController _dataListController;
        /// <summary>
        /// Caches the controller only once AppManager returns an object that is an
        /// IDataListController; a null result is requested again on the next call.
        /// </summary>
        private IDataListController getController()
        {
            if (this._dataListController == null)
                this._dataListController = this.AppManager.GetDataController(this.DataListID) as IDataListController;
            return this._dataListController;
        }

        private EntityFormatter _formatter;
        /// <summary>
        /// The formatter is built from this manager on first request and reused afterwards.
        /// </summary>
        private EntityFormatter getFormatter()
        {
            if (this._formatter == null)
                this._formatter = new EntityFormatter(this);
            return this._formatter;
        }

        public IGingerFormatter Formatter => this.getFormatter();

        public ConfigEntityInfo Config { get; private set; }

        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(INameService))]
        public int DataListID { get; set; }

        [Configurable]
        public bool IsSimpleList { get; set; } = false;

        public int ConfigID => this.Config == null ? 0 : this.Config.ID;

        public GingerAppManager AppManager { get; private set; }

        public IDataListController Controller => this.getController();
        public void Dispose()
        {
        }

        /// <summary>
        /// Linear scan in controller order that returns the ItemID of the first IGingerItem whose
        /// ItemName matches under the current culture, case-insensitively by default. Items that
        /// are not IGingerItem are skipped, and no match gives null.
        /// </summary>
        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
            foreach (IGingerData item in this.Controller.GetItems())
            {
                var itm = item as IGingerItem;
                if (itm != null && itm.ItemName.Equals(displayValue, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture))
                    return itm.ItemID;
            }
            return null;
        }

        public string GetDescription()
        {
            return this.Config == null ? string.Empty : this.Config.Description;
        }

        public string GetDisplayName()
        {
            return this.Config == null ? string.Empty : this.Config.DisplayName;
        }

        public string GetEntityDisplayName(object keyValue)
        {
            // The cast relies on CheckConfigurationProperties having confirmed that the controller
            // type implements INameService.
            return this.Controller == null ? string.Empty : ((INameService)this.Controller).GetName(keyValue);
        }

        /// <summary>
        /// Finds the row index for the key through the controller, then reads the property from
        /// that item. An unknown key, or an item that is not IGingerItem, yields null.
        /// </summary>
        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            int index;
            if (!this.Controller.TryToFindIndexOfKey(keyValue, out index))
                return null;
            return (this.Controller.GetItem(index) as IGingerItem)?.GetValue(propertyName);
        }

        /// <summary>
        /// Wraps every item in controller order; an item that is not IGingerItem is wrapped as null
        /// rather than skipped.
        /// </summary>
        public CompaundItem[] GetItems()
        {
            var listItems = new List<CompaundItem>(this.Controller.Count);
            for (int index = 0; index < this.Controller.Count; index++)
            {
                var item = this.Controller.GetItem(index);
                listItems.Add(new CompaundItem(item as IGingerItem, null));
            }
            return listItems.ToArray();
        }

        /// <summary>
        /// Keeps only IGingerItem entries whose property value equals the given value by
        /// object.Equals, so a boxed int 5 does not match a long 5.
        /// </summary>
        public CompaundItem[] GetItems(string propertyName, object propertyValue)
        {
            var listItems = new List<CompaundItem>(this.Controller.Count);
            for (int index = 0; index < this.Controller.Count; index++)
            {
                var item = this.Controller.GetItem(index) as IGingerItem;
                if (item != null && object.Equals(item.GetValue(propertyName), propertyValue))
                    listItems.Add(new CompaundItem(item, null));
            }
            return listItems.ToArray();
        }

        /// <summary>
        /// Builds an item from the key already present in the context under the configured key
        /// property name, with its display name taken from the name service. A context without that
        /// key gives null. Config is dereferenced, so SetAppManager must have succeeded.
        /// </summary>
        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            if (context.Contains(this.Config.KeyDataPropertyName))
                return new CompaundItem(context[this.Config.KeyDataPropertyName], this.GetEntityDisplayName(context[this.Config.KeyDataPropertyName]), this.Config.EntityName);
            return null;
        }

        public void Release()
        {
        }

        public bool Select(out CompaundItem result, object initialValue = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns false without a message when the data list controller configuration or its
        /// component type cannot be found. A configuration error is reported only when the
        /// interface check fails.
        /// </summary>
        public virtual bool CheckConfigurationProperties()
        {
            var config = this.AppManager.ConfigManager.DataListControllers.Find(this.DataListID);
            var type = config?.GetComponentType();
            if (type == null)
                return false;
            if (!ReflectionUtils.InterfaceImplemented(type, typeof(INameService)))
            {
                this.AppManager.SendConfigurationError("Контроллер списка должен реализовывать интерфейс INameService", this.Config);
                return false;
            }
            return true;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // AppManager is assigned before the null check, so passing null also clears any
            // earlier manager.
            this.AppManager = value;

            if (this.AppManager == null)
                return false;
            this.Config = config as ConfigEntityInfo;
            if (this.Config == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Extended properties are applied before validation because
            // CheckConfigurationProperties reads DataListID.
            this.Config.GetExtendedConfigProperties().Apply(this);
            return this.CheckConfigurationProperties();
        }
    }
}
