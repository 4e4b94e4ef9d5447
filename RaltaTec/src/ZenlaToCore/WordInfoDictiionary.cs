/*
 * Keeps a case-insensitive index from every word in a synonym table to the DataRow that lists it,
 * and sends all database work through events that the host handles. SetRequiedData must run first
 * to attach the table. Reindex then splits each live row's SynonimLexems value on the delimiter
 * and maps each word to its row. A word that misses the index is checked with the host through
 * CheckDBWord; if the host has it, NeedToReload is raised and the index is rebuilt. PostWordInfo
 * writes a WordInfo into its own row, merges it into a row that already holds one of its words, or
 * adds a new row, and reindexes the touched row each time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore;

namespace RaltaTec.ZenlaToCore
{
    /// <summary>
    /// Keys are single words and values are the row of the synonym group that lists them, so
    /// several keys usually share one row.
    /// </summary>
    public class WordInfoDictiionary : SortedDictionary<string, DataRow>
    {
        /// <summary>
        /// Row reads and writes in this class go through these static names; the DataColumn fields
        /// found by SetRequiedData are read only by postInfo and the Column properties.
        /// </summary>
        public static string TABLE_NAME = "utSynonims";
        public static string COLUMN_SYNONIM_ID = "SynonimID";
        public static string COLUMN_SYNONIMS = "SynonimLexems";
        public static string COLUMN_STATUS_ID = "StatusID";
        public static string COLUMN_CATEGORY = "SynonimCategory";
        /// <summary>
        /// Joins a group's words in one cell, so "car_auto" indexes both "car" and "auto".
        /// </summary>
        public static char DELIMETER = '_';
        DataColumn _idColumn;
        DataColumn _wordsColumn;
        DataColumn _statusColumn;
        /// <summary>
        /// A CheckDBWord handler reports through args.Result whether the word is stored; a
        /// NeedToReload handler is expected to refresh Table before the index is rebuilt.
        /// </summary>
        public event EventHandler<StringEventArgs> CheckDBWord;
        public event EventHandler NeedToReload;
        public event EventHandler<WordInfoEventArgs> AddInfoDB;
        public event EventHandler<DataRowEventArgs > AddDB;
        public event EventHandler<DataRowEventArgs> UpdateDB;
        public event EventHandler<IntegerEventArgs> DeleteInfoDB;
        DataTable _table;
        private string[] getWords(DataRow row)
        {
            // Empty entries are dropped, so "a__b_" yields only "a" and "b"; a DBNull cell becomes
            // an empty string and yields no words.
            return row[COLUMN_SYNONIMS].ToString().Split(new char[] { DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
        }
        private void addRowToDict(DataRow row)
        {
            var words = getWords(row);
            for (int i = 0; i < words.Length; i++)
            {
                // Replacing rather than calling Add alone avoids the ArgumentException on a
                // duplicate key and lets the row indexed last own a word shared by two groups.
                if (this.ContainsKey(words[i]))
                {
                    this.Remove(words[i]);
                }
                this.Add(words[i], row);
            }
        }
        public void Reindex()
        {
            this.Clear();
            // Before SetRequiedData has run, the index simply stays empty.
            if (this.Table == null) return;
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                // The values of a deleted row can't be read, so such a row is skipped instead of
                // throwing DeletedRowInaccessibleException.
                if (Table.Rows[i].RowState == DataRowState.Deleted) continue;
                addRowToDict(Table.Rows[i]);
            }
        }
        /// <summary>
        /// Only keys that the row currently lists and that still point at it are removed, so a word
        /// taken over by another row stays indexed.
        /// </summary>
        private void removeRowByKeys(DataRow row)
        {
            var words = getWords(row);
            for (int i = 0; i < words.Length; i++)
            {
                if (this.ContainsKey(words[i]))
                {
                    if (this[words[i]].Equals(row))
                        this.Remove(words[i]);
                }
            }
        }
        private void removeRowByItself(DataRow row)
        {
            // The keys are copied first because removing entries while enumerating Keys would
            // throw. Scanning every key finds the row's entries even after its words cell has been
            // overwritten.
            string[] keys = new string[this.Keys.Count];
            this.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                if (this.ContainsKey(keys[i]))
                {
                    if (this[keys[i]].Equals(row))
                        this.Remove(keys[i]);
                }
            }
        }
        private void removeRowByWordInfo(WordInfo info)
        {
            // An ID of 0 marks a group that was never stored, so there is nothing to find or
            // delete.
            if (info.SynonimID == 0) return;
            // Rows.Find needs a primary key on the table; without one it throws
            // MissingPrimaryKeyException.
            DataRow row = this.Table.Rows.Find(info.SynonimID);
            if (row != null)
            {
                // Only the index entries go; the DataRow itself is left in the table for the
                // DeleteInfoDB handler to deal with.
                removeRowByItself(row);
                if (DeleteInfoDB != null)
                {
                    DeleteInfoDB(this, new IntegerEventArgs(info.SynonimID));
                }
            }
        }
        /// <summary>
        /// By the time this runs, pushValuesToRow may already have replaced the words cell, so the
        /// old keys can only be found by the full scan before the current words are added.
        /// </summary>
        private void reindexDataRow(DataRow row)
        {
            removeRowByItself(row);
            addRowToDict(row);
        }
        /// <summary>
        /// For example, "car" missing from the index but reported by CheckDBWord leads to one
        /// reload and a second lookup; if it is still absent, null is returned.
        /// </summary>
        private DataRow getBaseRow(string checkWord)
        {
            if (this.ContainsKey(checkWord)) return this[checkWord];
            if (this.WordInDB(checkWord))
            {
                this.Reload();
                if (this.ContainsKey(checkWord)) return this[checkWord];
                return null;
            }
            return null;
        }
        private void pushValuesToRow(WordInfo info, DataRow row)
        {
            PushWordInfo(info, row);
        }
        public static void PushWordInfo(WordInfo info, DataRow row)
        {
            // The ID column is never written here, so the row keeps whatever ID it already has.
            row[COLUMN_STATUS_ID] = (int)info.State;
            row[COLUMN_SYNONIMS] = info.OutputWords.ToSerializeString(DELIMETER);
            row[COLUMN_CATEGORY] = info.WordCategory;
        }
        private void setValuesFromRow(WordInfo info, DataRow row)
        {
            FillWordInfo(info, row);
        }
        public static void FillWordInfo(WordInfo info, DataRow row)
        {
            info.SynonimID = PMConverter.ConvertToInt(row[COLUMN_SYNONIM_ID]);
            info.OutputWords.ReadFromSerializeString(row[COLUMN_SYNONIMS].ToString(), DELIMETER);
            // Enum.Parse accepts either the stored number such as "1" or a member name; an empty
            // status cell makes it throw ArgumentException.
            info.State = (WordInfoState)Enum.Parse(typeof(WordInfoState), row[COLUMN_STATUS_ID].ToString());
            info.WordCategory = row[COLUMN_CATEGORY].ToString();
        }
        private void joinInfos(WordInfo infoMain, WordInfo infoAdd)
        {
            for (int i = 0; i < infoAdd.OutputWords.Count; i++)
            {
                infoMain.OutputWords.Add(infoAdd.OutputWords[i]);
            }
        }
        private void postInfo(WordInfo info)
        {
            if (info.SynonimID != 0)
            {
                DataRow row = Table.Rows.Find(info.SynonimID);
                // When the ID is set but no row matches it, nothing is written and no event is
                // raised.
                if (row != null)
                {
                    pushValuesToRow(info, row);
                    if (UpdateDB != null) UpdateDB(this, new DataRowEventArgs(row));
                    reindexDataRow(row);
                    return;
                }
            }
            else
            {
                // Example: info holds "a" and "b" and ID 0, and "b" is indexed to row 7 holding
                // "b_c" with state requied. The words of row 7 are appended to info, info takes ID
                // 7 and state requied, and the merged words are written back to row 7.
                for (int i = 0; i < info.OutputWords.Count; i++)
                {
                    DataRow testRow = getBaseRow(info.OutputWords[i]);
                    if (testRow != null)
                    {
                        WordInfo testInfo = new WordInfo();
                        setValuesFromRow(testInfo, testRow);
                        joinInfos(info, testInfo);
                        info.SynonimID = testInfo.SynonimID;
                        // The existing row's state replaces the posted one only while the posted
                        // state is normal; a posted non-normal state is kept.
                        if (testInfo.State != WordInfoState.normal)
                            if (info.State == WordInfoState.normal)
                                info.State = testInfo.State;
                        pushValuesToRow(info, testRow);
                        if (UpdateDB != null) UpdateDB(this, new DataRowEventArgs(testRow));
                        reindexDataRow(testRow);
                        return;
                    }
                }
                {
                    // Reached only when none of the posted words belongs to an indexed or stored
                    // group.
                    DataRow row = addInfoToLocalTable(info);
                    if (AddDB != null) AddDB(this, new DataRowEventArgs(row));
                    // The ID is read after AddDB so that any value the handler wrote into the row
                    // is picked up.
                    info.SynonimID = PMConverter.ConvertToInt(row[this._idColumn]);
                    reindexDataRow(row);
                    // A negative ID is taken to mean the group is not yet in the database, so the
                    // host is asked to add it.
                    if (info.SynonimID < 0)
                        addInfoDB(info);
                }
            }
        }
        private void removeInfo(WordInfo info)
        {
        }
        private DataRow addInfoToLocalTable(WordInfo info)
        {
            DataRow row = Table.NewRow();
            pushValuesToRow(info, row);
            Table.Rows.Add(row);
            return row;
        }
        /// <summary>
        /// After AddInfoDB, a positive SynonimID on info is the only sign that it was stored; the
        /// Result flag of the event args is not read here.
        /// </summary>
        private void addInfoDB(WordInfo info)
        {
            if (this.AddInfoDB != null)
            {
                this.AddInfoDB(this, new WordInfoEventArgs(info));
            }
            if (info.SynonimID > 0)
            {
                Reload();
                DataRow row = Table.Rows.Find(info.SynonimID);
                if (row != null)
                {
                    // Refreshes info from the reloaded row, so values the database filled in are
                    // copied back into it.
                    this.setValuesFromRow(info, row);
                }
            }
        }
        private WordInfo addTranslateAndReturnInfo(string word1, string word2)
        {
            // The group of word1 is tried first; word2's group is used only when word1 has none.
            DataRow testRow = getBaseRow(word1);
            if (testRow == null) testRow = getBaseRow(word2);
            if (testRow == null)
            {
                // A new group holds only word2 with the silence flag set; the result is then built
                // for word1 from whatever the index holds after the host's insert and reload.
                WordInfo info = new WordInfo();
                info.OutputWords.Add(word2);
                info.SetSelectedSilence(true);
                addInfoDB(info);
                return this.ProduceWordInfo(word1);
            }
            else
            {
                WordInfo info = new WordInfo(word1);
                setValuesFromRow(info, testRow);
                // When both words are already in the group, nothing is written and UpdateDB is not
                // raised.
                if ((info.OutputWords.Contains(word1)) && (info.OutputWords.Contains(word2))) return info;
                info.OutputWords.Add(word1);
                info.OutputWords.Add(word2);
                // Only the words cell changes here; state and category stay as the row had them.
                testRow[COLUMN_SYNONIMS] = info.OutputWords.ToSerializeString(DELIMETER);
                if (this.UpdateDB != null) UpdateDB(this, new DataRowEventArgs(testRow));
                reindexDataRow(testRow);
                return info;
            }
        }
        /// <summary>
        /// CurrentCultureIgnoreCase makes "Word" and "word" the same key and orders keys by current
        /// culture.
        /// </summary>
        public WordInfoDictiionary() : base(StringComparer.CurrentCultureIgnoreCase) { }
        public DataTable Table { get { return _table; } }
        public DataColumn ColumnID { get { return _idColumn; } }
        public DataColumn ColumnWords { get { return _wordsColumn; } }
        public DataColumn ColumnStatus { get { return _statusColumn; } }
        /// <summary>
        /// Each name is checked with IndexOf, and a plain Exception is thrown for a missing table
        /// or column.
        /// </summary>
        public void SetRequiedData(DataTable storageTable,
                               string columnIDName, 
                               string columnWordsName, 
                               string columnStatusName)
        {
            this._table = storageTable;
            if (_table == null) throw new Exception("Data table requied!");
            int columnIndex = storageTable.Columns.IndexOf(columnIDName);
            if (columnIndex < 0) throw new Exception("Requied column missing");
            this._idColumn = storageTable.Columns[columnIndex];
            columnIndex = storageTable.Columns.IndexOf(columnWordsName);
            if (columnIndex < 0) throw new Exception("Requied column missing");
            this._wordsColumn = storageTable.Columns[columnIndex];
            columnIndex = storageTable.Columns.IndexOf(columnStatusName);
            if (columnIndex < 0) throw new Exception("Requied column missing");
            this._statusColumn = storageTable.Columns[columnIndex];

        }
        public void Indexate()
        {
            this.Reindex();
        }
        /// <summary>
        /// Without a NeedToReload handler neither the reload nor the reindex happens.
        /// </summary>
        public void Reload()
        {
            if (NeedToReload != null)
            {
                this.NeedToReload(this, new EventArgs());
                this.Indexate();
            }
        }
        /// <summary>
        /// Returns false when no handler is attached or when the handler leaves Result unset.
        /// </summary>
        public bool WordInDB(string word)
        {
            bool result = false;
            if (this.CheckDBWord != null)
            {
                StringEventArgs args = new StringEventArgs(word);
                args.Result = false;
                this.CheckDBWord(this, args);
                result = args.Result;
            }
            return result;
        }
        /// <summary>
        /// A word that isn't indexed gets a bare WordInfo with its ID left at the default and no
        /// group values copied.
        /// </summary>
        public WordInfo ProduceWordInfo(string word)
        {
            if (ContainsKey(word))
            {
                DataRow row = this[word];
                WordInfo info = new WordInfo(word);
                setValuesFromRow(info, row);
                return info;
            }                
            else return new WordInfo(word);
        }
        public void FillTranslations(WordInfo info)
        {
            // Имеет не заполненные значения АЙДИ(есть инпутворд)
            if (ContainsKey(info.InputWord))
            {
                // Only the ID and output words are filled; state and category on info are left
                // unchanged.
                DataRow row = this[info.InputWord];
                info.SynonimID = PMConverter.ConvertToInt(row[COLUMN_SYNONIM_ID]);
                info.OutputWords.ReadFromSerializeString(row[COLUMN_SYNONIMS].ToString(), DELIMETER);
            }
        }
        public void PostWordInfo(WordInfo info)
        {
            postInfo(info);
        }
        /// <summary>
        /// If the word is indexed, its group's row is updated; if not, the word is merged into a
        /// matching group or added as a new one.
        /// </summary>
        public void SetWordRequied(string word)
        {
            WordInfo info = ProduceWordInfo(word);
            info.State = WordInfoState.requied;
            PostWordInfo(info);

        }
        /// <summary>
        /// Returns true when a checked word that none of existWordInfos covers is indexed with
        /// state requied.
        /// </summary>
        public bool ContainsOtherRequied(WordsCollection checkedWords, List<WordInfo> existWordInfos)
        {
            for (int i = 0; i < checkedWords.Count; i++)
            {
                // Set to true when the word is already covered by one of the given infos, so it is
                // skipped.
                bool notExist = false;
                for (int k = 0; k < existWordInfos.Count; k++)
                {
                    if (existWordInfos[k].OutputWords.Contains(checkedWords[i]))
                    {
                        notExist = true;
                        break;
                    }
                }
                if (!notExist)
                {
                    if (this.ContainsKey(checkedWords[i]))
                    {
                        // The cast unboxes the cell, so the status column must hold Int32 values
                        // or an InvalidCastException is thrown.
                        if ((int)this[checkedWords[i]][WordInfoDictiionary.COLUMN_STATUS_ID] == (int)WordInfoState.requied)
                            return true;
                    }
                }
            }
            return false;
        }
        public WordInfoState GetWordState(string word)
        {
            // A word that isn't indexed counts as normal.
            if (this.ContainsKey(word))
                return (WordInfoState)Enum.Parse(typeof(WordInfoState), this[word][WordInfoDictiionary.COLUMN_STATUS_ID].ToString());
            return WordInfoState.normal;
        }

        /// <summary>
        /// Reads the table rather than the index, so each live row with a non-null words cell gives
        /// exactly one serialized string, such as "car_auto". Lowercasing uses the current culture,
        /// and a table that was never attached makes this throw.
        /// </summary>
        public string[] ExportSynonimStrings(bool toLowerCase = false)
        {
            List<string> list = new List<string>(Table.Rows.Count);
            foreach (DataRow row in Table.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                if (!ValueUtils.IsNullOrDBNull(row[COLUMN_SYNONIMS]))
                {
                    string item;
                    if (!toLowerCase)
                        item = row[COLUMN_SYNONIMS].ToString();
                    else
                        item = row[COLUMN_SYNONIMS].ToString().ToLower();
                    list.Add(item);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// The returned array includes the lexem itself, spelled as stored in the row, which may
        /// differ in case from the argument.
        /// </summary>
        public string[] GetSynonims(string lexem)
        {
            if (ContainsKey(lexem))
            {
                return getWords(this[lexem]);
            }
            return new string[0];
        }

    }
    /// <summary>
    /// Carries the WordInfo that an AddInfoDB handler is expected to store and give a SynonimID.
    /// </summary>
    public class WordInfoEventArgs : EventArgs
    {
        WordInfo _info;
        public WordInfoEventArgs(WordInfo info)
        {
            this._info = info;
        }
        public WordInfo Info { get { return _info; } }
        /// <summary>
        /// Settable by a handler, but addInfoDB checks the SynonimID of Info instead of this flag.
        /// </summary>
        public bool  Result {  get; set; }
    }
}
