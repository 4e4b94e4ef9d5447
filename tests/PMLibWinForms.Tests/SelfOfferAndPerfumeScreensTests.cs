/*
 * Drives the own price list and perfume catalogue screens end to end. Each test builds one XML
 * configuration from string helpers, starts a fresh application over it with Start, then clicks
 * through real WinForms controls and checks grids, files and SQLite rows. The helpers nest pieces
 * by escaping: Props escapes each value and then the whole block, so a property set sits as text
 * inside its outer element. IDs tie the pieces together: a command's parameters get IDs id*10+i,
 * and LocalTable derives four IDs from one. Start must run before any screen call, Answering wraps
 * every action that opens a modal dialog, and Query reads the database through connector 1 to
 * check what the screens wrote.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using PMLibWinForms.CustomControls;
using RaltaTec;
using RaltaTec.Tests;
using Xunit;

namespace PMLibWinForms.Tests
{
    // Configuration pieces and window helpers of the own price list and perfume catalogue screen tests: the program's
    // GingerAppManager over the SQLite database data.db with the offer service keeping price lists in it.
    static class SelfOfferAndPerfumeScreens
    {
        /// <summary>
        /// Builds a &lt;Properties&gt; block from alternating name and value arguments; for example
        /// Props("A", "1&lt;2") gives
        /// &lt;Properties&gt;&lt;A&gt;1&amp;lt;2&lt;/A&gt;&lt;/Properties&gt;, which is then
        /// escaped once more as a whole so it can stand as text inside ComponentProperties,
        /// ServiceProperties and similar elements. Names go in unescaped, so they must be valid
        /// element names. An odd argument count throws IndexOutOfRangeException on the missing
        /// value, and no arguments give an empty, escaped &lt;Properties&gt;&lt;/Properties&gt;.
        /// </summary>
        public static string Props(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder("<Properties>");
            // Steps by two: nameValues[i] is the element name and nameValues[i + 1] its value,
            // which is escaped on its own so a value holding < or & stays one text node.
            for (int i = 0; i < nameValues.Length; i += 2)
                sb.Append('<').Append(nameValues[i]).Append('>').Append(SecurityElement.Escape(nameValues[i + 1])).Append("</").Append(nameValues[i]).Append('>');
            // The second escape turns the whole block into text of the enclosing element; parsing
            // that element as XML undoes only this outer level, leaving the inner markup with its
            // own escaped values.
            return SecurityElement.Escape(sb.Append("</Properties>").ToString());
        }

        // a component named by its type name
        public static string Component(int id, string type, params string[] props)
        {
            // The display name is the bare class name:
            // "PMLibWinForms.SelfOfferRowListViewComponent, PMLibWinForms" is cut at the comma and
            // then after the last dot, giving SelfOfferRowListViewComponent. The tests rely on
            // this when they find toolbar items by texts such as
            // "SelfOfferExcelExportInDocumentComponent". The type string goes in unescaped, and
            // props is turned into an escaped Props block.
            return string.Format("<ConfigGingerComponent><ID>{0}</ID><DisplayName>{1}</DisplayName><ComponentTypeName>{2}</ComponentTypeName><ComponentProperties>{3}</ComponentProperties></ConfigGingerComponent>",
                id, type.Split(',')[0].Split('.').Last(), type, Props(props));
        }

        /// <summary>
        /// Data presentation element named "p" plus its ID. props must come already escaped, as
        /// Props returns it. controllerID is written as 0 when none is given; presentation 332
        /// passes 243, the PBrands controller that LocalTable(240) creates.
        /// </summary>
        public static string Presentation(int id, string type, string props, int controllerID = 0)
        {
            return "<ConfigDataPresentation><ID>" + id + "</ID><DisplayName>p" + id + "</DisplayName><ConfigDataControllerID>" + controllerID + "</ConfigDataControllerID><DataPresentationTypeName>" + type
                + "</DataPresentationTypeName><DataPresentationProperties>" + props + "</DataPresentationProperties></ConfigDataPresentation>";
        }

        /// <summary>
        /// Menu item named "m" plus its ID, with owner category 0. A test finds the item of menu
        /// 273 on a toolbar by the text "m273" and swaps the owner category by a plain string
        /// Replace on this output, so the element text must stay exactly
        /// "&lt;OwnerCategory&gt;0&lt;/OwnerCategory&gt;". method defaults to an empty MethodName.
        /// </summary>
        public static string Menu(int id, int action, int componentID, string method = "")
        {
            return "<ConfigMenuItem><ID>" + id + "</ID><DisplayName>m" + id + "</DisplayName><OwnerCategory>0</OwnerCategory><Action>" + action + "</Action><ComponentID>" + componentID
                + "</ComponentID><MethodName>" + method + "</MethodName></ConfigMenuItem>";
        }

        /// <summary>
        /// Table check on connector 1 whose create script goes in unescaped. A script must
        /// therefore hold no &lt; or &amp; of its own, which is why Averages escapes the serialized
        /// markups before they become part of an INSERT here.
        /// </summary>
        public static string Table(int id, string name, string script)
        {
            return "<ConfigTableCheck><ID>" + id + "</ID><DataConnectorID>1</DataConnectorID><TableName>" + name + "</TableName><CreateScript>" + script + "</CreateScript></ConfigTableCheck>";
        }

        // a command on the database; parameters written name:Type
        public static string Command(int id, int method, string text, params string[] parameters)
        {
            // Each parameter "name:Type" becomes a ConfigParameter with ID id*10+i, named "@name"
            // and typed System.Type, and the command lists those IDs. For example, Command(101, 0,
            // ..., "DocID:Int32") gives ParametersID 1010 and one parameter @DocID of
            // System.Int32. IDs stay distinct between commands only while each command has fewer
            // than ten parameters. A parameter without a colon throws at Split(':')[1], and no
            // parameters give an empty ParametersID.
            return "<ConfigCommand><ID>" + id + "</ID><DisplayName>c" + id + "</DisplayName><DataConnectorID>1</DataConnectorID><Method>" + method + "</Method><Syntax>0</Syntax><CommandText>" + text
                + "</CommandText><ParametersID>" + string.Join(",", parameters.Select((p, i) => id * 10 + i)) + "</ParametersID></ConfigCommand>"
                + string.Concat(parameters.Select((p, i) => "<ConfigParameter><ID>" + (id * 10 + i) + "</ID><ParameterName>@" + p.Split(':')[0] + "</ParameterName><ConfigCommandID>" + id
                    + "</ConfigCommandID><ParameterDataTypeName>System." + p.Split(':')[1] + "</ParameterDataTypeName></ConfigParameter>"));
        }

        public static string Field(int id, string column, int valueType, string type, string fieldType = "")
        {
            // Data field whose type is a System type name without the prefix: "Int64" becomes
            // System.Int64. fieldType, empty by default, names a special field class, such as the
            // entity ID collection used by the Partners field.
            return "<ConfigDataField><ID>" + id + "</ID><ColumnName>" + column + "</ColumnName><ValueType>" + valueType + "</ValueType><DataTypeName>System." + type
                + "</DataTypeName><DataFieldTypeName>" + fieldType + "</DataFieldTypeName></ConfigDataField>";
        }

        // a table with its data controller id+3 (select id+1, select row id+2), the key column first
        public static string LocalTable(int id, string name, string columns, string key, string rows = null)
        {
            // Column names without their SQL types: "PMID INT, Name TEXT" splits at commas into
            // "PMID INT" and " Name TEXT"; each is trimmed and cut at the first space, giving
            // "PMID, Name". Column definitions must not contain commas of their own.
            string names = string.Join(", ", columns.Split(',').Select(c => c.Trim().Split(' ')[0]));
            // Four consecutive IDs: LocalTable(245, "PSexes", ...) creates table check 245,
            // select-all command 246, select-row command 247 with parameter @SexID (ID 2470), and
            // table controller 248, which the sex adapter takes as its TableControllerID. Rows are
            // inserted without a column list, so each tuple starts with the key: "(1, 1, 'female',
            // 'жен')" is SexID 1, PMID 1, Name female, ProductSex жен.
            return Table(id, name, "CREATE TABLE " + name + " (" + key + " INTEGER PRIMARY KEY, " + columns + ")" + (rows == null ? "" : "; INSERT INTO " + name + " VALUES " + rows))
                + Command(id + 1, 0, "SELECT " + key + ", " + names + " FROM " + name)
                + Command(id + 2, 5, "SELECT " + key + ", " + names + " FROM " + name + " WHERE " + key + " = @" + key, key + ":Int32")
                + "<ConfigDataTableController><ID>" + (id + 3) + "</ID><DisplayName>" + name + "</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>" + key + "</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>" + (id + 1) + "</CommandSelectID><CommandSelectRowID>" + (id + 2)
                + "</CommandSelectRowID></ConfigDataTableController>";
        }

        // Two suppliers' price lists kept in the database (OfferServiceDB): rows with products and perfume ident columns.
        public static readonly string Offers =
            "<ConfigGingerComponent><ID>2</ID><DisplayName>Проверка БД</DisplayName><ComponentTypeName>DataConnectorFile.TesterDatabaseLite, DataConnectorFile</ComponentTypeName></ConfigGingerComponent>"
            + "<ConfigDataConnector><ID>1</ID><DisplayName>БД</DisplayName><AssemblyName>DataConnectorFile</AssemblyName><ConnectorTypeName>DataConnectorFile.DataConnectorLite</ConnectorTypeName>"
            + "<ConnectionProperties>&lt;Properties&gt;&lt;FileName&gt;data.db&lt;/FileName&gt;&lt;/Properties&gt;</ConnectionProperties><DatabaseTesterComponentID>2</DatabaseTesterComponentID></ConfigDataConnector>"
            + Table(3, "OfferDocs", "CREATE TABLE OfferDocs (DocID INTEGER PRIMARY KEY, DocDate TEXT, PartnerID INT); INSERT INTO OfferDocs VALUES (1, '2026-01-10', 1), (2, '2026-01-11', 2)")
            + Table(4, "OfferRows", "CREATE TABLE OfferRows (RowID INTEGER PRIMARY KEY, DocID INT, NativeID TEXT, NativeName TEXT, NativePrice NUMERIC, ProductID INT, "
                + "AromatID INT DEFAULT 0, TypeID INT DEFAULT 0, PackID INT DEFAULT 0, Volume NUMERIC DEFAULT 0, DetailID INT DEFAULT 0, Ident TEXT); "
                + "INSERT INTO OfferRows (RowID, DocID, NativeID, NativeName, NativePrice, ProductID) VALUES (1, 1, 'A-1', 'Chanel Chance EDT 100ml', 5400, 101), "
                + "(2, 1, 'A-2', 'Dior Sauvage EDP 60 ml', 4200, 102), (3, 2, 'B-1', 'Chanel Chance edt 100 ml тестер', 5100, 101), (4, 2, 'B-2', 'Gucci Bloom EDP 30ml', 3100, 103)")
            + "<ConfigService><ID>7</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferServiceDB, RaltaTec</ServiceTypeName><ServiceProperties>"
            + Props("VisualManagerTypeName", "PMLibWinForms.OffersVisualComponentManager, PMLibWinForms", "DocumentTypeID", "8", "PriceMarkupServiceID", "130", "EngineInLocalFile", "true",
                "SelectOfferTitlesTableCommandID", "100", "SelectOfferRowsCommandID", "101", "DataFieldsID", "31,32,33,34,35,36")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>8</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocumentDB, RaltaTec</ControllerTypeName><ControllerProperties>"
            + Props("OfferServiceID", "7", "FieldNamePartnerID", "PartnerID")
            + "</ControllerProperties><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><DocumentDateFieldName>DocDate</DocumentDateFieldName>"
            + "<CommandSelectRowID>106</CommandSelectRowID><DataFieldsID>20,21,22</DataFieldsID></ConfigDocument>"
            + Field(20, "DocID", 1, "Int64") + Field(21, "DocDate", 3, "DateTime") + Field(22, "PartnerID", 1, "Int32")
            + Field(31, "RowID", 1, "Int32") + Field(32, "DocID", 1, "Int32") + Field(33, "NativeID", 0, "String") + Field(34, "NativeName", 0, "String") + Field(35, "NativePrice", 2, "Decimal") + Field(36, "ProductID", 1, "Int32")
            + Command(100, 0, "SELECT DocID FROM OfferDocs ORDER BY DocID")
            + Command(101, 0, "SELECT RowID, DocID, NativeID, NativeName, NativePrice, ProductID FROM OfferRows WHERE DocID = @DocID ORDER BY RowID", "DocID:Int32")
            + Command(106, 5, "SELECT DocID, DocDate, PartnerID FROM OfferDocs WHERE DocID = @DocID", "DocID:Int64")
            + Table(121, "Markups", "CREATE TABLE Markups (RuleID INT, RuleName TEXT, MinPrice INT, Koef NUMERIC, Extra NUMERIC); INSERT INTO Markups VALUES (1, 'Розница', 0, 1.5, 0)")
            + "<ConfigService><ID>130</ID><DisplayName>Наценки</DisplayName><ServiceTypeName>GingerCore.PriceMarkupService, GingerCore</ServiceTypeName><ServiceProperties>"
            + Props("SelectAllCommandID", "131", "SelectSetCommandID", "132", "ContextRuleID", "RuleID", "ContextRuleName", "RuleName", "ContextMinPrice", "MinPrice", "ContextKoef", "Koef", "ContextExtra", "Extra")
            + "</ServiceProperties></ConfigService>"
            + Command(131, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups")
            + Command(132, 0, "SELECT RuleID, RuleName, MinPrice, Koef, Extra FROM Markups WHERE RuleID = @RuleID", "RuleID:Int32");

        /// <summary>
        /// Lazy preorder walk: the control itself comes first, then each child's whole subtree in
        /// the order of its Controls collection. Nothing is read until the result is enumerated, so
        /// each enumeration sees the controls present at that moment.
        /// </summary>
        public static IEnumerable<Control> All(Control root)
        {
            return new[] { root }.Concat(root.Controls.Cast<Control>().SelectMany(All));
        }

        public static T Named<T>(Control root, string name) where T : Control
        {
            // Single makes the lookup fail when no control of type T carries the name, or when
            // more than one does, so a renamed or duplicated designer name stops the test here.
            return All(root).OfType<T>().Single(c => c.Name == name);
        }

        // the grid's rows as the cells show them (virtual grids fill them on demand)
        public static string[] Rows(DataGridView grid, params int[] columns)
        {
            // Each row becomes its chosen cell values joined by commas, with a null value as an
            // empty piece. For example, Rows(grid, 2, 5, 6, 8) gives "Dior Sauvage EDP 60
            // ml,парфюмерная вода,60.0," for a row with no pack.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(",", columns.Select(c => r.Cells[c].Value))).ToArray();
        }

        // a click on a cell's content (button, link) as the user makes it
        public static void Click(DataGridView grid, int column, int row)
        {
            // OnCellContentClick is protected, so it is called through reflection. It raises
            // CellContentClick with the given column and row, running the grid's handlers without
            // mouse input or hit testing. Callers find the row with Array.IndexOf over Rows, so
            // the text they search for must match the cell exactly.
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(column, row) });
        }

        /// <summary>
        /// Fills a table through connector 1 with the raw SQL, then writes each row's values with
        /// the invariant culture and joins them with single spaces. A Volume of 60 gives "60"
        /// whatever the machine culture, and DBNull gives an empty piece. Text containing spaces
        /// cannot be told apart from column boundaries, so the checks compare whole lines.
        /// </summary>
        public static string[] Query(GingerAppManager app, string sql)
        {
            DataTable t = new DataTable();
            app.GetDataConnector(1).FillTable(t, sql);
            return t.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
        }

        // Program start: configuration, data connectors, services, reference books, entities, data controllers and the
        // main window; with an online address, signed in to the online stand-in as the splash leaves it.
        public static GingerAppManager Start(string configItems, List<string> messages, out GingerMainForm form, string online = null)
        {
            // Each start gets a new directory under the temp path, named pmso_ plus a 32-digit hex
            // GUID, as its home path. A test's template.xlsx and export files are written there,
            // so separate starts do not share them.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pmso_" + Guid.NewGuid().ToString("N"))).FullName;
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(home);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            // The fixed Offers pieces come first and the test's own items follow inside one
            // <Configuration> root, so the IDs they use must not collide. Load returning false
            // fails the test before anything is started.
            Assert.True(loader.Load(Encoding.UTF8.GetBytes("<Configuration>" + Offers + configItems + "</Configuration>")));
            // Subscribed after loading and before services and screens start, so every message
            // raised from here on lands in the caller's list.
            app.MessageOccured += (s, e) => messages.Add(e.Message);
            if (online != null)
            {
                // Only for online runs: the application variables and sign-in settings are in
                // place before assemblies and services load. The settings are saved under 5, the
                // same number as the ID of the online service configured in Perfume.
                app.ApplicationVariables.Add("AppVersion", "2.0.0.0");
                MobilePMUtils.SetMobilePMGingerAppType(app, MobilePMGingerAppType.PC_INSTALLATION);
                app.ApplicationVariables.Add(GingerAppManager.PM_ACCOUNT_ADRESS, online);
                app.Settings.SaveStringProperty(5, "UserName", "demo");
                app.Settings.SaveStringProperty(5, "UserPass", "demo123");
            }
            // Each load step runs once, in this order, after the configuration and variables are
            // set. A failed CheckDataConnectors fails the test, with the application log as the
            // assert message.
            app.LoadAssemblies();
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.LoadServices();
            app.LoadReferenceBooks();
            app.LoadEntityManagers();
            app.LoadDataControllers();
            // The main window gets the manager before it is shown; the caller owns the form
            // through the out parameter and disposes it with using.
            form = new GingerMainForm { AppManager = app };
            form.Show();
            return app;
        }

        // Runs the action while a timer answers the modal windows it opens, in turn, one answer each.
        public static void Answering(Action action, params Action<Form>[] answers)
        {
            // Answers are used front to back, one per modal form, matched to dialogs in the order
            // in which they appear.
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            // Forms that already got an answer are skipped, so a dialog still closing on the next
            // tick is not given the next entry as well.
            HashSet<Form> answered = new HashSet<Form>();
            // Only the first failure of an answer is kept.
            Exception error = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                // A WinForms timer ticks on the UI thread, so its ticks arrive while a modal
                // dialog opened by action pumps messages. Every 100 ms the handler picks the first
                // visible modal open form that has not been answered yet.
                timer.Tick += (s, e) =>
                {
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible && !answered.Contains(x));
                    if (f == null || queue.Count == 0)
                        return;
                    answered.Add(f);
                    // A failing answer cancels its dialog so action can return; the failure is
                    // rethrown after the timer is disposed.
                    try { queue.Dequeue()(f); }
                    catch (Exception ex) { error = error ?? ex; f.DialogResult = DialogResult.Cancel; }
                };
                timer.Start();
                // action runs on this thread, so answers only happen while it sits inside a modal
                // loop. Disposing the timer at the end of the using block stops further ticks.
                action();
            }
            if (error != null)
                throw error;
            // Fails when fewer dialogs appeared than answers were given. Once the queue is empty,
            // further dialogs get no answer from here.
            Assert.Empty(queue);
        }

        // the save-file dialog (Mono's own form) answered with the given file
        public static Action<Form> SaveAs(string file)
        {
            return f =>
            {
                // The file name box is the editable combo box that is not the directory combo.
                // Setting its Text and pressing Save, matched by its English or Russian caption,
                // makes the dialog return that path.
                All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType().Name != "DirComboBox").Text = file;
                All(f).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Сохранить").PerformClick();
            };
        }
    }

    // The own price list: SelfOfferDocument (RaltaTec) opened in the document window with the PMLibWinForms children.
    public class SelfOfferScreensTests
    {
        /// <summary>
        /// Receives the text of each MessageOccured event raised after Start subscribes.
        /// </summary>
        readonly List<string> _messages = new List<string>();

        // markups of the builder's document field: x1.2 up to 5000, x1.1 above
        static string Averages()
        {
            // One list with two steps: from 0 the factor is 1.2 and from 5000 it is 1.1, so 4200
            // becomes 5040 and 5400 becomes 5940 in the builder results checked below.
            SelfOfferAverageList list = new SelfOfferAverageList();
            list.Add(new SelfOfferAverage(0, list) { Koefficient = 1.2m });
            list.Add(new SelfOfferAverage(5000, list) { Koefficient = 1.1m });
            // The serialized list goes into a single-quoted SQL literal in SelfOffer's INSERT, so
            // its quotes are doubled first. The result is then escaped for XML because Table puts
            // the script in as element text. XML parsing and SQLite each undo their own level,
            // leaving the serialized string in the Averages column.
            return SecurityElement.Escape(list.ToSerializeString().Replace("'", "''"));
        }

        static string Builder(int id, int exporter)
        {
            // A builder tab bound to offer service 7. Each FieldName property names the SelfOffers
            // column it reads, and exporter is the ID of the component it exports through: 170
            // writes the spreadsheet template and 171 writes the goods XML.
            return SelfOfferAndPerfumeScreens.Component(id, "PMLibWinForms.SelfOfferRowListViewComponent, PMLibWinForms", "OfferService", "7", "FieldNameSelectedPartners", "Partners",
                "FieldNameAverage", "Averages", "FieldNameExRate", "ExRate", "FieldNameRounding", "Round", "FieldNameMinPriceIndex", "MinIdx", "FieldNameUseNativeName", "UseNativeName",
                "ExcelExportComponent", exporter.ToString());
        }

        static object[][] Cells(string file)
        {
            // Opens a written workbook and returns the first three columns of every row, from row
            // 1 to the last used row of the worksheet at index 1. Empty cells come back null and
            // show as empty pieces when joined, as in ",Прайс-лист," where the title sits in
            // column 2.
            using (OfficeOpenXml.ExcelPackage p = new OfficeOpenXml.ExcelPackage(new FileInfo(file)))
            {
                OfficeOpenXml.ExcelWorksheet ws = p.Workbook.Worksheets[1];
                return Enumerable.Range(1, ws.Dimension.End.Row).Select(r => Enumerable.Range(1, 3).Select(c => ws.Cells[r, c].Value).ToArray()).ToArray();
            }
        }

        /// <summary>
        /// SelfOffers row 1 selects partners 1 and 2, the markup list, exchange rate 1, rounding 0,
        /// MinIdx 1, native names on and markup rule 1 (factor 1.5). Document 141 reads that row
        /// through command 142 and holds child components 160 to 163. Goods and PriceBuffer back
        /// the exports and the price writer.
        /// </summary>
        static string SelfOffer()
        {
            // Commands 175 to 177 form the buffer round: clear PriceBuffer, insert one row per
            // built price, then set Goods.Price only for products present in the buffer. Product
            // 104 therefore keeps 900, and product 103, which is absent from Goods, changes
            // nothing. Component 171 writes rows of command 173 and, with
            // SetMissingProductsQuantityZero, gives quantity 0 to goods without a built price.
            return SelfOfferAndPerfumeScreens.Table(140, "SelfOffers", "CREATE TABLE SelfOffers (DocID INTEGER PRIMARY KEY, Partners TEXT, Averages TEXT, ExRate NUMERIC, Round INT, MinIdx INT, "
                    + "UseNativeName INT, MarkupID INT); INSERT INTO SelfOffers VALUES (1, '1;2', '" + Averages() + "', 1, 0, 1, 1, 1)")
                + SelfOfferAndPerfumeScreens.Table(139, "Goods", "CREATE TABLE Goods (ProductID INT, Name TEXT, Price NUMERIC, Quant INT); "
                    + "INSERT INTO Goods VALUES (101, 'Chance', 0, 5), (102, 'Sauvage', 0, 2), (104, 'Egoiste', 900, 7); CREATE TABLE PriceBuffer (ProductID TEXT, Price NUMERIC)")
                + "<ConfigDocument><ID>141</ID><DisplayName>Свой прайс</DisplayName><ControllerTypeName>RaltaTec.SelfOfferDocument, RaltaTec</ControllerTypeName><ControllerProperties>"
                + SelfOfferAndPerfumeScreens.Props("OfferServiceID", "7", "PriceMarkupServiceID", "130", "ContextPriceMarkup", "MarkupID", "ContextUseNativeName", "UseNativeName",
                    "ContextPartnersSelection", "Partners")
                + "</ControllerProperties><DataConnectorID>1</DataConnectorID><PrimaryKey>DocID</PrimaryKey><DocumentIDFieldName>DocID</DocumentIDFieldName><CommandSelectRowID>142</CommandSelectRowID>"
                + "<DataFieldsID>143,144,145,146,147,148,149,150</DataFieldsID><ChildComponents>160,161,162,163</ChildComponents></ConfigDocument>"
                + SelfOfferAndPerfumeScreens.Field(143, "DocID", 1, "Int64") + SelfOfferAndPerfumeScreens.Field(144, "Partners", 0, "String", "GingerCore.DataFieldStringEntityIDCollection, GingerCore")
                + SelfOfferAndPerfumeScreens.Field(145, "Averages", 0, "String") + SelfOfferAndPerfumeScreens.Field(146, "ExRate", 2, "Decimal") + SelfOfferAndPerfumeScreens.Field(147, "Round", 1, "Int32")
                + SelfOfferAndPerfumeScreens.Field(148, "MinIdx", 1, "Int32") + SelfOfferAndPerfumeScreens.Field(149, "UseNativeName", 4, "Boolean") + SelfOfferAndPerfumeScreens.Field(150, "MarkupID", 1, "Int32")
                + SelfOfferAndPerfumeScreens.Command(142, 5, "SELECT DocID, Partners, Averages, ExRate, Round, MinIdx, UseNativeName, MarkupID FROM SelfOffers WHERE DocID = @DocID", "DocID:Int64")
                + SelfOfferAndPerfumeScreens.Component(160, "PMLibWinForms.SelfOfferDocumentRowsListObjectGridComponent, PMLibWinForms")
                + Builder(161, 170) + Builder(162, 171)
                + SelfOfferAndPerfumeScreens.Component(163, "PMLibWinForms.SelfOfferExcelExportInDocumentComponent, PMLibWinForms", "SelectCommandID", "172", "TemplateFileName", "template.xlsx",
                    "ProductFieldName", "Name", "TitleTemplate", "Остатки", "TitleTemplateRow", "1", "TitleTemplateCol", "1")
                + SelfOfferAndPerfumeScreens.Component(170, "PMLibWinForms.SelfOfferExcelExportComponent, PMLibWinForms", "TemplateFileName", "template.xlsx", "TitleTemplate", "Прайс-лист",
                    "TitleTemplateRow", "1", "TitleTemplateCol", "2")
                + SelfOfferAndPerfumeScreens.Component(171, "PMLibWinForms.SelfOfferXMLExportComponent, PMLibWinForms", "SelectCommandID", "173", "ExportTableName", "Goods", "ProductIDField", "ProductID",
                    "PriceField", "Price", "QuantityField", "Quant", "SetMissingProductsQuantityZero", "true")
                + SelfOfferAndPerfumeScreens.Command(172, 0, "SELECT ProductID, Name, Quant FROM Goods WHERE Quant > @MinIdx", "MinIdx:Int32")
                + SelfOfferAndPerfumeScreens.Command(173, 0, "SELECT ProductID, Name, Price, Quant FROM Goods ORDER BY ProductID")
                + SelfOfferAndPerfumeScreens.Component(174, "PMLibWinForms.SelfOfferPriceWriterComponent, PMLibWinForms", "ClearBufferCommand", "175", "PostRowsToBufferCommand", "176",
                    "UpdatePricesFromBufferCommand", "177", "FieldNameBufferProductID", "ProductID", "FieldNameBufferPrice", "Price")
                + SelfOfferAndPerfumeScreens.Command(175, 3, "DELETE FROM PriceBuffer")
                + SelfOfferAndPerfumeScreens.Command(176, 4, "INSERT INTO PriceBuffer (ProductID, Price) VALUES (@ProductID, @Price)", "ProductID:String", "Price:Decimal")
                + SelfOfferAndPerfumeScreens.Command(177, 3, "UPDATE Goods SET Price = (SELECT b.Price FROM PriceBuffer b WHERE b.ProductID = Goods.ProductID) WHERE ProductID IN (SELECT ProductID FROM PriceBuffer)")
                + SelfOfferAndPerfumeScreens.Component(180, "PMLibWinForms.OfferServiceOnlineExporterLockSelector, PMLibWinForms", "OfferServiceConfigID", "7")
                + SelfOfferAndPerfumeScreens.Menu(181, 2, 180, "EditLockedOffers");
        }

        // The own price list opened as a document: the rows tab shows the cheapest offers with the document's markup;
        // the builder tabs take the second price with their own markups and write it into the spreadsheet template and
        // into the XML of the goods table; the toolbar export fills the template from the database; the buffer writer
        // posts the built prices into the goods; the offers kept from the public are chosen from the menu.
        [Fact]
        public void OwnPriceList_CalculatedInDocumentWindow_ExportedToFiles()
        {
            // No online address is passed, since these screens only use the local database.
            GingerAppManager app = SelfOfferAndPerfumeScreens.Start(SelfOffer(), _messages, out GingerMainForm form);
            using (form)
            {
                // An empty template with "Код" at A2 is saved in the home path as template.xlsx,
                // the file name the spreadsheet export components are configured with. Both
                // spreadsheet checks find that cell still in row 2, below the title.
                using (OfficeOpenXml.ExcelPackage p = new OfficeOpenXml.ExcelPackage())
                {
                    p.Workbook.Worksheets.Add("Прайс").Cells[2, 1].Value = "Код";
                    p.SaveAs(new FileInfo(Path.Combine(app.HomePath, "template.xlsx")));
                }
                // Opens SelfOffers row 1 of document 141; the key is a long because the DocID
                // field is configured as Int64.
                app.OpenDocument(141, 1L);
                // The opened document window is the only element at the main location.
                Control window = (Control)app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).Single();
                SelfOfferDocumentRowsListObjectGridComponent rows = SelfOfferAndPerfumeScreens.All(window).OfType<SelfOfferDocumentRowsListObjectGridComponent>().Single();
                // Cheapest offer per product times rule 1 (factor 1.5): product 101 has 5400 and
                // 5100, so 5100 × 1.5 = 7650; then 4200 × 1.5 = 6300 and 3100 × 1.5 = 4650.
                Assert.Equal(new[] { "101 7650", "102 6300", "103 4650" }, ((SelfOfferDocument)rows.Document).Rows.Select(r => r.ProductID + " " + r.Price.ToString("0")));
                Assert.Equal(3, rows.Grid.RowCount);

                // The builders come in control-tree order; the test takes the first as the one
                // exporting through 170 (spreadsheet) and the second as the one exporting through
                // 171 (XML).
                SelfOfferRowListViewComponent[] builders = SelfOfferAndPerfumeScreens.All(window).OfType<SelfOfferRowListViewComponent>().ToArray();
                // 101 gets the dearer offer, 5400, which reaches the 5000 step, so 5400 × 1.1 =
                // 5940, shown with A-1's native name. Products with a single offer give 4200 × 1.2
                // = 5040 and 3100 × 1.2 = 3720.
                Assert.Equal(new[] { "101 Chanel Chance EDT 100ml 5940", "102 Dior Sauvage EDP 60 ml 5040", "103 Gucci Bloom EDP 30ml 3720" },
                    builders[0].List.Select(r => r.ProductID + " " + r.ProductName + " " + r.Price.ToString("0")));
                string xlsx = Path.Combine(app.HomePath, "own.xlsx"), xml = Path.Combine(app.HomePath, "own.xml"), stock = Path.Combine(app.HomePath, "stock.xlsx");
                // Each export button opens a save dialog, so the click runs inside Answering with
                // a SaveAs answer for its target file.
                foreach (var export in new[] { Tuple.Create(builders[0], xlsx), Tuple.Create(builders[1], xml) })
                    SelfOfferAndPerfumeScreens.Answering(() => SelfOfferAndPerfumeScreens.All(export.Item1).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Single(i => i.Text == "Выгрузить").PerformClick(),
                        SelfOfferAndPerfumeScreens.SaveAs(export.Item2));
                // The title goes to row 1, column 2, as TitleTemplateRow and TitleTemplateCol say;
                // the template's row 2 stays, and the built rows follow from row 3.
                Assert.Equal(new[] { ",Прайс-лист,", "Код,,", "101,Chanel Chance EDT 100ml,5940", "102,Dior Sauvage EDP 60 ml,5040", "103,Gucci Bloom EDP 30ml,3720" },
                    Cells(xlsx).Select(r => string.Join(",", r)));
                DataSet goods = new DataSet();
                goods.ReadXml(xml);
                // Every Goods row from command 173 is written: built prices replace those of 101
                // and 102, while 104, which has no built row, keeps 900 and gets quantity 0.
                Assert.Equal(new[] { "101,Chance,5940,5", "102,Sauvage,5040,2", "104,Egoiste,900,0" }, goods.Tables["Goods"].Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));

                // The document toolbar button carries the display name of component 163.
                SelfOfferAndPerfumeScreens.Answering(() => window.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "SelfOfferExcelExportInDocumentComponent").PerformClick(),
                    SelfOfferAndPerfumeScreens.SaveAs(stock));
                // The title "Остатки" sits at row 1, column 1, and the rows come from command 172
                // with Name as the product text and Quant. All three goods pass Quant > 1.
                Assert.Equal(new[] { "Остатки,,", "Код,,", "101,Chance,5", "104,Egoiste,7", "102,Sauvage,2" }, Cells(stock).Select(r => string.Join(",", r)));

                // Component 174 writes through the buffer commands, so only products present in
                // Goods are updated and 104 keeps 900.
                Assert.True(((ISelfOfferExporter)app.CreateComponent(174)).Export(builders[0].List));
                Assert.Equal(new[] { "101 5940", "102 5040", "104 900" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT ProductID, Price FROM Goods ORDER BY ProductID"));

                // Menu 181 calls EditLockedOffers on selector 180; the dialog gets the item at
                // index 1 of its checked list ticked and is confirmed with OK.
                SelfOfferAndPerfumeScreens.Answering(() => app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(181)), f =>
                {
                    SelfOfferAndPerfumeScreens.All(f).OfType<CheckedListBox>().Single().SetItemChecked(1, true);
                    f.DialogResult = DialogResult.OK;
                });
                // The choice lands as the single line "2" in LockedOffers.txt under the offer
                // service's data path.
                Assert.Equal(new[] { "2" }, File.ReadAllLines(Path.Combine(((OfferServiceDB)app.GetService(7)).GetDataPath(), "LockedOffers.txt")));
            }
        }
    }

    // The perfume catalogue screens over the ZenlaTo Online stand-in (catalogue of brands, lines, genders, types, packs)
    // and the local catalogue tables; the offer rows' idents (aromat, type, pack, volume, detail) are kept in OfferRows.
    public class PerfumeScreensTests : IClassFixture<OnlineServer>
    {
        /// <summary>
        /// One server instance serves every test of this class as an xUnit class fixture; its
        /// Adress is passed to Start so the application signs in against it.
        /// </summary>
        readonly OnlineServer _server;
        readonly List<string> _messages = new List<string>();

        public PerfumeScreensTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>
        /// The online service 5 and five list controllers, 190 to 194 in array order (brands,
        /// genders, concentrations, packs, flankers), each bound to perfume service 9. Service 9
        /// wires adapters 202 to 205, ident commands 230 to 232 and the OfferRows ident columns.
        /// The six LocalTable calls yield controllers 243, 248, 253, 258, 263 and 268, the
        /// TableControllerID values of adapters 200 to 205. Commands 220, 222 and 225 insert a row
        /// and return last_insert_rowid, which gives new local brands, aromats and details their
        /// keys.
        /// </summary>
        internal static readonly string Perfume =
            "<ConfigService><ID>5</ID><DisplayName>ZenlaTo Online</DisplayName><ServiceTypeName>RaltaTec.MobilePMService, RaltaTec</ServiceTypeName></ConfigService>"
            + string.Concat(new[] { "BrandPMCollection", "GenderPMCollection", "ConcPMCollection", "PackPMCollection", "FlankerPMCollection" }.Select((t, i) =>
                string.Format("<ConfigDataListController><ID>{0}</ID><DisplayName>{1}</DisplayName><ComponentTypeName>RaltaTec.Models.{1}, RaltaTec</ComponentTypeName><ComponentProperties>{2}</ComponentProperties></ConfigDataListController>",
                    190 + i, t, SelfOfferAndPerfumeScreens.Props("ParfumServiceID", "9"))))
            + "<ConfigService><ID>9</ID><DisplayName>Парфюмерия</DisplayName><ServiceTypeName>RaltaTec.ParfumService, RaltaTec</ServiceTypeName><ServiceProperties>"
            + SelfOfferAndPerfumeScreens.Props("OfferSeviceID", "7", "BrandsPMDataListID", "190", "GenderPMDataListID", "191", "ConcentreesPMDataListID", "192", "PacksPMDataListID", "193",
                "FlankerPMDataListID", "194", "LocalAromatAdapterID", "202", "LocalProductTypeAdapterID", "203", "LocalPackAdapterID", "204", "LocalDetailAdapterID", "205",
                "LoadOfferIdentCommand", "230", "LoadOfferIdentRowCommand", "231", "UpdateOfferIdentCommand", "232", "FieldNameAromatID", "AromatID", "FieldNameProductTypeID", "TypeID",
                "FieldNamePackID", "PackID", "FieldNameVolume", "Volume", "FieldNameDetailID", "DetailID", "FieldNameParfumIdent", "Ident", "BrandEntityID", "334")
            + "</ServiceProperties></ConfigService>"
            + SelfOfferAndPerfumeScreens.LocalTable(240, "PBrands", "PMID INT, Name TEXT", "BrandID")
            + SelfOfferAndPerfumeScreens.LocalTable(245, "PSexes", "PMID INT, Name TEXT, ProductSex TEXT", "SexID", "(1, 1, 'female', 'жен'), (2, 2, 'male', 'муж'), (3, 3, 'unisex', 'унисекс')")
            + SelfOfferAndPerfumeScreens.LocalTable(250, "PAromats", "PMID INT, Name TEXT, BrandID INT, SexID INT", "AromatID")
            + SelfOfferAndPerfumeScreens.LocalTable(255, "PTypes", "PMID INT, Name TEXT", "TypeID", "(1, 1, 'туалетная вода'), (2, 2, 'парфюмерная вода')")
            + SelfOfferAndPerfumeScreens.LocalTable(260, "PPacks", "PMID INT, Name TEXT", "PackID", "(1, 1, 'тестер')")
            + SelfOfferAndPerfumeScreens.LocalTable(265, "PDetails", "ProductDetail TEXT", "DetailID")
            + SelfOfferAndPerfumeScreens.Component(200, "RaltaTec.ParfumDataTableAdapter, RaltaTec", "TableControllerID", "243", "ZenlaToIDField", "PMID", "LocalNameField", "Name", "AppendCommand", "220")
            + SelfOfferAndPerfumeScreens.Component(201, "RaltaTec.ParfumSexDataTableAdapter, RaltaTec", "TableControllerID", "248", "ZenlaToIDField", "PMID", "LocalNameField", "Name", "ProductSexFieldName", "ProductSex")
            + SelfOfferAndPerfumeScreens.Component(202, "RaltaTec.ParfumLineDataTableAdapter, RaltaTec", "TableControllerID", "253", "ZenlaToIDField", "PMID", "LocalNameField", "Name", "AppendCommand", "222",
                "LocalBrandAdapter", "200", "LocalSexAdapter", "201", "BrandFieldName", "BrandID", "SexFieldName", "SexID")
            + SelfOfferAndPerfumeScreens.Component(203, "RaltaTec.ParfumTypeDataTableAdapter, RaltaTec", "TableControllerID", "258", "ZenlaToIDField", "PMID", "LocalNameField", "Name")
            + SelfOfferAndPerfumeScreens.Component(204, "RaltaTec.ParfumPackDataTableAdapter, RaltaTec", "TableControllerID", "263", "ZenlaToIDField", "PMID", "LocalNameField", "Name")
            + SelfOfferAndPerfumeScreens.Component(205, "RaltaTec.ParfumDetailDataTableAdapter, RaltaTec", "TableControllerID", "268", "FieldNameDetail", "ProductDetail", "AppendDetailCommandID", "225")
            + SelfOfferAndPerfumeScreens.Command(220, 7, "INSERT INTO PBrands (PMID, Name) VALUES (@PMID, @Name); SELECT last_insert_rowid()", "PMID:Int32", "Name:String")
            + SelfOfferAndPerfumeScreens.Command(222, 7, "INSERT INTO PAromats (PMID, Name, BrandID, SexID) VALUES (@PMID, @Name, @BrandID, @SexID); SELECT last_insert_rowid()",
                "PMID:Int32", "Name:String", "BrandID:Int32", "SexID:Int32")
            + SelfOfferAndPerfumeScreens.Command(225, 7, "INSERT INTO PDetails (ProductDetail) VALUES (@ProductDetail); SELECT last_insert_rowid()", "ProductDetail:String")
            + SelfOfferAndPerfumeScreens.Command(230, 0, "SELECT RowID, AromatID, TypeID, PackID, Volume, DetailID FROM OfferRows")
            + SelfOfferAndPerfumeScreens.Command(231, 5, "SELECT RowID, AromatID, TypeID, PackID, Volume, DetailID FROM OfferRows WHERE RowID = @RowID", "RowID:Int32")
            + SelfOfferAndPerfumeScreens.Command(232, 2, "UPDATE OfferRows SET AromatID = @AromatID, TypeID = @TypeID, PackID = @PackID, Volume = @Volume, DetailID = @DetailID, Ident = @Ident WHERE RowID = @RowID",
                "RowID:Int32", "AromatID:Int32", "TypeID:Int32", "PackID:Int32", "Volume:Decimal", "DetailID:Int32", "Ident:String");

        // The wizard from the brands tab to the models: brand, line, a word of the line chosen for the offers, models applied.
        static void Match(ParfumServiceOfferWizard wizard, string brand, string line)
        {
            DataGridView brands = SelfOfferAndPerfumeScreens.Named<DataGridView>(wizard, "gingerDataGridViewBrands");
            // The brand row is found by its name in colBrandName, and its select cell is clicked.
            SelfOfferAndPerfumeScreens.Click(brands, brands.Columns["colSelectBrand"].Index, Array.IndexOf(SelfOfferAndPerfumeScreens.Rows(brands, brands.Columns["colBrandName"].Index), brand));
            DataGridView lines = SelfOfferAndPerfumeScreens.Named<DataGridView>(wizard, "gingerDataGridViewLines");
            // Only row 0 of the lines grid is used: its apply cell is clicked.
            SelfOfferAndPerfumeScreens.Click(lines, lines.Columns["colSelOffersToApply"].Index, 0);
            // The word button whose input word equals line is pressed; Single fails if no button
            // carries that word or several do.
            SelfOfferAndPerfumeScreens.All(SelfOfferAndPerfumeScreens.Named<NameByWordsViewControl>(wizard, "nameByWordsViewControlOffers")).OfType<WordInfoButton>().Single(b => b.Info.InputWord == line).PerformClick();
            // Next and then Apply hand the models to the row; the callers then check the row's
            // AromatID in the database.
            SelfOfferAndPerfumeScreens.Named<Button>(wizard, "btnSelectedOffersNext").PerformClick();
            SelfOfferAndPerfumeScreens.Named<Button>(wizard, "btnModelsApply").PerformClick();
        }

        // The definer opened from the menu fills type, pack and volume of all rows from their names and saves them; its
        // wizard attaches Dior Sauvage (made a local aromat with its brand and gender) to the Dior row. The same wizard,
        // run by the rows component from the menu of the offer rows table on its selected row, attaches Gucci Bloom to the Gucci row.
        [Fact]
        public void Definer_AndRowsWizard_AttachLineTypeAndVolumeToSupplierRows()
        {
            // Menu 273 gets owner category 2 and owner object 277 in place of category 0, which
            // puts item m273 on the toolbar of the view of table controller 277 over OfferRows,
            // where the test clicks it later.
            GingerAppManager app = SelfOfferAndPerfumeScreens.Start(Perfume
                + SelfOfferAndPerfumeScreens.Component(270, "PMLibWinForms.ParfumServiceOffersDefiner, PMLibWinForms") + SelfOfferAndPerfumeScreens.Menu(271, 3, 270)
                + SelfOfferAndPerfumeScreens.Component(272, "PMLibWinForms.ParfumServiceAromatDefineDataRowsComponent, PMLibWinForms") + SelfOfferAndPerfumeScreens.Menu(273, 14, 272).Replace("<OwnerCategory>0</OwnerCategory>", "<OwnerCategory>2</OwnerCategory><OwnerObjectID>277</OwnerObjectID>")
                + SelfOfferAndPerfumeScreens.Command(275, 0, "SELECT RowID, DocID, NativeName FROM OfferRows") + SelfOfferAndPerfumeScreens.Command(276, 5, "SELECT RowID, DocID, NativeName FROM OfferRows WHERE RowID = @RowID", "RowID:Int32")
                + "<ConfigDataTableController><ID>277</ID><DisplayName>Строки</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>RowID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>275</CommandSelectID><CommandSelectRowID>276</CommandSelectRowID></ConfigDataTableController>",
                _messages, out GingerMainForm form, _server.Adress);
            using (form)
            {
                // Menu 271 opens the definer at the main location.
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(271));
                ParfumServiceOffersDefiner definer = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<ParfumServiceOffersDefiner>().Single();
                DataGridView grid = SelfOfferAndPerfumeScreens.Named<DataGridView>(definer, "gingerDataGridView1");
                // With all rows selected, the automatic specification fills type, volume and pack
                // from each name.
                grid.SelectAll();
                grid.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == "specificationAutoToolStripMenuItem").PerformClick();
                // Columns 2, 5, 6 and 8 hold name, type, volume and pack. "100 ml" and "60 ml"
                // give 100.0 and 60.0, while "100ml" and "30ml" give 0.0, and "тестер" gives the
                // pack.
                Assert.Equal(new[] { "Chanel Chance edt 100 ml тестер,туалетная вода,100.0,тестер", "Chanel Chance EDT 100ml,туалетная вода,0.0,", "Dior Sauvage EDP 60 ml,парфюмерная вода,60.0,",
                    "Gucci Bloom EDP 30ml,парфюмерная вода,0.0," }, SelfOfferAndPerfumeScreens.Rows(grid, 2, 5, 6, 8));
                SelfOfferAndPerfumeScreens.All(definer).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Name == "tsbSaveChanges").PerformClick();
                // After saving, the IDs come from the seeded local tables: туалетная вода is type
                // 1, парфюмерная вода is type 2 and тестер is pack 1. RowID 3 is the Chanel tester
                // row with volume 100.
                Assert.Equal(new[] { "1 0 1 0 0", "2 0 2 0 60", "3 0 1 1 100", "4 0 2 0 0" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT RowID, AromatID, TypeID, PackID, Volume FROM OfferRows ORDER BY RowID"));

                int dior = Array.IndexOf(SelfOfferAndPerfumeScreens.Rows(grid, 2), "Dior Sauvage EDP 60 ml");
                // The wizard column of the Dior row opens the wizard at the separate location.
                SelfOfferAndPerfumeScreens.Click(grid, grid.Columns["colOfferNameSendWizard"].Index, dior);
                ParfumServiceOfferWizard wizard = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.separate).OfType<ParfumServiceOfferWizard>().Single();
                // The brand list shows only Dior for this row's name.
                Assert.Equal(new[] { "Dior" }, SelfOfferAndPerfumeScreens.Rows(SelfOfferAndPerfumeScreens.Named<DataGridView>(wizard, "gingerDataGridViewBrands"), 1));
                Match(wizard, "Dior", "Sauvage");
                // Applying closes the wizard, leaving nothing at the separate location.
                Assert.Empty(app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.separate));
                // The Dior row gets AromatID 1, the first row inserted into PAromats, and its
                // ident string; type, pack and volume stay as saved.
                Assert.Equal("2 1 2 0 60 1-2-0-600-0", SelfOfferAndPerfumeScreens.Query(app, "SELECT RowID, AromatID, TypeID, PackID, Volume, Ident FROM OfferRows WHERE RowID = 2").Single());
                // The new aromat carries the service's line ID, the brand added to PBrands and the
                // male sex from seeded PSexes row 2.
                Assert.Equal(new[] { "31861 Sauvage Dior муж" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT a.PMID, a.Name, b.Name, s.ProductSex FROM PAromats a JOIN PBrands b ON b.BrandID = a.BrandID JOIN PSexes s ON s.SexID = a.SexID"));
                Assert.Equal("Dior Sauvage муж", grid[grid.Columns["colAromat"].Index, dior].Value);

                // Table controller 277 opens as the active tab.
                app.ViewDataTableController(277);
                Control offerRows = (Control)app.VisualComponentsManager.GetActiveTabObject();
                DataGridView rowsGrid = offerRows.Controls.OfType<DataGridView>().Single();
                // The Gucci row is made current because the rows component works on the selected
                // row.
                rowsGrid.CurrentCell = rowsGrid.Rows[Array.IndexOf(SelfOfferAndPerfumeScreens.Rows(rowsGrid, 2), "Gucci Bloom EDP 30ml")].Cells[0];
                offerRows.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "m273").PerformClick();
                // From the table toolbar the wizard opens at the main location rather than the
                // separate one, with the row's name in its description.
                wizard = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<ParfumServiceOfferWizard>().Single();
                Assert.Equal("Gucci Bloom EDP 30ml", SelfOfferAndPerfumeScreens.Named<Label>(wizard, "labelDescription").Text);
                Match(wizard, "Gucci", "Bloom");
                // Gucci gets AromatID 2, the next PAromats row, and keeps type 2 from the
                // definer's save.
                Assert.Equal("4 2 2 0 0 2-2-0-0-0", SelfOfferAndPerfumeScreens.Query(app, "SELECT RowID, AromatID, TypeID, PackID, Volume, Ident FROM OfferRows WHERE RowID = 4").Single());
                // After applying, the wizard is back on its first tab.
                Assert.Equal(0, SelfOfferAndPerfumeScreens.Named<TabControl>(wizard, "tabControl1").SelectedIndex);
            }
        }

        // The catalogue screens: the add form and the batch matcher (listing the service's brands) from the menu; the
        // aromat card as a helper following the aromat in the global context; on the products list the define-info
        // view of the current row after its detection was saved, the card of the row's line and the brands tree; on
        // the local brands list the service's brands to import, one added to the local table by its "<<" button.
        [Fact]
        public void CatalogueScreens_CardDefineInfoBrandsTreeAndBrandImportList()
        {
            // Helper 304 finds a product's line ID with command 328 and shows entity 310, which
            // reads PAromats through controller 253 by PMID. Presentation 323 lists PProducts with
            // helpers 306, 304 and 307 and writes detections with command 322. Presentation 332
            // shows PBrands through controller 243 with brand import helper 330, and entity 334
            // appends missing brands with command 220.
            GingerAppManager app = SelfOfferAndPerfumeScreens.Start(Perfume
                + SelfOfferAndPerfumeScreens.Component(300, "PMLibWinForms.ParfumAddControl, PMLibWinForms", "ParfumServiceID", "9") + SelfOfferAndPerfumeScreens.Menu(301, 3, 300)
                + SelfOfferAndPerfumeScreens.Component(302, "PMLibWinForms.CustomControls.ParfumServiceOfferWizard2, PMLibWinForms") + SelfOfferAndPerfumeScreens.Menu(303, 3, 302)
                + SelfOfferAndPerfumeScreens.Component(304, "PMLibWinForms.PMAromatHelperComponent, PMLibWinForms", "PMServiceID", "5", "EntityInfoAromatPM", "310", "PMAromatIDFieldName", "LinePMID",
                    "EntityProduct", "327", "GetAromatByProductCommandID", "328")
                + SelfOfferAndPerfumeScreens.Menu(305, 17, 304)
                + "<ConfigDataTableController><ID>326</ID><DisplayName>Товары</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>ProductID</PrimaryKey><LoadModel>0</LoadModel><CommandSelectID>321</CommandSelectID></ConfigDataTableController>"
                + "<ConfigEntityInfo><ID>327</ID><DisplayName>Товар</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>326</DataControllerID>"
                + "<KeyDataPropertyName>ProductID</KeyDataPropertyName><DisplayDataPropertyName>ProductName</DisplayDataPropertyName></ConfigEntityInfo>"
                + SelfOfferAndPerfumeScreens.Command(328, 7, "SELECT LinePMID FROM PProducts WHERE ProductID = @ProductID", "ProductID:Int64")
                + "<ConfigEntityInfo><ID>310</ID><DisplayName>Аромат PM</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>253</DataControllerID>"
                + "<KeyDataPropertyName>PMID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>"
                + SelfOfferAndPerfumeScreens.Component(306, "PMLibWinForms.ParfumDefineItemViewBrowserComponent, PMLibWinForms")
                + SelfOfferAndPerfumeScreens.Component(307, "PMLibWinForms.PMAromatsBrowserHelperTreeComponent, PMLibWinForms", "ParfumServiceID", "9")
                + SelfOfferAndPerfumeScreens.Table(320, "PProducts", "CREATE TABLE PProducts (ProductID INTEGER PRIMARY KEY, ProductName TEXT, BrandPMID INT, LinePMID INT, GenderPMID INT, ConcPMID INT, "
                    + "Vol NUMERIC, PackPMID INT); INSERT INTO PProducts (ProductID, ProductName, LinePMID) VALUES (1, 'Chanel Chance edt 100 ml', 610), (2, 'Dior Sauvage муж edp 60 ml', 31861)")
                + SelfOfferAndPerfumeScreens.Command(321, 0, "SELECT ProductID, ProductName, BrandPMID, LinePMID, GenderPMID, ConcPMID, Vol, PackPMID FROM PProducts")
                + SelfOfferAndPerfumeScreens.Command(322, 4, "UPDATE PProducts SET BrandPMID = @BrandPMID, LinePMID = @LinePMID, GenderPMID = @GenderPMID, ConcPMID = @ConcPMID, Vol = @Vol, PackPMID = @PackPMID "
                    + "WHERE ProductID = @ProductID", "BrandPMID:Int64", "LinePMID:Int64", "GenderPMID:Int64", "ConcPMID:Int64", "Vol:Decimal", "PackPMID:Int64", "ProductID:Int64")
                + SelfOfferAndPerfumeScreens.Presentation(323, "RaltaTec.Models.DefineInfoProductDataPresentation, RaltaTec",
                    SelfOfferAndPerfumeScreens.Props("SelectCommandID", "321", "PrimaryKey", "ProductID", "UpdateValuesPMCommandID", "322", "TableHelpers", "306,304,307"))
                + SelfOfferAndPerfumeScreens.Menu(324, 1, 323)
                + SelfOfferAndPerfumeScreens.Component(330, "PMLibWinForms.PMBrandsBrowserHelperObjectListComponent, PMLibWinForms", "BrandsPMDataListPresentationID", "331")
                + SelfOfferAndPerfumeScreens.Presentation(331, "RaltaTec.Models.BrandsPMPresentation, RaltaTec", SelfOfferAndPerfumeScreens.Props("ParfumServiceID", "9"))
                + SelfOfferAndPerfumeScreens.Presentation(332, "GingerCore.DataTableControllerPresentation, GingerCore", SelfOfferAndPerfumeScreens.Props("TableHelpers", "330"), 243)
                + SelfOfferAndPerfumeScreens.Menu(333, 1, 332)
                + "<ConfigEntityInfo><ID>334</ID><DisplayName>Бренд PM</DisplayName><EntityManagerTypeName>RaltaTec.Models.BrandPMEntity, RaltaTec</EntityManagerTypeName><EntityManagerProperties>"
                + SelfOfferAndPerfumeScreens.Props("DataListID", "190", "LocalTableControllerID", "243", "DataBaseFieldName", "PMID", "DataBaseLocalNameFieldName", "Name", "AppendMissingCommandID", "220")
                + "</EntityManagerProperties></ConfigEntityInfo>", _messages, out GingerMainForm form, _server.Adress);
            using (form)
            {
                IVisualElementManager vm = app.VisualComponentsManager;
                // Menu 301 shows the add control at the main location.
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(301));
                Assert.Single(vm.GetElementsOnLocation(VisualElementLocation.main).OfType<ParfumAddControl>());
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(303));
                ParfumServiceOfferWizard2 matcher = vm.GetElementsOnLocation(VisualElementLocation.main).OfType<ParfumServiceOfferWizard2>().Single();
                // The brand data button fills the matcher's only grid with the service's brands;
                // columns 1 and 2 hold name and country.
                SelfOfferAndPerfumeScreens.Named<Button>(matcher, "btnBrandData").PerformClick();
                Assert.Equal(new[] { "Chanel,France", "Dior,France", "Gucci,Italy" }, SelfOfferAndPerfumeScreens.Rows(SelfOfferAndPerfumeScreens.All(matcher).OfType<DataGridView>().Single(), 1, 2));

                // The helper from menu 305 follows the global context; after PMID 610 is added, it
                // is found by searching the controls of all open forms.
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(305));
                app.GlobalContextAdd("PMID", 610);
                PMAromatHelperComponent card = Application.OpenForms.Cast<Form>().SelectMany(SelfOfferAndPerfumeScreens.All).OfType<PMAromatHelperComponent>().Single();
                Assert.Equal(new[] { "Chanel Chance Chanel for women", "female", "2002", "France" }, new[] { "lblAromatName", "lblSex", "lblYear", "lblCountry" }.Select(n => SelfOfferAndPerfumeScreens.Named<Label>(card, n).Text));
                Assert.Equal("Верхние ноты: pink pepper, lemon, pineapple\r\nСредние ноты: hyacinth, jasmine\r\nШлейф: patchouli, vetiver, musk", SelfOfferAndPerfumeScreens.All(card).OfType<TextBox>().Single().Text);
                app.GlobalContextAdd("ProductID", 2); // the product's line Sauvage takes priority over the aromat 610, also on the next reload
                // Raising the change event makes the card reload; ProductID 2 leads it through
                // command 328 to LinePMID 31861.
                app.GlobalContextRaiseChangeEvent();
                Assert.Equal("Dior Sauvage Dior for men", SelfOfferAndPerfumeScreens.Named<Label>(card, "lblAromatName").Text);

                // Presentation 323 opens as a data browser, and each toolbar item other than
                // "Обновить" opens one of its table helpers.
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(324));
                Control products = vm.GetElementsOnLocation(VisualElementLocation.main).OfType<IVisualGingerDataBrowser>().Cast<Control>().Single();
                foreach (ToolStripItem helper in products.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Where(i => i.Text != "Обновить").ToArray())
                    helper.PerformClick();
                ((RaltaTec.Models.DefineInfoProductDataPresentation)((IVisualGingerDataBrowser)products).Collection).DetectAndSaveByIndex(1);
                Assert.Equal("2 Dior Sauvage муж edp 60 ml 160 0 2 2 60 -1", SelfOfferAndPerfumeScreens.Query(app, "SELECT * FROM PProducts WHERE ProductID = 2").Single());
                DataGridView rows = products.Controls.OfType<DataGridView>().Single();
                // Making row 1 current drives the define-info view, whose fifth row shows the
                // volume 60.0.
                rows.CurrentCell = rows[0, 1];
                DataGridView define = SelfOfferAndPerfumeScreens.All(SelfOfferAndPerfumeScreens.All(products).OfType<ParfumDefineItemViewBrowserComponent>().Single()).OfType<DataGridView>().Single();
                Assert.Equal("Объем,60.0", SelfOfferAndPerfumeScreens.Rows(define, 0, 1)[4]);
                PMAromatHelperComponent rowCard = SelfOfferAndPerfumeScreens.All(products).OfType<PMAromatHelperComponent>().Single();
                Assert.Equal("Chanel Chance Chanel for women", SelfOfferAndPerfumeScreens.Named<Label>(rowCard, "lblAromatName").Text);
                // The tree lists the service's brands; the checks below compare the image keys of
                // lines within and across brands.
                TreeView tree = SelfOfferAndPerfumeScreens.All(products).OfType<TreeView>().Single();
                Assert.Equal(new[] { "Chanel", "Dior", "Gucci" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                tree.Nodes[0].Expand(); // Chance and Coco Mademoiselle, female
                tree.Nodes[1].Expand(); // Sauvage, male
                string female = tree.Nodes[0].Nodes[0].ImageKey, male = tree.Nodes[1].Nodes[0].ImageKey;
                // Both female Chanel lines share one image key, the male Sauvage line has another,
                // and none is empty.
                Assert.True(female != "" && male != "" && female != male && tree.Nodes[0].Nodes[1].ImageKey == female, female + "|" + male);

                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(333));
                // The brands browser of presentation 332 is the last data browser at the main
                // location, because the products browser is still open.
                Control brands = vm.GetElementsOnLocation(VisualElementLocation.main).OfType<IVisualGingerDataBrowser>().Cast<Control>().Last();
                // The helper button carries the display name of component 330.
                brands.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "PMBrandsBrowserHelperObjectListComponent").PerformClick();
                DataGridView import = SelfOfferAndPerfumeScreens.All(brands).OfType<PMBrandsBrowserHelperObjectListComponent>().Single().Grid;
                // The columns are picked by DataPropertyName, ClearName and country, among the
                // visible ones.
                Assert.Equal(new[] { "Chanel,France", "Dior,France", "Gucci,Italy" },
                    SelfOfferAndPerfumeScreens.Rows(import, new[] { "ClearName", "country" }.Select(p => import.Columns.Cast<DataGridViewColumn>().Single(c => c.Visible && c.DataPropertyName == p).Index).ToArray()));
                import.CurrentCell = import[0, 2];
                // Row 2 is Gucci in the list order Chanel, Dior, Gucci.
                SelfOfferAndPerfumeScreens.Click(import, 0, 2); // "<<": Gucci into the local brands table
                // The brand lands in PBrands with the service's ID as PMID.
                Assert.Equal(new[] { "252 Gucci" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT PMID, Name FROM PBrands"));
            }
        }

        // The definer closed while its wizard is open closes the wizard too, so the definer opened again attaches Dior
        // Sauvage to the Dior row through a wizard of its own.
        [Fact]
        public void Definer_ClosedWithWizardOpen_ReopenedAttachesLine()
        {
            GingerAppManager app = SelfOfferAndPerfumeScreens.Start(Perfume
                + SelfOfferAndPerfumeScreens.Component(270, "PMLibWinForms.ParfumServiceOffersDefiner, PMLibWinForms") + SelfOfferAndPerfumeScreens.Menu(271, 3, 270),
                _messages, out GingerMainForm form, _server.Adress);
            using (form)
            {
                // Both passes open the definer and start Dior's wizard; only the first pass then
                // closes the definer.
                for (int i = 0; i < 2; i++)
                {
                    app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(271));
                    ParfumServiceOffersDefiner definer = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<ParfumServiceOffersDefiner>().Single();
                    DataGridView grid = SelfOfferAndPerfumeScreens.Named<DataGridView>(definer, "gingerDataGridView1");
                    SelfOfferAndPerfumeScreens.Click(grid, grid.Columns["colOfferNameSendWizard"].Index, Array.IndexOf(SelfOfferAndPerfumeScreens.Rows(grid, 2), "Dior Sauvage EDP 60 ml"));
                    if (i == 0)
                        app.VisualComponentsManager.Close(definer);
                }
                Match(app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.separate).OfType<ParfumServiceOfferWizard>().Single(), "Dior", "Sauvage");
                // The Dior row gets AromatID 1, the first aromat inserted into this test's
                // database.
                Assert.Equal(new[] { "1" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT AromatID FROM OfferRows WHERE RowID = 2"));
            }
        }
    }
}
