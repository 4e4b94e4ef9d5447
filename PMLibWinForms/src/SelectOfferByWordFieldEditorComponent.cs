/*
 * Lets the user pick an offer by matching words of a name taken from the editing context, and
 * returns the chosen offer's row ID as the edited value. SetAppManager must run first: it binds
 * the configuration, copies the configured properties onto this object, resolves the offer service
 * and restores saved column widths. SetInitialValue then fills the search text from a context
 * field. Selecting stores the row ID, saves the column widths and raises Apply. Cancelling or
 * skipping clears the value, and only cancelling raises Cancel; GetOutputValue returns whatever
 * was last stored.
 */
using System;
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDisplayName("Редактор поля с подбором предложений")]
    [ConfigDescription("Комопнент редактирования поля с кодом предложения путем подбора по словам" +
        " значения другого поля в источнике")]
    public class SelectOfferByWordFieldEditorComponent : SelectOfferByWordControl, IDataFieldEditorComponent
    {
        private ConfigGingerComponent _config;
        /// <summary>
        /// Row ID of the last selected offer, or null after cancel or skip; GetOutputValue returns
        /// it unchanged.
        /// </summary>
        private object _selectedValue;

        public DataField Field { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле с названием")]
        [PropertyDescription("Имя поля с внешним названием")]
        public string NativeNameContextFieldName { get; set; }

        /// <summary>
        /// Throws if read before SetAppManager has stored a ConfigGingerComponent, because _config
        /// is still null.
        /// </summary>
        public int ConfigID => _config.ID;
        public GingerAppManager AppManager { get; private set; }

        public event EventHandler Apply;
        public event EventHandler Cancel;

        protected override void RaiseSelectEvent()
        {
            var selectedRow = GetSelectedOffer();
            // With no offer selected, nothing is stored and Apply is not raised, so the previous
            // output value stays.
            if (selectedRow == null)
                return;

            _selectedValue = selectedRow.GetRowID();
            // Widths are saved under this config ID and key, the same pair SetAppManager reads
            // them back from.
            AppManager.Settings.SaveIntegerArray(ConfigID, "SelectorColumnsWidth", GetColumnsWidth());
            // Apply is raised only after the value is stored, so handlers that call GetOutputValue
            // see the new row ID.
            Apply?.Invoke(this, new EventArgs());
        }

        protected override void RaiseCancelEvent()
        {
            _selectedValue = null;
            Cancel?.Invoke(this, new EventArgs());
        }

        protected override void RaiseSkippedEvent()
        {
            // Skipping clears the value like cancelling does, but raises no event.
            _selectedValue = null;
        }

        #region IGingerComponent
        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }
        #endregion IGingerComponent

        #region IDataFieldEditorComponent
        public object GetOutputValue()
        {
            return _selectedValue;
        }
        #endregion IDataFieldEditorComponent

        #region IReleasable
        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }
        #endregion IReleasable

        #region IVisualInitializable
        /// <summary>
        /// Returns false at the first failing step, reporting each failure except a null manager.
        /// Configured properties must be applied before OfferServiceID and
        /// NativeNameContextFieldName are read, because they are empty until then.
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

            Service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (Service == null)
            {
                AppManager.SendConfigurationError("Не удалось получить сервис предложений");
                return false;
            }

            if (string.IsNullOrWhiteSpace(NativeNameContextFieldName))
            {
                AppManager.SendConfigurationError("Не задано поле с названием товара в источнике");
                return false;
            }

            // Restores the widths saved by RaiseSelectEvent, passing 100 as the default argument
            // to the read.
            SetColumnsWidth(AppManager.Settings.ReadIntegerArray(ConfigID, "SelectorColumnsWidth", 100));

            return true;
        }
        #endregion IVisualInitializable

        #region IDataFieldEditorComponent
        /// <summary>
        /// The incoming value is ignored; the search text comes from the context alone. With no
        /// context, or a context without the configured field, an error is reported and the search
        /// starts empty.
        /// </summary>
        public void SetInitialValue(object value, IGingerValuesContext context = null)
        {
            if (context == null)
            {
                AppManager.SendConfigurationError("Для поиска требуется название товара в контексте", this);
                SetSearchName(string.Empty);
                return;
            }
            if (context.Contains(NativeNameContextFieldName))
            {
                SetSearchName(context[NativeNameContextFieldName].ValueToString());
                return;
            }

            AppManager.SendConfigurationError("Контекст не содержит поля " + NativeNameContextFieldName, this);
            SetSearchName(string.Empty);
        }
        #endregion IDataFieldEditorComponent
    }
}
