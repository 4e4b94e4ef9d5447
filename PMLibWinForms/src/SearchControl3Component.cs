/*
 * Search component that only supplies an offer service to the inherited search control.
 * SetAppManager rejects a null manager and keeps the configuration only if it is a
 * ConfigGingerComponent. It then applies designer settings and assigns the service found by
 * OfferServiceID to the base Service property, reporting an error when none is found.
 */
using System.Windows.Forms;
using RaltaTec;
using GingerCore.Config;
using GingerWinForms;
using GingerCore;


namespace PMLibWinForms
{
    [ConfigDescription("Поиск совпадений во всех индексируемых полях")]
    public class SearchControl3Component : SearchControl3, IVisualGingerComponent
    {
        private ConfigGingerComponent _config;


        [Configurable(typeof(ConfigService))]
        public int OfferServiceID
        {
            get;
            set;
        }


        /// <summary>
        /// Reads _config, so it is valid only after SetAppManager accepted the configuration.
        /// </summary>
        public int ConfigID
        {
            get { return _config.ID; }
        }


        public GingerAppManager AppManager
        {
            get;
            private set;
        }


        public bool AllowCloseNow()
        {
            return true;
        }


        public string GetDescription()
        {
            return _config.Description;
        }


        public string GetDisplayName()
        {
            return _config.DisplayName;
        }


       



        public void RefreshView()
        {
           
        }


        /// <summary>
        /// Returns true only when every step succeeds; after a failed lookup the base Service
        /// property is left null.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (value == null)
            {
                return false;
            }

            AppManager = value;


            // Проверяем на то, что пришло нужная нам конфигурация
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }


            // Подтягиваем COMPONENT-настройки из дизайнера
            _config.GetExtendedConfigProperties().Apply(this);


            // Попробуем получить доступ к сервису котировок
            this.Service = this.AppManager.GetService(this.OfferServiceID) as IOfferService;

            // The lookup uses OfferServiceID as it stands after the designer settings were
            // applied.
            if (Service == null)
            {
                AppManager.SendMessage("Offer service not supplied",
                                    this.GetDisplayName(),
                                    MessageLevel.Error,
                                    false, false);
                return false;
            }
            


            return true;
        }
    }


}
