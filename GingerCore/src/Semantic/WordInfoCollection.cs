using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.Semantic
{
    /// <summary>
    /// Коллекция слов словаря
    /// </summary>
    public class WordInfoCollection
    {
        /// <summary>
        /// Список слов
        /// </summary>
        protected List<WordInfo> lst;

        /// <summary>
        /// Получить индекс записи в словаре
        /// </summary>
        /// <param name="info">Запись в словаре</param>
        /// <returns></returns>
        private int GetIndexOfWordInfo(WordInfo info)
        {
            if (lst.Contains(info))
            {
                return lst.IndexOf(info);
            }
            return -1;
        }

        public WordInfoCollection()
        {
            lst = new List<WordInfo>();
        }

        public WordInfoCollection(WordInfo[] wordInfos)
        {
            lst = new List<WordInfo>();
            lst.AddRange(wordInfos);
        }

        public void Add(WordInfo wi)
        {
            lst.Add(wi);
        }

        public void Clear()
        {
            lst.Clear();
        }

        public int Count
        {
            get
            {
                return lst.Count;
            }
        }

        public bool Contains(WordInfo wi)
        {
            return lst.Contains(wi);
        }

        /// <summary>
        /// В словаре есть токен. Токен может содержать пробелы. В таком случае, он должен - целиком! - быть в list'е
        /// </summary>
        /// <param name="lexem"></param>
        /// <returns></returns>
        public bool Exists(string lexem)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].OutputWords.Contains(lexem))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Вернуть элемент словаря, соответствующий слову, либо null если не найдено. Слово может содержать пробелы. В таком случае, оно должно - целиком! - быть в list'е
        /// </summary>
        /// <param name="lexem"></param>
        /// <returns></returns>
        public WordInfo GetInfo(string lexem)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].InputWord.Equals(lexem, StringComparison.CurrentCultureIgnoreCase))
                {
                    return lst[i];
                }
                if (lst[i].OutputWords.Contains(lexem))
                {
                    return lst[i];
                }
            }
            return null;
        }

        public WordInfo this[int index]
        {
            get
            {
                return lst[index];
            }
        }

        /// <summary>
        /// Вернуть индекс записи словаря
        /// </summary>
        /// <param name="info">Запись в словаре</param>
        /// <returns></returns>
        public int IndexOf(WordInfo info)
        {
            return GetIndexOfWordInfo(info);
        }

        /// <summary>
        /// В словаре присутствует простое слово (пробелы не поддерживаются)
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public bool WordPresent(string word)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].OutputWords.Contains(word))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// В словаре присутствуют все переданные слова
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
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

        public bool WordCombinedPresent(string word)
        {
            if (WordPresent(word))
            {
                return true;
            }
            return WordsPresent(word.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public WordInfo[] ToArray()
        {
            return lst.ToArray();
        }
    }

    /// <summary>
    /// Коллекция, умеющая генерировать событие при выборе элемента!
    /// </summary>
    public class WordInfoCollectionEx : WordInfoCollection
    {
        /// <summary>
        /// Событие изменения выбранного элемента
        /// </summary>
        public event EventHandler<WordInfoEventArgs> SelectionChanged;

        /// <summary>
        /// Событие изменения содержимого (Input,Output)
        /// </summary>
        public event EventHandler<WordInfoEventArgs> ContentChanged;

        /// <summary>
        /// событие изменения состава списка
        /// </summary>
        public event EventHandler CollectionChanged;

        /// <summary>
        /// Игнорировать события изменения инфо. True - игнорреовать, false по-умолчанию - обрабатывать.
        /// </summary>
        public bool IgnoreChangeEvent { get; set; }

        /// <summary>
        /// Обработчик изменения данных отдельного слова - выход транслируем как ContentChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wi_ContentChanged(object sender, EventArgs e)
        {
            if (IgnoreChangeEvent)
            {
                return;
            }
            if (ContentChanged != null)
            {
                ContentChanged(this, new WordInfoEventArgs((WordInfo)sender));
            }
        }

        /// <summary>
        /// Обработчик изменения выбора одного из элементов. Аналогично серверу событий выбора
        /// </summary>
        private void WordInfo_SelectionChanged(object sender, EventArgs e)
        {
            if (IgnoreChangeEvent)
            {
                return;
            }
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new WordInfoEventArgs((WordInfo)sender));
            }
        }

        /// <summary>
        /// Получить массив массивов выбранных строк (селекторов)
        /// </summary>
        /// <returns></returns>
        public string[][] ToSelectionArray()
        {
            List<WordInfo> lst_sel = new List<WordInfo>();
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].Selected)
                {
                    lst_sel.Add(lst[i]);
                }
            }
            string[][] ret = new string[lst_sel.Count][];
            for (int i = 0; i < lst_sel.Count; i++)
            {
                ret[i] = lst_sel[i].OutputWords.ToArray();
            }
            return ret;
        }

        public WordInfoCollectionEx()
            : base()
        {
        }

        public WordInfoCollectionEx(WordInfo[] wordInfos)
        {
            lst = new List<WordInfo>();
            lst.AddRange(wordInfos);
            for (int i = 0; i < lst.Count; i++)
            {
                lst[i].SelectionChanged += WordInfo_SelectionChanged;
                lst[i].ContentChanged += Wi_ContentChanged;
            }
        }

        public new void Add(WordInfo wi)
        {
            lst.Add(wi);
            wi.SelectionChanged += WordInfo_SelectionChanged;
            wi.ContentChanged += Wi_ContentChanged;
            if (!ignoreCollectionChanghed)
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new EventArgs());
                }
            }
        }

        private bool ignoreCollectionChanghed = false;

        /// <summary>
        /// Добавить диапазон слов. Событие изменения состава генерируется только после выполнения!
        /// </summary>
        /// <param name="winfos"></param>
        public void AddRange(WordInfo[] winfos)
        {
            bool oldignore = IgnoreChangeEvent;
            IgnoreChangeEvent = true;
            ignoreCollectionChanghed = true;
            for (int i = 0; i < winfos.Length; i++)
            {
                Add(winfos[i]);
            }
            ignoreCollectionChanghed = false;
            IgnoreChangeEvent = oldignore;
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new EventArgs());
            }
        }

        public void Reset(WordInfo[] winfos)
        {
            Clear();
            AddRange(winfos);
        }

        public new void Clear()
        {
            for (int i = 0; i < lst.Count; i++)
            {
                lst[i].SelectionChanged -= WordInfo_SelectionChanged;
                lst[i].ContentChanged -= Wi_ContentChanged;
            }
            lst.Clear();
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Выполнить инициализацию фильтра продуктов на основе установленных значений выбора
        /// </summary>
        /// <param name="filter"></param>
        public void ResetProductFilter(ProductLexemFilter filter)
        {
            filter.SetFilteredLexems(this.ToSelectionArray(), null);
        }
    }

    public class WordInfoEventArgs : EventArgs
    {
        WordInfo _info;

        public WordInfoEventArgs(WordInfo info)
            : base()
        {
            this._info = info;
        }

        public WordInfo Info
        {
            get
            {
                return _info;
            }
        }

        /// <summary>
        /// Результат ообработки
        /// </summary>
        public bool Result
        {
            set;
            get;
        }
    }
}
