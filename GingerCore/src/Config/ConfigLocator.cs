using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Ссылка на элемент конфигурации: тип и ID
    /// </summary>
    public class ConfigLocator
    {
        public ConfigLocator(Type configType, int configID)
        {
            ConfigType = configType;
            ConfigID = configID;
        }

        public Type ConfigType { get; }

        public int ConfigID { get; }
    }
}
