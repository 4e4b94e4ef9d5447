/*
 * Edits a serialized markup list as a grid of three decimal columns. SetValue parses the string
 * into _list and binds a DataTable built from it; GetValue commits the open cell edit, rebuilds
 * _list from the table and serializes it again. SetValue must come first, because GetValue casts
 * the grid's DataSource to DataTable.
 */
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Редактор строки наценок (SelfOfferAverageList): от цены - множитель и надбавка
    /// </summary>
    public class FormAverageListEditor : Form, IGingerStringEditor
    {
        private SelfOfferAverageList _list = new SelfOfferAverageList();
        private DataGridView grid = new DataGridView { Dock = DockStyle.Fill };
        private Label lblDescription = new Label { Dock = DockStyle.Top, Height = 30 };

        /// <summary>
        /// Таблица правок для наценок: от цены, множитель, надбавка
        /// </summary>
        internal static DataTable ToTable(SelfOfferAverageList lst)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("От цены", typeof(decimal));
            tbl.Columns.Add("Множитель", typeof(decimal));
            tbl.Columns.Add("Надбавка", typeof(decimal));
            // Column order here fixes the indexes FromTable reads: 0 is from price, 1 is
            // multiplier, 2 is surcharge.
            foreach (SelfOfferAverage a in lst)
                tbl.Rows.Add(a.MinPrice, a.Koefficient, a.Average);
            return tbl;
        }

        internal static void FromTable(DataTable tbl, SelfOfferAverageList lst)
        {
            // The list is rebuilt from scratch, so items removed in the grid disappear; rows
            // marked Deleted are skipped because reading their values throws.
            lst.Clear();
            foreach (DataRow row in tbl.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;
                // Each item is created with lst as its second constructor argument, and 0, 1 and 0
                // are passed as the ValueAsDecimal fallbacks for the three cells.
                lst.Add(new SelfOfferAverage(row[0].ValueAsDecimal(0), lst) { Koefficient = row[1].ValueAsDecimal(1), Average = row[2].ValueAsDecimal(0) });
            }
        }

        public FormAverageListEditor()
        {
            Text = "Наценки";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(400, 300);
            Controls.Add(grid);
            Controls.Add(lblDescription);
            Controls.Add(new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 });
        }

        public string Caption { get { return Text; } set { Text = value; } }

        public string Description { get { return lblDescription.Text; } set { lblDescription.Text = value; } }

        public GingerContext Context { get; } = new GingerContext();

        public void SetValue(string val)
        {
            _list.FromSerializeString(val);
            grid.DataSource = ToTable(_list);
        }

        public string GetValue()
        {
            // Commits the cell being typed in so its value reaches the DataTable before the table
            // is read.
            grid.EndEdit();
            FromTable((DataTable)grid.DataSource, _list);
            return _list.ToSerializeString();
        }
    }
}
