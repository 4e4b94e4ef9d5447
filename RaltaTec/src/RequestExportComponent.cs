/*
 * Sends one supplier order by mail for the bound document, by either of two paths. Both paths find
 * the supplier's price list through GetOfferDocument using the partner value from the document
 * context. Both then read row IDs and quantities from SelectExportRowsCommandID into an
 * OfferOrderRowIDAloneCollection. Execute passes the price list, rows, text and subject to
 * VisualManager.SendOrder. ExecuteSilent builds an xlsx file itself, resolves the recipient and
 * the mail account, and sends through MailService. SetDocument must run first, because every
 * command takes the bound document's context, and InitInstanceProperties must already have
 * resolved the offer service.
 */
using System;
using System.Data;
using System.IO;
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;

namespace RaltaTec
{
    [ConfigDisplayName ("Экспорт заказа поставщику")]
    [ConfigDescription ("Компонент отправки по почте документа 'Заказ поставщику'")]
    public class RequestExportComponent : GingerComponentBase, IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Resolved from OfferServiceID in InitInstanceProperties. ExecuteSilent also casts it to
        /// OfferServiceBase to export the file, so that path needs a service of that type.
        /// </summary>
        private IOfferService _offerService;

        #region Реализация IGingerExecutableComponent

        /// <summary>
        /// Контекст выполнения документа (устанавливается ли команда выполняется)
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Результат выполнения документа
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Выполнение компонента
        /// </summary>
        public void Execute()
        {
            // Reset first, so every early return below reports failure.
            ExecuteResult = false;

            IOfferDocument offerDoc = GetOfferDocument();
            if (offerDoc == null)
            {
                AppManager.SendMessage("Не найдено ни одного предложения от этого поставщика", GetDisplayName(), MessageLevel.error);
                return;
            }

            // Applies only when CheckOfferActuality is set: a price list that fails CheckActual
            // needs confirmation, and declining stops the send.
            if (CheckOfferActuality)
            {
                if (!offerDoc.CheckActual())
                {
                    if (!AppManager.Confirm("Загруженный прайс-лист не актуален! Продолжение может привести к ошибкам в заказе.", MessageLevel.warning))
                        return;
                }
            }

            

            // Holds one entry per reader row, pairing the offer row ID with the requested
            // quantity.
            OfferOrderRowIDAloneCollection orders = new OfferOrderRowIDAloneCollection();

            IDataReader rd;
            // When the reader cannot be opened, the method returns without a message of its own.
            if (AppManager.ExecuteReader(out rd, SelectExportRowsCommandID, _document.ValuesController.GetContext ()))
            {
                try
                {
                    // Column positions are looked up once by their configured names. A missing
                    // column throws here and lands in the catch, which reports the error and
                    // stops.
                    int columnrowid = rd.GetOrdinal(FieldNameRowID);
                    int columnrequestquant = rd.GetOrdinal(FieldNameRequestQuant);


                    while (rd.Read())
                    {                       
                        orders.Add(rd[columnrowid].ValueAsInteger(0), rd[columnrequestquant].ValueAsDecimal(-1));                        
                    }

                    rd.Close();
                    rd.Dispose();                    
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.warning);
                    rd.Dispose();
                    return; 
                }

            }            
            else
            {
                return;
            }

            string subject = string.Empty;
            // The subject command is optional; when it is not available, the subject stays empty.
            if (AppManager.CheckCommandAvailable(GetSubjectCommandID, false))
                subject = AppManager.ExecuteScalar(GetSubjectCommandID, _document.ValuesController.GetContext()).ValueToString();
            

            // The result of SendOrder alone decides success, and the follow-up command runs only
            // after a successful send.
            if (_offerService.VisualManager.SendOrder(offerDoc, orders, GetMessageText(), subject))
            {
                // Zero means no follow-up command is configured. The document is reloaded only
                // when the command succeeds, so the command's changes show in the bound document.
                if (AfterMailExportCommandID != 0)
                {
                    if (AppManager.ExecuteCommand(AfterMailExportCommandID, _document.ValuesController.GetContext ()))
                        _document.LoadData();
                }

                AppManager.SendMessage("Сообщение было отправлено", GetDisplayName());
                ExecuteResult = true;
            }
            else
            {
                AppManager.SendMessage("Сообщение НЕ БЫЛО отправлено", GetDisplayName(), MessageLevel.error);
            }
        }

  


        /// <summary>
        /// Получение документа по контексту
        /// </summary>
        private IOfferDocument GetOfferDocument()
        {
            // Without the partner key in the document context no price list can be chosen and null
            // is returned, which both send paths treat as a stop.
            if (_document.ValuesController.Contains(ContextPartnerID))
            {
                var partnerId = _document.ValuesController.GetValue(ContextPartnerID);
                IOfferDocument[] offDocs = _offerService.OfferDocuments.SelectDocumentByPartnerID(partnerId.ValueAsInteger(-1));

                // A single match is used directly. Any other count, including zero, goes through
                // SelectObject, and a false result from that call yields null.
                if (offDocs.Length == 1)
                {
                    return offDocs[0];
                }
                else
                {
                    object select;
                    if (AppManager.SelectObject(offDocs, out select, "DisplayName", "Выберите прайс-лист", "Обнаружено несколько прайс-листов от текущего поставщика."))
                    {
                        return select as IOfferDocument;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Получение текста для письма
        /// </summary>
        private string GetMessageText()
        {
            // The text depends on how the configured command is set up. A scalar command gives the
            // text as it is, and a table command is flattened. A missing command, or any other
            // method, gives the fixed fallback text.
            ConfigCommand cmd = AppManager.ConfigManager.Commands.Find(GetOrderTextCommandID);
            if (cmd == null) return "Заказ в файле";


            if (cmd.Method == CommandMethod.ExecuteScalar)
            {
                return AppManager.ExecuteScalar(cmd.ID, _document.ValuesController.GetContext()).ValueToString();
            }
            else if (cmd.Method == CommandMethod.SelectDataTable)
            {
                DataTable tbl = AppManager.ExecuteSelectCommand(cmd, _document.ValuesController.GetContext());
                if (tbl == null) return "Заказ в файле";

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // Rows are joined with CRLF and cells with tabs, so a 2x2 table a,b / c,d becomes
                // "a\tb\r\nc\td".
                for (int r = 0; r < tbl.Rows.Count; r++)
                {
                    if (r > 0) sb.Append("\r\n");

                    for (int c = 0; c < tbl.Columns.Count; c++)
                    {
                        if (c > 0) sb.Append("\t");
                        sb.Append(tbl.Rows[r][c].ValueToString());
                    }

                }

                return sb.ToString();
            }
            else
            {
                return "Заказ в файле";
            }
        }

        #endregion

        #region Реализация IGingerDocumentComponent
        /// <summary>
        /// Документ, к которому привязан этот компонент
        /// </summary>
        public IGingerDocument Document
        {
            get { return _document; }
        }

        /// <summary>
        /// Установка документа
        /// </summary>
        public void SetDocument(IGingerDocument value )
        {
            // Any value that is not a DocumentController leaves _document null.
            _document = value as DocumentController;
        }

        /// <summary>
        /// The bound document; its ValuesController supplies the context for every command and the
        /// partner value for GetOfferDocument.
        /// </summary>
        private DocumentController _document;

        #endregion

        #region Конфигурирование
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName ("Записи для экспорта")]
        public int SelectExportRowsCommandID { get; set; }

        [Configurable]
        [PropertyDefaultValue ("OfferRowID")]
        [PropertyDisplayName ("Поле - код записи предложения")]
        public string FieldNameRowID { get; set; }

        [Configurable]
        [PropertyDefaultValue("RequestQuant")]
        [PropertyDisplayName("Поле - количество")]
        public string FieldNameRequestQuant { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID {get;set;}

        /// <summary>
        /// Key of the document context value that holds the supplier's partner code;
        /// GetOfferDocument and the recipient lookup in ExecuteSilent both read it.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue ("PartnerID")]
        [PropertyDisplayName("Контекст - код поставщика")]
        public string ContextPartnerID { get; set; }        

        /// <summary>
        /// Zero disables the command; both send paths check for zero before running it.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Execute)]
        [PropertyDisplayName("Команда после почты")]
        [PropertyDescription("Выполнить команду после успешной отправки по почте")]
        public int AfterMailExportCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectDataTable)]
        [PropertyDisplayName("Команда текста")]
        [PropertyDescription("Получение текста сообщения")]
        public int GetOrderTextCommandID { get; set; }

        /// <summary>
        /// Only Execute reads this flag; ExecuteSilent never checks actuality.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Проверять актуальность")]
        [PropertyDescription("Перед запуском запустить CheckActual() прайс-листа")]
        public bool CheckOfferActuality { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteScalar)]
        [ConfigDisposable(0)]
        [ConfigOptional()]
        [PropertyDisplayName("Команда темы письма")]
        [PropertyDescription ("Получить тему письма для отправик заказа поставщику")]
        public int GetSubjectCommandID { get; set; }

        #endregion

        #region Конфигурирование для ExecuteSilent

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteScalar)]
        [ConfigDisposable(0)]
        [ConfigOptional()]
        [PropertyDisplayName("Команда - заказ в прайсе")]
        [PropertyDescription("Получение флага отправки заказа в самом прайсе")]
        public int GetOrderFormatCommandID { get; set; }

        /// <summary>
        /// Scalar command whose result is the mail account ID passed to MailService.GetMailAccount.
        /// Unlike the subject and format commands, it runs without an availability check.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteScalar)]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда - id аккаунта")]
        [PropertyDescription("Получения id аккаунта почты для отправки заказа в ExecuteSilent методе")]
        public int GetAccountIDCommand { get; set; }
        

        [Configurable]
        [PropertyDisplayName("Копию себе")]
        [PropertyDescription("Отправлять копию заказа на ящик отправителя (в ExecuteSilent методе")]
        public bool CopyToSender { get; set; }

        /// <summary>
        /// When set, ExecuteSilent still builds the file, reports success and runs the follow-up
        /// command, but skips SendMail.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Не рассылать")]
        [PropertyDescription("Для отладки - НЕ отправлять заказы реально в ExecuteSilent методе")]
        public bool LockSending { get; set; }
        
        #endregion

        #region Рассылка ExecuteSilent
        /// <summary>
        /// Unlike Execute, this path skips the actuality check, writes problems to the log and
        /// mails an xlsx attachment itself. GetOfferDocument can still call SelectObject when the
        /// partner does not have exactly one price list.
        /// </summary>
        public void ExecuteSilent()
        {
            ExecuteResult = false;

            IOfferDocument offerDoc = GetOfferDocument();
            // Unlike Execute, a missing price list returns without any message.
            if (offerDoc == null) return;

            // The recipient is looked up from the raw partner value in the context, and an empty
            // or whitespace address stops before the account lookup.
            var email_to = _offerService.MailService.GetPartnerOrderEmail(_document.ValuesController.GetValue(this.ContextPartnerID));
            if (string.IsNullOrWhiteSpace(email_to))
            {
                AppManager.SendMessageToLog("Нет электронного адреса получателя", GetDisplayName(), MessageLevel.warning);
                return;
            }

            // The scalar from GetAccountIDCommand is converted with ValueAsInteger(-1), and a null
            // account stops the send.
            MailAccount account = _offerService.MailService.GetMailAccount(AppManager.ExecuteScalar(this.GetAccountIDCommand, _document.ValuesController.GetContext()).ValueAsInteger(-1));
            if (account == null)
            {
                AppManager.SendMessageToLog("Почтоый аккаунт для отправки заказа не найден", GetDisplayName(), MessageLevel.warning);
                return;
            }


            OfferOrderRowIDAloneCollection orders = new OfferOrderRowIDAloneCollection();

            IDataReader rd;
            if (AppManager.ExecuteReader(out rd, this.SelectExportRowsCommandID, _document.ValuesController.GetContext()))
            {
                try
                {
                    int columnrowid = rd.GetOrdinal(FieldNameRowID);
                    int columnrequestquant = rd.GetOrdinal(FieldNameRequestQuant);


                    while (rd.Read())
                    {
                        orders.Add(rd[columnrowid].ValueAsInteger(0), rd[columnrequestquant].ValueAsDecimal(-1));
                    }

                    rd.Close();
                    rd.Dispose();
                }
                catch (Exception ex)
                {
                    // Reader errors on this path are shown through SendPopupMessage, with only the
                    // exception message.
                    AppManager.SendPopupMessage(ex.Message, GetDisplayName(), MessageLevel.warning);
                    rd.Dispose();
                    return;
                }

            }
            else
            {
                return;
            }

            
            // The file name is fixed inside the service data path, so each call replaces the
            // previous order file. It is deleted first so that the export starts without an
            // existing file.
            string filefull = Path.Combine(_offerService.GetDataPath(), "Заказ.xlsx");
            if (File.Exists(filefull))
                File.Delete(filefull);
            
            bool createres = false;

            bool orderByFormat = false;
            // Optional format flag: when the command is unavailable or its value converts to
            // false, ExportOrderSimple is used; true selects ExportOrderNative.
            if (AppManager.CheckCommandAvailable(this.GetOrderFormatCommandID, false))
                orderByFormat = AppManager.ExecuteScalar(GetOrderFormatCommandID, _document.ValuesController.GetContext()).ValueAsBool(false);
            
            if (orderByFormat)
            {
                createres = ((OfferServiceBase)_offerService).ExportOrderNative(offerDoc, AppManager.GetFileExporter("xlsx"), filefull, orders);
            }
            else
            {
                createres = ((OfferServiceBase)_offerService).ExportOrderSimple(offerDoc, AppManager.GetFileExporter("xlsx"), filefull, orders);
            }



            // Without a file there is nothing to attach, so the method stops with ExecuteResult
            // false.
            if (!createres)
            {
                AppManager.SendMessageToLog("Не удалось создать файл заказа.", GetDisplayName(), MessageLevel.warning);                
                return;
            }


            string subject = string.Empty;
            if (AppManager.CheckCommandAvailable(GetSubjectCommandID, false))
                subject = AppManager.ExecuteScalar(GetSubjectCommandID, _document.ValuesController.GetContext()).ValueToString();
            

            // Any exception from SendMail is logged and leaves ExecuteResult false, which also
            // skips the follow-up command below.
            try
            {
                if (!LockSending)
                {
                    _offerService.MailService.SendMail(account, email_to, subject, GetMessageText(), filefull, this.CopyToSender);
                }

                this.ExecuteResult = true;
            }
            catch (Exception ex)
            {
                AppManager.SendMessageToLog(ex.Message, GetDisplayName(), MessageLevel.warning);
            }

            // Unlike Execute, the follow-up command's result is not checked and the document is
            // not reloaded.
            if (AfterMailExportCommandID != 0 && ExecuteResult)
            {
                AppManager.ExecuteCommand(AfterMailExportCommandID, _document.ValuesController.GetContext());
            }
        }
        #endregion

        #region Реализация IGingerComponent

        /// <summary>
        /// Returns false after reporting a configuration error when OfferServiceID does not resolve
        /// to an IOfferService.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            _offerService = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_offerService == null)
            {
                AppManager.SendConfigurationError("Не указан сервис предложений");
                return false;
            }
            
            return true;
        }

        #endregion
    }

}
