/*
 * Extension that finds an item's image resource by its ConfigImageID through the item's
 * ConfigManager, which must be set.
 */
namespace GingerCore.Config.Extension
{
    public static class ConfigItemExtension
    {
        /// Ресурс изображения элемента конфигурации (по ConfigImageID)
        public static ConfigImageResource GetImageResource(this ConfigItem item)
        {
            return item.ConfigManager.ImageResources.Find(item.ConfigImageID);
        }
    }
}
