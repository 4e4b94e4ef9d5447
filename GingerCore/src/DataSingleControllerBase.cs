/*
 * Base controller for a single data record. It builds fields and value controllers from a
 * ConfigDataSingleController, loads one row by primary key through a data connector, saves changes
 * back and manages child table and list controllers. SetAppManager must run first: it stores the
 * configuration, builds the command set, fields and value controllers, and subscribes to their
 * events. LoadData or LoadData(key) then fills the values. The cached primary key value and the
 * select context are shared state, kept in step by SetPrimaryKeyValue and the PrimaryKeyChanged
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;

namespace GingerCore
{
    public abstract class DataSingleControllerBase: IDataSingleController,IGingerComponent, IDataOwner
    {
        /// <summary>
        /// Holds the key name and value used to select the row. It is exposed as SelectContext and
        /// rebuilt when the key value controller changes.
        /// </summary>
        private GingerContext _selectContext = new GingerContext();
        /// <summary>
        /// Children are created on a first load. Several methods cast entries to
        /// IChildTableController, so each child must implement it too.
        /// </summary>
        protected List<IChildDataController> _childDataControllers = new List<IChildDataController>();
        private object _primaryKeyValue;
        private ConfigDataSingleController _config;

        /// <summary>
        /// Runs for every value change. Before the first load it only sets NotSaved. Once loaded,
        /// the change is committed at once: fields in in-place edit mode go through
        /// ExecuteInplaceEdit, and all others through SaveData. A successful commit reloads the
        /// record and raises DataSourceChanged. A failed in-place edit still reloads from the
        /// source. A failed save reloads nothing and leaves NotSaved true.
        /// </summary>
        private void Values_ControllerValueChanged(object sender, ValueControllerEventArgs e)
        {
            NotSaved = true;
            if (DataLoaded)
            {
                if (e.Controller.Field.IsInEdit == true)
                {
                    if (ExecuteInplaceEdit(e.Controller) == true)
                    {
                        LoadData();
                        if (DataSourceChanged != null)
                            DataSourceChanged(this, new DataControllerEventArgs(this));
                    }
                    else
                        LoadData();
                }
                else
                {
                    if(SaveData() == true)
                    {
                        LoadData();
                        if (DataSourceChanged != null)
                            DataSourceChanged(this, new DataControllerEventArgs(this));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the new key from the value controller named by the configured primary key. It
        /// clears the select context so that it holds only the key, stored under the select key
        /// name.
        /// </summary>
        private void ValuesController_PrimaryKeyChanged(object sender, EventArgs e)
        {
            this._primaryKeyValue = ValuesController[_config.PrimaryKey].Value;
            _selectContext.Clear();
            _selectContext.Add(GetPrimaryKeyNameForSelect(), _primaryKeyValue);
        }

        /// <summary>
        /// Reports an external autoincrement key only when the insert command has an output
        /// parameter whose context name equals the select key name. Every other case, including
        /// missing config, command or parameter, gives none.
        /// </summary>
        private IdentificatorType GetPrimaryKeyInsertParameterIdentType()
        {
            if (_config == null) return IdentificatorType.none;
            ConfigCommand insertCommand = this.CommandsSet.InsertCommand;
            if (insertCommand == null) return IdentificatorType.none;
            ConfigParameter conf = insertCommand.GetConfigParametersList().GetParameterByContextName(GetPrimaryKeyNameForSelect());
            if (conf == null) return IdentificatorType.none;
            if (conf.Direction == ParameterDirectionConfig.output)
                return IdentificatorType.externalAutoincreament;
            return IdentificatorType.none;
        }

        /// <summary>
        /// Takes the identity type from the key field's configuration. It returns none when the
        /// config, the field set or the key field is missing.
        /// </summary>
        private IdentificatorType GetPrimaryKeyFieldIdentType()
        {
            if (_config == null) return IdentificatorType.none;
            ConfigDataFieldSet fieldSet = _config.ConfigFieldSet;
            if (fieldSet == null) return IdentificatorType.none;
            if (fieldSet.Contains(KeyFieldName))
            {
                return fieldSet.GetConfig(KeyFieldName).IdentType;
            }
            return IdentificatorType.none;
        }

        /// <summary>
        /// Sets each field's edit right. Locked and key fields are never editable. Other fields
        /// first get an in-place editor if one is configured for them. They are then editable when
        /// in in-place edit mode, or when the update command has an input parameter whose source
        /// column name matches the field name, ignoring case. Relies on _config and CommandsSet
        /// from SetAppManager.
        /// </summary>
        protected void CheckEditableFields()
        {
            //get update parameters by input parameters names
            Dictionary<string,ConfigParameter> editParams = new Dictionary<string, ConfigParameter>( StringComparer.CurrentCultureIgnoreCase);
            ConfigCommand updateCommand = this.CommandsSet.UpdateCommand;
            if (updateCommand != null)
            {
                ConfigParameter[] parameters = updateCommand.GetConfigParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Only input parameters are recorded, one per column name. A later input
                    // parameter for an already recorded column is skipped.
                    if (editParams.ContainsKey(parameters[i].ColumnSourceName) == false)
                    {
                        if (parameters[i].Direction == ParameterDirectionConfig.input)
                            editParams.Add(parameters[i].ColumnSourceName, parameters[i]);
                    }
                }
            }

            for (int i = 0; i < DataFields.Count; i++)
            {
                if(DataFields[i].Locked == true)
                    DataFields[i].Editable = false;
                else if(DataFields[i].IsKey == true)
                    DataFields[i].Editable = false;
                else
                {
                    //setting inplace editors for select way of field
                    if(_config.ConfigInEditSet.Contains(DataFields[i].FieldName))
                    {
                        ConfigInEditItem editConfig = _config.ConfigInEditSet.GetConfig(DataFields[i].FieldName);
                        DataFields[i].Editor = this.AppManager.GetInplaceEditor(editConfig.ID);
                    }

                    if (DataFields[i].IsInEdit == true)
                        DataFields[i].Editable = true;
                    else
                        DataFields[i].Editable = editParams.ContainsKey(DataFields[i].FieldName);
                }
            }
        }

        protected virtual bool GetAllowAdd()
        {
            // With no command set yet, adding, editing and deleting are all reported as not
            // allowed.
            if (CommandsSet == null) return false;
            return CommandsSet.AllowInsert;
        }

        protected virtual bool GetAllowEdit()
        {
            if (CommandsSet == null) return false;
            return CommandsSet.AllowUpdate;
        }

        protected virtual bool GetAllowDelete()
        {
            if (CommandsSet == null) return false;
            return CommandsSet.AllowDelete;
        }

        protected virtual ConfigDataSingleController GetConfigItem()
        {
            return _config;
        }

        /// <summary>
        /// With exactly one select-row parameter, its context name is used as the key name, so the
        /// key can travel under a name other than the primary key column. For example, a single
        /// parameter with context name DocID makes the select context hold DocID even when
        /// PrimaryKey is ID. Any other parameter count uses the configured primary key name.
        /// </summary>
        protected virtual string GetPrimaryKeyNameForSelect()
        {
            ConfigParameter[] parameters = CommandsSet.SelectRowCommand.GetConfigParameters();
            if (parameters.Length == 1)
                return parameters[0].ContextName;
            return _config.PrimaryKey;
        }

        protected virtual object GetPrimaryKeyValue()
        {
            return _primaryKeyValue;
        }

        /// <summary>
        /// Updates the cached key, pushes it into the key value controller if one exists, and adds
        /// it to the select context. Unlike the PrimaryKeyChanged handler, this does not clear the
        /// context first.
        /// </summary>
        protected virtual void SetPrimaryKeyValue(object value)
        {
            _primaryKeyValue = value;
            if (ValuesController != null)
                if (ValuesController.Contains(_config.PrimaryKey))
                    ValuesController.SetContextValues(new GingerContext(_config.PrimaryKey, value));
            _selectContext.Add(GetPrimaryKeyNameForSelect(), value);
        }

        /// <summary>
        /// Returns true only when the field is in in-place edit mode and its ExecuteInEdit accepts
        /// the value, given the whole record's context.
        /// </summary>
        protected virtual bool ExecuteInplaceEdit(ValueController vc)
        {
            if(vc.Field.IsInEdit == true)
                if (vc.Field.ExecuteInEdit(vc.Value, this.ValuesController.GetContext()) == true)
                    return true;
            return false;
        }

        public object PrimaryKeyValue
        {
            get { return GetPrimaryKeyValue(); }
            // The private setter routes through the virtual SetPrimaryKeyValue, so derived
            // overrides apply here too.
            private set { SetPrimaryKeyValue(value); }
        }

        /// <summary>
        /// Контроллер значений, работает с данными в форме - отображает, выполняет ввод
        /// Свойства контроллера надо установить в обработчике свойств контроллеров (цикл по конфиг. значениям).
        /// </summary>
        public ValueControllerSet ValuesController { get; private set; }

        /// <summary>
        /// Модель загрузки данных в контроллер
        /// </summary>
        public DataLoadModel LoadModel { get { return DataLoadModel.onDemand; } }

        /// <summary>
        /// Выборочный контекст ключей для всех элементов на форме
        /// </summary>
        public GingerContext SelectContext { get { return _selectContext; } }

        public ConfigCommandSet CommandsSet { get; private set; }

        public bool DataLoaded { get; protected set; }

        public bool NotSaved { get; private set; }

        public bool AllowAdd { get { return GetAllowAdd(); } }

        public bool AllowUpdate { get { return GetAllowEdit(); } }

        public bool AllowDelete { get { return GetAllowDelete(); } }

        public DataFieldSet DataFields { get; private set; }

        private bool _listenMapped = false;
        public bool ListenMapped { get { return _listenMapped; } }

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        public int ConfigID { get { return GetConfigItem().ID; } }

        public GingerAppManager AppManager { get; private set; }

        #region IDataSingleController

        public string KeyFieldName
        {
            get
            {
                return _config.PrimaryKey;
            }
        }

        #endregion

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return GetConfigItem().Description;
        }

        public string GetDisplayName()
        {
            return GetConfigItem().DisplayName;
        }

        protected virtual void LoadDataBefore()
        {

        }

        protected virtual void LoadDataAfter()
        {

        }

        /// <summary>
        /// Destroys each child through DataUtils before clearing the list, which relies on every
        /// child being an IChildTableController.
        /// </summary>
        protected void ClearChildContrrollers()
        {
            foreach (IChildDataController ch in _childDataControllers)
                DataUtils.DestroyTableController((IChildTableController)ch);
            _childDataControllers.Clear();
        }

        /// <summary>
        /// Rejects null, an instance already present, and any controller whose ConfigID matches an
        /// existing child, so at most one child is kept per configuration ID. Returns whether the
        /// controller was added.
        /// </summary>
        protected bool AddChildDataController(IChildDataController controller)
        {
            if (controller == null) return false;
            if (_childDataControllers.IndexOf(controller) >= 0) return false;
            foreach (IChildDataController child in _childDataControllers)
                if (((IChildTableController)child).ConfigID.Equals(controller.ConfigID))
                    return false;
            _childDataControllers.Add(controller);
            return true;
        }

        protected void AppendChildDataControllers(ConfigItem[] configs)
        {
            foreach (ConfigItem cfg in configs)
            {
                Type cfgType = cfg.GetType();
                // Only the exact ConfigDataTableController and ConfigDataListController types
                // match here, because subclasses fail the Equals check on the runtime type.
                if (cfgType.Equals(typeof(ConfigDataTableController)))
                    AddChildDataController(AppManager.GetDataTableControllerChild(cfg.ID, this));
                else if (cfgType.Equals(typeof(ConfigDataListController)))
                    AddChildDataController(AppManager.GetDataListControllerChild(cfg.ID, this));
                else if (ReflectionUtils.InterfaceImplemented(cfg.GetType(), typeof(ConfigDataSingleController)))
                    throw new EvaluateException("Пока не готово");
            }
        }

        protected virtual ConfigItem[] GetConfigChildControllers()
        {
            return new ConfigItem[0];
        }

        protected virtual void ReloadChildControllers(bool parentContentChangedOnly = false)
        {
            // When parentContentChangedOnly is true, only children flagged
            // ReloadOnParentContentChanged reload. When it is false, every child reloads.
            foreach (IChildDataController cdc in _childDataControllers)
                if (parentContentChangedOnly == false || cdc.ReloadOnParentContentChanged == true)
                    cdc.LoadData();
        }

        /// <summary>
        /// Refreshing all data fileds. Retrieve new values from database.
        /// </summary>
        /// <returns></returns>
        public bool RefreshControllerValues()
        {
            // Cleared first so that any failure below leaves the controller marked as not loaded.
            DataLoaded = false;
            if (this.PrimaryKeyValue == null)
            {
                AppManager.SendMessage("Data loading failed - key not supplied", _config.DisplayName, MessageLevel.critical);
                return false;
            }
            // Builds a fresh context holding only the key under the select key name, rather than
            // using SelectContext.
            GingerContext context = new GingerContext(GetPrimaryKeyNameForSelect(), this.PrimaryKeyValue);
            if (_config.GetSelectRowCommand() == null)
            {
                AppManager.SendMessage("Data select row command not supplied", "Configuration error", MessageLevel.critical);
                return false;
            }
            DataTable table = AppManager.GetDataConnector(_config.DataConnectorID).SelectTable(_config.GetSelectRowCommand(), context);
            // A null table fails without a message. When the column count differs from the field
            // count, the field set is rebuilt from the table and edit rights are recomputed if
            // that update reports a change.
            if (table == null)
                return false;
            //if column count diferent, update fields
            if (DataFields.Count != table.Columns.Count)
                if (DataFields.UpdateFromTable(table) == true)
                    this.CheckEditableFields();
            // Exactly one row is required. Zero rows or several rows both count as not found.
            if (table.Rows.Count != 1)
            {
                AppManager.SendMessage("Data not found", _config.DisplayName, MessageLevel.warning);
                table.Dispose();
                return false;
            }
            ValuesController.SetRowValues(table.Rows[0]);
            // The table is emptied and disposed once its first row has been copied into the value
            // controllers.
            DataUtils.EmptyDataTable(table);
            table.Dispose();
            DataLoaded = true;
            return true;
        }

        protected void RaiseDataSourceChanged()
        {
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }

        public virtual bool LoadData()
        {
            LoadDataBefore();
            // Captured before RefreshControllerValues, which resets DataLoaded and sets it again.
            // A first load rebuilds the children from configuration, while later loads only reload
            // the existing children.
            bool loadData = (DataLoaded == false);
            if (!RefreshControllerValues())
                return false;
            if (loadData)
            {
                ClearChildContrrollers();
                AppendChildDataControllers(GetConfigChildControllers());
            }
            else
            {
                for (int i = 0; i < _childDataControllers.Count; i++)
                    _childDataControllers[i].LoadData();
            }
            // A successful load resets the unsaved flag, so edits made before it count as
            // discarded.
            NotSaved = false;
            LoadDataAfter();
            // In read-only mode, a field is editable only when it has an editor that allows
            // read-only use. This overrides the rights set by CheckEditableFields.
            if (IsReadOnly() == true)
            {
                foreach (DataField field in DataFields)
                {
                    if (field.Editor != null)
                        field.Editable = field.Editor.AllowInReadOnlyMode;
                    else
                        field.Editable = false;
                }
            }
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            return true;
        }

        public bool LoadData(object primaryKeyValue)
        {
            // Rejects null and DBNull keys with a critical message. Otherwise it stores the key
            // and performs a full load.
            if (ValueUtils.IsNullOrDBNull(primaryKeyValue))
            {
                AppManager.SendMessage("Primary key value cannot be empty!", GetDisplayName(), MessageLevel.critical);
                return false;
            }
            SetPrimaryKeyValue(primaryKeyValue);
            return LoadData();
        }

        /// <summary>
        /// Создание нового элемента
        /// </summary>
        /// <param name="inputContext"></param>
        /// <returns></returns>
        public virtual bool New(GingerContext inputContext)
        {
            // Inserts a record from the given context, or from the current values when the context
            // is null, then selects and loads the new row. With UseInsertCommandWithReturnID, the
            // returned ID is added to the context under the select key name. Otherwise the insert
            // runs with that key name passed along. Any failure in the insert path returns false.
            if (CommandsSet.InsertCommand == null)
            {
                AppManager.SendConfigurationError("Insert command not defined");
                return false;
            }
            if (AppManager.GetDataConnector(CommandsSet.InsertCommand) == null)
                return false;
            if (inputContext == null)
                inputContext = ValuesController.GetContext();
            string retID = GetPrimaryKeyNameForSelect();
            if (_config.UseInsertCommandWithReturnID == true)
            {
                object retIDVal;
                if (AppManager.ExecuteInsertCommandReturnID(CommandsSet.InsertCommand, inputContext, out retIDVal) == true)
                {
                    inputContext.Add(retID,retIDVal);
                }
                else
                    return false;
            }
            else
                if (AppManager.ExecuteInsertCommand(CommandsSet.InsertCommand, inputContext, retID) == false)
                return false;

            // Whichever path ran, the key must now be in inputContext. A null or DBNull value
            // there stops the call, because the new row could not be selected.
            if (ValueUtils.IsNullOrDBNull(inputContext[retID]))
            {
                AppManager.SendMessage("Data was written, but command not supplied requied value '" + retID + "' for select",
                    GetDisplayName(), MessageLevel.critical);
                return false;
            }
            // The select context is reset to just the new key, then the key is stored and a full
            // load follows.
            SelectContext.Clear();
            SelectContext.Add(retID, inputContext[retID]);
            this.SetPrimaryKeyValue(inputContext[retID]);
            return this.LoadData();
        }
        
        /// <summary>
        /// Deleting current object. Returns true if succesful
        /// </summary>
        /// <returns></returns>
        public virtual bool Delete()
        {
            // Requires the delete permission from the command set before anything else is checked.
            if (AllowDelete == false)
            {
                AppManager.SendMessage("Delete operation not allowed", GetDisplayName(), MessageLevel.warning);
                return false;
            }
            // The command is looked up by the configured delete ID in the app's command list, not
            // through CommandsSet. It then runs with the current values as its context and no
            // explicit connection.
            if (AppManager.ConfigManager.Commands.Find(_config.CommandDeleteID) == null)
            {
                AppManager.SendConfigurationCommandMissingError(_config.CommandDeleteID, "Delete document procedure");
                return false;
            }
            return AppManager.ExecuteCommand(_config.CommandDeleteID, ValuesController.GetContext(), (IDbConnection)null);
        }
        /// <summary>
        /// Updating current object. Returns true is succesful
        /// </summary>
        /// <returns></returns>
        /// <remarks>If the returned value is FALSE, you can use GetLastException or GetLastDataException for view recommended solutions</remarks>
        public bool SaveData()
        {
            // Hands the whole controller to the configured data connector, which performs the save
            // and reports success.
            return AppManager.GetDataConnector(_config.DataConnectorID).Post(this);
        }

        /// <summary>
        /// Release child controllers before will be finilized
        /// </summary>
        public virtual void Release()
        {
            // Releases each child, then drops the list and the app manager reference. Dispose
            // calls this.
            for (int i = 0; i < _childDataControllers.Count; i++)
                _childDataControllers[i].Release();
            _childDataControllers.Clear();
            if (AppManager != null)
                AppManager = null;
        }

        public virtual bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // The app manager is stored before validation, so it remains set even when a later
            // check fails.
            AppManager = value;
            if (AppManager == null) return false;

            //set config intance
            if (config is ConfigDataSingleController)
                _config = (ConfigDataSingleController)config;
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Each check below reports its error and returns false, leaving the members after it
            // unset.
            if (string.IsNullOrEmpty(_config.PrimaryKey))
            {
                AppManager.SendConfigurationError("Primary key for " + _config.DisplayName + " not defined!");
                return false;
            }

            //set extended config properties into concrete type
            _config.GetExtendedConfigProperties().Apply(this);
            // The command set is created only after extended properties are applied. A select-row
            // command is mandatory, while insert, update and delete commands may be null.
            CommandsSet = new ConfigCommandSet(this);
            CommandsSet.SelectRowCommand = _config.GetSelectRowCommand();
            if (CommandsSet.SelectRowCommand == null)
            {
                AppManager.SendConfigurationError("Command for select data not defined!");
                return false;
            }
            CommandsSet.InsertCommand = _config.GetInsertCommand();
            CommandsSet.UpdateCommand = _config.GetUpdateCommand();
            CommandsSet.DeleteCommand = _config.GetDeleteCommand();

            //create fields
            DataFields = new DataFieldSet(value);
            ValuesController = new ValueControllerSet(value);
            // Both handlers are wired before any field exists, so values added later are tracked.
            ValuesController.ControllerValueChanged += Values_ControllerValueChanged;
            ValuesController.PrimaryKeyChanged += ValuesController_PrimaryKeyChanged;
            ConfigDataFieldSet fields = _config.ConfigFieldSet;
            for (int i = 0; i < fields.Count; i++)
            {
                DataField field = AppManager.CreateDataField(fields[i]);
                // Fields start non-editable. CheckEditableFields below sets the real rights once
                // every field has been added.
                field.Editable = false;
                // The key field is matched to the configured primary key name, ignoring case.
                if (field.FieldName.Equals(_config.PrimaryKey, StringComparison.CurrentCultureIgnoreCase))
                    field.IsKey = true;
                DataFields.Add(field);
                ValueController vc = new ValueController(field);
                ValuesController.Add(vc);
            }
            CheckEditableFields();
            // Derived classes can still fail initialization through AdditionalInitialize after all
            // fields are built.
            return AdditionalInitialize();
        }

        protected virtual bool AdditionalInitialize()
        {
            return true;
        }

        public virtual bool IsReadOnly()
        {
            return false;
        }

        public void SetListenMapped(bool value)
        {
            _listenMapped = value;
        }

        /// <summary>
        /// Default implementation - raw reload if no data change. Events fired to subscribers if exist.
        /// This method can be override for other needs and behaviors.
        /// </summary>
        public virtual void Reload()
        {
            //if data had been changed by user and not submited or canceled, only warning send
            if (NotSaved == true)
                AppManager.SendMessage("Требуется сохранение или отмена изменений. Данные не были обновлены.", GetDisplayName(), MessageLevel.warning);
            else
                this.LoadData();
        }
    }
}
