/*
 * Runs one configured command using values taken from an open document, then runs a list of
 * follow-up components, and finally refreshes the document, closes it, or leaves it alone. The
 * expected order is SetAppManager, then SetDocument, then Execute. SetAppManager applies the
 * config's extended properties and checks that the command exists. Execute can first refresh the
 * document and ask for confirmation. It then merges the document's values into ExecuteContext and
 * runs the command by ID inside a wait indicator. Next it runs each follow-up component against
 * the document's context. The flags decide what happens to the document afterwards.
 */
using System;
using System.Linq;
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDescription("Невизуальный компонент - выполняет заданную команду за указанное время  с параметрами из документа")]
    public class CommandOnDocumentExecComponent : IGingerDocumentExecutableComponent
    {
        ConfigGingerComponent _config;

        #region Data properties

        public IGingerDocument Document { get; private set; }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Resolved in SetAppManager only to confirm that the command exists. Execute runs the
        /// command by ConfigCommandID and does not use this object.
        /// </summary>
        protected ConfigCommand Command { get; private set; }

        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда")]
        public int ConfigCommandID { get; set; }

        /// <summary>
        /// When set, Execute calls RefreshDocument before anything else and stops if that call
        /// returns false.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Сохранить перед выполнением")]
        public bool SaveDocumentBefore;

        [Configurable]
        [PropertyDisplayName("Закрыть после выполнения")]
        [PropertyDescription("Если ДА - документ будет закрыт иначе обновлен")]
        public bool CloseDocumentAfter;

        /// <summary>
        /// NoActionsAfter is checked before CloseDocumentAfter. When both are true, the document is
        /// neither closed nor refreshed.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Ничего после выполнения.")]
        [PropertyDescription("Никаких действий после выполнения команды. Иначе обновить документ или закрыть после выполнения.")]
        public bool NoActionsAfter { get; set; }

        /// <summary>
        /// The confirmation is asked only when this text is not null, empty or whitespace. If the
        /// user declines, Execute returns with ExecuteResult false.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Запрос на выполнение")]
        [PropertyDescription("Если не пустое то перед выолнением будет задан этот вопрос для подтверждения")]
        public string ConfirmMessage { get; set; }

        [Configurable]
        [PropertyDisplayName("Уровень подтверждения")]
        [PropertyDefaultValue(MessageLevel.info)]
        [PropertyDescription("Если задан запрос на потверждения то по умолчанию вопросительный")]
        public MessageLevel ConfirmMessageLevel { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        /// <summary>
        /// Holds a serialized list of component IDs. Execute parses it with
        /// ConfigIDCollection.ParseSerializeString and runs the components in the parsed order
        /// after the main command succeeds.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IGingerExecutableComponent))]
        public string ExecuteAfterComponents { get; set; }

        GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }

        public bool ExecuteResult
        {
            get;
            private set;
        }

        #endregion Data properties

        public void Dispose()
        {
            this.Release();
        }

        public void Execute()
        {
            // Cleared first so that every early return below leaves ExecuteResult false.
            ExecuteResult = false;
            // Without a document there are no values to run the command with. This is reported as
            // critical rather than thrown.
            if (Document == null)
            {
                AppManager.SendMessage("Документ отсутствует", GetDisplayName(), MessageLevel.critical);
                return;
            }

            if (SaveDocumentBefore)
                if (!AppManager.RefreshDocument(Document))
                    return;

            if (!String.IsNullOrWhiteSpace(ConfirmMessage))
                if (!AppManager.Confirm(ConfirmMessage, ConfirmMessageLevel))
                    return;

            AppManager.WaitBegin("Выполнение " + GetDisplayName() + "...");
            // The command receives ExecuteContext, so the document's values must be merged into it
            // before ExecuteCommand is called.
            ExecuteContext.Join(Document.ValuesController.GetContext(), true);
            // WaitEnd is called on both branches so the wait indicator closes whatever the
            // outcome. A failed command returns before any follow-up component runs.
            if (!AppManager.ExecuteCommand(ConfigCommandID, ExecuteContext))
            {
                AppManager.WaitEnd();
                return;
            }
            else
                AppManager.WaitEnd();

            // Follow-up components get the document's context, not ExecuteContext. A failing
            // component only produces a warning popup; the loop continues and ExecuteResult is not
            // affected.
            foreach (int compId in ConfigIDCollection.ParseSerializeString(ExecuteAfterComponents))
            {
                if (!AppManager.ExecuteComponentOnContect(compId, Document.ValuesController.GetContext()))
                {
                    AppManager.SendPopupMessage("Ошибка выполнения дополнительного компонента", GetDisplayName(), MessageLevel.warning);
                }
            }

            // Becomes true once the main command has succeeded, even if some follow-up components
            // failed.
            ExecuteResult = true;

            if (NoActionsAfter)
                return;

            if (CloseDocumentAfter)
            {
                AppManager.CloseDocument(Document);
                return;
            }

            // The default post-action when neither flag is set. Its return value is not checked
            // here.
            AppManager.RefreshDocument(Document);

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
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;

            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            //Set config properties                
            _config.GetExtendedConfigProperties().Apply(this);
            // Checks at setup that ConfigCommandID points to an existing command, so that a
            // missing one is reported before Execute is ever called.
            Command = AppManager.ConfigManager.Commands.Find(ConfigCommandID);
            if (Command == null)
            {
                AppManager.SendMessage("Команда не задана или отсутствует", this.GetDisplayName(), MessageLevel.critical);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must be called before Execute. A null value is accepted here and is caught by the check
        /// at the start of Execute.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }
    }
}
