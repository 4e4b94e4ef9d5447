/*
 * Represents one lexem of a search phrase together with the way it is compared. Its synonyms and
 * key status are resolved from the owning semantic service on every access, so changes to the
 * service's synonym dictionary or key set are seen at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore
{
    public class SemanticItem
    {
        public enum CompareMethod
        {
            startWith, wholeWord, contains
        }

        SemanticServiceBase _srv;

        private static string WHOLE_TEXT = "\"{0}\"";
        private static string BEGIN_TEXT = "\"{0}...\"";
        private static string CONTAINS_TEXT = "\"...{0}...\"";


        /// <summary>
        /// Each compare method maps to its own synonym lookup on the service's dictionary; unknown
        /// values use the whole-word lookup.
        /// </summary>
        private string[] GetSynonyms()
        {
            switch(Method)
            {
                case CompareMethod.startWith:
                    return _srv.Synonyms.TranslateToArrayStartingWith(Lexem);
                case CompareMethod.wholeWord:
                    return _srv.Synonyms.TranslateToArray(Lexem);
                case CompareMethod.contains:
                    return _srv.Synonyms.TranslateToArrayContains(Lexem);
                default:
                    return _srv.Synonyms.TranslateToArray(Lexem);
            }
        }

        /// <summary>
        /// An item is a key if any of its synonyms, not only the lexem itself, is in the service's
        /// key set.
        /// </summary>
        private bool GetIsKey()
        {
            foreach(string syn in GetSynonyms())
            {
                if (_srv.Keys.Contains(syn))
                    return true;
            }
            return false;
        }

        public SemanticItem(SemanticServiceBase srv, string lexem)
        {
            Lexem = lexem;
            _srv = srv;
            Method = CompareMethod.wholeWord;
        }

        public SemanticItem(SemanticServiceBase srv, string lexem, CompareMethod method)
        {
            Lexem = lexem;
            _srv = srv;
            Method = method;
        }

        public string Lexem
        {
            get;
            
        }

        public string[] SynonymLexems
        {
            get
            {
                return GetSynonyms();
            }
        }

        public bool IsKey { get { return GetIsKey(); } }

        /// <summary>
        /// Does nothing when the state already matches. Clearing removes every synonym found in the
        /// key set, so a key entered under another synonym is also removed; setting adds only the
        /// lexem itself.
        /// </summary>
        public void SetKey(bool value)
        {
            bool b = GetIsKey();
            if (b == value)
                return;
            if(b)
            {
                foreach(string syn in GetSynonyms())
                {
                    if (_srv.Keys.Contains(syn))
                        _srv.Keys.Remove(syn);
                }
            }
            else
            {
                _srv.Keys.Add(Lexem);
            }
        }

        public CompareMethod Method
        {
            get;
        }

        /// <summary>
        /// Quotes the lexem and marks the compare method with ellipses; for lexem abc, startWith
        /// gives "abc..." and contains gives "...abc...".
        /// </summary>
        public string GetDisplayText()
        {
            if (Method == CompareMethod.wholeWord)
                return string.Format(WHOLE_TEXT, Lexem);
            if (Method == CompareMethod.startWith)
                return string.Format(BEGIN_TEXT, Lexem);
            if (Method == CompareMethod.contains)
                return string.Format(CONTAINS_TEXT, Lexem);
            return Lexem;
        }


        public SemanticServiceBase Service { get { return _srv; } }
    }
}
