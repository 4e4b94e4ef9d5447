/*
 * Builds and queries an in-memory inverted index over one text column of a DataTable with a
 * single-column primary key. Parser splits each row's text into words; one map sends each word,
 * ignoring case and kept sorted, to a holder of rows keyed by primary key value, and a second map
 * sends each key value back to that row's words so a row can be removed and re-indexed. Callers
 * set IndexedColumn and Parser, optionally PhrasesDict, then call CreateIndex before using the
 * Select, Except and word-lookup methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GingerCore;
using System.Data;

namespace RaltaTec.ZenlaToCore
{
    public class WordsTableIndexManager
    {

        public event EventHandler<IntegerEventArgs> IndexDataStart;
        public event EventHandler<IntegerEventArgs> IndexDataProgress;
        public event EventHandler IndexDataEnd;
        private DataTable _dataTable;
        /// <summary>
        /// Word or phrase to the rows containing it; keys enumerate in sorted order and differ only
        /// by more than case.
        /// </summary>
        private SortedDictionary<string, LexemDataRowHolder> _dictWordLexemDataRowHolder = null;
        /// <summary>
        /// Primary key value to the words parsed from that row; removeFromIndex uses it to find the
        /// holders that reference the row.
        /// </summary>
        private Dictionary<object, WordsCollection> _dictKeyWordsCollection = null;
        /// <summary>
        /// Every row handed to indexing, returned by GetAllRows; ClearIndexes and removeFromIndex
        /// leave it unchanged.
        /// </summary>
        private List<DataRow> _totalRows = new List<DataRow>();

        public WordsTableIndexManager()
        {
            _dictWordLexemDataRowHolder = new SortedDictionary<string, LexemDataRowHolder>(StringComparer.CurrentCultureIgnoreCase);
            _dictKeyWordsCollection = new Dictionary<object, WordsCollection>();
        }
        /// <summary>
        /// Ascending by TotalRowsCount, so the Select methods start from the smallest row set and
        /// filter as few candidates as possible; a null first holder sorts before a non-null one.
        /// </summary>
        static int compareHoldersBySize(LexemDataRowHolder holder1, LexemDataRowHolder holder2)
        {
            if (holder1 == null)
            {
                if (holder2 == null) return 0;
                return -1;
            }

            if (holder2 == null)
                return 0;

            return holder1.TotalRowsCount().CompareTo(holder2.TotalRowsCount());

        }
        /// <summary>
        /// AND search. Unindexed words are skipped rather than failing the match, e.g.
        /// {"red","apple","xyz"} with "xyz" unindexed returns rows having both "red" and "apple";
        /// the result is empty when no word is indexed.
        /// </summary>
        public List<DataRow> Select(string[] words)
        {
            List<DataRow> res = new List<DataRow>();
            
            List<LexemDataRowHolder> lstfound = new List<LexemDataRowHolder>();
            for (int i = 0; i < words.Length; i++)
            {
                if (_dictWordLexemDataRowHolder.ContainsKey(words[i]))
                {
                    lstfound.Add(_dictWordLexemDataRowHolder[words[i]]);
                }
            }

            if (lstfound.Count == 0) return res;
            if (lstfound.Count == 1)
            {
                DataRow[] forAdd = new DataRow[lstfound[0].RowsDictionary.Count];
                lstfound[0].RowsDictionary.Values.CopyTo(forAdd, 0);
                res.AddRange(forAdd);                
                return res;
            }
            lstfound.Sort(compareHoldersBySize);
            DataRow[] forAdd2 = new DataRow[lstfound[0].RowsDictionary.Count];
            lstfound[0].RowsDictionary.Values.CopyTo(forAdd2, 0);
            res.AddRange(forAdd2);
            // Keeps only candidates whose key is in every other word's holder; walking backwards
            // lets RemoveAt run without skipping entries.
            for (int j = 1; j < lstfound.Count; j++)
            {
                for (int k = res.Count - 1; k >= 0; k--)
                {
                    if (!lstfound[j].RowsDictionary.ContainsKey(res[k][KeyColumn]))
                        res.RemoveAt(k);

                }
            }
            return res;
        }
        /// <summary>
        /// Inner arrays are groups of alternative words and all groups must match; each group
        /// becomes a temporary holder whose SynonimsList holds the holders of its indexed words.
        /// Unlike the flat overload, a group with no indexed word returns an empty list at once.
        /// </summary>
        public List<DataRow> Select(string[][] words)
        {
            List<DataRow> resultList = new List<DataRow>();
            List<LexemDataRowHolder> lstfound = new List<LexemDataRowHolder>();
            for (int i=0;i<words.Length;i++)
            {
                LexemDataRowHolder lhResultHolder = null;
                bool noAnyWord = true;
                for (int j = 0; j < words[i].Length; j++)
                {
                    string currInSearch = words[i][j];

                    if (_dictWordLexemDataRowHolder.ContainsKey(currInSearch))
                    {
                        noAnyWord = false;
                        if (lhResultHolder == null)
                        {
                            lhResultHolder = new LexemDataRowHolder(new Lexem(currInSearch));
                            lhResultHolder.SynonimsList.Add(_dictWordLexemDataRowHolder[currInSearch]);
                        }
                        else
                            lhResultHolder.SynonimsList.Add(_dictWordLexemDataRowHolder[currInSearch]);
                        
                    }
                }
                if (noAnyWord) return resultList;
                if (lhResultHolder != null)
                {
                    lstfound.Add(lhResultHolder);
                }
            }

            if (lstfound.Count == 0) return resultList;
            if (lstfound.Count == 1)
            {
                // GetUniqueRows gets the primary key's column ordinal; detectKeyIndexColumn
                // resolves the key column if it is still unset.
                DataRow[] resRows = lstfound[0].GetUniqueRows(detectKeyIndexColumn());

                resultList.AddRange(resRows);
                return resultList;
            }
            lstfound.Sort(compareHoldersBySize);
            DataRow[] resRows2 = lstfound[0].GetUniqueRows(detectKeyIndexColumn());

            resultList.AddRange(resRows2);
            for (int j = 1; j < lstfound.Count; j++)
            {
                for (int k = resultList.Count - 1; k >= 0; k--)
                {
                    if (!lstfound[j].ContainsKey(resultList[k][KeyColumn]) )
                        resultList.RemoveAt(k);

                }
            }
            return resultList;
        }

        /// <summary>
        /// Each exclusion group runs through Select as one OR group. When rowsList is shorter than
        /// the collected exclusions a new list is returned and rowsList is untouched; otherwise
        /// matching rows are removed from rowsList itself and that same list is returned, so the
        /// caller's list changes.
        /// </summary>
        public List<DataRow> Except(List<DataRow> rowsList, string[][] exceptWords)
        {
            List<DataRow> deleted = new List<DataRow>();
            for (int i = 0; i < exceptWords.Length; i++)
            {                
                deleted.AddRange(Select(new string[][] {exceptWords [i] }));                
            }            
            if(rowsList.Count < deleted.Count)
            {
                List<DataRow> resultWithoutDeleted = new List<DataRow>();
                for(int i=0;i<rowsList.Count;i++)
                {
                    if (!deleted.Contains(rowsList[i]))
                        resultWithoutDeleted.Add(rowsList[i]);
                }
                return resultWithoutDeleted;
            }
            else
            {
                for(int i=0;i<deleted.Count;i++)
                {
                    if (rowsList.Contains(deleted[i]))
                        rowsList.Remove(deleted[i]);
                }
                return rowsList;
            }
        }
        /// <summary>
        /// OR search without duplicates, grouped by the first word that matched each row; the
        /// Contains check costs a scan of the result per row.
        /// </summary>
        public List<DataRow> SelectVariants(string[] words)
        {
            List<DataRow> res = new List<DataRow>();
            for (int i = 0; i < words.Length; i++)
            {
                if (_dictWordLexemDataRowHolder.ContainsKey(words[i]))
                {
                    DataRow[] forAdd = new DataRow[_dictWordLexemDataRowHolder[words[i]].RowsDictionary.Values.Count];
                    _dictWordLexemDataRowHolder[words[i]].RowsDictionary.Values.CopyTo(forAdd, 0);
                    for (int k = 0; k < forAdd.Length; k++)
                    {
                        if (!res.Contains(forAdd[k]) ) res.Add(forAdd[k]);

                    }
                }
            }
            return res;
        }
        /// <summary>
        /// _totalRows is kept, so GetAllRows still returns the last indexed rows.
        /// </summary>
        public void ClearIndexes()
        {
            _dictWordLexemDataRowHolder.Clear();
            _dictKeyWordsCollection.Clear();
            _indexCreated = false;
        }
        /// <summary>
        /// Setting this resolves Table and KeyColumn from the column's table and clears
        /// IndexCreated, but existing entries stay until CreateIndex or ClearIndexes; a null column
        /// also drops the table and key column.
        /// </summary>
        public DataColumn IndexedColumn { get { return _indexWordsColumn; } set { setIndexedColumn(value); } }
        public DataColumn KeyColumn { get { return _keyColumn; } }
        public DataTable Table { get { return _dataTable; } }
        private DataColumn _keyColumn = null;
        private DataColumn _indexWordsColumn = null;        
        private bool _indexCreated = false;
        public bool IndexCreated { get { return _indexCreated; } }

        private NameParser _parser = null;

        public NameParser Parser
        {
            get { return _parser; }
            set { _parser = value; }
        }

        private PhraseDictionary _phraseDictionary = null;

        public PhraseDictionary PhrasesDict
        {
            get { return _phraseDictionary; }
            set { _phraseDictionary = value; }
        }


        /// <summary>
        /// Exactly one primary key column is required, since its values key both maps; zero or
        /// several throw.
        /// </summary>
        private void setTable(DataTable value)
        {

            _dataTable = value;
            if (_dataTable == null)
            {
                _keyColumn = null;
                return;
            }
            if (Table.PrimaryKey.Length == 0)
            {
                throw new Exception("Table has no primary key");
            }
            if (Table.PrimaryKey.Length > 1)
            {
                throw new Exception("Table has more than 1  primary key column");
            }
            _keyColumn = Table.PrimaryKey[0];
        }
        private void setIndexedColumn(DataColumn value)
        {
            _indexCreated = false;
            _indexWordsColumn = value;
            if (_indexWordsColumn == null)
            {
                _dataTable = null;
                _keyColumn = null;
                return;
            }
            setTable(_indexWordsColumn.Table);
        }

        /// <summary>
        /// Resolves the key column from the primary key when unset, with the same single-key rule
        /// as setTable, then returns its ordinal.
        /// </summary>
        private int detectKeyIndexColumn()
        {
            if (_keyColumn == null)
            {
                if (Table.PrimaryKey.Length == 0)
                {
                    throw new Exception("Table has no primary key");
                }
                if (Table.PrimaryKey.Length > 1)
                {
                    throw new Exception("Table has more than 1  primary key column");
                }
                _keyColumn = Table.PrimaryKey[0];
                return Table.Columns.IndexOf(_keyColumn);
            }
            return Table.Columns.IndexOf(_keyColumn);
        }

        public bool ExistID(object keyValue)
        {
            return _dictKeyWordsCollection.ContainsKey(keyValue);
        }
        /// <summary>
        /// A spaced word counts as present when each part is indexed on its own, e.g. "red apple"
        /// is true if both "red" and "apple" are keys, whether or not the phrase itself is a key.
        /// </summary>
        public bool WordExists(string word)
        {
            if (word.Contains(" "))
            {
                string[] seps = word.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < seps.Length; i++)
                {
                    if (!_dictWordLexemDataRowHolder.ContainsKey(seps[i]))
                        return false;
                }
                return true;
            }
            return _dictWordLexemDataRowHolder.ContainsKey(word);
        }
        public bool WordInfoExists(WordInfo wi)
        {
            for (int i = 0; i < wi.OutputWords.Count; i++)
            {
                if (WordExists(wi.OutputWords[i]))
                    return true;
            }
            return false;


        }
        public string[] GetWordsAll()
        {
            string[] res = new string[_dictWordLexemDataRowHolder.Keys.Count];
            _dictWordLexemDataRowHolder.Keys.CopyTo(res, 0);
            return res;
        }
        /// <summary>
        /// Prefix match ignoring case over all keys; results stay in sorted order.
        /// </summary>
        public string[] GetWordsByMask(string mask)
        {
            List<string> res = new List<string>();
            foreach (string key in _dictWordLexemDataRowHolder.Keys)
            {
                if (key.StartsWith(mask, StringComparison.CurrentCultureIgnoreCase))
                    res.Add(key);

            }
            return res.ToArray();
        }
        public DataRow[] GetAllRows()
        {
            return _totalRows.ToArray();
        }
        /// <summary>
        /// Throws KeyNotFoundException for a key never indexed or since removed; ExistID checks
        /// first.
        /// </summary>
        public WordsCollection GetWordsCollectionByID(object id)
        {
            return _dictKeyWordsCollection[id];
        }
        /// <summary>
        /// A word can land in both arrays: required per the engine and combined when it contains a
        /// space. The row must be indexed, otherwise the lookup throws.
        /// </summary>
        public void ExtractRequiedAndCombinedWordsFromDataRow(DataRow row, SemanticEngine engine, out string[] requiedWords, out string[] combinedWords)
        {
            List<string> lstReq = new List<string>();
            List<string> lstComb = new List<string>();
            WordsCollection wcol = GetWordsCollectionByID(row[_keyColumn]);
            for (int i = 0; i < wcol.Count; i++)
            {
                if (engine.IsRequied(wcol[i]))
                    lstReq.Add(wcol[i]);


                if (wcol[i].Contains(" "))
                    lstComb.Add(wcol[i]);


            }
            requiedWords = lstReq.ToArray();
            combinedWords = lstComb.ToArray();

        }
        /// <summary>
        /// phraseDict is used only here, after the rows; per-row phrase extraction in indexRow uses
        /// PhrasesDict instead.
        /// </summary>
        public void CreateIndex(DataRow[] rows, PhraseDictionary phraseDict)
        {
            _dictWordLexemDataRowHolder.Clear();
            _dictKeyWordsCollection.Clear();
            indexedData(rows);
            if (phraseDict != null)
                indexByPhrases(phraseDict.GetAllPhrases());
        }
        /// <summary>
        /// A repeated key value among rows makes Dictionary.Add throw ArgumentException, which is
        /// why CreateIndex clears both maps before calling this.
        /// </summary>
        internal void indexedData(DataRow[] rows)
        {
            int rowsForNotice = 0;
            raiseIndexStart(rows.Length);
            _totalRows.Clear();
            _totalRows.Capacity = rows.Length;
            _totalRows.AddRange(rows);
            for (int rowIndex = 0; rowIndex < _totalRows.Count; rowIndex++)
            {
                DataRow currentRow = rows[rowIndex];
                string[] words = Parser.Split(currentRow[IndexedColumn].ToString(), true);
                _dictKeyWordsCollection.Add(currentRow[_keyColumn], new WordsCollection(words));
                for (int i = 0; i < words.Length; i++)
                {
                    if (_dictWordLexemDataRowHolder.ContainsKey(words[i]))
                    {
                        // A word appearing twice in one row's text adds the row to its holder
                        // once.
                        if (!_dictWordLexemDataRowHolder[words[i]].RowsDictionary.ContainsKey(currentRow[_keyColumn]))
                        {
                            _dictWordLexemDataRowHolder[words[i]].RowsDictionary.Add(currentRow[_keyColumn], currentRow);
                        }

                    }
                    else
                    {
                        LexemDataRowHolder holder = new LexemDataRowHolder(new Lexem(words[i]));
                        holder.RowsDictionary.Add(currentRow[_keyColumn], currentRow);
                        _dictWordLexemDataRowHolder.Add(words[i], holder);
                    }
                }
                // The counter resets every 100 rows, so progress reports row indexes 99, 199 and
                // so on; a 250-row table reports twice before the end event.
                rowsForNotice++;
                if (rowsForNotice == 100)
                {
                    rowsForNotice = 0;
                    raiseIndexProgress(rowIndex);

                }
            }
            raiseIndexEnd();
            _indexCreated = true;
        }
        /// <summary>
        /// Re-indexes the rows containing all words of the combination, unless WordExists already
        /// finds it. All rows are removed before any is indexed again through indexRow, which
        /// re-splits their text with the current Parser and adds PhrasesDict phrases; removal must
        /// come first because indexRow adds the key's word list with Dictionary.Add, which throws
        /// while the old entry exists.
        /// </summary>
        public void AddLexemCombination(LexemJoin lexemComb)
        {
            if (WordExists(lexemComb.ToString())) return;
            List<DataRow> rowsLinkedBySearch = this.Select(lexemComb.ToArray());
            for (int i = 0; i < rowsLinkedBySearch.Count; i++)
            {
                removeFromIndex(rowsLinkedBySearch[i]);
            }
            for (int i = 0; i < rowsLinkedBySearch.Count; i++)
            {
                indexRow(rowsLinkedBySearch[i]);
            }
        }
        /// <summary>
        /// Works on the rows listed under the combination's text as a single key; exits when
        /// WordExists, which checks space-separated parts, finds no match.
        /// </summary>
        public void RemoveLexemCombination(LexemJoin lexemComb)
        {
            if (!WordExists(lexemComb.ToString())) return;
            List<DataRow> rowsLinkedBySearch = this.Select(new string[] { lexemComb.ToString() });
            for (int i = 0; i < rowsLinkedBySearch.Count; i++)
            {
                removeFromIndex(rowsLinkedBySearch[i]);
            }
            for (int i = 0; i < rowsLinkedBySearch.Count; i++)
            {
                indexRow(rowsLinkedBySearch[i]);
            }
        }


        /// <summary>
        /// Adds parsed words, then any phrases PhrasesDict extracts from them, each phrase filed
        /// under its DisplayValue; the row's key must not already be in the word-list map.
        /// </summary>
        internal void indexRow(DataRow indexedRow)
        {
            if (!_totalRows.Contains(indexedRow))
                _totalRows.Add(indexedRow);
            string[] words = Parser.Split(indexedRow[IndexedColumn].ToString(), true);
            _dictKeyWordsCollection.Add(indexedRow[_keyColumn], new WordsCollection(words));
            for (int i = 0; i < words.Length; i++)
            {
                if (_dictWordLexemDataRowHolder.ContainsKey(words[i]))
                {
                    if (!_dictWordLexemDataRowHolder[words[i]].RowsDictionary.ContainsKey(indexedRow[_keyColumn]))
                    {
                        _dictWordLexemDataRowHolder[words[i]].RowsDictionary.Add(indexedRow[_keyColumn], indexedRow);
                    }

                }
                else
                {
                    LexemDataRowHolder holder = new LexemDataRowHolder(new Lexem(words[i]));
                    holder.RowsDictionary.Add(indexedRow[_keyColumn], indexedRow);
                    _dictWordLexemDataRowHolder.Add(words[i], holder);
                }
            }
            if (PhrasesDict != null)
            {
                // Phrase keys are kept out of the row's stored word list, which is the list
                // removeFromIndex walks.
                Phrase[] pharses = PhrasesDict.ExtractPhrases(words);
                for (int i = 0; i < pharses.Length; i++)
                {
                    if (_dictWordLexemDataRowHolder.ContainsKey(pharses[i].DisplayValue))
                    {
                        if (!_dictWordLexemDataRowHolder[pharses[i].DisplayValue].RowsDictionary.ContainsKey(indexedRow[_keyColumn]))
                            _dictWordLexemDataRowHolder[pharses[i].DisplayValue].RowsDictionary.Add(indexedRow[_keyColumn], indexedRow);
                    }
                    else
                    {
                        LexemDataRowHolder holder = new LexemDataRowHolder(new Lexem(pharses[i].DisplayValue));
                        holder.RowsDictionary.Add(indexedRow[_keyColumn], indexedRow);
                        _dictWordLexemDataRowHolder.Add(pharses[i].DisplayValue, holder);
                    }
                }
            }

        }
        /// <summary>
        /// Unknown keys are ignored. Holders left empty stay in the word map, so their words still
        /// count for WordExists and GetWordsAll, and the row stays in _totalRows.
        /// </summary>
        internal void removeFromIndex(DataRow indexedRow)
        {
            object eID = indexedRow[_keyColumn];
            if (ExistID(eID))
            {
                WordsCollection ewc = _dictKeyWordsCollection[eID];
                for (int i = 0; i < ewc.Count; i++)
                {
                    string word = ewc[i];
                    if (_dictWordLexemDataRowHolder.ContainsKey(word))
                    {
                        LexemDataRowHolder holder = _dictWordLexemDataRowHolder[word];
                        if (holder.RowsDictionary.ContainsKey(eID))
                        {
                            holder.RowsDictionary.Remove(eID);
                        }
                    }
                }
                _dictKeyWordsCollection.Remove(eID);

            }
        }

        /// <summary>
        /// Rows come from Select on the phrase's words, which skips unindexed words, so rows match
        /// on whichever of them are indexed; phrases already keyed or matching no rows get no new
        /// entry.
        /// </summary>
        internal void indexByPhrases(Phrase[] phrases)
        {
            for (int i = 0; i < phrases.Length; i++)
            {
                if (_dictWordLexemDataRowHolder.ContainsKey(phrases[i].DisplayValue)) continue;
                List<DataRow> linked = Select(phrases[i].Words.ToArray());
                if (linked.Count == 0) continue;
                LexemDataRowHolder holder = new LexemDataRowHolder(new Lexem(phrases[i].DisplayValue));
                for (int j = 0; j < linked.Count; j++)
                {
                    DataRow d = linked[j];
                    holder.RowsDictionary.Add(d[_keyColumn], d);
                }
                _dictWordLexemDataRowHolder.Add(phrases[i].DisplayValue, holder);
            }
        }

        private void raiseIndexStart(int total)
        {


            if (IndexDataStart != null)
            {
                IndexDataStart(this, new IntegerEventArgs(total));
            }
        }
        private void raiseIndexProgress(int position)
        {
            if (IndexDataProgress != null)
            {
                IndexDataProgress(this, new IntegerEventArgs(position));
            }
        }
        private void raiseIndexEnd()
        {

            if (IndexDataEnd != null)
            {
                IndexDataEnd(this, new EventArgs());
            }
        }
    }
}
