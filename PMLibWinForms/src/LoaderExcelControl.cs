/*
 * Shows the sheets of a spreadsheet loader in a virtual-mode grid and lets the user assign each
 * sheet column to an offer field or to the order column. SetLoader must be called first: it builds
 * one button per sheet and shows the first sheet that has both rows and columns. Every handler
 * fetches the current sheet's mapper through GetMapperByTable, which creates it on first use. The
 * grid reads its cells and styles from _selectedTable and that mapper on demand. The load button
 * either fills the document or updates it from a full preload, then rebuilds the sheet buttons and
 * raises DocumentUpdated.
 */
using System;
using System.Windows.Forms;
using RaltaTec;
using System.Drawing;
using System.Data;

namespace PMLibWinForms
{
    public partial class LoaderExcelControl : UserControl
    {
        /// <summary>
        /// Set only by SetLoader; every mapper lookup and load call goes through it, so it must be
        /// set before any sheet is shown.
        /// </summary>
        OfferRowsLoaderExcel _loader = null;
        /// <summary>
        /// Sheet currently shown in the grid, or null when none is; the virtual-mode handlers read
        /// every cell value from it.
        /// </summary>
        DataTable _selectedTable = null;

        public event EventHandler DocumentUpdated;
        public event EventHandler UpdateRefused;
                
        /// <summary>
        /// The grid runs in virtual mode, so these handlers supply every value and style instead of
        /// a data binding.
        /// </summary>
        public LoaderExcelControl()
        {
            InitializeComponent();            
            dataGridView1.CellValueNeeded += DataGridView1_CellValueNeeded;
            dataGridView1.CellFormatting += DataGridView1_CellFormatting;
            dataGridView1.ColumnHeaderMouseClick += DataGridView1_ColumnHeaderMouseClick;
        }

        private void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A left click on a header moves the current cell to that column in the current row,
            // so the menu handlers (which read CurrentCell's column) act on the clicked column.
            // The menu then opens just below the header.
            if (e.Button == MouseButtons.Left)
            {
                DataGridView grid = this.dataGridView1;
                if (e.ColumnIndex < 0) return; // Не обработанная пока область
                // CurrentCell needs a row, so a sheet with no rows gets no mapping menu.
                if (grid.RowCount < 1) return; // В таблице нет строк
                int selRow = grid.CurrentCell.RowIndex;
                grid.CurrentCell = grid[e.ColumnIndex, selRow];
                grid.GetColumnDisplayRectangle(e.ColumnIndex, true);
                Rectangle rect = grid.GetColumnDisplayRectangle(e.ColumnIndex,true);
                Point pt = new Point(rect.Left,rect.Top + grid.ColumnHeadersHeight);
                this.contextMenuStripMapping.Show(grid.PointToScreen(pt));
            }
        }

        private void DataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            // Only prices turned into decimal by CellValueNeeded get the number format and right
            // alignment; other values keep the default style.
            if (e.Value is decimal)
            {
                e.CellStyle.Format = "### ### ##0.00";
                e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }

            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            if (mapper == null)
            {
                e.CellStyle.ForeColor = SystemColors.GrayText;
                e.CellStyle.BackColor = SystemColors.Control;
                return;
            }
            // Unmapped columns are greyed. Mapped columns get normal text, with a window
            // background only on rows the mapper accepts as valid, which is how valid rows stand
            // out.
            if (mapper.GetMappedInfo(e.ColumnIndex) != null)
            {
                e.CellStyle.ForeColor = SystemColors.ControlText;
                if (mapper.IsRowValid(_selectedTable.Rows[e.RowIndex]))
                {
                    e.CellStyle.BackColor = SystemColors.Window;
                }
                else
                {
                    e.CellStyle.BackColor = SystemColors.Control;
                }
            }
            else
            {
                e.CellStyle.ForeColor = SystemColors.GrayText;
                e.CellStyle.BackColor = SystemColors.Control;
            }
        }

        private void DataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            if (mapper == null)
            {
                // With no mapper the raw source value is shown, looked up by the grid column's
                // DataPropertyName, which holds the source column name.
                e.Value = _selectedTable.Rows[e.RowIndex][_selectedTable.Columns[dataGridView1.Columns[e.ColumnIndex].DataPropertyName]];
                return;
            }

            // In a price column the text is parsed by the mapper; a positive result is shown as a
            // decimal, while zero, a negative result or unparsable text falls back to the original
            // string.
            if (mapper.NativePrice.IsMapped(e.ColumnIndex))
            {
                string val = _selectedTable.Rows[e.RowIndex][_selectedTable.Columns[dataGridView1.Columns[e.ColumnIndex].DataPropertyName]].ToString();
                decimal newpr = mapper.NativePrice.GetPrice(val);
                if (newpr > 0)
                {
                    e.Value = newpr;
                }
                else
                {
                    e.Value = val;
                }
                return;
            }

            e.Value = _selectedTable.Rows[e.RowIndex][_selectedTable.Columns[dataGridView1.Columns[e.ColumnIndex].DataPropertyName]];
        }

        /// <summary>
        /// A table outside a DataSet counts as sheet 0; otherwise its position in the DataSet is
        /// the key for its mapper.
        /// </summary>
        int GetTableIndex(DataTable tbl)
        {
            if (tbl.DataSet == null) return 0;
            return tbl.DataSet.Tables.IndexOf(tbl);
        }

        /// <summary>
        /// Returns null only for a null table; otherwise the mapper for the sheet's index, created
        /// on first request. Display names are checked on every call.
        /// </summary>
        OfferSourceColumnMapper GetMapperByTable(DataTable tbl)
        {
            if (tbl == null) return null;
            int ind = GetTableIndex(tbl);
            OfferSourceColumnMapper mapper = _loader.GetMapper(ind);
            if (mapper == null)
            {
                mapper = _loader.AddMapper(ind);
            }            
            PMWFUtils.CheckMapperDisplayedNames(mapper);                                    
            return mapper;
        }

        int GetSelectedColumnIndex()
        {
            return dataGridView1.CurrentCell.ColumnIndex;
        }
        
        /// <summary>
        /// Disposing a control removes it from the panel, so the loop runs backwards to keep the
        /// remaining indexes valid.
        /// </summary>
        void ResetSheetButtons()
        {
            dataGridView1.RowCount = 0;
            dataGridView1.Columns.Clear();
            for (int ct = flowLayoutPanel1.Controls.Count - 1; ct >= 0; ct--)
            {
                flowLayoutPanel1.Controls[ct].Dispose();
            }
            // One button per sheet, with the sheet's DataTable in Tag for BtnTableSelect_Click.
            DataSet ds = _loader.GetMappingDataSet();
            if (ds == null) return;
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                Button b = new Button();
                b.Height = flowLayoutPanel1.Height - flowLayoutPanel1.Padding.Vertical - flowLayoutPanel1.Margin.Vertical;
                b.Text = ds.Tables[i].TableName;
                b.Tag = ds.Tables[i];
                flowLayoutPanel1.Controls.Add(b);
                b.Click += BtnTableSelect_Click;
            }
            // If no sheet has both rows and columns, nothing is shown and the grid stays empty.
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                DataTable tbl = flowLayoutPanel1.Controls[i].Tag as DataTable;
                if (tbl == null) continue;
                if (tbl.Rows.Count == 0 || tbl.Columns.Count == 0) continue;
                ShowSelectedTable(tbl);
                break;
            }
            // Reading all source rows is offered only until a full preload has been done.
            tsbSourceConnect.Enabled = !_loader.FullPreloaded;
        }

        void ShowSelectedTable(DataTable tbl)
        {
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.Columns.Clear();
           
            dataGridView1.RowCount = 0;

            if (tbl == null) return;

            float colsum = 0f;
            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                DataGridViewTextBoxColumn dc = new DataGridViewTextBoxColumn();
                dc.DataPropertyName = tbl.Columns[i].ColumnName;
                dc.HeaderText = tbl.Columns[i].Caption;
                dc.SortMode = DataGridViewColumnSortMode.Programmatic;
                // DataGridView caps the total FillWeight of its columns, so columns stop being
                // added before 65000. With the default weight of 100 each, 650 columns fit (650 ×
                // 100 = 65000) and the 651st and later ones are dropped.
                if (colsum + dc.FillWeight > 65000f)
                {
                    dc.Dispose();
                    break;
                }
                colsum += dc.FillWeight;                
                dataGridView1.Columns.Add(dc);
            }

            // Rows exist only as a count; CellValueNeeded pulls each value from the table.
            dataGridView1.RowCount = tbl.Rows.Count;

            // The menu is built from this sheet's mapper before _selectedTable changes;
            // ResetColumnHeaders and the button colouring must come after it, since both read
            // _selectedTable.
            InitMenuMapping(GetMapperByTable(tbl));

            _selectedTable = tbl;
            ResetColumnHeaders();
            InvalidateSheetButtons();
        }

        /// <summary>
        /// The button of the sheet on show gets blue text; every other button gets normal text.
        /// </summary>
        void InvalidateSheetButtons()
        {
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                Button b = flowLayoutPanel1.Controls[i] as Button;
                if (b.Tag != null)
                {
                    if (b.Tag.Equals(this._selectedTable))
                    {
                        b.ForeColor = Color.Blue;
                    }
                    else
                    {
                        b.ForeColor = SystemColors.ControlText;
                    }
                }
            }
        }

        public void SetLoader(OfferRowsLoaderExcel loader)
        {
            _loader = loader;
            ResetSheetButtons();
        }

        private void BtnTableSelect_Click(object sender, EventArgs e)
        {       
            ShowSelectedTable((sender as Button).Tag as DataTable);
        }

        /// <summary>
        /// The grid is emptied before the loader rewrites the data, and the sheet buttons are
        /// rebuilt afterwards from the loader's current data set.
        /// </summary>
        void UpdateDocument()
        {
            dataGridView1.RowCount = 0;

            OfferLoadResult res = OfferLoadResult.LoadOk;
            // After a full preload the document is updated from the preloaded rows; otherwise it
            // is filled through FillDocument.
            if (_loader.FullPreloaded)
            {
                res = _loader.UpdateFromPreload();
            }
            else
            {
                res = _loader.FillDocument();
            }
            this.ResetSheetButtons();
            // Column settings are saved only when the load reports LoadOk, but DocumentUpdated is
            // raised whatever the result.
            if (res == OfferLoadResult.LoadOk)
            {
                _loader.WriteSettings();
            }
            DocumentUpdated?.Invoke(this, new EventArgs());
        }


        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;           
            UpdateDocument();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Each field item carries its OfferColumnInfoBase in Tag, so the clicked item names the
        /// field that the selected column is assigned to.
        /// </summary>
        void MenuMapping_Click(object sender, EventArgs e)
        {
            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            if (mapper == null) return;
            OfferColumnInfoBase info = (sender as ToolStripMenuItem).Tag as OfferColumnInfoBase;
            if (info == null) return;
            
            mapper.SetMappedInfo(info, GetSelectedColumnIndex());
            
            ResetColumnHeaders();
            dataGridView1.Invalidate();
        }

        void MenuClear_Click(object sender, EventArgs e)
        {
            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            if (mapper == null) return;
            // A column mapped to a field has that field's mapping cleared. An unmapped column that
            // is the order column has the order index set to -1. Any other column is left
            // unchanged.
            int sel = GetSelectedColumnIndex();
            OfferColumnInfoBase info = mapper.GetMappedInfo(sel);
            if (info == null)
            {
                if (sel == mapper.ColumnOrderIndex)
                {
                    mapper.ColumnOrderIndex = -1;
                }
            }
            else
            {
                info.ClearMapping();
            }

            ResetColumnHeaders();
            dataGridView1.Invalidate();
        }

        void MenuOrderColumnSet_Click(object sender, EventArgs e)
        {
            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            if (mapper == null) return;

            // Only a column that feeds no field may become the order column; otherwise a message
            // asks the user to pick another column or clear the mapping.
            if (mapper.GetMappedInfo(GetSelectedColumnIndex()) == null)
            {
                mapper.ColumnOrderIndex = GetSelectedColumnIndex();
                ResetColumnHeaders();
            }
            else
            {
                MessageBox.Show("Колонка является источником данных. Выберите другую или отмените привязку.");
            }
        }

        /// <summary>
        /// Header text priority: the mapped field's display name, then the order label, then the
        /// source column name. Without a mapper every header shows the column name.
        /// </summary>
        void ResetColumnHeaders()
        {
            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                if (mapper == null)
                {
                    dataGridView1.Columns[i].HeaderText = dataGridView1.Columns[i].DataPropertyName;
                    continue;
                }
                OfferColumnInfoBase inf = mapper.GetMappedInfo(i);
                if (inf == null)
                {
                    if (i == mapper.ColumnOrderIndex)
                    {
                        dataGridView1.Columns[i].HeaderText = Properties.Resources.strOrder;
                    }
                    else
                    {
                        dataGridView1.Columns[i].HeaderText = dataGridView1.Columns[i].DataPropertyName;
                    }
                }
                else
                {
                    dataGridView1.Columns[i].HeaderText = inf.DisplayName;
                }                
            }
        }

        void InitMenuMapping(OfferSourceColumnMapper mapper)
        {
            contextMenuStripMapping.Items.Clear();
            if (mapper == null) return;
            // Required fields get a trailing asterisk. A single-source field that already has a
            // source is disabled. After the fields come the order item, a separator and the reset
            // item.
            OfferColumnInfoBase[] infs = mapper.GetAllInfos();
            for (int i = 0; i < infs.Length; i++)
            {
                ToolStripMenuItem tsi = new ToolStripMenuItem(infs[i].DisplayName);
                if (infs[i].Requied)
                {
                    tsi.Text = tsi.Text + "*";
                }
                if (infs[i].Single && infs[i].HaveSource())
                {
                    tsi.Enabled = false;
                }
                tsi.Tag = infs[i];
                contextMenuStripMapping.Items.Add(tsi);
                tsi.Click += MenuMapping_Click;
            }
            ToolStripMenuItem tsiOrderColumn= new ToolStripMenuItem("Заказ");
            contextMenuStripMapping.Items.Add(tsiOrderColumn);
            tsiOrderColumn.Click += MenuOrderColumnSet_Click;
            contextMenuStripMapping.Items.Add("-");
            ToolStripMenuItem tsic = new ToolStripMenuItem("Сброс");
            contextMenuStripMapping.Items.Add(tsic);
            tsic.Click += MenuClear_Click;
        }

        /// <summary>
        /// The grid and the current sheet are cleared before the loader reads every row from the
        /// document's source path; the rebuilt buttons then show the first non-empty sheet.
        /// </summary>
        private void tsbSourceConnect_Click(object sender, EventArgs e)
        {
            dataGridView1.RowCount = 0;
            dataGridView1.Columns.Clear();
            _selectedTable = null;
            _loader.FullPreload(_loader.Document.GetSourcePath());
            ResetSheetButtons();
        }

        /// <summary>
        /// Mappings change after the menu is built, so each time it opens, every field item's
        /// enabled state is worked out again with the same single-source rule as InitMenuMapping.
        /// </summary>
        private void contextMenuStripMapping_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            for (int i = 0; i < contextMenuStripMapping.Items.Count; i++)
            {
                OfferColumnInfoBase inf = contextMenuStripMapping.Items[i].Tag as OfferColumnInfoBase;
                if (inf != null)
                {
                    if (inf.Single && inf.HaveSource())
                    {
                        contextMenuStripMapping.Items[i].Enabled = false;
                    }
                    else
                    {
                        contextMenuStripMapping.Items[i].Enabled = true;
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            UpdateRefused?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Removes every mapping of the shown sheet through its mapper and redraws the headers to
        /// match.
        /// </summary>
        private void tsbClearMapper_Click(object sender, EventArgs e)
        {
            OfferSourceColumnMapper mapper = GetMapperByTable(_selectedTable);
            if (mapper == null) return;
            mapper.Clear();
            ResetColumnHeaders();
        }
    }
}
