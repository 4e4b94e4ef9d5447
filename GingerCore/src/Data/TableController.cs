/*
 * Wraps a DataTable in a controller that loads it through a data connector chosen by its
 * configuration, edits its rows in memory, saves them back and tells views about each change.
 * Setup runs through SetAppManager, which stores the app manager, applies the configuration, picks
 * the select command, registers with the listeners manager and creates an empty field set.
 * LoadData then creates the table if needed, fills it through the connector and rebuilds the field
 * descriptions and the attached row collections. Add, Update and Delete raise AddData, UpdateData
 * or DeleteData keyed by a single-column primary key, and fall back to DataSourceChanged
 * otherwise. The dialog methods gather values through cached value-controller sets, apply them and
 * then call SaveData, which posts the whole controller to the connector.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using GingerCore;
using GingerCore.Config;

namespace GingerCore.Data
{
    /// <summary>
    /// Базовый класс для управления DataTable
    /// </summary>
    [ConfigDescription("Базовый класс для управления DataTable")]
    public class TableController : IDataTableController, IDataArrayController, IDataController, IGingerComponent, IDisposable, IGingerElement, IDataOwner, ISourceTableImportable
    {
        #region Public

        /// <summary>
        /// SelectContext is get-only, so this is the only place it is assigned; the same context
        /// object serves the controller for its whole life.
        /// </summary>
        public TableController() : base()
        {
            SelectContext = new GingerContext();
        }

        /// <summary>
        /// Оборачиваемая таблица данных
        /// </summary>
        public DataTable Table { get; protected set; }

        /// <summary>
        /// вернуть конфигурацию контроллера
        /// </summary>
        public ConfigDataTableController Configuration
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// текущая модель загрузки данных
        /// </summary>
        public DataLoadModel LoadModel
        {
            get
            {
                return GetLoadModel();
            }
        }

        /// <summary>
        /// Количество записей
        /// </summary>
        public int Count
        {
            get
            {
                // Table must already exist, which happens once LoadData has run CreateTable; the
                // count includes rows marked Deleted that have not yet been accepted, because
                // DataRowCollection keeps them until AcceptChanges.
                return Table.Rows.Count;
            }
        }

        /// <summary>
        /// Контекст для формирования выбираемого набора данных
        /// </summary>
        public GingerContext SelectContext { get; }

        /// <summary>
        /// Список полей данных
        /// </summary>
        public DataFieldSet DataFields { get; private set; }

        /// <summary>
        /// вернуть набор типовых запросов
        /// </summary>
        public ConfigCommandSet CommandsSet
        {
            get
            {
                return GetCommandsSet();
            }
        }

        /// <summary>
        /// начальная загрузка данных в таблицу выполнена
        /// </summary>
        public bool DataLoaded { get; protected set; }

        /// <summary>
        /// разрешить добавление
        /// </summary>
        public bool AllowAdd
        {
            get
            {
                return GetAllowAdd();
            }
        }

        /// <summary>
        /// разрешить изменение
        /// </summary>
        public bool AllowUpdate
        {
            get
            {
                return GetAllowUpdate();
            }
        }

        /// <summary>
        /// разрешить удаление
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return GetAllowDelete();
            }
        }

        /// <summary>
        /// разрешить импорт данных
        /// </summary>
        public bool AllowImport
        {
            get
            {
                return GetAllowImport();
            }
        }

        /// <summary>
        /// первичный ключ назначается автоматически системой
        /// </summary>
        public bool PrimaryKeyAuto
        {
            get
            {
                return GetPrimaryKeyAuto();
            }
        }

        /// <summary>
        /// идентификатор конфигурации контроллера
        /// </summary>
        public int ConfigID
        {
            get
            {
                return GetConfigID();
            }
        }

        /// <summary>
        /// режим обработки данных при их сохранении
        /// </summary>
        public DataExchangeMode ExchangeMode
        {
            get
            {
                return GetDataExchangeMode();
            }
        }

        /// <summary>
        /// признак режима вложенных коллекций в приложении
        /// </summary>
        public bool ListenMapped { get; private set; }

        /// <summary>
        /// признак - автоматически сохранять
        /// </summary>
        public bool AutoSave { get { return GetAutoSave(); } }

        /// <summary>
        /// вернуть ссылку на менедер приложения
        /// </summary>
        public GingerAppManager AppManager
        {
            get
            {
                return _appManager;
            }
        }

        /// <summary>
        /// объект с описанием запросов и процедур
        /// </summary>
        public ConfigCommand SelectCommandConfig { get; private set; }

        /// <summary>
        /// имя поля первичного ключа
        /// </summary>
        public string KeyFieldName
        {
            get
            {
                // Comes from the configuration, not from Table.PrimaryKey; CheckPrimaryKey copies
                // this name onto the table only when the table has no key of its own.
                return _config.PrimaryKey;
            }
        }

        /// <summary>
        /// поиск записи по значению первичного ключа
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public DataRow FindRow(object keyValue)
        {
            // Rows.Find with a single value needs exactly one key column, so a table with no key
            // or a composite key gets null here instead of an exception from Find; Find itself
            // also returns null when no row has the value.
            if (Table.PrimaryKey.Length != 1)
            {
                return null;
            }
            return Table.Rows.Find(keyValue);
        }

        /// <summary>
        /// добавление записи
        /// поля берутся по умолчанию из соотвествующих значений контекста
        /// или получают значения по умолчанию базового типа
        ///	Первичный <param name="context">текущий контекст списка</param>
        /// </summary>
        public bool Add(GingerContext context)
        {
            DataRow newRow;
            return Add(context, out newRow);
        }

        public System.Data.DataRow AddRow(IGingerValuesContext rawContext)
        {
            // Wraps the raw values in a GingerContext and hands back the added row, or null when
            // Add failed, in which case the error has already been shown through SendMessage.
            GingerContext context = new GingerContext(rawContext);
            if (Add(context, out System.Data.DataRow newRow))
            {
                return newRow;
            }
            return null;
        }

        /// <summary>
        /// добавление записи
        /// поля берутся по умолчанию из соотвествующих значений контекста
        /// или получают значения по умолчанию базового типа
        ///	Первичный <param name="context">текущий контекст списка</param>
        /// </summary>
        public virtual bool Add(GingerContext context, out DataRow newRow)
        {
            // NewRow gives a detached row with the table's schema and column defaults; it joins
            // the table only at Rows.Add below.
            newRow = Table.NewRow();

            List<DataColumn> readOnlyColumns = new List<DataColumn>();
            // Each non-autoincrement column is filled from the first source that applies: a
            // calculated field computed from the context, then, if the context lacks the column
            // name, the configured default expression, and otherwise the context's own value.
            // Autoincrement columns are skipped so the table generates them, and a column with no
            // source keeps what NewRow gave it.
            for (int i = 0; i < Table.Columns.Count; i++)
            {
                if (!Table.Columns[i].AutoIncrement)
                {
                    // сбрасываем свойство, мы не можем добавить вычисляемые данные
                    if (Table.Columns[i].ReadOnly)
                    {
                        // Read-only columns are unlocked while the row is filled and recorded so
                        // the finally block can lock them again whether or not Rows.Add succeeds.
                        readOnlyColumns.Add(Table.Columns[i]);
                        Table.Columns[i].ReadOnly = false;
                    }
                    if (DataFields.CalculatedFields.ContainsKey(Table.Columns[i].ColumnName))
                    {
                        DataField field = DataFields.CalculatedFields[Table.Columns[i].ColumnName];
                        // A calculated field wins even when the context also carries a value under
                        // the same column name.
                        newRow[Table.Columns[i]] = field.GetCalculatedValue(context);
                    }
                    else if (!context.Contains(Table.Columns[i].ColumnName))
                    {
                        // поставим значение по умолчанию базового типа поля таблицы, если это возможно
                        ConfigDataField defaultField = ConfigDataField.RetriveFrom(Table.Columns[i]);
                        // The default expression is used only for non-calculated fields with a
                        // non-empty expression; GetDefaultValueOfType converts it to the column's
                        // DataType.
                        if (defaultField != null && !defaultField.Calculated && !string.IsNullOrEmpty(defaultField.ValueExpression))
                        {
                            // попробуем получить корректное значение из выражения по умолчанию
                            newRow[Table.Columns[i]] = ConfigurationManager.GetDefaultValueOfType(Table.Columns[i].DataType, defaultField.ValueExpression);
                        }
                    }
                    else
                    {
                        newRow[Table.Columns[i]] = context[Table.Columns[i].ColumnName];
                    }
                }
            }
            try
            {
                // Rows.Add enforces the table's constraints, such as a duplicate primary key or a
                // null in a column that disallows nulls; any exception is shown as a critical
                // message and false is returned with the row left out of the table.
                Table.Rows.Add(newRow);
            }
            catch (Exception ex)
            {
                _appManager.SendMessage(ex.Message, _config.DisplayName, MessageLevel.critical, false, false);
                return false;
            }
            finally
            {
                // восстанавливаем поля только для чтения
                for (int i = 0; i < readOnlyColumns.Count; i++)
                {
                    readOnlyColumns[i].ReadOnly = true;
                }
            }
            // Listeners hear of the row only after it was added; the row stays in state Added, so
            // it counts in ChangesCount until changes are accepted.
            NotifyListenersRowAdd(newRow);

            return true;
        }

        /// <summary>
        /// Adds each source row through Add and marks rows that failed with a RowError on the
        /// source table, carrying on with the rest. The whole batch is saved once and then reloaded
        /// so Table matches the store; if the save fails, ErrorSaveData is raised and no reload
        /// happens, so the added rows remain pending in Table.
        /// </summary>
        public virtual void Import(DataTable sourceTable)
        {
            for (int i = 0; i < sourceTable.Rows.Count; i++)
            {
                DataRow newRow;
                if (!Add(new GingerContext(sourceTable.Rows[i]), out newRow))
                {
                    sourceTable.Rows[i].RowError = "Error import";
                }
            }

            if (!SaveData())
            {
                ErrorSaveData?.Invoke(this, new EventArgs());
                return;
            }
            LoadData();
        }

        /// <summary>
        /// изменение записи
        ///	Первичный <param name="context">текущий контекст списка</param>
        /// </summary>
        public bool Update(GingerContext context)
        {
            // The row is located by the configured key name taken from the context; false is
            // returned when the context lacks that name or no row has that key value. Rows.Find
            // requires the table to have a primary key.
            if (context.Contains(_config.PrimaryKey))
            {
                DataRow row = Table.Rows.Find(context[_config.PrimaryKey]);
                if (row == null)
                {
                    return false;
                }
                return Update(row, context);
            }
            return false;
        }


        /// <summary>
        /// изменение записи
        ///	Первичный <param name="context">текущий контекст списка</param>
        /// </summary>
        public virtual bool Update(DataRow row, GingerContext context)
        {
            // UpdateValues never writes key columns and recomputes calculated fields; this base
            // version always returns true, while an override returning false makes ExecuteEdit
            // show the dialog again.
            UpdateValues(row, context);
            NotifyListenersRowUpdated(row);

            return true;
        }

        /// <summary>
        /// удаление записи по контексту
        ///	Первичный <param name="context">текущий контекст списка</param>
        /// </summary>
        public bool Delete(GingerContext context)
        {
            // Same lookup as Update: false when the context has no key value or no row matches it.
            if (context.Contains(_config.PrimaryKey))
            {
                DataRow row = Table.Rows.Find(context[_config.PrimaryKey]);
                if (row == null)
                {
                    return false;
                }
                return Delete(row);
            }
            return false;
        }

        /// <summary>
        /// удалить строку
        ///	Первичный <param name="row">строка</param>
        /// </summary>
        public virtual bool Delete(DataRow row)
        {
            // The key is read before row.Delete because afterwards a Deleted row's current values
            // can no longer be read and an Added row is gone from the table. A null key, used when
            // the table lacks a single-column key, makes listeners get a full reset instead of a
            // keyed delete.
            object keyValue = null;
            if (Table.PrimaryKey.Length == 1)
            {
                keyValue = row[Table.PrimaryKey[0]];
            }
            // Delete marks an existing row as Deleted so it stays pending for SaveData, but
            // removes a row still in state Added outright.
            row.Delete();
            // informLiseners
            NotifyListenersRowDeleted(keyValue);

            return true;
        }

        /// <summary>
        ///Первичный обновить состав строки новыми данными из источника
        /// </summary>
        public virtual bool RefreshRow(DataRow row)
        {
            // The base version reloads nothing and reports false.
            return false;
        }

        /// <summary>
        /// оповещение listenQCollections вложеных
        /// </summary>
        public void InformListeners()
        {
            // Every attached collection is reset first and DataSourceChanged is raised after, so
            // handlers of that event see collections already rebuilt.
            foreach (IGingerDataRowsCollection collection in _listenCollectionsList)
            {
                if (collection != null)
                {
                    collection.ResetList();
                }
            }

            NotifyListenersResetData();
        }

        /// <summary>
        /// загрузить данные
        /// </summary>
        public virtual bool LoadData()
        {
            // LoadDataDefault sets DataLoaded and may stop early; the field and collection rebuild
            // below runs either way, on whatever Table holds.
            LoadDataDefault();
            // подготавливаем полеопределения полей
            if (DataFields == null)
            {
                // DataFields is normally created by SetApplicationManager; this covers a
                // controller loaded without that step.
                DataFields = new DataFieldSet(AppManager);
            }
            DataFields.UpdateFromTable(Table);
            // установим поля как редоктируемые по умолчанию
            for (int i = 0; i < DataFields.Count; i++)
            {
                // Every field becomes Editable after each load, which replaces any per-field
                // Editable setting; SetReadOnly works on EditableInList, not on this flag.
                DataFields[i].Editable = true;
            }

            // перестраиваем строки списков - основных и вложенных
            foreach (IGingerDataRowsCollection collection in _listenCollectionsList)
            {
                if (collection != null)
                {
                    collection.ResetList();
                }
            }


            // The result is the connector's Fill outcome recorded by LoadDataDefault, or false
            // when it stopped before filling.
            return DataLoaded;
        }

        /// <summary>
        /// обновить данные
        /// </summary>
        public virtual bool RefreshData()
        {
            // The base version refreshes nothing and reports false.
            return false;
        }

        /// <summary>
        /// сохранить данные
        /// </summary>
        public virtual bool SaveData()
        {
            // maibe this datasource is read onlu...
            if (!_existsConfig)
            {
                // Without a configuration there is no connector ID to look up, so nothing is
                // posted and false is returned.
                return false;
            }
            IDataConnector connector = _appManager.GetDataConnector(_config.DataConnectorID);
            if (connector == null)
            {
                return false;
            }
            // Post receives the whole controller and its result is returned unchanged;
            // DataSourceChanged is raised whether it succeeded or not, and no AcceptChanges is
            // done here.
            bool res = connector.Post(this);
            NotifyListenersResetData();

            return res;
        }

        public virtual int ChangesCount()
        {
            // GetChanges copies every Added, Modified and Deleted row into a new table, or returns
            // null when there are none; the copy is only counted and then disposed. Example: two
            // added rows and one deleted row give 3.
            DataTable changeTable = Table.GetChanges();
            if (changeTable == null)
            {
                return 0;
            }
            int count = changeTable.Rows.Count;
            changeTable.Clear();
            changeTable.Dispose();

            return count;
        }

        /// <summary>
        /// Set only by SetReadOnly and never cleared in this class; the base permission getters
        /// return false while it is true.
        /// </summary>
        protected bool _readOnly;

        /// <summary>
        /// признак наличия конфигурации модуля доступа к данным и управления таблицей
        /// </summary>
        protected bool _existsConfig;

        /// <summary>
        /// управляемый набор контроллеров полей для формы добавления
        /// </summary>
        internal ValueControllerSet _valuesControllerForAdd;

        /// <summary>
        /// управляемый набор контроллеров полей для формы корректировки
        /// </summary>
        internal ValueControllerSet _valuesControllerForEdit;

        /// <summary>
        /// освободить все присоединённые ресурсы
        /// </summary>
        public virtual void Release()
        {
            // Teardown runs in order: the cached value-controller sets, the attached collections
            // (dropped without being reset), the table, the listeners-manager registration and the
            // configuration reference. Afterwards the controller holds no app manager and no
            // configuration.
            if (_valuesControllerForAdd != null)
            {
                _valuesControllerForAdd.Clear();
                _valuesControllerForAdd = null;
            }
            if (_valuesControllerForEdit != null)
            {
                _valuesControllerForEdit.Clear();
                _valuesControllerForEdit = null;
            }
            _listenCollectionsList.Clear();


            // удаляем таблицу
            if (Table != null)
            {
                if (Table.DataSet != null)
                {
                    // The table is taken out of its DataSet before being emptied so the set no
                    // longer refers to it.
                    Table.DataSet.Tables.Remove(Table);
                }
                DataUtils.EmptyDataTable(Table);
                Table.Dispose();
            }
            if (_appManager != null)
            {
                // Undoes the registration made by SetApplicationManager.
                _appManager.ListenersManager.Remove(this);
                _appManager = null;
            }
            if (_config != null)
            {
                _config = null;
            }
        }

        // флаг вызова Dispose
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes a second Dispose call do nothing, so Release runs at most once; the
        /// public Dispose passes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Release();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // не изменяйте этот код. Разместите код очистки выше в методе Dispose(bool disposing).
            Dispose(true);
        }

        /// <summary>
        /// таблица существует
        /// </summary>
        protected bool _tableExist;

        /// <summary>
        /// менеджер приложения
        /// </summary>
        protected GingerAppManager _appManager;

        /// <summary>
        /// конфигурация модуля доступа к данным и управления таблицей
        /// </summary>
        protected ConfigDataTableController _config;

        /// <summary>
        /// список подключённых коллекций со списками для контроллера
        /// </summary>
        protected List<IGingerDataRowsCollection> _listenCollectionsList = new List<IGingerDataRowsCollection>();

        /// <summary>
        /// установить данные о приложении
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // _appManager is stored before SetConfiguration runs because a config item of the
            // wrong type is reported through AppManager. A null manager, a wrong config type or a
            // missing select command returns false before registration, and _appManager stays set
            // in the last two cases.
            _appManager = value;
            if (_appManager == null)
            {
                return false;
            }
            if (!SetConfiguration(config))
            {
                return false;
            }

            return SetApplicationManager(value);
        }

        /// <summary>
        /// установить конфигурацию контроллера данных:
        /// описание соединения с базой данных
        /// описание таблц и наборов данных
        /// </summary>
        public void SetConfig(ConfigItem configItem)
        {
            // The result of SetConfiguration is dropped here; Configurated tells afterwards
            // whether a configuration of the right type was accepted.
            SetConfiguration(configItem);
        }


        /// <summary>
        /// внутренний доступ к присвоению конфигурации
        /// </summary>
        protected bool Configurated { get { return _existsConfig; } }

        private int GetConfigID()
        {
            // 0 is what callers get when no configuration has been accepted.
            if (!_existsConfig)
            {
                return 0;
            }
            return _config.ID;
        }

        /// <summary>
        /// Applies the configured key column only when the table has no key yet, for example when
        /// Fill left it unset; an existing key is kept, and a configured name that is not a column
        /// leaves the table keyless, which turns off FindRow and keyed notifications.
        /// </summary>
        internal void CheckPrimaryKey()
        {
            if (Table == null)
            {
                return;
            }
            if (Table.PrimaryKey.Length > 0)
            {
                return;
            }

            // нужно применить ключ из конфигурации
            int i = Table.Columns.IndexOf(_config.PrimaryKey);
            if (i >= 0)
            {
                Table.PrimaryKey = new DataColumn[] { Table.Columns[i] };
            }
        }

        /// <summary>
        /// Only the first key column is checked, so a composite key counts as auto-increment when
        /// its first column is.
        /// </summary>
        private bool IsPrimaryKeyAutoIncreament()
        {
            if (Table.PrimaryKey.Length == 0)
            {
                return false;
            }
            return Table.PrimaryKey[0].AutoIncrement;
        }

        /// <summary>
        /// Matches field names against the first key column only, ignoring case under the current
        /// culture; returns null when the table has no key or no controller matches.
        /// </summary>
        private ValueController GetValueControllerForPrimaryKey(ValueControllerSet vcs)
        {
            if (Table.PrimaryKey.Length == 0)
            {
                return null;
            }

            for (int i = 0; i < vcs.Count; i++)
            {
                if (vcs[i].Field.FieldName.Equals(Table.PrimaryKey[0].ColumnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return vcs[i];
                }
            }

            return null;
        }


        #region Events

        /// <summary>
        /// These events carry the affected row's key value and are raised only for tables with a
        /// single-column primary key.
        /// </summary>
        public event EventHandler<DataControllerEventArgs> AddData;
        public event EventHandler<DataControllerEventArgs> UpdateData;
        public event EventHandler<DataControllerEventArgs> DeleteData;

        /// <summary>
        /// Raised for whole-data changes: after loads, saves and InformListeners, and for any row
        /// change on a table without a single-column key.
        /// </summary>
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Raised by Import and the dialog methods when SaveData returns false.
        /// </summary>
        public event EventHandler ErrorSaveData;

        /// <summary>
        /// на контроллер подписана коллекция, способная отображать данные
        /// </summary>
        public event EventHandler ListenCollectionAdd;
        /// <summary>
        /// от контроллер отписалась коллекция, способная отображать данные
        /// </summary>
        public event EventHandler ListenCollectionRemoved;

        protected void NotifyListenersResetData()
        {
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }

        protected void NotifyListenersRowAdd(DataRow row)
        {
            // With a single-column key listeners can locate the row by value; otherwise they are
            // told to rebuild everything.
            if (Table.PrimaryKey.Length == 1)
            {
                AddData?.Invoke(this, new DataControllerEventArgs(this, row[Table.PrimaryKey[0]]));
            }
            else
            {
                NotifyListenersResetData();
            }
        }

        protected void NotifyListenersRowUpdated(DataRow row)
        {
            if (Table.PrimaryKey.Length == 1)
            {
                UpdateData?.Invoke(this, new DataControllerEventArgs(this, row[Table.PrimaryKey[0]]));
            }
            else
            {
                NotifyListenersResetData();
            }
        }

        protected void NotifyListenersRowDeleted(object keyValue)
        {
            // Delete passes null when the table lacks a single-column key, so this check picks the
            // full reset.
            if (keyValue == null)
            {
                NotifyListenersResetData();
                return;
            }
            DeleteData?.Invoke(this, new DataControllerEventArgs(this, keyValue));
        }

        protected void LoadDataDefault()
        {
            // DataLoaded is cleared first, so each early return below leaves it false and raises
            // no event: no configuration, no app manager, or no connector for DataConnectorID.
            DataLoaded = false;
            // если нет конфигурации - нет данных
            if (!_existsConfig)
            {
                return;
            }
            IDataConnector connector;
            // если нет менеджера подключения к данным - выходим
            if (_appManager == null)
            {
                return;
            }

            // если не определён источник данных - выходим
            if (GetDataConnector() is IDataConnector connectorTmp)
            {
                connector = connectorTmp;
            }
            else
            {
                return;
            }

            // если таблица ещё не создана - создаём таблицу
            if (Table == null)
            {
                // CreateTable builds the schema from the configuration but can still leave Table
                // null, which is checked next.
                CreateTable();
            }

            // если не смогли создать таблицу - выходим
            if (Table == null)
            {
                _appManager.SendMessage("Error creating table", GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }

            // For the three listed load models the table is emptied and accepted before Fill, so
            // no leftover rows or pending changes remain; any other model skips this step.
            if (_config.LoadModel == DataLoadModel.onStart || _config.LoadModel == DataLoadModel.onActivate || _config.LoadModel == DataLoadModel.onRequest)
            {
                // проводим начальную загрузку if model = onStart
                Table.Rows.Clear();
                Table.AcceptChanges();
            }

            // Fill's result becomes DataLoaded; the key check, AcceptChanges and DataSourceChanged
            // below happen regardless of it.
            DataLoaded = connector.Fill(this);

            // make additional changes
            CheckPrimaryKey();
            // AcceptChanges marks every filled row Unchanged, so freshly loaded rows do not count
            // in ChangesCount.
            Table.AcceptChanges();
            NotifyListenersResetData();
        }
        #endregion

        /// <summary>
        /// вернуть значение флага AllowImport
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetAllowImport()
        {
            // Import permission follows AllowAdd, since Import adds rows.
            return AllowAdd;
        }

        /// <summary>
        /// вернуть значение флага PrimaryKeyAuto
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetPrimaryKeyAuto()
        {
            // The base version reports that keys are not assigned automatically.
            return false;
        }

        protected virtual bool SetConfiguration(ConfigItem item)
        {
            // _existsConfig becomes true as soon as the item has the right type, even when no
            // select command is found and false is returned.
            _existsConfig = false;

            _config = item as ConfigDataTableController;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, item);
                return false;
            }
            _existsConfig = true;
            // Extended properties from the configuration are applied to this controller before the
            // select command is chosen.
            _config.GetExtendedConfigProperties().Apply(this);
            // если в конфигурации установлен конкретный запрос
            if (_config.CommandSelectID > 0)
            {
                // A positive CommandSelectID names an explicit command in the configuration
                // manager; otherwise DetectSelectCommand picks one.
                SelectCommandConfig = _config.ConfigManager.Commands.Find(_config.CommandSelectID);
            }
            else
            {
                SelectCommandConfig = _config.DetectSelectCommand();
            }

            if (SelectCommandConfig == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers with the listeners manager and replaces DataFields with a new set, which
        /// LoadData fills from the table.
        /// </summary>
        protected virtual bool SetApplicationManager(GingerAppManager value)
        {
            // сам инициализируется при операциях с данными
            if (value == null)
            {
                return false;
            }
            _appManager = value;
            _appManager.ListenersManager.Add(this);

            DataFields = new DataFieldSet(_appManager);
            return true;
        }


        /// <summary>
        /// создать таблицу
        /// </summary>
        protected virtual void CreateTable()
        {
            // When a table already exists it is disposed and its DataSet remembered, so the new
            // table takes its place in the same set. _tableExist becomes true only when
            // DataUtils.CreateTable returns a table.
            _tableExist = false;
            if (!_existsConfig)
            {
                return;
            }

            DataSet set = null;
            if (Table != null)
            {
                // удаляем таблицу
                if (Table.DataSet != null)
                {
                    set = Table.DataSet;
                    set.Tables.Remove(Table);
                }
                Table.Dispose();
            }

            Table = DataUtils.CreateTable(_config);

            if (Table == null)
            {
                return;
            }

            if (set != null)
            {
                set.Tables.Add(Table);
            }

            // Links the table back to this controller through DataUtils.
            DataUtils.SetTableController(Table, this);

            _tableExist = true;
        }

        protected virtual void ResetDataFields()
        {
            // Both cached value-controller sets are dropped because they were built from the old
            // field list; the next add or edit dialog rebuilds them from the reparsed fields.
            _valuesControllerForAdd?.Clear();
            _valuesControllerForAdd = null;
            _valuesControllerForEdit?.Clear();
            _valuesControllerForEdit = null;

            DataFields.ParseTable(Table);
        }

        /// <summary>
        /// запросить режим загрузки данных
        /// </summary>
        /// <returns></returns>
        protected virtual DataLoadModel GetLoadModel()
        {
            if (!_existsConfig)
            {
                // Without a configuration onDemand is reported.
                return DataLoadModel.onDemand;
            }
            return _config.LoadModel;
        }

        /// <summary>
        /// вернуть значение AllowAdd
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetAllowAdd()
        {
            // In the base class all three edit permissions depend only on _readOnly; subclasses
            // can override each one.
            if (_readOnly)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// вернуть значение AllowUpdate
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetAllowUpdate()
        {
            if (_readOnly)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// вернуть значение AllowDelete
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetAllowDelete()
        {
            if (_readOnly)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// вернуть флаг AutoSave
        /// по умолчанию - нет так как это очень бистро привести к большому количеству обращений по сети
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetAutoSave()
        {
            // The base version never saves automatically, so the dialog methods call SaveData
            // themselves.
            return false;
        }

        /// <summary>
        /// вернуть набор типовых запросов
        /// </summary>
        /// <returns></returns>
        protected virtual ConfigCommandSet GetCommandsSet()
        {
            // A new set is built on each CommandsSet read; the select command is the one chosen by
            // SetConfiguration, and the others are asked from the configuration every time.
            ConfigCommandSet set = new ConfigCommandSet(this)
            {
                SelectCommand = SelectCommandConfig,
                SelectRowCommand = _config.GetSelectRowCommand(),
                InsertCommand = _config.GetInsertCommand(),
                UpdateCommand = _config.GetUpdateCommand(),
                DeleteCommand = _config.GetDeleteCommand()
            };
            return set;
        }

        /// <summary>
        /// вернуть набор контроллеров значений для выполнения операции добавления новой записи
        /// </summary>
        /// <returns></returns>
        protected virtual ValueControllerSet GetValueControllersForAdd()
        {
            // The set is built once and cached; each call resets it to default values so the form
            // does not show values from the previous add.
            if (_valuesControllerForAdd == null)
            {
                _valuesControllerForAdd = new ValueControllerSet(_appManager);
                _valuesControllerForAdd.RetrieveDataFieldSet(DataFields);
                // проверим есть ли первичный ключ, и если да - то он точно автоинкречивается и его нужно исключить
                if (IsPrimaryKeyAutoIncreament())
                {
                    // An auto-increment key is removed from the add form because the table
                    // generates its value.
                    ValueController vc = GetValueControllerForPrimaryKey(_valuesControllerForAdd);
                    if (vc != null)
                    {
                        _valuesControllerForAdd.Remove(vc);
                        vc = null;
                    }
                }
            }

            _valuesControllerForAdd.ResetToDefaultValues();
            return _valuesControllerForAdd;
        }

        protected virtual ValueControllerSet GetValueControllersForEdit(DataRow row)
        {
            // Cached like the add set; the key stays in the form but in view state, and each call
            // loads the given row's values.
            if (_valuesControllerForEdit == null)
            {
                _valuesControllerForEdit = new ValueControllerSet(_appManager);
                _valuesControllerForEdit.RetrieveDataFieldSet(DataFields);
                //  первичный ключ должен быть только в режиме просмотра
                ValueController vc = GetValueControllerForPrimaryKey(_valuesControllerForEdit);
                if (vc != null)
                {
                    vc.SetState(ValueControllerState.view);
                }
            }

            _valuesControllerForEdit.SetRowValues(row);
            return _valuesControllerForEdit;
        }

        /// <summary>
        /// запросить режим обработки данных при их импорте
        /// </summary>
        /// <returns></returns>
        protected virtual DataExchangeMode GetDataExchangeMode()
        {
            // The base version always reports tableDirectCodeFirst.
            return DataExchangeMode.tableDirectCodeFirst;
        }

        protected DataRow AddValues(GingerContext context, bool setAccepted = true)
        {
            // Same fill rules as Add, but no listener event is raised, and null rather than false
            // is returned when Rows.Add fails.
            DataRow newRow = Table.NewRow();

            List<DataColumn> readOnlyColumns = new List<DataColumn>();
            for (int i = 0; i < Table.Columns.Count; i++)
            {
                if (!Table.Columns[i].AutoIncrement)
                {
                    // сбрасываем свойство, мы не можем добавить вычисляемые данные
                    if (Table.Columns[i].ReadOnly)
                    {
                        readOnlyColumns.Add(Table.Columns[i]);
                        Table.Columns[i].ReadOnly = false;
                    }
                    if (DataFields.CalculatedFields.ContainsKey(Table.Columns[i].ColumnName))
                    {
                        DataField field = DataFields.CalculatedFields[Table.Columns[i].ColumnName];
                        newRow[Table.Columns[i]] = field.GetCalculatedValue(context);
                    }
                    else if (!context.Contains(Table.Columns[i].ColumnName))
                    {
                        // поставим значение по умолчанию базового типа поля таблицы, если это возможно
                        ConfigDataField defaultField = ConfigDataField.RetriveFrom(Table.Columns[i]);
                        if (defaultField != null && !defaultField.Calculated && !string.IsNullOrEmpty(defaultField.ValueExpression))
                        {
                            // попробуем получить корректное значение из выражения по умолчанию
                            newRow[Table.Columns[i]] = ConfigurationManager.GetDefaultValueOfType(Table.Columns[i].DataType, defaultField.ValueExpression);
                        }
                    }
                    else
                    {
                        newRow[Table.Columns[i]] = context[Table.Columns[i].ColumnName];
                    }
                }
            }
            try
            {
                Table.Rows.Add(newRow);
                if (setAccepted)
                {
                    // AcceptChanges moves the row from Added to Unchanged, so it is treated as
                    // already stored; pass setAccepted false to keep it pending for a save.
                    newRow.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                _appManager.SendMessage(ex.Message, _config.DisplayName, MessageLevel.critical, false, false);
                newRow = null;
            }
            finally
            {
                // восстанавливаем поля только для чтения
                for (int i = 0; i < readOnlyColumns.Count; i++)
                {
                    readOnlyColumns[i].ReadOnly = true;
                }
            }

            return newRow;
        }

        protected void UpdateValues(DataRow row, GingerContext context)
        {
            for (int i = 0; i < Table.Columns.Count; i++)
            {
                // Only columns present in the context are written, so a partial context leaves
                // other columns as they were; key columns are never overwritten.
                if (Table.PrimaryKey.Length == 0 || !Table.PrimaryKey.Contains(Table.Columns[i]))
                {
                    // присваиваем все, кроме первичного ключа
                    if (context.Contains(Table.Columns[i].ColumnName))
                    {
                        row[Table.Columns[i]] = context[Table.Columns[i].ColumnName];
                    }
                }
            }

            // теперь проверим вычисляемые поля и пересчитаем их
            foreach (string fieldName in DataFields.CalculatedFields.Keys)
            {
                // The context for the calculation is built from the updated row, not from the
                // incoming context, so columns missing from the context still feed it their
                // current values.
                row[fieldName] = DataFields.CalculatedFields[fieldName].GetCalculatedValue(new GingerContext(row));
            }
        }

        /// <summary>
        /// вернуть ссылку на коннектор источника данных для текущего контроллера
        /// </summary>
        /// <returns></returns>
        protected IDataConnector GetDataConnector()
        {
            // Goes through the AppManager property, so the app manager must be set.
            return AppManager.GetDataConnector(_config.DataConnectorID);
        }
        #endregion

        #region IDataOwner implementation

        public System.Data.DataRow ExecuteDialogAdd()
        {
            return ExecuteDialogAdd(null);
        }

        public virtual System.Data.DataRow ExecuteDialogAdd(GingerContext context)
        {
            // The cached add set is reset to defaults and then overlaid with any values the
            // context supplies.
            ValueControllerSet vcs = GetValueControllersForAdd();
            if (context != null)
            {
                vcs.SetContextValues(context);
            }
            // A configured insert command supplies the dialog's caption and description; otherwise
            // the controller's own are used.
            ConfigCommand insertCommand = _config.GetInsertCommand();
            System.Data.DataRow newRow;

            if (insertCommand == null)
            {
                ExecuteAdd(vcs, _config.DisplayName, _config.Description, out newRow);
            }
            else
            {
                ExecuteAdd(vcs, insertCommand.DisplayName, insertCommand.Description, out newRow);
            }

            // SaveData runs whenever AutoSave is false, including after a cancelled dialog that
            // left newRow null.
            if (!AutoSave)
            {
                if (!SaveData())
                {
                    ErrorSaveData?.Invoke(this, new EventArgs());
                }
            }

            return newRow;
        }

        public void ExecuteAdd(ValueControllerSet vs, string caption, string description, out System.Data.DataRow newRow)
        {
            // Cancelling the dialog yields a null row. When Add fails the dialog is shown again
            // with the values the user entered, recursing until Add succeeds or the user cancels.
            if (!_appManager.ExecuteValueControllersDialog(vs, caption, description, InputDialogType.add))
            {
                newRow = null;
                return;
            }

            if (!Add(vs.GetContext(), out newRow))
            {
                ExecuteAdd(vs, caption, description, out newRow);
            }
        }

        public virtual void ExecuteDialogEdit(DataRow row)
        {
            ValueControllerSet vcs = GetValueControllersForEdit(row);
            ExecuteEdit(row, vcs, _config.DisplayName, _config.Description);
        }

        public void ExecuteEdit(DataRow row, ValueControllerSet vs, string caption, string description)
        {
            // A cancelled dialog returns here without updating or saving.
            if (!_appManager.ExecuteValueControllersDialog(vs, caption, description, InputDialogType.update))
            {
                return;
            }
            // A failed update reopens the dialog with the same values and returns, so saving
            // happens only inside the call that succeeded.
            if (!Update(row, vs.GetContext()))
            {
                ExecuteEdit(row, vs, caption, description);
                return;
            }

            if (!AutoSave)
            {
                if (!SaveData())
                {
                    ErrorSaveData?.Invoke(this, new EventArgs());
                }
            }
        }

        public void ExecuteDialogDelete(DataRow[] rows)
        {
            // Null or empty input, or deletes not being allowed, returns before the user is asked;
            // the user confirms once for all rows.
            if (rows == null) { return; }
            if (rows.Length == 0) { return; }
            if (!AllowDelete) { return; }

            if (_appManager.ConfirmDataRowsDelete(this, rows.Length))
            {
                bool showProgress = false;
                // Progress is shown only for three or more rows, with steps reported as 1 to n.
                if (rows.Length > 2)
                {
                    AppManager.SendProgressStart("Удаление записей", rows.Length, true);
                    showProgress = true;
                }
                for (int i = 0; i < rows.Length; i++)
                {
                    if (showProgress)
                    {
                        AppManager.SendProgressStep(i + 1);
                    }
                    // moving all delete work (delete or mask as deleted) to the low level delete function
                    // this is neccessary to keep sinchronisation with Update
                    Delete(rows[i]);
                }
                if (showProgress)
                {
                    AppManager.SendProgressEnd();
                }

                // All rows are deleted in memory first and then saved in a single SaveData call.
                if (!AutoSave)
                {
                    if (!SaveData())
                    {
                        ErrorSaveData?.Invoke(this, new EventArgs());
                    }
                }
            }
        }


        public void SetListenMapped(bool value)
        {
            ListenMapped = value;
        }

        public string GetDisplayName()
        {
            // Without a configuration an empty name is returned.
            if (_existsConfig)
            {
                return _config.DisplayName;
            }
            return string.Empty;
        }

        public string GetDescription()
        {
            if (_existsConfig)
            {
                return _config.Description;
            }
            return string.Empty;
        }

        public virtual bool SetValue(DataRow row, DataField df, object val)
        {
            try
            {
                // Any exception from DataUtils.SetRowValue becomes a false result with no message
                // and no listener event.
                DataUtils.SetRowValue(row, df, val);
            }
            catch
            {
                return false;
            }
            // On success listeners get UpdateData, or a full reset when the table lacks a
            // single-column key.
            NotifyListenersRowUpdated(row);

            return true;
        }


        public virtual object GetValue(DataRow row, DataField df)
        {
            // A field not bound to a column is looked up by name in the row's own table, and a
            // missing column gives null; in both branches the raw value passes through the field's
            // GetKeyValue.
            if (df.Column == null)
            {
                int i = row.Table.Columns.IndexOf(df.FieldName);
                if (i < 0)
                {
                    return null;
                }
                return df.GetKeyValue(row[i]);
            }
            return df.GetKeyValue(row[df.Column]);
        }

        public virtual DataFieldSet GetDataFieldsForAdd()
        {
            DataFieldSet set = new DataFieldSet(AppManager);
            for (int i = 0; i < DataFields.Count; i++)
            {
                // Fields of type externalAutoincreament are left out; the others are added as
                // clones.
                if (DataFields[i].IdentificatorType != IdentificatorType.externalAutoincreament)
                {
                    set.Add(DataFields[i].Clone());
                }
            }

            return set;
        }

        public virtual DataFieldSet GetDataFieldsForEdit()
        {
            DataFieldSet set = new DataFieldSet(AppManager);
            for (int i = 0; i < DataFields.Count; i++)
            {
                DataField df = DataFields[i].Clone();
                // Equals here compares case-sensitively, unlike the case-insensitive match in
                // GetValueControllerForPrimaryKey.
                if (df.FieldName.Equals(_config.PrimaryKey))
                {
                    df.Editable = false;
                }
                set.Add(df);
            }

            return set;
        }

        public DataViewTotalCalculator ProduceTotalCalculator()
        {
            DataViewTotalCalculator calculator = new DataViewTotalCalculator();

            for (int i = 0; i < DataFields.Count; i++)
            {
                // Adds a column for each field whose total type is not none, skipping fields whose
                // name is not a column of Table.
                if (DataFields[i].Total != TotalType.none)
                {
                    if (Table.Columns.IndexOf(DataFields[i].FieldName) >= 0)
                    {
                        calculator.Add(Table.Columns[DataFields[i].FieldName], DataFields[i].Total, DataFields[i].Format);
                    }
                }
            }
            return calculator;
        }

        public bool IsReadOnly()
        {
            return _readOnly;
        }

        public virtual void SetReadOnly()
        {
            // Turns off in-list editing for each field, except fields that were already editable
            // in the list and whose editor allows read-only mode.
            _readOnly = true;

            // Without fields only the flag is set.
            if (DataFields == null)
            {
                return;
            }

            for (int i = 0; i < DataFields.Count; i++)
            {
                DataField df = DataFields[i];
                if (df.EditableInList && df.Editor != null)
                {
                    df.EditableInList = df.Editor.AllowInReadOnlyMode;
                }
                else
                {
                    df.EditableInList = false;
                }
            }
        }


        public DataRow[] SelectRows(DataFieldsFilterBuilder bld, string sort = null)
        {
            // Uses DataTable.Select with the builder's filter expression, so rows marked Deleted
            // are not returned; a blank sort uses the overload without a sort order.
            if (string.IsNullOrWhiteSpace(sort))
            {
                return Table.Select(bld.GetFilterString());
            }
            else
            {
                return Table.Select(bld.GetFilterString(), sort);
            }
        }

        public void AddListenCollection(IGingerDataRowsCollection collection)
        {
            // A collection already in the list is ignored and raises no event; ListenCollectionAdd
            // fires only for a new entry.
            if (_listenCollectionsList.IndexOf(collection) >= 0)
            {
                return;
            }
            _listenCollectionsList.Add(collection);
            ListenCollectionAdd?.Invoke(this, new EventArgs());
        }
        public void RemoveListenCollection(IGingerDataRowsCollection collection)
        {
            // Removing a collection that is not in the list does nothing and raises no event.
            if (_listenCollectionsList.IndexOf(collection) < 0)
            {
                return;
            }
            _listenCollectionsList.Remove(collection);
            ListenCollectionRemoved?.Invoke(this, new EventArgs());
        }

        public int GetListenCollectionCount()
        {
            return _listenCollectionsList.Count;
        }

        public void ResetListenCollections()
        {
            // Resets the attached collections without raising DataSourceChanged, unlike
            // InformListeners.
            foreach (IGingerDataRowsCollection collection in _listenCollectionsList)
            {
                if (collection != null)
                {
                    collection.ResetList();
                }
            }
        }

        public virtual IGingerDataObjectsCollection CreateView()
        {
            IGingerDataRowsCollection collection;
            // A non-blank ViewCollectionType is a type name resolved with Type.GetType and needs a
            // public constructor taking this controller's runtime type. Any failure is sent as a
            // warning and the default GingerDataRowsView is used instead; either way the view is
            // registered as a listen collection.
            if (string.IsNullOrWhiteSpace(_config.ViewCollectionType))
            {
                collection = new GingerDataRowsView(this);
            }
            else
            {
                try
                {
                    collection = Type.GetType(_config.ViewCollectionType, true).GetConstructor(new Type[] { GetType() }).Invoke(new object[] { this }) as IGingerDataRowsCollection;
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.warning);
                    collection = new GingerDataRowsView(this);
                }
            }
            AddListenCollection(collection);
            return collection;
        }

        #endregion

        #region ISourceTableImportable

        public virtual DataFieldSet GetDataFieldsForImport()
        {
            // Import offers the same fields as the add form.
            return GetDataFieldsForAdd();
        }

        public virtual bool InsureKey(object keyValue)
        {
            // The base version ensures no key and reports false.
            return false;
        }
        #endregion

    }
}
