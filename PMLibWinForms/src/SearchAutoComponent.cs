/*
 * A search control that puts a product name from the offer service's context into its input, so an
 * item can be found by name in a price list. SetAppManager applies the config, resolves the
 * IOfferService from OfferServiceID and binds it. It then adds a bell toggle to the toolbar,
 * registers as a listener and restores saved user properties, in that order. While registered,
 * SetOffer, SetProductID and SetGlobalContextValue push names into the search input.
 * ContextListening mirrors the toggle and is saved as a user property. Release unregisters the
 * listener and saves those properties. SaveLocation and GetLocation keep the last docking place
 * under "LastLocation".
 */
using System;
using System.Drawing;
using RaltaTec;
using GingerWinForms;
using GingerCore;
using GingerCore.Config;
using System.Windows.Forms;
using PMLibWinForms.Properties;

namespace PMLibWinForms
{
    // Компонент, который поможет подобрать нужный товар по любому запросу

    [ConfigDescription("Визуальный компонент для автоматического поиска по названию из прайс-листа")]
    public class SearchAutoComponent : SearchAutoControl, IVisualGingerComponent, IOfferServiceContextListener
    {
        ConfigGingerComponent _config;
        private ToolStripButton _btnContextListen;
        private String _currentSearchName;

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public GingerCore.GingerAppManager AppManager
        {
            get; private set;
        }


        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID
        {
            get; set;
        }


        #region Контекстный поиск

        /// <summary>
        /// Does nothing before SetAppManager has created the button. Otherwise the button's icon
        /// and checked state both follow the value.
        /// </summary>
        private void SetContextListening(bool value)
        {
            if (_btnContextListen == null)
                return;
            if (value)
            {
                _btnContextListen.Image = Resources.bell_link_16;
            }
            else
            {
                _btnContextListen.Image = Resources.bell_error_16;
            }
            _btnContextListen.Checked = value;
        }

        /// <summary>
        /// Before the button exists, this reports true, which matches the checked default the
        /// button gets in SetAppManager.
        /// </summary>
        private bool GetContextListening()
        {
            if (_btnContextListen == null)
                return true;
            return _btnContextListen.Checked;
        }

        [UserProperty(true)]
        public bool ContextListening
        {
            get { return GetContextListening(); }
            set { SetContextListening(value); }
        }

        // в contextNameListen содержится имя колонки, которая содержит строку, которая интересует нас для торговли
        protected override void RestoreResultColumnsLayout()
        {
            offersFromNameViewControl1.RestoreResultColumnsLayout(this.ConfigID);
        }

        /// <summary>
        /// Virtual so a subclass can name another column. By default it is the service's
        /// native-name field.
        /// </summary>
        protected virtual string GetContextNameListen()
        {
            return Service.FieldNameNativeName;
        }

        public string ContextNameListen
        {
            get { return GetContextNameListen(); }
        }

        public bool AllowCloseNow()
        {
            return true;
        }

        #endregion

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

        /// <summary>
        /// Saves user properties before dropping AppManager. A second call skips the save because
        /// AppManager is already null.
        /// </summary>
        public override void Release()
        {
            if (Service!=null)
                Service.RemoveListener(this);
            if (AppManager != null)
            {
                AppManager.Settings.SaveGingerComponentUserProperties(this);
                AppManager = null;
            }
        }

        /// <summary>
        /// Returns false when the manager is null, when the config is not a ConfigGingerComponent,
        /// or when no IOfferService is found. Only the config case reports a configuration error.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            ConfigComponentPropertiesSet cfgs = _config.GetExtendedConfigProperties();
            cfgs.Apply(this);

            // OfferServiceID has just been set by cfgs.Apply, so the service must be looked up
            // after it.
            var offerService = this.AppManager.GetService(this.OfferServiceID) as IOfferService;
            if (offerService == null)
            {
                return false;
            }

            SetService(offerService);
            // Inserted at index 0 so the toggle is the first toolbar item.
            _btnContextListen = new ToolStripButton(Resources.bell_link_16);
            _btnContextListen.ToolTipText = Resources.strContextListening;
            this.toolStrip1.Items.Insert(0, _btnContextListen);
            _btnContextListen.Checked = true;
            offerService.AddListener(this);
            // Runs after the button exists, so a restored ContextListening value reaches the
            // button instead of being ignored.
            AppManager.Settings.RestoreGingerComponentUserProperties(this);

            this._btnContextListen.Click += new System.EventHandler(this.BtnContextListen_Click);

            return true;
        }

        private void BtnContextListen_Click(object sender, EventArgs e)
        {
            this.ContextListening = !this.ContextListening;
        }

        bool IOfferServiceContextListener.Visible
        {
            get
            {
                return this.Visible;
            }
        }

        public void SetOffer(IOfferRow row)
        {
            this.SetInputName(row.NativeName);
        }

        /// <summary>
        /// Acts only when the bound service is an OfferServiceDB or a subclass of it with a product
        /// service. Otherwise the input is left unchanged.
        /// </summary>
        public void SetProductID(object productID)
        {
            if (ReflectionUtils.IsTypeOrSubClass(Service.GetType(), typeof(OfferServiceDB)))
            {
                ProductService srvProduct = (Service as OfferServiceDB).SericeProduct;
                if (srvProduct != null)
                {
                    this.SetInputName(srvProduct.GetProductName(productID));
                }
            }
        }

        /// <summary>
        /// Skips null or empty values and a value equal to the last one taken here. For example,
        /// "Rose" sent twice fills the input once. The stored name only tracks this method, not
        /// SetOffer or SetProductID.
        /// </summary>
        public void SetGlobalContextValue(object value)
        {
            if (ValueUtils.IsNullOrEmpty(value))
                return;
            if (value.ToString().Equals(_currentSearchName))
                return;
            _currentSearchName = value.ToString();
            SetInputName(_currentSearchName);
        }

        /// <summary>
        /// Nothing is saved when the visual components manager cannot find this component's
        /// location.
        /// </summary>
        public void SaveLocation()
        {
            VisualElementLocation loc;
            if (this.AppManager.VisualComponentsManager.FindLocation(this, out loc))
            {
                this.AppManager.Settings.SaveStringProperty(this.ConfigID, "LastLocation", loc.ToString());
            }
        }

        /// <summary>
        /// The default's name is used when nothing is saved. Parsing ignores case, so a stored
        /// "left" gives VisualElementLocation.Left, and any unparseable text falls back to
        /// defaultLocation.
        /// </summary>
        public VisualElementLocation GetLocation(VisualElementLocation defaultLocation)
        {
            string strLoc = AppManager.Settings.ReadStringProperty(this.ConfigID, "LastLocation", defaultLocation.ToString());
            try
            {
                return (VisualElementLocation)Enum.Parse(typeof(VisualElementLocation), strLoc, true);
            }
            catch
            {
                return defaultLocation;
            }
        }
    }
}
