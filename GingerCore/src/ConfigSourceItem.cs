/*
 * Describes configuration sources and loads configuration from them. SourceExtendedConfig turns
 * its source type and address into XML and back. ConfigSourceItem packs a source record into one
 * delimited string. Each ConfigurationLoaderBase subclass pairs SetAppManager with Load.
 * SetAppManager must run first: it sets AppManager and ConfigSource and switches the manager's
 * mode. Load then turns raw bytes into configuration: project XML goes into the developer data
 * set, and a binary or encrypted data set goes into the runtime manager. When the read or decrypt
 * step fails, Load reports it through AppManager.SendMessage and returns false.
 */
using GingerCore.Config;
using System;
using System.Linq;
using System.Text;


namespace GingerCore
{
    public class SourceExtendedConfig: IConfigurableObject
    {
        private string GetSerializeString()
        {
            // Serializes only the properties marked with ConfigurableAttribute, which here are
            // SourceType and Adress.
            return ReflectionUtils.GetPropertiesXML(this, typeof(ConfigurableAttribute)).OuterXml;
        }

        private void SetSerializeString(string value)
        {
            // An empty or null string resets only SourceType to file and leaves Adress unchanged.
            if (String.IsNullOrEmpty(value))
            {
                SourceType = ConfigSourceType.file;
                return;
            }
            
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(value);

            // Only direct children named "Adress" and "SourceType" are read, and other children
            // are ignored. A malformed string makes LoadXml throw, and an unknown enum name makes
            // Enum.Parse throw. Both exceptions reach the caller of the constructor or setter.
            foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.Name == "Adress")
                {
                    Adress = node.InnerText;
                }
                else if (node.Name == "SourceType")
                {
                    SourceType = (ConfigSourceType)Enum.Parse(typeof(ConfigSourceType), node.InnerText);
                }
            }
        }

        #region constractors

        public SourceExtendedConfig()
        {
            // Only the parameterless constructor defaults the source to a file. The string
            // constructor relies on the empty-string branch to do the same.
            SourceType = ConfigSourceType.file;
        }

        public SourceExtendedConfig(string value)
        {
            SetSerializeString(value);
        }

        #endregion

        #region PROPERTIES

        [Configurable]
        public ConfigSourceType SourceType { get; set; }

        [Configurable]
        public string Adress { get; set; }

        #endregion

        public string SerializeString
        {
            get { return GetSerializeString(); }
            set { SetSerializeString(value); }
        }
    }//cse


    public class ConfigSourceItem
    {
        #region serialization

        /// <summary>
        /// Fields are written in a fixed order: DisplayName, Description, SourceType, Adress,
        /// HomePath, DevelopeMode. For example, "A", "B", file, "X", "H", false gives
        /// "A|||B|||file|||X|||H|||False". Error and AuthorizationRequied are not stored.
        /// </summary>
        private static readonly string delim = "|||";

        private string GetSerializeString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(DisplayName);
            sb.Append(delim);
            sb.Append(Description);
            sb.Append(delim);
            sb.Append(SourceType);
            sb.Append(delim);
            sb.Append(Adress);
            sb.Append(delim);
            sb.Append(HomePath);
            sb.Append(delim);
            sb.Append(DevelopeMode);

            return sb.ToString();
        }

        private void SetSerializeString(string value)
        {
            try
            {
                // StringSplitOptions.None keeps empty fields, so each value stays at its fixed
                // position even when a field is blank.
                string[] words = value.Split(new string[] { delim }, StringSplitOptions.None);
                DisplayName = words[0];
                Description = words[1];
                // Enum.Parse needs the exact name written by GetSerializeString.
                SourceType = (ConfigSourceType)Enum.Parse(typeof(ConfigSourceType), words[2]);
                Adress = words[3];
                HomePath = words[4];
                // A string with only five fields leaves DevelopeMode unchanged. A sixth field that
                // Boolean.TryParse rejects sets it to false, and "True" or "true" sets it to true.
                if (words.Length > 5)
                {
                    bool devMode;
                    if (Boolean.TryParse(words[5], out devMode))
                        DevelopeMode = devMode;
                    else
                        DevelopeMode = false;
                }
            }
            catch (Exception ex)
            {
                // A null string, fewer than five fields or an unknown source type ends up here.
                // Fields assigned before the failure keep their new values.
                Error = ex.Message;
            }
        }

        #endregion

        #region constructors

        public ConfigSourceItem()
        {
            
        }

        public ConfigSourceItem(string serializeString)
        {
            SetSerializeString(serializeString);
        }

        #endregion

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public ConfigSourceType SourceType { get; set; }

        public string Adress { get; set; }

        public string HomePath { get; set; }

        public string SerializeString { get { return GetSerializeString(); } set { SetSerializeString(value);} }

        /// <summary>
        /// Holds the message of the last failed parse. A later successful parse does not clear it.
        /// </summary>
        public string Error { get; set; }

        public bool AuthorizationRequied { get; set; }

        public bool DevelopeMode { get; set; }
    }//cls


    public abstract class ConfigurationLoaderBase : IConfigurationLoader
    {
        #region public properties + set

        public GingerAppManager AppManager { get; protected set; }

        public ConfigSourceItem ConfigSource { get; protected set; }

        public abstract bool Load(byte[] bytes);

        public abstract void SetAppManager(GingerAppManager appManager, ConfigSourceItem selectedConfig);

        /// <summary>
        /// Both helpers go through AppManager, so SetAppManager has to be called before them.
        /// </summary>
        public void SetDevelopmentAdress(string adress)
        {
            AppManager.ConfigDeveloper.ProjectSourceAdress = adress;
        }

        public void SetLocalizationStrings(string[] values)
        {
            AppManager.ConfigDeveloper.Localization.SetPlainString(values);
        }

        #endregion
    }//ConfigurationLoaderBase


    public class ConfigurationLoaderFileProject : ConfigurationLoaderBase
    {
        public override void SetAppManager(GingerAppManager appManager, ConfigSourceItem selectedConfig)
        {
            AppManager = appManager;
            ConfigSource = selectedConfig;
            // The project loader marks the source as developer mode and records fileProject as the
            // project source type on the developer configuration.
            ConfigSource.DevelopeMode = true;
            AppManager.SetDevelopeMode(ConfigSourceType.fileProject);
            AppManager.ConfigDeveloper.ProjectSourceType = ConfigSourceType.fileProject;
        }

        public override bool Load(byte[] bytes)
        {
            // The bytes are read as XML. IgnoreSchema loads rows into the tables that already
            // exist in ConfigDataSet and ignores any inline schema.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
            {
                using(System.Xml.XmlReader reader = System.Xml.XmlReader.Create(ms, new System.Xml.XmlReaderSettings()))
                {
                    try
                    {
                        AppManager.ConfigDeveloper.ConfigDataSet.ReadXml(reader, System.Data.XmlReadMode.IgnoreSchema);
                    }
                    catch (Exception Ex)
                    {
                        AppManager.SendMessage("Unable to read configuration. " + Ex.Message, "Application", MessageLevel.critical);
                        return false;
                    }

                    // FillConfiguration runs only after the XML has been read without an
                    // exception.
                    AppManager.ConfigDeveloper.FillConfiguration();
                    return true;
                }
            }
        }
    }//ConfigurationLoaderFileProject


    public class ConfigurationLoaderFileRuntime : ConfigurationLoaderBase
    {
        public override bool Load(byte[] bytes)
        {
            try
            {
                // The bytes hold a binary data set. After the manager has read it, the data set is
                // emptied and disposed. An exception thrown by ReadRuntimeDataSet is reported in
                // the same way as a read failure.
                System.Data.DataSet dataSet = DataUtils.ReadDataSetFromBinary(bytes);
                AppManager.ConfigManager.ReadRuntimeDataSet(dataSet);
                DataUtils.EmptyDataSet(dataSet);
                dataSet.Clear();
                dataSet.Dispose();
            }
            catch (Exception Ex)
            {
                AppManager.SendMessage("Unable to read configuration. " + Ex.Message, "Application", MessageLevel.critical);
                return false;
            }
            
            return true;
        }

        public override void SetAppManager(GingerAppManager appManager, ConfigSourceItem selectedConfig)
        {
            AppManager = appManager;
            ConfigSource = selectedConfig;
            ConfigSource.DevelopeMode = false;
            AppManager.SetDevelopeMode(ConfigSourceType.file);
        }
    }//ConfigurationLoaderFileRuntime


    public class ConfigurationLoaderEncryptedFileRuntime : ConfigurationLoaderBase
    {
        #region properties

        public string User { get; set; }

        public string Password { get; set; }

        #endregion

        public override bool Load(byte[] bytes)
        {
            // The manager produces the data set, so decryption fills the table layout the manager
            // expects. The error text from DecryptDataSet becomes the message. Exceptions after a
            // successful decrypt are not caught here.
            System.Data.DataSet dataSet = AppManager.ConfigManager.ProduceConfigDataSet();
            string error;
            if (!CryptoUtils.DecryptDataSet(bytes, User, Password, dataSet, out error))
            {
                AppManager.SendMessage(error, "Decrypt error", MessageLevel.critical);
                return false;
            }
            AppManager.ConfigManager.ReadRuntimeDataSet(dataSet);
            DataUtils.EmptyDataSet(dataSet);
            dataSet.Dispose();

            return true;
        }

        public override void SetAppManager(GingerAppManager appManager, ConfigSourceItem selectedConfig)
        {
            AppManager = appManager;
            ConfigSource = selectedConfig;
            ConfigSource.DevelopeMode = false;
            AppManager.SetDevelopeMode(ConfigSourceType.file);
        }
    }//ConfigurationLoaderEncryptedFileRuntime
}
