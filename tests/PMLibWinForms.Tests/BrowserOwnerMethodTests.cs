/*
 * Checks that a menu item attached to a data presentation calls a method of the shown products
 * view with the current row's key, against a server supplied by the OnlineServer fixture. The
 * configuration is built from helper fragments: a table created with two products and no PM
 * values, a select command, an update command with typed parameters, the presentation wiring them,
 * and the menu item naming DetectAndSaveByKeyValue with [ProductID]. Shell messages go into
 * _messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using RaltaTec.Tests;
using Xunit;

namespace PMLibWinForms.Tests
{
    public class BrowserOwnerMethodTests : IClassFixture<OnlineServer>
    {
        /// <summary>
        /// xUnit creates the fixture once for the class; its Adress is passed to Start.
        /// </summary>
        readonly OnlineServer _server;
        readonly List<string> _messages = new List<string>();

        public BrowserOwnerMethodTests(OnlineServer server)
        {
            _server = server;
        }

        // On the perfume products view ("Товары и ароматы") its owner-method item detects and saves the PM values of the current product.
        [Fact]
        public void ProductsView_OwnerMethodItem_DetectsAndSavesTheCurrentProduct()
        {
            GingerAppManager app = SelfOfferAndPerfumeScreens.Start(PerfumeScreensTests.Perfume
                + SelfOfferAndPerfumeScreens.Table(320, "PProducts", "CREATE TABLE PProducts (ProductID INTEGER PRIMARY KEY, ProductName TEXT, BrandPMID INT, LinePMID INT, GenderPMID INT, ConcPMID INT, "
                    + "Vol NUMERIC, PackPMID INT); INSERT INTO PProducts (ProductID, ProductName) VALUES (1, 'Chanel Chance edt 100 ml'), (2, 'Dior Sauvage муж edp 60 ml')")
                + SelfOfferAndPerfumeScreens.Command(321, 0, "SELECT ProductID, ProductName, BrandPMID, LinePMID, GenderPMID, ConcPMID, Vol, PackPMID FROM PProducts")
                + SelfOfferAndPerfumeScreens.Command(322, 4, "UPDATE PProducts SET BrandPMID = @BrandPMID, LinePMID = @LinePMID, GenderPMID = @GenderPMID, ConcPMID = @ConcPMID, Vol = @Vol, PackPMID = @PackPMID "
                    + "WHERE ProductID = @ProductID", "BrandPMID:Int64", "LinePMID:Int64", "GenderPMID:Int64", "ConcPMID:Int64", "Vol:Decimal", "PackPMID:Int64", "ProductID:Int64")
                + SelfOfferAndPerfumeScreens.Presentation(323, "RaltaTec.Models.DefineInfoProductDataPresentation, RaltaTec",
                    SelfOfferAndPerfumeScreens.Props("SelectCommandID", "321", "PrimaryKey", "ProductID", "UpdateValuesPMCommandID", "322"))
                + "<ConfigMenuItem><ID>324</ID><DisplayName>Определить</DisplayName><OwnerCategory>5</OwnerCategory><OwnerObjectID>323</OwnerObjectID><Action>18</Action>"
                + "<MethodName>DetectAndSaveByKeyValue</MethodName><ParamValues>[ProductID]</ParamValues></ConfigMenuItem>", _messages, out GingerMainForm form, _server.Adress);
            using (form)
            {
                app.ViewDataPresentation(323);
                Control products = (Control)app.VisualComponentsManager.GetActiveTabObject();
                DataGridView rows = products.Controls.OfType<DataGridView>().Single();
                // Column 0 of row 1 is the second product, so only that row is expected to get
                // values.
                rows.CurrentCell = rows[0, 1];
                products.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Определить").PerformClick();
                // In the expected rows, values are separated by single spaces, so the six empty
                // columns of product 1 show as six trailing spaces.
                Assert.Equal(new[] { "1 Chanel Chance edt 100 ml      ", "2 Dior Sauvage муж edp 60 ml 160 0 2 2 60 -1" }, SelfOfferAndPerfumeScreens.Query(app, "SELECT * FROM PProducts ORDER BY ProductID"));
            }
        }
    }
}
