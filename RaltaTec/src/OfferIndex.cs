using System;
using System.Collections.Generic;
using System.Linq;
using RaltaTec.ZenlaToCore;

namespace RaltaTec
{
    /// <summary>
    ///  Класс для индексирования предложений (Поиск по лексемам) 
    /// </summary>
    public class OfferIndex
    {
        // Хранит лексемы и список строк предложения, которые содержат лексему
        #region Константы
        private Dictionary<string, List<IOfferRow>> _indexDict = new Dictionary<string, List<IOfferRow>>(StringComparer.CurrentCultureIgnoreCase);
        #endregion
        #region Деструктор/Конструктор
        public OfferIndex()
        {

        }
        #endregion

        #region Свойства/индексаторы
        public bool IndexCreated => GetIndexCreated();
        #endregion
        #region Методы
        private bool GetIndexCreated()
        {
            if (_indexDict.Count == 0)
                return false;
            return true;
        }
        /// <summary>
        /// Очистка коллекции
        /// </summary>
        public void Clear()
        {
            if (_indexDict.Count > 0)
                _indexDict.Clear();
        }
        /// <summary>
        /// Добавление строки предложения в индекс
        /// </summary>
        /// <param name="key">Лексема</param>
        /// <param name="value">Строка предложения</param>
        #endregion

        internal void AddOfferRow(string key, IOfferRow value)
        {
            if (_indexDict.ContainsKey(key))
                _indexDict[key].Add(value);
            else
            {
                List<IOfferRow> newCollection = new List<IOfferRow>();
                newCollection.Add(value);
                _indexDict.Add(key, newCollection);
            }
        }
        /// <summary>
        /// Добавление строки предложения в индекс
        /// </summary>
        /// <param name="lexems">Массив лексем</param>
        /// <param name="row">Строка предложения</param>
        internal void AddOfferRow(string[] lexems, IOfferRow row)
        {
            HashSet<string> addedKeys = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

            for (int i = 0; i < lexems.Length; i++)
                if (!addedKeys.Contains(lexems[i]))
                {
                    AddOfferRow(lexems[i], row);
                    addedKeys.Add(lexems[i].ToUpper());
                }
        }

        // удаление строки из всех индексов - нужно при перестроении индекса после замены у строки name -> nativeName
        internal void RemoveOfferRow(IOfferRow value)
        {
            foreach (string key in _indexDict.Keys)
                if (_indexDict[key].Contains(value))
                    _indexDict[key].Remove(value);
        }
        // переиндексация строки - замена лексем и безопасное удаления/добавление в индекс
        public void ReindexOfferRow(NameParser parser, IOfferRow row, string[] removedKeys = null)
        {
            string[] newKeys = parser.Split(row.NativeName, true);
            if (removedKeys != null)
                foreach (string key in removedKeys)
                    if (_indexDict.ContainsKey(key) && _indexDict[key].Contains(row))
                    {
                        _indexDict[key].Remove(row);
                        if (_indexDict[key].Count == 0)
                        {
                            _indexDict.Remove(key);
                        }
                    }

            foreach (string key in newKeys)
            {
                if (_indexDict.ContainsKey(key))
                {
                    if (!_indexDict[key].Contains(row))
                        _indexDict[key].Add(row);
                }
                else
                {
                    List<IOfferRow> newCollection = new List<IOfferRow>();
                    newCollection.Add(row);
                    _indexDict.Add(key, newCollection);
                }
            }
        }

        /// <summary>
        /// Проверка наличия лексемы в индексе
        /// </summary>
        /// <param name="lexem">Искомая лексема</param>
        /// <returns>true - лексема есть в индексе</returns>
        public bool Contains(string lexem)
        {
            return _indexDict.ContainsKey(lexem);
        }
        #region SearcherNoEvents
        /// <summary>
        /// Выбор по ключевой лексеме
        /// </summary>
        /// <param name="lexem">Ключ</param>
        /// <returns>Список со всеми строками значенниями которых содержат</returns>
        public List<IOfferRow> Select(string lexem)
        {
            if (Contains(lexem))
                return _indexDict[lexem];
            return new List<IOfferRow>();
        }

        /// <summary>
        /// Выбор по ключевой лексеме
        /// </summary>
        /// <param name="lexem">Ключ</param>
        /// <returns>Список со всеми строками значенниями которых содержат</returns>
        public HashSet<IOfferRow> SelectHash(string lexem)
        {
            if (Contains(lexem))
                return new HashSet<IOfferRow>(_indexDict[lexem]);
            return new HashSet<IOfferRow>();
        }

        /// <summary>
        /// Выбор по массиву ключевых лексем
        /// </summary>
        /// <param name="lexems">Массив лексем</param>
        /// <returns>Список, результат слияния индексов для всех лексем входного массива</returns>
        public List<IOfferRow> Select(string[] lexems)
        {
            //Результирующий список
            List<IOfferRow> searchResult = new List<IOfferRow>();
            for (int i = 0; i < lexems.Length; i++)
            {
                if (_indexDict.ContainsKey(lexems[i]))
                    OfferServiceBase.OffersMerge(searchResult, _indexDict[lexems[i]]);
            }
            //Возвращаем результат
            return searchResult;
        }
        /// <summary>
        /// Выбор по массиву ключевых лексем
        /// </summary>
        /// <param name="lexems">Массив лексем</param>
        /// <returns>Список, результат объединения индексов для всех лексем входного массива</returns>
        public HashSet<IOfferRow> SelectHash(string[] lexems)
        {
            //Результирующий список
            HashSet<IOfferRow> searchResult = null;
            for (int i = 0; i < lexems.Length; i++)
            {
                if (_indexDict.ContainsKey(lexems[i]))
                {
                    //Объединяем с результирующим списком, с учетом дубликатов
                    if (searchResult == null)
                        searchResult = new HashSet<IOfferRow>(_indexDict[lexems[i]]);
                    else
                        searchResult.UnionWith(_indexDict[lexems[i]]);
                }
            }
            //Возвращаем результат
            if (searchResult == null)
                return new HashSet<IOfferRow>();
            return searchResult;
        }

        /// <summary>
        /// Выбор для максимально полного набора совпадений
        /// </summary>
        /// <param name="lexems">Массив лексем</param>
        /// <returns>Список, результат пересечения совпадений полных строк для всех лексем входного массива</returns>
        public List<IOfferRow> Select(string[][] lexems)
        {
            //Результирующий список
            List<IOfferRow> searchResult = new List<IOfferRow>();
            searchResult.AddRange(SelectHash(lexems));
            //Возвращаем результат
            return searchResult;
        }
        /// <summary>
        /// Выбор для максимально полного набора совпадений
        /// </summary>
        /// <param name="lexems">Массив лексем</param>
        /// <returns>Список, результат пересечения совпадений полных строк для всех лексем входного массива</returns>
        public HashSet<IOfferRow> SelectHash(string[][] lexems)
        {
            //Результирующий список
            if (lexems.Length == 0)
                return new HashSet<IOfferRow>();
            HashSet<IOfferRow> searchResult = SelectHash(lexems[0]);
            for (int i = 1; i < lexems.Length; i++)
            {
                searchResult.IntersectWith(SelectHash(lexems[i]));
            }
            // возвращаем результат
            return searchResult;
        }

        /// <summary>
        /// Выбор по входным лексемам с исключением
        /// </summary>
        /// <param name="selectLexems">Массив лексем включения</param>
        /// <param name="exceptLexems">Массив лексем исключения</param>
        /// <returns>Список, результат пересечения совпадений полных строк для входных лексем и строк не содержащих лексем из массива исключения</returns>
        public List<IOfferRow> Select(string[][] selectLexems, string[][] exceptLexems)
        {
            HashSet<IOfferRow> searchResult = SelectHash(selectLexems, exceptLexems);
            int initLength = searchResult.Count;
            if (initLength < 16)
                initLength = 16;
            List<IOfferRow> resultList = new List<IOfferRow>(initLength);
            resultList.AddRange(searchResult);
            return resultList;
        }

        /// <summary>
        /// Выбор по входным лексемам с исключением
        /// </summary>
        /// <param name="selectLexems">Массив лексем включения</param>
        /// <param name="exceptLexems">Массив лексем исключения</param>
        /// <returns>Список, результат пересечения совпадений полных строк для входных лексем и строк не содержащих лексем из массива исключения</returns>
        public HashSet<IOfferRow> SelectHash(string[][] selectLexems, string[][] exceptLexems)
        {
            HashSet<IOfferRow> searchResult = SelectHash(selectLexems);
            for (int i = 0; i < exceptLexems.Length; i++)
            {
                if (searchResult.Count == 0)
                    break;
                HashSet<IOfferRow> exceptHashSet = SelectHash(exceptLexems[i]);
                if (exceptHashSet.Count > 0)
                    searchResult.ExceptWith(exceptHashSet);
            }
            // возвращаем результат
            return searchResult;
        }
        #endregion

        #region Методы - автоподбор (маска =index+?+)
        /// <summary>
        /// Лексемы для подсказки автоподбора
        /// </summary>
        /// <returns>Массив лексем</returns>
        public string[] GetLexems()
        {
            string[] lexems = new string[_indexDict.Count];
            _indexDict.Keys.CopyTo(lexems, 0);
            return lexems;
        }

        /// <summary>
        /// Лексемыдля подстановки
        /// </summary>
        /// <param name="template">Шаблон</param>
        /// <param name="checkContains">Проверять вхождение шаблона в текст</param>
        /// <param name="checkEnds">Проверять вхождение в конечный текст</param>
        /// <returns>Массив  лексем</returns>
        public string[] GetLexems(string template, bool checkContains = false, bool checkEnds = false)
        {
            List<string> result = new List<string>();
            foreach (var key in _indexDict.Keys)
            {
                if (key.StartsWith(template, StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Add(key);
                    continue;
                }

                if (checkEnds && key.EndsWith(template, StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Add(key);
                    continue;
                }

                if (checkContains && key.IndexOf(template, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    result.Add(key);
                    continue;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Выборка всех подходящих лексем по шаблону
        /// </summary>
        /// <param name="template">Шаблон</param>
        /// <returns>Список строк предложения где были найдены лексемы (без повторений)</returns>
        public HashSet<IOfferRow> SelectAllEntries(string template)
        {
            string[] lexems = GetLexems(template, true);
            return SelectHash(lexems);
        }
        #endregion
    }
}
