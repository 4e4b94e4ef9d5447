using System;
using System.Collections.Generic;
using System.Runtime;
using System.Data;
using GingerCore.Config;
using GingerCore.Data;
using GingerCore.DataObjects;

namespace GingerCore
{
    /// <summary>
    /// Выполняет сконфигурированный запрос к БД.
    /// </summary>
    /// <remarks>
    /// Контроллера нет.
    /// Значения из виртуальных полей записываются.
    /// Таблица с данными уничтожается при вызове Release.
    /// </remarks>
    [ConfigDisplayName("Запрос к БД")]
    [ConfigDescription("Выполняет сконфигурированный запрос к БД. Контроллера нет. Значения из виртуальных полей записываются. Таблица с данными уничтожается при вызове Release."),]
    public class DataPresentationQueryTable : IGingerDataRowsCollection, IDataPresentation, IDataOwner
    {
        //==== CLASS MEMBERS --------------------------------------------------------------------
        protected bool _allowEdit = false;
        private ConfigDataPresentation _config = null;
        //---- DATA FIELDS -------------------------------------------------------------------
        protected DataTable _table = null;
        protected DataFieldSet _dfs = null;
        private DataField _currentSortField = null;
        private DataFieldsFilterBuilder _filterEngine = null;
        private bool _filtered = false;
        private List<DataRow> _rowsList = new List<DataRow>();
        private DataObjectsTotalCalculator _total = new DataObjectsTotalCalculator();
        private ValueControllerSet _insertValuesController = null;
        private ValueControllerSet _updateValuesController = null;
        private DataFieldsColorFormatBuilder _colorBuilder = null;
        private ConditionCheckerSet _conditions = new ConditionCheckerSet();
        private bool _inputSelectParameters = false;

        /// <summary>
        /// Контекст селекции данных.
        /// </summary>
        protected GingerContext _selectContext = new GingerContext();

        /// <summary>
        /// Ввод параметров для селекции выполнен.
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        protected virtual bool GetInputSelectParameters()
        {
            return _inputSelectParameters;
        }

        private string GetSortFieldName()
        {
            if (_currentSortField == null)
            {
                return string.Empty;
            }
            else
            {
                return _currentSortField.FieldName;
            }
        }

        private string GetSortString()
        {
            if (_currentSortField == null)
            {
                return string.Empty;
            }
            else
            {
                if (_currentSortField.IsVirtual == true)
                {
                    return string.Empty;
                }
                else
                {
                    if (SortDescendant)
                    {
                        return _currentSortField.FieldName + " DESC";
                    }
                    else
                    {
                        return _currentSortField.FieldName;
                    }
                }
            }
        }

        /// <summary>
        /// Вычисляет значения виртуальных полей строки.
        /// </summary>
        /// <param name="row">Строка данных.</param>
        private void RecalcVirtualFieldValues(DataRow row)
        {
            foreach (DataField df in DataFields)
            {
                if ((df.IsVirtual) && (row.Table.Columns.IndexOf(df.FieldName) >= 0))
                {
                    row[df.FieldName] = df.GetValue(row);
                }
            }
        }

        /// <summary>
        /// Контекст для выполнения селекта.
        /// </summary>
        /// <returns>Контекст</returns>
        protected virtual GingerContext GetSelectContext()
        {
            return _selectContext;
        }

        /// <summary>
        /// Выполняет наполнение таблицы-источника.
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        protected virtual bool fillTable()
        {
            if (_table.Rows.Count > 0)
            {
                _table.Rows.Clear();
                _table.AcceptChanges();
            }
            IDataReader dr = AppManager.ExecuteReader(SelectCommandID, GetSelectContext());
            if (dr == null)
            {
                return false;
            }
            try
            {
            DataLoaded = true;
            Dictionary<DataField, int> reals = new Dictionary<DataField, int>();
            List<DataField> virts = new List<DataField>();
            List<DataField> load_virts = new List<DataField>();
            foreach (DataField field in DataFields)
            {
                if (field.IsVirtual)
                {
                    virts.Add(field);
                    if (_table.Columns.IndexOf(field.FieldName) < 0)
                    {
                        // Виртуальное поле без колонки - значение не вычисляется.
                        load_virts.Add(field);
                    }
                    continue;
                }
                try
                {
                    int dri = dr.GetOrdinal(field.FieldName);
                    if (dri >= 0)
                    {
                        reals.Add(field, dri);
                    }
                }
                catch (System.IndexOutOfRangeException)
                {
                    // Запрос не вернул поле
                }
            }
            while (dr.Read())
            {
                DataRow row = _table.NewRow();
                foreach (DataField field in reals.Keys)
                {
                    row[field.FieldName] = dr.GetValue(reals[field]);
                }
                _table.Rows.Add(row);
                foreach (DataField field in virts)
                {
                    // Вычисление для полей, у которых есть свои колонки в таблице.
                    if (load_virts.Contains(field) == false)
                    {
                        // Контекст вычисления - вся строка.
                        row[field.FieldName] = field.GetValue(row);
                    }
                }
            }
            }
            finally
            {
                dr.Dispose();
            }
            _table.AcceptChanges();
            ResetList();
            return true;
        }

        /// <summary>
        /// Запрашивает данные из источника для заполнения таблицы.
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        public virtual bool LoadData()
        {
            if ((InputSelectParameters == true) && (DataLoaded == true))
            {
                // Выполнение ввода параметров только после первой селекции.
                ValueControllerSet avcs = GetValuesControllerForSelect(GetSelectContext());
                if (avcs.Count > 0)
                {
                    if (AppManager.ExecuteValueControllersDialog(avcs, GetDisplayName(), string.Empty, InputDialogType.setParams) == true)
                    {
                        _selectContext = avcs.GetContext();
                    }
                    else
                    {
                        // Cancel ввода - выходим не выполняя селект.
                        return false;
                    }
                }
            }
            return fillTable();
        }

        /// <summary>
        /// Выполняет чтение строки из источника.
        /// </summary>
        /// <param name="row">Обновляемая строка данных</param>
        /// <returns>ДА/НЕТ</returns>
        private bool RefreshDataRow(DataRow row)
        {
            ConfigCommand cc = AppManager.ConfigManager.Commands.Find(SelectRowCommandID);
            bool result = AppManager.RefreshDataRow(row, cc);
            if (result == true)
            {
                RecalcVirtualFieldValues(row);
                row.AcceptChanges();
                RaiseListChanged();
            }
            return result;
        }

        /// <summary>
        /// Получение признака применения фильтра
        /// </summary>
        private bool GetFiltered()
        {
            return _filtered;
        }

        /// <summary>
        /// Установка признака применения фильтра
        /// </summary>
        /// <param name="value">Значение фильтра (Да - фильтруется)</param>
        private void SetFiltered(bool value)
        {
            _filtered = value;
            ResetList();
            FilteredChange?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Событие изменения состояния фильтра
        /// </summary>
        public event EventHandler FilteredChange;

        //---- DATA FIELDS -------------------------------------------------------------------

        //==== CLASS METHODS -------------------------------------------------------------------
        //---- OBJECTS MODIFICATION ---------------------------------------------------------

        /// <summary>
        /// Событие изменения состава коллекции доступных строк.
        /// </summary>
        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Поиск и создание набора полей для сформированной таблицы-источника.
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        protected ConfigDataFieldSet GetConfigDataFieldSet()
        {
            return new ConfigDataFieldSet(DataFieldsID, "DataFieldsID", _config);
        }
        /// <summary>
        /// Поиск и создание набора полей для сформированной таблицы-источника.
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        protected virtual bool InitDataFields()
        {
            _dfs = new DataFieldSet(AppManager);
            if (string.IsNullOrWhiteSpace(DataFieldsID) == true)
            {
                _dfs.RetrieveDataTable(_table, false);
            }
            else
            {
                _dfs.RetrieveConfig(GetConfigDataFieldSet());
                if (UseOnlyDefinedFields == true)
                {
                    _dfs.MapToDataTable(_table, true);
                }
                else
                {
                    _dfs.UpdateFromTable(_table);
                    _dfs.MapToDataTable(_table, false);
                }
            }
            // Создаем фильтр
            // Меняется набор, надо его переподключить.
            InitFilter();
            return true;
        }

        /// <summary>
        /// Инициализация фильтра UI
        /// </summary>
        protected void InitFilter()
        {
            _filterEngine = new DataFieldsFilterBuilder(this);
        }

        /// <summary>
        /// Инициализация редакторов.
        /// </summary>
        private ConfigInEditItemSet GetIneditConfig()
        {
            return new ConfigInEditItemSet(InEditsID, "InEditsID", _config);
        }

        /// <summary>
        /// Указание для редакторов, соответствующим полям таблицы
        /// </summary>
        protected virtual void LinkInplaceEditors()
        {
            ConfigInEditItemSet ciis = GetIneditConfig();
            for (int i = 0; i < DataFields.Count; i++)
            {
                DataFields[i].Editable = false;
                DataFields[i].EditableInList = false;
                DataFields[i].Editor = null;
                if (ciis.Contains(DataFields[i].FieldName) == true)
                {
                    ConfigInEditItem ciei = ciis.GetConfig(DataFields[i].FieldName);
                    // Внешняя защита
                    if ((ciei.AllowInReadOnlyMode == true) || (_allowEdit == true))
                    {
                        DataFields[i].Editor = AppManager.GetInplaceEditor(ciei.ID);
                        if (DataFields[i].Editor != null)
                        {
                            // Собственная защита.
                            DataFields[i].Editable = true;
                            DataFields[i].EditableInList = true;
                        }
                    }
                }
            }
        }

        //---- HELPERS ----------------------------------------------------------------------

        //---- INIT/DEINIT ------------------------------------------------------------------

        /// <summary>
        /// Идентификатор конфигурации, являющейся источником этого объекта.
        /// </summary>
        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        /// <summary>
        /// Менеджер приложения.
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Необходим контекст для выполнения запроса.
        /// </summary>
        public bool ContextRequied { get; private set; }

        /// <summary>
        /// Источник данных
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Команда - выбрать все")]
        public int SelectCommandID { get; set; } = 0;

        /// <summary>
        /// Источник строки данных (выборочно).
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.selectRow)]
        [PropertyDisplayName("Команда - получить строку")]
        public int SelectRowCommandID { get; set; } = 0;

        /// <summary>
        /// Источник запросов для добавления.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.insert, CommandMethod.scalar)]
        [PropertyDisplayName("Команда - добавить")]
        public int AddCommandID { get; set; } = 0;
        /// <summary>
        /// Источник запросов для изменения.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.update)]
        [PropertyDisplayName("Команда - изменить")]
        public int UpdateCommandID { get; set; } = 0;
        /// <summary>
        /// Источник запросов для удаления.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.delete)]
        [PropertyDisplayName("Команда - удалить")]
        public int DeleteCommandID { get; set; } = 0;

        /// <summary>
        /// Описание полей.
        /// </summary>
        [Configurable(typeof(ConfigDataField))]
        [ConfigOptional]
        [PropertyDisplayName("Поля")]
        public string DataFieldsID { get; set; } = null;

        /// <summary>
        /// Использовать только определенные поля.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поля - только определенные")]
        [PropertyDescription("ДА - доступны только поля из набора, иначе - все доступные в источнике поля.")]
        public bool UseOnlyDefinedFields { get; set; } = false;

        /// <summary>
        /// Набор редакторов.
        /// </summary>
        [Configurable(typeof(ConfigInEditItem))]
        [ConfigOptional]
        [PropertyDisplayName("Редакторы полей")]
        public string InEditsID { get; set; } = null;

        /// <summary>
        /// Наименование поля - первичного ключа таблицы.
        /// </summary>
        [Configurable]
        [ConfigOptional]
        [PropertyDisplayName("Первичный ключ")]
        [PropertyDescription("Если не указан - команды изменения будут недоступны")]
        public string PrimaryKey { get; set; } = null;
        /// <summary>
        /// Необходимость выбора параметров всегда.
        /// </summary>
        /// <value>ДА/НЕТ</value>
        [Configurable]
        [PropertyDisplayName("Ввод параметров всегда")]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Если ДА то диалог ввода параметров при каждом обновлении данных, иначе только при первой загрузке.")]
        public bool InputSelectParameters
        {
            get
            {
                return GetInputSelectParameters();
            }
            set
            {
                _inputSelectParameters = value;
            }
        }

        /// <summary>
        /// Список визуальных вспомогательных средств, в том числе для выбора значений из другой страницы/быстрого фильтра/...
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IVisualGingerDataBrowserHelper))]
        [PropertyDisplayName("Компоненты таблицы")]
        [PropertyDescription("Визуальные компоненты вызываемые из панели инструментов таблицы в программе")]
        public string TableHelpers { get; set; } = null;

        //==== PROPERTIES ----------------------------------------------------------------------

        //---- CAPABILITIES -----------------------------------------------------------------

        /// <summary>
        /// Не используется.
        /// </summary>
        /// <value>Нет всегда</value>
        public bool DelayedSave { get { return false; } }

        //---- INFORMATION/FUNCTIONAL -------------------------------------------------------

        /// <summary>
        /// Признака разрешения добавления записи
        /// </summary>
        /// <value>ДА/НЕТ</value>
        private bool GetAllowAdd()
        {
            if (_allowEdit == false)
            {
                return false;
            }
            else
            {
                return _config.ConfigManager.Commands.Exists(AddCommandID);
            }
        }

        /// <summary>
        /// Признак возможности редактирования записи.
        /// </summary>
        /// <value>ДА/НЕТ</value>
        private bool GetAllowUpdate()
        {
            if (_allowEdit == false)
            {
                return false;
            }
            else
            {
                return _config.ConfigManager.Commands.Exists(UpdateCommandID);
            }
        }

        /// <summary>
        /// Признак возможности удаления записи.
        /// </summary>
        /// <value>ДА/НЕТ</value>
        private bool GetAllowDelete()
        {
            if (_allowEdit == false)
            {
                return false;
            }
            else
            {
                return _config.ConfigManager.Commands.Exists(DeleteCommandID);
            }
        }

        /// <summary>
        /// Разрешение добавлять строки
        /// </summary>
        /// <value>ДА/НЕТ</value>
        public bool AllowAdd
        {
            get
            {
                return GetAllowAdd();
            }
        }

        /// <summary>
        /// Разрешить редактировать элемент.
        /// </summary>
        /// <value>ДА/НЕТ</value>
        public bool AllowUpdate
        {
            get
            {
                return GetAllowUpdate();
            }
        }

        /// <summary>
        /// Разрешить удалять элемент.
        /// </summary>
        /// <value>ДА/НЕТ</value>
        public bool AllowRemove
        {
            get
            {
                return GetAllowDelete();
            }
        }

        /// <summary>
        /// Возвращает признак направления сортировки SortFieldName (только для чтения).
        /// </summary>
        public bool SortDescendant { get; private set; } = false;
        /// <summary>
        /// Возвращает наименование поля сортировки (только для чтения).
        /// </summary>
        public string SortFieldName
        {
            get
            {
                return GetSortFieldName();
            }
        }

        /// <summary>
        /// Запрещать интерфейсу пользователя устанавливать сортировку.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Запретить сортировку")]
        public bool DisallowSort { get; set; } = false;
        /// <summary>
        /// Признак применения фильтра
        /// </summary>
        /// <value>ДА/НЕТ</value>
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
        /// <summary>
        /// Перечень дополнительных полей данных (только для чтения).
        /// </summary>
        public DataFieldSet DataFields
        {
            get
            {
                return _dfs;
            }
        }
        /// <summary>
        /// Разрешение  быстрого фильтра для элементов списка/таблицы
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Разрешить фильтр")]
        public bool AllowFilter {get; set;}
        /// <summary>
        /// Свойство возвращает объект - фильтр.
        /// </summary>
        public IGingerFilterEngine Filter
        {
            get
            {
                return _filterEngine;
            }
        }
        /// <summary>
        /// объект управления вычислением => расчетом итоговых значений в рамках этого объекта.
        /// </summary>
        public ITotalCalculator TotalCalculator
        {
            get
            {
                return _total;
            }
        }
        /// <summary>
        /// сборщик условных операторов.
        /// </summary>
        public ConditionCheckerSet ConditionManager
        {
            get
            {
                return _conditions;
            }
        }

        //------------------------------------------------------------------------
        // Implementation of the interface IDataPresentation.
        // IDataPresentation is used for view controlls.
        //------------------------------------------------------------------------
        /// <summary>
        /// Наличие глобального контекста у полей источника данных.
        /// </summary>
        /// <returns></returns>
        public bool GlobalContextExists
        {
            get
            {
                return _dfs.HasGlobalContext;
            }
        }
        /// <summary>
        /// Набор данных был заполнен (для отображения - редактируемый)
        /// </summary>
        public bool DataLoaded
        { get; protected set; } = false;
        /// <summary>
        /// Модификатор обращается к источнику данных.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _allowEdit;
            }
        }
        /// <summary>
        /// Набор данных поддерживает обновление.
        /// </summary>
        public bool IsRefreshable
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Число доступных строк данных.
        /// </summary>
        /// <returns></returns>
        public int Count
        {
            get
            {
                return _rowsList.Count;
            }
        }
        /// <summary>
        /// Построитель цветового форматирования.
        /// </summary>
        public DataFieldsColorFormatBuilder ColorFormatBuilder
        {
            get
            {
                return _colorBuilder;
            }
            set
            {
                _colorBuilder = value;
            }
        }

        //==== INTERFACES ----------------------------------------------------------------------

        #region IGingerDescribed
        /// <summary>
        /// Описание объекта
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return _config.Description;
        }

        /// <summary>
        /// Обозначение объекта
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }
        #endregion

        #region IGingerReleasable
        /// <summary>
        /// Get rid of resources of the object.
        /// </summary>
        public void Release()
        {
            if (_table != null)
            {
                DataUtils.EmptyDataTable(_table);
                _table.Dispose();
                // Compact large objects in memory
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
            }
            if (AppManager != null)
            {
                AppManager = null;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Get rid of resources of the object.
        /// </summary>
        public void Dispose()
        {
            Release();
        }
        #endregion

        #region IGingerComponent

        /// <summary>
        /// Перекрываемый метод заполнения полей по конфигурации.
        /// </summary>
        /// <param name="value">Менеджер приложения.</param>
        /// <param name="config">Конфигурируемый объект.</param>
        /// <returns>ДА/НЕТ</returns>
        public virtual bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigDataPresentation;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Автоматически применяем дополнительные конфиг параметры.
            _config.GetExtendedConfigProperties().Apply(this);

            _table = AppManager.ExecuteSelectCommandEmpty(SelectCommandID);
            if (_table == null)
            {
                AppManager.SendMessage("Не найден источник данных", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }
            _table.TableName = "QueryTable_" + _config.ID.ToString();
            InitDataFields();
            if (_dfs.Count == 0)
            {
                AppManager.SendMessage("Не определены поля в источнике данных", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }

            // Определяем необходимость ввода контекста (параметризованный запрос)
            ContextRequied = AppManager.ConfigManager.Commands.Find(SelectCommandID).ParametersExists();

            _filterEngine.SetDataFields(_dfs);
            _filterEngine.FilterChanged += FilterEngine_FilterChanged;

            _total.RetrieveTotalDataFields(DataFields);
            _total.CalculatedView = this;
            _total.Enable = true;

            // Внутреннмй контроль возможности редактирования. Внешность прямо указанная в конфигурации.
            if (string.IsNullOrWhiteSpace(PrimaryKey) == false)
            {
                int pk_index = _table.Columns.IndexOf(PrimaryKey);
                if (pk_index >= 0)
                {
                    _table.PrimaryKey = new DataColumn[] { _table.Columns[pk_index] };
                    _allowEdit = true;
                }
            }
            LinkInplaceEditors();
            return true;
        }
        #endregion

        /// <summary>
        /// Обработка события изменения состояния фильтра
        /// </summary>
        /// <param name="sender">Объект - источник события</param>
        /// <param name="e">Данные события</param>
        private void FilterEngine_FilterChanged(object sender, EventArgs e)
        {
            ResetList();
        }

        /// <summary>
        /// Устанавливает контекст для выполнения селекта и загружает данные
        /// </summary>
        /// <param name="context">Контекст</param>
        public virtual void SetSelectContext(IGingerValuesContext context)
        {
            _rowsList.Clear();
            _table.Rows.Clear();
            _table.AcceptChanges();
            RaiseListChanged();
            _selectContext = new GingerContext(context);
            LoadData();
        }

        /// <summary>
        /// Формирует контроллер значений для селекта.
        /// </summary>
        /// <param name="defaultValuesContext">Контекст со значениями поумолчанию.</param>
        /// <returns>Набор контроллеров значений.</returns>
        public ValueControllerSet GetValuesControllerForSelect(IGingerValuesContext defaultValuesContext)
        {
            ValueControllerSet avcs = new ValueControllerSet(AppManager);
            DataUtils.RetriveValuesController(avcs, SelectCommandID);
            if (defaultValuesContext != null)
            {
                avcs.SetContextValues(defaultValuesContext);
            }
            return avcs;
        }
        /// <summary>
        /// Идентификатор конфигурации команды выборки.
        /// </summary>
        public int GetSelectCommandID()
        {
            return SelectCommandID;
        }
        /// <summary>
        /// Перезагружает данные из источника.
        /// </summary>
        /// <param name="parametersContext">Контекст с параметрами</param>
        public virtual void ReloadSource(GingerContext parametersContext = null)
        {
            SetSelectContext(parametersContext);
        }

        /// <summary>
        /// Строка данных из источника.
        /// </summary>
        /// <param name="index">Индекс строки в списке.</param>
        /// <returns>Строка данных совместимая со стандартом IDataRow или НЕТ ДАННЫХ</returns>
        public DataRow GetRow(int index)
        {
            if ((index < 0) || (index >= _rowsList.Count))
            {
                return null;
            }
            else
            {
                return _rowsList[index];
            }
        }
        public object GetObject(int index)
        {
            return GetRow(index);
        }
        /// <summary>
        /// Индекс в списке идентифицируемый по ссылке на строку.
        /// </summary>
        /// <param name="row">Строка.</param>
        /// <returns>Индекс.</returns>
        public int IndexOf(DataRow row)
        {
            return _rowsList.IndexOf(row);
        }
        private void updateList()
        {
            _rowsList.Clear();
            string sort = GetSortString();
            if (Filtered)
            {
                _rowsList.AddRange(_table.Select(_filterEngine.GetFilterString(), sort));
            }
            else
            {
                _rowsList.AddRange(_table.Select(string.Empty, sort));
            }
            if ((string.IsNullOrWhiteSpace(sort)) && (_currentSortField != null) && (_currentSortField.LockSorting == false))
            {
                _rowsList.Sort(_currentSortField);
                if (SortDescendant)
                {
                    _rowsList.Reverse();
                }
            }
        }
        /// <summary>
        /// Перестраивает список доступных элементов, коллекции которых это затрагивает.
        /// </summary>
        public void ResetList()
        {
            _rowsList.Clear();
            RaiseListChanged();
            updateList();
            RaiseListChanged();
            _total.Calculate();
        }
        /// <summary>
        /// Прочитать значение.
        /// </summary>
        /// <param name="dataPropertyName">Имя свойства объекта.</param>
        /// <param name="rowIndex">Индекс объекта.</param>
        /// <returns>Значение или ничего.</returns>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return null;
            }
            return row[dataPropertyName];
        }
        /// <summary>
        /// Записать значение.
        /// </summary>
        /// <param name="value">Значение, приведенное к типу поля.</param>
        /// <param name="rowIndex">Индекс объекта.</param>
        /// <param name="dataProperty">Имя свойства объекта.</param>
        /// <returns>ДА/НЕТ</returns>
        public virtual bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (DataFields.Contains(dataProperty) == false)
            {
                return false;
            }
            DataField df = DataFields.Find(dataProperty);
            if (df.EditableInList == false)
            {
                return false;
            }
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }

            if (df.ExecuteInEdit(value, new GingerContext(row)) == true)
            {
                if (RefreshDataRow(row) == false)
                {
                    // Записали значение из редактора, строку не перечитали.
                    row[dataProperty] = value;
                    row.AcceptChanges();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Включить сортировку.
        /// </summary>
        /// <param name="dataPropertyName">Наименование поля</param>
        /// <returns>Признак изменения поля сортировки/направления сортировки</returns>
        public bool ApplySort(string dataPropertyName)
        {
            if (DataFields.Contains(dataPropertyName) == false)
            {
                throw new Exception("Unkown field '" + dataPropertyName + "'");
            }
            DataField df = DataFields.Find(dataPropertyName);
            if (df.LockSorting == true)
            {
                return false;
            }
            if (df.Equals(_currentSortField) == true)
            {
                // Есть ли смысл сортировать повторно, если поле уже отсортировано???
                _rowsList.Reverse();
                SortDescendant = !SortDescendant;
                RaiseListChanged();
                return true;
            }
            else
            {
                _currentSortField = df;
                SortDescendant = false;
                _rowsList.Sort(_currentSortField);
                RaiseListChanged();
                return true;
            }
        }

        /// <summary>
        /// Контекст глобальных полей для строки с индексом.
        /// </summary>
        /// <param name="index">Индекс строки.</param>
        /// <returns>Контекст глобальных полей.</returns>
        public GingerContext GetGlobalContext(int index)
        {
            return _dfs.GetGlobalContext(_rowsList[index]);
        }

        /// <summary>
        /// Создает контроллер значений для добавления записи и редактора.
        /// </summary>
        /// <param name="context">Контекст добавляемой записи со значениями поумолчанию.</param>
        /// <returns>Заполненный ValueControllerSet</returns>
        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            // Инициализация контроллера выполняется только при первом запросе.
            // Все последующие обращения - только к контекстам значений. Что отражается на объеме занимаемой памяти/производительности!
            if (_insertValuesController == null)
            {
                _insertValuesController = new ValueControllerSet(AppManager);
                DataUtils.RetriveValuesController(_insertValuesController, AddCommandID);
            }
            _insertValuesController.ResetToDefaultValues();
            _insertValuesController.SetContextValues(context);
            return _insertValuesController;
        }
        /// <summary>
        /// Создает контроллер значений для модификации записи и редактора.
        /// </summary>
        /// <param name="rowIndex">Индекс редактируемой записи.</param>
        /// <returns>Заполненный ValueControllerSet</returns>
        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            // Инициализация контроллера выполняется только при первом запросе.
            // Все последующие обращения - только к контекстам значений. Что отражается на объеме занимаемой памяти/производительности!
            if (_updateValuesController == null)
            {
                _updateValuesController = new ValueControllerSet(AppManager);
                DataUtils.RetriveValuesController(_updateValuesController, UpdateCommandID);
            }
            _updateValuesController.ResetToDefaultValues();
            _updateValuesController.SetContextValues(GetContext(rowIndex));
            return _updateValuesController;
        }

        /// <summary>
        /// Формирует контекст добавления
        /// </summary>
        /// <param name="context">Контекст добавляемой записи со значениями поумолчанию.</param>
        /// <returns>Контекст добавления</returns>
        protected virtual GingerContext GetAppendContext(IGingerValuesContext context)
        {
            return new GingerContext(context);
        }

        /// <summary>
        /// Включить добавление новой записи в источник.
        /// </summary>
        /// <param name="context">Контекст с данными для формирования записи.</param>
        /// <returns>Индекс добавленной записи</returns>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            if (Filtered)
            {
                Filtered = false;
            }
            GingerContext ctx = GetAppendContext(context);
            if (AppManager.ExecuteInsertCommand(AppManager.ConfigManager.Commands.Find(AddCommandID), ctx, _table.PrimaryKey[0].ColumnName, false) == true)
            {
                if (AppManager.CheckCommandAvailable(SelectRowCommandID, false) == true)
                {
                    DataTable selectResult = AppManager.ExecuteSelectCommand(SelectRowCommandID, ctx);
                    if ((selectResult != null) && (selectResult.Rows.Count == 1))
                    {
                        DataRow res_row = selectResult.Rows[0];
                        object kv = DataUtils.PrimaryKeyValue(res_row);
                        if (kv != null)
                        {
                            DataRow orig = _table.Rows.Find(kv);
                            if (orig != null)
                            {
                                // Перезаписали.
                                DataUtils.UpdateRowValues(orig, new GingerContext(res_row), false);
                                RecalcVirtualFieldValues(orig);
                                orig.AcceptChanges();
                                RaiseListChanged();
                                return IndexOf(orig);
                            }
                        }
                        //добавим строку в провайдер - дубль первому Найду ее индекс!!
                        DataRow[] added = DataUtils.AddTableFromOther(_table, selectResult, false);
                        RecalcVirtualFieldValues(added[0]);
                        added[0].AcceptChanges();
                        updateList();
                        RaiseListChanged();
                        return IndexOf(added[0]);
                    }
                }
                _rowsList.Clear();
                Filtered = false;
                LoadData();
                ResetList();
                if (ctx.Contains(_table.PrimaryKey[0].ColumnName) == true)
                {
                    DataRow tr = _table.Rows.Find(ctx[_table.PrimaryKey[0].ColumnName]);
                    if (tr != null)
                    {
                        return IndexOf(tr);
                    }
                }
            }
            return (-1);
        }
        /// <summary>
        /// Включить модификацию записи в источнике.
        /// </summary>
        /// <param name="rowIndex">Индекс записи.</param>
        /// <param name="context">Контекст с данными для формирования записи.</param>
        /// <returns>ДА/НЕТ</returns>
        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            if (AppManager.ExecuteCommand(UpdateCommandID, new GingerContext(context), (IDbConnection)null) == true)
            {
                if (AppManager.CheckCommandAvailable(SelectRowCommandID, false) == true)
                {
                    DataRow row = _rowsList[rowIndex];
                    RefreshDataRow(row);
                    return true;
                }
                else
                {
                    // ReloadSource сбрасывает контекст.
                    ReloadSource(_selectContext);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Включить удаление записи в источнике.
        /// </summary>
        /// <param name="rowIndex">Индекс записи.</param>
        /// <returns>ДА/НЕТ</returns>
        public bool ExecuteRemove(int rowIndex)
        {
            if (AppManager.ExecuteCommand(DeleteCommandID, new GingerContext(GetContext(rowIndex)), (IDbConnection)null) == true)
            {
                DataRow r = GetRow(rowIndex);
                _rowsList.Remove(r);
                r.Delete();
                _table.AcceptChanges();
                RaiseListChanged();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Включить удаление записи в источнике.
        /// </summary>
        /// <param name="context">Контекст записи.</param>
        /// <returns>ДА/НЕТ</returns>
        public bool ExecuteRemove(IGingerValuesContext context)
        {
            DataRow r = _table.Rows.Find(context[_table.PrimaryKey[0].ColumnName]);
            if (AppManager.ExecuteCommand(DeleteCommandID, new GingerContext(context), (IDbConnection)null) == true)
            {
                if (r != null)
                {
                    if (_rowsList.Contains(r) == true)
                    {
                        _rowsList.Remove(r);
                    }
                    r.Delete();
                    _table.AcceptChanges();
                }
                RaiseListChanged();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Включить чтение набора данных из источника.
        /// </summary>
        /// <remarks>Предусмотрена возможность обновления данных из одного источника, для полного содержит смысл вызвать LoadData.</remarks>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            if ((rowIndex == -1) || (AppManager.ConfigManager.Commands.Exists(SelectRowCommandID) == false))
            {
                _rowsList.Clear();
                RaiseListChanged();
                try
                {
                    LoadData();
                }
                catch (Exception e)
                {
                    // Если конкретно prepare, то источник был закрыт, либо повреждена структура Selct запроса.
                    AppManager.SendMessage(e, GetDisplayName(), MessageLevel.critical);
                    return false;
                }
                return true;
            }
            else
            {
                return RefreshDataRow(_rowsList[rowIndex]);
            }
        }

        /// <summary>
        /// Возвращает объект ключа для строки из списка доступных.
        /// </summary>
        /// <param name="rowIndex">Индекс в списке.</param>
        /// <returns>Значение поля первичного ключа или НИЧТО.</returns>
        public object GetKey(int rowIndex)
        {
            DataRow r = GetRow(rowIndex);
            if (r == null)
            {
                return null;
            }
            return DataUtils.PrimaryKeyValue(r);
        }
        /// <summary>
        /// Возвращает индекс импортированный в коллекцию для данного ключа.
        /// </summary>
        /// <param name="key">Ключ из первичного ключа для таблицы источника.</param>
        /// <returns>Индекс доступной для использования строки или -1 код не найден или не доступен.</returns>
        public int IndexOf(object key)
        {
            if (_table.PrimaryKey.Length == 0)
            {
                return -1;
            }
            DataRow source = _table.Rows.Find(key);
            if (source == null)
            {
                return -1;
            }
            return _rowsList.IndexOf(source);
        }

        /// <summary>
        /// Получение списка полей для сравнения для определения условий формата
        /// </summary>
        /// <returns></returns>
        public DataField[] GetFormatConditionFields()
        {
            List<DataField> rcf = new List<DataField>();
            for (int i = 0; i < DataFields.Count; i++)
            {
                if (DataFields[i].IsComparer == true)
                {
                    rcf.Add(DataFields[i]);
                }
            }
            return rcf.ToArray();
        }

        /// <summary>
        /// Поля данных для построения формата столбцов, отображающих эту коллекцию
        /// </summary>
        /// <param name="appManager">Менеджер для опредления доступа</param>
        /// <returns>Набор полей</returns>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return _dfs;
        }

        /// <summary>
        /// Значение поля в строке с номером rowIndex
        /// </summary>
        /// <param name="df">Поле</param>
        /// <param name="rowIndex">Номер строки</param>
        /// <returns>Значение</returns>
        public virtual object GetValue(DataField df, int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return null;
            }
            if (row.RowState == DataRowState.Detached)
            {
                return null;
            }
            return df.GetValue(row);
        }

        /// <summary>
        /// Формирует контекст для выбора значений в поумолчанию.
        /// </summary>
        /// <param name="rowIndex">Номер строки в таблице.</param>
        /// <returns>Набор значений.</returns>
        public virtual IGingerValuesContext GetContext(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if(row == null)
            {
                return new GingerContext();
            }
            return new GingerDataRowContext(row);
        }

        /// <summary>
        /// Уведомляет об изменении.
        /// </summary>
        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Список идентификаторов конфигураций ключевых компонентов, для которых объект является владельцем.
        /// </summary>
        /// <returns>Массив идентификаторов.</returns>
        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }
        /// <summary>
        /// Получить ссылку на конфигурацию, для которой объект является владельцем.
        /// </summary>
        /// <returns>Объект конфигурации</returns>
        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        /// <summary>
        /// Контекст объекта для вычисления формул.
        /// </summary>
        /// <param name="index">Индекс строки в списке.</param>
        /// <returns>Контекст</returns>
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        /// <summary>
        /// Обеспечивает запись данных в хранилище (сохранение изменений).
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        public bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Проверяет, может ли поле участвовать в цветовом форматировании.
        /// </summary>
        /// <param name="df">Поле источника данных</param>
        /// <returns>Нет (объект ЦС не создан) или Да/Нет (результат проверки)</returns>
        public virtual bool IsFieldColorFormating(DataField df)
        {
            if (_colorBuilder == null)
            {
                return false;
            }
            return _colorBuilder.Contains(df);
        }
        /// <summary>
        /// Форматирование 
        /// </summary>
        /// <param name="field">Поле = объект будет куда-то записан!!!!</param>
        /// <param name="rowIndex">Строка (для вычисления значений полей)</param>
        /// <param name="defaultColors">Цвета поумолчанию</param>
        /// <param name="formatColors">Результат выполнения</param>
        /// <returns>Нет - нет формата, Да - есть Дополнительный результат</returns>
        public virtual bool CheckColors(DataField field, int rowIndex, ColorsValue defaultColors, out ColorsValue formatColors)
        {
            formatColors = new ColorsValue(defaultColors);
            System.Data.DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }
            return _colorBuilder.Check(field, row, defaultColors, out formatColors);
        }

        /// <summary>
        /// Контроллер значений, сформированный по конфигурации редактора. Если NULL - редактирования нет, используются ручные методы.
        /// </summary>
        /// <returns></returns>
        public ConfigItem GetControllerConfig()
        {
            return null;
        }

        /// <summary>
        /// Получить набор данных (обеспечить наличие в коллекции).
        /// </summary>
        /// <param name="keyValue">Ключ объекта.</param>
        public void InsureKey(object keyValue)
        {
            int rn = IndexOf(keyValue);
            if(rn >= 0)
            {
                ExecuteRefresh(rn);
                return;
            }
            _rowsList.Clear();
            RaiseListChanged();
            try
            {
                LoadData();
            }
            catch (Exception e)
            {
                // Если конкретно prepare, то источник был закрыт, либо повреждена структура Selct запроса.
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.critical);
            }
        }
    }
}
