/*
 * Turns stored config references, either a single item ID or a serialized ID list, into display
 * text, and plugs into .NET formatting through IFormatProvider and ICustomFormatter. Names come
 * from a ConfigurationManager or, when the developer constructor is told not to use it, from the
 * developer's ConfigDataSet.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigIDFormatter : IGingerFormatter
    {
        private readonly Type _configType;
        private readonly ConfigurationManager _configManager;
        private readonly ConfigurationDeveloper _developer;
        private readonly bool _fromConfigManager;

        /// <summary>
        /// Formatting uses the type given to the constructor, not this property.
        /// </summary>
        public Type ConfigType { get; set; }

        public bool AllowCreate => true;

        public bool AllowDismiss => true;

        public ConfigIDFormatter(ConfigurationDeveloper developer, Type configType, bool useConfigManager)
        {
            _developer = developer;
            _configType = configType;
            _fromConfigManager = useConfigManager;
            _configManager = developer.ConfigManager;
        }

        /// <summary>
        /// Without a developer, lookups always go through the manager, so the developer branch of
        /// GetDisplayValue is not reached.
        /// </summary>
        public ConfigIDFormatter(ConfigurationManager configManager, Type configType)
        {
            _configType = configType;
            _fromConfigManager = true;
            _configManager = configManager;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        /// <summary>
        /// A string value is read as a comma-separated ID list and anything else as a single ID;
        /// null gives an empty string.
        /// </summary>
        public string GetDisplayValue(object value)
        {
            if (value == null) return string.Empty;
            if (_fromConfigManager)
            {
                if (value == null) return string.Empty;
                return value.GetType().Equals(typeof (string))
                           ? _configManager.GetCollectionIdDisplayName(_configType, value.ToString())
                           : _configManager.GetItemDisplayName(_configType, (int) value);
                
            }

            return value.GetType().Equals(typeof (string))
                       ? ConfigurationDeveloper.GetCollectionIdDisplayName(_developer.ConfigDataSet, _configType,
                                                                           value.ToString())
                       : ConfigurationDeveloper.GetItemDisplayName(_developer.ConfigDataSet, _configType, value);
        }

        /// <summary>
        /// Returning itself for ICustomFormatter is what makes string.Format pass its arguments to
        /// Format.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            return formatType == typeof (ICustomFormatter) ? this : null;
        }
    }
}
