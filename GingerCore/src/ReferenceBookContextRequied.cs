/*
 * Reference book over a table controller that has to be loaded in advance, with rows shown through
 * a GingerDataView that is sorted by the display member and filtered by context. SetAppManager has
 * to succeed before other members are used. It stores the manager and configuration, applies
 * configurable properties, obtains the controller, rejects unsuitable load models, then creates
 * the view, sets its sort and parses the required context fields. ApplyContext turns the values of
 * those fields into an AND-joined equality RowFilter and then raises ObjectsListChanged. Items are
 * wrapped on demand as ReferenceItemDataRow, and most collection members delegate to the view.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using GingerCore.Config;
#endregion

namespace GingerCore
{
    /// <summary>
    /// Справочник с поддержкой контекста.
    /// Требуется определить список контекста.
    /// Таблица должна загружаться при старте.
    /// </summary>
    [ConfigDisplayName("Справочник - по контексту")]
    [ConfigDescription("Справочник для постоянных контроллеров таблиц с динамической фильтрацией")]
    public class ReferenceBookContextRequied : IReferenceBookDataTableController
    {
        /// <summary>
        /// Set by SetAppManager. DisplayMember, ConfigID and the description and name getters read
        /// it without a null check.
        /// </summary>
        private ConfigReferenceBook _config;
        /// <summary>
        /// Filled only when DisplayMember contains ';'. Names that are not columns of the
        /// controller table are removed.
        /// </summary>
        private List<string> _displayNameFieldsList = new List<string>();
        private GingerDataView _view;

        /// <summary>
        /// Parsed from ContextFieldsRequied, once, at the end of SetAppManager.
        /// </summary>
        private List<string> _requiedContextFieldNames = new List<string>();


        ////////////////////////////////////////////////////////////////////
        public event EventHandler ObjectsListChanged;
        /// <summary>
        /// Re-raised from the view's SelectionArrayChanged, with this book as the sender.
        /// </summary>
        public event EventHandler SelectionArrayChanged;

        /// <summary>
        /// Формат специфический. Поэтому вынесен немного поодаль основного кода.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public string GetDisplayValueFromRow(DataRow row)
        {
            // Composite display values join the listed fields with single spaces. Example: fields
            // "A;B" with values X and Y give "X Y".
            if (_displayNameFieldsList.Count > 0)
            {
                StringBuilder sbDispName = new StringBuilder();
                for (int i = 0; i < _displayNameFieldsList.Count; i++)
                {
                    if (i > 0)
                    {
                        sbDispName.Append(" ");
                    }
                    sbDispName.Append(row[_displayNameFieldsList[i]]);
                }
                return sbDispName.ToString();
            }
            else
            {
                // Without a field list, DisplayMember is used as a single column name.
                return row[this.DisplayMember].ToString();
            }
        }

        private void SetRequiedContextFieldNames()
        {
            _requiedContextFieldNames.Clear();

            // A blank setting leaves the list empty, and GetStringFilterView then returns an empty
            // filter.
            if (string.IsNullOrWhiteSpace(this.ContextFieldsRequied))
            {
                return;
            }

            // Splits on ';' and drops empty entries without trimming. Example: "Code;;Region"
            // gives Code and Region, but " Region" would keep its leading space.
            string[] names = ContextFieldsRequied.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < names.Length; i++)
            {
                _requiedContextFieldNames.Add(names[i]);
            }
        }

        private string GetStringFilterView(GingerContext context)
        {
            if (_requiedContextFieldNames.Count == 0)
            {
                return string.Empty;
            }

            // A null context is reported as a warning and gives an empty filter string.
            if (context == null)
            {
                AppManager.SendMessage("Текущий контекст не задан.", GetDisplayName(), MessageLevel.warning, false, false);
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _requiedContextFieldNames.Count; i++)
            {
                // One missing field drops the whole filter, with a warning, rather than building a
                // partial one.
                if (!context.Contains(_requiedContextFieldNames[i]))
                {
                    AppManager.SendMessage("Текущий контекст не содержит поля '"+_requiedContextFieldNames[i]+"'", GetDisplayName(), MessageLevel.warning, false, false);
                    return string.Empty;
                }

                // Terms are joined with AND. Values are converted to strings, with null treated as
                // empty, and single quotes are doubled for the DataView expression syntax.
                // Example: Code=7 and Region=A'B give "Code = '7' AND Region = 'A''B'". Field
                // names are inserted without brackets.
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append(_requiedContextFieldNames[i]);
                sb.Append(" = '");
                string value = ValueUtils.ValueToString(context[_requiedContextFieldNames[i]]) ?? string.Empty;
                sb.Append(value.Replace("'", "''"));
                sb.Append("'");
            }
            return sb.ToString();
        }

        private int GetCount()
        {
            // Before SetAppManager creates the view, Count is 0.
            if (_view == null)
            {
                return 0;
            }
            return _view.Count;
        }

        private string GetKeyMember()
        {
            if (_config == null)
            {
                return string.Empty;
            }

            // The key column name comes from the controller's configuration, looked up by the
            // reference book's DataControllerID. A missing entry gives an empty string.
            ConfigDataTableController config = AppManager.ConfigManager.DataTableControllers.Find(_config.DataControllerID);
            if (config == null)
            {
                return string.Empty;
            }
            return config.PrimaryKey;
        }

        private IReferenceItem GetViewReferenceItem(int index)
        {

            if (index < 0 || index >= _view.Count)
            {
                return null;
            }

            // A new wrapper is built on each call, so two reads of the same index return different
            // objects over the same row.
            return new ReferenceItemDataRow(this, _view[index].Row);
        }

        private IReferenceItem GetReferenceItem(int index)
        {
            return GetViewReferenceItem(index);
        }

        private bool IsValidFromBegin(int index, string pattern)
        {
            // The prefix test runs on the joined display value, so with fields A and B the pattern
            // "X Y" can match "X Y".
            return GetDisplayValueFromRow(_view[index].Row).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsValidContains(int index, string pattern)
        {
            if (_displayNameFieldsList.Count > 0)
            {
                // The contains test checks each display field on its own. A pattern that spans the
                // joining space, such as "X Y", therefore does not match here, though the prefix
                // test can match it.
                for (int i = 0; i < _displayNameFieldsList.Count; i++)
                {
                    if (_view[index].Row[_displayNameFieldsList[i]].ToString().Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return _view[index].Row[this.DisplayMember].ToString().Contains(pattern, StringComparison.CurrentCultureIgnoreCase);
            }

        }

        private bool IsValidAnyFieldFromBegin(int index, string pattern)
        {
            DataRow row = _view[index].Row;
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                // Only columns that have a DataField of string, compound or entity type are
                // tested. The test uses that field's display text, not the raw value.
                DataField df = GetDataField(row.Table.Columns[i].ColumnName);
                if (df != null)
                {
                    if (df.ValueType == GingerValueType.gString ||
                        df.ValueType == GingerValueType.gCompaund ||
                        df.ValueType == GingerValueType.gEntity)
                    {
                        if (df.GetDisplayValue(row[i]).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool IsValidAnyFieldContains(int index, string pattern)
        {
            DataRow row = _view[index].Row;
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                DataField df = GetDataField(row.Table.Columns[i].ColumnName);
                if (df != null)
                {
                    if (df.ValueType == GingerValueType.gString ||
                        df.ValueType == GingerValueType.gCompaund ||
                        df.ValueType == GingerValueType.gEntity)
                    {
                        if (df.GetDisplayValue(row[i]).Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        ///////////////////////////////////////////////////////////////////////
        public IReferenceItem this[int index]
        {
            get { return GetReferenceItem(index); }
        }

        public IDataTableController TableController
        {
            get;
            private set;
        }

        public string DisplayMember
        {
            // This is the raw configured string, which may hold several ';'-separated names.
            get { return _config.DisplayDataPropertyName; }
        }

        public int Count
        {
            get { return GetCount(); }
        }

        public bool ContextRequied
        {
            get { return true; }
        }

        [Configurable]
        public bool KeepActual
        {
            get;
            set;
        }

        public bool IsTree
        {
            get { return false; }
        }

        public bool IsChild
        {
            get { return false; }
        }

        public bool FilterAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// Add, update and remove permissions come from the table controller. AllowRemove maps to
        /// the controller's AllowDelete.
        /// </summary>
        public bool AllowAdd
        {
            get { return TableController.AllowAdd; }
        }

        public bool AllowUpdate
        {
            get { return TableController.AllowUpdate; }
        }

        public bool AllowRemove
        {
            get { return TableController.AllowDelete; }
        }

        public bool UseEnityManagerForSelectedItem
        {
            get { return false; }
        }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Read only when SetAppManager parses the required fields. A later change has no effect on
        /// the filter until SetAppManager runs again.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Требуемые поля")]
        [PropertyDescription("Необходимые поля, разделенные ';' для формирования фильтра.")]
        public string ContextFieldsRequied
        {
            get;
            set;
        }

        public bool SortDescendant
        {
            get { return _view.SortDescendant; }
        }

        public string SortFieldName
        {
            get { return _view.SortFieldName; }
        }

        public DataFieldSet DataFields
        {
            get { return _view.DataFields; }
        }

        public ITotalCalculator TotalCalculator
        {
            get { return _view.TotalCalculator; }
        }

        public ConditionCheckerSet ConditionManager
        {
            get { return _view.ConditionManager; }
        }

        public bool GlobalContextExists
        {
            get { return _view.GlobalContextExists; }
        }

        public bool IsEditable
        {
            get { return _view.IsEditable; }
        }

        public bool IsRefreshable
        {
            get { return true; }
        }

        public bool AllowFilter
        {
            get { return false; }
        }

        public string KeyMember
        {
            // Recomputed from configuration on each read.
            get { return GetKeyMember(); }
        }

        public bool DelayedSave
        {
            get { return _view.DelayedSave; }
        }

        public string SelectionString
        {
            get { return _view.SelectionString; }
            set { _view.SelectionString = value; }
        }
        #region IReferenceBook


        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            // allFields switches from the display-field test to the test over every string-like
            // column.
            if (allFields)
            {
                return IsValidAnyFieldContains(index, pattern);
            }
            return IsValidContains(index, pattern);
        }

        public void Dispose()
        {
            Release();
        }

        public int ExecuteAdd(GingerContext context)
        {
            return _view.ExecuteAppend(context);
        }

        public bool ExecuteRefresh(int rowIndex = -1)
        {
            // rowIndex is ignored, and the whole table is reloaded.
            return TableController.LoadData();
        }

        public bool ExecuteRefresh(GingerContext context)
        {
            if (context != null)
            {
                // A non-null context is merged into the controller's SelectContext before loading,
                // so it affects the data loaded.
                TableController.SelectContext.Join(context, true);
            }
            return TableController.LoadData();
        }

        public bool ExecuteRemove(int itemIndex)
        {
            return _view.ExecuteRemove(itemIndex);
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return _view.ExecuteRemove(context);
        }

        /// <summary>
        /// Returns the first view row, in sorted and filtered order, that passes the check chosen
        /// by contains and allFields, or -1 if none does.
        /// </summary>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < _view.Count; i++)
            {
                if(contains)
                {
                    if (allFields)
                    {
                        if (IsValidAnyFieldContains(i, pattern))
                        {
                            return i;
                        }
                    }
                    else
                    {
                        if(IsValidContains(i, pattern))
                        {
                            return i;
                        }
                    }
                }
                else
                {
                    if(allFields)
                    {
                        if (IsValidAnyFieldFromBegin(i, pattern))
                        {
                            return i;
                        }
                    }
                    else
                    {
                        if (IsValidFromBegin(i, pattern))
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        public string[] GetAddedPropertyNames()
        {
            List<string> list = new List<string>();
            for (int i = 0; i < this.TableController.DataFields.Count; i++)
            {
                // The comparison is against the whole DisplayMember string. Example: with "A;B",
                // neither field A nor field B equals "A;B", so both stay in the result if visible.
                if (this.TableController.DataFields[i].Visible && !this.TableController.DataFields[i].FieldName.Equals(DisplayMember, StringComparison.CurrentCultureIgnoreCase))
                {
                    list.Add(this.TableController.DataFields[i].FieldName);
                }
            }
            return list.ToArray();
        }

        public DataField GetDataField(string dataProperty)
        {
            // Returns null rather than throwing for names the controller has no field for.
            if (TableController.DataFields.Contains(dataProperty))
            {
                return TableController.DataFields.Find(dataProperty);
            }
            else
            {
                return null;
            }
        }

        public object GetDataSourceController()
        {
            return TableController;
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public IEntityManager GetEntityManager()
        {
            return AppManager.GetEntityManager(_config.EntityInfoID);
        }

        public GingerContext GetItemContext(int itemIndex)
        {
            // Returns a context built from the view row, or null for an index outside the view.
            if (itemIndex < 0 || itemIndex >= _view.Count)
                return null;
            return new GingerContext(_view[itemIndex].Row);
        }

        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return -1;
        }

        public int IndexOf(object key)
        {
            if (_view == null)
                return -1;

            // The key is looked up in the full table first, then its position is searched for in
            // the filtered view. Example: a row that exists but is excluded by the current context
            // filter gives -1.
            DataRow src = TableController.Table.Rows.Find(key);

            if (src == null)
                return -1;

            for (int i = 0; i < _view.Count; i++)
            {
                if (_view[i].Row.Equals(src))
                    return i;
            }
            return -1;
        }

        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            displayName = string.Empty;

            // Null or DBNull keys, keys that are not IConvertible, keys with blank text and keys
            // absent from the table all give false with an empty displayName.
            if (ValueUtils.IsNullOrDBNull(keyValue))
            {
                return false;
            }

            if (keyValue is IConvertible)
            {
                string s = keyValue.ToString();
                if (string.IsNullOrWhiteSpace(s))
                {
                    return false;
                }

                #region Определяем запись
                DataRow row = null;
                row = TableController.Table.Rows.Find(keyValue);

                if (row == null)
                {
                    return false;
                }
                #endregion

                // If the configuration defines no display property, the key's own text is used as
                // the display name.
                if (_config.DisplayDataPropertyDefined)
                {
                    displayName = GetDisplayValueFromRow(row);
                }
                else
                {
                    displayName = s;
                }
                return true;
            }

            return false;
        }
        

        public void Release()
        {
            if (_view != null)
            {
                // The view is disposed and the manager reference dropped. _view keeps pointing at
                // the disposed view.
                _view.Dispose();
            }

            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            //Определение менеджера
            AppManager = value;
            // On a false return, AppManager may already be assigned even though the book is not
            // usable.
            if (AppManager == null)
            {
                return false;
            }

            //Определение конфигурации
            _config = config as ConfigReferenceBook;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // Configurable properties, ContextFieldsRequied among them, are applied here, before
            // SetRequiedContextFieldNames reads them at the end.
            _config.GetExtendedConfigProperties().Apply(this);

            //Определение контроллера данных
            TableController = AppManager.GetDataController(_config.DataControllerID, null) as IDataTableController;

            if (TableController == null)
            {
                return false;
            }

            // Only controllers loaded onStart or referenceback are accepted, because the book
            // filters an already loaded table in memory.
            if (TableController.LoadModel != DataLoadModel.onStart && TableController.LoadModel != DataLoadModel.referenceback)
            {
                AppManager.SendConfigurationError("Используемый справочник предназначен для работы с постоянными контроллерами.", GetDisplayName());
                return false;
            }

            _view = new GingerDataView(TableController);

            // A composite display member sorts by each existing column in brackets. Example:
            // "Name;Code;Missing" with no Missing column gives "[Name], [Code]".
            if (DisplayMember.Contains(";"))
            {
                _displayNameFieldsList.Clear();
                _displayNameFieldsList.AddRange(DisplayMember.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                // Removing from the end keeps the remaining indices valid during the loop.
                for (int i = _displayNameFieldsList.Count - 1; i >= 0; i--)
                {
                    if (TableController.Table.Columns.IndexOf(_displayNameFieldsList[i]) < 0)
                    {
                        _displayNameFieldsList.RemoveAt(i);
                    }
                }

                StringBuilder s = new StringBuilder();
                for (int i = 0; i < _displayNameFieldsList.Count; i++)
                {
                    if (s.Length > 0)
                    {
                        s.Append(", ");
                    }
                    s.Append("[");
                    s.Append(_displayNameFieldsList[i]);
                    s.Append("]");
                }

                _view.Sort = s.ToString();
            }
            else
            {
                // A single display member is used as the sort expression as is, without brackets.
                _view.Sort = this.DisplayMember;
            }
            _view.SelectionArrayChanged += View_SelectionArrayChanged;

            SetRequiedContextFieldNames();

            return true;
        }

        private void View_SelectionArrayChanged(object sender, EventArgs e)
        {
            if (SelectionArrayChanged != null)
            {
                SelectionArrayChanged(this, new EventArgs());
            }
        }

        #endregion IReferenceBook

        #region IReferenceBookDataTableController
        /// <summary>
        /// Применить контекст на фильтр
        /// </summary>
        /// <param name="context"></param>
        public void ApplyContext(GingerContext context)
        {
            try
            {
                // Errors from setting the filter, such as a rejected expression, are reported as
                // warnings. ObjectsListChanged is raised afterwards in every case.
                _view.RowFilter = GetStringFilterView(context);
            }
            catch (Exception exc)
            {
                AppManager.SendMessage(exc, GetDisplayName(), MessageLevel.warning);
            }

            if (ObjectsListChanged != null)
            {
                ObjectsListChanged(this, new EventArgs());
            }
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            return _view.GetValue(dataPropertyName, rowIndex);
        }

        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return _view.SetValue(value, rowIndex, dataProperty);
        }

        public bool ApplySort(string dataPropertyName)
        {
            return _view.ApplySort(dataPropertyName);
        }

        public GingerContext GetGlobalContext(int index)
        {
            return _view.GetGlobalContext(index);
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return _view.GetValuesControllerAdd(context);
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return _view.GetValuesControllerUpdate(rowIndex);
        }

        public int ExecuteAppend(IGingerValuesContext context)
        {
            return _view.ExecuteAppend(context);
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return _view.ExecuteUpdate(rowIndex, context);
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return _view.GetDataFieldSet(appManager);
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return _view.GetValue(df, rowIndex);
        }

        public object GetObject(int rowIndex)
        {
            return _view.GetObject(rowIndex);
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            return _view.GetContext(rowIndex);
        }
        
        public void RaiseListChanged()
        {
            _view.RaiseListChanged();
        }

        public IComparer<IReferenceItem> GetComparer()
        {
            return new ReferenceItemSortComparer();
        }

        public DataField[] GetFormatConditionFields()
        {
            return new DataField[0];
        }

        public void ReloadSource(GingerContext parametersContext = null)
        {
            _view.ReloadSource(parametersContext);
        }

        public DataRow GetRow(int index)
        {
           return _view.GetRow(index);
        }

        public int IndexOf(DataRow row)
        {
            return _view.IndexOf(row);
        }

        public void ResetList()
        {
            _view.ResetList();
        }

        public DataRow[] GetRowsSelection()
        {
            return _view.GetRowsSelection();
        }

        public void AddSelection(int index)
        {
            _view.AddSelection(index);
        }

        public void RemoveSelection(int index)
        {
            _view.RemoveSelection(index);
        }

        public bool IsSelected(int index)
        {
            return _view.IsSelected(index);
        }

        public object[] GetSelectionArray()
        {
            return _view.GetSelectionArray();
        }

        public object GetKey(int rowIndex)
        {
            // The key is read from the view row's primary key value. There is no range check
            // before GetRow.
            return GetRow(rowIndex).PrimaryKeyValue();
        }

        public string Delimeter
        {
            get { return _view.Delimeter; }
            set { _view.Delimeter = value; }
        }

        public IGingerDataObjectsCollection OwnerDataList
        {
            get { return this; }
        }

        public bool DisallowSort
        {
            get { return _view.DisallowSort; }
        }
        #endregion

        #region IReferenceBook

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }
        #endregion

        #region IReferenceBookDataTableController

        public int GetSelectionIndex(object item)
        {
            // Anything that is not a DataRow gives -1. Otherwise the view is searched linearly by
            // row equality.
            DataRow row = item as DataRow;
            if (row == null)
            {
                return -1;
            }

            for (int i = 0; i < _view.Count; i++)
            {
                if (_view[i].Row.Equals(row))
                {
                    return i;
                }
            }

            return -1;
        }


        public int GetSelectionCount()
        {
            return _view.GetSelectionCount();
        }

        #endregion

        #region IReferenceBookDataTableController

        public GingerCore.Config.ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }
        #endregion

        #region IReferenceBookDataTableController

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }
        #endregion

        #region IReferenceBookDataTableController

        public bool HasError(int rowIndex)
        {
            // The table-wide error flag is checked first, so rows are inspected only when the
            // table has errors.
            if (_view.Table.HasErrors)
            {
                DataRow row = GetRow(rowIndex);

                if (row != null)
                {
                    return row.HasErrors;
                }

            }
            return false;
        }

        public string GetErrorText(int rowIndex, string fieldName)
        {
            DataRow row = GetRow(rowIndex);
            if (row != null)
            {
                // Returns the column's error text, or an empty string if the row or column cannot
                // be found.
                int ind = row.Table.Columns.IndexOf(fieldName);
                if (ind >= 0)
                {
                    return row.GetColumnError(ind);
                }
            }
            return string.Empty;
        }
        #endregion

    }
}
