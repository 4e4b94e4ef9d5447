/*
 * Keeps one parsed word together with its output words, which start as the word itself and can
 * grow, for example with synonyms. It also keeps flags for selection, key, exclusion, absence,
 * state and behaviour. Selection, state changes and deletion each have a quiet path and a path
 * that raises an event: SetSelectedWithEvent raises SelectionChanged, ApplyState raises
 * ContentChanged, and Delete raises Deleting. Clone and CopyTo copy every setting through the
 * quiet paths, so no handlers run while a copy is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.Semantic
{
    /// <summary>
    /// Класс содержит информацию об одном слове которая 
    /// (как исходная так и результирующая (синонимы, например))
    /// </summary>
    public class WordInfo
    {
        private string _inputWord;
        /// <summary>
        /// Created by both constructors and never replaced; the getter hands out this same
        /// collection, so callers edit it in place.
        /// </summary>
        private WordsCollection _outputWords;
        private WordInfoState _state;
        /// <summary>
        /// New words match as a whole word until Behaviour is set.
        /// </summary>
        private InputLexemBehaviour _behavior = InputLexemBehaviour.wholeWord;

        private bool _selected;
        private int _synonimID;

        private bool _notPresent;
        /// <summary>
        /// Written only through RememberSelection, and read through IsKey.
        /// </summary>
        private bool _isKey;

        /// <summary>
        /// Означает что слово добавлено как исключение
        /// </summary>
        private bool _excepted;

        /// <summary>
        /// Leaves InputWord null and the output list empty; Clone builds on this and fills both
        /// itself.
        /// </summary>
        public WordInfo()
        {
            _outputWords = new WordsCollection();
        }

        public WordInfo(string word)
        {
            // The input word becomes the first output word. CanRemoveOutputWord later refuses to
            // remove it.
            _inputWord = word;
            _outputWords = new WordsCollection();
            _outputWords.Add(word);
        }

        public string InputWord
        {
            get { return _inputWord; }
            set { _inputWord = value; }
        }

        public InputLexemBehaviour Behaviour
        {
            get
            {
                return _behavior;
            }
            set
            {
                _behavior = value;
            }
        }

        public WordsCollection OutputWords
        {
            get { return _outputWords; }
        }

        public bool Selected
        {
            get { return _selected; }
        }

        /// <summary>
        /// Stores the flag first, then notifies SelectionChanged subscribers, so handlers see the
        /// new value.
        /// </summary>
        private void setSelected(bool value)
        {
            _selected = value;
            if (SelectionChanged != null) { SelectionChanged(this, new EventArgs()); }
        }

        /// <summary>
        /// Означает что данное слово является ключевым 
        /// </summary>
        public bool IsKey
        {
            get
            {
                return _isKey;
            }
        }

        public WordInfoState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        /// <summary>
        /// Unlike the State setter, this also raises ContentChanged.
        /// </summary>
        public void ApplyState(WordInfoState value)
        {
            State = value;
            if (ContentChanged != null)
            {
                ContentChanged(this, new EventArgs());
            }
        }

        public bool NotPresent
        {
            get
            {
                return _notPresent;
            }
            set
            {
                _notPresent = value;
            }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler ContentChanged;
        public event EventHandler Deleting;


        /// <summary>
        /// Sets the flag without raising SelectionChanged; Clone and CopyTo use this.
        /// </summary>
        public void SetSelectedSilence(bool value)
        {
            _selected = value;
        }

        public void SetSelectedWithEvent(bool value)
        {
            setSelected(value);
        }

        public void RememberSelection(bool value) { _isKey = value; }

        public int SynonimID
        {
            get { return _synonimID; }
            set { _synonimID = value; }
        }

        public bool Excepted
        {
            get
            {
                return _excepted;
            }
            set
            {
                _excepted = value;
            }
        }

        public string WordCategory { get; set; }

        public WordInfo Clone()
        {
            // The result gets its own output collection holding the same words. Event subscribers
            // are not carried over.
            WordInfo rslt = new WordInfo() { InputWord = this.InputWord };
            rslt.OutputWords.AddRange(this.OutputWords.ToArray());
            rslt.Excepted = this.Excepted;
            rslt.SetSelectedSilence(this.Selected);
            rslt.State = this.State;
            rslt.SynonimID = this.SynonimID;
            rslt.RememberSelection(this.IsKey);
            rslt.WordCategory = this.WordCategory;
            rslt.Behaviour = this.Behaviour;
            rslt.NotPresent = this.NotPresent;
            return rslt;
        }

        public void CopyTo(WordInfo target)
        {
            target.InputWord = this.InputWord;
            // Clearing first makes the target's outputs match this word's outputs rather than
            // being added to them. The target keeps its own event subscribers.
            target.OutputWords.Clear();
            target.OutputWords.AddRange(this.OutputWords.ToArray());
            target.Excepted = this.Excepted;
            target.SetSelectedSilence(this.Selected);
            target.State = this.State;
            target.SynonimID = this.SynonimID;
            target.RememberSelection(this.IsKey);
            target.WordCategory = this.WordCategory;
            target.Behaviour = this.Behaviour;
            target.NotPresent = this.NotPresent;
        }

        /// <summary>
        /// Only notifies Deleting subscribers; removing the word is left to them.
        /// </summary>
        public void Delete()
        {
            if (this.Deleting != null) { Deleting(this, new EventArgs()); }
        }

        /// <summary>
        /// Проверяет можно ли удалить Output слово по индексу. 
        /// Правило простое - нельзя удалить оригинальное слово - те то слово, которое к мы получаем в результате парсинга
        /// По умолчанию Output-массив содержит хотябы одно слово - оригинальное, и удалить его можно только при удалении всего уанипула
        /// </summary>
        /// <param name="outputIndex"></param>
        /// <returns></returns>
        public bool CanRemoveOutputWord(int outputIndex)
        {
            // An index past the end gives false instead of an exception.
            if (this.OutputWords.Count <= outputIndex)
            {
                return false;
            }
            // Any output equal to the input word, ignoring case, is protected. For example, with
            // input "Save" and outputs ["Save", "store"], index 0 gives false, index 1 gives true
            // and index 2 gives false.
            if (this.OutputWords[outputIndex].Equals(this.InputWord, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }
    }
}
