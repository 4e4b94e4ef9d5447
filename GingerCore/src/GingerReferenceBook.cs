/*
 * Presents the rows of a configured data table controller as a selectable reference list, with a
 * display text, a key and case-insensitive text search. SetAppManager must run first. It binds the
 * configuration, gets the controller, validates DisplayMember, builds a GingerDataView over a
 * cloned field set, sets the display field and sort order, and applies the static filter; most
 * other members fail until it has run. Editing, selection, filtering and value access are mostly
 * delegated to that view. Key lookups go to the controller's table through Rows.Find. View events
 * are forwarded as FilteredChange and ObjectsListChanged.
 */
using GingerCore.Config;
using GingerCore.Data;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace GingerCore
{
    //Ссылочная модель данных с одним полем признака выборки, для выпадающих списко и других представлений 
    //Обеспенвает доступ для представлению в таблицах объектов
    //Обеспечивает фильтрованное представление данных для связанных загрузок

    //Имя для выбора в конфигураторе
    [ConfigDisplayName("Справочник без фильтра и сортировки")]
    [ConfigDescription("Базовый справочник для контроллеров таблиц со статической фильтрацией (опционально).")]
    public class GingerReferenceBook : IReferenceBookDataTableController, IDataListErrorProducer, IDataControllerListener,
        IColorFormatEditable, IDataListColorFormatter
    {
        //Исходное состояние
        protected GingerCore.Config.ConfigReferenceBook _config;

        //Менеджер приложения для данного объекта
        private GingerAppManager _appManager;

        //Значения из истопчника данных и ссылка на контроллер исходных данных
        //The control that displays the data
        protected GingerDataView _view;

        //Список доступных для фильтрации свойств данных
        private DataFieldSet _dataFields;

        //Поле данных выбранное для отображения
        private DataField _displayField;

        //If display member defined with ";- create virtual compaund display data field from fields specified in DisplayMember
        //or use existed field
        private List<string> _displayNameFieldsList = new List<string>();

        //Events

        public event EventHandler FilteredChange;

        /// <summary>
        /// Raised when the view's list changes and also when its filter changes, so list consumers
        /// refresh in both cases.
        /// </summary>
        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Raised after AddSelection or RemoveSelection has updated the view's selection.
        /// </summary>
        public event EventHandler SelectionArrayChanged;

        /// <summary>
        /// With a compound display member, the listed columns are joined with single spaces. For
        /// example, the fields "Last;First" with the values Smith and John give "Smith John". A
        /// DBNull cell adds nothing but keeps its separator, so a missing First value gives "Smith
        /// ".
        /// </summary>
        public string GetDisplayValueFromRow(DataRow row)
        {
            if (_displayNameFieldsList.Count > 0)
            {
                StringBuilder stbText = new StringBuilder();
                for (int j = 0; j < _displayNameFieldsList.Count; j++)
                {
                    if (j > 0) stbText.Append(" ");
                    stbText.Append(row[_displayNameFieldsList[j]]);
                }
                return stbText.ToString();
            }
            else
            {
                return row[this.DisplayMember].ToString();
            }
        }

        /// <summary>
        /// Returns the PrimaryKey of the configured data table controller, or an empty string when
        /// there is no configuration or the controller is not found.
        /// </summary>
        private string GetKeyMember()
        {
            if (_config == null) return string.Empty;
            ConfigDataTableController dtc = _appManager.ConfigManager.DataTableControllers.Find(_config.DataControllerID);
            if (dtc == null) return string.Empty;
            return dtc.PrimaryKey;
        }

        /// <summary>
        /// Returns 0 until SetAppManager has created the view.
        /// </summary>
        private int GetCount()
        {
            if (_view == null)
                return 0;
            return _view.Count;
        }

        private IReferenceItem GetReferenceItem(int index)
        {
            return GetViewReferenceItem(index);
        }

        /// <summary>
        /// Returns null for an index outside the view. Otherwise it returns a new wrapper around
        /// the view row on each call.
        /// </summary>
        private IReferenceItem GetViewReferenceItem(int index)
        {
            if (index < 0 || index >= _view.Count)
                return null;

            return new ReferenceItemDataRow(this, _view[index].Row);
        }

        /// <summary>
        /// The book needs an outside context only when the select command declares parameters. A
        /// missing controller, command set or command counts as no.
        /// </summary>
        private bool GetContextRequied()
        {
            if (TableController == null)
                return false;
            if (TableController.CommandsSet == null)
                return false;
            if (TableController.CommandsSet.SelectCommand == null)
                return false;

            return TableController.CommandsSet.SelectCommand.ParametersExists();
        }

        /// <summary>
        /// Prefix match against the composed display text, ignoring case in the current culture.
        /// </summary>
        private bool IsValidFromBegin(int index, string pattern)
        {
            return GetDisplayValueFromRow(this._view[index].Row).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// In compound mode each display field is tested on its own, not the joined text. So "Smith
        /// J" matches nothing here, while IsValidFromBegin would match it against "Smith John".
        /// </summary>
        private bool IsValidContains(int index, string pattern)
        {
            if (_displayNameFieldsList.Count > 0)
            {
                for (int i = 0; i < _displayNameFieldsList.Count; i++)
                {
                    if (this._view[index].Row[_displayNameFieldsList[i]].ToString()
                        .Contains(pattern, StringComparison.CurrentCultureIgnoreCase)) return true;
                }
                return false;
            }
            else
            {
                return this._view[index].Row[this.DisplayMember].ToString()
                        .Contains(pattern, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Only string, compound and entity fields are searched, compared by their display value.
        /// Columns without a DataField in the controller's field set are skipped. That field set
        /// does not include the virtual compound field added in SetAppManager.
        /// </summary>
        private bool IsValidAnyFieldFromBegin(int index, string pattern)
        {
            DataRow row = this._view[index].Row;
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                DataField df = this.GetDataField(row.Table.Columns[i].ColumnName);
                if (df == null) continue; // deny if it's System column
                if (df.ValueType == GingerValueType.gString || df.ValueType == GingerValueType.gCompaund 
                    || df.ValueType == GingerValueType.gEntity)
                {
                    if (df.GetDisplayValue(row[i]).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase)) 
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same field selection as IsValidAnyFieldFromBegin, but matches the pattern anywhere in
        /// the display value.
        /// </summary>
        private bool IsValidAnyFieldContains(int index, string pattern)
        {
            DataRow row = this._view[index].Row;
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                DataField df = this.GetDataField(row.Table.Columns[i].ColumnName);
                if (df == null) continue; // deny if it's System column
                if (df.ValueType == GingerValueType.gString || df.ValueType == GingerValueType.gCompaund
                    || df.ValueType == GingerValueType.gEntity)
                {
                    if (df.GetDisplayValue(row[i]).Contains(pattern, 
                        StringComparison.CurrentCultureIgnoreCase)) return true;
                }
            }

            return false;
        }

        //обновление списка значений для операций ВСТАВКИ, чтобы значения были скорректированы согласно бизнес правилам
        //используется специализацией под конкретную модель с более широкими полномочиями
        protected virtual void UpdateValuesControllerForInsert(ValueControllerSet vcs)
        {
        }

        //Дочерний или базовый
        protected virtual bool GetIsChild()
        {
            return false;
        }

        //Фильщтрация разрешена
        protected virtual bool GetFilterAllowed()
        {
            // A child book always allows filtering, even when it is a tree. A tree that is not a
            // child never does.
            if (this.IsChild) return true;
            if (IsTree) return false;//tree view not uses search filter
            return true;
        }

        //Дерево
        protected virtual bool GetIsTree()
        {
            return false;
        }

        //Разрешить добавление
        protected virtual bool GetAllowAdd()
        {
            // A configured custom insert command (CommandInsertID other than 0) allows adding
            // whatever the controller's own AllowAdd says.
            if (TableController == null)
                return false;
            if (_config.CommandInsertID != 0)
                return true;
            return TableController.AllowAdd;
        }

        //Управление доступом и изменениями фильтрации производится через определение фильтруемых полей и их значений
        //за исключением нижеследующих параметров, для которых фильтрация предопределена

        //Или выбор по ссылочному полю базового объекта
        //Или определн контрллер индивидуального представления (обычный справочник без варинантов преобразования)

        //Автомат интерфейса ссылочных объектов
        public int ConfigID
        {
            get { return this._config.ID; }
        }

        /// <summary>
        /// Goes through Release, so a book shared by the application manager keeps its view.
        /// </summary>
        public void Dispose()
        {
            this.Release();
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
            // Returns null when there is no configuration or when EntityInfoID is 0.
            if (this._config == null) return null;
            if (this._config.EntityInfoID == 0) return null;

            return AppManager.GetEntityManager(this._config.EntityInfoID);
        }

        public void LocateData(object keyValue, IDataController controller)
        {
        }

        public void RefreshData(object keyValue, IDataController controller)
        {
        }

        /// <summary>
        /// A book the manager reports as shared is left intact for its other users. Otherwise the
        /// view is disposed and the manager link is cleared, which makes any further Release call
        /// do nothing.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
            {
                if (AppManager.GetReferenceBookIsShared(this)) return;
                if (_view != null) _view.Dispose();
                _appManager = null;
            }
        }

        public void RemoveData(object keyValue, IDataController controller)
        {
        }

        public void ResetData(IDataController controller)
        {
        }

        //Подготовка копии
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            // The manager is stored before the null check, so passing null unlinks the book and
            // returns false.
            this._appManager = value;

            if (this._appManager == null) return false;

            if (configItem is GingerCore.Config.ConfigReferenceBook) this._config = configItem as ConfigReferenceBook;
            else
            {
                this._appManager.SendConfigurationError(configItem.DisplayName + " IS NOT a configuration of reference book");
                return false;
            }

            // This runs before StaticFilter and the other properties are read below, so any values
            // it sets on this object are already in place.
            _config.GetExtendedConfigProperties().Apply(this);

            // The controller is requested with this book as its listener and must be an
            // IDataTableController; any other result is reported as a configuration error.
            this.TableController = this._appManager.GetDataController(
                this._config.DataControllerID, this) as IDataTableController;

            if (this.TableController == null)
            {
                this._appManager.SendConfigurationError(
                    configItem.DisplayName + " requied IDataTableController (DataControllerID = " + this._config.DataControllerID + ")");
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.DisplayMember))
            {
                this._appManager.SendConfigurationError(
                    "Display member requied! (Refrence book = " + this._config.DisplayName + ")");
                return false;
            }

            //View clone
            this._dataFields = this.TableController.DataFields.Clone();
            // The view is built on a clone of the controller's fields, so the virtual compound
            // field added below changes only this book's field set.
            this._view = new GingerDataView(this.TableController, this._dataFields);

            // A ";" in DisplayMember switches to compound display mode.
            if (this.DisplayMember.Contains(";"))
            {
                this._displayNameFieldsList.Clear();
                // Empty entries are dropped, so "Name;Code;" gives ["Name","Code"].
                this._displayNameFieldsList.AddRange(this.DisplayMember.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                // The loop runs backwards so that RemoveAt does not shift entries not yet visited.
                // Names that are not columns of the controller's table are dropped from the list
                // used for display text and sorting.
                for (int i = _displayNameFieldsList.Count - 1; i >= 0; i--)
                {
                    if (this.TableController.Table.Columns.IndexOf(_displayNameFieldsList[i]) < 0)
                    {
                        _displayNameFieldsList.RemoveAt(i);
                    }
                }

                //create virtual field

                DataFieldStringCompaund df = new DataFieldStringCompaund()
                {
                    FieldName = this._config.CompaundDisplayDataField,
                    Caption = this._config.ItemCaption,
                    FieldNames = this.DisplayMember
                };

                // The virtual field keeps the full, unfiltered DisplayMember as its FieldNames. It
                // becomes both the display field and the main field of this book's field set.
                this._dataFields.Add(df);

                this._displayField = df;

                this._dataFields.SetMainFieldName(df.FieldName);

                //sort view
                StringBuilder stbSort = new StringBuilder();
                // Builds a sort such as "[Name], [Code]". The brackets keep column names that
                // contain spaces valid in the view's sort expression. If no names remain, the sort
                // is empty.
                for (int i = 0; i < _displayNameFieldsList.Count; i++)
                {
                    if (stbSort.Length > 0) stbSort.Append(", ");
                    stbSort.Append("[");
                    stbSort.Append(_displayNameFieldsList[i]);
                    stbSort.Append("]");
                }

                this._view.Sort = stbSort.ToString();
            }
            else
            {
                // Single-field mode: that field is the display field and the main field, and the
                // view is sorted by it.
                this._displayField = this._dataFields.Find(this.DisplayMember);
                this._dataFields.SetMainFieldName(this.DisplayMember);
                this._view.Sort = this.DisplayMember;
            }

            // The filter is stored as the view's static filter and also applied at once. If the
            // expression is rejected, a warning is sent and both the row filter and StaticFilter
            // are cleared.
            if (!string.IsNullOrEmpty(this.StaticFilter))
                try
                {
                    this._view.StaticFilterString = this.StaticFilter;
                    this._view.RowFilter = this.StaticFilter; //activate filter
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, this.GetDisplayName(), MessageLevel.warning);
                    this._view.RowFilter = "";
                    this.StaticFilter = string.Empty;
                }

            // The handlers are attached only after setup succeeds, so a failed SetAppManager
            // leaves no subscription.
            this._view.FilteredChange += this._view_FilteredChange;
            this._view.ObjectsListChanged += this.View_ListChanged;

            return true;
        }

        /// <summary>
        /// A filter change is forwarded as both FilteredChange and ObjectsListChanged.
        /// </summary>
        private void _view_FilteredChange(object sender, EventArgs e)
        {
            this.FilteredChange?.Invoke(this, new EventArgs());
            this.ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        private void View_ListChanged(object sender, EventArgs e)
        {
            this.ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Maps a key to its display text. Null or DBNull keys, keys that are not IConvertible and
        /// keys whose text is blank return false with an empty name. The lookup goes to the
        /// controller's table, not the filtered view, so rows hidden by a filter are still found.
        /// Rows.Find requires a primary key on that table.
        /// </summary>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            displayName = string.Empty;

            if (ValueUtils.IsNullOrDBNull(keyValue)) return false;

            if (keyValue is IConvertible)
            {
                string key = keyValue.ToString();
                if (string.IsNullOrWhiteSpace(key))
                {
                    return false;
                }

                DataRow row = null;

                row = this.TableController.Table.Rows.Find(keyValue);

                if (row == null)
                {
                    return false;
                }

                // Without a configured display property the key's own text is returned. For
                // example, the key 5 gives "5".
                if (this.Config.DisplayDataPropertyDefined)
                {
                    displayName = this.GetDisplayValueFromRow(row);
                }
                else
                {
                    displayName = key;
                }
                return true;
            }

            return false;
        }

        //Контроллер данных
        public IDataTableController TableController { get; set; }

        //Конфигурация
        public GingerCore.Config.ConfigReferenceBook Config
        {
            get { return this._config; }
        }

        public GingerAppManager AppManager
        {
            get { return this._appManager; }
        }

        public string DisplayMember
        {
            get { return this._config.DisplayDataPropertyName; }
        }

        public string KeyMember
        {
            get { return GetKeyMember(); }
        }

        public int Count
        {
            get { return GetCount(); }
        }

        public bool ContextRequied
        {
            get { return GetContextRequied(); }
        }

        [GingerCore.Config.Configurable]
        public bool KeepActual { get; set; }

        [GingerCore.Config.Configurable]
        public string StaticFilter { get; set; }

        private ConditionCheckerSet _conditionManager = new ConditionCheckerSet();

        [GingerCore.Config.Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Connector of insert command have 'InsertDataReturnID' method")]
        public bool UseInsertCommandWithReturnID { get; set; }

        [GingerCore.Config.Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Use entity manager for display text of selected item otherwise DisplayMember will be used as default")]
        public bool UseEnityManagerForSelectedItem { get; set; }

        [GingerCore.Config.Configurable(typeof(ConfigGingerComponent))]
        [GingerCore.Config.SelectType(typeof(IVisualGingerDataBrowserHelper))]
        [PropertyDisplayName("Компоненты таблицы")]
        [PropertyDescription("Визуальные компоненты вызываемые из панели инструментов таблицы в программе")]
        public string TableHelpers { get; set; }

        public bool AllowAdd
        {
            get { return GetAllowAdd(); }
        }

        public bool AllowUpdate
        {
            get { return TableController.AllowUpdate; }
        }

        public bool AllowRemove
        {
            get { return TableController.AllowDelete; }
        }

        public bool IsTree
        {
            get { return GetIsTree(); }
        }

        public bool IsChild
        {
            get { return GetIsChild(); }
        }

        public IReferenceItem this[int index]
        {
            get { return GetReferenceItem(index); }
        }

        /// <summary>
        /// Reads every row of the controller's table, so view filtering and sort order do not
        /// apply. Each item pairs the key value with the display text. Its Notion is the given
        /// notion, or the key member name when none is given.
        /// </summary>
        public CompaundItem[] GetItems(string notion = null)
        {
            string key = GetKeyMember();
            CompaundItem[] ci = new CompaundItem[this.TableController.Table.Rows.Count];
            for (int i = 0; i < this.TableController.Table.Rows.Count; i++)
            {
                DataRow row = this.TableController.Table.Rows[i];
                ci[i] = new CompaundItem(row[key], GetDisplayValueFromRow(row));
                if (string.IsNullOrEmpty(notion))
                {
                    ci[i].Notion = key;
                }
                else
                {
                    ci[i].Notion = notion;
                }
            }

            return ci;
        }

        //ПРЕДСТАВЛЕНИЕ

        public DataField GetDataField(string dataProperty)
        {
            // Looks in the controller's field set, not this book's clone. Returns null when the
            // field is absent.
            if (TableController.DataFields.Contains(dataProperty))
            {
                return TableController.DataFields.Find(dataProperty);
            }

            return null;
        }

        /// <summary>
        /// Lists the visible controller fields other than the display member, compared without
        /// regard to case.
        /// </summary>
        public string[] GetAddedPropertyNames()
        {
            List<string> names = new List<string>();
            for (int i = 0; i < this.TableController.DataFields.Count; i++)
            {
                if (this.TableController.DataFields[i].Visible
                    && !this.TableController.DataFields[i].FieldName.Equals(this.DisplayMember, StringComparison.CurrentCultureIgnoreCase))
                    names.Add(this.TableController.DataFields[i].FieldName);
            }

            return names.ToArray();
        }

        //Загрузка данных одного элемента
        private DataRow LoadNewRow(object newID)
        {
            if (this.TableController.CommandsSet.AllowRefreshRow)
            {
                GingerContext gc = new GingerContext(this.TableController.KeyFieldName, newID);
                DataTable table = AppManager.ExecuteSelectCommand(this.TableController.CommandsSet.SelectRowCommand, gc);
                DataUtils.AddTableFromOther(this.TableController.Table, table, false);
                DataUtils.EmptyDataTable(table);
                table.Dispose();
            }
            else
            {
                this.TableController.LoadData();
            }

            return this.TableController.Table.Rows.Find(newID);
        }

        //ДЕЙСТВИЯ С ДАННЫМИ

        public bool ExecuteRemove(int itemIndex)
        {
            // Unlike the context overload, this raises no list-changed notification itself.
            return _view.ExecuteRemove(itemIndex);
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            bool result = _view.ExecuteRemove(context);
            //Send Messages
            RaiseListChanged();

            return result;
        }

        //Хотя бы одна стройка (rowIndex = -1) или запись
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            //refresh row
            if (rowIndex >= 0)
            {
                ReferenceItemDataRow ri = this.GetReferenceItem(rowIndex) as ReferenceItemDataRow;

                if (ri != null)
                {
                    if (this.TableController.RefreshRow(ri.Row)) return true;
                }
            }

            //refresh all
            try
            {
                TableController.LoadData();
                RaiseListChanged();
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex, this.GetDisplayName(), MessageLevel.critical);
                return false;
            }

            return true;
        }

        public bool ExecuteRefresh(GingerContext context)
        {
            if (context != null)
            {
                // The given context is merged into the controller's select context before a full
                // reload.
                TableController.SelectContext.Join(context, true);
            }

            return ExecuteRefresh();
        }

        public GingerContext GetItemContext(int itemIndex)
        {
            if (itemIndex < 0 || itemIndex >= this._view.Count)
                return null;

            return new GingerContext(this._view[itemIndex].Row);
        }

        /// <summary>
        /// Returns the first view index that matches in the chosen mode, in view order, or -1 when
        /// none does. An empty pattern matches the first row in every mode except the all-field
        /// modes on rows with no searchable field.
        /// </summary>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < this._view.Count; i++)
            {
                if (contains) // Contains
                {
                    if (allFields)
                    {
                        if (IsValidAnyFieldContains(i, pattern)) return i;
                    }
                    else
                    {
                        if (IsValidContains(i, pattern)) return i;
                    }
                }
                else  //From begining
                {
                    if (allFields)
                    {
                        if (IsValidAnyFieldFromBegin(i, pattern)) return i;
                    }
                    else
                    {
                        if (IsValidFromBegin(i, pattern)) return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The row is found by key in the controller's table and then located by a linear scan of
        /// the view. The result is -1 when the key is absent, when the row is filtered out of the
        /// view, or when Find throws, for example on a key of the wrong type.
        /// </summary>
        public int IndexOf(object key)
        {
            try
            {
                DataRow rowFind = TableController.Table.Rows.Find(key);
                if (rowFind == null) return -1;
                for (int i = 0; i < this._view.Count; i++)
                {
                    if (this._view[i].Row.Equals(rowFind)) return i;
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        public object GetDataSourceController()
        {
            return this.TableController;
        }

        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            if (allFields)
            {
                return IsValidAnyFieldContains(index, pattern);
            }
            else
            {
                return IsValidContains(index, pattern);
            }
        }

        /// <summary>
        /// Reads the configured image index field of the item as an integer, defaulting to -1. The
        /// item must be a ReferenceItemDataRow.
        /// </summary>
        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return ValueUtils.ValueAsInteger((item as ReferenceItemDataRow).GetPropertyValue(
                this._config.ItemImageIndexFieldName), -1);
        }

        public bool FilterAllowed
        {
            get { return GetFilterAllowed(); }
        }

        /// <summary>
        /// This book reports no sort column of its own; the view's sort was set in SetAppManager.
        /// </summary>
        public bool SortDescendant
        {
            get { return false; }
        }

        public string SortFieldName
        {
            get { return string.Empty; }
        }

        public bool Filtered
        {
            get { return _view.Filtered; }
            set
            {
                _view.Filtered = value;
            }
        }

        public DataFieldSet DataFields
        {
            get { return _dataFields; }
        }

        public IGingerFilterEngine Filter
        {
            get { return _view.Filter; }
        }

        public ITotalCalculator TotalCalculator
        {
            get { return null; }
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
            get { return _view.AllowFilter; }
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

        public string Delimeter
        {
            get { return _view.Delimeter; }
            set { _view.Delimeter = value; }
        }

        public IGingerDataObjectsCollection OwnerDataList
        {
            get { return this; }
        }

        public void ApplyContext(GingerContext context)
        {
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            return _view.GetValue(dataPropertyName, rowIndex);
        }

        public object GetObject(int index)
        {
            return _view.GetObject(index);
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

        /// <summary>
        /// When the configured insert command exists, the values controller is built from that
        /// command and filled from the context, and then the virtual hook lets a subclass adjust
        /// it. Otherwise the view builds the controller.
        /// </summary>
        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            //Custom insert model using
            if (this.AppManager.ConfigManager.Commands.Exists(this._config.CommandInsertID))
            {
                ValueControllerSet vcs = new ValueControllerSet(this.AppManager);
                DataUtils.RetriveValuesController(vcs, _config.CommandInsertID);
                vcs.SetContextValues(context);
                UpdateValuesControllerForInsert(vcs);
                return vcs;
            }

            return _view.GetValuesControllerAdd(context);
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return _view.GetValuesControllerUpdate(rowIndex);
        }

        /// <summary>
        /// Custom insert path: on success the new key is read back from the context under
        /// KeyMember. InsureKey is called with it, and its view index is returned; a failed insert
        /// returns -1. This path raises no list-changed notification, while the default path does.
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            GingerContext gc = new GingerContext(context);
            //Custom insert model using
            if (this.AppManager.ConfigManager.Commands.Exists(this._config.CommandInsertID))
            {
                if (this.AppManager.ExecuteInsertCommand(this.AppManager.ConfigManager.Commands.Find(this._config.CommandInsertID), gc, KeyMember, false))
                {
                    {
                        object rid = gc[KeyMember];
                        this._view.TableController.InsureKey(rid);
                        return this._view.IndexOf(rid);
                    }
                }

                return -1;
            }

            {
                int index = this._view.ExecuteAppend(gc);

                RaiseListChanged();

                return index;
            }
        }

        /// <summary>
        /// The list-changed notification is raised whether or not the update succeeded.
        /// </summary>
        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            bool value = _view.ExecuteUpdate(rowIndex, context);

            RaiseListChanged();
            
            return value;
        }

        /// <summary>
        /// Returns this book's cloned field set; the manager argument is not used.
        /// </summary>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return this._dataFields;
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return this._view.GetValue(df, rowIndex);
        }

        /// <summary>
        /// Adds the row's reference item under "ReferenceItem" next to the row's own values.
        /// </summary>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            GingerContext result = new GingerContext(this._view.GetContext(rowIndex));
            result.Add("ReferenceItem", this.GetReferenceItem(rowIndex));
            return result;
        }

        public void RaiseListChanged()
        {
           _view.RaiseListChanged();
        }

        public IComparer<IReferenceItem> GetComparer()
        {
            return new ReferenceItemSortComparer();
        }

        public GingerCore.Data.DataFieldsColorFormatBuilder ColorFormatBuilder { get; set; }

        public DataField[] GetFormatConditionFields()
        {
            return new DataField[0];
        }

        public void ReloadSource(GingerContext parametersContext = null)
        {
            _view.ReloadSource(null);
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

            SelectionArrayChanged?.Invoke(this, new EventArgs());
        }

        public void RemoveSelection(int index)
        {
            _view.RemoveSelection(index);

            SelectionArrayChanged?.Invoke(this, new EventArgs());
        }

        public bool IsSelected(int index)
        {
            return _view.IsSelected(index);
        }

        public object[] GetSelectionArray()
        {
            return _view.GetSelectionArray();
        }

        /// <summary>
        /// Returns the primary key value of the row at that view index.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            return DataUtils.PrimaryKeyValue(this.GetRow(rowIndex));
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        /// <summary>
        /// Only DataRow items are recognised; anything else gives -1. Matching is a linear scan
        /// over the view rows.
        /// </summary>
        public int GetSelectionIndex(object item)
        {
            DataRow row = item as DataRow;
            if (row == null) return -1;
            for (int i = 0; i < this._view.Count; i++)
            {
                if (this._view[i].Row.Equals(row)) return i;
            }

            return -1;
        }

        public int GetSelectionCount()
        {
            return _view.GetSelectionCount();
        }

        public GingerCore.Config.ConfigItem GetOwnerConfiguration()
        {
            return this._config;
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// The table-wide HasErrors flag is checked first, so most calls return without fetching a
        /// row.
        /// </summary>
        public bool HasError(int rowIndex)
        {
            if (this._view.Table.HasErrors)
            {
                DataRow row = this.GetRow(rowIndex);
                if (row != null)
                {
                    return row.HasErrors;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string when the row or the named column is missing.
        /// </summary>
        public string GetErrorText(int rowIndex, string fieldName)
        {
            DataRow row = this.GetRow(rowIndex);
            if (row != null)
            {
                int col = row.Table.Columns.IndexOf(fieldName);
                if (col >= 0)
                {
                    return row.GetColumnError(col);
                }
            }

            return string.Empty;
        }

        public bool IsFieldColorFormating(DataField df)
        {
            if (this.ColorFormatBuilder == null) return false;
            return this.ColorFormatBuilder.Contains(df);
        }

        /// <summary>
        /// With no format builder, returns false and null colors. Otherwise the builder checks the
        /// view row at that index.
        /// </summary>
        public bool CheckColors(DataField field, int rowIndex, ColorsValue defaultColors, out ColorsValue formatColors)
        {
            if (ColorFormatBuilder == null)
            {
                formatColors = null;
                return false;
            }

            return ColorFormatBuilder.Check(field, this._view[rowIndex].Row, defaultColors, out formatColors);
        }
    }
}
