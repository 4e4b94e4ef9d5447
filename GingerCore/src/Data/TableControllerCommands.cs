/*
 * Drives a DataTable through configured commands. The schema comes from an empty run of the select
 * command, rows load through the base loader or the application's ReadDataTable and
 * RefreshDataTable, and each insert, update and delete runs as a command on the configured data
 * connector. Table is created in SetApplicationManager, which also maps data fields to columns and
 * links in-place editors, so the other operations rely on it having run. After a write, the
 * affected row is fetched again through the select-row command when one exists; otherwise the
 * whole table reloads, and listeners are notified either way. NoPrimaryKey and the read-only flag
 * block every write, optional check commands can stop an operation first, and TestConfig reports
 * mismatches between commands, key and field set.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Runtime;
using System.ComponentModel;


namespace GingerCore.Data
{
    [ConfigHidden(false)]
    [ConfigDisplayName("Таблица БД")]
    [ConfigDescription("Управление DataTable через команды конфигурации")]
    public class TableControllerCommands : TableController, ITestable
    {

        /// <summary>
        /// Makes Add use ExecuteInsertCommandReturnID, whose returned key is put into the context
        /// under the primary key name. It is also what GetPrimaryKeyAuto reports.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDisplayName("ID автоматически")]
        [PropertyDescription("Коннектор команды добавления реализует метод 'InsertDataReturnID' для получения идентификатора новой строки")]
        public bool UseInsertCommandWithReturnID { get; set; }
        /// <summary>
        /// When set, Add, Update, Delete and RefreshRow return false, and all three Allow getters
        /// report false.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(false)]
        [PropertyDisplayName("Без первичного ключа")]
        [PropertyDescription("Нет первичного ключа. Все изменения и обновление отдельных строк будут недоступны")]
        public bool NoPrimaryKey { get; set; }

        /// <summary>
        /// Resolved by the config manager's GetItems and run through ExecutingCommandCheck with the
        /// add context before the insert; a failed check makes Add return false. The update and
        /// delete lists work the same way for their operations.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Проверочные команды для добавления")]
        [PropertyDescription("Скалярные команды которые должны вернуть 0 перед выполнением операции добавления.")]
        public string CheckCommandsForInsert { get; set; }
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Проверочные команды для изменения")]
        [PropertyDescription("Скалярные команды которые должны вернуть 0 перед выполнением операции изменения.")]
        public string CheckCommandsForUpdate { get; set; }
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Проверочные команды для удаления")]
        [PropertyDescription("Скалярные команды которые должны вернуть 0 перед выполнением операции удаления.")]
        public string CheckCommandsForDelete { get; set; }

        /// <summary>
        /// Read by LoadData for both the first load and reloads; when the application read fails,
        /// loading falls back to base.LoadData.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Использовать Reader")]
        [PropertyDescription("Для перезагрузки данных использовать метод ReadDataTable приложения (немного быстрее и меньшее потребление памяти, но данные не контролируются")]
        public bool UseAppReadTableForReload { get; set; }

        /// <summary>
        /// Takes effect only on a reload with UseAppReadTableForReload also set; if the refresh
        /// fails, the clear-and-read path follows.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Использовать Refresh")]
        [PropertyDescription("Для перезагрузки данных использовать метод RefreshDataRow приложения (медленне но строки не удаляются, только добавляются). Для небольших объемов.")]
        public bool UseRefreshInsteadReload { get; set; }

        /// <summary>
        /// Used only on the UseAppReadTableForReload reload path, between clearing the rows and
        /// reading them again.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Использовать GC")]
        [PropertyDescription("После очистки и перед перезагрузкой новых данных вызывать сборщик мусора")]
        public bool UseGarbageCollectorFoReload { get; set; }

        [Configurable]
        [PropertyDisplayName("Использовать ожидание")]
        [PropertyDescription("При загрузке или презагрузке данных выводить сообщение о ожидании получения данных")]
        public bool UseWaitApplication { get; set; }
        [Configurable]
        [PropertyDisplayName("Разрешить подстановку")]
        [PropertyDescription("Разрешить выбор значений из справочника для запуска диалога добавления. (Только в представлении IGingerDataObjectList).")]
        public bool AllowSuggestNewRow { get; set; }

        /// <summary>
        /// True when every non-output parameter names a source column present in Table; an empty
        /// parameter list gives true.
        /// </summary>
        bool AllParametersHaveSource(ConfigCommand cmd)
        {
            var parameters = cmd.GetConfigParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].Direction != ParameterDirectionConfig.output)
                {
                    if (Table.Columns.IndexOf(parameters[i].ColumnSourceName) < 0)
                        return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Every field starts non-editable and is enabled only when an editor can actually work. A
        /// field in the in-edit config set gets an application in-place editor; in read-only mode,
        /// only editors that allow read-only mode are enabled. Other fields depend on their own
        /// in-edit command: an inplaceEdit command needs its key column in Table, an execute
        /// command needs every input parameter sourced from a Table column, and neither is enabled
        /// when read-only.
        /// </summary>
        void LinkInplaceEditors()
        {
            for (int i = 0; i < DataFields.Count; i++)
            {
                DataFields[i].Editable = false;
                DataFields[i].EditableInList = false;
                if (_config.ConfigInEditSet.Contains(DataFields[i].FieldName))
                {
                    var cfg = _config.ConfigInEditSet.GetConfig(DataFields[i].FieldName);
                    DataFields[i].Editor = AppManager.GetInplaceEditor(cfg.ID);
                    if (DataFields[i].Editor != null)
                    {
                        if (IsReadOnly())
                        {
                            if (DataFields[i].Editor.AllowInReadOnlyMode)
                            {
                                DataFields[i].Editable = true;
                                DataFields[i].EditableInList = true;
                            }
                        }
                        else
                        {
                            DataFields[i].Editable = true;
                            DataFields[i].EditableInList = true;
                        }
                    }
                }
                else
                {
                    var cfg = DataFields[i].GetIneditCommandConfig();
                    if (cfg != null)
                    {
                        // Methods other than inplaceEdit pass this test; inplaceEdit passes only
                        // when its key column exists in Table.
                        if (cfg.Method != CommandMethod.inplaceEdit || Table.Columns.IndexOf(DataFields[i].IneditKeyFieldName) >= 0)
                        {
                            if (cfg.Method != CommandMethod.execute || AllParametersHaveSource(cfg))
                            {
                                if (!IsReadOnly())
                                {
                                    DataFields[i].Editable = true;
                                    DataFields[i].EditableInList = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both hooks are empty here. SetDefaultSelectContext is invoked from SetApplicationManager
        /// just before CreateTable.
        /// </summary>
        protected virtual void SetSelectContext() { }
        protected virtual void SetDefaultSelectContext() { }

        /// <summary>
        /// An existing table is emptied, stripped of columns and disposed before a new one is built
        /// from the select command's schema. If the empty select throws, the error is reported and
        /// Table stays null, which makes SetApplicationManager fail.
        /// </summary>
        protected override void CreateTable()
        {
            if (Table != null)
            {
                DataUtils.EmptyDataTable(Table);
                Table.Columns.Clear();
                Table.Dispose();
                Table = null;
            }
            try
            {
                Table = _appManager.ExecuteSelectCommandEmpty(SelectCommandConfig); 
            }
            catch (Exception exception)
            {
                AppManager.SendMessage(exception, GetDisplayName(), MessageLevel.critical);
                return;
            }
            if (Table == null)
                return;
            // Without a configured name, the table is named from the config ID; for example, ID 42
            // gives "Table_42".
            if (string.IsNullOrWhiteSpace(_config.TableName))
                Table.TableName = "Table_" + _config.ID.ToString();
            else
                Table.TableName = _config.TableName;
            // The configured key column wins when the select returned it. Otherwise a key already
            // present in the returned schema is written back into the config, so later lookups use
            // it. Only one key column is ever used.
            if (Table.Columns.IndexOf(_config.PrimaryKey) >= 0)
                Table.PrimaryKey = new DataColumn[] { Table.Columns[_config.PrimaryKey] };
            else if (Table.PrimaryKey.Length != 0)
                _config.PrimaryKey= Table.PrimaryKey[0].ColumnName;
            DataUtils.UpdateTableColumns(Table, _config.ConfigFieldSet);
            DataUtils.SetTableController(Table, this);
        }

        protected override DataExchangeMode GetDataExchangeMode()
        {
            return DataExchangeMode.commandsDataFirst;
        }

        /// <summary>
        /// All three Allow getters check in the same order: NoPrimaryKey, then read-only, then the
        /// configured state and the config's own permission.
        /// </summary>
        protected override bool GetAllowAdd()
        {
            if (NoPrimaryKey)
                return false;
            if (_readOnly)
                return false;
            return Configurated && _config.AllowAdd();
        }
        protected override bool GetAllowUpdate()
        {
            if (NoPrimaryKey)
                return false;
            if (_readOnly)
                return false;
            return Configurated && _config.AllowUpdate();
        }


        protected override bool GetAllowDelete()
        {
            if (NoPrimaryKey)
                return false;
            if (_readOnly)
                return false;
            return Configurated && _config.AllowDelete();
        }

        /// <summary>
        /// Auto-save is reported as on; writes here are executed immediately as connector commands.
        /// </summary>
        protected override bool GetAutoSave()
        {
            return true;
        }

        /// <summary>
        /// Built once from the insert command's parameters and then cached. Each call resets it to
        /// default values, so callers get a fresh form on a reused object.
        /// </summary>
        protected override ValueControllerSet GetValueControllersForAdd()
        {
            if (_valuesControllerForAdd == null)
            {
                _valuesControllerForAdd = new ValueControllerSet(_appManager);
                var c = CommandsSet.InsertCommand.GetConfigParametersList();
                var nativeParameters = AppManager.GetNativeInfoParameters(CommandsSet.InsertCommand);
                DataUtils.RetriveValuesController(_valuesControllerForAdd, nativeParameters, c, DataFields);
            }
            _valuesControllerForAdd.ResetToDefaultValues();
            return _valuesControllerForAdd;
        }

        /// <summary>
        /// Built once from the update command's parameters; each call loads the given row's values
        /// into it.
        /// </summary>
        protected override ValueControllerSet GetValueControllersForEdit(DataRow row)
        {
            if (_valuesControllerForEdit == null)
            {
                _valuesControllerForEdit = new ValueControllerSet(AppManager);
                var c = CommandsSet.UpdateCommand.GetConfigParametersList();
                var nativeParameters = AppManager.GetNativeInfoParameters(CommandsSet.UpdateCommand);
                DataUtils.RetriveValuesController(_valuesControllerForEdit, nativeParameters, c, DataFields);
            }
            _valuesControllerForEdit.SetRowValues(row);
            return _valuesControllerForEdit;
        }
            
        protected override bool GetPrimaryKeyAuto()
        {
            return UseInsertCommandWithReturnID;
        }

        /// <summary>
        /// Runs the guards, then the optional check commands, the insert, and finally row
        /// retrieval. With return ID, the new key is put into the context so the select-row command
        /// and FindRow can use it. When the select-row command yields a table, its rows are merged
        /// into Table, and listeners get a row-add or, if the key is not found, a full reset.
        /// Without a select-row result, the whole table reloads.
        /// </summary>
        public override bool Add(GingerContext context, out DataRow newRow)
        {
            newRow = null;
            if (NoPrimaryKey)
                return false;
            if (_readOnly)
                return false;
            if (!Configurated)
                return false;
            if (!string.IsNullOrWhiteSpace(CheckCommandsForInsert))
            {
                var checkCommands = _appManager.ConfigManager.Commands.GetItems(CheckCommandsForInsert);
                if (!_appManager.ExecutingCommandCheck(checkCommands, CommandsSet.InsertCommand.DisplayName, context))
                    return false;
            }
            // One connector serves both the plain insert and the select-row fetch.
            var connector = _appManager.GetDataConnector(_config.DataConnectorID);
            if (UseInsertCommandWithReturnID)
            {
                object primaryKeyValue;
                if (_appManager.ExecuteInsertCommandReturnID(CommandsSet.InsertCommand, context, out primaryKeyValue))
                {
                    context.Add(_config.PrimaryKey, primaryKeyValue);
                }
                else
                    return false;
            }
            else if (!connector.ExecuteCommand(CommandsSet.InsertCommand, context, false))
                return false;
            if (CommandsSet.SelectRowCommand != null)
            {
                DataTable addedTable = connector.SelectTable(CommandsSet.SelectRowCommand, context);
                if (addedTable != null)
                {
                    try
                    {
                        DataUtils.AddTableFromOther(Table, addedTable, true);
                    }
                    catch (Exception exception)
                    {
                        AppManager.SendMessage(exception, GetDisplayName(), MessageLevel.critical);
                    }
                    // The fetched table is cleared and disposed after its rows are merged; true is
                    // returned even if the merge threw.
                    addedTable.Clear();
                    addedTable.Dispose();
                    newRow = FindRow(context[_config.PrimaryKey]);
                    if (newRow == null)
                        NotifyListenersResetData();
                    else
                        NotifyListenersRowAdd(newRow);
                    return true;
                }
            }
            if (LoadData())
            {
                newRow = FindRow(context[_config.PrimaryKey]);
                if (newRow == null)
                    NotifyListenersResetData();
                else
                    NotifyListenersRowAdd(newRow);
            }
            // Returns true once the insert succeeded, even when the reload fails.
            return true;
        }
        /// <summary>
        /// Requires exactly one primary key column. After the update command, the row is re-read
        /// with a context built from the local row, and exactly one result overwrites the row's
        /// values in place. Any other outcome saves the old key, reloads the whole table and
        /// notifies with the row found under that key, which can be null.
        /// </summary>
        public override bool Update(DataRow row, GingerContext context)
        {
            if (NoPrimaryKey)
                return false;
            if (_readOnly)
                return false;
            if (Table.PrimaryKey.Length != 1)
            {
                AppManager.SendMessage("Primary key for this table not defined!", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }
            if (!string.IsNullOrWhiteSpace(CheckCommandsForUpdate))
            {
                var checkCommands = _appManager.ConfigManager.Commands.GetItems(CheckCommandsForUpdate);
                if (!_appManager.ExecutingCommandCheck(checkCommands, CommandsSet.UpdateCommand.DisplayName, context))
                    return false;
            }
            IDataConnector connector = _appManager.GetDataConnector(_config.DataConnectorID);
            if (!connector.ExecuteCommand(CommandsSet.UpdateCommand, context, false))
                return false;
            if (CommandsSet.SelectRowCommand != null)
            {
                GingerContext gingerContext = new GingerContext(row);
                DataTable updated = connector.SelectTable(CommandsSet.SelectRowCommand, gingerContext);
                if (updated != null && updated.Rows.Count == 1)
                {
                    DataUtils.UpdateRowValues(row, new GingerContext(updated.Rows[0]), true);
                    NotifyListenersRowUpdated(row);
                    return true;
                }
            }
            object oldPrimaryKeyValue = DataUtils.PrimaryKeyValue(row);
            if (LoadData())
            {
                DataRow newRow = FindRow(oldPrimaryKeyValue);
                NotifyListenersRowUpdated(newRow);
            }
            return true;
        }

        /// <summary>
        /// The check and delete commands get a context built from the row. After the delete command
        /// succeeds, base.Delete removes the local row, and AcceptChanges commits the removal so it
        /// is not left as a pending change in Table.
        /// </summary>
        public override bool Delete(DataRow row)
        {
            if (NoPrimaryKey)
                return false;
            if (_readOnly)
                return false;
            if (Table.PrimaryKey.Length != 1)
            {
                AppManager.SendMessage("Primary key for this table not defined!", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }
            if (!string.IsNullOrWhiteSpace(CheckCommandsForDelete))
            {
                var checkCommands = _appManager.ConfigManager.Commands.GetItems(CheckCommandsForDelete);
                if (!_appManager.ExecutingCommandCheck(checkCommands, CommandsSet.DeleteCommand.DisplayName, new GingerContext(row)))
                    return false;
            }
            IDataConnector connector = _appManager.GetDataConnector(_config.DataConnectorID);
            GingerContext context = new GingerContext(row);
            if (!connector.ExecuteCommand(CommandsSet.DeleteCommand, context, false))
                return false;
            bool result = base.Delete(row);
            if (result)
            {
                Table.AcceptChanges();
            }
            return result;
        }

        public override bool RefreshRow(DataRow row)
        {
            if (NoPrimaryKey)
                return false;
            // A select-row command ID of zero means none is configured, so the row cannot be
            // refreshed.
            if (_config.CommandSelectRowID == 0)
                return false;
            return GetDataConnector().RefreshRow(row, _config.GetSelectRowCommand());
        }

        /// <summary>
        /// Only in-edit fields are accepted; other fields get a critical message and false. After
        /// the in-edit command succeeds with no select-row command, the value is written locally:
        /// read-only columns are unlocked, a CompaundItem puts its Key into the field and its
        /// Display into the display column if that exists, and AcceptChanges clears the modified
        /// state. With a select-row command the row is refreshed instead; a failed refresh only
        /// warns and still returns true.
        /// </summary>
        public override bool SetValue(DataRow row, DataField df, object val)
        {
            if (df.IsInEdit)
            {
                if (df.ExecuteInEdit(val, new GingerContext(row)))
                {
                    var refreshCommandConfig = _config.GetSelectRowCommand();
                    if (refreshCommandConfig == null)
                    {
                        if (Table.Columns[df.FieldName].ReadOnly)
                            Table.Columns[df.FieldName].ReadOnly = false;
                        if (val is CompaundItem)
                        {
                            row[df.FieldName] = ((CompaundItem)val).Key;
                            if (df.IsCompaund)
                            {
                                string caption = ((DataFieldCompaund)df).DisplayFieldName;
                                int ind = Table.Columns.IndexOf(((DataFieldCompaund)df).DisplayFieldName);
                                if (ind >= 0)
                                {
                                    if (Table.Columns[ind].ReadOnly)
                                        Table.Columns[ind].ReadOnly = false;
                                    row[ind] = ((CompaundItem)val).Display;
                                }
                            }
                        }
                        else
                            row[df.FieldName] = val;
                        row.AcceptChanges();
                    }
                    else if (!AppManager.ExecuteRefresh(refreshCommandConfig, row))
                    {
                        AppManager.SendMessage("Unable to refresh data in row", GetDisplayName(), MessageLevel.warning, false, false);
                    }
                    NotifyListenersRowUpdated(row);
                    return true;
                }
                return false;
            }
            AppManager.SendMessage("TableControllerCommands support only inplace edit in method SetValue", GetDisplayName(), MessageLevel.critical, false, false);
            return false;
        }

        /// <summary>
        /// Once the base accepts the manager, the steps run in order: default select context, table
        /// creation, data-field retrieval and mapping to columns, then editor linking, which needs
        /// both. A missing table fails the call; a missing primary key only warns, and not at all
        /// when NoPrimaryKey is set.
        /// </summary>
        protected override bool SetApplicationManager(GingerAppManager value)
        {
            bool result = base.SetApplicationManager(value);
            if (!result)
                return false;
            SetDefaultSelectContext();
            CreateTable();
            if (Table == null)
                return false;
            DataUtils.RetrieveDataFieldSet(DataFields, Table, _config.ConfigFieldSet, true);
            DataUtils.MapDataFieldSetToTable(Table, DataFields);
            LinkInplaceEditors();
            if (Table.PrimaryKey.Length == 0 && !NoPrimaryKey)
                AppManager.SendMessage("No primary key set", _config.DisplayName, MessageLevel.warning, false, false);
            return result;
        }

        /// <summary>
        /// Returns null when read-only. Fields come from the insert command's parameters, and only
        /// the first externalAutoincreament field is removed, since the loop stops after one
        /// removal.
        /// </summary>
        public override DataFieldSet GetDataFieldsForAdd()
        {
            if (_readOnly)
                return null;
            DataFieldSet dfs = new DataFieldSet(AppManager);
            var c = CommandsSet.InsertCommand.GetConfigParametersList();
            var nativeParameters = AppManager.GetNativeInfoParameters(CommandsSet.InsertCommand);
            DataUtils.RetrieveDataFieldSet(dfs, nativeParameters, c);
            for (int i = 0; i < dfs.Count; i++)
            {
                if (dfs[i].IdentificatorType == IdentificatorType.externalAutoincreament)
                {
                    dfs.RemoveAt(i);
                    break;
                }
            }
            return dfs;
        }

        /// <summary>
        /// Fields come from the update command's parameters; any field matching the table's primary
        /// key is made non-editable.
        /// </summary>
        public override DataFieldSet GetDataFieldsForEdit()
        {
            DataFieldSet dfs = new DataFieldSet(AppManager);
            var c = CommandsSet.UpdateCommand.GetConfigParametersList();
            var nativeParameters = AppManager.GetNativeInfoParameters(CommandsSet.UpdateCommand);
            DataUtils.RetrieveDataFieldSet(dfs, nativeParameters, c);
            for (int i = 0; i < dfs.Count; i++)
            {
                if (DataUtils.IsDataFieldPrimaryKey(dfs[i], Table))
                    dfs[i].Editable = false;
            }
            return dfs;
        }

        /// <summary>
        /// Passes the whole source table to the insert command through the application, then
        /// reloads; the reload result is not checked.
        /// </summary>
        public override void Import(DataTable sourceTable)
        {
            AppManager.ExecuteCommand(_config.CommandInsertID, sourceTable);
            LoadData();

        }

        /// <summary>
        /// Makes sure a row with keyValue is present. It first fetches that single row through the
        /// select-row command, with KeyFieldName bound to the value, and merges it; if the row is
        /// found, listeners get a row-add and the listen collections are reset. Otherwise the table
        /// reloads fully, and true is returned when the reload succeeds even if the row is still
        /// missing.
        /// </summary>
        public override bool InsureKey(object keyValue)
        {
            if (CommandsSet.SelectRowCommand != null)
            {
                DataTable dt = AppManager.ExecuteSelectCommand(CommandsSet.SelectRowCommand, new GingerContext(KeyFieldName, keyValue));
                if (dt != null)
                {
                    DataUtils.AddTableFromOther(Table, dt, false);
                    DataUtils.EmptyDataTable(dt);
                    dt.Dispose();
                    DataRow row = FindRow(keyValue);
                    if (row != null)
                    {
                        NotifyListenersRowAdd(row);
                        ResetListenCollections();
                        return true;
                    }
                }
            }
            if (LoadData())
            {

                DataRow row = FindRow(keyValue);
                if (row == null)
                    NotifyListenersResetData();
                else
                    NotifyListenersRowAdd(row);
                return true;
            }
            return false;
        }

        /// <summary>
        /// On a first load with UseAppReadTableForReload set, rows are read through ReadDataTable.
        /// A reload with that flag first tries RefreshDataTable if enabled; failing that, it clears
        /// all rows, commits, informs listeners so they drop the old rows, optionally forces a
        /// compacting collection, then reads. Any failed application read falls through to
        /// base.LoadData, which also handles every load when the flag is off.
        /// </summary>
        public override bool LoadData()
        {
            if (DataLoaded)
            {
                if (UseAppReadTableForReload)
                {
                    if (UseRefreshInsteadReload)
                    {
                        if (AppManager.RefreshDataTable(SelectCommandConfig, Table, SelectContext))
                        {
                            InformListeners();
                            return true;                            
                        }
                    }
                    Table.Rows.Clear();
                    Table.AcceptChanges();
                    InformListeners();
                    if (UseGarbageCollectorFoReload)
                    {
                        // CompactOnce makes the next blocking full collection compact the large
                        // object heap, after which the setting returns to default; GC.Collect
                        // triggers that collection.
                        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                        GC.Collect();
                    }
                    if (AppManager.ReadDataTable(SelectCommandConfig, Table, SelectContext, UseWaitApplication))
                    {
                        InformListeners();
                        return true;
                    }
                }
            }
            else if (UseAppReadTableForReload)
            {
                if (AppManager.ReadDataTable(SelectCommandConfig, Table, SelectContext, UseWaitApplication))
                {
                    InformListeners();
                    return true;
                }
            }
            return base.LoadData();
        }

        /// <summary>
        /// Unlike LoadData, this has no fallback: it returns false when RefreshDataTable fails.
        /// </summary>
        public override bool RefreshData()
        {
            if (AppManager.RefreshDataTable(SelectCommandConfig, Table, SelectContext))
            {
                InformListeners();
                return true;
            }
            return false;
        }



        /// <summary>
        /// Returns an empty array when suggestion is disabled or adding is not allowed. Otherwise
        /// it returns the IDs of the reference books the config manager detects in the insert
        /// command, in the order returned.
        /// </summary>
        public int[] GetSuugestReferenceID()
        {
            if (!AllowSuggestNewRow) return new int[0];
            if (!AllowAdd) return new int[0];
            var books = AppManager.ConfigManager.DetectSelectableReferenceBooks(CommandsSet.InsertCommand);
            int[] result = new int[books.Length];
            for (int j = 0; j < books.Length; j++)
            {
                result[j] = books[j].ID;
            }
            return result;
        }

        /// <summary>
        /// Applies the configuration first and returns a single critical result if that fails. Each
        /// failed check then adds a critical result: the insert parameters must include the
        /// select-row parameters unless return ID is on; the delete command must have exactly one
        /// parameter whose source column equals the key, ignoring case; and every update
        /// parameter's source column must be in the field set. An empty array means nothing was
        /// found.
        /// </summary>
        public virtual ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            if(!SetAppManager(appManager, config))
            {
                return new ConfigTestingResult[]
                {
                    new ConfigTestingResult(MessageLevel.critical, config, "Не удалось применить конфигурацию")
                };
            }
            List<ConfigTestingResult> results = new List<ConfigTestingResult>();
            // Each lookup can yield null, and every check below runs only for the commands that
            // were found.
            ConfigCommand cmdInsert = config.ConfigManager.Commands.Find(((ConfigDataTableController)config).CommandInsertID);
            ConfigCommand cmdUpdate = config.ConfigManager.Commands.Find(((ConfigDataTableController)config).CommandUpdateID);
            ConfigCommand cmdDelete = config.ConfigManager.Commands.Find(((ConfigDataTableController)config).CommandDeleteID);
            ConfigCommand cmdSelectRow = config.ConfigManager.Commands.Find(((ConfigDataTableController)config).CommandSelectRowID);
            if (cmdInsert != null && cmdSelectRow != null)
            {
                if (!(cmdInsert.GetConfigParametersList().ContainsParameters(cmdSelectRow.GetConfigParameters()) || UseInsertCommandWithReturnID))
                {
                    results.Add(new ConfigTestingResult(MessageLevel.critical, config, "В команде добавления нет выходного параметра и не включен флаг автоматического получения идентификатора строки. Это значение необходимо для получения одиночной записи добавленной строки."));
                }
            }
            if (cmdDelete != null)
            {
                ConfigParametersList parameters = cmdDelete.GetConfigParametersList();
                if (parameters.Count != 1)
                {
                    results.Add(new ConfigTestingResult(MessageLevel.critical, config, "В команде удаления должен быть только один параметр"));
                }
                else
                {
                    if (!parameters[0].ColumnSourceName.Equals(((ConfigDataTableController)config).PrimaryKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        results.Add(new ConfigTestingResult(MessageLevel.critical, config, "В команде удаления в параметре столбец данных не совпадает с ключом таблицы."));
                    }
                }
            }
            if (cmdUpdate != null)
            {
                ConfigParametersList parameters = cmdUpdate.GetConfigParametersList();
                ConfigDataFieldSet fieldSet = ((ConfigDataTableController)config).ConfigFieldSet;
                foreach (var p in parameters)
                {
                    if (!fieldSet.Contains(p.ColumnSourceName))
                    {
                        results.Add(new ConfigTestingResult(MessageLevel.critical, config, "В команде обновления в параметре " + p.DisplayName + " столбец данных отсутствует в таблице."));
                    }
                }
            }
            return results.ToArray();
        }
    }
}
