/*
 * Builds an SQLite export file from the offer service. Execute asks the user for a target file
 * name, and CreateDB reads the user properties stored for OfferServiceID into the creator and runs
 * it. The outcome is then reported as an info or error message. InitInstanceProperties looks up
 * the service by OfferServiceID and attaches it to the creator; if the service is not an
 * IOfferService, it reports a configuration error and returns false.
 */
using GingerCore;
using Newtonsoft.Json;

namespace RaltaTec
{
    public class ExportMobileCreateComponent : GingerCore.GingerComponentBase, GingerCore.IGingerExecutableComponent
    {
        private GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext { get { return _executeContext; } }

        public bool ExecuteResult { get; private set; }

        private ExportMobileCreater _creater = new ExportMobileCreater();

        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigService))]
        public int OfferServiceID { get; set; }

        public bool CreateDB(string fileName, ErrorMessageHandler errorHandler)
        {
            // User properties are read into the creator on every call, so settings changed between
            // runs apply to the next file.
            AppManager.Settings.ReadUserProperties(OfferServiceID, _creater);
            // The result is stored in ExecuteResult as well as returned; the third argument is
            // passed as null.
            ExecuteResult = _creater.CreateDB(fileName, errorHandler, null);
            return ExecuteResult;
        }

        protected override bool InitInstanceProperties()
        {
            _creater.Service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_creater.Service == null)
            {
                AppManager.SendConfigurationError("Не удалось найти сервис предложений");
                return false;
            }
            return true;
        }

        public void Execute()
        {
            string fileName;
            // If the user cancels the save dialog, nothing is created and no message is sent.
            if (base.AppManager.SelectFileNameToSave("DB SQL Lite|*.sqlite", out fileName, ".sqlite", null))
            {
                ErrorMessageHandler emh = new ErrorMessageHandler();
                if (CreateDB(fileName, emh))
                {
                   base.AppManager.SendMessage("Файл успешно создан", GetDisplayName(), MessageLevel.Info, false, false);
                }
                else
                {
                    base.AppManager.SendMessage(emh.Error, GetDisplayName(), MessageLevel.Error, false, false);
                }
            }            
        }
    }
}
