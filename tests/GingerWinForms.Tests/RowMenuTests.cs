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
    // A row component: doubles the quantity of the row it is run on.
    public class TestRowComponent : IGingerExecutableDataRowComponent
    {
        public static object Result;
        public int ConfigID { get; private set; }
        public GingerAppManager AppManager { get; private set; }
        public bool SetAppManager(GingerAppManager value, ConfigItem config) { AppManager = value; ConfigID = config.ID; return true; }
        public string GetDisplayName() => "Удвоить";
        public string GetDescription() => string.Empty;
        public IDataTableController TableController { get; set; }
        public DataRow Row { get; set; }
        public void Execute() { Result = Row["Name"] + " " + (int)Row["Qty"] * 2; }
        public GingerContext ExecuteContext { get; } = new GingerContext();
        public bool ExecuteResult => true;
        public void Release() { }
        public void Dispose() { }
    }

    public class RowMenuTests
    {
        // A table controller held in memory with a row menu item (owner: the table) running the row component.
        const string ConfigXml = @"<Configuration>
  <ConfigDataField><ID>51</ID><ColumnName>Name</ColumnName><ValueType>0</ValueType><DataTypeName>System.String</DataTypeName></ConfigDataField>
  <ConfigDataField><ID>52</ID><ColumnName>Qty</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int32</DataTypeName></ConfigDataField>
  <ConfigDataTableController><ID>50</ID><DisplayName>Товары</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerVirtual</ControllerTypeName><DataFieldsID>51,52</DataFieldsID></ConfigDataTableController>
  <ConfigGingerComponent><ID>53</ID><DisplayName>Удвоить</DisplayName><ComponentTypeName>GingerWinForms.Tests.TestRowComponent, GingerWinForms.Tests</ComponentTypeName></ConfigGingerComponent>
  <ConfigMenuItem><ID>54</ID><DisplayName>Действия</DisplayName><OwnerCategory>2</OwnerCategory><OwnerObjectID>50</OwnerObjectID><Action>0</Action></ConfigMenuItem>
  <ConfigMenuItem><ID>55</ID><DisplayName>Удвоить</DisplayName><ParentMenuItemID>54</ParentMenuItemID><OwnerCategory>2</OwnerCategory><OwnerObjectID>50</OwnerObjectID><Action>14</Action><ComponentID>53</ComponentID></ConfigMenuItem>
</Configuration>";

        [Fact]
        public void DataBrowser_runs_the_tables_row_menu_item_on_the_selected_row()
        {
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gwf-" + Guid.NewGuid().ToString("N"))).FullName);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(ConfigXml)));
            using (GingerMainForm form = new GingerMainForm { AppManager = app })
            {
                form.Show();
                DataTable goods = ((IDataTableController)app.GetDataController(50)).Table;
                goods.Rows.Add("Молоко", 5);
                goods.Rows.Add("Сыр", 2);
                app.ViewDataTableController(50);
                Control browser = (Control)app.VisualComponentsManager.GetActiveTabObject();
                DataGridView grid = browser.Controls.OfType<DataGridView>().Single();
                grid.CurrentCell = grid.Rows[1].Cells[0];
                ToolStripMenuItem menu = browser.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Действия");
                menu.DropDownItems[0].PerformClick();
                Assert.Equal("Сыр 4", TestRowComponent.Result);
            }
        }
    }
}
