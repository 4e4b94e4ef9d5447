/*
 * Exercises the Excel export components end to end. Each test builds an Env, puts source data in a
 * CSV file or a SQLite database, and registers commands, controllers and services. It then creates
 * the component through the manager's factory and points the file dialogs at a temp workbook.
 * Env.Run executes the export, and the resulting workbook is reopened with EPPlus so that cell
 * values, texts and formulas can be checked. Some tests first prepare a workbook with Workbook,
 * because those components write into an existing sheet.
 */
using System;
using System.Data;
using System.IO;
using DataServices.Extra.Cysavia;
using GingerCore;
using OfficeOpenXml;
using Xunit;

namespace DataServices.Tests
{
    public class ExcelExportTests
    {
        /// <summary>
        /// Tab-separated with CRLF line ends: a header and three rows in neither ID nor group
        /// order, with the Б row first, so any sorting or grouping shows up in the output.
        /// </summary>
        const string Offer = "ProductID\tProductName\tPrice\tGrp\r\n2\tПаста\t5\tБ\r\n1\tМыло\t10.5\tА\r\n3\tЩетка\t7\tА\r\n";

        /// <summary>
        /// Workbooks made by Workbook have a single sheet, and this index reads it.
        /// </summary>
        static ExcelWorksheet Sheet(ExcelPackage p) => p.Workbook.Worksheets[1];

        /// <summary>
        /// Rows may differ in length; element [r][c] goes to cell (r + 1, c + 1).
        /// </summary>
        static ExcelPackage Workbook(string file, params object[][] rows)
        {
            var p = new ExcelPackage();
            var ws = p.Workbook.Worksheets.Add("Лист1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) ws.Cells[r + 1, c + 1].Value = rows[r][c];
            p.SaveAs(new FileInfo(file));
            // Returns a new package read back from disk. Callers dispose it at once so the
            // component can open the saved file.
            return new ExcelPackage(new FileInfo(file));
        }

        [Fact]
        public void QueryResultsGoToTheChosenWorkbook()
        {
            using (var env = new Env())
            {
                // This component needs only the select command; its output goes to the file that
                // ChooseFile sets up.
                var c = env.Component<ExcelExportQueryResultsComponent>(new { CommandID = env.CsvSelect("Goods", Offer) });
                string file = env.ChooseFile("out.xlsx");
                Env.Run(c.Execute);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    Assert.Equal("ProductID", Sheet(p).Cells[1, 1].Text);
                    Assert.Equal("Паста", Sheet(p).Cells[2, 2].Text);
                    // The four used rows are the header plus three records, and Паста in row 2
                    // shows that the file order is kept.
                    Assert.Equal(4, Sheet(p).Dimension.Rows);
                }
            }
        }

        [Fact]
        public void PriceListIsGroupedSortedAndHasOrderFormulas()
        {
            using (var env = new Env())
            {
                // FieldNameGroupName names the CSV column Grp, whose values А and Б become the
                // groups.
                var c = env.Component<ExcelExportOfferComponent>(new { SelectCommandID = env.CsvSelect("Offer", Offer), FieldNameGroupName = "Grp" });
                string file = env.ChooseFile("offer.xlsx");
                Env.Run(c.Execute);
                Assert.True(c.ExecuteResult);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    var ws = Sheet(p);
                    // Rows 1 to 3 hold the title, the order total label and the column headings,
                    // so data starts in row 4.
                    Assert.StartsWith("Прайс - лист от ", ws.Cells[1, 1].Text);
                    Assert.Equal(new object[] { "Артикул", "Наименование", "Цена", "Заказ" }, new[] { ws.Cells[3, 1].Value, ws.Cells[3, 2].Value, ws.Cells[3, 3].Value, ws.Cells[3, 4].Value });
                    // Group А comes before Б even though the CSV lists Б first, and each group
                    // opens with a heading row that holds its name in the name column.
                    Assert.Equal("А", ws.Cells[4, 2].Text);
                    // Within group А, Мыло (ID 1, price 10.5) comes before Щетка (ID 3), so group
                    // Б's heading lands in row 7.
                    Assert.Equal("Мыло", ws.Cells[5, 2].Text);
                    Assert.Equal(10.5m, ws.Cells[5, 3].GetValue<decimal>());
                    Assert.Equal("Щетка", ws.Cells[6, 2].Text);
                    Assert.Equal("Б", ws.Cells[7, 2].Text);
                    // Column 5 of a product row multiplies the two cells to its left: the price in
                    // column 3 times the order quantity in column 4.
                    Assert.Equal("RC[-2]*RC[-1]", ws.Cells[5, 5].FormulaR1C1);
                    Assert.Equal("Сумма Вашего заказа:", ws.Cells[2, 1].Text);
                }
            }
        }

        [Fact]
        public void PriceListByDocumentTakesCommandParametersFromTheDocument()
        {
            using (var env = new Env())
            {
                int db = env.Sqlite("CREATE TABLE Goods (ProductID INTEGER, ProductName TEXT, Price NUMERIC, Grp TEXT); INSERT INTO Goods VALUES (1,'Мыло',10,'А'),(2,'Паста',5,'Б');");
                // The single parameter @Grp is expected to take its value from the document, whose
                // only value, and so its key, is Grp = Б.
                int cmd = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM Goods WHERE Grp = @Grp", "@Grp");
                int id = env.ComponentConfig<ExcelExportOfferDocComponent>(new { SelectCommandID = cmd });
                var c = (ExcelExportOfferDocComponent)env.AM.CreateComponent(id);
                c.SetDocument(env.Document(new { Grp = "Б" }));
                string file = env.ChooseFile("doc.xlsx");
                Env.Run(c.Execute);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    Assert.Equal("Паста", Sheet(p).Cells[4, 2].Text);
                    // Without a group field there is no heading row, so Паста is the first data
                    // row. The empty row 5 shows that the parameter filtered out Мыло.
                    Assert.Null(Sheet(p).Cells[5, 2].Value);
                }
            }
        }

        [Fact]
        public void PriceListFromAPassedTableDropsTheMissingCodeColumn()
        {
            using (var env = new Env())
            {
                // The table has no ProductID column, so the article column is left out and the
                // rest shift left: the name goes to column 1 and the price to column 2.
                var table = new DataTable();
                table.Columns.Add("ProductName");
                table.Columns.Add("Price", typeof(decimal));
                table.Rows.Add("Мыло", 3m);
                // Created without props; the data arrives only through SetTable.
                var c = env.Component<ExcelExportOfferFromTableComponent>();
                c.SetTable(table);
                string file = env.ChooseFile("t.xlsx");
                Env.Run(c.Execute);
                Assert.True(c.ExecuteResult);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    Assert.Equal("Наименование", Sheet(p).Cells[3, 1].Text);
                    Assert.Equal("Мыло", Sheet(p).Cells[4, 1].Text);
                    Assert.Equal(3m, Sheet(p).Cells[4, 2].GetValue<decimal>());
                }
            }
        }

        [Fact]
        public void PriceListFromStockRemainsTakesNamesAndPricesFromTheProductManager()
        {
            using (var env = new Env())
            {
                // Product 1 has two register rows, product 2 has one and product 3 has none.
                // Register prices (5 and 4) differ from catalogue prices (12 and 8), so the result
                // shows which source was used.
                int db = env.Sqlite("CREATE TABLE G (ProductID INTEGER, ProductName TEXT, Price NUMERIC); INSERT INTO G VALUES (1,'Мыло',12),(2,'Паста',8),(3,'Нет на складе',1);"
                    + "CREATE TABLE Reg (RegID INTEGER, RowID INTEGER, ProductID INTEGER, Price NUMERIC); INSERT INTO Reg VALUES (10,1,1,5),(11,2,1,5),(12,3,2,4);");
                int goods = env.TableController<GingerCore.Data.TableControllerCommands>(db, env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM G"), env.Fields("ProductID:System.Int32", "ProductName", "Price:System.Decimal"), null, "ProductID");
                // Entity 900 exposes the goods controller keyed by ProductID, and the component
                // reaches it through ProductEntityManagerID = 900.
                var entity = new GingerCore.Config.ConfigEntityInfo { ID = 900, DisplayName = "Товары", DataControllerID = goods, KeyDataPropertyName = "ProductID", DisplayDataPropertyName = "ProductName", ConfigManager = env.AM.ConfigManager };
                env.AM.ConfigManager.Entities.Add(entity);
                int stor = env.Service<StorService>(new { SelectRegisterFreeCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT RegID, RowID, ProductID, Price FROM Reg") });
                env.AM.LoadServices();
                env.AM.LoadEntityManagers();
                env.AM.ExecuteServicesStartMethods();
                var c = env.Component<ExcelExportOfferByStorServiceComponent>(new { StorServiceComponentID = stor, ProductEntityManagerID = 900, SourcePricePropertyName = "Price" });
                string file = env.ChooseFile("stor.xlsx");
                Env.Run(c.Execute);
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    var ws = Sheet(p);
                    // Names and prices come from the goods table (12 and 8, not 5 and 4 from the
                    // register). Product 3 is absent from the register, so row 6 stays empty.
                    Assert.Equal(new object[] { "Мыло", 12m, "Паста", 8m, null }, new object[] { ws.Cells[4, 2].Value, ws.Cells[4, 3].GetValue<decimal>(), ws.Cells[5, 2].Value, ws.Cells[5, 3].GetValue<decimal>(), ws.Cells[6, 2].Value });
                }
            }
        }

        /// <summary>Markup rules in the database (rule 1: price * 2 + 1), the markup service and a
        /// reference book of the rules (loaded by the caller).</summary>
        static int Markups(Env env, int db, out int book)
        {
            env.Service<PriceMarkupService>(new { SelectAllCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM Rules"), ContextRuleID = "RuleID", ContextRuleName = "Name", ContextMinPrice = "MinPrice", ContextKoef = "Koef", ContextExtra = "Extra" });
            int rules = env.TableController<GingerCore.Data.TableControllerCommands>(db, env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT RuleID, Name FROM Rules"), env.Fields("RuleID:System.Int32", "Name"), null, "RuleID");
            // The fixed IDs 900, 901 and 902 lie far above the Env counter, which starts at 101
            // and grows by one per item.
            env.AM.ConfigManager.Entities.Add(new GingerCore.Config.ConfigEntityInfo { ID = 902, DisplayName = "Правила", DataControllerID = rules, KeyDataPropertyName = "RuleID", DisplayDataPropertyName = "Name", ConfigManager = env.AM.ConfigManager });
            // The reference book over the rules controller is tied to entity 902 and shows rule
            // names; its ID is returned through book.
            var config = new GingerCore.Config.ConfigReferenceBook { ID = 901, DisplayName = "Наценки", ReferenceBookTypeName = typeof(GingerReferenceBook).AssemblyQualifiedName, DataControllerID = rules, EntityInfoID = 902, DisplayDataPropertyName = "Name", ConfigManager = env.AM.ConfigManager };
            env.AM.ConfigManager.ReferenceBooks.Add(config);
            book = config.ID;
            // Depends on the markup service being the first configured service, which holds
            // because both callers call Markups before Env.Service.
            return env.AM.ConfigManager.Services.GetItems()[0].ID;
        }

        /// <summary>
        /// One rule: ID 1, minimum price 0, factor 2, extra 1, so a cost of 5 becomes 5 * 2 + 1 =
        /// 11.
        /// </summary>
        const string RulesSql = "CREATE TABLE Rules (RuleID INTEGER, Name TEXT, MinPrice INTEGER, Koef NUMERIC, Extra NUMERIC); INSERT INTO Rules VALUES (1, 'Опт', 0, 2, 1);";

        [Fact]
        public void PriceListFromStockWithAutoPriceAppliesTheChosenMarkupToUnitCost()
        {
            using (var env = new Env())
            {
                // The goods table here has no price column, so prices can come only from the
                // register and the markup.
                int db = env.Sqlite(RulesSql + "CREATE TABLE G (ProductID INTEGER, ProductName TEXT); INSERT INTO G VALUES (1,'Мыло'),(2,'Паста');"
                    + "CREATE TABLE Reg (RegID INTEGER, RowID INTEGER, ProductID INTEGER, Price NUMERIC); INSERT INTO Reg VALUES (10,1,1,4),(11,2,1,6),(12,3,2,4);");
                int markup = Markups(env, db, out int book);
                int goods = env.TableController<GingerCore.Data.TableControllerCommands>(db, env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM G"), env.Fields("ProductID:System.Int32", "ProductName"), null, "ProductID");
                env.AM.ConfigManager.Entities.Add(new GingerCore.Config.ConfigEntityInfo { ID = 900, DisplayName = "Товары", DataControllerID = goods, KeyDataPropertyName = "ProductID", DisplayDataPropertyName = "ProductName", ConfigManager = env.AM.ConfigManager });
                int stor = env.Service<StorService>(new { SelectRegisterFreeCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT RegID, RowID, ProductID, Price FROM Reg") });
                env.AM.LoadServices();
                env.AM.LoadEntityManagers();
                env.AM.ExecuteServicesStartMethods();
                // The reference item picker returns an item whose key is 1, which selects rule 1;
                // the item is written to the out slot a[1].
                env.Dialogs["SelectReferenceItem"] = a => { a[1] = Env.Fake<IReferenceItem>(new System.Collections.Generic.Dictionary<string, Func<object[], object>> { ["get_KeyValue"] = x => 1, ["get_DisplayValue"] = x => "Опт" }); return true; };
                var c = env.Component<ExcelExportOfferByStorServiceWithAutoPriceComponent>(new { StorServiceComponentID = stor, ProductEntityManagerID = 900, PriceMarkupServiceID = markup, ReferencePriceMarkupRule = book });
                string file = env.ChooseFile("auto.xlsx");
                Env.Run(c.Execute);
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                // The expected 11 is rule 1 applied to 5, the mean of product 1's register prices
                // 4 and 6, and the expected 9 is 4 * 2 + 1 for product 2's single price.
                using (var p = new ExcelPackage(new FileInfo(file)))
                    Assert.Equal(new[] { 11m, 9m }, new[] { Sheet(p).Cells[4, 3].GetValue<decimal>(), Sheet(p).Cells[5, 3].GetValue<decimal>() });
            }
        }

        [Fact]
        public void PriceListWithMarkupRuleAndRateDropsZeroPrices()
        {
            using (var env = new Env())
            {
                int db = env.Sqlite(RulesSql + "CREATE TABLE G (ProductID INTEGER, ProductName TEXT, Price NUMERIC); INSERT INTO G VALUES (1,'Мыло',10),(2,'Паста',0);");
                Markups(env, db, out int book);
                env.AM.LoadServices();
                env.AM.LoadEntityManagers();
                // The values dialog gets a ValueControllerSet as its first argument; filling
                // RuleID and ExRate and returning true plays the user's input.
                env.Dialogs["ExecuteValuesDialog"] = a => { var v = (ValueControllerSet)a[0]; v.SetValue("RuleID", 1); v.SetValue("ExRate", 3m); return true; };
                var c = env.Component<ExcelExportOfferParfumModelComponent>(new { SelectSourceCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM G"), AverageRuleReferenceBookID = book, UseExRate = true });
                string file = env.ChooseFile("parfum.xlsx");
                Env.Run(c.Execute);
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    // 63 = (10 * 2 + 1) * 3: rule 1 is applied to the source price, then the
                    // result is multiplied by the exchange rate 3. Паста has price 0 and gets no
                    // row, so row 5 stays empty.
                    Assert.Equal(63m, Sheet(p).Cells[4, 3].GetValue<decimal>());
                    Assert.Null(Sheet(p).Cells[5, 2].Value);
                }
            }
        }

        [Fact]
        public void InvoiceOfTheDocumentWithBalanceFromTheResultComponent()
        {
            using (var env = new Env())
            {
                // Document 7 has two rows worth 2 * 10 + 1 * 5 = 25 and payments 100 and -20.5,
                // which sum to 79.5. The row of document 8 must not appear.
                int db = env.Sqlite("CREATE TABLE R (DocID INTEGER, ProductID INTEGER, ProductName TEXT, Quant NUMERIC, Price NUMERIC); INSERT INTO R VALUES (7,1,'Мыло',2,10),(7,2,'Паста',1,5),(8,3,'Чужое',1,1); CREATE TABLE Pay (DocID INTEGER, Sum NUMERIC); INSERT INTO Pay VALUES (7, 100), (7, -20.5);");
                int rows = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM R WHERE DocID = @DocID", "@DocID");
                // The balance comes from a separate component configuration that runs a scalar
                // command. It is only configured here and is referred to by BalanceComponentID.
                int balance = env.ComponentConfig<CommandsResultExecComponent>(new { ResultCommandID = env.Command(db, CommandMethod.scalar, CommandSyntaxType.text, "SELECT SUM(Sum) FROM Pay WHERE DocID = @DocID", "@DocID") });
                var c = env.Component<ExcelExportInvoiceDocComponent>(new
                {
                    SelectRowsCommandID = rows, BalanceComponentID = balance, DocumentName = "Накладная", FieldDate = "DocDate", FieldNumber = "DocNum",
                    FieldContrAgent = "Client", ContrAgentTypeName = "Покупатель", FieldNameProductID = "ProductID", FieldNameProductName = "ProductName", FieldNameQuant = "Quant", FieldNamePrice = "Price"
                });
                // DocID is the document's first value, so it is the key and the document ID, and
                // it supplies 7 for @DocID.
                c.SetDocument(env.Document(new { DocID = 7, DocNum = "15", DocDate = new DateTime(2024, 3, 1), Client = "ООО Ромашка" }));
                string file = env.ChooseFile("inv.xlsx");
                Env.Run(c.Execute);
                Env.Run(c.Execute); // a second run keeps a single balance line
                Assert.Equal(79.5m, c.BalanceValue);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    var ws = Sheet(p);
                    // The header rows hold the title with number and date, then the counterparty
                    // with its type label, then the balance. Line items start in row 5, with the
                    // product name in column 3.
                    Assert.StartsWith("Накладная №15 от ", ws.Cells[1, 1].Text);
                    Assert.Equal("Покупатель: ООО Ромашка", ws.Cells[2, 1].Text);
                    Assert.StartsWith("Баланс: ", ws.Cells[3, 1].Text);
                    Assert.Equal("Мыло", ws.Cells[5, 3].Text);
                    Assert.Equal("Паста", ws.Cells[6, 3].Text);
                    Assert.Equal("Итого:", ws.Cells[7, 1].Text);
                    // The total row follows the items, and its column 6 holds 25, the sum of
                    // quantity times price.
                    Assert.Equal(25m, ws.Cells[7, 6].GetValue<decimal>());
                }
            }
        }

        [Fact]
        public void QueryRowsAreWrittenIntoAnExistingSheetByMapping()
        {
            using (var env = new Env())
            {
                string file = env.ChooseFile("map.xlsx");
                // A one-row workbook of headers. The component fills the rows below it and leaves
                // column 3 alone.
                Workbook(file, new object[] { "Наименование", "Цена", "Прочее" }).Dispose();
                // The mapping 1=ProductName;2=Price sends ProductName to column 1 and Price to
                // column 2, starting at row 2 of sheet 1.
                var c = env.Component<ExcelExportDataTableByMappingComponent>(new { SelectCommandID = env.CsvSelect("Offer", Offer), WorkSheetPosition = 1, FirstRowPosition = 2, MappingDictSerialize = "1=ProductName;2=Price" });
                Env.Run(c.Execute);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    Assert.Equal("Прочее", Sheet(p).Cells[1, 3].Text);
                    Assert.Equal("Паста", Sheet(p).Cells[2, 1].Text);
                    // Values from the CSV are compared as text, such as "10.5", and rows follow
                    // the file order Паста, Мыло, Щетка.
                    Assert.Equal("10.5", Sheet(p).Cells[3, 2].Text);
                    Assert.Equal("Щетка", Sheet(p).Cells[4, 1].Text);
                }
            }
        }

        [Fact]
        public void SheetColumnsAreFilledByKeyLookup()
        {
            using (var env = new Env())
            {
                string file = env.ChooseFile("dict.xlsx");
                // Sheet keys 3, 9 and 1 are matched against ProductID. Key 9 has no match, and the
                // last row has no price cell yet.
                Workbook(file, new object[] { "Код", "Цена" }, new object[] { "3", "старая" }, new object[] { "9", "нет такого" }, new object[] { "1" }).Dispose();
                var c = env.Component<ExcelExportDictionaryValuesComponent>(new { SelectCommandID = env.CsvSelect("Offer", Offer), WorkSheetPosition = 1, FirstRowPosition = 2, KeyColumnPosition = 1, KeyDataColumn = "ProductID", MappingDictSerialize = "2=Price" });
                Env.Run(c.Execute);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    // Key 3 gets Щетка's price 7 in place of the old text, key 9's cell is cleared
                    // because no product matches, and key 1 gets 10.5.
                    Assert.Equal("7", Sheet(p).Cells[2, 2].Text);
                    Assert.Null(Sheet(p).Cells[3, 2].Value);
                    Assert.Equal("10.5", Sheet(p).Cells[4, 2].Text);
                }
            }
        }

        [Fact]
        public void RowsAbsentFromTheQueryAreLeftOutOfTheCheckedCopy()
        {
            using (var env = new Env())
            {
                int db = env.Sqlite("CREATE TABLE K (Code TEXT); INSERT INTO K VALUES ('A'),('C');");
                string file = env.ChooseFile("rows.xlsx");
                Workbook(file, new object[] { "Код" }, new object[] { "A" }, new object[] { "B" }, new object[] { "C" }).Dispose();
                // Values in column 1 from row 2 down are checked against the Code column, which
                // holds A and C.
                var c = env.Component<ExcelExportLeaveRowsByQueryComponent>(new { SelectCheckValuesCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT Code FROM K"), WorkSheetPosition = 1, FirstRowPosition = 2, CheckValueColumn = 1 });
                Env.Run(c.Execute);
                // The result is a separate file in the same folder, named CHECKED_ followed by the
                // chosen file's name.
                using (var p = new ExcelPackage(new FileInfo(env.Path_("CHECKED_rows.xlsx"))))
                {
                    // Row B is dropped and C moves up to row 3, leaving row 4 empty, while the
                    // header in row 1 is kept.
                    Assert.Equal(new object[] { "Код", "A", "C", null }, new[] { Sheet(p).Cells[1, 1].Value, Sheet(p).Cells[2, 1].Value, Sheet(p).Cells[3, 1].Value, Sheet(p).Cells[4, 1].Value });
                }
            }
        }
    }
}
