/*
 * Describes one fragrance line from the service: ids, line text, year, sex, link and translations,
 * attached to a LinesPMHolderCollection. Brand, gender and sex id are derived on demand through
 * that collection's ParfumService, and each falls back to null or a fixed mapping when no
 * collection is set. Derived and runtime-only properties carry JsonIgnore, so serialized data
 * holds only the stored fields. SpliteConcentree separates a known concentration suffix from the
 * line text.
 */
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.Data;
using Newtonsoft.Json;

namespace RaltaTec.Models
{
    public class LinePM : IGingerItemChild, IZenlaToGingerItem
    {
        /// <summary>
        /// For example, line "Light Blue", sex "female" and year "2001" give "Light Blue (female)
        /// 2001". A null part becomes empty text in the concatenation.
        /// </summary>
        private string getName()
        {
            return line + " (" + sex + ") " + year;
        }

        /// <summary>
        /// Strips the brand name when the line starts with it, so brand "Dior" and line "Dior
        /// Homme" give "Homme". The prefix test is case-sensitive.
        /// </summary>
        private string getShortName()
        {
            if (Brand != null && line.StartsWith (Brand.name))
                return line.Substring(Brand.name.Length).Trim();
            return line.Trim();
        }

        private string getClearName()
        {
            // Only the "&amp;" entity is decoded; any other HTML entity is left as it is.
            return getShortName().Replace("&amp;", "&");
        }

        /// <summary>
        /// Without a collection, the sex text maps exactly and case-sensitively: unisex gives 0,
        /// female 1, male 2, and anything else -1. With a collection, the service decides.
        /// </summary>
        private int getSexID()
        {
            if (LinesCollection == null)
            {
                switch (sex)
                {
                    case "unisex":
                        return 0;
                    case "female":
                        return 1;
                    case "male":
                        return 2;
                    default:
                        return -1;
                }
            }
            return LinesCollection.ParfumService.GetSexID(this);
        }

        [PropertyVisible(false)]
        public int id { get; set; }
        [PropertyVisible(false)]
        public int designerID { get; set; }
        [PropertyVisible(false)]
        public int brandID { get; set; }
        [PropertyDisplayName("Линия")]
        public string line { get; set; }
        [PropertyDisplayName("Название")]
        [PropertyVisible(false)]
        public string name { get; set; }
        [PropertyDisplayName("Год")]
        public string year { get; set; }
        [PropertyDisplayName("Пол")]
        public string sex { get; set; }
        [PropertyDisplayName("Ссылка")]
        [PropertyDataFieldType(typeof (DataFieldStringLink))]
        public string link { get; set; }
        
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


        [PropertyVisible(false)]
        [Newtonsoft.Json.JsonIgnore]
        public BrandPM Brand => getBrandPM();

        [PropertyVisible(false)]
        [Newtonsoft.Json.JsonIgnore]
        public GenderPM GenderPM => getGenderPM();

        [PropertyVisible(false)]
        public string[] translations { get; set; } = new string[0];

        [PropertyVisible(false)]
        public string[] exceptions { get; set; } = new string[0];


        [PropertyVisible(false)]
        [Newtonsoft.Json.JsonIgnore]
        public long ItemID => id;

        [PropertyVisible(false)]
        [Newtonsoft.Json.JsonIgnore]
        public long BrandPMID { get; set; }
        [PropertyVisible(false)]
        [Newtonsoft.Json.JsonIgnore]
        public string ItemName => getName();

        [PropertyVisible(false)]
        [Newtonsoft.Json.JsonIgnore]
        public object Parent =>getBrandPM();

        [Newtonsoft.Json.JsonIgnore]
        public int SexID => getSexID();

        [Newtonsoft.Json.JsonIgnore]
        public int YearNum => getNumericYear();

        /// <summary>
        /// Blank or non-numeric years give 0, so "2001" gives 2001 and "n/a" gives 0.
        /// </summary>
        private int getNumericYear()
        {
            if (string.IsNullOrWhiteSpace(year))
                return 0;
            int yearInt;
            if(int.TryParse (year, out yearInt))
            {
                return yearInt;
            }
            return 0;
        }

        /// <summary>
        /// A zero BrandPMID falls back to designerID as the brand key, but only when designerID is
        /// non-zero and a collection is attached. In every other case without a collection, the
        /// result is null. The lookup runs on each access, with no caching.
        /// </summary>
        private BrandPM getBrandPM()
        {
            if(BrandPMID == 0)
            {
                if(designerID != 0 && LinesCollection != null)
                {
                    return LinesCollection.ParfumService.FindBrand(designerID);
                }
                return null;
            }
            if (LinesCollection == null)
                return null;
            return LinesCollection.ParfumService.FindBrand(BrandPMID);
        }

        /// <summary>
        /// Goes through getSexID, so the gender follows the service's sex id for this line; the
        /// result is null without a collection.
        /// </summary>
        private GenderPM getGenderPM()
        {
            if (LinesCollection != null)
            {
                return LinesCollection.ParfumService.GendersPM.Find(getSexID());
            }
            return null;
        }

        [PropertyVisible(false)]
        public LinesPMHolderCollection LinesCollection { get ; set; }

        /// <summary>
        /// Controller and Collection both store into LinesCollection through an as cast, so any
        /// other controller type leaves it null and the derived properties fall back.
        /// </summary>
        [PropertyVisible(false)]
        public IDataController Controller { get => LinesCollection; set => LinesCollection = value as LinesPMHolderCollection; }

        /// <summary>
        /// Derived names such as SexID and ClearName are computed at call time and may query the
        /// service. Unknown names return null.
        /// </summary>
        public object GetValue(string dataProperty)
        {
            switch (dataProperty)
            {
                case "id":
                    return id;
                case "name":
                    return name;
                case "year":
                    return year;
                case "sex":
                    return sex;
                case "link":
                    return link;
                case "line":
                    return line;
                case "BrandPMID":
                    return BrandPMID;
                case "ItemID":
                    return ItemID;
                case "SexID":
                    return SexID;
                case "ClearName":
                    return ClearName;
                case "Synonims":
                    return Synonims;
                case "LinePMID":
                    return LinePMID;

                default:
                    return null;
            }
        }

        public object GetValue(DataField df)
        {
            return GetValue(df.FieldName);
        }
        [PropertyVisible(false)]
        public string ClearName => getClearName();

        [PropertyVisible(false)]
        [JsonIgnore]
        public string base_name => line;

        [PropertyVisible(false)]
        [JsonIgnore]
        public string filtering_name => line;

        [PropertyDisplayName("Синонимы")]
        public string Synonims => getTranslationString();

        public IGingerItemsCollection Collection { get => LinesCollection; set => LinesCollection = value as LinesPMHolderCollection; }

        public long LinePMID => id;

        /// <summary>
        /// Tests the suffixes eau de parfum, eau de toilette and hair mist in that order,
        /// case-sensitively. namePart is the text before the first occurrence of the matched
        /// suffix, with any trailing space kept, so "light blue eau de toilette" gives "light blue
        /// " and "eau de toilette". With no match, namePart is the whole line, concPart is null and
        /// the method returns false.
        /// </summary>
        public bool SpliteConcentree(out string namePart, out string concPart)
        {
            if(line.EndsWith ("eau de parfum"))
            {
                namePart = line.Substring(0, line.IndexOf("eau de parfum"));
                concPart = "eau de parfum";
                return true;
            }

            if (line.EndsWith("eau de toilette"))
            {
                namePart = line.Substring(0, line.IndexOf("eau de toilette"));
                concPart = "eau de toilette";
                return true;
            }

            if (line.EndsWith("hair mist"))
            {
                namePart = line.Substring(0, line.IndexOf("hair mist"));
                concPart = "hair mist";
                return true;
            }

            namePart = line;
            concPart = null;
            return false;
        }
    }
}
