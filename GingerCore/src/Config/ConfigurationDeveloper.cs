/*
 * Keeps a DataSet mirror of the configuration items held by a ConfigurationManager, with one
 * DataTable per item type whose TargetType extended property links it back to that type. The
 * constructor gets the DataSet from the manager, stores itself in the DataSet's extended
 * properties so static helpers can recover it through GetDeveloper, and subscribes to the
 * manager's item events so that creating, updating and deleting items is written through to the
 * matching row. Values move between objects and rows by reflection over properties marked with
 * ConfigurableAttribute: PostProperties copies object to row and FillProperties copies row to
 * object. Enums are stored as Int32 and IConfigCollection values as their serialized string.
 * Column extended properties carry selection metadata used to build filtered DataViews, and
 * connectors, test runs, reference checks and refreshes are handed outward through events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Text;


namespace GingerCore.Config
{
    public class ConfigurationDeveloper
    {
        /// <summary>
        /// Keys into the ExtendedProperties of tables and columns; the static Set, Get and Contains
        /// helpers below all read and write through these names, so a rename must be made in one
        /// place only.
        /// </summary>
        private const string TargetType = "TargetType";
        private const string TargetContext = "TargetContext";
        private const string SelectingType = "SelectingType";
        private const string SelectingFile = "SelectingFile";
        /// <summary>
        /// Key under which the developer instance itself is stored on the DataSet, read back by
        /// GetDeveloper.
        /// </summary>
        private const string DeveloperLink = "Developer";

      
        /// <summary>
        /// Order matters here: the DataSet must exist before the link is added and before
        /// Localization reads it. PropertyCollection.Add throws on a duplicate key, so the produced
        /// DataSet must not already carry a developer link.
        /// </summary>
        public ConfigurationDeveloper(ConfigurationManager manager)
        {
            ConfigManager = manager;
            ConfigDataSet = ConfigManager.ProduceConfigDataSet();
            // Storing this instance on the DataSet lets static code that holds only the DataSet
            // reach the developer.
            ConfigDataSet.ExtendedProperties.Add(DeveloperLink, this);

            // From here on, item changes made through the manager are mirrored into ConfigDataSet
            // rows by the handlers below.
            ConfigManager.ItemCreating += ConfigManager_ItemCreating;
            ConfigManager.ItemUpdating += ConfigManager_ItemUpdating;
            ConfigManager.ItemUpdated += ConfigManager_ItemUpdated;
            ConfigManager.ItemDeleting += ConfigManager_ItemDeleting;
            ConfigManager.ItemPropertiesNeed += ConfigManager_ItemPropertiesNeed;
            ConfigManager.ItemConfirmDeleteNeed += ConfigManager_ItemConfirmDeleteNeed;

            Localization = new ConfigLocalization();
            Localization.ReadConfigDataset(ConfigDataSet);
        }

        public ConfigSourceType ProjectSourceType { get; set; }
        public string ProjectSourceAdress { get; set; }
        public IConfigDataAdapter ConfigDataAdapter { get; set; }

        /// <summary>
        /// Relays the manager's delete confirmation request to ItemReferenceCheck subscribers, with
        /// this developer as sender; subscribers get the same args instance the manager raised, so
        /// anything they set on it is visible to the raiser.
        /// </summary>
        void ConfigManager_ItemConfirmDeleteNeed(object sender, GingerConfigEventArgs e)
        {
            if (ItemReferenceCheck != null) ItemReferenceCheck(this, e);
        }

        /// <summary>
        /// Unlike the reference check above, the original sender is passed through rather than this
        /// developer.
        /// </summary>
        void ConfigManager_ItemPropertiesNeed(object sender, GingerConfigEventArgs e)
        {
            if (ItemPropertiesNeed != null) ItemPropertiesNeed(sender, e);
        }

        /// <summary>
        /// Locates the row by item ID in the table whose TargetType equals the item's exact runtime
        /// type. A missing row is tolerated and the delete is still accepted. DataRow.Delete
        /// removes a row still in the Added state and otherwise marks it Deleted until changes are
        /// accepted.
        /// </summary>
        void ConfigManager_ItemDeleting(object sender, GingerConfigEventArgs e)
        {
            var row = FindConfigTable(ConfigDataSet, e.Item.GetType()).Rows.Find(e.Item.ID);
            if (row != null)
            {
                row.Delete();
            }
            e.Accepted = true;
        }

        /// <summary>
        /// Copies the item's configurable properties into its existing row. Any exception raised
        /// while posting, such as a value that does not fit a column's type, rejects the update and
        /// is reported through the manager's RaiseMessageCritical.
        /// </summary>
        void ConfigManager_ItemUpdating(object sender, GingerConfigEventArgs e)
        {
            DataRow row = FindConfigTable(ConfigDataSet, e.Item.GetType()).Rows.Find(e.Item.ID);
 
            try
            {
                PostProperties(e.Item, row);
            }
            catch (System.Exception ex)
            {
                e.Accepted = false;
                (sender as ConfigurationManager).RaiseMessageCritical(ex.Message);
                return;
            }
            e.Accepted = true;
        }

        /// <summary>
        /// Fires after the manager has finished an update, so views can redraw from current data.
        /// </summary>
        void ConfigManager_ItemUpdated(object sender, GingerConfigEventArgs e)
        {
            if (ItemRefreshNeed != null) ItemRefreshNeed(sender, e);
        }

        /// <summary>
        /// A fresh row is filled from the item and then added. Where the table's primary key is ID,
        /// as ProduceConfigTable sets it, Rows.Add throws a ConstraintException for a duplicate ID,
        /// and that rejects the creation.
        /// </summary>
        void ConfigManager_ItemCreating(object sender, GingerConfigEventArgs e)
        {
            DataTable table = FindConfigTable(ConfigDataSet, e.Item.GetType());
            
            DataRow row = table.NewRow();
     
            PostProperties(e.Item, row);
      
            try
            {
                table.Rows.Add(row);
            }
            catch (System.Exception ex)
            {
                e.Accepted = false;
                (sender as ConfigurationManager).RaiseMessageCritical(ex.Message);
                return;
            }
            e.Accepted = true;
        }

        public ConfigurationManager ConfigManager { get; private set; }
        public ConfigLocalization Localization { get; private set; }
        public DataSet ConfigDataSet { get; private set; }
        /// <summary>
        /// Tables are matched by name here, not by TargetType. Merge with preserveChanges true
        /// keeps pending local values when rows with the same primary key meet. If the external set
        /// has no table of that name, nothing changes.
        /// </summary>
        public void MergeConfigTable(DataTable configTable, DataSet externalDS)
        {
            if (externalDS.Tables.Contains(configTable.TableName))
            {
                configTable.Merge(externalDS.Tables[configTable.TableName], true);
            }
        }

        /// <summary>
        /// Only tables already present in ConfigDataSet are merged; tables that exist only in
        /// externalDS are ignored.
        /// </summary>
        public void MergeConfigurations(DataSet externalDS)
        {
            for (int i = 0; i < ConfigDataSet.Tables.Count; i++)
            {
                MergeConfigTable(ConfigDataSet.Tables[i], externalDS);
            }
        }

        /// <summary>
        /// Dispatches to the collection wrapper registered for exactly this type and returns null
        /// for unregistered types.
        /// </summary>
        public ConfigItem NewItem(System.Type configType, GingerContext context=null)
        {
            if (ConfigManager.CollectionWrappersDict.ContainsKey(configType))
            {
                return ConfigManager.CollectionWrappersDict[configType].NewItem(context);
            }
            
            return null;
        }

        public ConfigItem GetItem(DataRow configRow)
        {
            // The row's table TargetType picks the wrapper. A table without that property yields
            // typeof(object), which normally has no wrapper, so the result is null.
            Type configType = GetTargetType(configRow.Table);
            
            if (ConfigManager.CollectionWrappersDict.ContainsKey(configType))
            {
                // The ID cell is unboxed as int, so the column must hold Int32 values.
                return ConfigManager.CollectionWrappersDict[configType].Find((int)configRow["ID"]);
            }
            return null;
        }

        /// <summary>
        /// Same type lookup as GetItem, but the wrapper's Edit receives the whole row instead of an
        /// ID.
        /// </summary>
        public ConfigItem EditItem(DataRow configRow)
        {
            Type configType = GetTargetType(configRow.Table);
            if (ConfigManager.CollectionWrappersDict.ContainsKey(configType))
            {
                return ConfigManager.CollectionWrappersDict[configType].Edit(configRow);
            }
            return null;
        }

        /// <summary>
        /// Returns null when no table exists for the exact type or no row has this key. itemID must
        /// match the primary key column type for Rows.Find to hit.
        /// </summary>
        public ConfigItem EditItem(System.Type configType, object itemID)
        {
            DataTable table = FindConfigTable(ConfigDataSet, configType);
            if (table == null) return null;
           
            DataRow row = table.Rows.Find(itemID);
            if (row == null) return null;

            return EditItem(row);
        }

        /// <summary>
        /// Commands are looked up in the manager's Commands collection, not through a table. itemID
        /// must be a boxed int because of the cast. Nothing is raised when the command is unknown
        /// or there are no subscribers.
        /// </summary>
        public void EditCommandDefinition(object itemID)
        {
            ConfigItem ci = ConfigManager.Commands.Find((int)itemID);
            if (ci == null) return;

            if (CommandDefinitionNeed != null)
            {
                CommandDefinitionNeed(this, new GingerConfigEventArgs(ci));
            }
        }

        /// <summary>
        /// Only the manager is called; the row side is handled by ConfigManager_ItemDeleting when
        /// the manager raises ItemDeleting.
        /// </summary>
        public bool DeleteItem(ConfigItem item)
        {
            return ConfigManager.DeleteItem(item);
        }

        /// <summary>
        /// Writes the item back into its existing row only; new rows are added by ImportConfigItem
        /// or the creating handler. errorMessage is set on every path and is empty on success. The
        /// row is left with pending changes, with no AcceptChanges.
        /// </summary>
        public bool SaveItemChanges(ConfigItem item, out string errorMessage)
        {
            System.Type configType = item.GetType();

            DataTable table = FindConfigTable(ConfigDataSet, configType);
            if (table == null)
            {
                errorMessage = "Tables for " + configType.Name + " not found";
                return false;
            }

            DataRow row = table.Rows.Find(item.ID);
            if (row == null)
            {
                errorMessage = "Data row for " + item.DisplayName + " not found";
                return false;
            }

            PostProperties(item, row);

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Reverse direction of SaveItemChanges: it reloads the object from its row and discards
        /// in-memory edits not yet posted. DBNull cells leave the matching properties as they were,
        /// because FillProperties skips them.
        /// </summary>
        public bool RejectItemChanges(ConfigItem item)
        {
            System.Type configType = item.GetType();

            DataTable table = FindConfigTable(ConfigDataSet, configType);
            if (table == null)
            {
                return false;
            }

            DataRow row = table.Rows.Find(item.ID);
            if (row == null)
            {
                return false;
            }

            FillProperties(item, row);

            return true;
        }

        /// <summary>
        /// Pushes the current DataSet contents into the manager.
        /// </summary>
        public void FillConfiguration()
        {
            ConfigManager.ReadConfigDataSet(ConfigDataSet);
        }

        /// <summary>
        /// A type that has its own table is answered directly. Otherwise the items of each
        /// table-backed child type are concatenated. For example, a base type with no table and two
        /// subclasses that each have a table returns the items of both subclasses, in the order
        /// GetChildTypes lists them.
        /// </summary>
        public ConfigItem[] GetConfigItemsByConfigType(System.Type configType)
        {
            if (IsConfigTypeTableBased(configType))
            {
                return ConfigManager.GetConfigItemsOfType(configType, true);
            }

            List<ConfigItem> list = new List<ConfigItem>();

            System.Type[] subsArray = ReflectionUtils.GetChildTypes(configType, true);

            for (int i = 0; i < subsArray.Length; i++)
            {
                if (IsConfigTypeTableBased(subsArray[i]))
                {
                    list.AddRange(ConfigManager.GetConfigItemsOfType(subsArray[i], true));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Table based means some table's TargetType equals exactly this type; a subclass of a
        /// table-backed type does not count.
        /// </summary>
        public bool IsConfigTypeTableBased(System.Type configType)
        {
            return GetDataTableForSelect(configType, ConfigDataSet) != null;
        }

        /// <summary>
        /// A null value gives an empty string. For configurable properties whose target type
        /// derives from ConfigItem, the value is treated as an item ID and formatted by
        /// ConfigIDFormatter. ConfigComponentPropertiesSet values go through
        /// PropertiesSetFormatter. Everything else uses ToString.
        /// </summary>
        public string GetPropertyValueDisplayName(PropertyInfo info, object propertyValue)
        {
            if (propertyValue == null) return string.Empty;

            if (ReflectionUtils.AttributeExists(info, typeof(ConfigurableAttribute)))
            {
                System.Type propertyType = ConfigurationManager.GetTargetPropertyType(info);
                if (propertyType.IsSubclassOf(typeof(ConfigItem)))
                {
                    ConfigIDFormatter formatter = new ConfigIDFormatter(this, propertyType, false);
                    return formatter.GetDisplayValue(propertyValue);
                }

                if (propertyType.Equals(typeof(ConfigComponentPropertiesSet)))
                {
                    PropertiesSetFormatter propertiesSetFormatter = new PropertiesSetFormatter();
                    return propertiesSetFormatter.GetDisplayValue(propertyValue);
                }
            }

            return propertyValue.ToString();
        }

        /// <summary>
        /// Produces one column per DBReflected property. The name comes from PropertyDataName and
        /// the type is the full CLR type name as text, for example "System.Int32" for an int
        /// property.
        /// </summary>
        public NativeInfoColumn[] GetRequiedNativeInfoColumn(System.Type objectType)
        {
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(objectType, typeof(DBReflectedAttribute));
            List<NativeInfoColumn> list = new List<NativeInfoColumn>();

            for (int i = 0; i < pinfos.Length; i++)
            {
                string dataName = ReflectionUtils.PropertyDataName(pinfos[i]);
                NativeInfoColumn column = new NativeInfoColumn() { ColumnName = dataName, DataType = pinfos[i].PropertyType.ToString() };
                list.Add(column);
            }

            return list.ToArray();
        }


        /// <summary>
        /// Primary columns are kept in full and in order. An additional column is appended only
        /// when no column already in the list has the same name, ignoring case under the current
        /// culture. Example: primary {ID, Name} and additional {name, Code} give {ID, Name, Code}.
        /// Because the list grows as it goes, a repeated name within the additional array is also
        /// added once only, while repeats inside the primary array are kept.
        /// </summary>
        public NativeInfoColumn[] JoinNativeInfoColumns(NativeInfoColumn[] primaryArray, NativeInfoColumn[] additionalArray)
        {
            List<NativeInfoColumn> list = new List<NativeInfoColumn>();
            list.AddRange(primaryArray);
            for (int i = 0; i < additionalArray.Length; i++)
            {
                bool addReq = true;
                for (int j = 0; j < list.Count; j++)
                {
                    
                    // Each candidate is compared against the growing list, so the cost is
                    // quadratic in the column count.
                    if (list[j].ColumnName.Equals(additionalArray[i].ColumnName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        addReq = false;
                        break;
                    }
                }
                if (addReq) list.Add(additionalArray[i]);
            }
            return list.ToArray();
        }

 
        /// <summary>
        /// ConfigDataTableController derives from ConfigDataSingleController, so the table case is
        /// tested first. It uses the detected select command, or a tableDirect select on TableName
        /// with the controller's connector. Other controllers use their single-row select command.
        /// </summary>
        public NativeInfoColumn[] GetRequiedNativeInfoColumns(ConfigDataSingleController configController)
        {
            ConfigCommand selectCommand;

            //for table controller the select commands are different and selecting by default ID
            if (configController is ConfigDataTableController)
            {
                selectCommand = (configController as ConfigDataTableController).DetectSelectCommand();
                //try to get default selecting command
                if (selectCommand == null) selectCommand = new ConfigCommand() { CommandText = (configController as ConfigDataTableController).TableName, Method= CommandMethod.select, Syntax = CommandSyntaxType.tableDirect, DataConnectorID = configController.DataConnectorID };
            }
            else selectCommand = configController.GetSelectRowCommand();

            NativeInfoColumn[] primaryArray;

            // With no command or no connector the native part is empty, and only reflected columns
            // can contribute.
            if (selectCommand == null) primaryArray = new NativeInfoColumn[0];
            else
            {
                IDataConnector connector = GetDataConnector(selectCommand.DataConnectorID);

                if (connector == null) primaryArray = new NativeInfoColumn[0];
                else primaryArray = connector.GetNativeInfoColumns(selectCommand);
            }
           
            if (string.IsNullOrEmpty(configController.ControllerTypeName)) return primaryArray;
            
            // Type.GetType returns null for names it cannot resolve, for instance a name that is
            // not assembly-qualified outside the calling assembly and mscorlib. The result then
            // falls back to the native columns only.
            System.Type configType = System.Type.GetType(configController.ControllerTypeName);
            if (configType == null) return primaryArray;
            
            // The controller type's DBReflected columns are merged after the native ones, so
            // native names win on a case-insensitive clash.
            var additionalArray = GetRequiedNativeInfoColumn(configType);

            return JoinNativeInfoColumns(primaryArray, additionalArray);
        }

        /// <summary>
        /// Asks the connector for the command's parameters; an unresolved connector gives an empty
        /// array.
        /// </summary>
        public NativeInfoParameter[] GetReqiuedNativeInfoParameters(ConfigCommand cmd)
        {
            IDataConnector connector = GetDataConnector(cmd.DataConnectorID);
            if (connector == null) return new NativeInfoParameter[0];
            return connector.GetNativeInfoParameters(cmd);
        }

        /// <summary>
        /// Both controller branches end in GetRequiedNativeInfoColumns, which itself separates
        /// table controllers from single-row ones. Commands are matched by exact type only. Any
        /// other item yields an empty array. The column and parameter arrays are returned through
        /// array covariance as NativeInfo[].
        /// </summary>
        public NativeInfo[] GetReqiedNativeInfo(ConfigItem item)
        {
            System.Type itemType = item.GetType();
            if (ReflectionUtils.IsTypeOrSubClass(itemType, typeof(ConfigDataSingleController), typeof(ConfigDataTableController)))
            {
                return GetRequiedNativeInfoColumns(item as ConfigDataSingleController);
            }
            if (ReflectionUtils.IsTypeOrSubClass(itemType, typeof(ConfigDataTableController), null))
            {
                return GetRequiedNativeInfoColumns(item as ConfigDataTableController);
            }
            if (itemType.Equals(typeof(ConfigCommand)))
            {
                return GetReqiuedNativeInfoParameters(item as ConfigCommand);
            }
            return new NativeInfo[0];
        }
        
        /// <summary>
        /// No lookup happens here: the request is raised synchronously and whatever a handler
        /// stored in Connector is returned. The result is null when there is no subscriber or no
        /// handler sets it.
        /// </summary>
        public IDataConnector GetDataConnector(int id)
        {
            DataConnectorEventArgs dce = new DataConnectorEventArgs(id);
            if (DataConnectorRequied != null) DataConnectorRequied(this, dce);
            return dce.Connector;
        }

        /// <summary>
        /// itemID is unboxed as int. Nothing happens when the item is not found or nobody listens
        /// to ItemTest.
        /// </summary>
        public void RunItem(System.Type configType, object itemID)
        {
            ConfigItem item = ConfigManager.Find(configType, (int)itemID);
            if (item == null) return;
   
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item);
            if (ItemTest != null)
            {
                ItemTest(this, eventArgs);
            }
        }

        /// <summary>
        /// Hands the table to ViewConfigTable subscribers, if any.
        /// </summary>
        public void RaiseViewConfigTableEvent(DataTable tbl)
        {
            if (ViewConfigTable != null)
            {
                ViewConfigTable(this, new DataTableEventArgs(tbl));
            }
        }
        
        public event EventHandler<GingerConfigEventArgs> ItemTest;
        public event EventHandler<GingerConfigEventArgs> ItemPropertiesNeed;
        public event EventHandler<GingerConfigEventArgs> ItemReferenceCheck;
        public event EventHandler<GingerConfigEventArgs> ItemRefreshNeed;
        public event EventHandler<DataTableEventArgs> ViewConfigTable;
        public event EventHandler<DataConnectorEventArgs> DataConnectorRequied;
        public event EventHandler<GingerConfigEventArgs> CommandDefinitionNeed;

        /// <summary>
        /// Upserts into the ConfigurationProperties table, which must exist and have its primary
        /// key on the name column for Find to work. Access is positional: column 0 holds the name
        /// and column 1 the value. Calling it twice with "X", first with 5 and then with 7, leaves
        /// one row holding 7.
        /// </summary>
        public void SetConfigurationProperty(string propertyName, object propertyValue)
   
        {
            DataTable table = ConfigDataSet.Tables["ConfigurationProperties"];
            DataRow row = table.Rows.Find(propertyName);
            if (row == null)
            {
                row = table.NewRow();
                row[0] = propertyName;
                row[1] = propertyValue;
                table.Rows.Add(row);
            }
            else
            {
                row[1] = propertyValue;
            }
        }

        /// <summary>
        /// The name is written both to the DataSet and to the manager so that the two agree.
        /// </summary>
        public void SetConfigurationName(string configName)
        {
            SetConfigurationProperty(ConfigurationManager.CONFIG_NAME, configName);
            ConfigManager.ConfigurationName = configName;
        }


        /// <summary>
        /// The version is stored as an int in the table but as its string form on the manager.
        /// </summary>
        public void SetConfigurationVersion(int configVersion)
        {
            SetConfigurationProperty(ConfigurationManager.CONFIG_VERSION, configVersion);
            ConfigManager.ConfigurationVersion = configVersion.ToString();
        }

        public void SetRequiedApplicationVersion(string version)
        {
            SetConfigurationProperty(ConfigurationManager.APP_VERSION, version);
            ConfigManager.RequiedApplicationVersion = version;
        }


        /// <summary>
        /// Stored only in the properties table; the manager is not updated.
        /// </summary>
        public void SetConfigurationUser(string configUser)
        {
            SetConfigurationProperty("ConfigurationUser", configUser);
        }

        /// <summary>
        /// Like the user, this value is written only into the properties table.
        /// </summary>
        public void SetConfigurationPass(string configPass)
        {
            SetConfigurationProperty("ConfigurationPass", configPass);
        }


        /// <summary>
        /// Copies every configurable property of the manager's runtime type into the properties
        /// table, keyed by property name, upserting each one.
        /// </summary>
        public void RetriveConfigurationProperties()
        {
            PropertyInfo[] properties = ReflectionUtils.ExtractPropertiesByAttribute(ConfigManager.GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < properties.Length; i++)
            {
                SetConfigurationProperty(properties[i].Name, properties[i].GetValue(ConfigManager));
            }
        }

        /// <summary>
        /// False when the exact type has no table or no row carries the item's ID.
        /// </summary>
        public bool ItemExists(ConfigItem item)
        {
            DataTable table = FindConfigTable(ConfigDataSet, item.GetType());
            if (table == null) return false;
            if (table.Rows.Find(item.ID) == null) return false;
            return true;
        }


        /// <summary>
        /// Insert only: an existing row is left untouched and false is returned, as it is when no
        /// table exists for the type. True means a new row was posted and added.
        /// </summary>
        public bool ImportConfigItem(ConfigItem item)
        {
            DataTable table = FindConfigTable(ConfigDataSet, item.GetType());
            if (table == null) return false;
            DataRow row = table.Rows.Find(item.ID);
            if (row == null)
            {
                row = table.NewRow();
                PostProperties(item, row);
                table.Rows.Add(row);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the schema for one ConfigItem type: the table is named after the type and tagged
        /// with it through TargetType, and read-only properties are skipped. The primary key is
        /// taken from Columns["ID"], so the type needs a writable configurable property named ID.
        /// </summary>
        public static DataTable ProduceConfigTable(System.Type configType)
        {
            if (configType.IsSubclassOf(typeof(ConfigItem)) == false)
            {
                throw new Exception("Only configuration types supported");
            }

            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(configType, typeof(ConfigurableAttribute));
            DataTable table = new DataTable(configType.Name);
            SetTargetType(table, configType);
            for (int i = 0; i < pinfos.Length; i++)
            {
                PropertyInfo currentInfo = pinfos[i];
                if (currentInfo.CanWrite == false) continue;
                
                if (currentInfo.PropertyType.IsEnum)
                {
                    // Enums become Int32 columns that hold the numeric member value, for example 2
                    // for a member declared as 2. PostProperties and FillProperties cast to and
                    // from int to match.
                    DataColumn enumColumn = new DataColumn(currentInfo.Name, typeof(System.Int32));
                    SetTargetType(enumColumn, currentInfo.PropertyType);
                    SetTargetContext(enumColumn, ConfigurationManager.GetContextConfig(currentInfo));
                    table.Columns.Add(enumColumn);
                    continue;
                }

                // Collections are stored as text through their SerializeString, with the element
                // type kept as TargetType.
                if (ReflectionUtils.InterfaceImplemented(currentInfo.PropertyType, typeof(IConfigCollection)))
                {
                    DataColumn column = new DataColumn(currentInfo.Name, typeof(System.String));
                    SetTargetType(column, ConfigurationManager.GetTargetPropertyType(currentInfo));
                    SetTargetContext(column, ConfigurationManager.GetContextConfig(currentInfo));
                    table.Columns.Add(column);
                    continue;
                }

                // Other properties keep their own CLR type, so cell values must be assignable to
                // that type.
                DataColumn newColumn = new DataColumn(currentInfo.Name, currentInfo.PropertyType);
                SetTargetType(newColumn, ConfigurationManager.GetTargetPropertyType(currentInfo));
                SetTargetContext(newColumn, ConfigurationManager.GetContextConfig(currentInfo));

                System.Type selectType = ConfigurationManager.GetSelectingType(currentInfo);
                // A null selecting type removes the key, so ContainsSelectingType reports false
                // for columns without one.
                SetSelectingType(newColumn, selectType);

                string fileMask = ConfigurationManager.GetSelectingFile(currentInfo);
                // The file mask key is only added when the mask is non-empty; otherwise
                // GetSelectingFile returns empty anyway.
                if(!String.IsNullOrEmpty(fileMask))
                    SetSelectingFile(newColumn,fileMask);

                table.Columns.Add(newColumn);
            }
            table.PrimaryKey = new DataColumn[] { table.Columns["ID"] };
            return table;
        }

        /// <summary>
        /// Returns the column with the property's name, or adds one using the same type mapping as
        /// ProduceConfigTable but without any extended metadata. A column added to a table that
        /// already has rows starts with the column default in those rows.
        /// </summary>
        public static DataColumn ColumnByProperty(DataTable configTable, PropertyInfo pInfo)
        {
            int index = configTable.Columns.IndexOf(pInfo.Name);
            if (index < 0)
            {
                if (pInfo.PropertyType.IsEnum)
                {
                    DataColumn enumColumn = new DataColumn(pInfo.Name, typeof(System.Int32));
                    configTable.Columns.Add(enumColumn);
                    return enumColumn;
                }

                if (ReflectionUtils.InterfaceImplemented(pInfo.PropertyType, typeof(IConfigCollection)))
                {
                    DataColumn column = new DataColumn(pInfo.Name, typeof(System.String));
                    configTable.Columns.Add(column);
                    return column;
                }

                DataColumn newColumn = new DataColumn(pInfo.Name, pInfo.PropertyType);
                configTable.Columns.Add(newColumn);
                return newColumn;
            }

            return configTable.Columns[index];
        }

        /// <summary>
        /// Overwrites the key when present and adds it otherwise, so repeated calls keep a single
        /// entry.
        /// </summary>
        public static void SetTargetType(DataColumn column, System.Type t)
        {
            if (column.ExtendedProperties.Contains(TargetType))
            {
                column.ExtendedProperties[TargetType] = t;
            }
            else
            {
                column.ExtendedProperties.Add(TargetType, t);
            }
        }

        public static void SetTargetType(DataTable table, System.Type t)
        {
            if (table.ExtendedProperties.Contains(TargetType))
            {
                table.ExtendedProperties[TargetType] = t;
            }
            else
            {
                table.ExtendedProperties.Add(TargetType, t);
            }
        }

        /// <summary>
        /// Falls back to typeof(object) rather than null, so callers can use Equals or IsSubclassOf
        /// on the result without a null check. A stored value that is not a Type still yields null
        /// through the as cast.
        /// </summary>
        public static System.Type GetTargetType(DataColumn column)
        {
            if (column.ExtendedProperties.Contains(TargetType))
            {
                return column.ExtendedProperties[TargetType] as System.Type;
            }
            return typeof(System.Object);
        }

        /// <summary>
        /// Table variant with the same typeof(object) fallback; FindConfigTable and the select
        /// helpers compare against this value.
        /// </summary>
        public static System.Type GetTargetType(DataTable table)
        {
            if (table.ExtendedProperties.Contains(TargetType))
            {
                return table.ExtendedProperties[TargetType] as System.Type;
            }
            return typeof(System.Object);
        }

        /// <summary>
        /// The stored text is a row filter template whose context placeholders are substituted
        /// later by GingerContext.ReplaceContextByValues.
        /// </summary>
        public static void SetTargetContext(DataColumn column, string filterString)
        {
            if (column.ExtendedProperties.Contains(TargetContext))
            {
                column.ExtendedProperties[TargetContext] = filterString;
            }
            else
            {
                column.ExtendedProperties.Add(TargetContext, filterString);
            }
        }

        /// <summary>
        /// Empty when absent; the stored value is converted with ToString.
        /// </summary>
        public static string GetTargetContext(DataColumn column)
        {
            if (column.ExtendedProperties.Contains(TargetContext))
            {
                return column.ExtendedProperties[TargetContext].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Setting null clears the entry instead of storing null, so presence of the key always
        /// means a type is set.
        /// </summary>
        public static void SetSelectingType(DataColumn column, System.Type t)
        {
            if (t == null)
            {
                if (column.ExtendedProperties.Contains(SelectingType))
                {
                   column.ExtendedProperties.Remove(SelectingType);
                }
                return;
            }

            if (column.ExtendedProperties.Contains(SelectingType))
            {
                column.ExtendedProperties[SelectingType] = t;
            }
            else
            {
                column.ExtendedProperties.Add(SelectingType, t);
            }
        }

        /// <summary>
        /// Null when absent, unlike GetTargetType, which falls back to object.
        /// </summary>
        public static System.Type GetSelectingType(DataColumn column)
        {
            if (column.ExtendedProperties.Contains(SelectingType))
            {
                return column.ExtendedProperties[SelectingType] as System.Type;
            }
            return null;
        }

        /// <summary>
        /// Tests presence only, without reading the value.
        /// </summary>
        public static bool ContainsSelectingType(DataColumn column)
        {
            return column.ExtendedProperties.Contains(SelectingType);
        }

        /// <summary>
        /// Stores the file mask used when a value is picked from a file.
        /// </summary>
        public static void SetSelectingFile(DataColumn column, string filter)
        {
            if (column.ExtendedProperties.Contains(SelectingFile))
            {
                column.ExtendedProperties[SelectingFile] = filter;
            }
            else
            {
                column.ExtendedProperties.Add(SelectingFile, filter);
            }
        }

        /// <summary>
        /// Empty when absent; the stored value is converted with ToString.
        /// </summary>
        public static string GetSelectingFile(DataColumn column)
        {
            if (column.ExtendedProperties.Contains(SelectingFile))
            {
                return column.ExtendedProperties[SelectingFile].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Tests presence only, mirroring ContainsSelectingType.
        /// </summary>
        public static bool ContainsSelectingFile(DataColumn column)
        {
            return column.ExtendedProperties.Contains(SelectingFile);
        }

        /// <summary>
        /// Reverse of the constructor's link; null for DataSets that were not produced through a
        /// developer.
        /// </summary>
        public static ConfigurationDeveloper GetDeveloper(System.Data.DataSet configDataset)
        {
            if (configDataset.ExtendedProperties.Contains(DeveloperLink))
            {
                return (configDataset.ExtendedProperties[DeveloperLink] as ConfigurationDeveloper);
            } 
            return null;
        }

        /// <summary>
        /// The table is chosen by the column's TargetType, and the column's TargetContext becomes
        /// the row filter after context substitution. context must not be null. A filter that the
        /// DataView rejects falls back to an empty filter, so all rows are shown instead of an
        /// exception.
        /// </summary>
        public static DataView GetDataViewForSelect(DataColumn configColumn,GingerContext context)
        {
            DataTable configTable = GetDataTableForSelect(configColumn);
            if (configTable == null) return null;
            DataView view = new DataView(configTable);

            string sourceContext = context.ReplaceContextByValues(GetTargetContext(configColumn));
            try
            {
                view.RowFilter = sourceContext;
            }
            catch
            {
                view.RowFilter = string.Empty;
            }
      
            return view;
        }

        /// <summary>
        /// Only columns whose target derives from ConfigItem are served. The search covers the
        /// column's own DataSet, so the column must belong to a table inside a DataSet. The first
        /// table with an exactly matching TargetType wins.
        /// </summary>
        public static DataTable GetDataTableForSelect(DataColumn configColumn)
        {
            System.Type t = GetTargetType(configColumn);
            if (!t.IsSubclassOf(typeof(ConfigItem)))
            {
                return null;
            }
            DataSet ds = configColumn.Table.DataSet;
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                if (GetTargetType(ds.Tables[i]).Equals(t))
                {
                    return ds.Tables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Exact type match, first hit wins. An item of a subclass whose table is registered only
        /// for its base type finds nothing and gets null.
        /// </summary>
        public static DataTable FindConfigTable(DataSet configDataset, System.Type configType)
        {
            for (int i = 0; i < configDataset.Tables.Count; i++)
            {
                if (GetTargetType(configDataset.Tables[i]).Equals(configType))
                {
                    return configDataset.Tables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on table name, ignoring case under the current culture, and returns the first
        /// hit.
        /// </summary>
        public static DataTable FindConfigTable(DataSet configDataset, string tableName)
        {
            for (int i = 0; i < configDataset.Tables.Count; i++)
            {
                if (configDataset.Tables[i].TableName.Equals(tableName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return configDataset.Tables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the column-based overload, except that the filter template is passed in
        /// explicitly instead of being read from a column.
        /// </summary>
        public static DataView GetDataViewForSelect(System.Type configType, DataSet configDataset, string selectTemplate, GingerContext context)
        {
            DataTable configTable = GetDataTableForSelect(configType, configDataset);
            if (configTable == null) return null;
            DataView view = new DataView(configTable);

            string sourceContext = context.ReplaceContextByValues(selectTemplate);
            try
            {
                view.RowFilter = sourceContext;
            }
            catch
            {
                view.RowFilter = string.Empty;
            }

            return view;
        }


        /// <summary>
        /// Same exact-type, first-match search as FindConfigTable by type.
        /// </summary>
        public static DataTable GetDataTableForSelect(System.Type configType, DataSet configDataSet)
        {
            for (int i = 0; i < configDataSet.Tables.Count; i++)
            {
                if (GetTargetType(configDataSet.Tables[i]).Equals(configType))
                {
                    return configDataSet.Tables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Upserts the item's row, adding any missing columns through ColumnByProperty. The table
        /// must have a primary key. AcceptChanges then commits the row, so it ends up Unchanged
        /// rather than Added or Modified. False is returned only when AcceptChanges throws.
        /// </summary>
        public static bool WriteItemToTable(DataTable configTable, ConfigItem ci)
        {
            DataRow dr = configTable.Rows.Find(ci.ID);
            if (dr == null)
            {
                dr = configTable.NewRow();
                // The key is set before Rows.Add because adding enforces the primary key
                // constraint.
                dr[configTable.PrimaryKey[0]] = ci.ID;
                configTable.Rows.Add(dr);
            }
            
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(ci.GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                DataColumn column = ColumnByProperty(configTable, pinfos[i]);

                // The key column was already filled above; writing it again would re-key the row.
                if (configTable.PrimaryKey[0].Equals(column)) continue;

                if (pinfos[i].PropertyType.IsEnum)
                {
                    // Enums are written as their int value to match Int32 columns.
                    dr[column] = (int)pinfos[i].GetValue(ci, null);
                    continue;
                }

                if (ReflectionUtils.InterfaceImplemented(pinfos[i].PropertyType, typeof(IConfigCollection)))
                {
                    IConfigCollection iCol = pinfos[i].GetValue(ci, null) as IConfigCollection;
                    // Collections are written as their serialized string.
                    dr[column] = iCol.SerializeString;
                    continue;
                }

                dr[column] = pinfos[i].GetValue(ci, null);
            }

            try
            {
                dr.AcceptChanges();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies row values onto the object. Properties without a same-named column, and DBNull
        /// cells, are skipped, so those properties keep their current values. Other read-only
        /// properties are skipped too, except collections.
        /// </summary>
        public static void FillProperties(ConfigItem ci, DataRow configRow)
        {
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(ci.GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                if (configRow.Table.Columns.IndexOf(pinfos[i].Name) >= 0)
                {
                    if (configRow[pinfos[i].Name].Equals(DBNull.Value)) continue;

                    if (pinfos[i].PropertyType.IsEnum)
                    {
                        if (pinfos[i].CanWrite)
                        {
                            // The cell must hold an Int32, because the boxed value is unboxed as
                            // int before being assigned to the enum property.
                            pinfos[i].SetValue(ci, (int)configRow[pinfos[i].Name], null);
                        }
                        continue;
                    }

                    // The existing collection instance is reloaded through SerializeString, so the
                    // property itself does not need a setter.
                    if (ReflectionUtils.InterfaceImplemented(pinfos[i].PropertyType, typeof(IConfigCollection)))
                    {
                        string val = configRow[pinfos[i].Name].ToString();
                        IConfigCollection iCol = pinfos[i].GetValue(ci) as IConfigCollection;
                        iCol.SerializeString = val;
                        continue;
                    }

                    if (pinfos[i].CanWrite)
                    {
                        if (pinfos[i].PropertyType.Equals(typeof(bool)))
                        {
                            // Bool and int go through ValueUtils converters with defaults of false
                            // and 0, so text or other numeric cells are accepted.
                            pinfos[i].SetValue(ci, ValueUtils.ValueAsBool(configRow[pinfos[i].Name], false));
                        }
                        else
                        {
                            if (pinfos[i].PropertyType.Equals(typeof(int)))
                            {
                                pinfos[i].SetValue(ci, ValueUtils.ValueAsInteger(configRow[pinfos[i].Name],0));
                            }
                            else
                            {
                                // Any other type is assigned the raw cell value, so the column
                                // type must match the property type.
                                pinfos[i].SetValue(ci, configRow[pinfos[i].Name], null);
                            }
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies object values into a row but only for columns that already exist; unlike
        /// WriteItemToTable, no columns are created. CanWrite is not checked because properties are
        /// only read here.
        /// </summary>
        public static void PostProperties(ConfigItem ci, DataRow configRow)
        {
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(ci.GetType(), 
                                                                                typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                if (configRow.Table.Columns.IndexOf(pinfos[i].Name) >= 0)
                {
                    if (pinfos[i].PropertyType.IsEnum)
                    {
                        configRow[pinfos[i].Name] = (int)pinfos[i].GetValue(ci, null);
                        continue;
                    }

                    if (ReflectionUtils.InterfaceImplemented(pinfos[i].PropertyType, typeof (IConfigCollection)))
                    {
                        IConfigCollection iCol = pinfos[i].GetValue(ci, null) as IConfigCollection;    
                        configRow[pinfos[i].Name] = iCol.SerializeString;
                        continue;
                    }

                    // A null property value is replaced by GetDefaultValueOfType for the property
                    // type, with string.Empty as the fallback argument, instead of being written
                    // as null.
                    if (pinfos[i].GetValue(ci, null) == null)
                    {
                        configRow[pinfos[i].Name] =
                            ConfigurationManager.GetDefaultValueOfType(pinfos[i].PropertyType, string.Empty);

                    }
                    else
                    {
                        configRow[pinfos[i].Name] = pinfos[i].GetValue(ci, null);
                    }
                }
            }
        }
      

        /// <summary>
        /// Returns the column's TargetContext with context values substituted; context must not be
        /// null.
        /// </summary>
        public static string GetSourceTypeName(DataColumn configColumn, GingerContext context)
        {
            
            string filterString = GetTargetContext(configColumn);
            filterString = context.ReplaceContextByValues(filterString);

            return filterString;
        }

        /// <summary>
        /// A null id gives an empty string. The first table whose TargetType matches exactly is
        /// searched, and the row's DisplayName is returned, so that table needs a DisplayName
        /// column. If the row or the table is missing, the id's text is returned, for example "7"
        /// for an unknown 7.
        /// </summary>
        public static string GetItemDisplayName(DataSet configDataset, System.Type configType, object id)
        {
            if (id == null) return string.Empty;
            
            for (int i = 0; i < configDataset.Tables.Count; i++)
            {
                if (GetTargetType(configDataset.Tables[i]).Equals(configType))
                {
                    DataRow row = configDataset.Tables[i].Rows.Find(id); 
                    if (row != null)
                    {
                        return row["DisplayName"].ToString();
                    }
                    else
                    {
                        return id.ToString();
                    }
                }
            }

            return id.ToString();
        }

        //legal collections - ConfigIDCollections
        public static string GetCollectionIdDisplayName(DataSet configDataset, System.Type configType, string idCollectionString)
        {
            // Names are joined with "; ". Example: ids 3 and 9 whose rows are named A and B give
            // "A; B", while an unknown 9 gives "A; 9".
            int[] arr = ConfigIDCollection.ParseSerializeString(idCollectionString);
            StringBuilder cString = new StringBuilder();
            for(int i=0;i<arr.Length;i++)
            {
                if (i > 0) cString.Append(@"; ");
                cString.Append(GetItemDisplayName(configDataset, configType, arr[i]));
            }
            return cString.ToString();
        }

        /// <summary>
        /// Instance shortcut that resolves names against this developer's own DataSet.
        /// </summary>
        public string GetCollectionDisplayText(ConfigIDCollection collection)
        {
            return GetCollectionIdDisplayName(ConfigDataSet, collection.ConfigType, collection.SerializeString);
        }

        /// <summary>
        /// Every ID must resolve through the manager. Checking stops at the first unresolved ID,
        /// and an empty collection counts as valid.
        /// </summary>
        public bool CheckCollection(ConfigIDCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                ConfigItem csi = ConfigManager.Find(collection.ConfigType, collection[i]); 
                if (csi == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses two passes: invalid IDs are collected first and deleted afterwards, because
        /// deleting inside the index loop would shift later entries and skip some of them.
        /// </summary>
        public void RemoveInvalidID(ConfigIDCollection collection)
        {
            List<int> invalidIDs = new List<int>();
            
            for (int i = 0; i < collection.Count; i++)
            {
                ConfigItem csi = ConfigManager.Find(collection.ConfigType, collection[i]);
                if (csi == null)
                {
                    invalidIDs.Add(collection[i]);
                }
            }

            for (int i = 0; i < invalidIDs.Count; i++)
            {
                collection.Delete(invalidIDs[i]);
            }
        }

    }
}
