/*
 * Extends the command-driven table with settings for word-based indexing: IndexFieldNames lists
 * fields separated by ';', and SemanticEngineServiceID selects a service restricted to
 * IStringSplitter. Setup adds no steps to the base class.
 */
using System.Data;
using GingerCore.Config;

namespace GingerCore.Data
{
    [ConfigDisplayName("Таблица БД с индексом")]
    [ConfigDescription("Управление DataTable через команды конфигурации и по словам ключей")]
    public class TableControllerCommandsWithIndexLexems : TableControllerCommands
    {
        [Configurable]
        [PropertyDisplayName("Индексные поля")]
        [PropertyDescription("Название поля(ей) разделенных ';'")]
        public string IndexFieldNames { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IStringSplitter))]
        [PropertyDisplayName("Сервис семантики")]
        [PropertyDescription("Должен обеспечивать разбивку по словам (лексемам) значений в индексируемых полях.")]
        public int SemanticEngineServiceID { get; set; }

        protected override bool SetApplicationManager(GingerAppManager value)
        {
            // Only the base result is returned.
            bool result = base.SetApplicationManager(value);

            return
                result;
        }

    }
}
