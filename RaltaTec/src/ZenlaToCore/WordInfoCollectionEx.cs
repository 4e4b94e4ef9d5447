/*
 * Keeps a list of WordInfo items wired to their events. Selecting a word also sets the same
 * selection on every other entry whose output words contain that word. Item events are forwarded
 * as SelectionChanged and ContentChanged, and CollectionChanged reports list changes, raised once
 * for each bulk operation. The selection is exported as arrays of output words, split by the
 * Excepted flag.
 */
using GingerCore;
using System;
using System.Collections.Generic;

namespace RaltaTec.ZenlaToCore
{
    public class WordInfoCollectionEx : WordInfoCollection
    {
        public event EventHandler<WordInfoEventArgs> SelectionChanged;
        public event EventHandler<WordInfoEventArgs> ContentChanged;
        public event EventHandler CollectionChanged;

        /// <summary>
        /// Set only during AddRange, so that its Add calls raise no CollectionChanged of their own.
        /// </summary>
        bool _ignoreCollectionChanghed = false;

        private void Wi_ContentChanged(object sender, EventArgs e)
        {
            if (IgnoreChangeEvent) return;
            if (ContentChanged != null)
            {
                ContentChanged(this, new WordInfoEventArgs((WordInfo)sender));
            }
        }

        public bool IgnoreChangeEvent { get; set; }
        
        /// <summary>
        /// Uses the changed item's InputWord. Selecting "steel" sets the same state on every other
        /// entry whose OutputWords include "steel". The change goes through SetSelectedSilence so
        /// it does not come back here.
        /// </summary>
        private void WordInfo_SelectionChanged(object sender, EventArgs e)
        {
            if (IgnoreChangeEvent) return;

            WordInfoEventArgs args = new WordInfoEventArgs((WordInfo)sender);            
            string inputWord = args.Info.InputWord;
            bool state = args.Info.Selected;

            foreach(WordInfo wi in this)
            {
                if(wi != args.Info)
                {
                    if(wi.OutputWords.Contains(inputWord))
                    {
                        wi.SetSelectedSilence(state);
                    }
                }
            }

            if (SelectionChanged != null)
            {
                SelectionChanged(this, args);
            }            
        }
               
        public bool IsAnyWordSelected()
        {
            foreach (WordInfo info in this)
            {
                if (info.Selected) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns one array of output words for each selected entry that is not Excepted, in list
        /// order. ToExceptionArray takes the selected Excepted entries, so the two never share an
        /// entry.
        /// </summary>
        public string[][] ToSelectionArray()
        {
            List<WordInfo> exp = new List<WordInfo>();
            for(int i = 0; i < this.Count; i++)
            {
                if (this[i].Selected && !this[i].Excepted)
                        exp.Add(this[i]);
            }

            string[][] retvalue = new string[exp.Count][];
            for (int i = 0; i < exp.Count; i++)
            {
                retvalue[i] = exp[i].OutputWords.ToArray();
            }
            return retvalue;
        }

        public string[][] ToExceptionArray()
        {
            List<WordInfo> exp = new List<WordInfo>();
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Selected && this[i].Excepted)
                    exp.Add(this[i]);
            }

            string[][] retvalue = new string[exp.Count][];
            for (int i = 0; i < exp.Count; i++)
            {
                retvalue[i] = exp[i].OutputWords.ToArray();
            }
            return retvalue;
        }

        public WordInfoCollectionEx()
        {
        }

        public WordInfoCollectionEx(WordInfo[] wordInfos)
        {
            this.AddRange(wordInfos);
            for (int i = 0; i < this.Count; i++)
            {
                this[i].SelectionChanged -= new EventHandler(WordInfo_SelectionChanged);
                this[i].SelectionChanged += new EventHandler(WordInfo_SelectionChanged);
            }
        }

        public new void Add(WordInfo wi)
        {
            base.Add(wi);
            wi.SelectionChanged += new EventHandler(WordInfo_SelectionChanged);
            wi.ContentChanged += new EventHandler(Wi_ContentChanged);
            if (!_ignoreCollectionChanghed)
            {
                if (CollectionChanged != null) CollectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Suppresses all events while adding and then restores the previous IgnoreChangeEvent
        /// value. CollectionChanged is raised once, even when winfos is empty.
        /// </summary>
        public new void AddRange(WordInfo[] winfos)
        {
            bool lastState = IgnoreChangeEvent;
            IgnoreChangeEvent = true;
            _ignoreCollectionChanghed = true;
            for (int i = 0; i < winfos.Length; i++)
            {
                Add(winfos[i]);
            }
            _ignoreCollectionChanghed = false;
            IgnoreChangeEvent = lastState;
            if (CollectionChanged != null) CollectionChanged(this, new EventArgs());
        }

        public void Reset(WordInfo[] winfos)
        {
            Clear();
            AddRange(winfos);
        }


        /// <summary>
        /// Handlers are detached before the items are removed. Removing a new delegate works
        /// because delegates with the same target and method compare equal.
        /// </summary>
        public new void Clear()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].SelectionChanged -= new EventHandler(WordInfo_SelectionChanged);
                this[i].ContentChanged -= new EventHandler(Wi_ContentChanged);
            }
            base.Clear();
            if (CollectionChanged != null) CollectionChanged(this, new EventArgs());
        }

        public void ResetProductFilter(GingerCore.ProductLexemFilter filter)
        {
            filter.SetFilteredLexems(this.ToSelectionArray(), null);
        }
    }
}
