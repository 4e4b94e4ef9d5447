/*
 * Shows lines from a PM data presentation in a grid, where the user can filter them, copy the
 * selected line into the local aromats directory, or open its web page. SetAppManager must run
 * first: it reads the configuration, creates and binds the LinesPMPresentation, arranges the
 * columns and hooks the grid events. SetDataBrowser then links the local aromats browser. Its
 * collection supplies a parent context, and the presentation is requeried with it at once and
 * again on every ParentContextChanged until Release unhooks the handler. Gender icons are not
 * bound; they are supplied per row through CellValueNeeded from a dictionary keyed by the line's
 * sex text.
 */
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec.Models;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PMLibWinForms
{
    [ConfigDisplayName("Подбор из линий PM в контексте")]
    [ConfigDescription("Компонент таблицы для импорта линии из базы PM")]
    public class PMLinesBrowserHelperObjectListComponent : BrowserHelperObjectListComponent, IVisualGingerDataBrowserHelper
    {
        /// <summary>
        /// Set only by SetAppManager; until then Caption, ConfigID, GetDescription and
        /// GetDisplayName fall back to an empty string or 0.
        /// </summary>
        ConfigGingerComponent _config = null;
        LinesPMPresentation _linesPMPresentation;
        /// <summary>
        /// Stored by SetDataBrowser even when that call returns false. It supplies the parent
        /// context and is used to locate a newly added line.
        /// </summary>
        IVisualGingerDataBrowser _localAromatsBrowser = null;
        DataGridViewButtonColumn _colAppendLine = null;
        DataGridViewImageColumn _colGender = null;
        DataGridViewTextBoxColumn _colName = null;
        DataGridViewTextBoxColumn _colYear = null;
        DataGridViewTextBoxColumn _colGenderName = null;
        /// <summary>
        /// Keys are matched with the default case-sensitive string comparer, so a sex value of
        /// "Female" finds no icon.
        /// </summary>
        Dictionary<string, System.Drawing.Image> _imageDict = new Dictionary<string, System.Drawing.Image>();


        GingerWinForms.Grids.DataGridViewImageButtonColumn _colLink = null;


        /// <summary>
        /// Each extra column is created only while its field is null, so repeated calls add nothing
        /// twice. The gender column is inserted at 0 before the append column, which leaves the
        /// append column first in collection order; the bound text columns are appended at the end.
        /// </summary>
        private void insureRequiedColumn()
        {
            if (_colGender == null)
            {
                _colGender = new DataGridViewImageColumn();
                _colGender.Width = 30;
                _colGender.Resizable = DataGridViewTriState.False;
                Grid.Columns.Insert(0, _colGender);

                initImageDict();
            }
            if (_colAppendLine == null)
            {
                _colAppendLine = new DataGridViewButtonColumn();
                _colAppendLine.Width = 30;
                _colAppendLine.Resizable = DataGridViewTriState.False;
                _colAppendLine.Text = "<<";
                _colAppendLine.ToolTipText = "Добавить в справочник ароматов";
                // Makes every row's button show the column Text "<<" instead of a cell value.
                _colAppendLine.UseColumnTextForButtonValue = true;
                _colAppendLine.CellTemplate.ToolTipText = "Добавить в справочник ароматов";
                Grid.Columns.Insert(0, _colAppendLine);
            }
            if (_colName == null)
            {
                _colName = new DataGridViewTextBoxColumn();
                _colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                // Binds by property name on the presented items, so these strings must match the
                // item's members.
                _colName.DataPropertyName = "ClearName";
                _colName.HeaderText = "Название";
                Grid.Columns.Add(_colName);
            }
            if (_colYear == null)
            {
                _colYear = new DataGridViewTextBoxColumn();
                _colYear.DataPropertyName = "year";
                _colYear.HeaderText = "Год";
                Grid.Columns.Add(_colYear);
            }
            if (_colGenderName == null)
            {
                _colGenderName = new DataGridViewTextBoxColumn();
                _colGenderName.DataPropertyName = "sex";
                _colGenderName.HeaderText = "Пол";
                Grid.Columns.Add(_colGenderName);
            }
            if (_colLink == null)
            {
                _colLink = new GingerWinForms.Grids.DataGridViewImageButtonColumn();
                _colLink.Image = PMLibWinForms.Properties.Resources.fra_16;
                _colLink.Width = 30;
                _colLink.Resizable = DataGridViewTriState.False;
                _colLink.CellTemplate.ToolTipText = "Открыть страницу линии на сайте Fragrantica";

                Grid.Columns.Add(_colLink);
            }
        }

        /// <summary>
        /// Runs after SetList, so the loop also sees columns the grid generated from the bound
        /// list. It fixes the display order as append button 0, gender icon 1, name 2, year 3, sex
        /// 4. The link column keeps its place, and every other column is hidden.
        /// </summary>
        private void resetColumns()
        {
            insureRequiedColumn();

            for (int c = 0; c < Grid.Columns.Count; c++)
            {
                if (Grid.Columns[c].Equals(_colAppendLine))
                {
                    _colAppendLine.DisplayIndex = 0;
                    continue;
                }
                if (Grid.Columns[c].Equals(_colGender))
                {
                    _colGender.DisplayIndex = 1;
                    continue;
                }
                if (Grid.Columns[c].Equals(_colLink))
                {
                    continue;
                }

                if (Grid.Columns[c].DataPropertyName.Equals("ClearName"))
                {
                    Grid.Columns[c].DisplayIndex = 2;
                    Grid.Columns[c].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    continue;
                }
                if (Grid.Columns[c].DataPropertyName.Equals("year"))
                {
                    Grid.Columns[c].DisplayIndex = 3;
                    Grid.Columns[c].Width = 50;
                    Grid.Columns[c].CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    Grid.Columns[c].Resizable = DataGridViewTriState.False;
                    continue;
                }
                if (Grid.Columns[c].DataPropertyName.Equals("sex"))
                {
                    Grid.Columns[c].DisplayIndex = 4;
                    Grid.Columns[c].Width = 50;
                    Grid.Columns[c].CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    Grid.Columns[c].Resizable = DataGridViewTriState.False;
                    continue;
                }

                Grid.Columns[c].Visible = false;
            }
        }

        private void initImageDict()
        {
            // Clearing first keeps Add from throwing on duplicate keys if this runs again.
            _imageDict.Clear();
            _imageDict.Add("female", GingerWinForms.Properties.Resources.female_16);
            _imageDict.Add("male", GingerWinForms.Properties.Resources.male_16);
            _imageDict.Add("unisex", GingerWinForms.Properties.Resources.unisex_16);
        }

        /// <summary>
        /// Blank or whitespace-only text removes the quick filter. Otherwise the text is split on
        /// spaces with empty pieces dropped, e.g. "  rose 2010 " gives ["rose", "2010"], and the
        /// words go to QuickFilter. Filtered records which of the two cases applied.
        /// </summary>
        protected override void FilterTextChanged(string filterText)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                _linesPMPresentation.Filter.Clear(true);
                _linesPMPresentation.Filtered = false;
            }
            else
            {
                string[] strs = filterText.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                _linesPMPresentation.Filter.QuickFilter(strs);
                _linesPMPresentation.Filtered = true;
            }
        }

        /// <summary>
        /// Tells the host to dock this component on the left, and Closeable lets the user close it.
        /// </summary>
        public VisualElementLocation LocationInContainer
        {
            get
            {
                return VisualElementLocation.Left;
            }
        }

        public bool Closeable
        {
            get
            {
                return true;
            }
        }

        public string Caption
        {
            get
            {
                return _config?.DisplayName ?? string.Empty;
            }
        }

        public int ConfigID
        {
            get
            {
                return _config?.ID ?? 0;
            }
        }


        /// <summary>
        /// Filled from the extended config properties in SetAppManager, before
        /// CreateDataPresentation reads it.
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigDataPresentation))]
        [SelectTypeAttribute(typeof(LinesPMPresentation))]
        public int LinesPMPresentationID { get; set; }

        public void BrowserPositionChanged(int rowIndex)
        {
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        void IVisualDataBrowserHelper.SetFocusToFirst()
        {
            base.SetFocusToFirst();
        }

        /// <summary>
        /// Removes the handler added in SetDataBrowser, so later context changes in the local
        /// browser no longer requery this presentation.
        /// </summary>
        public void Release()
        {
            if (_localAromatsBrowser != null && ReflectionUtils.InterfaceImplemented(_localAromatsBrowser.Collection.GetType(), typeof(IParentContextRequiedList)))
            {
                ((IParentContextRequiedList)_localAromatsBrowser.Collection).ParentContextChanged -= OnParentContextChanged;
            }
        }

        GingerAppManager IGingerComponent.AppManager
        {
            get
            {
                return AppManager;
            }
        }

        /// <summary>
        /// Returns false on a null manager, a config that is not a ConfigGingerComponent, or a
        /// presentation that cannot be created; the last two are also reported through
        /// SendConfigurationError. Steps that follow depend on each other's order.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;

            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            
            // Must come before CreateDataPresentation, because this is what sets
            // LinesPMPresentationID.
            _config.GetExtendedConfigProperties().Apply(this);

            _linesPMPresentation = AppManager.CreateDataPresentation(LinesPMPresentationID) as LinesPMPresentation;

            if (_linesPMPresentation == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            SetList(_linesPMPresentation);

            // Called after SetList so the columns generated by binding already exist and can be
            // ordered or hidden.
            resetColumns();

            Grid.CellContentClick += Grid_CellContentClick;
            Grid.CellValueNeeded += Grid_CellValueNeeded;

            return true;
        }

        /// <summary>
        /// Only the gender column is handled. It looks up the row's line and returns its icon, or
        /// null when the row has no line, sex is null, or sex is not one of the three dictionary
        /// keys, since TryGetValue leaves image null on a miss.
        /// </summary>
        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (Grid.Columns[e.ColumnIndex].Equals(_colGender))
            {
                var linePM = _linesPMPresentation.GetLinePM(e.RowIndex);
                if (linePM == null)
                {
                    e.Value = null;
                    return;
                }

                System.Drawing.Image image = null;
                if (linePM.sex != null)
                {
                    _imageDict.TryGetValue(linePM.sex, out image);
                }
                e.Value = image;
                return;
            }
        }

        /// <summary>
        /// The append button acts on the grid's current cell through AddAromat rather than on
        /// e.RowIndex. The link button opens the clicked row's link through ShellUtils.OpenFile and
        /// does nothing when that row has no line.
        /// </summary>
        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (Grid.Columns[e.ColumnIndex].Equals(_colAppendLine))
            {
                AddAromat();
                return;
            }
            if (Grid.Columns[e.ColumnIndex].Equals(_colLink))
            {
                var linePM = _linesPMPresentation.GetLinePM(e.RowIndex);
                if (linePM != null)
                {
                    ShellUtils.OpenFile(linePM.link);
                }
                return;
            }
        }


        /// <summary>
        /// Returns false when the browser is null or its collection does not implement
        /// IParentContextRequiedList. Uses _linesPMPresentation, so SetAppManager must already have
        /// succeeded.
        /// </summary>
        public bool SetDataBrowser(IVisualGingerDataBrowser browser)
        {
            _localAromatsBrowser = browser;

            if (_localAromatsBrowser != null)
            {
                if (ReflectionUtils.InterfaceImplemented(_localAromatsBrowser.Collection.GetType(), typeof(IParentContextRequiedList)))
                {
                    // Requeries right away so the list matches the current context before any
                    // change event arrives.
                    var parentContext = ((IParentContextRequiedList)_localAromatsBrowser.Collection).GetParentContext();
                    _linesPMPresentation.Requery(parentContext);

                    ((IParentContextRequiedList)_localAromatsBrowser.Collection).ParentContextChanged += OnParentContextChanged;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fires on each parent-context change in the local browser and reloads the PM lines for
        /// the new context.
        /// </summary>
        private void OnParentContextChanged(object sender, System.EventArgs e)
        {
            var parentContext = ((IParentContextRequiedList)_localAromatsBrowser.Collection).GetParentContext();
            _linesPMPresentation.Requery(parentContext);
        }


        /// <summary>
        /// Does nothing without a current cell or when that row has no line. AppendLinePMToLocal
        /// reports success and hands back the new local id. Only on success, and only if the local
        /// browser is ILocatable, does the browser move to that new record.
        /// </summary>
        public void AddAromat()
        {
            if (Grid.CurrentCell == null) return;
            var rowIndex = Grid.CurrentCell.RowIndex;
            var value = _linesPMPresentation.GetLinePM(rowIndex);
            if (value == null)
            {
                return;
            }


            int newLocalLineId;
            if (_linesPMPresentation.ServiceParfume.AppendLinePMToLocal(value, out newLocalLineId))
            {
                if (_localAromatsBrowser is ILocatable)
                {
                    ((ILocatable)_localAromatsBrowser).LocateKeyValue(newLocalLineId);
                }
            }
            return;
        }
    }

}
