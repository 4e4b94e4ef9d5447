/*
 * Binds one configured document record to a set of data fields and value controllers, and moves
 * that record to and from a data connector. SetAppManager must succeed first. It takes the
 * ConfigDocument, builds one DataField and one matching ValueController per configured field, and
 * subscribes to value changes. Most other members read _config, DataFields or _values and depend
 * on that setup. LoadData takes the key value from the controllers, selects the row through the
 * configured connector, refreshes field metadata and editability, puts the single row into the
 * controllers and raises DataSourceChanged. New, Delete and SaveData pass inserts, deletes and
 * posts to the connector or the app manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using GingerCore.Config;
using GingerCore;

namespace GingerCore
{
    public class DocumentControllerSimple:IDataSingleController
    {
        /// <summary>
        /// Created once in the constructor and only exposed through SelectContext; nothing in this
        /// class fills it.
        /// </summary>
        private readonly GingerContext _selectContext;
        /// <summary>
        /// Holds one ValueController per configured field, plus any added by New. It also supplies
        /// AppManager, so it stays null until SetAppManager succeeds.
        /// </summary>
        private ValueControllerSet _values;
        protected ConfigDocument _config;

        public DocumentControllerSimple() 
        {
            _selectContext= new GingerContext();        
        }

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// A fresh ConfigCommandSet is built on every read of CommandsSet, so current configuration
        /// commands are used without caching. Both select slots receive the row-select command.
        /// </summary>
        private ConfigCommandSet GetCommandSet()
        {
            return new ConfigCommandSet(this)
            {  
                SelectCommand = _config.GetSelectRowCommand(),
                SelectRowCommand= _config.GetSelectRowCommand(),    
                InsertCommand = _config.GetInsertCommand(),
                UpdateCommand = _config.GetUpdateCommand(),
                DeleteCommand = _config.GetDeleteCommand()              
            };
        }

        /// <summary>
        /// Recomputes Editable for every data field, in priority order. Locked fields and key
        /// fields are never editable, and fields flagged IsInEdit always are. Any other field is
        /// editable only when the update command has an input parameter whose ColumnSourceName
        /// matches the field name, ignoring case. Example: with update parameters 'Name' (input)
        /// and 'Id' (output), a plain field 'name' becomes editable and 'Id' does not.
        /// </summary>
        private void CheckEditableFields()
        {
            Dictionary<string, ConfigParameter> updateFields = new Dictionary<string, ConfigParameter>(StringComparer.CurrentCultureIgnoreCase);
            ConfigCommand updateCommand = _config.GetUpdateCommand();
            if (updateCommand != null)
            {
                ConfigParameter[] updConfigParameters = updateCommand.GetConfigParameters();
                for (int i = 0; i < updConfigParameters.Length; i++)
                {
                    // Once an input parameter is recorded for a column, later parameters naming
                    // the same column are ignored; output parameters are never recorded.
                    if (!updateFields.ContainsKey(updConfigParameters[i].ColumnSourceName))
                    {
                        if (updConfigParameters[i].Direction == ParameterDirectionConfig.input)
                        {
                            updateFields.Add(updConfigParameters[i].ColumnSourceName, updConfigParameters[i]);
                        }
                    }
                }
            }
            for (int i = 0; i < DataFields.Count; i++)
            {
                if (DataFields[i].Locked)
                {
                    DataFields[i].Editable = false;
                }
                else if (DataFields[i].IsKey)
                {
                    DataFields[i].Editable = false;
                }
                else if (DataFields[i].IsInEdit)
                {
                    DataFields[i].Editable = true;
                }
                else
                {
                    DataFields[i].Editable = updateFields.ContainsKey(DataFields[i].FieldName);
                }
            }
        }

        /// <summary>
        /// Returns the value of the controller named after the configured key field, or null when
        /// controllers are not built yet or none carries that name.
        /// </summary>
        private object GetPrimaryKeyValue()
        {
            if(_values==null)
            {
                return null;
            }
            string keyName = _config.GetKeyFieldName();
            if(_values.Contains(keyName))
            {
                return _values[keyName].Value;
            }
            return null;
        }

        /// <summary>
        /// Writes keyValue into the key field's controller. A false result means there was nowhere
        /// to store it, which LoadData(object) reports as a critical message.
        /// </summary>
        private bool SetPrimaryKeyValue(object keyValue)
        {
            if (_values == null)
            {
                return false;
            }
            string keyName = _config.GetKeyFieldName();
            if (_values.Contains(keyName))
            {
                _values[keyName].Value = keyValue;
                return true;
            }
            return false;
        }


        public DataLoadModel LoadModel { get; private set; }

        public GingerContext SelectContext
        {
            get
            {
                return _selectContext;
            }
        }

        public bool DataLoaded { get; private set; }
        public bool NotSaved { get; private set; }

        public bool AllowAdd
        {
            get
            {
                return _config.AllowAdd();
            }
        }

        public bool AllowUpdate
        {
            get
            {
                return _config.AllowUpdate();
            }
        }

        public bool AllowDelete
        {
            get
            {
                return _config.AllowDelete();
            }
        }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public ValueControllerSet ValuesController
        {
            get
            {
                return _values;
            }
        }

        public ConfigCommandSet CommandsSet
        {
            get
            {
                return GetCommandSet();
            }
        }

        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        public void SetContext(GingerContext context)
        {
            _values.SetContextValues(context);
        }

        public GingerContext GetContext()
        {
            return _values.GetContext();
        }


        public string PrimaryKeyFieldName
        {
            get
            {
                return _config.GetKeyFieldName();
            }
        }

        public object PrimaryKeyValue
        {
            get
            {
                return GetPrimaryKeyValue();
            }
        }

        public bool ListenMapped { get; private set; }

        /// <summary>
        /// Loads the document for the key value already held by the key controller. Returns false
        /// on a missing key, a missing select-row command, a null table from the connector, or a
        /// row count other than one.
        /// </summary>
        public bool LoadData()
        {
            if(PrimaryKeyValue==null)
            {
                AppManager.SendMessage("Document key not supplied", _config.DisplayName, MessageLevel.critical);
                return false;
            }
            // The query parameter is named after the configured document-ID column but carries the
            // primary key field's value.
            GingerContext searchContext = new GingerContext( _config.ConfigFieldDocumentID.ColumnName, PrimaryKeyValue);
            if(_config.GetSelectRowCommand()==null)
            {
                AppManager.SendMessage("Document select row command not supplied", "Configuration error", MessageLevel.critical);
                return false;
            }
            DataTable loadTable = AppManager.GetDataConnector(_config.DataConnectorID).SelectTable(_config.GetSelectRowCommand(), searchContext);
            if (loadTable == null)
            {
                return false;
            }
            // Field metadata is refreshed before the row-count check, so editability can change
            // even when the document is then reported as not found.
            if (DataFields.UpdateFromTable(loadTable))
            {
                CheckEditableFields();
            }
            // Zero rows and several rows both count as not found; values are taken only from an
            // exact single match.
            if (loadTable.Rows.Count != 1)
            {
                AppManager.SendMessage("Document not found", _config.DisplayName, MessageLevel.warning);
                loadTable.Dispose();
                return false;
            }
            _values.SetRowValues(loadTable.Rows[0]);
            // The table is emptied and disposed only after SetRowValues has consumed its first
            // row.
            DataUtils.EmptyDataTable(loadTable);
            loadTable.Dispose();
            // Listeners run while DataLoaded still holds its previous value.
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            DataLoaded = true;
            return true;
        }

        /// <summary>
        /// Stores documentID in the key controller and then reuses the parameterless LoadData. If
        /// no key controller exists, nothing is loaded.
        /// </summary>
        public bool LoadData(object documentID)
        {
            if(SetPrimaryKeyValue(documentID))
            {
                return LoadData();
            }
            AppManager.SendMessage("Unable to set id value for document", GetDisplayName(), MessageLevel.critical);
            return false;
        }

        /// <summary>
        /// Initializes the controller from a configuration item. A null app manager returns false.
        /// A non-document item reports a configuration error and also returns false.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            if (value == null)
            {
                return false;
            }
            if (configItem is ConfigDocument)
            {
                _config = (ConfigDocument)configItem;
            }
            else
            {
                value.SendConfigurationError(this, configItem);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            DataFields = new DataFieldSet(value);
            _values = new ValueControllerSet(value);
            _values.ControllerValueChanged += _values_ControllerValueChanged;
            DataFields.Clear();
            _values.Clear();
            ConfigDataFieldSet fieldsConfigSet = _config.ConfigFieldSet;
            // Each configured field yields one DataField, read-only until CheckEditableFields runs
            // after a load, and one ValueController bound to it, so fields and controllers are
            // added in the same order.
            for (int i = 0; i < fieldsConfigSet.Count; i++)
            {
                DataField newField = AppManager.CreateDataField(fieldsConfigSet[i]);
                newField.Editable = false;
                DataFields.Add(newField);
                ValueController newController = new ValueController(newField);
                _values.Add(newController);
            }
            return true;
        }

        /// <summary>
        /// A value change only posts an informational message with the controller's state and
        /// caption; nothing is written back here.
        /// </summary>
        private void _values_ControllerValueChanged(object sender, ValueControllerEventArgs e)
        {
            AppManager.SendMessage("Editing is no ready. "+e.Controller.ValueState+" "+e.Controller.Caption, GetDisplayName(), MessageLevel.info);
        }

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Clears the value controllers; Dispose does the same. This relies on _values having been
        /// built by SetAppManager.
        /// </summary>
        public void Release()
        {
            _values.Clear();
        }

        /// <summary>
        /// Runs the insert command with inputContext as its parameters. On success, if the context
        /// carries the document-ID column, a controller for that column holding the supplied ID is
        /// added to _values. Returns false when adding is not allowed or the command fails.
        /// </summary>
        public bool New(GingerContext inputContext)
        {
            if(!AllowAdd)
            {
                return false;
            }
            if(AppManager==null)
            {
                return false;
            }           
            if(AppManager.GetDataConnector(_config.DataConnectorID).ExecuteCommand(_config.GetInsertCommand(), inputContext, false))
            {
                if(inputContext.Contains(_config.ConfigFieldDocumentID.ColumnName))
                {
                    ValueController newController = new ValueController(_config.ConfigFieldDocumentID);
                    newController.Value = inputContext[_config.ConfigFieldDocumentID.ColumnName];                    
                    _values.Add(newController);
                }
                return true;
            }
            return false;
        }

        public bool Delete()
        {
            if(!AllowDelete)
            {                
                AppManager.SendMessage("Delete operation not allowed", GetDisplayName(), MessageLevel.warning);
                return false;
            }
            // The delete runs through the app manager by command ID, with the current controller
            // values as parameters and no explicit connection.
            return AppManager.ExecuteCommand(_config.CommandDeleteID, _values.GetContext(), (IDbConnection)null);
        }

        public void SetListenMapped(bool value)
        {
            ListenMapped = value;
        }

        /// <summary>
        /// Posting is handed entirely to the connector, which receives this controller itself.
        /// </summary>
        public bool SaveData()
        {
            if(_config==null)
            {
                return false;
            }
            return AppManager.GetDataConnector(_config.DataConnectorID).Post(this);
        }

        /// <summary>
        /// Returns an empty string before configuration, unlike most members, which read _config
        /// directly.
        /// </summary>
        public string GetDisplayName()
        {
            if(_config==null)
            {
                return string.Empty;
            }
            return _config.DisplayName;
        }

        public string GetDescription()
        {
            if(_config==null)
            {
                return string.Empty;
            }
            return _config.Description;            
        }

        public ConfigDocument Configuration { get { return _config; } }
        /// <summary>
        /// Comes from the value controller set, so it is reachable only after SetAppManager has
        /// built _values.
        /// </summary>
        public GingerAppManager AppManager { get { return _values.AppManager; } }
        /// <summary>
        /// Reads the configuration's PrimaryKey member, while PrimaryKeyFieldName calls
        /// GetKeyFieldName; the two come from separate configuration members.
        /// </summary>
        public string KeyFieldName { get { return _config.PrimaryKey; } }
    }
}
