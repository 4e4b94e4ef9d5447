/*
 * Suggests offers whose words match a name heard from the application context, and passes the
 * chosen offer's row ID back through events. SetAppManager applies the configuration, declares
 * ListenName as the single context parameter, resolves the offer service and restores column
 * widths. The name arrives through SetParameterValue or is read from a global context entity in
 * Reload. Reload updates the search text and raises OnParametersChanged only when the name really
 * changes. Selecting, or calling Suggest, wraps the row ID in a GingerContext under SuggestKey,
 * raises OnSuggest, then forwards the handler's result through OnGetResponse.
 */
using System;
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDisplayName("Подсказка предложений")]
    [ConfigDescription("Подсказка предложений с возможностью выбора одного")]
    public class SelectOfferByWordHelperSuggestableComponent : SelectOfferByWordControl,
        IVisualGingerComponent, IHelperSuggestable
    {
        /// <summary>
        /// Latest name from the host or the global context; Reload compares it with the current
        /// search text.
        /// </summary>
        private string _currentNativeName = string.Empty;

        private ConfigGingerComponent _config;
        /// <summary>
        /// Backing value of ListenContextEnabled.
        /// </summary>
        private bool _isLinked;

        public bool Closeable => true;
        public string Caption => _config.DisplayName;
        public GingerAppManager AppManager { get; private set; }
        public int ConfigID => _config.ID;
        public string[] ContextParameterNames { get; private set; }

        public event EventHandler<ResponsableGingerContextEventArgs> OnSuggest;
        public event EventHandler OnSkip;
        public event EventHandler OnParametersChanged;
        public event EventHandler<ResponseEventArgs> OnGetResponse;
        public event EventHandler OnListenContextEnableChanged;

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID { get; set; }

        [Configurable]
        [PropertyDisplayName("Ключ запроса")]
        [PropertyDescription("Ключ по которому берется значение из контекста приложения")]
        [PropertyDefaultValue("NativeName")]
        public string ListenName { get; set; }

        [Configurable]
        [PropertyDisplayName("Ключ ответа")]
        [PropertyDescription("Название параметра с RowID предложения в контексте события OnSuggest")]
        [PropertyDefaultValue("OfferRowID")]
        public string SuggestKey { get; set; }

        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Контекст")]
        [PropertyDescription("Прослушиваемый контекст приложения (NativeNameEntity)")]
        public int NativeNameEntityID { get; set; }

        /// <summary>
        /// Yields zero or one entity manager: an empty array when NativeNameEntityID is 0 or no
        /// manager is found for it, so nothing is listened to then.
        /// </summary>
        private IEntityManager[] GetEntityListenArray()
        {
            if (NativeNameEntityID == 0)
                return new IEntityManager[] { };

            var entityManager = AppManager.GetEntityManager(NativeNameEntityID);
            if (entityManager == null)
                return new IEntityManager[] { };

            return new[] { entityManager };
        }

        /// <summary>
        /// The change event fires only on an actual change, so setting the same value twice raises
        /// it once.
        /// </summary>
        private void SetListenContextEnabled(bool value)
        {
            if (_isLinked != value)
            {
                _isLinked = value;
                OnListenContextEnableChanged?.Invoke(this, new System.EventArgs());
            }
        }

        protected override void ExtraInit()
        {
            panelBottom.Visible = false;
        }

        protected override void RaiseSelectEvent()
        {
            var selectedRow = GetSelectedOffer();
            if (selectedRow == null)
                return;

            // Without OnSuggest subscribers no context is built and OnGetResponse is not raised
            // either.
            if (OnSuggest != null)
            {
                // For example, with SuggestKey "OfferRowID" and a selected row ID of 42, the
                // context maps OfferRowID to 42.
                var context = new GingerContext(SuggestKey, selectedRow.GetRowID());

                var args = new ResponsableGingerContextEventArgs(context);
                // Handlers fill Result, Response and ResponseLevel on args; these are read back
                // after the call and forwarded.
                OnSuggest(this, args);
                OnGetResponse?.Invoke(this, new ResponseEventArgs(args.Result, args.Response, args.ResponseLevel));
            }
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

        #region IVisualTabElement
        /// <summary>
        /// The parameter title is the current search text.
        /// </summary>
        public string GetParametersTitle()
        {
            return GetSearchName();
        }

        public void RefreshView()
        {
            ResetByWordInfos();
        }
        #endregion IVisualTabElement

        #region IVisualInitializable

        public void Release()
        {
            if (AppManager != null)
            {
                // Widths are saved only while the manager is set, so a second Release does
                // nothing.
                AppManager.Settings.SaveIntegerArray(ConfigID, "SelectorColumnsWidth", GetColumnsWidth());
                AppManager = null;
            }
        }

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

            // A blank ListenName is reported but initialization goes on, and the blank name still
            // becomes the only context parameter.
            if (string.IsNullOrWhiteSpace(ListenName))
                AppManager.SendConfigurationError("Не задан ключ в контексте приложения");

            ContextParameterNames = new[] { ListenName };

            // prepare
            var service = AppManager.GetService(OfferServiceID) as IOfferService;
            // A missing service is reported as a warning message instead of a configuration error,
            // and initialization stops with false.
            if (service == null)
            {
                AppManager.SendMessage($"Не удалось получить доступ к сервису предложений #{OfferServiceID}",
                    GetDisplayName(), MessageLevel.Warning, false, false);
                return false;
            }

            Service = service;
            DisableDialogEvents = true;

            SetColumnsWidth(AppManager.Settings.ReadIntegerArray(ConfigID, "SelectorColumnsWidth", 100));
            return true;
        }
        #endregion IVisualInitializable

        #region IHelperSuggestible
        public GingerCore.IEntityManager[] ContextEntityListening => GetEntityListenArray();

        /// <summary>
        /// Only one parameter is declared, so the value is stored whatever parameterName says. The
        /// search text changes only on the next Reload.
        /// </summary>
        public void SetParameterValue(string parameterName, object value)
        {
            _currentNativeName = value.ValueToString();
        }

        public bool ListenContextEnabled
        {
            get => _isLinked;
            set => SetListenContextEnabled(value);
        }

        public void Skip()
        {
            OnSkip?.Invoke(this, new System.EventArgs());
        }

        public void Suggest()
        {
            // Uses the same path as a user selection, so nothing happens while no offer is
            // selected.
            RaiseSelectEvent();
        }

        public void RaiseParametersChanged()
        {
            OnParametersChanged?.Invoke(this, new System.EventArgs());
        }

        public bool AllowCloseNow()
        {
            return true;
        }

        public void Reload()
        {
            // When NativeNameEntityID is 0 or less, the global context is not read and the name
            // from SetParameterValue is used as is.
            if (NativeNameEntityID > 0)
            {
                if (AppManager.GlobalContextEntityExist(NativeNameEntityID))
                {
                    _currentNativeName = AppManager.GlobalContextValueGet(NativeNameEntityID).ValueToString();
                }
                else
                {
                    // If the entity has no global value, the name is cleared, which empties the
                    // search on the comparison below.
                    _currentNativeName = string.Empty;
                }
            }

            // For example, search text "Milk" and new name "MILK" compare equal, so nothing
            // happens; a new name "Bread" replaces the search text and raises OnParametersChanged.
            if (!_currentNativeName.Equals(GetSearchName(), StringComparison.CurrentCultureIgnoreCase))
            {
                SetSearchName(_currentNativeName);
                OnParametersChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion IHelperSuggestible
    }
}
