/*
 * Text box that filters keystrokes to a number and reformats the text when focus leaves. A decimal
 * key becomes the current culture's separator and is accepted only once. On leave, the text is
 * parsed in the current culture with spaces removed, rounded when IntegerValue is set and written
 * back through Format.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Поле ввода числа: принимает только цифры, знак и (если не IntegerValue) десятичный
    /// разделитель; при выходе из поля число выводится по Format
    /// </summary>
    public class NumericTextBox : TextBox
    {
        public string Format { get; set; }

        public bool IntegerValue { get; set; }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (!IntegerValue && (e.KeyChar == '.' || e.KeyChar == ','))
            {
                // Either '.' or ',' is turned into the culture's separator, so with a ","
                // separator typing "." enters ","; a second separator is dropped.
                if (Text.Contains(separator))
                    e.Handled = true;
                else
                    e.KeyChar = separator[0];
            }
            else if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !(e.KeyChar == '-' && SelectionStart == 0))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            decimal value;
            if (decimal.TryParse(Text.Replace(" ", string.Empty), NumberStyles.Number, CultureInfo.CurrentCulture, out value))
            {
                if (IntegerValue)
                    value = Math.Round(value);
                Text = string.IsNullOrEmpty(Format) ? value.ToString(CultureInfo.CurrentCulture) : value.ToString(Format, CultureInfo.CurrentCulture);
            }
            base.OnLeave(e);
        }
    }
}
