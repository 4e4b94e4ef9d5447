/*
 * Builds a throwaway Ginger environment for the data service tests: an application manager rooted
 * in a unique temp folder, and helpers that fill its configuration manager. The helpers take IDs
 * from one shared counter and return them. Tests pass those IDs as properties of later items, so
 * an item has to be created before anything that refers to it. UI calls go to a RealProxy fake
 * that looks up answers by method name in Dialogs, and messages raised by the manager are
 * collected in Messages. The assembly attribute turns off test parallelization for this test
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security;
using GingerCore;
using GingerCore.Config;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DataServices.Tests
{
    /// <summary>An application manager with its home in a temp folder, configuration items added
    /// as the configurator stores them, and dialogs answered by Dialogs[method name].</summary>
    public sealed class Env : IDisposable
    {
        public readonly GingerAppManager AM = new GingerAppManager();
        /// <summary>
        /// Guid format N gives 32 hex digits without hyphens, so each Env gets its own folder,
        /// which Dispose can delete whole.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "dstest" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        public readonly Dictionary<string, Func<object[], object>> Dialogs = new Dictionary<string, Func<object[], object>>();
        /// <summary>
        /// Every helper pre-increments this counter, so the first item created gets 101 and IDs
        /// handed out by the helpers do not repeat within one Env.
        /// </summary>
        int _id = 100;

        public Env()
        {
            Directory.CreateDirectory(Home);
            AM.SetHomePath(Home);
            // Dialogs is passed by reference, so the fake still sees answers added after
            // construction, such as the ones ChooseFile adds.
            AM.VisualComponentsManager = Fake<IVisualElementManager>(Dialogs);
            // Plain and popup messages both land in Messages, which Sqlite and the tests use as
            // failure text.
            AM.MessageOccured += (s, e) => Messages.Add(e.Message);
            AM.MessagePopupOccured += (s, e) => Messages.Add(e.Message);
        }

        /// <summary>
        /// The name may contain a subfolder, as in data/Goods.csv.
        /// </summary>
        public string Path_(string name) => Path.Combine(Home, name);

        /// <summary>The save/open file dialogs answer with this file in the home folder.</summary>
        public string ChooseFile(string name)
        {
            string f = Path_(name);
            // Both dialogs share one answer. It stores the path in the call's second argument,
            // which FakeProxy hands back as an out value, and it returns true to accept the
            // dialog.
            Dialogs["SelectFileNameToSave"] = Dialogs["SelectFile"] = a => { a[1] = f; return true; };
            return f;
        }

        public static string Props(object values)
        {
            // A null props object yields an empty string rather than an empty Properties element.
            if (values == null) return string.Empty;
            var sb = new System.Text.StringBuilder("<Properties>");
            foreach (PropertyInfo p in values.GetType().GetProperties())
                sb.AppendFormat("<{0}>{1}</{0}>", p.Name, SecurityElement.Escape(Convert.ToString(p.GetValue(values), System.Globalization.CultureInfo.InvariantCulture)));
            return sb.Append("</Properties>").ToString();
        }

        public int Connector<T>(object props = null)
        {
            // The connector type is stored by its assembly-qualified name, and its display name is
            // the bare type name.
            var c = new ConfigDataConnector { ID = ++_id, DisplayName = typeof(T).Name, ConnectorTypeName = typeof(T).AssemblyQualifiedName, ConnectionProperties = Props(props), ConfigManager = AM.ConfigManager };
            AM.ConfigManager.DataConnectors.Add(c);
            return c.ID;
        }

        public int Command(int connectorID, CommandMethod method, CommandSyntaxType syntax, string text, params string[] parameters)
        {
            // The command takes its ID before its parameters do. With _id at 101, a command with
            // one parameter gets 102 and the parameter gets 103.
            int id = ++_id;
            var ids = new List<int>();
            foreach (string name in parameters)
            {
                // Every parameter is a string with the same display and binding name, and it
                // points back at the command's ID.
                var p = new ConfigParameter { ID = ++_id, DisplayName = name, ParameterName = name, ConfigCommandID = id, ValueType = GingerValueType.gString, ParameterDataTypeName = "System.String", ConfigManager = AM.ConfigManager };
                AM.ConfigManager.Parameters.Add(p);
                ids.Add(p.ID);
            }
            // ParametersID holds the parameter IDs in the serialized form that ConfigIDCollection
            // produces.
            var c = new ConfigCommand { ID = id, DisplayName = "cmd" + id, DataConnectorID = connectorID, Method = method, Syntax = syntax, CommandText = text, ParametersID = ConfigIDCollection.GetSerializeString(ids.ToArray()), ConfigManager = AM.ConfigManager };
            AM.ConfigManager.Commands.Add(c);
            return c.ID;
        }

        /// <summary>A select over a CSV table (tab delimited, CRLF) written into HomePath/data.</summary>
        public int CsvSelect(string table, string text)
        {
            // The connector's DataPath is the relative folder data. The table name serves both as
            // the CSV file stem and as the select command's text.
            Directory.CreateDirectory(Path_("data"));
            File.WriteAllText(Path_("data/" + table + ".csv"), text);
            return Command(Connector<CSVDataConnector>(new { DataPath = "data" }), CommandMethod.select, CommandSyntaxType.text, table);
        }

        /// <summary>The SQLite connector over HomePath/db.sqlite, filled by the given SQL.</summary>
        public int Sqlite(string sql)
        {
            int id = Connector<DataConnectorFile.DataConnectorLite>(new { FileName = "db.sqlite" });
            // ExecuteSQLText reports failure by returning false. The exception then carries
            // whatever messages the manager has raised so far.
            if (!((DataConnectorFile.DataConnectorLite)AM.GetDataConnector(id)).ExecuteSQLText(sql)) throw new Exception(string.Join("; ", Messages));
            return id;
        }

        /// <summary>A document whose values controller holds the given values; the first one is its key.</summary>
        public IGingerDocument Document(object values)
        {
            var table = new System.Data.DataTable();
            // Columns take each property's declared type, so an int stays an Int32 column and a
            // DateTime stays a DateTime column.
            foreach (PropertyInfo p in values.GetType().GetProperties()) table.Columns.Add(p.Name, p.PropertyType);
            var row = table.NewRow();
            foreach (PropertyInfo p in values.GetType().GetProperties()) row[p.Name] = p.GetValue(values);
            table.Rows.Add(row);
            var fields = new DataFieldSet(AM);
            // The field set is built from the table's columns, and the values controller over it
            // is then loaded with the single row.
            fields.RetrieveDataTable(table);
            var vcs = new ValueControllerSet(fields);
            vcs.SetRowValues(row);
            // Only these three getters are answered. Other members of the document fall back to
            // FakeProxy's defaults.
            return Fake<IGingerDocument>(new Dictionary<string, Func<object[], object>>
            {
                ["get_ValuesController"] = a => vcs,
                ["get_KeyFieldName"] = a => table.Columns[0].ColumnName,
                ["get_DocumentID"] = a => row[0]
            });
        }

        /// <summary>
        /// GetTransparentProxy returns an object castable to T whose calls all go to
        /// FakeProxy.Invoke. RealProxy needs T to be an interface or a MarshalByRefObject type.
        /// </summary>
        public static T Fake<T>(Dictionary<string, Func<object[], object>> answers) => (T)new FakeProxy(typeof(T), answers).GetTransparentProxy();

        public int ComponentConfig<T>(object props = null)
        {
            // Same pattern as Connector: the type is stored by assembly-qualified name and the
            // props as a Properties XML string.
            var c = new ConfigGingerComponent { ID = ++_id, DisplayName = typeof(T).Name, ComponentTypeName = typeof(T).AssemblyQualifiedName, ComponentProperties = Props(props), ConfigManager = AM.ConfigManager };
            AM.ConfigManager.Components.Add(c);
            return c.ID;
        }

        /// <summary>Data fields for controllers ("Name" is a string column, "Name:System.Int32" typed), as a DataFieldsID value.</summary>
        public string Fields(params string[] names)
        {
            var ids = new List<int>();
            foreach (string field in names)
            {
                // Appending :System.String supplies the default type. "Name" splits into Name and
                // System.String, while "Name:System.Int32" splits into Name, System.Int32 and
                // System.String, and only the first two parts are read.
                string[] nameType = (field + ":System.String").Split(':');
                // ValueType is gString for every field, so only DataTypeName carries the column's
                // type.
                var f = new ConfigDataField { ID = ++_id, DisplayName = nameType[0], ColumnName = nameType[0], ValueType = GingerValueType.gString, DataTypeName = nameType[1], ConfigManager = AM.ConfigManager };
                AM.ConfigManager.DataFields.Add(f);
                ids.Add(f.ID);
            }
            return ConfigIDCollection.GetSerializeString(ids.ToArray());
        }

        public int TableController<T>(int connectorID, int selectCommandID, string fields, object props = null, string primaryKey = null)
        {
            // The initializer runs left to right, so TableName reads _id after the ID increment
            // and matches the ID, for example T110 for ID 110.
            var c = new ConfigDataTableController { ID = ++_id, DisplayName = typeof(T).Name, TableName = "T" + _id, PrimaryKey = primaryKey, ControllerTypeName = typeof(T).AssemblyQualifiedName, ControllerProperties = Props(props), DataConnectorID = connectorID, CommandSelectID = selectCommandID, DataFieldsID = fields, ConfigManager = AM.ConfigManager };
            AM.ConfigManager.DataTableControllers.Add(c);
            return c.ID;
        }

        public int ListController<T>(string fields, object props = null, string keyField = null)
        {
            var c = new ConfigDataListController { ID = ++_id, DisplayName = typeof(T).Name, ComponentTypeName = typeof(T).AssemblyQualifiedName, ComponentProperties = Props(props), DataFieldsID = fields, KeyFieldName = keyField, ConfigManager = AM.ConfigManager };
            AM.ConfigManager.DataListControllers.Add(c);
            return c.ID;
        }

        public int EntityManager<T>(object props = null)
        {
            var c = new ConfigEntityInfo { ID = ++_id, DisplayName = typeof(T).Name, EntityManagerTypeName = typeof(T).AssemblyQualifiedName, EntityManagerProperties = Props(props), ConfigManager = AM.ConfigManager };
            AM.ConfigManager.Entities.Add(c);
            return c.ID;
        }

        public int Service<T>(object props = null)
        {
            var c = new ConfigService { ID = ++_id, DisplayName = typeof(T).Name, ServiceTypeName = typeof(T).AssemblyQualifiedName, ServiceProperties = Props(props), ConfigManager = AM.ConfigManager };
            AM.ConfigManager.Services.Add(c);
            return c.ID;
        }

        /// <summary>Created by the factory from its configuration item and joined by SetAppManager.</summary>
        public T Component<T>(object props = null) where T : class => AM.CreateComponent(ComponentConfig<T>(props)) as T;

        /// <summary>Runs Execute; exports end by opening the result with the desktop (ShellUtils.OpenFile),
        /// which Mono here has no opener for: that one failure is let through.</summary>
        public static void Run(Action execute)
        {
            // The exception filter is checked before unwinding, so any other exception, including
            // a Win32Exception raised elsewhere, reaches the test unchanged.
            try { execute(); }
            catch (System.ComponentModel.Win32Exception e) when (e.StackTrace.Contains("ShellUtils.OpenFile")) { }
        }

        public void Dispose()
        {
            // Deletion errors, for example from a file still held open, are ignored so that
            // cleanup does not fail a test.
            try { Directory.Delete(Home, true); } catch { }
        }

        /// <summary>Answers calls by method name; unanswered bool calls (dialogs) say yes.</summary>
        class FakeProxy : RealProxy
        {
            /// <summary>
            /// Keys are bare method names, so overloads share one answer and property getters are
            /// keyed as get_Name.
            /// </summary>
            readonly Dictionary<string, Func<object[], object>> _answers;
            public FakeProxy(Type type, Dictionary<string, Func<object[], object>> answers) : base(type) { _answers = answers; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                object[] args = call.Args;
                object ret = null;
                // A stored answer takes precedence over all defaults. It gets the call's argument
                // array, and whatever it writes there is sent back below.
                if (_answers.TryGetValue(method.Name, out var answer)) ret = answer(args);
                else if (method.ReturnType == typeof(bool)) ret = true;
                else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void)) ret = Activator.CreateInstance(method.ReturnType);
                // The args array is passed back as the out arguments, which is how an answer's
                // write to a[1] reaches the caller's out or ref parameter.
                return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
            }
        }
    }
}
