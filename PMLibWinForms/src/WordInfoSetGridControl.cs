/*
 * A virtual-mode grid that shows one row per item of a WordInfoCollectionEx. It stores no cell
 * values: CellValueNeeded reads each cell from the collection by row index, and CellFormatting
 * sets text colours and button captions. Assigning WordInfos subscribes the grid to the
 * collection's events. A collection change rebuilds the row count, while a content or selection
 * change repaints a single row. The constructor adds no columns, so ResetWordInfoColumns must
 * build them, because every handler identifies columns by index 0 to 3.
 */
using GingerWinForms;
using RaltaTec.ZenlaToCore;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public class WordInfoSetGridControl : DataGridView
    {
        DataGridViewCheckBoxColumn _columnCheck;
        DataGridViewImageColumn _columnState;
        DataGridViewTextBoxColumn _columnLexems;
        DataGridViewButtonColumn _columnEdit;
        WordInfoCollectionEx _collection;

        /// <summary>
        /// Handlers are detached from the previous collection before the new one is attached, so a
        /// replaced collection can no longer repaint this grid. A null collection leaves the grid
        /// with zero rows.
        /// </summary>
        void SetCollection(WordInfoCollectionEx collection)
        {
            if (_collection != null)
            {
                _collection.CollectionChanged -= WodInfoCollection_CollectionChanged;
                _collection.ContentChanged -= WordInfoCollection_ContentChanged;
                _collection.SelectionChanged -= WordInfoCollection_SelectionChanged;
            }
            _collection = collection;
            if (_collection == null)
            {
                ResetList();
                return;
            }

            _collection.CollectionChanged += WodInfoCollection_CollectionChanged;
            _collection.ContentChanged += WordInfoCollection_ContentChanged;
            _collection.SelectionChanged += WordInfoCollection_SelectionChanged;

            ResetList();
        }

        private void WordInfoCollection_SelectionChanged(object sender, WordInfoEventArgs e)
        {
            // Row index equals collection index because virtual rows map one to one onto items. An
            // item that is not found gives -1 and is skipped by the range check.
            var rowIndex = _collection.IndexOf(e.Info);
            if (rowIndex >= 0 & rowIndex < RowCount)
                InvalidateRow(rowIndex);
        }

        private void WordInfoCollection_ContentChanged(object sender, WordInfoEventArgs e)
        {
            var rowIndex = _collection.IndexOf(e.Info);
            if(rowIndex >= 0 & rowIndex < RowCount)          
                InvalidateRow(rowIndex);
        }
        
        /// <summary>
        /// Items may have been added or removed, so the row count is rebuilt instead of repainting
        /// one row.
        /// </summary>
        private void WodInfoCollection_CollectionChanged(object sender, EventArgs e)
        {
            ResetList();
        }

        /// <summary>
        /// The handlers depend on this column order: 0 check box, 1 state image, 2 word text, 3
        /// edit button. Hiding the check column leaves it at index 0, so those indices stay valid.
        /// </summary>
        public void ResetWordInfoColumns(bool hideCheckColumn = false)
        {
            Columns.Clear();
            _columnCheck = new DataGridViewCheckBoxColumn();
            _columnCheck.Width = 25;
            _columnCheck.Resizable = DataGridViewTriState.False;
            Columns.Add(_columnCheck);

            _columnState = new DataGridViewImageColumn();
            _columnState.Width = 25;
            _columnState.Resizable = DataGridViewTriState.False;
            _columnState.ReadOnly = true;
            Columns.Add(_columnState);

            _columnLexems = new DataGridViewTextBoxColumn();
            _columnLexems.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _columnLexems.ReadOnly = true;
            Columns.Add(_columnLexems);

            _columnEdit = new DataGridViewButtonColumn();
            _columnEdit.Width = 25;
            _columnEdit.Resizable = DataGridViewTriState.False;
            Columns.Add(_columnEdit);

            if(hideCheckColumn)
            {
                _columnCheck.Visible = false;
            }
        }

        private void ResetList()
        {
            // In virtual mode, setting RowCount is what creates the rows. Their values arrive
            // later through CellValueNeeded. Invalidate makes cells query again even when the
            // count is unchanged.
            if (_collection == null)
            {
                RowCount = 0;
                return;
            }

            RowCount = _collection.Count;
            Invalidate();
        }

        /// <summary>
        /// Raised for the edit button and for a state-column click on a Removed item.
        /// </summary>
        public event EventHandler<WordInfoEventArgs> EditWordInfo;

        public event EventHandler<WordInfoEventArgs> WordInfoStateChanged;

        public event EventHandler<WordInfoEventArgs> SaveWordInfo;

        public WordInfoSetGridControl()
        {
            this.VirtualMode = true;
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.AllowUserToResizeRows = false;
            this.AllowUserToOrderColumns = false;
            this.AllowUserToOrderColumns = false;
            this.RowHeadersVisible = false;
            this.ColumnHeadersVisible = false;       
            this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.BackgroundColor = SystemColors.Window;
            
            this.CellValueNeeded += WordInfoSetGridControl_CellValueNeeded;
            this.CellContentClick += WordInfoSetGridControl_CellContentClick;
            this.CellFormatting += WordInfoSetGridControl_CellFormatting;
        }

        /// <summary>
        /// Adds the header height, when headers are visible, to every row's height. For example,
        /// hidden headers and three rows 22 high give 66. A caller can use this to size the grid to
        /// fit its rows.
        /// </summary>
        public int GetPreferedHeight()
        {
            int height = 0;

            if (ColumnHeadersVisible)
                height = ColumnHeadersHeight;

            for (int i = 0; i < RowCount; i ++)
            {
                height += Rows[i].Height;
            }
            return height;        
        }

        private void WordInfoSetGridControl_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= WordInfos.Count)
                return;

            if(e.ColumnIndex == 2)
            {
                // Only Required and Ignored get their own colour; other states keep the default
                // style. The selection colour is set too, so the colour survives row highlighting.
                if(WordInfos[e.RowIndex].State == WordInfoState.Required)
                {
                    e.CellStyle.ForeColor = System.Drawing.Color.DarkBlue;
                    e.CellStyle.SelectionForeColor = System.Drawing.Color.DarkBlue;
                }
                else if(WordInfos[e.RowIndex].State == WordInfoState.Ignored)
                {
                    e.CellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    e.CellStyle.SelectionForeColor = System.Drawing.Color.DarkGray;
                }
            }

            // CellValueNeeded supplies nothing for column 3, so the button caption comes only from
            // here. It is "+" when SynonimID is 0 and "..." otherwise.
            if(e.ColumnIndex == 3)
            {
                if (WordInfos[e.RowIndex].SynonimID == 0)
                    e.Value = "+";
                else
                    e.Value = "...";
            }
        }

        private void WordInfoSetGridControl_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= WordInfos.Count)
                return;

            // The toggle goes through SetSelectedWithEvent instead of assigning Selected directly.
            if(e.ColumnIndex == 0) //check selected (apply)
            {
                WordInfos[e.RowIndex].SetSelectedWithEvent(!WordInfos[e.RowIndex].Selected);
            }
            if(e.ColumnIndex == 1)
            {
                // A Removed item opens the editor and its state stays unchanged. Any other
                // non-Initial state, Ignored included, goes back to Initial, and Initial becomes
                // Required.
                if (WordInfos[e.RowIndex].State == WordInfoState.Removed)
                {
                    EditWordInfo?.Invoke(this, new WordInfoEventArgs(WordInfos[e.RowIndex]));
                    return;
                }
                else if (WordInfos[e.RowIndex].State != WordInfoState.Initial)
                {
                    WordInfos[e.RowIndex].ApplyState(WordInfoState.Initial);                  
                }
                else
                {
                    WordInfos[e.RowIndex].ApplyState(WordInfoState.Required);
                }
                // SaveWordInfo is raised before WordInfoStateChanged, both with the same item.
                SaveWordInfo?.Invoke(this, new WordInfoEventArgs(WordInfos[e.RowIndex]));
                WordInfoStateChanged?.Invoke(this, new WordInfoEventArgs(WordInfos[e.RowIndex]));
            }
            else if (e.ColumnIndex == 3)
            {
                EditWordInfo?.Invoke(this, new WordInfoEventArgs(WordInfos[e.RowIndex]));                
            }
        }

        private void WordInfoSetGridControl_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= WordInfos.Count)
                return;

            if (e.ColumnIndex == 0)
                e.Value = WordInfos[e.RowIndex].Selected;

            else if (e.ColumnIndex == 1)
            {
                // Each known state maps to its own image; any other state shows no image.
                if (WordInfos[e.RowIndex].State == WordInfoState.Required)
                    e.Value = PMLibWinForms.Properties.Resources.element_ok;
                else if (WordInfos[e.RowIndex].State == WordInfoState.Ignored)
                    e.Value = PMLibWinForms.Properties.Resources.element_stop;
                else if(WordInfos[e.RowIndex].State == WordInfoState.Initial)
                    e.Value = PMLibWinForms.Properties.Resources.element;
                else if(WordInfos[e.RowIndex].State == WordInfoState.Removed)
                    e.Value = PMLibWinForms.Properties.Resources.element_new;
                else
                    e.Value = null;
            }
            else if (e.ColumnIndex == 2)            
                e.Value = WordInfos[e.RowIndex].OutputWords.ToDisplayString(", ");             
        }

        public WordInfoCollectionEx WordInfos
        {
            get { return _collection; }
            // The setter goes through SetCollection so that event subscriptions follow the
            // assigned collection.
            set { SetCollection(value); }
        }
    }
}
