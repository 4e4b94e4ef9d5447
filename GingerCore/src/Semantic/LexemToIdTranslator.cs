/*
 * Maps lexems, compared case-insensitively in the current culture, to integer ids and turns groups
 * of lexems into SQL condition text. Load fills the map from a data reader. TranslateToSQL turns
 * one group into an OR chain of field=id tests, and TranslateToSQLArray does this per group.
 * GetSQL and GetSQLWhere wrap each group in a caller-given format, join the groups with AND and
 * append them to a query. Lexems without an id never reach the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace GingerCore.Semantic
{
    public class LexemToIdTranslator : Dictionary<string, int>
    {
        public LexemToIdTranslator()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
        }

        public bool TryGetId(string lexem, out int id)
        {
            if (ContainsKey(lexem))
            {
                id = this[lexem];
                return true;
            }
            else
            {
                // A missing lexem reports id 0 with false, so callers must check the return value
                // rather than the id.
                id = 0;
                return false;
            }
        }

        public void Load(IDataReader reader, string lexField, string idField)
        {
            // Existing entries are cleared first; if the reader returns the same lexem twice, the
            // later id wins.
            this.Clear();
            int lexOrdinal = reader.GetOrdinal(lexField);
            int idOrdinal = reader.GetOrdinal(idField);
            while (reader.Read())
            {
                this[reader.GetString(lexOrdinal)] = reader.GetInt32(idOrdinal);
            }
        }

        public string TranslateToSQL(string[] lexems, string fielName)
        {
            if (lexems.Length == 0) { return string.Empty; }
            StringBuilder sb = new StringBuilder();
            bool sleparator = false;
            foreach (string s in lexems)
            {
                if (string.IsNullOrWhiteSpace(s)) { continue; }
                // Only known, non-blank lexems contribute: with red=3 and car=7, { "red", "boat",
                // "car" } and field "Id" give "Id=3 OR Id=7"; a group with no known lexem gives an
                // empty string.
                if (this.ContainsKey(s))
                {
                    if (sleparator)
                    {
                        sb.Append(" OR ");
                    }
                    sb.Append(fielName);
                    sb.Append("=");
                    sb.Append(this[s]);
                    sleparator = true;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Преобразует массив массивов лексем в массив массивов sql-where
        /// </summary>
        /// <param name="lexems"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string[] TranslateToSQLArray(string[][] lexems, string fieldName)
        {
            List<string> ls = new List<string>(lexems.Length);
            foreach (string[] s in lexems)
            {
                string cl = this.TranslateToSQL(s, fieldName);
                // Groups that produce no condition are dropped, so the result may be shorter than
                // the input.
                if (!string.IsNullOrWhiteSpace(cl))
                {
                    ls.Add(cl);
                }
            }
            return ls.ToArray();
        }

        public string[] GetLexemsStartWith(string lex)
        {
            List<string> lexs = new List<string>(this.Count);
            foreach (string s in this.Keys)
            {
                if (s.StartsWith(lex, StringComparison.CurrentCultureIgnoreCase))
                {
                    lexs.Add(s);
                }
            }
            // Matching keys are sorted with the default string comparer before returning.
            lexs.Sort();
            return lexs.ToArray();
        }

        public string[] GetLexemsContains(string lex)
        {
            List<string> lexs = new List<string>(this.Count);
            foreach (string s in this.Keys)
            {
                if (s.Contains(lex, StringComparison.CurrentCultureIgnoreCase))
                {
                    lexs.Add(s);
                }
            }
            lexs.Sort();
            return lexs.ToArray();
        }

        /// <summary>
        /// With red=3, crimson=4, car=7, boat=9, field "Id", select format "({0})", except format
        /// "NOT ({0})" and andRequied true, select groups { red, crimson } and { car } plus except
        /// group { boat } append " AND (Id=3 OR Id=4) AND (Id=7) AND NOT (Id=9)" to selectPart.
        /// </summary>
        public string GetSQL(string selectPart, string clauseField, string clauseSelectFormat, string clauseExceptFormat, string[][] selectLexems, string[][] exceptLexems, bool andRequied, string clauseOrderBy = null)
        {
            StringBuilder sb = new StringBuilder(selectPart);
            string[] sqlSelect = TranslateToSQLArray(selectLexems, clauseField);
            string rslSelect = string.Empty;
            if (sqlSelect.Length > 0)
            {
                StringBuilder sb1 = new StringBuilder();
                foreach (string s in sqlSelect)
                {
                    if (sb1.Length > 0)
                    {
                        sb1.Append(" AND ");
                    }
                    sb1.Append(string.Format(clauseSelectFormat, s));
                }
                rslSelect = sb1.ToString();
            }
            if (!string.IsNullOrWhiteSpace(rslSelect))
            {
                // andRequied tells whether an " AND " must precede the first appended clause; when
                // false the clause follows selectPart with no space added.
                if (andRequied)
                {
                    sb.Append(" AND ");
                }
                sb.Append(rslSelect);
                // Once select conditions are written, the except conditions must be joined to them
                // with AND.
                andRequied = true;
            }

            string[] exExcept = TranslateToSQLArray(exceptLexems, clauseField);
            string rslEx = string.Empty;
            if (exExcept.Length > 0)
            {
                StringBuilder sb1 = new StringBuilder();
                foreach (string s in exExcept)
                {
                    if (sb1.Length > 0)
                    {
                        sb1.Append(" AND ");
                    }
                    sb1.Append(string.Format(clauseExceptFormat, s));
                }
                rslEx = sb1.ToString();
            }
            if (!string.IsNullOrWhiteSpace(rslEx))
            {
                if (andRequied)
                {
                    sb.Append(" AND ");
                }
                sb.Append(rslEx);
                andRequied = true;
            }
            // The ordering text is added after a space even when no condition was written.
            if (!string.IsNullOrWhiteSpace(clauseOrderBy))
            {
                sb.Append(" ");
                sb.Append(clauseOrderBy);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same condition text as GetSQL but with no query prefix and no ordering; when
        /// andRequied is true and any condition exists, the result starts with " AND ".
        /// </summary>
        public string GetSQLWhere(string clauseField, string clauseSelectFormat, string clauseExceptFormat, string[][] selectLexems, string[][] exceptLexems, bool andRequied)
        {
            StringBuilder sb = new StringBuilder();
            string[] sqlSelect = this.TranslateToSQLArray(selectLexems, clauseField);
            string rslSelect = string.Empty;
            if (sqlSelect.Length > 0)
            {
                StringBuilder sb1 = new StringBuilder();
                foreach (string s in sqlSelect)
                {
                    if (sb1.Length > 0)
                    {
                        sb1.Append(" AND ");
                    }
                    sb1.Append(string.Format(clauseSelectFormat, s));
                }
                rslSelect = sb1.ToString();
            }
            if (!string.IsNullOrWhiteSpace(rslSelect))
            {
                if (andRequied)
                {
                    sb.Append(" AND ");
                }
                sb.Append(rslSelect);
                andRequied = true;
            }

            string[] exExcept = TranslateToSQLArray(exceptLexems, clauseField);
            string rslEx = string.Empty;
            if (exExcept.Length > 0)
            {
                StringBuilder sb1 = new StringBuilder();
                foreach (string s in exExcept)
                {
                    if (sb1.Length > 0)
                    {
                        sb1.Append(" AND ");
                    }
                    sb1.Append(string.Format(clauseExceptFormat, s));
                }
                rslEx = sb1.ToString();
            }
            if (!string.IsNullOrWhiteSpace(rslEx))
            {
                if (andRequied)
                {
                    sb.Append(" AND ");
                }
                sb.Append(rslEx);
                andRequied = true;
            }
            return sb.ToString();
        }
    }
}
