/*
 * Keeps an in-memory DataSet with five tables (synonym groups, phrases, selected keys, word
 * combinations and parser properties) and copies them into lookup structures that answer word
 * queries. Initialize builds the empty tables once and connects the dictionaries' events to the
 * engine's own events. The caller then fills the tables, and PrepareData loads them into the
 * dictionaries once; ClearEngine undoes that so the next PrepareData reloads. When a WordInfo made
 * by ProduceWordInfo changes its selection, the change is written back into the keys table.
 * UpdateSemanticService and CreateParser push the stored combinations, synonym states, selected
 * keys and parser settings into other objects.
 */
#region using

using GingerCore;
using GingerCore.Semantic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

#endregion using

namespace RaltaTec.ZenlaToCore
{
    /// <summary>
    /// Движок семантического анализа
    /// </summary>
    public class SemanticEngine : IDisposable
    {
        #region Static members

        /// <summary>
        /// Column names shared by the table builders, the loaders and UpdateSemanticService. They
        /// are static and writable, so any change must happen before Initialize creates the tables.
        /// Changing one afterwards makes DataRow lookups by that name throw, because the column was
        /// created under the old name.
        /// </summary>
        public static string COLUMN_SYNONIM_ID = "SynonimID";
        public static string COLUMN_SYNONIMS = "SynonimLexems";
        public static string COLUMN_STATUS_ID = "StatusID";
        public static string COLUMN_CATEGORY = "SynonimCategory";

        public static string COLUMN_PHRASE_ID = "PhraseKey";
        public static string COLUMN_PHRASE_VALUE = "Phrase";

        public static string COLUMN_KEY = "WordKey";
        public static string COLUMN_SELECTED = "Selected";

        public static string COLUMN_COMBINATION = "Combination";

        public static string COLUMN_PARSER_PROPERTY_NAME = "PropertyName";
        public static string COLUMN_PARSER_PROPERTY_VALUE = "PropertyValue";

        #endregion Static members
        #region Fields

        /// <summary>
        /// _initialized makes Initialize run init only once, so the tables and event wiring are
        /// created once. _prepared does the same for the loaders in PrepareData and is reset by
        /// clearDictionaries.
        /// </summary>
        private bool _initialized = false;
        private bool _prepared = false;

        /// <summary>
        /// Read only in initSynonimsTable, so it must be set before Initialize to affect how new
        /// synonym rows are numbered.
        /// </summary>
        private bool _externalSynonimID = false;

        //Names of tables
        string _nameSynonimsTable = null;
        string _namePhrasesTable = null;
        string _nameKeysTable = null;
        string _nameLexemCombinationsTable = null;
        private string _nameParserTable;
        private string _nameDataSet;

        //Tables
        private DataTable _tableSynonims = null;
        private DataTable _tablePhrases = null;
        private DataTable _tableStoredKeys = null;
        private DataTable _tableParserProperties = null;
        private DataTable _tableLexemCombinations = null;

        //Columns
        DataColumn _synonimKeyColumn = null;
        DataColumn _phraseKeyColumn = null;
        DataColumn _keysKeyColumn = null;
        DataColumn _lexemCombinationColumn = null;
        
        //Data

        DataSet _dataSet = null;

        //Dictinaries
        WordInfoDictiionary _wordsInfoProducer = new WordInfoDictiionary();
        /// <summary>
        /// Filled from the combinations table by loadCombinations and changed by the combination
        /// methods; CreateCombinationsManager builds a separate instance instead of returning this
        /// one.
        /// </summary>
        LexemJoinManager _lexemCombinationsManager = new LexemJoinManager();
        PhraseDictionary _phraseDictionary = new PhraseDictionary();
        /// <summary>
        /// Index of key rows by word that ignores case, so a lookup for "TV" finds the row stored
        /// as "tv". loadKeys builds it and keyEnable extends it. It holds the table's own DataRow
        /// objects, so writing through it changes the table.
        /// </summary>
        Dictionary<string, DataRow> _keysDictionary = new Dictionary<string, DataRow>(StringComparer.CurrentCultureIgnoreCase);

        #endregion Fields
        #region Construction

        public SemanticEngine()
        {
            
        }

        #endregion Construction
        #region Properties

        public bool ExternalSynonimID
        {
            get { return _externalSynonimID; }
            set { _externalSynonimID = value; }
        }

        /// <summary>
        /// Table name
        /// </summary>
        public string NameSynonimsTable
        {
            get { return _nameSynonimsTable; }
            set { _nameSynonimsTable = value; }
        }

        /// <summary>
        /// Table name
        /// </summary>
        public string NamePhrasesTable
        {
            get { return _namePhrasesTable; }
            set { _namePhrasesTable = value; }
        }

        /// <summary>
        /// Table name
        /// </summary>
        public string NameKeysTable
        {
            get { return _nameKeysTable; }
            set { _nameKeysTable = value; }
        }

        public string NameLexemCombinationsTable
        {
            get { return _nameLexemCombinationsTable; }
            set { _nameLexemCombinationsTable = value; }
        }

        public string NameParserPropertiesTable
        {
            get { return _nameParserTable; }
            set { _nameParserTable = value; }
        }

        public string NameDataSet
        {
            get { return _nameDataSet; }
            set { _nameDataSet = value; }
        }

        /// <summary>
        /// Source of synonims
        /// </summary>
        public DataTable TableSynonims { get { return _tableSynonims; } }

        /// <summary>
        /// Source of phrases
        /// </summary>
        public DataTable TablePhrases { get { return _tablePhrases; } }

        public DataTable TableKeys
        {
            get { return _tableStoredKeys; }
            set { _tableStoredKeys = value; }
        }

        /// <summary>
        /// Source of combinations
        /// </summary>
        public DataTable TableCombinations { get { return _tableLexemCombinations; } }

        /// <summary>
        /// DataSet
        /// </summary>
        public DataSet EngineDataSet { get { return _dataSet; } }

        /// <summary>
        /// Dictionary of phrases
        /// </summary>
        public PhraseDictionary PhrasesDictionary { get { return _phraseDictionary; } }

        /// <summary>
        /// True when data is loaded into dictionaries
        /// </summary>
        public bool Prepared { get { return _prepared; } }

        #endregion Properties
        #region Initialization

        private void setDefaultNames()
        {
            // Initialize always calls init(true), so these names replace any names set through the
            // Name properties beforehand.
            NameDataSet = "SemanticData";
            NamePhrasesTable = "utPhrases";
            NameSynonimsTable = "utSynonims";
            NameKeysTable = "utKeys";
            NameLexemCombinationsTable = "utCombinations";
            NameParserPropertiesTable = "utParserProperties";
        }

        private bool initSynonimsTable()
        {
            _tableSynonims = _dataSet.Tables.Add(NameSynonimsTable);

            _synonimKeyColumn = _tableSynonims.Columns.Add(COLUMN_SYNONIM_ID, typeof(int));
            _synonimKeyColumn.AllowDBNull = false;
            // Without external IDs, new rows are numbered 1, 2, 3 and so on. With them, locally
            // created rows get -1, -2, -3 and so on, which keeps them apart from positive IDs that
            // come with the data.
            if (!_externalSynonimID)
            {
                _synonimKeyColumn.AutoIncrement = true;
                _synonimKeyColumn.AutoIncrementSeed = 1;
                _synonimKeyColumn.AutoIncrementStep = 1;
            }
            else
            {
                _synonimKeyColumn.AutoIncrement = true;
                _synonimKeyColumn.AutoIncrementSeed = -1;
                _synonimKeyColumn.AutoIncrementStep = -1;
            }

            _tableSynonims.Columns.Add(COLUMN_SYNONIMS, typeof(string));
            // StatusID defaults to 0. UpdateSemanticService maps 1 to Excepted and 2 to Required
            // and leaves any other value alone.
            _tableSynonims.Columns.Add(COLUMN_STATUS_ID, typeof(int)).DefaultValue = 0;
            _tableSynonims.Columns.Add(COLUMN_CATEGORY, typeof(string));

            // The int primary key is what lets GetWordInfo and DeleteWordInfo look rows up with
            // Rows.Find(infoID).
            _tableSynonims.PrimaryKey = new DataColumn[] { _synonimKeyColumn };

            return true;
        }

        /// <summary>
        /// Initialize phrases table
        /// </summary>
        /// <returns></returns>
        private bool initPhrasesTable()
        {
            _tablePhrases = _dataSet.Tables.Add(NamePhrasesTable);
            _phraseKeyColumn = _tablePhrases.Columns.Add(COLUMN_PHRASE_ID, typeof(string));
            _phraseKeyColumn.AllowDBNull = false;

            _tablePhrases.Columns.Add(COLUMN_PHRASE_VALUE, typeof(string)).AllowDBNull = false;
            // The phrase key is the primary key and both columns reject null; loadPhrases still
            // skips rows whose phrase text turns out empty.
            _tablePhrases.PrimaryKey = new DataColumn[] { _phraseKeyColumn };

            return true;
        }

        /// <summary>
        /// Initialize source of keys
        /// </summary>
        /// <returns></returns>
        private bool initKeysTable()
        {
            _tableStoredKeys = _dataSet.Tables.Add(NameKeysTable);
            _keysKeyColumn = _tableStoredKeys.Columns.Add(COLUMN_KEY, typeof(string));
            _keysKeyColumn.AllowDBNull = false;

            // New key rows start as selected; UpdateSemanticService passes on only rows whose
            // Selected value is true.
            _tableStoredKeys.Columns.Add(COLUMN_SELECTED, typeof(bool)).DefaultValue = true;
            _tableStoredKeys.PrimaryKey = new DataColumn[] { _keysKeyColumn };

            return true;
        }

        private bool initCombinationsTable()
        {
            _tableLexemCombinations = _dataSet.Tables.Add(NameLexemCombinationsTable);
            _lexemCombinationColumn = _tableLexemCombinations.Columns.Add(COLUMN_COMBINATION, typeof(string));
            _lexemCombinationColumn.AllowDBNull = false;
            // The whole combination text is the primary key. Adding a duplicate would raise a
            // ConstraintException, which is why LexemsCombinationAdd calls Rows.Find first.
            _tableLexemCombinations.PrimaryKey = new DataColumn[] { _lexemCombinationColumn };

            return true;
        }

        /// <summary>
        /// Initialize source of parser properties
        /// </summary>
        /// <returns></returns>
        private bool initParserTable()
        {
            _tableParserProperties = _dataSet.Tables.Add(NameParserPropertiesTable);
            DataColumn column = _tableParserProperties.Columns.Add(COLUMN_PARSER_PROPERTY_NAME, typeof(string));
            column.AllowDBNull = false;
            _tableParserProperties.Columns.Add(COLUMN_PARSER_PROPERTY_VALUE, typeof(string));

            // Keyed by property name, one row per parser property; SetParserProperties and
            // StoreParserProperties find rows with Rows.Find(pi.Name).
            _tableParserProperties.PrimaryKey = new DataColumn[] { column };

            return true;
        }

        private void initEventHandlers()
        {
            // A handler below re-raises each dictionary event with the engine as sender, so
            // subscribers attach to the engine. The wiring happens once, because Initialize calls
            // init only while _initialized is false.
            _phraseDictionary.PhraseAdd += new EventHandler<PhraseEventArgs>(_phraseDictionary_PhraseAdd);
            _phraseDictionary.PhraseDelete += new EventHandler<PhraseEventArgs>(_phraseDictionary_PhraseDelete);

            _wordsInfoProducer.AddInfoDB += new EventHandler<WordInfoEventArgs>(_wordsInfoProducer_AddInfoDB);
            _wordsInfoProducer.CheckDBWord += new EventHandler<StringEventArgs>(_wordsInfoProducer_CheckDBWord);
            _wordsInfoProducer.DeleteInfoDB += new EventHandler<IntegerEventArgs>(_wordsInfoProducer_DeleteInfoDB);
            _wordsInfoProducer.UpdateDB += new EventHandler<DataRowEventArgs>(_wordsInfoProducer_UpdateDB);
            _wordsInfoProducer.AddDB += new EventHandler<DataRowEventArgs>(_wordsInfoProducer_AddDB);
        }

        /// <summary>
        /// The forwarding handlers raise the matching engine event only when it has subscribers,
        /// passing the original event arguments unchanged.
        /// </summary>
        private void _wordsInfoProducer_AddDB(object sender, DataRowEventArgs e)
        {
            WordInfoRowAdded?.Invoke(this, e);
        }

        private void _wordsInfoProducer_UpdateDB(object sender, DataRowEventArgs e)
        {
            WordInfoRowUpdated?.Invoke(this, e);
        }

        private void _wordsInfoProducer_DeleteInfoDB(object sender, IntegerEventArgs e)
        {
            WordInfoDeleted?.Invoke(this, e);
        }

        private void _wordsInfoProducer_CheckDBWord(object sender, StringEventArgs e)
        {
            CheckWordForInfo?.Invoke(this, e);
        }

        private void _wordsInfoProducer_AddInfoDB(object sender, WordInfoEventArgs e)
        {
            WordInfoAdded?.Invoke(this, e);
        }

        /// <summary>
        /// Try to initialize. Must be called until initialization is sucessfull, after this reinitialization is ignored.
        /// </summary>
        /// <param name="defaultNames">Use default names for tables if true</param>
        /// <returns>Success flag</returns>
        private bool init(bool defaultNames)
        {
            if (defaultNames)
            { 
                setDefaultNames();
            }

            _dataSet = new DataSet(NameDataSet);

            initSynonimsTable();
            initPhrasesTable();
            initKeysTable();
            initCombinationsTable();
            initParserTable();
            initEventHandlers();

            // This call must follow initSynonimsTable, which creates _tableSynonims. It hands the
            // word-info dictionary the table and the names of its ID, lexem and status columns.
            _wordsInfoProducer.SetRequiedData(_tableSynonims, COLUMN_SYNONIM_ID, COLUMN_SYNONIMS, COLUMN_STATUS_ID);

            // init has no failing path, so it returns true and every later Initialize call returns
            // at once.
            _initialized = true;

            return true;
        }

        /// <summary>
        /// Initialize with default names, once
        /// </summary>
        /// <returns>Success flag</returns>
        public bool Initialize()
        {
            if (_initialized)
            {
                return true;
            }

            return init(true);
        }

        /// <summary>
        /// Load data from tables into dictionaries, once
        /// </summary>
        /// <returns>Success flag</returns>
        public bool PrepareData()
        {
            // Returns at once once data is loaded. Edits made to the tables after this point reach
            // the dictionaries only after ClearEngine and another PrepareData.
            if (_prepared)
            {
                return true;
            }

            // If PrepareData is called before the tables are filled, Initialize creates empty
            // tables and the dictionaries load empty.
            if (!Initialize())
            {
                return false;
            }

            // loadPhrases, loadKeys and loadCombinations each clear their target first, so a
            // reload after ClearEngine does not duplicate their entries.
            loadSynonims();
            loadPhrases();
            loadKeys();
            loadCombinations();

            _prepared = true;

            return true;
        }

        #endregion Initialization
        #region Data loading

        /// <summary>
        /// Load phrases from table to dictionary
        /// </summary>
        private void loadPhrases()
        {
            _phraseDictionary.Clear();
            if (_tablePhrases == null)
            {
                return;
            }

            for (int i = 0; i < _tablePhrases.Rows.Count; i++)
            {
                Phrase ph = createPhrase(_tablePhrases.Rows[i]);
                if (ph != null)
                { 
                    _phraseDictionary.addPhraseDict(ph);
                }
            }
        }

        private Phrase createPhrase(DataRow row)
        {
            // A DBNull value turns into an empty string through ToString, so a missing phrase
            // returns null and loadPhrases skips the row. The row's key text is passed as the
            // second argument.
            string value = row[COLUMN_PHRASE_VALUE].ToString();
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return new Phrase(value, row[COLUMN_PHRASE_ID].ToString());
        }

        private void loadKeys()
        {
            // The index is rebuilt from scratch; key rows added later by keyEnable go into both
            // the table and this index.
            _keysDictionary.Clear();
            if (_tableStoredKeys == null)
            {
                return;
            }

            for (int i = 0; i < _tableStoredKeys.Rows.Count; i++)
            {
                // Because the dictionary ignores case, Dictionary.Add throws ArgumentException
                // when two rows' keys differ only in case.
                _keysDictionary.Add(_tableStoredKeys.Rows[i][_keysKeyColumn].ToString(), _tableStoredKeys.Rows[i]);
            }
        }

        private void loadSynonims()
        {
            // Synonym rows are not read here; the word-info dictionary indexes the table it was
            // given in init.
            _wordsInfoProducer.Indexate();
        }

        private void loadCombinations()
        {
            _lexemCombinationsManager.Clear();
            if (_tableLexemCombinations == null)
            {
                return;
            }

            for (int i = 0; i < _tableLexemCombinations.Rows.Count; i++)
            {
                if (_tableLexemCombinations.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // Each row's text is split on spaces with empty entries removed, so "hard  disk
                // drive" becomes [hard, disk, drive] before it reaches the manager.
                _lexemCombinationsManager.Add(_tableLexemCombinations.Rows[i][_lexemCombinationColumn].ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Clear in-memory dictionaries
        /// </summary>
        private void clearDictionaries()
        {
            // Only the in-memory structures are cleared; the DataSet tables keep their rows, so
            // PrepareData can rebuild from them.
            _wordsInfoProducer.Clear();
            _phraseDictionary.Clear();
            _keysDictionary.Clear();
            _lexemCombinationsManager.Clear();

            _prepared = false;
        }

            #endregion Data loading
        #region Events 

        /// <summary>
        /// Phrase dictionary events are re-raised with the engine as sender.
        /// </summary>
        private void _phraseDictionary_PhraseDelete(object sender, PhraseEventArgs e)
        {
            PhraseDelete?.Invoke(this, e);
        }

        private void _phraseDictionary_PhraseAdd(object sender, PhraseEventArgs e)
        {
            PhraseAdd?.Invoke(this, e);
        }

        /// <summary>
        /// Handles selection changes from WordInfo objects made by ProduceWordInfo. Selecting marks
        /// all of the info's output words as keys; deselecting clears them. The sender is the
        /// WordInfo that raised the event.
        /// </summary>
        private void WordInfo_SelectionChanged(object sender, EventArgs e)
        {
            WordInfo info = sender as WordInfo;
            if (info.Selected)
            {
                keyEnable(info);
            }
            else
            {
                keyDisable(info);
            }
        }

        #endregion Events
        #region Service

        #region Keys

        /// <summary>
        /// Trims the word, then marks its key row as selected. It uses the indexed row if there is
        /// one, otherwise a table row found by key, otherwise a new row. Example: " tv " with no
        /// row yet adds the row (tv, true) to the keys table and the index.
        /// </summary>
        private void keyEnable(string value)
        {
            string lexem = value.Trim();
            if (_keysDictionary.ContainsKey(lexem))
            {
                // The dictionary holds the table's own row, so this write goes straight into the
                // keys table.
                _keysDictionary[lexem][COLUMN_SELECTED] = true;
            }
            else
            {
                // A row can exist without an index entry if it was added to the table after
                // loadKeys, or if PrepareData has not run.
                DataRow row = _tableStoredKeys.Rows.Find(lexem);
                if (row != null)
                {
                    row[COLUMN_SELECTED] = true;
                }
                else
                {
                    row = _tableStoredKeys.NewRow();
                    row[COLUMN_KEY] = lexem;
                    row[COLUMN_SELECTED] = true;
                    _tableStoredKeys.Rows.Add(row);
                }

                // The trimmed word is indexed in both branches, so later calls take the dictionary
                // path instead of Rows.Find.
                _keysDictionary.Add(lexem, row);
            }
        }

        private void keyEnable(WordInfo info)
        {
            // Every output word becomes a key, so selecting a group [tv, television] stores both
            // words.
            for (int i = 0; i < info.OutputWords.Count; i++)
            {
                keyEnable(info.OutputWords[i]);
            }
        }

        /// <summary>
        /// Changes only rows that are already indexed. An unknown word is ignored and no row is
        /// created, so deselecting never adds rows.
        /// </summary>
        private void keyDisable(string value)
        {
            string lexem = value.Trim();
            if (_keysDictionary.ContainsKey(lexem))
            {
                _keysDictionary[lexem][COLUMN_SELECTED] = false;
            }
        }

        private void keyDisable(WordInfo info)
        {
            for (int i = 0; i < info.OutputWords.Count; i++)
            {
                keyDisable(info.OutputWords[i]);
            }
        }

        /// <summary>
        /// True only when the word has an indexed row, found ignoring case, whose Selected value
        /// converts to true.
        /// </summary>
        private bool keyIsEnabled(string value)
        {
            return _keysDictionary.ContainsKey(value) && PMConverter.ConvertToBool(_keysDictionary[value][COLUMN_SELECTED]);
        }

        /// <summary>
        /// An info counts as selected when its input word is a selected key, or, for groups of two
        /// or more output words, when any output word is. Example: input "tv" with outputs [tv,
        /// television] is selected if only "television" is stored as selected. With a single output
        /// word, only the input word is checked.
        /// </summary>
        private bool wordInfoIsEnabled(WordInfo info)
        {
            if (keyIsEnabled(info.InputWord))
            {
                return true;
            }

            if (info.OutputWords.Count < 2)
            {
                return false;
            }

            for (int i = 0; i < info.OutputWords.Count; i++)
            {
                if (keyIsEnabled(info.OutputWords[i]))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Keys
        #region Parser options 

        /// <summary>
        /// Copies stored values onto every property marked with UserPropertyAttribute whose name
        /// has a row in the parser table. Properties without a row keep the parser's current value;
        /// TrySetPropertyValueFromString does the text conversion.
        /// </summary>
        private void SetParserProperties(NameParser parser)
        {
            PropertyInfo[] listProperties = ReflectionUtils.ExtractPropertiesByAttribute(parser.GetType(), typeof(UserPropertyAttribute));
            foreach (PropertyInfo pi in listProperties)
            {
                DataRow row = _tableParserProperties.Rows.Find(pi.Name);
                if (row != null)
                {
                    string value = ValueUtils.ValueToString(row[COLUMN_PARSER_PROPERTY_VALUE]);
                    ReflectionUtils.TrySetPropertyValueFromString(parser, pi, value);
                }
            }
        }

        /// <summary>
        /// The same lookup by property name, applied to the splitter of a semantic service.
        /// </summary>
        private void SetParserProperties(GingerSplitter parser)
        {
            PropertyInfo[] listProperties = ReflectionUtils.ExtractPropertiesByAttribute(parser.GetType(), typeof(UserPropertyAttribute));
            foreach (PropertyInfo pi in listProperties)
            {
                DataRow row = _tableParserProperties.Rows.Find(pi.Name);
                if (row != null)
                {
                    string value = ValueUtils.ValueToString(row[COLUMN_PARSER_PROPERTY_VALUE]);
                    ReflectionUtils.TrySetPropertyValueFromString(parser, pi, value);
                }
            }
        }

        #endregion // Parser options

        #endregion Service
        #region Events handlers

        /// <summary>
        /// Raised when a phrase is added
        /// </summary>
        public event EventHandler<PhraseEventArgs> PhraseAdd;

        /// <summary>
        /// Raised when a phrase is removed
        /// </summary>
        public event EventHandler<PhraseEventArgs> PhraseDelete;

        /// <summary>
        /// Raised when a new combinations is added
        /// </summary>
        public event EventHandler<LexemCombinationEventArgs> LexemCombinationAdded;

        /// <summary>
        /// Raised when combination is removed
        /// </summary>
        public event EventHandler<LexemCombinationEventArgs> LexemCombinationRemoved;

        /// <summary>
        /// Row is added
        /// </summary>
        public event EventHandler<DataRowEventArgs> WordInfoRowAdded;

        public event EventHandler<WordInfoEventArgs> WordInfoAdded;

        /// <summary>
        /// Row is modified
        /// </summary>
        public event EventHandler<DataRowEventArgs> WordInfoRowUpdated;

        /// <summary>
        /// Info record with ID is deleted
        /// </summary>
        public event EventHandler<IntegerEventArgs> WordInfoDeleted;

        /// <summary>
        /// We need to check for existence of indo for word
        /// </summary>
        public event EventHandler<StringEventArgs> CheckWordForInfo;

        #endregion Events handlers

        /// <summary>
        /// Clears only the in-memory lookups and resets the prepared flag; the table rows stay.
        /// </summary>
        public void ClearEngine()
        {
            clearDictionaries();
        }

        /// <summary>
        /// Clear dictionaries and release data
        /// </summary>
        public void Dispose()
        {
            // Clears the lookups, then empties and disposes the DataSet when Initialize has
            // created one.
            _keysDictionary.Clear();
            _wordsInfoProducer.Clear();
            _phraseDictionary.Clear();
            if (_dataSet != null)
            { 
                _dataSet.Clear();
                _dataSet.Dispose();
            }
        }

        /// <summary>
        /// Return all synonim strings, if possible
        /// </summary>
        /// <param name="toLowerCase"></param>
        /// <returns></returns>
        public string[] ExportSysnonimStrings(bool toLowerCase = false)
        {
            // Returns an empty array when there is no word-info dictionary; otherwise its synonym
            // strings, lowercased when requested.
            if (_wordsInfoProducer == null)
            {
                return new string[0];
            }

            return _wordsInfoProducer.ExportSynonimStrings(toLowerCase);
        }

        /// <summary>
        /// Fill hashset with synonims
        /// </summary>
        /// <param name="hash"></param>
        public void FillWithSynonims(HashSet<string> hash)
        {
            // Synonyms are gathered into a list first, because adding to the HashSet while
            // enumerating it would throw InvalidOperationException. The expansion goes one level
            // deep: synonyms of the added words are not looked up. The set's own comparer decides
            // which added words count as duplicates.
            List<string> list = new List<string>();
            foreach (string lexem in hash)
            {
                list.AddRange(_wordsInfoProducer.GetSynonims(lexem));
            }

            foreach (string lexem in list)
            {
                hash.Add(lexem);
            }
        }

        /// <summary>
        /// Fill translations of info
        /// </summary>
        /// <param name="info"></param>
        public void FillTranslations(WordInfo info)
        {
            if (_wordsInfoProducer != null)
            {
                _wordsInfoProducer.FillTranslations(info);
            }
        }

        /// <summary>
        /// Builds a semantic service from the tables, not from the in-memory dictionaries, so it
        /// works without PrepareData but needs the tables that Initialize creates. The service is
        /// reset first. The splitter receives the stored parser settings before it tokenizes the
        /// combinations below, so tokenizing uses those settings.
        /// </summary>
        public void UpdateSemanticService(SemanticServiceBase semSrv)
        {
            // Reset service
            semSrv.ResetToDefaults();

            // Set parser properties
            SetParserProperties(semSrv.Splitter);

            // Prepare Joiner
            for (int i = 0; i < TableCombinations.Rows.Count; i++)
            {
                if (TableCombinations.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // Column 0 is the Combination column, the only column in that table. Each
                // combination is tokenized by the configured splitter rather than split on spaces.
                semSrv.Joiner.Add(semSrv.Splitter.Tokenize(TableCombinations.Rows[i][0].ToString()));
            }

            // Prepare Synonims
            for (int i = 0; i < TableSynonims.Rows.Count; i++)
            {
                if (TableSynonims.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // The lexem text is split on the word-info dictionary's delimiter; when Add
                // returns null, nothing more is set for that row.
                string[] values = TableSynonims.Rows[i][COLUMN_SYNONIMS].ToString().Split(new char[] { WordInfoDictiionary.DELIMETER });
                var lexemSet = semSrv.Synonyms.Add(values);
                if (lexemSet != null)
                {
                    // A missing or unreadable status counts as 0, which leaves the set's state as
                    // Add returned it. Example: a row with StatusID 2 gives a Required set.
                    int statusID = ValueUtils.ValueAsInteger(TableSynonims.Rows[i][COLUMN_STATUS_ID], 0);
                    if (statusID == 1)
                    { // Except
                        lexemSet.State = LexemSetState.Excepted;
                    }
                    else if (statusID == 2)
                    { // Requied
                        lexemSet.State = LexemSetState.Required;
                    }
                }
            }

            // Prepare Keys
            for (int i = 0; i < TableKeys.Rows.Count; i++)
            {
                // Only rows whose Selected value converts to true are passed on; false is the
                // fallback for values that cannot be converted.
                if (ValueUtils.ValueAsBool(TableKeys.Rows[i][COLUMN_SELECTED], false))
                {
                    semSrv.Keys.Add(TableKeys.Rows[i][COLUMN_KEY].ToString());
                }
            }
        }

        #region Dictionaries 

        /// <summary>
        /// Check text for the existing of phrases
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
        public string[] JoinPhrases(string[] words)
        {
            return _phraseDictionary.CheckForPhrase(words);
        }

        public WordInfo ProduceWordInfo(string value)
        {
            // The selection is taken from the stored keys without raising SelectionChanged, so
            // producing an info writes nothing. Only then is the engine subscribed, so later
            // selection changes update the keys table.
            WordInfo info = _wordsInfoProducer.ProduceWordInfo(value);
            info.SetSelectedSilence(wordInfoIsEnabled(info));
            info.SelectionChanged += WordInfo_SelectionChanged;
            return info;
        }

        /// <summary>
        /// Returns one info per lexem in the same order, duplicates included, each subscribed as in
        /// the single-word form.
        /// </summary>
        public WordInfo[] ProduceWordInfo(string[] lexems)
        {
            WordInfo[] info = new WordInfo[lexems.Length];
            for (int i = 0; i < lexems.Length; i++)
            {
                info[i] = ProduceWordInfo(lexems[i]);
            }

            return info;
        }

        /// <summary>
        /// Get info from dictionary using id
        /// </summary>
        /// <param name="infoID"></param>
        /// <returns></returns>
        public WordInfo GetWordInfo(int infoID)
        {
            // Looks up the synonyms row by primary key and fills a new WordInfo from it; an
            // unknown ID returns null.
            DataRow row = TableSynonims.Rows.Find(infoID);
            if (row == null)
            {
                return null;
            }

            WordInfo info = new WordInfo();
            WordInfoDictiionary.FillWordInfo(info, row);
            return info;
        }

        /// <summary>
        /// Unlike ProduceWordInfo, the result gets no selection state and is not subscribed to
        /// selection changes.
        /// </summary>
        public WordInfo GetWordInfo(string value)
        {
            return _wordsInfoProducer.ProduceWordInfo(value);
        }

        public WordInfo[] GetWordInfo(string[] values)
        {
            // Duplicates are dropped ignoring case, so [TV, tv, radio] gives two results. The
            // result order follows the HashSet's enumeration, not the input order.
            HashSet<string> hash = new HashSet<string>(values, StringComparer.CurrentCultureIgnoreCase);
            List<WordInfo> list = new List<WordInfo>(hash.Count);
            foreach (string value in hash)
            {
                list.Add(GetWordInfo(value));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Delete info from dictionary using id
        /// </summary>
        /// <param name="infoID"></param>
        public void DeleteWordInfo(int infoID)
        {
            DataRow row = TableSynonims.Rows.Find(infoID);
            if (row == null)
            {
                return;
            }

            // Delete marks the row as deleted, or removes it if it was added and never accepted;
            // the word-info dictionary is then reindexed.
            row.Delete();
            _wordsInfoProducer.Reindex();
        }

        /// <summary>
        /// Fill a collection using lexems
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="lexems"></param>
        public void FillCollection(WordInfoCollectionEx collection, string[] lexems)
        {
            // Infos are made through ProduceWordInfo, so each one is subscribed to selection
            // changes before the collection is reset with them.
            collection.Reset(ProduceWordInfo(lexems));
        }

        #endregion Dictionaries 
        #region Combinations 

        public void LexemsCombinationAdd(string[] lexems)
        {
            // The manager is updated first. A null result means a single-word combination, so
            // nothing is stored.
            LexemJoin join = _lexemCombinationsManager.Add(lexems);
            if (join == null)
            { // Only a one word combination
                return;
            }

            // The join's text form is the table key. If a row already exists, no row is added and
            // no LexemCombinationAdded event is raised.
            string combination = join.ToString();
            if (_tableLexemCombinations.Rows.Find(combination) != null)
            { // This combination is exists
                return;
            }

            DataRow row = _tableLexemCombinations.NewRow();
            row[_lexemCombinationColumn] = combination;
            _tableLexemCombinations.Rows.Add(row);
            LexemCombinationAdded?.Invoke(this, new LexemCombinationEventArgs(join));
        }

        public void LexemCombinationRemove(string combination)
        {
            // Splits on spaces with empty entries removed, so "usb  cable" becomes [usb, cable].
            string[] lexems = combination.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            LexemsCombinationRemove(lexems);
        }

        public void LexemsCombinationRemove(string[] lexems)
        {
            // The manager removal runs for any number of lexems, before the length check. For two
            // or more lexems, the event below is raised even when no table row matched.
            _lexemCombinationsManager.Remove(lexems);
            if (lexems.Length < 2)
            { // Only a one word combination
                return;
            }

            // A LexemJoin is built here only to get the same text form that was used as the table
            // key when the row was added.
            LexemJoin join = new LexemJoin(lexems);
            DataRow row = _tableLexemCombinations.Rows.Find(join.ToString());
            if (row != null)
            {
                row.Delete();
            }

            LexemCombinationRemoved?.Invoke(this, new LexemCombinationEventArgs(join));
        }

        public string[] LexemCombine(string[] lexems, bool leaveOriginal)
        {
            return _lexemCombinationsManager.Combine(lexems, leaveOriginal);
        }

        #endregion Combinations
        #region Synonims 

        public void PostWordInfo(WordInfo info)
        {
            _wordsInfoProducer.PostWordInfo(info);
        }

            #region State

        public void SetRequied(string word)
        {
            _wordsInfoProducer.SetWordRequied(word);
        }

        public bool IsRequied(string word)
        {
            return (_wordsInfoProducer.GetWordState(word) == WordInfoState.requied);
        }

        #endregion State

        /// <summary>
        /// Reads categories from the word-info dictionary's table, uppercases and trims them, drops
        /// empty ones and repeats, then sorts. Example: "food ", "FOOD", "Drinks" and an empty
        /// value give [DRINKS, FOOD].
        /// </summary>
        public string[] GetCategories()
        {
            List<string> list = new List<string>();
            for (int i = 0; i < _wordsInfoProducer.Table.Rows.Count; i++)
            {
                if (_wordsInfoProducer.Table.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }

                string category = _wordsInfoProducer.Table.Rows[i][COLUMN_CATEGORY].ToString();
                if (!string.IsNullOrEmpty(category))
                {
                    category = category.ToUpper().Trim();
                    if (!list.Contains(category))
                    {
                        list.Add(category);
                    }
                }
            }

            list.Sort();
            return list.ToArray();
        }

        #endregion Synonims 

        /// <summary>
        /// Builds a new manager from the table rows, separate from the engine's own, splitting each
        /// row on spaces. Before Initialize the table is null and an empty manager is returned.
        /// </summary>
        public LexemJoinManager CreateCombinationsManager()
        {
            LexemJoinManager cm = new LexemJoinManager();
            if (_tableLexemCombinations == null)
            {
                return cm;
            }

            for (int i = 0; i < _tableLexemCombinations.Rows.Count; i++)
            {
                cm.Add(_tableLexemCombinations.Rows[i][_lexemCombinationColumn].ToString().Split(new char[] { ' ' }, 
                    StringSplitOptions.RemoveEmptyEntries));
            }

            return cm;
        }

        /// <summary>
        /// Sets fixed defaults, then, when restoreProperties is true, overwrites every attributed
        /// property that has a stored row, so stored settings win. Restoring reads the parser
        /// table, which Initialize creates.
        /// </summary>
        public NameParser CreateParser(bool restoreProperties = true)
        {
            NameParser parser = new NameParser();
            parser.Engine = this;
            parser.DelimetersInString = string.Empty;
            parser.IgnoreLocaleForDecimalSeparator = false;
            parser.SeparateLetterBefore = true;
            parser.SeparateLetterOrDigit = true;
            parser.SeparatLetterAfter = true;
            parser.SeparateUpperLetter = true;

            if (restoreProperties)
            { 
                SetParserProperties(parser);
            }

            return parser;
        }

        /// <summary>
        /// Writes every attributed property with a non-null value as text, updating the row for
        /// that name or adding one. A null value leaves any existing row unchanged. CreateParser
        /// reads these rows back.
        /// </summary>
        public void StoreParserProperties(NameParser parser)
        {
            if (parser == null)
            {
                return;
            }

            PropertyInfo[] listProperties = ReflectionUtils.ExtractPropertiesByAttribute(parser.GetType(), typeof(UserPropertyAttribute));
            foreach (PropertyInfo pi in listProperties)
            {
                object value = pi.GetValue(parser);
                if (value != null)
                {
                    DataRow row = _tableParserProperties.Rows.Find(pi.Name);
                    if (row == null)
                    {
                        row = _tableParserProperties.NewRow();
                        row[COLUMN_PARSER_PROPERTY_NAME] = pi.Name;
                        _tableParserProperties.Rows.Add(row);
                    }

                    row[COLUMN_PARSER_PROPERTY_VALUE] = value.ToString();
                }
            }
        }
    }
}
