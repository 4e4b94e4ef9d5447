/*
 * Flattens two reference books into one read-only two-level list: each item of the parent book,
 * followed by the child-book items selected for it when that parent is expanded. SetReference has
 * to run first, because it stores both books, builds the field set and fills the list. Each change
 * to the set of expanded parents goes through FillList, which rebuilds the whole list and raises
 * ObjectsListChanged. Whether a row is a parent is decided by which book its item belongs to. Add,
 * update and remove calls report failure. The DataFieldReferenceItemDisplayName field renders and
 * searches the item kept under the "ReferenceItem" context key.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using GingerCore.Config;
#endregion Using

namespace GingerCore
{
    #region Views
    [ConfigDisplayName("Список - дерево")]
    [ConfigDescription("Объединяет в одном списке справочник - родитель и справочник выбора (основной).")]
    public class ParentChildReferenceDataRowView : IGingerTreeDataObjectsCollection
    {
        #region Fields
        /// <summary>
        /// Список элементов справочника.
        /// </summary>
        private List<IReferenceItem> _referenceItemsList = new List<IReferenceItem>();

        /// <summary>
        /// Таблица, раскрытых элементов.
        /// </summary>
        private HashSet<IReferenceItem> _expandedParents = new HashSet<IReferenceItem>(new ReferenceItemEqualityComparer());

        /// <summary>
        /// Родительский справочник.
        /// </summary>
        private IReferenceBook _parentBook;

        /// <summary>
        /// Дочерний справочник.
        /// </summary>
        private IReferenceBookChild _childBook;
        #endregion Fields
        #region Methods
        /// <summary>
        /// Возвращает признак того,что указанная строка является родительской.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private bool IsParentRow(int rowIndex)
        {
            // Out-of-range indices count as non-parent rows, so GetLevel returns 1 and HasChilds
            // returns false for them instead of throwing.
            if (rowIndex < 0 || rowIndex >= _referenceItemsList.Count)
            {
                return false;
            }
            // A row is a parent when its item's ReferenceBook equals the stored parent book, not
            // because of where it sits in the list.
            return _referenceItemsList[rowIndex].ReferenceBook.Equals(_parentBook);
        }

        /// <summary>
        /// Наполняет список справочником, с учетом раскрытых элементов.
        /// </summary>
        private void FillList()
        {
            // The list is rebuilt from scratch, so any row index taken before an expand or
            // collapse is stale afterwards.
            _referenceItemsList.Clear();
            for (int parentIndex = 0; parentIndex < _parentBook.Count; parentIndex++)
            {
                _referenceItemsList.Add(_parentBook[parentIndex]);

                // Membership in the expanded set is decided by ReferenceItemEqualityComparer, not
                // by object reference.
                if (_expandedParents.Contains(_parentBook[parentIndex]))
                {
                    // Children are read from _childBook right after Select, so the child book's
                    // Count and indexer are taken to reflect the parent last passed to Select.
                    // Example: parents A, B, C with only B expanded and two children gives rows A,
                    // B, b1, b2, C, where rows 2 and 3 are level 1.
                    _childBook.Select(_parentBook[parentIndex]);
                    for (int childIndex = 0; childIndex < _childBook.Count; childIndex++)
                    {
                        _referenceItemsList.Add(_childBook[childIndex]);
                    }
                }
            }
            // Raised after each rebuild so that bound views read the new Count and rows.
            RaiseListChanged();
        }

        /// <summary>
        /// Устанавливает родительский и дочерний справочники.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        public void SetReference(IReferenceBook parent, IReferenceBookChild child)
        {
            // The application manager comes from the parent book. The visible fields are built
            // from the child book.
            AppManager = parent.AppManager;
            _parentBook = parent;
            _childBook = child;
            // The field set is a clone of the child book's fields. Each cloned field is then
            // hidden, so only the display field added below is left visible by this method.
            DataFields = _childBook.DataFields.Clone();

            foreach (DataField df in DataFields)
            {
                df.Visible = false;
            }

            // The field name "ReferenceItem" matches DisplayFieldName and the key GetContext
            // stores the item under. That is how DataFieldReferenceItemDisplayName.GetValue finds
            // the item for both parent and child rows.
            DataFieldReferenceItemDisplayName displayField = new DataFieldReferenceItemDisplayName();
            displayField.FieldName = "ReferenceItem";
            displayField.Caption = _childBook.GetDisplayName();
            DataFields.Insert(0, displayField);
            SingleField = displayField;

            // The list is filled only after both books and the field set are in place.
            FillList();
        }

        #endregion Methods
        #region IGingerTreeDataObjectsCollection
        /// <summary>
        /// This must stay equal to the literal "ReferenceItem" used in SetReference and GetContext,
        /// because GetValue compares against it to return DisplayValue.
        /// </summary>
        public string DisplayFieldName
        {
            get { return "ReferenceItem"; }
        }

        /// <summary>
        /// Параметр не поддерживается.
        /// </summary>
        public string ParentFieldName
        {
            // No parent field exists here. The hierarchy comes from GetLevel, HasChilds and
            // GetParentIndex.
            get { return string.Empty; }
        }
        #endregion IGingerTreeDataObjectsCollection
        #region IGingerDataObjectsCollection
        public bool AllowAdd
        {
            get { return false; }
        }

        public bool AllowUpdate
        {
            get { return false; }
        }

        public bool AllowRemove
        {
            get { return false; }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        public ITotalCalculator TotalCalculator
        {
            get { return null; }
        }

        public ConditionCheckerSet ConditionManager
        {
            get { return null; }
        }

        public DataField SingleField
        {
            get;
            private set;
        }

        /// <summary>
        /// Global context availability is taken from the child book's own field set, not from the
        /// cloned one.
        /// </summary>
        public bool GlobalContextExists
        {
            get { return _childBook.DataFields.HasGlobalContext; }
        }

        public bool IsEditable
        {
            get { return false; }
        }

        public bool IsRefreshable
        {
            get { return true; }
        }

        public int Count
        {
            get { return _referenceItemsList.Count; }
        }

        public event EventHandler ObjectsListChanged;
        public void CollapseAll()
        {
            // With the set emptied, the rebuild leaves only parent rows.
            _expandedParents.Clear();
            FillList();
        }

        /// <summary>
        /// Создание нового элемента через данный список невозможно.
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            // The value -1 means no row was appended.
            return -1;
        }

        /// <summary>
        /// Обновить в секции.
        /// Обновляются данные справочников.
        /// Если rowIndex меньше нуля, обновляются оба справочника и список.
        /// Если rowIndex больше равен нулю, обновляется только тот справочник к которому относится элемент.
        /// </summary>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            // A negative index refreshes both books and rebuilds the list. The result is true
            // whatever the books' refresh calls return.
            if (rowIndex < 0)
            {
                _parentBook.ExecuteRefresh(null);
                ((IReferenceBook)_childBook).ExecuteRefresh(null);
                FillList();
                return true;
            }
            if (IsParentRow(rowIndex))
            {
                // The list row is turned into a book index by looking the item up in the parent
                // book. The list itself is not rebuilt on this path.
                return _parentBook.ExecuteRefresh(_parentBook.IndexOf(_referenceItemsList[rowIndex]));
            }
            else
            {
                // The child index is looked up in the child book as it currently stands, which
                // depends on the last Select made during FillList.
                return _childBook.ExecuteRefresh(_childBook.IndexOf(_referenceItemsList[rowIndex]));
           }
        }

        /// <summary>
        /// Параметр не реализован.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public bool ExecuteRemove(int rowIndex)
        {
            return false;
        }

        /// <summary>
        /// Параметр не реализован.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }

        /// <summary>
        /// Параметр не реализован.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }

        public void ExpandAll()
        {
            _expandedParents.Clear();
            // Every parent is added before a single rebuild, so ObjectsListChanged is raised once.
            for (int parentIndex = 0; parentIndex < _parentBook.Count; parentIndex++)
            {
                _expandedParents.Add(_parentBook[parentIndex]);
            }
            FillList();
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            // A negative index gets an empty context. A parent row gets a context holding only its
            // item under "ReferenceItem".
            if (rowIndex < 0)
            {
                return new GingerContext();
            }
            else
            {
                if (IsParentRow(rowIndex))
                {
                    return new GingerContext("ReferenceItem", _referenceItemsList[rowIndex]);
                    
                }
                else
                {
                    // A child row starts from the child book's context for the row found by
                    // KeyValue. The item is then added under "ReferenceItem" so the display field
                    // can still read it.
                    GingerContext context = new GingerContext(_childBook.GetContext(_childBook.IndexOf(_referenceItemsList[rowIndex].KeyValue)));
                    context.Add("ReferenceItem", _referenceItemsList[rowIndex]);
                    return context;

                }
            }
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        public DataField[] GetFormatConditionFields()
        {
            return new DataField[0];
        }

        public GingerContext GetGlobalContext(int index)
        {
            return new GingerContext();
        }

        public int GetLevel(int rowIndex)
        {
            // Parent rows are level 0. Everything else, out-of-range indices included, is level 1.
            return IsParentRow(rowIndex) ? 0 : 1;
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _referenceItemsList.Count)
            {
                return null;
            }
            // The display field returns DisplayValue for both kinds of row.
            if (dataPropertyName.Equals(DisplayFieldName))
            {
                return _referenceItemsList[rowIndex].DisplayValue;
            }
            else
            {
                // Other field names return null for parent rows, because the field set describes
                // child-book data. Child rows read the named property from their item.
                if (IsParentRow(rowIndex))
                {
                    return null;
                }
                else
                {
                    return _referenceItemsList[rowIndex].GetPropertyValue(dataPropertyName);
                }
            }
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return GetValue(df.FieldName, rowIndex);
        }

        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _referenceItemsList.Count)
            {
                return null;
            }
            return _referenceItemsList[rowIndex];
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        /// <summary>
        /// Возвращает признак наличия вложенных записей.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public bool HasChilds(int rowIndex)
        {
            // Every parent row reports children, even when its child set turns out to be empty.
            return IsParentRow(rowIndex) ? true : false;
        }

        private int IndexOf(object key, bool onlyChild)
        {
            for (int i = 0; i < _referenceItemsList.Count; i++)
            {
                // When onlyChild is true, level-0 rows are skipped. Example: if parent key 5 and
                // child key 5 both appear, only the child row can match.
                if (!onlyChild || GetLevel(i) != 0)
                {
                    if (_referenceItemsList[i].KeyValue.Equals(key))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int IndexOf(object key)
        {
            // Returns the first row in list order whose key matches, whether that row is a parent
            // or a child.
            for (int i = 0; i < _referenceItemsList.Count; i++)
            {
                if (_referenceItemsList[i].KeyValue.Equals(key))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool IsExpanded(int rowIndex)
        {
            // Child rows are never reported as expanded.
            return ( IsParentRow(rowIndex) && _expandedParents.Contains(_referenceItemsList[rowIndex]));
        }

        public void RaiseListChanged()
        {
            if (ObjectsListChanged != null)
            {
                ObjectsListChanged(this, new EventArgs());
            }
        }

        public void Release()
        {
            // Only the flat list is cleared. The expanded set and the book references are kept.
            _referenceItemsList.Clear();
        }

        public bool SetCollapsed(int rowIndex)
        {
            // Collapsing applies only to parent rows. Otherwise false is returned and nothing is
            // rebuilt.
            if (IsParentRow(rowIndex))
            {
                _expandedParents.Remove(_referenceItemsList[rowIndex]);
                FillList();
                return true;
            }

            return false;
        }

        public bool SetExpanded(int rowIndex)
        {
            // Adding to the set and rebuilding makes this parent's children appear right after it.
            if (IsParentRow(rowIndex))
            {
                _expandedParents.Add(_referenceItemsList[rowIndex]);
                FillList();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Параметр не реализован.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="rowIndex"></param>
        /// <param name="dataProperty"></param>
        /// <returns></returns>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        public int GetParentIndex(int rowIndex)
        {
            if (IsParentRow(rowIndex))
            {
                return -1;
            }

            // The child book maps the key to its parent item. The parent's position is then found
            // with List.IndexOf, which uses the item's default equality rather than the
            // expanded-set comparer.
            IReferenceItem parentItem = _childBook.GetParentItem(_referenceItemsList[rowIndex].KeyValue);

            if (parentItem == null)
            {
                return -1;
            }

            return _referenceItemsList.IndexOf(parentItem);
        }

        public object GetKey(int rowIndex)
        {
            return _referenceItemsList[rowIndex].KeyValue;
        }

        #endregion IGingerDataObjectsCollection
        #region IGingerDataObjectsCollection
        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        public GingerCore.Config.ConfigItem GetOwnerConfiguration()
        {
            if (_childBook == null)
            {
                return null;
            }
            // The configuration is found by the child book's ConfigID. Before SetReference,
            // _childBook is null and null is returned.
            return _childBook.AppManager.ConfigManager.ReferenceBooks.Find(_childBook.ConfigID);
        }
        #endregion IGingerDataObjectsCollection
        #region IGingerDataObjectsCollection
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(AppManager);
        }
        #endregion IGingerDataObjectsCollection
        #region IGingerDataObjectsCollection
        public bool InsureChildKey(object key, out int listIndex)
        {
            listIndex = -1;

            // The parent is resolved first so that it can be expanded and the child rows exist in
            // the list before they are searched.
            IReferenceItem parentRef = _childBook.GetParentItem(key);
            if (parentRef == null)
            {
                return false;
            }

            // If the parent is not in the list, parentIndex is -1. SetExpanded then does nothing,
            // and the search runs over the existing rows.
            int parentIndex = _referenceItemsList.IndexOf(parentRef);

            if (!this.IsExpanded(parentIndex))
            {
                this.SetExpanded(parentIndex);
            }

            // Only child rows are searched, so a parent row with the same key is not returned.
            int index = this.IndexOf( key, true);

			if (index < 0)
			{
				return false;
			}

            // listIndex stays -1 on each false return and holds the row only on success.
            listIndex = index;

            return true;

        }
        #endregion IGingerDataObjectsCollection
    }
    #endregion Views
    #region DataField
    public class DataFieldReferenceItemDisplayName : DataField
    {
       public override object GetValue(IGingerValuesContext context)
        {
            // Works only with contexts that carry an IReferenceItem under "ReferenceItem", as
            // built by ParentChildReferenceDataRowView.GetContext. Other contexts give null.
            IReferenceItem item = context["ReferenceItem"] as IReferenceItem;
            if (item == null)
            {
                return null;
            }

            return item.DisplayValue;
        }

        protected override bool GetIsFinderInList()
        {
            return true;
        }

        public override int FindInList(IGingerDataObjectsCollection collection, string pattern, int startIndex = 0)
        {
            // Scans linearly from startIndex, building a context for each row. A row whose display
            // value starts with the pattern, ignoring case under the current culture, is returned.
            // Example: the pattern "ab" matches "Abc". The result is -1 when no row matches.
            for (int i = startIndex; i < collection.Count; i++)
            {
                object obj = GetValue(collection.GetContext(i));

                if (obj != null)
                {
                    string s = obj.ToString();
                    if (s.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return i;
                    }
                }

            }

            return -1;
        }
    }
    #endregion DataField
}
