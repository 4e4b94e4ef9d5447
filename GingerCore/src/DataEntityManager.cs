/*
 * Keeps an in-memory cache of items keyed by a long ID, fills it from a database, writes item
 * changes back, and answers display-name, property and context lookups from that cache. The
 * abstract base owns the dictionary and the setup path: SetAppManager stores the manager, casts
 * the config, applies its extended properties to this object, loads the cache, creates the
 * formatter and then calls afterSetAppManager. The public Append, Update, Delete and Reset methods
 * cast the item to T and forward it to the matching abstract cache hook. TableEntityManager builds
 * SQL from a configured table name and key and opens its own connection for each call, while
 * CommandEntityManager runs configured commands through the app manager.
 * UpdateTableFromQueryComponent refreshes a controller's data table from the reader of one select
 * command.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text;

namespace GingerCore
{
    /// <summary>
    /// Base for managers that hold every item of one entity in _dict and keep it in step with
    /// storage; subclasses decide how rows are read and written by implementing the five cache
    /// hooks.
    /// </summary>
    [ConfigHidden]
    public abstract class DataEntityManager<T> : IEntityManagerGingerItem
        where T : class, IGingerItem
    {
        #region Абстрактные методы и свойства
        /// <summary>
        /// Cache of items keyed by ItemID; every lookup in this class reads only this dictionary,
        /// so an item is visible to the grid only after a hook or loadCashe has put it here.
        /// </summary>
        protected Dictionary<long, IGingerItem> _dict = new Dictionary<long, IGingerItem>();
        /// <summary>
        /// Refills the whole cache from storage; SetAppManager calls it after the config properties
        /// are applied and before afterSetAppManager.
        /// </summary>
        protected abstract void loadCashe();
        /// <summary>
        /// Rereads one item from storage into the given instance and caches it.
        /// </summary>
        protected abstract void resetCashe(T inst);
        protected abstract void appendCashe(T inst);
        protected abstract void updateCashe(T inst);
        protected abstract void deleteCashe(T inst);
        #endregion
        /// <summary>
        /// Stays null until SetAppManager receives a ConfigEntityInfo; members that use the ?.
        /// operator then fall back to 0 or an empty string.
        /// </summary>
        private ConfigEntityInfo _config;
        /// <summary>
        /// Форматтер для грида
        /// </summary>
        public IGingerFormatter Formatter { get; private set; }
        /// <summary>
        /// Свойства уровня расширения
        /// </summary>
        public ConfigEntityInfo Config { get { return _config; } }

        /// <summary>
        /// Указывает на то что хранящиеся значения представляют список, содержащий только 
        /// имена (ID для каждого значения игнорируется)
        /// </summary>
        public bool IsSimpleList { get { return _config.IsSimpleList;  } }
        /// <summary>
        /// Идентификатор объекта Config.
        /// </summary>
        public int ConfigID
        {
            get
            {
                // Gives 0 while no entity config has been set.
                return _config?.ID ?? 0;
            }
        }

        /// <summary>
        /// Владелец настроек интерфейса
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        #region IGingerEntityManager

        public void Dispose()
        {
        }

        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
		    // Linear scan in dictionary enumeration order, so if two items share a name the first
		    // one met wins.
		    foreach (var item in _dict.Values)
		    {
			    // Comparison uses the current culture; with the default ignoreCase, "red" matches
			    // an item named "Red".
			    if (item.ItemName.Equals(displayValue, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture))
			    {
				    // Returns the boxed long key; null below means no cached item has that name.
				    return item.ItemID;
			    }
		    }
		    return null;
        }

        /// <summary>
        /// Возвращает описание интерфейса с которым работает менеджер. На только реализаущего ресурс провайдера,
        /// берется из конфигуратора.
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        /// <summary>
        /// Возвращает отображаемое имя интерфейса с которым работаем. В случае реализаущего ресурса провайдера,
        /// берется из конфигуратора.
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// Возвращает значение отображаемое на интерфейсах Ginger'а вместо ID значения
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public virtual string GetEntityDisplayName(object keyValue)
        {
            long gid;
            // The key is taken as a long when it converts; for example 7 with a cached item named
            // "Red" gives "Red", and 7 with no cached item gives "7".
            if (ValueUtils.TryObjectToLong(keyValue, out gid))
            {
                if (_dict.ContainsKey(gid))
                    return _dict[gid].ItemName;
                else
                    return gid.ToString();
            }
            else
            {
                // Only reached when the key does not convert to a long: null gives an empty string
                // and anything else its own ToString text.
                if (keyValue == null)
                    return string.Empty;
                else
                    return keyValue.ToString();
            }
        }

        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            long gid;
            // Gives null both for a key that does not convert to a long and for one that is not
            // cached, so callers cannot tell those apart from a property whose value is null.
            if (ValueUtils.TryObjectToLong(keyValue, out gid))
            {
                if (_dict.ContainsKey(gid))
                    return _dict[gid].GetValue(propertyName);
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Возвращает все значения в виде спсика
        /// </summary>
        /// <returns></returns>
        public CompaundItem[] GetItems()
        {
            // Capacity is preset to the cache size; items come out in dictionary enumeration order
            // and each is wrapped in a new CompaundItem.
            List<CompaundItem> rez = new List<CompaundItem>(_dict.Count);
            foreach (var value in _dict.Values)
                rez.Add(new CompaundItem(value));
            return rez.ToArray();
        }

        /// <summary>
        /// Выбирает из контекста выполнения нужное значени и производит конструкцию отправляемую датаграду 
        /// </summary>
        /// <param name="context">Контекст выполнения</param>
        /// <returns></returns>
        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            long gid;
            // Reads the context entry named after the configured entity, so _config must already
            // be set by a successful SetAppManager.
            if (context.Contains(_config.EntityName))
            {
                if (ValueUtils.TryObjectToLong(context[_config.EntityName], out gid))
                {
                    if (_dict.ContainsKey(gid))
                    {
                        return new CompaundItem(_dict[gid]);
                    }
                }
            }
            // An empty item is returned when the context lacks the entry, its value does not
            // convert to a long, or the ID is not cached.
            return CompaundItem.EmptyItem();
        }

        /// <summary>
        /// Очищает данные менеджера настроек
        /// </summary>
        public void Release()
        {
            // Drops all cached items and the app manager reference; _config and Formatter keep
            // their values until the next SetAppManager.
            _dict.Clear();
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Инициализирует конфигруратор
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // The manager is stored before the null check, so passing null also clears a
            // previously set manager.
            AppManager = value;
            if (AppManager == null)
                return false;
            // A config of any other type is reported to the manager and setup stops with false,
            // leaving the cache as it was.
            _config = config as ConfigEntityInfo;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Applies the configured property values to this manager before the cache loads, so
            // whatever they set is in place for loadCashe.
            _config.GetExtendedConfigProperties().Apply(this);
            loadCashe();
            Formatter = new EntityFormatter(this);
            // The result of setup is decided by the subclass hook; a false here means the cache
            // may already be loaded but the manager is not usable.
            return afterSetAppManager();
        }

        /// <summary>
        /// Extra setup step for subclasses; the base accepts any configuration.
        /// </summary>
        protected virtual bool afterSetAppManager()
        {
            return true;
        }
        #endregion

        #region Методы взаимодействия с датагридом
        #region РЕАЛИЗАЦИЯ ИНТЕРФЕЙСА IGingerEntityManager

        public void Append(IGingerItem item)
        {
            // The cast gives null when the item is not a T, and that null is what the hook
            // receives.
            appendCashe(item as T);
        }

        public void Update(IGingerItem item)
        {
            updateCashe(item as T);
        }

        public void Delete(IGingerItem item)
        {
            deleteCashe(item as T);
        }

        public void Reset(IGingerItem item)
        {
            resetCashe(item as T);
        }

        public virtual bool Exist(IGingerItem item)
        {
            // Checks the cache only; storage is not queried.
            return _dict.ContainsKey(item.ItemID);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Entity manager bound directly to one database table through a configured data connector,
    /// table name and key column.
    /// </summary>
    [ConfigHidden]
    public class TableEntityManager<T> : DataEntityManager<T>
        where T : class, IGingerItem, new()
    {
        /// <summary>
        /// Maps each table column that has a same-named public property on T; filled in
        /// afterSetAppManager and used to build the INSERT and UPDATE column lists.
        /// </summary>
        private Dictionary<NativeInfoColumn, PropertyInfo> _mappingParamProperties = new Dictionary<NativeInfoColumn, PropertyInfo>();
        /// <summary>
        /// Table metadata found by name in afterSetAppManager; stays null if the table is not
        /// reported by the connector.
        /// </summary>
        private NativeInfoTable _tableInfo;
        private NativeInfoColumn[] _columnInfos;

        [Configurable(typeof(ConfigDataConnector))]
        public int DataConnectorID { get; set; }

        [Configurable]
        public string TableName { get; set; }

        [Configurable]
        public string TableKey { get; set; }

        private string getSelectSQL()
        {
            PropertyInfo[] ppis = typeof(T).GetProperties();
            StringBuilder names = new StringBuilder();
            foreach (PropertyInfo pi in ppis)
                if (pi.CanWrite)
                {
                    if (names.Length>0)
                    {
                        names.Append(", ");
                    }
                    names.Append(pi.Name);
                }
            return "SELECT " + names.ToString() + " FROM " + TableName;
        }

        private void prepareInsertCommand(IDbCommand cmd, T inst)
        {
            StringBuilder names = new StringBuilder();
            StringBuilder pars = new StringBuilder();
            Dictionary<string, object> parValues = new Dictionary<string, object>();
            foreach (NativeInfoColumn direction in _mappingParamProperties.Keys)
            {
                if (names.Length>0)
                {
                    names.Append(", ");
                }
                if (pars.Length > 0)
                {
                    pars.Append(", ");
                }
                names.Append(direction.ColumnName);
                pars.Append("@" + direction.ColumnName);
                parValues.Add("@" + direction.ColumnName, inst.GetValue(direction.ColumnName));
            }
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "INSERT INTO " + TableName + " (" + names.ToString() + ") VALUES (" + pars.ToString() + ")";
            // Parameters are bound by the data connector, so names carry the "@" prefix here and
            // the connector decides how they are attached.
            AppManager.GetDataConnector(DataConnectorID).AddParameterWithValue(cmd, parValues);
        }

        private void prepareUpdateCommand(IDbCommand cmd, T inst)
        {
            StringBuilder names = new StringBuilder();
            StringBuilder pars = new StringBuilder();
            Dictionary<string, object> parValues = new Dictionary<string, object>();
            foreach (NativeInfoColumn direction in _mappingParamProperties.Keys)
            {
                // The key match ignores case, so TableKey may differ in case from the column name
                // reported by the connector.
                if (direction.ColumnName.Equals(TableKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    pars.Append(direction.ColumnName);
                    pars.Append(" = ");
                    pars.Append("@" + direction.ColumnName);
                    // The key value comes from the item's ID column value, while delete, reset and
                    // check use ItemID, so both must hold the same key.
                    parValues.Add("@" + direction.ColumnName, inst.GetValue(direction.ColumnName));
                }
                else
                {
                    if (names.Length>0)
                    {
                        names.Append(", ");
                    }
                    names.Append(direction.ColumnName);
                    names.Append(" = ");
                    names.Append("@" + direction.ColumnName);
                    parValues.Add("@" + direction.ColumnName, inst.GetValue(direction.ColumnName));
                }
            }
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "UPDATE " + TableName + " SET " + names.ToString() + " WHERE " + pars.ToString();
            AppManager.GetDataConnector(DataConnectorID).AddParameterWithValue(cmd, parValues);
        }

        /// <summary>
        /// Deletes by key, binding inst.ItemID to the parameter named after TableKey.
        /// </summary>
        private void prepareDeleteCommand(IDbCommand cmd, T inst)
        {
            Dictionary<string, object> parValues = new Dictionary<string, object>();
            parValues.Add("@" + TableKey, inst.ItemID);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = " DELETE FROM " + TableName + " WHERE " + TableKey + " = @" + TableKey;
            AppManager.GetDataConnector(DataConnectorID).AddParameterWithValue(cmd, parValues);
        }

        /// <summary>
        /// Selects the full row for the item's key; used both by resetCashe and by appendCashe when
        /// the row already exists.
        /// </summary>
        private void prepareResetCommand(IDbCommand cmd, T inst)
        {
            Dictionary<string, object> parValues = new Dictionary<string, object>();
            parValues.Add("@" + TableKey, inst.ItemID);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT * FROM "+ TableName + " WHERE " + TableKey + " = @" + TableKey;
            AppManager.GetDataConnector(DataConnectorID).AddParameterWithValue(cmd, parValues);
        }

        /// <summary>
        /// Scalar query returning the key column for the item's key, used by appendCashe to decide
        /// between insert and reload.
        /// </summary>
        private void prepareCheckExistCommand(IDbCommand cmd, T inst)
        {
            Dictionary<string, object> parValues = new Dictionary<string, object>();
            parValues.Add("@" + TableKey, inst.ItemID);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT "+ TableKey + " FROM " + TableName + " WHERE " + TableKey + " = @" + TableKey;
            AppManager.GetDataConnector(DataConnectorID).AddParameterWithValue(cmd, parValues);
        }
        #region DataEntityManager<TP,TK>
        /// <summary>
        /// Setup fails with false when the connector is missing, no table matches TableName
        /// ignoring case, or the table reports no columns.
        /// </summary>
        protected override bool afterSetAppManager()
        {
            IDataConnector dc = AppManager.GetDataConnector(DataConnectorID);
            if (dc == null)
            {
                return false;
            }
            NativeInfoTable[] tis = dc.GetNativeInfoTables();
            // Takes the first table whose name matches; later matches are ignored.
            foreach (NativeInfoTable ti in tis)
                if (string.Compare(ti.TableName, TableName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    _tableInfo = ti;
                    break;
                }
            if (_tableInfo == null)
            {
                return false;
            }
            _columnInfos = dc.GetNativeInfoColumns(_tableInfo);
            if (_columnInfos == null)
            {
                return false;
            }
            if (_columnInfos.Length == 0)
            {
                return false;
            }
            foreach (NativeInfoColumn column in _columnInfos)
            {
                // GetProperty matches by exact name, so a column whose name differs in case from
                // the property is left out of INSERT and UPDATE.
                PropertyInfo pp = typeof(T).GetProperty(column.ColumnName);
                if (pp!=null)
                {
                    _mappingParamProperties.Add(column, pp);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds an item to the table and cache: if a row with the item's key already exists the
        /// item is refilled from that row instead of inserted; otherwise it is inserted and then
        /// cached.
        /// </summary>
        protected override void appendCashe(T inst)
        {
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            if (connector == null)
            {
                // Any failure here, at open, at the existence check or at insert returns without
                // touching the cache and without reporting an error.
                return;
            }
            using (IDbConnection cnn = connector.GetConnection())
            {
                try
                {
                    cnn.Open();
                }
                catch
                {
                    return;
                }
                using (IDbCommand cmdCheck = cnn.CreateCommand())
                {
                    prepareCheckExistCommand(cmdCheck, inst);
                    try
                    {
                        // ExecuteScalar yields null when no row matches; ValueAsInteger is given 0
                        // as its fallback, and a nonzero result is taken to mean the row exists.
                        if (ValueUtils.ValueAsInteger(cmdCheck.ExecuteScalar(), 0) != 0)
                        {
                            using (IDbCommand cmdReset = cnn.CreateCommand())
                            {
                                prepareResetCommand(cmdReset, inst);
                                using (IDataReader rdr = cmdReset.ExecuteReader())
                                {
                                    // Maps reader columns to properties of T, and each mapped
                                    // property is overwritten from the row.
                                    Dictionary<PropertyInfo, int> mapper = DataUtils.GetPropertyReaderMapper(rdr, typeof(T), false, false, false);
                                    while (rdr.Read())
                                    {
                                        foreach (PropertyInfo property in mapper.Keys)
                                        {
                                            property.SetValue(inst, rdr.GetValue(mapper[property]));
                                        }
                                        // The indexer replaces any cached entry with the refilled
                                        // instance.
                                        _dict[inst.ItemID] = inst;
                                    }
                                    rdr.Close();
                                }
                            }
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }
                }
                using (IDbCommand cmdUpsert = cnn.CreateCommand())
                {
                    prepareInsertCommand(cmdUpsert, inst);
                    try
                    {
                        cmdUpsert.ExecuteNonQuery();
                    }
                    catch
                    {
                        return;
                    }
                }
            }
            // Dictionary.Add is used, so the ItemID must not already be cached.
            _dict.Add(inst.ItemID, inst);
        }

        /// <summary>
        /// Writes the item's mapped columns to its row and, once the command runs without an
        /// exception, replaces the cached entry; zero affected rows still counts as done.
        /// </summary>
        protected override void updateCashe(T inst)
        {
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            if (connector == null)
            {
                return;
            }
            using (IDbConnection cnn = connector.GetConnection())
            {
                try
                {
                    cnn.Open();
                }
                catch
                {
                    return;
                }
                using (IDbCommand cmdUpsert = cnn.CreateCommand())
                {
                    prepareUpdateCommand(cmdUpsert, inst);
                    try
                    {
                        cmdUpsert.ExecuteNonQuery();
                    }
                    catch
                    {
                        return;
                    }
                }
            }
            _dict[inst.ItemID] = inst;
        }

        /// <summary>
        /// The cache entry is removed only after the DELETE runs without an exception; an ID that
        /// is not cached is ignored.
        /// </summary>
        protected override void deleteCashe(T inst)
        {
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            if (connector == null)
            {
                return;
            }
            using (IDbConnection cnn = connector.GetConnection())
            {
                try
                {
                    cnn.Open();
                }
                catch
                {
                    return;
                }
                using (IDbCommand cmdDelete = cnn.CreateCommand())
                {
                    prepareDeleteCommand(cmdDelete, inst);
                    try
                    {
                        cmdDelete.ExecuteNonQuery();
                    }
                    catch
                    {
                        return;
                    }
                }
            }
            if (_dict.ContainsKey(inst.ItemID))
                _dict.Remove(inst.ItemID);
        }

        protected override void loadCashe()
        {
            // Clearing first means a missing connector or a failed open leaves an empty cache
            // rather than stale items.
            _dict.Clear();
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            if (connector == null)
            {
                return;
            }
            using (IDbConnection cnn = connector.GetConnection())
            {
                try
                {
                    cnn.Open();
                }
                catch
                {
                    return;
                }
                using (IDbCommand cmdSelect = cnn.CreateCommand())
                {
                    cmdSelect.CommandType = CommandType.Text;
                    cmdSelect.CommandText = "SELECT * FROM " + TableName;
                    using (IDataReader rdr = cmdSelect.ExecuteReader())
                    {
                        Dictionary<PropertyInfo, int> mapper = DataUtils.GetPropertyReaderMapper(rdr, typeof(T), false, false, false);
                        while (rdr.Read())
                        {
                            // Each row builds a new T through the parameterless constructor; a
                            // later row with the same ItemID replaces the earlier one.
                            T inst = new T();
                            foreach (PropertyInfo property in mapper.Keys)
                            {
                                property.SetValue(inst, rdr.GetValue(mapper[property]));
                            }
                            _dict[inst.ItemID] = inst;
                        }
                        rdr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Refills the given instance in place from its row; with no matching row the instance is
        /// unchanged and not cached, and with several rows the last one wins.
        /// </summary>
        protected override void resetCashe(T inst)
        {
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            if (connector == null)
            {
                return;
            }
            using (IDbConnection cnn = connector.GetConnection())
            {
                try
                {
                    cnn.Open();
                }
                catch
                {
                    return;
                }
                using (IDbCommand cmdReset = cnn.CreateCommand())
                {
                    prepareResetCommand(cmdReset, inst);
                    using (IDataReader rdr = cmdReset.ExecuteReader())
                    {
                        Dictionary<PropertyInfo, int> mapper = DataUtils.GetPropertyReaderMapper(rdr, typeof(T), false, false, false);
                        while (rdr.Read())
                        {
                            foreach (PropertyInfo property in mapper.Keys)
                            {
                                property.SetValue(inst, rdr.GetValue(mapper[property]));
                            }
                            _dict[inst.ItemID] = inst;
                        }
                        rdr.Close();
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Entity manager that reaches storage only through commands configured by ID and run by the
    /// app manager, each with a GingerContext built from the item.
    /// </summary>
    [ConfigHidden]
    public class CommandEntityManager<T> : DataEntityManager<T>
        where T : class, IGingerItem, new()
    {
        #region Свойства
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Команда загрузки всех значений")]
        public int SelectCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.selectRow)]
        [PropertyDisplayName("Команда загрузки значения")]
        public int SelectRowCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда добавления значения")]
        public int AppendCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда изменения значения")]
        public int UpdateCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда удаления значения")]
        public int DeleteCommandID { get; set; }

        /// <summary>
        /// A value of 0 turns the existence check off, and appendCashe then always runs the append
        /// command.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Команда проверки наличия")]
        [PropertyDescription("Скалярная команда. Должна возваращать 0 если занчение в БД не найдено. Контекст выполнения берется из объекта")]
        public int CheckExistCommandID { get; set; }
        #endregion

        #region DataEntityManager<TP,TK>

        protected override void appendCashe(T inst)
        {
            // An ID already in the cache makes the call do nothing, so neither the check nor the
            // append command runs.
            if (!_dict.ContainsKey(inst.ItemID))
            {
                GingerContext context = new GingerContext(inst);
                if (CheckExistCommandID != 0)
                {
                    // A nonzero scalar means the value exists in storage, so the item is refilled
                    // through resetCashe instead of being appended.
                    if (ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(CheckExistCommandID, context), 0) != 0)
                    {
                        resetCashe(inst);
                        return;
                    }
                }
                    
                // The item is cached only when the append command reports success.
                if (AppManager.ExecuteCommand(AppendCommandID, context))
                {
                    _dict.Add(inst.ItemID, inst);
                }
            }
        }

        protected override void updateCashe(T inst)
        {
            GingerContext context = new GingerContext(inst);
            // The cache entry is replaced only when the update command reports success.
            if (AppManager.ExecuteCommand(UpdateCommandID, context))
            {
                _dict[inst.ItemID] = inst;
            }

        }

        protected override void deleteCashe(T inst)
        {
            GingerContext context = new GingerContext(inst);
            // The cache entry is removed only when the delete command reports success.
            if (AppManager.ExecuteCommand(DeleteCommandID, context))
            {
                if (_dict.ContainsKey(inst.ItemID))
                    _dict.Remove(inst.ItemID);
            }
        }

        protected override void loadCashe()
        {
            _dict.Clear();
            // The select runs only when its command resolves to a data connector; otherwise the
            // cache stays empty after the clear above.
            if (AppManager.GetDataConnectorOfCommand(SelectCommandID) != null)
            {
                // The select gets an empty context; a null reader leaves the cache empty.
                using (IDataReader rdr = AppManager.ExecuteReader(SelectCommandID, new GingerContext()))
                {
                    if (rdr != null)
                    {
                        Dictionary<PropertyInfo, int> mapper = DataUtils.GetPropertyReaderMapper(rdr, typeof(T), false, false, false);
                        while (rdr.Read())
                        {
                            T inst = new T();
                            foreach (PropertyInfo property in mapper.Keys)
                            {
                                property.SetValue(inst, rdr.GetValue(mapper[property]));
                            }
                            // A later row with the same ItemID replaces the earlier one.
                            _dict[inst.ItemID] = inst;
                        }
                    }
                }
            }
        }

        protected override void resetCashe(T inst)
        {
            // The row command gets a context built from the item itself; a null reader leaves the
            // item and cache unchanged.
            using (IDataReader rdr = AppManager.ExecuteReader(SelectRowCommandID, new GingerContext(inst)))
            {
                if (rdr == null)
                {
                    return;
                }
                Dictionary<PropertyInfo, int> mapper = DataUtils.GetPropertyReaderMapper(rdr, typeof(T), false, false, false);
                while (rdr.Read())
                {
                    foreach (PropertyInfo property in mapper.Keys)
                    {
                        property.SetValue(inst, rdr.GetValue(mapper[property]));
                    }
                    _dict[inst.ItemID] = inst;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Выполняет обновление данных в локальной таблице на основе запроса к БД. 
    /// </summary>
    /// <remarks>
    /// Названия полей локальной таблицы и в заппросе к БД должны совпадать. В БД могут быть дополнительные поля, но они будут проигнорированы.
    /// В локальной таблице количество полей так же может быть больше.
    /// Ключ локальной таблицы должен определяться по первому полю из запроса к БД, все остальные параметры считаются значениями.
    /// </remarks>
    [ConfigDescription("Обновление данных в локальной таблице на основе запроса к БД. Названия полей должны совпадать!")]
    public class UpdateTableFromQueryComponent : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// Set by InitInstanceProperties; Execute uses its table without a check, so initialisation
        /// must succeed first.
        /// </summary>
        private IDataTableController _controller = null;
        /// <summary>
        /// Parameters for the values command; callers fill this context before Execute.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Идентификатор необходимого IDataTableController
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int DataTableControllerID { get; set; }

        /// <summary>
        /// Идентификатор доступной запроса для получения значений
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        public int GetValuesCommandID { get; set; }

        /// <summary>
        /// Сообщение при успешном получении данных и заполнении таблицы. Если пустое - сообщение не показывается 
        /// </summary>
        [Configurable()]
        [PropertyDescription("Если не пустое то после выполнения будет показано во всплывающем сообщении.")]
        public string SuccessMessage { get; set; }

        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        /// <summary>
        /// False until an Execute call has read the command and updated every row; reset to false
        /// at the start of each call.
        /// </summary>
        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            ExecuteResult = false;
            IDataReader rdr;
            // When the reader cannot be obtained nothing else happens and ExecuteResult stays
            // false.
            if (AppManager.ExecuteReader(out rdr, GetValuesCommandID, ExecuteContext))
            {
                string msg;
                // Matches reader rows to table rows by the first query field as key and fills
                // same-named fields; msg explains any rows that could not be updated.
                ExecuteResult = DataUtils.UpdateTableRowsFromDataReader(_controller.Table, rdr, out msg);
                rdr.Close();
                rdr.Dispose();
                // Changes are accepted even after a partial update, so the rows written so far
                // count as unchanged in the table.
                _controller.Table.AcceptChanges();
                if (!ExecuteResult)
                {
                    // предупреждение что получены не все данные
                    AppManager.SendPopupMessage(msg, GetDisplayName(), MessageLevel.warning);
                    return;
                }
                // The success popup is shown only when SuccessMessage has visible text.
                if (!string.IsNullOrWhiteSpace(SuccessMessage))
                {
                    AppManager.SendPopupMessage(SuccessMessage, GetDisplayName(), MessageLevel.info);
                }
            }
        }

        protected override bool InitInstanceProperties()
        {
            // A controller of any other type makes setup fail, as does a values command ID missing
            // from the configured commands.
            _controller = AppManager.GetDataController(DataTableControllerID) as IDataTableController;
            if (_controller == null)
            {
                return false;
            }
            if (!AppManager.ConfigManager.Commands.Exists(GetValuesCommandID))
            {
                return false;
            }
            return true;
        }
    }
}
