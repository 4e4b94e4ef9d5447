#region using
using GingerCore.Config;
using System.Data;

#endregion using

namespace GingerCore
{
    /// <summary>
    /// Команда исполнения по записям из заданной команды.
    /// для каждой записи будет создан новый контекст - расшиернный контекст документа
    /// </summary>
    public class CommandOnDocumentRowsExecComponent: GingerComponentBase, IGingerDocumentExecutableComponent
    {
        /// <summary> Документ создавший команду </summary> 
        public IGingerDocument Document { get; private set; }

        /// <summary> Команда возвращающая записи для выполнения </summary> 
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDescription("Команда получения записей по которым будет выпоолняться команада исполнения. Контекст параметров - документ ")]
        public int GetDocumentRowsCommandID { get; set; }

        /// <summary> Команда исполнения по отдельной записи </summary> 
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDescription("Команда исполнения по каждой записи")]
        public int ExecuteCommandID { get; set; }

        /// <summary> Сохранять документ перед выполнением команды </summary> 
        [Configurable]
        public bool SaveDocumentBefore = false;

        /// <summary> Закрыть документ или обновить после выполнения </summary> 
        [Configurable]
        public bool CloseDocumentAfter = false;

        /// <summary> Блокировать на время операции документы созданные в результате исполнения затронутых сущностей </summary> 
        [Configurable, PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        /// <summary>
        /// Расширенный контекст исполнения
        /// </summary>
        public GingerContext ExecuteContext { get { return _execContext; } }
        #region Реализация IGingerDocumentExecutableComponent

        /// <summary> Результат исполнения </summary> 
        public bool ExecuteResult { get; private set; }

        private GingerContext _execContext = new GingerContext();

        public void Execute()
        {
            ExecuteResult = false; 
            if (Document == null)
            {
                AppManager.SendMessage("Документ отсутствует", GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }
            if (SaveDocumentBefore)
                if (!AppManager.RefreshDocument(Document))
                    return;
            
            /// Получаем записи для исполнения
            System.Data.DataTable rows = AppManager.ExecuteSelectCommand(GetDocumentRowsCommandID, Document.ValuesController.GetContext());
            if (rows == null)
                return;

            AppManager.WaitBegin(GetDisplayName());
            bool executed = AppManager.ExecuteCommand(ExecuteCommandID, rows);
            AppManager.WaitEnd();
            if (!executed)
                return;
            ExecuteResult = true; 
            if (CloseDocumentAfter)
                AppManager.CloseDocument(Document);
            else
                AppManager.RefreshDocument(Document);
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;

        }

        #endregion

        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ConfigManager.Commands.Exists(GetDocumentRowsCommandID))
            {
                AppManager.SendConfigurationError("Не задана команда получения записей");
                return false;
            }
            if (!AppManager.ConfigManager.Commands.Exists(ExecuteCommandID))
            {
                AppManager.SendConfigurationError("Не задана исполняемая команада");
                return false;
            }

            return true;
        }
    }
}
