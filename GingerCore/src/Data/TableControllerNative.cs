/*
 * A table controller bound directly to one database table by name. CreateTable asks the configured
 * data connector whether the table exists and which writes it allows. It then builds an empty
 * DataTable, either from the configured fields (CodeFirst) or from an empty select on the real
 * table. GetCommandsSet builds a text SELECT plus insert, update and delete commands of the
 * table-direct kind for each allowed operation. LoadData creates the table on first use and fills
 * it through the connector. When a last-insert-ID command is configured, Add and Update write to
 * the database at once.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using GingerCore.Config;

namespace GingerCore.Data
{
    public class TableControllerNative : TableController
    {
        /// <summary>
        /// An explicitly set name overrides the TableName from configuration.
        /// </summary>
        private string _nativeTableName;
        /// <summary>
        /// These stay false until CreateTable copies the connector's answers into them.
        /// </summary>
        private bool _allowInsert;
        private bool _allowUpdate;
        private bool _allowDelete;

        /// <summary>
        /// Returns empty text when no name was set and no configuration is present.
        /// </summary>
        private string GetNativeTableName()
        {
            if (String.IsNullOrEmpty(_nativeTableName))
            {
                if (Configurated) return _config.TableName;
                                     else return String.Empty;
            }
            else return _nativeTableName;
        }

        /// <summary>
        /// In CodeFirst mode only non-calculating fields are listed. For fields Id, Name and a
        /// calculating Total on table Orders, the result is "SELECT Id, Name FROM Orders".
        /// Otherwise it selects every column. Names are inserted as-is, without quoting.
        /// </summary>
        private string CreateSelectSQL()
        {
            if (CodeFirst)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT ");
                bool empty = true;
                for(int i = 0; i < DataFields.Count; i++)
                {
                    if (!DataFields[i].IsCalculating)
                    {
                        if (!empty) sb.Append(", ");
                        sb.Append(DataFields[i].FieldName);
                        empty = false;
                    }
                }
                sb.Append(" FROM ");
                sb.Append(NativeTableName);
                return sb.ToString();
            }
            else return "SELECT *  FROM " + NativeTableName;            
        }

        protected override bool GetAllowAdd()
        {
            return _allowInsert;
        }

        protected override bool GetAllowUpdate()
        {
            return _allowUpdate;
        }

        protected override bool GetAllowDelete()
        {
            return _allowDelete;
        }

        protected override DataExchangeMode GetDataExchangeMode()
        {
            if (CodeFirst) return DataExchangeMode.tableDirectCodeFirst;
                      else return DataExchangeMode.tableDirectDataFirst;
        }

        /// <summary>
        /// Returns null before configuration. The SELECT uses text syntax with the built SQL. Each
        /// write command passes only the table name and uses table-direct syntax, and it is added
        /// only when the matching Allow property is true.
        /// </summary>
        protected override ConfigCommandSet GetCommandsSet()
        {
            if (!Configurated) return null;

            ConfigCommand selectAll = new ConfigCommand()
            {
                DisplayName = NativeTableName + " - select all",
                CommandText = CreateSelectSQL(),
                Method = CommandMethod.select,
                Syntax = CommandSyntaxType.text,
                DataConnectorID = _config.DataConnectorID
            };

            ConfigCommandSet commandSet = new ConfigCommandSet(this)
            {
                SelectCommand = selectAll
            };

            if (AllowAdd)
            {
                ConfigCommand insert = new ConfigCommand()
                {
                    DisplayName = NativeTableName + " - insert",
                    CommandText = NativeTableName,
                    Method = CommandMethod.insert,
                    Syntax = CommandSyntaxType.tableDirect,
                    DataConnectorID = _config.DataConnectorID
                };
                commandSet.InsertCommand = insert;
            }

            if (AllowUpdate)
            {
                ConfigCommand update = new ConfigCommand()
                {
                    DisplayName = NativeTableName + " - update",
                    CommandText = NativeTableName,
                    Method = CommandMethod.update,
                    Syntax = CommandSyntaxType.tableDirect,
                    DataConnectorID = _config.DataConnectorID
                };
                commandSet.UpdateCommand = update;
            }

            if (AllowDelete)
            {
                ConfigCommand delete = new ConfigCommand()
                {
                    DisplayName = NativeTableName + " - delete",
                    CommandText = NativeTableName,
                    Method = CommandMethod.delete,
                    Syntax = CommandSyntaxType.tableDirect,
                    DataConnectorID = _config.DataConnectorID
                };
                commandSet.DeleteCommand = delete;
            }

            return commandSet;
        }

        protected override void CreateTable()
        {
            // Cleared first, so that each early return below leaves the controller marked as
            // having no table.
            _tableExist = false;
            if (!Configurated) return;

            IDataConnector conn = _appManager.GetDataConnector(_config.DataConnectorID);
            if (conn == null) return;

            bool exists;
            bool allowInsert;
            bool allowUpdate;
            bool allowDelete;

            // A failed access query or a table that does not exist stops creation. On success, the
            // three flags record what the connector allows.
            if (conn.GetTableAccess(NativeTableName, out exists, out allowInsert, out allowUpdate, out allowDelete))
            {
                if (!exists) return;                
                this._allowInsert = allowInsert;
                this._allowUpdate = allowUpdate;
                this._allowDelete = allowDelete;
            }
            else return;

            // CodeFirst builds the columns and primary key from the configured field set and syncs
            // DataFields. Otherwise the structure comes from an empty table-direct select on the
            // real table.
            if (CodeFirst)
            {
                Table = DataUtils.CreateTable(_config.TableName, _config.ConfigFieldSet, _config.PrimaryKey);
                DataFields.RetrieveConfig(_config.ConfigFieldSet);
                DataFields.UpdateFromTable(Table);
            }
            else                      
            {
                ConfigCommand select = new ConfigCommand()
                {
                    DisplayName = NativeTableName + " - select empty",
                    CommandText = NativeTableName,
                    Method = CommandMethod.select,
                    Syntax = CommandSyntaxType.tableDirect,                    
                    DataConnectorID = _config.DataConnectorID
                };
                
                Table = conn.SelectTableEmpty(select);
            }            
            if (Table == null) return;

            // The controller is attached to the table before the table is marked as existing.
            DataUtils.SetTableController(Table, this);
            _tableExist = true;
        }

        /// <summary>
        /// Without configuration, one value controller is made per table column. This requires
        /// Table to be set already.
        /// </summary>
        protected override ValueControllerSet GetValueControllersForAdd()
        {
            if (!Configurated)
            {
                ValueControllerSet set = new ValueControllerSet(AppManager);
                for (int i = 0; i < Table.Columns.Count; i++)
                    set.Add(Table.Columns[i]);
                return set;
            }
            else return base.GetValueControllersForAdd();
        }

        /// <summary>
        /// Only a ConfigDataTableController is accepted. Its extended properties, such as
        /// NativeTableName or CodeFirst, are applied to this instance.
        /// </summary>
        protected override bool SetConfiguration(ConfigItem item)
        {
            _config = item as ConfigDataTableController;
            if (_config == null) return false;
            _existsConfig = true;
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }

        /// <summary>
        /// Saving is automatic exactly when the command whose ID is in GetLastInsertIDCommand
        /// exists in the configuration. It is false when there is no manager.
        /// </summary>
        protected override bool GetAutoSave()
        {            
            if (AppManager == null) return false;
            return AppManager.ConfigManager.Commands.Exists(GetLastInsertIDCommand);
        }

        [Config.Configurable]
        [PropertyDisplayName("Таблица")]
        [PropertyDescription("Название таблицы в базе данных")]
        public string NativeTableName
        {
            get { return GetNativeTableName(); }
            set { _nativeTableName = value; }
        }
        
        [Config.Configurable]
        [PropertyDisplayName("На основе полей")]
        [PropertyDescription("Формирование колонок на основе полей в конфигурации или столбцов таблицы")]
        public bool CodeFirst { get; set; }

        [Config.Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда получения добавленного ID.")]
        [PropertyDescription("Скалярная команда возвращающая последний добавленный ID в таблицу.")]
        public int GetLastInsertIDCommand { get; set; }

        /// <summary>
        /// DataLoaded is reset first, so any failure leaves it false. A missing table is created
        /// and configured only on the first load. Later loads reuse it.
        /// </summary>
        public override bool LoadData()
        {
            DataLoaded = false;
            if (!Configurated) return false;            
            if (!_tableExist)
            {
                CreateTable();
                if (!_tableExist) return false;                
                DataUtils.ConfigurateDataTable(Table, _config.ConfigFieldSet, false);                
            }            
            // in this place empty table always exist: 
            // in all events table data clear and AcceptChanges except OnLoad
            if (_config.LoadModel == DataLoadModel.onSelect || _config.LoadModel == DataLoadModel.onActivate)
            {
                // AcceptChanges after Clear leaves no pending deletions, so the following fill
                // starts from an empty, unchanged table.
                Table.Rows.Clear();
                Table.AcceptChanges();
            }
            // DataFields is refreshed from the table only when the fill succeeds.
            IDataConnector conn = _appManager.GetDataConnector(_config.DataConnectorID);
            DataLoaded = conn.Fill(this);            
            if (DataLoaded) DataFields.UpdateFromTable(Table);            
            return DataLoaded;
        }

        /// <summary>
        /// Without the last-insert-ID command, this falls back to the base behaviour. Otherwise the
        /// row is added and the whole table saved, and a failed save rejects the new row's changes.
        /// The new ID is then fetched and the row re-located through the primary key. A null ID
        /// still returns true, but with newRow set to null.
        /// </summary>
        public override bool Add(GingerContext context, out DataRow newRow)
        {
            if (!AppManager.ConfigManager.Commands.Exists(GetLastInsertIDCommand)) return base.Add(context, out newRow);
            newRow = AddValues(context, false);            
            if (newRow == null) return false;
            if (!SaveData() )
            {
                newRow.RejectChanges();
                return false;
            }
            object id = AppManager.ExecuteScalar(GetLastInsertIDCommand, new GingerContext());
            if (id == null) { newRow = null; return true; }
            newRow = Table.Rows.Find(id);
            return true;
        }

        /// <summary>
        /// When auto-save is on, the changed values are applied and the whole table is posted to
        /// the connector under NativeTableName.
        /// </summary>
        public override bool Update(DataRow row, GingerContext context)
        {
            if (!AutoSave) return base.Update(row, context);            
            UpdateValues(row, context);
            return GetDataConnector().PostTable(NativeTableName, Table, false);
        }
    }
}
