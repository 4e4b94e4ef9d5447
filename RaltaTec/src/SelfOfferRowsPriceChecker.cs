/*
 * Common base for price checkers that mark rows of a SelfOfferRowList as suspicious. SetAppManager
 * wires the component to its configuration and calls the subclass Init hook. Subclasses then
 * implement CheckRow for one row and CheckList for a whole list, sharing _checkedRows to skip rows
 * already handled.
 */
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Базовый класс для проверки позиций предложения.
    /// </summary>
    public abstract class SelfOfferRowsPriceChecker : IGingerComponent
    {
        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Returns false when the manager is null, or when config is not a ConfigGingerComponent,
        /// which is reported as a configuration error. Otherwise configured property values are
        /// applied to this object before Init runs, so Init sees them. ConfigID, GetDescription and
        /// GetDisplayName read _config and need this call to have succeeded first.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {            
            AppManager = value;
            if (AppManager == null)
                return false;

            _config = config as ConfigGingerComponent;            
            if (_config == null)
            {                     
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);
            return Init();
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

        protected virtual bool Init()
        {
            return true;
        }

        /// <summary>
        /// Shared by both check methods and never cleared here, so a row handled once is skipped
        /// for the lifetime of the checker instance.
        /// </summary>
        protected HashSet<SelfOfferRow> _checkedRows = new HashSet<SelfOfferRow>();

        public abstract bool CheckRow(SelfOfferRow row);

        public abstract void CheckList(SelfOfferRowList list, SelfOfferSuspiciouseDict dict);

        private ConfigGingerComponent _config;

        public void Dispose()
        {
            Release();
        }
    }
}
