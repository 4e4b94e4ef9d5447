using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.Semantic
{
    /// <summary>
    /// Класс склейки лексем
    /// </summary>
    public class LexemJoinManager
    {

        private Dictionary<string, List<LexemJoin>> _dict = new Dictionary<string, List<LexemJoin>>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Comparer for an order by descending count of LexemCombination
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <returns></returns>
        private static int compareLexemCombinationsByLengthDesc(LexemJoin x1, LexemJoin x2)
        {
            return x2.Count.CompareTo(x1.Count);
        }

        /// <summary>
        /// Add new combination. 
        /// Если уже содержит данную коммбинацию вернет false
        /// </summary>
        /// <param name="lexComb"></param>
        /// <returns></returns>
        private bool addCombination(LexemJoin lexComb)
        {
            if (_dict.ContainsKey(lexComb.FirstLexem))
            {
                List<LexemJoin> list = _dict[lexComb.FirstLexem];
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Equals(lexComb))
                    {
                        return false;
                    }
                }
                list.Add(lexComb);
                list.Sort(compareLexemCombinationsByLengthDesc);
            }
            else
            {
                List<LexemJoin> list = new List<LexemJoin>();
                list.Add(lexComb);
                _dict.Add(lexComb.FirstLexem, list);
            }
            return true;
        }

        private void removeCombination(LexemJoin lexComb)
        {
            if (!_dict.ContainsKey(lexComb.FirstLexem)) { return; }
            List<LexemJoin> list = _dict[lexComb.FirstLexem];
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Equals(lexComb))
                {
                    list.RemoveAt(i);
                }
            }
            if (list.Count == 0)
            {
                _dict.Remove(lexComb.FirstLexem);
            }
        }

        private bool combinationPresent(string[] originalLexems, int startPosition, LexemJoin lexComb)
        {
            if (originalLexems.Length - startPosition < lexComb.Count) { return false; }
            for (int i = 0; i < lexComb.Count; i++)
            {
                if (!originalLexems[startPosition + i].Equals(lexComb[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private string[] checkForCombinations(string[] originalLexems, bool leaveOriginal)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < originalLexems.Length; i++)
            {
                if (_dict.ContainsKey(originalLexems[i]))
                {
                    List<LexemJoin> combinations = _dict[originalLexems[i]];
                    bool added = false;
                    for (int j = 0; j < combinations.Count; j++)
                    {
                        if (combinationPresent(originalLexems, i, combinations[j]))
                        {
                            LexemJoin comb = combinations[j];
                            list.Add(comb.ToString());
                            i = i + comb.Count - 1;
                            added = true;
                            if (!leaveOriginal) { break; }
                            for (int k = 0; k < comb.Count; k++)
                            {
                                list.Add(comb[k]);
                            }
                            break;
                        }
                    }
                    if (!added) { list.Add(originalLexems[i]); }
                }
                else
                {
                    list.Add(originalLexems[i]);
                }
            }
            return list.ToArray();
        }

        public LexemJoinManager()
        {
        }

        /// <summary>
        /// Добавляет в боработку новую комбинацию слов
        /// </summary>
        /// <param name="lexems">Массив слов для склейки (без учета регистра)</param>
        /// <returns>Чистый объект ассоциации. Вернет null если добавить не удалось, если же такой ассоциации уже есть, или длинна масссива менее 2</returns>
        public LexemJoin Add(string[] lexems)
        {
            if (lexems.Length < 2) { return null; }
            LexemJoin comb = new LexemJoin(lexems);
            if (addCombination(comb))
            {
                return comb;
            }
            return null;
        }

        /// <summary>
        /// Добавляет в боработку новую комбинацию слов
        /// </summary>
        /// <param name="phrase">Фраза - которая будет разбита на лексемы, и склеена. Достаточно на запомнить автоматически склеит слова так, 
        /// чтобы как бы разделитель между ними был сплеттером - который вы передаете</param>
        /// <param name="splitter">Спедлер, который разобьет фразу на лексемы перед сохранением</param>
        /// <returns>Объект ассоциации. Незабываем что объект может не добавится и тогда вернется null. Например такой объект уже есть...</returns>
        public LexemJoin AddPhrase(string phrase, GingerSplitter splitter)
        {
            string[] lexems = splitter.Tokenize(phrase);
            return Add(lexems);
        }

        /// <summary>
        /// Удаляет ассоциацию из обработки.
        /// Если лексем меньше 2 или null - ничего не делает
        /// </summary>
        /// <param name="lexems"></param>
        public void Remove(string[] lexems)
        {
            if (lexems == null) { return; }
            if (lexems.Length < 2) { return; }
            LexemJoin comb = new LexemJoin(lexems);
            removeCombination(comb);
        }

        public void Clear()
        {
            _dict.Clear();
        }

        public string[] Combine(string[] originelLexems, bool leaveOriginal)
        {
            return checkForCombinations(originelLexems, leaveOriginal);
        }
    }
}
