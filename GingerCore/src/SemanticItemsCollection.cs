/*
 * Turns a piece of text into a list of semantic items using the service's splitter and joiner, and
 * turns the key items back into synonym groups for row selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore
{
    public class SemanticItemsCollection: List<SemanticItem>
    {
        SemanticServiceBase _srv;

        string _sourceText;

        public event EventHandler CollectionChanged;


        public SemanticItemsCollection(SemanticServiceBase srv)
        {
            _srv = srv;
        }

        /// <summary>
        /// Builds the items without raising CollectionChanged; only Reset raises it.
        /// </summary>
        public SemanticItemsCollection(SemanticServiceBase srv, string source, bool leaveSingleLexems = false)
        {
            _srv = srv;
            _sourceText = source;
            string[] lexems = _srv.Splitter.Split(source, _srv.Joiner, leaveSingleLexems);
            for(int i = 0; i < lexems.Length; ++i)
            {
                Add(new SemanticItem(srv, lexems[i]));
            }
        }

        public void Reset(string source, bool leaveSingleLexems = false)
        {
            _sourceText = source;
            Clear();
            string[] lexems = _srv.Splitter.Split(source, _srv.Joiner, leaveSingleLexems);
            for (int i = 0; i < lexems.Length; ++i)
            {
                Add(new SemanticItem(_srv, lexems[i]));
            }
            CollectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Items that aren't keys are left out, so a phrase with no key items gives an empty array,
        /// which IndexatorRowID.SelectRowsID answers with no rows.
        /// </summary>
        public string[][] GetLexemsForSelection()
        {
            List<string[]> lst = new List<string[]>(Count);
            for(int i = 0; i < Count; ++i)
            {
                if (this[i].IsKey)
                    lst.Add(this[i].SynonymLexems);
            }
            return lst.ToArray();
        }
    }
}
