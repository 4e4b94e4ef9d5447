using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    public abstract class DefinerBase : IGingerComponent, IDefineVocabulary
    {
        #region IGingerComponent members

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        public int VocID => ConfigID;

        public void Dispose()
        {
            Release();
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
            if (AppManager != null) AppManager = null;
        }

        protected virtual bool Initialize()
        {
            return false;
        }

        /// <summary>
        /// Определить тип прайс-листа
        /// </summary>
        /// <param name="doc">документ прайс-листа</param>
        /// <returns>идентификатор варианта прайс-листа или ноль если определить не удалось </returns>
        public abstract bool DefineOffer(IOfferDocument doc);

        /// <summary>
        /// Обновление данных строки после симплификации
        /// </summary>
        /// <param name="row">редактируемая строка</param>
        /// <param name="newProductID">новое значение ID в словаре</param>
        /// <returns></returns>
        public abstract bool Update(IOfferRow row, object newProductID);

        /// <summary>
        /// Установка программного менеджера приложения, присвоение конфигурационных свойств.
        /// Возвращаемое значение означает, что конфигурация полностью и корректно указана и 
        /// допускает дальнейшее использование объекта.
        /// </summary>
        /// <param name="value">программный менеджер приложения</param>
        /// <param name="config"></param>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            if (config is ConfigGingerComponent) 
                _config = config as ConfigGingerComponent;
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            
            // выполнить начальную инициализацию
            return this.Initialize();
        }

        #endregion IGingerComponent members

        protected DefinerBase()
        {
        }

        #region dependency injection
        private ConfigGingerComponent _config;
        #endregion dependency injection
    }
}
