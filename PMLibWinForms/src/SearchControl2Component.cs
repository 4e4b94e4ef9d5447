/*
 * Search component that connects the inherited search control to an offer service chosen by
 * configuration. SetAppManager stores the manager and configuration, applies designer settings and
 * resolves the service. It then sets up the result grid, has the service check its documents,
 * installs a query producer built on the service and restores user settings. A wrong configuration
 * or a missing service is reported to the manager and returns false.
 */
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using GingerCore.Config;
using GingerWinForms;


namespace PMLibWinForms
{
    [ConfigDescription("Поиск по словам и синонимам в поле NativeName")]
    public class SearchControl2Component :  SearchControl2, IVisualGingerComponent
    {
        // Common Component related property



        private ConfigGingerComponent _config;
        private IOfferService _service;


        public int ConfigID
        {
            get { return _config.ID; }
        }


        public GingerAppManager AppManager
        {
            get;
            private set;
        }


        // Component Service Dependencies 
        [Configurable(typeof(ConfigService))]
        public int OfferServiceID
        {
            get;
            set;
        }


        /// <summary>
        /// While false, the default here, the result grid gets PriceColumnIsFirst set to true.
        /// </summary>
        [Configurable]
        [ConfigDefaultValue(false)]
        public bool AllowChangeChangeColumnPosition
        {
            get;
            set;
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


        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // A null manager returns false before anything is stored.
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
            _service = this.AppManager.GetService(this.OfferServiceID) as IOfferService;

            if (_service == null)
            {
                AppManager.SendMessage("Offer service not supplied",
                                    this.GetDisplayName(),
                                    MessageLevel.Error,
                                    false, false);
                return false;
            }



            // The configuration ID becomes the result grid's SettingID, and PriceColumnIsFirst is
            // the inverse of AllowChangeChangeColumnPosition.
            offerSearchResultGridControl1.SettingID = _config.ID;
            offerSearchResultGridControl1.PriceColumnIsFirst = !AllowChangeChangeColumnPosition;


            // Runs before the query producer is built and receives two strings from the resources.
            _service.CheckAllDocumentsActual(Properties.Resources.strCheckAndUpdate, Properties.Resources.strProgressStatus);

            // Построим проводник по поиску
            OfferQueryProducer producer = new OfferQueryProducer(this._service);
            SetQueryProducer(producer);


            // Восстановим пользовательские настройки компонента
            // они вроде как не должны зависить от настроек конфигурации
            AppManager.Settings.RestoreGingerComponentUserProperties(this);


            // Reached only after every earlier step succeeded.
            lblSettings.Visible = true;

            return true;
        }


        /// <summary>
        /// Opens the manager's editor for this component's user properties; needs AppManager, which
        /// SetAppManager sets.
        /// </summary>
        protected override void EditProperties()
        {
            AppManager.EditUserProperties(this);
        }



    }


}
