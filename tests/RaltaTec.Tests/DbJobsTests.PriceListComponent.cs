using System.Data;
using System.IO;
using GingerCore;
using Xunit;
using static RaltaTec.Tests.LexemIndexTests;

namespace RaltaTec.Tests
{
    public partial class DbJobsTests
    {
        // A component of the price-list document, run by the engine for the document as the price-list window runs it,
        // gets the service's price list with its rows: the stored order goes into the supplier's file.
        [Fact]
        public void PriceListDocumentComponent_RunsOnTheServicesPriceListWithItsRows()
        {
            string home = TestApp.NewHome(), order = Path.Combine(home, "order.xls");
            GingerAppManager app = Start(OfferServiceDBTests.Config.Replace("<DataFieldsID>20,21,22,23,24</DataFieldsID></ConfigDocument>",
                    "<DataFieldsID>20,21,22,23,24</DataFieldsID><DocumentServiceID>7</DocumentServiceID><ChildComponents>71</ChildComponents></ConfigDocument>")
                + Table(70, "Orders", "CREATE TABLE Orders (OfferRowID INT, Quant NUMERIC)")
                + Component(71, "ExportNativeOrderFromDBComponent", "SelectOrderRowsCommandID", "72", "RowFieldName", "OfferRowID")
                + Command(72, 0, "SELECT o.OfferRowID, o.Quant FROM Orders o JOIN OfferRows r ON r.RowID = o.OfferRowID WHERE r.DocID = @DocID", "DocID:Int64"), home, order);
            IOfferDocument doc = Import((OfferServiceDB)app.GetService(7));
            Sql(app, "INSERT INTO Orders SELECT RowID, 7 FROM OfferRows WHERE NativeID = 'A-2'");

            app.ExecuteComponentByDocument(8, doc.DocumentID, 71);
            DataSet written = PMUtils.ReadDataSetFromExcelBytes(File.ReadAllBytes(order));
            Assert.Equal(7d, written.Tables[0].Rows[2][3]);
        }
    }
}
