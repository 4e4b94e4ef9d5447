/*
 * Exposes SelfOfferFitTo as a component. SetAppManager stores the manager, requires a
 * ConfigGingerComponent config and applies its extended properties onto this instance. ConfigID,
 * GetDescription and GetDisplayName read _config, so they need a successful SetAppManager first.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    [ConfigDescription("Выбор цены предложения по настройкам пользователя")]
    public class SelfOfferFitToComponent : SelfOfferFitTo, IGingerComponent
    {
        ConfigGingerComponent _config;

        public int ConfigID { get { return _config.ID; } }
        public GingerAppManager AppManager { get; private set; }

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
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// The manager stays assigned even when the config has the wrong type. In that case the
        /// error is sent to it and false is returned.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Copies the configured values onto the inherited SelfOfferFitTo settings.
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
    }
}
