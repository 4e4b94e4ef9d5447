/*
 * Exposes mail loading, sending and automated importing through a pluggable producer object.
 * SetAppManager must run first. It applies configured properties, validates them, builds the
 * account manager, creates the producer by reflection, wires the producer's events to the
 * application's progress and message calls, and optionally creates a message storage component.
 * The producer is shared state: every load or download call first reassigns its Account, and
 * header loads also set its Query and AfterDate. Sending uses the producer when it reports CanSend
 * and otherwise falls back to SMTP built from the account. ExecuteScan walks every account,
 * imports detected attachments through import controllers, marks the imported messages seen and
 * writes a log file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using GingerCore.Data;

namespace GingerCore.Mail
{
    public class MailService : IGingerService, IGingerComponent, IDisposable, IGingerElement, ITestable
    {
        GingerCore.Config.ConfigService _config = null;
        GingerAppManager _appManager = null;

        /// <summary>
        /// With no format, this returns "SINCE " followed by the date formatted in the en-US
        /// culture as day, abbreviated month and four-digit year, with the month uppercased.
        /// Otherwise sinceFormat is used as a composite format with the date as argument {0}.
        /// </summary>
        private string GetSinceQuery(string sinceFormat, DateTime date)
        {
            if (string.IsNullOrEmpty(sinceFormat))
            {
                CultureInfo ci = new CultureInfo("en-US");
                string dts = date.ToString("d-MMM-yyyy", ci.DateTimeFormat).ToUpper();
                return "SINCE " + dts;
            }
            else {
                return string.Format(sinceFormat, date);
            }
        }

        /// <summary>
        /// Configurable properties are filled from the service configuration by Apply in
        /// SetAppManager.
        /// </summary>
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigDataTableController))]
        public int AccountDataControllerID { get; set; }
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigDataTableController))]
        public int PartnersDataControllerID { get; set; }
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigService))]
        public int PartnerServiceID { get; set; }
        [GingerCore.Config.Configurable]
        [GingerCore.Config.SelectType(typeof(MailMessageInfoProducer))]
        public string MailProducerType { get; set; }
        [GingerCore.Config.Configurable]
        public string SinceFormat { get; set; }
        [GingerCore.Config.Configurable]
        public string AccountBrowserTypeName { get; set; }

        /// <summary>
        /// Scan log filled by ConsoleOutput; ExecuteScan writes it to a file and then clears it.
        /// </summary>
        readonly List<string> _lstScanLog = new List<string>();

        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigGingerComponent))]
        [GingerCore.Config.SelectType(typeof(IMailMessageStorage))]
        public int MailMessageStorageComponentID { get; set; }
        /// <summary>
        /// When true, every message-storage method below becomes a no-op or returns an empty set.
        /// </summary>
        [GingerCore.Config.Configurable]
        [UserProperty(true)]
        [PropertyDisplayName("НЕ ускорять")]
        [PropertyDescription("Не использовать базу кэширования для ускорения загрузки сообщений.")]
        public bool LockMessageStorage { get; set; }
        [GingerCore.Config.Configurable]
        [UserProperty(true)]
        [PropertyDisplayName("НЕ использовать BODYSTRUCTURE")]
        [PropertyDescription("При загрузке заголовков писем не использовать в BODYSTRUCTURE в запросе")]
        public bool NotUseBodyStructureFetch { get; set; }

        /// <summary>
        /// Stays null until SetAppManager reaches the reflection step. The load and send methods
        /// dereference it without a check.
        /// </summary>
        public MailMessageInfoProducer MailProducer { get; private set; }
        public DataLoadModel LoadModel
        {
            get
            {
                return _config.LoadModel;
            }
        }
        public int ConfigID
        {
            get {
                return _config.ID;
            }
        }
        public IAdressBook AdressBook { get; set; }
        public MailAccountsManager AccountManager { get; private set; }

        #region data_load
        /// <summary>
        /// Besides loading headers, this method stamps the account ID on each message and resolves
        /// each sender to a partner ID.
        /// </summary>
        public Data.TypedDataTable<MailMessageInfo> LoadMessageHeadersSince(MailAccount account, DateTime startDate, string folder = null)
        {
            //заполняем продюсера
            MailProducer.Account = account;
            MailProducer.Query = GetSinceQuery(SinceFormat, startDate);
            MailProducer.AfterDate = startDate;
            //загрузка и возврат результата
            MailMessageInfo[] res;
            // A null or empty folder lets the producer use its default folder.
            if (string.IsNullOrEmpty(folder))
            {   //загрузка и возврат результата
                res = MailProducer.LoadMessages();
            }
            else {   //загрузка и возврат результата
                res = MailProducer.LoadMessages(folder);
            }
            //заполняем ID аккаунта и контрагента
            TypedDataTable<MailMessageInfo> table;
            //заполняем ID аккаунта и контрагента

            for (int r = 0; r < res.Length; r++)
                res[r].AccountID = account.MailAccountID;
            //ищем контрагента по почтовому адресу
            if (_appManager.ConfigManager.Services.Exists(PartnerServiceID))
            {
                // The address book is cached after the first lookup. If the service is not an
                // IAdressBook, the loop condition skips all partner matching.
                if (AdressBook == null)
                    AdressBook = _appManager.GetService(PartnerServiceID) as IAdressBook;
                for (int r = 0; AdressBook != null && r < res.Length; r++)
                    if (res[r].FromAdress != null)
                    {
                        // The sender address is trimmed before lookup. A null or DBNull result
                        // leaves PartnerID unchanged.
                        var partnerID = AdressBook.GetPartnerIDByEMail(res[r].FromAdress.Trim());
                        if (!ValueUtils.IsNullOrDBNull(partnerID)) res[r].PartnerID = Convert.ToInt32(partnerID);
                    }
            }
            else
                _appManager.SendMessage("Не удается получить доступ к списку контрагентов. Автозагрузка будет недоступна",
                    _config.DisplayName, MessageLevel.warning, false, false);

            // Rows are added in the order the producer returned them.
            table = new Data.TypedDataTable<MailMessageInfo>();
            for (int i = 0; i < res.Length; i++)
                table.Add(res[i]);
            return table;
        }

        /// <summary>
        /// Same loading steps as above but without partner matching, returning a collection instead
        /// of a table.
        /// </summary>
        public MailMessageInfoCollection LoadMessageHeadersCollectionSince(MailAccount account, DateTime startDate, string folder = null)
        {
            MailProducer.Account = account;
            MailProducer.Query = GetSinceQuery(SinceFormat, startDate);
            MailProducer.AfterDate = startDate;
            //загрузка и возврат результата

            MailMessageInfo[] messages;

            if (string.IsNullOrEmpty(folder))
            {   //загрузка и возврат результата
                messages = MailProducer.LoadMessages();
            }
            else
            {   //загрузка и возврат результата
                messages = MailProducer.LoadMessages(folder);
            }

            for (int r = 0; r < messages.Length; r++)
                messages[r].AccountID = account.MailAccountID;
            MailMessageInfoCollection col = new MailMessageInfoCollection();
            col.AddRange(messages);
            return col;
        }

        /// <summary>
        /// No query string is built here; the sender, date and folder go straight to the producer.
        /// </summary>
        public MailMessageInfoCollection LoadMessageFromSince(MailAccount account, string email, DateTime startDate, string folder = null)
        {
            MailProducer.Account = account;
            MailProducer.AfterDate = startDate;
            //загрузка и возврат результата

            MailMessageInfo[] res = MailProducer.LoadMessagesFrom(email, startDate, folder);

            for (int r = 0; r < res.Length; r++)
                res[r].AccountID = account.MailAccountID;
            MailMessageInfoCollection col = new MailMessageInfoCollection();
            col.AddRange(res);
            return col;
        }

        public string[] GetFolderNames(MailAccount account)
        {
            MailProducer.Account = account;
            return MailProducer.GetFolders();
        }

        public void DownloadAttachments(MailAccount account, MailMessageInfo[] infos)
        {
            // Attachments are saved under HomePath/Mail_<account id>/MailData, which is created
            // when missing.
            string p = Path.Combine(_appManager.HomePath, "Mail_" + account.MailAccountID.ToString(), "MailData");
            if (!Directory.Exists(p)) Directory.CreateDirectory(p);
            MailProducer.Account = account;
            MailProducer.DownloadMessages(infos, p);
        }
        #endregion

        public void DownloadRawMessage(MailAccount account, MailMessageInfo info)
        {
            string fn;
            // Nothing happens if the user cancels the save dialog. On success the saved file is
            // opened.
            if (AppManager.SelectFileNameToSave("Файл почты|*.eml", out fn, ".eml"))
            {
                MailProducer.Account = account;
                MailProducer.DownloadRawMessage(info, fn);
                ShellUtils.OpenFile(fn);
            }
        }

        #region maillisteners
        /// <summary>
        /// Progress handlers: begin announces the total from e.Value, process advances by e.Value,
        /// and end closes the progress display.
        /// </summary>
        void MailProducer_OnFetchBegin(object sender, IntegerEventArgs e)
        {
            AppManager.SendProgressStart("Загрузка сообщений", e.Value, false);
        }

        void MailProducer_OnFetchEnd(object sender, EventArgs e)
        {
            AppManager.SendProgressEnd();
        }

        void MailProducer_OnFetchProcess(object sender, IntegerEventArgs e)
        {
            AppManager.SendProgressStep(e.Value);
        }

        void MailProducer_OnInfo(object sender, MessageEventArgs e)
        {
            AppManager.SendPopupMessage(e.Message,string.Format("{0} - {1}",GetDisplayName(), e.Caption),e.Level);
        }

        void MailProducer_OnErrorInfo(object sender, StringEventArgs e)
        {
            AppManager.SendMessage(e.Value, GetDisplayName(), MessageLevel.critical, false, false);
        }
        #endregion

        public void MessageHandle(string message, MessageLevel level)
        {
            _appManager.SendMessage(message, _config.DisplayName, level, false, false);
        }

        #region IGingerService
        public void Dispose()
        {
            Release();
        }

        public void Release()
        {
            
        }

        /// <summary>
        /// Returns false and stops at the first failure: null app manager, a config that is not a
        /// ConfigService, a missing account controller, an empty producer type, a failing private
        /// controller, or an exception while creating the producer. After a false return, later
        /// fields such as MailProducer may stay null.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, GingerCore.Config.ConfigItem configItem)
        {
            _appManager = value;
            if (_appManager == null) return false;

            //параметры сервиса
            if (configItem is GingerCore.Config.ConfigService)
            {
                _config = (GingerCore.Config.ConfigService)configItem;
                // Must come before the checks below, because they read the IDs and producer type
                // that this call fills in.
                _config.GetExtendedConfigProperties().Apply(this);
            }
            else
                return false;

            //проверки правильности
            if(!_appManager.ConfigManager.DataTableControllers.Exists(AccountDataControllerID))
            {
                _appManager.SendMessage("Account data controller with ID #"+AccountDataControllerID.ToString() + " NOT FOUND! Service is unavailable", "Initialize error", MessageLevel.critical, false, false);
                return false;
            }
            if(string.IsNullOrEmpty(MailProducerType))
            {
                _appManager.SendMessage("Requied type of mail producer is not defined", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }
            //контроллер аккаунтов
            var ddc = _appManager.GetDataController(AccountDataControllerID, null);
            // A shared controller is reused when one exists. Otherwise a private typed controller
            // is created, initialized and loaded.
            IDataTableController accContr = ddc as IDataTableController;
            //не обнаружен общий контроллер, создаем свой
            if (accContr == null)
            {
                var ccConfig = _appManager.ConfigManager.DataTableControllers.Find(AccountDataControllerID);
                TableControllerTyped<MailAccount> contr = new TableControllerTyped<MailAccount>();
                if(!contr.SetAppManager(_appManager, ccConfig)) return false;
                contr.LoadData();
                AccountManager = new MailAccountsManager(contr);
            }
            else  //что то нашли
                AccountManager = new MailAccountsManager(accContr);

            try
            {
                // The type name must resolve and have a public parameterless constructor. An
                // unresolved name, or a type that is not a MailMessageInfoProducer, leads to an
                // exception on this line or the next, which the catch turns into a false result.
                MailProducer = Type.GetType(MailProducerType).GetConstructor(new Type[] { }).Invoke(null) as MailMessageInfoProducer;
                MailProducer.Service = this;
                // Events are wired only when the producer also implements
                // IMailMessageInfoProducer; otherwise no progress or messages are forwarded.
                if (MailProducer is IMailMessageInfoProducer)
                {
                    (MailProducer as IMailMessageInfoProducer).OnErrorInfo += MailProducer_OnErrorInfo;
                    (MailProducer as IMailMessageInfoProducer).OnInfo += MailProducer_OnInfo;
                    (MailProducer as IMailMessageInfoProducer).OnFetchProcess += MailProducer_OnFetchProcess;
                    (MailProducer as IMailMessageInfoProducer).OnFetchEnd += MailProducer_OnFetchEnd;
                    (MailProducer as IMailMessageInfoProducer).OnFetchBegin += MailProducer_OnFetchBegin;
                }
            }
            catch (Exception e)
            {
                _appManager.SendMessage(e, GetDisplayName(), MessageLevel.critical);
                return false;
            }

            // An ID of 0 means no storage. If the component cannot be created, the service only
            // warns and still initializes.
            if (MailMessageStorageComponentID != 0)
            {
                _messageStorage = AppManager.CreateComponent(MailMessageStorageComponentID) as IMailMessageStorage;
                if (_messageStorage == null)
                {
                    AppManager.SendMessage("Не удалось создать компонент для кеширования сообщений",
                        GetDisplayName(), MessageLevel.warning, false, false);
                }
                else {
                    _messageStorage.SetAccountManager(AccountManager);
                }
            }

            //читаем пользовательские параметры
            _appManager.Settings.ReadUserProperties(_config.ID, this);
            return true;
        }

        IMailMessageStorage _messageStorage;

        public string GetDisplayName()
        {
            // Both accessors return empty strings before SetAppManager has stored a config.
            if (_config == null) return String.Empty;
            return _config.DisplayName;
        }

        public string GetDescription()
        {
            if (_config == null) return string.Empty;
            return _config.Description;
        }

        public void RunStartWorkMethods()
        {
            
        }

        public void RunEndWorkMethods()
        {
            
        }
        #endregion

        public bool DownloadAttachment(MailMessageInfo info, string attachmentFileName, string outputFileName)
        {
            _appManager.WaitBegin("Download attachment...");
            // Returns the producer's success flag, with the wait indicator shown around the
            // download.
            bool ok = MailProducer.DownloadAttachmentFile(info, attachmentFileName, outputFileName);
            _appManager.WaitEnd();
            return ok;
        }

        #region send mail

        public void ReadMessageFull(MailMessageInfo info)
        {
            try
            {
                // Any exception is reported as a warning instead of being thrown to the caller.
                MailProducer.ReadMessageBody(info);
            }
            catch(Exception e)
            {
                AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.warning, false, false);
            }
        }

        /// <summary>
        /// Отправить письмо
        /// </summary>
        /// <param name="account">Почтовый аккаунт</param>
        /// <param name="adress">Адрес получателя</param>
        /// <param name="subject">Тема</param>
        /// <param name="body">Тело письма</param>
        /// <param name="fileName">Имя файла вложения</param>
        /// <param name="copyToSender">Копировать письмо себе для контроля</param>
        public void SendMail(MailAccount account, string adress, string subject, string body, 
            string fileName = null, bool copyToSender = false)
        {
            // The producer's own sending takes priority over the SMTP fallback.
            if (MailProducer.CanSend())
            {
                MailProducer.SendMail(account, adress, subject, body, fileName,copyToSender);
            }
            else 
            {  //отправляем по smtp
                // SMTP fallback: the sender is the account address, copyToSender adds the account
                // as CC, a non-empty fileName becomes one attachment, and SSL follows the account
                // setting. The finally block disposes the message and client, while exceptions
                // still reach the caller.
                MailMessage mail = new MailMessage(account.Email, adress, subject, body);
                SmtpClient client = null;
                try
                {
                    if (copyToSender)
                        mail.CC.Add(account.Email);
                    if (!string.IsNullOrEmpty(fileName))
                        mail.Attachments.Add(new System.Net.Mail.Attachment(fileName));
                    client = new SmtpClient(account.SmtpServer,account.SmtpPort);
                    client.Credentials = new System.Net.NetworkCredential(account.UserID, account.Password);
                    client.EnableSsl = account.UseSSL;
                    client.Send(mail);
                }
                finally
                {
                    mail.Dispose();
                    if (client != null) client.Dispose();
                }
            }
        }

        /// <summary>
        /// Отправить сообщение
        /// </summary>
        /// <param name="account">Почтовый аккаунт</param>
        /// <param name="adress">Адрес получателя</param>
        /// <param name="subject">Заголовок письма</param>
        /// <param name="body">Тело письма</param>
        /// <param name="fileNames">Файлы вложений</param>
        /// <param name="copyToSender">Получить копию письма для контроля</param>
        public void SendMail(MailAccount account, string adress, string subject, string body, string[] fileNames,
            bool copyToSender = false)
        {
            if (MailProducer.CanSend())
            {
                MailProducer.SendMail(account, adress, subject, body, fileNames, copyToSender);
            }
            else
            {  //отправляем по smtp
                // Same as the single-file overload; a null array means no attachments.
                MailMessage mail = new MailMessage(account.Email, adress, subject, body);
                SmtpClient client = null;
                try
                {
                    if (copyToSender)
                        mail.CC.Add(account.Email);
                    if (fileNames != null)
                    {
                        foreach (string str in fileNames)
                            mail.Attachments.Add(new System.Net.Mail.Attachment(str));
                    }
                    client = new SmtpClient(account.SmtpServer, account.SmtpPort);
                    client.Credentials = new System.Net.NetworkCredential(account.UserID, account.Password);
                    client.EnableSsl = account.UseSSL;
                    client.Send(mail);
                }
                finally
                {
                    mail.Dispose();
                    if (client != null) client.Dispose();
                }
            }
        }

        /// <summary>
        /// Возвращает адрес заказчика, если справочник контрагентов недоступен - пустую строку
        /// </summary>
        /// <param name="partnerID">ID заказчика</param>
        public string GetPartnerOrderEmail(object partnerID)
        {
            // The address book is fetched once and cached. If the service cannot be obtained, the
            // result is an empty string.
            if (AdressBook == null)
            {
                this.AdressBook = _appManager.GetService(PartnerServiceID) as PartnerService;
                if (AdressBook == null) return string.Empty;
            }
            return AdressBook.GetPartnerOrderMail(partnerID);
        }

        /// <summary>
        /// Возвращает почтовые аккаунты доступные для отправки емейлов
        /// </summary>
        public MailAccount[] GetAvailableSendMailAccount()
        {
            // Keeps only accounts whose CanSend is true, in account-manager order.
            List<MailAccount> res = new List<MailAccount>();
            for (int i = 0; i < this.AccountManager.Count; i++)
            {
                var mbox = AccountManager.Get(i);
                if (mbox.CanSend()) res.Add(mbox);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Получить почтовый аккаунт по ид
        /// </summary>
        public MailAccount GetMailAccount(int accountID)
        {
            // Linear search that returns the first match, or null when no account has that ID.
            for (int i = 0; i < this.AccountManager.Count; i++)
                if (this.AccountManager.Get(i).MailAccountID == accountID)
                    return AccountManager.Get(i);
            return null;
        }

        /// <summary>
        /// Возвращает почтовые аккаунты доступные для приема почты
        /// </summary>
        public MailAccount[] GetAvailableRecieveMailAccount()
        {
            List<MailAccount> res = new List<MailAccount>();
            for (int i = 0; i < this.AccountManager.Count; i++)
            {
                var mbox = AccountManager.Get(i);
                if (mbox.CanGet()) res.Add(mbox);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Запустить процесс массовой рассылки
        /// </summary>
        public bool SendMail(MailAccount account, string[] adresses, string subject, string body, string[] fileNames)
        {
            // Mass sending has no SMTP fallback. It returns false with a critical message when the
            // producer cannot send or throws.
            if (MailProducer.CanSend())
            {
                try
                {
                    MailProducer.SendMassMail(account, adresses, subject, body, fileNames);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.critical, false, false);
                    return false;
                }
                return true;
            }
            else
            {
                AppManager.SendMessage("Not supported", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }
        }

        static string DomainMapper(Match match)
        {   // IdnMapping class with default property values.
            // Group 1 is the "@" and group 2 is the domain. The domain is converted to its ASCII
            // form, so a non-ASCII domain becomes an "xn--" label while an ASCII domain is
            // unchanged.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            domainName = idn.GetAscii(domainName);
            return match.Groups[1].Value + domainName;
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {   // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                                    RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                // IdnMapping throws ArgumentException for a domain it cannot convert, which counts
                // as an invalid address.
                return false;
            }

            try
            {
                return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);
            }
            catch (RegexMatchTimeoutException)
            {   // The match can fail with a time out on certain long strings 
                // of characters in the TLD.
                return false;
            }
        }

        #endregion

        #region Методы связыавные когда почта используется как сервис

        /// <summary>
        /// Возвращает детекторы
        /// </summary>
        public IDocumentMailDetector[] GetAvailableDetectors()
        {
            // Creates a new component instance for each configured component implementing
            // IDocumentMailDetector. Components that cannot be created are skipped.
            List<IDocumentMailDetector> result = new List<IDocumentMailDetector>();
            var configs = _appManager.ConfigManager.GetConfigComponentsWithInterface(typeof(IDocumentMailDetector));
            for (int i = 0; i < configs.Length; i++)
            {
                var det = _appManager.CreateComponent(configs[i].ID) as IDocumentMailDetector;
                if (det != null) result.Add(det);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Возвращает путь к папке приложения
        /// </summary>
        public string GetApplicationPath()
        {
            return _appManager.HomePath;
        }

        /// <summary>
        /// Возвращает ссылку на общий менеджер приложения
        /// </summary>
        public GingerAppManager AppManager { get { return _appManager; } }

        void ConsoleOutput(string msg)
        {
            // Each line goes both to the scan log and to the console.
            _lstScanLog.Add(msg);
            Console.WriteLine(msg);
        }

        void DownloadAndPost(MailMessageInfo info, IDataSetConverter offerLoader, string outputPath)
        {
            // Import pipeline: download, load the file, run the message's script, require at least
            // one row, create the document title, then upload the rows. Each failure logs a line
            // and returns with Downloaded still false; only a full success sets it to true.
            var name = Path.GetFileName(info.FileNameToExport);
            var full = Path.Combine(outputPath, name);
            info.Downloaded = false;
            if (!MailProducer.DownloadAttachmentFile(info, info.FileNameToExport, full))
            {
                ConsoleOutput("Ошибка загрузки " + info.FromAdress);
                return;
            }
            if (!offerLoader.LoadDataSet(full))
            {
                ConsoleOutput("Невозможно прочитать файл " + name + " " + info.FromAdress );
                return;
            }
            if (!offerLoader.RunImportTable(info.Script))
            {
                ConsoleOutput("Ошибка выполнения скрипта " + info.FromAdress);
                return;
            }
            if (((IDataTableController)offerLoader).Table.Rows.Count == 0)
            {
                ConsoleOutput("Нет данных для импорта " + info.FromAdress);
                return;
            }
            //заголовок документа
            offerLoader.TitleID = 0;
            // ScanAccount checks this interface before calling, so the cast is expected to succeed
            // here.
            IMailPriceListImporter imp = offerLoader as IMailPriceListImporter;
            imp.MailInfo = info;
            if (!imp.CreateTitle())
            {
                ConsoleOutput("Не удается создать документ " + info.FromAdress);
                return;
            }
            //добавляем записи
            if (!imp.UploadTable())
            {
                ConsoleOutput("Не удалось загрузить записи " + info.FromAdress);
                return;
            }
            ConsoleOutput(info.FromAdress + " " + name + " успешно преобразован в документ №" + offerLoader.TitleID.ToString());
            info.Downloaded = true;
        }

        void ScanAccount(MailAccount account, string outputPath)
        {
            // Each account gets its own subfolder, named by its account ID.
            var dir = Path.Combine(outputPath, account.MailAccountID.ToString());
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    ConsoleOutput(e.Message);
                    return;
                }
            }
            TypedDataTable<MailMessageInfo> msg;
            MailMessageInfo[] messages;
            List<MailMessageInfo> infos = new List<MailMessageInfo>();
            try
            {
                // Loads headers since midnight at the start of the previous day.
                msg = LoadMessageHeadersSince(account, DateTime.Now.Date.AddDays(-1));
                ConsoleOutput("Загружено " + msg.Rows.Count.ToString() + " сообщений(я)");
                // Copies the rows into an array so the table can be cleared and disposed before
                // processing starts.
                messages = new MailMessageInfo[msg.Rows.Count];
                for (int i = 0; i < msg.Rows.Count; i++)
                    messages[i] = msg.GetObject(msg.Rows[i]);
                msg.Clear();
                msg.Dispose();
            }
            catch (Exception e)
            {
                ConsoleOutput("Ошибка загрузки почты " + e.Message);
                return;
            }
            if(messages.Length == 0)
            {
                ConsoleOutput("Нет новых писем за прошедшие сутки");
                return;
            }
            // Each detector receives this service and the account. A detector whose import
            // controller is not an IDataSetConverter and IMailPriceListImporter is skipped.
            IDocumentMailDetector[] detectors = GetAvailableDetectors();
            for (int i = 0; i < detectors.Length; i++)
            {
                detectors[i].Mail = this;
                detectors[i].Account = account;
                var dc = AppManager.GetDataController(detectors[i].ImportControllerID, null);
                var offerLoader = dc as IDataSetConverter;
                if(offerLoader == null)
                {
                    ConsoleOutput(string.Format("Контроллер ID #{0} не является IDataSetConverter", detectors[i].ImportControllerID));
                    continue;
                }
                if(!ReflectionUtils.InterfaceImplemented(offerLoader.GetType(), typeof(IMailPriceListImporter))){
                    ConsoleOutput(string.Format("Контроллер ID #{0} не реализован интерфейс IMailPriceListImporter", detectors[i].ImportControllerID));
                    continue;
                }
                // Only messages that, after this check, have a non-empty FileNameToExport and
                // Selected set are imported, and only successful imports are collected.
                detectors[i].CheckMailInfos(messages);
                for (int k = 0; k < messages.Length; k++)
                    if (!string.IsNullOrEmpty(messages[k].FileNameToExport) && messages[k].Selected)
                    {//загружаем и заносим в БД
                        DownloadAndPost(messages[k], offerLoader, dir);
                        if (messages[k].Downloaded)
                            infos.Add(messages[k]);
                    }
            }
            try
            {
                // Marks only the successfully imported messages as seen; a failure is logged, not
                // thrown.
                MailProducer.SetSeen(infos.ToArray());
            }
            catch (Exception e)
            {
                ConsoleOutput(e.Message);
            }
        }
        /// <summary>
        /// Выполняет сканирование почтовых аккаунтов
        /// </summary>
        public void ExecuteScan()
        {
            // Clears the log, deletes and recreates the MailTmp folder with 5-second pauses around
            // the recreate, scans every account, then writes the log.
            _lstScanLog.Clear();
            var outputFolder = Path.Combine(this.GetApplicationPath(), "MailTmp");
            if (Directory.Exists(outputFolder))
                Directory.Delete(outputFolder, true);
            System.Threading.Thread.Sleep(5 * 1000);
            Directory.CreateDirectory(outputFolder);
            System.Threading.Thread.Sleep(5 * 1000);

            for (int i = 0; i < this.AccountManager.Count; i++)
                ScanAccount(this.AccountManager.Get(i), outputFolder);

            //save logs
            DateTime dt = DateTime.Now;
            // The name uses day, month, year, hour and minute without leading zeros. Two scans in
            // the same minute write to the same file, and the later run overwrites it.
            string fn = dt.Day.ToString() + "_" + dt.Month.ToString() + "_" + dt.Year.ToString() + "_в_" +
                dt.Hour.ToString() + "_часов " + dt.Minute.ToString() + "_минут.txt";
            string dir = Path.Combine(GetApplicationPath(), "ScanMailLogs");
            string full = Path.Combine(dir, fn);
            try
            {
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllLines(full, _lstScanLog.ToArray());
            }
            finally
            {
                // The log is cleared even when writing fails; the exception still propagates.
                _lstScanLog.Clear();
            }
        }

        #endregion 

        #region ITestable
        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, GingerCore.Config.ConfigItem config)
        {
            // Performs no checks and always reports an empty result.
            return new ConfigTestingResult[] {};
        }

        #endregion

        #region Хранилище сообщений
        public HashSet<int> GetStoredID(MailAccount account, DateTime afterDate)
        {
            //хранилище заблокировано - сообщения не храним
            if (LockMessageStorage)
                return new HashSet<int>();
            // Looks back one extra day, so the returned UIDs start a day before afterDate.
            DateTime d = afterDate.AddDays(-1);
            if (_messageStorage != null)
                return _messageStorage.GetStoredUIDs(account, d);
            return new HashSet<int>();
        }

        public void FillStoredMessages(MailAccount account, DateTime fromDate, List<MailMessageInfo> list)
        {
            //хранилище заблокировано - сообщения не храним
            if (LockMessageStorage)
                return;
            if (_messageStorage != null)
                _messageStorage.FillMailMessagesList(account, fromDate, list);
        }

        public void StoreMessage(MailAccount account, MailMessageInfo info)
        {
            //хранилище заблокировано - сообщения не храним
            if (LockMessageStorage)
                return;
            if (_messageStorage != null)
            {
                _messageStorage.AddMailMessageInfo(account, info);
            }
        }

        public void SetMessageSeen(MailAccount account, int uid)
        {
            //хранилище заблокировано - сообщения не храним
            if (LockMessageStorage)
                return;
            if(_messageStorage == null) return;
            // The int UID is widened to long for the storage call.
            _messageStorage.SetMessageSeen(account, (long)uid);
        }
        #endregion
    }
}
