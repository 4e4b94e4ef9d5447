/*
 * Wraps OfferRowsSelectionView as a configurable component. SetConfig or SetAppManager store the
 * config's ID and component and apply its extended properties to this object. SetAppManager then
 * resolves the service by OfferServiceConfigID and hands it to the base view's SetService. The
 * display name and description fall back to defaults while no config component is stored, and
 * GetCaption routes the base view's caption through the display name.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    public class OfferRowsSelectionViewGingerComponent : OfferRowsSelectionView, IGingerComponent
    {
        int _configID;

        ConfigGingerComponent _configComponent;

        GingerAppManager _appManager;

        [Configurable(typeof(ConfigService))]
        public int OfferServiceConfigID { get; set; }

        #region IGingerComponent

        public int ConfigID { get { return _configID; } }

        public GingerAppManager AppManager { get { return _appManager; } }

        /// <summary>
        /// Config items of any other type are ignored without an error, leaving earlier values in
        /// place.
        /// </summary>
        public void SetConfig(ConfigItem configItem)
        {
            if (configItem is ConfigGingerComponent)
            {
                _configID = configItem.ID;
                _configComponent = (ConfigGingerComponent)configItem;
                _configComponent.GetExtendedConfigProperties().Apply(this); // применятся реорганизованые свойства через reflection
            }
        }

        /// <summary>
        /// A null manager returns false without clearing a previously stored _appManager.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (value == null)
                return false;

            _appManager = value;    // Запоминаем

            if (config is ConfigGingerComponent)
            {
                _configID = config.ID;
                _configComponent = (ConfigGingerComponent)config;
                _configComponent.GetExtendedConfigProperties().Apply(this);
            }
            else
            {
                _appManager.SendConfigurationError(this, config);
                return false;
            }

            // Получение сервиса
            IGingerService service = _appManager.GetService(OfferServiceConfigID);
            // A missing service returns false. A service that is not an IOfferService reaches
            // SetService as null through "as", and the method still returns true.
            if (service == null)
                return false;

            SetService(service as IOfferService);

            return true;
        }

        /// <summary>
        /// Without a config component, a fixed default caption is returned.
        /// </summary>
        public string GetDisplayName()
        {
            if (_configComponent == null)
                return "Выборка";

            return _configComponent.DisplayName;
        }

        public string GetDescription()
        {
            if (_configComponent == null)
                return string.Empty;

            return _configComponent.Description;
        }

        /// <summary>
        /// The base view is released first, then the manager reference is dropped.
        /// </summary>
        public override void Release()
        {
            base.Release();
            if (_appManager != null)
            {
                _appManager = null;
            }
        }
        #endregion

        protected override string GetCaption()
        {
            return GetDisplayName();
        }
    }
}
