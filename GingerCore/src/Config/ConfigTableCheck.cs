/*
 * Two item types describe expected database objects. A table check is tied to a data connector,
 * and column checks are tied to a table check through ConfigTableCheckID.
 */
using System.Collections.Generic;

namespace GingerCore.Config
{
    /// <summary>
    /// Проверка наличия таблицы в БД коннектора со скриптом ее создания
    /// </summary>
    public class ConfigTableCheck : ConfigItem
    {
        [Configurable(typeof(ConfigDataConnector))]
        [ConfigImportant]
        [ParentConfigID]
        [PropertyDisplayName("Коннектор")]
        public int DataConnectorID { get; set; }

        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Имя таблицы")]
        public string TableName { get; set; }

        [Configurable]
        [PropertyDisplayName("Скрипт создания")]
        public string CreateScript { get; set; }

        /// <summary>
        /// Scans every column check in ConfigManager and keeps those whose ConfigTableCheckID
        /// equals this item's ID, in collection order. The result is empty when none match, and
        /// ConfigManager must be set.
        /// </summary>
        public ConfigColumnCheck[] GetColumnChecker()
        {
            List<ConfigColumnCheck> lst = new List<ConfigColumnCheck>();
            foreach (ConfigColumnCheck cc in ConfigManager.ColumnCheckers)
            {
                if (cc.ConfigTableCheckID == ID)
                {
                    lst.Add(cc);
                }
            }
            return lst.ToArray();
        }
    }

    /// <summary>
    /// Проверка наличия колонки таблицы со скриптом ее добавления
    /// </summary>
    public class ConfigColumnCheck : ConfigItem
    {
        [Configurable(typeof(ConfigTableCheck))]
        [ConfigImportant]
        [ParentConfigID]
        [PropertyDisplayName("Таблица")]
        public int ConfigTableCheckID { get; set; }

        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Имя колонки")]
        public string ColumnName { get; set; }

        [Configurable]
        [PropertyDisplayName("Скрипт добавления")]
        public string CreateScript { get; set; }
    }
}
