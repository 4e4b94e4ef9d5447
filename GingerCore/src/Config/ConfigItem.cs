/*
 * Base class for one configuration row. Its [Configurable] properties are found by reflection for
 * required-value checks and for copying between items. ConfigManager must be set before CanWrite,
 * WriteError, Save, CheckProperties or CopyTo-related lookups are used, since each of these goes
 * through it. Virtual hooks default to success, empty results or no match.
 */
using System;
using System.Reflection;

namespace GingerCore.Config
{
    /// <summary>
    /// Базовый элемент конфигурации (строка таблицы конфигурации)
    /// </summary>
    public abstract class ConfigItem
    {
        [Configurable]
        [ConfigNotEditable]
        [ConfigOrder(0)]
        public int ID { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigOrder(1)]
        [PropertyDisplayName("Имя")]
        public string DisplayName { get; set; }

        [Configurable]
        [ConfigOptional]
        [ConfigOrder(2)]
        [PropertyDisplayName("Описание")]
        public string Description { get; set; }

        /// <summary>
        /// The value links to an image resource. ConfigDisposable(0) declares 0 as the value
        /// meaning "none".
        /// </summary>
        [Configurable(typeof(ConfigImageResource))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [ConfigOrder(3)]
        [PropertyDisplayName("Картинка")]
        [PropertyDescription("Ссылка на ресурс с изображением")]
        public int ConfigImageID { get; set; }

        public ConfigurationManager ConfigManager { get; set; }

        public bool Validated { get; set; }

        public bool CanWrite
        {
            get { return ConfigManager.RaiseItemCheckWrite(this); }
        }

        public void WriteError(string message)
        {
            ConfigManager.AddError(this, message);
        }

        public void Save()
        {
            // RaiseItemUpdated runs only when saving reports success.
            if (ConfigManager.RaiseSaveItem(this))
            {
                ConfigManager.RaiseItemUpdated(this);
            }
        }

        /// <summary>
        /// Проверка свойств: обязательные (не ConfigOptional) заданы, ссылки на элементы конфигурации существуют
        /// </summary>
        public bool CheckProperties()
        {
            // The loop keeps going after a failure, so every problem is written before false is
            // returned.
            bool result = true;
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                if (ConfigurationManager.IsOptional(pinfos[i]))
                {
                    continue;
                }
                object value = pinfos[i].GetValue(this, null);
                // A property whose value equals its declared dispose value, such as 0 under
                // ConfigDisposable(0), counts as deliberately empty and is skipped.
                if (ConfigurationManager.IsDisposable(pinfos[i]) && Equals(value, ConfigurationManager.GetDisposeValue(pinfos[i])))
                {
                    continue;
                }
                // An int 0 is not empty by this test, because "0" has length 1. Non-optional int
                // links with 0 go on to the lookup below.
                if (value == null || value.ToString().Length == 0)
                {
                    WriteError(pinfos[i].Name + " is not set");
                    result = false;
                    continue;
                }
                Type configType = ConfigurationManager.GetTargetPropertyType(pinfos[i]);
                // Only int values on properties linked to a ConfigItem subtype are resolved.
                // Example: ConfigTableCheckID = 5 with no such item gives "ConfigTableCheckID:
                // config item with ID#5 not found".
                if (configType.IsSubclassOf(typeof(ConfigItem)) && value is int && ConfigManager.Find(configType, (int)value) == null)
                {
                    WriteError(pinfos[i].Name + ": config item with ID#" + value + " not found");
                    result = false;
                }
            }
            return result;
        }

        public virtual bool Validate()
        {
            return true;
        }

        public virtual bool PerformInital()
        {
            return true;
        }

        public virtual bool NewItemPropertiesIsSet()
        {
            return !string.IsNullOrEmpty(DisplayName);
        }

        public virtual string GetDevelopmentName()
        {
            return DisplayName;
        }

        public virtual ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            // The empty property name yields a set with no properties.
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }

        public virtual Type GetExtendedConfigurableType()
        {
            return null;
        }

        public virtual string GetExtendedConfigurableTypePropertyName()
        {
            return string.Empty;
        }

        protected virtual string[] GetHiddenConfigProperties()
        {
            return new string[0];
        }

        public virtual ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            return new ConfigTestingResult[] { };
        }

        public virtual bool ContextMatch(GingerContext context)
        {
            return false;
        }

        public string GetExtendedConfigPropertyValue(string propertyName)
        {
            return GetExtendedConfigProperties().GetValue(propertyName);
        }

        public PropertyInfo GetExtendedPropertyInfo(string propertyName)
        {
            Type t = GetExtendedConfigurableType();
            return t == null ? null : t.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Копирует значения настраиваемых свойств (кроме ConfigNotCopy) в другой элемент
        /// </summary>
        public void CopyToConfigurableProperties(ConfigItem target)
        {
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                // Properties are taken from this item's type, so the target must be of that type
                // or derive from it, or SetValue throws. Read-only and ConfigNotCopy properties
                // are skipped.
                if (pinfos[i].CanWrite && !ReflectionUtils.AttributeExists(pinfos[i], typeof(ConfigNotCopyAttribute)))
                {
                    pinfos[i].SetValue(target, pinfos[i].GetValue(this, null), null);
                }
            }
        }
    }
}
