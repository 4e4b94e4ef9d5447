// В каждом справочнике есть отображаемое поле и поле ключа.
// По ключу справочник ищет значение для отображения.

namespace GingerCore
{
    /// <summary>
    /// A fixed key and display pair with no backing row, so property lookups give null and the key
    /// property name is empty.
    /// </summary>
    public class ReferenceItemData : IReferenceItem
    {
        public ReferenceItemData(IReferenceBook book, object keyValue, string displayValue = null)
        {
            this.ReferenceBook = book;
            this.KeyValue = keyValue;
            // A blank or whitespace-only display value falls back to the key's text. For example,
            // key 7 with display "  " shows "7".
            if (string.IsNullOrWhiteSpace(displayValue))
            {
                DisplayValue = keyValue.ToString();
            }
            else
            {
                DisplayValue = displayValue;
            }
        }

        public object KeyValue { get; }

        public string DisplayValue { get; }

        public IReferenceBook ReferenceBook { get; }

        public string GetKeyPropertyName()
        {
            return string.Empty;
        }

        public object GetPropertyValue(string propertyName)
        {
            return null;
        }

        public object GetPropertyValue(DataField df)
        {
            return null;
        }
    }
}
