using System.Windows.Forms;

namespace PMLibWinForms
{
    /// <summary>
    /// Ячейка колонки определения предложения
    /// </summary>
    public class DataGridViewOfferDefineCell : DataGridViewTextBoxCell
    {
    }
}
