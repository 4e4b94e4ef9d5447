/*
 * Tests the SQLite-backed offer service. Config spells out tables, data fields, commands and the
 * indexing component as XML text, Start loads it into a new application, and Import brings in
 * Data/supplier.xls with a fixed column mapping. The first test imports, restarts on the same
 * home, and checks rows, lexem search, index and order export. The second imports twice, edits
 * rows by SQL, and writes an own price list through a menu item. MailJobsTests.Requests strips
 * Config's leading LexemIndexTests.Database text and replaces four exact substrings, so edits to
 * those parts must be mirrored there; command #102's Replace likewise needs "<Syntax>0</Syntax>"
 * in what Command returns.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using GingerCore;
using Xunit;

namespace RaltaTec.Tests
{
    public class OfferServiceDBTests
    {
        /// <summary>
        /// Builds a table check for connector 1; the scripts passed here also hold INSERT
        /// statements for seed rows.
        /// </summary>
        static string Table(int id, string name, string script)
        {
            return "<ConfigTableCheck><ID>" + id + "</ID><DataConnectorID>1</DataConnectorID><TableName>" + name + "</TableName><CreateScript>" + script + "</CreateScript></ConfigTableCheck>";
        }

        /// <summary>
        /// DataTypeName gets "System." prepended; ValueType is written as given.
        /// </summary>
        static string Field(int id, string column, int valueType, string type)
        {
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type + "</DataTypeName></ConfigDataField>";
        }

        // Offer service keeping price lists in the SQLite database: titles in OfferDocs, rows in OfferRows, posted by
        // an insert command with the document id (CommandWithDocID), lexem index written after the import.
        internal static readonly string Config = LexemIndexTests.Database
            + Table(3, "OfferDocs", "CREATE TABLE OfferDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerName TEXT, SourceFileName TEXT, MappingListSettings TEXT, Source BLOB)")
            + Table(4, "OfferRows", "CREATE TABLE OfferRows (RowID INTEGER PRIMARY KEY, DocID INT, NativeID TEXT, NativeName TEXT, NativePrice NUMERIC, ProductID INT, SourceTableIndex INT, SourceRowIndex INT)")
            + Table(5, "Lexems", "CREATE TABLE Lexems (LexemID INTEGER PRIMARY KEY, Lexem TEXT)")
            + Table(6, "LexemOfferRelations", "CREATE TABLE LexemOfferRelations (LexemID INT, OfferRowID INT, LexemPosition INT)")
            + "<ConfigService><ID>7</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferServiceDB, RaltaTec</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("VisualManagerTypeName", "RaltaTec.Tests.TestVisualManager, RaltaTec.Tests", "DocumentTypeID", "8",
                "SelectOfferTitlesTableCommandID", "100", "SelectOfferRowsCommandID", "101", "PostRowsCommandID", "102",
                "SaveMappingListCommandID", "103", "SaveSourceCommandID", "104", "SaveSourceDocIDParameterName", "DocID",
                "SaveSourceFileNameParameterName", "SourceFileName", "SaveSourceFileBytesParameterName", "Source", "SourceBytesCommandID", "105",
                "DataFieldsID", "31,32,33,34,35,36,37,38")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>8</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
            + TestApp.Props("OfferServiceID", "7", "FieldNamePartnerName", "PartnerName", "FieldNameSourceFileName", "SourceFileName", "FieldNameMappingListSetting", "MappingListSettings", "SaveIndexComponentID", "109")
            + "</ControllerProperties><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><DocumentDateFieldName>DocDate</DocumentDateFieldName>"
            + "<CommandSelectRowID>106</CommandSelectRowID><CommandInsertID>107</CommandInsertID><CommandUpdateID>108</CommandUpdateID><UseInsertCommandWithReturnID>true</UseInsertCommandWithReturnID><DataFieldsID>20,21,22,23,24</DataFieldsID></ConfigDocument>"
            + Field(20, "DocID", 1, "Int64") + Field(21, "DocDate", 3, "DateTime") + Field(22, "PartnerName", 0, "String") + Field(23, "SourceFileName", 0, "String") + Field(24, "MappingListSettings", 0, "String")
            + Field(31, "RowID", 1, "Int32") + Field(32, "DocID", 1, "Int32") + Field(33, "NativeID", 0, "String") + Field(34, "NativeName", 0, "String") + Field(35, "NativePrice", 2, "Decimal")
            + Field(36, "ProductID", 1, "Int32") + Field(37, "SourceTableIndex", 1, "Int32") + Field(38, "SourceRowIndex", 1, "Int32")
            + LexemIndexTests.Command(100, 0, "SELECT DocID FROM OfferDocs ORDER BY DocID")
            + LexemIndexTests.Command(101, 0, "SELECT RowID, DocID, NativeID, NativeName, NativePrice, ProductID, SourceTableIndex, SourceRowIndex FROM OfferRows WHERE DocID = @DocID ORDER BY RowID", "DocID:Int32")
            + LexemIndexTests.Command(102, 1, "INSERT INTO OfferRows (DocID, NativeID, NativeName, NativePrice, SourceTableIndex, SourceRowIndex) VALUES (@DocID, @NativeID, @NativeName, @NativePrice, @SourceTableIndex, @SourceRowIndex)",
                "DocID:Int32", "NativeID:String", "NativeName:String", "NativePrice:Decimal", "SourceTableIndex:Int32", "SourceRowIndex:Int32").Replace("<Syntax>0</Syntax>", "<Syntax>7</Syntax>")
            + LexemIndexTests.Command(103, 6, "UPDATE OfferDocs SET MappingListSettings = @RecVal WHERE DocID = @RecID", "RecID:Int32", "RecVal:String")
            + LexemIndexTests.Command(104, 4, "UPDATE OfferDocs SET SourceFileName = @SourceFileName, Source = @Source WHERE DocID = @DocID", "DocID:Int32", "SourceFileName:String", "Source:Byte[]")
            + LexemIndexTests.Command(105, 7, "SELECT Source FROM OfferDocs WHERE DocID = @DocID", "DocID:Int32")
            + LexemIndexTests.Command(106, 5, "SELECT DocID, DocDate, PartnerName, SourceFileName, MappingListSettings FROM OfferDocs WHERE DocID = @DocID", "DocID:Int64")
            + LexemIndexTests.Command(107, 1, "INSERT INTO OfferDocs (DocDate, PartnerName) VALUES (@DocDate, @PartnerName)", "DocDate:DateTime", "PartnerName:String")
            + LexemIndexTests.Command(108, 2, "UPDATE OfferDocs SET DocDate = @DocDate, PartnerName = @PartnerName WHERE DocID = @DocID", "DocID:Int64", "DocDate:DateTime", "PartnerName:String")
            + LexemIndexTests.Command(110, 3, "DELETE FROM LexemOfferRelations WHERE OfferRowID IN (SELECT RowID FROM OfferRows WHERE DocID = @DocID)", "DocID:Int64")
            + LexemIndexTests.Command(111, 0, "SELECT RowID AS OfferRowID, NativeName FROM OfferRows WHERE DocID = @DocID", "DocID:Int64")
            + LexemIndexTests.Command(112, 1, "INSERT INTO Lexems (LexemID, Lexem) VALUES (@LexemID, @Lexem)", "LexemID:Int32", "Lexem:String")
            + "<ConfigGingerComponent><ID>109</ID><DisplayName>Индекс прайс-листа</DisplayName><ComponentTypeName>RaltaTec.DocumentLexemOfferIndexatorDB, RaltaTec</ComponentTypeName><ComponentProperties>"
            + TestApp.Props("DataConnectorID", "1", "DeleteAllIndexCommandID", "110", "SelectOffersCommandID", "111", "AppendLexemCommandID", "112")
            + "</ComponentProperties></ConfigGingerComponent>";

        /// <summary>
        /// Unlike MailJobsTests.Load, no exporter is registered; ExportOrder gets its writer as an
        /// argument. Extra fragments such as SelfOffer are appended to Config.
        /// </summary>
        static OfferServiceDB Start(string home, string more = "")
        {
            GingerAppManager app = TestApp.Load(home, Config + more);
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.LoadServices();
            OfferServiceDB svc = app.GetService(7) as OfferServiceDB;
            Assert.True(svc != null, app.GetLogString());
            return svc;
        }

        static IOfferDocument Import(OfferServiceDB svc)
        {
            // Static state for later imports: source columns 0, 1 and 2 go to article, name and
            // price, and ColumnOrderIndex is 3, counted from 0.
            TestVisualManager.Mapping = m =>
            {
                m.SetMappedInfo(m.NativeID, 0);
                m.SetMappedInfo(m.NativeName, 1);
                m.SetMappedInfo(m.NativePrice, 2);
                m.ColumnOrderIndex = 3;
            };
            // The workbook is read from the Data folder next to the test assembly.
            string xls = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "supplier.xls");
            // A null result means the import failed, and the log becomes the message.
            IOfferDocument doc = svc.ExecuteNewOfferFromFile(xls, null, false);
            Assert.True(doc != null, svc.AppManager.GetLogString());
            return doc;
        }

        [Fact]
        public void ImportIntoDatabase_RowsPostedIndexedAndReadBackAfterRestart()
        {
            string home = TestApp.NewHome();
            OfferServiceDB svc = Start(home);
            IOfferDocument doc = Import(svc);
            // One import gives one title.
            Assert.True(svc.OfferDocuments.Count == 1, svc.AppManager.GetLogString());
            ((OfferDocumentDB)doc).SaveLexemCashe();

            // A second Start on the same home, so the checks below see only what the database
            // holds.
            OfferServiceDB restarted = Start(home);
            IOfferDocument stored = Assert.Single(restarted.OfferDocuments);
            // C-1 at 2500 and C-2 at 890, in the RowID order of command #101.
            Assert.Equal(new[] { "C-1 Духи Клима 50 мл 2500", "C-2 Туалетная вода Шипр 100 мл 890" }, stored.Rows.Select(r => r.NativeID + " " + r.NativeName + " " + r.NativePrice));
            // The lower-case fragment 'клим' finds the row named with 'Клима', and only that row.
            Assert.Equal("Духи Клима 50 мл", Assert.Single(restarted.SelectWith("клим")).NativeName);
            DataTable relations = new DataTable();
            // The row ID is put into the SQL text directly, and the lexems come back in
            // LexemPosition order.
            restarted.AppManager.GetDataConnector(1).FillTable(relations, "SELECT l.Lexem FROM LexemOfferRelations r JOIN Lexems l ON l.LexemID = r.LexemID WHERE r.OfferRowID = " + stored.Rows[1].GetRowID() + " ORDER BY r.LexemPosition");
            // Every word of the name, upper-cased, the number included, in the order it appears.
            Assert.Equal(new[] { "ТУАЛЕТНАЯ", "ВОДА", "ШИПР", "100", "МЛ" }, relations.Rows.Cast<DataRow>().Select(r => r[0]));

            // the order goes into the supplier's own file kept in the database
            stored.Rows[1].OrderQuantaty = 4;
            string order = Path.Combine(home, "order.xlsx");
            // Writes the supplier's file with the quantity filled in to order.xlsx; false fails
            // with the log.
            Assert.True(restarted.ExportOrder(stored, new DataServices.ExcelConvertWriter(), order), restarted.AppManager.GetLogString());
            // Row 3 of sheet 1 is C-2 in the source layout. Mapping index 1 (name) becomes column
            // 2 and ColumnOrderIndex 3 becomes column 4 once Excel counts from 1; 4 reads back as
            // the double 4d.
            using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(order)))
                Assert.Equal(new object[] { "Туалетная вода Шипр 100 мл", 4d }, new[] { p.Workbook.Worksheets[1].Cells[3, 2].Value, p.Workbook.Worksheets[1].Cells[3, 4].Value });
        }
    
        // Own price list: the cheapest offer per product with the markup rule of the document, written to the database.
        static readonly string SelfOffer =
            "<ConfigTableCheck><ID>120</ID><DataConnectorID>1</DataConnectorID><TableName>SelfOffers</TableName><CreateScript>CREATE TABLE SelfOffers (DocID INTEGER PRIMARY KEY, MarkupID INT, UseNativeName INT); INSERT INTO SelfOffers VALUES (1, 1, 1)</CreateScript></ConfigTableCheck>"
            + "<ConfigTableCheck><ID>121</ID><DataConnectorID>1</DataConnectorID><TableName>Markups</TableName><CreateScript>CREATE TABLE Markups (RuleID INT, RuleName TEXT, MinPrice INT, Koef NUMERIC, Extra NUMERIC); INSERT INTO Markups VALUES (1, 'Розница', 0, 1.5, 0), (1, 'Розница', 200000, 1.2, 10)</CreateScript></ConfigTableCheck>"
            + "<ConfigTableCheck><ID>122</ID><DataConnectorID>1</DataConnectorID><TableName>SelfPrices</TableName><CreateScript>CREATE TABLE SelfPrices (DocID INT, ProductID TEXT, ProductName TEXT, Price NUMERIC, SelfPrice NUMERIC, OfferRowID INT)</CreateScript></ConfigTableCheck>"
            + "<ConfigService><ID>130</ID><DisplayName>Наценки</DisplayName><ServiceTypeName>GingerCore.PriceMarkupService, GingerCore</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("SelectAllCommandID", "131", "SelectSetCommandID", "132", "ContextRuleID", "RuleID", "ContextRuleName", "RuleName", "ContextMinPrice", "MinPrice", "ContextKoef", "Koef", "ContextExtra", "Extra")
            + "</ServiceProperties></ConfigService>"
            + LexemIndexTests.Command(131, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups")
            + LexemIndexTests.Command(132, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups WHERE RuleID = @RuleID", "RuleID:Int32")
            + "<ConfigDocument><ID>140</ID><DisplayName>Свой прайс</DisplayName><ControllerTypeName>RaltaTec.SelfOfferDocument, RaltaTec</ControllerTypeName><ControllerProperties>"
            + TestApp.Props("OfferServiceID", "7", "PriceMarkupServiceID", "130", "ContextPriceMarkup", "MarkupID", "ContextUseNativeName", "UseNativeName")
            + "</ControllerProperties><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><CommandSelectRowID>141</CommandSelectRowID><DataFieldsID>142,143,144</DataFieldsID></ConfigDocument>"
            + Field(142, "DocID", 1, "Int64") + Field(143, "MarkupID", 1, "Int32") + Field(144, "UseNativeName", 4, "Boolean")
            + LexemIndexTests.Command(141, 5, "SELECT DocID, MarkupID, UseNativeName FROM SelfOffers WHERE DocID = @DocID", "DocID:Int64")
            + LexemIndexTests.Command(145, 1, "INSERT INTO SelfPrices (DocID, ProductID, ProductName, Price, SelfPrice, OfferRowID) VALUES (@DocID, @ProductID, @ProductName, @Price, @SelfPrice, @OfferRowID)",
                "DocID:Int32", "ProductID:String", "ProductName:String", "Price:Decimal", "SelfPrice:Decimal", "OfferRowID:Int32")
            + "<ConfigGingerComponent><ID>146</ID><DisplayName>Запись своего прайса</DisplayName><ComponentTypeName>RaltaTec.SelfOfferDBWriterInDocument, RaltaTec</ComponentTypeName><ComponentProperties>"
            + TestApp.Props("ExecutableCommandID", "145", "ContextProfileID", "DocID") + "</ComponentProperties></ConfigGingerComponent>"
            + "<ConfigMenuItem><ID>147</ID><DisplayName>Записать</DisplayName><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>146</ComponentID><MethodName>Execute</MethodName></ConfigMenuItem>";

        [Fact]
        public void SelfOffer_CheapestOfferPerProductWithMarkup_WrittenToDatabase()
        {
            string home = TestApp.NewHome();
            OfferServiceDB svc = Start(home, SelfOffer);
            // Two imports of the same file give titles 1 and 2 with identical rows.
            Import(svc);
            Import(svc);
            // products defined for the rows of both suppliers; the second one is cheaper
            IDataConnector db = svc.AppManager.GetDataConnector(1);
            // ExecuteSQLText takes an explicit connection, opened here and closed after the edit.
            IDbConnection connection = db.GetConnection();
            connection.Open();
            // ProductID 100 + SourceRowIndex gives each line the same product in both titles: 101
            // for C-1 and 102 for C-2. The newest title, 2 by MAX(DocID), becomes 100 cheaper:
            // 2400 and 790.
            db.ExecuteSQLText("UPDATE OfferRows SET ProductID = 100 + SourceRowIndex; UPDATE OfferRows SET NativePrice = NativePrice - 100 WHERE DocID = (SELECT MAX(DocID) FROM OfferDocs)", connection);
            connection.Close();

            // A new manager, so the self offer is built from the edited rows in the database.
            GingerAppManager app = Start(home, SelfOffer).AppManager;
            // Self offer document 1 from SelfOffers: markup rule 1 and UseNativeName 1.
            IGingerDocument selfOffer = app.GetDocument(140, 1L);
            // Two products from four offer rows, one line per ProductID.
            Assert.Equal(2, ((SelfOfferDocument)selfOffer).Rows.Count);
            // Menu item #147 calls Execute of writer #146 for this document, which inserts through
            // command #145.
            app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(147), selfOffer);
            DataTable written = new DataTable();
            db = app.GetDataConnector(1);
            // The join through OfferRowID shows which title each chosen offer came from.
            db.FillTable(written, "SELECT p.DocID, p.ProductID, p.ProductName, p.Price, p.SelfPrice, r.DocID FROM SelfPrices p JOIN OfferRows r ON r.RowID = p.OfferRowID ORDER BY p.ProductID");
            // For C-1 the cheapest cost is 2400 from title 2, and 2400 × 1.2 + 10 = 2890. For C-2
            // it is 790, and 790 × 1.5 = 1185, so the two products took different Markups rows.
            // Values are formatted with the invariant culture, so the decimals compare the same in
            // any locale.
            Assert.Equal(new[] { "1 101 Духи Клима 50 мл 2890 2400 2", "1 102 Туалетная вода Шипр 100 мл 1185 790 2" },
                written.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(v => System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))));
        }
    }
}
