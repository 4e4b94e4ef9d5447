/*
 * Creates a new document from the current one. It first runs the configured check commands, then
 * produces the output document through a dialog, copies rows selected from the current document
 * into it, and finally may update the current document and either show the new one or run a
 * script. Execute reads Document, so SetDocument must be called before it. ExecuteResult is reset
 * to false at the start of each run and becomes true only when the row import command succeeds; no
 * later step changes it.
 */
using GingerCore.Config;
using System;
using System.Data;

namespace GingerCore
{
    [ConfigDisplayName("Документ создать на основании")]
    [ConfigDescription("Создание документа на основе текущего")]
    public class DocumentFromOtherProduceComponent : GingerComponentBase, IGingerDocumentExecutableComponent 
    {
        /// <summary>
        /// Exposed unchanged through ExecuteContext; Execute builds its own local contexts instead
        /// of using this one.
        /// </summary>
        GingerContext _execContext = new GingerContext();

        /// <summary>
        /// Parses CheckAvailableCommands into command IDs and runs each available one as a scalar
        /// against the current document's context, converting the result with ValueAsInteger and a
        /// fallback of 0. The first non-zero result shows a critical popup titled with that
        /// command's display name and returns false. Commands that are not available are skipped,
        /// so an empty list gives true. Example: results 0, 0, 3 make the popup name the third
        /// command.
        /// </summary>
        private bool checkAvailable()
        {
            var cmdIDs = ConfigIDCollection.ParseSerializeString(CheckAvailableCommands);

            foreach (int cmdID in cmdIDs)
            {
                if (AppManager.CheckCommandAvailable(cmdID, false))
                {
                    if (ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(cmdID, Document.ValuesController.GetContext()), 0) != 0)
                    {
                        AppManager.SendPopupMessage(AppManager.ConfigManager.Commands.Find(cmdID).DisplayName, GetDisplayName(), MessageLevel.critical);

                        return false;
                    }
                }
            }

            return true;
        }

        public bool LockOnRegistered
        {
            get
            {
                return false;
            }
        }

        public IGingerDocument Document { get; private set; }

        public GingerContext ExecuteContext
        {
            get
            {
                return _execContext;
            }
        }

        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Serialized list of command IDs read by ConfigIDCollection.ParseSerializeString in
        /// checkAvailable.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDescription("Все команды должны возвращать 0 для успешной проверки")]
        public string CheckAvailableCommands { get; set; }

        [Configurable(typeof(ConfigDocument))]
        [ConfigImportant]
        public int OutputDocumentTypeID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.selectRow)]
        [ConfigImportant]
        public int GetHeadContextCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [ConfigImportant]
        public int GetRowsContextCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigImportant]
        public int ImportRowCommandID { get; set; }

        /// <summary>
        /// When left at 0, Execute uses the dialog overload that takes no creation command.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [ConfigOptional]
        [PropertyDescription("Скалярная команда добавляющая новый документ и возвращающая его id")]
        public int CreateDocumentCustomCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDescription("Модификация документа - источника на основании созданного документа")]
        public int UpdateCurrentByCreatedCommandID { get; set; }

        /// <summary>
        /// Context key under which the current document's ID is added before
        /// UpdateCurrentByCreatedCommandID runs.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("CurrentDocID")]
        [ConfigOptional]
        [ConfigDisposable("")]
        public string UpdateCurrentDocContextName { get; set; }

        /// <summary>
        /// When left at 0, the created document is shown instead of running a script.
        /// </summary>
        [Configurable(typeof(ConfigScript))]
        [PropertyDisplayName("Скрипт после")]
        [PropertyDescription("Скрипт запускаемый после успешного выполнения")]
        public int ScriptAfterExecuting { get; set; }

        public void Execute()
        {
            // Cleared first so that any early return below leaves the run marked as failed.
            ExecuteResult = false;

            if (!checkAvailable())
            {
                return;
            }

            // The head context comes from a selectRow command on the current document and seeds
            // the new document in the produce dialog.
            GingerContext execContext = AppManager.ExecuteContext(GetHeadContextCommandID, Document.ValuesController.GetContext());

            IGingerDocument outputDocument = null;

            if (CreateDocumentCustomCommandID == 0)
            {
                outputDocument = AppManager.DocumentProduceWithDialog(OutputDocumentTypeID, execContext);
            }
            else
            {
                outputDocument = AppManager.DocumentProduceWithDialog(OutputDocumentTypeID, CreateDocumentCustomCommandID, execContext);
            }

            // A null document ends the run with no message and ExecuteResult still false.
            if (outputDocument == null)
            {
                return;
            }

            // Rows are selected with the current document's context, not the new one's.
            DataTable dt = AppManager.ExecuteSelectCommand(GetRowsContextCommandID, Document.ValuesController.GetContext());

            if (dt == null)
            {
                AppManager.SendMessage("Не удалось получить данные для экспорта", GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }

            // Adds the new document's ID column if the query lacks it, then stamps every row with
            // the created document's ID so the import command links the rows to it.
            if (dt.Columns.IndexOf(outputDocument.Configuration.DocumentIDFieldName) < 0)
            {
                dt.Columns.Add(outputDocument.Configuration.DocumentIDFieldName);
            }

            foreach (DataRow row in dt.Rows)
            {
                row[outputDocument.Configuration.DocumentIDFieldName] = outputDocument.DocumentID;
            }

            // Commits the edits so that every row is handed to the import command in the unchanged
            // state.
            dt.AcceptChanges();

            ExecuteResult = this.AppManager.ExecuteCommand(ImportRowCommandID, dt);

            if (ExecuteResult)
            {
                outputDocument.Reload();

                // Builds the created document's context plus the current document's ID. A failed
                // update only raises a warning and does not change ExecuteResult.
                if (AppManager.CheckCommandAvailable(UpdateCurrentByCreatedCommandID, false))
                {
                    GingerContext context = outputDocument.ValuesController.GetContext();
                    context.Add(UpdateCurrentDocContextName, Document.DocumentID);

                    if (AppManager.ExecuteCommand(UpdateCurrentByCreatedCommandID, context))
                    {
                        Document.Reload();
                    }
                    else
                    {
                        AppManager.SendPopupMessage("Не удалось применить изменения к текущему документу", GetDisplayName(), MessageLevel.warning);
                    }
                }

                if (ScriptAfterExecuting == 0)
                {

                    AppManager.ShowDocument(outputDocument);
                }
                else
                {
                    // The script receives both IDs as strings under DocID and OutDocID.
                    GingerContext context = new GingerContext();
                    context.Add("DocID", Document.DocumentID.ToString());
                    context.Add("OutDocID", outputDocument.DocumentID.ToString());

                    AppManager.ExecuteScript(ScriptAfterExecuting, context);
                }

            }
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }

        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
