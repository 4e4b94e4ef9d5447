namespace RaltaTec.ZenlaToCore
{
    using System;

    /// <summary>
    /// Аргументы событий в словаре словосочетаний.
    /// </summary>
    public class PhraseEventArgs : EventArgs
    {
        /// <summary>
        /// Словосочетание.
        /// </summary>
        private Phrase _phrase;

        /// <summary>
        /// Результат выполнения действия.
        /// </summary>
        private bool _result;

        /// <summary>
        /// Конструктор. Создает <see cref="PhraseEventArgs"/>.
        /// </summary>
        /// <param name="value">Значение <see cref="Phrase"/>.</param>
        public PhraseEventArgs(Phrase value)
        {
            _phrase = value;
        }

        /// <summary>
        /// Словосочетание.
        /// </summary>
        public Phrase Phrase
        {
            get
            {
                return _phrase;
            }
        }

        /// <summary>
        /// Результат выполнения действия.
        /// </summary>
        public bool Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }
    }
}
