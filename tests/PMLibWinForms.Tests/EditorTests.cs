using System.Data;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using Xunit;

namespace PMLibWinForms.Tests
{
    public class EditorTests
    {
        // The markups editor that RaltaTec names by type for ExportMobileCreaterBase.Averages: a row edited in its grid
        // comes back in the serialized list and changes the calculated price.
        [Fact]
        public void AverageListEditor_EditedRowChangesCalculatedPrice()
        {
            SelfOfferAverageList list = new SelfOfferAverageList();
            list.Add(new SelfOfferAverage(1000, list) { Koefficient = 1.5m });
            IGingerStringEditor editor = (IGingerStringEditor)System.Activator.CreateInstance(System.Type.GetType("PMLibWinForms.FormAverageListEditor, PMLibWinForms"));
            editor.SetValue(list.ToSerializeString());
            DataTable table = (DataTable)((Form)editor).Controls.OfType<DataGridView>().Single().DataSource;
            table.Rows[1][2] = 100m;

            SelfOfferAverageList result = new SelfOfferAverageList();
            result.FromSerializeString(editor.GetValue());
            Assert.Equal(500m, result.Calculate(500));
            Assert.Equal(2000m * 1.5m + 100m, result.Calculate(2000));
        }
    }
}
