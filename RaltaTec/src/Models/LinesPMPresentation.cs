using System;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    /// <summary>
    /// Для отображения
    /// </summary>
    [ConfigDisplayName("Линии PM - представление запроса")]
    [ConfigDescription("Представление изменяемой коллекции линий выбранного бренда")]
    public class LinesPMPresentation : DataPresentationDataList
    {
        /// <summary>
        /// Парфюмерный сервис, сидевший у нас на линии
        /// </summary>
        private ParfumService _parfumService = null;

        /// <summary>
        /// Код сервиса Парфюмерии. Нужен в случае отображения списка строк
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(ParfumService))]
        public int ParfumServiceID
        {
            get;
            set;
        }

        public ParfumService ServiceParfume
        {
            get { return _parfumService; }
        }
        protected override bool GetContextRequied()
        {
            return true;
        }
        /// <summary>
        /// Устанавливаем контекст, если тот содержит значения бренда
        /// </summary>
        /// <param name="context"></param>
        protected override void SetContext(IGingerValuesContext context)
        {
            if (_listController == null)
                return;
            int idBrandPM;
            if (context.Contains(ServiceParfume.PMBrandIDField))
            {
                idBrandPM = ValueUtils.ValueAsInteger(context[ServiceParfume.PMBrandIDField], 0);
                ((LinesPMQueryCollection) _listController).BrandPMID = idBrandPM;
                return;
            }
            if (context.Contains(ServiceParfume.EntityBrand.DataBaseFieldName) &&
                ServiceParfume.TryGetZenlaToIDByLocalID(context[ServiceParfume.EntityBrand.DataBaseFieldName], out idBrandPM))
            {
                ((LinesPMQueryCollection) _listController).BrandPMID = idBrandPM;
                return;
            }
        }

        public void Requery(GingerCore.IGingerValuesContext context)
        {
            Filter.Clear(true); // На всякий случай - чистим фильтр, так как значения в нем больше не отвечают соответствию данным
            SetContext(context);
        }
        /// <summary>
        /// Инициализация. Устанавливаем менеджера и конфигурацию, далее до коллекции линий
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public override bool SetAppManager(GingerCore.GingerAppManager value, GingerCore.Config.ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigDataPresentation;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);

            _parfumService = AppManager.GetService(ParfumServiceID) as ParfumService;
            if (_parfumService == null)
                return false;
            // Инициализируем контроллер данных. В данном случае - коллекция записей LinePM
            InitController(_parfumService.CreateLinePMCollection(0));
            if (_listController == null)
                return false;

            // Тут появляются поля данных
            ResetDataFields();
            // Тут инициализруется фильтрация
            InitFilter();
            return true;
        }
        /// <summary>
        /// Вернуть Запись LinePM по индексу
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public LinePM GetLinePM(int index)
        {
            if (index < 0 || index >= Count)
                return null;
            return this[index] as LinePM;
        }
    }
}
