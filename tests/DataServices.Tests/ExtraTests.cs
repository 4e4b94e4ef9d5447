/*
 * Tests the extra site and file components. They cover product and user lists loaded from a local
 * HTTP stub, product sync and post into SQLite, and Excel sales lists checked or converted by
 * column mapping. They also cover order lists reconciled with a tab-separated report, an order
 * export posted as form data, and a table controller that folds child rows into their parent. Each
 * test creates components or controllers through Env, drives their public methods directly or
 * through ConfigMenuExec, and then checks stub requests, database rows or written workbooks. Join
 * turns the collected messages into assert failure text.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using DataServices.Extra.Altetec;
using DataServices.Extra.Cysavia;
using DataServices.Extra.TalbeTia;
using GingerCore;
using GingerCore.Config;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;

namespace DataServices.Tests
{
    public class ExtraTests
    {
        static string Join(Env env) => string.Join("; ", env.Messages);

        /// <summary>
        /// The stub returns one product; the loaded list is expected to hold it followed by an
        /// extra entry named "нет" that is not in the reply.
        /// </summary>
        [Fact]
        public void AltetecProductListComesFromTheSiteWithANoneEntry()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "[{\"ProductID\":5,\"ProductName\":\"Духи\"}]"))
            {
                var c = (ProductModelCollection)env.AM.GetDataController(env.ListController<ProductModelCollection>(null, new { Url = http.Url + "tovarlist/" }), new GingerContext());
                Assert.True(c.LoadData(), Join(env));
                Assert.Equal(new[] { "Духи", "нет" }, c.Select(p => p.ProductName));
            }
        }

        // The grid reads and edits a list's cells by property name, the read-only ones included.
        [Fact]
        public void AltetecProductListCellsAreReadAndWrittenByPropertyName()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "[{\"ProductID\":5,\"ProductName\":\"Духи\"}]"))
            {
                var c = (ProductModelCollection)env.AM.GetDataController(env.ListController<ProductModelCollection>(null, new { Url = http.Url + "tovarlist/" }), new GingerContext());
                Assert.True(c.LoadData(), Join(env));
                Assert.NotNull(c.DataFields);
                Assert.Equal("Духи", c.GetValue(0, "ProductName"));
                Assert.True(c.SetValue("Мыло", 0, "ProductName"));
                // After SetValue on row 0, both the typed ProductName and the "ItemName" cell must
                // show the new name.
                Assert.Equal(("Мыло", "Мыло"), (c[0].ProductName, c.GetValue(0, "ItemName")));
            }
        }

        [Fact]
        public void AltetecNewSyncPullsProductsAfterTheLastKnownID()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "[{\"ProductID\":8,\"ProductName\":\"Новый\"}]"))
            {
                // Site already holds ID 7, so the scalar MAX(ID) gives 7 and the sync must request
                // /tovarlist/?from=7; the expected Site rows show that the returned product 8
                // reached ProductsAltetec and was copied into Site by the after-post command.
                int db = env.Sqlite("CREATE TABLE ProductsAltetec (ProductID INTEGER, ProductName TEXT); CREATE TABLE Site (ID INTEGER, Name TEXT); INSERT INTO Site VALUES (7, 'Старый');");
                int id = env.ComponentConfig<PrestoHelper>(new
                {
                    CommandLastExistsID = env.Command(db, CommandMethod.scalar, CommandSyntaxType.text, "SELECT MAX(ID) FROM Site"),
                    DataConnectorID = db, TovarListUrl = http.Url + "tovarlist/",
                    AfterPostCommandID = env.Command(db, CommandMethod.execute, CommandSyntaxType.text, "INSERT INTO Site SELECT ProductID, ProductName FROM ProductsAltetec")
                });
                env.AM.ConfigMenuExec(new ConfigMenuItem { Action = MenuActionType.executeComponentMethod, ComponentID = id, MethodName = "ExecuteNewSync" });
                Assert.Equal("/tovarlist/?from=7", http.Requests.Single().Path);
                var t = env.AM.ExecuteSelectCommand(env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT Name FROM Site ORDER BY ID"));
                Assert.Equal(new object[] { "Старый", "Новый" }, t.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            }
        }

        [Fact]
        public void AltetecPostSendsTheProductModelAndStoresTheSiteID()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "321"))
            {
                int db = env.Sqlite("CREATE TABLE P (GingerID INTEGER PRIMARY KEY, BrandName TEXT, SiteID INTEGER); INSERT INTO P VALUES (4, 'Chanel', NULL), (9, 'Dior', NULL);");
                int products = env.TableController<GingerCore.Data.TableControllerCommands>(db, env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM P"), env.Fields("GingerID", "BrandName", "SiteID"), null, "GingerID");
                var c = env.Component<PrestoHelper>(new
                {
                    ProductTableControllerID = products, PostAdressUrl = http.Url + "v1/api/",
                    GetParfumModelExportCommand = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT CAST(GingerID AS TEXT) AS GingerID, BrandName FROM P WHERE GingerID = @GingerID", "@GingerID"),
                    UpdateSiteIDCommand = env.Command(db, CommandMethod.inplaceEdit, CommandSyntaxType.text, "UPDATE P SET SiteID = @RecVal WHERE GingerID = @RecID", "@RecID", "@RecVal")
                });
                // Only GingerID 9 is in the context, so only that row is expected to be sent; the
                // export command casts the ID to text, hence "9" in the JSON.
                c.ExecuteContext.Add("GingerID", 9);
                c.ExecutePost();
                Assert.True(c.ExecuteResult, Join(env));
                var sent = JObject.Parse(http.Requests.Single().Body);
                Assert.Equal("Dior", (string)sent["BrandName"]);
                Assert.Equal("9", (string)sent["GingerID"]);
                // The reply 321 must be written into SiteID through the inplaceEdit command's
                // @RecID and @RecVal; SQLite returns the integer as long, hence 321L.
                Assert.Equal(321L, env.AM.ExecuteScalar(env.Command(db, CommandMethod.scalar, CommandSyntaxType.text, "SELECT SiteID FROM P WHERE GingerID = 9"), new GingerContext()));
            }
        }

        /// <summary>
        /// Writes a one-sheet workbook where rows[r][c] goes to cell (r + 1, c + 1), because
        /// worksheet cells are 1-based; values keep their .NET types, so numbers are stored as
        /// numbers.
        /// </summary>
        static void Workbook(string file, params object[][] rows)
        {
            using (var p = new ExcelPackage())
            {
                var ws = p.Workbook.Worksheets.Add("Лист1");
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++) ws.Cells[r + 1, c + 1].Value = rows[r][c];
                p.SaveAs(new FileInfo(file));
            }
        }

        [Fact]
        public void CysaviaSalesListKeepsKnownIDsWithAllowedDiscount()
        {
            using (var env = new Env())
            {
                int db = env.Sqlite("CREATE TABLE K (ID TEXT); INSERT INTO K VALUES ('A'), ('B');");
                // Known IDs are A and B; column 1 holds the ID and column 2 the discount checked
                // against the allowed maximum.
                var c = env.Component<CheckExcelSalesList>(new { CheckIDSelectCommand = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT ID FROM K"), CheckColumnIndex = 1, CheckMaxAverageColumnIndex = 2 });
                string file = env.ChooseFile("sales.xlsx");
                // Of four data rows, X is unknown and one B row has 20; the expected result keeps
                // the header, A and the B row with 19, so three rows remain and 19 is in row 3.
                Workbook(file, new object[] { "Код", "Скидка" }, new object[] { "A", 5 }, new object[] { "X", 5 }, new object[] { "B", 20 }, new object[] { "B", 19 });
                Env.Run(c.Execute);
                using (var p = new ExcelPackage(new FileInfo(file)))
                {
                    var ws = p.Workbook.Worksheets[1];
                    Assert.Equal(3, ws.Dimension.Rows);
                    Assert.Equal(19, ws.Cells[3, 2].GetValue<int>());
                }
                // A SelectFile answer of false is a cancelled file choice, after which Execute
                // must report failure.
                env.Dialogs["SelectFile"] = a => false;
                c.Execute();
                Assert.False(c.ExecuteResult);
            }
        }

        [Fact]
        public void CysaviaSaleListIsConvertedIntoTheTemplateByHeaderMapping()
        {
            using (var env = new Env())
            {
                int db = env.Sqlite("CREATE TABLE M (Target TEXT, Source TEXT); INSERT INTO M VALUES ('Товар', 'Наименование'), ('Цена', 'Стоимость');");
                // The template's header order (price, then product) differs from the source's, and
                // the converted sheet must follow the template.
                Workbook(env.Path_("Цена_пусто.xlsx"), new object[] { "Цена", "Товар" });
                var c = env.Component<ConvertSaleList>(new { SelectMappingCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT Target, Source FROM M") });
                Workbook(env.ChooseFile("src.xlsx"), new object[] { "Наименование", "Стоимость" }, new object[] { "Мыло", 10 }, new object[] { "Паста", 5 });
                Env.Run(c.Execute);
                // The output is expected as the source name with a Converted_ prefix; numbers read
                // back as double after the workbook is reloaded.
                using (var p = new ExcelPackage(new FileInfo(env.Path_("Converted_src.xlsx"))))
                {
                    var ws = p.Workbook.Worksheets[1];
                    Assert.Equal(new object[] { 10d, "Мыло", 5d, "Паста" }, new[] { ws.Cells[2, 1].Value, ws.Cells[2, 2].Value, ws.Cells[3, 1].Value, ws.Cells[3, 2].Value });
                }
            }
        }

        [Fact]
        public void YandexOrdersAreReconciledWithTheReportAndMarkedOnTheSite()
        {
            // The stub answers GET with two orders and any other method with "ok", so loading and
            // marking share one stub.
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => r.HttpMethod == "GET" ? "[{\"id_yan\":111,\"id_zak\":5,\"summa\":100,\"date\":\"2024-03-01\"},{\"id_yan\":222,\"id_zak\":6,\"summa\":50,\"date\":\"2024-03-02\"}]" : "ok"))
            {
                env.AM.AddDataSetReader(new PlainTextReader());
                // The column indices point the order key at 0, the sum at 1, the pay type and
                // detail both at 2, and the date at 3 of the tab-separated report.
                int id = env.ListController<YandexOrderInfoList>(null, new { SiteUrl = http.Url + "orders", HeaderKeyValue = "secret", ExcelTableIndex = 0, ExcelColumnOrderKeyIndex = 0, ExceColumnOrderSumIndex = 1, ExcelColumnOrderPayTypeIndex = 2, ExcelColumnOrderPayDetailIndex = 2, ExcepColumnOrderPayDateIndex = 3 });
                var list = (YandexOrderInfoList)env.AM.GetDataController(id, new GingerContext());
                Assert.True(list.LoadData(), Join(env));
                // HeaderKeyValue is expected to travel as the "key" header of the first request.
                Assert.Equal("secret", http.Requests[0].Headers["key"]);
                // Both report rows belong to order 111, so both sums are expected as 50 + 23 = 73,
                // with two payments listed.
                File.WriteAllText(env.ChooseFile("report.txt"), "Заказ\tСумма\tТип\tДата\n111\t50\tКарта\t01.03.2024\n111\t23\tКарта\t02.03.2024\n");
                list.LoadCheckList();
                Assert.Equal(73m, list[0].yan_summa);
                Assert.Equal(73m, list[0].check_summa);
                Assert.Equal(2, list[0].PaymentList.Count);
                // Loading the same report again must not add the payments twice, so the count
                // stays 2.
                list.LoadCheckList();
                Assert.Equal(2, list[0].PaymentList.Count);
                // Deleting order 6 must remove it from the list and POST id=6 as a form body, with
                // the ID also in an "id" header.
                Assert.True(list.Delete(new GingerContext("id_zak", 6)), Join(env));
                Assert.Single(list);
                var post = http.Requests.Last();
                Assert.Equal(("POST", "id=6", "6"), (post.Method, post.Body, post.Headers["id"]));
            }
        }

        [Fact]
        public void WildberriesOrdersGetPaidSumsFromTheReportAndSendThemWhenMarked()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => r.HttpMethod == "GET" ? "[{\"id_yan\":900,\"id_zak\":3,\"summa\":1000,\"kods\":1,\"nomer\":\"x\",\"date\":\"2024-03-01\"}]" : "ok"))
            {
                env.AM.AddDataSetReader(new PlainTextReader());
                int id = env.ListController<WBOrderInfoList>(null, new { SiteUrl = http.Url + "wb", HeaderKeyValue = "k" });
                // The sum and logistics column indices are saved as user settings before the list
                // is created from its ID.
                env.AM.Settings.SaveIntegerProperty(id, "ExceColumnOrderSumIndex", 1);
                env.AM.Settings.SaveIntegerProperty(id, "ExceColumnLogistSumIndex", 2);
                var list = (WBOrderInfoList)env.AM.GetDataController(id, new GingerContext());
                Assert.True(list.LoadData(), Join(env));
                // The report row for order 900 has a payout of 800.4 and logistics of 100; the
                // test expects wb_summa_pay of 701 from them.
                File.WriteAllText(env.ChooseFile("wb.txt"), "Заказ\tВыплата\tЛогистика\n900\t800.4\t100\n");
                list.LoadCheckList();
                Assert.Equal(701m, list[0].wb_summa_pay);
                Directory.CreateDirectory(env.Path_("wb"));
                File.Copy(env.Path_("wb.txt"), env.Path_("wb/wb.txt"));
                // LoadCheckFolder takes its folder from this handler, which writes the path into
                // its first argument; the same report found there must give the same sum.
                env.Dialogs["SelectFolder"] = a => { a[0] = env.Path_("wb"); return true; };
                list.LoadCheckFolder();
                Assert.Equal(701m, list[0].wb_summa_pay);
                // Only the selected order is marked, so exactly one POST is expected, carrying
                // id=3, the paid sum in SummaWB and the key header.
                list[0].selected = true;
                list.MarkSelectedChecked();
                var post = http.Requests.Single(r => r.Method == "POST");
                Assert.Equal(("id=3", "701", "k"), (post.Body, post.Headers["SummaWB"], post.Headers["key"]));
            }
        }

        /// <summary>
        /// Reply with error 0 and a userlist holding one user, shared by the list and service
        /// tests.
        /// </summary>
        const string Users = "{\"error\":0,\"text\":\"\",\"userlist\":[{\"id\":3,\"name\":\"Анна\",\"email\":\"a@x.ru\"}]}";

        [Fact]
        public void TalbeTiaUsersListSendsTheApiHeaders()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => Users))
            {
                var c = (UserModelsController)env.AM.GetDataController(env.ListController<UserModelsController>(null, new { Url = http.Url + "api.php", apiKey = "K", apiSecret = "S" }), new GingerContext());
                Assert.True(c.LoadData(), Join(env));
                // An extra "нет" entry is expected after the loaded user, and the request must
                // carry apiKey, apiSecret and action=getUsersList as headers.
                Assert.Equal(new[] { "Анна", "нет" }, c.Select(u => u.name));
                var h = http.Requests.Last().Headers;
                Assert.Equal(("K", "S", "getUsersList"), (h["apiKey"], h["apiSecret"], h["action"]));
            }
        }

        [Fact]
        public void TalbeTiaUserServiceLoadsItsListOnStart()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => Users))
            {
                int list = env.ListController<UserModelsController>(null, new { Url = http.Url + "api.php" });
                // The service is given only the list controller's ID; after LoadServices that list
                // must already report DataLoaded.
                int id = env.Service<UserModelService>(new { UserModelsControllerID = list });
                env.AM.LoadServices();
                Assert.NotNull(env.AM.GetService(id));
                Assert.True(((UserModelsController)env.AM.GetDataController(list, null)).DataLoaded, Join(env));
            }
        }

        [Fact]
        public void TalbeTiaEntityManagerShowsNameAndEmailByID()
        {
            // This stub returns a bare array rather than the wrapped Users reply; the display name
            // is expected as the name with the email in parentheses.
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "[{\"id\":3,\"name\":\"Анна\",\"email\":\"a@x.ru\"}]"))
            {
                int id = env.EntityManager<UserModelsEntityManager>(new { Url = http.Url + "api.php" });
                env.AM.LoadEntityManagers();
                var em = env.AM.GetEntityManager(id);
                Assert.Equal("Анна (a@x.ru)", em.GetEntityDisplayName(3));
            }
        }

        [Fact]
        public void TalbeTiaOrderRowsArePostedForTheDocumentsClient()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "Заказ принят"))
            {
                int db = env.Sqlite("CREATE TABLE R (DocID INTEGER, id INTEGER, price NUMERIC, qty INTEGER); INSERT INTO R VALUES (1, 10, 2.5, 3), (2, 11, 1, 1);");
                var c = env.Component<OfferOrderExportComponent>(new { Url = http.Url + "api.php", apiKey = "K", SelectRowsCommandID = env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT id, price, qty FROM R WHERE DocID = @DocID", "@DocID") });
                // The document supplies DocID 1 for the filtered select and ClientPMID 77, which
                // must go out as the uid header.
                c.SetDocument(env.Document(new { DocID = 1, ClientPMID = 77 }));
                c.Execute();
                Assert.True(c.ExecuteResult, Join(env));
                var post = http.Requests.Single();
                Assert.Equal("77", post.Headers["uid"]);
                // The body is form-encoded with the rows as a JSON array in "result"; only
                // document 1's row is expected, with price kept as 2.5.
                var rows = JArray.Parse(HttpUtility.ParseQueryString(post.Body)["result"]);
                Assert.Equal((10, 2.5m, 3), ((int)rows.Single()["id"], (decimal)rows[0]["price"], (int)rows[0]["qty"]));
                Assert.Contains("Заказ принят", env.Messages);
            }
        }

        [Fact]
        public void WordPressTableJoinsChildValuesIntoTheParentRow()
        {
            using (var env = new Env())
            {
                // Rows 2 and 3 name row 1 as Parent; FieldsValues picks the column to join,
                // FieldID and FieldParent the link, and Delimeter the separator, so the parent's
                // Tag becomes "red,blue".
                int db = env.Sqlite("CREATE TABLE C (ID INTEGER, Parent INTEGER, Tag TEXT); INSERT INTO C VALUES (1, NULL, ''), (2, 1, 'red'), (3, 1, 'blue');");
                int id = env.TableController<TableControllerCommandsWP>(db, env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT ID, Parent, Tag FROM C ORDER BY ID"), env.Fields("ID", "Parent", "Tag"), new { FieldsValues = "Tag", FieldID = "ID", FieldParent = "Parent", Delimeter = "," }, "ID");
                var c = (IDataTableController)env.AM.GetDataController(id, new GingerContext());
                Assert.True(c.LoadData(), Join(env));
                Assert.Equal("red,blue", c.Table.Rows[0]["Tag"]);
            }
        }
    }
}
