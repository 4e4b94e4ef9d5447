/*
 * Describes one gender option with an id, a name and translation arrays, bound to its
 * GenderPMCollection as controller. The same id and name are also exposed as SexID, SexName and
 * SexNamePM, and GetValue resolves these alongside the raw fields for data binding.
 */
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.Data;

namespace RaltaTec.Models
{
    public class GenderPM : IZenlaToGingerItem
    {
        [PropertyVisible(false)]
        [PropertyDisplayName("Код")]
        public int id { get; set; }

        [PropertyVisible(false)]
        public GenderPMCollection GenderCollection;

        [PropertyDisplayName("Название")]
        public string name { get; set; }

        /// <summary>
        /// Builds the quoted, comma-separated synonym text. For example, translations {"men"} give
        /// "men", and a null or empty array gives an empty string.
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

        [PropertyDisplayName("Синонимы")]
        public string Synonims => getTranslationString();

        [PropertyVisible(false)]
        public long ItemID => id;
        [PropertyVisible(false)]
        public string ItemName => name;

        [PropertyVisible(false)]
        public int SexID => id;

        public string SexName => name;
        public string SexNamePM => name;


        /// <summary>
        /// Assigning a controller that is not a GenderPMCollection sets GenderCollection to null
        /// through the as cast.
        /// </summary>
        [PropertyVisible(false)]
        public IDataController Controller { get => GenderCollection; set => GenderCollection = value as GenderPMCollection; }

        [PropertyVisible(false)]
        public string base_name => name;
        [PropertyVisible(false)]
        public IGingerItemsCollection Collection => GenderCollection;
        public string filtering_name => name;

        /// <summary>
        /// Resolves SexID, SexName, SexNamePM, id, name and Synonims; every other name returns
        /// null.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "SexID":
                    return SexID;
                case "SexName":
                    return SexName;
                case "SexNamePM":
                    return SexNamePM;
                case "id":
                    return id;
                case "name":
                    return name;
                case "Synonims":
                    return Synonims;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the field name is used; other DataField settings play no part.
        /// </summary>
        public object GetValue(DataField df)
        {
            return GetValue(df.FieldName);
        }

        /// <summary>
        /// Starts as an empty array, which the collection's indexing loop iterates over directly.
        /// </summary>
        [PropertyVisible(false)]
        public string[] translations { get; set; } = new string[0];

        [PropertyVisible(false)]
        public string[] exceptions { get; set; } = new string[0];
    }
}
