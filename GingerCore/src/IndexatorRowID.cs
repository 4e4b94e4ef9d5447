/*
 * Maps lexems taken from text columns to integer row IDs, on top of the generic lexem index it
 * extends. Rows come from a command's data reader, a whole DataTable or a selection of DataRows.
 * In each case every configured field of a row is split by the semantic service, and its lexems
 * are added under the row's ID, while MaxRowID tracks the largest ID seen. Queries go the other
 * way: each group of synonym lexems yields the IDs SelectAny finds for it, and the groups are
 * intersected.
 */
using GingerCore.Semantic;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore
{
    public abstract class IndexatorRowID: LexemIndexator<int>
    {
        /// <summary>
        /// Implemented by subclasses to choose the data source and load mode.
        /// </summary>
        public abstract void Load(SemanticServiceBase sematicService);

        [Config.Configurable]
        [PropertyDisplayName("Поля индексации")]
        [PropertyDescription("Названия полей для индексирования через ';' если несколько")]
        public string IndexFieldNames { get; set; }

        /// <summary>
        /// Set true by the reader, table and row-array loads, except for an empty row array;
        /// LoadPart leaves it unchanged.
        /// </summary>
        public bool IndexCreated
        {
            get;
            private set;
        }

        /// <summary>
        /// Incremental load: the command runs with a context holding the key field name and the
        /// current MaxRowID, and the index is neither cleared nor reset, so the rows it returns are
        /// added to what is already there. It returns true whether or not the command produced a
        /// reader.
        /// </summary>
        protected bool LoadPart(SemanticServiceBase semanticService, int readerCommandID,  string fieldId, string[] fieldNames)
        {
            GingerAppManager am = semanticService.AppManager;
            IDataReader reader;
            if (am.ExecuteReader( out reader, readerCommandID, new GingerContext(fieldId, MaxRowID)))
            using (reader)
            {
                // GetOrdinal throws if the reader has no column with that name, so the key and
                // every index field must be in the command's result.
                int idOrd = reader.GetOrdinal(fieldId);
                int[] fieldOrds = new int[fieldNames.Length];
                for (int i = 0; i < fieldNames.Length; ++i)
                    fieldOrds[i] = reader.GetOrdinal(fieldNames[i]);
                while (reader.Read())
                {
                    int rowID = reader.GetInt32(idOrd);
                    foreach (int fieldOrd in fieldOrds)
                    {
                        // A NULL value becomes an empty string, which SemanticServiceBase.Split
                        // turns into no lexems.
                        string[] lexems = semanticService.Split(reader.IsDBNull(fieldOrd) ? string.Empty : reader.GetString(fieldOrd), true);
                        Add(lexems, rowID);
                    }
                    // Keeping the largest ID lets the next incremental load ask only for newer
                    // rows; IDs may arrive in any order.
                    if (rowID > MaxRowID)
                        MaxRowID = rowID;
                }
            }
            return true;
        }

        public bool Load(SemanticServiceBase semanticService, int readerCommandID, string fieldId, string[] fieldNames)
        {
            // A full load resets the high-water mark and empties the index before reading, so a
            // command that yields no reader leaves an empty index that is still marked created.
            MaxRowID = 0;
            GingerAppManager am = semanticService.AppManager;
            Clear();
            IDataReader reader;
            if (am.ExecuteReader( out reader, readerCommandID, new GingerContext()))
            using (reader)
            {
                int idOrd = reader.GetOrdinal(fieldId);
                int[] fieldOrds = new int[fieldNames.Length];
                for (int i = 0; i < fieldNames.Length; ++i)
                    fieldOrds[i] = reader.GetOrdinal(fieldNames[i]);
                while (reader.Read())
                {
                    int rowID = reader.GetInt32(idOrd);
                    foreach (int fieldOrd in fieldOrds)
                    {
                        string[] lexems = semanticService.Split(reader.IsDBNull(fieldOrd) ? string.Empty : reader.GetString(fieldOrd), true);
                        Add(lexems, rowID);
                    }
                    if (rowID > MaxRowID)
                        MaxRowID = rowID;
                }
            }
            IndexCreated = true;
            return true;
        }

        /// <summary>
        /// Indexes an in-memory table without clearing the index or resetting MaxRowID. Rows are
        /// skipped when ValueAsInteger returns a negative ID for them, including its -1 default.
        /// </summary>
        public bool Load(SemanticServiceBase semanticService, DataTable table, string fieldId, string[] fieldNames)
        {
            // IndexOf returns -1 for a missing column, and indexing a row with -1 throws, so all
            // named columns must exist.
            int idOrd = table.Columns.IndexOf(fieldId);
            int[] fieldOrds = new int[fieldNames.Length];
            for (int i = 0; i < fieldNames.Length; ++i)
                fieldOrds[i] = table.Columns.IndexOf(fieldNames[i]);
            for (int row = 0; row < table.Rows.Count; ++row)
            {
                int rowID = ValueUtils.ValueAsInteger(table.Rows[row][idOrd], -1);
                if (rowID < 0)
                    continue;
                foreach (int fieldOrd in fieldOrds)
                {
                    string[] lexems = semanticService.Split(ValueUtils.ValueToString(table.Rows[row][fieldOrd]), true);
                    Add(lexems, rowID);
                }
                if (rowID > MaxRowID)
                    MaxRowID = rowID;
            }
            IndexCreated = true;
            return true;
        }

        public bool Load(SemanticServiceBase semanticService, DataRow[] rows, string fieldId, string[] fieldNames)
        {
            // An empty array is a no-op and leaves IndexCreated as it was; otherwise column
            // positions come from the first row's table, so all rows are expected to share that
            // table.
            if (rows.Length == 0)
                return true;
            int idOrd = rows[0].Table.Columns.IndexOf(fieldId);
            int[] fieldOrds = new int[fieldNames.Length];
            for (int i = 0; i < fieldNames.Length; ++i)
                fieldOrds[i] = rows[0].Table.Columns.IndexOf(fieldNames[i]);
            for (int row = 0; row < rows.Length; ++row)
            {
                int rowID = ValueUtils.ValueAsInteger(rows[row][idOrd], -1);
                if (rowID < 0)
                    continue;
                foreach (int fieldOrd in fieldOrds)
                {
                    string[] lexems = semanticService.Split(ValueUtils.ValueToString(rows[row][fieldOrd]), true);
                    Add(lexems, rowID);
                }
                if (rowID > MaxRowID)
                    MaxRowID = rowID;
            }
            IndexCreated = true;
            return true;
        }

        public int MaxRowID
        {
            get;
            private set;
        }

        public int[] SelectRowsID(SemanticItemsCollection collection)
        {
            return SelectRowsID(collection.GetLexemsForSelection());
        }

        /// <summary>
        /// Each inner array is one group of alternatives. For groups [a, b] and [c], with SelectAny
        /// giving {1, 2, 5} and {2, 7}, the result is {2}. A group with no match, or an emptied
        /// intersection, returns an empty array at once; an empty outer array also returns empty,
        /// never all rows.
        /// </summary>
        public int[] SelectRowsID(string[][] selectionArray)
        {
            HashSet<int> idList = null;
            for(int i = 0; i < selectionArray.Length; ++i)
            {
                int[] ids = SelectAny(selectionArray[i]);
                if (ids.Length == 0)
                    return new int[0];
                if (idList == null)
                    idList = new HashSet<int>(ids);
                else
                    idList.IntersectWith(ids);

                if (idList.Count == 0)
                    return new int[0];
            }
            return idList == null ? new int[0] : idList.ToArray();
        }

        /// <summary>
        /// Each lexem becomes one group of its whole-word synonyms, so every lexem must match.
        /// </summary>
        public int[] SelectRowsID(string[] lexems, SemanticServiceBase semSrv)
        {
            return SelectRowsID(semSrv.GetSelectionArray(lexems));
        }

        /// <summary>
        /// True when any synonym of the item, chosen by the item's compare method, is present in
        /// the index.
        /// </summary>
        public bool Exists(SemanticItem item)
        {
            foreach (string w in item.SynonymLexems)
            {
                if (Exists(w))
                    return true;
            }
            return false;
        }
    }
}
