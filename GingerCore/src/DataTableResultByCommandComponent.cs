/*
 * Runs a configured select command and keeps the returned table. InitInstanceProperties resolves
 * SelectCommandID to a command and reports failure when the ID is unknown. Callers then fill
 * ExecuteContext and call Execute, which passes that context to the manager and sets ExecuteResult
 * to whether a table came back.
 */
using GingerCore.Config;
using System;
using System.Data;

namespace GingerCore
{
    /// <summary>
    /// Компонент для выполнения запроса и получения таблицы данных
    /// </summary>
    [ConfigDescription("Выполняет запрос и возвращает таблицу")]
    public class DataTableResultByCommandComponent : GingerComponentBase, ITableResultExecutableComponent, IGingerExecutableComponent, IGingerComponent, IDisposable, IGingerElement
    {
        /// <summary>
        /// Created once and reused for every Execute, so values stay between calls unless callers
        /// change them.
        /// </summary>
        private GingerContext _execContext = new GingerContext();
        private ConfigCommand _cmd;

        /// <summary>
        /// Выходная таблица
        /// </summary>
        public DataTable ResultTable { get; private set; }

        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }

        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// ID команды получения данных
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда получения")]
        [PropertyDescription("Получение табличных данных")]
        [ConfigCommandMethod(CommandMethod.select)]
        [ConfigCreateNewRequied]
        public int SelectCommandID { get; set; }

        public void Execute()
        {
            // Reset before running, so an exception during the select leaves the flag false.
            ExecuteResult = false;
            ResultTable=AppManager.ExecuteSelectCommand(_cmd, _execContext);
            ExecuteResult = (ResultTable != null);
        }

        protected override bool InitInstanceProperties()
        {
            _cmd = this.AppManager.ConfigManager.Commands.Find(SelectCommandID);
            if (_cmd == null) return false;
            return true;
        }
    }
}
