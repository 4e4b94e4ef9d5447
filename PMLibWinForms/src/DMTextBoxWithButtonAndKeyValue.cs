using System.Windows.Forms;

namespace DMControls2
{
    /// <summary>
    /// Поле ввода со значением ключа выбранного элемента
    /// </summary>
    public class DMTextBoxWithButtonAndKeyValue : TextBox
    {
        /// <summary>
        /// Разрешено добавление нового значения
        /// </summary>
        public bool EnableAdd { get; set; }

        /// <summary>
        /// Ключ выбранного значения
        /// </summary>
        public object KeyValue { get; set; }
    }
}
