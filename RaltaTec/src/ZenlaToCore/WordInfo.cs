/*
 * Holds one analysed word: its input word, output words, state, selection, key flag, category and
 * synonym group ID. Selection can be set silently or with a SelectionChanged event. SemanticEngine
 * sets the stored key state silently, then listens to the event to write user choices back.
 * ContentChanged and Deleting are raised only by ApplyState and Delete, which leave all further
 * work to subscribers. Clone and CopyTo transfer data fields but not event subscriptions.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#endregion using

namespace RaltaTec.ZenlaToCore
{
    public class WordInfo
    {
        #region Fields

        private string _inputWord;
        private WordsCollection _outputWords;
        private InputLexemBehaviour _behavior = InputLexemBehaviour.wholeWord;
        private WordInfoState _state;
        private bool _selected;
        private int _synonimID;
        private bool _notPresent;
        private bool _isKey;
        private bool _excepted;

        #endregion Fields
        #region Construction

        public WordInfo()
        {
            _outputWords = new WordsCollection();
        }

        /// <summary>
        /// The word becomes both the input word and the first output word, so CanRemoveOutputWord
        /// refuses to remove it.
        /// </summary>
        public WordInfo(string word)
        {
            _inputWord = word;
            _outputWords = new WordsCollection();
            _outputWords.Add(word);
        }

        #endregion Construction
        #region Properties

        public string InputWord
        {
            get { return _inputWord; }
            set { _inputWord = value; }
        }

        /// <summary>
        /// Name, maintained as outputWords combined in a single line
        /// </summary>
        public string SynonimsInLine { get { return getSynonimsString(); } }

        public InputLexemBehaviour Behaviour
        {
            get { return _behavior; }
            set { _behavior = value; }
        }

        public WordsCollection OutputWords { get { return _outputWords; } }

        public bool Selected { get { return _selected; } }

        public bool IsKey { get { return _isKey; } }

        public WordInfoState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Unlike the State setter, this notifies ContentChanged subscribers.
        /// </summary>
        public void ApplyState(WordInfoState value)
        {
            State = value;
            ContentChanged?.Invoke(this, new EventArgs());
        }


        public bool NotPresent
        {
            get { return _notPresent; }
            set { _notPresent = value; }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler ContentChanged;
        public event EventHandler Deleting;

        /// <summary>
        /// Changes the selection without raising SelectionChanged, so no subscriber writes the
        /// change back.
        /// </summary>
        public void SetSelectedSilence(bool value)
        {
            _selected = value;
        }

        public void SetSelectedWithEvent(bool value)
        {
            setSelected(value);
        }

        /// <summary>
        /// Sets IsKey, not Selected; the two flags are separate.
        /// </summary>
        public void RememberSelection(bool value)
        {
            _isKey = value;
        }

        public int SynonimID
        {
            get { return _synonimID; }
            set { _synonimID = value; }
        }

        public bool Excepted
        {
            get { return _excepted; }
            set { _excepted = value; }
        }

        public string WordCategory { get; set; }

        #endregion Properties
        #region Methods

        private void setSelected(bool value)
        {
            _selected = value;
            SelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Joins the output words with ", ", so [tv, television] gives "tv, television"; an empty
        /// collection gives an empty string.
        /// </summary>
        private string getSynonimsString()
        {
            StringBuilder str = new StringBuilder();
            foreach (string value in _outputWords)
            {
                if (str.Length > 0)
                {
                    str.Append(", ");
                }

                str.Append(value);
            }

            return str.ToString();
        }

        /// <summary>
        /// Copies the data fields into a new instance with its own output word collection.
        /// No event handlers are carried over.
        /// </summary>
        public WordInfo Clone()
        {
            WordInfo info = new WordInfo() { InputWord = InputWord };
            info.OutputWords.AddRange(OutputWords.ToArray());
            info.Excepted = Excepted;
            info.SetSelectedSilence(Selected);
            info.State = State;
            info.SynonimID = SynonimID;
            info.RememberSelection(IsKey);
            info.WordCategory = WordCategory;
            info.Behaviour = Behaviour;
            info.NotPresent = NotPresent;

            return info;
        }

        /// <summary>
        /// Replaces the target's output words and fields but keeps its event subscribers; selection
        /// is set silently, so the target raises no SelectionChanged.
        /// </summary>
        public void CopyTo(WordInfo target)
        {
            target.InputWord = InputWord;
            target.OutputWords.Clear();
            target.OutputWords.AddRange(OutputWords.ToArray());
            target.Excepted = Excepted;
            target.SetSelectedSilence(Selected);
            target.State = State;
            target.SynonimID = SynonimID;
            target.RememberSelection(IsKey);
            target.WordCategory = WordCategory;
            target.Behaviour = Behaviour;
            target.NotPresent = NotPresent;
        }

        /// <summary>
        /// Only notifies subscribers; the object itself is left unchanged.
        /// </summary>
        public void Delete()
        {
            Deleting?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// False when the index is past the end, or when the word at that index is the input word,
        /// compared ignoring case. Example: input "TV" with outputs [tv, television] gives false
        /// for 0, true for 1 and false for 2.
        /// </summary>
        public bool CanRemoveOutputWord(int outputIndex)
        {
            if (OutputWords.Count <= outputIndex)
            {
                return false;
            }

            if (OutputWords[outputIndex].Equals(this.InputWord, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        #endregion Methods
    }
}
