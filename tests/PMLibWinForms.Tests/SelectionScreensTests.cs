/*
 * Tests the selection, search-by-word, by-product and matrix screens, and holds helpers the search
 * tests also use: Database, StartDb, Item, Modal and Word. Database is an open Configuration with
 * a SQLite connector, three seeded tables, offer service 7 over commands 100 to 106, and product
 * service 9 over controller 10. StartDb closes that configuration after a test's own items, loads
 * it into a fresh program and shows the main form. Modal answers dialogs that would otherwise
 * block the test, and Word, Shown and Key drive controls directly. The order-rows test uses
 * OfferScreensTests.Start instead of the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;
using Xunit;
using static PMLibWinForms.Tests.OfferScreensTests;

namespace PMLibWinForms.Tests
{
    // Selection, search-by-word, by-product and matrix screens of PMLibWinForms over the program's offer service in the main window.
    public class SelectionScreensTests
    {
        static string Cmd(int id, int method, string text, params string[] parameters)
        {
            // IDs stay apart from the next command's IDs only while a command has at most ten
            // parameters, since id*10+10 equals (id+1)*10.
            return "<ConfigCommand><ID>" + id + "</ID><DisplayName>c" + id + "</DisplayName><DataConnectorID>1</DataConnectorID><Method>" + method + "</Method><Syntax>0</Syntax><CommandText>" + text + "</CommandText><ParametersID>"
                + string.Join(",", parameters.Select((p, i) => id * 10 + i)) + "</ParametersID></ConfigCommand>"
                + string.Concat(parameters.Select((p, i) => "<ConfigParameter><ID>" + (id * 10 + i) + "</ID><ParameterName>@" + p.Split(':')[0] + "</ParameterName><ConfigCommandID>" + id
                    + "</ConfigCommandID><ParameterDataTypeName>System." + p.Split(':')[1] + "</ParameterDataTypeName></ConfigParameter>"));
        }

        /// <summary>
        /// Builds a component element of the given kind. The display name is the type's last dot
        /// segment, so "PMLibWinForms.ProductMatrixViewComponent" shows as
        /// "ProductMatrixViewComponent". ", PMLibWinForms" is appended to the type, so only types
        /// of that assembly can be named. Properties go through Props as name/value pairs.
        /// </summary>
        internal static string Item(string kind, int id, string type, params string[] props)
        {
            return "<" + kind + "><ID>" + id + "</ID><DisplayName>" + type.Split('.').Last() + "</DisplayName><ComponentTypeName>" + type + ", PMLibWinForms</ComponentTypeName><ComponentProperties>"
                + Props(props) + "</ComponentProperties></" + kind + ">";
        }

        /// <summary>
        /// The value type code is passed through as given, and the data type name is prefixed with
        /// "System.".
        /// </summary>
        static string Field(int id, string column, int valueType, string type)
        {
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type + "</DataTypeName></ConfigDataField>";
        }

        // Price lists of two suppliers kept in the SQLite database, their rows defined against the products (goods) list.
        internal static readonly string Database = "<Configuration>"
            + "<ConfigGingerComponent><ID>2</ID><DisplayName>Проверка БД</DisplayName><ComponentTypeName>DataConnectorFile.TesterDatabaseLite, DataConnectorFile</ComponentTypeName></ConfigGingerComponent>"
            + "<ConfigDataConnector><ID>1</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName>"
            + "<ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties><DatabaseTesterComponentID>2</DatabaseTesterComponentID></ConfigDataConnector>"
            + "<ConfigTableCheck><ID>3</ID><DataConnectorID>1</DataConnectorID><TableName>Goods</TableName><CreateScript>CREATE TABLE Goods (ProductID INTEGER PRIMARY KEY, ProductName TEXT);"
            + " INSERT INTO Goods VALUES (101, 'Dior Sauvage EDP 60 ml'), (102, 'Chanel Chance EDT 100 ml'), (103, 'Gucci Bloom EDP 30 ml')</CreateScript></ConfigTableCheck>"
            + "<ConfigTableCheck><ID>4</ID><DataConnectorID>1</DataConnectorID><TableName>OfferDocs</TableName><CreateScript>CREATE TABLE OfferDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerName TEXT);"
            + " INSERT INTO OfferDocs VALUES (1, '2026-12-01', 'Альфа'), (2, '2026-12-02', 'Бета')</CreateScript></ConfigTableCheck>"
            + "<ConfigTableCheck><ID>5</ID><DataConnectorID>1</DataConnectorID><TableName>OfferRows</TableName><CreateScript>CREATE TABLE OfferRows (RowID INTEGER PRIMARY KEY, DocID INT, NativeID TEXT, NativeName TEXT, NativePrice NUMERIC, ProductID INT);"
            + " INSERT INTO OfferRows VALUES (1, 1, 'A-1', 'Dior Sauvage EDP 60ml', 4200, 101), (2, 1, 'A-2', 'Chanel Chance EDT 100ml', 5400, 102),"
            + " (3, 2, 'B-1', 'Sauvage Dior edp 60 ml', 4100, 101), (4, 2, 'B-2', 'Gucci Bloom EDP 30ml', 3100, 0)</CreateScript></ConfigTableCheck>"
            + "<ConfigService><ID>7</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferServiceDB, RaltaTec</ServiceTypeName><ServiceProperties>"
            + Props("VisualManagerTypeName", "PMLibWinForms.OffersVisualComponentManager, PMLibWinForms", "DocumentTypeID", "8", "ProductServiceID", "9",
                "SelectOfferTitlesTableCommandID", "100", "SelectOfferRowsCommandID", "101", "DataFieldsID", "31,32,33,34,35,36", "UseAppManagerToShowOffer", "true", "EngineInLocalFile", "true")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>8</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
            + Props("OfferServiceID", "7", "FieldNamePartnerName", "PartnerName")
            + "</ControllerProperties><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><DocumentDateFieldName>DocDate</DocumentDateFieldName>"
            + "<CommandSelectRowID>106</CommandSelectRowID><DataFieldsID>20,21,22</DataFieldsID><ChildComponents>42,43</ChildComponents></ConfigDocument>"
            + Field(20, "DocID", 1, "Int64") + Field(21, "DocDate", 3, "DateTime") + Field(22, "PartnerName", 0, "String")
            + Field(31, "RowID", 1, "Int32") + Field(32, "DocID", 1, "Int32") + Field(33, "NativeID", 0, "String") + Field(34, "NativeName", 0, "String") + Field(35, "NativePrice", 2, "Decimal") + Field(36, "ProductID", 1, "Int32")
            + "<ConfigEntityInfo><ID>11</ID><DisplayName>Товар</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><KeyDataPropertyName>ProductID</KeyDataPropertyName><DisplayDataPropertyName>ProductName</DisplayDataPropertyName><DataControllerID>10</DataControllerID></ConfigEntityInfo>"
            + "<ConfigEntityInfo><ID>12</ID><DisplayName>Название</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><KeyDataPropertyName>NativeName</KeyDataPropertyName></ConfigEntityInfo>"
            + "<ConfigService><ID>9</ID><DisplayName>Номенклатура</DisplayName><ServiceTypeName>GingerCore.ProductService, GingerCore</ServiceTypeName><ServiceProperties>" + Props("ProductControllerID", "10") + "</ServiceProperties></ConfigService>"
            + "<ConfigDataTableController><ID>10</ID><DisplayName>Товары</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
            + "<DataConnectorID>1</DataConnectorID><PrimaryKey>ProductID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>102</CommandSelectID></ConfigDataTableController>"
            + Cmd(100, 0, "SELECT DocID FROM OfferDocs ORDER BY DocID")
            + Cmd(101, 0, "SELECT RowID, DocID, NativeID, NativeName, NativePrice, ProductID FROM OfferRows WHERE DocID = @DocID ORDER BY RowID", "DocID:Int32")
            + Cmd(102, 0, "SELECT ProductID, ProductName FROM Goods ORDER BY ProductID")
            + Cmd(103, 2, "UPDATE OfferRows SET ProductID = @ProductID WHERE RowID = @RowID", "ProductID:Int32", "RowID:Int32")
            + Cmd(106, 5, "SELECT DocID, DocDate, PartnerName FROM OfferDocs WHERE DocID = @DocID", "DocID:Int64");

        // Program start over the database with the screens' configuration items.
        internal static OfferServiceDB StartDb(out GingerMainForm form, string items, string database = null)
        {
            // Each call gets its own GUID-named temporary directory as the program's home.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pmsel_" + Guid.NewGuid().ToString("N"))).FullName;
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(home);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            // Loads the base configuration (Database, or the override when given), then the test's
            // items, then the closing tag the base leaves off; Load must report success.
            Assert.True(loader.Load(System.Text.Encoding.UTF8.GetBytes((database ?? Database) + items + "</Configuration>")));
            // Checks the connectors and their table checks before any service loads; on failure
            // the program's log is shown.
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            // Services load before entity managers, and both load before the form is created over
            // the program.
            app.LoadServices();
            app.LoadEntityManagers();
            form = new GingerMainForm { AppManager = app };
            // Showing the form and pumping pending messages creates its handles and layout before
            // a test works with its controls.
            form.Show();
            Application.DoEvents();
            OfferServiceDB svc = app.GetService(7) as OfferServiceDB;
            // The 'as' cast gives null if service 7 is of another type, which this assertion
            // catches. The count must be 2, one document per OfferDocs row.
            Assert.True(svc != null && svc.OfferDocuments.Count == 2, app.GetLogString());
            return svc;
        }

        // Runs the modal dialog that open() shows and lets act() work in it once it is visible.
        internal static void Modal<T>(Action open, Action<T> act) where T : Form
        {
            // Holds an exception thrown by act so it can be rethrown once open() has returned,
            // rather than escaping inside the dialog's message loop.
            Exception error = null;
            // A WinForms timer ticks on the UI thread, and the modal dialog's message loop keeps
            // pumping ticks while open() blocks, so act can work the dialog's controls.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Looks for the first visible modal form of type T; until one appears, each
                    // 100 ms tick returns.
                    T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
                    if (dlg == null)
                        return;
                    // The timer is stopped before act, so act runs at most once.
                    timer.Stop();
                    // If act fails, the dialog is closed so that open() returns and the error can
                    // be rethrown.
                    try { act(dlg); }
                    catch (Exception ex) { error = ex; dlg.Close(); }
                };
                timer.Start();
                // Blocks until the dialog closes. If open() shows no modal dialog, act never runs
                // and the method returns without error.
                open();
            }
            if (error != null)
                throw error;
        }

        // The save dialog: the file name typed and saved. The program then opens the written file with the desktop's
        // program for it, which Mono cannot do here (Win32Exception).
        static void SaveAs(Action open, string file)
        {
            // The save is expected to end in a Win32Exception. Assert.Throws makes any other
            // outcome fail inside open(), and that failure is not caught by Modal.
            Modal<Form>(() => Assert.Throws<System.ComponentModel.Win32Exception>(open), dlg =>
            {
                // The file name is typed into the first combo box with the drop-down style.
                All(dlg).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                // The ampersand is stripped from the button text because it only marks the
                // mnemonic.
                All(dlg).OfType<Button>().Single(b => b.Text.Replace("&", "") == "Save").PerformClick();
            });
        }

        // A word of the name pressed: the words pressed are the conditions of the search.
        internal static void Word(Control screen, string word)
        {
            // The word is matched case-insensitively, and Single requires exactly one button with
            // that word.
            All(screen).OfType<WordInfoButton>().Single(b => b.Info.InputWord.Equals(word, StringComparison.OrdinalIgnoreCase)).PerformClick();
        }

        // The texts a list shows in a column.
        static string[] Shown(ListView list, string column)
        {
            int c = list.Columns.Cast<ColumnHeader>().Single(h => h.Text == column).Index;
            // The list is virtual, so rows are read by index up to VirtualListSize instead of
            // through an item collection; texts are trimmed before comparison.
            return Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].SubItems[c].Text.Trim()).ToArray();
        }

        static void Key(ToolStripItem item, Keys key)
        {
            // Key handling is protected, so OnKeyDown is invoked by reflection. The item must be a
            // ToolStripControlHost, which a ToolStripTextBox is, or the call throws.
            typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { new KeyEventArgs(key) });
        }

        // The document window's rows: an order typed in the quantity column, the sum, the ordered-only and word filters,
        // the standard order file written through its save dialog; the ordered rows form the selection pane.
        [Fact]
        public void RowsView_OrderFiltersAndOrderFile_SelectionFollowsOrder()
        {
            OfferService svc = Start(out GingerMainForm form, out IOfferDocument doc);
            using (form)
            {
                // The Excel writer is registered before the document is shown.
                svc.AppManager.AddExporter(new DataServices.ExcelConvertWriter());
                svc.VisualManager.ShowOfferDocument(doc);
                OfferRowsViewControl rows = All(form).OfType<OfferRowsViewControl>().Single();
                DataGridView grid = All(rows).OfType<DataGridView>().Single();
                int quant = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Заказ").Index;
                // The quantity is typed as text into the quantity column; the next line checks
                // that it reaches the row as the decimal 2.
                grid[quant, 1].Value = "2";
                Assert.Equal(2m, doc.Rows[1].OrderQuantaty);
                // The sum is the quantity times the row's price: 2 ordered giving 8 400.00 means a
                // price of 4 200, printed with a space between thousands.
                Assert.EndsWith("Сумма заказа:  8 400.00.", All(rows).OfType<Label>().Single(l => l.Name == "lblTotalInfo").Text);

                ToolStrip tools = All(rows).OfType<ToolStrip>().First();
                // The ordered-only button leaves the single ordered row.
                tools.Items.OfType<ToolStripButton>().Single(b => b.Text == "Заказ").PerformClick();
                Assert.Equal(1, grid.RowCount);
                ToolStripTextBox filter = tools.Items.OfType<ToolStripTextBox>().Single();
                filter.Text = "gucci";
                // The filter applies on Return, which is sent through Key because no real key
                // press arrives.
                Key(filter, Keys.Return);
                Assert.Equal(1, grid.RowCount);
                // The count alone does not show which row remains, so the name of row 0 is
                // checked.
                Assert.Equal("Gucci Bloom EDP 30ml", rows.GetOfferRow(0).NativeName);

                string file = Path.Combine(svc.GetDataPath(), "order.xlsx");
                ToolStripDropDownItem export = tools.Items.OfType<ToolStripDropDownItem>().Single(b => b.Text == "Выгрузить заказ");
                // The standard item of the export drop-down opens the save dialog that SaveAs
                // answers with the file path.
                SaveAs(() => export.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Стандартный").PerformClick(), file);
                using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(file)))
                    Assert.Equal(new object[] { "A-2", "Dior Sauvage EDP 60 ml", 2d }, new[] { 1, 3, 4 }.Select(c => p.Workbook.Worksheets[1].Cells[2, c].Value));

                // the selection pane opened by the offer service and the configured one from the menu
                svc.VisualManager.ShowRowsSelection();
                ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
                loader.SetAppManager(svc.AppManager, new ConfigSourceItem());
                // This configuration is loaded into the already running program; component 60
                // names offer service 1 and menu item 61 opens it.
                Assert.True(loader.Load(System.Text.Encoding.UTF8.GetBytes("<Configuration>" + Item("ConfigGingerComponent", 60, "PMLibWinForms.OfferRowsSelectionViewGingerComponent", "OfferServiceConfigID", "1")
                    + "<ConfigMenuItem><ID>61</ID><DisplayName>Выборка</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>60</ComponentID></ConfigMenuItem></Configuration>")));
                svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(61));
                OfferSearchResultGridControl[] selected = All(form).OfType<OfferRowsSelectionView>().Select(v => All(v).OfType<OfferSearchResultGridControl>().Single()).ToArray();
                Assert.Equal(2, selected.Length);
                // Each pane must list exactly one row, A-2.
                Assert.All(selected, g => Assert.Equal("A-2", Assert.Single(g.ResultList).NativeID));
                doc.Rows[1].OrderQuantaty = 0;
                // Clearing the quantity empties both lists without reopening them, so the panes
                // follow order changes as they happen.
                Assert.All(selected, g => Assert.Empty(g.ResultList));
            }
        }

        // Matrix of the products: three best prices per product over both suppliers (a configured screen from the menu),
        // and the supplier's own rows against the best price (a child of the price list document).
        [Fact]
        public void ProductMatrix_BestPricesPerProduct()
        {
            // Component 40 is opened by menu item 41. Component 42 is one of document 8's child
            // components in Database, so it appears when a price list is shown.
            OfferServiceDB svc = StartDb(out GingerMainForm form, Item("ConfigGingerComponent", 40, "PMLibWinForms.ProductMatrixViewComponent", "OfferServiceID", "7", "ProductDataControllerID", "10", "ProductIDFieldName", "ProductID")
                + "<ConfigMenuItem><ID>41</ID><DisplayName>Матрица</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>40</ComponentID></ConfigMenuItem>"
                + Item("ConfigGingerComponent", 42, "PMLibWinForms.OfferRowsProductMatrixViewComponent", "ProductDataControllerID", "10", "ProductIDFieldName", "ProductID"));
            using (form)
            {
                svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(41));
                ProductMatrixViewComponent matrix = All(form).OfType<ProductMatrixViewComponent>().Single();
                // Reads a cell by the column bound to a data property, so the checks do not depend
                // on column order.
                Func<int, string, object> cell = (row, name) => matrix.Grid[matrix.Grid.GetColumnByDataProperty(name).Index, row].Value;
                // One row for each of the three products in Goods.
                Assert.Equal(3, matrix.Grid.RowCount);
                // Product 101 is offered twice: 4100 in document 2 and 4200 in document 1, the
                // lower price in the first place.
                Assert.Equal(new object[] { 101L, 2, 4100m, "Бета", 4200m, "Альфа" }, new[] { "ProductID", "OfferTotals", "OfferPrice1", "OfferPart1", "OfferPrice2", "OfferPart2" }.Select(n => cell(0, n)));
                Assert.Equal(new object[] { 1, 5400m }, new[] { "OfferTotals", "OfferPrice1" }.Select(n => cell(1, n)));
                // Product 103's only offer row has ProductID 0, so it counts no offers.
                Assert.Equal(0, cell(2, "OfferTotals"));

                svc.VisualManager.ShowOfferDocument(svc.OfferDocuments[0]);
                OfferRowsProductMatrixViewComponent own = All(form).OfType<OfferRowsProductMatrixViewComponent>().Single();
                cell = (row, name) => own.Grid[own.Grid.GetColumnByDataProperty(name).Index, row].Value;
                // Document 1 has two rows.
                Assert.Equal(2, own.Grid.RowCount);
                // Product 101: the own price of 4200 is above the best price of 4100, so there is
                // no best-price mark.
                Assert.Equal(new object[] { 101L, 4200m, 4100m, false }, new[] { "ProductID", "CurrentOfferPrice", "OfferPrice1", "BestPriceMark" }.Select(n => cell(0, n)));
                // Product 102's only offer is the supplier's own at 5400, so it is marked as the
                // best price.
                Assert.Equal(new object[] { 102L, 5400m, true }, new[] { "ProductID", "CurrentOfferPrice", "BestPriceMark" }.Select(n => cell(1, n)));
            }
        }

        // Offers of one product: the list that follows the row entered in the price list, the suggest helper that follows the
        // product put in the program's context, and the field editor that picks an offer code for the product of its context.
        [Fact]
        public void OffersOfProduct_ListHelperAndFieldEditor()
        {
            // Component 43 is also a child of document 8. Component 44 is opened by menu item 45.
            // Component 46 suggests an OfferRowID for product entity 11. Component 47 edits a
            // field from the ProductID in its context.
            OfferServiceDB svc = StartDb(out GingerMainForm form, Item("ConfigGingerComponent", 43, "PMLibWinForms.OfferRowsViewChildComponent")
                + Item("ConfigGingerComponent", 44, "PMLibWinForms.OfferRowsByProductListView", "OfferServiceID", "7")
                + "<ConfigMenuItem><ID>45</ID><DisplayName>Предложения товара</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>44</ComponentID><Container>2</Container></ConfigMenuItem>"
                + Item("ConfigGingerComponent", 46, "PMLibWinForms.SelectOfferByProductHelperComponent", "OfferServiceID", "7", "ProductEntityID", "11", "SuggestKey", "OfferRowID")
                + Item("ConfigGingerComponent", 47, "PMLibWinForms.SelectOfferByProductFieldEditorComponent", "OfferServiceID", "7", "ProductIDContextName", "ProductID"));
            using (form)
            {
                GingerAppManager app = svc.AppManager;
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(45));
                OfferRowsByProductListView byProduct = All(form).OfType<OfferRowsByProductListView>().Single();
                app.HelperView(46);
                // HelperView opens helper 46, and Helpers then holds its instance under the same
                // ID.
                SelectOfferByProductHelperComponent helper = (SelectOfferByProductHelperComponent)app.Helpers[46];

                svc.VisualManager.ShowOfferDocument(svc.OfferDocuments[0]);
                OfferRowsViewChildComponent rows = All(form).OfType<OfferRowsViewChildComponent>().Single();
                // The child component sits on a tab page of a TabControl, and its tab is made the
                // selected one.
                TabControl tabs = (TabControl)rows.Parent.Parent;
                tabs.SelectedTab = (TabPage)rows.Parent;
                DataGridView grid = All(rows).OfType<DataGridView>().Single();
                // Row 0 of document 1 is RowID 1, product 101.
                grid.CurrentCell = grid[1, 0];
                // With auto-search pressed, the by-product list follows the current row's product.
                All(rows).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Single(i => i.Name == "tsbAutoSearch").PerformClick();
                Assert.Equal(new[] { "Бета", "Альфа" }, Shown(byProduct, "Поставщик"));
                // Product 101's two offers: the second partner's at 4100 is listed first, then the
                // first partner's at 4200.
                Assert.Equal(new[] { "4 100.00", "4 200.00" }, Shown(byProduct, "Цена"));

                // the defined marker puts the row's product into the program's context
                typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 1) });
                ListView helperList = All(helper).OfType<ListView>().Single();
                // Row 1 is RowID 2, product 102, which only the first partner offers.
                Assert.Equal(new[] { "Альфа" }, Shown(helperList, "Поставщик"));
                object suggested = null;
                helper.OnSuggest += (s, e) => suggested = e.Context["OfferRowID"];
                helperList.SelectedIndices.Add(0);
                helper.Suggest();
                // The suggested OfferRowID is 2, the RowID of that single offer.
                Assert.Equal(2, suggested);

                DataFieldWithCustomEditor field = new DataFieldWithCustomEditor { EditorComponentID = 47 };
                object value = null;
                // Runs the field editor with product 101 in its context; EditCustomDataField must
                // return true and hands back the chosen value.
                Modal<Form>(() => Assert.True(app.EditCustomDataField(field, null, out value, new GingerContext("ProductID", 101))), dlg =>
                {
                    ListView offers = All(dlg).OfType<ListView>().Single();
                    Assert.Equal(new[] { "Бета", "Альфа" }, Shown(offers, "Поставщик"));
                    offers.SelectedIndices.Add(1);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                // Index 1 is the 4200 offer, RowID 1.
                Assert.Equal(1, value);
            }
        }

        // Products picked by the words of an offer name: the suggest helper following the name in the program's context,
        // the field editor with the name in its context, and the selector run on a price row that defines the row's product.
        [Fact]
        public void ProductsByWords_HelperFieldEditorAndDefiningSelector()
        {
            // Component 48 suggests products for the NativeName in the program's context.
            // Component 49 is a field editor searching by NativeName. Component 50, opened by menu
            // item 51, writes the chosen product through command 103.
            OfferServiceDB svc = StartDb(out GingerMainForm form, Item("ConfigGingerComponent", 48, "PMLibWinForms.SelectProductByOfferServicetHelperSuggestableComponent", "OfferServiceID", "7", "NativeNameEntityID", "12")
                + Item("ConfigGingerComponent", 49, "PMLibWinForms.SelectProductByWordFieldEditorComponent", "OfferServiceID", "7", "FieldNameWithSearchName", "NativeName")
                + Item("ConfigGingerComponent", 50, "PMLibWinForms.ProductSelectByContextComponent", "OfferServiceID", "7", "FieldNameWithSearchName", "NativeName", "OnSelectCommandExecuteCommandID", "103")
                + "<ConfigMenuItem><ID>51</ID><DisplayName>Определить товар</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>50</ComponentID></ConfigMenuItem>");
            using (form)
            {
                GingerAppManager app = svc.AppManager;
                app.HelperView(48);
                SelectProductByOfferServicetHelperSuggestableComponent helper = (SelectProductByOfferServicetHelperSuggestableComponent)app.Helpers[48];
                app.GlobalContextAdd("NativeName", "Sauvage Dior edp 60 ml");
                ListView products = All(helper).OfType<ListView>().Single();
                // Nothing is listed until a word of the name is pressed.
                Assert.Equal(0, products.VirtualListSize);
                Word(helper, "sauvage");
                Assert.Equal(1, products.VirtualListSize);
                Assert.Equal("Dior Sauvage EDP 60 ml", products.Items[0].Text);
                object suggested = null;
                helper.OnSuggest += (s, e) => suggested = e.Context["ProductID"];
                products.SelectedIndices.Add(0);
                helper.Suggest();
                // Product IDs come back as long values, so 101L is expected rather than 101.
                Assert.Equal(101L, suggested);

                DataFieldWithCustomEditor field = new DataFieldWithCustomEditor { EditorComponentID = 49 };
                object value = null;
                Modal<Form>(() => Assert.True(app.EditCustomDataField(field, null, out value, new GingerContext("NativeName", "Chanel Chance EDT 100ml"))), dlg =>
                {
                    ListView list = All(dlg).OfType<ListView>().Single();
                    Word(dlg, "chance");
                    Assert.Equal("Chanel Chance EDT 100 ml", list.Items[0].Text);
                    list.SelectedIndices.Add(0);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                // The editor's context holds the name of RowID 2, and the chosen product is 102.
                Assert.Equal(102L, value);

                IOfferRow gucci = svc.OfferDocuments[1].Rows[1];
                // Index 1 of document 2 is RowID 4, which has no product; its context goes to the
                // selector, whose command 103 updates that row.
                Modal<Form>(() => app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(51), gucci.GetContext()), dlg =>
                {
                    ListView list = All(dlg).OfType<ListView>().Single();
                    Word(dlg, "bloom");
                    list.SelectedIndices.Add(0);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                System.Data.DataTable defined = new System.Data.DataTable();
                // Reads the row back through connector 1, so the check sees what the UPDATE wrote
                // to the database.
                app.GetDataConnector(1).FillTable(defined, "SELECT ProductID FROM OfferRows WHERE RowID = 4");
                Assert.Equal(103L, Convert.ToInt64(defined.Rows[0][0]));
            }
        }

        // Offers picked by the words of a name: the field editor with the name in its context, the suggest helper following
        // the name in the program's context, and the selector run on a request line that writes the offer code into it.
        [Fact]
        public void OffersByWords_FieldEditorHelperAndSelector()
        {
            // Component 52 is a field editor over the NativeName context. Component 53 suggests an
            // OfferRowID for the global NativeName. Component 54, opened by menu item 55, searches
            // by the request's Name and writes through command 104. The Requests table holds one
            // line with OfferRowID NULL.
            OfferServiceDB svc = StartDb(out GingerMainForm form, Item("ConfigGingerComponent", 52, "PMLibWinForms.SelectOfferByWordFieldEditorComponent", "OfferServiceID", "7", "NativeNameContextFieldName", "NativeName")
                + Item("ConfigGingerComponent", 53, "PMLibWinForms.SelectOfferByWordHelperSuggestableComponent", "OfferServiceID", "7", "ListenName", "NativeName", "SuggestKey", "OfferRowID", "NativeNameEntityID", "12")
                + Item("ConfigGingerComponent", 54, "PMLibWinForms.OfferSelectByContextComponent", "OfferServiceID", "7", "FieldNameWithSearchName", "Name", "OnSelectCommandExecuteCommandID", "104", "OfferRowIDParameterContextName", "OfferRowID")
                + "<ConfigMenuItem><ID>55</ID><DisplayName>Подобрать предложение</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>54</ComponentID></ConfigMenuItem>"
                + "<ConfigTableCheck><ID>56</ID><DataConnectorID>1</DataConnectorID><TableName>Requests</TableName><CreateScript>CREATE TABLE Requests (ID INT, Name TEXT, OfferRowID INT); INSERT INTO Requests VALUES (1, 'Gucci Bloom', NULL)</CreateScript></ConfigTableCheck>"
                + Cmd(104, 2, "UPDATE Requests SET OfferRowID = @OfferRowID WHERE ID = @ID", "OfferRowID:Int32", "ID:Int32"));
            using (form)
            {
                GingerAppManager app = svc.AppManager;
                DataFieldWithCustomEditor field = new DataFieldWithCustomEditor { EditorComponentID = 52 };
                object value = null;
                Modal<Form>(() => Assert.True(app.EditCustomDataField(field, null, out value, new GingerContext("NativeName", "Dior Sauvage"))), dlg =>
                {
                    Word(dlg, "sauvage");
                    ListView list = All(dlg).OfType<ListView>().Single();
                    // Both partners offer a matching row, and the second partner's, RowID 3, is
                    // listed first.
                    Assert.Equal(new[] { "Бета", "Альфа" }, Shown(list, "Поставщик"));
                    list.SelectedIndices.Add(0);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                // Index 0 was chosen, so the value is RowID 3.
                Assert.Equal(3, value);

                app.HelperView(53);
                SelectOfferByWordHelperSuggestableComponent helper = (SelectOfferByWordHelperSuggestableComponent)app.Helpers[53];
                app.GlobalContextAdd("NativeName", "Chanel Chance");
                Word(helper, "chance");
                ListView offers = All(helper).OfType<ListView>().Single();
                Assert.Equal(new[] { "Chanel Chance EDT 100ml" }, Shown(offers, "Товар"));
                object suggested = null;
                helper.OnSuggest += (s, e) => suggested = e.Context["OfferRowID"];
                offers.SelectedIndices.Add(0);
                helper.Suggest();
                // The only offer matching that word is RowID 2.
                Assert.Equal(2, suggested);

                GingerContext request = new GingerContext("ID", 1);
                // The request context carries ID for the command's @ID and Name as the search
                // text, because FieldNameWithSearchName is "Name".
                request.Add("Name", "Gucci Bloom");
                Modal<Form>(() => app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(55), request), dlg =>
                {
                    Word(dlg, "bloom");
                    All(dlg).OfType<ListView>().Single().SelectedIndices.Add(0);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                System.Data.DataTable picked = new System.Data.DataTable();
                app.GetDataConnector(1).FillTable(picked, "SELECT OfferRowID FROM Requests WHERE ID = 1");
                // The offer chosen is RowID 4. Command 104 writes it through the parameter named
                // by OfferRowIDParameterContextName.
                Assert.Equal(4L, Convert.ToInt64(picked.Rows[0][0]));
            }
        }

        // The selector run with no row-ID parameter name configured passes the offer code as RowID.
        [Fact]
        public void OfferSelectByContext_NoRowIDName_PassesRowID()
        {
            // Unlike the previous test, no OfferRowIDParameterContextName is configured, and
            // command 104 takes its value through @RowID.
            OfferServiceDB svc = StartDb(out GingerMainForm form, Item("ConfigGingerComponent", 54, "PMLibWinForms.OfferSelectByContextComponent", "OfferServiceID", "7", "FieldNameWithSearchName", "Name", "OnSelectCommandExecuteCommandID", "104")
                + "<ConfigMenuItem><ID>55</ID><DisplayName>Подобрать предложение</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>54</ComponentID></ConfigMenuItem>"
                + "<ConfigTableCheck><ID>56</ID><DataConnectorID>1</DataConnectorID><TableName>Requests</TableName><CreateScript>CREATE TABLE Requests (ID INT, Name TEXT, OfferRowID INT); INSERT INTO Requests VALUES (1, 'Gucci Bloom', NULL)</CreateScript></ConfigTableCheck>"
                + Cmd(104, 2, "UPDATE Requests SET OfferRowID = @RowID WHERE ID = @ID", "RowID:Int32", "ID:Int32"));
            using (form)
            {
                GingerContext request = new GingerContext("ID", 1);
                request.Add("Name", "Gucci Bloom");
                Modal<Form>(() => svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(55), request), dlg =>
                {
                    Word(dlg, "bloom");
                    All(dlg).OfType<ListView>().Single().SelectedIndices.Add(0);
                    All(dlg).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                });
                System.Data.DataTable picked = new System.Data.DataTable();
                svc.AppManager.GetDataConnector(1).FillTable(picked, "SELECT OfferRowID FROM Requests WHERE ID = 1");
                // The same RowID 4 reaches the request line through @RowID.
                Assert.Equal(4L, Convert.ToInt64(picked.Rows[0][0]));
            }
        }
    }
}
