/*
 * Runs the program's online jobs against the server started by the OnlineServer fixture. Start
 * builds an app with the online service as ID 7 plus the given config items, saves the login in
 * that service's settings and loads everything in the needed order. Connector, Component and
 * Command build the XML for a SQLite database, components and parameterised commands. Each test
 * drives one job and checks its effect in the server's data folder, the local database or the
 * app's startup items. Tests that rely on a server file being absent delete it first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.Config;
using Xunit;

namespace RaltaTec.Tests
{
    // The online jobs of RaltaTec against the stand-in, joined as the program joins them: the address is the
    // ZenlaToOnlineAdress application variable (set by the splash), the login the service's user properties.
    public class OnlineServiceTests : IClassFixture<OnlineServer>
    {
        readonly OnlineServer _server;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with an empty
        /// message list. Start passes it to the app as its log.
        /// </summary>
        readonly List<string> _messages = new List<string>();

        public OnlineServiceTests(OnlineServer server)
        {
            _server = server;
        }

        GingerAppManager Start(string configItems, string pass = "demo123", string serviceProperties = "")
        {
            GingerAppManager app = TestApp.Load(TestApp.NewHome(), "<ConfigService><ID>7</ID><DisplayName>ZenlaTo Online</DisplayName><ServiceTypeName>RaltaTec.MobilePMService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + serviceProperties + "</ServiceProperties></ConfigService>" + configItems, _messages);
            app.ApplicationVariables.Add("AppVersion", "2.0.0.0");
            MobilePMUtils.SetMobilePMGingerAppType(app, MobilePMGingerAppType.PC_INSTALLATION);
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_ADRESS, _server.Adress);
            app.Settings.SaveStringProperty(7, "UserName", "demo");
            app.Settings.SaveStringProperty(7, "UserPass", pass);
            // Assemblies load first. CheckDataConnectors must then succeed before services and
            // controllers load, so they start on a database whose table checks have already run.
            app.LoadAssemblies();
            Assert.True(app.CheckDataConnectors());
            app.LoadServices();
            app.LoadDataControllers();
            return app;
        }

        // The SQLite file data.db in the home folder (DataConnectorFile), ID 5, its table checks run at start.
        const string Connector = "<ConfigDataConnector><ID>5</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName>"
            + "<ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties><DatabaseTesterComponentID>38</DatabaseTesterComponentID></ConfigDataConnector>"
            + "<ConfigGingerComponent><ID>38</ID><DisplayName>Проверка БД</DisplayName><ComponentTypeName>DataConnectorFile.TesterDatabaseLite, DataConnectorFile</ComponentTypeName></ConfigGingerComponent>";
        /// <summary>
        /// Menu item 100 is the update entry that the version check's startup item points at
        /// through ConfigID.
        /// </summary>
        const string UpdateMenu = "<ConfigMenuItem><ID>100</ID><DisplayName>Обновить программу</DisplayName><OwnerCategory>0</OwnerCategory><Action>0</Action><DisplayOrder>1</DisplayOrder></ConfigMenuItem>";

        /// <summary>
        /// The type string serves both as display name and as the class name in the program's
        /// assembly. Props turns the name/value pairs into the component's properties.
        /// </summary>
        static string Component(int id, string type, params string[] props)
        {
            return string.Format("<ConfigGingerComponent><ID>{0}</ID><DisplayName>{1}</DisplayName><ComponentTypeName>RaltaTec.{1}, RaltaTec</ComponentTypeName><ComponentProperties>{2}</ComponentProperties></ConfigGingerComponent>",
                id, type, TestApp.Props(props));
        }

        static string Command(int id, int method, string text, params string[] parameters)
        {
            StringBuilder sb = new StringBuilder(string.Format("<ConfigCommand><ID>{0}</ID><DisplayName>К{0}</DisplayName><DataConnectorID>5</DataConnectorID><Method>{1}</Method><Syntax>0</Syntax><CommandText>{2}</CommandText><ParametersID>{3}</ParametersID></ConfigCommand>",
                id, method, text, string.Join(",", parameters.Select((n, i) => (id * 10 + i).ToString()))));
            for (int i = 0; i < parameters.Length; i++)
                sb.AppendFormat("<ConfigParameter><ID>{0}</ID><ParameterName>@{1}</ParameterName><ConfigCommandID>{2}</ConfigCommandID><ValueType>0</ValueType><ParameterDataTypeName>System.String</ParameterDataTypeName></ConfigParameter>", id * 10 + i, parameters[i], id);
            return sb.ToString();
        }

        /// <summary>
        /// Opens a new connection to connector 5 for each query and returns the first column of the
        /// first row.
        /// </summary>
        static object Scalar(GingerAppManager app, string sql)
        {
            using (IDbConnection conn = app.GetDataConnector(5).GetConnection())
            using (IDbCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Where the server keeps an uploaded export for the account or subscriber uid.
        /// </summary>
        string Uploaded(string uid)
        {
            return Path.Combine(_server.Data, "uploads", uid, "export.sqlite");
        }

        // The user answers the save-file dialog with the given file and confirms the rest.
        class SavingUi : TestApp.ConfirmingUi
        {
            readonly string _file;
            public SavingUi(string file) { _file = file; }
            /// <summary>
            /// For SelectFileNameToSave, puts the path into args[1] and returns true with all
            /// arguments as out arguments, so the caller's out parameter receives the file. Every
            /// other call goes to the base class.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName != "SelectFileNameToSave")
                    return base.Invoke(msg);
                object[] args = call.Args;
                args[1] = _file;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(true, args, args.Length, call.LogicalCallContext, call);
            }
        }

        static MobilePMService PM(GingerAppManager app)
        {
            return Assert.IsType<MobilePMService>(app.GetService(7));
        }

        [Fact]
        public void Splash_OnlineAccount_LoadsTheServedConfiguration()
        {
            GingerAppManager app = new GingerAppManager();
            // Address, login and password are set only as application variables, with no
            // configuration loaded yet.
            app.ApplicationVariables.AddNotEmpty(GingerAppManager.PM_ACCOUNT_ADRESS, _server.Adress);
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_LOGIN, "demo");
            app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_PASS, "demo123");
            MobilePMAccount account = MobilePMAccount.CreateFromApplicationVaraiables(app);
            DataSet ds = app.ConfigManager.ProduceConfigDataSet();
            // FillConfigDataSet fills in the configuration the server serves, and
            // ReadRuntimeDataSet then makes it the app's own configuration.
            Assert.True(account.FillConfigDataSet(ds, out string error), error);
            app.ConfigManager.ReadRuntimeDataSet(ds);

            // the same file read as the shipped file project
            GingerAppManager local = new GingerAppManager();
            // The server was started with the same Configuration.xml, so loading it locally must
            // give the same name and the same menu items in the same order.
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(local, new ConfigSourceItem());
            Assert.True(loader.Load(File.ReadAllBytes(Path.Combine(_server.Root, "GingerPM", "Configuration.xml"))));
            Assert.Equal(local.ConfigManager.ConfigurationName, app.ConfigManager.ConfigurationName);
            Assert.NotEmpty(app.ConfigManager.MenuItems);
            Assert.Equal(local.ConfigManager.MenuItems.Select(m => m.DisplayName), app.ConfigManager.MenuItems.Select(m => m.DisplayName));

            // A wrong password fails both the configuration fetch and Check, and Check reports the
            // login error text.
            MobilePMAccount wrong = new MobilePMAccount("demo", "wrong", _server.Adress);
            Assert.False(wrong.FillConfigDataSet(new GingerAppManager().ConfigManager.ProduceConfigDataSet(), out error));
            Assert.False(wrong.Check(out error, out string info));
            Assert.Equal("Неверный логин или пароль", error);
        }

        [Fact]
        public void PMService_StartChecks_VersionSubscriptionDomainNotificationAndCopy()
        {
            // With no stored backup on the server, CheckDBCopy ends with an error-level item.
            File.Delete(Path.Combine(_server.Data, "backups", "1.zip"));
            GingerAppManager app = Start(UpdateMenu, serviceProperties: TestApp.Props("UpdateMenuItemID", "100"));
            MobilePMService pm = PM(app);
            // After Start, the login saved in settings is visible as the account login variable.
            Assert.Equal("demo", app.ApplicationVariables.GetStringOrEmpty(GingerAppManager.PM_ACCOUNT_LOGIN));
            pm.CheckProgramVersion();
            pm.CheckSubscribtionStatus();
            pm.CheckDomain();
            // Three calls yield only two notification items, so the third adds none.
            pm.CheckNotification();
            pm.CheckNotification();
            pm.CheckNotification();
            pm.CheckDBCopy();
            // Items come in call order: version, subscription, domain (the server address), two
            // notifications, then the DB copy. So items[3] is the first notification and items[5]
            // is the copy check.
            StartupItem[] items = app.GetStartupItems();
            Assert.Equal(100, items[0].ConfigID);
            Assert.Equal("Доступная версия приложения 2.5.0.0, текущая версия 2.0.0.0", items[0].Message);
            Assert.Equal(new[] { "Подписка demo действует до 31.12.2030", _server.Adress,
                "Обновлен справочник ароматов: добавлено 2 бренда.", "Подписчик shop2 продлил доступ до 30.06.2030.",
                "Резервная копия базы данных в ZenlaTo Online не сохранялась" }, items.Skip(1).Select(i => i.Message));
            Assert.Equal("ZenlaTo Online", items[3].Title);
            Assert.Equal(MessageLevel.Error, items[5].Level);

            // With a wrong password, SubscribeError is set at load, and the later checks add only
            // the login-failed message.
            GingerAppManager refused = Start(string.Empty, "wrong");
            Assert.Equal("Неверный логин или пароль", PM(refused).SubscribeError);
            PM(refused).CheckProgramVersion();
            PM(refused).CheckSubscribtionStatus();
            Assert.All(refused.GetStartupItems(), i => Assert.Equal(MobilePMAccount.LOGIN_FAILED_MESSAGE, i.Message));
        }
        [Fact]
        public void Backup_OnlineAndFtpAndLocal_RestoreGetsTheOnlineCopyBack()
        {
            // Component 30 backs up connector 5's database file through service 7.
            GingerAppManager app = Start(Connector + Component(30, "MobilePMBackupComponent", "DataConnectorID", "5", "ServicePM", "7"));
            DataConnectorFile.DataConnectorLite db = Assert.IsType<DataConnectorFile.DataConnectorLite>(app.GetDataConnector(5));
            string file = db.GetFileNameDB();
            // Table T with one row sets the content to be saved. The second insert then changes
            // the file after the backup.
            db.ExecuteSQLText("CREATE TABLE T (X INT); INSERT INTO T VALUES (1);");
            MobilePMBackupComponent backup = Assert.IsType<MobilePMBackupComponent>(app.CreateComponent(30));
            backup.Backup();
            Assert.True(backup.ExecuteResult, string.Join("; ", _messages));
            byte[] saved = File.ReadAllBytes(file);
            db.ExecuteSQLText("INSERT INTO T VALUES (2);");
            byte[] changed = File.ReadAllBytes(file);

            // Restore puts the online copy back over the file and keeps the file it replaced as
            // _data.db in the home folder.
            backup.Restore();
            Assert.True(backup.ExecuteResult, string.Join("; ", _messages));
            Assert.Equal(saved, File.ReadAllBytes(file));
            Assert.Equal(changed, File.ReadAllBytes(Path.Combine(app.HomePath, "_data.db")));

            // The stored copy is removed first, so the dated copy CheckDBCopy reports afterwards
            // comes from BackupFtp.
            File.Delete(Path.Combine(_server.Data, "backups", "1.zip"));
            backup.BackupFtp();
            Assert.StartsWith("Резервная копия базы данных сохранена", _messages.Last());
            PM(app).CheckDBCopy();
            Assert.StartsWith("Резервная копия базы данных от ", app.GetStartupItems().Last().Message);

            string local = Path.Combine(app.HomePath, "local.zip");
            // The save dialog is answered with local.zip, and the archive must hold exactly one
            // entry, data.db.
            app.VisualComponentsManager = (IVisualElementManager)new SavingUi(local).GetTransparentProxy();
            backup.BackupLocal();
            Assert.True(backup.ExecuteResult);
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(local))
                Assert.Equal("data.db", Assert.Single(zip.Entries).Name);
        }

        [Fact]
        public void UploadSQLiteExport_FormWithByteCheck_AndFtpForOwnerAllOrSelectedSubscribers()
        {
            // Both the upload component and the online service are pointed at offer service 1.
            GingerAppManager app = Start(OfferServiceTests.ServiceConfig + Component(31, "WebMobileUploadDBComponent", "OfferServiceID", "1", "PMServiceID", "7"),
                serviceProperties: TestApp.Props("OfferServiceID", "1"));
            OfferServiceTests.ImportNew(Assert.IsType<OfferService>(app.GetService(1)), OfferServiceTests.WriteXlsx(app.HomePath));
            string export = Path.Combine(app.HomePath, "export.sqlite");
            WebMobileUploadDBComponent upload = Assert.IsType<WebMobileUploadDBComponent>(app.CreateComponent(31));
            // Execute writes export.sqlite into the home folder and sends it. The server must keep
            // it under uploads/1 byte for byte.
            upload.Execute();
            Assert.True(upload.ExecuteResult, string.Join("; ", _messages));
            Assert.StartsWith("База данных получена", _messages.Last());
            Assert.Equal(File.ReadAllBytes(export), File.ReadAllBytes(Uploaded("1")));

            // The earlier upload is deleted first, so only the FTP path can recreate it.
            File.Delete(Uploaded("1"));
            upload.ExecuteViaFTP();
            Assert.Equal(File.ReadAllBytes(export), File.ReadAllBytes(Uploaded("1")));
            // Selecting subscriber 3 alone creates uploads/3 but not uploads/2. An empty selection
            // then reaches subscriber 2 as well.
            PM(app).UploadSQLiteExportFile(false, "3");
            Assert.True(File.Exists(Uploaded("3")));
            Assert.False(File.Exists(Uploaded("2")));
            PM(app).UploadSQLiteExportFile(false, string.Empty);
            Assert.Equal(File.ReadAllBytes(export), File.ReadAllBytes(Uploaded("2")));
            Assert.StartsWith("База данных получена", _messages.Last());
        }

        [Fact]
        public void Subscribers_ImportedThenAddedEditedDeleted()
        {
            // Table check 39 creates Clients. Command 40 counts rows with a login, command 41
            // inserts a login with its subscriber ID, and component 36 runs both.
            GingerAppManager app = Start(Connector
                + "<ConfigTableCheck><ID>39</ID><DataConnectorID>5</DataConnectorID><TableName>Clients</TableName><CreateScript>CREATE TABLE Clients (Login TEXT, PMID TEXT)</CreateScript></ConfigTableCheck>"
                + Command(40, 7, "SELECT COUNT(*) FROM Clients WHERE Login = @Login", "Login")
                + Command(41, 4, "INSERT INTO Clients (Login, PMID) VALUES (@Login, @SubscribeID)", "Login", "SubscribeID")
                + Component(36, "MobilePMSubscriberInportComponent", "CheckExistanceCommand", "40", "ImportCommand", "41"));
            IGingerExecutableComponent import = Assert.IsType<MobilePMSubscriberInportComponent>(app.CreateComponent(36));
            import.Execute();
            import.Execute();
            Assert.True(import.ExecuteResult, string.Join("; ", _messages));
            // Sorted by login and joined, each subscriber's login is paired with its ID from the
            // server.
            Assert.Equal("shop1:2,shop2:3", Scalar(app, "SELECT group_concat(Login || ':' || PMID) FROM (SELECT * FROM Clients ORDER BY Login)"));

            MobilePMSubscribeManager manager = MobilePMAccount.CreateFromApplicationVaraiables(app).GetSubscribers();
            List<string> errors = new List<string>();
            // Errors are collected from the OnError event for the duplicate check below.
            manager.OnError += (s, e) => errors.Add(e.Value);
            MobilePMSubsribe added = manager.AddSubsribe("shop9", "p9");
            Assert.Equal("shop9", added.Login);
            // A login that differs only in letter case counts as taken: null is returned and
            // exactly one error is raised.
            Assert.Null(manager.AddSubsribe("SHOP9", "x"));
            Assert.Equal("Логин SHOP9 уже занят", errors.Single());
            // After the rename, Fill reloads the list. The old login is gone, and the new login
            // and password pass Check against the server.
            Assert.True(manager.EditSubscribe(added, "shop9x", "p10"));
            Assert.True(manager.Fill());
            Assert.Null(manager.Find("shop9"));
            Assert.True(new MobilePMAccount("shop9x", "p10", _server.Adress).Check(out string error, out string info), error);
            // After the delete, only the two imported subscribers remain.
            Assert.True(manager.DeleteSubscribe(added.SubscribeID));
            Assert.True(manager.Fill());
            Assert.Equal(new[] { "shop1", "shop2" }, manager.List.Select(i => i.Login));
        }

        [Fact]
        public void Orders_OfAccountAndSubscriber_ReadImportedAndCleaned()
        {
            GingerAppManager app = Start(OfferServiceTests.ServiceConfig);
            OfferService offers = Assert.IsType<OfferService>(app.GetService(1));
            IOfferDocument priceList = OfferServiceTests.ImportNew(offers, OfferServiceTests.WriteXlsx(app.HomePath));
            MobilePMAccount account = MobilePMAccount.CreateFromApplicationVaraiables(app);
            // The account's own order has two rows. CheckExistance matches them to price list rows
            // before ImportMobilePMOrder writes quantities 2 and 1, leaving the third row at 0.
            MobilePMOrderDocument own = new MobilePMOrderDocument(account);
            Assert.True(own.Load(account), own.LastError);
            Assert.Equal(new[] { "Chanel Chance EDT 100ml", "Dior Sauvage EDP 60 ml" }, own.Rows.Select(r => r.NativeName));
            own.CheckExistance(offers);
            Assert.True(offers.ImportMobilePMOrder(own), string.Join("; ", _messages));
            Assert.Equal(new[] { 2m, 1m, 0m }, priceList.Rows.Select(r => r.OrderQuantaty));
            // Clearing the order on the server leaves nothing for Reload to read.
            Assert.True(own.ClearOrderRows());
            Assert.True(own.Reload());
            Assert.Empty(own.Rows);

            MobilePMOrderDocument sub = new MobilePMOrderDocument(account);
            // Subscriber 2's order has one row of quantity 3. Loading unknown subscriber 4 fails,
            // with a not-found text in LastError.
            Assert.True(sub.Load(account, "2"), sub.LastError);
            Assert.Equal(3, Assert.Single(sub.Rows).Quantaty);
            Assert.True(sub.ClearOrderRows("2"));
            Assert.True(sub.Reload());
            Assert.Empty(sub.Rows);
            Assert.False(sub.Load(account, "4"));
            Assert.Equal("Подписчик 4 не найден", sub.LastError);
        }

        [Fact]
        public void OffersCheck_CountsOtherCompaniesPriceListsFromNewSuppliers()
        {
            // One partner row is created locally and exposed through table controller 47 and
            // partner service 8. Component 35 reads partners through service 8 and offers through
            // service 1, and must report 1.
            GingerAppManager app = Start(OfferServiceTests.ServiceConfig + Connector
                + "<ConfigTableCheck><ID>45</ID><DataConnectorID>5</DataConnectorID><TableName>Partners</TableName><CreateScript>CREATE TABLE Partners (PartnerID INTEGER PRIMARY KEY, PartnerName TEXT, EMail TEXT); "
                + "INSERT INTO Partners VALUES (1, 'Арома-Трейд', 'sales@aroma-trade.test')</CreateScript></ConfigTableCheck>"
                + Command(46, 0, "SELECT PartnerID, PartnerName, EMail FROM Partners")
                + "<ConfigDataTableController><ID>47</ID><DisplayName>Поставщики</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>5</DataConnectorID><PrimaryKey>PartnerID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>46</CommandSelectID></ConfigDataTableController>"
                + "<ConfigService><ID>8</ID><DisplayName>Поставщики</DisplayName><ServiceTypeName>GingerCore.PartnerService, GingerCore</ServiceTypeName><ServiceProperties>" + TestApp.Props("TableControllerID", "47") + "</ServiceProperties></ConfigService>"
                + Component(35, "MobilePMOffersCheckComponent", "PartnerServiceID", "8", "OfferServiceID", "1"));
            IGingerExecutableComponent check = Assert.IsType<MobilePMOffersCheckComponent>(app.CreateComponent(35));
            check.Execute();
            Assert.True(check.ExecuteResult, string.Join("; ", _messages));
            Assert.Equal("В сервисе ZenlaTo Online предложений от новых поставщиков: 1.", Assert.Single(app.GetStartupItems()).Message);
        }

        [Fact]
        public void VersionCheck_AndUpdateDownloadedFromTheService()
        {
            GingerAppManager app = Start(UpdateMenu + Component(32, "CheckVersionFromPMComponent", "UpdateMenuItemID", "100")
                + Component(33, "WebMobileUpdateExeComponent", "WebAdress", _server.Adress + "/download/GingerPMSetup.exe", "FileNameToExecute", "GingerPMSetup.exe", "UseAccount", "true"));
            // ExecuteComponentOnContect creates component 32 and calls its Execute. The single
            // startup item points at menu 100 and names both versions.
            Assert.True(app.ExecuteComponentOnContect(32, new GingerContext(), "Execute"));
            StartupItem item = Assert.Single(app.GetStartupItems());
            Assert.Equal(100, item.ConfigID);
            Assert.Equal("Доступная версия приложения 2.5.0.0, текущая версия 2.0.0.0", item.Message);

            // The downloaded setup lands in PMOnlineDownloadUpdates under the home folder and must
            // match the server's file byte for byte.
            app.ExecuteComponentOnContect(33, new GingerContext(), "Execute");
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.Data, "download", "GingerPMSetup.exe")),
                File.ReadAllBytes(Path.Combine(app.HomePath, "PMOnlineDownloadUpdates", "GingerPMSetup.exe")));
        }

        [Fact]
        public void CheckDatabase_RunsTheScriptTheServiceGives()
        {
            GingerAppManager app = Start(Connector + Component(34, "MobilePMCheckDatabaseComponent", "DataConnectorID", "5"));
            IGingerExecutableComponent check = Assert.IsType<MobilePMCheckDatabaseComponent>(app.CreateComponent(34));
            // The script the server returns must create PMOnlineCheck in the local database,
            // holding a row named checked.
            check.Execute();
            Assert.True(check.ExecuteResult, string.Join("; ", _messages));
            Assert.Equal("checked", Scalar(app, "SELECT Name FROM PMOnlineCheck"));
        }

        [Fact]
        public void Catalogue_RestartedFromTheService_TranslationAndExceptionPushedBack()
        {
            // Five list controllers with IDs 60 to 64 by index, each bound to service 9, whose
            // properties name them in the same order.
            string lists = string.Join(string.Empty, new[] { "BrandPMCollection", "GenderPMCollection", "ConcPMCollection", "PackPMCollection", "FlankerPMCollection" }.Select((t, i) =>
                string.Format("<ConfigDataListController><ID>{0}</ID><DisplayName>{1}</DisplayName><ComponentTypeName>RaltaTec.Models.{1}, RaltaTec</ComponentTypeName><ComponentProperties>{2}</ComponentProperties></ConfigDataListController>",
                    60 + i, t, TestApp.Props("ParfumServiceID", "9"))));
            GingerAppManager app = Start(lists + "<ConfigService><ID>9</ID><DisplayName>Парфюмерия</DisplayName><ServiceTypeName>RaltaTec.ParfumService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("BrandsPMDataListID", "60", "GenderPMDataListID", "61", "ConcentreesPMDataListID", "62", "PacksPMDataListID", "63", "FlankerPMDataListID", "64") + "</ServiceProperties></ConfigService>");
            ParfumService parfum = Assert.IsType<ParfumService>(app.GetService(9));
            // Each Restart call reloads one list from the server.
            parfum.RestartBrands();
            parfum.RestartGender();
            parfum.RestartConcentrees();
            parfum.RestartPacks();
            parfum.RestartFlankers();
            Assert.Equal(new[] { "Chanel", "Dior", "Gucci" }, parfum.BrandsPM.Select(b => b.name));
            // The name index also holds translated names: the Cyrillic key returns the same object
            // as ID 160.
            Assert.Same(parfum.BrandsPM.Find(160), parfum.BrandsPM.IndexNames["Диор"]);
            Assert.Equal("Sauvage", Assert.Single(parfum.GetZenlaToLines(160)).line);
            Assert.Equal(new[] { "female", "male", "unisex" }, parfum.GendersPM.Select(g => g.name));
            Assert.Equal("eau de parfum", parfum.ConcentreesPM.IndexNames["edp"].name);
            Assert.Equal(new[] { "tester", "mini" }, parfum.PacksPM.Select(p => p.name));
            Assert.Equal(new[] { "intense", "sport" }, parfum.FlankersPM.Select(f => f.name));
            Assert.Equal("Chanel", PM(app).GetAromatInfo(610).designer);

            Models.PackPM tester = parfum.PacksPM.Find(1);
            // AppendSynonim sends the synonym to the server, and the reset re-reads the pack. The
            // synonym then appearing in translations shows the server stored it.
            Assert.True(parfum.AppendSynonim(tester, "тестер б/к"));
            Assert.True(parfum.ResetZenlaToPack(tester));
            Assert.Contains("тестер б/к", tester.translations);
            Models.LinePM chance = parfum.GetZenlaToLines(30).First();
            Assert.True(parfum.AppendException(chance, "Chance Eau Tendre"));
            Assert.True(parfum.ResetZenlaToLine(chance));
            Assert.Equal(new[] { "Chance Eau Tendre" }, chance.exceptions);
            // A second delete returns false because the exception is already gone, and the reset
            // then shows an empty list.
            Assert.True(parfum.DeleteException(chance, "Chance Eau Tendre"));
            Assert.False(parfum.DeleteException(chance, "Chance Eau Tendre"));
            Assert.True(parfum.ResetZenlaToLine(chance));
            Assert.Empty(chance.exceptions);
        }

        [Fact]
        public void RestoreLocal_ArchiveOfOneDatabase_ReportsSuccess()
        {
            GingerAppManager app = Start(Connector + Component(30, "MobilePMBackupComponent", "DataConnectorID", "5", "ServicePM", "7"));
            string file = Assert.IsType<DataConnectorFile.DataConnectorLite>(app.GetDataConnector(5)).GetFileNameDB();
            // A zip of a folder holding only a copy of data.db. The queued path answers the
            // restore's open-file dialog.
            string dir = Directory.CreateDirectory(Path.Combine(app.HomePath, "copy")).FullName;
            File.Copy(file, Path.Combine(dir, "data.db"));
            string local = Path.Combine(app.HomePath, "local.zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(dir, local);
            TestApp.ConfirmingUi.Files.Enqueue(local);
            MobilePMBackupComponent backup = Assert.IsType<MobilePMBackupComponent>(app.CreateComponent(30));
            backup.RestoreLocal();
            Assert.True(backup.ExecuteResult, string.Join("; ", _messages));
        }

        [Fact]
        public void Upload_ServerUnreachable_EndsWithErrorStatus()
        {
            string file = Path.Combine(Directory.CreateDirectory(TestApp.NewHome()).FullName, "export.sqlite");
            File.WriteAllText(file, "db");
            // Nothing listens on loopback port 1, so the upload must end in Error status.
            MobilePMSender sender = new MobilePMSender { Account = new MobilePMAccount("demo", "demo123", "http://127.0.0.1:1"), OutputFileName = file };
            sender.Upload();
            Assert.Equal(StatusClient.Error, sender.GetStatus());
        }

        [Fact]
        public void Upload_ZippedTwiceBySameSender_BothReachTheServer()
        {
            string file = Path.Combine(Directory.CreateDirectory(TestApp.NewHome()).FullName, "export.sqlite");
            // The content starts with the SQLite file header. The same sender uploads twice as
            // zip, and both uploads must report Ok, with Error as the failure message.
            File.WriteAllText(file, "SQLite format 3\0 tables");
            MobilePMSender sender = new MobilePMSender { Account = new MobilePMAccount("demo", "demo123", _server.Adress), OutputFileName = file };
            sender.Upload(MobilePMExportDBFileFormat.zip);
            Assert.True(sender.GetStatus() == StatusClient.Ok, sender.Error);
            sender.Upload(MobilePMExportDBFileFormat.zip);
            Assert.True(sender.GetStatus() == StatusClient.Ok, sender.Error);
        }

        [Fact]
        public void Catalogue_PackSynonymDeleted_NoLongerFindsThePack()
        {
            GingerAppManager app = Start("<ConfigDataListController><ID>63</ID><DisplayName>PackPMCollection</DisplayName><ComponentTypeName>RaltaTec.Models.PackPMCollection, RaltaTec</ComponentTypeName><ComponentProperties>"
                + TestApp.Props("ParfumServiceID", "9") + "</ComponentProperties></ConfigDataListController><ConfigService><ID>9</ID><DisplayName>Парфюмерия</DisplayName><ServiceTypeName>RaltaTec.ParfumService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + TestApp.Props("PacksPMDataListID", "63") + "</ServiceProperties></ConfigService>");
            ParfumService parfum = Assert.IsType<ParfumService>(app.GetService(9));
            parfum.RestartPacks();
            Models.PackPM tester = parfum.PacksPM.Find(1);
            // Once the synonym is sent and the pack reset, the name index finds the pack by it.
            // After a delete and another reset, the key is gone.
            Assert.True(parfum.AppendSynonim(tester, "пробник"));
            Assert.True(parfum.ResetZenlaToPack(tester));
            Assert.Same(tester, parfum.PacksPM.IndexNames["пробник"]);
            Assert.True(parfum.DeleteSynonim(tester, "пробник"));
            Assert.True(parfum.ResetZenlaToPack(tester));
            Assert.False(parfum.PacksPM.IndexNames.ContainsKey("пробник"));
        }
    }
}
