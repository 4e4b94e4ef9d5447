/*
 * Tests standalone WinForms controls and helpers without an app manager. One test saves and
 * restores grid column layout through SettingsManager and through a width string. Others check the
 * custom autocomplete's matching rules and the numeric box's key filtering and formatting on
 * leave. The last one narrows a table browser with a filter builder and then clears the filter.
 */
using System;
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Data;
using Xunit;

namespace GingerWinForms.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Each column's Name and DataPropertyName are the same, so the layout helpers can match
        /// columns by either.
        /// </summary>
        static DataGridView NewGrid(params string[] names)
        {
            DataGridView grid = new DataGridView();
            foreach (string name in names)
                grid.Columns.Add(new DataGridViewTextBoxColumn() { Name = name, DataPropertyName = name });
            return grid;
        }

        [Fact]
        public void ColumnsLayout_SavedThroughSettings_RestoresWidthOrderAndVisibility()
        {
            SettingsManager settings = new SettingsManager();
            DataGridView grid = NewGrid("Partner", "Name", "Price");
            grid.Columns["Price"].Width = 150;
            grid.Columns["Name"].Visible = false;
            // The saved set and the restored set are both created with ID 7.
            SettingFieldsSet saved = new SettingFieldsSet(7);
            GridUtils.ColumnsLayoutSave(grid, saved);
            settings.SettingFieldsStore(saved);

            // The columns are created in a different order, so the assertions below show that the
            // layout is matched by name: Partner returns to display index 0, Name to 1 and Price
            // to 2.
            DataGridView restored = NewGrid("Name", "Price", "Partner");
            SettingFieldsSet sfs = new SettingFieldsSet(7);
            settings.SettingFieldsRestore(sfs);
            GridUtils.ColumnsLayoutRestore(restored, sfs);

            Assert.Equal(150, restored.Columns["Price"].Width);
            Assert.Equal(0, restored.Columns["Partner"].DisplayIndex);
            Assert.Equal(1, restored.Columns["Name"].DisplayIndex);
            Assert.Equal(2, restored.Columns["Price"].DisplayIndex);
            Assert.False(restored.Columns["Name"].Visible);

            // ширины строкой (как OfferRowsViewControl хранит их в строковом свойстве)
            restored.Columns["Price"].Width = 60;
            // A width string taken from the original grid sets Price back from 60 to 150.
            GridUtils.SetColumnsWithSerializeString(restored, GridUtils.GetColumnsWidthSerializeString(grid));
            Assert.Equal(150, restored.Columns["Price"].Width);
            // A null string must be accepted without an exception; nothing else is checked.
            GridUtils.SetColumnsWithSerializeString(restored, null);
        }

        [Fact]
        public void AutoComplete_MatchesByStartOrAnyPart_IgnoringCaseAndRepeats()
        {
            TextBoxCustomAutoComplete tb = new TextBoxCustomAutoComplete();
            // "chanel" repeats "Chanel" apart from case and is dropped, so only the first spelling
            // is offered.
            tb.AddValues(new[] { "Chanel", "chanel", "Dior", "Coco Chanel" });
            // Without AnyPart only prefixes match, so "Coco Chanel" is not found here.
            Assert.Equal(new[] { "Chanel" }, tb.FindValues("cha"));
            tb.AnyPart = true;
            Assert.Equal(new[] { "Chanel", "Coco Chanel" }, tb.FindValues("CHA"));
            // An empty query returns nothing even in AnyPart mode.
            Assert.Empty(tb.FindValues(string.Empty));
            tb.ClearValues();
            Assert.Empty(tb.FindValues("cha"));
        }

        /// <summary>
        /// Exposes the protected key-press and leave handlers so the test can call them directly.
        /// </summary>
        class NumericBox : NumericTextBox
        {
            public bool Press(char c)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(c);
                OnKeyPress(e);
                // True means the key was let through, that is, the handler did not mark it
                // Handled.
                return !e.Handled;
            }

            public void Leave() => OnLeave(EventArgs.Empty);
        }

        [Fact]
        public void NumericTextBox_AcceptsNumberCharsAndFormatsOnLeave()
        {
            // The separator comes from the current culture, so the test holds whatever culture it
            // runs under.
            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            NumericBox tb = new NumericBox() { Format = "0.00" };
            Assert.True(tb.Press('5'));
            Assert.False(tb.Press('x'));
            // '.' is accepted while the text holds no decimal separator yet.
            Assert.True(tb.Press('.'));
            tb.Text = "12" + sep + "5";
            // Once the text holds a decimal separator, a ',' press is refused.
            Assert.False(tb.Press(','));
            tb.Leave();
            // On leave the value 12.5 is rewritten with the "0.00" format in the current culture.
            Assert.Equal(12.5m.ToString("0.00"), tb.Text);

            tb.IntegerValue = true;
            tb.Format = null;
            Assert.False(tb.Press('.'));
            tb.Text = "7" + sep + "6";
            tb.Leave();
            // With IntegerValue and no Format, 7.6 becomes "8", so the value is rounded, not cut
            // off.
            Assert.Equal("8", tb.Text);
        }

        [Fact]
        public void TableBrowser_FilterBuilderNarrowsRowsAndTotals()
        {
            DataTable table = new DataTable("Offers");
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add("Chanel 5");
            table.Rows.Add("Dior");
            table.Rows.Add("Coco Chanel");
            // The field set is built from the table's columns and then filled from the table.
            DataFieldSet dfs = new DataFieldSet(table);
            dfs.UpdateFromTable(table);
            TableBrowserDataView view = new TableBrowserDataView();
            view.GridView.SetDataFields(dfs);
            view.GridView.SetDataView(new DataView(table));
            DataFieldsFilterBuilder builder = new DataFieldsFilterBuilder();
            builder.SetDataFields(dfs);
            view.SetFilterBuilder(builder);
            Assert.Equal(3, view.Grid.RowCount);

            // The lowercase "chanel" keeps "Chanel 5" and "Coco Chanel" and drops "Dior": 3 rows
            // become 2. Clear brings back all 3.
            builder.QuickFilter(new[] { "chanel" });
            Assert.Equal(2, view.Grid.RowCount);
            builder.Clear();
            Assert.Equal(3, view.Grid.RowCount);
        }
    }
}
