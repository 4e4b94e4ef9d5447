/*
 * Builds application configurations as XML fragments, loads them into a GingerAppManager rooted in
 * a fresh home folder, then drives RaltaTec services, components and presentations and checks what
 * they produce. The small static builders (List, Table, Field, Component, Controller) each emit
 * one config element. Elements refer to each other only through the numeric IDs passed in, so an
 * ID used in a property must match an element built elsewhere in the same string. Three tests of
 * StoredPriceListsTests extend the shared Offers configuration through Start and read results back
 * with Rows. The perfume test sets the online server's address and the account before
 * LoadServices, and the shared-folder test sets the static TestVisualManager settings before
 * starting an import.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using GingerCore;
using RaltaTec.Models;
using Xunit;

namespace RaltaTec.Tests
{
    // The perfume catalogue against the online stand-in: the account is the service's user properties, the address
    // the ZenlaToOnlineAdress application variable, as in OnlineServiceTests.
    public class PerfumeCatalogueOnlineTests : IClassFixture<OnlineServer>
    {
        /// <summary>
        /// Supplied by xUnit through IClassFixture, so one OnlineServer instance serves every test
        /// of this class; its Adress is what the account variable is pointed at.
        /// </summary>
        readonly OnlineServer _server;

        public PerfumeCatalogueOnlineTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds a data-list controller element whose component type is
        /// RaltaTec.Models.&lt;type&gt;; props is already-built properties text and is inserted
        /// unescaped, so the empty default gives an element with no properties, as for list 65.
        /// </summary>
        static string List(int id, string type, string props = "")
        {
            // Example: List(60, "BrandPMCollection", parfum) yields ID 60, display name
            // BrandPMCollection and type "RaltaTec.Models.BrandPMCollection, RaltaTec".
            return "<ConfigDataListController><ID>" + id + "</ID><DisplayName>" + type + "</DisplayName><ComponentTypeName>RaltaTec.Models." + type + ", RaltaTec</ComponentTypeName><ComponentProperties>"
                + props + "</ComponentProperties></ConfigDataListController>";
        }

        /// <summary>
        /// Runs the definer presentation twice over one imported price list: first a brand-only
        /// pass, then the full pass that also fills line, concentration, pack and volume.
        /// </summary>
        [Fact]
        public void ParfumService_DetectsBrandLineConcentreeAndVolumeInOfferNames()
        {
            // All four catalogue lists (60 to 63) get these same properties, pointing each at the
            // perfume service #9.
            string parfum = TestApp.Props("ParfumServiceID", "9");
            // Service #1 comes from the shared offer config; #7 is the online account service and
            // #9 the perfume service that ties offer service 1 to lists 60 to 63; presentation 66
            // reads through data list 65.
            GingerAppManager app = TestApp.Load(TestApp.NewHome(), OfferServiceTests.ServiceConfig
                + "<ConfigService><ID>7</ID><DisplayName>ZenlaTo Online</DisplayName><ServiceTypeName>RaltaTec.MobilePMService, RaltaTec</ServiceTypeName></ConfigService>"
                + "<ConfigService><ID>9</ID><DisplayName>Парфюмерия</DisplayName><ServiceTypeName>RaltaTec.ParfumService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("OfferSeviceID", "1", "BrandsPMDataListID", "60", "GenderPMDataListID", "61", "ConcentreesPMDataListID", "62", "PacksPMDataListID", "63") + "</ServiceProperties></ConfigService>"
                + List(60, "BrandPMCollection", parfum) + List(61, "GenderPMCollection", parfum) + List(62, "ConcPMCollection", parfum) + List(63, "PackPMCollection", parfum)
                + List(65, "DefineInfoOfferDataList")
                + "<ConfigDataPresentation><ID>66</ID><DisplayName>Определитель</DisplayName><DataPresentationTypeName>RaltaTec.Models.DocumentDefineInfoOfferDataPresentation, RaltaTec</DataPresentationTypeName><DataPresentationProperties>"
                + TestApp.Props("ConfigDataListID", "65") + "</DataPresentationProperties></ConfigDataPresentation>");
            // The address, user name and password are all set before LoadServices, so they are
            // already in the application when the services are loaded.
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_ADRESS, _server.Adress);
            // The first argument is the service ID, so these user properties belong to the online
            // service #7, not to the perfume service.
            app.Settings.SaveStringProperty(7, "UserName", "demo");
            app.Settings.SaveStringProperty(7, "UserPass", "demo123");
            app.LoadServices();
            // Three offer rows: a perfume named in Latin script with an EDT abbreviation, one
            // named in Cyrillic with a tester mark, and a hand cream that names no perfume brand
            // but does give a volume.
            IOfferDocument doc = OfferServiceTests.ImportNew((OfferService)app.GetService(1), OfferServiceTests.WriteXlsx(app.HomePath, "perfume.xlsx",
                new object[] { "Код", "Наименование", "Цена" }, new object[] { "P-1", "Chanel Chance EDT 100 ml", 5400 },
                new object[] { "P-2", "Диор Саваж парфюмерная вода 60 мл тестер", 4200 }, new object[] { "P-3", "Крем для рук 75 мл", 300 }));

            // IsType fails the test unless presentation 66 is exactly this type, and returns it
            // already typed.
            DocumentDefineInfoOfferDataPresentation define = Assert.IsType<DocumentDefineInfoOfferDataPresentation>(app.CreateDataPresentation(66));
            // The document is attached before either Execute call; the assertions below expect one
            // item per imported row, in row order.
            define.SetDocument(doc);
            // Each item is flattened to brand|line|concentration|pack|volume; after this pass only
            // the brand is filled and the volume stays 0, even for the hand cream whose name
            // contains 75 мл.
            define.ExecuteDetectBrandOnly(); // the brands alone
            // "Dior ( Диор )" is the brand found through the Cyrillic spelling in the offer name,
            // with that spelling shown in parentheses.
            Assert.Equal(new[] { "Chanel||||0", "Dior ( Диор )||||0", "||||0" },
                define.Cast<DefineInfoOffer>().Select(d => string.Join("|", d.BrandName, d.LineName, d.ConcentreeName, d.PackName, d.Volume)));
            // Full detection on the same items: the hand cream still gets no brand but now gets
            // volume 75, and only the Dior offer gets a pack, matched from тестер.
            define.ExecuteDetect();
            Assert.Equal(new[] { "Chanel|Chance (female) 2002 ( Chance )|eau de toilette ( EDT )||100",
                "Dior ( Диор )|Sauvage (male) 2015 ( Саваж )|eau de parfum ( парфюмерная вода )|tester ( тестер )|60", "||||75" },
                define.Cast<DefineInfoOffer>().Select(d => string.Join("|", d.BrandName, d.LineName, d.ConcentreeName, d.PackName, d.Volume)));
        }
    }

    // RaltaTec jobs on the SQLite database: two suppliers' price lists (service #7, documents #8) stored in it.
    public class StoredPriceListsTests
    {
        /// <summary>
        /// Ties a table name on connector 1 to the script that creates it; the INSERTs inside these
        /// scripts are the seed rows every expected value in this class is computed from.
        /// </summary>
        static string Table(int id, string name, string script)
        {
            return "<ConfigTableCheck><ID>" + id + "</ID><DataConnectorID>1</DataConnectorID><TableName>" + name + "</TableName><CreateScript>" + script + "</CreateScript></ConfigTableCheck>";
        }

        /// <summary>
        /// Declares one data field; type is the short System type name, e.g. Field(35,
        /// "NativePrice", 2, "Decimal") gives System.Decimal, and more carries extra elements such
        /// as a DataFieldTypeName.
        /// </summary>
        static string Field(int id, string column, int valueType, string type, string more = "")
        {
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type + "</DataTypeName>" + more + "</ConfigDataField>";
        }

        /// <summary>
        /// Declares a component of type RaltaTec.&lt;type&gt;; props are name/value pairs in order,
        /// passed on to TestApp.Props.
        /// </summary>
        static string Component(int id, string type, params string[] props)
        {
            return "<ConfigGingerComponent><ID>" + id + "</ID><DisplayName>" + type + "</DisplayName><ComponentTypeName>RaltaTec." + type + ", RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props(props) + "</ComponentProperties></ConfigGingerComponent>";
        }

        /// <summary>
        /// Declares a table controller on connector 1 run by
        /// GingerCore.Data.TableControllerCommands; selectID names its select command, fieldsID is
        /// a comma-separated list of field IDs (empty for product controller 136), and more adds
        /// elements such as InEditsID.
        /// </summary>
        static string Controller(int id, int selectID, string key, string fieldsID, string more = "")
        {
            // The display name is derived from the ID, so Controller(161, ...) is shown as t161.
            return "<ConfigDataTableController><ID>" + id + "</ID><DisplayName>t" + id + "</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>" + key + "</PrimaryKey><CommandSelectID>" + selectID + "</CommandSelectID><DataFieldsID>" + fieldsID + "</DataFieldsID>" + more + "</ConfigDataTableController>";
        }

        // the price lists, their products and markups, and the lexem index each list writes with component #109
        static readonly string Offers = LexemIndexTests.Database
            + Table(3, "OfferDocs", "CREATE TABLE OfferDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerID INT); INSERT INTO OfferDocs VALUES (1, '2024-01-10', 1), (2, '2024-01-11', 2)")
            + Table(4, "OfferRows", "CREATE TABLE OfferRows (RowID INTEGER PRIMARY KEY, DocID INT, NativeID TEXT, NativeName TEXT, NativePrice NUMERIC, ProductID INT); INSERT INTO OfferRows VALUES "
                + "(1, 1, 'A-1', 'Chanel Chance EDT 100ml', 5400, 101), (2, 1, 'A-2', 'Dior Sauvage EDP 60 ml', 4200, 102), (3, 2, 'B-1', 'Chanel Chance, edt', 5100, 101), (4, 2, 'B-2', 'Gucci Bloom EDP 30ml', 3100, NULL)")
            + Table(5, "Lexems", "CREATE TABLE Lexems (LexemID INTEGER PRIMARY KEY, Lexem TEXT)")
            + Table(6, "LexemOfferRelations", "CREATE TABLE LexemOfferRelations (LexemID INT, OfferRowID INT, LexemPosition INT)")
            + "<ConfigService><ID>7</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferServiceDB, RaltaTec</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("VisualManagerTypeName", "RaltaTec.Tests.TestVisualManager, RaltaTec.Tests", "DocumentTypeID", "8", "SelectOfferTitlesTableCommandID", "100",
                "SelectOfferRowsCommandID", "101", "DataFieldsID", "31,32,33,34,35,36", "PriceMarkupServiceID", "130", "ProductServiceID", "135")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>8</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
            + TestApp.Props("OfferServiceID", "7", "FieldNamePartnerID", "PartnerID", "SaveIndexComponentID", "109") + "</ControllerProperties>"
            + "<DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><DocumentDateFieldName>DocDate</DocumentDateFieldName>"
            + "<CommandSelectRowID>102</CommandSelectRowID><DataFieldsID>20,21,22</DataFieldsID></ConfigDocument>"
            + Field(20, "DocID", 1, "Int64") + Field(21, "DocDate", 3, "DateTime") + Field(22, "PartnerID", 1, "Int32")
            + Field(31, "RowID", 1, "Int32") + Field(32, "DocID", 1, "Int32") + Field(33, "NativeID", 0, "String") + Field(34, "NativeName", 0, "String")
            + Field(35, "NativePrice", 2, "Decimal") + Field(36, "ProductID", 1, "Int32")
            + LexemIndexTests.Command(100, 0, "SELECT DocID FROM OfferDocs ORDER BY DocID")
            + LexemIndexTests.Command(101, 0, "SELECT RowID, DocID, NativeID, NativeName, NativePrice, ProductID FROM OfferRows WHERE DocID = @DocID ORDER BY RowID", "DocID:Int32")
            + LexemIndexTests.Command(102, 5, "SELECT DocID, DocDate, PartnerID FROM OfferDocs WHERE DocID = @DocID", "DocID:Int64")
            + Component(109, "DocumentLexemOfferIndexatorDB", "DataConnectorID", "1", "DeleteAllIndexCommandID", "110", "SelectOffersCommandID", "111", "AppendLexemCommandID", "112")
            + LexemIndexTests.Command(110, 3, "DELETE FROM LexemOfferRelations WHERE OfferRowID IN (SELECT RowID FROM OfferRows WHERE DocID = @DocID)", "DocID:Int64")
            + LexemIndexTests.Command(111, 0, "SELECT RowID AS OfferRowID, NativeName FROM OfferRows WHERE DocID = @DocID", "DocID:Int64")
            + LexemIndexTests.Command(112, 1, "INSERT INTO Lexems (LexemID, Lexem) VALUES (@LexemID, @Lexem)", "LexemID:Int32", "Lexem:String")
            + Table(130, "Markups", "CREATE TABLE Markups (RuleID INT, RuleName TEXT, MinPrice INT, Koef NUMERIC, Extra NUMERIC); INSERT INTO Markups VALUES (1, 'Розница', 0, 1.5, 0)")
            + "<ConfigService><ID>130</ID><DisplayName>Наценки</DisplayName><ServiceTypeName>GingerCore.PriceMarkupService, GingerCore</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("SelectAllCommandID", "131", "SelectSetCommandID", "132", "ContextRuleID", "RuleID", "ContextRuleName", "RuleName", "ContextMinPrice", "MinPrice", "ContextKoef", "Koef", "ContextExtra", "Extra")
            + "</ServiceProperties></ConfigService>"
            + LexemIndexTests.Command(131, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups")
            + LexemIndexTests.Command(132, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups WHERE RuleID = @RuleID", "RuleID:Int32")
            + Table(133, "Products", "CREATE TABLE Products (ProductID INTEGER PRIMARY KEY, ProductName TEXT); INSERT INTO Products VALUES (101, 'Chance'), (102, 'Sauvage')")
            + LexemIndexTests.Command(134, 0, "SELECT ProductID, ProductName FROM Products") + Controller(136, 134, "ProductID", "")
            + "<ConfigService><ID>135</ID><DisplayName>Номенклатура</DisplayName><ServiceTypeName>GingerCore.ProductService, GingerCore</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("ProductControllerID", "136") + "</ServiceProperties></ConfigService>";

        /// <summary>
        /// Loads the shared Offers configuration plus the test's own elements into a new home, so
        /// tests never see each other's database.
        /// </summary>
        static GingerAppManager Start(string more)
        {
            GingerAppManager app = TestApp.Load(TestApp.NewHome(), Offers + more);
            // Connectors are checked before services load; the log text is the failure message, so
            // a table or connector problem shows up in the test output.
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.LoadServices();
            // Guards that service 7 came up as the database offer service before any test casts
            // it.
            Assert.True(app.GetService(7) is OfferServiceDB, app.GetLogString());
            return app;
        }

        /// <summary>
        /// Reads a query on connector 1 back as one string per row, values joined by single spaces.
        /// </summary>
        static string[] Rows(GingerAppManager app, string sql)
        {
            DataTable table = new DataTable();
            app.GetDataConnector(1).FillTable(table, sql);
            // Invariant culture keeps numbers such as 7650 free of culture-specific separators, so
            // the expected strings hold on any machine.
            return table.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))).ToArray();
        }

        /// <summary>
        /// Component 140 reindexes every stored price list of service 7.
        /// </summary>
        [Fact]
        public void UpdateAllLexemDB_IndexesEveryStoredPriceList()
        {
            GingerAppManager app = Start(Component(140, "UpdateAllLexemDBComponent", "OfferServiceID", "7"));
            IGingerExecutableComponent update = (IGingerExecutableComponent)app.CreateComponent(140);
            update.Execute();
            // ExecuteResult is read after Execute; the log becomes the failure message.
            Assert.True(update.ExecuteResult, app.GetLogString());
            // Only rows above 2, the second supplier's list, are checked: "Chanel Chance, edt"
            // gives CHANEL,CHANCE,EDT, upper-cased with the comma dropped, and "Gucci Bloom EDP
            // 30ml" keeps 30ML as one lexem. The ordered subquery is there so each row's lexems
            // are concatenated by LexemPosition.
            Assert.Equal(new[] { "3 CHANEL,CHANCE,EDT", "4 GUCCI,BLOOM,EDP,30ML" },
                Rows(app, "SELECT r.OfferRowID, group_concat(l.Lexem) FROM (SELECT * FROM LexemOfferRelations ORDER BY OfferRowID, LexemPosition) r JOIN Lexems l ON l.LexemID = r.LexemID WHERE r.OfferRowID > 2 GROUP BY r.OfferRowID"));
        }

        /// <summary>
        /// Profile 1 selects partners 1 and 2 with markup rule 1 (koef 1.5, extra 0); component 159
        /// picks the cheapest offer per product over both lists and hands the result to writer 157.
        /// </summary>
        [Fact]
        public void SelfOfferListCalculator_CheapestOfferPerProductWithMarkup_WrittenByDBWriter()
        {
            // Partners is read through DataFieldStringEntityIDCollection, so "1;2" in the profile
            // row is a list of partner IDs; the writer takes DocID from the context under
            // ContextProfileID.
            GingerAppManager app = Start(
                Table(150, "SelfOffers", "CREATE TABLE SelfOffers (DocID INTEGER PRIMARY KEY, Partners TEXT, MarkupID INT); INSERT INTO SelfOffers VALUES (1, '1;2', 1)")
                + Table(151, "SelfPrices", "CREATE TABLE SelfPrices (DocID INT, ProductID TEXT, ProductName TEXT, Price NUMERIC, SelfPrice NUMERIC, OfferRowID INT)")
                + "<ConfigDocument><ID>152</ID><DisplayName>Профиль прайса</DisplayName><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName>"
                + "<CommandSelectRowID>153</CommandSelectRowID><DataFieldsID>154,155,156</DataFieldsID></ConfigDocument>"
                + Field(154, "DocID", 1, "Int64") + Field(155, "Partners", 0, "String", "<DataFieldTypeName>GingerCore.DataFieldStringEntityIDCollection, GingerCore</DataFieldTypeName>") + Field(156, "MarkupID", 1, "Int32")
                + LexemIndexTests.Command(153, 5, "SELECT DocID, Partners, MarkupID FROM SelfOffers WHERE DocID = @DocID", "DocID:Int64")
                + Component(157, "SelfOfferDBWriter", "ExecutableCommandID", "158", "ContextProfileID", "DocID")
                + LexemIndexTests.Command(158, 1, "INSERT INTO SelfPrices VALUES (@DocID, @ProductID, @ProductName, @Price, @SelfPrice, @OfferRowID)",
                    "DocID:Int32", "ProductID:String", "ProductName:String", "Price:Decimal", "SelfPrice:Decimal", "OfferRowID:Int32")
                + Component(159, "SelfOfferListCalculatorDBComponent", "ConfigDocumentID", "152", "ContextPriceMarkupRuleID", "MarkupID", "ContextSelectedPartnersID", "Partners",
                    "ExportComponentID", "157", "OfferService", "7"));
            // Document config 152, document ID 1 passed as a long to match Int64 field 154,
            // component 159.
            Assert.True(app.ExecuteComponentByDocument(152, 1L, 159), app.GetLogString());
            // Chance has offers 5400 (row 1) and 5100 (row 3); the cheaper 5100 wins and 5100 ×
            // 1.5 = 7650. Sauvage has only row 2 at 4200, giving 6300. Gucci (row 4) has no
            // ProductID and yields no line; names come from the Products table.
            Assert.Equal(new[] { "1 101 Chance 7650 5100 3", "1 102 Sauvage 6300 4200 2" }, Rows(app, "SELECT * FROM SelfPrices ORDER BY ProductID"));
        }

        /// <summary>
        /// An in-place edit on a table controller passes the edited quantity on to the matching
        /// offer row held by service 7.
        /// </summary>
        [Fact]
        public void OrderQuantatyInEdit_EditedCellOrdersTheOfferRow()
        {
            // Command 160 lists every offer row with a constant 0 quantity; controller 161 links
            // field OrderQuantaty to editor item 164, whose component works against offer service
            // 7 with RowID as the key.
            GingerAppManager app = Start(LexemIndexTests.Command(160, 0, "SELECT RowID, NativeName, 0 AS OrderQuantaty FROM OfferRows")
                + Controller(161, 160, "RowID", "162,163", "<InEditsID>164</InEditsID>") + Field(162, "RowID", 1, "Int32") + Field(163, "OrderQuantaty", 2, "Decimal")
                + "<ConfigInEditItem><ID>164</ID><DisplayName>Заказ</DisplayName><FieldNameEdit>OrderQuantaty</FieldNameEdit><FieldNameKey>RowID</FieldNameKey>"
                + "<EditorTypeName>RaltaTec.OrderQuantatyInEditComponent, RaltaTec</EditorTypeName><EditorProperties>" + TestApp.Props("OfferServiceID", "7") + "</EditorProperties></ConfigInEditItem>");
            IDataTableController rows = (IDataTableController)app.GetDataController(161);
            // The third controller row is set to quantity 3 through SetValue, which must report
            // success.
            Assert.True(rows.SetValue(rows.Table.Rows[2], rows.DataFields.Find("OrderQuantaty"), 3m), app.GetLogString());
            // The documents' rows are flattened in order and only the third holds 3, so the test
            // relies on the controller query and the service listing rows in the same order.
            Assert.Equal(new[] { 0m, 0m, 3m, 0m }, ((OfferServiceDB)app.GetService(7)).OfferDocuments.SelectMany(d => d.Rows).Select(r => r.OrderQuantaty));
        }
        // The shared-folder offer service of two workstations: the price list imported from a file on one
        // is read with its rows on the other from the shared folder named in the file SharedFolderFileDirect.
        [Fact]
        public void OfferServiceSF_PriceListAddedOnOneWorkstationIsReadOnAnother()
        {
            // The shared folder is just another fresh path, created up front because both
            // workstations point at it.
            string shared = TestApp.NewHome();
            Directory.CreateDirectory(shared);
            // Each call builds a separate workstation with its own home, so the two services share
            // nothing but the shared folder.
            Func<OfferService> workstation = () =>
            {
                string home = TestApp.NewHome();
                Directory.CreateDirectory(Path.Combine(home, "Prices"));
                // Prices/shared.txt holds the shared folder path; the service is given this file
                // name through SharedFolderFileDirect.
                File.WriteAllText(Path.Combine(home, "Prices", "shared.txt"), shared);
                // Swaps the service type to OfferServiceSF and inserts two escaped property
                // elements just before the escaped closing Properties tag; the trailing comma in
                // the search text limits the match to that exact type name.
                GingerAppManager app = TestApp.Load(home, OfferServiceTests.ServiceConfig.Replace("RaltaTec.OfferService,", "RaltaTec.OfferServiceSF,")
                    .Replace("&lt;/Properties&gt;</ServiceProperties>", "&lt;SharedFolderFileDirect&gt;shared.txt&lt;/SharedFolderFileDirect&gt;&lt;UseInternalFiles&gt;true&lt;/UseInternalFiles&gt;&lt;/Properties&gt;</ServiceProperties>"));
                app.LoadServices();
                // Fails unless service 1 is exactly OfferServiceSF, and returns it typed.
                return Assert.IsType<OfferServiceSF>(app.GetService(1));
            };
            OfferService first = workstation();
            // Writes the default test workbook into the first workstation's home.
            string file = OfferServiceTests.WriteXlsx(first.AppManager.HomePath);
            // TestVisualManager is static: the mapping sends workbook columns 0, 1 and 2 to
            // NativeID, NativeName and NativePrice for the import that ExecuteNewOffer runs.
            TestVisualManager.Mapping = m => { m.SetMappedInfo(m.NativeID, 0); m.SetMappedInfo(m.NativeName, 1); m.SetMappedInfo(m.NativePrice, 2); };
            TestVisualManager.SelectedFile = file;
            first.ExecuteNewOffer();
            // Reset right after the import so the static file choice does not carry over into
            // later tests.
            TestVisualManager.SelectedFile = null;
            IOfferDocument doc = Assert.Single(first.OfferDocuments);
            // The import must not log any "not found" message.
            Assert.DoesNotContain("not found", first.AppManager.GetLogString());

            // The second workstation is loaded only after the import, so its single document has
            // to come from the shared folder.
            OfferService second = workstation();
            IOfferDocument stored = Assert.Single(second.OfferDocuments);
            // The same DocumentID on both sides shows it is the same price list.
            Assert.Equal(doc.DocumentID, stored.DocumentID);
            // The second workstation reads the rows through TryReadDocumentRows; both the returned
            // bool and the result must report success.
            Assert.True(second.TryReadDocumentRows(stored, out OfferLoadResult result));
            Assert.Equal(OfferLoadResult.successfull, result);
            // Invariant formatting shows that 5400.5 keeps its fraction after passing through the
            // shared folder.
            Assert.Equal(new[] { "A-1 5400.5", "A-2 4200", "A-3 3100" }, stored.Rows.Select(r => r.NativeID + " " + r.NativePrice.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
