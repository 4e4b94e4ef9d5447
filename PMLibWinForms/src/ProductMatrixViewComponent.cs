/*
 * Grid component that shows, for each product in a configured data table, the ordered quantity and
 * the best offer prices from an offer service. The host calls SetAppManager. It stores the
 * configuration, applies designer settings, looks up the offer service and restores user settings,
 * then passes the service to the inherited SetService, which builds the table. The overrides at
 * the top give the base control its settings key, manager and caption. After setup the component
 * warns once if any offer row with a positive order quantity is not yet matched to a product.
 */
using System.Windows.Forms;

using GingerCore.Config;
using GingerWinForms;
using GingerCore;
using RaltaTec;


namespace PMLibWinForms
{
    [ConfigDescription("Выводит три лучшие цены по номенклатуре")]
    public class ProductMatrixViewComponent : ProductMatrixViewControl, IVisualGingerComponent
    {
        private ConfigGingerComponent _config;


        /// <summary>
        /// Gives SetTable the key under which grid column layout is restored. It reads _config, so
        /// it is valid only after SetAppManager has accepted a ConfigGingerComponent.
        /// </summary>
        protected override int GetOwnerConfigID()
        {
            return this.ConfigID;
        }


        protected override GingerAppManager GetAppManager()
        {
            return this.AppManager;
        }  
        

        protected override string GetCaption()
        {
            return GetDisplayName();
        }


        public int ConfigID
        {
            get { return _config.ID; }
        }


        public GingerAppManager AppManager
        {
            get;
            private set;
        }


        public string GetDescription()
        {
            return _config.Description;
        }


        public string GetDisplayName()
        {
            return _config.DisplayName;
        }
       

        [Configurable(typeof(ConfigService))]
        public int OfferServiceID
        {
            get;
            set;
        }


        #region IGingerComponent


        /// <summary>
        /// Returns false at the first failed step: no manager, wrong configuration type, no offer
        /// service, or a failed table build. Designer settings are applied before OfferServiceID is
        /// read. User settings are restored before SetService because SetTable reads ActiveOnly
        /// when it asks the service for the matrix.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // Проуинициализируем свои внутренние поля
            this.AppManager = value;

            if (this.AppManager == null)
            {
                return false;
            }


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


            // Попробуем получить доступ к сервису расчетов
            IOfferService offers = this.AppManager.GetService(OfferServiceID) as IOfferService;

            if (offers == null)
            {
                return false;
            }


            // Восстановим пользовательские настройки компонента
            // они вроде как не должны зависить от настроек конфигурации
            AppManager.Settings.RestoreGingerComponentUserProperties(this);


            // Интегрируем сервис расчетов в компонент выбора
            if (!SetService(offers))
            {
                return false;
            }


            // Becomes true at the first row with OrderQuantaty above zero and Defined false. The
            // inner break leaves the row loop and the check after it leaves the document loop.
            bool b = false;

            // Если есть неотмеченные позиции в заказах - выводим уведомление
            foreach (IOfferDocument document in offers.OfferDocuments)
            {
                foreach (IOfferRow row in document.Rows)
                {
                    if (row.OrderQuantaty > 0 && !row.Defined)
                    {
                        b = true;
                        break;
                    }
                }

                if (b)
                {
                    break;
                }
            }


            // The warning does not fail initialization; the method still returns true.
            if (b)
            {
                AppManager.SendMessage("Обнаружены заказы не сопоставленные с номенклатурой. Проверка заказов будет некорректной. Рекомендуется запустить сопоставление в режиме заказа.",
                                        GetDisplayName(),
                                        MessageLevel.Warning,
                                        false, false);

            }          
            

            // Инициализация завершена, можно работать
            return true;          
        }
        public bool AllowCloseNow()
        {
            return true;
        }


        /// <summary>
        /// Only repaints the grid; the table built by SetService is not recalculated.
        /// </summary>
        public void RefreshView()
        {
            this.Grid.Invalidate();
        }


        #endregion       
    }
}
