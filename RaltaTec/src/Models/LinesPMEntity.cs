using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    /// <summary>
    /// Линии ZenlaTo
    /// </summary>
    [ConfigDisplayName("Линии PM - сущность")]
    public class LinesPMEntity : ParfumPropertyEntityManagerTyped<LinePM>, IParfumServiceEntity
    {
        /// <summary>
        /// Название поля в бд, по которому получается идентификатор пола
        /// </summary>
        [Configurable]
        public string DataBaseGenderIDFieldName
        {
            get;
            set;
        }
        /// <summary>
        /// Название поля в бд, по которому получается год линии
        /// </summary>
        [Configurable]
        public string DataBaseYearFieldName
        {
            get;
            set;
        }
        /// <summary>
        /// Название поля в бд, по которому получается ссылка на примечание
        /// </summary>
        [Configurable]
        public string DataBaseLinkFieldName
        {
            get;
            set;
        }
        /// <summary>
        /// Идентификатор компонента, котоырй отобржается по выбору
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(LinesPMQueryResult))]
        public int LinesPMQueryResultComponentID
        {
            get;
            set;
        }
        
        protected override bool allowRuntimeAppend()
        {
            return AppendMissingCommandID != 0;
        }
    }
}
