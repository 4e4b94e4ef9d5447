/*
 * Groups lexems into sets of equivalent words: every member of a LexemSet is a key pointing to
 * that same set instance, so looking up any member yields the whole group. Add merges new words
 * into an existing group or starts one, and Remove takes a single word out. The Translate methods
 * expand a lexem, a prefix or a substring into all words of the matching groups, and CheckRequied
 * tests a candidate set against each group's State.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.Semantic
{
    public class LexemSetsDictionary : SortedDictionary<string, LexemSet>
    {
        public LexemSetsDictionary() : base(StringComparer.CurrentCultureIgnoreCase)
        {
        }

        /// <summary>
        /// Points every member at this set, replacing any set the key pointed to before.
        /// </summary>
        private void AddToIndex(LexemSet ls)
        {
            foreach (string s in ls)
            {
                if (ContainsKey(s))
                {
                    this[s] = ls;
                }
                else
                {
                    this.Add(s, ls);
                }
            }
        }

        /// <summary>
        /// Добавляет массив слов в обработку
        /// </summary>
        /// <param name="lexems"></param>
        /// <returns></returns>
        public LexemSet Add(string[] lexems)
        {
            // The first given lexem already indexed decides the group, and all given lexems join
            // that set: with { "pipe", "tube" } stored, Add({ "tube", "duct" }) returns that set
            // holding all three.
            foreach (string lexem in lexems)
            {
                if (this.ContainsKey(lexem))
                {
                    LexemSet rslt = this[lexem];
                    rslt.UnionWith(lexems);
                    AddToIndex(rslt);
                    return rslt;
                }
            }
            LexemSet ls = new LexemSet(lexems);
            AddToIndex(ls);
            return ls;
        }

        /// <summary>
        /// Удаляет указанную переменную из множества
        /// </summary>
        /// <param name="s"></param>
        public void Remove(string s)
        {
            // Removes the word from its group and drops its key; the other members keep pointing
            // to the group.
            if (ContainsKey(s))
            {
                this[s].Remove(s);
                base.Remove(s);
            }
        }

        /// <summary>
        /// Ищет лексему - возвращает множество лексем к которому оно привязано
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public LexemSet Find(string s)
        {
            if (ContainsKey(s))
            {
                return this[s];
            }
            return null;
        }

        /// <summary>
        /// Returns false as soon as a lexem belongs to a group whose State is requied and
        /// comparedSet holds none of that group's words; lexems outside any group are ignored. With
        /// { "steel", "stainless" } required, { "steel" } passes against { "stainless", "pipe" }.
        /// </summary>
        public bool CheckRequied(IEnumerable<string> lexems, LexemSet comparedSet)
        {
            foreach (string s in lexems)
            {
                if (ContainsKey(s))
                {
                    if (this[s].State == LexemSetState.requied)
                    {
                        if (!comparedSet.ContainsAny(this[s]))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public string[] TranslateToArray(string lexem)
        {
            if (ContainsKey(lexem))
            {
                // Members come out in the set's sorted order; an unknown lexem translates to
                // itself.
                return this[lexem].ToArray();
            }
            else
            {
                return new string[] { lexem };
            }
        }

        public string[] TranslateToArrayStartingWith(string lexem)
        {
            LexemSet matchedSet = null;
            foreach (string s in this.Keys)
            {
                if (s.StartsWith(lexem, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (matchedSet == null)
                    {
                        // Matches are unioned into a new LexemSet so stored groups stay unchanged;
                        // no match gives an empty array.
                        matchedSet = new LexemSet(this[s]);
                    }
                    else
                    {
                        matchedSet.UnionWith(this[s]);
                    }
                }
            }
            if (matchedSet == null)
            {
                return new string[0];
            }
            else
            {
                return matchedSet.ToArray();
            }
        }

        public string[] TranslateToArrayContains(string lexem)
        {
            LexemSet matchedSet = null;
            foreach (string s in this.Keys)
            {
                if (s.Contains(lexem, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (matchedSet == null)
                    {
                        matchedSet = new LexemSet(this[s]);
                    }
                    else
                    {
                        matchedSet.UnionWith(this[s]);
                    }
                }
            }
            if (matchedSet == null)
            {
                return new string[0];
            }
            else
            {
                return matchedSet.ToArray();
            }
        }
    }
}
