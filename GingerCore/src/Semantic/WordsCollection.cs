using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace GingerCore.Semantic
{
    /// <summary>
    /// Класс расширяющий обычную коллекцию строк. 
    /// Добавлен контроль на дополнительный режим - не добавлять дубликаты слов
    /// содержит свой компаратор - так же как Contains - не зависим от регистра событие при добавлении слова
    /// </summary>
    public class WordsCollection : StringCollection
    {
        //used to detect if the content of the string collection has been changed..
        private bool _modified;

        //used to check if any type of events should be raised
        private bool _withEvents;


        private void raiseCollectionChangedEvent()
        {
            if (!_withEvents) { return; }
            EventHandler eh = CollectionChanged;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }

        private void raiseWordAddEvent(string word)
        {
            if (!_withEvents) { return; }
            EventHandler<StringEventArgs> eh = WordAdded;
            if (eh != null)
            {
                eh(this, new StringEventArgs(word));
            }
        }

        private void raiseWordRemoved(string word)
        {
            if (!_withEvents) { return; }
            EventHandler<StringEventArgs> eh = WordRemoved;
            if (eh != null)
            {
                eh(this, new StringEventArgs(word));
            }
        }

        private void setValues(string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (!Contains(words[i]))
                {
                    Add(words[i]);
                }
            }
        }

        public WordsCollection()
        {

        }

        public WordsCollection(string[] items)
        {
            setValues(items);
        }

        /// <summary>
        /// Проверяет наличие элемента в списке
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public new bool Contains(string item)
        {
            return indexOfIgnoreCase(item) >= 0;
        }

        private int indexOfIgnoreCase(string item)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Equals(item, StringComparison.CurrentCultureIgnoreCase)) { return i; }
            }
            return -1;
        }

        public int Check(string[] inputLexems)
        {
            int c = 0;
            foreach (string s in inputLexems)
            {
                if (this.Contains(s)) { c++; }
            }
            return c;
        }

        /// <summary>
        /// Добавляет слово в коллекцию - если такое слово существует - не добавляем.
        /// Если же не существует - добавляем.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public new int Add(string value)
        {
            if (Contains(value))
            {
                return -1;
            }
            else
            {
                int index = base.Add(value);
                _modified = true;
                raiseCollectionChangedEvent();
                raiseWordAddEvent(value);
                return index;
            }
        }

        public new void AddRange(string[] items)
        {
            setValues(items);
            _modified = true;
            raiseCollectionChangedEvent();
        }

        public new void Clear()
        {
            base.Clear();
            _modified = true;
            raiseCollectionChangedEvent();
        }

        /// <summary>
        /// Удаляет слово
        /// </summary>
        /// <param name="value"></param>
        public new void Remove(string value)
        {
            int index = indexOfIgnoreCase(value);
            if (index >= 0)
            {
                base.RemoveAt(index);
                _modified = true;
                raiseCollectionChangedEvent();
                raiseWordRemoved(value);
            }
        }

        public new void RemoveAt(int index)
        {
            if (index >= 0 && index < this.Count)
            {
                base.RemoveAt(index);
                _modified = true;
                raiseCollectionChangedEvent();
            }
        }

        public string[] ToArray()
        {
            string[] rslt = new string[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                rslt[i] = this[i];
            }
            return rslt;
        }

        /// <summary>
        /// An event raised when any type of changes occurs in the collection
        /// </summary>
        public event EventHandler CollectionChanged;

        /// <summary>
        /// An event raised when a word was added to the collection
        /// </summary>
        public event EventHandler<StringEventArgs> WordAdded;

        /// <summary>
        /// An event raised when a word was removed from the collection
        /// </summary>
        public event EventHandler<StringEventArgs> WordRemoved;

        public void AcceptChanges()
        {
            _modified = false;
        }

        public string ToSerializeString(char delimeter)
        {
            List<string> lst = new List<string>(this.Count);
            for (int i = 0; i < this.Count; i++)
            {
                lst.Add(this[i]);
            }
            lst.Sort(StringComparer.CurrentCultureIgnoreCase);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lst.Count; i++)
            {
                sb.Append(delimeter);
                sb.Append(lst[i]);
                sb.Append(delimeter);
            }
            return sb.ToString();
        }

        public string ToDisplayString(string delimeter)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0) { sb.Append(delimeter); }
                sb.Append(this[i]);
            }
            return sb.ToString();
        }

        public void ReadFromSerializeString(string value, char delimeter)
        {
            string[] ss = value.Split(new char[] { delimeter }, StringSplitOptions.RemoveEmptyEntries);
            this.Clear();
            this.AddRange(ss);
        }

        public bool Modified
        {
            get
            {
                return _modified;
            }
        }

        public bool WithEvents
        {
            get
            {
                return _withEvents;
            }
            set
            {
                _withEvents = value;
            }
        }

    }
}
