/*
 * Keeps strings unique under a case-insensitive current-culture comparison, on top of
 * StringCollection, whose Contains, Add, Clear, Remove and RemoveAt are hidden with new rather
 * than overridden, so calls made through a StringCollection reference skip the duplicate check,
 * the flag and the events. Each change made through these members sets a modified flag that stays
 * set until AcceptChanges, and raises events only while WithEvents is true. Words round-trip
 * through a sorted, delimited string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using GingerCore;

namespace RaltaTec.ZenlaToCore
{
    public class WordsCollection : StringCollection
    {
        /// <summary>
        /// The constructor's adds also set this flag, and only AcceptChanges clears it.
        /// </summary>
        bool _modified;
        bool _withEvents;
        public event EventHandler CollectionChanged;
        public event EventHandler<StringEventArgs> WordAdded;
        public event EventHandler<StringEventArgs> WordRemoved;
        private void raiseCollectionChangedEvent()
        {
            if (!_withEvents) return;
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new EventArgs());
            }
        }
        private void raiseWordAddEvent(string word)
        {
            if (!_withEvents) return;
            if (this.WordAdded != null)
            {
                this.WordAdded(this, new StringEventArgs(word));
            }
        }
        private void raiseWordRemoved(string word)
        {
            if (!_withEvents) return;
            if (this.WordRemoved != null)
            {
                this.WordRemoved(this, new StringEventArgs(word));
            }
        }
        /// <summary>
        /// Goes through this class's Add, so each new word raises its own events and a word already
        /// present in any case is skipped.
        /// </summary>
        private void setValues(string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (!this.Contains(words[i]))
                {
                    this.Add(words[i]);
                }
            }
        }
        public WordsCollection() : base() { }
        /// <summary>
        /// Events are still off here, but any added word sets Modified, so a collection built from
        /// a non-empty array reports changes.
        /// </summary>
        public WordsCollection(string[] items) : base()
        {
            setValues(items);
        }
        public new bool Contains(string item)
        {
            for (int i = 0; i < base.Count; i++)
	        {
                if (this[i].Equals(item, StringComparison.CurrentCultureIgnoreCase)) return true;
	        }
            return false;
        }
        /// <summary>
        /// An empty array or an empty collection gives false, and ExistsAny differs only in which
        /// side calls Equals.
        /// </summary>
        public bool ContainsAny(string[] items)
        {
            for (int i = 0; i < this.Count; i++)
            {
                for (int j = 0; j < items.Length; j++)
                {
                    if (this[i].Equals(items[j], StringComparison.CurrentCultureIgnoreCase)) return true;
                }
            }
            return false;
        }
        public bool ExistsAny(string[] items)
        {
            for (int i = 0; i < this.Count; i++)
            {
                for (int j = 0; j < items.Length; j++)
                {
                    if (items[j].Equals(this[i], StringComparison.CurrentCultureIgnoreCase)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A duplicate returns -1 without setting the flag or raising events; otherwise
        /// CollectionChanged is raised before WordAdded.
        /// </summary>
        public new int Add(string value)
        {
            if (this.Contains(value)) return -1;
            int result = base.Add(value);
            _modified = true;
            this.raiseCollectionChangedEvent();
            this.raiseWordAddEvent(value);
            return result;
        }
        /// <summary>
        /// Sets Modified and raises one more CollectionChanged even if every item was a duplicate.
        /// </summary>
        public void AddRange(string[] items)
        {
           this.setValues(items);
            _modified = true;
            this.raiseCollectionChangedEvent();
        }
        /// <summary>
        /// Raises CollectionChanged even when the collection is already empty, and raises no
        /// WordRemoved.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            _modified = true;
            this.raiseCollectionChangedEvent();
        }
        /// <summary>
        /// Removes the first match only, and WordRemoved carries the argument, so removing "ROSE"
        /// where "Rose" is stored reports "ROSE".
        /// </summary>
        public new void Remove(string value)
        {
            if (this.Contains(value))
            {
                for (int i = 0; i < base.Count; i++)
                {
                    if (this[i].Equals(value, StringComparison.CurrentCultureIgnoreCase)) { base.RemoveAt(i); break; }
                }
                _modified = true;
                this.raiseCollectionChangedEvent();
                this.raiseWordRemoved(value);
            }
        }
        /// <summary>
        /// An index outside 0..Count-1 is ignored rather than passed to the base method, and no
        /// WordRemoved is raised.
        /// </summary>
        public new void RemoveAt(int index)
        {
            if (index >= 0 && index < this.Count)
            {
                base.RemoveAt(index);
                _modified = true;
                this.raiseCollectionChangedEvent();
            }
        }
        public string[] ToArray()
        {
            string[] result = new string[Count];
            for (int i = 0; i < this.Count; i++)
            {
                result[i] = this[i];
            }
            return result;
        }
        public void AcceptChanges()
        {
            _modified = false;
        }
        /// <summary>
        /// Each word is wrapped in the delimiter on both sides, so "b" and "A" with '|' give
        /// "|A||b|", and an empty collection gives "".
        /// </summary>
        public string ToSerializeString(char delimeter)
        {
            List<string> lt = new List<string>(this.Count);
            
            for (int i = 0; i < this.Count; i++)
            {
                lt.Add(this[i]);
            }
            lt.Sort(StringComparer.CurrentCultureIgnoreCase);
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < lt.Count; i++)
            {
                builder.Append(delimeter);
                builder.Append(lt[i]);
                builder.Append(delimeter);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Keeps insertion order and puts the delimiter only between words, so "b" and "A" with ",
        /// " give "b, A".
        /// </summary>
        public string ToDisplayString(string delimeter)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < this.Count; i++)
            {
                builder.Append(this[i]);
                if (i < Count - 1) builder.Append(delimeter);
            }
            return builder.ToString();
        }
        /// <summary>
        /// RemoveEmptyEntries drops the empty pieces between doubled delimiters, so "|A||b|" reads
        /// back as "A" and "b", and a word that holds the delimiter comes back split.
        /// </summary>
        public void ReadFromSerializeString(string value, char delimeter)
        {
            string[] items = value.Split(new char[] {delimeter}, StringSplitOptions.RemoveEmptyEntries);
            this.Clear();
            this.AddRange(items);
        }
        public bool Modified { get { return _modified; } }
        public bool WithEvents { get { return _withEvents; } set { _withEvents = value; } }
    }
}
