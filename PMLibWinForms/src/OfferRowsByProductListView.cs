/*
 * A list view in virtual mode that shows the offer rows an offer service's matrix holds for one
 * product. It follows the product ID that reaches it through its context-listener calls.
 * SetAppManager must run first: it keeps the config and applies its extended properties, then
 * looks up the service by OfferServiceID and passes it to SetService. SetService caches the
 * matrix, registers this view as a listener and turns on order editing when the service has an
 * order manager. SetProductID feeds matrix rows to the base view and restores saved column widths
 * on the first load; Release clears the matrix, unregisters and saves the widths.
 */
using System;
using System.Windows.Forms;

using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDescription("Подсказка с привязанными предложениями по товару")]
    public class OfferRowsByProductListView : OfferRowsListView, IVisualGingerComponent, IOfferServiceContextListener
    {
        /// <summary>
        /// Taken from the service in SetService and dropped in Release; SetProductID calls Select
        /// on it for any non-null ID, so it must be set by then.
        /// </summary>
        OffersMatrix _matrix;

        ConfigGingerComponent _config;
        public GingerAppManager AppManager { get; private set; }

        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        public bool ContextListening { get; set; } = true;
        /// <summary>
        /// Reads _service, so it only works after SetService has stored a service.
        /// </summary>
        public string ContextNameListen
        {
            get { return _service.FieldNameProductID; }
        }

        IOfferService _service;

        public bool Closeable { get { return true; } }

        public string Caption { get { return GetDisplayName(); } }

        public bool AllowCloseNow() { return true; }

        public int ConfigID { get { return _config.ID; } }

        public string GetDescription() { return _config.Description; }

        public string GetDisplayName() { return _config.DisplayName; }

        public void RefreshView() { Invalidate(); }

        /// <summary>
        /// Looks the service up again by OfferServiceID rather than using _service. Widths are
        /// saved only while AppManager is set, and AppManager is cleared at the end, so a second
        /// call skips this block.
        /// </summary>
        public void Release()
        {
            if (_matrix != null)
            {
                _matrix.Clear();
                _matrix = null;
            }

            if (AppManager != null)
            {
                IOfferService service = AppManager.GetService(OfferServiceID) as IOfferService;
                if (service != null)
                    service.RemoveListener(this);

                AppManager.Settings.SaveIntegerArray(ConfigID, "ColumnsWidth",
                    ReflectionUtils.GetIntegerPropertiesArray(GetColumnsArray(), "Width", 100));

                AppManager = null;
            }
        }

        /// <summary>
        /// Copies the column headers into a plain array so the ReflectionUtils helpers can read or
        /// write each header's Width property by name.
        /// </summary>
        object[] GetColumnsArray()
        {
            object[] list = new object[Columns.Count];
            for (int n = 0; n < Columns.Count; n++)
            {
                list[n] = Columns[n];
            }
            return list;
        }

        /// <summary>
        /// AppManager is assigned before the null check, so passing null also clears it. Each false
        /// return leaves the view without a service and rows.
        /// </summary>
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

            // The lookup comes after Apply, so it uses the OfferServiceID value in effect once the
            // config's extended properties are applied.
            IOfferService service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (service == null)
            {
                AppManager.SendConfigurationError("Unable to find offer service with ID#" + OfferServiceID);
                return false;
            }

            // An empty virtual list means no items are requested before the first SetRows.
            VirtualMode = true;
            VirtualListSize = 0;

            View = View.Details;
            FullRowSelect = true;
            AllowColumnReorder = true;
            GridLines = true;

            SetService(service);

            return true;
        }

        /// <summary>
        /// Attached only when the service has an order manager. It edits the first selected row's
        /// order quantity. Invalidate makes the view rebuild its virtual items, so the Order column
        /// shows the new value.
        /// </summary>
        private void OfferRowsByProductListView_DoubleClick(object sender, EventArgs e)
        {
            if (SelectedIndices.Count == 0)
                return;

            IOfferRow orow = lst[SelectedIndices[0]];
            decimal q;
            if (InputUtils.EditDecimal(orow.OrderQuantaty, "Заказ", "Для исключения заказа поставьте 0", out q, null))
            {
                orow.OrderQuantaty = q;
                Invalidate();
            }
        }

        public void SetOffer(IOfferRow row)
        {
            // An undefined row clears the view instead of selecting a product.
            if (row.Defined)
                SetProductID(row.ProductID);
            else
                SetProductID(null);
        }

        public void SetProductID(object productID)
        {
            // Columns are empty only before the first SetRows, which builds them through
            // ResetColumns. So widths are read once, after the columns exist: the first call sees
            // 0 columns, SetRows adds them, then the saved widths are applied.
            bool firstLoad = Columns.Count == 0;

            if (productID == null)
                SetRows(null);
            else
                SetRows(_matrix.Select(productID.ToString()));

            if (firstLoad)
                ReflectionUtils.SetIntegerPropertiesToList(AppManager.Settings.ReadIntegerArray(ConfigID, "ColumnsWidth", 100), GetColumnsArray(), "Width");
        }

        /// <summary>
        /// ShowOrder must be set here, before the first SetRows builds the columns, for the Order
        /// column to appear. A null service returns early and leaves the matrix and listener
        /// untouched.
        /// </summary>
        public void SetService(IOfferService value)
        {
            _service = value;
            if (_service == null)
                return;
            _matrix = _service.GetMatrix(false);
            if (_service.OrderManager != null)
            {
                ShowOrder = true;
                DoubleClick += OfferRowsByProductListView_DoubleClick;
            }
            _service.AddListener(this);
        }

        /// <summary>
        /// The context value is treated as the product ID; null clears the rows.
        /// </summary>
        public void SetGlobalContextValue(object value)
        {
            SetProductID(value);
        }

        bool IOfferServiceContextListener.Visible { get { return Visible; } }
    }
}
