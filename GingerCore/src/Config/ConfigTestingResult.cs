/*
 * Holds one outcome of testing a configuration item: a level, the item and a message, all set once
 * in the constructor.
 */
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Результат проверки элемента конфигурации
    /// </summary>
    public class ConfigTestingResult
    {
        public ConfigTestingResult(MessageLevel level, ConfigItem item, string message)
        {
            Level = level;
            Item = item;
            Message = message;
        }

        public MessageLevel Level { get; }

        public ConfigItem Item { get; }

        public string Message { get; }
    }
}
