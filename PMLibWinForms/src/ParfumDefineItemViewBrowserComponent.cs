/*
 * Shows a read-only five-row grid describing the product record at the parent browser's current
 * position. SetAppManager stores the component config, and SetDataBrowser subscribes to the
 * browser's position changes when its collection can supply DefineInfo objects. Each position
 * change fetches the DefineInfo for that row and assigns it to the DefineInfo property, which
 * redraws the grid. The grid runs in virtual mode, so it stores no cell values and asks
 * gingerDataGridView1_CellValueNeeded for each visible cell during repaint.
 */
using System.Windows.Forms;
using GingerCore;
using Config = GingerCore.Config;
using GingerWinForms.Grids;
using RaltaTec;
using RaltaTec.Models;

namespace PMLibWinForms
{
    public partial class ParfumDefineItemViewBrowserComponent : UserControl, IVisualGingerDataBrowserHelper, IParfumPropertyLearnComponent
    {

        private DefineInfo _defineInfo;
        private IVisualGingerDataBrowser _parentDataBrowser;
        private IParfumeDefineItemsList _parfumeDefineItemsList;

        public VisualElementLocation LocationInContainer => VisualElementLocation.Left;

        public bool Closeable => true;

        public string Caption => "Автопредложение";

        /// <summary>
        /// Stays 0 until SetAppManager has accepted a ConfigGingerComponent.
        /// </summary>
        public int ConfigID => _config?.ID ?? 0;

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Every assignment, including null, triggers a redraw. A null value makes every cell
        /// blank.
        /// </summary>
        public DefineInfo DefineInfo
        {
            get => _defineInfo;
            set
            {
                _defineInfo = value;
                resetGrid();
            }
        }
        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public void Release()
        {
            if (_parentDataBrowser != null)
            {
                _parentDataBrowser.PositionChanged -= ParentDataBrowser_PositionChanged;
            }
        }

        /// <summary>
        /// Returns false for a null manager. Also returns false when the config is not a
        /// ConfigGingerComponent; in that case the error is first reported to the manager and
        /// _config is left null. On success, the config's extended properties are applied to this
        /// control.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, Config.ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as Config.ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            return true;

        }

        /// <summary>
        /// Returns false without subscribing when the collection is null or does not implement
        /// IParfumeDefineItemsList. In that case position changes never reach this panel and the
        /// grid stays blank.
        /// </summary>
        public bool SetDataBrowser(IVisualGingerDataBrowser browser)
        {
            if (_parentDataBrowser != null)
            {
                _parentDataBrowser.PositionChanged -= ParentDataBrowser_PositionChanged;
            }
            _parentDataBrowser = browser;
            if (_parentDataBrowser.Collection == null)
            {
                return false;
            }
            if (!_parentDataBrowser.Collection.GetType().InterfaceImplemented(typeof(IParfumeDefineItemsList)))
            {
                return false;
            }
            _parfumeDefineItemsList = _parentDataBrowser.Collection as IParfumeDefineItemsList;
            if (_parentDataBrowser != null)
            {
                _parentDataBrowser.PositionChanged += ParentDataBrowser_PositionChanged;
            }
            return true;
        }

        void ParentDataBrowser_PositionChanged(object sender, IntegerEventArgs e)
        {
            BrowserPositionChanged(e.Value);
        }

        /// <summary>
        /// Can also be called directly with a row index. It does nothing until SetDataBrowser has
        /// succeeded.
        /// </summary>
        public void BrowserPositionChanged(int rowIndex)
        {
            if(_parfumeDefineItemsList != null)
            {
                DefineInfo = _parfumeDefineItemsList.GetDefineInfo(rowIndex);
            }
        }

        public void SetFocusToFirst()
        {
            gingerDataGridView1.Focus();
        }

        /// <summary>
        /// The row count is fixed at five: brand, line, gender, type and volume. It is assigned
        /// only when it differs. Invalidate makes the virtual grid repaint and request every
        /// visible cell again through CellValueNeeded.
        /// </summary>
        private void resetGrid()
        {
            if (gingerDataGridView1.RowCount != 5)
            {
                gingerDataGridView1.RowCount = 5;
            }
            gingerDataGridView1.Invalidate();
        }

        public bool AllowCloseNow()
        {
            return true;
        }

        public ParfumDefineItemViewBrowserComponent()
        {
            InitializeComponent();
        }

        private Config.ConfigGingerComponent _config;

        public void RefreshView()
        {
            resetGrid();
        }

        /// <summary>
        /// The row index selects the field. Column 0 is the field label, column 1 is the recognised
        /// value, and column 2 holds the synonyms. A missing brand, line, gender or type yields an
        /// empty string rather than null.
        /// </summary>
        private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if(_defineInfo == null)
            {
                e.Value = null;
                return;
            }
            if(e.RowIndex == 0)
            {
                if(e.ColumnIndex == 0)
                {
                    e.Value = "Бренд";
                }
                else if(e.ColumnIndex == 1)
                {
                    e.Value = _defineInfo.Brand?.ClearName ?? string.Empty;
                }
                else if(e.ColumnIndex == 2)
                {
                    e.Value = _defineInfo.Brand?.Synonims ?? string.Empty;
                }
            }
            else if (e.RowIndex == 1)
            {
                if (e.ColumnIndex == 0)
                {
                    e.Value = "Линия";
                }
                else if (e.ColumnIndex == 1)
                {
                    e.Value = _defineInfo.Line?.ClearName ?? string.Empty;
                }
                else if (e.ColumnIndex == 2)
                {
                    e.Value = _defineInfo.Line?.Synonims ?? string.Empty;
                }
            }
            else if (e.RowIndex == 2)
            {
                if (e.ColumnIndex == 0)
                {
                    e.Value = "Пол";
                }
                else if (e.ColumnIndex == 1)
                {
                    e.Value = _defineInfo.Gender?.SexName ?? string.Empty;
                }
                else if (e.ColumnIndex == 2)
                {
                    // Gender has no synonyms, so its third cell is always empty.
                    e.Value = string.Empty;
                }
            }
            else if (e.RowIndex == 3)
            {
                if (e.ColumnIndex == 0)
                {
                    e.Value = "Тип";
                }
                else if (e.ColumnIndex == 1)
                {
                    e.Value = _defineInfo.Concentree?.name ?? string.Empty;
                }
                else if (e.ColumnIndex == 2)
                {
                    e.Value =_defineInfo.Concentree?.Synonims ?? string.Empty;
                }
            }
            else if (e.RowIndex == 4) 
            {
                if (e.ColumnIndex == 0)
                {
                    e.Value = "Объем";
                }
                else if (e.ColumnIndex == 1)
                {
                    // Volume is not null-checked, unlike the other fields. It is formatted with
                    // one decimal in the current culture, so 50 shows as "50.0", or as "50,0"
                    // where the culture uses a comma.
                    e.Value = _defineInfo.Volume.ToString("0.0"); 
                }
                else if (e.ColumnIndex == 2)
                {
                    e.Value = string.Empty;
                }
            }
            else if (e.RowIndex == 5)
            {
                if (e.ColumnIndex == 0)
                {
                    e.Value = "Упаковка";
                }
                else if (e.ColumnIndex == 1)
                {
                    e.Value = _defineInfo.Pack?.name ?? string.Empty;
                }
                else if (e.ColumnIndex == 2)
                {
                    e.Value = _defineInfo.Pack?.Synonims ?? string.Empty;
                }
            }
        }


    }

}
