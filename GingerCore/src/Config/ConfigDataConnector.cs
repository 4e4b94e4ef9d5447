/*
 * Stores the type name of a data connector class and its serialized connection properties, and
 * validates the configuration by actually building that connector. Validate creates an instance
 * through its parameterless constructor, hands it the application manager and this configuration,
 * builds its connection string and tests the connection. Only a successful test sets Validated,
 * which ConfigCommand.Validate requires of its connector.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigDataConnector : ConfigItem
    {

        [Configurable]
        public string AssemblyName { get; set; }

        [Configurable]
        [SelectType(typeof(IDataConnector))]
        [ConfigImportant]
        [ConfigCreateNewRequied]
        public string ConnectorTypeName { get; set; }

        [Configurable(typeof(ConfigComponentPropertiesSet))]
        [ContextConfig("[ConnectorTypeName]")]
        [ConfigDisposable("")]
        public string ConnectionProperties { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [ConfigDisposable(0)]
        [PropertyDescription("Необязательный компонент тестирования БД коннектора")]
        [SelectType(typeof(IDatabaseTester))]        
        public int DatabaseTesterComponentID { get; set; }

        public ConfigDataConnector()
        {
        }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            ConfigComponentPropertiesSet cpc = new ConfigComponentPropertiesSet(this, "ConnectionProperties");
            cpc.SerializeString = ConnectionProperties;
            return cpc;
        }

        /// <summary>
        /// Null when no type name is set; Type.GetType also returns null for a name it cannot
        /// resolve.
        /// </summary>
        public override Type GetExtendedConfigurableType()
        {
            if (string.IsNullOrEmpty(ConnectorTypeName))
            {
                return null;
            }
            else {
                return Type.GetType(ConnectorTypeName);
            }
        }

        public override string GetDevelopmentName()
        {
            // Appends the display name of the connector type, in parentheses, after the base name.
            return base.GetDevelopmentName() + " (" + ConfigurationManager.GetTypeDisplayName(GetExtendedConfigurableType()) + ")";
        }

        public override bool Validate()
        {
            Validated = false;
            Type cstype = Type.GetType(ConnectorTypeName);
            // Failures inside this block are caught and reported through WriteError with the
            // exception message. These include an unresolved type, a missing parameterless
            // constructor and a connection error thrown by the connector.
            try
            {
                object cs;
                cs = cstype.GetConstructor(new Type[] { }).Invoke(null);
                if (ReflectionUtils.InterfaceImplemented(cs.GetType(), typeof(IDataConnector)))
                {
                    IDataConnector connector = (IDataConnector)cs;
                    // Order matters: the connector receives the app manager and this config before
                    // it builds the connection string, and that string must exist before
                    // TestConnection.
                    connector.SetAppManager(ConfigManager.GetAppManager(), this);
                    connector.InitConnectionString();
                    bool testRes = connector.TestConnection();
                    if (testRes == false)
                    {
                        WriteError("Connection failed");
                    }
                    else
                    {
                        Validated = true;
                        // Only a connector that passed the test is passed on to the ConfigManager.
                        ConfigManager.SendValidatedComponent(connector);
                    }
                    return testRes;
                }
                else
                {
                    WriteError(cs.GetType().Name + " IS NOT IDataConnector");
                    return false;
                }
            }
            catch (Exception ex)
            {
                WriteError(ex.Message);
                return false;
            }
        }
    }
}
