/*
 * Builds each test's configuration as one XML string from small helpers and the shared fragments
 * Offers, ClientOrders, Requests and SelfOffer, starts an application over it, then drives
 * RaltaTec components, services and documents. The tests then check the SQLite rows and files
 * these leave. Start is the common path: it loads the configuration into a home folder and puts a
 * PickingUi proxy in place of the visual manager, so every dialog gets a scripted answer. It then
 * checks the connectors and loads the services. Tests that restart pass the same home folder
 * again, so the second application reads what the first one stored.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using GingerCore;
using Xunit;
using static RaltaTec.Tests.LexemIndexTests;

namespace RaltaTec.Tests
{
    // The RaltaTec jobs that work on the database, through the SQLite connector: the database is created at start from the
    // table checks of the configuration and holds two suppliers with a price list each (service #7, documents #8).
    public partial class DbJobsTests
    {
        /// <summary>
        /// Wraps a table's create script in a table check on connector 1. The name and script go
        /// into the XML unescaped, so they must hold no &lt; or &amp;. A script may hold several
        /// statements, as the INSERTs after each CREATE show.
        /// </summary>
        static string Table(int id, string name, string script)
        {
            return "<ConfigTableCheck><ID>" + id + "</ID><DataConnectorID>1</DataConnectorID><TableName>" + name + "</TableName><CreateScript>" + script + "</CreateScript></ConfigTableCheck>";
        }

        /// <summary>
        /// valueType is written to ValueType as given, and type is completed to a System type name,
        /// so Field(20, "DocID", 1, "Int64") declares System.Int64. more is appended inside the
        /// element for extra settings, as ClientOrders adds the in-edit update command of Sended
        /// and SelfOffer the DataFieldTypeName of Partners.
        /// </summary>
        static string Field(int id, string column, int valueType, string type, string more = "")
        {
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type + "</DataTypeName>" + more + "</ConfigDataField>";
        }

        /// <summary>
        /// The short type name is looked up in the RaltaTec assembly and also serves as the display
        /// name. props are name/value pairs in turn, handed to TestApp.Props. Component(71,
        /// "ExportNativeOrderFromDBComponent", "SelectOrderRowsCommandID", "72", ...) yields the
        /// type RaltaTec.ExportNativeOrderFromDBComponent, RaltaTec with SelectOrderRowsCommandID
        /// 72.
        /// </summary>
        static string Component(int id, string type, params string[] props)
        {
            return "<ConfigGingerComponent><ID>" + id + "</ID><DisplayName>" + type + "</DisplayName><ComponentTypeName>RaltaTec." + type + ", RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props(props) + "</ComponentProperties></ConfigGingerComponent>";
        }

        // a table controller over a select command, its fields edited in place by their commands
        static string Controller(int id, int selectID, string key, string fieldsID)
        {
            // The display name is "t" plus the ID, and key names the primary-key column. fieldsID
            // is a comma-separated list of Field IDs and may be empty, as for the partners
            // controller 11.
            return "<ConfigDataTableController><ID>" + id + "</ID><DisplayName>t" + id + "</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>" + key + "</PrimaryKey><CommandSelectID>" + selectID + "</CommandSelectID><DataFieldsID>" + fieldsID + "</DataFieldsID></ConfigDataTableController>";
        }

        /// <summary>
        /// The base configuration of most tests holds partners 1 and 2 and price lists 1 (partner
        /// 1, customer 5) and 2 (partner 2, customer 6). Its four rows are A-1 at 5400 and A-2 at
        /// 4200 in list 1, and B-1 at 5100 and B-2 at 3100 in list 2; product 101 is offered by
        /// both. Commands 100 and 101 sort by DocID and RowID, which fixes the indexes the tests
        /// use: OfferDocuments[1] is list 2 and its Rows[0] is B-1.
        /// </summary>
        static string Offers()
        {
            return Database
                + Table(3, "Partners", "CREATE TABLE Partners (PartnerID INTEGER PRIMARY KEY, PartnerName TEXT, Email TEXT); INSERT INTO Partners VALUES (1, 'Альфа', 'alfa@test'), (2, 'Бета', 'beta@test')")
                // the ExchangePM export reads MailDetectSettings of every price list
                + Table(4, "OfferDocs", "CREATE TABLE OfferDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerID INT, MailDetectSettings TEXT, CustomerID INT); INSERT INTO OfferDocs VALUES (1, '2024-01-10', 1, '', 5), (2, '2024-01-11', 2, '', 6)")
                + Table(5, "OfferRows", "CREATE TABLE OfferRows (RowID INTEGER PRIMARY KEY, DocID INT, NativeID TEXT, NativeName TEXT, NativePrice NUMERIC, ProductID INT); "
                    + "INSERT INTO OfferRows VALUES (1, 1, 'A-1', 'Chanel Chance EDT 100ml', 5400, 101), (2, 1, 'A-2', 'Dior Sauvage EDP 60 ml', 4200, 102), (3, 2, 'B-1', 'Chanel Chance EDT 100ml', 5100, 101), (4, 2, 'B-2', 'Gucci Bloom EDP 30ml', 3100, 103)")
                + "<ConfigService><ID>7</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferServiceDB, RaltaTec</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("VisualManagerTypeName", "RaltaTec.Tests.TestVisualManager, RaltaTec.Tests", "DocumentTypeID", "8", "SelectOfferTitlesTableCommandID", "100",
                    "SelectOfferRowsCommandID", "101", "DataFieldsID", "31,32,33,34,35,36")
                + "</ServiceProperties></ConfigService>"
                + "<ConfigDocument><ID>8</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
                + TestApp.Props("OfferServiceID", "7", "FieldNamePartnerID", "PartnerID") + "</ControllerProperties>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><DocumentDateFieldName>DocDate</DocumentDateFieldName>"
                + "<CommandSelectRowID>102</CommandSelectRowID><DataFieldsID>20,21,22,23</DataFieldsID></ConfigDocument>"
                + Field(20, "DocID", 1, "Int64") + Field(21, "DocDate", 3, "DateTime") + Field(22, "PartnerID", 1, "Int32") + Field(23, "MailDetectSettings", 0, "String")
                + Field(31, "RowID", 1, "Int32") + Field(32, "DocID", 1, "Int32") + Field(33, "NativeID", 0, "String") + Field(34, "NativeName", 0, "String")
                + Field(35, "NativePrice", 2, "Decimal") + Field(36, "ProductID", 1, "Int32")
                + Command(100, 0, "SELECT DocID FROM OfferDocs ORDER BY DocID")
                + Command(101, 0, "SELECT RowID, DocID, NativeID, NativeName, NativePrice, ProductID FROM OfferRows WHERE DocID = @DocID ORDER BY RowID", "DocID:Int32")
                + Command(102, 5, "SELECT DocID, DocDate, PartnerID, MailDetectSettings FROM OfferDocs WHERE DocID = @DocID", "DocID:Int64");
        }

        // The configuration with offer service #7 of another type and more properties (of a repeated one the later holds).
        static string Service(string config, string type, params string[] nameValues)
        {
            // TestApp.Props output carries an 18-character opening and a 19-character closing
            // around the pairs (18 + 19 = 37), so Substring(18, Length - 37) keeps only the inner
            // elements. These go in before the closing tag of the service properties, after the
            // existing ones. Every occurrence of that tag is replaced, so call this before adding
            // fragments with other services, such as SelfOffer's service 112. Given
            // "OfferServiceDB", the type stays and only properties are added.
            string props = TestApp.Props(nameValues);
            return config.Replace("RaltaTec.OfferServiceDB, RaltaTec", "RaltaTec." + type + ", RaltaTec")
                .Replace("&lt;/Properties&gt;</ServiceProperties>", props.Substring(18, props.Length - 37) + "&lt;/Properties&gt;</ServiceProperties>");
        }

        // The user who, asked to pick, keeps the offered items checked (or none with PickNone), takes the first row of a list and chooses File.
        class PickingUi : TestApp.ConfirmingUi
        {
            /// <summary>
            /// This is the path answered to SelectFile and SelectFileNameToSave. Start sets it from
            /// its file argument, and a test can change it later through Ui.
            /// </summary>
            public string File;
            /// <summary>
            /// When true, SelectItems answers with an empty selection instead of the items offered.
            /// </summary>
            public bool PickNone;
            /// <summary>
            /// Every call on the transparent proxy that Start installs arrives here as a message.
            /// The four dialog methods are answered by writing into the argument array: the file
            /// goes to index 1, and the chosen items to index 3 (the last argument, or none with
            /// PickNone). For SelectFromDataCollection, index 2 gets a context over row 0 of the
            /// view passed first. Any other method goes to the base class.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                if (call.MethodName == "SelectFile" || call.MethodName == "SelectFileNameToSave")
                    args[1] = File;
                else if (call.MethodName == "SelectItems")
                    args[3] = PickNone ? new object[0] : args[args.Length - 1];
                else if (call.MethodName == "SelectFromDataCollection")
                    args[2] = new GingerContext(((GingerDataRowsView)args[0])[0]);
                else
                    return base.Invoke(msg);
                // The changed array goes back as the out arguments, so the caller's out parameters
                // receive the answers, and each handled method returns true.
                return new ReturnMessage(true, args, args.Length, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The hook runs after loading but before the connectors are checked and the services
        /// loaded, so settings it makes, such as the run-time user and password or an application
        /// variable, are in place when the services start. Without a home a new folder is made, and
        /// file becomes the scripted answer to file prompts.
        /// </summary>
        static GingerAppManager Start(string config, string home = null, string file = null, System.Action<GingerAppManager> beforeServices = null)
        {
            GingerAppManager app = TestApp.Load(home ?? TestApp.NewHome(), config);
            beforeServices?.Invoke(app);
            // GetTransparentProxy yields an object of the interface type whose calls reach
            // PickingUi.Invoke; Ui gets the PickingUi back from it.
            app.VisualComponentsManager = (IVisualElementManager)new PickingUi { File = file }.GetTransparentProxy();
            app.AddExporter(new DataServices.ExcelConvertWriter());
            // A connector that fails its check leaves only the log to show why, so the log becomes
            // the failure message.
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.LoadServices();
            return app;
        }

        // A supplier's .xls workbook in the home folder (the file of the other tests is opened unshared by the loader).
        static string WriteXls(string dir)
        {
            // Writes a binary .xls with NPOI: a header of four columns, then three rows of three
            // values each, so the fourth, order column stays empty in every data row. Doubles
            // become numeric cells and anything else is cast to string, so only double and string
            // values may be listed. A-1's 5400.5 reappears unrounded after import.
            string file = Path.Combine(dir, "supplier.xls");
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = book.CreateSheet("Прайс");
            object[][] rows = { new object[] { "Артикул", "Наименование", "Цена", "Заказ" }, new object[] { "A-1", "Chanel Chance EDT 100ml", 5400.5 },
                new object[] { "A-2", "Dior Sauvage EDP 60 ml", 4200d }, new object[] { "A-3", "Gucci Bloom EDP 30ml", 3100d } };
            // List row r becomes sheet row r, so the header is row 0 and A-1 row 1.
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                // Only the values a row has are created; trailing cells stay absent rather than
                // holding empty strings.
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] is double d)
                        row.CreateCell(c).SetCellValue(d);
                    else
                        row.CreateCell(c).SetCellValue((string)rows[r][c]);
            }
            // File.Create replaces an earlier file of the same name, so calling this twice in one
            // folder keeps only the last workbook.
            using (FileStream stream = File.Create(file))
                book.Write(stream);
            return file;
        }

        // a price list made from that file, its columns mapped by the user of the create dialog
        static IOfferDocument Import(OfferServiceDB svc)
        {
            // The create dialog's column mapping is scripted before the import. Sheet columns 0, 1
            // and 2 become NativeID, NativeName and NativePrice, and column 3, the empty fourth
            // column of WriteXls, becomes the order column. The order exports write into that
            // column, as column 4 of the exported sheet shows.
            TestVisualManager.Mapping = m =>
            {
                m.SetMappedInfo(m.NativeID, 0);
                m.SetMappedInfo(m.NativeName, 1);
                m.SetMappedInfo(m.NativePrice, 2);
                m.ColumnOrderIndex = 3;
            };
            // The workbook is written into the service's home folder, where the DBLight tests
            // later compare against supplier.xls.
            IOfferDocument doc = svc.ExecuteNewOfferFromFile(WriteXls(svc.AppManager.HomePath), null, false);
            Assert.True(doc != null, svc.AppManager.GetLogString());
            return doc;
        }

        /// <summary>
        /// Reads the first worksheet as lines of comma-joined cell texts, from row 1 to
        /// Dimension.End.Row and column 1 to Dimension.End.Column. Text is the formatted text of a
        /// cell, so a price can read " 7 650.00". Dimension is null for an empty sheet, so the file
        /// needs at least one filled cell.
        /// </summary>
        static string[] Sheet(string file)
        {
            using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(file)))
            {
                var ws = p.Workbook.Worksheets[1];
                return Enumerable.Range(1, ws.Dimension.End.Row).Select(r => string.Join(",", Enumerable.Range(1, ws.Dimension.End.Column).Select(c => ws.Cells[r, c].Text))).ToArray();
            }
        }

        /// <summary>
        /// Gets the PickingUi behind the proxy, so a test can change its answers after Start. The
        /// cast fails if VisualComponentsManager was replaced.
        /// </summary>
        static PickingUi Ui(GingerAppManager app)
        {
            return (PickingUi)System.Runtime.Remoting.RemotingServices.GetRealProxy(app.VisualComponentsManager);
        }

        /// <summary>
        /// Raw SQL goes through connector 1 cast to DataConnectorLite; a failing statement fails
        /// the test with the log.
        /// </summary>
        static void Sql(GingerAppManager app, string sql)
        {
            Assert.True(((DataConnectorFile.DataConnectorLite)app.GetDataConnector(1)).ExecuteSQLText(sql), app.GetLogString());
        }

        /// <summary>
        /// Each row becomes its values joined by spaces, converted with the invariant culture so
        /// decimals print with a point. A NULL converts to an empty string, so a result like "1 1 1
        /// 5" has one token per column and an unset OfferRowID reads as "".
        /// </summary>
        static string[] Rows(GingerAppManager app, string sql)
        {
            DataTable table = new DataTable();
            app.GetDataConnector(1).FillTable(table, sql);
            return table.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(v => System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
        }

        // Rows of client orders (document #60) with the supplier and offer chosen for each, listed by controller #44.
        static readonly string ClientOrders =
            Table(40, "ClientOrders", "CREATE TABLE ClientOrders (RowID INTEGER PRIMARY KEY, DocID INT, PartnerID INT, OfferRowID INT, NativeName TEXT, OrderQuant NUMERIC, Sended INT, RequestRowID INT); "
                + "INSERT INTO ClientOrders VALUES (1, 1, 1, 1, 'Chanel Chance EDT 100ml', 2, 0, NULL), (2, 1, 1, 1, 'Chanel Chance EDT 100ml', 3, 0, NULL), (3, 1, 2, 4, 'Gucci Bloom EDP 30ml', 1, 0, NULL)")
            + Table(60, "ClientOrderDocs", "CREATE TABLE ClientOrderDocs (DocID INTEGER PRIMARY KEY); INSERT INTO ClientOrderDocs VALUES (1)")
            + "<ConfigDocument><ID>60</ID><DisplayName>Заказ клиента</DisplayName><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName>"
            + "<CommandSelectRowID>61</CommandSelectRowID><DataFieldsID>62</DataFieldsID></ConfigDocument>" + Field(62, "DocID", 1, "Int64")
            + Command(61, 5, "SELECT DocID FROM ClientOrderDocs WHERE DocID = @DocID", "DocID:Int64")
            + Command(43, 0, "SELECT RowID, PartnerID, OfferRowID, NativeName, OrderQuant, Sended FROM ClientOrders ORDER BY RowID")
            + Controller(44, 43, "RowID", "45,46,47,48,49,39")
            + Field(45, "RowID", 1, "Int32") + Field(46, "PartnerID", 1, "Int32") + Field(47, "OfferRowID", 1, "Int32") + Field(48, "NativeName", 0, "String") + Field(49, "OrderQuant", 2, "Decimal")
            + Field(39, "Sended", 4, "Boolean", "<ConfigInEditCommandID>38</ConfigInEditCommandID><ConfigInEditKeyFieldName>RowID</ConfigInEditKeyFieldName>")
            + Command(38, 6, "UPDATE ClientOrders SET Sended = @RecVal WHERE RowID = @RecID", "RecID:Int32", "RecVal:Boolean");

        // Requests to suppliers made from the client orders or from the price lists' orders.
        static readonly string Requests = ClientOrders
            + Table(41, "RequestDocs", "CREATE TABLE RequestDocs (DocID INTEGER PRIMARY KEY, PartnerID INT)")
            + Table(42, "RequestRows", "CREATE TABLE RequestRows (RowID INTEGER PRIMARY KEY, DocID INT, OfferRowID INT, RequestQuant NUMERIC, RequestPrice NUMERIC)")
            + "<ConfigDocument><ID>50</ID><DisplayName>Запрос</DisplayName><ControllerTypeName>RaltaTec.RequestDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
            + TestApp.Props("CreateTitleFromOfferCommandID", "51", "ImportOrderRowCommnandID", "52", "OfferServiceID", "7") + "</ControllerProperties>"
            + "<DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><CommandSelectRowID>53</CommandSelectRowID><DataFieldsID>54,55</DataFieldsID></ConfigDocument>"
            + Field(54, "DocID", 1, "Int64") + Field(55, "PartnerID", 1, "Int32")
            + Command(51, 7, "INSERT INTO RequestDocs (PartnerID) VALUES (@PartnerID); SELECT last_insert_rowid()", "PartnerID:Int32")
            + Command(52, 4, "INSERT INTO RequestRows (DocID, OfferRowID, RequestQuant, RequestPrice) VALUES (@DocID, @OfferRowID, @RequestQuant, @RequestPrice)", "DocID:Int64", "OfferRowID:Int32", "RequestQuant:Decimal", "RequestPrice:Decimal")
            + Command(53, 5, "SELECT DocID, PartnerID FROM RequestDocs WHERE DocID = @DocID", "DocID:Int64")
            + Component(56, "OrderToRequestComponent", "RequestDocumentID", "50", "CreateRequestCommandID", "51", "AppendRequestRowCommandID", "58", "SetRequestToOrderRowCommandID", "59", "OrderRowsTableControllerID", "44")
            + Command(58, 7, "INSERT INTO RequestRows (DocID, OfferRowID, RequestQuant) VALUES (@DocID, @OfferRowID, @RequestQuant); SELECT last_insert_rowid()", "DocID:Int32", "OfferRowID:Int32", "RequestQuant:Decimal")
            + Command(59, 6, "UPDATE ClientOrders SET RequestRowID = @RecVal WHERE RowID = @RecID", "RecID:Int32", "RecVal:Int32");

        [Fact]
        public void ClientOrdersAndPriceListOrders_BecomeRequestsToSuppliers()
        {
            // Service keeps the type of service 7 and adds RequestDocumentConfigID 50, the request
            // document type that Requests defines.
            GingerAppManager app = Start(Service(Offers(), "OfferServiceDB", "RequestDocumentConfigID", "50") + Requests);
            // the client orders of both suppliers, one request each, the same offer summed up
            IGingerExecutableComponent toRequest = (IGingerExecutableComponent)app.CreateComponent(56);
            // A null here means the component was not created; the log tells why.
            Assert.True(toRequest != null, app.GetLogString());
            toRequest.Execute();
            Assert.True(toRequest.ExecuteResult, app.GetLogString());
            // Client rows 1 and 2 both order offer row 1 for partner 1 (2 + 3 = 5) and become one
            // line of request 1. Row 3 orders offer row 4 for partner 2 and becomes request 2.
            Assert.Equal(new[] { "1 1 1 5", "2 2 4 1" }, Rows(app, "SELECT d.DocID, d.PartnerID, r.OfferRowID, r.RequestQuant FROM RequestDocs d JOIN RequestRows r ON r.DocID = d.DocID ORDER BY d.DocID"));
            Assert.Equal(new[] { "1", "1", "2" }, Rows(app, "SELECT RequestRowID FROM ClientOrders ORDER BY RowID"));

            // the order in a price list goes into a new request document of its supplier
            OfferServiceDB svc = (OfferServiceDB)app.GetService(7);
            // OfferDocuments[1] is list 2 of partner 2, and its Rows[0] is B-1, offer row 3 at
            // 5100.
            svc.OfferDocuments[1].Rows[0].OrderQuantaty = 4;
            svc.CreateRequestDocumentsFromOrder();
            // A third request document appears for partner 2, with offer row 3, quantity 4 and the
            // list's price 5100.
            Assert.Equal(new[] { "3 2 3 4 5100" }, Rows(app, "SELECT d.DocID, d.PartnerID, r.OfferRowID, r.RequestQuant, r.RequestPrice FROM RequestDocs d JOIN RequestRows r ON r.DocID = d.DocID WHERE d.DocID = 3"));
            // Once turned into a request, the price list's order is cleared.
            Assert.False(svc.OfferDocuments[1].GetOrderExists());
        }

        [Fact]
        public void ClientOrders_SpreadOverPriceLists_SavedToHistory_RetrievedFromList()
        {
            // Component 63 reads the client orders of the document it runs for, by name, quantity
            // and partner, with command 64. Component 66 saves the price lists' orders to
            // OrderHistory with command 67. Component 68 reads orders back from the rows of
            // controller 44 and marks them through the Sended field.
            GingerAppManager app = Start(Offers() + ClientOrders
                + Component(63, "DistributeOrderToOffersComponent", "OfferServiceID", "7", "GetOrdersCommandID", "64", "OrderNativeField", "NativeName", "OrderQuantField", "OrderQuant", "OrderPartnerIDField", "PartnerID")
                + Command(64, 0, "SELECT NativeName, OrderQuant, PartnerID FROM ClientOrders WHERE DocID = @DocID", "DocID:Int64")
                + Table(65, "OrderHistory", "CREATE TABLE OrderHistory (HistoryID INT, SavedAt TEXT, OfferRowID INT, PartnerID INT, Quant NUMERIC)")
                + Component(66, "SaveOrderHistoryComponent", "OfferServiceID", "7", "SaveCommandID", "67", "ContextNameMoment", "SavedAt", "ContextNameID", "HistoryID")
                + Command(67, 4, "INSERT INTO OrderHistory VALUES (@HistoryID, @SavedAt, @RowID, @PartnerID, @Order)", "HistoryID:Int32", "SavedAt:DateTime", "RowID:Int32", "PartnerID:Int32", "Order:Decimal")
                + Component(68, "OrderRetriveComponent", "OfferServiceID", "7", "OrderRowsTableControllerID", "44", "FieldNameToSetSended", "Sended", "FieldNameQuant", "OrderQuant"));
            OfferServiceDB svc = (OfferServiceDB)app.GetService(7);
            // Runs component 63 for client order document 1 of type 60.
            Assert.True(app.ExecuteComponentByDocument(60, 1L, 63), app.GetLogString());
            // Rows come in list order: A-1, A-2, B-1, B-2. The two partner-1 client rows for A-1's
            // name add up to 5 on A-1, not on B-1, which has the same name in partner 2's list.
            // The partner-2 row for B-2's name gives 1.
            Assert.Equal(new[] { 5m, 0m, 0m, 1m }, svc.OfferDocuments.SelectMany(d => d.Rows).Select(r => r.OrderQuantaty));

            IGingerExecutableComponent save = (IGingerExecutableComponent)app.CreateComponent(66);
            save.Execute();
            Assert.True(save.ExecuteResult, app.GetLogString());
            // Only rows with an order are saved. The filter also requires a non-zero HistoryID and
            // a SavedAt text starting with 20, so both context values reached the command.
            Assert.Equal(new[] { "1 1 5", "4 2 1" }, Rows(app, "SELECT OfferRowID, PartnerID, Quant FROM OrderHistory WHERE HistoryID <> 0 AND SavedAt LIKE '20%' ORDER BY OfferRowID"));

            // the list of client orders replaces the orders in the price lists and marks its rows sent
            svc.OfferDocuments[0].Rows[1].OrderQuantaty = 7;
            // Client row 3 now asks for 4, while A-2 holds a hand-set 7 that no client row backs.
            Sql(app, "UPDATE ClientOrders SET OrderQuant = 4 WHERE RowID = 3");
            IGingerExecutableComponent retrive = (IGingerExecutableComponent)app.CreateComponent(68);
            retrive.Execute();
            Assert.True(retrive.ExecuteResult, app.GetLogString());
            // A-2 falls back to 0 and B-2 takes 4, so retrieval replaces the orders rather than
            // adding to them.
            Assert.Equal(new[] { 5m, 0m, 0m, 4m }, svc.OfferDocuments.SelectMany(d => d.Rows).Select(r => r.OrderQuantaty));
            // Each client row is marked sent through the in-edit command 38 of the Sended field.
            Assert.Equal(new[] { "1", "1", "1" }, Rows(app, "SELECT Sended FROM ClientOrders"));

            // the user unchecks every supplier: the orders in the price lists stay
            Ui(app).PickNone = true;
            // With every supplier unchecked, the following check expects the quantities to stay as
            // they were.
            retrive.Execute();
            Assert.Equal(new[] { 5m, 0m, 0m, 4m }, svc.OfferDocuments.SelectMany(d => d.Rows).Select(r => r.OrderQuantaty));
        }

        [Fact]
        public void OrdersKeptInDatabase_ReadAfterRestart_MadeIntoOrderDocument()
        {
            string home = TestApp.NewHome();
            // Component 150 keeps orders in table Orders: command 152 upserts a row's quantity,
            // 153 reads one row's quantity or 0, 154 those of one list and 155 all. Component 162
            // makes a supplier order document of type 157 and writes its lines with command 163;
            // menu item 164 runs it.
            string config = Service(Offers(), "OfferServiceDB", "OrderManagerComponentID", "150")
                + Table(151, "Orders", "CREATE TABLE Orders (OfferRowID INTEGER PRIMARY KEY, Quant NUMERIC)")
                + Component(150, "OrderManagerDBComponent", "SetOrderCommandID", "152", "SelectOfferOrderRowQuantatyCommandID", "153", "SelectOfferOrderDocumentCommandID", "154",
                    "SelectOfferOrderAllCommandID", "155", "OrderFieldName", "Quant", "OrderRowIDFieldName", "RowID")
                + Command(152, 6, "INSERT OR REPLACE INTO Orders VALUES (@RecID, @RecVal)", "RecID:Int32", "RecVal:Decimal")
                + Command(153, 7, "SELECT IFNULL((SELECT Quant FROM Orders WHERE OfferRowID = @RowID), 0)", "RowID:Int32")
                + Command(154, 0, "SELECT o.OfferRowID AS RowID, o.Quant FROM Orders o JOIN OfferRows r ON r.RowID = o.OfferRowID WHERE r.DocID = @DocID", "DocID:Int64")
                + Command(155, 0, "SELECT OfferRowID AS RowID, Quant FROM Orders")
                + Table(156, "NativeOrders", "CREATE TABLE NativeOrders (DocID INTEGER PRIMARY KEY, PartnerID INT); CREATE TABLE NativeOrderRows (DocID INT, NativeName TEXT, Quant INT, Price NUMERIC)")
                + "<ConfigDocument><ID>157</ID><DisplayName>Заказ поставщику</DisplayName><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName>"
                + "<CommandSelectRowID>158</CommandSelectRowID><CommandInsertID>159</CommandInsertID><UseInsertCommandWithReturnID>true</UseInsertCommandWithReturnID><DataFieldsID>160,161</DataFieldsID></ConfigDocument>"
                + Field(160, "DocID", 1, "Int64") + Field(161, "PartnerID", 1, "Int32")
                + Command(158, 5, "SELECT DocID, PartnerID FROM NativeOrders WHERE DocID = @DocID", "DocID:Int64")
                + Command(159, 1, "INSERT INTO NativeOrders (PartnerID) VALUES (@PartnerID)", "PartnerID:Int32")
                + Component(162, "NativeOrderDocumentCreater", "AddOrderRowCommandID", "163", "ImportNativeNameFieldName", "NativeName", "ImportQuantatyFieldName", "Quant",
                    "ImportPriceFieldName", "Price", "ImportDocumentFieldName", "DocID", "NativeOrderDocumentTypeID", "157", "OfferServiceID", "7")
                + Command(163, 4, "INSERT INTO NativeOrderRows VALUES (@DocID, @NativeName, @Quant, @Price)", "DocID:Int32", "NativeName:String", "Quant:Int32", "Price:Decimal")
                + "<ConfigMenuItem><ID>164</ID><DisplayName>Заказ</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>162</ComponentID><MethodName>Execute</MethodName></ConfigMenuItem>";
            // The first application only sets the orders of list 2 and is then dropped, so nothing
            // but the database carries them to the second.
            OfferServiceDB svc = (OfferServiceDB)Start(config, home).GetService(7);
            svc.OfferDocuments[1].Rows[0].OrderQuantaty = 1;
            svc.OfferDocuments[1].Rows[1].OrderQuantaty = 2;

            GingerAppManager app = Start(config, home);
            svc = (OfferServiceDB)app.GetService(7);
            // After the restart, rows B-1 and B-2 come back with 1 and 2 from the Orders table.
            Assert.Equal(new[] { 0m, 0m, 1m, 2m }, svc.OfferDocuments.SelectMany(d => d.Rows).Select(r => r.OrderQuantaty));
            // The menu item runs its component with list 2 as the current document.
            app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(164), (IGingerDocument)svc.OfferDocuments[1]);
            // One order document, number 1, is made for partner 2, with a line per ordered row
            // carrying its name, quantity and the list's price (5100 and 3100).
            Assert.Equal(new[] { "1 2 Chanel Chance EDT 100ml 1 5100", "1 2 Gucci Bloom EDP 30ml 2 3100" },
                Rows(app, "SELECT d.DocID, d.PartnerID, r.NativeName, r.Quant, r.Price FROM NativeOrders d JOIN NativeOrderRows r ON r.DocID = d.DocID ORDER BY r.NativeName"));
        }

        [Fact]
        public void NativeOrderFromDatabase_QuantitiesWrittenIntoSupplierFile()
        {
            string home = TestApp.NewHome(), order = Path.Combine(home, "order.xls");
            // order is also the file answer of the dialogs, so the component writes its output
            // there.
            GingerAppManager app = Start(OfferServiceDBTests.Config
                + Table(70, "Orders", "CREATE TABLE Orders (OfferRowID INT, Quant NUMERIC)")
                + Component(71, "ExportNativeOrderFromDBComponent", "SelectOrderRowsCommandID", "72", "RowFieldName", "OfferRowID")
                + Command(72, 0, "SELECT o.OfferRowID, o.Quant FROM Orders o JOIN OfferRows r ON r.RowID = o.OfferRowID WHERE r.DocID = @DocID", "DocID:Int64")
                + "<ConfigMenuItem><ID>73</ID><DisplayName>Заказ из БД</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>71</ComponentID><MethodName>Execute</MethodName></ConfigMenuItem>", home, order);
            OfferServiceDB svc = (OfferServiceDB)app.GetService(7);
            // Import writes supplier.xls and makes a price list from it, so the order rows below
            // refer to that list's rows.
            IOfferDocument doc = Import(svc);
            // Only A-2 gets an order, 6, in the Orders table that command 72 reads.
            Sql(app, "INSERT INTO Orders SELECT RowID, 6 FROM OfferRows WHERE NativeID = 'A-2'");

            // from the price list's menu: the file is written, then opened with the desktop (which fails under Mono and is reported)
            app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(73), (IGingerDocument)doc);
            DataSet written = PMUtils.ReadDataSetFromExcelBytes(File.ReadAllBytes(order));
            // Row 2 of the table is the A-2 line, with its name in column 1 and the order 6 in
            // column 3, the order column mapped at import.
            Assert.Equal(new object[] { "Dior Sauvage EDP 60 ml", 6d }, new[] { written.Tables[0].Rows[2][1], written.Tables[0].Rows[2][3] });
            // A-1 had no order, so its order cell stays empty.
            Assert.Equal(System.DBNull.Value, written.Tables[0].Rows[1][3]);
        }

        [Fact]
        public void ExchangePM_ExportedFromDatabaseAndImportedIntoEmptyOne()
        {
            string home = TestApp.NewHome(), file = Path.Combine(home, "exchange.xml");
            // Partner entity 10 over controller 11 gives the exchange its partners. Component 80
            // checks the stored price lists with command 81 and inserts partners, lists and rows
            // with 82, 83 and 84.
            string config = Service(Offers(), "OfferServiceDB", "PartnerEntityID", "10")
                + Command(12, 0, "SELECT PartnerID, PartnerName, Email FROM Partners") + Controller(11, 12, "PartnerID", "")
                + "<ConfigEntityInfo><ID>10</ID><DisplayName>Поставщики</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>11</DataControllerID>"
                + "<KeyDataPropertyName>PartnerID</KeyDataPropertyName><DisplayDataPropertyName>PartnerName</DisplayDataPropertyName></ConfigEntityInfo>"
                + Component(80, "ImportExchangePMComponent", "OfferServiceID", "7", "CheckExistCommandID", "81", "AddPartnerCommandID", "82", "AddDocumentCommandID", "83", "AddRowCommandID", "84")
                + Command(81, 7, "SELECT COUNT(*) FROM OfferDocs")
                + Command(82, 4, "INSERT INTO Partners VALUES (@PartnerID, @PartnerName, @Email)", "PartnerID:Int32", "PartnerName:String", "Email:String")
                + Command(83, 4, "INSERT INTO OfferDocs (DocID, DocDate, PartnerID) VALUES (@DocID, @DocDate, @PartnerID)", "DocID:Int32", "DocDate:DateTime", "PartnerID:Int32")
                + Command(84, 4, "INSERT INTO OfferRows (DocID, NativeID, NativeName, NativePrice, ProductID) VALUES (@DocID, @NativeID, @NativeName, @NativePrice, @ProductID)",
                    "DocID:Int32", "NativeID:String", "NativeName:String", "NativePrice:Decimal", "ProductID:Int32");
            // file is the answer to the save prompt, so the exchange data lands in the home
            // folder.
            GingerAppManager app = Start(config, home, file);
            ((OfferServiceDB)app.GetService(7)).WriteExchangeDataSet();
            Assert.True(File.Exists(file), app.GetLogString());

            // into the same database emptied; the program restarts after the import
            Sql(app, "DELETE FROM Partners; DELETE FROM OfferDocs; DELETE FROM OfferRows");
            IGingerExecutableComponent import = (IGingerExecutableComponent)app.CreateComponent(80);
            import.Execute();
            // The import into the emptied tables must succeed before the partners, lists and rows
            // can come back from the file.
            Assert.True(import.ExecuteResult, app.GetLogString());
            // A new application over the same home makes the service reload its lists from the
            // restored tables.
            app = Start(config, home);
            Assert.Equal(new[] { "1 Альфа alfa@test", "2 Бета beta@test" }, Rows(app, "SELECT * FROM Partners ORDER BY PartnerID"));
            OfferServiceDB svc = (OfferServiceDB)app.GetService(7);
            // The list owners and the rows with their prices match what the export saw.
            Assert.Equal(new[] { 1, 2 }, svc.OfferDocuments.Select(d => d.GetPartnerID()));
            Assert.Equal(new[] { "A-1 5400", "A-2 4200", "B-1 5100", "B-2 3100" }, svc.OfferDocuments.SelectMany(d => d.Rows).Select(r => r.NativeID + " " + r.NativePrice));
        }

        [Fact]
        public void DBAdditionalAndWithCustomers_ReadTheirShareOfStoredPriceLists()
        {
            // the additional service lists the price lists without their rows
            OfferServiceDB additional = (OfferServiceDB)Start(Service(Offers(), "OfferServiceDBAdditional")).GetService(7);
            // The additional service reads list titles only: partners 1 and 2, each with no rows.
            Assert.Equal(new[] { "1 0", "2 0" }, additional.OfferDocuments.Select(d => d.GetPartnerID() + " " + d.Rows.Count));

            // the customer logged in reads the rows of the price lists given to it
            GingerAppManager app = Start(Service(Offers(), "OfferServiceDBWithCustomers", "GetCustomerCommandID", "96", "FieldNameCustomerID", "CustomerID", "SelectOfferRowsCommandID", "97")
                + Table(95, "Customers", "CREATE TABLE Customers (CustomerID INT, CustomerName TEXT, CustomerPass TEXT); INSERT INTO Customers VALUES (5, 'shop', 'pass'), (6, 'other', 'word')")
                + Command(96, 7, "SELECT CustomerID FROM Customers WHERE CustomerName = @CustomerName AND CustomerPass = @CustomerPass", "CustomerName:String", "CustomerPass:String")
                + Command(97, 0, "SELECT r.RowID, r.DocID, r.NativeID, r.NativeName, r.NativePrice, r.ProductID FROM OfferRows r JOIN OfferDocs d ON d.DocID = r.DocID WHERE r.DocID = @DocID AND d.CustomerID = @CustomerID",
                    "DocID:Int32", "CustomerID:Int32"), beforeServices: a => { a.ConfigManager.RunTimeUser = "shop"; a.ConfigManager.RunTimePass = "pass"; });
            // The hook logs in as shop before the services load, and command 96 finds its customer
            // ID 5. Command 97 then returns rows only of the lists given to that customer.
            OfferServiceDBWithCustomers customers = (OfferServiceDBWithCustomers)app.GetService(7);
            // List 1, given to customer 5, has its two rows; list 2 belongs to customer 6 and
            // reads none.
            Assert.Equal(new[] { "1 2", "2 0" }, customers.OfferDocuments.Select(d => d.GetPartnerID() + " " + d.Rows.Count));
        }

        // The light database service: rows are written by an upsert component, the source files are kept in "Sources".
        static GingerAppManager StartDBLight(string home)
        {
            // Service 7 becomes OfferServiceDBLight over OfferServiceDBTests.Config. Component 90
            // upserts rows keyed by RowID: command 94 gives the RowID of the row with the same
            // DocID and NativeID, or 0 when there is none, while 92 inserts and 93 updates.
            // Component 91 keeps source files in the relative folder Sources, which resolves under
            // the home folder.
            return Start(Service(OfferServiceDBTests.Config, "OfferServiceDBLight", "PostRowsComponentID", "90", "SourceManagerComponentID", "91")
                + "<ConfigGingerComponent><ID>90</ID><DisplayName>Запись строк</DisplayName><ComponentTypeName>GingerCore.UpsetFromDataTableComponent, GingerCore</ComponentTypeName><ComponentProperties>"
                + TestApp.Props("InsertCommandID", "92", "UpdateCommandID", "93", "CheckExistanceCommandID", "94", "KeyValueField", "RowID") + "</ComponentProperties></ConfigGingerComponent>"
                + Command(92, 4, "INSERT INTO OfferRows (DocID, NativeID, NativeName, NativePrice, SourceTableIndex, SourceRowIndex) VALUES (@DocID, @NativeID, @NativeName, @NativePrice, @SourceTableIndex, @SourceRowIndex)",
                    "DocID:Int32", "NativeID:String", "NativeName:String", "NativePrice:Decimal", "SourceTableIndex:Int32", "SourceRowIndex:Int32")
                + Command(93, 4, "UPDATE OfferRows SET NativeName = @NativeName, NativePrice = @NativePrice WHERE RowID = @RowID", "RowID:Int32", "NativeName:String", "NativePrice:Decimal")
                + Command(94, 7, "SELECT IFNULL((SELECT RowID FROM OfferRows WHERE DocID = @DocID AND NativeID = @NativeID), 0)", "DocID:Int32", "NativeID:String")
                + Component(91, "OfferSourceManagerFile", "SourcePath", "Sources"), home);
        }

        [Fact]
        public void DBLight_ImportUpsertsRowsByComponent_SourceKeptInFolder()
        {
            string home = TestApp.NewHome();
            GingerAppManager app = StartDBLight(home);
            OfferServiceDBLight svc = (OfferServiceDBLight)app.GetService(7);
            IOfferDocument doc = Import(svc);
            // The source is kept as a byte-for-byte copy named by the document ID under
            // home/Sources.
            Assert.Equal(File.ReadAllBytes(Path.Combine(home, "supplier.xls")), File.ReadAllBytes(Path.Combine(home, "Sources", doc.DocumentID + ".xls")));
            // This snapshot of the stored rows is compared after the reload.
            string[] rows = Rows(app, "SELECT RowID, NativeID, NativeName, NativePrice FROM OfferRows ORDER BY RowID");
            // Prices come from the file unrounded, A-1's 5400.5 included.
            Assert.Equal(new[] { "A-1 5400.5", "A-2 4200", "A-3 3100" }, doc.Rows.Select(r => r.NativeID + " " + r.NativePrice));

            // the same list loaded again updates the stored rows in place
            Sql(app, "UPDATE OfferRows SET NativePrice = 1");
            Assert.True(svc.UpdateDocumentFromFile(doc, Path.Combine(home, "supplier.xls")), app.GetLogString());
            // Same RowIDs and restored prices show that the reload updated the existing rows
            // instead of adding new ones.
            Assert.Equal(rows, Rows(app, "SELECT RowID, NativeID, NativeName, NativePrice FROM OfferRows ORDER BY RowID"));

            // the order goes into the supplier's file from the folder
            doc.Rows[1].OrderQuantaty = 4;
            string order = Path.Combine(home, "order.xlsx");
            // The order goes into order.xlsx through the Excel writer given here.
            Assert.True(svc.ExportOrder(doc, new DataServices.ExcelConvertWriter(), order), app.GetLogString());
            // Cell (3, 4) is read because the header is on row 1, A-1 on row 2 and A-2 on row 3,
            // and column 4 is the order column mapped as index 3 at import.
            using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(order)))
                Assert.Equal(4d, p.Workbook.Worksheets[1].Cells[3, 4].Value);
        }

        // The own price list #115 of both suppliers with the markup 1.5 and their names (SelfOfferDocument), listed by controller #134.
        static readonly string SelfOffer =
            Table(110, "SelfOffers", "CREATE TABLE SelfOffers (DocID INTEGER PRIMARY KEY, Partners TEXT, MarkupID INT, UseNativeName INT); INSERT INTO SelfOffers VALUES (1, '1;2', 1, 1)")
            + Table(111, "Markups", "CREATE TABLE Markups (RuleID INT, RuleName TEXT, MinPrice INT, Koef NUMERIC, Extra NUMERIC); INSERT INTO Markups VALUES (1, 'Розница', 0, 1.5, 0)")
            + "<ConfigService><ID>112</ID><DisplayName>Наценки</DisplayName><ServiceTypeName>GingerCore.PriceMarkupService, GingerCore</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("SelectAllCommandID", "113", "SelectSetCommandID", "114", "ContextRuleID", "RuleID", "ContextRuleName", "RuleName", "ContextMinPrice", "MinPrice", "ContextKoef", "Koef", "ContextExtra", "Extra")
            + "</ServiceProperties></ConfigService>"
            + Command(113, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups")
            + Command(114, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups WHERE RuleID = @RuleID", "RuleID:Int32")
            + "<ConfigDocument><ID>115</ID><DisplayName>Свой прайс</DisplayName><ControllerTypeName>RaltaTec.SelfOfferDocument, RaltaTec</ControllerTypeName><ControllerProperties>"
            + TestApp.Props("OfferServiceID", "7", "PriceMarkupServiceID", "112", "ContextPriceMarkup", "MarkupID", "ContextPartnersSelection", "Partners", "ContextUseNativeName", "UseNativeName")
            + "</ControllerProperties><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><CommandSelectRowID>116</CommandSelectRowID><DataFieldsID>117,118,119,126</DataFieldsID></ConfigDocument>"
            + Field(117, "DocID", 1, "Int64") + Field(118, "Partners", 0, "String", "<DataFieldTypeName>GingerCore.DataFieldStringEntityIDCollection, GingerCore</DataFieldTypeName>") + Field(119, "MarkupID", 1, "Int32") + Field(126, "UseNativeName", 4, "Boolean")
            + Command(116, 5, "SELECT DocID, Partners, MarkupID, UseNativeName FROM SelfOffers WHERE DocID = @DocID", "DocID:Int64")
            + Command(135, 0, "SELECT DocID, Partners FROM SelfOffers") + Controller(134, 135, "DocID", "117");

        [Fact]
        public void OwnPriceList_ExportedToShopCsvAndToExcel()
        {
            string home = TestApp.NewHome(), csv = Path.Combine(home, "shop.csv");
            // Component 121 writes the own list as CSV for the products of command 122, in code
            // page 65001 (UTF-8); menu 123 runs it. Component 124 is the Excel export, run by menu
            // 125 through RunExport with parameter 124. csv is the first file answer.
            GingerAppManager app = Start(Offers() + SelfOffer
                + Table(120, "ShopGoods", "CREATE TABLE ShopGoods (ProductID INT, Name TEXT); INSERT INTO ShopGoods VALUES (101, 'Chance'), (103, 'Bloom'), (104, 'Egoiste')")
                + Component(121, "SelfOfferNordenexCsvExportComponent", "SelectCommandID", "122", "CodePage", "65001")
                + Command(122, 0, "SELECT ProductID AS IE_XML_ID, Name AS IE_NAME FROM ShopGoods ORDER BY ProductID")
                + "<ConfigMenuItem><ID>123</ID><DisplayName>В магазин</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>121</ComponentID><MethodName>Execute</MethodName></ConfigMenuItem>"
                + "<ConfigGingerComponent><ID>124</ID><DisplayName>В Excel</DisplayName><ComponentTypeName>DataServices.ExcelExportOfferFromTableComponent, DataServices</ComponentTypeName></ConfigGingerComponent>"
                + "<ConfigMenuItem><ID>125</ID><DisplayName>Выгрузить</DisplayName><OwnerCategory>0</OwnerCategory><Action>10</Action><MethodName>RunExport</MethodName><ParamValues>124</ParamValues></ConfigMenuItem>", home, csv);
            // Own list 1 of document type 115 covers partners 1 and 2 with markup rule 1.
            SelfOfferDocument doc = (SelfOfferDocument)app.GetDocument(115, 1L);
            // Each product gets one row at the lower supplier price times 1.5. For 101 that is
            // 5100 × 1.5 = 7650, since B-1 undercuts A-1's 5400; 102 is 4200 × 1.5 = 6300 and 103
            // is 3100 × 1.5 = 4650.
            Assert.Equal(new[] { "101 7650", "102 6300", "103 4650" }, doc.Rows.Select(r => r.ProductID + " " + r.Price.ToString("0")));

            // each export writes its file, then opens it with the desktop (which fails under Mono and is reported)
            app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(123), (IGingerDocument)doc);
            // ShopGoods products that are in the own list get quantity 999 and their price.
            // Product 104 is not in the list and gets 0 with no price. Product 102 is not in
            // ShopGoods and is left out.
            Assert.Equal(new[] { "IE_XML_ID;IE_NAME;CP_QUANTITY;CV_PRICE_1;CV_CURRENCY_1", "101;Chance;999;7650.0;RUB", "103;Bloom;999;4650.0;RUB", "104;Egoiste;0;;RUB" }, File.ReadAllLines(csv));

            // The next save prompt gets own.xlsx.
            Ui(app).File = Path.Combine(home, "own.xlsx");
            app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(125), (IGingerDocument)doc);
            // The first two sheet lines are skipped, and prices appear as the cells' formatted
            // text.
            Assert.Equal(new[] { "Артикул,Наименование,Цена,Заказ,Сумма", "101,Chanel Chance EDT 100ml, 7 650.00,,", "102,Dior Sauvage EDP 60 ml, 6 300.00,,", "103,Gucci Bloom EDP 30ml, 4 650.00,," },
                Sheet(Ui(app).File).Skip(2));

            // the rows view's export into a new workbook with the default rules
            string xlsx = Path.Combine(home, "rows.xlsx");
            // The default rules give only the name and price columns.
            SelfOfferExcelExporter.ExportToFile(app, doc.Rows, new SelfOfferExportRules(), xlsx);
            Assert.Equal(new[] { "Наименование,Цена", "Chanel Chance EDT 100ml,7650.00", "Dior Sauvage EDP 60 ml,6300.00", "Gucci Bloom EDP 30ml,4650.00" }, Sheet(xlsx).Skip(2));
        }

        [Fact]
        public void BestOffersForClientRequest_CheapestOfferWithTheSameIdentOfTheOwnPriceListSuppliers()
        {
            // Service 9 reads offer idents with command 128 and maps remote IDs to local ones
            // through controllers 145 (ProductTypes) and 149 (Aromats). Component 136 takes an own
            // list through controller 134 and writes it into the request with command 137. It then
            // reads the request lines with 138 and sets each line's offer row with 139.
            GingerAppManager app = Start(Offers() + SelfOffer
                // the perfume service needs the online service; its account check meets a closed local port
                + "<ConfigService><ID>127</ID><DisplayName>ZenlaTo Online</DisplayName><ServiceTypeName>RaltaTec.MobilePMService, RaltaTec</ServiceTypeName></ConfigService>"
                + "<ConfigService><ID>9</ID><DisplayName>Парфюмерия</DisplayName><ServiceTypeName>RaltaTec.ParfumService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("OfferSeviceID", "7", "LoadOfferIdentCommand", "128", "LocalProductTypeController", "145", "LocalAromatController", "149") + "</ServiceProperties></ConfigService>"
                + Table(144, "ProductTypes", "CREATE TABLE ProductTypes (TypeID INTEGER PRIMARY KEY, ConcPMID INT); INSERT INTO ProductTypes VALUES (2, 11)")
                + Command(146, 0, "SELECT TypeID, ConcPMID FROM ProductTypes") + Controller(145, 146, "TypeID", "147,148") + Field(147, "TypeID", 1, "Int32") + Field(148, "ConcPMID", 1, "Int32")
                + Table(150, "Aromats", "CREATE TABLE Aromats (AromatID INTEGER PRIMARY KEY, LinePMID INT); INSERT INTO Aromats VALUES (30, 12)")
                + Command(151, 0, "SELECT AromatID, LinePMID FROM Aromats") + Controller(149, 151, "AromatID", "152,153") + Field(152, "AromatID", 1, "Int32") + Field(153, "LinePMID", 1, "Int32")
                + Table(129, "OfferIdents", "CREATE TABLE OfferIdents (RowID INT, AromatID INT, ProductTypeID INT, PackID INT, Vol NUMERIC, DetailID INT); "
                    + "INSERT INTO OfferIdents VALUES (1, 30, 2, 0, 100, 0), (2, 50, 3, 0, 60, 0), (3, 30, 2, 0, 100, 0), (4, 70, 3, 0, 30, 0)")
                + Command(128, 0, "SELECT RowID, AromatID, ProductTypeID, PackID, Vol, DetailID FROM OfferIdents")
                + Table(130, "Requests", "CREATE TABLE Requests (DocID INTEGER PRIMARY KEY, SelfOfferID INT, SelectedPartners TEXT); INSERT INTO Requests VALUES (1, NULL, ''); "
                    + "CREATE TABLE RequestItems (RowID INTEGER PRIMARY KEY, DocID INT, Ident TEXT, OfferRowID INT); INSERT INTO RequestItems VALUES (1, 1, '30-2-0-1000-0', NULL), (2, 1, '50-3-0-600-0', NULL), (3, 1, '99-1-0-500-0', NULL)")
                + "<ConfigDocument><ID>132</ID><DisplayName>Заявка клиента</DisplayName><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName>"
                + "<CommandSelectRowID>133</CommandSelectRowID><DataFieldsID>141,142,143</DataFieldsID></ConfigDocument>"
                + Field(141, "DocID", 1, "Int64") + Field(142, "SelfOfferID", 1, "Int32") + Field(143, "SelectedPartners", 0, "String")
                + Command(133, 5, "SELECT DocID, SelfOfferID, SelectedPartners FROM Requests WHERE DocID = @DocID", "DocID:Int64")
                + Component(136, "ParfumServiceDocuemntOrdersSetBestOfferComponent", "FieldNameSelfOffer", "SelfOfferID", "FieldNameSelectedPartners", "SelectedPartners", "SelfOfferDocumentTypeID", "115",
                    "SelfOffersDataController", "134", "UpdateTitleCommandID", "137", "GetRowsIDCommandID", "138", "SetBestOfferCommandID", "139")
                + Command(137, 4, "UPDATE Requests SET SelfOfferID = @SelfOfferID, SelectedPartners = @SelectedPartners WHERE DocID = @DocID", "DocID:Int64", "SelfOfferID:Int32", "SelectedPartners:String")
                // read from a temporary copy: an SQLite reader would keep the file locked against the writes made while reading
                + Command(138, 0, "CREATE TEMP TABLE Items AS SELECT RowID, Ident FROM RequestItems WHERE DocID = @DocID; SELECT RowID, Ident FROM Items", "DocID:Int64")
                + Command(139, 6, "UPDATE RequestItems SET OfferRowID = @RecVal WHERE RowID = @RecID", "RecID:Int32", "RecVal:Int32"),
                beforeServices: a => a.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_ADRESS, "http://127.0.0.1:9/"));
            app.ExecuteServicesStartMethods(); // as the main window does when it opens: the offers' idents are read
            Assert.True(((ParfumService)app.GetService(9)).IsValidVolume("100"));
            // The one row of each table maps ConcPMID 11 to local type 2 and, below, LinePMID 12
            // to aromat 30.
            Assert.Equal(2, ((ParfumService)app.GetService(9)).GetLocalID(11, ZenlaToItemType.conc));
            Assert.Equal(30, ((ParfumService)app.GetService(9)).GetLocalID(12, ZenlaToItemType.line));
            // the user picks the own price list (the first of the list): its suppliers are kept in the request
            Assert.True(app.ExecuteComponentByDocument(132, 1L, 136), app.GetLogString());
            // Own list 1 and its partners "1;2" are written into request 1.
            Assert.Equal(new[] { "1 1;2" }, Rows(app, "SELECT SelfOfferID, SelectedPartners FROM Requests"));
            // Offer rows 1 and 3 share aromat 30 and type 2, and row 3, at 5100, is the cheaper
            // against row 1's 5400. Row 2 is the only one with aromat 50. The third ident has no
            // offer, so its OfferRowID stays NULL and prints as "".
            Assert.Equal(new[] { "3", "2", "" }, Rows(app, "SELECT OfferRowID FROM RequestItems ORDER BY RowID"));
        }

        [Fact]
        public void PackEntity_AppendsPackToLocalTable()
        {
            // Entity 171 works over table Packs, selecting with command 172 and appending with
            // 173.
            GingerAppManager app = Start(Database + Table(170, "Packs", "CREATE TABLE Packs (id INT, name TEXT)")
                + "<ConfigEntityInfo><ID>171</ID><DisplayName>Упаковки</DisplayName><EntityManagerTypeName>RaltaTec.ParfumPackCommandsEntity, RaltaTec</EntityManagerTypeName><EntityManagerProperties>"
                + TestApp.Props("SelectCommandID", "172", "AppendCommandID", "173") + "</EntityManagerProperties><KeyDataPropertyName>id</KeyDataPropertyName><DisplayDataPropertyName>name</DisplayDataPropertyName></ConfigEntityInfo>"
                + Command(172, 0, "SELECT id, name FROM Packs") + Command(173, 4, "INSERT INTO Packs VALUES (@id, @name)", "id:Int32", "name:String"));
            // Start loads services only, so the entity managers are loaded here.
            app.LoadEntityManagers();
            ParfumPackCommandsEntity packs = Assert.IsType<ParfumPackCommandsEntity>(app.GetEntityManager(171));
            packs.Append(new Models.PackPM { id = 3, name = "tester" });
            // Exist takes the key as a long.
            Assert.True(packs.Exist(3L), app.GetLogString());
            Assert.Equal(new[] { "3 tester" }, Rows(app, "SELECT id, name FROM Packs"));
        }

        [Fact]
        public void OfferRowsList_ReadsThePriceListRows_AlsoAfterTheServiceFieldsAreReset()
        {
            // Data list 176 reuses the rows command 101 and the price-list row fields 34 to 36.
            GingerAppManager app = Start(Offers() + "<ConfigDataListController><ID>176</ID><DisplayName>Строки</DisplayName><ComponentTypeName>RaltaTec.OfferRowsCollectionDataList, RaltaTec</ComponentTypeName>"
                + "<SelectCommandID>101</SelectCommandID><DataFieldsID>34,35,36</DataFieldsID></ConfigDataListController>");
            OfferServiceDB svc = (OfferServiceDB)app.GetService(7);
            // Opened as a child of list 2, it holds that list's B-1 and B-2.
            OfferRowsCollectionDataList rows = (OfferRowsCollectionDataList)app.GetDataListControllerChild(176, (IDataSingleController)svc.OfferDocuments[1]);
            Assert.Equal(new[] { "Chanel Chance EDT 100ml 5100", "Gucci Bloom EDP 30ml 3100" }, rows.Select(r => r.NativeName + " " + r.NativePrice));
            // After its fields are reset from the service, LoadData must still read both rows.
            rows.ResetDataFields(svc);
            Assert.True(rows.LoadData(), app.GetLogString());
            Assert.Equal(2, rows.Count);
            new OfferRowsCollectionDataList().ResetDataFields(svc); // before its configuration
        }

        [Fact]
        public void DBLight_UpdateFromStoredSource_KeepsSource()
        {
            string home = TestApp.NewHome();
            GingerAppManager app = StartDBLight(home);
            OfferServiceDBLight svc = (OfferServiceDBLight)app.GetService(7);
            IOfferDocument doc = Import(svc);
            // the list is loaded again from its file in the folder
            string stored = Path.Combine(home, "Sources", doc.DocumentID + ".xls");
            // The stored copy is both the file read and the place where the source is kept.
            Assert.True(svc.UpdateDocumentFromFile(doc, stored), app.GetLogString());
            // It still holds the original bytes afterwards.
            Assert.Equal(File.ReadAllBytes(Path.Combine(home, "supplier.xls")), File.ReadAllBytes(stored));
        }

        [Fact]
        public void OwnPriceList_LeavesOutTheProductsOfAnExcludedSupplier()
        {
            // supplier 1 selected, supplier 2 excluded: Chance (101), which supplier 2 also offers, is left out
            GingerAppManager app = Start(Offers() + SelfOffer
                .Replace("UseNativeName INT); INSERT INTO SelfOffers VALUES (1, '1;2', 1, 1)", "UseNativeName INT, Excluded TEXT); INSERT INTO SelfOffers VALUES (1, '1', 1, 1, '2')")
                .Replace("&lt;/ContextUseNativeName&gt;", "&lt;/ContextUseNativeName&gt;&lt;ContextPartnersException&gt;Excluded&lt;/ContextPartnersException&gt;")
                .Replace("117,118,119,126<", "117,118,119,126,127<").Replace("UseNativeName FROM SelfOffers WHERE", "UseNativeName, Excluded FROM SelfOffers WHERE")
                + Field(127, "Excluded", 0, "String", "<DataFieldTypeName>GingerCore.DataFieldStringEntityIDCollection, GingerCore</DataFieldTypeName>"));
            // The four replacements add an Excluded column holding "2", a ContextPartnersException
            // property naming it, field 127 and that column in the title select. Each needs its
            // exact target text in SelfOffer, or it changes nothing.
            SelfOfferDocument doc = (SelfOfferDocument)app.GetDocument(115, 1L);
            // Only 102 remains, at 4200 × 1.5 = 6300; 103 comes only from partner 2, who is not
            // selected.
            Assert.Equal(new[] { "102 6300" }, doc.Rows.Select(r => r.ProductID + " " + r.Price.ToString("0")));
        }

        [Fact]
        public void OwnPriceList_PriceCheckOfVolumes_WithUnrecognisedRows_FlagsTheDearerSmallerBottle()
        {
            // two unrecognised rows are included; of Kenzo Flower the 30 costs more than the 50
            GingerAppManager app = Start(Offers().Replace("3100, 103)", "3100, 103), (5, 1, 'A-3', 'Kenzo Flower EDT 30', 3500, 104), (6, 2, 'B-3', 'Kenzo Flower EDT 50', 3300, 105), "
                    + "(7, 1, 'A-4', 'Пробник', 100, NULL), (8, 2, 'B-4', 'Пакет', 10, NULL)")
                + SelfOffer.Replace("UseNativeName INT); INSERT INTO SelfOffers VALUES (1, '1;2', 1, 1)", "UseNativeName INT, WithUnknown INT); INSERT INTO SelfOffers VALUES (1, '1;2', 1, 1, 1)")
                .Replace("&lt;/ContextUseNativeName&gt;", "&lt;/ContextUseNativeName&gt;&lt;ContextIncludeNotDefined&gt;WithUnknown&lt;/ContextIncludeNotDefined&gt;")
                .Replace("117,118,119,126<", "117,118,119,126,127<").Replace("UseNativeName FROM SelfOffers WHERE", "UseNativeName, WithUnknown FROM SelfOffers WHERE")
                + Field(127, "WithUnknown", 4, "Boolean") + Component(128, "SelfOfferRowsPriceCheckerVolumes", "Volumes", "30;50"));
            // Offers gains rows 5 and 6 with products 104 and 105, and rows 7 and 8 with no
            // product. The own list gains a WithUnknown flag set to 1 through
            // ContextIncludeNotDefined, and checker 128 compares volumes 30 and 50.
            SelfOfferDocument doc = (SelfOfferDocument)app.GetDocument(115, 1L);
            // The checker made from component 128 runs over the own list's rows.
            doc.Rows.RunPriceTests(new[] { (SelfOfferRowsPriceChecker)app.CreateComponent(128) });
            // Only the 30 row, A-3 at 3500, is flagged, being dearer than the 50 row, B-3 at 3300.
            Assert.Equal(new[] { "Kenzo Flower EDT 30" }, doc.Rows.SuspiciouseDictionary.Keys.Select(r => r.ProductName));
        }
    }
}
