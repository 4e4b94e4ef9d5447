/*
 * Lets the user bind columns of a CSV source to price-list fields and then load the document rows.
 * SetLoader must be called first: it stores the loader, gets the mapping DataSet and shows its
 * first table in a read-only grid. Clicking a column header opens a menu with every mapper field
 * plus order and reset entries. Each choice changes the loader's Mapper, and then
 * ResetColumnHeaders relabels all columns. The toolbar button runs UpdateDocument, which loads the
 * rows, saves the mapping settings on success and raises DocumentUpdated whatever the outcome.
 */
using System;
using System.Data;
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Привязка колонок файла CSV к полям прайс-листа и загрузка строк документа
    /// </summary>
    public class LoaderCSVControl : UserControl
    {
        private OfferRowsLoaderCSV _loader;
        private DataTable _table;
        private DataGridView dataGridView1 = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private ContextMenuStrip contextMenuStripMapping = new ContextMenuStrip();

        public event EventHandler DocumentUpdated;

        public LoaderCSVControl()
        {
            ToolStrip ts = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            ts.Items.Add("Загрузить", Properties.Resources.check2, (s, e) => UpdateDocument()).ToolTipText = "Загрузить записи прайс-листа по привязке колонок";
            Controls.Add(dataGridView1);
            Controls.Add(ts);
            dataGridView1.ColumnHeaderMouseClick += DataGridView1_ColumnHeaderMouseClick;
        }

        public void SetLoader(OfferRowsLoaderCSV loader)
        {
            _loader = loader;
            PMWFUtils.CheckMapperDisplayedNames(_loader.Mapper);
            DataSet ds = _loader.GetMappingDataSet();
            // A null DataSet or one with no tables leaves the grid without a data source, so it
            // has no columns and the header loop does nothing.
            _table = ds == null || ds.Tables.Count == 0 ? null : ds.Tables[0];
            dataGridView1.DataSource = _table;
            foreach (DataGridViewColumn c in dataGridView1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
            ResetColumnHeaders();
        }

        // заголовок колонки - поле, к которому она привязана, или имя колонки источника
        private void ResetColumnHeaders()
        {
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                // Priority is a bound field's display name, then the order caption, then the
                // source column's own name. For example, column 2 with no field and
                // ColumnOrderIndex 2 shows the order caption.
                OfferColumnInfoBase inf = _loader.Mapper.GetMappedInfo(i);
                if (inf != null)
                    dataGridView1.Columns[i].HeaderText = inf.DisplayName;
                else if (i == _loader.Mapper.ColumnOrderIndex)
                    dataGridView1.Columns[i].HeaderText = Properties.Resources.strOrder;
                else
                    dataGridView1.Columns[i].HeaderText = dataGridView1.Columns[i].DataPropertyName;
            }
        }

        private void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A negative index means the click was not on a data column header, so no menu is
            // shown.
            if (e.ColumnIndex < 0)
                return;
            contextMenuStripMapping.Items.Clear();
            foreach (OfferColumnInfoBase inf in _loader.Mapper.GetAllInfos())
            {
                ToolStripItem tsi = contextMenuStripMapping.Items.Add(inf.Requied ? inf.DisplayName + "*" : inf.DisplayName, null, (s, a) => SetMapping(inf, e.ColumnIndex));
                // A field marked Single that already has a source is shown disabled, so it cannot
                // be bound to a second column. Required fields get a trailing asterisk.
                tsi.Enabled = !(inf.Single && inf.HaveSource());
            }
            contextMenuStripMapping.Items.Add("Заказ", null, (s, a) => SetOrderColumn(e.ColumnIndex));
            contextMenuStripMapping.Items.Add("-");
            contextMenuStripMapping.Items.Add("Сброс", null, (s, a) => ClearMapping(e.ColumnIndex));
            contextMenuStripMapping.Show(dataGridView1, dataGridView1.GetColumnDisplayRectangle(e.ColumnIndex, true).Left, dataGridView1.ColumnHeadersHeight);
        }

        private void SetMapping(OfferColumnInfoBase inf, int columnIndex)
        {
            _loader.Mapper.SetMappedInfo(inf, columnIndex);
            ResetColumnHeaders();
        }

        private void SetOrderColumn(int columnIndex)
        {
            // A column that is already bound to a field cannot also be the order column; the user
            // is told, and the mapping stays as it was.
            if (_loader.Mapper.GetMappedInfo(columnIndex) == null)
                _loader.Mapper.ColumnOrderIndex = columnIndex;
            else
                MessageBox.Show("Колонка является источником данных. Выберите другую или отмените привязку.");
            ResetColumnHeaders();
        }

        private void ClearMapping(int columnIndex)
        {
            OfferColumnInfoBase inf = _loader.Mapper.GetMappedInfo(columnIndex);
            if (inf != null)
                inf.ClearMapping();
            else if (columnIndex == _loader.Mapper.ColumnOrderIndex)
                _loader.Mapper.ColumnOrderIndex = -1;
            ResetColumnHeaders();
        }

        /// <summary>
        /// Загрузка записей документа по привязке; при успехе привязка сохраняется
        /// </summary>
        public void UpdateDocument()
        {
            // When the loader has already preloaded all rows, the document is updated from that
            // preload instead of being filled anew.
            OfferLoadResult res = _loader.FullPreloaded ? _loader.UpdateFromPreload() : _loader.FillDocument();
            if (res == OfferLoadResult.LoadOk)
                _loader.WriteSettings();
            DocumentUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
