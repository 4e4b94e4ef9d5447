/*
 * Links the host application to a remote PM account. SetAppManager must run first. It loads the
 * configuration and user credentials, then builds a MobilePMAccount, verifying it where the app
 * type calls for that. Query methods take an InfoApiZenlaTo request, create the account on first
 * use if none exists, and send the request's path and parameters through MobilePMUtils. They
 * return raw text or parsed XML or JSON. The upload methods zip a database file, upload it to the
 * account's FTP location under a fresh ID, and then send a request naming that ID so the server
 * can pick the file up. Failures are reported as AppManager messages, not thrown.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using Newtonsoft.Json;

namespace RaltaTec
{
    public class MobilePMService : IGingerService, IGingerComponent, IDisposable, IGingerElement, ITestable
    {
        /// <summary>
        /// Format string: {0} is the version offered by the server, {1} the installed version.
        /// </summary>
        private static String CHECK_VERSION_MESSAGE = "Доступная версия приложения {0}, текущая версия {1}";
        private static String SUBSCRIBE_STATUS = "Состояние подписки";
        private static String PROG_VERSION = "Версия программы";
        private static String DOMAIN_STATUS = "Домен приложения";
        private static String DBCOPY_STATUS = "Копия базы данных";
        /// <summary>
        /// {0} receives the FTP address that failed the scheme check.
        /// </summary>
        private static String NOT_VALID_URL = "Адрес {0} не допустим";


        /// <summary>
        /// Assigned in SetAppManager. ConfigID, GetDisplayName and GetDescription read it, so they
        /// throw if called before a ConfigService config was given.
        /// </summary>
        private ConfigService _config = null;

        private MobilePMAccount _account = null;
        /// <summary>
        /// True once the server accepted the credentials, or when the account was taken from
        /// application variables. The startup checks and GetCurrentLogin/GetCurrentPassword depend
        /// on it. The query and upload methods only test whether Account is null.
        /// </summary>
        private bool _accountValid = false;

        #region некоторые полезные внутренние функции

        /// <summary>
        /// When CheckErrorNodeXML returns true, its message is shown as info. Otherwise its error
        /// text is shown as an error.
        /// </summary>
        private void ShowXMLDOcumentResponce(XmlDocument doc)
        {
            String error;
            String message;
            if (MobilePMUtils.CheckErrorNodeXML(doc, out error, out message))
            {
                AppManager.SendMessage(message, GetDisplayName(), MessageLevel.Info);
                return;
            }
            AppManager.SendMessage(error, GetDisplayName(), MessageLevel.Error);
        }

        /// <summary>
        /// The archive path is the input path with a .zip extension. An existing archive is deleted
        /// first, because ZipFile.CreateFromDirectory throws when the destination exists. The
        /// database is copied into a freshly created "ExportSQLite" folder beside it, and that
        /// folder's contents are zipped, so the archive holds just that one file. Returns false
        /// after reporting any IO error.
        /// </summary>
        private bool PackToZip(string fileName, out string zipOutputFileName)
        {
            zipOutputFileName = Path.ChangeExtension(fileName, ".zip");
            if (File.Exists(zipOutputFileName))
            {
                try { File.Delete(zipOutputFileName); }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            {
                string backupPath = Path.Combine(Path.GetDirectoryName(fileName), "ExportSQLite");
                try
                {
                    // Deleting and recreating the folder removes files left from earlier exports,
                    // so they do not end up in the archive.
                    if (Directory.Exists(backupPath))
                        Directory.Delete(backupPath, true);
                    Directory.CreateDirectory(backupPath);
                    File.Copy(fileName, Path.Combine(backupPath, Path.GetFileName(fileName)));
                    System.IO.Compression.ZipFile.CreateFromDirectory(backupPath, zipOutputFileName);
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region IGingerService implimetation

        public int ConfigID { get { return _config.ID; } }
        public GingerAppManager AppManager { get; private set; }
        public String SubscribeInfo { get; private set; }
        public String SubscribeError { get; private set; }

        /// <summary>
        /// Per-user credentials filled by AppManager.Settings.ReadUserProperties. If either is
        /// blank, InitAccount() asks the user to edit them.
        /// </summary>
        [UserPropertyAttribute(true)]
        [PropertyDisplayNameAttribute("Ваш логин PM")]
        public String UserName { set; get; }
        [UserPropertyAttribute(true)]
        [PropertyDisplayNameAttribute("Ваш пароль PM")]
        public String UserPass { get; set; }

        /// <summary>
        /// Config ID of the offer service. UploadSQLiteExportFile uses it both to get the service
        /// and to read the exporter's user properties.
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayNameAttribute("Сервис предложений")]
        public int OfferServiceID { set; get; }

        /// <summary>
        /// Config ID of the menu item offered in the startup messages when the server has a newer
        /// version.
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigMenuItem))]
        [PropertyDisplayNameAttribute("Меню запуска обновления")]
        public int UpdateMenuItemID { set; get; }

        /// <summary>
        /// Config ID of the export component, with its type restricted by SelectType.
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ExportMobileCreateComponent))]
        [PropertyDisplayNameAttribute("Компонент выгрузки себе")]
        [PropertyDescriptionAttribute("Выгрузка для просмотра в своем личном кабинете")]
        public int ExportMobileCreateComponentID { set; get; }

        public MobilePMAccount Account { get { return _account; } }

        public void Dispose()
        {
            
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void Release()
        {
            
        }

        public void RunEndWorkMethods()
        {
            
        }

        public void RunStartWorkMethods()
        {
            
        }

        /// <summary>
        /// The manager is stored first, so later failures can be reported through it. Then the
        /// config is cast and its extended properties are applied to this object, and only then is
        /// the account built. Returns false only for a null manager or a config that is not a
        /// ConfigService. A failed login still returns true and leaves _accountValid false.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigService;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            // In the AndroidBached app type the account is rebuilt from application variables and
            // marked valid without a server check. Other app types read the user properties and
            // verify them with the server.
            if (MobilePMUtils.GetMobilePMGingerAppType(AppManager) == MobilePMGingerAppType.AndroidBached)
            {
                _account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
                _accountValid = true;
            }
            else
            {
                AppManager.Settings.ReadUserProperties(_config.ID, this);
                _accountValid = InitAccount();
                // Only a verified account is written back to the application variables.
                if (_accountValid)
                    _account.StoreAccountInApplicationVariables(AppManager);
            }
            return true;
        }

        /// <summary>
        /// When either credential is blank, the user is shown the property editor. If that editor
        /// returns false, this method returns false without contacting the server. Otherwise the
        /// properties are reloaded before the check.
        /// </summary>
        public bool InitAccount()
        {
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(UserPass))
            {
                ConfigLocator locator = new ConfigLocator(typeof(ConfigService), _config.ID);
                if (!AppManager.EditUserProperties(locator))
                    return false;
                AppManager.Settings.ReadUserProperties(_config.ID, this);
            }
            return InitAccount(UserName, UserPass);
        }

        /// <summary>
        /// A non-blank PM_ACCOUNT_ADRESS application variable selects the constructor that takes an
        /// address. The workstation identity is attached before Check runs. Check's second output
        /// goes to SubscribeInfo in both cases. The first output becomes SubscribeError only on
        /// failure, and SubscribeError is cleared on success.
        /// </summary>
        public bool InitAccount(string user, string pass)
        {
            string adress = AppManager.ApplicationVariables.GetStringOrEmpty(GingerAppManager.PM_ACCOUNT_ADRESS);
            _account = string.IsNullOrWhiteSpace(adress) ? new MobilePMAccount(user, pass) : new MobilePMAccount(user, pass, adress);
            _account.WorkstationID = AppManager.WorkstationID;
            _account.WorkstationName = AppManager.WorkstationName;
            string mes, mes2;
            if (_account.Check(out mes, out mes2))
            {
                SubscribeError = String.Empty;
                SubscribeInfo = mes2;
                return true;
            }
            SubscribeError = mes;
            SubscribeInfo = mes2;
            return false;
        }

        /// <summary>
        /// Builds a new list on each call, so every caller gets its own request objects bound to
        /// this service.
        /// </summary>
        public InfoApiZenlaTo[] GetAvailableAPI()
        {
            List<InfoApiZenlaTo> list = new List<InfoApiZenlaTo>();
            list.Add(new InfoApiZenlaToLoginIDGet(this));
            list.Add(new InfoApiZenlaToDocumentLockCheck(this));
            list.Add(new InfoApiZenlaToAromatFrag(this));
            return list.ToArray();
        }

        public bool DocumentIsLocked(int documentTypeID, int documentID, out string byUser)
        {
            byUser = String.Empty;
            return false;
        }

        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            return new ConfigTestingResult[] { };
        }

        #endregion

        /// <summary>
        /// Returns an empty string, not null, while no account exists.
        /// </summary>
        public string GetAdress()
        {
            if (Account == null) return String.Empty;
            return Account.Adress;
        }

        /// <summary>
        /// Creates the account on first use. If that fails, responseString is empty and an error is
        /// shown. When the request itself fails, responseString holds MobilePMUtils's error text
        /// instead of a server reply, so callers must check the return value before parsing it.
        /// </summary>
        public bool ExecuteQueryString(InfoApiZenlaTo infoApi, MobilePMQueryMethod method, out string responseString)
        {
            if (Account == null)
                if (!InitAccount())
                {
                    responseString = String.Empty;
                    AppManager.SendMessage("Акаунт не инициализирован", GetDisplayName(), MessageLevel.Error);
                    return false;
                }

            string serverResponse, errorMesage;
            if (MobilePMUtils.GetResponseString(Account, infoApi.GetAdressSuffix(), method, infoApi.GetContext(), out serverResponse, out errorMesage))
            {
                responseString = serverResponse;
                return true;
            }
            responseString = errorMesage;
            return false;
        }

        /// <summary>
        /// Adds two checks on top of ExecuteQueryString, and every failure is reported. First, the
        /// reply must start with "&lt;?xml", ignoring case; if it does not, result stays null, as
        /// it does when the request fails. Second, the reply must parse; when parsing throws,
        /// result is the document that failed to load.
        /// </summary>
        public bool ExecuteQueryXML(InfoApiZenlaTo infoApi, MobilePMQueryMethod method, out XmlDocument result)
        {
            result = null;
            String serverResponse;
            if (!ExecuteQueryString(infoApi, method, out serverResponse))
            {
                AppManager.SendMessage(serverResponse, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            if (!serverResponse.StartsWith("<?xml", StringComparison.CurrentCultureIgnoreCase))
            {
                AppManager.SendMessage("Полученный ответ не является XML", GetDisplayName(), MessageLevel.Error);
                return false;
            }
            result = new XmlDocument();
            try
            {
                result.LoadXml(serverResponse);
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same account creation on first use as ExecuteQueryString. The request's Action
        /// is passed separately along with content. responseString gets whatever MobilePMUtils
        /// returned, whether the call succeeded or not.
        /// </summary>
        public bool ExecutePost(InfoApiZenlaTo infoApi, string content, out string responseString)
        {
            if (Account == null)
                if (!InitAccount())
                {
                    responseString = String.Empty;
                    AppManager.SendMessage("Акаунт не инициализирован", GetDisplayName(), MessageLevel.Error);
                    return false;
                }

            string serverResponse;
            if (MobilePMUtils.ExecutePost(Account, infoApi.GetAdressSuffix(), infoApi.Action, infoApi.GetContext(), content, out serverResponse))
            {
                responseString = serverResponse;
                return true;
            }
            responseString = serverResponse;
            return false;
        }

        /// <summary>
        /// Returns 0 when the query fails or the "uid" text is not an int, so callers cannot tell a
        /// missing user from a failed call.
        /// </summary>
        public int GetUserID(string login)
        {
            InfoApiZenlaToLoginIDGet idGet = new InfoApiZenlaToLoginIDGet(this);
            idGet.Login = login;

            XmlDocument result;
            int value;
            if (ExecuteQueryXML(idGet, MobilePMQueryMethod.get, out result))
                if (int.TryParse(XMLUtils.FindFirstChild(result, "uid").InnerText, out value)) return value;
            return 0;
        }

        /// <summary>
        /// An ID of 0 returns null without sending anything. The JSON reply is deserialised and
        /// stamped with the requested ID through SetID. Any exception while doing so becomes a
        /// warning and a null result.
        /// </summary>
        public PMAromatInfo GetAromatInfo(int aromatID)
        {
            if (aromatID == 0) return null;
            InfoApiZenlaToAromatFrag idGet = new InfoApiZenlaToAromatFrag(this);
            idGet.FragranticaAromatID = aromatID;
            String strResult;
            if (ExecuteQueryString(idGet, MobilePMQueryMethod.get, out strResult))
            {
                try
                {
                    PMAromatInfo result = Newtonsoft.Json.JsonConvert.DeserializeObject<PMAromatInfo>(strResult);
                    result.SetID(aromatID);
                    return result;
                }
                catch(Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Warning);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// A null or DBNull designer ID is rejected before the request is built. A reply whose
        /// error field equals "1" shows its msg as a warning popup, and any other value shows it as
        /// info. If the request fails, this method adds no message of its own.
        /// </summary>
        public void SendUpdateLinesRequest(object designerID)
        {
            if (ValueUtils.IsNullOrDBNull(designerID))
            {
                AppManager.SendMessage("Не указан код дизайнера/бренда в базе данных PM", GetDisplayName(), MessageLevel.Error);
                return;
            }
            InfoApiZenlaToSendDesignerRequestToFrag request = new InfoApiZenlaToSendDesignerRequestToFrag(this, designerID.ToString());
            String strResult;
            if (ExecuteQueryString(request, MobilePMQueryMethod.get, out strResult))
            {
                PMReplyMessage frageResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PMReplyMessage>(strResult);
                if (frageResult.error == "1")
                    AppManager.SendPopupMessage(frageResult.msg, GetDisplayName(), MessageLevel.Warning);
                else
                    AppManager.SendPopupMessage(frageResult.msg, GetDisplayName(), MessageLevel.Info);
            }
        }

        /// <summary>
        /// Builds a one-off request to "/service/check_user.php". Returns null when the request
        /// fails, and the deserialised reply otherwise.
        /// </summary>
        public PMReplyMessage GetBackuoInfo()
        {
            InfoApiZenlaTo request = new InfoApiZenlaTo(this, "/service/check_user.php", "get_db_arch_info");
            String strResult;
            if (ExecuteQueryString(request, MobilePMQueryMethod.get, out strResult))
                return Newtonsoft.Json.JsonConvert.DeserializeObject<PMReplyMessage>(strResult);

            return null;
        }

        /// <summary>
        /// True only when both strings parse as System.Version and currentVersion is lower. Parts
        /// compare numerically, so "1.2" against "1.10" counts as newer. Any parse error, such as
        /// an empty string or "1.x", yields false.
        /// </summary>
        private bool IsVersionNewer(String currentVersion, String version)
        {
            try
            {
                Version tableVersion = new Version(currentVersion);
                Version fileVersion = new Version(version);
                if (tableVersion.CompareTo(fileVersion) < 0)
                    return true;
                else
                    return false;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The update menu item is offered only when it exists in the configuration and the server
        /// version is newer. Otherwise a plain info line shows both versions.
        /// </summary>
        [ScriptableMethodAttribute("Инфо - Проверка версии программы в стартовые сообщения")]
        public void CheckProgramVersion()
        {
            if (!_accountValid)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, PROG_VERSION, MessageLevel.Warning);
                return;
            }
            MobilePMGingerAppType appType = MobilePMUtils.GetMobilePMGingerAppType(AppManager);
            String version, errorMessage;
            if (Account.GetAvailableVersion(appType, out version, out errorMessage))
            {
                // The installed version comes from the "AppVersion" application variable. Without
                // it, only a warning is sent and no startup line is added.
                if (AppManager.ApplicationVariables.Contains("AppVersion"))
                {
                    String currentVersion = AppManager.ApplicationVariables["AppVersion"].ToString();
                    String checkMessage = String.Format(CHECK_VERSION_MESSAGE, version, currentVersion);
                    if (AppManager.ConfigManager.MenuItems.Exists(UpdateMenuItemID) && IsVersionNewer(currentVersion, version))
                        AppManager.AddStartupMenuItem(UpdateMenuItemID, checkMessage, MessageLevel.Info);
                    else
                        AppManager.AddStartupMessageItem(checkMessage, PROG_VERSION, MessageLevel.Info);

                }
                else
                    AppManager.SendMessage("Не задана переменная текущей версии", PROG_VERSION, MessageLevel.Warning);
            }
            else
                AppManager.SendMessage(errorMessage, PROG_VERSION, MessageLevel.Warning);
        }

        [ScriptableMethodAttribute("Инфо - Проверка подписки в стартовые сообщения")]
        public void CheckSubscribtionStatus()
        {
            if (!_accountValid)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, SUBSCRIBE_STATUS, MessageLevel.Warning);
                return;
            }
            // Asks the server again on each call instead of reusing SubscribeInfo from
            // SetAppManager.
            string errorString, infoString;
            if (Account.Check(out errorString, out infoString))
                AppManager.AddStartupMessageItem(infoString, SUBSCRIBE_STATUS, MessageLevel.Info);
            else
                AppManager.AddStartupMessageItem(errorString, SUBSCRIBE_STATUS, MessageLevel.Warning);
        }

        [ScriptableMethodAttribute("Инфо - Название домена в стартовые сообщения")]
        public void CheckDomain()
        {
            if (!_accountValid)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, DOMAIN_STATUS, MessageLevel.Warning);
                return;
            }
            AppManager.AddStartupMessageItem(Account.Adress, DOMAIN_STATUS, MessageLevel.Info);
        }

        /// <summary>
        /// Returns an empty string unless the account was validated, even when an Account object
        /// exists.
        /// </summary>
        public string GetCurrentLogin()
        {
            if (!_accountValid)
                return String.Empty;
            return Account.UserID;
        }

        public string GetCurrentPassword()
        {
            if (!_accountValid)
                return String.Empty;
            return Account.Pass;
        }

        [ScriptableMethodAttribute("Инфо - Сообщения с PM Online")]
        public void CheckNotification()
        {
            if (!_accountValid)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, DOMAIN_STATUS, MessageLevel.Warning);
                return;
            }
            // A startup line is added only when the account reports a notification. Its title is
            // supplied by the server.
            String message, title;
            if (Account.CheckNotification(out message, out title))
                AppManager.AddStartupMessageItem(message, title, MessageLevel.Info);
        }

        [ScriptableMethodAttribute("Инфо - Сообщения со сведениями о резервной копии")]
        public void CheckDBCopy()
        {
            if (!_accountValid)
            {
                AppManager.AddStartupMessageItem(MobilePMAccount.LOGIN_FAILED_MESSAGE, DBCOPY_STATUS, MessageLevel.Warning);
                return;
            }
            // A failed backup-info request adds no startup line. Otherwise the line uses the level
            // the reply itself reports.
            PMReplyMessage message = GetBackuoInfo();
            if (message == null) return;
            AppManager.AddStartupMessageItem(message.msg, GetDisplayName(), message.GetMessageLevel());
        }

        /// <summary>
        /// Runs in order: zip the file, check the FTP address, upload under a new ID, then tell the
        /// server that ID so it takes in the archive. Every exit after WaitBegin calls WaitEnd,
        /// which closes the wait indicator. Needs an existing Account. Unlike the query methods, it
        /// does not try InitAccount.
        /// </summary>
        public void BackupDataBaseFileFtp(string fileName)
        {
            if (Account == null)
            {
                AppManager.SendMessage(MobilePMAccount.LOGIN_FAILED_MESSAGE, GetDisplayName(), MessageLevel.Error);
                return;
            }
            FTPAccount ftp = Account.GetFtpAccount();
            // Without FTP details the method returns silently.
            if (ftp == null) return;


            AppManager.WaitBegin("Архивирование БД");
            String zipArchivePath = Path.ChangeExtension(fileName, ".zip");
            {
                // The file is copied into a recreated "Backup" folder beside it, and that folder
                // is zipped, so the archive contains only this copy.
                string backupPath = Path.Combine(Path.GetDirectoryName(fileName), "Backup");
                try
                {
                    if (Directory.Exists(backupPath))
                        Directory.Delete(backupPath, true);
                    Directory.CreateDirectory(backupPath);
                    File.Copy(fileName, Path.Combine(backupPath, Path.GetFileName(fileName)));
                    // The old archive is removed before zipping, because
                    // ZipFile.CreateFromDirectory throws when the destination file exists.
                    if (File.Exists(zipArchivePath))
                        File.Delete(zipArchivePath);
                    System.IO.Compression.ZipFile.CreateFromDirectory(backupPath, zipArchivePath);
                }
                catch (Exception ex)
                {
                    AppManager.WaitEnd();
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }


            AppManager.WaitUpdate("Загрузка на ftp");
            Uri ftpAdress = new Uri(ftp.GetAdress());
            if (ftpAdress.Scheme != Uri.UriSchemeFtp)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(String.Format(NOT_VALID_URL, ftp.GetAdress()), 
                    GetDisplayName(), MessageLevel.Error);
                return;
            }
            // The new ID is the remote name passed to GetAdressToSend, and it is sent again in the
            // following request so the server can find the upload.
            string adressTo = AppManager.NewID().ToString();
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential(ftp.ftp_user, ftp.ftp_password);
                try
                {
                    client.UploadFile(ftp.GetAdressToSend(adressTo), zipArchivePath);
                }
                catch (Exception ex)
                {
                    AppManager.WaitEnd();
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }

            AppManager.WaitUpdate("Отправка команды на прием");

            InfoApiZenlaToFileFtpArchive infoApi = new InfoApiZenlaToFileFtpArchive(this);
            infoApi.FtpFile = adressTo;
            XmlDocument docResult;
            // On success, the XML reply's message or error is shown. On failure, ExecuteQueryXML
            // has already reported the problem, so only the wait indicator is closed.
            if (ExecuteQueryXML(infoApi, MobilePMQueryMethod.get, out docResult))
            {
                AppManager.WaitEnd();
                ShowXMLDOcumentResponce(docResult);
                return;
            }
            AppManager.WaitEnd();
        }

        /// <summary>
        /// Builds a fresh export.sqlite in HomePath from the configured offer service and zips it
        /// through PackToZip. It then uploads the archive to FTP under a new ID and sends one of
        /// three requests, depending on the target. Like the backup method, it needs an existing
        /// Account and closes the wait indicator on every exit after WaitBegin.
        /// </summary>
        public void UploadSQLiteExportFile(bool master, string commaSeparatedSubscibersUIDs)
        {

            if (Account == null)
            {
                AppManager.SendMessage(MobilePMAccount.LOGIN_FAILED_MESSAGE, GetDisplayName(), MessageLevel.Error);
                return;
            }
            FTPAccount ftp = Account.GetFtpAccount();
            if (ftp == null) return;
            AppManager.WaitBegin("Формирование файла для выгрузки в ZenlaTo Online");
            string fileName = Path.Combine(AppManager.HomePath, "export.sqlite");
            // An old export is deleted so that CreateDB starts from a new file.
            if (File.Exists(fileName))
                File.Delete(fileName);
            ExportMobileCreater exporter = new ExportMobileCreater();
            exporter.Service = AppManager.GetService(OfferServiceID) as IOfferService;
            AppManager.Settings.ReadUserProperties(OfferServiceID, exporter);
            // A zero ExRate, which is the default when the property is not filled, is replaced by
            // 1 before the export runs.
            if (exporter.ExRate == Decimal.Zero)
                exporter.ExRate = Decimal.One;
            ErrorMessageHandler errHandler = new ErrorMessageHandler();
            if (!exporter.CreateDB(fileName, errHandler, null))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(errHandler.Error, GetDisplayName(), MessageLevel.Error);
                return;
            }

            AppManager.WaitUpdate("Упаковка данных в zip");
            String zipFileName;
            if (!PackToZip(fileName, out zipFileName))
            {
                AppManager.WaitEnd();
                return;
            }

            AppManager.WaitUpdate("Загрузка на ftp");
            Uri ftpAdress = new Uri(ftp.GetAdress());
            if (ftpAdress.Scheme != Uri.UriSchemeFtp)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(String.Format(NOT_VALID_URL, ftp.GetAdress()),
                    GetDisplayName(), MessageLevel.Error);
                return;
            }
            string adressTo = AppManager.NewID().ToString();
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential(ftp.ftp_user, ftp.ftp_password);
                try
                {
                    client.UploadFile(ftp.GetAdressToSend(adressTo), zipFileName);
                }
                catch (Exception ex)
                {
                    AppManager.WaitEnd();
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }

            AppManager.WaitUpdate("Отправка команды на прием");

            InfoApiZenlaTo infoApi;

            // master takes priority over the UID list. With master false, blank or whitespace UIDs
            // select all subscribers, and any other text is passed on as the selection.
            if (master)
                infoApi = new InfoApiZenlaToFileFtpMasterSQLLite(this, adressTo);
            else
            {
                if (string.IsNullOrWhiteSpace(commaSeparatedSubscibersUIDs))
                    infoApi = new InfoApiZenlaToFileFtpSubscribersAllSQLite(this, adressTo);
                else
                    infoApi = new InfoApiZenlaToFileFtpSubscribersSelectedSQLite(this, adressTo, commaSeparatedSubscibersUIDs);
            }

            XmlDocument docResult;
            if (ExecuteQueryXML(infoApi, MobilePMQueryMethod.get, out docResult))
            {
                AppManager.WaitEnd();
                ShowXMLDOcumentResponce(docResult);
                return;
            }

            AppManager.WaitEnd();
        }

        public void UploadFileForSubscribers(int[] subscribersUID)
        {

        }
    }
}
