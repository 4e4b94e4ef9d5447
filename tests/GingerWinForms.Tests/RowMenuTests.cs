/*
 * Tests a data-browser row menu against a SQLite database. ConfigXml declares a connector on
 * data.db, select commands for three tables, and an UPDATE command with parameters @RecID and
 * @RecVal. It also declares controllers and entities for old brands and brands, and a goods
 * controller whose OldBrand and Brand fields point at those entities; Brand also names the UPDATE
 * command. A component sets Brand from OldBrand, and a "Действия" menu owned by controller 50 has
 * one child that runs that component. The test creates and fills the tables, opens the goods
 * browser, and runs the menu item on the second row.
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
    public class RowMenuTests
    {
        // The SQLite database's goods with an old and a new brand (entities over the two brand tables), and a row menu item
        // (owner: the goods) running the project's component that sets the new brand by the old one's name.
        const string ConfigXml = @"<Configuration>
  <ConfigDataConnector><ID>1</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName><ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties></ConfigDataConnector>
  <ConfigCommand><ID>2</ID><DisplayName>Старые бренды</DisplayName><DataConnectorID>1</DataConnectorID><Method>0</Method><Syntax>0</Syntax><CommandText>SELECT ID, Name FROM OldBrands</CommandText></ConfigCommand>
  <ConfigCommand><ID>3</ID><DisplayName>Бренды</DisplayName><DataConnectorID>1</DataConnectorID><Method>0</Method><Syntax>0</Syntax><CommandText>SELECT ID, Name FROM Brands</CommandText></ConfigCommand>
  <ConfigCommand><ID>4</ID><DisplayName>Товары</DisplayName><DataConnectorID>1</DataConnectorID><Method>0</Method><Syntax>0</Syntax><CommandText>SELECT ID, Name, OldBrand, Brand FROM Goods</CommandText></ConfigCommand>
  <ConfigCommand><ID>5</ID><DisplayName>Запись бренда</DisplayName><DataConnectorID>1</DataConnectorID><Method>6</Method><Syntax>0</Syntax><CommandText>UPDATE Goods SET Brand = @RecVal WHERE ID = @RecID</CommandText><ParametersID>6,7</ParametersID></ConfigCommand>
  <ConfigParameter><ID>6</ID><ParameterName>@RecID</ParameterName><ConfigCommandID>5</ConfigCommandID><ParameterDataTypeName>System.Int64</ParameterDataTypeName></ConfigParameter>
  <ConfigParameter><ID>7</ID><ParameterName>@RecVal</ParameterName><ConfigCommandID>5</ConfigCommandID><ParameterDataTypeName>System.Int64</ParameterDataTypeName></ConfigParameter>
  <ConfigDataTableController><ID>43</ID><DisplayName>Старые бренды</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName><DataConnectorID>1</DataConnectorID><PrimaryKey>ID</PrimaryKey><CommandSelectID>2</CommandSelectID></ConfigDataTableController>
  <ConfigDataTableController><ID>44</ID><DisplayName>Бренды</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName><DataConnectorID>1</DataConnectorID><PrimaryKey>ID</PrimaryKey><CommandSelectID>3</CommandSelectID></ConfigDataTableController>
  <ConfigEntityInfo><ID>45</ID><DisplayName>Старый бренд</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>43</DataControllerID><KeyDataPropertyName>ID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>
  <ConfigEntityInfo><ID>46</ID><DisplayName>Бренд</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>44</DataControllerID><KeyDataPropertyName>ID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>
  <ConfigDataField><ID>51</ID><ColumnName>ID</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int64</DataTypeName></ConfigDataField>
  <ConfigDataField><ID>52</ID><ColumnName>Name</ColumnName><ValueType>0</ValueType><DataTypeName>System.String</DataTypeName></ConfigDataField>
  <ConfigDataField><ID>56</ID><ColumnName>OldBrand</ColumnName><ValueType>5</ValueType><DataTypeName>System.Int64</DataTypeName><ConfigEntityID>45</ConfigEntityID></ConfigDataField>
  <ConfigDataField><ID>57</ID><ColumnName>Brand</ColumnName><ValueType>5</ValueType><DataTypeName>System.Int64</DataTypeName><ConfigEntityID>46</ConfigEntityID><ConfigInEditCommandID>5</ConfigInEditCommandID><ConfigInEditKeyFieldName>ID</ConfigInEditKeyFieldName></ConfigDataField>
  <ConfigDataTableController><ID>50</ID><DisplayName>Товары</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName><DataConnectorID>1</DataConnectorID><PrimaryKey>ID</PrimaryKey><CommandSelectID>4</CommandSelectID><DataFieldsID>51,52,56,57</DataFieldsID></ConfigDataTableController>
  <ConfigGingerComponent><ID>53</ID><DisplayName>Бренд по названию</DisplayName><ComponentTypeName>GingerCore.SetEntityByDisplayValueComponent, GingerCore</ComponentTypeName><ComponentProperties>&lt;Properties&gt;&lt;SourceEntityFieldName&gt;OldBrand&lt;/SourceEntityFieldName&gt;&lt;TargetEntityFieldName&gt;Brand&lt;/TargetEntityFieldName&gt;&lt;/Properties&gt;</ComponentProperties></ConfigGingerComponent>
  <ConfigMenuItem><ID>54</ID><DisplayName>Действия</DisplayName><OwnerCategory>2</OwnerCategory><OwnerObjectID>50</OwnerObjectID><Action>0</Action></ConfigMenuItem>
  <ConfigMenuItem><ID>55</ID><DisplayName>Бренд по названию</DisplayName><ParentMenuItemID>54</ParentMenuItemID><OwnerCategory>2</OwnerCategory><OwnerObjectID>50</OwnerObjectID><Action>14</Action><ComponentID>53</ComponentID></ConfigMenuItem>
</Configuration>";

        [Fact]
        public void DataBrowser_runs_the_tables_row_menu_item_on_the_selected_row()
        {
            // Each run gets its own temp home for the manager.
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gwf-" + Guid.NewGuid().ToString("N"))).FullName);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            // The configuration loads before the tables exist.
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(ConfigXml)));
            // The data: old brand 7 is 'Dior', brands 3 and 4 are 'Chanel' and 'Dior', and goods 1
            // and 2 both have OldBrand 7 and no Brand.
            Assert.True(((DataConnectorFile.DataConnectorLite)app.GetDataConnector(1)).ExecuteSQLText("CREATE TABLE OldBrands (ID INTEGER PRIMARY KEY, Name TEXT); INSERT INTO OldBrands VALUES (7, 'Dior'); "
                + "CREATE TABLE Brands (ID INTEGER PRIMARY KEY, Name TEXT); INSERT INTO Brands VALUES (3, 'Chanel'), (4, 'Dior'); "
                + "CREATE TABLE Goods (ID INTEGER PRIMARY KEY, Name TEXT, OldBrand INT, Brand INT); INSERT INTO Goods VALUES (1, 'Sauvage', 7, NULL), (2, 'Fahrenheit', 7, NULL)"));
            // Called only after the tables exist; the two entities read their rows through
            // controllers 43 and 44.
            app.LoadEntityManagers();
            using (GingerMainForm form = new GingerMainForm { AppManager = app })
            {
                form.Show();
                // Opens the browser for goods controller 50; its toolbar gets the menu owned by
                // that controller.
                app.ViewDataTableController(50);
                Control browser = (Control)app.VisualComponentsManager.GetActiveTabObject();
                DataGridView grid = browser.Controls.OfType<DataGridView>().Single();
                // Selects the second grid row. The final assertion expects only the good with ID 2
                // to change, so this is the row the menu item acts on.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                // The top-level "Действия" item comes from menu item 54, owned by controller 50.
                ToolStripMenuItem menu = browser.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Действия");
                // Its first drop-down entry is item 55, which runs component 53 on the current
                // row.
                menu.DropDownItems[0].PerformClick();
                DataTable goods = new DataTable();
                // The result is read straight from the database through the connector, not from
                // the grid.
                app.GetDataConnector(1).FillTable(goods, "SELECT Brand FROM Goods ORDER BY ID");
                // Trace for good 2: OldBrand 7 has the name 'Dior', the brand named 'Dior' has ID
                // 4, and command 5 writes 4 for @RecID 2. Good 1 was not selected and keeps NULL.
                Assert.Equal(new object[] { DBNull.Value, 4 }, goods.Rows.Cast<DataRow>().Select(r => r[0]));
            }
        }
    }
}
