/*
 * Lists the tables of the developer's configuration DataSet by name and binds the grid to the
 * selected table. The toolbar and a double-click act on the ConfigItem that Developer maps from
 * the current row. Creating an item needs a bound table, because the item type is derived from the
 * table. Deleting asks for confirmation first. Saving goes through the developer's data adapter
 * when there is one. Otherwise it writes an XML file whose name is asked for once and then
 * remembered.
 */
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;

namespace GingerWinForms
{
    /// <summary>
    /// The configurator: the configuration tables of the ConfigurationDeveloper, one grid per
    /// table; items are created, edited in their properties dialog, deleted, and the whole
    /// configuration saved through the developer's adapter or to the project file.
    /// </summary>
    internal class ConfiguratorControl : UserControl, IVisualGingerElement
    {
        private readonly GingerAppManager _appManager;
        /// <summary>
        /// Sorted alphabetically, not in the DataSet's table order. Because a selection is resolved
        /// by table name, the order does not matter.
        /// </summary>
        private readonly ListBox _tables = new ListBox { Dock = DockStyle.Left, Width = 220, Sorted = true };
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };

        public ConfiguratorControl(GingerAppManager appManager)
        {
            _appManager = appManager;
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("Создать", null, (s, e) => NewItem());
            toolStrip.Items.Add("Свойства", null, (s, e) => EditItem());
            toolStrip.Items.Add("Удалить", null, (s, e) => DeleteItem());
            toolStrip.Items.Add("Сохранить", null, (s, e) => Save());
            Controls.Add(_grid);
            Controls.Add(_tables);
            Controls.Add(toolStrip);
            // Table names are read once here, so tables added to the DataSet later are not listed.
            foreach (DataTable t in Developer.ConfigDataSet.Tables)
            {
                _tables.Items.Add(t.TableName);
            }
            // The grid stays unbound until a table is selected, so New does nothing before then.
            _tables.SelectedIndexChanged += (s, e) => _grid.DataSource = Developer.ConfigDataSet.Tables[(string)_tables.SelectedItem];
            _grid.CellDoubleClick += (s, e) => EditItem();
        }

        /// <summary>
        /// Read through the manager on each use rather than stored.
        /// </summary>
        private ConfigurationDeveloper Developer => _appManager.ConfigDeveloper;

        public bool Closeable => true;

        public string Caption => "Конфигурация";

        /// <summary>
        /// Nothing to free: every handler here is attached to this control's own children.
        /// </summary>
        public void Release()
        {
        }

        private ConfigItem CurrentItem()
        {
            // Null when no row is current or the grid is not bound to a DataTable, as before any
            // table is selected.
            DataRowView view = _grid.CurrentRow?.DataBoundItem as DataRowView;
            return view == null ? null : Developer.GetItem(view.Row);
        }

        private void NewItem()
        {
            // The pattern match also guards against an unbound grid.
            if (_grid.DataSource is DataTable table)
            {
                ConfigItem item = Developer.NewItem(ConfigurationDeveloper.GetTargetType(table));
                // A null item means nothing was created for that type, and no dialog opens.
                if (item != null)
                {
                    _appManager.VisualComponentsManager.ShowConfigItemProperties(item);
                }
            }
        }

        private void EditItem()
        {
            ConfigItem item = CurrentItem();
            if (item != null)
            {
                _appManager.VisualComponentsManager.ShowConfigItemProperties(item);
            }
        }

        private void DeleteItem()
        {
            ConfigItem item = CurrentItem();
            // Passes a count of 1 and the item's display name to the confirmation, and deletes
            // only if the user confirms.
            if (item != null && _appManager.VisualComponentsManager.ConfirmDeleteDialog(1, item.DisplayName))
            {
                Developer.DeleteItem(item);
            }
        }

        private void Save()
        {
            if (Developer.ConfigDataAdapter != null)
            {
                // With an adapter, changes go back through it, and no file is written and no
                // message is sent.
                Developer.ConfigDataAdapter.SaveChanges(Developer.ConfigDataSet);
                return;
            }
            string fileName = Developer.ProjectSourceAdress;
            // A file name is asked for only when none is known yet; cancelling the dialog saves
            // nothing.
            if (string.IsNullOrEmpty(fileName) && !_appManager.VisualComponentsManager.SelectFileNameToSave("XML|*.xml", out fileName, ".xml"))
            {
                return;
            }
            // Stored before writing, so later saves reuse this file without asking.
            Developer.ProjectSourceAdress = fileName;
            // Writes data only, without a schema, the same form that project files are read in at
            // start-up with IgnoreSchema.
            Developer.ConfigDataSet.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
            _appManager.SendMessage("Конфигурация сохранена: " + fileName, "Конфигурация", MessageLevel.info);
        }
    }
}
