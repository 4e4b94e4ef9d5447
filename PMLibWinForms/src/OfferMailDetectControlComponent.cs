/*
 * Connects a mail-offer detection control to a GingerAppManager and its component configuration.
 * SetAppManager stores the manager and configuration, applies the configuration's extended
 * properties to this object, then resolves an IOfferService by ID and hands it, with an optional
 * mail account, to SetService. The ID and text members read the stored configuration.
 */
using System.Windows.Forms;

using GingerCore;
using Config = GingerCore.Config;
using GingerCore.Config;

using RaltaTec;
using GingerCore.Mail;

namespace PMLibWinForms
{
    public class OfferMailDetectControlComponent : OfferMailDetectControl, IVisualGingerComponent
    {
        /// <summary>
        /// Stays null until SetAppManager accepts a ConfigGingerComponent, so ConfigID,
        /// GetDescription and GetDisplayName need that call first.
        /// </summary>
        private ConfigGingerComponent _config = null;
        private GingerAppManager _appManager = null;

        [Config.Configurable(typeof(ConfigService))]
        public int OfferServiceConfigID { get; set; }

        [Config.Configurable()]
        public int SelectedMailAccountID { get; set; }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager
        {
            get { return _appManager; }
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
            if (value == null)
                return false;

            // The manager is kept even if the configuration is rejected below, so a false result
            // can still leave AppManager set.
            _appManager = value;

            if (config is ConfigGingerComponent)
                _config = (ConfigGingerComponent)config;
            else
            {
                _appManager.SendConfigurationError(config.DisplayName + " is not a component configuration");
                return false;
            }

            // Runs before the two configurable IDs are read below, so those reads see the applied
            // settings.
            _config.GetExtendedConfigProperties().Apply(this);

            IOfferService service = _appManager.GetService(OfferServiceConfigID) as IOfferService;

            if (service == null)
                return false;

            // Zero means no account was chosen, and an ID not found also falls back to the service
            // alone.
            if (SelectedMailAccountID!=0)
            {
                MailAccount account = service.MailService.AccountManager.Find(SelectedMailAccountID);
                
                if(account==null)
                {
                    SetService(service);
                }
                else
                {
                    SetService(service, account);
                }
            }
            else
                SetService(service);

            return true;
        }
    }
}
