using System;
using System.Collections;
using System.Collections.Generic;

using GingerCore.ZenlaTo;

namespace RaltaTec.ZenlaToCore
{
    public class LexemJoinManager : ILexemJoiner
    {
        #region Fields
        Dictionary<string, List<LexemJoin>> _dict = new Dictionary<string, List<LexemJoin>>(StringComparer.CurrentCultureIgnoreCase);
        #endregion Fields

        #region Constructors
        public LexemJoinManager()
        {
        }
        #endregion Constructors

        #region Private methods
        bool addCombination(LexemJoin lexComb)
        {
            if (_dict.ContainsKey(lexComb.FirstLexem))
            {
                List<LexemJoin> list = _dict[lexComb.FirstLexem];

                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Equals(lexComb)) { return false; }
                }

                list.Add(lexComb);
                list.Sort(new Comparison<LexemJoin>(compareLexemCombinationsByLengthDesc));
            }
            else
            {
                List<LexemJoin> list = new List<LexemJoin>();
                list.Add(lexComb);
                _dict.Add(lexComb.FirstLexem, list);
            }
            return true;
        }

        void removeCombination(LexemJoin lexComb)
        {
            if (!_dict.ContainsKey(lexComb.FirstLexem)) { return; }

            List<LexemJoin> list = _dict[lexComb.FirstLexem];
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Equals(lexComb)) { list.RemoveAt(i); }
            }
            if (list.Count == 0) { _dict.Remove(lexComb.FirstLexem); }
        }

        bool combinationPresent(String[] originalLexems, int startPosition, LexemJoin lexComb)
        {
            if ((originalLexems.Length - startPosition) < lexComb.Count) { return false; }
            for (int i = 0; i < lexComb.Count; i++)
            {
                if (!originalLexems[startPosition + i].Equals(lexComb[i], StringComparison.CurrentCultureIgnoreCase)) { return false; }
            }
            return true;
        }

        String[] checkForCombinations(string[] originalLexems, bool leaveOriginal)
        {
            List<String> resLexems = new List<string>();
            for (int i = 0; i < originalLexems.Length; i++)
            {
                if (_dict.ContainsKey(originalLexems[i]))
                {
                    List<LexemJoin> list = _dict[originalLexems[i]];
                    bool combinationFound = false;

                    for (int j = 0; j < list.Count; j++)
                    {
                        if (combinationPresent(originalLexems, i, list[j]))
                        {
                            LexemJoin lc = list[j];
                            resLexems.Add(lc.ToString());
                            i += lc.Count - 1;
                            combinationFound = true;
                            //if not leave original - no matter what else in 
                            //hash as less length combinations
                            //else - all get as lexems
                            if (!leaveOriginal) { break; }
                            else
                            {
                                for (int k = 0; k < lc.Count; k++)
                                {
                                    resLexems.Add(lc[k]);
                                }
                                break;
                            }
                        }
                    }
                    //not present
                    if (!combinationFound)
                    {
                        //anyway add
                        resLexems.Add(originalLexems[i]);
                    }
                }
                else { resLexems.Add(originalLexems[i]); }
            }
            return resLexems.ToArray();
        }
        static int compareLexemCombinationsByLengthDesc(LexemJoin x1, LexemJoin x2)
        {
            return x2.Count.CompareTo(x1.Count);
        }
        #endregion Private methods

        #region Public methods
        public LexemJoin Add(String[] lexems)
        {
            if (lexems.Length < 2) { return null; }
            LexemJoin lexCombination = new LexemJoin(lexems);
            if (addCombination(lexCombination))
            {
                return lexCombination;
            }
            else { return null; }
        }

        public void Remove(String[] lexems)
        {
            if (lexems == null) { return; }
            if (lexems.Length < 2) { return; }
            LexemJoin lexCombination = new LexemJoin(lexems);
            removeCombination(lexCombination);
        }

        public void Clear()
        {
            _dict.Clear();
        }

        //Если передано выражение, разбитое поСлово, то имеется возможность объединения лексем.
        //Для того, чтобы объединить найденные слова-сокращения, используется LexemJoiner
        //где перечислены те слова сокращения, ссылающиеся на одно и то же понятие словаря,
        //которые следует объединить в одно (Например - мир нержавеки в нержавейку)
        //Второй параметр указывает - должны ли подходить лексемы в объединенную форму, или в этом тоже
        //участвуют только лексемы входного параметра. Например - если указанная комбинация "а а" и строка
        //пришла такая - "а а", которую следует объединить "а а а", второй параметр указывает - считать объединенный результат
        //"а а а" или не принимать во внимание оригинальную комбинацию после объединения слов, только оригинальные слова
        //participating in combination "a a a"
        public String[] Combine(String[] originelLexems, bool leaveOriginal)
        {
            return checkForCombinations(originelLexems, leaveOriginal);
        }

        public void AppendSourceCollection(IEnumerable<string> combinationsCollection)
        {
            foreach (String s in combinationsCollection)
            {
                this.Add(s.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }
        public void AppendSource(string combination)
        {
            this.Add(combination.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
        #endregion Public methods
    }
}
