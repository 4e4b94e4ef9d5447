/*
 * Collects the DataRows found for one Lexem, keyed by object, together with holders for that
 * lexem's synonyms, and answers questions across all of them. Counting and key lookup look first
 * at this holder's own dictionary and then at each direct synonym in list order. GetUniqueRows
 * merges the rows and keeps one row per value of a chosen column. Synonyms of synonyms are not
 * visited.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RaltaTec.ZenlaToCore
{
    public class LexemDataRowHolder
    {
        #region Fields
        Lexem _lexem;
        List<LexemDataRowHolder> _synonimsList;
        Dictionary<Object, DataRow> _dict;
        #endregion Fields

        #region Constructors
        public LexemDataRowHolder(Lexem lex)
        {
            _lexem = lex;
            _synonimsList = new List<LexemDataRowHolder>();
            _dict = new Dictionary<object, DataRow>();
        }
        #endregion Constructors

        #region Properties
        public Dictionary<Object, DataRow> RowsDictionary
        {
            get { return _dict; }
        }

        public Lexem Lexem
        {
            get { return _lexem; }
        }

        public List<LexemDataRowHolder> SynonimsList
        {
            get { return _synonimsList; }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Sums the rows of each dictionary. For example, 2 own rows plus synonyms holding 3 and 0
        /// give 5; a row held by two dictionaries counts twice.
        /// </summary>
        public int TotalRowsCount()
        {
            int k = _dict.Values.Count;
            for (int i = 0; i < this.SynonimsList.Count; i++)
            {
                k += SynonimsList[i].RowsDictionary.Values.Count;
            }
            return k;
        }

        /// <summary>
        /// With no synonyms the own rows are returned without any key-column filtering. Otherwise
        /// rows are gathered, own rows first, and the first row seen for each key value wins. So
        /// key values 7 and 8 here plus 8 and 9 in a synonym give three rows, with the 8 taken from
        /// this holder.
        /// </summary>
        public DataRow[] GetUniqueRows(int keyColumnIndex)
        {
            List<DataRow> rows = new List<DataRow>();
            rows.AddRange(this.RowsDictionary.Values);

            //if no synonims - return main
            if (SynonimsList.Count == 0) { return rows.ToArray(); }
            //else get from main and synonims
            for (int i = 0; i < SynonimsList.Count; i++)
            {
                rows.AddRange(SynonimsList[i].RowsDictionary.Values);
            }
            //keep only the first row for each key column value
            Dictionary<Object, DataRow> unique = new Dictionary<object, DataRow>();
            for (int i = 0; i < rows.Count; i++)
            {
                if (!unique.ContainsKey(rows[i][keyColumnIndex])) { unique.Add(rows[i][keyColumnIndex], rows[i]); }
            }
            DataRow[] result = new DataRow[unique.Count];
            unique.Values.CopyTo(result, 0);
            unique.Clear();
            return result;
        }

        /// <summary>
        /// Returns true as soon as any dictionary has the key, checking this holder's own
        /// dictionary before the synonyms.
        /// </summary>
        public bool ContainsKey(Object key)
        {
            if (RowsDictionary.ContainsKey(key)) { return true; }
            for (int i = 0; i < SynonimsList.Count; i++)
            {
                if (SynonimsList[i].RowsDictionary.ContainsKey(key)) { return true; }
            }
            return false;
        }
        #endregion
    }
}
