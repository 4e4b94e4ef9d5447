/*
 * Config item that names a parent item, the key, value and display fields, and a command ID, and
 * validates them through the shared property checks.
 */
namespace GingerCore.Config
{
    public class ConfigInEdit : ConfigItem
    {
        [Configurable]
        [ConfigDisposable(0)]
        public int ParentConfigID { get; set; }

        [Configurable]
        public string ValueFieldName { get; set; }

        [Configurable]
        public string KeyFieldName { get; set; }

        [Configurable]
        [ConfigOptional]
        public string DisplayFieldName { get; set; }

        [Configurable]
        public int CommandID { get; set; }

        [Configurable]
        public bool RecIDRecValStyle { get; set; }

        [Configurable]
        public bool AllowInReadOnlyMode { get; set; }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }

        /// <summary>
        /// Stores the outcome of CheckProperties in Validated as well as returning it.
        /// </summary>
        public override bool Validate()
        {
            Validated = CheckProperties();
            return Validated;
        }
    }
}
