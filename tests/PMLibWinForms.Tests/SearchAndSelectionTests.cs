/*
 * Each test starts the program over the shared Database configuration, sometimes altered, plus
 * View. Ordered quantities put offer rows into the selection, and OpenView opens the selection
 * view through menu item 61 and returns its result grid. ProductColumn finds the grid's product
 * column, which one test presses with a synthetic mouse event to run the product selector. The
 * last test swaps in the OfferRows schema read from the shipped configuration file, which it finds
 * by walking up from the test's base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using GingerWinForms;
using RaltaTec;
using Xunit;
using static PMLibWinForms.Tests.OfferScreensTests;
using static PMLibWinForms.Tests.SelectionScreensTests;

namespace PMLibWinForms.Tests
{
    // The selection view and the search result grid over the database offer service.
    public class SearchAndSelectionTests
    {
        // "Выбранные записи" as configured, opened from the menu
        static readonly string View = Item("ConfigGingerComponent", 60, "PMLibWinForms.OfferRowsSelectionViewGingerComponent", "OfferServiceConfigID", "7")
            + "<ConfigMenuItem><ID>61</ID><DisplayName>Выбранные записи</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>60</ComponentID></ConfigMenuItem>";

        /// <summary>
        /// Executes menu item 61, then requires exactly one selection component on the form and
        /// exactly one result grid inside it.
        /// </summary>
        static DataGridView OpenView(OfferServiceDB svc, GingerMainForm form)
        {
            svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(61));
            return All(All(form).OfType<OfferRowsSelectionViewGingerComponent>().Single()).OfType<OfferSearchResultGridControl>().Single().Grid;
        }

        /// <summary>
        /// The product column is the only column of the label-entity-action-buttons type; Single
        /// throws if there is none or more than one.
        /// </summary>
        static int ProductColumn(DataGridView grid)
        {
            return grid.Columns.OfType<DataGridViewLableEntityActionButtonsColumn>().Single().Index;
        }

        [Fact]
        public void SelectionView_DatabaseService_ShowsTheOrderedRows()
        {
            OfferServiceDB svc = StartDb(out GingerMainForm form, View);
            using (form)
            {
                // Index 1 of document 1 is RowID 2, code A-2. Ordering only that row leaves a
                // selection of one row whose first entry is A-2.
                svc.OfferDocuments[0].Rows[1].OrderQuantaty = 2;
                DataGridView grid = OpenView(svc, form);
                Assert.Equal(1, grid.RowCount);
                Assert.Equal("A-2", svc.GetOfferSelectionRow(0).NativeID);
            }
        }

        // The select button of the product column pressed with the mouse: the product selector opens and the chosen
        // product is written to the row.
        [Fact]
        public void SearchGrid_SelectButton_DefinesTheRowsProduct()
        {
            // Puts SetOfferRowDefineProductCommandID 103 into the service properties just before
            // EngineInLocalFile. The tags are written escaped because the properties are stored as
            // escaped XML inside ServiceProperties. Command 103 is the UPDATE of ProductID.
            OfferServiceDB svc = StartDb(out GingerMainForm form, View, Database.Replace("&lt;EngineInLocalFile&gt;",
                "&lt;SetOfferRowDefineProductCommandID&gt;103&lt;/SetOfferRowDefineProductCommandID&gt;&lt;EngineInLocalFile&gt;"));
            using (form)
            {
                // Index 1 of document 2 is RowID 4, whose ProductID is 0, so the row starts
                // without a product.
                IOfferRow gucci = svc.OfferDocuments[1].Rows[1];
                gucci.OrderQuantaty = 1;
                DataGridView grid = OpenView(svc, form);
                int c = ProductColumn(grid);
                // The button width is taken as the row height capped at 20 pixels.
                int w = Math.Min(grid.Rows[0].Height, 20);
                // Puts the press in the middle of the second w-wide slot from the cell's right
                // edge, one pixel to the left. For example, a width of 200 and w of 20 give 200 -
                // 40 + 10 - 1 = 169, at half the row's height.
                DataGridViewCellMouseEventArgs press = new DataGridViewCellMouseEventArgs(c, 0, grid.Columns[c].Width - 2 * w + w / 2 - 1, grid.Rows[0].Height / 2, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Modal<Form>(() =>
                {
                    // Mouse handling on a cell is protected, so OnMouseDown and then the grid's
                    // OnCellContentClick are invoked by reflection, in the order a real click
                    // raises them.
                    typeof(DataGridViewCell).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid[c, 0], new object[] { press });
                    typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(c, 0) });
                }, dlg =>
                {
                    // Pressing this word narrows the selector's list so that its first item is
                    // product 103.
                    Word(dlg, "bloom");
                    All(dlg).OfType<ListView>().Single().SelectedIndices.Add(0);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                // The choice reaches the row through command 103, so the row's ProductID becomes
                // 103.
                Assert.Equal(103L, Convert.ToInt64(gucci.ProductID));
            }
        }

        // The offer rows table as the shipped configuration creates it; the import writes its rows without a product.
        [Fact]
        public void SearchGrid_RowWithoutProduct_ShippedSchema_IsShown()
        {
            // Walks up from the test's base directory to the folder that holds the solution file.
            // At the root GetDirectoryName returns null and the next Path.Combine throws, so a
            // missing solution file fails the test with an exception.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Enterprise.sln")))
                root = Path.GetDirectoryName(root);
            // Takes the shipped CREATE TABLE OfferRows text up to the next '<', that is, to the
            // end of the script element.
            string shipped = Regex.Match(File.ReadAllText(Path.Combine(root, "GingerPM", "Configuration.xml")), "CREATE TABLE OfferRows [^<]*").Value;
            // Replaces the test schema with the shipped one and inserts two rows. The second
            // insert names no ProductID, so that column takes whatever the shipped schema gives
            // it.
            string database = Regex.Replace(Database, "CREATE TABLE OfferRows [^<]*", shipped + "; INSERT INTO OfferRows (RowID, DocID, NativeID, NativeName, NativePrice, ProductID) VALUES (1, 1, 'A-1', 'Dior Sauvage EDP 60ml', 4200, 101);"
                + " INSERT INTO OfferRows (RowID, DocID, NativeID, NativeName, NativePrice) VALUES (2, 1, 'A-2', 'Gucci Bloom EDP 30ml', 3100)");
            OfferServiceDB svc = StartDb(out GingerMainForm form, View, database);
            using (form)
            {
                svc.OfferDocuments[0].Rows[0].OrderQuantaty = 1;
                svc.OfferDocuments[0].Rows[1].OrderQuantaty = 1;
                DataGridView grid = OpenView(svc, form);
                int c = ProductColumn(grid);
                // Row 0 has ProductID 101, which the product column formats as that product's name
                // from Goods.
                Assert.Equal("Dior Sauvage EDP 60 ml", grid[c, 0].FormattedValue);
                Assert.False(svc.OfferDocuments[0].Rows[1].Defined);
                // The row without a product is not defined, yet its product cell must still
                // produce a formatted value instead of null.
                Assert.NotNull(grid[c, 1].FormattedValue);
            }
        }
    }
}
