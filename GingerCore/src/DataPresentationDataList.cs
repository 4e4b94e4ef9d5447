/*
 * Presents a filtered and sorted view over the rows of a list controller, rebuilding it whenever
 * the controller reports a data source change. SetAppManager wires it up in a fixed order:
 * configuration, controller lookup and subscription, the view's field set, the totals calculator,
 * the filter builder, then the first selection, each step relying on earlier ones. The view holds
 * references to the controller's row objects, so it reads values through the controller's own
 * fields, matched by name. Edits go to the controller with the row's controller index or context.
 * Release removes the subscription again.
 */
using GingerCore.Config;
using GingerCore.DataObjects;
using GingerCore.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace GingerCore
{
    /// <summary>
    /// The list contents are the currently visible rows, replaced on every selection.
    /// </summary>
    public class DataPresentationDataList : List<IGingerData>, IGingerDataObjectsCollection, IDataPresentation
    {

        protected ConfigDataPresentation _config = null;

        /// <summary>
        /// Assigned once by one of the InitController overloads; its rows, fields and key name are
        /// the source for everything the view shows.
        /// </summary>
        protected IDataListController _listController = null;

        /// <summary>
        /// The view's own field set, either a clone of the controller's fields or built from
        /// ConfigDataFields; row values are not indexed by it.
        /// </summary>
        private DataFieldSet _dataFields = null;

        private DataField _sortField = null;

        /// <summary>
        /// Whether selections apply the filter builder; changed through Filtered, and reset by
        /// ResetItemsFiltered when no filter exists.
        /// </summary>
        private bool _filtered = false;

        private DataObjectsTotalCalculator _totalCalculator;

        private DataFieldsFilterBuilder _filterBuilder = null;

        /// <summary>
        /// With ConfigDataFields blank or whitespace, the view shows every controller field through
        /// a clone; otherwise it shows only the configured fields. _listController must already be
        /// set.
        /// </summary>
        protected void ResetDataFields()
        {
            if (string.IsNullOrWhiteSpace(this.ConfigDataFields))
            {
                _dataFields = _listController.DataFields.Clone();
                return;
            }
            _dataFields = new DataFieldSet(this.AppManager);
            _dataFields.RetrieveConfig(this.ConfigDataFields, "ConfigDataFields", _config);
        }

        /// <summary>
        /// Refills from a snapshot of all controller rows, then re-applies the current sort;
        /// descending order is rebuilt by sorting ascending and reversing, the same way ApplySort
        /// toggles it.
        /// </summary>
        protected void ResetItems()
        {
            this.Clear();
            this.AddRange(_listController.GetItems());
            if(_sortField!=null)
            {
                this.Sort(_sortField);
                if(this.SortDescendant)
                {
                    this.Reverse();
                }
            }
             this.RaiseListChanged();
        }

        /// <summary>
        /// When no filter exists, this clears _filtered directly, so FilteredChange is not raised,
        /// and shows all rows. Otherwise it keeps each controller row that the filter builder
        /// accepts, then sorts as ResetItems does.
        /// </summary>
        private void ResetItemsFiltered()
        {
            if(!_filterBuilder.FilterExists)
            {
                _filtered = false;
                ResetItems();
                return;
            }
            this.Clear();
            for(int i=0; i<_listController.Count; i++)
            {
                if(_filterBuilder.Check(_listController.GetItem(i)))
                {
                    this.Add(_listController.GetItem(i));
                }
            }
            if (_sortField != null)
            {
                this.Sort(_sortField);
                if (this.SortDescendant)
                {
                    this.Reverse();
                }
            }
            this.RaiseListChanged();
        }

        private string GetSortFieldName()
        {
            if (_sortField == null)
            {
                return string.Empty;
            }
            return _sortField.FieldName;
        }

        /// <summary>
        /// Finds the controller configuration by ConfigDataListID, reporting an error and returning
        /// false when it is absent. Otherwise it obtains a controller from the app manager,
        /// registers this view as a listening collection and subscribes to DataSourceChanged.
        /// </summary>
        protected virtual bool InitController()
        {
            ConfigDataListController cconfig = this.AppManager.ConfigManager.DataListControllers.Find(this.ConfigDataListID);
            if(cconfig==null)
            {
                this.AppManager.SendConfigurationError("Контроллера списка не найден");
                return false;
            }
            this._listController = this.AppManager.GetDataController(cconfig,new GingerContext(),null,false) as IDataListController;
            this._listController.AddListenCollection(this);
            this._listController.DataSourceChanged += ListController_DataSourceChanged;
            return true;
        }

        /// <summary>
        /// Accepts a controller only when none is assigned yet; a second assignment throws.
        /// </summary>
        protected virtual bool InitController(IDataListController controller)
        {
            if (this._listController != null)
            {
                throw new Exception("Повторное присвоение контроллера списка не допускается");
            }
            this._listController = controller;
            this._listController.AddListenCollection(this);
            this._listController.DataSourceChanged += ListController_DataSourceChanged;
            return true;
        }

        private void ListController_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            this.PerfomSelection();
        }

        /// <summary>
        /// Rebuilds the visible rows, filtered or not according to _filtered; called on each data
        /// source change, after an append and at the end of SetAppManager.
        /// </summary>
        protected void PerfomSelection()
        {
            if(_filtered)
            {
                ResetItemsFiltered();
                return;
            }
            ResetItems();
        }

        /// <summary>
        /// The calculator is pointed at this view rather than at the controller.
        /// </summary>
        protected void InitCalculator()
        {
             this._totalCalculator = new DataObjectsTotalCalculator();
            this._totalCalculator.CalculatedView = this;
        }

        /// <summary>
        /// Reads _dataFields, so it must run after ResetDataFields; later filter changes rebuild
        /// the rows through FilterBuilder_FilterChanged.
        /// </summary>
        protected void InitFilter()
        {
            this._filterBuilder = new DataFieldsFilterBuilder(this);
            this._filterBuilder.SetDataFields(this._dataFields);
            this._filterBuilder.FilterChanged += FilterBuilder_FilterChanged;
        }

        /// <summary>
        /// False here, which makes SetSelectContext do nothing unless a subclass overrides this.
        /// </summary>
        protected virtual bool GetContextRequied()
        {
            return false;
        }

        protected virtual void SetContext(IGingerValuesContext context)
        {
            
        }


        #region Implementation
        /// <summary>
        /// Empty array when no controller is assigned.
        /// </summary>
        public NativeInfoColumn[] GetNativeInfoColumns()
        {
            if(_listController!=null)
            {
                return this.AppManager.GetNativeInfoColumns(_listController.Configuration);
            }
            return new NativeInfoColumn[0];
        }

        [Configurable(typeof(ConfigDataField))]
        [ConfigOptional]
        [ConfigDisposable("")]
        [PropertyDisplayName("Поля")]
        [PropertyDescription("Если не указаны будут взяты все поля из списка")]
        public string ConfigDataFields { get; set; }

        //Обязательные параметры

        //Источник
        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(IDataListController))]
        [ConfigImportant]
        [PropertyDisplayName("Источник")]
        [PropertyDescription("Контроллер списка")]
        public int ConfigDataListID { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDisplayName("Запрет сортировки")]
        public bool DisallowSort { get; set; }
        
        [Configurable]
        [PropertyDisplayName("Начальная сортировка")]
        [PropertyDescription("Поле начальной сортировки списка (если есть и не пустое)")]
        [ConfigOptional]
        public string InitialSort { get; set; }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IVisualGingerDataBrowserHelper))]
        [PropertyDisplayName("Компоненты таблицы")]
        [PropertyDescription("Визуальные компоненты вызываемые из панели инструментов таблицы в программе")]
        public string TableHelpers { get; set; }


        /// <summary>
        /// Read from the controller, so these throw before one is assigned; AllowRemove reads the
        /// controller's AllowDelete, not its AllowRemove.
        /// </summary>
        public bool AllowAdd 
        { 
            get
            {
                return this._listController.AllowAdd;
            } 
        }

        public bool AllowUpdate
        { 
            get
            {
                return this._listController.AllowUpdate;
            } 
        }
        
        public bool AllowRemove 
        { 
            get 
            {
                return this._listController.AllowDelete;
            }          
        }

        public bool SortDescendant { get; private set; }

        public event EventHandler FilteredChange;

        public string SortFieldName
        {
            get
            {
                return GetSortFieldName();
            }
        }

        public bool Filtered 
        { 
            get
            {
                return GetFiltered();
            }
            set
            {
                SetFiltered(value);
            }
        }

        public DataFieldSet DataFields
        {
            get
            {
                return _dataFields;
            }
        }

        public IGingerFilterEngine Filter
        {
            get
            {
                return _filterBuilder;
            }
        }

        public ITotalCalculator TotalCalculator
        {
            get
            {
                return _totalCalculator;
            }
        }

        ConditionCheckerSet _colorFormatter = new ConditionCheckerSet();
        public ConditionCheckerSet ConditionManager
        {
            get
            {
                return this._colorFormatter;
            }
        }

        public bool GlobalContextExists 
        { 
            get
            {
                return this.DataFields.HasGlobalContext;
            }
        }

        public bool IsEditable
        {
            get
            {
                return this._listController.CommandsSet.IsEditable;
            }
        }

        public IDataListController Controller
        {
            get
            {
                return this._listController;
            }
        }

        [Configurable]
        
        public bool IsRefreshable { get; set; }


        /// <summary>
        /// True once InitFilter has created the filter builder.
        /// </summary>
        public bool AllowFilter
        {
            get
            {
                return this.Filter != null;
            }
        }
        
        public bool ContextRequied
        {
            get
            {
                return this.GetContextRequied();
            }
        }
        
        #endregion

        #region IGingerComponent

        public int ConfigID
        {
            get
            {
                return this._config.ID;
            }
        }
        #endregion

        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// The name is compared case-insensitively with the current sort: after sorting by Name, a
        /// request for name reverses the list and flips SortDescendant. Any other field in
        /// DataFields sorts ascending. Raises ObjectsListChanged on success, and the order survives
        /// later selections because ResetItems re-applies _sortField and SortDescendant.
        /// </summary>
        public bool ApplySort(string dataPropertyName)
        {
            if (this.DataFields.Contains(dataPropertyName))
            {
                if(dataPropertyName.Equals(GetSortFieldName(),StringComparison.CurrentCultureIgnoreCase))
                {
                    this.Reverse();
                    this.SortDescendant = !this.SortDescendant;
                }
                else
                {
                    this._sortField = this.DataFields.Find(dataPropertyName);
                    if (_sortField != null)
                    {
                        Sort(_sortField);
                        SortDescendant = false;
                    }
                    else
                    {
                        return false;
                    }
                }
                RaiseListChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads the controller only when IsRefreshable is configured; the view itself is rebuilt
        /// through the controller's DataSourceChanged, not here.
        /// </summary>
        public virtual bool ExecuteRefresh(int rowIndex = -1)
        {
            if(!this.IsRefreshable)
            {
                return false;
            }
            return _listController.LoadData();
        }

        public virtual ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return new ValueControllerSet(_listController.GetDataFieldsForAdd());
        }

        public virtual ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return new ValueControllerSet(_listController.GetDataFieldsForEdit(), GetContext(rowIndex));
        }

        /// <summary>
        /// Adds through the controller, rebuilds the view and returns the new row's position in it.
        /// Returns -1 when the controller adds nothing or when the filter leaves the new row out of
        /// the view.
        /// </summary>
        public virtual int ExecuteAppend(IGingerValuesContext context)
        {
            IGingerData data = _listController.Add(new GingerContext(context));
            if (data == null)
            {
                return -1;
            }
            this.PerfomSelection();
            return base.IndexOf(data);
        }

        /// <summary>
        /// The row's reflected context is copied and joined with the edits before the controller
        /// updates. The view is not re-selected here; it changes only if the controller raises
        /// DataSourceChanged.
        /// </summary>
        public virtual bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return false;
            }
            GingerContext ctx = new GingerContext(GetContext(rowIndex));
            ctx.Join(context, true);
            return _listController.Update(ctx);
        }

        /// <summary>
        /// Deletes through the controller with the row's context; an out-of-range index fails
        /// without calling it.
        /// </summary>
        public virtual bool ExecuteRemove(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return false;
            }
            return _listController.Delete(new GingerContext(GetContext(rowIndex)));
        }

        public virtual bool ExecuteRemove(IGingerValuesContext context)
        {
            return _listController.Delete(new GingerContext(context));
        }

        /// <summary>
        /// Builds the context by reflection from the row object's public properties, keyed by
        /// property name, not from data fields; for a GingerDataObjectControlled row that gives
        /// entries named DataFields and Values. An out-of-range index gives GingerContext.Empty().
        /// </summary>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            if(rowIndex<0 || rowIndex>=this.Count)
            {
                return GingerContext.Empty();
            }
            GingerContext result = new GingerContext();
            foreach(PropertyInfo pInfo in this[rowIndex].GetType().GetProperties())
            {
                result.Add(pInfo.Name, pInfo.GetValue(this[rowIndex]));
            }
            return result;
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return _dataFields;
        }

        public DataField[] GetFormatConditionFields()
        {
            List<DataField> fcFlds = new List<DataField>();
            foreach(DataField df in this._dataFields)
            {
                if(df.IsCondition)
                {
                    fcFlds.Add(df);
                }
            }
            return fcFlds.ToArray();
        }

        /// <summary>
        /// Only fields marked IsAppContextSender contribute, keyed by ContextName; values come
        /// through GetValue, so they are read from the matching controller field.
        /// </summary>
        public GingerContext GetGlobalContext(int index)
        {
            GingerContext result = new GingerContext();
            if(index<0 || index>=this.Count)
            {
                return result;
            }
            foreach (DataField df in this._dataFields)
            {
                if(df.IsAppContextSender)
                {
                    result.Add(df.ContextName, this.GetValue(df,index));
                }
            }
            return result;
        }

        /// <summary>
        /// Null when the index is out of range or the controller has no key field name; the key
        /// field is taken from the controller's field set, because row values follow that set.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return null;
            }
            if(string.IsNullOrEmpty(this._listController.KeyFieldName))
            {
                return null;
            }
            return this[rowIndex].GetValue(this._listController.DataFields.Find(this._listController.KeyFieldName));
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            return this.GetValue(this.DataFields.Find(dataPropertyName), rowIndex);
        }

        /// <summary>
        /// The view's field set may be a clone or a separate configuration, so the field is matched
        /// by FieldName to the controller's own field before reading; a name the controller lacks
        /// gives null.
        /// </summary>
        public object GetValue(DataField df, int rowIndex)
        {
            if(df == null)
            {
                return null;
            }
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return null;
            }
            DataField realField = _listController.DataFields.Find(df.FieldName);
            if (realField == null)
            {
                return null;
            }
            return this[rowIndex].GetValue(realField);
        }

        /// <summary>
        /// Linear search in view order using static object.Equals, so a null key matches the first
        /// row whose key value is null. Returns -1 when no key field name is configured.
        /// </summary>
        public int IndexOf(object key)
        {
            if (string.IsNullOrEmpty(this._listController.KeyFieldName))
            {
                return -1;
            }
            for(int i=0; i<this.Count; i++)
            {
                if(object.Equals(this[i].GetValue(_listController.DataFields.Find(_listController.KeyFieldName)), key))
                {
                    return i;
                }
            }
            return -1;
        }

        public void RaiseListChanged()
        {
            if (ObjectsListChanged != null)
            {
                ObjectsListChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Empties the view, unsubscribes from the controller, unregisters as a listener and drops
        /// AppManager; the controller itself is not released.
        /// </summary>
        public void Release()
        {
            this.Clear();
            if (_listController != null)
            {
                _listController.DataSourceChanged -= ListController_DataSourceChanged;
                _listController.RemoveListenCollection(this);
            }
            this.AppManager = null;
        }

        /// <summary>
        /// Accepts edits only for fields present in the view with IsInEdit set. The controller gets
        /// its own row index, because sorting and filtering make the view's order differ from the
        /// controller's.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            DataField df = DataFields.Find(dataProperty);
            if (df == null)
            {
                return false;
            }
            if(!df.IsInEdit)
            {
                return false;
            }
            return _listController.SetValue(value, GetControllerIndex(rowIndex), dataProperty);
        }

        /// <summary>
        /// Finds the controller position of the same row object by reference: if view row 0 holds
        /// the object at controller row 9, it returns 9. Out-of-range or unmatched rows fall back
        /// to the given index unchanged.
        /// </summary>
        private int GetControllerIndex(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return rowIndex;
            }
            for (int i = 0; i < _listController.Count; i++)
            {
                if (object.ReferenceEquals(_listController.GetItem(i), this[rowIndex]))
                {
                    return i;
                }
            }
            return rowIndex;
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        /// <summary>
        /// Calls SetContext only when ContextRequied is true, which this class never reports.
        /// </summary>
        public void SetSelectContext(IGingerValuesContext context)
        {
            if(this.ContextRequied)
            {
                SetContext(context);
            }
        }

        public int GetSelectCommandID()
        {
            return 0;
        }


        public GingerAppManager AppManager { get; protected set; }

        /// <summary>
        /// Returns false with nothing built when the app manager is null, when the config is not a
        /// ConfigDataPresentation (an error is reported) or when InitController fails. The later
        /// steps run in dependency order: the fields need the controller, the filter needs the
        /// fields, and the first selection uses the filter builder.
        /// </summary>
        public virtual bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if(AppManager == null)
            {
                return false;
            }
            _config = config as ConfigDataPresentation;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            if(!this.InitController())
            {
                return false;
            }
            
            ResetDataFields();

            InitCalculator();

            InitFilter();

            PerfomSelection();

            return true;
        }


        bool GetFiltered()
        {
            return this._filtered;
        }

        /// <summary>
        /// A repeated value is ignored; otherwise FilteredChange is raised before rebuilding, so
        /// handlers see the new flag but still the old rows.
        /// </summary>
        void SetFiltered(bool value)
        {
            if(this._filtered==value)
            {
                return;
            }
            this._filtered = value;
            if(FilteredChange!=null)
            {
                FilteredChange(this, new EventArgs());
            }
            if(_filtered)
            {
                ResetItemsFiltered();
                return;
            }
            ResetItems();
        }

        /// <summary>
        /// Rebuilds through the filtered path whatever _filtered holds; if the filter has been
        /// emptied, that path clears _filtered and shows all rows.
        /// </summary>
        private void FilterBuilder_FilterChanged(object sender, EventArgs e)
        {
            ResetItemsFiltered();
        }

        public string GetDisplayName()
        {
            return this._config.DisplayName;
        }

        public string GetDescription()
        {
            return this._config.Description;
        }

        public void Dispose()
        {
            this.Release();
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return this._config;
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// Looks up the controller's configuration again by ConfigDataListID instead of asking the
        /// assigned controller.
        /// </summary>
        public ConfigItem GetControllerConfig()
        {
            return this._config.ConfigManager.DataListControllers.Find(this.ConfigDataListID);
        }

        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= this.Count)
            {
                return null;
            }
            return this[rowIndex];
        }
    }
}
