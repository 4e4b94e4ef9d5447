using System;
using System.Collections.Generic;

namespace RaltaTec.ZenlaToCore
{
    //This class acts as main object in name parser model
    //1st: It splits name into lexems
    //to detect combinations, which should be accounted as a whole
    //creates list of words for user selection
    //keeps boundaries between preparation stage and semantic engine
    //by putting words list in wordsDictionary. This class sends this list to it and receive the
    //results of lexem interpretation.
    //keeps references to objects, which are need to perform core parser actions - like 
    //parser, semantic engine, indexing manager
    //also it has own method ChangeWordInfoSelection
    //exceptTitleID - id of the object, which should be excepted from adding to exceptedObjectsCollection
    //when end of searching will performed - method must check does it found the same object or not
    public class NameProcessor
    {
        #region Fields
        Object _exceptedTitleID;
        String _inputName;
        List<String> _wordsList;
        WordsCollection _wordsCollection;
        WordInfoCollection _wordInfosList;

        NameParser _parser;
        SemanticEngine _semanticEmgine;
        WordsTableIndexManager _targetIndexManager;
        int _minMeansLength;
        #endregion Fields

        #region Events
        //Event notifies, that #content has been changed
        public event EventHandler ContentChanged;
        //Event arises, when wordInfo isn't modified - only changes the state
        public event EventHandler<WordInfoEventArgs> WordInfoChanged;
        //Event, that notifies about changes of the states, like after ChangeSelection
        //This event used by two procedures - SelectionWords and ParsingStringControl
        //to track the new changes - changes, which doesn't come from them
        public event EventHandler<WordInfoEventArgs> WordInfoSelectionChanged;
        //This event notifies, that WordInfos has been realy created in WordInfosList
        //and now can be modified by external objects
        public event EventHandler CheckWordInfosRequied;
        #endregion Events

        #region Event methods
        void raiseCheckWordInfosRequied()
        {
            EventHandler handler = this.CheckWordInfosRequied;
            if (handler != null) { handler(this, new EventArgs()); }
        }
        void raiseChangedEvent()
        {
            EventHandler handler = this.ContentChanged;
            if (handler != null) { handler(this, new EventArgs()); }
        }
        void raiseWordInfoSelectionChanged(WordInfo wi)
        {
            EventHandler<WordInfoEventArgs> handler = this.WordInfoSelectionChanged;
            if (handler != null) { handler(this, new WordInfoEventArgs(wi)); }
        }
        #endregion Event methods

        #region Constructors
        public NameProcessor()
        {
            _wordsList = new List<string>();
            _wordsCollection = new WordsCollection();
            _wordInfosList = new WordInfoCollection();
        }
        #endregion Constructors

        #region Service methods
        void setName(String value)
        {
            _inputName = value;
            //clear all collections - want to renew, there is nothing else to do
            _wordsList.Clear();
            _wordsCollection.Clear();
            _wordInfosList.Clear();

            if (String.IsNullOrEmpty(_inputName))
            {
                //if no input - change content and return
                raiseChangedEvent();
                return;
            }

            String[] lexems = _parser.Split(_inputName, false);

            //Die Reihenfolge der WOrter nicht ändern!!!
            //Преобразуем входную строку на основании семантического движка
            String[] resultLexems = Engine.JoinPhrases(lexems);

            _wordsList.AddRange(resultLexems);
            _wordsCollection.AddRange(resultLexems);

            //now define wordsInfos
            for (int i = 0; i < _wordsCollection.Count; i++)
            {
                WordInfo wi = Engine.ProduceWordInfo(_wordsCollection[i]);
                wi.InputWord = _wordsCollection[i];
                //Add wordInfo to the wordInfoCollection
                _wordInfosList.Add(wi);
            }
            raiseCheckWordInfosRequied();
            raiseChangedEvent();
        }
        #endregion Service methods

        #region Properties
        //ExceptTitle - if during checking with regular expression output title matches (we search duplicates)
        public object ExceptedTitleID
        {
            get { return _exceptedTitleID; }
            set { _exceptedTitleID = value; }
        }

        public NameParser Parser
        {
            set { _parser = value; }
            get { return _parser; }
        }
        
        public SemanticEngine Engine
        {
            get { return _semanticEmgine; }
            set { _semanticEmgine = value; }
        }

        public WordsTableIndexManager TargetIndexManager
        {
            get { return _targetIndexManager; }
            set { _targetIndexManager = value; }
        }

        public String NameInput
        {
            set { setName(value); }
            get { return _inputName; }
        }
        public WordInfoCollection WordInfosList
        {
            get { return _wordInfosList; }
        }
        public int MinMeansLength
        {
            get { return _minMeansLength; }
            set { _minMeansLength = value; }
        }
        #endregion Properties

        #region Public methods
        internal void raiseWordInfoChanged(WordInfo info)
        {
            EventHandler<WordInfoEventArgs> handler = this.WordInfoChanged;
            if (handler != null) { handler(this, new WordInfoEventArgs(info)); }
        }

        public void Reset()
        {
            setName(this._inputName);
        }

        public WordsCollection GetWordsCollection()
        {
            return _wordsCollection;
        }
        //returns indexes of wordInfos, which has been selected
        //when searching this selection is used
        public String[][] GetSelectionArray()
        {
            SelectionWords selWords = new SelectionWords();
            for (int i = 0; i < _wordInfosList.Count; i++)
            {
                if (_wordInfosList[i].Selected) { selWords.AddWordInfo(_wordInfosList[i]); }
            }
            return selWords.ToArray();
        }
        //returns all the words in the input string
        public String[] GetAllWords()
        {
            return _wordsList.ToArray();
        }
        public WordInfo GetDetectedWordInfo(String inputWord)
        {
            for (int i = 0; i < WordInfosList.Count; i++)
            {
                if (WordInfosList[i].InputWord.Equals(inputWord, StringComparison.CurrentCultureIgnoreCase))
                {
                    return WordInfosList[i];
                }
            }
            return null;
        }
        //sets selection for wordInfo by inputWord presented in wordInfo
        public void SetWordSelection(string word, bool value)
        {
            for (int i = 0; i < _wordInfosList.Count; i++)
            {
                if (_wordInfosList[i].InputWord.Equals(word, StringComparison.CurrentCultureIgnoreCase))
                {
                    _wordInfosList[i].SetSelectedSilence(value);
                    raiseWordInfoChanged(_wordInfosList[i]);
                }
            }
        }
        //autokeys - true if at wordSelection stage autokeys mode is set
        public void SetWordInfoSelected(bool autoKeys)
        {
            for (int i = 0; i < _wordInfosList.Count; i++)
            {
                //default
                _wordInfosList[i].SetSelectedSilence(false);
                //Is the word info requied - select it anyway
                if (_wordInfosList[i].State == WordInfoState.requied) { _wordInfosList[i].SetSelectedSilence(true); continue; }
                //Или, если слово заблокировано - это означает, что оно задетектировано
                //и было использовано в регулярном выражении или по ограничениям
                //избегаем таких слов, когда идет поиск
                if (_wordInfosList[i].State == WordInfoState.locked) { _wordInfosList[i].SetSelectedSilence(false); continue; }
                //На этом этапе предусмотрено, что выделение происходит автоматически
                //Т.е. то, что было выделено руками - уже не используется
                //Сначала нужно проверить, будет ли слово учитываться при поиске
                //Если хотя бы один из альтернативных вариантов присутствует в собственно
                //индексе или детектируется из него через синонимы, тогда находится
                //Если же ни одного варианта не найдено, тогда выделение ставится априорно:
                //для индикаторов - по ключам, для слов - по выделению
                _wordInfosList[i].NotPresent = true;
                for (int j = 0; j < _wordInfosList[i].OutputWords.Count; j++)
                {
                    String op = _wordInfosList[i].OutputWords[j];
                    if (TargetIndexManager.WordExists(op))
                    {
                        //Mark as present
                        _wordInfosList[i].NotPresent = false;
                        //In autokeys mode the word info is selected when it meets the minimum length
                        if (autoKeys)
                        {
                            if (_wordInfosList[i].OutputWords[j].Length < MinMeansLength) break;
                            _wordInfosList[i].SetSelectedSilence(true);
                            break;
                        }
                        //if autokeys is not set - selection follows the lexem Key state
                        _wordInfosList[i].SetSelectedSilence(_wordInfosList[i].IsKey);
                        break;
                    }
                }
            }
        }
        //Select or deselect wordInfo
        public void ChangeWordInfoSelection(WordInfo wi)
        {
            if (wi == null) { return; }
            if (_wordInfosList.Contains(wi))
            {
                wi.SetSelectedWithEvent(!wi.Selected);
                raiseWordInfoSelectionChanged(wi);
            }
        }

        //true if nothing was selected
        public bool SelectionIsEmpty()
        {
            for (int i = 0; i < this.WordInfosList.Count; i++)
            {
                if (this.WordInfosList[i].Selected) { return false; }
            }
            return true;
        }
        #endregion Public methods
    }
}
