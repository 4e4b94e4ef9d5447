/*
 * Adapts the object list grid for a data browser. It hides the bottom panel, selects whole rows
 * and adds a filter box to the toolbar. The box's text goes to FilterTextChanged on every change;
 * that method does nothing unless a derived class overrides it.
 */
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Помощник браузера данных: таблица над списком объектов со строкой фильтра
    /// </summary>
    public class BrowserHelperObjectListComponent : ListObjectGridControl
    {
        private readonly ToolStripTextBox _tbFilter = new ToolStripTextBox();

        public BrowserHelperObjectListComponent()
        {
            BottomPanel.Visible = false;
            Grid.RowHeadersVisible = false;
            Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _tbFilter.ToolTipText = "Фильтр";
            // Raised on every keystroke, so an override runs once per character typed or deleted.
            _tbFilter.TextChanged += (s, e) => FilterTextChanged(_tbFilter.Text);
            toolStrip1.Items.Add(new ToolStripLabel("Фильтр"));
            toolStrip1.Items.Add(_tbFilter);
        }

        public GingerAppManager AppManager
        {
            get { return _appManager; }
            set { _appManager = value; }
        }

        public void SetList(IGingerObjectList list)
        {
            List = list;
        }

        public void SetFocusToFirst()
        {
            Grid.Focus();
            // Moves the current cell to row 0 in the first displayed column, keeping the
            // horizontal scroll. If no cell is displayed, FirstDisplayedCell is null and only the
            // focus changes.
            if (Grid.RowCount > 0 && Grid.FirstDisplayedCell != null)
                Grid.CurrentCell = Grid[Grid.FirstDisplayedCell.ColumnIndex, 0];
        }

        protected virtual void FilterTextChanged(string filterText)
        {
        }
    }
}
