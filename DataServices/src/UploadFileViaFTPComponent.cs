/*
 * Uploads a file over FTP using properties the user edits. InitInstanceProperties loads the saved
 * user properties. It then lets the configured data connector override FileName through a method
 * found by reflection. Execute shows the edit dialog, uploads through FTPUtils, and saves the
 * edited properties only after a successful upload.
 */
using GingerCore;
using GingerCore.Config;
using System.Reflection;

namespace DataServices
{
    [ConfigDisplayName("Выгрузка по FTP")]
    public class UploadFileViaFTPComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private GingerContext _context = new GingerContext();

        [Configurable(typeof(ConfigDataConnector))]
        public int DataConnectorID { get; set; }

        #region Implementation of IGingerExecutableComponent

        public GingerContext ExecuteContext
        {
            get { return _context; }
        }

        public bool ExecuteResult { get; private set; } 

        [UserProperty(true)]
        [PropertyDisplayName("Файл выгрузки")]
        public string FileName { get; set; }
        [UserProperty(true)]
        [PropertyDisplayName("Адрес FTP")]
        public string FTPAdress { get; set; }
        [UserProperty(true)]
        [PropertyDisplayName("Пользователь")]
        public string FTPUser { get; set; }
        [UserProperty(true)]
        [PropertyDisplayName("Пароль")]
        public string FTPPass { get; set; }
        public void Execute()
        {
            ExecuteResult = false;
            // Cancelling the property dialog ends the run with ExecuteResult false.
            if (!AppManager.EditUserProperties(this)) return;
            string errorMessage;
            if (!FTPUtils.UploadFile(FTPAdress, FTPUser, FTPPass, FileName, out errorMessage))
            {
                AppManager.SendMessage(errorMessage, GetDisplayName(), MessageLevel.Error);
                return;
            }
            // Properties are saved only after a successful upload, so values from a failed attempt
            // are not stored for the next run.
            AppManager.Settings.SaveUserProperties(ConfigID, this);
            AppManager.SendMessage("Загрузка завершена", GetDisplayName());
            ExecuteResult = true;
        }
        
        #endregion

        /// <summary>
        /// Saved properties are read before the connector is queried, so a file name from the
        /// connector replaces any stored FileName. Returns true even when the connector does not
        /// exist or has no such method.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            AppManager.Settings.ReadUserProperties(ConfigID, this);
            if (AppManager.ConfigManager.DataConnectors.Exists(DataConnectorID))
            {
                IDataConnector dataConnector = AppManager.GetDataConnector(DataConnectorID);
                if (dataConnector != null)
                {
                    // Reflection lets any connector type supply a file name without a shared
                    // interface. Invoke with null arguments only fits a method that takes no
                    // parameters.
                    MethodInfo getFileNameDB = dataConnector.GetType().GetMethod("GetFileNameDB");
                    if (getFileNameDB != null)
                    {
                        object val = getFileNameDB.Invoke(dataConnector, null);
                        if (val != null)
                        {
                            FileName = val.ToString();
                        }
                    }
                }
            }
            return true;
        }
    }
}
