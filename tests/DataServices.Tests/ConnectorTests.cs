/*
 * Tests the file and HTTP connectors, the HTTP-based table and list controllers, the registered
 * dataset readers and the Excel exporter. Each test builds a fresh Env and passes component
 * settings as anonymous objects. Where HTTP is involved, a stub serves a fixed response and
 * records requests. The assertions check both the parsed tables and what was sent or written to
 * disk.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GingerCore;
using NPOI.HSSF.UserModel;
using OfficeOpenXml;
using Xunit;

namespace DataServices.Tests
{
    public class ConnectorTests
    {
        [Fact]
        public void CsvConnectorSplitsByItsDelimiterAndKeepsQuotedDelimiters()
        {
            using (var env = new Env())
            {
                Directory.CreateDirectory(env.Path_("csv"));
                // The file is pipe-delimited with LF line ends, and the first Name is quoted
                // because it contains a pipe.
                File.WriteAllText(env.Path_("csv/Goods.csv"), "Code|Name\n1|\"Мыло|жидкое\"\n2|Паста");
                int conn = env.Connector<CSVDataConnector>(new { DataPath = "csv", DelimeterCustom = "|", EndOfLine = UsingCharType.LF });
                // The command text is the file's base name inside the csv data path.
                var t = env.AM.ExecuteSelectCommand(env.Command(conn, CommandMethod.select, CommandSyntaxType.text, "Goods"));
                Assert.Equal(new[] { "Code", "Name" }, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal("Мыло|жидкое", t.Rows[0]["Name"]);
                // Values come back as text, so Code is "2", not a number.
                Assert.Equal("2", t.Rows[1]["Code"]);
                // Clone copies the columns without rows, so the reload must fill the two rows back
                // in.
                var again = t.Clone();
                Assert.True(env.AM.ReloadDataTable(again, env.Command(conn, CommandMethod.select, CommandSyntaxType.text, "Goods")));
                Assert.Equal(2, again.Rows.Count);
            }
        }

        [Fact]
        public void XmlConnectorReadsBackTheTablesItWrites()
        {
            using (var env = new Env())
            {
                int conn = env.Connector<XMLDataConnector>(new { DataPath = "xml" });
                int select = env.Command(conn, CommandMethod.select, CommandSyntaxType.fileName, "Goods");
                var table = new DataTable();
                table.Columns.Add("Code", typeof(int));
                table.Columns.Add("Price", typeof(decimal));
                table.Rows.Add(1, 10.5m);
                // PostTable writes through a command set whose select command names the Goods
                // file. Reading it back must keep the table name and the decimal column type.
                Assert.True(env.AM.GetDataConnector(conn).PostTable(new GingerCore.Config.ConfigCommandSet(null) { SelectCommand = env.AM.ConfigManager.Commands.Find(select) }, table, null));
                var t = env.AM.ExecuteSelectCommand(select);
                Assert.Equal("Goods", t.TableName);
                Assert.Equal(typeof(decimal), t.Columns["Price"].DataType);
                Assert.Equal(10.5m, t.Rows[0]["Price"]);
            }
        }

        [Fact]
        public void HttpConnectorSelectsXmlRowsAndSendsParametersAsHeaders()
        {
            // The stub copies the request's Stor header into the second row's Name, which makes
            // the header value visible in the result.
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "<data><row><Code>1</Code><Name>Мыло</Name></row><row><Code>2</Code><Name>" + r.Headers["Stor"] + "</Name></row></data>"))
            {
                int conn = env.Connector<HttpDataConnector>(new { Adress = http.Url, XMLRootNodeName = "data" });
                // Stor is declared as the command's parameter, so its context value is sent as a
                // request header.
                var t = env.AM.ExecuteSelectCommand(env.Command(conn, CommandMethod.select, CommandSyntaxType.webXML, "goods", "Stor"), new GingerContext("Stor", "Stor2"));
                // The request path is the command text under the connector's address.
                Assert.Equal("/goods", http.Requests.Single().Path);
                // Both values of the row come back as strings.
                Assert.Equal(new object[] { "2", "Stor2" }, t.Rows[1].ItemArray);
            }
        }

        [Fact]
        public void WebTextConnectorKeepsALocalCopyOfTheDownloadedTable()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "Code\tName\r\n7\tЩетка\r\n"))
            {
                string host = http.Url.Substring("http://".Length).TrimEnd('/');
                int conn = env.Connector<WebTextDataConnector>(new { DomainName = host, ProtocolName = "http", DataPath = "web" });
                var t = env.AM.ExecuteSelectCommand(env.Command(conn, CommandMethod.select, CommandSyntaxType.text, "prices"));
                Assert.Equal("Щетка", t.Rows[0]["Name"]);
                Assert.Equal("/prices", http.Requests.Single().Path);
                // The local copy is stored under the home directory, in a folder named after the
                // host with dots replaced by underscores.
                Assert.True(File.Exists(Path.Combine(env.Home, host.Replace('.', '_'), "prices.txt")));
            }
        }

        [Fact]
        public void HttpTableControllerLoadsXmlRows()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "<list><i><Code>1</Code><Name>Мыло</Name></i><i><Code>2</Code><Name>Паста</Name></i></list>"))
            {
                int conn = env.Connector<HttpDataConnector>(new { Adress = http.Url });
                // The controller's own XMLRootNode, "list", names the response's root element.
                int id = env.TableController<HttpDataTableController>(conn, env.Command(conn, CommandMethod.select, CommandSyntaxType.webXML, "goods"), env.Fields("Code", "Name"), new { XMLRootNode = "list" });
                var c = (IDataTableController)env.AM.GetDataController(id, new GingerContext());
                Assert.True(c.LoadData(), string.Join("; ", env.Messages));
                Assert.Equal(2, c.Table.Rows.Count);
                Assert.Equal("Паста", c.Table.Rows[1]["Name"]);

                // an on-request controller asks its parameters and keeps the caller's listener
                int onRequest = env.TableController<HttpDataTableController>(conn, env.Command(conn, CommandMethod.select, CommandSyntaxType.webXML, "goods", "Stor"), env.Fields("Code", "Name"), new { XMLRootNode = "list" });
                // The load model switches to onRequest after the config is built but before the
                // controller is created.
                env.AM.ConfigManager.DataTableControllers.Find(onRequest).LoadModel = DataLoadModel.onRequest;
                // The fake listener gets an empty handler map, so it answers no calls itself.
                var listener = Env.Fake<IDataControllerListener>(new System.Collections.Generic.Dictionary<string, System.Func<object[], object>>());
                var r = env.AM.GetDataController(onRequest, listener);
                // The created controller must have the caller's listener registered.
                Assert.Contains(listener, env.AM.ListenersManager.GetListeners(r));
            }
        }

        [Fact]
        public void HttpListControllerLoadsCsvRowsByCaptions()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, b) => "Name;Code\r\nМыло;1\r\nПаста;2\r\n"))
            {
                int conn = env.Connector<HttpDataConnector>(new { Adress = http.Url });
                int id = env.ListController<HttpDataListController>(env.Fields("Code", "Name"), new { SelectCommandID = env.Command(conn, CommandMethod.select, CommandSyntaxType.webCSV, "goods.csv"), CSVDelimeter = ";", CSVFirstRowIsCaption = true }, "Code");
                var c = (HttpDataListController)env.AM.GetDataController(id, new GingerContext());
                Assert.True(c.LoadData(), string.Join("; ", env.Messages));
                Assert.Equal(2, c.Count);
                // Code comes back as the string "2".
                Assert.Equal("2", c.GetValue("Code", 1));
                Assert.Equal("Паста", c.GetValue("Name", 1));
            }
        }

        [Fact]
        public void RegisteredReadersLoadXmlAndTabbedTextFiles()
        {
            using (var env = new Env())
            {
                env.AM.AddDataSetReader(new XMLDataSetReader());
                env.AM.AddDataSetReader(new PlainTextReader());
                var ds = new DataSet("X");
                ds.Tables.Add("Goods").Columns.Add("Name");
                ds.Tables[0].Rows.Add("Мыло");
                ds.WriteXml(env.Path_("in.xml"));
                File.WriteAllText(env.Path_("in.txt"), "Code\tName\n1\tПаста", Encoding.UTF8);
                // LoadDatasetFromFileDirectly takes the path outright, while LoadDatasetFromFile
                // uses the file picked through ChooseFile.
                Assert.True(env.AM.LoadDatasetFromFileDirectly(env.Path_("in.xml"), out DataSet xml));
                Assert.Equal("Мыло", xml.Tables["Goods"].Rows[0]["Name"]);
                env.ChooseFile("in.txt");
                Assert.True(env.AM.LoadDatasetFromFile(out DataSet txt));
                // The plain text reader puts its rows in a table named Table1.
                Assert.Equal("Паста", txt.Tables["Table1"].Rows[0]["Name"]);
            }
        }

        [Fact]
        public void RegisteredExporterFillsAnXlsTemplateIntoXlsx()
        {
            using (var env = new Env())
            {
                env.AM.AddExporter(new ExcelConvertWriter());
                var xls = new HSSFWorkbook();
                xls.CreateSheet("Бланк").CreateRow(0).CreateCell(0).SetCellValue("Заказ №");
                var bytes = new MemoryStream();
                xls.Write(bytes);
                var values = new CellValuesCollection();
                // Cell addresses count from zero, so row 0 and column 1 is the second cell of the
                // first row, which reads back below as Cells[1, 2].
                values.Add(new CellAdress { TableIndex = 0, RowIndex = 0, ColumnIndex = 1 }, "17");
                // The exporter is requested by its target format, xlsx, and its template format,
                // xls.
                env.AM.GetFileExporter("xlsx", "xls").Export(values, bytes.ToArray(), env.Path_("out.xlsx"));
                using (var p = new ExcelPackage(new FileInfo(env.Path_("out.xlsx"))))
                {
                    // The worksheet collection is indexed from 1 here, as are the row and column
                    // numbers of Cells.
                    var ws = p.Workbook.Worksheets[1];
                    Assert.Equal("Бланк", ws.Name);
                    Assert.Equal("Заказ №", ws.Cells[1, 1].Text);
                    Assert.Equal("17", ws.Cells[1, 2].Text);
                }
            }
        }

        // An order into a supplier file of two sheets: the same cell on each sheet gets its own quantity.
        [Fact]
        public void ExporterFillsTheSameCellOnTwoSheetsOfTheTemplate()
        {
            using (var env = new Env())
            {
                var xls = new HSSFWorkbook();
                xls.CreateSheet("Духи");
                xls.CreateSheet("Вода");
                var bytes = new MemoryStream();
                xls.Write(bytes);
                var values = new CellValuesCollection();
                // TableIndex picks the sheet. Row 1 and column 3 count from zero, and read back as
                // Cells[2, 4] on each sheet.
                values.Add(new CellAdress { TableIndex = 0, RowIndex = 1, ColumnIndex = 3 }, "2");
                values.Add(new CellAdress { TableIndex = 1, RowIndex = 1, ColumnIndex = 3 }, "5");
                // The exporter is used directly here, without registering it with the manager.
                new ExcelConvertWriter().Export(values, bytes.ToArray(), env.Path_("out.xlsx"));
                using (var p = new ExcelPackage(new FileInfo(env.Path_("out.xlsx"))))
                {
                    Assert.Equal("2", p.Workbook.Worksheets[1].Cells[2, 4].Text);
                    Assert.Equal("5", p.Workbook.Worksheets[2].Cells[2, 4].Text);
                }
            }
        }
    }
}
