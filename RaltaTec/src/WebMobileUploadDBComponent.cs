/*
 * Builds a SQLite export of price-list offers and uploads it to PM Online. InitInstanceProperties
 * creates and checks the account from application variables and prepares an ExportMobileCreater
 * bound to the offer service, so Execute depends on it succeeding first. Execute writes the export
 * to a fixed file in the home path, uploads it as zip through MobilePMSender, and reports the
 * sender's Info or Error text. ExecuteViaFTP is a separate route that hands the upload to the
 * MobilePMService chosen by PMServiceID.
 */
using GingerCore;
using GingerCore.Config;
using System.IO;

namespace RaltaTec
{
    [ConfigDisplayName("Выгрузка бд в PM")]
    [ConfigDescription("Исполняемый компонент выгружающий базу прайс-листов в PM Online")]
    public class WebMobileUploadDBComponent : GingerComponentBase, IGingerExecutableComponent
    {
        [Configurable(typeof(ConfigService)), SelectType(typeof(IOfferService))]
        public int OfferServiceID { get; set; }

        [Configurable(typeof(ConfigService)), SelectType(typeof(MobilePMService))]
        public int PMServiceID { get; set; }

        private GingerContext _execContext = new GingerContext();

        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }

        public bool ExecuteResult { get; private set; }

        private MobilePMAccount _account = null;
        /// <summary>
        /// Created and bound to the offer service in InitInstanceProperties; Execute fills its
        /// settings and builds the database with it.
        /// </summary>
        private ExportMobileCreater _dbCreater = null;

        public void Execute()
        {
            ExecuteResult = false;

            AppManager.WaitBegin("Формирование файла для выгрузки в ZenlaTo Online");
            //Файл для выгрузки
            string fileName = Path.Combine(AppManager.HomePath, "export.sqlite");
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            //Формирование файла для выгрузки
            AppManager.Settings.ReadUserProperties(OfferServiceID, _dbCreater); //Заполняем данные по типу выгружаемых данных
            // An exchange rate of 0 is treated as 1, e.g. an unset rate of 0 becomes 1 before
            // CreateDB runs.
            if (_dbCreater.ExRate == 0)
            {
                _dbCreater.ExRate = 1;
            }

            ErrorMessageHandler msg = new ErrorMessageHandler();
            if (!_dbCreater.CreateDB(fileName, msg, null))
            {
                // The wait indicator is closed before the error is shown, so it does not stay open
                // over the message.
                AppManager.WaitEnd();
                AppManager.SendMessage(msg.Error, GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }

            AppManager.WaitUpdate("Отправка данных на сервер ZenlaTo Online");
            //Выгружаем.
            MobilePMSender c = new MobilePMSender();
            c.Account = _account;
            c.OutputFileName = fileName;
            // The export file is sent in zip format, using the account checked during
            // initialisation.
            c.Upload(MobilePMExportDBFileFormat.zip);

            AppManager.WaitEnd();

            //Результат отобразим
            ExecuteResult = c.GetStatus() == StatusClient.Ok;

            if (ExecuteResult)
            {
                AppManager.SendMessage(c.Info, GetDisplayName(), MessageLevel.Info, false, false);
            }
            else
            {
                AppManager.SendMessage(c.Error, GetDisplayName(), MessageLevel.Error, false, false);
            }
        }

        public void ExecuteViaFTP()
        {
            ExecuteResult = false;
            MobilePMService s = AppManager.GetService(PMServiceID) as MobilePMService;
            if (s == null)
            {
                AppManager.SendConfigurationError("Сервис для работы с ZenlaTo Online не обнаружен.");
                return;
            }

            // Passes true and an empty string straight to the service; ExecuteResult is set true
            // once the call returns.
            s.UploadSQLiteExportFile(true, string.Empty);
            ExecuteResult = true;
        }

        protected override bool InitInstanceProperties()
        {
            //проверим параметры аккаунта PM
            _account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            if (_account == null)
            {
                //ошибка, пользователь введет данные в Config
                return false;
            }

            string errCaption;
            string errMsg;
            if (!_account.Check(out errCaption, out errMsg))
            {
                AppManager.SendMessage(errCaption, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            //дадее в execute сформируем базу для выгрузки.

            _dbCreater = new ExportMobileCreater();
            // The "as" cast gives null both for an unknown ID and for a service that is not an
            // IOfferService, and both cases are rejected below.
            _dbCreater.Service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_dbCreater.Service == null)
            {
                AppManager.SendConfigurationError("Не найден сервис предложений");
                return false;
            }
            return true;
        }
    }
}
