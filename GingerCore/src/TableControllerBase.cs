/*
 * Keeps an in-memory DataTable in step with a data source described by a configuration item, and
 * hands out field sets, value controllers and views built on that table. SetAppManager must run
 * first: it stores the app manager and configuration, applies configured properties, builds the
 * table either from the connector's select result or from the configured fields alone, and
 * registers itself on the table. With DataSourcePriority set, add, update and delete go through
 * the data connector first and the local row is then marked unchanged. Otherwise they only change
 * the local table, leaving pending changes for PostChanges or SaveData. Each operation raises an
 * add, update or delete event carrying a single primary key value, or a general
 * data-source-changed event when no single key value is available.
 */
using System;
using System.Data;
using System.Collections.Generic;
using GingerCore.Data;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// This class implements IDataTableController and is the base class for all Table Controllers.
    /// A Table Controller is the main object that is in charge of exchange of data between the source 
    /// and the internal table. It also manages the Views for the table - a view is basically a collection
    /// of rows or objects from the table that a dialog or a web page is rendering and are associated 
    /// with this controller. 
    /// </summary>
    [GingerCore.Config.ConfigHidden]
    public class TableControllerBase : IDataTableController, ISourceTableImportable
    {
        /// <summary>
        /// Set by SetAppManager and cleared by Release; almost every operation reaches its data
        /// connector through it, so calls made before SetAppManager or after Release fail.
        /// </summary>
        protected GingerAppManager _appManager;


        /// <summary>
        /// Create the table in memory by the configuration only.
        /// </summary>
        private DataTable CreateTableByConfig(ConfigDataField[] fieldInfos)
        {
            // Builds the schema purely from the configured fields, without contacting the data
            // connector.
            DataTable table = new DataTable(this.Config.TableName);
            for (int i = 0; i < fieldInfos.Length; ++i)
            {
                DataColumn c = table.Columns.Add(fieldInfos[i].ColumnName,
                    ConfigurationManager.GetTypeOfGinger(fieldInfos[i].ValueType));
                c.Caption = fieldInfos[i].Caption;
                c.AllowDBNull = fieldInfos[i].AllowDBNull;
                // A seed and step of -1 keep locally generated keys negative, apart from the
                // non-negative keys a source normally assigns.
                if (fieldInfos[i].AutoIncreament)
                {
                    c.AutoIncrement = true;
                    c.AutoIncrementSeed = -1; //for -1,-2,-3,... 
                    c.AutoIncrementStep = -1;
                }
                // A value expression means one of three things: a DataTable column expression when
                // the field is calculated without a calculator class, a DataField computed in
                // AddRow and UpdateRow when a calculator class is named, or otherwise a default
                // value parsed for the column's type.
                if (!string.IsNullOrEmpty(fieldInfos[i].ValueExpression))
                {
                    if (fieldInfos[i].Calculated && string.IsNullOrEmpty(fieldInfos[i].ValueCalculatorClassName))
                    {
                        //calculations are implemented directly by table columns for configured tables
                        c.Expression = fieldInfos[i].ValueExpression;
                    }
                    else if (fieldInfos[i].Calculated && !string.IsNullOrEmpty(fieldInfos[i].ValueCalculatorClassName))
                    {
                        // These columns get no expression; their values are computed into the
                        // context before every add or update.
                        DataField df = AppManager.CreateDataField(fieldInfos[i]);
                        _calculatedFields.Add(df);
                    }
                    else
                    {
                        c.DefaultValue = ConfigurationManager.GetDefaultValueOfType(c.DataType,
                            fieldInfos[i].ValueExpression);
                    }
                }
                fieldInfos[i].ApplyTo(c);
            }
            // The key is set only when the configured name matches a column; without it Rows.Find
            // in Update, Delete and ExecuteInsertDBFirst throws, and add and update events fall
            // back to the general change event.
            if (!string.IsNullOrEmpty(this.Config.PrimaryKey))
            {
                int pkindex = table.Columns.IndexOf(this.Config.PrimaryKey);
                if (pkindex >= 0)
                    table.PrimaryKey = new DataColumn[] { table.Columns[pkindex] };
            }
            return table;
        }

        /// <summary>
        /// Create the table in memory by both the configuration and data source (by referring select command).
        /// </summary>
        private DataTable CreateTableBySource(ConfigDataField[] fieldInfos)
        {
            // Schema and rows come from the connector's select command, run with GetSelectContext;
            // a null result makes SetAppManager fail.
            DataTable table = AppManager.GetDataConnector(this.Config.DataConnectorID).SelectTable(
                this.Config.DetectSelectCommand(),
                GetSelectContext());
            if (table == null) return null;
            //adjust to configured column captions and DB validation etc.
            for (int i = 0; i < fieldInfos.Length; ++i)
            {
                // Configured fields missing from the select result are added as expression columns
                // only when calculated; the rest are ignored.
                int col = table.Columns.IndexOf(fieldInfos[i].ColumnName);
                if (col >= 0)
                {
                    table.Columns[col].Caption = fieldInfos[i].Caption;
                    table.Columns[col].AllowDBNull = fieldInfos[i].AllowDBNull;
                    // Source auto-increment columns are re-seeded negative like configured ones;
                    // all other matched columns take the configured default.
                    if (table.Columns[col].AutoIncrement)
                    {
                        table.Columns[col].AutoIncrementSeed = -1;
                        table.Columns[col].AutoIncrementStep = -1;
                    }
                    else
                    {
                        table.Columns[col].DefaultValue = ConfigurationManager.GetDefaultValueOfType(table.Columns[col].DataType,
                            fieldInfos[i].ValueExpression);
                    }
                    fieldInfos[i].ApplyTo(table.Columns[col]);
                }
                else if (fieldInfos[i].Calculated)
                {
                    DataColumn c = table.Columns.Add(fieldInfos[i].ColumnName,
                        ConfigurationManager.GetTypeOfGinger(fieldInfos[i].ValueType));
                    c.Expression = fieldInfos[i].ValueExpression;
                    fieldInfos[i].ApplyTo(c);
                }
            }
            if (!string.IsNullOrEmpty(this.Config.PrimaryKey))
            {
                int pkindex = table.Columns.IndexOf(this.Config.PrimaryKey);
                if (pkindex >= 0)
                    table.PrimaryKey = new DataColumn[] { table.Columns[pkindex] };
            }
            return table;
        }

        private DataRow ExecuteInsertDBFirst(GingerContext context)
        {
            // Inserts through the connector before touching the local table and returns the
            // matching local row, or null on any failure.
            IDataConnector dc = AppManager.GetDataConnector(this.Config.DataConnectorID);
            //new row approached by getting the insert result including the primary key
            //this method allows for db manager to insert with identity columns and retrieve their GUID values
            if (this.CommandsSet.AllowRefreshRow)
            {
                // AddData returns the inserted row as stored, including generated keys; its values
                // are copied by column name into a new local row, and source columns with no local
                // match are dropped.
                DataTable table = dc.AddData(this.GetCommandSet(), context);
                if (table.Rows.Count == 0) return null;
                DataRow row = this.Table.NewRow();
                for (int i = 0; i < table.Columns.Count; ++i)
                {
                    int col = this.Table.Columns.IndexOf(table.Columns[i].ColumnName);
                    if (col >= 0) row[col] = table.Rows[0][i];
                }
                this.Table.Rows.Add(row);
                // Marks the copied row unchanged so a later PostChanges does not insert it a
                // second time.
                row.AcceptChanges();
                return row;
            }
            else
            {
                // Without row refresh, the whole table is refilled after the insert, and the new
                // row can only be found when the context carries its primary key; otherwise null
                // is returned and AddRow reports failure.
                if (!dc.ExecuteCommand(this.CommandsSet.InsertCommand, context, false))
                    return null;
                dc.Fill(this);
                if (context.Contains(this.Config.PrimaryKey))
                    return Table.Rows.Find(context[this.Config.PrimaryKey]);
                else return null;
            }
        }

        public ConfigDataTableController Config { get; private set; }
        public DataTable Table { get; private set; }
        public GingerAppManager AppManager { get { return _appManager; } }
        public int ConfigID { get; private set; }
        /// <summary>
        /// Recomputed on every read from DataSourcePriority and the select command's syntax.
        /// </summary>
        public DataExchangeMode ExchangeMode { get { return GetDataExchangeMode(); } }

        /// <summary>
        /// Filled from configuration in SetAppManager before the table is built; it chooses how the
        /// table is created and whether edits go to the connector first.
        /// </summary>
        [Configurable]
        public bool DataSourcePriority { get; set; }

        /// <summary>
        /// Chooses LoadTable over FillTable in LoadData.
        /// </summary>
        [Configurable]
        public bool LoadViaReader { get; set; }
        public bool AllowAdd { get { return this.Config.AllowAdd(); } }
        public bool AllowUpdate { get { return this.Config.AllowUpdate(); } }
        public bool AllowDelete { get { return this.Config.AllowDelete(); } }

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;
        public event EventHandler<DataControllerEventArgs> AddData;
        public event EventHandler<DataControllerEventArgs> UpdateData;
        public event EventHandler<DataControllerEventArgs> DeleteData;

        public int Count { get { return Table.Rows.Count; } }
        public bool DataLoaded { get; private set; }



        /// <summary>
        /// GetChanges returns a copy holding added, modified and deleted rows, or null when there
        /// are none; the copy is counted and then disposed. For example, two added rows plus one
        /// deleted row give 3.
        /// </summary>
        public virtual int ChangesCount()
        {
            //for RDBMS manages the change data
            DataTable dt = this.Table.GetChanges();
            if (dt == null) return 0;
            int tc = dt.Rows.Count;
            dt.Clear();
            dt.Dispose();
            return tc;
        }

        /// <summary>
        /// With source priority the controllers come straight from the insert command's parameters,
        /// one per parameter; otherwise they come from the cached add field set.
        /// </summary>
        public ValueControllerSet GetValueControllersForAdd()
        {
            ValueControllerSet vcs = new ValueControllerSet(_appManager);
            if (this.DataSourcePriority)
            {
                ConfigParameter[] ps = this.Config.GetInsertCommand().GetConfigParameters();
                for (int i = 0; i < ps.Length; ++i)
                    vcs.Add(new ValueController(ps[i]));
            }
            else
            {
                DataFieldSet dfs = GetDataFieldsForAdd();
                vcs.RetrieveDataFieldSet(dfs);
            }
            return vcs;
        }

        /// <summary>
        /// Edit controllers always come from the cached edit field set.
        /// </summary>
        public ValueControllerSet GetValueControllersForEdit()
        {
            DataFieldSet dfs = GetDataFieldsForEdit();
            ValueControllerSet vcs = new ValueControllerSet(_appManager);
            vcs.RetrieveDataFieldSet(dfs);
            return vcs;
        }

        public DataRow ExecuteDialogAdd()
        {
            return ExecuteDialogAdd(null);
        }

        public DataRow ExecuteDialogAdd(GingerContext context)
        {
            DataRow row;
            ValueControllerSet vcs = GetValueControllersForAdd();
            if (context != null) vcs.SetContextValues(context);
            ExecuteAdd(vcs, out row);
            return row;
        }

        /// <summary>
        /// Shows the add dialog, titled with the display name plus an asterisk, and when the dialog
        /// returns true but AddRow fails, calls itself again with the same controllers so the user
        /// can correct the input. It ends when the dialog returns false, leaving row null, or when
        /// the add succeeds; each failed attempt adds a stack frame.
        /// </summary>
        public void ExecuteAdd(ValueControllerSet vs, out DataRow row)
        {
            row = null;
            if (AppManager.ExecuteValueControllersDialog(vs, this.Config.DisplayName + "*", this.Config.Description, InputDialogType.none) &&
                !AddRow(vs.GetContext(), out row))
                ExecuteAdd(vs, out row);
        }

        /// <summary>
        /// The controllers are prefilled from the row's current values before the dialog opens.
        /// </summary>
        public void ExecuteDialogEdit(System.Data.DataRow row)
        {
            ValueControllerSet vsc = this.GetValueControllersForEdit();
            ConfigCommand editCmd = this.Config.GetUpdateCommand();
            vsc.SetContextValues(new GingerContext(row));
            ExecuteEdit(row, vsc, editCmd);
        }

        /// <summary>
        /// Same retry loop as ExecuteAdd: the dialog reopens while it returns true and UpdateRow
        /// fails.
        /// </summary>
        public void ExecuteEdit(System.Data.DataRow row, ValueControllerSet vsc, ConfigCommand editCmd)
        {
            if (AppManager.ExecuteValueControllersDialog(vsc, editCmd.DisplayName, editCmd.Description, InputDialogType.none) &&
                !UpdateRow(row, vsc.GetContext()))
                ExecuteEdit(row, vsc, editCmd);
        }
        /// <summary>
        /// Only asks the app manager to confirm, passing the row count; nothing is sent when rows
        /// are null or empty or deleting is not allowed.
        /// </summary>
        public void ExecuteDialogDelete(DataRow[] rows)
        {
            if (rows == null) return;
            if (rows.Length == 0) return;
            if (!AllowDelete) return;
            _appManager.ConfirmDataRowsDelete(this, rows.Length);
        }

        public bool Add(GingerContext context)
        {
            DataRow newRow;
            return AddRow(context, out newRow);
        }

        /// <summary>
        /// Add new Table row 
        /// </summary>
        /// <param name="rawContext">assumed to contain {FieldName, Value} pairs</param>
        /// <returns>The new row reference or null if failed</returns>
        public DataRow AddRow(IGingerValuesContext rawContext)
        {
            // Wraps the raw pairs in a GingerContext and turns the boolean result into a row or
            // null.
            DataRow newRow;
            if (AddRow(new GingerContext(rawContext), out newRow))
                return newRow;
            else return null;
        }

        public virtual bool AddRow(GingerContext context, out DataRow newRow)
        {
            // Calculated values are added to the context in list order, so each calculator sees
            // the caller's values plus those computed before it.
            for (int i = 0; i < _calculatedFields.Count; ++i)
                context.Add(_calculatedFields[i].FieldName, _calculatedFields[i].GetCalculatedValue(context));
            //according to Data Source Priority
            if (this.DataSourcePriority)
            {
                newRow = ExecuteInsertDBFirst(context);
                if (newRow == null) return false;
                RaiseDataAdd(newRow);
                return true;
            }
            else
            {
                // Only columns named in the context are set; others keep their defaults or
                // negative auto-increment keys, and the row stays in the Added state until posted.
                // Exceptions from Rows.Add, such as a duplicate primary key, propagate to the
                // caller.
                newRow = this.Table.NewRow();
                for (int i = 0; i < this.Table.Columns.Count; ++i)
                {
                    if (context.Contains(this.Table.Columns[i].ColumnName))
                        newRow[i] = context[this.Table.Columns[i].ColumnName];
                }
                this.Table.Rows.Add(newRow);
                RaiseDataAdd(newRow);
                return true;
            }
        }

        /// <summary>
        /// Update the row in the table from the context values, skipping the primary key and calculated columns.
        /// </summary>
        private void UpdateLocalRowFromContext(DataRow row, GingerContext context)
        {
            // Expression columns are skipped because DataTable rejects writes to them. A value
            // that fails to convert is reported as a warning and the loop continues, so a row can
            // end up partly updated.
            for (int i = 0; i < Table.Columns.Count; ++i)
                if (!DataUtils.IsPrimaryKey(Table.Columns[i])
                && Table.Columns[i].Expression.Length <= 0) //do not test the primary key column
                {
                    try
                    {
                        if (context.Contains(Table.Columns[i].ColumnName))
                            row[i] = context[Table.Columns[i].ColumnName];
                    }
                    catch (Exception ex)
                    {
                        _appManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.warning, false, false);
                    }
                }
        }

        public bool Update(GingerContext context)
        {
            // Returns false when the context has no key value or no row has that key.
            if (context.Contains(this.Config.PrimaryKey))
            {
                DataRow row = Table.Rows.Find(context[this.Config.PrimaryKey]);
                if (row == null) return false;
                return UpdateRow(row, context);
            }
            else return false;
        }

        public bool UpdateRow(DataRow row, GingerContext context)
        {
            // Calculated fields are refreshed the same way as in AddRow before the values are
            // written.
            for (int i = 0; i < _calculatedFields.Count; ++i)
                context.Add(_calculatedFields[i].FieldName,
                    _calculatedFields[i].GetCalculatedValue(context));
            //according to Data Source Priority
            if (this.DataSourcePriority)
            {
                // The update command runs first; the local row changes only when it succeeds, and
                // is then reread either from the context or, when a select-row command exists,
                // from the source.
                IDataConnector dc = AppManager.GetDataConnector(this.Config.DataConnectorID);
                if (!dc.ExecuteCommand(this.Config.GetUpdateCommand(), context, false))
                    return false;
                if (this.Config.GetSelectRowCommand() == null)
                {
                    //refresh from the context
                    UpdateLocalRowFromContext(row, context);
                }
                else
                {
                    dc.RefreshRow(row, this.Config.GetSelectRowCommand());
                }
                // Accepting changes keeps this already-stored edit out of a later PostChanges.
                row.AcceptChanges();
                RaiseDataUpdated(row);
                return true;
            }
            else
            {
                //refresh from the context
                UpdateLocalRowFromContext(row, context);
                // The local path leaves the row Modified for PostChanges or SaveData to send.
                RaiseDataUpdated(row);
                return true;
            }
        }

        public bool Delete(GingerContext context)
        {
            if (context.Contains(this.Config.PrimaryKey))
            {
                DataRow row = this.Table.Rows.Find(context[this.Config.PrimaryKey]);
                if (row == null) return false;
                return DeleteRow(row);
            }
            return false;
        }

        public bool DeleteRow(DataRow row)
        {
            // The key is read before Delete because a deleted row's current values can no longer
            // be read.
            object keyValue = DataUtils.PrimaryKeyValue(row);
            if (this.DataSourcePriority)
            {
                if (!AppManager.GetDataConnector(this.Config.DataConnectorID).ExecuteCommand(this.Config.GetDeleteCommand(),
                    new GingerContext(row), false)) return false;
                // Delete followed by AcceptChanges removes the row from the table entirely once
                // the source delete has succeeded.
                row.Delete();
                row.AcceptChanges();
                RaiseDataDeleted(keyValue);
                return true;
            }
            else
            {
                // Locally the row stays in the Deleted state for posting; a row that was still
                // Added is removed at once by DataTable.
                row.Delete();
                // A row without a key value cannot be named in a delete event, so listeners get
                // the general change event instead.
                if (keyValue == null) RaiseDataSourceChanged();
                else RaiseDataDeleted(keyValue);
                return true;
            }
        }

        /// <summary>
        /// Sends every pending table change with a freshly built command set and the select
        /// context; listeners are told only when the connector reports success.
        /// </summary>
        public bool PostChanges()
        {
            //for DB data sources, all changes are stored in the underlying DataTable
            if (AppManager.GetDataConnector(this.Config.DataConnectorID).PostTable(this.GetCommandSet(),
                this.Table, this.GetSelectContext()))
            {
                RaiseDataSourceChanged();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Unlike PostChanges, this reports success and raises the change event whatever Post does.
        /// </summary>
        public bool SaveData()
        {
            _appManager.GetDataConnector(this.Config.DataConnectorID).Post(this);
            RaiseDataSourceChanged();
            return true;
        }


        /// <summary>
        /// Returns false for a null manager (nothing stored), a missing configuration, a
        /// configuration of the wrong kind, or a table that cannot be built. The manager is stored
        /// before the configuration checks, so it stays set even when they fail.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            if (value == null) return false;
            _appManager = value;
            if (configItem == null)
            {
                _appManager.SendConfigurationError("Configuration not found for Data controller");
                return false;
            }
            ConfigID = configItem.ID;

            if (configItem is ConfigDataTableController) this.Config = (ConfigDataTableController)configItem;
            else
            {
                _appManager.SendConfigurationError("Configuration is not for Data controller");
                return false;
            }
            //a table controller has to be defined for this kind of type
            //if in the future an actual non-database table is supported,
            //assume that IRecordTypeSource is supported (from which general considerations can be applied)
            this.Config.GetExtendedConfigProperties().Apply(this);
            //this.DataSourcePriority is configurable
            ConfigDataField[] fieldInfos = this.Config.ConfigManager.DataFields.GetItems(this.Config.DataFieldsID);
            //now create the table. use either configuration and/or
            if (this.DataSourcePriority) Table = CreateTableBySource(fieldInfos);
            else Table = CreateTableByConfig(fieldInfos);
            if (Table == null) return false;
            CheckTable();
            DataUtils.SetTableController(Table, this);
            return true;
        }

        /// <summary>
        /// Empty by default; subclasses override it to supply parameters for select, post and
        /// refresh calls.
        /// </summary>
        protected virtual GingerContext GetSelectContext()
        {
            return new GingerContext();
        }

        /// <summary>
        /// Import is allowed exactly when adding is, unless a subclass overrides this.
        /// </summary>
        protected virtual bool GetAllowImport()
        {
            return AllowAdd;
        }

        public GingerContext SelectContext { get { return GetSelectContext(); } }

        /// <summary>
        /// Check the table structure for relevancy with existing table if any and populate default values.
        /// </summary>
        public virtual void CheckTable()
        {
        }

        /// <summary>
        /// Each set is built on first request and kept; nothing here resets them, so they reflect
        /// the table schema at that moment.
        /// </summary>
        DataFieldSet _dataFieldsSelect = null, _dataFieldsEdit = null, _dataFieldsAdd = null;

        /// <summary>
        /// Returns false without raising anything when the connector is missing; otherwise
        /// DataLoaded records the load result and listeners are notified even when loading failed.
        /// </summary>
        public bool LoadData()
        {
            IDataConnector dc = this.AppManager.GetDataConnector(this.Config.DataConnectorID);
            if (dc == null) return false;
            ConfigCommand selectCommand = this.Config.DetectSelectCommand();
            if (LoadViaReader)
            {
                DataLoaded = dc.LoadTable(selectCommand, this.Table, this.GetSelectContext());
            }
            else
            {
                DataLoaded = dc.FillTable(selectCommand, this.Table, this.GetSelectContext());
            }
            RaiseDataSourceChanged();
            return DataLoaded;
        }

        /// <summary>
        /// One field per table column, in column order.
        /// </summary>
        public DataFieldSet GetDataFieldsForSelect()
        {
            if (_dataFieldsSelect == null)
            {
                //select data fields are defined only by the datatable
                _dataFieldsSelect = new DataFieldSet(_appManager);
                for (int i = 0; i < Table.Columns.Count; ++i)
                {
                    DataField df = GingerAppManager.CreateDataField(Table.Columns[i]);
                    df.FieldSet = _dataFieldsSelect;
                    _dataFieldsSelect.Add(df);
                }
            }
            return _dataFieldsSelect;
        }

        /// <summary>
        /// An empty set when there is no update command; table-direct commands use the table's
        /// columns, other commands use their parameters.
        /// </summary>
        public DataFieldSet GetDataFieldsForEdit()
        {
            if (_dataFieldsEdit == null)
            {
                ConfigCommand updateCommand = this.Config.GetUpdateCommand();
                if (updateCommand == null) _dataFieldsEdit = new DataFieldSet(_appManager);
                else
                {
                    if (updateCommand.Syntax == CommandSyntaxType.tableDirect)
                        _dataFieldsEdit = GetDataFieldsFromTable();
                    else _dataFieldsEdit = GetDataFieldsFromCommand(updateCommand);
                }
            }
            return _dataFieldsEdit;
        }

        public DataFieldSet GetDataFieldsForAdd()
        {
            if (_dataFieldsAdd == null)
            {
                ConfigCommand insertCommand = this.Config.GetInsertCommand();
                if (insertCommand == null) _dataFieldsAdd = new DataFieldSet(_appManager);
                else
                {
                    // For table-direct inserts the primary key field is unlocked when it is an
                    // internal auto-increment identifier.
                    if (insertCommand.Syntax == CommandSyntaxType.tableDirect)
                    {
                        _dataFieldsAdd = GetDataFieldsFromTable();
                        DataField df = _dataFieldsAdd.Find(this.Config.PrimaryKey);
                        if (df != null && df.IdentificatorType == IdentificatorType.internalAutoincreament) df.Locked = false;
                    }
                    else _dataFieldsAdd = GetDataFieldsFromCommand(insertCommand);
                }
            }

            return _dataFieldsAdd;

        }

        private DataFieldSet GetDataFieldsFromTable()
        {
            DataFieldSet fs = new DataFieldSet(_appManager);
            for (int i = 0; i < Table.Columns.Count; ++i)
            {
                DataField df = GingerAppManager.CreateDataField(Table.Columns[i]);
                df.FieldSet = fs;
                fs.Add(df);
            }
            return fs;
        }

        private DataFieldSet GetDataFieldsFromCommand(ConfigCommand command)
        {
            DataFieldSet fs = new DataFieldSet(_appManager);
            ConfigParameter[] ps = command.GetConfigParameters();
            for (int i = 0; i < ps.Length; ++i)
            {
                DataField df = _appManager.CreateDataField(ps[i]);
                df.FieldSet = fs;
                fs.Add(df);
            }
            return fs;
        }

        public DataLoadModel LoadModel { get { return this.Config.LoadModel; } }
        public ConfigCommandSet CommandsSet { get { return GetCommandSet(); } }
        public DataFieldSet DataFields { get { return GetDataFieldsForSelect(); } }

        public bool ListenMapped { get; private set; }
        public bool AutoSave { get { return DataSourcePriority; } }
        public string KeyFieldName { get { return this.Config.PrimaryKey; } }

        /// <summary>
        /// Builds a new set from configuration on each call, so every read of CommandsSet returns a
        /// fresh object.
        /// </summary>
        private ConfigCommandSet GetCommandSet()
        {
            ConfigCommandSet cmdSet = new ConfigCommandSet(this);
            cmdSet.SelectCommand = this.Config.DetectSelectCommand();
            cmdSet.SelectRowCommand = this.Config.GetSelectRowCommand();
            cmdSet.InsertCommand = this.Config.GetInsertCommand();
            cmdSet.UpdateCommand = this.Config.GetUpdateCommand();
            cmdSet.DeleteCommand = this.Config.GetDeleteCommand();
            return cmdSet;
        }

        /// <summary>
        /// Two switches give four modes; for example, source priority with a table-direct select
        /// command gives tableDirectDataFirst, and neither gives commandsCodeFirst.
        /// </summary>
        private DataExchangeMode GetDataExchangeMode()
        {
            if (this.DataSourcePriority)
            {
                if (this.GetCommandSet().SelectCommand.Syntax == CommandSyntaxType.tableDirect)
                    return DataExchangeMode.tableDirectDataFirst;
                else return DataExchangeMode.commandsDataFirst;
            }
            else
            {
                if (this.GetCommandSet().SelectCommand.Syntax == CommandSyntaxType.tableDirect)
                    return DataExchangeMode.tableDirectCodeFirst;
                else return DataExchangeMode.commandsCodeFirst;
            }
        }

        public ConfigDataTableController Configuration { get { return this.Config; } }
        public bool AllowImport { get { return GetAllowImport(); } }

        /// <summary>
        /// Filled only by CreateTableByConfig, so it stays empty when the table is built from the
        /// source.
        /// </summary>
        List<DataField> _calculatedFields = new List<DataField>();

        private readonly Dictionary<string, ConfigInEdit> _ineditDict = new Dictionary<string, ConfigInEdit>(StringComparer.CurrentCultureIgnoreCase);

        private void RaiseDataSourceChanged()
        {
            if (DataSourceChanged != null)
                DataSourceChanged(this, new DataControllerEventArgs(this));
        }
        private void RaiseDataDeleted(object keyValue)
        {
            if (this.DeleteData != null)
                DeleteData(this, new DataControllerEventArgs(this, keyValue));
        }
        /// <summary>
        /// With a single-column key the event carries the row's key value; with a composite key or
        /// none, listeners get the general change event.
        /// </summary>
        private void RaiseDataUpdated(DataRow row)
        {
            if (this.Table.PrimaryKey.Length == 1)
            {
                if (this.UpdateData != null)
                    UpdateData(this, new DataControllerEventArgs(this, row[this.Table.PrimaryKey[0]]));
            }
            else RaiseDataSourceChanged();
        }
        /// <summary>
        /// Same key rule as RaiseDataUpdated, applied to newly added rows.
        /// </summary>
        private void RaiseDataAdd(DataRow row)
        {
            if (this.Table.PrimaryKey.Length == 1)
            {
                if (this.AddData != null)
                    AddData(this, new DataControllerEventArgs(this, row[this.Table.PrimaryKey[0]]));
            }
            else RaiseDataSourceChanged();
        }

        public void SetListenMapped(bool value)
        {
            ListenMapped = value;
        }

        #region IDisposable Support
        /// <summary>
        /// Ensures Release runs at most once through Dispose.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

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
            Dispose(true);
        }

        /// <summary>
        /// Disposes the table and drops the manager and configuration; afterwards the display name
        /// and description come back empty, and operations that use the manager or configuration
        /// fail.
        /// </summary>
        public void Release()
        {
            if (Table != null)
                Table.Dispose();
            _appManager = null;
            Config = null;
        }
        #endregion

        #region IDataController

        public string GetDisplayName()
        {
            if (Config == null) return String.Empty;
            return this.Config.DisplayName;
        }

        public string GetDescription()
        {
            if (Config == null) return String.Empty;
            return this.Config.Description;
        }

        /// <summary>
        /// Any exception while writing the value is swallowed and reported as false.
        /// </summary>
        public bool SetValue(DataRow row, DataField df, object val)
        {
            try
            {
                DataUtils.SetRowValue(row, df, val);
            }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// The raw column value is passed through the field's GetKeyValue before being returned.
        /// </summary>
        public virtual object GetValue(DataRow row, DataField df)
        {
            return df.GetKeyValue(row[df.Column]);
        }
        #endregion
        #region IDataViewController

        public DataViewTotalCalculator ProduceTotalCalculator()
        {
            // Select fields are built one per column in column order, so field i is paired with
            // column i; only fields with a total type whose name is a column are added.
            DataViewTotalCalculator calc = new DataViewTotalCalculator();
            for (int i = 0; i < DataFields.Count; ++i)
            {
                if (DataFields[i].Total != TotalType.none &&
                    Table.Columns.IndexOf(DataFields[i].FieldName) >= 0)
                    calc.Add(Table.Columns[i], DataFields[i].Total, DataFields[i].Format);
            }
            return calc;
        }
        #endregion

        /// <summary>
        /// Just warns that a row may not be with current data - to be implemented when dynamic data will be supported.
        /// </summary>
        /// <returns>true if retrieved or is already with current data.</returns>
        public bool RefreshRow(DataRow row)
        {
            return false;
        }

        public bool IsReadOnly() { return false; }

        public void SetReadOnly()
        {
            return;
        }

        protected List<IGingerDataRowsCollection> _listenCollectionsList = new List<IGingerDataRowsCollection>();

        public void AddListenCollection(IGingerDataRowsCollection collection)
        {
            // Adding a collection that is already registered does nothing and raises no event.
            if (this._listenCollectionsList.IndexOf(collection) >= 0) return;
            _listenCollectionsList.Add(collection);
            if (ListenCollectionAdd != null) ListenCollectionAdd(this, new EventArgs());
        }

        public int GetListenCollectionCount()
        {
            return _listenCollectionsList.Count;
        }

        public void RemoveListenCollection(IGingerDataRowsCollection collection)
        {
            // The removal event fires only when the collection was actually registered.
            if (_listenCollectionsList.IndexOf(collection) >= 0)
            {
                _listenCollectionsList.Remove(collection);
                if (ListenCollectionRemoved != null) ListenCollectionRemoved(this, new EventArgs());
            }
        }

        public virtual IGingerDataObjectsCollection CreateView()
        {
            // Without a configured type the default row view is used. Otherwise the named type is
            // loaded and built through a constructor taking this controller's runtime type; any
            // load or construction error is reported as a warning and the default view is
            // returned.
            if (string.IsNullOrWhiteSpace(this.Config.ViewCollectionType)) return new GingerDataRowsView(this);
            try
            {
                Type viewType = Type.GetType(this.Config.ViewCollectionType, true);
                return viewType.GetConstructor(new Type[] { this.GetType() }).Invoke(new object[] { this }) as IGingerDataRowsCollection;
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.warning);
                return new GingerDataRowsView(this);
            }
        }

        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;

        public void Import(DataTable sourceTable)
        {
            // Each source row goes through AddRow with its values as context, so calculated fields
            // and source priority apply; individual failures are ignored.
            for (int i = 0; i < sourceTable.Rows.Count; ++i)
            {
                DataRow newRow;
                AddRow(new GingerContext(sourceTable.Rows[i]), out newRow);
            }
            // The table is then reloaded from the data source, and listeners get the general
            // change event.
            LoadData();
        }

        public DataFieldSet GetDataFieldsForImport()
        {
            return GetDataFieldsForAdd();
        }

        public bool PrimaryKeyAuto { get { return false; } }

        /// <summary>
        /// Returns false here; subclasses can override it.
        /// </summary>
        public virtual bool InsureKey(object keyValue)
        {
            return false;
        }
    }
}
