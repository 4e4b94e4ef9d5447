/*
 * Presents the rows of a data table controller as a tree-shaped reference book, with each row's
 * parent key in TreeFieldName and RootKey used as the root value. SetAppManager does the setup: it
 * takes the ConfigReferenceBook, applies extended properties, fetches the table controller, and
 * initialises the tree from the parent field, display field and root key. On success it registers
 * this object as a listener on the table controller. Rows are exposed as ReferenceItemData pairs
 * built from the KeyMember and DisplayMember columns. Selection is kept as a list of integer
 * primary keys rather than row indexes, and each change raises SelectionArrayChanged. Release
 * undoes the registration and detaches child reference books unless the book is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    public class GingerReferenceBookDataRowsTree : TreeGingerDataRowsView, IReferenceBookDataTableController
    {
        private GingerCore.Config.ConfigReferenceBook _config;
        public event System.EventHandler SelectionArrayChanged;

        /// <summary>
        /// Returns null for an index with no row; a DBNull display value becomes an empty string
        /// through ToString.
        /// </summary>
        private ReferenceItemData GetReferenceItem(int index)
        {
            var row = GetRow(index);
            if (row == null) return null;
            return new ReferenceItemData(this, row[KeyMember], row[DisplayMember].ToString());
        }

        /// <summary>
        /// The key column name comes from the table controller, while DisplayMember comes from the
        /// reference book config.
        /// </summary>
        private string GetKeyMember()
        {
            return this._tableController.KeyFieldName;
        }

        /// <summary>
        /// The tree's single displayed field is the display column.
        /// </summary>
        protected override DataField GetSingleField()
        {
            return DataFields.Find(DisplayMember);
        }

        #region IReferenceBook

        /// <summary>
        /// Explicit interface indexer returning the same row wrapper as the private helper, or null
        /// when the index has no row.
        /// </summary>
        IReferenceItem IReferenceBook.this[int index]
        {
            get
            {
                return GetReferenceItem(index);
            }
        }

        #endregion

        public string DisplayMember
        {
            get
            {
                return this._config.DisplayDataPropertyName;
            }
        }

        public string KeyMember
        {
            get
            {
                return GetKeyMember();
            }
        }

        /// <summary>
        /// Column holding each row's parent key, passed to Initialize together with DisplayMember
        /// and RootKey.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - родитель")]
        [PropertyDescription("Поле со значением ID родителя.")]
        public string TreeFieldName { get; set; }

        [Configurable]
        [PropertyDisplayName("Root значение")]
        [PropertyDefaultValue(0)]
        public int RootKey { get; set; }

        /// <summary>
        /// These capability flags are constant: the book is always a tree, never a child, needs no
        /// context and allows no filtering.
        /// </summary>
        public bool ContextRequied
        {
            get { return false; }
        }

        public bool KeepActual
        {
            get { return false; }
        }

        public bool IsTree
        {
            get { return true; }
        }

        public bool IsChild
        {
            get { return false; }
        }

        public bool FilterAllowed
        {
            get { return false; }
        }

        [Configurable]
        public bool UseEnityManagerForSelectedItem { get; set; }

        public int ConfigID
        {
            get
            {
                return this._config.ID;
            }
        }

        public GingerAppManager AppManager { get; private set; }

        public IDataTableController TableController => this._tableController; 

        public string Delimeter { get; set; } = ";";

        /// <summary>
        /// The getter serialises the key list with Delimeter. The setter replaces the whole list
        /// with the keys parsed from the string and raises SelectionArrayChanged even when the keys
        /// are unchanged.
        /// </summary>
        public string SelectionString
        {
            get
            {
                return ValueUtils.IntArrayToString(this._selectedKeysList, this.Delimeter);
            }
            set
            {
                this._selectedKeysList.Clear();
                this._selectedKeysList.AddRange(ValueUtils.StringToIntArray(value, this.Delimeter, false));
                if (this.SelectionArrayChanged != null) this.SelectionArrayChanged(this, new EventArgs());
            }
        }

        public IGingerDataObjectsCollection OwnerDataList => this;

        public string RootValue => RootKey.ToString();

        /// <summary>
        /// An index with no row yields an empty context. Otherwise the context holds the row's
        /// values plus a "ReferenceItem" entry with the row's wrapper.
        /// </summary>
        public override IGingerValuesContext GetContext(int rowIndex)
        {
            var dr = GetRow(rowIndex);
            if (dr == null)
                return new GingerContext();
            var context = new GingerContext(dr);
            context.Add("ReferenceItem", GetReferenceItem(rowIndex));
            return (IGingerValuesContext)context;
        }

        public void ApplyContext(GingerContext selectContext)
        {
        }

        /// <summary>
        /// Only the display column is searched, case-insensitively under the current culture,
        /// whatever allFields says. An empty or whitespace value never matches.
        /// </summary>
        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            var dr = GetRow(index);
            if (dr == null) return false;
            var str = dr[DisplayMember].ToString();
            if (string.IsNullOrWhiteSpace(str)) return false;
            return str.Contains(pattern, StringComparison.CurrentCultureIgnoreCase);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Exceptions from reloading are reported as critical messages and turned into a false
        /// result instead of propagating.
        /// </summary>
        public bool ExecuteRefresh(GingerContext context = null)
        {
            try
            {
                this.ReloadSource(context);
            }
            catch (Exception e)
            {
                this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.critical);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first row index whose display value starts with the pattern, or contains it
        /// when contains is set, ignoring case; -1 when no row matches. allFields is not used.
        /// </summary>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < Count; i++)
            {
                var obj = GetReferenceItem(i);
                if (obj != null)
                {
                    if (contains)
                    {
                        if (obj.DisplayValue.Contains(pattern, StringComparison.CurrentCultureIgnoreCase)) return i;
                    }
                    else
                    {
                        if (obj.DisplayValue.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase)) return i;
                    }
                }
            }
            return -1;
        }

        public string[] GetAddedPropertyNames()
        {
            return new string[0];
        }

        public IComparer<IReferenceItem> GetComparer()
        {
            return new ReferenceItemSortComparer();
        }

        /// <summary>
        /// Looks fields up on the underlying table controller, not on this view.
        /// </summary>
        public DataField GetDataField(string dataProperty)
        {
            return this._tableController.DataFields.Find(dataProperty);
        }

        public object GetDataSourceController()
        {
            return AppManager.GetDataController(_config.DataControllerID) ;
        }

        public string GetDescription()
        {
            return this._config.Description;
        }

        public string GetDisplayName()
        {
            return this._config.DisplayName;
        }

        public IEntityManager GetEntityManager()
        {
            return AppManager.GetEntityManager(_config.EntityInfoID);
        }

        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return -1;
        }

        /// <summary>
        /// Rows.Find searches by the table's primary key, which DataRowCollection.Find requires to
        /// be defined. A null key, or a key with no row, returns false with an empty name.
        /// </summary>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            displayName = string.Empty;
            if (keyValue == null) return false;
            var dr = _tableController.Table.Rows.Find(keyValue);
            if (dr == null) return false;
            displayName = dr[DisplayMember].ToString();
            return true;
        }

        /// <summary>
        /// Order matters here: extended properties must be applied before Initialize reads
        /// TreeFieldName and RootKey, and the listener is registered only once Initialize succeeds.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null) return false;
            this._config = config as ConfigReferenceBook;
            if (this._config == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }
            this._config.GetExtendedConfigProperties().Apply(this);
            this._tableController = AppManager.GetDataController(_config.DataControllerID) as IDataTableController;
            if (this._tableController == null)
            {
                AppManager.SendConfigurationError("Не удается получить контроллер таблицы #" + this._config.DataControllerID, this.GetDisplayName());
                return false;
            }
            if (this.Initialize(TreeFieldName, DisplayMember, RootKey))
            {
                this._tableController.AddListenCollection(this);
                PerfomSelection();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Child reference books that depend on this one; Release asks each of them to drop this
        /// book by ConfigID.
        /// </summary>
        private List<IReferenceBookChild> _childsReferenceBookList = new List<IReferenceBookChild>();
        /// <summary>
        /// Selected rows as integer primary keys. AddSelection checks for an existing key before
        /// adding, but the SelectionString setter adds parsed keys without that check.
        /// </summary>
        private List<int> _selectedKeysList = new List<int>();

        /// <summary>
        /// Does nothing if setup never completed or the app manager reports this book as shared.
        /// Otherwise it stops listening to the table controller, detaches every child, clears the
        /// rows and drops AppManager, so a second call returns at the first check.
        /// </summary>
        public override void Release()
        {
            if (this.AppManager == null) return;
            if (_tableController == null) return;
            if (AppManager.GetReferenceBookIsShared(this)) return;
            this._tableController.RemoveListenCollection(this);
            foreach (IReferenceBookChild child in _childsReferenceBookList)
            {
                child.RemoveParentReferenceBook(ConfigID);
            }
            _childsReferenceBookList.Clear();
            this.Clear();
            this.AppManager = null;
        }

        /// <summary>
        /// Reads DisplayMember by column index, so a row from a table without that column gives an
        /// empty string instead of an exception.
        /// </summary>
        public string GetDisplayValueFromRow(DataRow row)
        {
            var index = row.Table.Columns.IndexOf(DisplayMember);
            if (index >= 0) return ValueUtils.ValueToString(row[index]);
            return string.Empty;
        }

        /// <summary>
        /// Maps selected keys back to rows through the primary key; keys whose rows are no longer
        /// in the table are skipped.
        /// </summary>
        public DataRow[] GetRowsSelection()
        {
            var list = new List<DataRow>();
            foreach (int key in _selectedKeysList)
            {
                var row = TableController.Table.Rows.Find(key);
                if (row != null) list.Add(row);
            }
            return list.ToArray();
        }

        /// <summary>
        /// The row's primary key must convert to an integer, otherwise -1 is used and the call does
        /// nothing. Adding a key that is already selected is ignored and raises no event.
        /// </summary>
        public void AddSelection(int index)
        {
            var id = ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(GetRow(index)), -1);
            if (id >= 0 && !this._selectedKeysList.Contains(id))
            {
                this._selectedKeysList.Add(id);
                if (this.SelectionArrayChanged != null) this.SelectionArrayChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Uses the same key conversion as AddSelection; removing a key that is not selected raises
        /// no event.
        /// </summary>
        public void RemoveSelection(int index)
        {
            var id = ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(GetRow(index)), -1);
            if (id >= 0 && this._selectedKeysList.Contains(id))
            {
                this._selectedKeysList.Remove(id);
                if (this.SelectionArrayChanged != null) this.SelectionArrayChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// As in the add and remove methods, a negative or non-integer key counts as not selected.
        /// </summary>
        public bool IsSelected(int index)
        {
            var id = ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(GetRow(index)), -1);
            return id >= 0 && this._selectedKeysList.Contains(id);
        }

        public object[] GetSelectionArray()
        {
            throw new NotImplementedException();
        }

        public int GetSelectionCount()
        {
            return this._selectedKeysList.Count;
        }

        public int GetSelectionIndex(object item)
        {
            throw new NotImplementedException();
        }

        public bool HasError(int rowIndex)
        {
            var row = GetRow(rowIndex);
            return row != null && row.HasErrors;
        }

        /// <summary>
        /// Returns the column error for fieldName only when the row has errors and the column
        /// exists; otherwise returns an empty string.
        /// </summary>
        public string GetErrorText(int rowIndex, string fieldName)
        {
            var row = GetRow(rowIndex);
            if (row != null && row.HasErrors)
            {
                var index = row.Table.Columns.IndexOf(fieldName);
                if (index >= 0) return row.GetColumnError(index);
            }
            return string.Empty;
        }

        /// <summary>
        /// Ignores a book that is already registered, so each child appears once in the list.
        /// </summary>
        public void AddChildReferenceBook(IReferenceBookChild book)
        {
            if (!_childsReferenceBookList.Contains(book))
            {
                _childsReferenceBookList.Add(book);
            }
        }

        public void RemoveChildReferenceBook(IReferenceBookChild book)
        {
            if (_childsReferenceBookList.Contains(book))
            {
                _childsReferenceBookList.Remove(book);
            }
        }

        /// <summary>
        /// Unlike RemoveChildReferenceBook, this leaves the local child list untouched and only
        /// tells the child to forget this parent.
        /// </summary>
        public void RemoveFromChildReferenceBooks(IReferenceBookChild book)
        {
            book.RemoveParentReferenceBook(ConfigID);
        }

        /// <summary>
        /// Wraps each root row from the base view as a key and display-name item.
        /// </summary>
        public IReferenceItem[] GetRootItems()
        {
            var itms = new List<IReferenceItem>();
            foreach (DataRow dr in GetRootRows())
            {
                itms.Add(new ReferenceItemData(this, dr[KeyMember], dr[DisplayMember].ToString()));
            }
            return itms.ToArray();
        }

        public IReferenceItem[] GetChildItems(IReferenceItem parent)
        {
            // The parent key is passed to GetChildRows in its string form.
            var value = parent.KeyValue.ToString();
            var itms = new List<IReferenceItem>();
            foreach (DataRow dr in GetChildRows(value))
            {
                itms.Add(new ReferenceItemData(this, dr[KeyMember], dr[DisplayMember].ToString()));
            }
            return itms.ToArray();
        }
    }
}
