/*
 * Defines the brand and concentration models and their collections. Each collection keeps a
 * case-insensitive name index and a lexem joiner, both filled from names and translations.
 * `DetectInfo` splits an input name into lexems, combines them through the joiner and looks them
 * up in the index to record at most one matching brand or concentration. Collections load their
 * items from a `ParfumService`, and `BrandPM` lazily pulls its lines from the same service through
 * its owning collection. A presentation class binds to the service's brand list, and
 * `DefineLexemInfoCollection` holds detected lexems without case-insensitive duplicates.
 */
using System;
using GingerCore;
using GingerCore.Config;
using GingerCore.ZenlaTo;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Text;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Models
{
    public class BrandPM : IGingerItemParent, IZenlaToGingerItem
    {
        /// <summary>
        /// Cache of this brand's lines, filled on first access by `getLines`.
        /// </summary>
        internal List<LinePM> _lineList = new List<LinePM>();

        const string IGNORED_END = "perfumes and colognes";

        /// <summary>
        /// Queries the service only while the cache is empty and the brand belongs to a collection.
        /// If the service returns no lines, the query repeats on every access.
        /// </summary>
        private IEnumerable<LinePM> getLines()
        {
            if (BrandCollection != null && _lineList.Count == 0)
            {
                _lineList.AddRange(BrandCollection.ParfumService.GetZenlaToLinesList(this.id));
            }
            return _lineList;
        }

        /// <summary>
        /// Quotes and comma-joins the synonyms, e.g. ["Dior","Диор"] gives "\"Dior\", \"Диор\"".
        /// Null and empty arrays both yield an empty string.
        /// </summary>
        private string getTranslationString()
        {
            if (translations == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.translations.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append("\"");
                sb.Append(this.translations[i]);
                sb.Append("\"");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same formatting as the synonyms, applied to the exclusion list.
        /// </summary>
        private string getExceptionsString()
        {
            if (exceptions == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.exceptions.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append("\"");
                sb.Append(this.exceptions[i]);
                sb.Append("\"");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strips the suffix with a case-sensitive match: "Chanel perfumes and colognes" becomes
        /// "Chanel". Trimming happens only when the suffix was removed.
        /// </summary>
        private string getClearName()
        {
            string result = this.name;
            if (result.EndsWith(IGNORED_END))
                result = result.Substring(0, result.Length - IGNORED_END.Length).Trim();
            return result;
        }

        [PropertyVisible(false)]
        public int id { get; set; }

        [PropertyDisplayName("Название")]
        public string name { get; set; }

        [PropertyDisplayName("Frag.")]
        [PropertyDescription("Страница на фрагрантике")]
        [PropertyDataFieldType(typeof(DataFieldStringLink))]
        public String link { get; set; }

        [PropertyDisplayName("Сайт")]
        [PropertyDescription("Сайт производителя")]
        [PropertyDataFieldType(typeof(DataFieldStringLink))]
        public String originalLink { get; set; }

        [PropertyDisplayName("Страна")]
        public string country { get; set; }

        [PropertyDisplayName("Синонимы")]
        public string Synonims { get { return getTranslationString(); } }

        [PropertyDisplayName("Исключать")]
        public string Excepts { get { return getExceptionsString(); } }

        #region IControllable implmentation
        /// <summary>
        /// Matches property names exactly and case-sensitively. Unknown names return null, and
        /// "ClearName" is reachable here although it is hidden from display.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "id": return id;
                case "name": return name;
                case "link": return link;
                case "originalLink": return originalLink;
                case "country": return country;
                case "ClearName": return ClearName;
                case "Synonims": return Synonims;
                case "Excepts": return Excepts;
                default: return null;
            }
        }

        /// <summary>
        /// A null field falls through to the empty name and so returns null.
        /// </summary>
        public object GetValue(DataField df)
        {
            return GetValue(df?.FieldName ?? string.Empty);
        }
        #endregion

        [JsonIgnore]
        [PropertyVisible(false)]
        public int LocalBrandID { get; set; }

        /// <summary>
        /// Every translation is also added as an index key by `BrandPMCollection.AddToExtended` and
        /// appears in `GetAllMeansNames`.
        /// </summary>
        [PropertyVisible(false)]
        public string[] translations { get; set; } = new string[0];

        [PropertyVisible(false)]
        public string[] exceptions { get; set; } = new string[0];

        [JsonIgnore]
        [PropertyVisible(false)]
        public IEnumerable<LinePM> lines { get { return getLines(); } }

        [JsonIgnore]
        [PropertyVisible(false)]
        public BrandPMCollection BrandCollection { get; set; }

        [JsonIgnore]
        [PropertyVisible(false)]
        public long ItemID { get { return id; } }

        [JsonIgnore]
        [PropertyVisible(false)]
        public string ItemName { get { return name; } }


        /// <summary>
        /// Reads through the same lazy loader as `lines`, so enumerating children can trigger a
        /// service query.
        /// </summary>
        [PropertyVisible(false)]
        public IEnumerable<IGingerItemChild> Childs { get { return getLines(); } }

        /// <summary>
        /// `Controller` and `Collection` both alias `BrandCollection`. Assigning an object that is
        /// not a `BrandPMCollection` leaves it null because of the `as` cast.
        /// </summary>
        [JsonIgnore]
        [PropertyVisible(false)]
        public IDataController Controller { get { return BrandCollection; } set { BrandCollection = value as BrandPMCollection; } }

        public IGingerItemsCollection Collection { get { return BrandCollection; } set { BrandCollection = value as BrandPMCollection; } }


        #region IDefineItem Implementation

        [PropertyVisible(false)]
        public string ClearName { get { return getClearName(); } }

        #endregion

        #region IZenlaToGingerItem Implementation
        /// <summary>
        /// Both names are the suffix-stripped `ClearName`, not the raw name.
        /// </summary>
        [PropertyVisible(false)]
        public string base_name { get { return getClearName(); } }
        [PropertyVisible(false)]
        public string filtering_name { get { return getClearName(); } }

        /// <summary>
        /// The set ignores case in the current culture, and `base_name` equals `ClearName`, so they
        /// collapse to one entry. Translations differing only in case also merge.
        /// </summary>
        public HashSet<string> GetAllMeansNames()
        {
            var result = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            result.Add(base_name);
            result.Add(ClearName);
            foreach (var translation in translations)
                result.Add(translation);
            return result;
        }



        #endregion

    }

    /// <summary>
    /// Exposes a brand to a reference book with id as key and name as display text. Property reads
    /// go through `BrandPM.GetValue`.
    /// </summary>
    public class BrandsPMReferenceItem : IReferenceItem
    {
        public BrandsPMReferenceItem(BrandPM brandPM, IReferenceBook book)
        {
            BrandPM = brandPM;
            ReferenceBook = book;
        }

        public object KeyValue { get { return BrandPM.id; } }
        public string DisplayValue { get { return BrandPM.name; } }
        public IReferenceBook ReferenceBook { get; }
        public BrandPM BrandPM { get; }



        /// <summary>
        /// Returns the literal "id", which `GetValue` recognises.
        /// </summary>
        public string GetKeyPropertyName()
        {
            return nameof(BrandPM.id);
        }

        public object GetPropertyValue(string propertyName)
        {
            return BrandPM.GetValue(propertyName);
        }

        public object GetPropertyValue(DataField df)
        {
            return BrandPM.GetValue(df);
        }
    }

    [ConfigDisplayName("Бренды PM - список")]
    [ConfigDescription("Список брендов с ZenlaTo")]
    public class BrandPMCollection : DataListItems<BrandPM>, IZenlaToGingerItemsCollection
    {
        private ParfumService _pmService;
        /// <summary>
        /// Resolves the service by type on first use and caches it. While the lookup returns null,
        /// it is retried on each call.
        /// </summary>
        private ParfumService getPMService() { return _pmService ?? (_pmService = AppManager.GetService(typeof(ParfumService)) as ParfumService); }

        /// <summary>
        /// Maps raw name, `ClearName` and each translation to the brand, ignoring case. When two
        /// brands share a key, the brand added last wins.
        /// </summary>
        private Dictionary<string, BrandPM> _namesIndex = new Dictionary<string, BrandPM>(StringComparer.CurrentCultureIgnoreCase);
        private LexemJoinManager _joiner = new LexemJoinManager();

        protected override void ClearExtended()
        {
            _namesIndex?.Clear();
            _joiner.Clear();
        }

        /// <summary>
        /// Every name becomes an index key, but only names containing a space are handed to the
        /// joiner.
        /// </summary>
        protected override void AddToExtended(BrandPM item)
        {
            _namesIndex[item.name] = item;
            if (item.name.Contains(" "))
                _joiner.AppendSource(item.name);
            if (item.ClearName.Contains(" "))
                _joiner.AppendSource(item.ClearName);
            _namesIndex[item.ClearName] = item;
            foreach (var translation in item.translations)
            {
                if (translation.Contains(" "))
                    _joiner.AppendSource(translation);
                _namesIndex[translation] = item;
            }
        }

        #region Properties


        public ParfumService ParfumService
        {
            get
            {
                return getPMService();
            }
        }

        protected override IEnumerable<BrandPM> GetSource()
        {
            return ParfumService?.GetZenlaToBrands() ?? null;
        }

        public override IGingerDataObjectsCollection CreateView()
        {
            return base.CreateView();
        }

        /// <summary>
        /// At most one brand lexem is recorded. The input is split on `StringUtils` delimiters and
        /// the pieces are combined by the joiner. The first combined lexem found in the index wins,
        /// with its position in the combined array as its order. Otherwise, if the name contains
        /// ':', the untokenized text before the first colon is tried as a whole with order 0.
        /// </summary>
        public void DetectInfo(DefineInfo info, string inputName)
        {
            info.BrandLexems.Clear();
            var splittedName = inputName.Split(StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries);
            var splittedJoin = Joiner.Combine(splittedName, false);
            for (int i = 0; i < splittedJoin.Length; i++)
                if (IndexNames.ContainsKey(splittedJoin[i]))
                {
                    info.BrandLexems.Add(new DefineLexemInfo(splittedJoin[i], i, IndexNames[splittedJoin[i]]));
                    return;
                }
            if (inputName.Contains(":"))
            {
                var bestTokenAvail = inputName.Split(new char[] { ':' },
                  StringSplitOptions.RemoveEmptyEntries);
                if (IndexNames.ContainsKey(bestTokenAvail[0]))
                {
                    info.BrandLexems.Add(new DefineLexemInfo(bestTokenAvail[0], 0, IndexNames[bestTokenAvail[0]]));
                    return;
                }
            }
        }

        /// <summary>
        /// Removes every key pointing to this exact instance, iterating over a copy because the
        /// dictionary is modified. It then re-indexes the item's current names. The joiner keeps
        /// its earlier sources, and an unknown id does nothing.
        /// </summary>
        public void UpdateIndexNames(int id)
        {
            var item = Find(id);
            if (item != null)
            {
                foreach (var key in new List<string>(_namesIndex.Keys))
                    if (_namesIndex[key] == item)
                        _namesIndex.Remove(key);
                AddToExtended(item);
            }
        }

        /// <summary>
        /// Takes lexems with pack and volume removed and combines them with the concentration
        /// joiner. It keeps, in order, those that are not concentration names.
        /// </summary>
        public string[] GetTestingLexems(string inputName)
        {
            var lexemsInput = ParfumService.LexemsWithoutPackAndVolume(inputName);
            var joinedList = ParfumService.ConcentreesPM.Joiner.Combine(lexemsInput, false);
            var testingList = new List<string>(joinedList.Length);
            for (int i = 0; i < joinedList.Length; i++)
            {
                if (!ParfumService.ConcentreesPM.IndexNames.ContainsKey(joinedList[i]))
                    testingList.Add(joinedList[i]);
            }
            return testingList.ToArray();

        }

        /// <summary>
        /// Exposes the live dictionary, so changes made by callers affect detection.
        /// </summary>
        public Dictionary<string, BrandPM> IndexNames { get { return _namesIndex; } }

        public ILexemJoiner Joiner { get { return _joiner; } }

        #endregion



    }

    [ConfigDisplayName("Бренды PM - представление")]
    [ConfigDescription("Представление списка брендов с ZenlaTo")]
    public class BrandsPMPresentation : DataPresentationDataList
    {
        /// <summary>
        /// Filled from configuration. `SetAppManager` reads it only after `setConfig` has applied
        /// the extended properties.
        /// </summary>
        [Configurable(typeof(ConfigService)), SelectType(typeof(ParfumService))]
        public int ParfumServiceID { get; set; }
        public ParfumService ServiceParfume { get { return _parfumService; } }

        private ParfumService _parfumService;


        /// <summary>
        /// Fails and reports a configuration error unless the config is a `ConfigDataPresentation`.
        /// </summary>
        protected virtual bool setConfig(ConfigItem config)
        {
            _config = config as ConfigDataPresentation;
            if (_config == null) { AppManager.SendConfigurationError(this, config); return false; }

            _config.GetExtendedConfigProperties().Apply(this);

            return true;
        }

        /// <summary>
        /// Steps run in order: manager, config, service, binding to the service's `BrandsPM`,
        /// listener registration, then data fields, filter and items. Any failure returns false,
        /// with `AppManager` already assigned.
        /// </summary>
        public override bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            if (!setConfig(config))
                return false;

            _parfumService = AppManager.GetService(ParfumServiceID) as ParfumService;
            if (_parfumService == null)
                return false;
            _listController = _parfumService.BrandsPM;
            _listController.AddListenCollection(this);
            ResetDataFields();
            InitFilter();
            ResetItems();
            return true;
        }

        /// <summary>
        /// Returns null when the item at the index is not a `BrandPM`.
        /// </summary>
        public BrandPM GetBrandPM(int index)
        {
            return this[index] as BrandPM;
        }
    }

    [ConfigDisplayName("Бренды PM - сущность")]
    [ConfigDescription("Менеджер сущностей брендов с ZenlaTo")]
    public class BrandPMEntity : ParfumPropertyEntityManagerTyped<BrandPM>, IParfumServiceEntity
    {
        /// <summary>
        /// Missing brands can be appended at runtime only when a nonzero command id is configured.
        /// </summary>
        protected override bool allowRuntimeAppend() { return AppendMissingCommandID != 0; }

        protected override bool checkExistanceDataOnStart()
        {
            return false;
        }

        [Configurable, ConfigOptional, ConfigDisposable("")]
        [PropertyDisplayName("Поле - сайт в контроллере")]
        [PropertyDescription("Опционально. Поле в таблице конроллера с ссылкой на сайт производителя")]
        public string DataBaseOriginalLinkFieldName { get; set; }
    }

    [ConfigDisplayName("Концентрации PM - список")]
    public class ConcPMCollection : DataListItems<ConcPM>, IZenlaToGingerItemsCollection
    {
        #region properties

        private ParfumService _pmService;

        [Configurable(typeof(ConfigService)), SelectType(typeof(ParfumService))]
        public int ParfumServiceID { get; set; }

        public ParfumService ParfumService { get { return getPMService(); } }

        /// <summary>
        /// Unlike `BrandPMCollection`, the service is resolved by the configured `ParfumServiceID`
        /// rather than by type.
        /// </summary>
        private ParfumService getPMService() { return _pmService ?? (_pmService = AppManager.GetService(ParfumServiceID) as ParfumService); }

        /// <summary>
        /// Keys are the name and translations only. Concentrations have no `ClearName`.
        /// </summary>
        private Dictionary<string, ConcPM> _namesDict = new Dictionary<string, ConcPM>(StringComparer.CurrentCultureIgnoreCase);
        private LexemJoinManager _joiner = new LexemJoinManager();

        protected override void ClearExtended()
        {
            _namesDict.Clear();
            _joiner.Clear();
        }

        protected override void AddToExtended(ConcPM item)
        {
            _namesDict[item.name] = item;
            if (item.name.Contains(" "))
                _joiner.AppendSource(item.name);
            foreach (var translation in item.translations)
            {
                if (translation.Contains(" "))
                    _joiner.AppendSource(translation);
                _namesDict[translation] = item;
            }
        }


        #endregion


        protected override IEnumerable<ConcPM> GetSource()
        {
            return ParfumService?.GetZenlaToConcentree() ?? null;
        }

        /// <summary>
        /// Tokenizes with `StringUtils.Tokenize` and scans from the end, so the last matching
        /// combined lexem wins. Brand detection, by contrast, keeps the first.
        /// </summary>
        public void DetectInfo(DefineInfo info, string inputName)
        {
            info.ConcentreeLexems.Clear();
            var splittedName = StringUtils.Tokenize(inputName, StringUtils.TokenizeDelimeters());
            var splittedJoin = Joiner.Combine(splittedName, false);
            for (int i = splittedJoin.Length - 1; i >= 0; i--)
                if (IndexNames.ContainsKey(splittedJoin[i]))
                {
                    info.ConcentreeLexems.Add(new DefineLexemInfo(splittedJoin[i], i, IndexNames[splittedJoin[i]]));
                    return;
                }
        }

        /// <summary>
        /// Same re-indexing as `BrandPMCollection.UpdateIndexNames`: remove keys pointing to the
        /// instance, then re-add. Joiner sources are not cleared.
        /// </summary>
        public void UpdateIndexNames(int id)
        {
            var item = Find(id);
            if (item != null)
            {
                foreach (var key in new List<string>(_namesDict.Keys))
                    if (_namesDict[key] == item)
                        _namesDict.Remove(key);
                AddToExtended(item);
            }
        }

        /// <summary>
        /// Returns raw tokens with no joining or index filtering.
        /// </summary>
        public string[] GetTestingLexems(string inputName)
        {
            return StringUtils.Tokenize(inputName, StringUtils.TokenizeDelimeters());
        }

        public Dictionary<string, ConcPM> IndexNames { get { return _namesDict; } }

        public ILexemJoiner Joiner { get { return _joiner; } }
    }

    [ConfigDisplayName("Концентрации PM - сущность")]
    public class ConcPMEntity : ParfumPropertyEntityManagerTyped<ConcPM>, IParfumServiceEntity
    {
        protected override bool checkExistanceDataOnStart()
        {
            return true;
        }

        [Configurable]
        public string DataFieldMeasureLocalNameFieldName { get; set; }
    }

    /// <summary>
    /// A concentration type with a measurement unit and synonyms. `exceptions` is stored but not
    /// surfaced by `GetValue`.
    /// </summary>
    public class ConcPM : IZenlaToGingerItem
    {
        private string getTranslationString()
        {
            if (translations == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.translations.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append("\"");
                sb.Append(this.translations[i]);
                sb.Append("\"");
            }
            return sb.ToString();
        }

        #region properties

        [PropertyVisible(false)]
        public int id { get; set; }
        [PropertyDisplayName("Тип")]
        public string name { get; set; }
        [PropertyDisplayName("Ед. изм")]
        public string floodType { get; set; }
        [PropertyDisplayName("Синонимы")]
        public string Synonims
        {
            get
            {
                return getTranslationString();
            }
        }

        [PropertyVisible(false)]
        public long ItemID { get { return id; } }

        [PropertyVisible(false)]
        public string ItemName
        {
            get { return name; }
        }

        [JsonIgnore]
        [PropertyVisible(false)]
        public int LocalConcentreeID { get; set; }

        [PropertyVisible(false)]
        public string[] translations { get; set; } = new string[0];

        [PropertyVisible(false)]
        public string[] exceptions { get; set; } = new string[0];

        [PropertyVisible(false)]
        [JsonIgnore]
        public ConcPMCollection ConcentreeController { get; set; }

        [JsonIgnore]
        [PropertyVisible(false)]
        public IDataController Controller { get { return ConcentreeController; } set { ConcentreeController = value as ConcPMCollection; } }
        #endregion

        /// <summary>
        /// Unlike `BrandPM`, "translations" returns the raw array, while "Synonims" returns the
        /// formatted string.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "id": return id;
                case "name": return name;
                case "floodType": return floodType;
                case "translations": return translations;
                case "Synonims": return Synonims;
                default: return null;
            }
        }

        public object GetValue(DataField df)
        {
            return GetValue(df.FieldName);
        }

        /// <summary>
        /// Both names are the raw name, with no suffix stripping.
        /// </summary>
        [PropertyVisible(false)]
        public string base_name { get { return name; } }
        [PropertyVisible(false)]
        public string filtering_name { get { return name; } }

        public IGingerItemsCollection Collection
        {
            get
            {
                return ConcentreeController;
            }
            set
            {
                ConcentreeController = value as ConcPMCollection;
            }
        }
    }

    /// <summary>
    /// `Add` hides `List.Add` with `new`. The duplicate check runs only when called through this
    /// type, not through a `List&lt;DefineLexemInfo&gt;` or interface reference.
    /// </summary>
    public class DefineLexemInfoCollection : List<DefineLexemInfo>
    {
        /// <summary>
        /// Linear, case-insensitive scan in the current culture.
        /// </summary>
        public bool LexemExists(string lexem)
        {
            foreach (var li in this)
                if (li.Lexem.Equals(lexem, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            return false;
        }

        public new void Add(DefineLexemInfo info)
        {
            if (LexemExists(info.Lexem)) return;
            base.Add(info);
        }


    }

    /// <summary>
    /// The item constructor leaves `BaseVolume` at 0. The volume constructor leaves `Item` null.
    /// </summary>
    public class DefineLexemInfo
    {
        public string Lexem { get; }
        public string Source { get; }
        public int Order { get; }
        public IGingerItem Item { get; }
        public decimal BaseVolume { get; }
        public DefineLexemInfo(string lexem, int order, IGingerItem item)
        {
            Lexem = lexem;
            Order = order;
            Item = item;
        }

        public DefineLexemInfo(string lexem, int order, decimal volume)
        {
            Lexem = lexem;
            Order = order;
            BaseVolume = volume;
        }

    }
}
