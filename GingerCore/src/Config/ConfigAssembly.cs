/*
 * Validation stores in Validated, and returns, the result of asking the configuration manager to
 * try loading the assembly at AssemblyLocation.
 */
namespace GingerCore.Config
{
    /// <summary>
    /// Сборка, загружаемая при запуске приложения
    /// </summary>
    public class ConfigAssembly : ConfigItem
    {
        [Configurable]
        [ConfigImportant]
        [PropertyDisplayName("Файл сборки")]
        public string AssemblyLocation { get; set; }

        public override bool Validate()
        {
            Validated = ConfigManager.RaiseTryLoadAssembly(AssemblyLocation);
            return Validated;
        }
    }
}
