/*
 * Checks that a price-list window picks up the component and the menu item configured for its
 * document type and runs both on the shown list. The configuration adds component 50, which reads
 * order rows through command 52, and menu item 51, which is owned by document 8 and calls Execute
 * on component 50. Document 8's child component list is then set to that component. Clicking each
 * tool strip item must report the empty-source-file message once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using RaltaTec;
using Xunit;
using static PMLibWinForms.Tests.SelfOfferAndPerfumeScreens;

namespace PMLibWinForms.Tests
{
    public class PriceListWindowTests
    {
        // The price-list window shows the component and the menu item configured for the price-list document and runs
        // them on its price list (whose source file is not set, as the component reports).
        [Fact]
        public void PriceListWindow_RunsTheDocumentsComponentAndMenuItem()
        {
            List<string> messages = new List<string>();
            // Command 52 selects each row of the document with a constant quantity of 7;
            // OwnerCategory 1 with OwnerObjectID 8 attaches menu item 51 to document 8.
            GingerAppManager app = Start(Component(50, "RaltaTec.ExportNativeOrderFromDBComponent, RaltaTec", "SelectOrderRowsCommandID", "52")
                + Command(52, 0, "SELECT RowID, 7 AS Quant FROM OfferRows WHERE DocID = @DocID", "DocID:Int64")
                + "<ConfigMenuItem><ID>51</ID><DisplayName>Заказ из БД</DisplayName><OwnerCategory>1</OwnerCategory><OwnerObjectID>8</OwnerObjectID><Action>2</Action><ComponentID>50</ComponentID><MethodName>Execute</MethodName></ConfigMenuItem>",
                messages, out GingerMainForm form);
            // Set on the loaded configuration before the document is shown, so the window is built
            // with component 50 among the document's children.
            app.ConfigManager.Documents.Find(8).ChildComponents = "50";
            using (form)
            {
                OfferServiceDB svc = (OfferServiceDB)app.GetService(7);
                svc.VisualManager.ShowOfferDocument(svc.OfferDocuments[0]);
                OfferViewControl view = app.VisualComponentsManager.GetElementsOnLocation(VisualElementLocation.main).OfType<OfferViewControl>().Single();
                ToolStrip strip = All(view).OfType<ToolStrip>().Single(t => t.Items.Cast<ToolStripItem>().Any(i => i.Text == "Файл"));
                // The component's item text is the last segment of its type name, the display name
                // the Component helper gives it.
                strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "ExportNativeOrderFromDBComponent").PerformClick();
                strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Заказ из БД").PerformClick();
                // Each of the two clicks is expected to report the message once, so exactly two
                // are counted; on failure all messages are shown joined by bars.
                Assert.True(2 == messages.Count(m => m == "Имя файла - источника не может быть пустым"), string.Join("|", messages));
            }
        }
    }
}
