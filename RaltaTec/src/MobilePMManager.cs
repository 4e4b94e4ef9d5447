/*
 * Configurable component that builds the mobile database through another component and uploads it
 * with one shared MobilePMSender. InitInstanceProperties must succeed first, and it rejects a
 * configuration without a server address. Upload then recreates export.sqlite in the application
 * home folder, has the component chosen by ExportMobileCreateComponentID fill it, and sends it in
 * native format under the given login.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System.Collections.Generic;
using System.IO;

namespace RaltaTec
{
    public class MobilePMManager: GingerComponentBase
    {
        public readonly List<MobilePMSender> List = new List<MobilePMSender>();
        IDataTableController _accountTableController;

        [Configurable(typeof(ConfigDataTableController))]
        public int MobileAccountsTableController { get; set; }

        [Configurable]
        public string AdressFieldName { get; set; }

        [Configurable]
        public string UserIDFieldName { get; set; }

        [Configurable]
        public string PassFieldName { get; set; }

        [Configurable]
        public string Adress { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        public int ExportMobileCreateComponentID { get; set; }

        public MobilePMManager()
        {
            // One sender lives as long as the component, so its Account, OutputFileName and status
            // carry over from one upload to the next.
            Sender = new MobilePMSender();
        }

        protected override bool InitInstanceProperties()
        {
            if (string.IsNullOrEmpty(Adress))
            {
                AppManager.SendConfigurationError("В конфигурации не указан сервер");
                return false;
            }

            _accountTableController = AppManager.GetDataController(MobileAccountsTableController, null) as IDataTableController;

            return true;
        }

        public MobilePMSender Sender
        {
            get;
        }

        public bool Upload(string user, string pass)
        {
            ExportMobileCreateComponent cc = AppManager.CreateComponent(ExportMobileCreateComponentID) as ExportMobileCreateComponent;
            if(cc == null)
            {
                AppManager.SendMessage("Не удалось создать компонент выгрузки данных", GetDisplayName(), MessageLevel.Error);
                return false;
            }

            // A file left by an earlier run is deleted first, so the database is built from
            // scratch.
            string filename = Path.Combine(AppManager.HomePath, "export.sqlite");

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            ErrorMessageHandler handler = new ErrorMessageHandler();
            if (!cc.CreateDB(filename, handler))
            {
                AppManager.SendMessage(handler.Error, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            

            MobilePMAccount acc = new MobilePMAccount(user, pass, Adress);
            Sender.Account = acc;
            Sender.OutputFileName = filename;

            // Success is judged only by the sender's status afterwards: StatusClient.Ok returns
            // true and any other status returns false.
            Sender.Upload();
            if (Sender.GetStatus() == StatusClient.Ok)
            {
                return true;
            }

            return false;
        }
    }
}
