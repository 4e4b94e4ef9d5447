/*
 * Builds a small configuration in memory: a Name string field, a Quant Int32 field, and a virtual
 * table controller 50 over both. It loads them with ConfigurationLoaderFileProject into a manager
 * whose home is a fresh temp folder. The test then opens the main form and adds rows straight into
 * the controller's table. Finally it opens the data browser and types a digit into the
 * quick-filter box to check which rows remain.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using Xunit;

namespace GingerWinForms.Tests
{
    public class DataBrowserFilterTests
    {
        // The data browser's quick filter on a number column keeps the rows whose number holds the typed digits.
        [Fact]
        public void DataBrowser_quick_filter_on_number_column_keeps_matching_rows()
        {
            GingerAppManager app = new GingerAppManager();
            // A GUID-named folder keeps this test's home apart from any other run.
            app.SetHomePath(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gwf-" + Guid.NewGuid().ToString("N"))).FullName);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            // The loader is bound to the manager with an empty source item; the configuration
            // comes from the bytes below.
            loader.SetAppManager(app, new ConfigSourceItem());
            // DataFieldsID lists fields 51 and 52 in that order, so Name is column 0 and Quant
            // column 1.
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(@"<Configuration>
  <ConfigDataField><ID>51</ID><ColumnName>Name</ColumnName><ValueType>0</ValueType><DataTypeName>System.String</DataTypeName></ConfigDataField>
  <ConfigDataField><ID>52</ID><ColumnName>Quant</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int32</DataTypeName></ConfigDataField>
  <ConfigDataTableController><ID>50</ID><DisplayName>Товары</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerVirtual</ControllerTypeName><DataFieldsID>51,52</DataFieldsID></ConfigDataTableController>
</Configuration>")));
            using (GingerMainForm form = new GingerMainForm { AppManager = app })
            {
                form.Show();
                // A virtual controller has no database behind it, so the rows are added to its
                // table directly.
                DataTable goods = ((IDataTableController)app.GetDataController(50)).Table;
                goods.Rows.Add("Молоко", 17);
                goods.Rows.Add("Сыр", 2);
                // Opens the browser for controller 50 as the active tab, which is fetched on the
                // next line.
                app.ViewDataTableController(50);
                Control browser = (Control)app.VisualComponentsManager.GetActiveTabObject();
                DataGridView grid = browser.Controls.OfType<DataGridView>().Single();
                // Putting the current cell in column 1 makes the quick filter work on Quant.
                grid.CurrentCell = grid.Rows[0].Cells[1];
                // Setting the text filters right away: "7" is held in 17 but not in 2, so only one
                // row remains.
                browser.Controls.OfType<Panel>().Single().Controls.OfType<TextBox>().Single().Text = "7";
                Assert.Equal(1, grid.RowCount);
                // Cell [0, 0] is column 0 of the first row, the Name of the remaining good.
                Assert.Equal("Молоко", grid[0, 0].Value);
            }
        }
    }
}
