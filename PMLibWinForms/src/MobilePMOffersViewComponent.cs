/*
 * Hosts the mobile offer viewer as a configurable application component. SetAppManager must run
 * before the caption, display name, description or config ID are read, because they all read the
 * stored configuration. It applies the configured settings and resolves the offer and partner
 * services by their configured IDs. It then builds an offer list over those services and fills it
 * for an account built from application variables. Any failure makes it return false. Release only
 * drops the manager reference.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDescription("Просмотр и загрузка предложений из PM")]
    public class MobilePMOffersViewComponent : MobilePMOffersViewControl, IVisualGingerComponent
    {
        private ConfigGingerComponent _config;

        public bool Closeable => true;

        public string Caption { get { return _config.DisplayName; } }

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(OfferServiceDB))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(PartnerService))]
        [PropertyDisplayName("Сервис поставщиков")]
        public int PartnerServiceID { get; set; }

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

        public void Release()
        {
            AppManager = null;
        }

        /// <summary>
        /// Returns false when the manager is null, the config is not a component config, either
        /// service is missing, or filling fails. Only the config and fill failures are reported to
        /// the manager.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Configured values such as the two service IDs are applied here, so this step has to
            // come before the service lookups below.
            _config.GetExtendedConfigProperties().Apply(this);

            var serv = AppManager.GetService(OfferServiceID) as OfferServiceDB;
            if (serv == null)
            {
                return false;
            }

            var partsrv = AppManager.GetService(PartnerServiceID) as PartnerService;
            if (partsrv == null)
            {
                return false;
            }

            this.SetManager(AppManager);

            // A new list is created on each call and given both services before it is filled.
            List = new MobilePMOfferList();
            List.SetServices(partsrv, serv);

            var acc = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);

            string outErr;
            // Fill hands back its error text through outErr, and that text is shown as an error
            // under this component's display name.
            if (!List.Fill(acc, out outErr))
            {
                AppManager.SendMessage(outErr, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            return true;
        }
    }
}
