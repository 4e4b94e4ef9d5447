/*
 * A fixed-size dialog that asks whether prices are converted by dividing or by multiplying by the
 * exchange rate. Method reads and writes the choice through two radio buttons, and a
 * PanelDialogResult at the bottom closes the dialog.
 */
using System.Windows.Forms;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Выбор метода пересчета цен по курсу
    /// </summary>
    public class SelectMethodExRateForm : Form
    {
        private RadioButton rbDivide;
        private RadioButton rbMultiply;

        public SelectMethodExRateForm()
        {
            Text = "Метод пересчета по курсу";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(300, 110);
            // Divide is checked from the start, so Method returns divide unless it is changed.
            rbDivide = new RadioButton { Text = "Деление цены на курс", Dock = DockStyle.Top, Checked = true };
            rbMultiply = new RadioButton { Text = "Умножение цены на курс", Dock = DockStyle.Top };
            // Both buttons dock to the top and later-added controls dock first, so adding multiply
            // before divide puts the divide button above the multiply button.
            Controls.Add(rbMultiply);
            Controls.Add(rbDivide);
            Controls.Add(new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 });
        }

        public ExchangeRateMethod Method
        {
            // Only a checked multiply button gives multyply; every other state reads as divide.
            get { return rbMultiply.Checked ? ExchangeRateMethod.multyply : ExchangeRateMethod.divide; }
            set
            {
                // Any value other than multyply selects divide, so the two buttons never end up
                // both unchecked.
                rbMultiply.Checked = value == ExchangeRateMethod.multyply;
                rbDivide.Checked = !rbMultiply.Checked;
            }
        }
    }
}
