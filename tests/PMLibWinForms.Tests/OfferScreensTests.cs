/*
 * Drives the offer service through its WinForms screens in a real main window. A configuration
 * string declares service 1, with OffersVisualComponentManager as its visual manager and document
 * type 2. Start loads that configuration into a fresh temporary home, shows GingerMainForm and
 * imports a three-row Excel price list by answering the mapping dialog from a timer. Each test
 * then opens a screen through the visual manager, or hosts a control of its own, and finds the
 * controls it checks with All, a recursive walk of the control tree. The assembly attribute turns
 * off parallel runs, which matters because dialogs are found by scanning Application.OpenForms,
 * and every open form shares that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using OfficeOpenXml;
using RaltaTec;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PMLibWinForms.Tests
{
    // The offer service of the program with the PMLibWinForms OffersVisualComponentManager as its visual manager, in the
    // GingerWinForms main window; the price list is imported through the create dialog the way a user maps it.
    public class OfferScreensTests
    {
        /// <summary>
        /// Builds the text of a ServiceProperties element. Each pair of arguments becomes
        /// &lt;name&gt;value&lt;/name&gt; with the value escaped, and the whole &lt;Properties&gt;
        /// block is escaped once more because it sits as text inside the outer XML. For example,
        /// Props("A", "x&lt;y") first builds
        /// &lt;Properties&gt;&lt;A&gt;x&amp;lt;y&lt;/A&gt;&lt;/Properties&gt; and returns
        /// &amp;lt;Properties&amp;gt;&amp;lt;A&amp;gt;x&amp;amp;lt;y&amp;lt;/A&amp;gt;&amp;lt;/Properties&amp;gt;.
        /// Names are not escaped, and an odd argument count throws IndexOutOfRangeException when
        /// the missing value is read.
        /// </summary>
        internal static string Props(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder("<Properties>");
            for (int i = 0; i < nameValues.Length; i += 2)
                sb.Append('<').Append(nameValues[i]).Append('>').Append(SecurityElement.Escape(nameValues[i + 1])).Append("</").Append(nameValues[i]).Append('>');
            return SecurityElement.Escape(sb.Append("</Properties>").ToString());
        }

        /// <summary>
        /// Service 1 is built from its type name and reads three properties: the visual manager
        /// type, PriceListDataPath and DocumentTypeID 2. The ConfigDocument with ID 2 declares
        /// OfferDocument as that document's controller.
        /// </summary>
        static readonly string Config = "<Configuration><ConfigService><ID>1</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferService, RaltaTec</ServiceTypeName><ServiceProperties>"
            + Props("VisualManagerTypeName", "PMLibWinForms.OffersVisualComponentManager, PMLibWinForms", "PriceListDataPath", "Prices", "DocumentTypeID", "2")
            + "</ServiceProperties></ConfigService>"
            + "<ConfigDocument><ID>2</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocument, RaltaTec</ControllerTypeName></ConfigDocument></Configuration>";

        /// <summary>
        /// Yields the root first, then each child subtree in order, depth first. The result is
        /// lazy, so it reflects the controls present at the moment it is enumerated.
        /// </summary>
        internal static IEnumerable<Control> All(Control root)
        {
            return new[] { root }.Concat(root.Controls.Cast<Control>().SelectMany(All));
        }

        internal static string WriteXlsx(string dir)
        {
            string file = Path.Combine(dir, "supplier.xlsx");
            // A header row and three data rows. Columns 0, 1 and 2 hold article, name and price,
            // the order that the mapping in Start and OnlineScreensTests.MapColumns relies on; the
            // prices mix a double with ints.
            object[][] cells =
            {
                new object[] { "Артикул", "Наименование", "Цена" },
                new object[] { "A-1", "Chanel Chance EDT 100ml", 5400.5 },
                new object[] { "A-2", "Dior Sauvage EDP 60 ml", 4200 },
                new object[] { "A-3", "Gucci Bloom EDP 30ml", 3100 },
            };
            using (ExcelPackage p = new ExcelPackage())
            {
                ExcelWorksheet ws = p.Workbook.Worksheets.Add("Прайс");
                // EPPlus cells are 1-based, so element [r][c] goes to row r+1, column c+1, and the
                // header lands in row 1.
                for (int r = 0; r < cells.Length; r++)
                    for (int c = 0; c < cells[r].Length; c++)
                        ws.Cells[r + 1, c + 1].Value = cells[r][c];
                p.SaveAs(new FileInfo(file));
            }
            return file;
        }

        // Program start: configuration, main window, services; then a price list imported through the mapping dialog.
        internal static OfferService Start(out GingerMainForm form, out IOfferDocument doc)
        {
            // A GUID in the folder name gives each call its own home, so the price list data and
            // supplier.xlsx of one test stay apart from another's.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pmwf_" + Guid.NewGuid().ToString("N"))).FullName;
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(home);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(Config)));
            form = new GingerMainForm { AppManager = app };
            form.Show();
            app.LoadServices();
            // ID 1 is the ConfigService in Config. Both type checks make a wrong type name fail
            // here rather than in a later cast.
            OfferService svc = Assert.IsType<OfferService>(app.GetService(1));
            Assert.IsType<OffersVisualComponentManager>(svc.VisualManager);
            string file = WriteXlsx(home);
            Exception error = null;
            // The call below blocks this thread while the dialog is up, so the dialog is answered
            // from a WinForms Timer. Its Tick is raised on the UI thread through the message loop
            // that is running, polling every 100 ms.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Ticks that arrive before the dialog is visible just return and wait for the
                    // next one.
                    FormNewOffersAndMapping dlg = Application.OpenForms.OfType<FormNewOffersAndMapping>().FirstOrDefault(f => f.Visible);
                    if (dlg == null)
                        return;
                    // Stopped before anything else, so the dialog is answered once and a slow or
                    // failing handler is not re-entered by the next tick.
                    timer.Stop();
                    try
                    {
                        NewOfferAndMappingControl ctrl = All(dlg).OfType<NewOfferAndMappingControl>().Single();
                        // The loader of the new document's source rows; the cast throws for any
                        // loader other than the Excel one.
                        OfferRowsLoaderExcel excel = (OfferRowsLoaderExcel)ctrl.Document.LoaderSourceRows;
                        // The mapper for sheet index 0, added if the loader has none yet. Columns
                        // 0, 1 and 2 are then bound to article, name and price in WriteXlsx order.
                        OfferSourceColumnMapper m = excel.GetMapper(0) ?? excel.AddMapper(0);
                        m.SetMappedInfo(m.NativeID, 0);
                        m.SetMappedInfo(m.NativeName, 1);
                        m.SetMappedInfo(m.NativePrice, 2);
                        // Presses the button with the text Загрузить, as a user would, to finish
                        // the dialog.
                        All(dlg).OfType<Button>().Single(b => b.Text == "Загрузить").PerformClick();
                    }
                    catch (Exception ex) { error = ex; dlg.Close(); }
                };
                timer.Start();
                // The timer has to be running before this call, because the call only comes back
                // after the dialog is done.
                doc = svc.ExecuteNewOfferFromFile(file, null, false);
            }
            // An exception in the tick handler cannot reach the test through the message loop. It
            // is therefore kept, the dialog is closed, and the exception is rethrown here once the
            // call returns.
            if (error != null)
                throw error;
            return svc;
        }

        [Fact]
        public void ImportedPriceList_ShownInJournalAndDocumentWindow()
        {
            OfferService svc = Start(out GingerMainForm form, out IOfferDocument doc);
            using (form)
            {
                Assert.NotNull(doc);
                // Rows keep the order of the file, and the header row is not among them.
                Assert.Equal(new[] { "A-1", "A-2", "A-3" }, doc.Rows.Cast<IOfferRow>().Select(r => r.NativeID));

                svc.VisualManager.ShowOffersTree();
                // The journal is the OfferDocumentsDetailBrowser placed at the left location.
                OfferDocumentsDetailBrowser journal = svc.AppManager.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.left).OfType<OfferDocumentsDetailBrowser>().Single();
                DataGridView grid = All(journal).OfType<DataGridView>().Single();
                // One imported document gives one journal row.
                Assert.Equal(1, grid.RowCount);
                int allRows = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Всего записей").Index;
                // The count column holds 3, matching the three data rows of WriteXlsx.
                Assert.Equal(3, grid[allRows, 0].Value);
                // a second call activates the same journal
                svc.VisualManager.ShowOffersTree();
                Assert.Single(svc.AppManager.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.left).OfType<OfferDocumentsDetailBrowser>());

                svc.VisualManager.ShowOfferDocument(doc);
                OfferViewControl view = svc.AppManager.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<OfferViewControl>().Single();
                // The view at the main location holds the very instance returned by the import.
                Assert.Same(doc, view.DocumentOffer);
            }
        }

        [Fact]
        public void SearchScreens_FindRowsByWordsByArticulAndByName()
        {
            OfferService svc = Start(out GingerMainForm form, out IOfferDocument doc);
            using (form)
            {
                IVisualElementManager vm = svc.AppManager.VisualComponentsManager;

                svc.VisualManager.ShowOffersSearch();
                SearchControl2 words = vm.GetElementsOnLocation(VisualElementLocation.main).OfType<SearchControl2>().Single();
                // Lexems are added to the query producer of the word-input control; Execute then
                // fills the result grid of the same screen.
                OfferQueryProducer producer = All(words).OfType<InputWordInfoSetControl>().Single().QueryProducer;
                // Written in lower case; of the three names, only the one of row A-2 contains this
                // word.
                producer.AddLexem("sauvage", false);
                producer.Execute();
                IOfferRow found = Assert.Single(All(words).OfType<OfferSearchResultGridControl>().Single().ResultList);
                Assert.Equal("A-2", found.NativeID);

                svc.VisualManager.ShowOffersArticulSearch();
                SearchControl3 articul = vm.GetElementsOnLocation(VisualElementLocation.main).OfType<SearchControl3>().Single();
                // Search by article, where A-3 matches exactly one row.
                articul.Search("A-3");
                Assert.Equal("Gucci Bloom EDP 30ml", Assert.Single(All(articul).OfType<OfferSearchResultGridControl>().Single().ResultList).NativeName);

                // The name goes to the automatic search shown at the bottom location. The word
                // chance, matched case-insensitively among the parsed words, is then selected with
                // its event, after which the grid must contain A-1.
                svc.VisualManager.SendSearchName("Chanel Chance");
                SearchAutoControl auto = vm.GetElementsOnLocation(VisualElementLocation.bottom).OfType<SearchAutoControl>().Single();
                OffersFromNameViewControl byName = All(auto).OfType<OffersFromNameViewControl>().Single();
                byName.NameProducer.GetWordInfos(false).First(w => w.InputWord.Equals("chance", StringComparison.OrdinalIgnoreCase)).SetSelectedWithEvent(true);
                Assert.Contains(All(auto).OfType<OfferSearchResultGridControl>().Single().ResultList, r => r.NativeID == "A-1");
            }
        }

        // The selector by words over this service: its check of the result by key words, always on for a service
        // other than the database one, runs, and the row of the pressed word is listed.
        [Fact]
        public void SelectOfferByWord_ChecksResultOverFilePriceLists()
        {
            OfferService svc = Start(out GingerMainForm form, out IOfferDocument doc);
            using (form)
            using (Form window = new Form())
            {
                // Hosted in a separate form rather than the main window, with the service set
                // directly on the control.
                SelectOfferByWordControl select = new SelectOfferByWordControl { Service = svc, Dock = DockStyle.Fill };
                window.Controls.Add(select);
                window.Show();
                select.SetSearchName("Dior Sauvage");
                SelectionScreensTests.Word(select, "sauvage");
                ListView list = All(select).OfType<ListView>().Single();
                // Items are read by index up to VirtualListSize, the way a virtual ListView
                // exposes them; only the name of row A-2 is expected.
                Assert.Equal(new[] { "Dior Sauvage EDP 60 ml" }, Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].Text));
            }
        }
    }
}
