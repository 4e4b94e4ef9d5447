/*
 * Gives untyped access to a typed item collection. Each method packs its arguments into an
 * event-args object, raises the matching event synchronously, and returns what the handler wrote
 * back. With no subscriber, item and table results are null and array results are the args' empty
 * arrays. With several subscribers, all run on the same args object, so the last value written is
 * the one returned. One args class serves Find, NewItem, DeleteItem and ImportItemEvent, and each
 * uses only its own fields.
 */
using System;
using System.Data;

namespace GingerCore.Config
{
    /// <summary>
    /// Нетипизированный доступ к ConfigItemCollection&lt;T&gt;: каждый метод вызывает событие, обрабатываемое коллекцией
    /// </summary>
    public class ConfigItemCollectionWrapper
    {
        public event EventHandler<ConfigItemCollectionWrapperEventArgs> FindEvent;
        public event EventHandler<ConfigItemCollectionWrapperArrayEventArgs> GetItemsEvent;
        public event EventHandler<ConfigItemCollectionWrapperTableEventArgs> GetConfigTableEvent;
        public event EventHandler<ConfigItemCollectionWrapperRowEventArgs> ReadConfigRowEvent;
        public event EventHandler<ConfigItemCollectionWrapperEventArgs> NewItemEvent;
        public event EventHandler<ConfigItemCollectionWrapperRowEventArgs> CloneEmptyEvent;
        public event EventHandler ClearEvent;
        public event EventHandler<ConfigItemCollectionWrapperCheckItemEventArgs> CheckItemEvent;
        public event EventHandler<ConfigItemCollectionWrapperEventArgs> DeleteEvent;
        public event EventHandler<ConfigItemCollectionWrapperTableEventArgs> FillConfigTableEvent;
        public event EventHandler<ConfigItemCollectionWrapperArrayByContextEventArgs> SelectEvent;
        public event EventHandler<ConfigItemCollectionWrapperEventArgs> ImportItemEvent;

        public ConfigItem Find(int id)
        {
            ConfigItemCollectionWrapperEventArgs e = new ConfigItemCollectionWrapperEventArgs { SearchID = id };
            // With no handler the result is null.
            FindEvent?.Invoke(this, e);
            return e.Item;
        }

        public ConfigItem[] GetItems()
        {
            ConfigItemCollectionWrapperArrayEventArgs e = new ConfigItemCollectionWrapperArrayEventArgs();
            GetItemsEvent?.Invoke(this, e);
            // With no handler the args' preset empty array is returned, not null.
            return e.Items;
        }

        public DataTable GetConfigTable()
        {
            ConfigItemCollectionWrapperTableEventArgs e = new ConfigItemCollectionWrapperTableEventArgs();
            GetConfigTableEvent?.Invoke(this, e);
            // With no handler the result is null.
            return e.ConfigTable;
        }

        public void FillConfigTable(DataTable configTable)
        {
            // The caller's table is passed in for the handler to fill in place. Nothing is
            // returned.
            FillConfigTableEvent?.Invoke(this, new ConfigItemCollectionWrapperTableEventArgs { ConfigTable = configTable });
        }

        public void ReadConfigRow(DataRow configRow)
        {
            ReadConfigRowEvent?.Invoke(this, new ConfigItemCollectionWrapperRowEventArgs { ConfigRow = configRow });
        }

        public ConfigItem NewItem(GingerContext context)
        {
            ConfigItemCollectionWrapperEventArgs e = new ConfigItemCollectionWrapperEventArgs { Context = context };
            NewItemEvent?.Invoke(this, e);
            return e.Item;
        }

        /// <summary>
        /// Редактирование копии элемента из строки конфигурации; null - если изменения не приняты
        /// </summary>
        public ConfigItem Edit(DataRow configRow)
        {
            ConfigItemCollectionWrapperRowEventArgs e = new ConfigItemCollectionWrapperRowEventArgs { ConfigRow = configRow };
            // Raises CloneEmptyEvent with the row. The handler's Item is the result, and it stays
            // null unless the handler sets it.
            CloneEmptyEvent?.Invoke(this, e);
            return e.Item;
        }

        public void ClearItems()
        {
            ClearEvent?.Invoke(this, EventArgs.Empty);
        }

        public void DeleteItem(ConfigItem item)
        {
            DeleteEvent?.Invoke(this, new ConfigItemCollectionWrapperEventArgs { Item = item });
        }

        public ConfigItem[] GetReferenceItems(ConfigItem checkItem)
        {
            ConfigItemCollectionWrapperCheckItemEventArgs e = new ConfigItemCollectionWrapperCheckItemEventArgs { CheckItem = checkItem };
            CheckItemEvent?.Invoke(this, e);
            // The preset empty array is the answer when no handler reports linked items.
            return e.LinkedItems;
        }

        public ConfigItem[] SelectConfigItems(GingerContext context)
        {
            ConfigItemCollectionWrapperArrayByContextEventArgs e = new ConfigItemCollectionWrapperArrayByContextEventArgs { Context = context };
            SelectEvent?.Invoke(this, e);
            return e.Items;
        }
    }

    public class ConfigItemCollectionWrapperEventArgs : EventArgs
    {
        public ConfigItem Item { get; set; }
        public GingerContext Context { get; set; }
        /// <summary>
        /// Read only by Find. Context is read only by NewItem, and Item carries results back or the
        /// item to delete.
        /// </summary>
        public int SearchID { get; set; }
    }

    public class ConfigItemCollectionWrapperArrayEventArgs : EventArgs
    {
        /// <summary>
        /// The default keeps array results non-null unless a handler assigns null.
        /// </summary>
        public ConfigItem[] Items { get; set; } = new ConfigItem[0];
    }

    public class ConfigItemCollectionWrapperArrayByContextEventArgs : EventArgs
    {
        public GingerContext Context { get; set; }
        public ConfigItem[] Items { get; set; } = new ConfigItem[0];
    }

    public class ConfigItemCollectionWrapperCheckItemEventArgs : EventArgs
    {
        public ConfigItem CheckItem { get; set; }
        public ConfigItem[] LinkedItems { get; set; } = new ConfigItem[0];
    }

    public class ConfigItemCollectionWrapperRowEventArgs : EventArgs
    {
        public DataRow ConfigRow { get; set; }
        public ConfigItem Item { get; set; }
    }

    public class ConfigItemCollectionWrapperTableEventArgs : EventArgs
    {
        public DataTable ConfigTable { get; set; }
    }
}
