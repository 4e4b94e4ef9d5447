/*
 * Tests the offer service's mail jobs end to end against the local mail servers. Each test builds
 * an XML configuration from string fragments and loads a fresh application in a new home
 * directory. It then puts mails into the supplier's box through MailBox, runs one job, and checks
 * the offer document, the sent mail or the database. Partners is the common base of Config and
 * Requests, so supplier #5's address is the one every test receives from or sends to.
 * StartWithRequest also sets the static TestVisualManager.Mapping, which is shared state for any
 * import that follows in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using DataServices;
using GingerCore;
using GingerCore.Mail;
using GingerCore.Tests;
using MimeKit;
using OfficeOpenXml;
using Xunit;
using static RaltaTec.Tests.LexemIndexTests;

namespace RaltaTec.Tests
{
    // The offer service's mail jobs through the mail service of the configuration, against the local IMAP/SMTP servers
    // (tests/mail-servers.sh). Supplier #5 and its address live in the partners table that the partner service reads.
    [Collection("file dialog answers")]
    public class MailJobsTests
    {
        // Supplier #5 with its address in the partners table that the partner service (#14) reads.
        static string Partners(string supplier)
        {
            // Starts with the connector and mail service fragments, then adds the Partners table
            // with one row: ID 5, a name and the given address. Select #12 feeds table controller
            // #13, entity #10 is built on it, and service #14 maps the column names. Config passes
            // 10 as PartnerEntityID, so renumbering the entity needs the same change there.
            // Requests appends OfferServiceDBTests.Config without its Database prefix, so this
            // text must keep starting with Database.
            return Database + MailBox.Service
                + "<ConfigTableCheck><ID>11</ID><DataConnectorID>1</DataConnectorID><TableName>Partners</TableName><CreateScript>CREATE TABLE Partners (PartnerID INTEGER PRIMARY KEY, Name TEXT, email TEXT); "
                + "INSERT INTO Partners VALUES (5, 'Поставщик', '" + supplier + "')</CreateScript></ConfigTableCheck>"
                + Command(12, 0, "SELECT PartnerID, Name, email FROM Partners")
                + "<ConfigDataTableController><ID>13</ID><DisplayName>Поставщики</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>PartnerID</PrimaryKey><CommandSelectID>12</CommandSelectID></ConfigDataTableController>"
                + "<ConfigEntityInfo><ID>10</ID><DisplayName>Поставщики</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>13</DataControllerID>"
                + "<KeyDataPropertyName>PartnerID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>"
                + "<ConfigService><ID>14</ID><DisplayName>Контрагенты</DisplayName><ServiceTypeName>GingerCore.PartnerService, GingerCore</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("TableControllerID", "13", "EntityID", "10", "FieldNamePartnerID", "PartnerID", "FieldNamePartnerName", "Name", "FieldNameEmail", "email")
                + "</ServiceProperties></ConfigService>";
        }

        // Offer service keeping price lists in files (#1), with the mail service and the partners entity.
        static string Config(string supplier)
        {
            // MailServiceID 903 and PartnerEntityID 10 point at the mail service fragment and
            // entity #10 above. Start asserts MailService is non-null, so a wrong mail service ID
            // fails there with the log as message.
            return Partners(supplier)
                + "<ConfigService><ID>1</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("VisualManagerTypeName", "RaltaTec.Tests.TestVisualManager, RaltaTec.Tests", "PriceListDataPath", "Prices", "DocumentTypeID", "2", "MailServiceID", "903", "PartnerEntityID", "10")
                + "</ServiceProperties></ConfigService>"
                + "<ConfigDocument><ID>2</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocument, RaltaTec</ControllerTypeName></ConfigDocument>";
        }

        /// <summary>
        /// The connectors are checked first, so a failing table script stops the test with the
        /// application log as the assertion message. The Excel writer is registered before
        /// LoadServices starts the configured services.
        /// </summary>
        static GingerAppManager Load(string home, string config)
        {
            GingerAppManager app = TestApp.Load(home, config);
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.AddExporter(new ExcelConvertWriter());
            app.LoadServices();
            return app;
        }

        /// <summary>
        /// The extra fragment lets a test add a component such as #40 without another builder. The
        /// cast uses as, so a service of another type gives null and fails the same assertion as a
        /// missing mail service.
        /// </summary>
        static OfferService Start(string home, string supplier, string more = "")
        {
            GingerAppManager app = Load(home, Config(supplier) + more);
            OfferService svc = app.GetService(1) as OfferService;
            Assert.True(svc != null && svc.MailService != null, app.GetLogString());
            return svc;
        }

        // Price list of supplier #5 imported two days ago from supplier.xlsx (file name kept without path, as a mail update leaves it).
        static IOfferDocument Import(OfferService svc, string home)
        {
            // WriteXlsx(home) writes OfferServiceTests' default workbook; its second row is the
            // A-2 Dior line that SendOrder expects.
            IOfferDocument doc = OfferServiceTests.ImportNew(svc, OfferServiceTests.WriteXlsx(home));
            ((OfferDocument)doc).PartnerID = 5;
            // CheckMailForUpdates_TakesNewestMailWithTheDocumentsFile relies on this exact name:
            // its newer mail carries another file name and must be passed over.
            doc.SourceFileName = "supplier.xlsx";
            // Two days back is older than every mail these tests put (at most an hour old). The
            // mail therefore counts as newer, and the tests expect DocumentDate to become its send
            // time.
            doc.DocumentDate = DateTime.Today.AddDays(-2);
            // Called after all three assignments, so the saved titles include them.
            svc.SaveDocumentTitles();
            return doc;
        }

        /// <summary>
        /// The replacement price list has a header row and two rows, A-1 at 5000 and A-9 at 2700,
        /// with an empty order column. The tests expect exactly these two rows after an update, so
        /// the document's old rows must have been replaced, not kept.
        /// </summary>
        static byte[] NewPrices(string home)
        {
            return File.ReadAllBytes(OfferServiceTests.WriteXlsx(home, "new.xlsx", new object[] { "Артикул", "Наименование", "Цена", "Заказ" },
                new object[] { "A-1", "Chanel Chance EDT 100ml", 5000, null }, new object[] { "A-9", "Hugo Boss Bottled EDT 50ml", 2700, null }));
        }

        [Fact]
        public void QuickUpdateComponent_UpdatesOfferFromLastDaysMail()
        {
            // A fresh home and a fresh address from NewAdress per test; the mail checks below
            // filter by this address.
            string home = TestApp.NewHome(), supplier = MailBox.NewAdress("supplier");
            // Component #40 arrives through the extra fragment, and its only property points it at
            // offer service #1.
            OfferService svc = Start(home, supplier, "<ConfigGingerComponent><ID>40</ID><DisplayName>Прайсы из почты</DisplayName><ComponentTypeName>RaltaTec.OffersFromMailQuickUpdateComponent, RaltaTec</ComponentTypeName>"
                + "<ComponentProperties>" + TestApp.Props("OfferServiceID", "1") + "</ComponentProperties></ConfigGingerComponent>");
            IOfferDocument doc = Import(svc, home);
            // Ten minutes ago is newer than the document date set by Import.
            DateTime sent = DateTime.Now.AddMinutes(-10);
            MailBox.Put(supplier, "Прайс", sent, "supplier.xlsx", NewPrices(home));
            List<string> messages = new List<string>();
            // The handler is attached before Execute, so the update count the component reports
            // lands in messages.
            svc.AppManager.MessageOccured += (s, e) => messages.Add(e.Message);

            // IsType fails if CreateComponent returns null or any other type.
            OffersFromMailQuickUpdateComponent quick = Assert.IsType<OffersFromMailQuickUpdateComponent>(svc.AppManager.CreateComponent(40));
            quick.Execute();

            // Exactly one offer document was updated from the mail.
            Assert.Contains("Обновлено предложений - 1", messages);
            // Name and price are concatenated without a separator, e.g. "Chanel Chance EDT 100ml"
            // + 5000 gives "Chanel Chance EDT 100ml5000". Only the two NewPrices rows are present.
            Assert.Equal(new[] { "Chanel Chance EDT 100ml5000", "Hugo Boss Bottled EDT 50ml2700" }, doc.Rows.Select(r => r.NativeName + r.NativePrice));
            // The "g" pattern shows date and time down to minutes only, so seconds and fractions
            // take no part in the comparison.
            Assert.Equal(sent.ToString("g"), doc.DocumentDate.ToString("g"));
        }

        [Fact]
        public void CheckMailForUpdates_TakesNewestMailWithTheDocumentsFile()
        {
            string home = TestApp.NewHome(), supplier = MailBox.NewAdress("supplier");
            OfferService svc = Start(home, supplier);
            IOfferDocument doc = Import(svc, home);
            // The supplier.xlsx mail is an hour old. The one-minute-old mail has another
            // attachment name and a single byte that is no workbook. The expected rows prove the
            // job chose by file name, not simply the newest mail.
            DateTime sent = DateTime.Now.AddHours(-1);
            MailBox.Put(supplier, "Прайс", sent, "supplier.xlsx", NewPrices(home));
            MailBox.Put(supplier, "Акция", DateTime.Now.AddMinutes(-1), "акция.xlsx", new byte[] { 1 });

            // Runs the check directly for mail account 1 instead of through a component.
            svc.CheckMailForUpdates(svc.MailService.GetMailAccount(1));

            // Checked by NativeID this time: A-1 and A-9 with the new prices.
            Assert.Equal(new[] { "A-1 5000", "A-9 2700" }, doc.Rows.Select(r => r.NativeID + " " + r.NativePrice));
            Assert.Equal(sent.ToString("g"), doc.DocumentDate.ToString("g"));
        }

        [Fact]
        public void SendOrder_MailsOrderFileToSupplier()
        {
            string home = TestApp.NewHome(), supplier = MailBox.NewAdress("supplier");
            OfferService svc = Start(home, supplier);
            IOfferDocument doc = Import(svc, home);
            // Row index 1 is A-2, the Dior line expected in the mail body and the order file; 3 is
            // the quantity checked there.
            svc.Basket.Add(doc.Rows[1], 3);
            svc.Basket.SendToOrders();

            Assert.True(svc.SendOrder(doc));

            // Single fails if none, or more than one, of the mails MailBox.Sent returns for
            // "Заказ" goes to exactly this address.
            MimeMessage sent = Assert.Single(MailBox.Sent("Заказ"), m => m.To.Mailboxes.Single().Address == supplier);
            Assert.Contains("Dior Sauvage EDP 60 ml", sent.TextBody);
            // The order file must be the only attachment, and the cast needs it to be a MimePart
            // rather than an attached message.
            MimePart file = (MimePart)Assert.Single(sent.Attachments);
            Assert.Equal("заказ.xlsx", file.FileName);
            // 3d because EPPlus reads numeric cells back as double.
            Assert.Equal(new object[] { "A-2", "Dior Sauvage EDP 60 ml", 3d }, OrderRow(file));
        }

        /// <summary>
        /// Reads the single order line of an attached workbook. The attachment is decoded into
        /// memory, the first sheet opened, and row 2 taken as the data row under the header.
        /// </summary>
        static object[] OrderRow(MimePart file)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                file.Content.DecodeTo(stream);
                // DecodeTo leaves the position at the end of the written data, and the package
                // must read the workbook from its start.
                stream.Position = 0;
                using (ExcelPackage p = new ExcelPackage(stream))
                {
                    // Worksheets is indexed from 1 here, so this is the first sheet.
                    ExcelWorksheet ws = p.Workbook.Worksheets[1];
                    // An empty third row proves the file holds one order line only.
                    Assert.Null(ws.Cells[3, 1].Value);
                    // Columns 1, 3 and 4, where the tests expect article, name and ordered
                    // quantity; column 2 is not checked.
                    return new[] { ws.Cells[2, 1].Value, ws.Cells[2, 3].Value, ws.Cells[2, 4].Value };
                }
            }
        }

        // Supplier requests (document #50 in Requests, rows in RequestRows) sent by RequestExportComponent #56 for the price lists
        // kept in the database (the offer service #7 of OfferServiceDBTests, its documents with a PartnerID).
        static string Requests(string supplier)
        {
            // Each Replace needs its exact search text in OfferServiceDBTests.Config, or it
            // changes nothing and the test fails later. OfferDocs gets a PartnerID column, select
            // #106 returns it, and field #25 joins the document fields. MailServiceID 903 goes
            // into service #7's properties, matched in the escaped form Props emits. Request 7 is
            // for partner 5 through account 1, and #55 builds its subject 'Заявка 7' by SQLite
            // concatenation. CopyToSender produces the Cc that AssertRequestSent checks.
            return Partners(supplier) + OfferServiceDBTests.Config.Substring(Database.Length)
                    .Replace("PartnerName TEXT, SourceFileName", "PartnerName TEXT, PartnerID INT, SourceFileName")
                    .Replace("SELECT DocID, DocDate, PartnerName,", "SELECT DocID, DocDate, PartnerID, PartnerName,")
                    .Replace("<DataFieldsID>20,21,22,23,24</DataFieldsID>", "<DataFieldsID>20,21,22,23,24,25</DataFieldsID>")
                    .Replace("&lt;VisualManagerTypeName&gt;", "&lt;MailServiceID&gt;903&lt;/MailServiceID&gt;&lt;VisualManagerTypeName&gt;")
                + "<ConfigDataField><ID>25</ID><ColumnName>PartnerID</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int32</DataTypeName></ConfigDataField>"
                + "<ConfigTableCheck><ID>51</ID><DataConnectorID>1</DataConnectorID><TableName>Requests</TableName><CreateScript>CREATE TABLE Requests (DocID INTEGER PRIMARY KEY, PartnerID INT, AccountID INT); "
                + "CREATE TABLE RequestRows (DocID INT, OfferRowID INT, RequestQuant NUMERIC); INSERT INTO Requests VALUES (7, 5, 1)</CreateScript></ConfigTableCheck>"
                + "<ConfigDocument><ID>50</ID><DisplayName>Заявка поставщику</DisplayName><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><CommandSelectRowID>52</CommandSelectRowID><DataFieldsID>60,61,62</DataFieldsID></ConfigDocument>"
                + "<ConfigDataField><ID>60</ID><ColumnName>DocID</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int64</DataTypeName></ConfigDataField>"
                + "<ConfigDataField><ID>61</ID><ColumnName>PartnerID</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int32</DataTypeName></ConfigDataField>"
                + "<ConfigDataField><ID>62</ID><ColumnName>AccountID</ColumnName><ValueType>1</ValueType><DataTypeName>System.Int32</DataTypeName></ConfigDataField>"
                + Command(52, 5, "SELECT DocID, PartnerID, AccountID FROM Requests WHERE DocID = @DocID", "DocID:Int64")
                + Command(53, 0, "SELECT OfferRowID, RequestQuant FROM RequestRows WHERE DocID = @DocID", "DocID:Int64")
                + Command(54, 7, "SELECT AccountID FROM Requests WHERE DocID = @DocID", "DocID:Int64")
                + Command(55, 7, "SELECT 'Заявка ' || DocID FROM Requests WHERE DocID = @DocID", "DocID:Int64")
                + "<ConfigGingerComponent><ID>56</ID><DisplayName>Заказ поставщику</DisplayName><ComponentTypeName>RaltaTec.RequestExportComponent, RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props("SelectExportRowsCommandID", "53", "FieldNameRowID", "OfferRowID", "FieldNameRequestQuant", "RequestQuant", "OfferServiceID", "7", "ContextPartnerID", "PartnerID",
                    "GetAccountIDCommand", "54", "GetSubjectCommandID", "55", "CopyToSender", "true")
                + "</ComponentProperties></ConfigGingerComponent>"
                + Command(57, 0, "SELECT DocID, 'Заявка' AS Name FROM Requests")
                + "<ConfigGingerComponent><ID>58</ID><DisplayName>Заказы по списку</DisplayName><ComponentTypeName>RaltaTec.RequestArrayExportComponent, RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props("OfferServiceID", "7", "RequestExportComponentID", "56", "RequestExportMethod", "ExecuteSilent", "SelectRequestDocsCommandID", "57", "FieldRequestDocID", "DocID", "RequestDocumentTypeID", "50")
                + "</ComponentProperties></ConfigGingerComponent>"
                + Command(59, 4, "UPDATE OfferDocs SET PartnerID = 5; INSERT INTO RequestRows SELECT 7, RowID, 4 FROM OfferRows WHERE NativeID = 'C-2'");
        }

        // The supplier's price list imported into the database, request #7 asks for 4 of its row C-2; then the program restarts.
        static GingerAppManager StartWithRequest(string home, string supplier)
        {
            // The first load imports and prepares the data; its manager is dropped once command
            // #59 has run.
            GingerAppManager app = Load(home, Requests(supplier));
            // Mapping is static, so it stays in force for later imports in this process. Source
            // columns 0, 1 and 2 become article, name and price, and ColumnOrderIndex is 3.
            TestVisualManager.Mapping = m =>
            {
                m.SetMappedInfo(m.NativeID, 0);
                m.SetMappedInfo(m.NativeName, 1);
                m.SetMappedInfo(m.NativePrice, 2);
                m.ColumnOrderIndex = 3;
            };
            // Imports Data/supplier.xls from the test output directory into service #7; a null
            // result fails with the log as message.
            Assert.True(((OfferServiceDB)app.GetService(7)).ExecuteNewOfferFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "supplier.xls"), null, false) != null, app.GetLogString());
            // Command #59 sets PartnerID 5 on every imported title and adds a request row for doc
            // 7 with quantity 4 of the row whose NativeID is C-2. That row is found through its
            // RowID, so the command must run after the import creates it.
            Assert.True(app.ExecuteCommand(59, new GingerContext()), app.GetLogString());
            // The second Load on the same home gives the manager the tests use, and it must find
            // the rows written through the first.
            return Load(home, Requests(supplier));
        }

        /// <summary>
        /// Checks the one mail for request 7. Its subject comes from #55 and the sender's copy is
        /// in Cc. It must have the fixed body text and a Заказ.xlsx attachment whose only line is
        /// C-2 with the 4 from RequestRows.
        /// </summary>
        static void AssertRequestSent(string supplier)
        {
            MimeMessage sent = Assert.Single(MailBox.Sent("Заявка 7"), m => m.To.Mailboxes.Single().Address == supplier);
            Assert.Equal(MailBox.Email, sent.Cc.Mailboxes.Single().Address);
            Assert.Equal("Заказ в файле", sent.TextBody.Trim());
            MimePart file = (MimePart)Assert.Single(sent.Attachments);
            Assert.Equal("Заказ.xlsx", file.FileName);
            Assert.Equal(new object[] { "C-2", "Туалетная вода Шипр 100 мл", 4d }, OrderRow(file));
        }

        [Fact]
        public void RequestExport_ExecuteSilentOnRequestDocument_MailsRequest()
        {
            string home = TestApp.NewHome(), supplier = MailBox.NewAdress("supplier");
            GingerAppManager app = StartWithRequest(home, supplier);

            // Document type 50, request 7 as a long to match its Int64 DocID field, component 56
            // and its method by name; false fails with the log.
            Assert.True(app.ExecuteComponentByDocument(50, 7L, 56, "ExecuteSilent"), app.GetLogString());
            AssertRequestSent(supplier);
        }

        // The user's answers to the dialogs RequestArrayExportComponent opens: every listed request is selected.
        class SelectAllUser : RealProxy
        {
            /// <summary>
            /// The proxy claims IVisualElementManager, so its transparent proxy can be cast to that
            /// interface and every call lands in Invoke.
            /// </summary>
            public SelectAllUser() : base(typeof(IVisualElementManager)) { }

            /// <summary>
            /// Answers any interface call without a UI. A value-type result gets its default, e.g.
            /// false or 0; reference results and void get null.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                // MethodBase is cast to MethodInfo to read ReturnType.
                Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                // void counts as a value type, and Activator.CreateInstance cannot create it,
                // hence the extra check.
                object result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                if (call.MethodName == "SelectItems")
                {
                    // ReturnMessage below hands args back as out arguments, so a by-reference
                    // third parameter receives the first argument: every offered item becomes the
                    // selection.
                    args[2] = args[0];
                    result = true;
                }
                // All args go back as out arguments with their count, together with the call's
                // context and the call itself.
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void RequestArrayExport_SendsEachSelectedRequest()
        {
            string home = TestApp.NewHome(), supplier = MailBox.NewAdress("supplier");
            GingerAppManager app = StartWithRequest(home, supplier);
            // Dialogs opened by component #58 now reach the proxy, so its selection takes every
            // request command #57 lists, here only request 7.
            app.VisualComponentsManager = (IVisualElementManager)new SelectAllUser().GetTransparentProxy();

            RequestArrayExportComponent array = Assert.IsType<RequestArrayExportComponent>(app.CreateComponent(58));
            array.Execute();

            // ExecuteResult is the overall outcome. AssertRequestSent then shows #58 ran #56's
            // ExecuteSilent for request 7 and sent the same mail as the single-document test.
            Assert.True(array.ExecuteResult);
            AssertRequestSent(supplier);
        }

        /// <summary>
        /// DataTypeName gets "System." prepended, so callers pass Int32, String and the like.
        /// </summary>
        static string Field(int id, string column, int valueType, string type)
        {
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type + "</DataTypeName></ConfigDataField>";
        }

        // Mail scan: price list detector #70 knows supplier #5 (offer date, subject words, file template, import script),
        // import controller #73 reads the attachment and posts its rows into PriceRows under a new PriceDocs title.
        static string Scan(string supplier)
        {
            // Supplier 5's OfferDate is three days back as yyyy-MM-dd text, and both mails in the
            // test are five minutes old. The subject template 'прайс' and file template
            // 'price*.xlsx' are what the detector reads for this supplier. The script links source
            // columns 0, 1 and 2 to the same positions, which fields 76 to 78 list as NativeID,
            // NativeName and Price. Select #79 asks for DocID -1, which neither the placeholder 0
            // nor an inserted title ID takes, so the controller starts from an empty table.
            return Database + MailBox.Service
                + "<ConfigTableCheck><ID>61</ID><DataConnectorID>1</DataConnectorID><TableName>Suppliers</TableName><CreateScript>CREATE TABLE Suppliers (PartnerID INTEGER PRIMARY KEY, email TEXT, OfferDate TEXT, "
                + "SubjectTemplate TEXT, FileTemplate TEXT, Script TEXT); INSERT INTO Suppliers VALUES (5, '" + supplier + "', '" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "', 'прайс', 'price*.xlsx', "
                + "'SelectTable(Прайс); LinkColumn(0, 0); LinkColumn(1, 1); LinkColumn(2, 2); ExecuteTransfere()'); "
                + "CREATE TABLE PriceDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerID INT, Comment TEXT); CREATE TABLE PriceRows (DocID INT, NativeID TEXT, NativeName TEXT, Price NUMERIC)</CreateScript></ConfigTableCheck>"
                + Field(62, "PartnerID", 1, "Int32") + Field(63, "email", 0, "String") + Field(64, "OfferDate", 3, "DateTime") + Field(65, "SubjectTemplate", 0, "String") + Field(66, "FileTemplate", 0, "String") + Field(67, "Script", 0, "String")
                + Command(68, 0, "SELECT PartnerID, email, OfferDate, SubjectTemplate, FileTemplate, Script FROM Suppliers")
                + "<ConfigDataTableController><ID>69</ID><DisplayName>Поставщики</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.TableControllerBase</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>PartnerID</PrimaryKey><CommandSelectID>68</CommandSelectID><DataFieldsID>62,63,64,65,66,67</DataFieldsID></ConfigDataTableController>"
                + "<ConfigGingerComponent><ID>70</ID><DisplayName>Прайсы поставщиков</DisplayName><ComponentTypeName>RaltaTec.PriceListDetector, RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props("PartnersControllerID", "69", "EmailFieldName", "email", "CurrentOfferDate", "OfferDate", "SubjectTemplateFieldName", "SubjectTemplate",
                    "AttachmentFileNameTemplate", "FileTemplate", "ScriptFieldName", "Script", "ImportControllerID", "73")
                + "</ComponentProperties></ConfigGingerComponent>"
                + "<ConfigDataTableController><ID>73</ID><DisplayName>Загрузка прайса</DisplayName><AssemblyName>RaltaTec</AssemblyName><ControllerTypeName>RaltaTec.Ginger4.ImportOffersTableControllerGinger4</ControllerTypeName><ControllerProperties>"
                + TestApp.Props("TitleIDFieldName", "DocID", "DataSourceLoaderTypeName", "DataServices.ExcelDataSetReader, DataServices", "CommandTitleCreateID", "74",
                    "DateParameterName", "DocDate", "PartnerIDParameterName", "PartnerID", "TargetTableName", "PriceRows", "CommandAfterID", "75")
                + "</ControllerProperties><DataConnectorID>1</DataConnectorID><CommandSelectID>79</CommandSelectID><DataFieldsID>76,77,78</DataFieldsID></ConfigDataTableController>"
                + Field(76, "NativeID", 0, "String") + Field(77, "NativeName", 0, "String") + Field(78, "Price", 2, "Decimal")
                + Command(74, 1, "INSERT INTO PriceDocs (DocDate, PartnerID, Comment) VALUES (@DocDate, @PartnerID, @Comment)", "DocDate:DateTime", "PartnerID:Int32", "Comment:String")
                // the SQLite connector gives no output parameters: the rows posted with id 0 get the new title's id
                + Command(75, 4, "UPDATE PriceRows SET DocID = (SELECT MAX(DocID) FROM PriceDocs) WHERE DocID = 0")
                + Command(79, 0, "SELECT NativeID, NativeName, Price FROM PriceRows WHERE DocID = -1");
        }

        [Fact]
        public void MailScan_DetectorPicksSupplierPriceList_ImportedIntoDatabaseAndSeen()
        {
            string home = TestApp.NewHome(), supplier = MailBox.NewAdress("supplier");
            GingerAppManager app = Load(home, Scan(supplier));
            // The mail service comes from MailBox.Service as ID 903; IsType fails on another type.
            MailService mail = Assert.IsType<MailService>(app.GetService(903));
            // OfferServiceTests' default workbook, whose rows A-1 to A-3 are the ones expected in
            // PriceRows.
            byte[] prices = File.ReadAllBytes(OfferServiceTests.WriteXlsx(home));
            // Both mails share sender, time and attachment name, and price_today.xlsx fits
            // price*.xlsx. Only the subject differs: this one contains the template word прайс,
            // differing in case only, and 'Новости' does not. Put returns the identifier IsSeen
            // takes.
            string price = MailBox.Put(supplier, "Прайс-лист на сегодня", DateTime.Now.AddMinutes(-5), "price_today.xlsx", prices);
            string other = MailBox.Put(supplier, "Новости", DateTime.Now.AddMinutes(-5), "price_today.xlsx", prices);

            // One scan pass of the mail service with detector #70 configured.
            mail.ExecuteScan();

            // Only the detected price mail is marked seen; the other stays unread.
            Assert.True(MailBox.IsSeen(price));
            Assert.False(MailBox.IsSeen(other));
            System.Data.DataTable rows = new System.Data.DataTable();
            // Joining rows to their title makes the partner come from PriceDocs. A row left at
            // DocID 0 would be missing here, which checks command #75.
            app.GetDataConnector(1).FillTable(rows, "SELECT d.PartnerID, r.NativeID, r.Price FROM PriceRows r JOIN PriceDocs d ON d.DocID = r.DocID ORDER BY r.NativeID");
            // 5400.5 shows the fraction survives the Decimal field.
            Assert.Equal(new[] { "5 A-1 5400.5", "5 A-2 4200", "5 A-3 3100" }, rows.Rows.Cast<System.Data.DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
            // The scan leaves exactly one log file under ScanMailLogs in the home, and it reports
            // the conversion as successful.
            Assert.Contains("успешно преобразован", File.ReadAllText(Directory.GetFiles(Path.Combine(home, "ScanMailLogs")).Single()));
        }
    }
}
