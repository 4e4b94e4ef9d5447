/*
 * Exercises the file-based SQLite connector and the pieces built on it: table controllers, entity
 * managers, bulk insert, upsert, documents, a stock service, structure checks, vacuum and export.
 * They run against the configuration in TestConfig.xml. Each test gets a fresh home directory, so
 * the database file data.db starts out missing. The constructor loads the configuration into a
 * GingerAppManager rooted there, and Dispose removes the whole directory. Most tests first call
 * CheckDataConnectors, which the first test shows is what creates the database. Commands,
 * controllers and fields are then reached by their numeric IDs, and some tests add configuration
 * entries at runtime.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using DataConnectorFile;
using GingerCore;
using GingerCore.Config;
using Mono.Data.Sqlite;
using Xunit;

public class DataConnectorLiteTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens. xUnit builds a new instance for every
    /// test, so no two tests share a database file.
    /// </summary>
    readonly string _home = Path.Combine(Path.GetTempPath(), "dcf" + Guid.NewGuid().ToString("N"));
    readonly GingerAppManager _app = new GingerAppManager();

    public DataConnectorLiteTests()
    {
        Directory.CreateDirectory(_home);
        // The home path is set both here and in the source item below. The first test expects the
        // connector's database at home/data.db, and the second connector later names only
        // "store.db".
        _app.SetHomePath(_home);
        // TestConfig.xml is read from the test output directory, so the build must copy it there.
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestConfig.xml");
        ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
        loader.SetAppManager(_app, new ConfigSourceItem { DisplayName = "test", SourceType = ConfigSourceType.fileProject, Adress = file, HomePath = _home });
        // The loader takes the file's raw bytes. If loading fails, the assertion message carries
        // the manager's log.
        Assert.True(loader.Load(File.ReadAllBytes(file)), _app.GetLogString());
    }

    public void Dispose()
    {
        // The recursive delete also removes any database, store or export files that tests wrote
        // under the home directory.
        Directory.Delete(_home, true);
    }

    [Fact]
    public void StartCreatesDatabaseWithTables()
    {
        // Before CheckDataConnectors runs, the data.db file does not exist yet, so TestConnection
        // is expected to report false.
        DataConnectorLite dc = (DataConnectorLite)_app.GetDataConnector(1);
        Assert.False(dc.TestConnection());
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        Assert.True(dc.TestConnection());
        Assert.Equal(Path.Combine(_home, "data.db"), dc.GetFileNameDB());
        Assert.True(File.Exists(dc.GetFileNameDB()));
        // Assert.Equal compares arrays in order, so the native table list must come back sorted by
        // name: DocRows, Docs, Goods.
        Assert.Equal(new[] { "DocRows", "Docs", "Goods" }, Array.ConvertAll(dc.GetNativeInfoTables(), t => t.TableName));
        // A NativeInfoTable built from just a table name is enough to ask for that table's
        // columns.
        Assert.Contains(dc.GetNativeInfoColumns(new NativeInfoTable("Goods")), c => c.ColumnName == "Quant");
    }

    /// <summary>
    /// Builds one goods row as a context. Name comes from the constructor and Price and Quant are
    /// added after it; the key ID is left for the database to assign.
    /// </summary>
    static GingerContext Goods(string name, decimal price, int quant)
    {
        GingerContext context = new GingerContext("Name", name);
        context.Add("Price", price);
        context.Add("Quant", quant);
        return context;
    }

    [Fact]
    public void TableControllerBrowsesAndWritesThroughConfiguredCommands()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        // The null is cast to GingerContext to pick that overload of GetDataController. Controller
        // 20 is the configured table controller over goods.
        IDataTableController tc = (IDataTableController)_app.GetDataController(20, (GingerContext)null);
        Assert.True(tc != null, _app.GetLogString());
        GingerContext rose = Goods("Rose", 10.5m, 2);
        Assert.True(tc.Add(rose), _app.GetLogString());
        // Add writes the new key back into the context. In an empty table the first row gets 1 and
        // the second gets 2, both as long, not int.
        Assert.Equal(1L, rose["ID"]);
        GingerContext lily = Goods("Lily", 3m, 4);
        Assert.True(tc.Add(lily), _app.GetLogString());
        Assert.Equal(2L, lily["ID"]);

        IGingerDataObjectsCollection view = tc.CreateView();
        Assert.Equal(2, view.Count);
        // Index 1 of the view is the second row added, so the view keeps insertion order.
        Assert.Equal("Lily", view.GetValue("Name", 1));

        // The update context starts from the stored row, found by its long key 1, so it carries
        // every column; only Name is then set to the new value.
        GingerContext update = new GingerContext(tc.Table.Rows.Find(1L));
        update.Add("Name", "Rosa");
        Assert.True(tc.Update(update), _app.GetLogString());
        // Delete needs nothing but the key value.
        Assert.True(tc.Delete(new GingerContext("ID", 2L)), _app.GetLogString());

        // Command 10 reads goods straight from the database. One renamed row left proves the
        // update and delete reached the file, not just the in-memory table.
        DataTable stored = _app.ExecuteSelectCommand(10, new GingerContext());
        Assert.Equal(1, stored.Rows.Count);
        Assert.Equal("Rosa", stored.Rows[0]["Name"]);

        GingerEntityManager goods = new GingerEntityManager();
        // Entity 25 binds to controller 20, with ID as the key and Name as the display value.
        // Filtering by Name "Rosa" must yield exactly one item, displayed as "Rosa".
        Assert.True(goods.SetAppManager(_app, new ConfigEntityInfo { ID = 25, DisplayName = "Товары", DataControllerID = 20, KeyDataPropertyName = "ID", DisplayDataPropertyName = "Name" }));
        Assert.Equal("Rosa", Assert.Single(goods.GetItems("Name", "Rosa")).DisplayName);
        GingerEntityManager unbound = new GingerEntityManager();
        // An entity with no DataControllerID still binds successfully, but it returns no items.
        Assert.True(unbound.SetAppManager(_app, new ConfigEntityInfo { ID = 26, DisplayName = "Без данных", KeyDataPropertyName = "ID" }));
        Assert.Empty(unbound.GetItems());
    }

    [Fact]
    public void TableControllerImportSavesTheImportedRows()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        // Each entry is a column name and a .NET type name split at the colon. The first one, ID,
        // becomes the auto-increment field, with field ID 71; the rest follow as 72 to 74.
        string[] columns = { "ID:System.Int64", "Name:System.String", "Price:System.Decimal", "Quant:System.Int32" };
        for (int i = 0; i < columns.Length; i++)
        {
            string[] nameType = columns[i].Split(':');
            _app.ConfigManager.DataFields.Add(new ConfigDataField { ID = 71 + i, DisplayName = nameType[0], ColumnName = nameType[0], DataTypeName = nameType[1], AutoIncreament = i == 0, ConfigManager = _app.ConfigManager });
        }
        // Builds the controller at runtime. It loads on start, selects with command 10, inserts
        // with command 12, and uses the four fields listed in DataFieldsID, which match the IDs
        // added above.
        _app.ConfigManager.DataTableControllers.Add(new ConfigDataTableController { ID = 70, DisplayName = "Товары", ControllerTypeName = typeof(GingerCore.Data.TableController).AssemblyQualifiedName, DataConnectorID = 1, PrimaryKey = "ID", LoadModel = DataLoadModel.onStart, CommandSelectID = 10, CommandInsertID = 12, DataFieldsID = "71,72,73,74", ConfigManager = _app.ConfigManager });
        GingerCore.Data.TableController tc = (GingerCore.Data.TableController)_app.GetDataController(70, (GingerContext)null);
        Assert.True(tc.LoadData(), _app.GetLogString());
        // The source table has no ID column, so the keys of the imported rows come from the
        // database.
        DataTable source = new DataTable();
        source.Columns.Add("Name");
        source.Columns.Add("Price", typeof(decimal));
        source.Columns.Add("Quant", typeof(int));
        source.Rows.Add("Rose", 10.5m, 2);
        source.Rows.Add("Lily", 3m, 4);

        tc.Import(source);

        // Two rows in the database and two in the controller's table show the import both stored
        // the rows and kept them loaded.
        Assert.Equal(2, _app.ExecuteSelectCommand(10, new GingerContext()).Rows.Count);
        Assert.Equal(2, tc.Table.Rows.Count);
    }

    [Fact]
    public void BulkPostScalarReaderAndUpsert()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        DataTable source = new DataTable();
        source.Columns.Add("ID", typeof(int));
        source.Columns.Add("Name", typeof(string));
        source.Columns.Add("Price", typeof(decimal));
        source.Columns.Add("Quant", typeof(int));
        source.Rows.Add(99, "Iris", 2m, 5);
        source.Rows.Add(98, "Tulip", 1m, 10);
        // Command 16 inserts the whole source table in one call.
        Assert.True(_app.ExecuteInsertCommand(_app.ConfigManager.Commands.Find(16), source), _app.GetLogString());
        // The expected 20 matches the two rows' price times quantity: 2 × 5 + 1 × 10.
        Assert.Equal(20m, Convert.ToDecimal(_app.ExecuteScalar(15, new GingerContext())));
        DataTable loaded = new DataTable();
        // ReloadDataTable fills an empty table with the result of command 10.
        Assert.True(_app.ReloadDataTable(loaded, 10), _app.GetLogString());
        Assert.Equal(2, loaded.Rows.Count);

        DataTable changes = new DataTable();
        changes.Columns.Add("Name", typeof(string));
        changes.Columns.Add("Price", typeof(decimal));
        changes.Rows.Add("Iris", 4m);
        changes.Rows.Add("Peony", 7m);
        // The upsert takes the insert command 12, the update command 13, the existence check 17
        // and the key field name ID. The change rows themselves carry only Name and Price.
        Assert.True(_app.ExecuteUpset(_app.ConfigManager.Commands.Find(12), _app.ConfigManager.Commands.Find(13),
            _app.ConfigManager.Commands.Find(17), "ID", changes), _app.GetLogString());

        // The reader is expected to return three rows in this order: Iris with ID 1 and its price
        // changed to 4, then Tulip, then the new Peony.
        using (IDataReader reader = _app.ExecuteReader(10, new GingerContext()))
        {
            Assert.True(reader.Read());
            Assert.Equal(1L, reader["ID"]);
            Assert.Equal(4m, reader["Price"]);
            Assert.True(reader.Read());
            Assert.Equal("Tulip", reader["Name"]);
            Assert.True(reader.Read());
            Assert.Equal("Peony", reader["Name"]);
            Assert.False(reader.Read());
        }
    }

    // The upsert component with no source table name set takes the table the file import puts under "ImportTable".
    [Fact]
    public void UpsetComponentWithoutSourceNameTakesImportTable()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        // The properties set insert, update and existence-check commands and the key field, but no
        // source table name, which leaves the component to fall back on "ImportTable".
        _app.ConfigManager.Components.Add(new ConfigGingerComponent { ID = 18, DisplayName = "Запись товаров", ComponentTypeName = typeof(UpsetFromDataTableComponent).AssemblyQualifiedName, ConfigManager = _app.ConfigManager,
            ComponentProperties = "<Properties><InsertCommandID>12</InsertCommandID><UpdateCommandID>13</UpdateCommandID><CheckExistanceCommandID>17</CheckExistanceCommandID><KeyValueField>ID</KeyValueField></Properties>" });
        UpsetFromDataTableComponent post = (UpsetFromDataTableComponent)_app.CreateComponent(18);
        DataTable table = new DataTable();
        table.Columns.Add("Name", typeof(string));
        table.Rows.Add("Iris");
        // The table goes into the component's execute context under the same key name that a file
        // import uses.
        post.ExecuteContext.Add("ImportTable", table);
        post.Execute();
        // Execute returns nothing, so success is read from ExecuteResult.
        Assert.True(post.ExecuteResult, _app.GetLogString());
        Assert.Equal("Iris", _app.ExecuteSelectCommand(10, new GingerContext()).Rows[0]["Name"]);
    }

    [Fact]
    public void DocumentWithRowsIsSavedAndReadBack()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        // DocumentCreateEmpty gives an unbound controller. SetAppManager ties it to document
        // config 40, and that must happen before New.
        DocumentController doc = (DocumentController)_app.DocumentCreateEmpty(40);
        Assert.True(doc.SetAppManager(_app, _app.ConfigManager.Documents.Find(40)), _app.GetLogString());
        Assert.True(doc.New(new GingerContext("Title", "Заказ")), _app.GetLogString());
        // The first child data controller holds the document's rows.
        IDataTableController rows = (IDataTableController)doc.GetChildDataControllers()[0];
        GingerContext row = new GingerContext("Name", "Rose");
        row.Add("Price", 10.5m);
        Assert.True(rows.Add(row), _app.GetLogString());
        // The second row sets only Name, leaving Price unset.
        Assert.True(rows.Add(new GingerContext("Name", "Lily")), _app.GetLogString());
        // The title changes after New, so the reloaded value shows that SaveData wrote the later
        // value.
        doc.ValuesController.SetContextValues(new GingerContext("Title", "Заказ 7"));
        Assert.True(doc.SaveData(), _app.GetLogString());

        // The document is read back by its ID into a new object, so the checks below come from
        // storage.
        IGingerDocument loaded = _app.GetDocument(40, doc.DocumentID);
        Assert.True(loaded != null, _app.GetLogString());
        Assert.Equal("Заказ 7", loaded.ValuesController["Title"].Value);
        DataTable loadedRows = ((IDataTableController)loaded.GetChildDataControllers()[0]).Table;
        Assert.Equal(2, loadedRows.Rows.Count);
        // Rows come back in the order they were added.
        Assert.Equal(10.5m, loadedRows.Rows[0]["Price"]);
        Assert.Equal("Lily", loadedRows.Rows[1]["Name"]);

        // DocumentsCase loads several documents of config 40 at once. It takes the IDs as ints,
        // hence the conversion.
        GingerCore.Data.DocumentsCase<IGingerDocument> docs = new GingerCore.Data.DocumentsCase<IGingerDocument>(_app, 40);
        docs.Load(new[] { Convert.ToInt32(doc.DocumentID) });
        Assert.Equal("Заказ 7", Assert.Single(docs).ValuesController["Title"].Value);
    }

    // A warehouse column of the stock service counts the units of its own warehouse.
    [Fact]
    public void MultiStorRemainsFieldCountsItsWarehouse()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        // Three register rows for product 7: one in warehouse 1 and two in warehouse 2.
        Assert.True(((DataConnectorLite)_app.GetDataConnector(1)).ExecuteSQLText("CREATE TABLE Reg (ID INTEGER, RowID INT, ProductID INT, Price NUMERIC, StorID INT); INSERT INTO Reg VALUES (1, 1, 7, 2, 1), (2, 1, 7, 2, 2), (3, 1, 7, 2, 2)"));
        _app.ConfigManager.Commands.Add(new ConfigCommand { ID = 80, DisplayName = "Остатки", DataConnectorID = 1, CommandText = "SELECT ID, RowID, ProductID, Price, StorID FROM Reg", ConfigManager = _app.ConfigManager });
        // The service reads its register through command 80, passed as the
        // SelectRegisterFreeCommandID property.
        _app.ConfigManager.Services.Add(new ConfigService { ID = 81, DisplayName = "Склады", ServiceTypeName = typeof(MultiStorService).AssemblyQualifiedName, ServiceProperties = "<Properties><SelectRegisterFreeCommandID>80</SelectRegisterFreeCommandID></Properties>", ConfigManager = _app.ConfigManager });
        _app.LoadServices();
        // The services are loaded and the service's start methods are run before the field asks
        // for any value.
        _app.GetService(81).RunStartWorkMethods();
        DataFieldMultiStorRemains remains = new DataFieldMultiStorRemains { StorServiceID = 81, StorID = 2, FieldSet = new DataFieldSet(_app) };
        // Warehouse 2 has two register rows for product 7, hence the expected 2.
        Assert.Equal(2, remains.GetCalculatedValue(new GingerContext("ProductID", 7)));
    }

    [Fact]
    public void StartReportsMissingColumnOfExistingDatabase()
    {
        // Creates data.db before the check runs, with a Goods table that lacks the configured
        // Quant column.
        using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(_home, "data.db")))
        {
            connection.Open();
            new SqliteCommand("CREATE TABLE Goods (ID INTEGER PRIMARY KEY, Name TEXT, Price NUMERIC); CREATE TABLE Docs (DocID INTEGER PRIMARY KEY); CREATE TABLE DocRows (RowID INTEGER PRIMARY KEY)", connection).ExecuteNonQuery();
        }
        // The check reports failure for the existing database, and the log names the ALTER TABLE
        // statement for the missing column.
        Assert.False(_app.CheckDataConnectors());
        Assert.Contains("ALTER TABLE Goods ADD COLUMN Quant INT", _app.GetLogString());
    }

    // Filling the structure checks from a second database with a table of the same name makes checks of its own.
    [Fact]
    public void TableChecksFilledFromASecondDatabaseAreItsOwn()
    {
        // A second connector, ID 50, uses its own file store.db under the home directory.
        _app.ConfigManager.DataConnectors.Add(new ConfigDataConnector { ID = 50, DisplayName = "Склад", AssemblyName = "DataConnectorFile", ConnectorTypeName = "DataConnectorFile.DataConnectorLite", ConnectionProperties = "<Properties><FileName>store.db</FileName></Properties>", ConfigManager = _app.ConfigManager });
        DataConnectorLite store = (DataConnectorLite)_app.GetDataConnector(50);
        // This database's Goods table has a Weight column that the loaded configuration does not
        // describe.
        Assert.True(store.ExecuteSQLText("CREATE TABLE Goods (ID INTEGER PRIMARY KEY, Weight NUMERIC)"), _app.GetLogString());

        _app.FillTableCheckers(store);

        Assert.Contains(_app.ConfigManager.TableCheckers, tc => tc.DataConnectorID == 50 && tc.TableName == "Goods");
        // Weight must not be added to the existing table check with ID 3, even though that check's
        // table may share the name.
        Assert.DoesNotContain(_app.ConfigManager.ColumnCheckers, cc => cc.ConfigTableCheckID == 3 && cc.ColumnName == "Weight");
    }

    [Fact]
    public void VacuumShrinksTheFileNamedForBackup()
    {
        Assert.True(_app.CheckDataConnectors(), _app.GetLogString());
        IDataConnector dc = _app.GetDataConnector(1);
        // Both calls go through reflection on the runtime type. Passing the Type array picks the
        // one-string ExecuteSQLText overload rather than the one that takes a connection.
        string fileName = (string)dc.GetType().GetMethod("GetFileNameDB").Invoke(dc, null);
        // Inserting a 1,000,000-byte zero blob and then dropping its table leaves the file large
        // but mostly free pages.
        dc.GetType().GetMethod("ExecuteSQLText", new Type[] { typeof(string) }).Invoke(dc, new object[] { "CREATE TABLE Big (Data BLOB); INSERT INTO Big VALUES (zeroblob(1000000)); DROP TABLE Big;" });
        long before = new FileInfo(fileName).Length;
        using (IDbConnection conn = dc.GetConnection())
        {
            conn.Open();
            // VACUUM runs through the overload that takes an already opened connection.
            dc.ExecuteSQLText("VACUUM;", conn);
        }
        // After VACUUM the file must be under a tenth of its earlier size.
        Assert.True(new FileInfo(fileName).Length < before / 10);
    }

    [Fact]
    public void CreatDBWritesDataSetIntoNewFile()
    {
        DataSet data = new DataSet();
        DataTable heads = data.Tables.Add("Heads");
        // Heads gets DocID as its primary key, while Rows has no key at all.
        heads.PrimaryKey = new[] { heads.Columns.Add("DocID", typeof(int)) };
        heads.Columns.Add("PartnerName", typeof(string));
        heads.Rows.Add(5, "Поставщик");
        DataTable rows = data.Tables.Add("Rows");
        rows.Columns.Add("Price", typeof(decimal));
        rows.Rows.Add(12.5m);
        rows.Rows.Add(3m);
        string fileName = Path.Combine(_home, "export.sqlite");
        // The target file already exists with other content, and CreatDB is expected to replace
        // it.
        File.WriteAllText(fileName, "old");
        // CreatDB is static and is found through the factory-created type, so Invoke gets a null
        // target.
        MethodInfo creatDB = _app.Factory.CreateType("DataConnectorFile.DataConnectorLite", null).GetMethod("CreatDB");
        ErrorMessageHandler handler = new ErrorMessageHandler();
        Assert.Equal(true, creatDB.Invoke(null, new object[] { fileName, data, handler }));

        using (SqliteConnection connection = new SqliteConnection("Data Source=" + fileName))
        {
            connection.Open();
            Assert.Equal("Поставщик", new SqliteCommand("SELECT PartnerName FROM Heads WHERE DocID = 5", connection).ExecuteScalar());
            // 12.5 + 3 = 15.5. The sum is compared as a double.
            Assert.Equal(15.5, Convert.ToDouble(new SqliteCommand("SELECT SUM(Price) FROM Rows", connection).ExecuteScalar()));
        }
        // A path inside a missing directory makes CreatDB return false and leave a message in the
        // handler.
        Assert.Equal(false, creatDB.Invoke(null, new object[] { Path.Combine(_home, "no", "x.sqlite"), data, handler }));
        Assert.NotEqual(string.Empty, handler.Error);
    }
}
