namespace RaltaTec.ZenlaToCore
{
    using System;
    using System.Collections.Generic;

    public class SelectionWords
    {
        /// <summary>
        /// Список выделенных слов.
        /// </summary>
        private List<WordInfo> _rowsList = new List<WordInfo>();

        /// <summary>
        /// Конструктор. Инициализирует экземпляр <see cref="SelectionWords"/>.
        /// </summary>
        public SelectionWords()
        {            
        }

        /// <summary>
        /// Добавляет информацию о слове, требующем выделения, в коллекцию.
        /// </summary>
        /// <param name="wi">Добавляемый экземпляр информации.</param>
        public void AddWordInfo(WordInfo wi)
        {
            this.addWordInfo(wi);
        }

        /// <summary>
        /// Возвращает список выделенных слов, организованный в виде
        /// двухместного массива.
        /// </summary>
        public string[][] ToArray()
        {
            string[][] result = new string[_rowsList.Count][];
            for (int i = 0; i < _rowsList.Count; i++)
            {
                result[i] = new string[_rowsList[i].OutputWords.Count];
                _rowsList[i].OutputWords.CopyTo(result[i], 0);
            }
            return result;
        }

        /// <summary>
        /// Проверяет существование слова в массиве.
        /// </summary>
        /// <param name="wordInfo">Слово, существование которого требуется проверить.</param>
        /// <returns>True - слово <paramref name="wordInfo"/> существует, False - слово <paramref name="wordInfo"/> отсутствует.</returns>
        private bool wordInfoExists(WordInfo wordInfo)
        {
            for (int i = 0; i < _rowsList.Count; i++)
            {
                if (_rowsList[i].InputWord.Equals(wordInfo.InputWord, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Добавляет слово в обрабатываемый массив.
        /// </summary>
        /// <param name="wordInfo">Информация о слове.</param>
        private void addWordInfo(WordInfo wordInfo)
        {
            if (wordInfoExists(wordInfo))
            {
                // при добавлении строки уже находящейся в выбранных строках, то ничего не делаем
                return;
            }
            _rowsList.Add(wordInfo);
        }        
    }
}
