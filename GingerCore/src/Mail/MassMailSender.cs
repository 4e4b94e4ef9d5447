/*
 * Sends one title and body, with attachments, to a list of addresses in batches through a mail
 * service. SetAppManager must run first: it stores the app manager and configuration, applies the
 * configured properties and resolves the mail service. FillRecipients then runs the configured
 * select command to fill the Recipients list without duplicates. Send walks that list in
 * account-sized portions, marks each sent address true, raises events around each portion and
 * pauses between them. GetRequiedMessagesCount predicts how many portions Send will make.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;
using GingerCore.Data;
using System.Linq;
using GingerCore.Models;

namespace GingerCore.Mail
{
    [ConfigDisplayName("Компонент рассылки")]
    [ConfigDescription("Компонент для рассылки электронных писем по списку")]
    public class MassMailSender : IGingerComponent
    {
        #region IGingerComponent

        [Configurable(typeof(ConfigService))]
        public int MailServiceID { get; set; }
        [Configurable(typeof(ConfigReferenceBook))]
        public int ConfigSendListReferenceID { get; set; }
        [Configurable(typeof(ConfigCommand))]
        public int CommandGetRecipientsID { get; set; }
        [Configurable]
        public string SendListParameterName { get; set; }

        [UserProperty(true)]
        public string MessageTitle { get; set; }
        [UserProperty(true)]
        public string MessageBody { get; set; }
        /// <summary>
        /// The recipients command's result must contain a column with this name, or FillRecipients
        /// reports an error and fails.
        /// </summary>
        private static string EMAIL = "Email";

        public int ConfigID
        {
            get
            {
                // _config is set only by SetAppManager, so reading this earlier throws a
                // NullReferenceException.
                return _config.ID;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }


        public MailService Service
        {
            get;
            private set;
        }

        /// <summary>
        /// Справочник, определяющий список рассылки
        /// </summary>
        public IReferenceBook SendListReferenceBook
        {
            get
            {
                return GetSendListReferenceBook();
            }
        }

        /// <summary>
        /// Контроллер таблицы содержащий список рассылки
        /// </summary>
        public IDataTableController SendListController
        {
            get
            {
                return GetSendListController();
            }
        }

        private IReferenceBook GetSendListReferenceBook()
        {
            return AppManager.GetReferenceBook(ConfigSendListReferenceID);
        }

        private IDataTableController GetSendListController()
        {
            // The as-cast gives null when the reference book has no table controller, and also
            // when the book itself is null.
            IReferenceBookDataTableController book = GetSendListReferenceBook() as IReferenceBookDataTableController;
            if (book == null) return null;
            return book.TableController;
        }


        GingerCore.Config.ConfigGingerComponent _config;


        #endregion

        public void Dispose()
        {
            Release();
        }



        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Only the app manager reference is dropped; Service, the configuration and Recipients are
        /// kept.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Order matters: Apply fills MailServiceID and the other configured properties, so it must
        /// run before the service lookup. Each failure after the null-manager check reports a
        /// configuration error and returns false.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(config.DisplayName + " IS NOT a Ginger component configuration");
                return false;
            }
            // применяем конфигурацию
            _config.GetExtendedConfigProperties().Apply(this);
            // The as-cast turns a service of another type into null, which is reported the same
            // way as a missing ID.
            Service = AppManager.GetService(MailServiceID) as MailService;
            if (Service == null)
            {
                AppManager.SendConfigurationError("Unable to find mail service with id #" + MailServiceID);
                return false;
            }
            return true;
        }

        public SortedList<string, bool> Recipients = new SortedList<string, bool>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Заполняет список адресатов из базы данных по идентификатору справочника 
        /// </summary>
        /// <param name="sendListID">Идентификатор справочника рассылки</param>
        public bool FillRecipients(object sendListID)
        {
            DataTable table = AppManager.ExecuteSelectCommand(CommandGetRecipientsID,
                new GingerContext(SendListParameterName, sendListID));
            if (table == null)
            {
                return false;
            }
            // The list is cleared only after the command returns a table, so a failed query keeps
            // the previous list, but a missing column leaves it empty.
            Recipients.Clear();
            int columnIndex = table.Columns.IndexOf(EMAIL);
            if (columnIndex < 0)
            {
                AppManager.SendConfigurationError("Command for select recipients not contains requied column " + EMAIL);
                return false;
            }
            for (int i = 0; i < table.Rows.Count; i++)
            {
                string adress;
                adress = table.Rows[i][columnIndex].ToString();
                // Keeps non-empty values that contain @ and skips repeats; DBNull cells become
                // empty strings through ToString and are dropped.
                if ((!string.IsNullOrEmpty(adress)) && adress.Contains("@") && (!Recipients.ContainsKey(adress)))
                {
                    Recipients.Add(adress, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Возвращает максимально допустимое количество получателей в одном письме с учетом настроек аккаунта
        /// </summary>
        /// <param name="account">Аккаунт для проверки</param>
        public int GetMaxRecipientsCount(MailAccount account)
        {
            // Falls back to 5 per message for a null account or a limit of zero or less.
            if (account == null)
            {
                return 5;
            }
            if (account.MaxRecipientsCount <= 0)
            {
                return 5;
            }
            return account.MaxRecipientsCount;
        }


        /// <summary>
        /// Order per portion: StartSend, then Success or Failed, then Paused and PausedEnded around
        /// any delay. SendAll fires once at the end, even when there are no recipients.
        /// </summary>
        public event EventHandler SendPotionStartSend;
        public event EventHandler SendPotionSuccess;
        public event EventHandler SendPotionFailed;
        public event EventHandler SendPaused;
        public event EventHandler SendPausedEnded;
        public event EventHandler SendAll;


        /// <summary>
        /// Создает рассылку в соответствие с параметрами аккаунта
        /// </summary>
        /// <param name="account">Аккаунт для отправки</param>
        /// <param name="fileNames">Имена файлов вложений</param>
        public bool Send(MailAccount account, string[] fileNames)
        {

            // Разбиваем на порции в соответствии настройками аккаунта по количеству получателей и задержке между отправками
            int maxCount = GetMaxRecipientsCount(account);
            List<string> reciepents = new List<string>();
            // Example: 12 recipients with a limit of 5 give portions of 5, 5 and 2; the last
            // portion is flushed because i reaches Recipients.Count - 1.
            for (int i = 0; i < Recipients.Count; i++)
            {
                reciepents.Add(Recipients.Keys[i]);
                if (reciepents.Count == maxCount || i == Recipients.Count - 1)
                {
                    SendPotionStartSend?.Invoke(this, new EventArgs());
                    // A failed portion ends the run: earlier portions stay marked true and later
                    // ones false, so the caller can see which addresses were sent.
                    if (!Service.SendMail(account, reciepents.ToArray(), MessageTitle, MessageBody, fileNames))
                    {
                        SendPotionFailed?.Invoke(this, new EventArgs());
                        return false;
                    }
                    foreach (string reciepent in reciepents)
                    {
                        Recipients[reciepent] = true;
                    }
                    reciepents.Clear();
                    SendPotionSuccess?.Invoke(this, new EventArgs());
                    if (i < Recipients.Count - 1)
                    {
                        // Засыпаем, если это не последняя порция и есть задержка
                        if (account.DelaySendingInSec > 0)
                        {
                            SendPaused?.Invoke(this, new EventArgs());
                            // The delay in seconds is converted to milliseconds, and the calling
                            // thread is blocked for the whole pause.
                            System.Threading.Thread.Sleep(account.DelaySendingInSec * 1000);
                            SendPausedEnded?.Invoke(this, new EventArgs());
                        }
                    }

                }

            }
            SendAll?.Invoke(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Создает рассылку в соответствие с параметрами аккаунта
        /// </summary>
        /// <param name="account">Аккаунт для отправки</param>
        /// <param name="fileName">Имя файла с вложением</param>
        public bool Send(MailAccount account, string fileName)
        {
            // The single name is wrapped in a one-element array, even when it is null.
            return Send(account, new string[] { fileName });
        }

        /// <summary>
        /// Возвращает количество необходимых потоков для отправки имеющихся получателей
        /// </summary>
        /// <param name="account">Аккаунт для проверки</param>
        public int GetRequiedMessagesCount(MailAccount account)
        {
            if (account == null) return 0;
            if (Recipients.Count == 0) return 0;

            int maxCount = GetMaxRecipientsCount(account);

            // Ceiling division: 12 recipients with a limit of 5 give (12 + 4) / 5 = 3, which
            // matches the portions Send makes.
            return (Recipients.Count + maxCount - 1) / maxCount;

        }
    }
}
