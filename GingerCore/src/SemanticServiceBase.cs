/*
 * Holds the text tools shared by semantic search: a splitter, a lexem joiner, a synonym dictionary
 * and a key set. SetAppManager builds fresh tools, lets subclasses fill them through LoadData, and
 * then creates and loads each table controller indexator listed in TableControllerIndexators. The
 * indexators split their rows through this service's Split, which is why the tools are created
 * before they load. Lookups turn lexems into synonym groups for IndexatorRowID.SelectRowsID.
 */
using GingerCore.Config;
using GingerCore.Semantic;
using System.Collections.Generic;

namespace GingerCore
{
    public class SemanticServiceBase : IGingerService, ITestable, IStringSplitter
    {
        /// <summary>
        /// Indexators created in SetAppManager; only those whose own SetAppManager succeeded are
        /// added.
        /// </summary>
        List<IndexatorTableControllerRowIDComponent> _indexatorsList = new List<IndexatorTableControllerRowIDComponent>();

        ConfigService _config;

        LexemJoinManager _lexemJoiner;

        LexemSetsDictionary _synonyms;

        GingerSplitter _splitter;

        LexemSet _keys;

        /// <summary>
        /// Hook for subclasses to fill synonyms, joiner rules or keys; it runs after the tools are
        /// created and before any indexator loads.
        /// </summary>
        protected virtual void LoadData()
        {

        }

        /// <summary>
        /// Identifies the indexator component configurations to load, in the form read by
        /// Components.GetItems.
        /// </summary>
        [Config.Configurable(typeof(ConfigGingerComponent))]
        [Config.SelectType(typeof(IndexatorTableControllerRowIDComponent))]
        public string TableControllerIndexators { get; set; }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        public LexemSetsDictionary Synonyms
        {
            get { return _synonyms; }
        }

        public GingerSplitter Splitter
        {
            get { return _splitter; }
        }

        public LexemJoinManager Joiner
        {
            get { return _lexemJoiner; }
        }

        public LexemSet Keys
        {
            get { return _keys; }
        }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Only drops the manager reference; the tools and indexators remain.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
                AppManager = null;
        }

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
        }

        /// <summary>
        /// Each call replaces the tools, so earlier synonyms and keys are lost until LoadData
        /// refills them.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigService;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            _lexemJoiner = new LexemJoinManager();
            _splitter = new GingerSplitter();
            _synonyms = new LexemSetsDictionary();
            _keys = new LexemSet();
            LoadData();
            // A component whose setup fails reports its own configuration error and is skipped;
            // the service still returns true.
            foreach (ConfigGingerComponent ta_config in AppManager.ConfigManager.Components.GetItems(TableControllerIndexators))
            {
                IndexatorTableControllerRowIDComponent comp = new IndexatorTableControllerRowIDComponent();
                if (comp.SetAppManager(AppManager, ta_config))
                {
                    _indexatorsList.Add(comp);
                    comp.Load(this);
                }
            }
            return true;
        }

        public string[] LexemCombine(string[] lexems, bool leaveOriginal)
        {
            return _lexemJoiner.Combine(lexems, leaveOriginal);
        }

        /// <summary>
        /// Blank or null text yields an empty array without calling the splitter.
        /// </summary>
        public string[] Split(string source, bool leaveOriginal)
        {
            if (string.IsNullOrWhiteSpace(source))
                return new string[0];
            return Splitter.Split(source, Joiner, leaveOriginal);
        }

        /// <summary>
        /// Clears synonyms and joiner rules; the key set is left as it is.
        /// </summary>
        public virtual void ResetToDefaults()
        {
            Synonyms.Clear();
            Joiner.Clear();
        }

        /// <summary>
        /// One group per lexem, holding its whole-word synonyms; SelectRowsID later requires a
        /// match from every group.
        /// </summary>
        public string[][] GetSelectionArray(string[] lexems)
        {
            string[][] res = new string[lexems.Length][];
            for(int i = 0; i < lexems.Length; ++i)
            {
                res[i] = Synonyms.TranslateToArray(lexems[i]);
            }
            return res;
        }

        public bool EditSemanticItem(SemanticItem item)
        {
            return false;
        }

        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            return new ConfigTestingResult[0];
        }
    }
}
