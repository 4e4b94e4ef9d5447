/*
 * Drives the online screens of PMLibWinForms against the OnlineServer class fixture and a SQLite
 * file database. Each test builds its configuration from string helpers: Database, connector 5
 * over data.db, is always prepended, and Component, Command, Field, Menu and Table add items that
 * refer to it and to each other by ID. Start loads that configuration with the instance's
 * temporary folder as home, puts the fixture's address and the demo account into the application
 * variables, and shows the main window. Answering runs an action while a timer answers the modal
 * windows it opens. Results are checked with Scalar queries on connector 5 and with files in the
 * fixture's Data folder. xUnit builds a new instance for each test, so _home and _messages belong
 * to one test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;
using RaltaTec.Tests;
using Xunit;

namespace PMLibWinForms.Tests
{
    // The ZenlaTo Online screens of PMLibWinForms in the GingerWinForms main window, signed in to the online stand-in
    // (the account in the application variables, as the splash leaves it), over the SQLite database data.db.
    public class OnlineScreensTests : IClassFixture<OnlineServer>, IDisposable
    {
        /// <summary>
        /// Shared by all tests of the class through IClassFixture. It supplies Adress, which goes
        /// into the account variables, and Data, whose uploads folder receives published files.
        /// </summary>
        readonly OnlineServer _server;
        /// <summary>
        /// Messages raised by the app during this test; the publish test checks the last one.
        /// </summary>
        readonly List<string> _messages = new List<string>();
        /// <summary>
        /// Created by Start and set as the app's home, so export.sqlite is read from here through
        /// app.HomePath.
        /// </summary>
        readonly string _home = Path.Combine(Path.GetTempPath(), "pmon_" + Guid.NewGuid().ToString("N"));

        public OnlineScreensTests(OnlineServer server)
        {
            _server = server;
        }

        public void Dispose()
        {
            // Only IOException is ignored. That covers a folder that was never created, since
            // DirectoryNotFoundException derives from it, as well as files still held open.
            try { Directory.Delete(_home, true); } catch (IOException) { }
        }

        /// <summary>
        /// Same encoding as OfferScreensTests.Props: escaped values inside &lt;Properties&gt;, with
        /// the block escaped again as element text. An odd argument count throws.
        /// </summary>
        static string Props(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder("<Properties>");
            for (int i = 0; i < nameValues.Length; i += 2)
                sb.Append('<').Append(nameValues[i]).Append('>').Append(SecurityElement.Escape(nameValues[i + 1])).Append("</").Append(nameValues[i]).Append('>');
            return SecurityElement.Escape(sb.Append("</Properties>").ToString());
        }

        static string Component(int id, string type, params string[] props)
        {
            // DisplayName and ComponentTypeName both get the type string, and props are name/value
            // pairs as for Props. For example, component 61 is what component 60 names as its
            // ImportOrderAsDocumentComponentID.
            return string.Format("<ConfigGingerComponent><ID>{0}</ID><DisplayName>{1}</DisplayName><ComponentTypeName>{1}</ComponentTypeName><ComponentProperties>{2}</ComponentProperties></ConfigGingerComponent>",
                id, type, Props(props));
        }

        // a command on the database #5; parameters written name:Type
        static string Command(int id, int method, string text, params string[] parameters)
        {
            // Parameter IDs are derived as id*10 plus position and listed in ParametersID, and
            // each ConfigParameter points back at its command. Command(111, 0, ..., "DocID:Int32")
            // gives ParametersID 1110 and a parameter 1110 named @DocID of type System.Int32. Each
            // parameter string needs a colon, or Split(':')[1] throws. The command text goes into
            // the XML unescaped, so it must not contain < or &.
            return "<ConfigCommand><ID>" + id + "</ID><DisplayName>c" + id + "</DisplayName><DataConnectorID>5</DataConnectorID><Method>" + method + "</Method><Syntax>0</Syntax><CommandText>" + text
                + "</CommandText><ParametersID>" + string.Join(",", parameters.Select((p, i) => id * 10 + i)) + "</ParametersID></ConfigCommand>"
                + string.Concat(parameters.Select((p, i) => "<ConfigParameter><ID>" + (id * 10 + i) + "</ID><ParameterName>@" + p.Split(':')[0] + "</ParameterName><ConfigCommandID>" + id
                    + "</ConfigCommandID><ParameterDataTypeName>System." + p.Split(':')[1] + "</ParameterDataTypeName></ConfigParameter>"));
        }

        static string Field(int id, string column, int valueType, string type)
        {
            // valueType and the System type name are written as given; other items refer to the
            // field by its ID and ColumnName.
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type + "</DataTypeName></ConfigDataField>";
        }

        static string Menu(int id, int componentID)
        {
            // Menu item id is tied to component componentID; the tests run it with ConfigMenuExec,
            // for example Find(90) to open component 60.
            return "<ConfigMenuItem><ID>" + id + "</ID><DisplayName>m" + id + "</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>" + componentID + "</ComponentID></ConfigMenuItem>";
        }

        /// <summary>
        /// Connector 5, to which every Command and Table here is bound. Its ConnectionProperties
        /// are escaped by hand in the same layout Props produces, naming data.db, and component 38
        /// is its tester.
        /// </summary>
        const string Database = "<ConfigDataConnector><ID>5</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName>"
            + "<ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties><DatabaseTesterComponentID>38</DatabaseTesterComponentID></ConfigDataConnector>"
            + "<ConfigGingerComponent><ID>38</ID><DisplayName>Проверка БД</DisplayName><ComponentTypeName>DataConnectorFile.TesterDatabaseLite, DataConnectorFile</ComponentTypeName></ConfigGingerComponent>";

        /// <summary>
        /// The file-based offer service 1 with document type 2, as in OfferScreensTests, but
        /// without the Configuration wrapper that Start adds.
        /// </summary>
        static readonly string Offers = "<ConfigService><ID>1</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferService, RaltaTec</ServiceTypeName><ServiceProperties>"
            + Props("VisualManagerTypeName", "PMLibWinForms.OffersVisualComponentManager, PMLibWinForms", "PriceListDataPath", "Prices", "DocumentTypeID", "2")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>2</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocument, RaltaTec</ControllerTypeName></ConfigDocument>";

        static string Table(int id, string name, string script)
        {
            // A table check on connector 5. The create script may also hold INSERT statements that
            // seed rows, as the Partners and Clients scripts do.
            return "<ConfigTableCheck><ID>" + id + "</ID><DataConnectorID>5</DataConnectorID><TableName>" + name + "</TableName><CreateScript>" + script + "</CreateScript></ConfigTableCheck>";
        }

        // Price lists kept in the database (#7, documents #8 with the supplier's PartnerID) and the suppliers (#9 over Partners).
        static readonly string OffersDB = Table(100, "OfferDocs", "CREATE TABLE OfferDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerID INT, PartnerName TEXT)")
            + Table(101, "OfferRows", "CREATE TABLE OfferRows (RowID INTEGER PRIMARY KEY, DocID INT, NativeID TEXT, NativeName TEXT, NativePrice NUMERIC, ProductID INT, SourceTableIndex INT, SourceRowIndex INT)")
            + Table(102, "Partners", "CREATE TABLE Partners (PartnerID INTEGER PRIMARY KEY, PartnerName TEXT, EMail TEXT); INSERT INTO Partners VALUES (2, 'Парфюм-Опт', 'price@parfum-opt.test')")
            + "<ConfigService><ID>7</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferServiceDB, RaltaTec</ServiceTypeName><ServiceProperties>"
            + Props("VisualManagerTypeName", "PMLibWinForms.OffersVisualComponentManager, PMLibWinForms", "DocumentTypeID", "8", "SelectOfferTitlesTableCommandID", "110",
                "SelectOfferRowsCommandID", "111", "PostRowsCommandID", "112", "DataFieldsID", "131,132,133,134,135,136,137,138")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>8</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
            + Props("OfferServiceID", "7", "FieldNamePartnerID", "PartnerID", "FieldNamePartnerName", "PartnerName")
            + "</ControllerProperties><DataConnectorID>5</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><DocumentDateFieldName>DocDate</DocumentDateFieldName>"
            + "<CommandSelectRowID>116</CommandSelectRowID><CommandInsertID>117</CommandInsertID><UseInsertCommandWithReturnID>true</UseInsertCommandWithReturnID><DataFieldsID>120,121,122,123</DataFieldsID></ConfigDocument>"
            + Field(120, "DocID", 1, "Int64") + Field(121, "DocDate", 3, "DateTime") + Field(122, "PartnerID", 1, "Int32") + Field(123, "PartnerName", 0, "String")
            + Field(131, "RowID", 1, "Int32") + Field(132, "DocID", 1, "Int32") + Field(133, "NativeID", 0, "String") + Field(134, "NativeName", 0, "String") + Field(135, "NativePrice", 2, "Decimal")
            + Field(136, "ProductID", 1, "Int32") + Field(137, "SourceTableIndex", 1, "Int32") + Field(138, "SourceRowIndex", 1, "Int32")
            + Command(110, 0, "SELECT DocID FROM OfferDocs ORDER BY DocID")
            + Command(111, 0, "SELECT RowID, DocID, NativeID, NativeName, NativePrice, ProductID, SourceTableIndex, SourceRowIndex FROM OfferRows WHERE DocID = @DocID ORDER BY RowID", "DocID:Int32")
            + Command(112, 1, "INSERT INTO OfferRows (DocID, NativeID, NativeName, NativePrice, SourceTableIndex, SourceRowIndex) VALUES (@DocID, @NativeID, @NativeName, @NativePrice, @SourceTableIndex, @SourceRowIndex)",
                "DocID:Int32", "NativeID:String", "NativeName:String", "NativePrice:Decimal", "SourceTableIndex:Int32", "SourceRowIndex:Int32").Replace("<Syntax>0</Syntax>", "<Syntax>7</Syntax>")
            + Command(116, 5, "SELECT DocID, DocDate, PartnerID, PartnerName FROM OfferDocs WHERE DocID = @DocID", "DocID:Int64")
            + Command(117, 1, "INSERT INTO OfferDocs (DocDate, PartnerID, PartnerName) VALUES (@DocDate, @PartnerID, @PartnerName)", "DocDate:DateTime", "PartnerID:Int32", "PartnerName:String")
            + Command(119, 0, "SELECT PartnerID, PartnerName, EMail FROM Partners")
            + "<ConfigDataTableController><ID>103</ID><DisplayName>Поставщики</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
            + "<DataConnectorID>5</DataConnectorID><PrimaryKey>PartnerID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>119</CommandSelectID></ConfigDataTableController>"
            + "<ConfigService><ID>9</ID><DisplayName>Поставщики</DisplayName><ServiceTypeName>GingerCore.PartnerService, GingerCore</ServiceTypeName><ServiceProperties>" + Props("TableControllerID", "103") + "</ServiceProperties></ConfigService>";

        static IEnumerable<Control> All(Control root)
        {
            return new[] { root }.Concat(root.Controls.Cast<Control>().SelectMany(All));
        }

        // Program start as the splash does it, the main window, the account of the stand-in in the application variables.
        GingerAppManager Start(string configItems, out GingerMainForm form)
        {
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(Directory.CreateDirectory(_home).FullName);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            // Database comes first inside the single Configuration element, so connector 5 and its
            // tester are declared alongside every test's items.
            Assert.True(loader.Load(Encoding.UTF8.GetBytes("<Configuration>" + Database + configItems + "</Configuration>")));
            // The account the screens sign in with: the fixture's address plus the demo login and
            // password.
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_ADRESS, _server.Adress);
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_LOGIN, "demo");
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_PASS, "demo123");
            // Subscribed before any load step, so messages from every later step are collected.
            app.MessageOccured += (s, e) => _messages.Add(e.Message);
            // Load steps run in this order, and the connector check must succeed before services,
            // reference books, entity managers and data controllers are loaded.
            app.LoadAssemblies();
            Assert.True(app.CheckDataConnectors());
            app.LoadServices();
            app.LoadReferenceBooks();
            app.LoadEntityManagers();
            app.LoadDataControllers();
            // The window gets the manager and is shown only after everything has loaded.
            form = new GingerMainForm { AppManager = app };
            form.Show();
            return app;
        }

        // Runs the action while a timer answers the modal windows it opens, in turn, one answer each.
        static void Answering(Action action, params Action<Form>[] answers)
        {
            // Answers are used in order, one per new modal window. In the download test, for
            // example, the first window gets OK and the second is handled by MapColumns.
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            // A window can stay open for a moment after it is answered; remembering it here keeps
            // later ticks from answering it again.
            HashSet<Form> answered = new HashSet<Form>();
            Exception error = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Only modal, visible windows count, so a modeless screen opened by the action
                    // is ignored.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible && !answered.Contains(x));
                    if (f == null)
                        return;
                    answered.Add(f);
                    try
                    {
                        // A window with no answer left is an error; the message lists the Text of
                        // each of its controls to show which window opened.
                        if (queue.Count == 0)
                            throw new Exception("Unexpected window: " + string.Join(" ", All(f).Select(c => c.Text)));
                        // Any exception here, or an unexpected window, keeps only the first error
                        // and cancels that window so the action can return.
                        queue.Dequeue()(f);
                    }
                    catch (Exception ex) { error = error ?? ex; f.DialogResult = DialogResult.Cancel; }
                };
                timer.Start();
                // Runs on the UI thread. Ticks fire only while a message loop pumps, such as a
                // modal window's, so an action that opens no window gets no answers and leaves the
                // queue full.
                action();
            }
            // The first error from a tick is rethrown once the action has returned.
            if (error != null)
                throw error;
            // Every answer must have been used, so a window that never opened fails the test.
            Assert.Empty(queue);
        }

        // The create dialog of a supplier's price list answered with its columns mapped the way a user maps them.
        static void MapColumns(Form f)
        {
            // Same mapping as the dialog handler in OfferScreensTests.Start: sheet 0, columns 0, 1
            // and 2 to article, name and price in WriteXlsx order, then the Загрузить button.
            OfferRowsLoaderExcel excel = (OfferRowsLoaderExcel)All(f).OfType<NewOfferAndMappingControl>().Single().Document.LoaderSourceRows;
            OfferSourceColumnMapper m = excel.GetMapper(0) ?? excel.AddMapper(0);
            m.SetMappedInfo(m.NativeID, 0);
            m.SetMappedInfo(m.NativeName, 1);
            m.SetMappedInfo(m.NativePrice, 2);
            All(f).OfType<Button>().Single(b => b.Text == "Загрузить").PerformClick();
        }

        static object Scalar(GingerAppManager app, string sql)
        {
            // Fills a table through connector 5 and returns the first column of the first row; a
            // query with no rows throws IndexOutOfRangeException.
            DataTable t = new DataTable();
            app.GetDataConnector(5).FillTable(t, sql);
            return t.Rows[0][0];
        }

        [Fact]
        public void Subscribers_ListedAndOrderPreviewedThenImportedAsDocument()
        {
            // Shared by preview components 61 and 63: target document type 50, row command 53, and
            // the names of the order and row values mapped into them.
            string[] previewProps = { "TargetDocumentTypeID", "50", "ImportRowCommandID", "53",
                    "OrderLoginContextName", "Client", "RowOrderNameContextName", "Name", "RowOrderQuantContextName", "Qty", "RowOrderPriceContextName", "Price",
                    "RowOrderNativeName", "OfferName", "RowOrderOfferPrice", "OfferPrice", "RowOrderPartnerID", "PartnerID" };
            // Menu 90 opens subscriber component 60, whose preview is 61. Menu 92 opens component
            // 62, whose preview 63 adds title command 56. Both paths write into Orders and
            // OrderRows, which table check 49 creates.
            GingerAppManager app = Start(Offers + Menu(90, 60)
                + Component(60, "PMLibWinForms.MobilePMSubscribeOrderComponent, PMLibWinForms", "OfferServiceID", "1", "ImportOrderAsDocumentComponentID", "61")
                + Component(61, "PMLibWinForms.MobilePMOrderPreviewComponent, PMLibWinForms", previewProps)
                // the same preview with its own title creation command
                + Menu(92, 62) + Component(62, "PMLibWinForms.MobilePMSubscribeOrderComponent, PMLibWinForms", "OfferServiceID", "1", "ImportOrderAsDocumentComponentID", "63")
                + Component(63, "PMLibWinForms.MobilePMOrderPreviewComponent, PMLibWinForms", previewProps.Concat(new[] { "CreateTargetDocTitleCommandID", "56" }).ToArray())
                + Command(56, 7, "INSERT INTO Orders (Client) VALUES ('web:' || @Client); SELECT last_insert_rowid()", "Client:String")
                + "<ConfigTableCheck><ID>49</ID><DataConnectorID>5</DataConnectorID><TableName>Orders</TableName><CreateScript>CREATE TABLE Orders (OrderID INTEGER PRIMARY KEY, Client TEXT); "
                + "CREATE TABLE OrderRows (OrderID INT, Name TEXT, Qty INT, Price NUMERIC, OfferName TEXT, OfferPrice NUMERIC, PartnerID INT)</CreateScript></ConfigTableCheck>"
                + "<ConfigDocument><ID>50</ID><DisplayName>Заказ клиента</DisplayName><DataConnectorID>5</DataConnectorID><PrimaryKey>OrderID</PrimaryKey><DocumentIDFieldName>OrderID</DocumentIDFieldName>"
                + "<CommandSelectRowID>51</CommandSelectRowID><CommandInsertID>52</CommandInsertID><UseInsertCommandWithReturnID>true</UseInsertCommandWithReturnID><DataFieldsID>54,55</DataFieldsID></ConfigDocument>"
                + Field(54, "OrderID", 1, "Int64") + Field(55, "Client", 0, "String")
                + Command(51, 5, "SELECT OrderID, Client FROM Orders WHERE OrderID = @OrderID", "OrderID:Int64")
                + Command(52, 1, "INSERT INTO Orders (Client) VALUES (@Client)", "Client:String")
                + Command(53, 4, "INSERT INTO OrderRows VALUES (@OrderID, @Name, @Qty, @Price, @OfferName, @OfferPrice, @PartnerID)",
                    "OrderID:Int64", "Name:String", "Qty:Int32", "Price:Decimal", "OfferName:String", "OfferPrice:Decimal", "PartnerID:Int32"), out GingerMainForm form);
            using (form)
            {
                // A price list is imported first so order rows can be matched with offers; its
                // only modal window is the mapping dialog.
                Answering(() => ((IOfferService)app.GetService(1)).ExecuteNewOfferFromFile(OfferScreensTests.WriteXlsx(app.HomePath), null, false), MapColumns);
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(90));
                MobilePMSubscribeOrderComponent subscribers = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<MobilePMSubscribeOrderComponent>().Single();
                ListView list = All(subscribers).OfType<ListView>().Single();
                // Each item is read as its text, column 1 and column 3, as the fixture's
                // subscribers fill them; shop2 has column 3 empty.
                Assert.Equal(new[] { "shop1 2 есть", "shop2 3 " }, list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[3].Text));
                list.Items[0].Selected = true;
                // With shop1 selected, the Заказ button opens the order preview at the main
                // location.
                All(subscribers).OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Заказ").PerformClick();

                MobilePMOrderPreviewComponent preview = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<MobilePMOrderPreviewComponent>().Single();
                // The order holds one row of quantity 3 at 3100, so the total is 3 × 3100 = 9300.
                Assert.Equal(3100m * 3, preview.OrderMobilePM.Rows.Total);
                // OK opens one modal window, which is accepted with OK.
                Answering(() => All(preview).OfType<Button>().Single(b => b.Name == "btnOk").PerformClick(),
                    f => f.DialogResult = DialogResult.OK);
                // Without a title command, the Client value is the login unchanged.
                Assert.Equal("shop1", Scalar(app, "SELECT Client FROM Orders"));
                // Row command 53 stores the order row's name, quantity and price together with the
                // matched offer's name and price.
                Assert.Equal("Gucci Bloom EDP 30ml 3 3100 Gucci Bloom EDP 30ml 3100", Scalar(app, "SELECT Name || ' ' || Qty || ' ' || Price || ' ' || OfferName || ' ' || OfferPrice FROM OrderRows"));
                // After import the preview is closed, and the new order becomes the active
                // document.
                Assert.DoesNotContain(preview, app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main));
                Assert.Equal("shop1", app.VisualComponentsManager.GetActiveDocument().ValuesController["Client"].Value);

                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(92));
                // Both subscriber components can be at the main location, so the second list is
                // picked by ConfigID 62.
                subscribers = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<MobilePMSubscribeOrderComponent>().Single(c => c.ConfigID == 62);
                All(subscribers).OfType<ListView>().Single().Items[0].Selected = true;
                All(subscribers).OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Заказ").PerformClick();
                // Single works here because the first preview closed after its import.
                preview = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<MobilePMOrderPreviewComponent>().Single();
                Answering(() => All(preview).OfType<Button>().Single(b => b.Name == "btnOk").PerformClick(),
                    f => f.DialogResult = DialogResult.OK);
                // Title command 56 prefixes the login with web: and returns the new row ID; the
                // second order gets ID 2 and one row.
                Assert.Equal("web:shop1 1", Scalar(app, "SELECT Client || ' ' || (SELECT COUNT(*) FROM OrderRows WHERE OrderID = 2) FROM Orders WHERE OrderID = 2"));
            }
        }

        [Fact]
        public void OffersOfOtherCompanies_ListedAndNewPriceListDownloaded()
        {
            // Offers are kept in the database by service 7 from OffersDB. Component 70 lists the
            // fixture's offers and matches them with suppliers from service 9.
            GingerAppManager app = Start(OffersDB + Menu(91, 70) + Component(70, "PMLibWinForms.MobilePMOffersViewComponent, PMLibWinForms", "OfferServiceID", "7", "PartnerServiceID", "9"), out GingerMainForm form);
            using (form)
            {
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(91));
                MobilePMOffersViewComponent view = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<MobilePMOffersViewComponent>().Single();
                // The first company's name is the one the Partners script seeds with PartnerID 2.
                Assert.Equal(new[] { "Парфюм-Опт", "Арома-Трейд" }, view.List.Select(o => o.company_name));
                // No price list of that company is in the database yet.
                Assert.Equal(MobilePMOfferState.NotPresentOffersDB, view.List[0].GetState());
                view.Grid.CurrentCell = view.Grid[0, 0];
                // The download opens two modal windows in turn: the first is accepted with OK, the
                // second is the mapping dialog.
                Answering(() => All(view).OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Загрузить").PerformClick(),
                    f => f.DialogResult = DialogResult.OK, MapColumns);
                // After the download the offer is shown as up to date in the database.
                Assert.Equal(MobilePMOfferState.UpdatedToLastDB, view.List[0].GetState());
                IOfferDocument doc = Assert.Single(((IOfferService)app.GetService(7)).OfferDocuments);
                // Compared with a fixed value, so the document date does not come from the clock.
                Assert.Equal(new DateTime(2024, 3, 15), doc.DocumentDate);
                // The stored document carries PartnerID 2, and OfferRows holds the three mapped
                // rows.
                Assert.Equal("2 3", Scalar(app, "SELECT PartnerID || ' ' || (SELECT COUNT(*) FROM OfferRows) FROM OfferDocs"));
            }
        }

        [Fact]
        public void PublishDocument_SubscribersOfSelectedClients_GetTheDatabase()
        {
            // Publication 1 lists clients 1, 2 and 3 in a field typed as an ID collection over
            // entity 84. Document 85 hosts component 94, which reads the publication's values by
            // the field names in its properties.
            GingerAppManager app = Start(Offers
                + Table(80, "Clients", "CREATE TABLE Clients (ClientID INTEGER PRIMARY KEY, Name TEXT, LoginPM TEXT); INSERT INTO Clients VALUES (1, 'Магазин 1', 'shop1'), (2, 'Магазин 2', 'shop2'), (3, 'Розница', NULL)")
                + Table(81, "Publications", "CREATE TABLE Publications (DocID INTEGER PRIMARY KEY, Clients TEXT, Partners TEXT, Caption TEXT, Rules TEXT, Rate NUMERIC, NameFormat TEXT); INSERT INTO Publications VALUES (1, '1;2;3', '', 'Опт', '', 0, '')")
                + Command(82, 0, "SELECT ClientID, Name, LoginPM FROM Clients")
                + "<ConfigDataTableController><ID>83</ID><DisplayName>Клиенты</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>5</DataConnectorID><PrimaryKey>ClientID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>82</CommandSelectID></ConfigDataTableController>"
                + "<ConfigEntityInfo><ID>84</ID><DisplayName>Клиенты</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>83</DataControllerID>"
                + "<KeyDataPropertyName>ClientID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>"
                + "<ConfigDocument><ID>85</ID><DisplayName>Публикация</DisplayName><DataConnectorID>5</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName>"
                + "<CommandSelectRowID>86</CommandSelectRowID><DataFieldsID>87,88,89,90,91,92,93</DataFieldsID><ChildComponents>94</ChildComponents></ConfigDocument>"
                + Command(86, 5, "SELECT DocID, Clients, Partners, Caption, Rules, Rate, NameFormat FROM Publications WHERE DocID = @DocID", "DocID:Int64")
                + Field(87, "DocID", 1, "Int64") + Field(88, "Clients", 0, "String").Replace("</ColumnName>", "</ColumnName><DataFieldTypeName>GingerCore.DataFieldStringEntityIDCollection, GingerCore</DataFieldTypeName><ConfigEntityID>84</ConfigEntityID>")
                + Field(89, "Partners", 0, "String") + Field(90, "Caption", 0, "String") + Field(91, "Rules", 0, "String") + Field(92, "Rate", 2, "Decimal") + Field(93, "NameFormat", 0, "String")
                + Component(94, "PMLibWinForms.MobilePMPublishByDocComponent, PMLibWinForms", "OfferServiceID", "1", "FieldNameSelectedClients", "Clients", "FieldNameSelectedPartners", "Partners",
                    "FieldNameSiteCaption", "Caption", "FieldNameAverageRules", "Rules", "FieldNameExRate", "Rate", "FieldNamePartnerNameFormat", "NameFormat", "ClientDataPropertyLoginPM", "LoginPM"), out GingerMainForm form);
            using (form)
            {
                // A price list is imported first so that there are rows to publish.
                Answering(() => ((IOfferService)app.GetService(1)).ExecuteNewOfferFromFile(OfferScreensTests.WriteXlsx(app.HomePath), null, false), MapColumns);
                // Opens publication 1, with component 94 inside the document's form.
                app.OpenDocument(85, 1L);
                MobilePMPublishByDocComponent publish = All(form).OfType<MobilePMPublishByDocComponent>().Single();
                MobilePMPublishList list = (MobilePMPublishList)publish.List;
                // Clients with a LoginPM get the fixture's subscriber IDs 2 and 3. The third
                // client has neither, so its line ends in two spaces.
                Assert.Equal(new[] { "Магазин 1 shop1 2", "Магазин 2 shop2 3", "Розница  " }, list.Select(i => i.ClientName + " " + i.ClientLoginPM + " " + i.SubscriberID));
                ((TabControl)publish.Parent.Parent).SelectedTab = (TabPage)publish.Parent;
                // One modal window, accepted with OK.
                Answering(() => All(publish).OfType<Button>().Single(b => b.Text == "OK").PerformClick(), f => f.DialogResult = DialogResult.OK);
                byte[] export = File.ReadAllBytes(Path.Combine(app.HomePath, "export.sqlite"));
                // The message gives the byte size of export.sqlite and counts 2 subscribers, the
                // clients with a login.
                Assert.Equal("База данных получена (" + export.Length + " байт), выгружена для подписчиков: 2", _messages.Last());
                // Each subscriber's upload folder is named by its ID and must hold the exact bytes
                // of the local export.
                Assert.Equal(export, File.ReadAllBytes(Path.Combine(_server.Data, "uploads", "2", "export.sqlite")));
                Assert.Equal(export, File.ReadAllBytes(Path.Combine(_server.Data, "uploads", "3", "export.sqlite")));
                using (var db = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(app.HomePath, "export.sqlite")))
                {
                    db.Open();
                    // The export's price_rows table holds the three names in lower case, joined in
                    // price list order.
                    Assert.Equal("chanel chance edt 100ml;dior sauvage edp 60 ml;gucci bloom edp 30ml", new Mono.Data.Sqlite.SqliteCommand("SELECT group_concat(NativeName, ';') FROM price_rows", db).ExecuteScalar());
                }
                // Once OK is done, the publishing component is gone from the main window.
                Assert.Empty(All(form).OfType<MobilePMPublishByDocComponent>());
            }
        }
    }
}
