/*
 * Describes one data command (its connector, method, syntax and text, parameters, timeout,
 * preliminary check commands and optional handler type) and resolves its ID references through the
 * ConfigManager registries. Validate accepts the command only when it has text and its connector
 * is found and already validated, so connectors must be validated before their commands.
 * IsAccessible then combines that Validated flag with Locked. TestConfig lists every problem it
 * finds instead of stopping at the first one.
 */
using System.Collections.Generic;
using GingerCore;

namespace GingerCore.Config
{
    public class ConfigCommand : ConfigItem
    {

        /// <summary>
        /// Zero means no connector is set, and Validate rejects it.
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [ConfigOrder(100)]
        [ParentConfigID]
        [PropertyDisplayName("Коннектор")]
        [PropertyDescription("Коннектор к источнику данных")]
        public int DataConnectorID { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [ConfigOrder(110)]
        [PropertyDisplayName("Метод")]
        public CommandMethod Method { get; set; }

        [Configurable]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        [ConfigOrder(120)]
        [PropertyDisplayName("Синтаксис")]
        public CommandSyntaxType Syntax { get; set; }

        [Configurable]
        [ConfigOrder(130)]
        [PropertyDisplayName("Текст")]
        public string CommandText { get; set; }

        /// <summary>
        /// Holds a serialized collection of parameter IDs, which GetConfigParameters expands; null
        /// or empty means the command has no parameters.
        /// </summary>
        [Configurable(typeof(ConfigParameter))]
        [PropertyDisplayName("Параметры")]
        public string ParametersID { get; set; }

        [Configurable]
        [PropertyDisplayName("Макс. время")]
        [PropertyDescription("Максимальное время отведенное на выполнение команды. Если не указано будет использовано значение коннектора")]
        public int TimeOut { get; set; }

        /// <summary>
        /// Also an ID collection string, which GetCheckCommands expands into commands.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Проверочные команды")]
        [PropertyDescription("Скалярные команды запускаемые перед выполнением. Параметры должны быть определены. Для успеха все должны вернуть 0")]
        public string CheckCommandsID { get; set; }

        [Configurable]
        [SelectType(typeof(IDataCommandHandler))]
        [ConfigDisposable("")]
        [PropertyDisplayName("Тип команды")]
        [PropertyDescription("Опциональный тип хендлера. Если не указан - будет GingerCore.Data.DataCommandHandler")]
        public string CommandHandlerTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("CommandHandlerTypeName")]
        [ConfigDisposable("")]
        public string CommandExtendedProperties { get; set; }

        /// <summary>
        /// Not configurable here. A locked command fails IsAccessible and, in ConfigCommandSet,
        /// turns off the matching permission.
        /// </summary>
        public bool Locked { get; set; }

        public ConfigDataConnector GetConfigDataConnector()
        {
            // Return a valid the data connector or null.
            return ConfigManager.DataConnectors.Find(DataConnectorID);
        }

        /// <summary>
        /// Never returns null. With no ParametersID it returns an empty array, so callers can
        /// iterate or read Length directly.
        /// </summary>
        public virtual ConfigParameter[] GetConfigParameters()
        {
            if (!string.IsNullOrEmpty(ParametersID))
            {
                return ConfigManager.Parameters.GetItems(ParametersID);
            }
            // Return empty array
            return new ConfigParameter[] { };
        }

        /// <summary>
        /// Keeps only parameters whose Direction is output, in their original order; a command with
        /// no parameters gives an empty array.
        /// </summary>
        public ConfigParameter[] GetOutputParameters()
        {
            List<ConfigParameter> res = new List<ConfigParameter>();
            foreach (ConfigParameter cp  in GetConfigParameters())
            {
                if (cp.Direction == ParameterDirectionConfig.output)
                {
                    res.Add(cp);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Wraps the same parameters in a ConfigParametersList so callers can use its lookups, such
        /// as ContextNameExists in ConfigDataSingleController.IsEditable.
        /// </summary>
        public ConfigParametersList GetConfigParametersList()
        {
            ConfigParametersList res = new ConfigParametersList();
            res.AddRange(GetConfigParameters());
            return res;
        }

        public ConfigCommand[] GetCheckCommands()
        {
            if (!string.IsNullOrEmpty(CheckCommandsID))
            {
                return ConfigManager.Commands.GetItems(CheckCommandsID);
            }
            // Return empty array
            return new ConfigCommand[] { };
        }

        /// <summary>
        /// Unlike GetCheckCommands, this treats a whitespace-only ID string as absent. Otherwise
        /// the answer is whether the ID collection resolves to at least one command.
        /// </summary>
        public bool CheckCommandsExists()
        {
            if (string.IsNullOrWhiteSpace(CheckCommandsID))
            {
                return false;
            }
            return (ConfigManager.Commands.GetItems(CheckCommandsID).Length > 0);
        }

        public bool ParametersExists()
        {
            if (string.IsNullOrEmpty(ParametersID))
            {
                return false;
            }
            // True only if the ID string resolves to at least one parameter.
            return (ConfigManager.Parameters.GetItems(ParametersID).Length > 0);
            
        }

        public override bool Validate()
        {
            // Cleared first so that a failed revalidation withdraws an earlier success.
            Validated = false;
            if (string.IsNullOrEmpty(CommandText))
            {
                WriteError("Command text cannot be empty");
                return false;
            }
            if (DataConnectorID == 0)
            {
                WriteError("Data connector requied");
                return false;
            }
            ConfigDataConnector cdc = ConfigManager.DataConnectors.Find(DataConnectorID);
            if (cdc == null)
            {
                WriteError("Configuration for data connector withh ID#" + DataConnectorID + " not found");
                return false;
            }
            // The connector's own Validate must have succeeded earlier, since only a successful
            // ConfigDataConnector.Validate sets this flag.
            if (!cdc.Validated)
            {
                WriteError("Data connector not validated");
                return false;
            }
            Validated = true;
            return Validated;
        }

        /// <summary>
        /// Reads the stored flag and does not revalidate. A command is reachable only after a
        /// successful Validate and while it is unlocked.
        /// </summary>
        public bool IsAccessible()
        {
            if (!Validated)
            {
                return false;
            }
            if (Locked)
            {
                return false;
            }
            return true;
        }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            // With no handler type there are no extended properties to edit, so the set is bound
            // to no property name.
            if (string.IsNullOrEmpty(CommandHandlerTypeName))
            {
                // Return an empty list
                return new ConfigComponentPropertiesSet(this, string.Empty);
            }
            else
            {
                // Binds the set to CommandExtendedProperties and loads its current serialized
                // value, so edits made through the set target that property.
                ConfigComponentPropertiesSet cpc = new ConfigComponentPropertiesSet(this, "CommandExtendedProperties");
                cpc.SerializeString = CommandExtendedProperties;
                return cpc;
            }
        }

        public override string GetDevelopmentName()
        {
            // Example: display name Orders with method selectRow gives "Orders selectRow" followed
            // by the syntax name, and a blank text appends the empty-text warning.
            string res = DisplayName + " " + Method.ToString() + " " + Syntax.ToString();
            if (string.IsNullOrWhiteSpace(CommandText))
            {
                res += " (TEXT EMPTY!!!)";
            }
            return res;
        }

        public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            // Each check adds its own result, so a command with blank text and a missing connector
            // yields two critical entries.
            List<ConfigTestingResult> res = new List<ConfigTestingResult>();
            
            if (string.IsNullOrWhiteSpace(CommandText))
            {
                res.Add(new ConfigTestingResult(MessageLevel.critical, this, "Свойство CommandText пустое"));
            }

            if (!ConfigManager.DataConnectors.Exists(DataConnectorID))
            {
                res.Add(new ConfigTestingResult(MessageLevel.critical, this, "Коннектор не найден"));
            }

            // A single-row select needs at least one parameter to pick the row.
            if (Method == CommandMethod.selectRow && GetConfigParameters().Length == 0)
            {
                res.Add(new ConfigTestingResult(MessageLevel.critical, this, "Команда получения строки должна иметь параметр"));                
            }            
            
            return res.ToArray();
        }

    }
}
