/*
 * Holds one configuration error: the ID and type name of the item it concerns and the message
 * text, all set together by the constructor.
 */
namespace GingerCore.Config
{
    public class ConfigError
    {
        public int ConfigItemID { get; set; }

        public string ConfigItemType { get; set; }

        public string ErrorMessage { get; set; }

        public ConfigError(int id, string configType, string message)
        {
            ConfigItemID = id;
            ConfigItemType = configType;
            ErrorMessage = message;
        }
    }
}
