/*
 * Writes a calculated list of self-offer rows to the database through configured commands. It can
 * be called directly as an exporter or run as an executable component. Export turns the row list
 * into a DataTable and can stamp every row with a document identifier taken from the execution
 * context. It then runs an optional preliminary command, inserts the table with the main command
 * and runs an optional post-processing command. Execute finds the first context value whose
 * runtime type is exactly SelfOfferRowList, passes it to Export and keeps the outcome in
 * ExecuteResult. Optional confirmation and success messages surround the work when they are
 * configured.
 */
using System;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{
    [ConfigDisplayName("Запись своего прайса в БД")]
    [ConfigDescription("Исполняемый компонент для записи сводного предложения в базу данных")]
    public class SelfOfferDBWriter : GingerComponentBase,ISelfOfferExporter,IGingerExecutableComponent
    {
        /// <summary>
        /// Shows the success notice only when a success message is configured, so leaving the
        /// property blank or whitespace-only turns the notice off.
        /// </summary>
        private void ShowSuccessMesssage()
        {
            if(string.IsNullOrWhiteSpace(SuccessExecutingMessage))
            {
                return;
            }
            AppManager.SendMessage(SuccessExecutingMessage, GetDisplayName(), MessageLevel.Information);
        }
        /// <summary>
        /// Returns true without asking when no confirmation text is set. Otherwise the user's
        /// answer decides, and a refusal makes Export return false before any table is built.
        /// </summary>
        private bool ConfirmStart()
        {
            if(string.IsNullOrWhiteSpace(ConfigrmExecuteMessage))
            {
                return true;
            }
            if(AppManager.Confirm(ConfigrmExecuteMessage,MessageLevel.Information))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Zero means there is no preliminary command: Export then skips both the availability
        /// check and the call.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteUnSelectData)]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда - предварительная")]
        [PropertyDescription("Начальная команда (например для очистки занчений)")]
        public int BeforeCommandID { get; set; }

        /// <summary>
        /// Main insert command. Export looks it up by ID and passes it the whole converted table,
        /// and InitInstanceProperties fails when it is not available.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteSelectData, CommandMethod.ExecuteUnSelectData)]
        [PropertyDisplayName("Команда - запись данных")]
        [PropertyDescription("Из виртуальной таблици с колонкаи ProductID, ProductName, Price, SelfPrice, OfferRowID")]
        public int ExecutableCommandID { get; set; }

        /// <summary>
        /// Serves as both the context key that is read and the name of the string column added to
        /// every row. A blank value turns the stamping off, but a non-blank name that is missing
        /// from the context aborts Export.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Контекст - параметр документа")]
        [PropertyDescription("Название поля с идентификатором документа из контекста выполнения, которое будет добавлено в таблицу импорта")]
        [PropertyDefaultValue("ProfileID")]
        public string ContextProfileID { get; set; }

        /// <summary>
        /// Zero skips post-processing. When set but unavailable, Export still reports success after
        /// sending a configuration error.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteUnSelectData)]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда - постобработка данных")]
        [PropertyDescription("Команда выполняемая после обработки")]
        public int AfterCommandID { get; set; }

        [Configurable]
        [ConfigOptional]
        [ConfigDisposable("")]
        [PropertyDisplayName("Сообщение - подтверждение выполнения")]
        [PropertyDescription("Если задано то перед выполнением задается вопрос с сообщением")]
        public string ConfigrmExecuteMessage { get; set; }

        [Configurable]
        [ConfigOptional]
        [ConfigDisposable("")]
        [PropertyDisplayName("Сообщение - успех выполненияч")]
        [PropertyDescription("Если задано то после выполнения выводится сообщение")]
        public string SuccessExecutingMessage { get; set; }

        /// <summary>
        /// Column names for the purchase price and the offer row identifier, passed to
        /// ToDataTableEx together with OnlyDefinedRows when the table is built.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - цена закупки"),PropertyDefaultValue("SelfPrice")]
        public string SelfPriceFieldName { get; set; } 

        [Configurable]
        [PropertyDisplayName("Поле - код записи предложения"), PropertyDefaultValue("OfferRowID")]
        public string OfferRowIDFieldName { get; set; }

        [Configurable]
        [PropertyDisplayName("Только сопоставленные"),PropertyDescription("В таблицу экспорта будут перенесены только сопоставленные позиции")]
        public bool OnlyDefinedRows { get; set; } 
        /// <summary>
        /// Initialisation succeeds only when the main insert command is available. The optional
        /// before and after commands are checked later, in Export.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return AppManager.CheckCommandAvailable(ExecutableCommandID, true);
        }
        /// <summary>
        /// Returns true only when the insert succeeded and the post-processing step succeeded, was
        /// not configured or was unavailable. Every earlier failure returns false.
        /// </summary>
        public bool Export(SelfOfferRowList lst)
        {
            // An empty list is rejected with a warning before any confirmation is requested.
            if (lst.Count == 0)
            {
                AppManager.SendMessage("Вначале запустите расчет прайс-листа", GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            if (!ConfirmStart())
            {
                return false;
            }
            //сформируем таблицы для записи
            DataTable dt = lst.ToDataTableEx(SelfPriceFieldName, OfferRowIDFieldName,OnlyDefinedRows);
            // A null table from the conversion stops the export with no message here.
            if (dt == null)
            {
                return false;
            }
            ConfigCommand cmds;
            if (!string.IsNullOrWhiteSpace(ContextProfileID))
            {
                // The same context value is written into every row. For example, with ProfileID
                // set to 42 in the context, each row gets a ProfileID column holding that value.
                if (ExecuteContext.Contains(ContextProfileID))
                {
                    dt.Columns.Add(ContextProfileID, typeof(string));
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr[ContextProfileID] = ExecuteContext[ContextProfileID];
                    }
                    // AcceptChanges resets row states after the stamping loop, so the table is
                    // passed on with every row marked unchanged.
                    dt.AcceptChanges();
                }
                else
                {
                    // A field that is configured but missing from the context is an error: the
                    // table is emptied and disposed and nothing is written.
                    AppManager.SendMessage("В контексте выполнения не задано поле '" + ContextProfileID + "'", GetDisplayName(), MessageLevel.Error);
                    DataUtils.EmptyDataTable(dt);
                    dt.Dispose();
                    return false;
                }
            }
            //вызовем запись конвертированного прайса
            if (BeforeCommandID != 0 && AppManager.CheckCommandAvailable(BeforeCommandID, true))
            {
               // The preliminary command runs with this component's own context before the insert,
               // and its failure aborts the export. An unavailable preliminary command is skipped
               // without a message and the insert still runs.
               if (!AppManager.ExecuteCommand(BeforeCommandID, this._executeContext))
                {
                    return false;
                }
            }
                // The insert command is looked up by ID just before use. Its availability was
                // already checked in InitInstanceProperties.
                cmds = AppManager.ConfigManager.Commands.Find(ExecutableCommandID);

            // On insert failure the table is still emptied and disposed, and the post-processing
            // command does not run.
            if (!AppManager.ExecuteInsertCommand(cmds, dt))
            {
                DataUtils.EmptyDataTable(dt);
                dt.Dispose();
                return false;
            }
            // The table is released before post-processing, because the later steps pass only the
            // context and not the table.
            DataUtils.EmptyDataTable(dt);
            dt.Dispose();
            //отработаем пост
            if (AfterCommandID != 0)
            {
                // Unavailable post-processing is reported as a configuration error, but the export
                // still counts as successful because the insert has already happened. The success
                // message is not shown in that branch.
                if (AppManager.CheckCommandAvailable(AfterCommandID, true))
                {
                    if (AppManager.ExecuteCommand(AfterCommandID, this._executeContext))
                    {
                        ShowSuccessMesssage();
                        return true;
                    }
                    else
                    {
                        return false;                    
                    }
                }
                else
                {
                    AppManager.SendConfigurationError("Перенос данных выполнен успешно, но команда постобработки недоступна");
                    return true;                
                }
            }
            else
            {
                ShowSuccessMesssage();
                return true;
            }

        }
        /// <summary>
        /// Context passed to the preliminary and post-processing commands and scanned by Execute.
        /// Callers fill it through ExecuteContext, which returns this same instance.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        public bool ExecuteResult { get; protected set; }

        /// <summary>
        /// Scans the context values in enumeration order and exports the first one whose type is
        /// exactly SelfOfferRowList, so a subclass would not match. If none is found, ExecuteResult
        /// stays false and nothing is reported.
        /// </summary>
        public virtual void Execute()
        {
            ExecuteResult = false;
            foreach (string key in ExecuteContext.Keys)
            {
                object val = ExecuteContext[key];
                if (val.GetType().Equals(typeof(SelfOfferRowList)))
                {
                    SelfOfferRowList lst = this._executeContext[key] as SelfOfferRowList;                    
                    ExecuteResult = Export(lst);
                    return;
                }
            }
        }
    }
}
