/*
 * Checks that the configuration shipped beside the test binaries loads through the splash and that
 * what it declares can be built and run. Each test calls Load, which gives a new GingerAppManager
 * an empty temp home, loads the configuration through a FormSplash, and keeps the main form so
 * Dispose can release it. The tests then build every component and menu target, run commands by
 * number, and drive the modal price-list mapping dialog from a timer. They also build the exchange
 * data set from a stored price list.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using Xunit;

// the tests open WinForms windows, whose drawing library must not be used from two threads at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GingerPM.Tests
{
    /// <summary>
    /// xUnit creates a new instance of this class for each test and calls Dispose after it, so
    /// every test's main form is released once that test ends.
    /// </summary>
    public class ShippedConfigurationTests : System.IDisposable
    {
        /// <summary>
        /// Null until Load runs; the null-conditional call in Dispose covers that case.
        /// </summary>
        GingerWinForms.GingerMainForm _main;

        public void Dispose()
        {
            _main?.Dispose();
        }

        /// <summary>
        /// The order matters: bin and home paths are set before the splash reads the stored
        /// account, and the configuration must be loaded before the main form is given the manager.
        /// A false result from LoadConfiguration fails the test right here.
        /// </summary>
        GingerAppManager Load()
        {
            // The random name gives each call an empty folder, so no stored account or database
            // from another test is picked up.
            string home = Path.Combine(Path.GetTempPath(), "gpm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            GingerAppManager app = new GingerAppManager();
            app.SetBinPath(System.AppDomain.CurrentDomain.BaseDirectory);
            app.SetHomePath(home);
            // The splash is disposed as soon as loading succeeds; the loaded configuration stays
            // with the manager.
            using (FormSplash splash = new FormSplash { AppManager = app, StartOptions = new GingerStartupOptions() })
            {
                splash.ReadStoredAccount();
                Assert.True(splash.LoadConfiguration());
            }
            _main = new GingerWinForms.GingerMainForm { AppManager = app }; // the main window gives the screens their window manager
            return app;
        }

        [Fact]
        public void Every_shipped_component_and_menu_item_is_created_with_its_settings()
        {
            GingerAppManager app = Load();
            // Every configured component must be creatable; the display name becomes the assertion
            // message, so a failure names the broken component.
            foreach (ConfigGingerComponent c in app.ConfigManager.Components.GetItems())
            {
                Assert.True(app.CreateComponent(c.ID) != null, c.DisplayName);
            }
            // Items whose ComponentID is 0 are not checked; the remaining items are checked by
            // their action type.
            foreach (ConfigMenuItem m in app.ConfigManager.MenuItems.GetItems().Where(m => m.ComponentID != 0))
            {
                if (m.Action == MenuActionType.executeComponentMethod)
                {
                    IGingerComponent c = app.CreateComponent(m.ComponentID);
                    // A null MethodName passes as long as the component exists; otherwise the
                    // component's runtime type must have a public method of that name.
                    Assert.True(c != null && (m.MethodName == null || c.GetType().GetMethod(m.MethodName) != null), m.DisplayName);
                }
                else if (m.Action == MenuActionType.viewController)
                {
                    Assert.True(app.GetDataController(m.ComponentID, new GingerContext()) != null, m.DisplayName);
                }
                else if (m.Action == MenuActionType.executeServiceMethod)
                {
                    // The null-conditional turns a missing service into a failed assertion instead
                    // of a NullReferenceException.
                    Assert.True(app.GetService(m.ComponentID)?.GetType().GetMethod(m.MethodName) != null, m.DisplayName);
                }
                else if (m.Action == MenuActionType.visualComponent)
                {
                    Assert.True(app.CreateComponent(m.ComponentID) is IVisualGingerElement, m.DisplayName);
                }
                else
                {
                    // Any action other than the four checked above must be createNewDocument, so a
                    // new action type fails here until it gets its own branch.
                    Assert.Equal(MenuActionType.createNewDocument, m.Action);
                    // An empty document of the item's type must accept the manager together with
                    // the document configuration found under the same ID.
                    Assert.True(app.DocumentCreateEmpty(m.ComponentID).SetAppManager(app, app.ConfigManager.Documents.Find(m.ComponentID)), m.DisplayName);
                }
            }
        }

        [Fact]
        public void Csv_export_menu_item_writes_the_goods_into_the_home_folder()
        {
            GingerAppManager app = Load();
            GingerContext goods = new GingerContext("Name", "Мыло");
            goods.Add("Price", 10m);
            goods.Add("Quant", 3);
            // Command 12 receives one goods record: Name, Price 10 and Quant 3. The expected file
            // below shows it as the row with ID 1.
            Assert.True(app.ExecuteCommand(12, goods));
            // Single fails the test if no menu item, or more than one, carries this caption.
            app.ConfigMenuExec(app.ConfigManager.MenuItems.GetItems().Single(m => m.DisplayName == "Товары в CSV"));
            // The expected text has a semicolon-separated header, a CRLF between lines, no
            // trailing line break, and the decimal 10 written as "10".
            Assert.Equal("ID;Name;Price;Quant\r\n1;Мыло;10;3", File.ReadAllText(Path.Combine(app.HomePath, "Goods.csv")));
        }

        // A supplier's price list imported through the mapping dialog of the shipped offer service: its rows are
        // written to the database, read back and found by a word of their name.
        [Fact]
        public void Offer_service_imports_a_price_list_into_the_database_and_finds_a_row_by_a_word()
        {
            GingerAppManager app = Load();
            // The cast throws if the service configured under 410 is of another type.
            RaltaTec.OfferServiceDB svc = (RaltaTec.OfferServiceDB)app.GetService(410);
            string xls = Path.Combine(app.HomePath, "supplier.xls");
            // The sample sheet is copied into the home folder, and the import reads that copy.
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "supplier.xls"), xls);
            System.Func<Control, System.Collections.Generic.IEnumerable<Control>> all = null;
            // Yields a control followed by all of its descendants, depth first. The delegate is
            // declared as null first so the lambda can call itself.
            all = c => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(all));
            // A WinForms Timer ticks on the thread's message loop, so it still fires while the
            // call below shows the mapping dialog and waits.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Polls every 100 ms and does nothing until the mapping dialog is visible.
                    Form dlg = Application.OpenForms.OfType<PMLibWinForms.FormNewOffersAndMapping>().FirstOrDefault(f => f.Visible);
                    if (dlg == null)
                        return;
                    // Stopping before anything else keeps a later tick from handling the same
                    // dialog again.
                    timer.Stop();
                    var loader = (RaltaTec.OfferRowsLoaderExcel)all(dlg).OfType<PMLibWinForms.NewOfferAndMappingControl>().Single().Document.LoaderSourceRows;
                    // Reuses the mapper at index 0 if the loader already has one, otherwise adds
                    // it.
                    RaltaTec.OfferSourceColumnMapper m = loader.GetMapper(0) ?? loader.AddMapper(0);
                    // Sheet columns 0, 1 and 2 are mapped to the row's ID, name and price.
                    m.SetMappedInfo(m.NativeID, 0);
                    m.SetMappedInfo(m.NativeName, 1);
                    m.SetMappedInfo(m.NativePrice, 2);
                    // Pressing the load button ends the dialog and lets ExecuteNewOfferFromFile go
                    // on to import.
                    all(dlg).OfType<Button>().Single(b => b.Text == "Загрузить").PerformClick();
                };
                timer.Start();
                // The manager's log string is the failure message, so a failed import shows what
                // was logged.
                Assert.True(svc.ExecuteNewOfferFromFile(xls, null, false) != null, app.GetLogString());
            }
            // The lowercase word "клим" must find the row named with "Клима", and exactly that one
            // row.
            RaltaTec.IOfferRow found = Assert.Single(svc.SelectWith("клим"));
            Assert.Equal("Духи Клима 50 мл", found.NativeName);
            // The first imported row gets row ID 1.
            Assert.Equal(1, found.GetRowID());
        }

        // A price list stored by the shipped configuration goes into the ExchangePM data set with its title fields.
        [Fact]
        public void Shipped_price_list_goes_into_the_ExchangePM_data_set()
        {
            GingerAppManager app = Load();
            // The title context carries today's date and a partner name.
            GingerContext title = new GingerContext("DocDate", System.DateTime.Today);
            title.Add("PartnerName", "Альфа");
            // Command 447 stores the price list; the log string explains a failure.
            Assert.True(app.ExecuteCommand(447, title), app.GetLogString());
            RaltaTec.OfferServiceDB svc = (RaltaTec.OfferServiceDB)app.GetService(410);
            // Stored documents are read again so the service sees the price list command 447 just
            // stored.
            svc.ReadStoredDocuments();

            // An empty table and null are passed; the titles table must then hold exactly the one
            // stored price list.
            System.Data.DataSet set = RaltaTec.PMUtils.CreateExchangeDataSet(svc, new System.Data.DataTable(), null);
            Assert.Single(set.Tables[RaltaTec.PMUtils.OfferTitlesTableName].Rows);
        }
    }
}
