/*
 * Runs a configured backup command through its data connector and zips a directory into an
 * archive, either plain or AES-256 password protected. SetAppManager must succeed first, because
 * it stores the manager that ExecuteBackup queries and that every method uses to report errors;
 * Release clears it again. ExecuteBackup resolves BackupCommandID to a command, then the command's
 * DataConnectorID to a connector, and lets that connector execute it. CompressionUtils zips and
 * unzips without a manager and returns the exception message through an out parameter.
 */
using System;
using GingerCore;
using GingerCore.Config;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.BZip2;

namespace DataServices
{
    public class BackupDBService : IGingerService
    {
        GingerAppManager _appManager;
        /// <summary>
        /// Null until SetAppManager receives a ConfigService. ConfigID reads it directly, while the
        /// name and description getters return empty without it.
        /// </summary>
        ConfigService _config;

        public BackupDBService()
        {          
        }
        /// <summary>
        /// ID of the command that ExecuteBackup looks up in the app's command list.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        public int BackupCommandID { get; set; }
        
        #region IGingerComponent

        public int ConfigID => _config.ID;

        public GingerAppManager AppManager
        {
            get
            {
                return _appManager;
            }
        }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            if (_config == null)
            {
                return string.Empty;
            }
            return _config.Description;
        }

        public string GetDisplayName()
        {
            if (_config == null)
            {
                return string.Empty;
            }
            return _config.DisplayName;
        }

        public void Release()
        {
            _appManager = null;
        }

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
        }

        /// <summary>
        /// Returns true only for a non-null manager and a ConfigService item, whose extended
        /// properties are then applied to this instance. For any other config the manager stays
        /// assigned and an error is sent.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            if (value == null)
            {
                return false;
            }

            _appManager = value;
            if (configItem is ConfigService)
            {
                _config = (ConfigService)configItem;
                _config.GetExtendedConfigProperties().Apply(this);
            }
            else
            {
                _appManager.SendConfigurationError("Configuration is not for service item");
                return false;
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Logs an error and returns false when no command has BackupCommandID or no connector has
        /// the command's DataConnectorID. Otherwise it returns the connector's result, run with a
        /// new empty context.
        /// </summary>
        public bool ExecuteBackup()
        {
             // ищем комнду

             ConfigCommand cmd = _appManager.ConfigManager.Commands.Find(BackupCommandID);
             // ищем коннект

             if(cmd == null)
             {
                _appManager.SendMessage("Backup command woth ID "+BackupCommandID.ToString()+" NOT FOUND!",GetDisplayName(),MessageLevel.Error);
                return false;
             }
             
             IDataConnector connector = _appManager.GetDataConnector(cmd.DataConnectorID);
             if(connector == null)
             {
                _appManager.SendMessage("Unable to get data connector with ID "+cmd.DataConnectorID.ToString(),GetDisplayName(),MessageLevel.Error);
                return false;
             }

             return connector.ExecuteCommand(cmd,new GingerContext(),false);
        }

        /// <summary>
        /// inputFileName must be a directory, whose tree is zipped into outputFileName. An existing
        /// output file makes CreateFromDirectory throw, which is logged and returns false.
        /// </summary>
        public bool CreateArchive(string inputFileName,string outputFileName)
        {
             // вызов архиватора
             try
             {
                System.IO.Compression.ZipFile.CreateFromDirectory(inputFileName,outputFileName);
             }
             catch (Exception ex)
             {
                _appManager.SendMessage(ex.Message,GetDisplayName(),MessageLevel.Error);
                return false;
             }
             
             return true;
        }

        /// <summary>
        /// Zips the directory recursively, with every entry AES-256 encrypted under psw at best
        /// compression.
        /// </summary>
        public bool CreateArchiveWithPassword(string inputFileName,string outputFileName,string psw)
        {
             FastZip fz = new FastZip();
            
             fz.Password =psw; 
             fz.EntryEncryptionMethod = ZipEncryptionMethod.AES256;
             fz.CompressionLevel = ICSharpCode.SharpZipLib.Zip.Compression.Deflater.CompressionLevel.BEST_COMPRESSION;
             try{
                fz.CreateZip(outputFileName,inputFileName,true,String.Empty);
             }
             catch (Exception ex)
             {
                _appManager.SendMessage(ex.Message,GetDisplayName(),MessageLevel.Error);
                return false;
             }
             
             return true;
        }

       #region Config test
       public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
       {
           return new ConfigTestingResult[] { };
       }
       #endregion
    }

    public static class CompressionUtils
    {
        /// <summary>
        /// On success error is set to an empty string, never left null.
        /// </summary>
        public static bool CreateArchive(string inputFileName, string outputFileName, out string error)
        {
            try
            {
                System.IO.Compression.ZipFile.CreateFromDirectory(inputFileName, outputFileName);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            error = string.Empty;
            return true;
        }

        /// <summary>
        /// ExtractToDirectory throws, giving false, if an extracted file already exists in
        /// outputPath.
        /// </summary>
        public static bool ExtractArchive(string inputFileName, string outputPath, out string error)
        {
            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(inputFileName, outputPath);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            error = string.Empty;
            return true;
        }
    }
}
