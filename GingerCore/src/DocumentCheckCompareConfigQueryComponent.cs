/*
 * Holds the configuration for one document type in a balance reconciliation. It names the command
 * that selects balance rows, the commands that mark documents as reconciled or clear that mark,
 * and the result-set field names for name, posting flag, rate, item, quantity, price, balance
 * price, checked state and currency. InitInstanceProperties must succeed first, because it
 * resolves ConfigDoc from DocumentTypeID and the set-checked methods read ConfigDoc when reporting
 * a failure. The unchecked methods run one command with a context the caller supplies, while the
 * checked methods run a command once per selected document. Each pair has a connection overload
 * and a transaction overload that pass the same arguments to AppManager.ExecuteCommand.
 */
using System;
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    [ConfigDisplayName("Балансовые документы")]
    [ConfigDescription("Запрос документов для баланса по отдельному типу документа")]
    public class DocumentCheckCompareConfigQueryComponent : GingerComponentBase
    {
        /// <summary>
        /// Returns false, leaving the component unusable, when DocumentTypeID matches no configured
        /// document or the balance select command is not available. Only BalanceSelectCommandID is
        /// tested here; the set-checked and set-unchecked command IDs are not checked at this
        /// point.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            var doc = AppManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (doc == null) return false;
            // ConfigDoc is assigned before the command check, so it stays set even when that check
            // makes the method return false.
            ConfigDoc = doc;
            if (!AppManager.CheckCommandAvailable(BalanceSelectCommandID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the clearing command with the caller's context as given and returns
        /// ExecuteCommand's result unchanged.
        /// </summary>
        internal bool setDocumentsUnchecked(GingerContext context, IDbConnection connection)
        {
            return AppManager.ExecuteCommand(SetUncheckedCommandID, context, connection);
        }

        internal bool setDocumentsUnchecked(GingerContext context, IDbTransaction tran)
        {
            return AppManager.ExecuteCommand(SetUncheckedCommandID, context, tran);
        }

        /// <summary>
        /// Runs the set-checked command only for list entries with Selected set, binding each one's
        /// DocumentID to the parameter named by SetCheckedDocumentParameterName in a fresh context.
        /// It stops at the first failed command, reports a critical message naming ConfigDoc and
        /// returns false. Commands already run for earlier documents are not reverted by this
        /// method. An empty list, or one with nothing selected, returns true without running any
        /// command.
        /// </summary>
        internal bool setDocumentsChecked(DocumentCheckCompareList list, IDbConnection connection)
        {
            foreach (DocumentCheckCompare d in list)
            {
                if(!d.Selected) continue ;
                if(!AppManager.ExecuteCommand(SetCheckedDocumentCommandID, new GingerContext(SetCheckedDocumentParameterName, d.DocumentID), connection))
                {
                    AppManager.SendMessage(String.Format("Ошибка в команде сверки для {0}", ConfigDoc.DisplayName), GetDisplayName(), MessageLevel.critical);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same loop as the connection overload, but every command runs on the given transaction.
        /// After a false result, undoing the marks already set depends on how the caller handles
        /// that transaction.
        /// </summary>
        internal bool setDocumentsChecked(DocumentCheckCompareList list, IDbTransaction tran)
        {
            foreach (DocumentCheckCompare d in list)
            {
                if (!d.Selected) continue;
                if (!AppManager.ExecuteCommand(SetCheckedDocumentCommandID, new GingerContext(SetCheckedDocumentParameterName, d.DocumentID), tran))
                {
                    AppManager.SendMessage(String.Format("Ошибка в команде сверки для {0}", ConfigDoc.DisplayName), GetDisplayName(), MessageLevel.critical);
                    return false;
                }
            }
            return true;
        }

        public ConfigDocument ConfigDoc { get; private set; }

        [Configurable(typeof(ConfigDocument))]
        [PropertyDisplayName("Тип документа")]
        public int DocumentTypeID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда отмены сверки")]
        [PropertyDescription("Команда отмены всех сверок документа этого типа. Параметр - код контрагента")]
        public int SetUncheckedCommandID { get; set; }

        /// <summary>
        /// Context key under which each selected document's DocumentID is passed to the set-checked
        /// command. It is written without a leading @.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - код документа")]
        [PropertyDescription("Параметр для выполнения команды 'поставить сверку' без @")]
        [PropertyDefaultValue("DocID")]
        public string SetCheckedDocumentParameterName { get; set; } = "DocID";

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда поставить сверку")]
        [PropertyDescription("Команда поставить сверку на документ.")]
        public int SetCheckedDocumentCommandID { get; set; }

        /// <summary>
        /// Only this select command is required by InitInstanceProperties;
        /// BalanceSelectAllCommandID below is not checked there.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Запрос не сверенных")]
        [PropertyDescription("Получение записей для баланса в модуле сверки. Цена (или сумма) должна быть со знаком!")]
        public int BalanceSelectCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Запрос всех")]
        [PropertyDescription("Получение записей для баланса в модуле сверки. Цена (или сумма) должна быть со знаком!")]
        public int BalanceSelectAllCommandID { get; set; }

        /// <summary>
        /// Unlike the other field-name properties, this one has no initializer, so it starts as
        /// null.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - название документа")]
        [PropertyDescription("Поле с отображаемым названием документа. Если не указано - имя документа в конфигурации")]
        public string FieldNameDocumentName { get; set; }

        /// <summary>
        /// The initializers on these field-name properties repeat the PropertyDefaultValue values,
        /// so an instance created in code starts with the same names as the declared defaults.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - проведено")]
        [PropertyDescription("Поле с флагом проведения может быть пустым")]
        [PropertyDefaultValue("Registered")]
        public string FieldNameDocumentRegistered { get; set; } = "Registered";

        [Configurable]
        [PropertyDisplayName("Поле - курс")]
        [PropertyDescription("Поле с курсом пересчета цены. Если не указано то курс 1")]
        [PropertyDefaultValue("ExRate")]
        public string FieldNameDocumentExRate { get; set; } = "ExRate";

        [Configurable]
        [PropertyDisplayName("Поле - название позиции")]
        [PropertyDescription("Поле с названием позиции в записях документа. Может быть пустым")]
        [PropertyDefaultValue("ItemName")]
        public string FieldNameItemName { get; set; } = "ItemName";

        [Configurable]
        [PropertyDisplayName("Поле - количество позиции")]
        [PropertyDescription("Поле с указанием количества в записях документа. Если не указано то количество 1")]
        [PropertyDefaultValue("Quant")]
        public string FieldNameItemQuant { get; set; } = "Quant";

        [Configurable]
        [PropertyDisplayName("Поле - цена позиции")]
        [PropertyDescription("Поле с указанием цены в записях документа. Обязательное (даже для платежей)")]
        [PropertyDefaultValue("Price")]
        public string FieldNameItemPrice { get; set; } = "Price";

        [Configurable]
        [PropertyDisplayName("Поле - цена в балансе")]
        [PropertyDescription("Поле с указанием цены с учетом курса. Обязательное. Для вычетов должно быть отрицателльное.")]
        [PropertyDefaultValue("BalancePrice")]
        public string FieldNameBalancePrice { get; set; } = "BalancePrice";

        [Configurable]
        [PropertyDisplayName("Поле - уже сверен")]
        [PropertyDescription("Поле с указанием того что документ уже был сверен с контрагентом")]
        [PropertyDefaultValue("IsChecked")]
        public string FieldNameIsChecked { get; set; } = "IsChecked";

        [Configurable]
        [PropertyDisplayName("Поле - валюта")]
        [PropertyDescription("Поле валюты документа")]
        [PropertyDefaultValue("CurrencyID")]
        public string FieldNameCurrency { get; set; } = "CurrencyID";

        /// <summary>
        /// The methods in this class never read this flag. Skipping setDocumentsChecked for such
        /// document types has to happen wherever that method is called.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Игнорировать сверку")]
        [PropertyDescription("Если ДА - то установки сверки на документ этого типа не производится")]
        [PropertyDefaultValue(false)]
        public bool IgnoreCheck { get; set; } = false;
    }
}
