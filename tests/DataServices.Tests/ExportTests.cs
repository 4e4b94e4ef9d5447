/*
 * Runs the export components end to end against real files, a local HTTP stub and a local FTP
 * server. Each test builds an isolated Env, registers a select command or a SQLite database
 * through it, and creates the component with property values given as an anonymous object. It then
 * runs Execute and checks the written file, the recorded request or the uploaded file. Success is
 * judged by ExecuteResult and by the texts collected in env.Messages, which several asserts also
 * pass as failure text.
 */
using System.IO;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;

namespace DataServices.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Tab-separated header plus two product rows with CRLF line ends; env.CsvSelect turns it
        /// into the SelectCommandID the export components read from.
        /// </summary>
        const string Goods = "ProductID\tProductName\r\n1\tМыло\r\n2\tПаста\r\n";

        [Fact]
        public void JsonExportWritesRowsToTheChosenFile()
        {
            using (var env = new Env())
            {
                var c = env.Component<JSONExportQueryComponent>(new { SelectCommandID = env.CsvSelect("Goods", Goods) });
                // The export is expected to write to the path ChooseFile returned; row order must
                // survive, so index 1 holds the second product.
                string file = env.ChooseFile("goods.json");
                Env.Run(c.Execute);
                var rows = JArray.Parse(File.ReadAllText(file));
                Assert.Equal(2, rows.Count);
                Assert.Equal("Паста", (string)rows[1]["ProductName"]);
            }
        }

        [Fact]
        public void JsonExportPostsRowsAndShowsTheReply()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, body) => "принято"))
            {
                // With HttpUploadAdress set, the rows are expected to go out as one JSON POST, and
                // the stub's reply text must appear among the messages.
                var c = env.Component<JSONExportQueryComponent>(new { SelectCommandID = env.CsvSelect("Goods", Goods), HttpUploadAdress = http.Url + "upload" });
                c.Execute();
                Assert.True(c.ExecuteResult);
                var request = http.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.StartsWith("application/json", request.Headers["Content-Type"]);
                Assert.Equal("Мыло", (string)JArray.Parse(request.Body)[0]["ProductName"]);
                Assert.Contains("принято", env.Messages);
            }
            // A second Env whose stub answers 500: the export must report failure and must not
            // leave IsBusy set on env.AM.
            using (var env = new Env())
            using (var http = new HttpStub((r, body) => "ошибка", 500))
            {
                var c = env.Component<JSONExportQueryComponent>(new { SelectCommandID = env.CsvSelect("Goods", Goods), HttpUploadAdress = http.Url + "upload" });
                c.Execute();
                Assert.False(c.ExecuteResult);
                Assert.False(env.AM.IsBusy);
            }
        }

        [Fact]
        public void CsvExportRunsAsMenuMethodAndWritesDelimitedRows()
        {
            using (var env = new Env())
            {
                // ComponentConfig returns a configuration ID rather than an instance, so Execute
                // is reached through ConfigMenuExec as a menu item would run it; COMA and LF are
                // expected to give ';' between fields and '\n' between lines, with no line end
                // after the last row.
                int id = env.ComponentConfig<CSVExportComponent>(new { SelectCommandID = env.CsvSelect("Goods", Goods), ExportFileName = "goods.csv", Delimeter = UsingCharType.COMA, EndOfLine = UsingCharType.LF });
                Env.Run(() => env.AM.ConfigMenuExec(new ConfigMenuItem { Action = MenuActionType.executeComponentMethod, ComponentID = id, MethodName = "Execute" }));
                Assert.Equal("ProductID;ProductName\n1;Мыло\n2;Паста", File.ReadAllText(env.Path_("goods.csv")));
            }
        }

        [Fact]
        public void CsvExportQuotesAValueHoldingTheDelimiter()
        {
            using (var env = new Env())
            {
                // The one data row's name contains the delimiter ';', so it must come out in
                // double quotes while the header and the ID stay bare.
                var c = env.Component<CSVExportComponent>(new { SelectCommandID = env.CsvSelect("Goods", "ProductID\tProductName\r\n1\tМыло; жидкое\r\n"), ExportFileName = "goods.csv", Delimeter = UsingCharType.COMA, EndOfLine = UsingCharType.LF });
                Env.Run(c.Execute);
                Assert.Equal("ProductID;ProductName\n1;\"Мыло; жидкое\"", File.ReadAllText(env.Path_("goods.csv")));
            }
        }

        [Fact]
        public void HttpLinkIsCalledWithContextValuesAndItsReplyShown()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, body) => "ok " + r.QueryString["id"]))
            {
                // With LinkHasEntries true, [DocID] is expected to be filled from ExecuteContext,
                // so the stub sees id=42 and its reply "ok 42" must show up as a message.
                var c = env.Component<HttpLinkExecuteComponent>(new { Link = http.Url + "run?id=[DocID]", LinkHasEntries = true });
                c.ExecuteContext.Add("DocID", 42);
                c.Execute();
                Assert.True(c.ExecuteResult);
                Assert.Contains("ok 42", env.Messages);
            }
        }

        [Fact]
        public void HttpLinkAnsweredWithAnErrorStatusFails()
        {
            using (var env = new Env())
            using (var http = new HttpStub((r, body) => "нет страницы", 404))
            {
                // A 404 reply must make Execute fail; the reply body is checked by substring
                // because the message may wrap it in other text.
                var c = env.Component<HttpLinkExecuteComponent>(new { Link = http.Url + "run" });
                c.Execute();
                Assert.False(c.ExecuteResult);
                Assert.Contains(env.Messages, m => m.Contains("нет страницы"));
            }
        }

        [Fact]
        public void QueryIsExportedToExcelAndUploadedByFtp()
        {
            using (var env = new Env())
            using (var ftp = new FtpServer())
            {
                var c = env.Component<FTPExportDataTableComponent>(new { SelectCommandID = env.CsvSelect("Goods", Goods), ExportFileName = "goods.xlsx", FTPAdress = ftp.Url, FTPUser = FtpServer.User, FTPPass = FtpServer.Password });
                c.Execute();
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                // Row 1 holds the header, so cell [3, 2] is the second product's ProductName.
                using (var p = new ExcelPackage(new FileInfo(Path.Combine(ftp.Dir, "goods.xlsx"))))
                    Assert.Equal("Паста", p.Workbook.Worksheets[1].Cells[3, 2].Text);
            }
        }

        [Fact]
        public void FtpExportWithSettingsTakesTheUsersStoredAddress()
        {
            using (var env = new Env())
            using (var ftp = new FtpServer())
            {
                // Only the select command is configured; the file name, address and login are
                // saved as user settings under the component's ID before CreateComponent builds
                // it, and the upload is expected under the stored name.
                int id = env.ComponentConfig<FTPExportDataTableComponentWithSettings>(new { SelectCommandID = env.CsvSelect("Goods", Goods) });
                env.AM.Settings.SaveStringProperty(id, "UserExportFile", "mine.xlsx");
                env.AM.Settings.SaveStringProperty(id, "UserFtpAdress", ftp.Url);
                env.AM.Settings.SaveStringProperty(id, "UserFtpLogin", FtpServer.User);
                env.AM.Settings.SaveStringProperty(id, "UserFtpPass", FtpServer.Password);
                var c = (FTPExportDataTableComponentWithSettings)env.AM.CreateComponent(id);
                c.Execute();
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                Assert.True(File.Exists(Path.Combine(ftp.Dir, "mine.xlsx")));
            }
        }

        [Fact]
        public void DatabaseFileOfTheConnectorIsUploadedByFtpAndSettingsKept()
        {
            using (var env = new Env())
            using (var ftp = new FtpServer())
            {
                int db = env.Sqlite("CREATE TABLE T (A INTEGER);");
                int id = env.ComponentConfig<UploadFileViaFTPComponent>(new { DataConnectorID = db });
                // The component gets only a data connector and must take that database file as
                // FileName; this handler fills the FTP values into the ValueControllerSet passed
                // as its first argument and returns true to confirm.
                env.Dialogs["ExecuteValuesDialog"] = a => { var v = (ValueControllerSet)a[0]; v.SetValue("FTPAdress", ftp.Url); v.SetValue("FTPUser", FtpServer.User); v.SetValue("FTPPass", FtpServer.Password); return true; };
                var c = (UploadFileViaFTPComponent)env.AM.CreateComponent(id);
                Assert.Equal(env.Path_("db.sqlite"), c.FileName);
                c.Execute();
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                // The uploaded bytes must equal the database file, and the entered address must
                // afterwards be the user's stored value of FTPAdress.
                Assert.Equal(File.ReadAllBytes(env.Path_("db.sqlite")), File.ReadAllBytes(Path.Combine(ftp.Dir, "db.sqlite")));
                Assert.Equal(ftp.Url, env.AM.Settings.GetUserPropertyValueStoredOrDefault(id, typeof(UploadFileViaFTPComponent).GetProperty("FTPAdress")));
            }
        }

        [Fact]
        public void XmlSerializeIntoAMissingFolderReturnsFalseWithTheError()
        {
            using (var env = new Env())
            {
                // The folder "none" does not exist, so Serialize must return false with a
                // non-empty error text rather than throw.
                Assert.False(XMLIOUtils.Serialize(new[] { "Мыло" }, env.Path_("none/goods.xml"), out string error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void BackupServiceStartsAndArchivesTheSubfoldersWithPassword()
        {
            using (var env = new Env())
            {
                int id = env.Service<BackupDBService>();
                env.AM.LoadServices();
                var backup = (BackupDBService)env.AM.GetService(id);
                Assert.NotNull(backup);
                Directory.CreateDirectory(env.Path_("db/old"));
                File.WriteAllText(env.Path_("db/old/a.txt"), "x");
                // Entry names are expected relative to the archived folder, so db/old/a.txt is
                // stored as old/a.txt with a 256-bit AES key and reads back with the password.
                Assert.True(backup.CreateArchiveWithPassword(env.Path_("db"), env.Path_("db.zip"), "pw"), string.Join("; ", env.Messages));
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(env.Path_("db.zip")) { Password = "pw" })
                {
                    Assert.NotNull(zip.GetEntry("old/a.txt"));
                    Assert.Equal(256, zip.GetEntry("old/a.txt").AESKeySize);
                    Assert.Equal("x", new StreamReader(zip.GetInputStream(zip.GetEntry("old/a.txt"))).ReadToEnd());
                }
            }
        }

        [Fact]
        public void ChosenFileIsStoredIntoTheDocument()
        {
            using (var env = new Env())
            {
                int db = env.Sqlite("CREATE TABLE Files (DocID INTEGER, Name TEXT, Content TEXT);");
                // The insert declares @DocID, @Name and @Content; the component gets the bare
                // names Content and Name, and DocID is expected from the document set below.
                int upload = env.Command(db, CommandMethod.execute, CommandSyntaxType.text, "INSERT INTO Files VALUES (@DocID, @Name, @Content)", "@DocID", "@Name", "@Content");
                var c = env.Component<UploadFileDBComponent>(new { UploadCommandID = upload, FileContentParameterName = "Content", FileNameParameterName = "Name", CodePage = 1251 });
                c.SetDocument(env.Document(new { DocID = 5 }));
                // The file is written in code page 1251 to match CodePage; values are compared as
                // strings because the DocID column comes back as a number.
                File.WriteAllText(env.ChooseFile("note.txt"), "Привет", System.Text.Encoding.GetEncoding(1251));
                c.Execute();
                Assert.True(c.ExecuteResult, string.Join("; ", env.Messages));
                var t = env.AM.ExecuteSelectCommand(env.Command(db, CommandMethod.select, CommandSyntaxType.text, "SELECT * FROM Files"));
                Assert.Equal(new object[] { "5", "note.txt", "Привет" }, t.Rows[0].ItemArray.Select(v => (object)v.ToString()).ToArray());
            }
        }
    }
}
