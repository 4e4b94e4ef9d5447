/*
 * Splits an input product name into words and keeps one WordInfo per distinct word. It also keeps
 * extra words the user marked as exceptions or selections. Setting InputName rebuilds the word
 * dictionary and the ordered word list, using the service's default parser and the service engine.
 * AddException, AddSelection and ClearExceptions change the extra-word list and then rebuild by
 * reassigning the current name. Selection and content changes of any WordInfo are passed on as one
 * SelectionChanged event. The selected words are read back split into plain selection words and
 * exception words.
 */
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    public class OfferNameProducer
    {
        private NameParser _parser;
        private string _inputName;
        /// <summary>
        /// Words of the current name in parser order, followed by extra words that are not already
        /// in the name; if the parser returns a word twice, it appears twice here but only once in
        /// _dict.
        /// </summary>
        private string[] _lexems;

        /// <summary>
        /// Keys compare case-insensitively under the current culture, so "Milk" and "milk" share
        /// one WordInfo; every entry of _lexems is a key here.
        /// </summary>
        private Dictionary<string, WordInfo> _dict = new Dictionary<string, WordInfo>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Extra words survive a change of InputName and are merged into _dict on every rebuild;
        /// their Excepted flag tells exceptions apart from added selections.
        /// </summary>
        private WordInfoCollection _exceptWords = new WordInfoCollection();

        public OfferNameProducer(IOfferService srv)
        {
            _lexems = new string[0];
            this.Service = srv;
            // The parser is taken once here and kept for the life of this instance.
            _parser = Service.GetDefaultParser();
        }

        public IOfferService Service { get; }

        public String InputName
        {
            get => _inputName; 
            set
            {
                SetInputName(value);
            }
        }
        
        private void RaiseSelectionChangedEvent()
        {
            SelectionChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler SelectionChanged;
        public event EventHandler InputNameChanged;

        private void ClearExists()
        {
            // Unhooks every entry before the dictionary is dropped, so discarded WordInfos stop
            // raising SelectionChanged here; for extra words these handlers were never attached,
            // so removing them does nothing.
            foreach (var k in _dict.Keys)
            {
                _dict[k].SelectionChanged -= Info_SelectionChanged;
                _dict[k].ContentChanged -= Info_ContentChanged;
            }
            _dict.Clear();
            _lexems = new string[0];
        }

        private void SetInputName(string value)
        {
            // Clears first, so a null or empty name leaves no words at all, not even the extra
            // words.
            ClearExists();
            _inputName = value;

            if (!String.IsNullOrEmpty(_inputName))
            {
                var list = new List<string>(_parser.Split(_inputName, false));

                foreach (var s in list)
                {
                    // Repeated words get one WordInfo, while the list keeps every occurrence.
                    if (!_dict.ContainsKey(s))
                    {
                        WordInfo info = Service.Engine.ProduceWordInfo(s);
                        _dict.Add(s, info);
                        info.SelectionChanged += Info_SelectionChanged;
                        info.ContentChanged += Info_ContentChanged;
                    }
                }

                foreach(var w in _exceptWords)
                {
                    // An extra word already found in the name is skipped, so the name's own
                    // WordInfo stands for it; with the name "red box" and the exception "box", the
                    // lexems stay [red, box] and the exception's Excepted flag is not used for
                    // "box".
                    if(!_dict.ContainsKey(w.InputWord))
                    {
                        _dict.Add(w.InputWord, w);
                        list.Add(w.InputWord);
                    }
                }

                _lexems = list.ToArray();
            }
            else
            {
                _lexems = new string[0];
            }

            // Raised on every rebuild, including the ones triggered by AddException, AddSelection
            // and ClearExceptions.
            InputNameChanged?.Invoke(this, new EventArgs());
        }

        private void Info_ContentChanged(object sender, EventArgs e)
        {
            RaiseSelectionChangedEvent();
        }

        private void Info_SelectionChanged(object sender, EventArgs e)
        {
            RaiseSelectionChangedEvent();
        }

        public String[] GetLexems()
        {
            // Returns the internal array itself, so a caller who changes it alters this instance's
            // list until the next rebuild.
            return _lexems;
        }

        /// <summary>
        /// With exceptDuplicates, returns one WordInfo per distinct word in dictionary order;
        /// otherwise one per lexem, so a repeated word yields the same WordInfo object at each of
        /// its positions.
        /// </summary>
        public WordInfo[] GetWordInfos(bool exceptDuplicates)
        {
            if(exceptDuplicates)
            {
                WordInfo[] infos = new WordInfo[_dict.Count];
                _dict.Values.CopyTo(infos, 0);
                return infos;
            }
            else
            {
                WordInfo[] infos = new WordInfo[_lexems.Length];
                for(int i = 0; i < _lexems.Length; i++)
                {
                    infos[i] = _dict[_lexems[i]];
                }
                return infos;
            }
        }

        public string[][] GetSelectLexems()
        {
            SelectionWords dict = new SelectionWords();

            foreach (var k in _dict.Keys)
            {
                // Only selected words that are not exceptions are taken; selected exceptions go to
                // GetExceptLexems instead.
                if (_dict[k].Selected && !_dict[k].Excepted)
                {
                    dict.AddWordInfo(_dict[k]);
                }
            }

            return dict.ToArray();
        }

        public string[][] GetExceptLexems()
        {
            SelectionWords dict = new SelectionWords();

            foreach (var k in _dict.Keys)
            {
                if (_dict[k].Selected && _dict[k].Excepted)
                {
                    dict.AddWordInfo(_dict[k]);
                }
            }

            return dict.ToArray();
        }


        /// <summary>
        /// Возвращает TRUE если слово содержиться в словарных словарях
        /// </summary>
        public bool ContainsInWordInfos(string lexem)
        {
            // Checks the input words by case-insensitive key first, then searches the OutputWords
            // of every word.
            if (_dict.ContainsKey(lexem))
            {
                return true;
            }
            else
            {
                foreach(var w in _dict.Values)
                {
                    if(w.OutputWords.Contains(lexem))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Добавляет слово в исключения
        /// </summary>
        public void AddException(string lexem)
        {
            // A word already kept as an exception or as a selection is not added again, so
            // AddException cannot turn an added selection into an exception.
            if(!_exceptWords.Exists(lexem))
            {
                var info = Service.Engine.ProduceWordInfo(lexem);
                info.Excepted = true;
                _exceptWords.Add(info);
                info.SelectionChanged += WordInfo_SelectionChanged;
                info.SetSelectedSilence(true);
                // Reassigns the current name to merge the new word into _dict and _lexems; this
                // also raises InputNameChanged.
                this.SetInputName(_inputName);
            }
        }


        /// <summary>
        /// Добавляет слово для выделения
        /// </summary>
        public void AddSelection(string lexem)
        {
            if (!_exceptWords.Exists(lexem))
            {
                var info = Service.Engine.ProduceWordInfo(lexem);
                info.Excepted = false;
                _exceptWords.Add(info);
                info.SelectionChanged += WordInfo_SelectionChanged;
                info.SetSelectedSilence(true);
                this.SetInputName(_inputName);
            }
        }

        public void ClearExceptions()
        {
            // Drops all extra words, exceptions and selections alike, before the rebuild.
            _exceptWords.Clear();
            this.SetInputName(_inputName);
        }

        private void WordInfo_SelectionChanged(object sender, EventArgs e)
        {
            RaiseSelectionChangedEvent();
        }
    }

}
