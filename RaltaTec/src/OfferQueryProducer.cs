using System;
using System.Collections.Generic;
using GingerCore;
using RaltaTec.ZenlaToCore;

namespace RaltaTec
{
    /// <summary>
    /// This class is responsible for creating Price Master query lexems
    /// </summary>
    public class OfferQueryProducer
    {
        /// <summary>
        /// List of lexems
        /// </summary>
        private readonly List<WordInfo> _lstWordInfo = new List<WordInfo>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="srv">Service which will be used for calling all methods</param>
        public OfferQueryProducer(IOfferService srv)
        {
            Service = srv;
        }

        /// <summary>
        /// Throw (if not ignoring Changed event) the Changed event
        /// </summary>
        private void RaiseChangedEvent()
        {
            if (IgnoreChangeEvent)
            {
                return;
            }
            Changed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Throw Lexem Missing event
        /// </summary>
        /// <param name="value"></param>
        private void RaiseLexemMissingEvent(string value)
        {
            LexemMissing?.Invoke(this, new StringEventArgs(value));
        }

        /// <summary>
        /// Raise Changed event
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// When a user wants to add a lexem, which is not present in the search criteria
        /// OfferProducer throws this event
        /// </summary>
        public event EventHandler<StringEventArgs> LexemMissing;

        /// <summary>
        /// Service facade
        /// </summary>
        public IOfferService Service { get; }

        /// <summary>
        /// Skip to raise Changed event
        /// </summary>
        public bool IgnoreChangeEvent { get; set; }

        /// <summary>
        /// Count of lexems/words
        /// </summary>
        public int Count => _lstWordInfo.Count;

        /// <summary>
        /// Get Word info by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public WordInfo this[int index] => _lstWordInfo[index];

        /// <summary>
        /// Add a new strong lexem 
        /// </summary>
        /// <param name="lexem"></param>
        /// <param name="excepted"></param>
        public WordInfo AddLexemStrongly(string lexem, bool excepted = false)
        {
            if (string.IsNullOrEmpty(lexem))
            {
                return null;
            }
            // Search the lexem in the current listed lexems (Strongly and except are included)
            for (int i = 0; i < _lstWordInfo.Count; i++)
            {
                if (_lstWordInfo[i].OutputWords.Contains(lexem) && _lstWordInfo[i].Excepted == excepted)
                {
                    return null;
                }
            }
            // Create the words only if the word does not exist into the lexems
            WordInfo info = Service.Engine.ProduceWordInfo(lexem);
            info.Behaviour = InputLexemBehaviour.wholeWord;

            bool valid = true;
            if (!Service.OfferDocuments.IsLexemExistsInActiveDocuments(info.OutputWords.ToArray()))
            {
                RaiseLexemMissingEvent(info.InputWord);
                valid = false;
                info.NotPresent = true;
            }
            info.Excepted = excepted;
            _lstWordInfo.Add(info);
            info.SetSelectedWithEvent(valid);
            RaiseChangedEvent();
            info.SelectionChanged += Info_SelectionChanged;
            info.Deleting += Info_Deleting;
            return info; 
        }

        /// <summary>
        /// Add a partial lexem (begin)  use a special syntax '*'
        /// </summary>
        /// <param name="lexem"></param>
        /// <param name="excepted"></param>
        public WordInfo AddLexemPartialBegin(string lexem, bool excepted = false)
        {
            string[] foundLexemsFullNames = 
                Service.OfferDocuments.GetLexemsByTemplateFromActiveDocuments(lexem, false, false);

            bool valid = true;
            if (foundLexemsFullNames.Length == 0)
            {
                RaiseLexemMissingEvent(lexem);
                valid = false;
            }

            WordInfo info = new WordInfo(lexem)
            {
                State = WordInfoState.generated,
                Behaviour = InputLexemBehaviour.startWith
            };
            info.OutputWords.AddRange(foundLexemsFullNames);
            info.Excepted = excepted;
            _lstWordInfo.Add(info);
            info.SetSelectedSilence(valid);
            RaiseChangedEvent();
            info.SelectionChanged += Info_SelectionChanged;
            info.Deleting += Info_Deleting;
            return info;
        }

        /// <summary>
        /// Add strongly lexems
        /// </summary>
        /// <param name="lexems">Lexems</param>
        /// <param name="excepted">except lexems</param>
        public void AddLexemStrongly(string[] lexems, bool excepted)
        {
            for (int i = 0; i < lexems.Length; i++)
            {
                var lexem = lexems[i];
                if (string.IsNullOrEmpty(lexem))
                {
                    continue;
                }
                // Search the lexem in the current listed lexems (Strongly and except are included)
                bool exists = false;
                for (int l = 0; l < _lstWordInfo.Count; l++)
                {
                    if (_lstWordInfo[l].OutputWords.Contains(lexem) && _lstWordInfo[l].Excepted == excepted)
                    {
                        exists = true;
                        break;
                    }
                }
                // Create the words only if the word does not exist into the lexems
                if (!exists)
                {
                    WordInfo info = Service.Engine.ProduceWordInfo(lexem);
                    if (!Service.OfferDocuments.IsLexemExistsInActiveDocuments(info.OutputWords.ToArray()))
                    {
                        RaiseLexemMissingEvent(info.InputWord);
                        continue;
                    }
                    info.Excepted = excepted;
                    info.Behaviour = InputLexemBehaviour.wholeWord;
                    _lstWordInfo.Add(info);
                    info.SetSelectedWithEvent(false);
                    info.SelectionChanged += Info_SelectionChanged;
                    info.Deleting += Info_Deleting;
                }
            }
            RaiseChangedEvent();
        }

        /// <summary>
        /// Add a partial lexem (contains) use a special syntax '*'
        /// </summary>
        /// <param name="lexem"></param>
        /// <param name="excepted"></param>
        public WordInfo AddLexemPartialContains(string lexem, bool excepted = false)
        {
            string[] foundLexemsFullNames =
                Service.OfferDocuments.GetLexemsByTemplateFromActiveDocuments(lexem, true, false);

            if (foundLexemsFullNames.Length == 0)
            {
                RaiseLexemMissingEvent(lexem);
            }

            WordInfo info = new WordInfo(lexem)
            {
                State = WordInfoState.generated,
                Behaviour = InputLexemBehaviour.contains
            };
            info.OutputWords.AddRange(foundLexemsFullNames);
            info.Excepted = excepted;
            _lstWordInfo.Add(info);
            info.SetSelectedSilence(foundLexemsFullNames.Length > 0);
            RaiseChangedEvent();
            info.SelectionChanged += Info_SelectionChanged;
            info.Deleting += Info_Deleting;
            return info;
        }

        /// <summary>
        /// Add lexem into the collection
        /// </summary>
        /// <param name="lexem"></param>
        /// <param name="behaviour"></param>
        /// <param name="excepted"></param>
        public WordInfo AddLexem(string lexem, InputLexemBehaviour behaviour, bool excepted = false)
        {
            if (behaviour == InputLexemBehaviour.wholeWord)
            {
                return AddLexemStrongly(lexem, excepted);
            }
            else if (behaviour == InputLexemBehaviour.startWith)
            {
                return AddLexemPartialBegin(lexem, excepted);
            }
            else if (behaviour == InputLexemBehaviour.contains)
            {
                return AddLexemPartialContains(lexem, excepted);
            }
            return null;
        }

        /// <summary>
        /// Parse the lexem behavior by the special syntax '*' and add the lexem
        /// </summary>
        /// <param name="lexem"></param>
        /// <param name="excepted"></param>
        public WordInfo AddLexem(string lexem, bool excepted)
        {
            string outputLexem = lexem;
            // Special lexems we not adding
            if(lexem.Length == 1)
            {
                char ch = lexem[0];
                if(char.IsSeparator(ch))
                {
                    return null;
                }
                if(char.IsPunctuation(ch))
                {
                    return null;
                }
            }
            InputLexemBehaviour behaviour = InputLexemBehaviour.wholeWord;
            // Behaviors
            if (lexem.StartsWith("*") && lexem.EndsWith("*"))
            {
                // Contain
                outputLexem = lexem.Substring(1, lexem.Length - 2);
                behaviour = InputLexemBehaviour.contains;
            }
            else if (lexem.EndsWith("*"))
            {
                // Starts with
                outputLexem = lexem.Substring(0, lexem.Length - 1);
                behaviour = InputLexemBehaviour.startWith;
            }
            else if (lexem.StartsWith("*"))
            {
                // Ends with
                outputLexem = lexem.Substring(1);
                behaviour = InputLexemBehaviour.contains;
            }
            return AddLexem(outputLexem, behaviour, excepted);
        }

        /// <summary>
        /// A user has selected a word directly or exclude (in the child User Control)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Info_SelectionChanged(object sender, EventArgs e)
        {
            RaiseChangedEvent();
        }

        /// <summary>
        /// A user has selected lexem and ask delete the lexem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Info_Deleting(object sender, EventArgs e)
        {
            WordInfo info = sender as WordInfo;
            if(_lstWordInfo.Contains(info))
            {
                _lstWordInfo.Remove(info);
                RaiseChangedEvent();
            }
        }

        /// <summary>
        /// Remove lexem from the collection by index
        /// </summary>
        /// <param name="index">Index</param>
        public void Remove(int index)
        {
            if(index < 0 || index >= _lstWordInfo.Count)
            {
                return;
            }
            _lstWordInfo.RemoveAt(index);
            RaiseChangedEvent();
        }

        /// <summary>
        /// Remove lexem from the collection
        /// </summary>
        /// <param name="info">Lexem to remove</param>
        public void Remove(WordInfo info)
        {
            if(!_lstWordInfo.Contains(info))
            {
                return;
            }
            _lstWordInfo.Remove(info);
            RaiseChangedEvent();
        }

        /// <summary>
        /// Change word info by index
        /// </summary>
        /// <param name="index"></param>
        public void ChangeWordInfo(int index)
        {
            if(Service.EditWordInfoDialog(_lstWordInfo[index]))
                RaiseChangedEvent();
        }

        /// <summary>
        /// Change selection state by row index
        /// </summary>
        /// <param name="index">Index of lexem</param>
        public void ChangeSelection(int index)
        {
            if(index < 0 || index >= _lstWordInfo.Count)
            {
                return;
            }
            _lstWordInfo[index].SetSelectedWithEvent(!_lstWordInfo[index].Selected);
        }

        /// <summary>
        /// Check exists lexem in the collection
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool Contains(WordInfo info)
        {
            return _lstWordInfo.Contains(info);
        }

        /// <summary>
        /// Clear all word info
        /// </summary>
        public void Clear()
        {
            _lstWordInfo.Clear();
            RaiseChangedEvent();
        }

        /// <summary>
        /// Get selected lexems
        /// </summary>
        /// <returns>[[lexem1,...],[lexem2,...]...]</returns>
        public string[][] GetSelectLexems()
        {
            SelectionWords res = new SelectionWords();
            for (int i = 0; i < _lstWordInfo.Count; i++)
            {
                if (!_lstWordInfo[i].Excepted && _lstWordInfo[i].Selected)
                {
                    res.AddWordInfo(_lstWordInfo[i]);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Get excepets lexems
        /// </summary>
        /// <returns>[[lexem1,...],[lexem2,...]...]</returns>
        public string[][] GetExceptLexems()
        {
            SelectionWords res = new SelectionWords();
            for (int i = 0; i < _lstWordInfo.Count; i++)
            {
                if (_lstWordInfo[i].Excepted && _lstWordInfo[i].Selected)
                {
                    res.AddWordInfo(_lstWordInfo[i]);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Execute query lexems 
        /// </summary>
        public void Execute()
        {
            IgnoreChangeEvent = false;
            RaiseChangedEvent();
        }
    }
}
