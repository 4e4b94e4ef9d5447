/*
 * Shows an IGingerDataObjectsCollection in a virtual-mode grid: cell values are fetched from the
 * collection by field and row index, and edits are written back the same way, so the grid holds no
 * data of its own. SetDataCollection must run before the grid is used, because it fills the
 * _fields array that every cell handler indexes by column number, builds the columns and toolbar,
 * and subscribes to the collection's list changes. The row count is reset from Collection.Count
 * after list changes, refreshes and filter changes. A change of current cell raises
 * PositionChanged at once and PositionChangedAwait after a 300 ms pause. Helpers are created on
 * first use, kept by config ID and released with the control.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;

namespace GingerWinForms
{
    /// <summary>
    /// The data browser: a virtual grid over an IGingerDataObjectsCollection with a quick filter on
    /// the current column, the fields the collection marks editable in list edited in place and written back through
    /// its SetValue, add/edit/delete through the engine's dialogs, the helper components named
    /// in the collection's TableHelpers property, the menu items of the browsed object run on the selected
    /// rows, and a select action when opened for selection.
    /// </summary>
    internal class DataBrowserControl : UserControl, IVisualGingerDataBrowser, IVisualGingerTabElement
    {
        private readonly GingerAppManager _appManager;
        /// <summary>
        /// VirtualMode means cells are filled through CellValueNeeded; MultiSelect starts off and
        /// SetDataCollection turns it on only for multi selection.
        /// </summary>
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            VirtualMode = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false
        };
        private readonly ToolStrip _toolStrip = new ToolStrip();
        private readonly TextBox _filterBox = new TextBox { Dock = DockStyle.Fill };
        private readonly Panel _filterPanel = new Panel { Dock = DockStyle.Top, Height = 24, Visible = false };
        /// <summary>
        /// Debounce timer, restarted on each current-cell change, so moving through ten rows
        /// quickly raises PositionChanged ten times but PositionChangedAwait once, 300 ms after the
        /// last move.
        /// </summary>
        private readonly Timer _awaitTimer = new Timer { Interval = 300 };
        /// <summary>
        /// Keyed by component config ID, so a second click on the same helper button toggles the
        /// existing helper instead of creating another.
        /// </summary>
        private readonly Dictionary<int, IVisualGingerDataBrowserHelper> _helpers = new Dictionary<int, IVisualGingerDataBrowserHelper>();
        /// <summary>
        /// Visible fields in column order; element i describes grid column i, since both are built
        /// in the same loop.
        /// </summary>
        private DataField[] _fields;
        private string _caption;
        private DataBrowserSelectionMode _mode;

        public DataBrowserControl(GingerAppManager appManager)
        {
            _appManager = appManager;
            _filterPanel.Controls.Add(_filterBox);
            _filterPanel.Controls.Add(new Label { Text = "Фильтр:", Dock = DockStyle.Left, Width = 60, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
            // The grid is added first, so it docks last and fills what the toolbar and filter
            // panel, added after it, leave.
            Controls.Add(_grid);
            Controls.Add(_filterPanel);
            Controls.Add(_toolStrip);
            _grid.CellValueNeeded += (s, e) =>
            {
                // Checkbox columns get the raw value for the check state; other columns get the
                // field's display text for that value.
                object value = Collection.GetValue(_fields[e.ColumnIndex], e.RowIndex);
                e.Value = _grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn ? value : _fields[e.ColumnIndex].GetDisplayValue(value);
            };
            // Only raised for cells the user can edit; the value is written back by field name.
            _grid.CellValuePushed += (s, e) => Collection.SetValue(e.Value, e.RowIndex, _fields[e.ColumnIndex].FieldName);
            // Commits a checkbox at once, so the value is pushed on click rather than when the
            // cell loses focus.
            _grid.CellContentClick += (s, e) => { if (_grid.CurrentCell is DataGridViewCheckBoxCell) _grid.EndEdit(); };
            _grid.CurrentCellChanged += Grid_CurrentCellChanged;
            // Row index -1 is the column header, so double clicks on it do nothing.
            _grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) DefaultAction(); };
            // Marking Enter as handled stops the grid moving to the next row before the action
            // reads CurrentPosition.
            _grid.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.Handled = true; DefaultAction(); } };
            _filterBox.TextChanged += FilterBox_TextChanged;
            // One-shot: the timer stops itself before raising the event.
            _awaitTimer.Tick += (s, e) => { _awaitTimer.Stop(); PositionChangedAwait?.Invoke(this, new IntegerEventArgs(CurrentPosition)); };
        }

        public event EventHandler<GingerContextEventArgs> SelectContext;
        public event EventHandler<IntegerEventArgs> PositionChanged;
        public event EventHandler<IntegerEventArgs> PositionChangedAwait;

        public ConfigItem Configuration { get; private set; }

        /// <summary>
        /// Columns to show instead of the collection's own data fields.
        /// </summary>
        public DataFieldSet Fields { get; set; }

        public IGingerDataObjectsCollection Collection { get; private set; }

        /// <summary>
        /// Null when there is no current cell, for example on an empty grid.
        /// </summary>
        public IGingerValuesContext CurrentContext => CurrentPosition < 0 ? null : Collection.GetContext(CurrentPosition);

        public int CurrentPosition => _grid.CurrentCell == null ? -1 : _grid.CurrentCell.RowIndex;

        public bool Closeable => true;

        public string Caption => _caption;

        public void SetCaption(string caption)
        {
            _caption = caption;
        }

        /// <summary>
        /// Builds columns and toolbar items for the collection by adding to what the grid and
        /// toolbar already hold, then loads rows and restores a multi selection.
        /// </summary>
        public void SetDataCollection(IGingerDataObjectsCollection collection, ConfigItem config, DataBrowserSelectionMode mode = DataBrowserSelectionMode.none, string selectCaption = null)
        {
            Collection = collection;
            Configuration = config;
            _mode = mode;
            // A caption set earlier through SetCaption wins; otherwise the config's display name,
            // or empty when there is no config.
            _caption = _caption ?? config?.DisplayName ?? string.Empty;
            // Field source in order of priority: the Fields property, then the collection's
            // DataFields, then a set built by the collection; hidden fields are dropped.
            _fields = (Fields ?? collection.DataFields ?? collection.GetDataFieldSet(_appManager)).FindAll(df => df.Visible).ToArray();
            foreach (DataField df in _fields)
            {
                // Fields editable in list get a column built by GridUtils; all others get a
                // read-only text column.
                if (df.EditableInList)
                {
                    GridUtils.AddColumn(_grid, df);
                }
                else
                {
                    // Columns.Add returns the new column's index, used here to mark it read-only.
                    _grid.Columns[_grid.Columns.Add(df.FieldName, df.Caption)].ReadOnly = true;
                }
            }
            _grid.MultiSelect = mode == DataBrowserSelectionMode.multi;
            if (mode != DataBrowserSelectionMode.none)
            {
                _toolStrip.Items.Add(selectCaption ?? "Выбрать", null, (s, e) => RaiseSelect());
            }
            if (collection.AllowAdd)
            {
                _toolStrip.Items.Add("Добавить", null, (s, e) => _appManager.ExecuteDialogAdd(collection, null));
            }
            if (collection.AllowUpdate)
            {
                // Ignored when there is no current row.
                _toolStrip.Items.Add("Изменить", null, (s, e) => { if (CurrentPosition >= 0) _appManager.ExecuteDialogUpdate(collection, CurrentPosition); });
            }
            if (collection.AllowRemove)
            {
                _toolStrip.Items.Add("Удалить", null, (s, e) => { if (CurrentPosition >= 0) _appManager.ExecuteDialogRemove(collection, CurrentPosition, _caption, null); });
            }
            if (collection.IsRefreshable)
            {
                _toolStrip.Items.Add("Обновить", null, (s, e) => RefreshView());
            }
            if (collection is IFilterable filterable && filterable.AllowFilter)
            {
                _filterPanel.Visible = true;
            }
            // Helper components are found by reflection: a string property with the configured
            // name on the collection; a missing property or a non-string value gives null and no
            // helper buttons.
            PropertyInfo pi = collection.GetType().GetProperty(ConfigurationManager.TABLE_HELPERS_PROPERTY_NAME);
            string helpers = pi?.GetValue(collection, null) as string;
            if (!string.IsNullOrEmpty(helpers))
            {
                foreach (ConfigGingerComponent cfg in _appManager.ConfigManager.Components.GetItems(helpers))
                {
                    int id = cfg.ID;
                    _toolStrip.Items.Add(cfg.DisplayName, null, (s, e) => ShowHelper(id));
                }
            }
            // Menu items are added only for row collections or data-list controllers, because
            // MenuExec builds DataRows from the grid selection for row components.
            if (config != null && (collection is IGingerDataRowsCollection || config is ConfigDataListController))
            {
                foreach (ConfigMenuItem item in _appManager.ConfigManager.GetMenuItems(ConfigurationManager.GetConfigCategory(config), config.ID, true, _appManager.DevelopeMode))
                {
                    _toolStrip.Items.Add(CreateMenuItem(item));
                }
            }
            // Unsubscribed in Release.
            collection.ObjectsListChanged += Collection_ObjectsListChanged;
            // Rows must exist before the multi selection below can mark them.
            ResetRows();
            // In multi mode the grid selection starts from the selector's state, so rows chosen
            // before appear selected.
            if (collection is IGingerDataArraySelector selector && mode == DataBrowserSelectionMode.multi)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    _grid.Rows[i].Selected = selector.IsSelected(i);
                }
            }
        }

        public void SetPosition(int rowIndex)
        {
            // Out-of-range indexes and a grid without columns are ignored, since the current cell
            // is set to the first column.
            if (rowIndex >= 0 && rowIndex < _grid.RowCount && _grid.ColumnCount > 0)
            {
                // Setting CurrentCell raises CurrentCellChanged, so both position events follow.
                _grid.CurrentCell = _grid.Rows[rowIndex].Cells[0];
            }
        }

        public void InvalidateView(int rowIndex = -1)
        {
            // A negative index redraws the whole grid; otherwise only that row.
            if (rowIndex < 0)
            {
                _grid.Invalidate();
            }
            else
            {
                _grid.InvalidateRow(rowIndex);
            }
        }

        public void ResetRows()
        {
            // A new RowCount makes the grid ask for values again; Invalidate also re-fetches
            // visible cells when the count has not changed, as after an edit.
            _grid.RowCount = Collection.Count;
            _grid.Invalidate();
        }

        public bool AllowCloseNow()
        {
            return true;
        }

        public void RefreshView()
        {
            // The collection reloads first, so the row count read next matches the new data.
            Collection.ExecuteRefresh();
            ResetRows();
        }

        public void Release()
        {
            // Stopping the timer keeps PositionChangedAwait from firing after release.
            _awaitTimer.Stop();
            Collection.ObjectsListChanged -= Collection_ObjectsListChanged;
            foreach (IVisualGingerDataBrowserHelper helper in _helpers.Values)
            {
                helper.Release();
            }
        }

        private void Collection_ObjectsListChanged(object sender, EventArgs e)
        {
            ResetRows();
        }

        private void Grid_CurrentCellChanged(object sender, EventArgs e)
        {
            PositionChanged?.Invoke(this, new IntegerEventArgs(CurrentPosition));
            _awaitTimer.Stop();
            // Restarting the timer pushes PositionChangedAwait back 300 ms from this change.
            _awaitTimer.Start();
        }

        private void DefaultAction()
        {
            // In a selection mode Enter and double click select; otherwise they open the update
            // dialog when the collection allows updates and a row is current.
            if (_mode != DataBrowserSelectionMode.none)
            {
                RaiseSelect();
            }
            else if (Collection.AllowUpdate && CurrentPosition >= 0)
            {
                _appManager.ExecuteDialogUpdate(Collection, CurrentPosition);
            }
        }

        private void RaiseSelect()
        {
            // Syncs the selector with the grid: selected rows are added, rows no longer selected
            // are removed. Example: selector holds row 1 and the grid has row 0 selected, so row 0
            // is added and row 1 removed.
            if (Collection is IGingerDataArraySelector selector && _mode == DataBrowserSelectionMode.multi)
            {
                for (int i = 0; i < Collection.Count; i++)
                {
                    if (_grid.Rows[i].Selected)
                    {
                        selector.AddSelection(i);
                    }
                    else if (selector.IsSelected(i))
                    {
                        selector.RemoveSelection(i);
                    }
                }
            }
            // SelectContext needs a current row; the selector update above runs even without one.
            if (CurrentPosition >= 0)
            {
                SelectContext?.Invoke(this, new GingerContextEventArgs(new GingerContext(CurrentContext)));
            }
        }

        private void FilterBox_TextChanged(object sender, EventArgs e)
        {
            // The cast relies on the filter panel being shown only for IFilterable collections
            // that allow filtering.
            IFilterable filterable = (IFilterable)Collection;
            if (string.IsNullOrWhiteSpace(_filterBox.Text))
            {
                // Blank or whitespace text clears the filter entirely.
                filterable.Filter.Clear();
                filterable.Filtered = false;
            }
            else
            {
                // Filters on the current cell's column, or the first column when no cell is
                // current; with the cursor in the third column the filter applies to _fields[2].
                int column = _grid.CurrentCell == null ? 0 : _grid.CurrentCell.ColumnIndex;
                filterable.Filter.QuickFilter(_fields[column], new[] { _filterBox.Text });
                filterable.Filtered = true;
            }
            // Filtering changes the count, so rows are reset.
            ResetRows();
        }

        private ToolStripMenuItem CreateMenuItem(ConfigMenuItem item)
        {
            // Builds the submenu tree recursively from the configured child items.
            ToolStripMenuItem menuItem = new ToolStripMenuItem(item.DisplayName, VisualComponentManagerWinForms.GetImage(_appManager.ConfigManager, item.ConfigBigImageID)) { ToolTipText = item.Description };
            ConfigMenuItem[] children = _appManager.ConfigManager.GetChildMenuItems(item, _appManager.DevelopeMode);
            foreach (ConfigMenuItem child in children)
            {
                menuItem.DropDownItems.Add(CreateMenuItem(child));
            }
            // Only leaf items run an action; items with children just open their submenu.
            if (children.Length == 0)
            {
                menuItem.Click += (s, e) => MenuExec(item);
            }
            return menuItem;
        }

        /// <summary>
        /// Runs a menu item of the browsed object: an owner method on the collection and a component method with
        /// the current row's context; a rows component on the selected rows, on the table controller for a
        /// controller's view, on the collection for a presentation.
        /// </summary>
        private void MenuExec(ConfigMenuItem item)
        {
            if (item.Action == MenuActionType.invokeOwnerMethod)
            {
                _appManager.ConfigMenuExec(item, Collection, CurrentContext);
                return;
            }
            if (item.Action == MenuActionType.executeComponentMethod)
            {
                _appManager.ConfigMenuExec(item, new GingerContext(CurrentContext));
                return;
            }
            IGingerDataRowsCollection rows = (IGingerDataRowsCollection)Collection;
            // Rows are sorted by grid index, so selecting row 5 and then row 2 passes the DataRows
            // of 2 and 5 in that order.
            DataRow[] selected = _grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => rows.GetRow(r.Index)).ToArray();
            if (Collection is ITableControllerBased based)
            {
                _appManager.ConfigMenuExec(item, based.TableController, selected);
            }
            else
            {
                _appManager.ConfigMenuExec(item, rows, selected);
            }
        }

        private void ShowHelper(int configID)
        {
            // A helper that already exists is shown or hidden instead of being recreated.
            if (_helpers.ContainsKey(configID))
            {
                Control shown = (Control)_helpers[configID];
                shown.Visible = !shown.Visible;
                return;
            }
            IVisualGingerDataBrowserHelper helper = _appManager.CreateComponent(configID) as IVisualGingerDataBrowserHelper;
            // A component that is not a helper, or one that rejects this browser, is not kept, so
            // the next click tries again.
            if (helper == null || !helper.SetDataBrowser(this))
            {
                return;
            }
            _helpers.Add(configID, helper);
            Control c = (Control)helper;
            // The helper docks on the edge it asks for; top is used for any other location.
            switch (helper.LocationInContainer)
            {
                case VisualElementLocation.left: c.Dock = DockStyle.Left; break;
                case VisualElementLocation.right: c.Dock = DockStyle.Right; break;
                case VisualElementLocation.bottom: c.Dock = DockStyle.Bottom; break;
                default: c.Dock = DockStyle.Top; break;
            }
            Controls.Add(c);
            // Moving the grid to the front of the z-order makes it dock last, so its Fill takes
            // the space the new helper leaves.
            _grid.BringToFront();
            // Gives the new helper the current row straight away.
            helper.BrowserPositionChanged(CurrentPosition);
        }
    }
}
