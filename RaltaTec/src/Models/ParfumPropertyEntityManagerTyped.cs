/*
 * Attaches an entity manager to an optional database table that can hold, for each service item, a
 * local key, a local name and newline-separated synonyms. CheckLocalData must run first. It sets
 * the Use flags to true and then narrows them through configuration checks, controller creation
 * and column checks. Subclasses may make it append rows that are missing for service items.
 * ResetData, a listener callback of the controller created with this instance, rebuilds the key,
 * name and synonym caches from the table rows. The lookup methods read these caches or the table
 * and fall back to service values. Synonym edits update the cache and write the whole set back
 * through the edit command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;


namespace RaltaTec.Models
{
    public class ParfumPropertyEntityManagerTyped<T> : EntityManagerTyped<T>, IParfumServiceEntity, IDataControllerListener where T : IGingerItem
    {
        #region database option

        /// <summary>
        /// Zero disables the table: checkDataConfig turns UseDBController off.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Контроллер таблицы БД")]
        [PropertyDescription("Контроллер таблицы для хранения своих названий и синонимов")]
        public int LocalTableControllerID { get; set; }

        /// <summary>
        /// When this is blank, rows are found through the table's primary key using the service
        /// key, and no id column is checked.
        /// </summary>
        [Configurable]
        [ConfigDisposable("")]
        [PropertyDisplayName("Поле идентификатора сущности в контроллере")]
        [PropertyDescription("Поле в котром хранится ссылка на значение данной сущности (id). Если пустое - то совпадает с полем ключа и команда добавления не проверяется.")]
        public string DataBaseFieldName { get; set; }

        [Configurable]
        [ConfigDisposable("")]
        [PropertyDisplayName("Поле названия в контроллере")]
        [PropertyDescription("Поле в котром хранится локальное название данной сущности (name). Если пустое - то будет использоваться название из списка сервиса.")]
        public string DataBaseLocalNameFieldName { get; set; }


        [Configurable]
        [ConfigDisposable("")]
        [PropertyDisplayName("Поле пола в контроллере")]
        [PropertyDescription("Поле в котром хранится локальное значение пола данной сущности (SexID). Если пустое - то будет использоваться название из списка сервиса.")]
        public string DataBaseSexIDFieldName { get; set; }

        [Configurable]
        [ConfigDisposable("")]
        [PropertyDisplayName("Поле синонимов в контроллере")]

        [PropertyDescription("Поле в котром хранятся синонимы названия данной сущности. Если пустое то редактирование синонимов недоступно и не проверяется.")]
        public string DataBaseSynonimsFieldName { get; set; }

        /// <summary>
        /// Runs once, with a GingerContext built from the item, for each service item that has no
        /// row during the startup append.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Insert)]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда добавления")]
        [PropertyDescription("Команда для добавления отсутстсвующей записи в таблицу контроллера. Параметры - должны совпадать со значениями полей сущности. Возвращает локальный код бренда")]
        public int AppendMissingCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Insert)]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда проверки")]
        [PropertyDescription("Команда проверки существования записи в таблице контроллера. Параметры - доллжны совпадать со значениями полей сущности.")]
        public int CheckExistsCommandID { get; set; }

        /// <summary>
        /// Zero, or an id missing from the configuration, turns local synonyms off.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Edit)]
        [PropertyDisplayName("Команда редактирования синонимов")]
        [PropertyDescription("Команда редактирования локальных синоимов сущности. Если нет - создание синонимов будет недоступно.")]
        public int LocalSynonimsEditCommandID { get; set; }


        #endregion

        #region database fields

        /// <summary>
        /// CheckLocalData sets all four flags to true, and each failed check switches one off. Once
        /// UseDBController is false, every local lookup falls back to service values.
        /// </summary>
        public bool UseDBController { get; protected set; }

        public bool UseLocalID { get; private set; }

        public bool UseLocalName { get; private set; }

        public bool UseLocalSynonims { get; private set; }

        #endregion


        /// <summary>
        /// Creates the controller once and passes this instance as its listener. If creation fails,
        /// a message is sent and UseDBController is cleared, so later calls return null without
        /// retrying.
        /// </summary>
        protected virtual IDataTableController getTableController()
        {
            if (!UseDBController)
            {
                return null;
            }

            if (_dataController == null)
            {
                _dataController = AppManager.GetDataController(LocalTableControllerID, this) as IDataTableController;
                if (_dataController == null)
                {
                    AppManager?.SendMessage("Не удалось создать контроллер " + Config.ConfigManager.DataTableControllers.Find(LocalTableControllerID)?.DisplayName, GetDisplayName());
                    UseDBController = false;
                }
            }

            return _dataController;
        }
        /// <summary>
        /// Takes a snapshot of the service items. Any item that is not an IGingerItem becomes a
        /// null entry.
        /// </summary>
        protected virtual IEnumerable<IGingerItem> getCollection()
        {
            IGingerItem[] arr = new IGingerItem[Controller.Count];
            for (int j = 0; j < Controller.Count; j++)
            {
                arr[j] = Controller.GetItem(j) as IGingerItem;
            }
            return arr;
        }

        /// <summary>
        /// Only switches flags off. The table is kept only when its id is non-zero and exists in
        /// the configuration. Synonyms also need a non-zero edit command id that exists in the
        /// configuration.
        /// </summary>
        protected virtual void checkDataConfig()
        {
            if (UseDBController && LocalTableControllerID != 0)
            {

                if (!Config.ConfigManager.DataTableControllers.Exists(LocalTableControllerID))
                {
                    AppManager?.SendMessage($"Контроллер {LocalTableControllerID} не найден в конфигурации", GetDisplayName());
                    UseDBController = false;
                }


                if (UseDBController && LocalSynonimsEditCommandID != 0)
                {
                    if (!Config.ConfigManager.Commands.Exists(LocalSynonimsEditCommandID))
                    {
                        AppManager?.SendMessage($"Команда редактирования синонимов не найдена в конфигурации", GetDisplayName());
                        UseLocalSynonims = false;
                    }

                }
                else
                {
                    UseLocalSynonims = false;
                }
            }
            else
            {
                if (UseDBController && LocalTableControllerID == 0)
                {
                    UseDBController = false;
                }
            }
        }
        /// <summary>
        /// Each local field is enabled only when its column name is set and the column exists in
        /// the table. Synonyms also need the flag to have survived checkDataConfig.
        /// </summary>
        protected virtual void checkDataController(IDataTableController checkController)
        {
            if (checkController == null)
            {
                UseDBController = false;
                return;
            }

            if (!String.IsNullOrWhiteSpace(DataBaseFieldName))
            {
                UseLocalID = AppManager.CheckColumnExistance(checkController, DataBaseFieldName);
            }
            else
            {
                UseLocalID = false;
            }

            if (!String.IsNullOrWhiteSpace(DataBaseLocalNameFieldName))
            {
                UseLocalName = AppManager.CheckColumnExistance(checkController, DataBaseLocalNameFieldName);
            }
            else
            {
                UseLocalName = false;
            }
            if (!String.IsNullOrWhiteSpace(DataBaseSynonimsFieldName))
            {
                UseLocalSynonims = UseLocalSynonims && AppManager.CheckColumnExistance(checkController, DataBaseSynonimsFieldName);
            }
            else
            {
                UseLocalSynonims = false;
            }
        }

        /// <summary>
        /// Subclasses return true to request the startup append of missing rows.
        /// </summary>
        protected virtual bool checkExistanceDataOnStart()
        {
            return false;
        }

        /// <summary>
        /// Looks up a row for each service item, by primary key or by a filter on the id column,
        /// and runs the append command when no row exists. A failure sends a message but does not
        /// stop the loop. The result is false if any append failed.
        /// </summary>
        protected virtual bool appendRequiedData()
        {
            var arr = getCollection();
            bool wasAppended = false;
            bool hasError = false;
            foreach (var i in getCollection())
            {
                if (String.IsNullOrWhiteSpace(DataBaseFieldName))
                {
                    // Rows.Find needs a primary key on the table. GetLocalID returns the cached
                    // raw key, or the service key when no cached key exists.
                    var row = DataBaseController.Table.Rows.Find(GetLocalID(i.ItemID));
                    if (row == null)
                    {
                        if (AppManager.ExecuteCommand(AppendMissingCommandID, new GingerContext(i)))
                        {
                            wasAppended = true;
                        }
                        else
                        {
                            AppManager?.SendMessage($"Не удалось добавить отсутствующий элемент {i.ItemID} в {DataBaseController.GetDisplayName()}", GetDisplayName());
                            hasError = true;
                        }
                    }
                }
                else
                {
                    // Builds a filter such as "brand_id = 42" from the column name and the numeric
                    // item id.
                    var rows = DataBaseController.Table.Select($"{DataBaseFieldName} = {i.ItemID.ToString()}");

                    if (rows.Length == 0)
                    {
                        if (AppManager.ExecuteCommand(AppendMissingCommandID, new GingerContext(i)))
                        {
                            wasAppended = true;
                        }
                        else
                        {
                            AppManager?.SendMessage($"Не удалось добавить отсутствующий элемент {i.ItemID} в {DataBaseController.GetDisplayName()}", GetDisplayName());
                            hasError = true;
                        }
                    }
                }

            }

            if (wasAppended)
            {
                // The table is reloaded once after all appends, not once per row.
                DataBaseController.LoadData();
            }

            return !hasError;
        }

        protected virtual bool allowRuntimeAppend()
        {
            return false;
        }

        /// <summary>
        /// Uses the service controller's name when it provides one, and otherwise the key's digits,
        /// so 42 becomes "42".
        /// </summary>
        protected virtual string getDefaultName(long serviceKey)
        {
            return (Controller as INameService)?.GetName(serviceKey) ?? serviceKey.ToString();
        }

        /// <summary>
        /// Maps each service key to the raw key value stored in the table, so lookups can use the
        /// table's own type.
        /// </summary>
        private Dictionary<long, object> _dataKeyDict = new Dictionary<long, object>();
        private Dictionary<long, string> _dataNameDict = new Dictionary<long, string>();
        /// <summary>
        /// Only rows with non-blank synonym text get an entry.
        /// </summary>
        private Dictionary<long, SynonimSet> _dataSynonimsDict = new Dictionary<long, SynonimSet>();


        #region IDataController

        /// <summary>
        /// Reads the cached _dataController, not the controller argument.
        /// </summary>
        public void ResetData(IDataController controller)
        {
            _dataKeyDict.Clear();
            _dataNameDict.Clear();
            _dataSynonimsDict.Clear();

            // With no controller, the caches stay empty and local id and name are turned off.
            if (_dataController == null)
            {
                UseLocalID = false;
                UseLocalName = false;
                return;
            }

            foreach (DataRow row in _dataController.Table.Rows)
            {

                // Uses the id column when one is set, and otherwise the first primary key column.
                var keyValue = String.IsNullOrWhiteSpace(DataBaseFieldName) ? row[_dataController.Table.PrimaryKey[0]] : row[DataBaseFieldName];
                // Rows whose key cannot become a long are skipped.
                if (!ValueUtils.TryObjectToLong(keyValue, out var serviceKey))
                {
                    continue;
                }

                _dataKeyDict[serviceKey] = keyValue;

                // The UseLocalName value checked here is the one from before this pass. It is
                // recomputed only after the loop.
                if (UseLocalName)
                {
                    var localName = ValueUtils.ValueToString(row[DataBaseLocalNameFieldName]);
                    if (!String.IsNullOrWhiteSpace(localName))
                    {
                        _dataNameDict[serviceKey] = localName;
                    }
                }

                if (UseLocalSynonims)
                {
                    var localSynonimsString = ValueUtils.ValueToString(row[DataBaseSynonimsFieldName]);
                    if (!String.IsNullOrWhiteSpace(localSynonimsString))
                    {
                        // Synonyms are split on newlines and trimmed, so "red\r\nblue" gives "red"
                        // and "blue".
                        var arr = localSynonimsString.Split(delimeter, StringSplitOptions.RemoveEmptyEntries);
                        // If a key appears in more than one row, the last row's set replaces the
                        // earlier one.
                        _dataSynonimsDict[serviceKey] = new SynonimSet();
                        foreach (var a in arr)
                        {
                            _dataSynonimsDict[serviceKey].Add(a.Trim());
                        }
                    }
                }
            }


            // The id and name flags are recomputed from the current columns. UseLocalSynonims is
            // left unchanged.
            UseLocalID = !String.IsNullOrWhiteSpace(DataBaseFieldName) && AppManager.CheckColumnExistance(_dataController, DataBaseFieldName);
            UseLocalName = !String.IsNullOrWhiteSpace(DataBaseLocalNameFieldName) && AppManager.CheckColumnExistance(_dataController, DataBaseLocalNameFieldName);
        }

        private static char[] delimeter = new char[] { '\n' };

        /// <summary>
        /// These single-row notifications do nothing. The caches change only through ResetData or
        /// the synonym methods.
        /// </summary>
        public void LocateData(object keyValue, IDataController controller)
        {
        }

        public void RemoveData(object keyValue, IDataController controller)
        {
        }

        public void RefreshData(object keyValue, IDataController controller)
        {
        }

        #endregion


        #region EntityManagerTyped

        public bool HasRequiedItems
        {
            get
            {
                return checkExistanceDataOnStart();
            }
        }

        public bool UseRuntimeAppend
        {
            get
            {
                return allowRuntimeAppend();
            }
        }

        /// <summary>
        /// The order matters: flags are reset, configuration is checked, the controller is created,
        /// and columns are checked. The startup append runs only if the table survived all of
        /// these.
        /// </summary>
        public virtual void CheckLocalData()
        {
            UseDBController = true;
            UseLocalID = true;
            UseLocalName = true;
            UseLocalSynonims = true;
            checkDataConfig();

            if (UseDBController)
            {
                // Reading DataBaseController creates the controller, and creation can itself clear
                // UseDBController.
                if (DataBaseController == null)
                {
                    UseDBController = false;
                }
            }

            if (UseDBController)
            {
                checkDataController(DataBaseController);
            }

            // Clearing every flag makes all lookups fall back to service values.
            if (!UseDBController)
            {
                UseLocalID = false;
                UseLocalName = false;
                UseLocalSynonims = false;
                return;
            }

            if (checkExistanceDataOnStart())
            {
                appendRequiedData();
            }
        }

        public IDataTableController DataBaseController
        {
            get
            {
                return getTableController();
            }
        }

        IDataTableController _dataController;

        #endregion


        #region IParfumServiceEntity

        private ParfumService _parfumService;

        /// <summary>
        /// The service is resolved once by type and cached when it is not null.
        /// </summary>
        protected virtual ParfumService getParfumService()
        {
            if (_parfumService == null)
            {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            }

            return _parfumService;
        }

        public ParfumService ParfumService
        {
            get
            {
                return getParfumService();
            }
        }

        /// <summary>
        /// Returns the cached table key for a service key when local ids are on. Otherwise it
        /// returns the service key itself, boxed as a long.
        /// </summary>
        public object GetLocalID(long serviceKey)
        {
            if (UseLocalID && _dataKeyDict.ContainsKey(serviceKey))
            {
                return _dataKeyDict[serviceKey];
            }

            return serviceKey;
        }

        /// <summary>
        /// Reads the name column of the matching row directly from the table. It falls back to the
        /// default name when the table or name column is off, when no row is found, or when the
        /// cell is null.
        /// </summary>
        public string GetLocalName(long serviceKey)
        {
            if (!UseDBController)
            {
                return getDefaultName(serviceKey);
            }

            if (!UseLocalName)
            {
                return getDefaultName(serviceKey);
            }

            var row = DataBaseController.Table.Rows.Find(GetLocalID(serviceKey));

            if (row == null)
            {
                return getDefaultName(serviceKey);
            }

            return row[DataBaseLocalNameFieldName]?.ToString() ?? getDefaultName(serviceKey);
        }

        /// <summary>
        /// Returns the live cached set, or null when synonyms are off or the key has no entry.
        /// </summary>
        public SynonimSet GetLocalSynonims(long serviceKey)
        {
            if (!UseLocalSynonims)
            {
                return null;
            }

            if (_dataSynonimsDict.ContainsKey(serviceKey))
            {
                return _dataSynonimsDict[serviceKey];
            }

            return null;
        }

        /// <summary>
        /// Creates the set or adds to it, then writes the whole set's CommaString through the edit
        /// command for this key.
        /// </summary>
        public void AddSynonim(long serviceKey, string lexem)
        {
            if (!UseLocalSynonims)
            {
                return;
            }
            if (!_dataSynonimsDict.ContainsKey(serviceKey))
            {
                _dataSynonimsDict.Add(serviceKey, new SynonimSet(lexem));
            }
            else
            {
                _dataSynonimsDict[serviceKey].Add(lexem);
            }
            AppManager.ExecuteInplaceEdit(LocalSynonimsEditCommandID, serviceKey, _dataSynonimsDict[serviceKey].CommaString);
        }

        /// <summary>
        /// Does nothing when the key has no set. Otherwise it removes the lexem and writes the
        /// remaining set back.
        /// </summary>
        public void RemoveSynonim(long serviceKey, string lexem)
        {
            if (!UseLocalSynonims)
            {
                return;
            }
            if (!_dataSynonimsDict.ContainsKey(serviceKey))
            {
                return;
            }

            _dataSynonimsDict[serviceKey].Remove(lexem);
            AppManager.ExecuteInplaceEdit(LocalSynonimsEditCommandID, serviceKey, _dataSynonimsDict[serviceKey].CommaString);
        }

        #endregion

        /// <summary>
        /// Exposes the live key map, not a copy.
        /// </summary>
        public Dictionary<long, object> ExternalKeys => _dataKeyDict;
    }
}
