/*
 * Lists each table of the given DataSet as its name with the row count in parentheses, all checked
 * at first, and GetSelected maps the checked list positions back to tables by index. SetDataSet
 * must be called before GetSelected, which reads the stored data set.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Lets the user tick the tables of a data set (e.g. the sheets of a workbook) to use.
    /// </summary>
    public class DataTablesSelectForm : Form
    {
        private readonly Label _description = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private DataSet _dataSet;

        public DataTablesSelectForm()
        {
            Width = 400;
            Height = 350;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(_list);
            Controls.Add(_description);
            // Added last, so the button panel docks first along the bottom and the list fills
            // above it.
            Controls.Add(new PanelDialogResult { Height = 35, Dock = DockStyle.Bottom });
        }

        public string Description
        {
            get { return _description.Text; }
            set { _description.Text = value; }
        }

        public void SetDataSet(DataSet ds)
        {
            _dataSet = ds;
            _list.Items.Clear();
            foreach (DataTable t in ds.Tables)
            {
                // List position i is table index i, which GetSelected depends on.
                _list.Items.Add(string.Format("{0} ({1})", t.TableName, t.Rows.Count), true);
            }
        }

        public DataTable[] GetSelected()
        {
            return _list.CheckedIndices.Cast<int>().Select(i => _dataSet.Tables[i]).ToArray();
        }
    }
}
