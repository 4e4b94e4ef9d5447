/*
 * Suggests products for a name taken from the current application context, acting as a helper that
 * listens to one context entity. The name arrives through SetParameterValue for the parameter
 * named by ListenDataProperty, or through Reload, which reads the entity's global context value
 * and passes it to the selector. When a row is selected, its product key is sent through OnSuggest
 * in a context keyed by SuggestKey, and the handlers' answer is raised again as OnGetResponse.
 * SetAppManager must run first: it applies the configuration, starts the selector on the offer
 * service and restores the column widths that Release saves under the same config ID.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System;
using System.Data;

namespace PMLibWinForms
{
    [ConfigDisplayName("Подбор номенклатуры")]
    [ConfigDescription("Подсказка - подбор по словам номенклатуры из текущего контекста")]
    public class SelectProductByOfferServicetHelperSuggestableComponent : OfferDefineSelectProductControl, IVisualGingerComponent, IHelperSuggestable
    {
        private ConfigGingerComponent _config;

        private string _currentNativeName = string.Empty;

        private bool _isLinked;

        public bool Closeable => true;

        public string Caption { get { return GetDisplayName(); } }

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        [Configurable]
        [PropertyDefaultValue("NativeName")]
        public string ListenDataProperty { get; set; }

        [Configurable]
        [PropertyDefaultValue("ProductID")]
        public string SuggestKey { get; set; }

        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Контекст")]
        [PropertyDescription("Прослушиваемый контекст приложения (NativeNameEntity)")]
        public int NativeNameEntityID { get; set; }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(OfferServiceDB))]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// Only one context parameter is exposed, named by the configured ListenDataProperty.
        /// </summary>
        public string[] ContextParameterNames => new string[] { ListenDataProperty };

        public bool ListenContextEnabled
        {
            get
            {
                return _isLinked;
            }
            set
            {
                SetListenContextEnabled(value);
            }
        }

        private void SetListenContextEnabled(bool value)
        {
            // The event fires only on an actual change, so setting the same value twice raises
            // nothing.
            if (_isLinked != value)
            {
                _isLinked = value;
                OnListenContextEnableChanged?.Invoke(this, new EventArgs());
            }
        }

        public IEntityManager[] ContextEntityListening
        {
            get
            {
                return GetEntityListenArray();
            }
        }

        private IEntityManager[] GetEntityListenArray()
        {
            // Zero means no entity is configured. An unknown ID also yields an empty array rather
            // than null.
            if (NativeNameEntityID == 0)
            {
                return new IEntityManager[0];
            }
            IEntityManager em = AppManager.GetEntityManager(NativeNameEntityID);
            if (em == null)
            {
                return new IEntityManager[0];
            }
            return new IEntityManager[] { em };
        }

        public event EventHandler<ResponsableGingerContextEventArgs> OnSuggest;

        public event EventHandler OnSkip;

        public event EventHandler<ResponseEventArgs> OnGetResponse;

        public event EventHandler OnParametersChanged;

        public event EventHandler OnListenContextEnableChanged;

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

        public string GetParametersTitle()
        {
            return _currentNativeName;
        }

        public void RefreshView()
        {
        }

        public void Release()
        {
            if (AppManager != null)
            {
                // Widths are saved only while a manager is attached, so a second Release does
                // nothing.
                AppManager.Settings.SaveIntegerArray(_config.ID, COLUMNS_WITH, GetColumnsWidth());
                AppManager = null;
            }
        }

        public void Reload()
        {
            // With no entity configured, the name last set through SetParameterValue is kept and
            // applied again.
            if (NativeNameEntityID > 0)
            {
                if (AppManager.GlobalContextEntityExist(NativeNameEntityID))
                {
                    _currentNativeName = ValueUtils.ValueToString(AppManager.GlobalContextValueGet(NativeNameEntityID));
                }
                else
                {
                    // If the entity has no global value, the name is cleared rather than kept.
                    _currentNativeName = string.Empty;
                }
            }
            SetNativeName(_currentNativeName);
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            var cfg = config as ConfigGingerComponent;
            if (cfg != null)
            {
                _config = cfg;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);

            var serv = AppManager.GetService(OfferServiceID) as OfferServiceDB;
            if (serv == null)
            {
                AppManager.SendConfigurationError("Не найден сервис предложений");
                return false;
            }
            // A failed Init is reported as an error message rather than a configuration error.
            if (!Init(serv))
            {
                AppManager.SendMessage("Не удалось запустить использование сервиса приложений", GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            panelBottom.Visible = false;
            // Widths stored by Release under this config ID are restored after the bottom panel is
            // hidden.
            SetColumnsWidth(AppManager.Settings.ReadIntegerArray(_config.ID, COLUMNS_WITH, 150));

            return true;
        }

        public void SetParameterValue(string parameterName, object value)
        {
            // Names are compared ignoring case under the current culture, and other parameters are
            // ignored. Only the name is stored and OnParametersChanged raised; the selector is
            // updated on Reload.
            if (parameterName.Equals(ListenDataProperty, StringComparison.CurrentCultureIgnoreCase))
            {
                _currentNativeName = ValueUtils.ValueToString(value);
                OnParametersChanged?.Invoke(this, new EventArgs());
            }
        }

        protected override void RaiseSelectEvent()
        {
            base.RaiseSelectEvent();

            // Nothing is sent when no row is selected or no OnSuggest handler is attached.
            DataRow rw = GetSelectedRow();
            if (rw != null)
            {
                // The value is read from the service's key column but sent under SuggestKey, which
                // defaults to ProductID.
                var val = rw[ProductService.KeyFieldName];
                if (OnSuggest != null)
                {
                    ResponsableGingerContextEventArgs e = new ResponsableGingerContextEventArgs(new GingerContext(SuggestKey, val));
                    OnSuggest?.Invoke(this, e);
                    // The OnSuggest handlers fill e with a result, a response and a level, which
                    // are passed on unchanged.
                    OnGetResponse?.Invoke(this, new ResponseEventArgs(e.Result, e.Response, e.ResponseLevel));
                }
            }
        }

        public void Skip()
        {
            OnSkip?.Invoke(this, new EventArgs());
        }

        public void Suggest()
        {
            // Suggest reuses the selection path, so it also raises the base select event.
            RaiseSelectEvent();
        }

        /// <summary>
        /// Settings key under which column widths are stored for each config ID.
        /// </summary>
        private static string COLUMNS_WITH = "SelectorColumnsWidth";
    }
}
