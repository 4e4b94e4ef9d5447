/*
 * Exercises the price-list service end to end, each test over a fresh home folder. Start builds an
 * app from the service XML, WriteXlsx writes a supplier workbook, and ImportNew sends a file
 * through the create dialog with a fixed column mapping. Each test then follows one path a price
 * list takes after import: stored rows surviving a restart, the address book, basket to order
 * export, word search, the data presentations with their totals, and the SQLite export. A restart
 * is a second Start on the same home folder, so anything a second service instance sees was
 * persisted by the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GingerCore;
using DataServices;
using OfficeOpenXml;
using Xunit;

namespace RaltaTec.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other. That matters here
    /// because the file dialog answers queued in TestApp.ConfirmingUi.Files are static and shared.
    /// </summary>
    [Collection("file dialog answers")]
    public class OfferServiceTests
    {
        /// <summary>
        /// Configures service ID 1 with the test visual manager, so its dialogs are answered by
        /// code, plus a price list data folder and document type 2. Type 2 is declared right after
        /// as the configuration document whose controller is the offer document.
        /// </summary>
        internal static readonly string ServiceConfig =
            "<ConfigService><ID>1</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferService, RaltaTec</ServiceTypeName><ServiceProperties>"
            + TestApp.Props("VisualManagerTypeName", "RaltaTec.Tests.TestVisualManager, RaltaTec.Tests", "PriceListDataPath", "Prices", "DocumentTypeID", "2")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>2</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocument, RaltaTec</ControllerTypeName></ConfigDocument>";

        /// <summary>
        /// Loads the app over home, and LoadServices creates the configured services. IsType fails
        /// the test if ID 1 is not an OfferService, and otherwise returns it typed. When messages
        /// is given, it collects the app's log lines for use in assertion texts.
        /// </summary>
        internal static OfferService Start(string home, List<string> messages = null)
        {
            GingerAppManager app = TestApp.Load(home, ServiceConfig, messages);
            app.LoadServices();
            return Assert.IsType<OfferService>(app.GetService(1));
        }

        /// <summary>
        /// Writes a one-sheet workbook and returns its path. With no rows passed, it writes a
        /// header and three priced rows whose fourth (order) column is empty. Passed rows replace
        /// all of that, header included: one passed array means exactly one sheet row.
        /// </summary>
        internal static string WriteXlsx(string dir, string name = "supplier.xlsx", params object[][] rows)
        {
            string file = Path.Combine(dir, name);
            using (ExcelPackage p = new ExcelPackage())
            {
                ExcelWorksheet ws = p.Workbook.Worksheets.Add("Прайс");
                object[][] cells = rows.Length > 0 ? rows : new[]
                {
                    new object[] { "Артикул", "Наименование", "Цена", "Заказ" },
                    new object[] { "A-1", "Chanel Chance EDT 100ml", 5400.5, null },
                    new object[] { "A-2", "Dior Sauvage EDP 60 ml", 4200, null },
                    new object[] { "A-3", "Gucci Bloom EDP 30ml", 3100, null },
                };
                // Sheet cells are 1-based, so cells[0][0] lands in A1 and cells[1][2] in C2.
                for (int r = 0; r < cells.Length; r++)
                    for (int c = 0; c < cells[r].Length; c++)
                        ws.Cells[r + 1, c + 1].Value = cells[r][c];
                // The package is written to disk only by this SaveAs, before the using block
                // disposes it.
                p.SaveAs(new FileInfo(file));
            }
            return file;
        }

        // The create dialog's user maps columns 0..2 to article, name and price and column 3 to the order.
        internal static IOfferDocument ImportNew(OfferService svc, string file)
        {
            // The mapping is kept on the static TestVisualManager and applied when the create
            // dialog for the file is shown. It must therefore be set before
            // ExecuteNewOfferFromFile runs.
            TestVisualManager.Mapping = m =>
            {
                m.SetMappedInfo(m.NativeID, 0);
                m.SetMappedInfo(m.NativeName, 1);
                m.SetMappedInfo(m.NativePrice, 2);
                m.ColumnOrderIndex = 3;
            };
            // The returned document already holds the imported rows, and the tests read them
            // straight away.
            return svc.ExecuteNewOfferFromFile(file, null, false);
        }

        [Fact]
        public void ImportPriceList_XlsxCsvXls_MappedRowsStoredAndReadAfterRestart()
        {
            string home = TestApp.NewHome();
            OfferService svc = Start(home);
            // With the default workbook, the header row is not among the rows: three rows come
            // back, and the price 5400.5 is read as a decimal.
            IOfferDocument xlsx = ImportNew(svc, WriteXlsx(home));
            Assert.Equal(new[] { "Chanel Chance EDT 100ml", "Dior Sauvage EDP 60 ml", "Gucci Bloom EDP 30ml" }, xlsx.Rows.Select(r => r.NativeName));
            Assert.Equal(5400.5m, xlsx.Rows[0].NativePrice);
            Assert.Equal("A-2", xlsx.Rows[1].NativeID);

            string csv = Path.Combine(home, "supplier2.csv");
            // Semicolon-separated, written in code page 1251 with a comma as decimal separator.
            // The field does not start with a quote, so its quote marks are plain characters and
            // must survive the import.
            File.WriteAllText(csv, "Код;Товар;Цена\r\nB-7;Лосьон \"Свежесть\" 200 мл;150,5\r\n", System.Text.Encoding.GetEncoding(1251));
            IOfferDocument csvDoc = ImportNew(svc, csv);
            Assert.Equal("Лосьон \"Свежесть\" 200 мл", Assert.Single(csvDoc.Rows).NativeName);

            // an .xls (BIFF) file made by another program
            IOfferDocument xls = ImportNew(svc, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "supplier.xls"));
            // The mapped article, name and price, joined by spaces, show that each column was read
            // from the older binary format.
            Assert.Equal(new[] { "C-1 Духи Клима 50 мл 2500", "C-2 Туалетная вода Шипр 100 мл 890" }, xls.Rows.Select(r => r.NativeID + " " + r.NativeName + " " + r.NativePrice));

            // A second service over the same home finds all 3 imported documents, one per format.
            OfferService restarted = Start(home);
            Assert.Equal(3, restarted.OfferDocuments.Count);
            IOfferDocument stored = restarted.OfferDocuments.First(d => d.DocumentID.Equals(xlsx.DocumentID));
            // Rows are read through TryReadDocumentRows first, and its result must be successfull
            // before stored.Rows is compared with the rows seen at import.
            Assert.True(restarted.TryReadDocumentRows(stored, out OfferLoadResult result));
            Assert.Equal(OfferLoadResult.successfull, result);
            Assert.Equal(xlsx.Rows.Select(r => r.NativeName + r.NativePrice), stored.Rows.Select(r => r.NativeName + r.NativePrice));
        }
    
        // The price lists' own address book (the mail browser's when no partner service is configured): removing an
        // address that is not the supplier's stored one keeps the stored one; removing the stored one clears it.
        [Fact]
        public void AdressBook_RemovingAnotherAdressKeepsTheStoredOne()
        {
            string home = TestApp.NewHome();
            OfferService svc = Start(home);
            IOfferDocument doc = ImportNew(svc, WriteXlsx(home));
            AdressBookOffersBased book = new AdressBookOffersBased(svc);
            // The imported document's ID serves as the partner key for the address.
            Assert.True(book.AddEmailForPartner(doc.DocumentID, "prices@supplier.test"));

            // The return value is not checked here. What counts is that a fresh service over the
            // same home still returns the stored address.
            book.RemoveEmailFromPartner(doc.DocumentID, "old@supplier.test");
            Assert.Equal("prices@supplier.test", new AdressBookOffersBased(Start(home)).GetPartnerOrderMail(doc.DocumentID));

            // This address differs from the stored one only in letter case, yet removal succeeds
            // and the stored address becomes empty, so the comparison ignores case.
            Assert.True(book.RemoveEmailFromPartner(doc.DocumentID, "Prices@supplier.test"));
            Assert.Equal(string.Empty, new AdressBookOffersBased(Start(home)).GetPartnerOrderMail(doc.DocumentID));
        }

        [Fact]
        public void BasketToOrder_ExportedIntoSupplierFileAndOrderList_KeptAfterRestart()
        {
            string home = TestApp.NewHome();
            OfferService svc = Start(home);
            IOfferDocument doc = ImportNew(svc, WriteXlsx(home));
            // Rows 0 and 2 go into the basket with quantities 2 and 1. SendToOrders then moves
            // them onto the document, leaving the basket at 0 and two ordered rows.
            svc.Basket.Add(doc.Rows[0], 2);
            svc.Basket.Add(doc.Rows[2], 1);
            svc.Basket.SendToOrders();
            Assert.Equal(0, svc.Basket.Count);
            Assert.Equal(2, doc.GetOrderedRows().Count);

            string native = Path.Combine(home, "order.xlsx");
            // Writes the order into the supplier's own layout. Quantities land in column D, the
            // mapped order column 3, on data rows 2 to 4, so the unordered middle row stays null.
            // Numbers read back from the sheet are doubles, hence 2d and 1d.
            Assert.True(svc.ExportOrder(doc, new ExcelConvertWriter(), native));
            using (ExcelPackage p = new ExcelPackage(new FileInfo(native)))
            {
                ExcelWorksheet ws = p.Workbook.Worksheets[1];
                Assert.Equal(new object[] { 2d, null, 1d }, new[] { ws.Cells[2, 4].Value, ws.Cells[3, 4].Value, ws.Cells[4, 4].Value });
                Assert.Equal("Dior Sauvage EDP 60 ml", ws.Cells[3, 2].Value);
            }

            OfferService restarted = Start(home);
            IOfferDocument stored = restarted.OfferDocuments[0];
            // The stored rows are read before ExportOrders, which must then list both ordered rows
            // from the restarted service.
            restarted.TryReadDocumentRows(stored, out OfferLoadResult result);
            string all = Path.Combine(home, "orders.xlsx");
            Assert.True(restarted.ExportOrders(new ExcelConvertWriter(), all));
            using (ExcelPackage p = new ExcelPackage(new FileInfo(all)))
            {
                ExcelWorksheet ws = p.Workbook.Worksheets[1];
                // The summary sheet has the quantity header in C1 and one row per ordered item
                // from row 2. Only two rows were ordered, so row 4 is empty.
                Assert.Equal("Количество", ws.Cells[1, 3].Value);
                Assert.Equal(new object[] { "Chanel Chance EDT 100ml", 2d }, new[] { ws.Cells[2, 2].Value, ws.Cells[2, 3].Value });
                Assert.Equal("Gucci Bloom EDP 30ml", ws.Cells[3, 2].Value);
                Assert.Null(ws.Cells[4, 2].Value);
            }
        }
    
        [Fact]
        public void SearchByWords_SelectedWordsFindRowsExceptedWordRemovesThem()
        {
            string home = TestApp.NewHome();
            OfferService svc = Start(home);
            ImportNew(svc, WriteXlsx(home));
            OfferNameProducer words = new OfferNameProducer(svc) { InputName = "CHANEL 100ml" };
            // Lexems split at spaces and at digit-letter boundaries, so 100ml yields 100 and ml.
            Assert.Equal(new[] { "CHANEL", "100", "ml" }, words.GetLexems());
            // Selecting every word makes all three required, and only the first default row
            // contains all of them.
            foreach (var w in words.GetWordInfos(true))
                w.SetSelectedWithEvent(true);
            Assert.Equal("Chanel Chance EDT 100ml", Assert.Single(svc.SelectOffersRows(words.GetSelectLexems(), words.GetExceptLexems(), out bool limited)).NativeName);

            // The exception edt is lower case, yet it removes a row whose name has EDT, so
            // exceptions match regardless of case.
            words.AddException("edt");
            Assert.Empty(svc.SelectOffersRows(words.GetSelectLexems(), words.GetExceptLexems(), out limited));
            // SelectWith matches a fragment inside a word, while SelectByArticuls matches the
            // article column.
            Assert.Equal("Dior Sauvage EDP 60 ml", Assert.Single(svc.SelectWith("sauv")).NativeName);
            Assert.Equal("Gucci Bloom EDP 30ml", Assert.Single(svc.SelectByArticuls("A-3")).NativeName);
        }
    
        [Fact]
        public void OffersPresentations_AllOffersSortedWithoutLosingSameNames_DocumentTotals()
        {
            string home = TestApp.NewHome();
            // Adds two data fields, the name and Price, and two presentations bound to service 1.
            // ID 90 lists all offers with fields 91 and 92; ID 94 lists one document's rows.
            string config = ServiceConfig
                + "<ConfigDataField><ID>91</ID><ColumnName>NativeName</ColumnName><ValueType>0</ValueType><DataTypeName>System.String</DataTypeName></ConfigDataField>"
                + "<ConfigDataField><ID>92</ID><ColumnName>Price</ColumnName><ValueType>2</ValueType><DataTypeName>System.Decimal</DataTypeName></ConfigDataField>"
                + "<ConfigDataPresentation><ID>90</ID><DisplayName>Все предложения</DisplayName><DataPresentationTypeName>RaltaTec.OfferRowsDataCollectionAll, RaltaTec</DataPresentationTypeName><DataPresentationProperties>"
                + TestApp.Props("OfferServiceID", "1", "DataFieldsID", "91,92") + "</DataPresentationProperties></ConfigDataPresentation>"
                + "<ConfigDataPresentation><ID>94</ID><DisplayName>Прайс-лист</DisplayName><DataPresentationTypeName>RaltaTec.OfferRowsDataCollectionDocument, RaltaTec</DataPresentationTypeName><DataPresentationProperties>"
                + TestApp.Props("OfferServiceID", "1") + "</DataPresentationProperties></ConfigDataPresentation>";
            GingerAppManager app = TestApp.Load(home, config);
            app.LoadServices();
            OfferService svc = (OfferService)app.GetService(1);
            IOfferDocument first = ImportNew(svc, WriteXlsx(home));
            // The second file has one data row and no header. That row shares its name with the
            // first file's first row, so the combined list must hold that name twice.
            ImportNew(svc, WriteXlsx(home, "other.xlsx", new object[] { "B-1", "Chanel Chance EDT 100ml", 5100, null }));

            OfferRowsDataCollectionAll all = Assert.IsType<OfferRowsDataCollectionAll>(app.CreateDataPresentation(90));
            // Names come back in alphabetical order across both documents, with the duplicate
            // kept. ApplySort on Price then gives 3100, 4200, 5100, 5400.5.
            Assert.Equal(new[] { "Chanel Chance EDT 100ml", "Chanel Chance EDT 100ml", "Dior Sauvage EDP 60 ml", "Gucci Bloom EDP 30ml" }, all.Select(r => r.NativeName));
            Assert.True(all.ApplySort("Price"));
            Assert.Equal(new[] { 3100m, 4200m, 5100m, 5400.5m }, all.Select(r => r.Price));

            // Ordering 3 of the 4200 row gives 3 offers with 1 ordered position, and a total of 3
            // × 4200 = 12 600.00, printed with a space as group separator and two decimals.
            first.Rows[1].OrderQuantaty = 3;
            OfferRowsDataCollectionDocument rows = Assert.IsType<OfferRowsDataCollectionDocument>(app.CreateDataPresentation(94));
            rows.SetDocument(first);
            Assert.Equal(new[] { "Предложений: 3", "Заказано позиций: 1" }, rows.TotalCalculator.GetTotalStrings().Take(2));
            // The pattern allows one or more spaces before the amount and requires one after it.
            // Whatever follows is not checked.
            Assert.Matches("^Сумма заказа: +12 600.00 ", rows.TotalCalculator.GetTotalStrings()[2]);
        }
    
        [Fact]
        public void MobileExport_WritesOffersIntoSqliteFile()
        {
            string home = TestApp.NewHome();
            // Component 95 is the export, configured against offer service 1.
            GingerAppManager app = TestApp.Load(home, ServiceConfig
                + "<ConfigGingerComponent><ID>95</ID><DisplayName>Выгрузка</DisplayName><ComponentTypeName>RaltaTec.ExportMobileCreateComponent, RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props("OfferServiceID", "1") + "</ComponentProperties></ConfigGingerComponent>");
            app.LoadServices();
            IOfferDocument doc = ImportNew((OfferService)app.GetService(1), WriteXlsx(home));
            // the program has DataConnectorFile loaded as its database connector; the export finds it by type name
            typeof(DataConnectorFile.DataConnectorLite).ToString();

            string file = Path.Combine(home, "export.sqlite");
            // The queued path answers the export's save-file dialog.
            TestApp.ConfirmingUi.Files.Enqueue(file);
            ExportMobileCreateComponent export = Assert.IsType<ExportMobileCreateComponent>(app.CreateComponent(95));
            export.Execute();
            // On failure, the app log becomes the assertion message.
            Assert.True(export.ExecuteResult, app.GetLogString());
            using (var db = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file))
            {
                db.Open();
                var cmd = db.CreateCommand();
                // Rows are joined to their head on DocID and sorted by name, so they come back in
                // the workbook's order.
                cmd.CommandText = "SELECT h.DocID, r.NativeName, r.FormattedNativeName, r.Price FROM price_rows r JOIN price_head h ON h.DocID = r.DocID ORDER BY r.NativeName";
                var rows = new List<string>();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader.GetValue(0).Equals((long)(int)doc.DocumentID) + " " + reader.GetString(1) + " " + reader.GetString(2) + " " + reader.GetValue(3));
            Assert.Equal(new[] { "True chanel chance edt 100ml _chanel_chance_edt_100_ml_ 5400.5", "True dior sauvage edp 60 ml _dior_sauvage_edp_60_ml_ 4200", "True gucci bloom edp 30ml _gucci_bloom_edp_30_ml_ 3100" }, rows);
            }
        }

        // A CSV field in quotes keeps its semicolon; a lone inch mark inside a plain field does not open quotes.
        [Fact]
        public void ImportPriceList_CsvQuotedFieldWithSemicolon_KeepsColumns()
        {
            string home = TestApp.NewHome();
            OfferService svc = Start(home);
            string csv = Path.Combine(home, "supplier3.csv");
            // Row B-8 puts a semicolon inside a quoted name; row B-9 has an inch mark in the
            // middle of a plain name. Both rows must still give three columns, with prices 990 and
            // 450.
            File.WriteAllText(csv, "Код;Товар;Цена\r\nB-8;\"Духи Клима; 50 мл\";990\r\nB-9;Зеркало 12\" круглое;450\r\n", System.Text.Encoding.GetEncoding(1251));
            IOfferDocument csvDoc = ImportNew(svc, csv);
            // Name and price are joined per row. A split at the inner semicolon would push the
            // rest of the name into the price column.
            Assert.Equal(new[] { "Духи Клима; 50 мл 990", "Зеркало 12\" круглое 450" }, csvDoc.Rows.Select(r => r.NativeName + " " + r.NativePrice));
        }
    }
}
