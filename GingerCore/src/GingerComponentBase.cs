/*
 * Base for configurable components bound to an app manager. SetAppManager attaches the manager,
 * takes the component's configuration, applies its extended properties to the instance and then
 * runs the subclass's initialization. Members backed by the configuration read what was stored
 * there, so they need a successful binding first. Dispose drops the manager through Release.
 */
using GingerCore.Config;

namespace GingerCore
{
    public abstract class GingerComponentBase : IGingerComponent
    {
        protected ConfigGingerComponent _config;
        public int ConfigID
        {
            get { return _config.ID; }
        }
        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
            Release();
        }

        public virtual string GetDescription()
        {
            return _config.Description;
        }

        public virtual string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public virtual void Release()
        {
            if(AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Returns false after reporting an error when the configuration is not a
        /// ConfigGingerComponent, and in that case the manager stays stored.
        /// </summary>
        public virtual bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            return InitInstanceProperties();
        }

        protected abstract bool InitInstanceProperties();
    }
}
