/*
 * Dialog that maps each unlocked target field to a column of one table in a source data set.
 * Choosing a table rebuilds the grid with columns guessed by name; a saved mapping string picks
 * the starting table and, when present, replaces the guesses. On OK the chosen columns are
 * collected into a SourceMappersCollection, and closing is refused while required fields stay
 * unmapped. Otherwise the mapping is cleared from the data set and stored on the selected table.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// The mapping dialog: for one table of the source data set each target field gets a source
    /// column; on OK the mapping is stored on that table as its SourceMappersCollection.
    /// </summary>
    internal class MappingForm : Form
    {
        private readonly DataSet _source;
        private readonly DataField[] _fields;
        private readonly ComboBox _tables = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly DataGridViewComboBoxColumn _sourceColumn = new DataGridViewComboBoxColumn { HeaderText = "Колонка источника" };

        public MappingForm(DataSet source, DataFieldSet targetFields, string initialMappingSettings, string caption, string description)
        {
            _source = source;
            // Locked fields get no row; row i of the grid stands for _fields[i].
            _fields = targetFields.Where(df => !df.Locked).ToArray();
            Text = caption;
            Width = 550;
            Height = 450;
            StartPosition = FormStartPosition.CenterParent;
            _grid.Columns.Add("Field", "Поле");
            _grid.Columns[0].ReadOnly = true;
            _grid.Columns.Add(_sourceColumn);
            Controls.Add(_grid);
            Controls.Add(_tables);
            Controls.Add(new Label { Text = description, Dock = DockStyle.Top, Height = 40 });
            Controls.Add(new PanelDialogResult { Height = 35, Dock = DockStyle.Bottom });
            foreach (DataTable t in source.Tables)
            {
                _tables.Items.Add(t.TableName);
            }
            _tables.SelectedIndexChanged += (s, e) => FillMapping(null);
            SourceMappersCollection initial = new SourceMappersCollection();
            initial.SetSerializeString(initialMappingSettings);
            // Setting the index fires SelectedIndexChanged, which fills the grid by name matching;
            // a stored table index that is out of range falls back to the first table.
            _tables.SelectedIndex = initial.SourceTableIndex < source.Tables.Count ? initial.SourceTableIndex : 0;
            if (!string.IsNullOrEmpty(initialMappingSettings))
            {
                // A saved mapping then overwrites the name-matched grid.
                FillMapping(initialMappingSettings);
            }
        }

        private DataTable SourceTable => _source.Tables[_tables.SelectedIndex];

        private void FillMapping(string settings)
        {
            SourceMappersCollection mappers = new SourceMappersCollection();
            foreach (DataField df in _fields)
            {
                mappers.Add(df);
            }
            mappers.SetSerializeString(settings);
            string[] columns = SourceTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            _sourceColumn.Items.Clear();
            // The empty first item means the field is left unmapped.
            _sourceColumn.Items.Add(string.Empty);
            _sourceColumn.Items.AddRange(columns);
            _grid.Rows.Clear();
            for (int i = 0; i < _fields.Length; i++)
            {
                // mappers[i] belongs to _fields[i] because both were filled in the same order;
                // index is the first column the mapper accepts as its source, or -1 if none.
                int index = Enumerable.Range(0, columns.Length).Where(mappers[i].IsSource).DefaultIfEmpty(-1).First();
                if (settings == null)
                {
                    // Without settings, a column matches when its name equals the field name or
                    // the caption, ignoring case; for example, column "amount" matches a field
                    // named "Amount".
                    index = Array.FindIndex(columns, c => c.Equals(_fields[i].FieldName, StringComparison.CurrentCultureIgnoreCase) || c.Equals(_fields[i].Caption, StringComparison.CurrentCultureIgnoreCase));
                }
                _grid.Rows.Add(_fields[i].Caption, index < 0 ? string.Empty : columns[index]);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (DialogResult != DialogResult.OK)
            {
                return;
            }
            // Commits any pending combo edit, so the last choice is read below.
            _grid.EndEdit();
            SourceMappersCollection mappers = new SourceMappersCollection { SourceTableIndex = _tables.SelectedIndex };
            for (int i = 0; i < _fields.Length; i++)
            {
                SourceMapper mapper = mappers.Add(_fields[i]);
                // An empty or unknown name makes IndexOf return -1, which leaves that field
                // unmapped.
                int index = SourceTable.Columns.IndexOf(_grid.Rows[i].Cells[1].Value as string ?? string.Empty);
                if (index >= 0)
                {
                    mapper.SetSourceIndex(index);
                }
            }
            if (!mappers.IsAllRequiedMapped())
            {
                MessageBox.Show(this, "Не все обязательные поля сопоставлены", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Cancelling the close keeps the dialog open so the user can complete the mapping.
                e.Cancel = true;
                return;
            }
            SourceMappersCollection.ClearMapping(_source);
            SourceTable.ExtendedProperties[SourceMappersCollection.SOURCE_MAPPER_PROPERTY] = mappers;
        }
    }
}
