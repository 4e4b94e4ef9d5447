/*
 * An offer-rows view bound to a document and configured as a component. SetAppManager stores the
 * config, applies its extended properties and then restores saved user properties, and Release
 * saves those properties again. SetDocument accepts only offer documents. When
 * EnableContextSending is on, RowEntering passes the entered row to the document's service as the
 * context row.
 */
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDescription("Просмотр записей прайс-листа и составление заказа")]
    public class OfferRowsViewChildComponent : OfferRowsViewControl, IGingerDocumentVisualComponent
    {
        ConfigGingerComponent _config;

        /// <summary>
        /// Needs OfferDocument to be set through SetDocument, since its service is used here.
        /// </summary>
        protected override void RowEntering(int rowIndex)
        {
            if (EnableContextSending)
                OfferDocument.Service.SetOfferRowInContext(GetOfferRow(rowIndex), true);
        }

        #region IGingerComponent

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        IGingerDocument IGingerDocumentComponent.Document
        {
            get { return OfferDocument; }
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// User properties are saved before AppManager is cleared; afterwards a repeated call does
        /// nothing.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
            {
                AppManager.Settings.SaveGingerComponentUserProperties(this);
                AppManager = null;
            }
        }

        public bool SetAppManager(GingerCore.GingerAppManager value, ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null)
                return false;

            if (config is ConfigGingerComponent)
                _config = (ConfigGingerComponent)config;
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            // Restoring after Apply means saved user values are applied last.
            AppManager.Settings.RestoreGingerComponentUserProperties(this);

            return true;
        }
        #endregion

        #region IGingerDocumentComponent

        /// <summary>
        /// Documents of other types are ignored, and the previous OfferDocument stays in place.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            if (value is IOfferDocument)
                OfferDocument = (IOfferDocument)value;
        }
        #endregion
    }
}
