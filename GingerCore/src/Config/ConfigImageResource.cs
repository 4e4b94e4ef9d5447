/*
 * Points to an image resource by source kind, assembly name, resource path and key name. It builds
 * its extended properties set with an empty property name, and Validate passes it whatever its
 * fields hold.
 */
namespace GingerCore.Config
{
    public class ConfigImageResource : ConfigItem
    {
        [Configurable]
        public ImageSource Source { get; set; }


        [Configurable]
        public string AssemblyName { get; set; }

        /// <summary>
        /// Путь к ресурсным ключам
        /// </summary>
        [Configurable]
        public string ResourceName { get; set; }

        /// <summary>
        /// Ключевое имя
        /// </summary>
        [Configurable]
        public string KeyName { get; set; }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
