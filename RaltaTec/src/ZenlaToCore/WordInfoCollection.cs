/*
 * A list of WordInfo records with searches over their words: by output word, by input or output
 * word, and for phrases stored whole or as separate words. The phrase search tries the whole text
 * first, then requires each space-separated word to be present somewhere.
 */
#region using

using System;
using System.Collections.Generic;

#endregion using

namespace RaltaTec.ZenlaToCore
{
    /// <summary>
    /// Collection of WordInfo
    /// </summary>
    public class WordInfoCollection : List<WordInfo>
    {
        #region Service

        private int GetIndexOfWordInfo(WordInfo info)
        {
            if (Contains(info))
            {
                return IndexOf(info);
            }

            return -1;
        }

        #endregion Service
        #region Construction

        public WordInfoCollection()
        {
        }

        /// <summary>
        /// Only reserves capacity for the array's length; null or empty input keeps the default
        /// capacity.
        /// </summary>
        public WordInfoCollection(WordInfo[] wordInfos)
        {
            if ((wordInfos != null) && (wordInfos.Length > 0))
            {
                this.Capacity = wordInfos.Length;
            }
        }

        #endregion Construction
        #region Public methods

        /// <summary>
        /// Check for existance of a word in any of info record
        /// </summary>
        /// <param name="lexem"></param>
        /// <returns></returns>
        public bool Exists(string lexem)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].OutputWords.Contains(lexem))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first record, in list order, whose input word matches ignoring case or whose
        /// output words contain the lexem; returns null when none matches.
        /// </summary>
        public WordInfo GetInfo(string lexem)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].InputWord.Equals(lexem, StringComparison.CurrentCultureIgnoreCase))
                {
                    return this[i];
                }

                if (this[i].OutputWords.Contains(lexem))
                {
                    return this[i];
                }
            }

            return null;
        }

        public bool WordPresent(string word)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].OutputWords.Contains(word))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when every word is present, possibly in different records; an empty array
        /// gives true.
        /// </summary>
        public bool WordsPresent(string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (!WordPresent(words[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example: "red car" matches a record that holds "red car" directly; otherwise "red" and
        /// "car" must each be found in some record.
        /// </summary>
        public bool WordCombinedPresent(string word)
        {
            // First check whether a word is a combination
            if (WordPresent(word))
            {
                return true;
            }

            // Then try to split the word
            return WordsPresent(word.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        #endregion Public methods
    }
}
