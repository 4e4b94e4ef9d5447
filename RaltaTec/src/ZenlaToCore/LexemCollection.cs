/*
 * Keeps Lexem objects in a list in insertion order, with an optional index that maps each value,
 * ignoring case, to the lexems that carry it. Add and Remove keep the index in step only while
 * Indexed is true, and setting Indexed rebuilds it from the list. Lookups by value use an index
 * key when one exists; otherwise they scan the list under the current culture, ignoring case. The
 * whole list can also be written to and read from one delimited string.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GingerCore;

namespace RaltaTec.ZenlaToCore
{
	//текст или совокупность лексем
	public class LexemCollection : ICollection<Lexem>
	{
		#region fields
		List<Lexem> _lst;
		/// <summary>
		/// Each key is a lexem Value, and each entry lists the lexems with that value in insertion
		/// order. It is filled only while Indexed is true, so otherwise it stays empty and
		/// IndexExists and GetUnique report nothing.
		/// </summary>
		SortedDictionary<string, List<Lexem>> _dict;//вспомогательный для индексации, может быть пустым
		bool _allowDuplicates = true;
		bool _indexed;//нужна ли индексация
		#endregion
		
		#region service methods
		/// <summary>
		/// Rebuilds the index by grouping the list by Value. Because the comparer ignores case,
		/// "Box" and "box" fall into one group.
		/// </summary>
		void fillDict()
		{
			_dict.Clear();
			for (int i = 0; i < _lst.Count; i++)
			{
				if (_dict.ContainsKey(_lst[i].Value))
				{
					_dict[_lst[i].Value].Add(_lst[i]);
				}
				else
				{
					List<Lexem> l = new List<Lexem>();
					l.Add(_lst[i]);
					_dict.Add(_lst[i].Value, l);
				}				
			}
		}
		void addToDict(Lexem lex)
		{
			//check presence
			if (_dict.ContainsKey(lex.Value))
			{
				_dict[lex.Value].Add(lex);
				return;
			}
			List<Lexem> l = new List<Lexem>();
			l.Add(lex);
			_dict.Add(lex.Value, l);
		}
		/// <summary>
		/// Removes only the first entry equal to lex. It drops the key once its group is empty, so
		/// IndexExists stops reporting that value.
		/// </summary>
		void removeFromDict(Lexem lex)
		{
			if (_dict.ContainsKey(lex.Value))
			{
				List<Lexem> l = _dict[lex.Value];
				for (int i = 0; i < l.Count; i++)
				{
					if (l[i].Equals(lex)) { l.RemoveAt(i); break; }
				}
				if (l.Count == 0) { _dict.Remove(lex.Value); }
			}
		}
		/// <summary>
		/// The index is cleared first, so turning indexing off discards it and turning it on again
		/// rebuilds it from the current list.
		/// </summary>
		void setIndexed(bool value)
		{
			_dict.Clear();
			if (value) { fillDict(); }
			_indexed = value;
		}
		#endregion

		#region constructors
		public LexemCollection()
		{
			_allowDuplicates = true;
			_lst = new List<Lexem>();
			_dict = new SortedDictionary<string, List<Lexem>>(StringComparer.CurrentCultureIgnoreCase);
		}
		#endregion

		#region properties
		public bool AllowDuplicates
		{
			set { _allowDuplicates = value; }
			get { return _allowDuplicates; }
		}
		public bool Indexed
		{
			set { setIndexed(value); }
			get { return _indexed; }
		}
		#endregion

		#region public methods
		/// <summary>
		/// If AllowDuplicates is false and Add returns early, the new lexem is still returned even
		/// though it was not stored.
		/// </summary>
		public Lexem Add(string value)
		{
			Lexem lex = new Lexem(value);
			Add(lex);
			return lex;
		}
		public Lexem Add(string value, bool isBase, bool ignored, bool requied, bool isKey)
		{
			Lexem lex = new Lexem(value);
			lex.Ignored = ignored;
			lex.IsBase = isBase;
			lex.Requied = requied;
			lex.IsKey = isKey;
			Add(lex);
			return lex;
		}
		/// <summary>
		/// When the index has the key, every lexem in that group leaves the list. Otherwise the
		/// list is scanned from the end so that RemoveAt does not shift items not yet visited.
		/// </summary>
		public void Remove(string value)
		{
			if (_dict.ContainsKey(value))
			{
				List<Lexem> l = _dict[value];
				for (int i = 0; i < l.Count; i++)
				{
					_lst.Remove(l[i]);
				}
				_dict.Remove(value);
			}
			else
			{
				for (int i = _lst.Count - 1; i >= 0; i--)
				{
					if (_lst[i].Value.Equals(value, StringComparison.CurrentCultureIgnoreCase))
					{
						_lst.RemoveAt(i);
					}
				}
			}
		}
		public Lexem[] Select(string value)
		{
			if (_dict.ContainsKey(value))
			{
				return _dict[value].ToArray();
			}
			else
			{
				List<Lexem> lst = new List<Lexem>();
				for (int i = 0; i < _lst.Count; i++)
				{
					if (_lst[i].Value.Equals(value, StringComparison.CurrentCultureIgnoreCase))
					{
						lst.Add(_lst[i]);
					}
				}
				return lst.ToArray();
			}
		}
		public Lexem this[int index] { get { return _lst[index]; } }
		/// <summary>
		/// Keys come from the index in SortedDictionary order, under the current culture and
		/// ignoring case. Without indexing the array is empty.
		/// </summary>
		public string[] GetUnique()
		{
			string[] arr = new string[_dict.Keys.Count];
			_dict.Keys.CopyTo(arr, 0);
			return arr;
		}
		public bool IndexExists(string value)
		{
			return _dict.ContainsKey(value);
		}
		#endregion
		
		#region Source string
		public string GetSourceString(char delimeter)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < _lst.Count; i++)
			{
				if (i == 0) { sb.Append(_lst[i].Value); }
				else
				{
					sb.Append(delimeter);
					sb.Append(_lst[i].Value);
				}
			}
			return sb.ToString();
		}
		public void SetSourceString(string value, char delimeter)
		{
			Clear();
			// Empty entries are kept, so "a;;b" split on ';' yields three values, the middle one
			// empty, each then subject to AllowDuplicates.
			string[] strArr = value.Split(new char[] { delimeter });
            for (int i = 0; i < strArr.Length; i++)
            {
                Add(strArr[i]);
            }
        }
		#endregion

		#region ICollection Methods
		/// <summary>
		/// When duplicates are barred, a value already present (ignoring case) ends the call
		/// without adding. The index is checked when there is one; otherwise the list is scanned.
		/// </summary>
		public void Add(Lexem item)
		{
			if (!AllowDuplicates)
			{
				if (Indexed)
				{
					if (_dict.ContainsKey(item.Value)) { return; }
				}
				else
				{
					for (int i = 0; i < _lst.Count; i++)
					{
						if (_lst[i].Value.Equals(item.Value, StringComparison.CurrentCultureIgnoreCase))
						{
							return;
						}
					}
				}
			}
			//now finaly add
			_lst.Add(item);
			//if operated in indexed mode - adding to index
			if (Indexed)
			{
				addToDict(item);
			}
		}

		public void Clear()
		{
			_dict.Clear();
			_lst.Clear();
		}

		/// <summary>
		/// Compares values with ordinal, case-sensitive equality, unlike the value lookups
		/// elsewhere in this class.
		/// </summary>
		public bool Contains(Lexem item)
		{
			for (int i = 0; i < _lst.Count; i++)
			{
				if (item.Value.Equals(_lst[i].Value)) { return true; }
			}
			return false;
		}

		public void CopyTo(Lexem[] array, int arrayIndex)
		{
			_lst.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _lst.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(Lexem item)
		{
			//if lexem is present in index - remove it
			removeFromDict(item);
			//remove from list
			return _lst.Remove(item);
		}
		#endregion

		#region IEnumerable<Lexem> Members

		public IEnumerator<Lexem> GetEnumerator()
		{
			return _lst.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _lst.GetEnumerator();
		}

		#endregion
	}
}
