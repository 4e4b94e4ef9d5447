/*
 * Runs two catalogue screens end to end from configured menu items and checks the rows they leave
 * in the database. Each test builds a configuration string with the SelfOfferAndPerfumeScreens
 * helpers, starts the program with the shared _messages list, executes one menu item, works the
 * controls or dialogs that appear, and finally queries the tables with Query. The matcher test
 * passes the class fixture's address to Start. The import test stands up its own HttpStub and
 * writes that stub's URL into a connector's properties, so the component reads its lines from the
 * stub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataServices.Tests;
using GingerCore;
using GingerWinForms;
using PMLibWinForms.CustomControls;
using RaltaTec;
using RaltaTec.Tests;
using Xunit;

namespace PMLibWinForms.Tests
{
    // The perfume catalogue as a new user tries it from the menu: the batch matcher over the configuration of PerfumeScreensTests,
    // the line import over local tables of its own and an HTTP connector.
    public class PerfumeMenuTests : IClassFixture<OnlineServer>
    {
        /// <summary>
        /// The class fixture, shared by every test of the class through IClassFixture; only its
        /// Adress is read, by the matcher test.
        /// </summary>
        readonly OnlineServer _server;
        /// <summary>
        /// Passed to Start as the list the program's messages go to; no test here asserts on it.
        /// </summary>
        readonly List<string> _messages = new List<string>();

        public PerfumeMenuTests(OnlineServer server)
        {
            _server = server;
        }

        // The batch matcher opened from the menu on the Dior row's name: brand, line and offers chosen, "Записать"
        // attaches the chosen aromat to the listed offer.
        [Fact]
        public void Wizard2_SaveData_AttachesChosenAromatToOffers()
        {
            // The configuration is the PerfumeScreensTests.Perfume base plus component 302 of the
            // matcher type and menu item 303 bound to that component.
            GingerAppManager app = SelfOfferAndPerfumeScreens.Start(PerfumeScreensTests.Perfume
                + SelfOfferAndPerfumeScreens.Component(302, "PMLibWinForms.CustomControls.ParfumServiceOfferWizard2, PMLibWinForms") + SelfOfferAndPerfumeScreens.Menu(303, 3, 302),
                _messages, out GingerMainForm form, _server.Adress);
            using (form)
            {
                // Executing item 303 places the matcher in the main location, where the next line
                // requires exactly one instance.
                app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(303));
                ParfumServiceOfferWizard2 matcher = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<ParfumServiceOfferWizard2>().Single();
                // Offer row 2 of service 9 becomes the matcher's offer; 2 is the RowID that the
                // final query expects to carry the aromat.
                matcher.SetOffer(((ParfumService)app.GetService(9)).OfferService.FindOfferRow(2));
                // Pressing this word button of the source-name control starts the search that
                // fills the grid the next clicks work in; Single fails if the name yields no such
                // word or yields it twice.
                SelfOfferAndPerfumeScreens.All(SelfOfferAndPerfumeScreens.Named<NameByWordsViewControl>(matcher, "nameByWordsViewControlSource")).OfType<WordInfoButton>().Single(b => b.Info.InputWord == "Sauvage").PerformClick();
                DataGridView grid = SelfOfferAndPerfumeScreens.All(matcher).OfType<DataGridView>().Single();
                // The row is found by looking up the brand text among column 1's values rather
                // than by a fixed index, so the test does not depend on row order; the click
                // itself goes to column 3 of that row.
                SelfOfferAndPerfumeScreens.Click(grid, 3, Array.IndexOf(SelfOfferAndPerfumeScreens.Rows(grid, 1), "Dior"));
                // The same lookup for the line, this time in column 2's values, with the click in
                // column 5.
                SelfOfferAndPerfumeScreens.Click(grid, 5, Array.IndexOf(SelfOfferAndPerfumeScreens.Rows(grid, 2), "Sauvage"));
                SelfOfferAndPerfumeScreens.Named<Button>(matcher, "btnOfferData").PerformClick();
                // After the offer-data button, column 2 must list exactly one offer name; the
                // assertion checks both the count and the text.
                Assert.Equal(new[] { "Dior Sauvage EDP 60 ml" }, SelfOfferAndPerfumeScreens.Rows(grid, 2));
                SelfOfferAndPerfumeScreens.Named<Button>(matcher, "btnSaveData").PerformClick();
                // Query returns each row as its values joined by spaces, so "2 1" is RowID 2 with
                // AromatID 1. The WHERE clause leaves out unattached rows, so any other row that
                // got an aromat would also fail the test.
                Assert.Equal(new[] { "2 1" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT RowID, AromatID FROM OfferRows WHERE AromatID <> 0"));
            }
        }

        // The line import from the menu: the brand chosen in its reference book, the brand's lines read over an HTTP
        // connector, the line chosen; its sex is found in the local sexes table and the line is added to the aromats.
        [Fact]
        public void LineImport_FindsSexAndAddsLineToAromats()
        {
            // The stub looks only at the DesignerID header: 160, the PMID of the single brand in
            // PBrands, gets one line with id 31861, name, year and sex; any other request gets an
            // empty reply.
            using (HttpStub http = new HttpStub((r, b) => r.Headers["DesignerID"] == "160" ? "<reply><item><id>31861</id><line>Sauvage</line><year>2015</year><sex>male</sex></item></reply>" : "<reply/>"))
            {
                // PBrands, PSexes and an empty PAromats are local tables. Entities 340 and 341 and
                // reference book 342 expose brands and sexes. Command 346 sends "lines" with a
                // DesignerID parameter over connector 345. Command 347 checks whether a line
                // exists and 348 inserts it. Component 349 ties these IDs together, and menu item
                // 350 runs it.
                GingerAppManager app = SelfOfferAndPerfumeScreens.Start(SelfOfferAndPerfumeScreens.LocalTable(240, "PBrands", "PMID INT, Name TEXT", "BrandID", "(1, 160, 'Dior')")
                    + SelfOfferAndPerfumeScreens.LocalTable(245, "PSexes", "PMID INT, Name TEXT", "SexID", "(1, 1, 'female'), (2, 2, 'male'), (3, 3, 'unisex')")
                    + SelfOfferAndPerfumeScreens.LocalTable(250, "PAromats", "PMID INT, Name TEXT, BrandID INT, SexID INT", "AromatID")
                    + "<ConfigEntityInfo><ID>340</ID><DisplayName>Бренд</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>243</DataControllerID>"
                    + "<KeyDataPropertyName>BrandID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>"
                    + "<ConfigEntityInfo><ID>341</ID><DisplayName>Пол</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>248</DataControllerID>"
                    + "<KeyDataPropertyName>SexID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>"
                    + "<ConfigReferenceBook><ID>342</ID><DisplayName>Бренды</DisplayName><ReferenceBookTypeName>GingerCore.GingerReferenceBook, GingerCore</ReferenceBookTypeName><EntityInfoID>340</EntityInfoID><DataControllerID>243</DataControllerID><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigReferenceBook>"
                    + "<ConfigDataConnector><ID>345</ID><DisplayName>ZenlaTo</DisplayName><AssemblyName>DataServices</AssemblyName><ConnectorTypeName>DataServices.HttpDataConnector</ConnectorTypeName>"
                    + "<ConnectionProperties>" + SelfOfferAndPerfumeScreens.Props("Adress", http.Url) + "</ConnectionProperties></ConfigDataConnector>"
                    + "<ConfigCommand><ID>346</ID><DisplayName>Линии</DisplayName><DataConnectorID>345</DataConnectorID><Method>0</Method><Syntax>3</Syntax><CommandText>lines</CommandText><ParametersID>3460</ParametersID></ConfigCommand>"
                    + "<ConfigParameter><ID>3460</ID><ParameterName>DesignerID</ParameterName><ConfigCommandID>346</ConfigCommandID><ParameterDataTypeName>System.String</ParameterDataTypeName></ConfigParameter>"
                    + SelfOfferAndPerfumeScreens.Command(347, 7, "SELECT AromatID FROM PAromats WHERE PMID = @LinePMID", "LinePMID:Int32")
                    + SelfOfferAndPerfumeScreens.Command(348, 4, "INSERT INTO PAromats (PMID, Name, BrandID, SexID) VALUES (@LinePMID, @ProductGroupName, @BrandID, @SexID)",
                        "LinePMID:Int32", "ProductGroupName:String", "BrandID:Int32", "SexID:Int32")
                    + SelfOfferAndPerfumeScreens.Component(349, "RaltaTec.ImportPMGroupComponent, RaltaTec", "SelectTableCommandID", "346", "BrandEntityID", "340", "SexEntityID", "341",
                        "CheckExistanceGroupCommandID", "347", "AppendNewGroupCommandID", "348")
                    + SelfOfferAndPerfumeScreens.Menu(350, 2, 349), _messages, out GingerMainForm form);
                using (form)
                {
                    // Runs menu item 350 with two dialog handlers, given in the order the import's
                    // dialogs are expected. The first, the brand choice, is accepted with OK as it
                    // opens. The second has a line ticked before OK.
                    SelfOfferAndPerfumeScreens.Answering(() => app.ConfigMenuExec(app.ConfigManager.MenuItems.Find(350)), f => f.DialogResult = DialogResult.OK, f =>
                    {
                        // Item 0 is the only line the stub returns for brand 160, so ticking it
                        // selects that line.
                        SelfOfferAndPerfumeScreens.All(f).OfType<CheckedListBox>().Single().SetItemChecked(0, true);
                        f.DialogResult = DialogResult.OK;
                    });
                    // Trace of the expected row: PMID 31861 and the line name come from the stub
                    // reply. BrandID 1 is the local key of the brand whose PMID is 160. SexID 2 is
                    // the PSexes row named "male", the sex in the reply.
                    Assert.Equal(new[] { "31861 Sauvage 1 2" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT PMID, Name, BrandID, SexID FROM PAromats"));
                }
            }
        }
    }
}
