/*
 * Presents supplier offer rows as a sortable, filterable list behind the GingerCore collection and
 * presentation interfaces. The base class keeps the full row set in a source list and holds in
 * itself only the rows currently shown. Filtering rebuilds the shown rows from that source, and
 * sorting reorders them in place with a comparer chosen from the sort field. SetAppManager must
 * run first: it reads the configuration, resolves the offer service, creates the filter builder
 * and then calls InitExtra. One subclass loads the rows of a single offer document and computes
 * its totals; the other merges rows from every document of the service, presorted by native name
 * when that field is configured.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    /// <summary>
    /// Sorting and filtering change only the items of this list; _listSource is a separate list
    /// filled by SetSourceList and keeps its own order, so dropping a filter brings rows back in
    /// source order.
    /// </summary>
    [ConfigDisplayName("Набор предложений")]
    [ConfigDescription("Базовый класс для формирования набора записей из прайс-листа(ов)")]
    public class OfferRowsDataCollection: List<IOfferRow>, IGingerDataObjectsCollection, IDataPresentation
    {
        #region - Поля класса -

        //конфигурация из файла конфигурации, переданная при инициализации
        private ConfigDataPresentation _config;

        //Список источник данных (используется для установки фильтрации)
        private List<IOfferRow> _listSource;

        //ссылка на сервис
        private IOfferService _service;

        //условия проверки
        private ConditionCheckerSet _condManager = new ConditionCheckerSet();

        //Изначальная колонка для сортировки (нужна при восстановлении текущей после снятии фильтрации(только для коллекции <see cref="OfferRowsDataCollectionAll"/> ))
        protected DataField _initialSortField;

        //Текущая колонка для сортировки
        private DataField _sortedField;

        //Флаг фильтрации, в случае истины - используется заранее составленный список источник данных <see cref="_listSource"/>
        private bool _filtered = false;

        //Класс выполняющий построение фильтра
        private DataFieldsFilterBuilder _filterBuilder = null;

        #endregion

        #region - Методы класса-

        #region - работа с сортировкой -
        //Получить имя свойства текущего отображаемого поля
        private string GetSortedFieldName()
        {
            // With no active sort an empty name is returned, so SortFieldName reports no sort and
            // ApplySort treats a request for a named field as a new field.
            if (_sortedField == null)
            {
                return string.Empty;
            }
            return _sortedField.FieldName;
        }
        //Задать текущее отображаемое поле
        protected internal void SetSortedField(DataField df, bool desc=false)
        {
            // Only records the field and direction; rows are not reordered here, so callers sort
            // first or, as SetFilteredRows does, clear the sort. Calling with one argument also
            // resets the direction to ascending.
            _sortedField = df;
            SortDescendant = desc;
        }

        protected internal void SetInitialSortedField(DataField df)
        {
            // OfferRowsDataCollectionAll sets this; in the other collections it stays null, so
            // turning a filter off leaves no sort field.
            _initialSortField = df;
        }
        //Выполнить сортировку коллекции по полю
        private bool SortByDataField(DataField df)
        {
            //выполнить сравнение в соответствии с полем
            if (df.FieldName.Equals(Service.FieldNameNativeName))
            {//название поставщика = Название в прайсе Поставщика
                // Field names are matched case-sensitively against the six service field names,
                // each mapped to its own comparer, before the field's own comparer is considered.
                SortRowsByComparer(new OfferComparerNativeName());
                return true;
            }
            if (df.FieldName.Equals(Service.FieldNameNativePrice))
            {//цена поставщика = Цена в прайсе поставщика
                SortRowsByComparer(new OfferComparerNativePrice());
                return true;
            }
            if (df.FieldName.Equals(Service.FieldNamePrice))
            {//базовая  цена 
                SortRowsByComparer(new OfferComparerBasePrice());
                return true;
            }
            if (df.FieldName.Equals(Service.FieldNameSalePrice))
            {//Цена продажи
                SortRowsByComparer(new OfferComparerSalePrice());
                return true;
            }
            if(df.FieldName.Equals(Service.FieldNameDocDate))
            {//Дата поставщика
                SortRowsByComparer(new OfferComparerDocDate());
                return true;
            }
            if (df.FieldName.Equals(Service.FieldNamePartnerName))
            {//Имя поставщика
                SortRowsByComparer(new OfferComparerPartnerName());
                return true;
            }
            // Any other field sorts only when the DataField can itself compare rows and is passed
            // as the comparer. Otherwise false is returned and the order is left unchanged.
            if (df.IsComparer)
            {
                SortRowsByComparer(df);
                return true;
            }

            return false;
        }

        //Выполнить сортировку с использованием компаратора
        private void SortRowsByComparer(IComparer<IOfferRow> comparer)
        {
            // The SortedSet orders rows as they are inserted; if the comparer returns 0 for two
            // rows, the set stores only the first, so the rebuilt list then has fewer rows than
            // before.
            SortedSet<IOfferRow> sortstore = new SortedSet<IOfferRow>(comparer);
            foreach (IOfferRow row in this)
            {
                sortstore.Add(row);
            }
            // Clearing and refilling keeps the same list object, so code holding a reference to
            // this collection sees the new order.
            this.Clear();
            this.AddRange(sortstore.ToArray());
            sortstore.Clear();
        }
        #endregion
        
        private bool GetAllowRemove()
        {
            // Removal is allowed only for an OfferServiceDB service or subclass whose configured
            // commands contain SetIgnoredOfferRowCommandID; any other service gives false.
            if (!ReflectionUtils.IsTypeOrSubClass(_service.GetType(), typeof(OfferServiceDB)))
            {
                return false;
            }

            return _service.AppManager.ConfigManager.Commands.Exists(((OfferServiceDB)_service).SetIgnoredOfferRowCommandID);
        }
        /// <summary>
        /// Задать в коллекции для отображения только строки прошедшие фильтрацию
        /// </summary>
        private void SetFilteredRows()
        {
            // Filtering always starts from the full source, not from the rows now shown, so each
            // filter change is applied to every row again rather than narrowing the current
            // result.
            List<IOfferRow> newList = new List<IOfferRow>(_listSource.Count);
            foreach (var row in _listSource)
            {
                if(_filterBuilder.Check(row))
                {
                    newList.Add(row);
                }
            }
            this.Clear();
            this.AddRange(newList.ToArray());
            newList.Clear();
            // Filtered rows keep source order, so the sort field is cleared and the direction
            // reset to match; listeners are notified after the list is rebuilt.
            SetSortedField(null);
            RaiseListChanged();
        }
        /// <summary>
        /// Задать для отображения полное множество строк
        /// </summary>
        private void SetAllRows()
        {
            // Rows return in _listSource order and the sort field is set to the initial one
            // without sorting; the two agree because the merged list of OfferRowsDataCollectionAll
            // is built already sorted by that field. A sort chosen by the user is lost.
            this.Clear();
            this.AddRange(_listSource.ToArray());
            SetSortedField(_initialSortField);
            RaiseListChanged();
        }
        /// <summary>
        /// Восстановить состояние сортировки
        /// </summary>
        private void RestoreSort()
        {
            // Re-applies the current sort by sorting ascending on the field and reversing when the
            // direction is descending.
            if (_sortedField != null)
            {
                SortByDataField(_sortedField);
                if (SortDescendant)
                {
                    this.Reverse();
                }
            }
        }
        protected void SetSourceList(List<IOfferRow> source)
        {
            // The shown rows are cleared before the null check, so a null source leaves the
            // collection empty. The source list is kept by reference, while the shown rows are a
            // copy of its items.
            this.Clear();
            _listSource = source;
            if(_listSource == null)
            {
                return;
            }
            this.AddRange(_listSource.ToArray());
        }
        /// <summary>
        /// Будет ли использоваться глобальный контекст
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetContextRequied()
        {
            // Read through ContextRequied; subclasses override it to require a global context.
            return false;
        }

        protected virtual ITotalCalculator GetTotalCalculator()
        {
            // Null means no totals; SetValue then skips recalculation.
            return null;
        }
        /// <summary>
        /// Инициализация экстра атрибутов. Вызывается в конце метода SetAppManager
        /// </summary>
        protected virtual void InitExtra()
        { }

        protected void DataFieldsInit()
        {
            // Uses AppManager, _config, _service and _filterBuilder, all set by SetAppManager, so
            // this must not run before it.
            DataFields = new DataFieldSet(AppManager);
            ConfigDataFieldSet config = new ConfigDataFieldSet(DataFieldsID, nameof(DataFieldsID), _config);
            DataFields.RetrieveConfig(config);
            //Количество и ИД товара в поставщике - редактируемы
            foreach (var df in DataFields)
            {
                // Names are compared ignoring case; only the order quantity and product ID fields
                // become editable, matching the two fields SetValue accepts, and every other field
                // is made read-only whatever the configuration says.
                if (df.FieldName.Equals(_service.FieldNameOrder, StringComparison.CurrentCultureIgnoreCase))
                {
                    df.Editable = true;
                    df.EditableInList = true;
                    continue;
                }
                else if (df.FieldName.Equals(_service.FieldNameProductID, StringComparison.CurrentCultureIgnoreCase))
                {
                    df.Editable = true;
                    df.EditableInList = true;
                    continue;
                }
                df.Editable = false;
                df.EditableInList = false;
            }
            // The filter builder receives the final field set so filter conditions refer to these
            // same fields.
            _filterBuilder.SetDataFields(DataFields);
        }
        #endregion

        #region - Коллекция DataObjectsCollection -
        #region - свойства -

        #region - публичные -
        /// <summary>
        /// Looked up through AppManager.GetService in SetAppManager after the configured property
        /// values have been applied to this object.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// When empty, the document collection takes its fields from the document rows instead; the
        /// all-documents collection always builds them from this configuration.
        /// </summary>
        [Configurable(typeof(ConfigDataField))]
        [PropertyDisplayName("Отображаемые поля")]
        [PropertyDescription("Колонки для представления данных. Если не указаны будут взяты стандартные колонки предложения")]
        public string DataFieldsID { get; set; }

        #endregion

        #region - доступные только на внутреннем и производном уровнях  -
        public IOfferService Service
        {
            get
            {
                return _service;
            }
        }
        #endregion
        #region - интерфейсные -
        public bool AllowAdd
        {
            get
            {
                return false;
            }
        }

        public bool AllowUpdate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set once in SetAppManager from GetAllowRemove; IsEditable mirrors it.
        /// </summary>
        public bool AllowRemove { get; private set; }

        /// <summary>
        /// False means ascending; ApplySort flips it when the same field is requested again, and
        /// SetSortedField resets it.
        /// </summary>
        public bool SortDescendant { get; private set; }

        public string SortFieldName
        {
            get
            {
                return GetSortedFieldName();
            }
        }

        public DataFieldSet DataFields { get; protected set; }

        public IGingerFilterEngine Filter 
        {
            get { return _filterBuilder; }
        }

        public ITotalCalculator TotalCalculator 
        {
            get
            { return GetTotalCalculator(); }
        }

        public ConditionCheckerSet ConditionManager 
        {
            get { return _condManager; }
        }

        #region - наследованные -

        public bool GlobalContextExists { get { return true; } }

        /// <summary>
        /// Only removal, which marks rows ignored, makes the collection editable; cell edits
        /// through SetValue do not affect this flag.
        /// </summary>
        public bool IsEditable { get { return AllowRemove; } }

        public bool IsRefreshable { get { return false; } }

        public bool AllowFilter { get { return true; } }

        public int ConfigID
        {
            get
            {
                // Valid only after SetAppManager has stored a ConfigDataPresentation.
                return _config.ID;
            }
        }

        public GingerAppManager AppManager { get; private set; }

        public bool ContextRequied
        {
            get { return GetContextRequied(); }
        }
        #endregion

        #endregion
        #endregion

        #region - методы -

        #region - интерфейсные -
        #region - реализация IGingerObjectList -
        /// <summary>
        /// Выполнить сортировку коллекции по полю
        /// </summary>
        /// <param name="dataPropertyName">Свойство - имя поля</param>
        /// <returns>Статус выполнения</returns>
        public bool ApplySort(string dataPropertyName)
        {
            // Unknown field names are rejected before any state is changed.
            if (!DataFields.Contains(dataPropertyName))
            {//если задано некорректное поле ничего не делаем
                return false;
            }
            // A repeat of the current field, ignoring case, flips the direction and reverses the
            // rows without sorting again. Example: sorted ascending by price as A 10, B 20;
            // requesting price again gives B 20, A 10 with SortDescendant true.
            if (dataPropertyName.Equals(GetSortedFieldName(), StringComparison.CurrentCultureIgnoreCase))
            {//если требуется установить сортировку по тому же полю - инвертируем флаг и восстановим порядок
                SortDescendant = !SortDescendant;
                this.Reverse();
                RaiseListChanged();
                return true;
            }
            // A new field always starts ascending; the field is recorded as the sort field only
            // when a comparer was found.
            SortDescendant = false;
            DataField df = DataFields.Find(dataPropertyName);
            if (SortByDataField(df))
            {
                SetSortedField(df);
                RaiseListChanged();
                return true;
            }
            return false;
        }
        #endregion
        public int ExecuteAppend(IGingerValuesContext context)
        {
            //добавление не реализовано
            return -1;
        }

        public bool ExecuteRefresh(int rowIndex = -1)
        {
            //в данный момент необходимость в обновлении не предусмотрено
            return false;
        }

        public bool ExecuteRemove(int rowIndex)
        {
            // Out-of-range indexes return false. The row stays in the collection; it is only
            // marked ignored through SetIgnored, whose result is returned.
            if (!CheckIndex(rowIndex))
            {
                return false;
            }
            return this[rowIndex].SetIgnored(true);
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            //удаление по контексту не реализовано
            return false;
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            //обновление по контексту не реализовано
            return false;
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            // There is no index check here, unlike GetKey and GetValue, so an out-of-range index
            // throws from the list indexer.
            return this[rowIndex].GetContext();
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        public DataField[] GetFormatConditionFields()
        {
            return DataFields.GetConditionFields();
        }

        public GingerContext GetGlobalContext(int index)
        {
            GingerContext result = new GingerContext();
            // The row's product ID and native name are stored under the service's field names, so
            // consumers read them by the same names the data fields use.
            result.Add(_service.FieldNameProductID, this[index].ProductID);
            result.Add(_service.FieldNameNativeName, this[index].NativeName);
            return result;
        }

        /// <summary>
        /// Проверить индекс на корректность
        /// </summary>
        /// <param name="rowIndex">Индекс</param>
        /// <returns>true - корректен, false - нет</returns>
        private bool CheckIndex(int rowIndex)
        {
            if(rowIndex<0 || rowIndex>=Count)
            {
                return false;
            }
            return true;
        }
        public object GetKey(int rowIndex)
        {
            if(CheckIndex(rowIndex))
            {
                // The row ID serves as the key; IndexOf does the reverse lookup.
                return this[rowIndex].GetRowID();
            }
            return null;
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            // Names not among the configured fields are still looked up directly on the row, so
            // row values without a column stay readable; known fields go through the DataField
            // overload.
            DataField df = DataFields.Find(dataPropertyName);
            if(df == null)
            {
                if (CheckIndex(rowIndex))
                {
                    return this[rowIndex].GetValue(dataPropertyName);
                }
                return null;
            }
            return GetValue(df, rowIndex);
        }
        public object GetValue(DataField df, int rowIndex)
        {
            if (CheckIndex(rowIndex))
            {
                return this[rowIndex].GetValue(df);
            }
            return null;

        }

        public object GetObject(int rowIndex)
        {
            if(rowIndex<0 || rowIndex>=this.Count)
            {
                return null;
            }
            return this[rowIndex];
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        public int IndexOf(object key)
        {
            // A null or DBNull key gives -1 without scanning.
            if (ValueUtils.IsNullOrDBNull(key))
            {
                return -1;
            }
            int keyIndex;
            foreach (var row in this)
            {
                // The row ID is an int and is compared through int.Equals(object), which is true
                // only for a boxed int of the same value, so a key passed as long or string never
                // matches. The scan is linear, and base.IndexOf then finds the row's position.
                keyIndex = row.GetRowID();
                if(keyIndex.Equals(key))
                {
                    return base.IndexOf(row);
                }
            }
            return -1;
        }

        public event EventHandler ObjectsListChanged;

        public void RaiseListChanged()
        {
            // Raised after sorting, reversing and filtering; SetSourceList and SetValue do not
            // raise it.
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public void Release()
        {
            // Only the shown rows are cleared; the source list and the service reference are kept.
            this.Clear();
        }

        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (!CheckIndex(rowIndex))
            {
                return false;
            }
            // Names are compared case-sensitively here, unlike DataFieldsInit, so dataProperty
            // must match the service's field name exactly.
            if (dataProperty.Equals(_service.FieldNameOrder))
            {
                // After the quantity is stored, totals are recalculated when a calculator exists,
                // so document totals follow each edit.
                this[rowIndex].OrderQuantaty = ValueUtils.ValueAsDecimal(value, 0);
                if (TotalCalculator != null)
                {
                    TotalCalculator.Calculate();
                }
                return true;
            }
            else if (dataProperty.Equals(_service.FieldNameProductID))
            {
                // Assigning the product is left to the row, and its result is returned.
                return this[rowIndex].SetDefineProduct(value);
            }
            return false;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            // A null manager stops setup here and reports failure, leaving config, service and
            // filter builder unset.
            if (AppManager == null)
            {
                return false;
            }
            // The configuration must be a ConfigDataPresentation; any other item is reported
            // through AppManager and setup stops.
            _config = config as ConfigDataPresentation;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // Configured property values such as OfferServiceID and DataFieldsID are applied
            // before the service lookup, which depends on OfferServiceID.
            _config.GetExtendedConfigProperties().Apply(this);

            _service = AppManager.GetService(OfferServiceID) as IOfferService;

            if (_service == null)
            {
                AppManager.SendConfigurationError("Сервис предложений недоступен или неопределен");
                return false;
            }

            // The service must exist before GetAllowRemove, and the filter builder must exist
            // before InitExtra, because subclasses call DataFieldsInit, which hands the fields to
            // it.
            AllowRemove = GetAllowRemove();
            _filterBuilder = new DataFieldsFilterBuilder();
            _filterBuilder.FilterChanged += Internal_filterBuilder_FilterChanged;
            InitExtra();
            return true;
        }

        private void Internal_filterBuilder_FilterChanged(object sender, EventArgs e)
        {
            // Filter edits rebuild the rows only while filtering is on; otherwise they take effect
            // when Filtered is next set to true.
            if(Filtered)
            {
                SetFilteredRows();
            }
        }
        #endregion
        #region - реализация IGingerDataPresentation -
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }
        public string GetDescription()
        {
            return _config.Description;
        }
        #endregion
        #region - реализация IGingerDataObjectsCollection -
        #region - события -
        public event EventHandler FilteredChange;
        #endregion

        #region - публичные методы -
        public bool Filtered
        {
            get
            {
                return _filtered;
            }
            set
            {
                // Assigning the current value does nothing and raises no event.
                if (_filtered == value)
                {
                    return;
                }
                _filtered = value;
                if (_filtered)
                {
                    SetFilteredRows();
                }
                else
                {
                    SetAllRows();
                }
                // FilteredChange follows the row rebuild and its ObjectsListChanged notification.
                FilteredChange?.Invoke(this, new EventArgs());
            }
        }
        #endregion
        #endregion
        #region - реализация IGingerDispose -
        public void Dispose()
        {
            Release();
        }
        #endregion
        #region - реализация IGingerDataObjectsCollection -
        /// <summary>
        /// Установить контекст по умолчанию
        /// </summary>
        public virtual void SetSelectContext(IGingerValuesContext context)
        {
            //не поддерживается
        }

        public int GetSelectCommandID()
        {
            return 0;
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            // The entity context wraps this collection and the index; the index is not checked
            // here.
            return new GingerEntityContext(this, index);
        }

        public ConfigItem GetControllerConfig()
        {
            return null;
        }
        #endregion

        #endregion
        #endregion
    }

    /// <summary>
    /// Shows the rows of one price-list document passed to SetDocument, which must follow
    /// SetAppManager when DataFieldsID is set, because DataFieldsInit uses the filter builder.
    /// Totals come from OfferDocumentTotal.
    /// </summary>
    [ConfigDisplayName("Набор предложений в прайс-листе")]
    [ConfigDescription("Набор записей предложений в прайс-листе поставщика")]
    public class OfferRowsDataCollectionDocument: OfferRowsDataCollection, IGingerDocumentComponent
    {
        private OfferDocumentTotal _totalCalculator;

        protected override ITotalCalculator GetTotalCalculator()
        {
            return _totalCalculator;
        }

        public IGingerDocument Document { get; private set; }
        public void SetDocument(IGingerDocument value)
        {
            // A null document is ignored and any previous document stays in place.
            if(value==null)
            {
                return;
            }
            // Documents not implementing IOfferDocument throw instead of returning false.
            if(!ReflectionUtils.InterfaceImplemented(value.GetType(), typeof(IOfferDocument)))
            {
                throw new Exception("Interface 'IOfferDocument' requied");
            }
            Document = value;
            if(string.IsNullOrEmpty(DataFieldsID))
            {
                // Without configured fields, the field set is produced by the document's row
                // collection.
                DataFields = ((IOfferDocument)Document).Rows.ProduceDataFields();
            }
            else
            {
                DataFieldsInit();
            }
            //Расчет итогов по данным
            _totalCalculator = new OfferDocumentTotal();
            // Totals are calculated once over the whole document before the rows are loaded; later
            // quantity edits recalculate them through SetValue.
            _totalCalculator.Document = (IOfferDocument)Document;
            _totalCalculator.Calculate();
            // The document's Rows list becomes the source list by reference; the shown rows are a
            // copy of its items.
            SetSourceList(((IOfferDocument)Document).Rows);
        }

    }

    /// <summary>
    /// Merges rows from every offer document of the service; the work happens in InitExtra at the
    /// end of SetAppManager, so no further call is needed.
    /// </summary>
    [ConfigDisplayName("Набор всех предложений")]
    [ConfigDescription("Класс для формирования набора записей из всех прайс-листов")]
    public class OfferRowsDataCollectionAll: OfferRowsDataCollection
    {
        #region - методы -

        /// <summary>
        /// Инициализация внутреннего экстра состава
        /// </summary>
        protected override void InitExtra()
        {
            base.InitExtra();
            // Without a service nothing is loaded and the collection stays empty.
            if (Service == null)
            {
                return;
            }
            DataFieldsInit();
            DataField nativeNameField = DataFields.Find(Service.FieldNameNativeName);
            if (nativeNameField == null)
            {
                //если нет поля названия в прайсе - значит все остальные могут отсутствовать
                //таким образом можно только перечислить все записи
                List<IOfferRow> all = new List<IOfferRow>(300_000);
                // Rows are appended document by document in the order of Service.OfferDocuments,
                // with no sort field set; 300_000 is only the initial capacity and the list grows
                // past it.
                foreach (var doc in Service.OfferDocuments)
                {
                    all.AddRange(doc.Rows);
                }
                SetSourceList(all);
            }
            else
            {
                // The wait indicator spans loading and sorting and is closed after the source list
                // is set.
                AppManager.WaitBegin("Подождите. Идет получение и сортировка предложений");
                // Rows are ordered by native name as they are inserted, and rows the comparer
                // reports as equal are kept once. The result is already sorted, so the native name
                // field becomes both the initial and current sort field without another sort,
                // letting SetAllRows restore it after filtering.
                SortedSet<IOfferRow> store = new SortedSet<IOfferRow>(new OfferComparerNativeName());
                foreach (var doc in Service.OfferDocuments)
                {
                    foreach (var row in doc.Rows)
                    {
                        store.Add(row);
                    }
                }
                List<IOfferRow> all = new List<IOfferRow>(store.Count);
                all.AddRange(store.ToArray());
                store.Clear();
                SetInitialSortedField(nativeNameField);
                SetSortedField(nativeNameField);
                SetSourceList(all);
                AppManager.WaitEnd();
            }
        }
        #endregion
    }

}
