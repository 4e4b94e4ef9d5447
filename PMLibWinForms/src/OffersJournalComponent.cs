/*
 * Side-panel component that shows a compact view of offers. SetAppManager connects it to the
 * application: it keeps the app manager, applies the component config to its properties and
 * resolves Service from OfferServiceID.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDescription("Сжатый вид прайсов для боковой панели.")]
    public class OffersJournalComponent : OfferDocumentsDetailBrowser, IVisualGingerComponent
    {
        GingerAppManager _appManager;

        ConfigGingerComponent _config;

        #region IVisualTabComponent

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// ConfigID and the display texts read _config, so they need a successful SetAppManager
        /// first.
        /// </summary>
        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get { return _appManager; } }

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
            Invalidate();
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (value == null)
                return false;

            _appManager = value;    // Запоминаем

            // A config of any other type is reported as a configuration error, and setup fails.
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
                // Config values are applied before the service lookup below, which reads
                // OfferServiceID.
                _config.GetExtendedConfigProperties().Apply(this);
            }
            else
            {
                _appManager.SendConfigurationError("Configuration is not for ginger component");
                return false;
            }

            // An unknown ID and a service that does not implement IOfferService both give null and
            // a configuration error.
            Service = _appManager.GetService(OfferServiceID) as IOfferService;
            if (Service == null)
            {
                _appManager.SendConfigurationError("Unable to find IOfferService with ID #" + OfferServiceID);
                return false;
            }

            return true;
        }
        #endregion
    }
}
