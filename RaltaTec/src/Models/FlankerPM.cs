/*
 * Describes one flanker entry: an id, a word, and arrays of translations and exceptions, with its
 * owning FlankerPMCollection attached as controller. Display-name and visibility attributes decide
 * which properties are shown, and GetValue maps field names to property values for data binding.
 */
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.Data;

namespace RaltaTec.Models
{
    public class FlankerPM :IZenlaToGingerItem
    {
        /// <summary>
        /// Joins the translations into quoted, comma-separated text. For example, {"a", "b c"}
        /// gives "a", "b c", and a null or empty array gives an empty string.
        /// </summary>
        private string getTranslationString()
        {
            if (translations == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < translations.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("\"");
                sb.Append(translations[i]);
                sb.Append("\"");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Starts as an empty array rather than null, so the collection can loop over it directly.
        /// </summary>
        [PropertyVisible(false)]
        public string[] translations { get; set; } = new string[0];

        [PropertyVisible(false)]
        public string[] exceptions { get; set; } = new string[0];

        [PropertyVisible(false)]
        public int id { get; set; }

        [PropertyDisplayName("Слово")]
        public string name { get; set; }

        [PropertyVisible(false)]
        public string base_name => name;
        [PropertyVisible(false)]
        public string filtering_name => name;

        [PropertyVisible(false)]
        public long ItemID => id;
        [PropertyVisible(false)]
        public string ItemName => name;

        [PropertyDisplayName("Синонимы")]
        public string Synonims => getTranslationString();

        [PropertyVisible(false)]
        public FlankerPMCollection FlankerCollection { get; set; }

        [PropertyVisible(false)]
        public IGingerItemsCollection Collection => FlankerCollection;

        /// <summary>
        /// Because of the as cast, assigning a controller of any other type leaves
        /// FlankerCollection null.
        /// </summary>
        [PropertyVisible(false)]
        public IDataController Controller { get => FlankerCollection; set => FlankerCollection = value as FlankerPMCollection; }

        /// <summary>
        /// Only the listed names resolve; any other name, such as translations or exceptions,
        /// returns null.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "id":
                    return id;
                case "name":
                    return name;
                case "ItemID":
                    return ItemID;
                case "ItemName":
                    return ItemName;
                case "Synonims":
                    return Synonims;

                default:
                    return null;
            }
        }

        public object GetValue(DataField df)
        {
            return GetValue(df.FieldName);
        }

    }
}
