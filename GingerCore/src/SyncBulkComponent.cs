/*
 * Runs a bulk data sync as a fixed sequence of configured commands. It optionally clears a buffer
 * table, loads source rows with a select command, passes them under TargetTableName to an insert
 * command, optionally runs a sync command, then reloads the listed data table controllers.
 * Progress is shown through the app manager's wait messages. Every command gets a fresh context
 * from GetCommandsContext, which subclasses can override.
 */
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    [ConfigDescription("Синхронизация данных через пакетную загрузку и команды")]
    public class SyncBulkComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// The base commands run with an empty context.
        /// </summary>
        protected virtual GingerContext GetCommandsContext()
        {
            return new GingerContext();
        }

        [Configurable(typeof(ConfigCommand)), ConfigOptional, PropertyDisplayName("Очистить буфер"), PropertyDescription("Команда очистки временной таблицы для синхронизации данных")]
        public int ClearTargetCommandID { get; set; }
        [Configurable(typeof(ConfigCommand)), ConfigImportant, PropertyDisplayName("Получть данные"), PropertyDescription("Команда получения данных")]
        public int LoadSourceCommandID { get; set; }
        [Configurable, ConfigImportant]
        public string TargetTableName { get; set; }
        [Configurable(typeof(ConfigCommand)), ConfigImportant, PropertyDisplayName("Записать данные"), PropertyDescription("Команда записи данных")]
        public int TargetPostCommandID { get; set; }
        [Configurable(typeof(ConfigCommand)), ConfigOptional, PropertyDisplayName("Синхронизировать данные"), PropertyDescription("Команда синхронизации данных")]
        public int SyncCommandID { get; set; }
        [Configurable(typeof(ConfigDataTableController)), ConfigOptional]
        public string ReloadControllers { get; set; }

        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }
        public bool ExecuteResult { get; private set; }
        /// <summary>
        /// ExecuteResult is true only when every step succeeded; each early return ends the wait
        /// display first and leaves the result false.
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            AppManager.WaitBegin("Выполнение");
            // Optional steps are skipped when their command ID is 0 or less.
            if (ClearTargetCommandID > 0)
            {
                AppManager.WaitUpdate("Очистка временной таблицы");
                if (!AppManager.ExecuteCommand(ClearTargetCommandID, GetCommandsContext()))
                {
                    AppManager.WaitEnd();
                    return;
                }
            }
            AppManager.WaitUpdate("Загрузка новых данных");
            DataTable dt = AppManager.ExecuteSelectCommand(LoadSourceCommandID, GetCommandsContext());
            if (dt == null)
            {
                AppManager.WaitEnd();
                return;
            }
            // The loaded table is renamed before the insert command receives it.
            dt.TableName = TargetTableName;
            AppManager.WaitUpdate("Запись новых данных во временную таблицу");
            if (!AppManager.ExecuteInsertCommand(TargetPostCommandID, dt))
            {
                AppManager.WaitEnd();
                return;
            }
            if(SyncCommandID > 0)
            {
                AppManager.WaitUpdate("Обработка новых данных");
                if (!AppManager.ExecuteCommand(SyncCommandID, GetCommandsContext()))
                {
                    AppManager.WaitEnd();
                    return;
                }
            }
            // ReloadControllers holds the serialized list of controller config IDs; the wait text
            // changes only when the list has at least one ID.
            int[] reloadControllers = ConfigIDCollection.ParseSerializeString(ReloadControllers);
            if (reloadControllers.Length > 0) AppManager.WaitUpdate("Обновление локальных данных");
            for (int i = 0; i < reloadControllers.Length; i++)
            {
                AppManager.ReloadDataTableController(reloadControllers[i], false);
            }
            AppManager.WaitEnd();
            ExecuteResult = true;
            AppManager.SendMessage(GetDisplayName() + " completed", GetDisplayName(), MessageLevel.info, false, false);
        }

        /// <summary>
        /// There is nothing extra to set up, so binding succeeds whenever the configuration is
        /// valid.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
