/*
 * Maps integer keys to configuration items of type T. The map is rebuilt from "key=ID" pairs
 * separated by ';', and each ID is resolved through the manager.
 */
using System;
using System.Collections.Generic;

namespace GingerCore.Config
{
    /// <summary>
    /// Словарь ключ - элемент конфигурации типа T. Строка: "ключ=ID;ключ=ID"
    /// </summary>
    public class ConfigItemsDictionary<T> : Dictionary<int, ConfigItem> where T : ConfigItem
    {
        public void FromSerializeString(string value, ConfigurationManager manager)
        {
            // The map is cleared first, so a null or empty string leaves it empty.
            Clear();
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            string[] parts = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                // Example: "1=10;2=x;3=99" maps key 1 to item 10 if found, skips "2=x", and drops
                // key 3 when item 99 is missing. A repeated key keeps the last resolved item.
                if (int.TryParse(parts[i].Substring(0, eq), out int key) && int.TryParse(parts[i].Substring(eq + 1), out int id))
                {
                    ConfigItem item = manager.Find(typeof(T), id);
                    if (item != null)
                    {
                        this[key] = item;
                    }
                }
            }
        }
    }
}
