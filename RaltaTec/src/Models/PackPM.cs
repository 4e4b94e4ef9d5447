/*
 * Holds one pack record with a numeric id, a name and string arrays of translations and
 * exceptions, and exposes it as a grid item. Synonims builds a display string from the
 * translations, GetValue looks values up by property name, and the Collection and Controller
 * members both read and write the same PacksController reference.
 */
using System;
using System.Text;
namespace RaltaTec.Models
{
    public class PackPM : IZenlaToGingerItem
    {
        #region properties

        [GingerCore.PropertyDisplayName("Код")]
        public int id { get; set; }
        [GingerCore.PropertyDisplayName("Название")]
        public string name { get; set; }
        [GingerCore.PropertyVisible(false)]
        public string[] translations { get; set; } = new string[0];
        [GingerCore.PropertyVisible(false)]
        public string[] exceptions { get; set; } = new string[0];

        [GingerCore.PropertyDisplayName("Синонимы")]
        public string Synonims
        {
            get { return getTranslationString(); }
        }

        private string getTranslationString() 
        {
            if (translations == null)
                return String.Empty;
            StringBuilder sb = new StringBuilder();

            // Each entry is wrapped in double quotes and joined with a comma and space, e.g.
            // translations a and b give "a", "b".
            for (int i = 0; i < translations.Length; ++i)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append("\"");
                sb.Append(translations[i]);
                sb.Append("\"");
            }

            return sb.ToString();
        }
        #endregion
        #region interface IFKDictionaryItem
        [GingerCore.PropertyVisible(false)]
        public long ItemID
        {
            get { return id; }
        }
        [GingerCore.PropertyVisible(false)]
        public string ItemName
        {
            get { return name; }
        }
        #endregion

        #region interface IGingerItem
        public object GetValue(string propertyName)
        {
            // Only id, name and translations are mapped; exceptions, Synonims, base_name and every
            // other name return null.
            switch (propertyName)
            {
                case "id":
                    return id;
                case "name":
                    return name;
                case "translations":
                    return translations;
                default:
                    return null;
            }
        }

        public object GetValue(GingerCore.DataField df)
        {
            // Goes through the field's FieldName, so a DataField resolves only when its name
            // matches one of the switch cases.
            return GetValue(df.FieldName);
        }
        #endregion
        #region interface IControllable
        [GingerCore.PropertyVisible(false)]
        public PackPMCollection PacksController { get; internal set; }
        #endregion
        #region interface GingerCore.IGingerItem

        /// <summary>
        /// Синоним базового имени. Базовое имя не используется в PackPM и, скорее всего, не понадобится.
        /// </summary>
        public string base_name
        {
            get { return name; }
        }

        /// <summary>
        /// Синоним фильтруемого имени. Фильтруемое имя не используется в PackPM и, скорее всего, не понадобится
        /// </summary>
        [GingerCore.PropertyVisible(false)]
        public string filtering_name
        {
            get { return name; }
        }
        #endregion

        #region implement GingerCore.IGingerItem
        [GingerCore.PropertyVisible(false)]
        public GingerCore.IGingerItemsCollection Collection
        {
            // Returns the same object that Controller exposes.
            get { return PacksController; }
        }
        #endregion

        #region implement GingerCore.IControllable
        [GingerCore.PropertyVisible(false)]
        public GingerCore.IDataController Controller
        {
            get { return PacksController; }
            // A controller of any other type is turned into null by the as cast, which clears
            // PacksController.
            set { PacksController = value as PackPMCollection; }
        }
        #endregion
    }
}
