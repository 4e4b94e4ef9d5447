namespace RaltaTec.ZenlaToCore
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Словарь словосочетаний.
    /// Ключем словаря служит отдельная лексема. 
    /// Лексеме может соответствовать список объектов <see cref="Phrase"/>, в которых данная лексема входит в состав.
    /// </summary>
    public class PhraseDictionary : System.Collections.Generic.SortedDictionary<string, List<Phrase>>
    {
        /// <summary>
        /// Коллекция фраз.
        /// </summary>
        private List<Phrase> _listPhrase;

        /// <summary>
        /// Событие добавления фразы в словарь.
        /// </summary>
        public event EventHandler<PhraseEventArgs> PhraseAdd;

        /// <summary>
        /// Событие удаления фразы из словаря.
        /// </summary>
        public event EventHandler<PhraseEventArgs> PhraseDelete;

        /// <summary>
        /// Событие, происходящее при необходимости перезагрузить словарь словосочетаний.
        /// </summary>
        public event EventHandler Reload;

        /// <summary>
        /// Конструктор. Создает объект <see cref="PhraseDictionary"/>.
        /// </summary>
        public PhraseDictionary() :
            base(StringComparer.CurrentCultureIgnoreCase)
        {
            _listPhrase = new List<Phrase>();
        }

        /// <summary>
        /// Добавляет новое словосочетание в словарь.
        /// </summary>
        /// <param name="lexems">Лексемы, из которых состоит словосочетание.</param>
        /// <returns>Экземпляр <see cref="Phrase"/> вновь созданного словосочетания в словаре.</returns>
        public Phrase Add(string[] lexems)
        {
            return createPhrase(lexems);
        }

        /// <summary>
        /// Удаляет указанное словосочетание из словаря.
        /// </summary>
        /// <param name="p">Удаляемое словосочетание.</param>
        /// <returns>True - словосочетание было удалено, иначе - False.</returns>
        public bool PhraseRemove(Phrase p)
        {
            return this.deletePhrase(p);
        }

        /// <summary>
        /// Проверка фразы в словаре.
        /// Метод выполняет поиск по всем ссылкам в словаре, формируя массив строк.
        /// Путем сравнения слов из всех фраз с полученным массивом формирует массив, в котором
        /// слова входящие в длинные слова словаря замещаются длинными словами из словаря.
        /// </summary>
        /// <param name="lexems">Слова (лексемы) фразы.</param>
        /// <returns>Слова (лексемы) после проведенной трансформации по словосочетаниям.</returns>
        public string[] CheckForPhrase(string[] lexems)
        {
            return this.convert(lexems);
        }

        /// <summary>
        /// Возвращает коллекцию фраз.
        /// </summary>
        /// <returns>Коллекция фраз.</returns>
        public Phrase[] GetAllPhrases()
        {
            return _listPhrase.ToArray();
        }

        /// <summary>
        /// Получение словосочетаний из словаря подходящих для заданного набора слов.
        /// </summary>
        /// <param name="lexems">Набор входящих слов.</param>
        /// <returns>Массив словосочетаний. При отсутствии соответствующих словосочетаний возвращает пустой массив.</returns>
        public Phrase[] ExtractPhrases(string[] lexems)
        {
            List<Phrase> list = new List<Phrase>();
            for (int i = 0; i < lexems.Length; i++)
            {
                if (this.ContainsKey(lexems[i]))
                {
                    for (int j = 0; j < this[lexems[i]].Count; j++)
                    {
                        Phrase p = this[lexems[i]][j];
                        if (!list.Contains(p))
                        {
                            list.Add(p);
                        }
                    }
                }
            }
            List<Phrase> resultList = new List<Phrase>();
            for (int i = 0; i < list.Count; i++)
            {
                if (phraseExists(list[i], lexems))
                {
                    resultList.Add(list[i]);
                }
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Производит непосредственное добавление новой фразы в словарь.
        /// </summary>
        /// <param name="p">Добавляемая фраза.</param>
        protected internal void addPhraseDict(Phrase p)
        {
            for (int i = 0; i < p.Words.Count; i++)
            {
                if (this.ContainsKey(p.Words[i]))
                {
                    this[p.Words[i]].Add(p);
                }
                else
                {
                    List<Phrase> l = new List<Phrase>();
                    l.Add(p);
                    base.Add(p.Words[i], l);
                }
            }
            _listPhrase.Add(p);
        }

        /// <summary>
        /// Создание новой фразы.
        /// </summary>
        /// <param name="lexems">Лексемы, из которых будет состоять новая фраза.</param>
        /// <returns>Новая фраза.</returns>
        private Phrase createPhrase(string[] lexems)
        {
            Phrase p = this.getExists(lexems);
            if (p != null)
            {
                return p;
            }
            p = new Phrase(lexems);
            if (this.raisePhraseAdd(p))
            {
                this.addPhraseDict(p);
                return p;
            }
            return null;
        }

        /// <summary>
        /// Проверяет, что все лексемы из массива входят в состав словосочетания. 
        /// </summary>
        /// <param name="phrase">Словосочетание для проверки.</param>
        /// <param name="lexems">Массив лексем. Возможно как и полное совпадение, так и превышение массива
        /// над перечнем лексем в фразе.</param>
        /// <returns>True - все лексемы входят в словосочетание, иначе - false.</returns>
        private bool allLexemsPresent(Phrase phrase, string[] lexems)
        {
            for (int j = 0; j < lexems.Length; j++)
            {
                if (!phrase.Words.Contains(lexems[j]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ищет идентичное словосочетание по лексемам.
        /// </summary>
        /// <param name="lexems">Массив слов в словосочетании.</param>
        /// <returns>Экземпляр <see cref="Phrase"/> найденного словосочетания. 
        /// Если словосочетание не найдено, то метод возвращает <value>null</value>.</returns>
        private Phrase getExists(string[] lexems)
        {
            for (int i = 0; i < lexems.Length; i++)
            {
                if (!this.ContainsKey(lexems[i]))
                {
                    return null;
                }
                List<Phrase> phraseList = this[lexems[i]];
                for (int j = 0; j < phraseList.Count; j++)
                {
                    if ((phraseList[j].Words.Count == lexems.Length) &&
                        (allLexemsPresent(phraseList[j], lexems)))
                    {
                        return phraseList[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Удаляет указанную фразу из словаря.
        /// </summary>
        /// <param name="p">Удаляемая фраза.</param>
        /// <returns>True - фраза была удалена, иначе - False.</returns>
        private bool deletePhrase(Phrase p)
        {
            if (this.raisePhraseDelete(p))
            {
                this.raiseReload();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Вызывает событие добавления фразы в словарь.
        /// </summary>
        /// <param name="p">Добавляемая фраза.</param>
        /// <returns>True - фраза была вставлена в словарь, иначе - False.</returns>
        private bool raisePhraseAdd(Phrase p)
        {
            EventHandler<PhraseEventArgs> ev = this.PhraseAdd;
            if (ev != null)
            {
                PhraseEventArgs pea = new PhraseEventArgs(p);
                pea.Result = false;
                ev(this, pea);
                return pea.Result;
            }
            return false;
        }

        /// <summary>
        /// Вызывает событие, выполняемое при необходимости перезагрузки словаря словосочетаний.
        /// </summary>
        private void raiseReload()
        {
            EventHandler ev = this.Reload;
            if (ev != null)
            {
                ev(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Вызывает событие удаления фразы из словаря.
        /// </summary>
        /// <param name="p">Удаляемая фраза.</param>
        /// <returns>True - фраза была удалена, иначе - False.</returns>
        private bool raisePhraseDelete(Phrase p)
        {
            EventHandler<PhraseEventArgs> ev = this.PhraseDelete;
            if (ev != null)
            {
                PhraseEventArgs pea = new PhraseEventArgs(p);
                pea.Result = false;
                ev(this, pea);
                return pea.Result;
            }
            return false;
        }

        /// <summary>
        /// Возвращает индекс первой существующей в словаре лексемы.
        /// </summary>
        /// <param name="lexems">Массив лексем для поиска.</param>
        /// <param name="startIndex">Начальный индекс.</param>
        /// <returns>Индекс первой существующей лексемы.
        /// При отсутствии таковой происходит возврат -1.</returns>
        private int firstPresentLexem(string[] lexems, int startIndex)
        {
            for (int i = startIndex; i < lexems.Length; i++)
            {
                if (this.ContainsKey(lexems[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Проверяет наличие всех лексем словосочетания <paramref name="p"/> в массиве лексем <paramref name="lexems"/>,
        /// начиная с нулевого элемента массива.
        /// </summary>
        /// <param name="p">Словосочетание, лексемы которого проверяется на наличие в массиве <paramref name="lexems"/>.</param>
        /// <param name="lexems">Массив лексем, в котором нужно найти лексемы словосочетания <paramref name="p"/>.</param>
        /// <returns>True - все лексемы словосочетания <paramref name="p"/> присутствуют, False - не присутствуют в <paramref name="lexems"/>.</returns>
        private bool checkPhrase(Phrase p, string[] lexems)
        {
            if (p.Words.Count > lexems.Length)
            {
                return false;
            }
            for (int i = 0; i < p.Words.Count; i++)
            {
                if (!p.Words.Contains(lexems[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Проверяет существование словосочетания в наборе слов <paramref name="lexems"/>.
        /// </summary>
        /// <param name="p">Словосочетание.</param>
        /// <param name="lexems">Набор слов.</param>
        /// <returns>True - словосочетание существует, False - отсутсвует.</returns>
        private bool phraseExists(Phrase p, string[] lexems)
        {
            if (p.Words.Count > lexems.Length)
            {
                return false;
            }
            List<string> sortedLexems = new List<string>(lexems);
            sortedLexems.Sort(StringComparer.CurrentCultureIgnoreCase);
            List<string> sortedPhraseLexems = new List<string>(p.Words.ToArray());
            sortedPhraseLexems.Sort(StringComparer.CurrentCultureIgnoreCase);
            int startIndex = 0;
            for (int i = 0; i < sortedPhraseLexems.Count; i++)
            {
                startIndex = indexOfLexem(sortedPhraseLexems[i], sortedLexems, startIndex);
                if (startIndex < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Выполняет поиск в списке слов индекса лексемы.
        /// </summary>
        /// <param name="checkedWord">Проверяемая лексема.</param>
        /// <param name="sortedStringList">Упорядоченный по алфавиту список слов.</param>
        /// <param name="startIndex">Стартовый индекс.</param>
        /// <returns>Индекс лексемы. Если лексема не найдена, то -1.</returns>
        private int indexOfLexem(string checkedWord, List<string> sortedStringList, int startIndex)
        {
            for (int i = startIndex; i < sortedStringList.Count; i++)
            {
                if (checkedWord.Equals(sortedStringList[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Процедура сравнения фраз по количеству слов.
        /// </summary>
        /// <param name="p1">Сравниваемая фраза.</param>
        /// <param name="p2">Эталонная фраза.</param>
        /// <returns>Результат сравнения фраз.</returns>
        private static int comparePhraseByLen(Phrase p1, Phrase p2)
        {
            if (p1 == null)
            {
                return (p2 == null) ? 0 : -1;
            }
            return ((p2 == null) ? 0 : p1.Words.Count.CompareTo(p2.Words.Count));
        }

        /// <summary>
        /// Выполняет извлечение из исходного массива строковых значений подмассива.
        /// </summary>
        /// <param name="source">Исходный массив.</param>
        /// <param name="startIndex">Стартовый индекс в исходном массиве.</param>
        /// <param name="len">Количество строковых значений, которое нужно извлечь из исходного массива.</param>
        /// <returns>Подмассив исходного массива.</returns>
        private string[] extractArray(string[] source, int startIndex, int len)
        {
            string[] result = new string[len];
            for (int i = 0; i < len; i++)
            {
                result[i] = source[startIndex + i];
            }
            return result;
        }

        /// <summary>
        /// Получает самую длинную фразу в словаре, соответствующую началу переданного набора слов.
        /// </summary>
        /// <param name="lst">Список словосочетаний, начинающихся с текущей лексемы.</param>
        /// <param name="lexems">Массив слов.</param>
        /// <param name="startIndex">Начальный индекс в массиве слов, с которого нужно получить максимально длинное словосочетание.</param>
        /// <returns>Последнее словосочетание в <paramref name="lst"/>. При отсутствии соответствующих словосочетаний возвращает <value>null</value>.</returns>
        private Phrase getRelevant(List<Phrase> lst, string[] lexems, int startIndex)
        {
            int bestLen = lexems.Length - startIndex;
            lst.Sort(comparePhraseByLen);
            for (; bestLen > 0; bestLen--)
            {
                string[] str = extractArray(lexems, startIndex, bestLen);
                for (int i = lst.Count - 1; i >= 0; i--)
                {
                    if (this.checkPhrase(lst[i], str))
                    {
                        return lst[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Замещает массив лексем массивом лексем с учетом словосочетаний.
        /// </summary>
        /// <param name="source">Массив лексем.</param>
        /// <returns>Результирующий массив лексем, в котором словосочетания замещены одним из более длинных словосочетаний в списке.</returns>
        private string[] convert(string[] source)
        {
            List<string> rezult = new List<string>();
            int i = 0;
            while (i < source.Length)
            {
                if (!ContainsKey(source[i]))
                {
                    rezult.Add(source[i]);
                    i++;
                    continue;
                }
                Phrase p = getRelevant(this[source[i]], source, i);
                if (p == null)
                {
                    rezult.Add(source[i]);
                    i++;
                    continue;
                }
                else
                {
                    rezult.Add(p.DisplayValue);
                    i = i + p.Words.Count;
                }
            }
            return rezult.ToArray();
        }
    }
}
