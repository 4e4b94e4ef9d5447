namespace RaltaTec.ZenlaToCore
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Словосочетание.
    /// </summary>
    public class Phrase
    {
        /// <summary>
        /// Слова словосочетания.
        /// Лексемы.
        /// </summary>
        private WordsCollection _words;

        /// <summary>
        /// Строковое значение словосочетания.
        /// </summary>
        private string _displayValue;

        /// <summary>
        /// Ключ словосочетания.
        /// Строка сформированная из лексем, расположенных по алфавиту.
        /// </summary>
        private string _key;

        /// <summary>
        /// Конструктор. Создает фразу на основе переданной строки и ключа.
        /// </summary>
        /// <param name="value">Значение фразы.</param>
        /// <param name="key">Ключ. Можно указать null, если ключ не нужно генерировать.</param>
        public Phrase(string value, string key)
        {
            _words = new WordsCollection();
            _displayValue = value;
            _key = key;
        }

        /// <summary>
        /// Конструктор. Создает фразу из массива лексем.
        /// </summary>
        /// <param name="lexems">Лексемы фразы.</param>
        public Phrase(string[] lexems)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < lexems.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(lexems[i]);
            }
            _words = new WordsCollection();
            _displayValue = sb.ToString();
            _words.AddRange(lexems);
            _key = this.createKey(lexems);
        }

        /// <summary>
        /// Строковое значение словосочетания.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                return _displayValue;
            }
        }

        /// <summary>
        /// Слова словосочетания. Лексемы.
        /// </summary>
        public WordsCollection Words
        {
            get
            {
                return _words;
            }
        }

        /// <summary>
        /// Ключ словосочетания.
        /// Строка сформированная из лексем, расположенных по алфавиту.
        /// </summary>
        public string Key
        {
            get
            {
                return _key;
            }
        }

        /// <summary>
        /// Создание ключа.
        /// </summary>
        /// <param name="lexems">Лексемы, из которых будет создан ключ.</param>
        /// <returns>Ключ.</returns>
        private string createKey(string[] lexems)
        {
            List<string> l = new List<string>(lexems.Length);
            for (int i = 0; i < lexems.Length; i++)
            {
                l.Add(lexems[i].ToLower());
            }
            l.Sort(StringComparer.CurrentCultureIgnoreCase);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < l.Count; i++)
            {
                sb.Append(l[i]);
            }
            return sb.ToString();
        }
    }
}
