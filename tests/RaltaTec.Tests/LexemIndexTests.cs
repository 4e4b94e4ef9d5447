/*
 * Tests the whole-offer lexem indexer against a SQLite file. Each test joins XML config fragments
 * (database, table checks with create scripts, commands and the indexing component 80) into one
 * string and loads it into an app manager. After checking the data connectors, the test runs the
 * component and reads the tables back through the same connector to compare rows with expected
 * strings. The second test also takes an ADO connection between two runs.
 */
using System.Data;
using System.Linq;
using GingerCore;
using Xunit;

namespace RaltaTec.Tests
{
    /// <summary>
    /// The helpers here only build config text; nothing is shared between tests except the constant
    /// fragments.
    /// </summary>
    public class LexemIndexTests
    {
        // SQLite database through DataConnectorFile, created at start from the table checks.
        internal const string Database =
            "<ConfigGingerComponent><ID>2</ID><DisplayName>Проверка БД</DisplayName><ComponentTypeName>DataConnectorFile.TesterDatabaseLite, DataConnectorFile</ComponentTypeName></ConfigGingerComponent>"
            + "<ConfigDataConnector><ID>1</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName>"
            + "<ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties><DatabaseTesterComponentID>2</DatabaseTesterComponentID></ConfigDataConnector>";

        /// <summary>
        /// Every table check is tied to data connector 1, and the create script is inserted into
        /// the XML without escaping.
        /// </summary>
        static string Table(int id, string name, string script)
        {
            return "<ConfigTableCheck><ID>" + id + "</ID><DataConnectorID>1</DataConnectorID><TableName>" + name + "</TableName><CreateScript>" + script + "</CreateScript></ConfigTableCheck>";
        }

        internal static string Command(int id, int method, string text, params string[] parameters)
        {
            // IDs are id*10 plus the parameter index, so they stay unique across commands only
            // while a command has at most ten parameters.
            string ids = string.Join(",", parameters.Select((p, i) => (id * 10 + i).ToString()));
            return "<ConfigCommand><ID>" + id + "</ID><DisplayName>c" + id + "</DisplayName><DataConnectorID>1</DataConnectorID><Method>" + method + "</Method><Syntax>0</Syntax><CommandText>" + text + "</CommandText><ParametersID>" + ids + "</ParametersID></ConfigCommand>"
                + string.Concat(parameters.Select((p, i) => "<ConfigParameter><ID>" + (id * 10 + i) + "</ID><ParameterName>@" + p.Split(':')[0] + "</ParameterName><ConfigCommandID>" + id + "</ConfigCommandID><ParameterDataTypeName>System." + p.Split(':')[1] + "</ParameterDataTypeName></ConfigParameter>"));
        }

        // The whole-index component (80) over the offer rows, with its commands.
        static readonly string Indexator = Command(70, 0, "SELECT OfferRowID, NativeName FROM OfferRows")
            + Command(71, 3, "DELETE FROM LexemOfferRelations")
            + Command(72, 1, "INSERT INTO Lexems (LexemID, Lexem) VALUES (@LexemID, @Lexem)", "LexemID:Int32", "Lexem:String")
            + "<ConfigGingerComponent><ID>80</ID><DisplayName>Индексирование</DisplayName><ComponentTypeName>RaltaTec.TotalLexemOfferIndexatorDB, RaltaTec</ComponentTypeName><ComponentProperties>"
            + TestApp.Props("DataConnectorID", "1", "SelectOffersCommandID", "70", "DeleteAllIndexCommandID", "71", "AppendLexemCommandID", "72")
            + "</ComponentProperties></ConfigGingerComponent>";

        /// <summary>
        /// Shows that stored lexems keep their IDs, that new lexems get IDs after the highest
        /// stored one (5 is stored, so new ones start at 6), and that relations are rebuilt from
        /// scratch.
        /// </summary>
        [Fact]
        public void TotalIndexator_WritesNewLexemsAndRelationsKeepingStoredLexemIDs()
        {
            // The stale relation (5, 9, 0) points to an offer row that doesn't exist and must be
            // gone after the run.
            string config = Database
                + Table(3, "OfferRows", "CREATE TABLE OfferRows (OfferRowID INTEGER PRIMARY KEY, NativeName TEXT); INSERT INTO OfferRows VALUES (1, 'Chanel Chance EDT'), (2, 'chanel allure, edp')")
                + Table(4, "Lexems", "CREATE TABLE Lexems (LexemID INTEGER PRIMARY KEY, Lexem TEXT); INSERT INTO Lexems VALUES (5, 'CHANEL')")
                + Table(5, "LexemOfferRelations", "CREATE TABLE LexemOfferRelations (LexemID INT, OfferRowID INT, LexemPosition INT); INSERT INTO LexemOfferRelations VALUES (5, 9, 0)")
                + Indexator;
            GingerAppManager app = TestApp.Load(TestApp.NewHome(), config);
            Assert.True(app.CheckDataConnectors(), app.GetLogString());

            // IsType fails unless component 80 is exactly this type, and it returns the typed
            // instance.
            TotalLexemOfferIndexatorDB indexator = Assert.IsType<TotalLexemOfferIndexatorDB>(app.CreateComponent(80));
            indexator.Execute();
            Assert.True(indexator.ExecuteResult, app.GetLogString());

            DataTable lexems = new DataTable(), relations = new DataTable();
            app.GetDataConnector(1).FillTable(lexems, "SELECT LexemID, Lexem FROM Lexems ORDER BY LexemID");
            app.GetDataConnector(1).FillTable(relations, "SELECT LexemID, OfferRowID, LexemPosition FROM LexemOfferRelations ORDER BY OfferRowID, LexemPosition");
            // Lower case and the comma in "chanel allure, edp" still give CHANEL with ID 5. New
            // words are numbered in the order they first appear: CHANCE, EDT, ALLURE, EDP.
            Assert.Equal(new[] { "5 CHANEL", "6 CHANCE", "7 EDT", "8 ALLURE", "9 EDP" }, lexems.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
            // Each triple is LexemID, OfferRowID and the word's position within the offer name,
            // counted from 0.
            Assert.Equal(new[] { "5 1 0", "6 1 1", "7 1 2", "5 2 0", "8 2 1", "9 2 2" }, relations.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
        }

        /// <summary>
        /// Shows that a failed run doesn't keep the database locked, so a second run can write.
        /// </summary>
        [Fact]
        public void TotalIndexator_FailedRelationWriteReleasesDatabaseForNextRun()
        {
            // The UNIQUE (LexemID, OfferRowID) constraint rejects the second CHANEL of offer 1.
            string config = Database
                + Table(3, "OfferRows", "CREATE TABLE OfferRows (OfferRowID INTEGER PRIMARY KEY, NativeName TEXT); INSERT INTO OfferRows VALUES (1, 'Chanel Chanel EDT')")
                + Table(4, "Lexems", "CREATE TABLE Lexems (LexemID INTEGER PRIMARY KEY, Lexem TEXT)")
                + Table(5, "LexemOfferRelations", "CREATE TABLE LexemOfferRelations (LexemID INT, OfferRowID INT, LexemPosition INT, UNIQUE (LexemID, OfferRowID))")
                + Indexator;
            GingerAppManager app = TestApp.Load(TestApp.NewHome(), config);
            Assert.True(app.CheckDataConnectors(), app.GetLogString());

            // The repeated word breaks the unique relation: the run fails, its writes are rolled back and the database is free.
            Assert.ThrowsAny<System.Exception>(() => ((TotalLexemOfferIndexatorDB)app.CreateComponent(80)).Execute());
            // Getting a connection and running an update on it shows the file can still be written
            // after the failure.
            Assert.True(app.ADOGetConnection(1, out IDbConnection connection), app.GetLogString());
            // Disposing the connection before the rerun leaves the component to open its own.
            using (connection)
            {
                // A name without the repeated word lets the second run pass the unique constraint.
                app.GetDataConnector(1).ExecuteSQLText("UPDATE OfferRows SET NativeName = 'Chanel EDT'", connection);
            }
            TotalLexemOfferIndexatorDB indexator = Assert.IsType<TotalLexemOfferIndexatorDB>(app.CreateComponent(80));
            indexator.Execute();
            Assert.True(indexator.ExecuteResult, app.GetLogString());

            DataTable lexems = new DataTable();
            app.GetDataConnector(1).FillTable(lexems, "SELECT LexemID, Lexem FROM Lexems ORDER BY LexemID");
            // On an empty Lexems table the IDs start at 1.
            Assert.Equal(new[] { "1 CHANEL", "2 EDT" }, lexems.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        }
    }
}
