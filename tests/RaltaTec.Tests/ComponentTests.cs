/*
 * Runs component 5, the only entry of its configuration, against a workbook named Prices.xls in a
 * fresh home folder. The path is queued as the next file-dialog answer, the component executes,
 * and the test opens Prices.xlsx beside it and reads row 3, column 2. One test gives an Open XML
 * workbook renamed to .xls, the other the binary Data/supplier.xls.
 */
using System.IO;
using GingerCore;
using OfficeOpenXml;
using Xunit;

namespace RaltaTec.Tests
{
    /// <summary>
    /// The dialog answers sit in a static queue, and xUnit runs no two tests of one named
    /// collection in parallel, so no other test takes this answer.
    /// </summary>
    [Collection("file dialog answers")]
    public class ComponentTests
    {
        [Fact]
        public void ChangeExcelFormat_SavesXlsAsXlsxBeside()
        {
            string home = TestApp.NewHome();
            GingerAppManager app = TestApp.Load(home, "<ConfigGingerComponent><ID>5</ID><DisplayName>xls в xlsx</DisplayName><ComponentTypeName>RaltaTec.ChangeExcelFormatToNewComponent, RaltaTec</ComponentTypeName></ConfigGingerComponent>");
            // EPPlus reads only the Open XML format: a workbook saved under the old .xls name
            string xls = Path.Combine(home, "Prices.xls");
            File.Move(OfferServiceTests.WriteXlsx(home), xls);
            // The path is queued before Execute, since the component asks for its file while it
            // runs.
            TestApp.ConfirmingUi.Files.Enqueue(xls);
            IGingerExecutableComponent change = (IGingerExecutableComponent)app.CreateComponent(5);
            change.Execute();
            Assert.True(change.ExecuteResult);
            using (ExcelPackage p = new ExcelPackage(new FileInfo(Path.Combine(home, "Prices.xlsx"))))
                Assert.Equal("Dior Sauvage EDP 60 ml", p.Workbook.Worksheets[1].Cells[3, 2].Value);
        }

        [Fact]
        public void ChangeExcelFormat_ConvertsBinaryXls()
        {
            string home = TestApp.NewHome();
            GingerAppManager app = TestApp.Load(home, "<ConfigGingerComponent><ID>5</ID><DisplayName>xls в xlsx</DisplayName><ComponentTypeName>RaltaTec.ChangeExcelFormatToNewComponent, RaltaTec</ComponentTypeName></ConfigGingerComponent>");
            string xls = Path.Combine(home, "Prices.xls");
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "supplier.xls"), xls);
            TestApp.ConfirmingUi.Files.Enqueue(xls);
            IGingerExecutableComponent change = (IGingerExecutableComponent)app.CreateComponent(5);
            change.Execute();
            Assert.True(change.ExecuteResult, app.GetLogString());
            using (ExcelPackage p = new ExcelPackage(new FileInfo(Path.Combine(home, "Prices.xlsx"))))
                Assert.Equal("Туалетная вода Шипр 100 мл", p.Workbook.Worksheets[1].Cells[3, 2].Value);
        }
    }
}
