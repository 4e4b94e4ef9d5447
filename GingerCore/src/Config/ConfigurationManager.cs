/*
 * Holds a whole application configuration in memory, as typed collections of configuration items
 * plus scalar settings marked with the Configurable attribute, and moves it to and from ADO.NET
 * DataSets. Work on items (reading rows, creating, editing, finding, deleting) is routed by item
 * type through CollectionWrappersDict. Scalar settings travel by reflection through a two-column
 * ConfigurationProperties table. Parent and extension configurations are loaded into a temporary
 * manager and merged into this one collection by collection. Query helpers filter, sort and
 * resolve ID links between items, and static helpers read configuration attributes off properties.
 * Decisions that belong to the host (confirming, saving, deleting, loading assemblies, supplying
 * the application manager) are raised as events, and the returned accept flags start as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GingerCore.Config
{
    public class ConfigurationManager
    {
        /// <summary>
        /// The first three constants equal the names of configurable properties declared below
        /// (ConfigurationName, ConfigurationVersion, RequiedApplicationVersion), so they can be
        /// used as PropertyName keys in the ConfigurationProperties table built by
        /// CreateAttributesTable.
        /// </summary>
        public static string CONFIG_NAME = "ConfigurationName";
        public static string CONFIG_VERSION = "ConfigurationVersion";
        public static string APP_VERSION = "RequiedApplicationVersion";
        public static string TABLE_HELPERS_PROPERTY_NAME = "TableHelpers";
        /// <summary>
        /// Each collection is created once and given a back-reference to this manager through
        /// Manager, so items can reach the manager's events and lookups. Only Services has a public
        /// setter, so a replacement assigned from outside must set that back-reference itself.
        /// </summary>
        public ConfigurationManager()
        {
            Assemblies = new ConfigItemCollection<ConfigAssembly>() { Manager = this };
            Commands = new ConfigItemCollection<ConfigCommand>() { Manager = this };
            Parameters = new ConfigItemCollection<ConfigParameter>() { Manager = this };
            Documents = new ConfigItemCollection<ConfigDocument>() { Manager = this };
            DataTableControllers = new ConfigItemCollection<ConfigDataTableController>() { Manager = this };
            DataListControllers = new ConfigItemCollection<ConfigDataListController>() { Manager = this };
            DataPresentations = new ConfigItemCollection<ConfigDataPresentation>() { Manager = this };
            Entities = new ConfigItemCollection<ConfigEntityInfo>() { Manager = this };
            DataConnectors = new ConfigItemCollection<ConfigDataConnector>() { Manager = this };
            DataFields = new ConfigItemCollection<ConfigDataField>() { Manager = this };
            Services = new ConfigItemCollection<ConfigService>() { Manager = this };
            Components = new ConfigItemCollection<ConfigGingerComponent>() { Manager = this };
            ReferenceBooks = new ConfigItemCollection<ConfigReferenceBook>() { Manager = this };
            MenuItems = new ConfigItemCollection<ConfigMenuItem>() { Manager = this };
            DataTransformers = new ConfigItemCollection<ConfigDataTransformer>() { Manager = this };
            ImageResources = new ConfigItemCollection<ConfigImageResource>() { Manager = this };
            ScriptSteps = new ConfigItemCollection<ConfigScriptStep>() { Manager = this };
            Scripts = new ConfigItemCollection<ConfigScript>() { Manager = this };
            InPlaceEditors = new ConfigItemCollection<ConfigInEditItem>() { Manager = this };
            TableCheckers = new ConfigItemCollection<ConfigTableCheck>() { Manager = this };
            ColumnCheckers = new ConfigItemCollection<ConfigColumnCheck>() { Manager = this };
        }
    
        #region Config data definition
        /// <summary>
        /// Source descriptor of the configuration. It carries no Configurable attribute, so the
        /// DataSet export and read methods neither write nor restore it.
        /// </summary>
        public ConfigSourceItem ConfigSourceItem { get; set; }
        public ConfigItemCollection<ConfigAssembly> Assemblies { get; }
        public ConfigItemCollection<ConfigCommand> Commands { get; }
        public ConfigItemCollection<ConfigParameter> Parameters { get; }
        public ConfigItemCollection<ConfigDocument> Documents { get; }
        public ConfigItemCollection<ConfigDataTableController> DataTableControllers { get; }
        public ConfigItemCollection<ConfigDataListController> DataListControllers { get; }        
        public ConfigItemCollection<ConfigDataPresentation> DataPresentations { get; }
        public ConfigItemCollection<ConfigEntityInfo> Entities { get; }
        public ConfigItemCollection<ConfigReferenceBook> ReferenceBooks { get; }
        public ConfigItemCollection<ConfigDataConnector> DataConnectors { get; }
        public ConfigItemCollection<ConfigDataField> DataFields { get; }
        public ConfigItemCollection<ConfigService> Services { get; set; }
        public ConfigItemCollection<ConfigGingerComponent> Components { get; }
        public ConfigItemCollection<ConfigMenuItem> MenuItems { get; }
        public ConfigItemCollection<ConfigDataTransformer> DataTransformers { get; }
        public ConfigItemCollection<ConfigImageResource> ImageResources { get; }
        public ConfigItemCollection<ConfigScriptStep> ScriptSteps { get; }
        public ConfigItemCollection<ConfigScript> Scripts { get; }
        public ConfigItemCollection<ConfigInEditItem> InPlaceEditors { get; }
        public ConfigItemCollection<ConfigTableCheck> TableCheckers { get; }
        public ConfigItemCollection<ConfigColumnCheck> ColumnCheckers { get; }
        /// <summary>
        /// Registry keyed by the concrete configuration item type. ProduceConfigDataSet,
        /// ExportConfigDataSet, both Read methods, NewItem, EditItem, Find, DeleteItem and the
        /// reference scans all go through this dictionary rather than the typed collection
        /// properties, so a type missing here is invisible to them even if its typed collection
        /// holds items.
        /// </summary>
        public Dictionary<Type, ConfigItemCollectionWrapper> CollectionWrappersDict { get; } = new Dictionary<Type, ConfigItemCollectionWrapper>();

        /// <summary>
        /// Every property with the Configurable attribute is found by reflection in
        /// ExportConfigDataSet and the Read methods, stored under its own property name, and
        /// converted back by its declared type (string, bool, int, or raw value).
        /// </summary>
        [Configurable]
        public string ConfigurationName { get; set; }
        [Configurable]
        public string InternalName { get; set; }
        [Configurable]
        public int ConfigurationID { get; set; }
        [Configurable]
        public string ConfigurationVersion { get; set; }
        /// <summary>
        /// The attribute's type argument names the configuration type the string belongs to, and
        /// the description and disposable attributes are read back through GetDescriptionConfig,
        /// IsDisposable and GetDisposeValue.
        /// </summary>
        [Configurable(typeof(SourceExtendedConfig))]
        [ConfigDescription("ConfigSourceItem string for parent configuration")]
        [ConfigDisposable("")]
        public string ParentConfigurationSourceItemSettings { get; set; }

        [Configurable]
        public string ConfigSource { get; set; }
        [Configurable]
        public string ConfigurationUser { get; set; }
        [Configurable]
        public string ConfigurationPass { get; set; }
        [Configurable]
        public string UpdaterType { get; set; }
        [Configurable]
        public string UpdaterAdress { get; set; }
        [Configurable]
        public string UpdaterFileName { get; set; }
        [Configurable]
        public string UpdaterUser { get; set; }
        [Configurable]
        public string UpdaterPass { get; set; }
        [Configurable]
        public string FillRepositoryAdress { get; set; }
        [Configurable]
        public string RequiedApplicationName { get; set; }
        [Configurable]
        public string RequiedApplicationVersion { get; set; }
        /// <summary>
        /// ConfigLocalFileName, RunTimeUser and RunTimePass carry no Configurable attribute, so
        /// they never appear in an exported DataSet and are never overwritten by ReadConfigDataSet
        /// or ReadRuntimeDataSet.
        /// </summary>
        public string ConfigLocalFileName { get; set; }
        [Configurable]
        public bool RunTimeIdentRequied { get; set; }
        public string RunTimeUser { get; set; }
        public string RunTimePass { get; set; }
        /// <summary>
        /// A Configurable attribute with a configuration type marks an int that holds the ID of an
        /// item of that type, with 0 treated as no link by the link helpers such as
        /// GetLinkedConfigItems.
        /// </summary>
        [Configurable(typeof(ConfigScript))]
        [ConfigOptional]
        public int StartScriptID { get; set; }
        [Configurable(typeof(ConfigScript))]
        [ConfigOptional]
        public int EndScriptID { get; set; }
        [Configurable]
        public bool BuildDefaultHelpMenu { get; set; }
        [Configurable]
        public bool AllowChangeFont { get; set; }
        /// <summary>
        /// SelectType names the interface a chosen type must satisfy; GetSelectingType returns it
        /// for editors, and the stored value is a type name string.
        /// </summary>
        [Configurable]
        [SelectType(typeof(IVisualMainObject))]
        public string VisualMainObjectType { get; set; }
        [Configurable(typeof(ConfigGingerComponent))]
        public int WelcomeComponentID { get; set; }
        [Configurable]
        public bool LockToSaveLocalCopy { get; set; }
        #endregion

        public ILocalizator Localizator { get; set; }
        /// <summary>
        /// Set to true only by ReadParentConfigDataSet, after a parent configuration has been
        /// merged in.
        /// </summary>
        public bool HasParent { get; private set; }

        public bool NoCheckVersion { get; set; }

        /// <summary>
        /// Builds the empty schema of a configuration: the attributes table first, then one table
        /// per registered item type as returned by its wrapper's GetConfigTable. No rows are
        /// filled, which is the difference from ExportConfigDataSet.
        /// </summary>
        public DataSet ProduceConfigDataSet()
        {
            DataSet ds = new DataSet("Configuration");
            DataTable attrTbl = CreateAttributesTable();
            ds.Tables.Add(attrTbl);
            foreach (Type t in CollectionWrappersDict.Keys)
            {
                ds.Tables.Add(CollectionWrappersDict[t].GetConfigTable());
            }
            return ds;
        }
        
        /// <summary>
        /// Produces a full snapshot: the attributes table gets one row per configurable property
        /// whose value is not null, then each registered type adds its table and fills it.
        /// AcceptChanges marks every row unchanged, so a consumer that looks at RowState sees a
        /// clean dataset rather than a set of added rows.
        /// </summary>
        public DataSet ExportConfigDataSet()
        {
            DataSet ds = new DataSet("Configuration");
            DataTable attrTbl = CreateAttributesTable();
            ds.Tables.Add(attrTbl);
            // Table 0 is the attributes table added just above; PropertyName is its primary key,
            // and reflection yields distinct property names, so the rows never collide on the key.
            PropertyInfo[] pitems = ReflectionUtils.ExtractPropertiesByAttribute(this.GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pitems.Length; i++)
            {
                object value = pitems[i].GetValue(this);
                // Null values are skipped, so a string property left null has no row and a later
                // read leaves that property untouched instead of setting it to empty.
                if (value != null)
                {
                    DataRow attrRow = ds.Tables[0].NewRow();
                    attrRow[0] = pitems[i].Name;
                    attrRow[1] = value;
                    ds.Tables[0].Rows.Add(attrRow);
                }
            }
            ds.Tables[0].AcceptChanges();
            foreach (Type t in CollectionWrappersDict.Keys)
            {
                // The table is added to the DataSet before it is filled, so the wrapper fills a
                // table that already belongs to the set and shares its constraints.
                DataTable tbl = CollectionWrappersDict[t].GetConfigTable();
                ds.Tables.Add(tbl);
                CollectionWrappersDict[t].FillConfigTable(tbl);
                tbl.AcceptChanges();
            }
            return ds;
        }
        
        /// <summary>
        /// Returns a fresh, unfilled table for the type from its wrapper, or null when the type is
        /// not registered.
        /// </summary>
        public DataTable ExportConfigTable(Type configType)
        {
            if (CollectionWrappersDict.Keys.Contains(configType))
                return CollectionWrappersDict[configType].GetConfigTable();
            else return null;
        }
        
        /// <summary>
        /// Adds a row carrying a new random ID and the given display name. The table must have ID
        /// and DisplayName columns, as the tables from GetConfigTable are expected to; other
        /// columns keep their defaults or nulls.
        /// </summary>
        public DataRow NewConfigRow(DataTable configTable, string displayName)
        {
            DataRow row = configTable.NewRow();
            row["ID"] = NewID();
            row["DisplayName"] = displayName;
            configTable.Rows.Add(row);
            return row;
        }
        /// <summary>
        /// Replaces the whole in-memory configuration from a DataSet. Every registered collection
        /// is cleared first, even when the DataSet has no table for it, so types absent from the
        /// set end up empty rather than keeping old items.
        /// </summary>
        public void ReadConfigDataSet(DataSet ds)
        {
            foreach (Type t in CollectionWrappersDict.Keys)
            {
                //clear previos records
                CollectionWrappersDict[t].ClearItems();
                // Here the table is located by the Type object; ReadRuntimeDataSet passes the
                // type's short Name instead, which is the only difference between the two read
                // methods.
                DataTable tbl = ConfigurationDeveloper.FindConfigTable(ds, t);
                if (tbl != null)
                {
                    for (int rowsIndex = 0; rowsIndex < tbl.Rows.Count; rowsIndex++)
                        CollectionWrappersDict[t].ReadConfigRow(tbl.Rows[rowsIndex]);
                }
            }

            // The scalar settings are read after the collections. A property with no row in
            // ConfigurationProperties keeps its current value, because FindConfigProperty then
            // returns null.
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(this.GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                object value = FindConfigProperty(pinfos[i].Name, ds);
                // A stored DBNull is not null, so it passes this check and is handled per type
                // below: strings become empty (DBNull.ToString gives an empty string), bools
                // false, ints 0.
                if (value != null)
                {
                    try
                    {
                        // Conversion is by declared type. Strings take ToString of the stored
                        // value. Bools accept only text Boolean.TryParse understands, so "True" or
                        // "false" parse, while "1" or "yes" become false. Ints parse the value's
                        // text, so "42" becomes 42 and "4.5" or an empty value becomes 0. Any
                        // other type receives the stored object as is, and a type mismatch then
                        // throws into the catch.
                        if (pinfos[i].PropertyType.Equals(typeof(string)))
                            pinfos[i].SetValue(this, value.ToString(), null);
                        else if (pinfos[i].PropertyType.Equals(typeof(bool)))
                        {
                            if (ValueUtils.IsNullOrDBNull(value)) pinfos[i].SetValue(this, false, null);
                            else
                            {
                                bool bol;
                                if (Boolean.TryParse(value.ToString(), out bol)) pinfos[i].SetValue(this, bol, null);
                                else pinfos[i].SetValue(this, false, null);
                            }
                        }
                        else if (pinfos[i].PropertyType.Equals(typeof(int)))
                        {
                            if (ValueUtils.IsNullOrDBNull(value)) pinfos[i].SetValue(this, 0);
                            else
                            {
                                int inti;
                                if (int.TryParse(value.ToString(), out inti)) pinfos[i].SetValue(this, inti);
                                else pinfos[i].SetValue(this, 0);
                            }
                        }
                        else pinfos[i].SetValue(this, value, null);
                    }
                    catch (Exception e)
                    {
                        RaiseMessageCritical(pinfos[i].Name + " - " + e.Message);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same procedure as ReadConfigDataSet, with tables matched by the type's short name.
        /// ReadParentConfigDataSet and ReadExtensionConfigDataSet load their temporary managers
        /// through this method.
        /// </summary>
        public void ReadRuntimeDataSet(DataSet ds)
        {
            foreach (Type t in this.CollectionWrappersDict.Keys)
            {
                //clear previos records
                CollectionWrappersDict[t].ClearItems();
                // Lookup by t.Name, so a DataSet whose tables are named after the simple type
                // names can be read here.
                DataTable tbl = ConfigurationDeveloper.FindConfigTable(ds, t.Name);
                if (tbl != null)
                {
                    for (int rowsIndex = 0; rowsIndex < tbl.Rows.Count; rowsIndex++)
                        CollectionWrappersDict[t].ReadConfigRow(tbl.Rows[rowsIndex]);
                }
            }
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(this.GetType(), typeof(ConfigurableAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                object value = FindConfigProperty(pinfos[i].Name, ds);
                if (value != null)
                {
                    try
                    {
                        // The conversions below repeat ReadConfigDataSet exactly; a change to one
                        // conversion rule has to be made in both methods to keep runtime and
                        // design-time reads consistent.
                        if (pinfos[i].PropertyType.Equals(typeof(string)))
                            pinfos[i].SetValue(this, value.ToString(), null);
                        else if (pinfos[i].PropertyType.Equals(typeof(bool)))
                        {
                            if (ValueUtils.IsNullOrDBNull(value)) pinfos[i].SetValue(this, false, null);
                            else
                            {
                                bool bol;
                                if (Boolean.TryParse(value.ToString(), out bol)) pinfos[i].SetValue(this, bol, null);
                                else pinfos[i].SetValue(this, false, null);
                            }
                        }
                        else if (pinfos[i].PropertyType.Equals(typeof(int)))
                        {
                            if (ValueUtils.IsNullOrDBNull(value)) pinfos[i].SetValue(this, 0);
                            else
                            {
                                int inti;
                                if (int.TryParse(value.ToString(), out inti)) pinfos[i].SetValue(this, inti);
                                else pinfos[i].SetValue(this, 0);
                            }
                        }
                        else pinfos[i].SetValue(this, value, null);
                    }
                    catch (Exception e)
                    {
                        RaiseMessageCritical(pinfos[i].Name + " - " + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Loads the parent DataSet into a throwaway manager and merges its collections into this
        /// one without replacing, then sets HasParent. Only item collections are merged: scalar
        /// settings read into the temporary manager are dropped, so this manager keeps its own
        /// name, version and other settings.
        /// </summary>
        public void ReadParentConfigDataSet(DataSet ds)
        {
            ConfigurationManager parentConfig = new ConfigurationManager();
            parentConfig.ReadRuntimeDataSet(ds);
            Merge(parentConfig, false);
            this.HasParent = true;
        }
        /// <summary>
        /// Same as the parent load but merges with replace set to true, and HasParent is left
        /// unchanged.
        /// </summary>
        public void ReadExtensionConfigDataSet(DataSet ds)
        {
            ConfigurationManager ext = new ConfigurationManager();
            ext.ReadRuntimeDataSet(ds);
            Merge(ext, true);
        }

        /// <summary>
        /// Passes the replace flag to the Merge of every collection created in the constructor, in
        /// a fixed order beginning with Assemblies and ImageResources. A newly added collection
        /// must be listed here as well, or items of that type from parents and extensions are lost.
        /// </summary>
        private void Merge(ConfigurationManager sourceManager, bool replace)
        {
            Assemblies.Merge(sourceManager.Assemblies, replace);
            ImageResources.Merge(sourceManager.ImageResources, replace);
            DataConnectors.Merge(sourceManager.DataConnectors, replace);
            Commands.Merge(sourceManager.Commands, replace);
            Parameters.Merge(sourceManager.Parameters, replace);
            Documents.Merge(sourceManager.Documents, replace);
            DataTableControllers.Merge(sourceManager.DataTableControllers, replace);
            DataPresentations.Merge(sourceManager.DataPresentations, replace);
            DataTransformers.Merge(sourceManager.DataTransformers, replace);
            DataFields.Merge(sourceManager.DataFields, replace);
            ReferenceBooks.Merge(sourceManager.ReferenceBooks, replace);
            Entities.Merge(sourceManager.Entities, replace);
            Components.Merge(sourceManager.Components, replace);
            Services.Merge(sourceManager.Services, replace);
            Scripts.Merge(sourceManager.Scripts, replace);
            ScriptSteps.Merge(sourceManager.ScriptSteps, replace);
            MenuItems.Merge(sourceManager.MenuItems, replace);
            InPlaceEditors.Merge(sourceManager.InPlaceEditors, replace);
            DataListControllers.Merge(sourceManager.DataListControllers, replace);
            TableCheckers.Merge(sourceManager.TableCheckers, replace);
            ColumnCheckers.Merge(sourceManager.ColumnCheckers, replace);
        }
        /// <summary>
        /// Returns a non-negative random int from the shared Random field; no lookup against
        /// existing IDs is made here. IDs of 0 are treated elsewhere (IsDefinedComponent,
        /// IsDefinedCommand, GetLinkedConfigItems) as no item.
        /// </summary>
        public int NewID()
        {
            return rand.Next();
        }
        /// <summary>
        /// Delegates creation to the wrapper of the requested type, passing the optional context
        /// through; an unregistered type yields null.
        /// </summary>
        public ConfigItem NewItem(Type configType, GingerContext context = null)
        {
            // Ensure collection type exist and create the item
            if (CollectionWrappersDict.ContainsKey(configType))
                return CollectionWrappersDict[configType].NewItem(context);
            else
                return null;
        }
        /// <summary>
        /// An item whose CanWrite is true is reported as already stored through an info message;
        /// otherwise the host is asked to import it through ItemImport, and nothing happens here if
        /// no handler is attached.
        /// </summary>
        public void ImportConfigItem(ConfigItem item)
        {
            if (item.CanWrite)
                RaiseMessageInfo(item.DisplayName + " already stored");
            else ItemImport?.Invoke(this, new GingerConfigEventArgs(item));
        }
        
        /// <summary>
        /// The item type is read from the row's table by ConfigurationDeveloper.GetTargetType, and
        /// the row is then handed to that type's wrapper for editing; an unregistered type yields
        /// null.
        /// </summary>
        public ConfigItem EditItem(DataRow configRow)
        {
            Type configType = ConfigurationDeveloper.GetTargetType(configRow.Table);
            if (CollectionWrappersDict.ContainsKey(configType))
                return CollectionWrappersDict[configType].Edit(configRow);
            else
                return null;
        }

        /// <summary>
        /// The lookup uses the item's exact runtime type, so an instance of a subclass that is not
        /// itself registered is not deleted. The result is true in every case, including that one.
        /// </summary>
        public bool DeleteItem(ConfigItem item)
        {
            if (CollectionWrappersDict.ContainsKey(item.GetType()) == true)
                CollectionWrappersDict[item.GetType()].DeleteItem(item);
            return true;
        }
        /// <summary>
        /// Error carries both critical messages and the warnings from AddError, while Warning and
        /// Info carry their own levels. All of them are raised with a null check, so with no
        /// subscriber a message is dropped silently.
        /// </summary>
        public event EventHandler<MessageEventArgs> Error;
        public event EventHandler<MessageEventArgs> Warning;
        public event EventHandler<MessageEventArgs> Info;
        /// <summary>
        /// Errors recorded by AddError accumulate here for the life of the manager; nothing in
        /// these methods clears the list, and ReadConfigDataSet does not reset it.
        /// </summary>
        private readonly List<ConfigError> _errorsList = new List<ConfigError>();
        /// <summary>
        /// The events from here down are request and answer channels to the host: the Raise methods
        /// below build argument objects with Accepted or Result set to false and return whatever
        /// the handlers leave in them.
        /// </summary>
        public event EventHandler<StringEventArgs> TryLoadAssembly;
        public event EventHandler<GingerComponentEventArgs> ComponentValidated;
        public event EventHandler<ConfigCommandEventArgs> CommandValidateRequied;
        public event EventHandler<GingerConfigEventArgs> ItemCreating;
        public event EventHandler<GingerConfigEventArgs> ItemUpdating;
        public event EventHandler<GingerConfigEventArgs> ItemDeleting;
        public event EventHandler<GingerConfigEventArgs> ItemPropertiesNeed;
        public event EventHandler<GingerConfigEventArgs> ItemConfirmDeleteNeed;
        public event EventHandler<GingerConfigEventArgs> ItemUpdated;
        public event EventHandler<GingerConfigEventArgs> ItemCheckWrite;
        public event EventHandler<GingerConfigEventArgs> ItemImport;
        public event EventHandler<GingerApplicationEventArgs> AppManagerRequied;
        
        
        /// <summary>
        /// Records the item's ID, full type name and message, then raises Error at warning level;
        /// the item must not be null because its ID and type are read first.
        /// </summary>
        public void AddError(ConfigItem item, string message)
        {
            ConfigError error = new ConfigError(item.ID, item.GetType().ToString(), message);
            _errorsList.Add(error);
            Error?.Invoke(this, new MessageEventArgs(message, "Configuration", MessageLevel.warning, false));
        }
        public void RaiseMessageCritical(string message)
        {
            Error?.Invoke(this, new MessageEventArgs(message, "Configuration", MessageLevel.critical, false));
        }

        public void RaiseMessageWarning(string message)
        {
            Warning?.Invoke(this, new MessageEventArgs(message, "Configuration", MessageLevel.warning, false));
        }
        public void RaiseMessageInfo(string message)
        {
            Info?.Invoke(this, new MessageEventArgs(message, "Configuration", MessageLevel.info, false));
        }
        /// <summary>
        /// A null type is reported as critical and yields null, while an unregistered type yields
        /// null silently. The item search itself is done by the type's wrapper.
        /// </summary>
        public ConfigItem Find(Type configType, int itemID)
        {
            if (configType == null)
            {
                RaiseMessageCritical("Configuration type is null!");
                return null;
            }
            else if (CollectionWrappersDict.ContainsKey(configType))
                return CollectionWrappersDict[configType].Find(itemID);
            else return null;
        }
        /// <summary>
        /// Unpacks a locator into its type and ID and uses the type-and-ID overload, with the same
        /// null results.
        /// </summary>
        public ConfigItem Find(ConfigLocator locator)
        {
            return Find(locator.ConfigType, locator.ConfigID);
        }
        /// <summary>
        /// Same routing as EditItem: the type comes from the row's table and the row is passed to
        /// the wrapper's Edit.
        /// </summary>
        public ConfigItem ConfigItemByConfigRow(DataRow configRow)
        {
            Type configType = ConfigurationDeveloper.GetTargetType(configRow.Table);
            if (CollectionWrappersDict.ContainsKey(configType))
                return CollectionWrappersDict[configType].Edit(configRow);
            else
                return null;
        }
        /// <summary>
        /// Keeps the items whose extended configurable type equals requiedType or derives from it,
        /// in input order. The list is pre-sized to the input length because at most every item
        /// passes.
        /// </summary>
        public ConfigItem[] FilterConfigItemsByExtendedConfigurableType(ConfigItem[] items, Type requiedType)
        {
            List<ConfigItem> results = new List<ConfigItem>(items.Length);
            foreach (ConfigItem item in items)
            {
                if (ReflectionUtils.IsTypeOrSubClass(item.GetExtendedConfigurableType(), requiedType))
                    results.Add(item);
            }
            return results.ToArray();
        }
     
        /// <summary>
        /// A null or unregistered type yields an empty array rather than null, so callers can
        /// iterate the result without checks. Sorting copies the items into a list and orders them
        /// by DisplayName with CompareItemsByDisplayName.
        /// </summary>
        public ConfigItem[] GetConfigItemsOfType(Type t, bool sortResult = true)
        {    
            if (t == null) return new ConfigItem[0];
            if (CollectionWrappersDict.ContainsKey(t))
            {
                if (sortResult)
                {
                    List<ConfigItem> sortedList = new List<ConfigItem>();
                    sortedList.AddRange(CollectionWrappersDict[t].GetItems());
                    sortedList.Sort(CompareItemsByDisplayName);
                    return sortedList.ToArray();
                }
                else return CollectionWrappersDict[t].GetItems();
            }
            return new ConfigItem[0];
        }

        /// <summary>
        /// Keeps the items that satisfy every key of the context (logical AND). The items are
        /// fetched unsorted and sorted once at the end. An empty context lets every item of the
        /// type pass.
        /// </summary>
        public ConfigItem[] GetConfigItemsOfType(Type t, GingerContext propertiesFilter)
        {
            ConfigItem[] items = GetConfigItemsOfType(t, false);
            List<ConfigItem> filteredItems = new List<ConfigItem>();
            // check for item properties
            for (int i = 0; i < items.Length; i++)
            {
                bool filterPassed = true;
                // Each key must name a public property of the item. A missing property, or a
                // mismatch on any key, stops the check for that item at once.
                foreach (string propertyName in propertiesFilter.Keys)
                {
                    PropertyInfo prop = items[i].GetType().GetProperty(propertyName);
                    if (prop == null)
                    {
                        filterPassed = false;
                        break;
                    }
                    object val = prop.GetValue(items[i]);
                    // A null property value passes only when the filter value for that key is null
                    // as well.
                    if (val == null)
                    {
                        if (propertiesFilter[propertyName] != null)
                        {
                            filterPassed = false;
                            break;
                        }
                    }
                    else if (prop.PropertyType.IsEnum) // Convert the value and the filter value to Enum and compare.
                    {
                        // Both sides are parsed into the property's enum type, so the filter may
                        // give a member name or its numeric text: for a member whose value is 2,
                        // the filter text "2" and the member's name both parse to that member and
                        // match.
                        object filterEnumValue = Enum.Parse(prop.PropertyType, val.ToString());
                        if (filterEnumValue.Equals(Enum.Parse(prop.PropertyType, propertiesFilter[propertyName].ToString())))
                            continue;
                        else
                        {
                            filterPassed = false;
                            break;
                        }
                    }
                    else //handle other type as string.
                    {
                        // Every other type is compared as text with an ordinal, case-sensitive
                        // string comparison, so a property value 5 matches the filter "5" but a
                        // name "abc" does not match "ABC".
                        string filterText = propertiesFilter[propertyName].ToString();
                        if (!val.ToString().Equals(filterText))
                        {
                            filterPassed = false;
                            break;
                        }
                    }
                }
                if (filterPassed)
                    filteredItems.Add(items[i]);
            }
            filteredItems.Sort(CompareItemsByDisplayName);
            return filteredItems.ToArray();
        }
       

        /// <summary>
        /// OR variant: an item is kept when at least one key matches. A missing property or a null
        /// value against a non-null filter value stops the scan of the remaining keys but keeps any
        /// match already found. An empty context selects no items.
        /// </summary>
        public ConfigItem[] GetConfigItemsOfTypeAny(Type t, GingerContext propertiesContext)
        {
            ConfigItem[] items = GetConfigItemsOfType(t, false);
            List<ConfigItem> filteredItems = new List<ConfigItem>();
            // check for item properties
            for (int i = 0; i < items.Length; i++)
            {
                bool OneOfCondtionMeet = false;
                foreach (string propertyName in propertiesContext.Keys)
                {
                    System.Reflection.PropertyInfo prop = items[i].GetType().GetProperty(propertyName);
                    if (prop == null)
                    {
                        break;
                    }
                    object val = prop.GetValue(items[i]);
                    if (val == null)
                    {
                        if (propertiesContext[propertyName] != null)
                        {
                            break;
                        }
                    }
                    else if (prop.PropertyType.IsEnum)
                    {
                        // Enum matching is delegated to EnumContains on the context, which
                        // receives the property name, enum type and current value, so a single key
                        // can carry several accepted values.
                        if (propertiesContext.EnumContains(propertyName, prop.PropertyType , val))
                            OneOfCondtionMeet = true;
                    }
                    else
                    {
                        string filterText = propertiesContext[propertyName].ToString();
                        if (val.ToString().Equals(filterText))
                        {
                            OneOfCondtionMeet = true;
                        }
                    }
                }
                if (OneOfCondtionMeet)
                    filteredItems.Add(items[i]);
            }
            filteredItems.Sort(CompareItemsByDisplayName);
            return filteredItems.ToArray();
        }

        /// <summary>
        /// Text filter entry point. A filter containing " OR " (spaces included, any letter case)
        /// is routed to the OR variant; anything else is parsed by ParseConfigFilter into an AND
        /// context. With a sender given, ReplaceEntryByPropertyValue lets the context take values
        /// from that object before matching.
        /// </summary>
        public ConfigItem[] GetConfigItemsOfType(Type t, string filter, object filterSender = null)
        {
            if (filter.Contains(" OR ", StringComparison.InvariantCultureIgnoreCase))
                return GetConfigItemsOfTypeAny(t, filter, filterSender);

            GingerContext context = new GingerContext();
            context.ParseConfigFilter(filter);
            if (filterSender != null)
                context.ReplaceEntryByPropertyValue(filterSender);

            return GetConfigItemsOfType(t, context);
        }
       
        /// <summary>
        /// Parses the filter with ParseConfigFilterVariants, applies the sender in the same way,
        /// and matches with OR semantics. Filters built by GetContextConfig for several command
        /// methods end up here.
        /// </summary>
        public ConfigItem[] GetConfigItemsOfTypeAny(Type t, string filter, object filterSender = null)
        {
            GingerContext context = new GingerContext();
            context.ParseConfigFilterVariants(filter);
            if (filterSender != null)
                context.ReplaceEntryByPropertyValue(filterSender);

            return GetConfigItemsOfTypeAny(t, context);
        }

        /// <summary>
        /// Only component configurations whose component type equals filterType or derives from it
        /// are returned, whatever the type passed as t. Any other item in the collection of type t
        /// is ignored.
        /// </summary>
        public ConfigItem[] GetConfigItemsOfType(Type t, Type filterType)
        {
            List<ConfigItem> prelim = new List<ConfigItem>();
            prelim.AddRange(GetConfigItemsOfType(t, true));
            List<ConfigItem> res = new List<ConfigItem>();
            foreach (ConfigItem item in prelim)
            {
                if (ReflectionUtils.IsTypeOrSubClass(item.GetType(), typeof(ConfigGingerComponent)))
                    if (ReflectionUtils.IsTypeOrSubClass(((ConfigGingerComponent)item).GetComponentType(), filterType))
                        res.Add(item);
            }
            res.Sort(CompareItemsByDisplayName);
            return res.ToArray();
        }
        
        /// <summary>
        /// Reads the Components collection directly, so t filters by component type and not by
        /// configuration item type. A null or empty availableID applies no ID restriction; with IDs
        /// 3 and 7 only components 3 and 7 are considered. The result keeps collection order and is
        /// not sorted.
        /// </summary>
        public ConfigGingerComponent[] GetConfigComponentsOfType(Type t, int[] availableID = null)
        {
            List<ConfigGingerComponent> collectedItems = new List<ConfigGingerComponent>();
            ConfigGingerComponent[] itemsInStore = Components.GetItems();
            for (int i = 0; i < itemsInStore.Length; i++)
                if (availableID == null || availableID.Length == 0 || availableID.Contains(itemsInStore[i].ID))
                    if (ReflectionUtils.IsTypeOrSubClass(itemsInStore[i].GetComponentType(), t))
                        collectedItems.Add(itemsInStore[i]);
            return collectedItems.ToArray();
        }
       
        /// <summary>
        /// Asks every registered wrapper for the items that refer to checkItem and merges the
        /// answers. Contains keeps each item only once even when several wrappers report it.
        /// </summary>
        public ConfigItem[] GetReferenceItems(ConfigItem checkItem)
        {
            List<ConfigItem> refList = new List<ConfigItem>();
            foreach (Type t in CollectionWrappersDict.Keys)
            {
                ConfigItem[] refItems = CollectionWrappersDict[t].GetReferenceItems(checkItem);
                for (int i = 0; i < refItems.Length; i++)
                    if (!refList.Contains(refItems[i])) refList.Add(refItems[i]);
            }
            return refList.ToArray();
        }
        /// <summary>
        /// Resolves IDs in input order, so duplicates in the input produce duplicates in the
        /// output. Unknown IDs are skipped unless throwErrorOnMissing is set, in which case the
        /// first unknown ID throws and no partial result is returned.
        /// </summary>
        public ConfigCommand[] ConvertToCommands(int[] idArray, bool throwErrorOnMissing = false)
        {
            List<ConfigCommand> resultList = new List<ConfigCommand>(idArray.Length);
            foreach (int id in idArray)
            {
                ConfigCommand cmd = Commands.Find(id);
                if (cmd == null)
                {
                    if (throwErrorOnMissing) throw new Exception(string.Format("Invalid command id {0}", id));
                }
                else resultList.Add(cmd);
            }
            return resultList.ToArray();
        }
        /// <summary>
        /// Same contract as ConvertToCommands, applied to the Components collection.
        /// </summary>
        public ConfigGingerComponent[] ConvertToComponents(int[] idArray, bool throwErrorOnMissing = false)
        {
            List<ConfigGingerComponent> resultList = new List<ConfigGingerComponent>(idArray.Length);
            foreach (int id in idArray)
            {
                ConfigGingerComponent component = Components.Find(id);
                if (component == null)
                {
                    if (throwErrorOnMissing) throw new Exception(string.Format("Invalid component id {0}", id));
                }
                else resultList.Add(component);
            }
            return resultList.ToArray();
        }
        /// <summary>
        /// Copies configured values onto a live component. The component's ConfigID selects its
        /// configuration, whose extended properties hold text expressions keyed by property name.
        /// Each expression that is present and not empty is parsed by GetDefaultValueOfType for the
        /// property's type; properties with no entry or an empty one keep their current values.
        /// </summary>
        public void SetConfigurableProperties(IGingerComponent component)
        {
            PropertyInfo[] pinfo = ReflectionUtils.ExtractPropertiesByAttribute(component.GetType(), typeof(ConfigurableAttribute));
            ConfigComponentPropertiesSet componentProps = Components.Find(component.ConfigID).GetExtendedConfigProperties();
            for (int i = 0; i < pinfo.Length; i++)
            {
                if (componentProps.Contains(pinfo[i].Name))
                {
                    string valueExpression = componentProps.GetValue(pinfo[i].Name);
                    if (!string.IsNullOrEmpty(valueExpression))
                    {
                        object value = GetDefaultValueOfType(pinfo[i].PropertyType, valueExpression);
                        // GetDefaultValueOfType yields only an int or a double for numeric types,
                        // so a numeric property of another type (for example long) would otherwise
                        // fail in SetValue; ChangeType converts the parsed value to that type
                        // first.
                        if (ReflectionUtils.IsNumericDataType(pinfo[i].PropertyType) && !pinfo[i].PropertyType.IsInstanceOfType(value))
                            value = Convert.ChangeType(value, pinfo[i].PropertyType);
                        pinfo[i].SetValue(component, value, null);
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads every assembly path in the AssemblyLocation column, in row order. No exception is
        /// caught, so the first path that cannot be loaded aborts the loop and the later rows are
        /// not loaded.
        /// </summary>
        public void LoadAssemblies(DataTable configTable)
        {
            for (int i = 0; i < configTable.Rows.Count; i++)
                Assembly.LoadFrom(configTable.Rows[i]["AssemblyLocation"].ToString());
        }
        /// <summary>
        /// These two methods only forward to the host through ComponentValidated and
        /// CommandValidateRequied; they return nothing and do nothing when no handler is attached.
        /// </summary>
        public void SendValidatedComponent(IGingerComponent component)
        {
            ComponentValidated?.Invoke(this, new GingerComponentEventArgs(component));
        }
        public void SendValidateCommand(ConfigCommand cmdInfo)
        {
            CommandValidateRequied?.Invoke(this, new ConfigCommandEventArgs(cmdInfo));
        }
        /// <summary>
        /// Returns all menu items bound to the component ID, with no filtering on hidden or
        /// developing flags, in ascending DisplayOrder.
        /// </summary>
        public ConfigMenuItem[] GetMenuItems(int componentID)
        {
            List<ConfigMenuItem> itemList = new List<ConfigMenuItem>();
            ConfigMenuItem[] items = MenuItems.GetItems();
            for (int i = 0; i < items.Length; i++)
                if (items[i].ComponentID == componentID) itemList.Add(items[i]);
            itemList.Sort(delegate (ConfigMenuItem x, ConfigMenuItem y) { return x.DisplayOrder.CompareTo(y.DisplayOrder); });
            return itemList.ToArray();
        }
        /// <summary>
        /// Filters applied in turn: owner category and owner ID must match, top-level items only
        /// (ParentMenuItemID 0) unless onlyParent is false, developing items only when
        /// includeDeveloping is set, and hidden items only when showHidden is set. The result is
        /// ordered by DisplayOrder.
        /// </summary>
        public ConfigMenuItem[] GetMenuItems(GingerObjectCategory category, int ownerID, bool onlyParent = true, bool includeDeveloping = false, bool showHidden = false)
        {
            List<ConfigMenuItem> itemList = new List<ConfigMenuItem>();
            ConfigMenuItem[] items = MenuItems.GetItems();
            for (int i = 0; i < items.Length; i++)
                if (items[i].OwnerCategory == category && items[i].OwnerObjectID == ownerID)
                    if (!onlyParent || items[i].ParentMenuItemID == 0)
                        if (includeDeveloping || !items[i].DevelopeOnly)
                            if (!items[i].Hidden || showHidden)
                                itemList.Add(items[i]);
            itemList.Sort(delegate (ConfigMenuItem x, ConfigMenuItem y) { return x.DisplayOrder.CompareTo(y.DisplayOrder); });
            return itemList.ToArray();
        }
        /// <summary>
        /// Top-level items of a category across all owners, without the developing and hidden
        /// filters of the other overloads.
        /// </summary>
        public ConfigMenuItem[] GetParentMenuItemsOfCategory(GingerObjectCategory category)
        {
            List<ConfigMenuItem> itemList = new List<ConfigMenuItem>();
            ConfigMenuItem[] items = MenuItems.GetItems();
            for (int i = 0; i < items.Length; i++)
                if (items[i].OwnerCategory == category && items[i].ParentMenuItemID == 0)
                    itemList.Add(items[i]);
            itemList.Sort(delegate (ConfigMenuItem x, ConfigMenuItem y) { return x.DisplayOrder.CompareTo(y.DisplayOrder); });
            return itemList.ToArray();
        }
        /// <summary>
        /// Only documents (ConfigDocument or a subclass) have menus here: the document's ID is used
        /// as owner ID with the defaults of GetMenuItems, so only visible, non-developing top-level
        /// items come back. Any other object gets an empty array.
        /// </summary>
        public ConfigMenuItem[] GetMenuItemsOfConfigObject(object inst)
        {
            if (ReflectionUtils.IsTypeOrSubClass(inst.GetType(), typeof(ConfigDocument)))
                return GetMenuItems(GingerObjectCategory.document, ((ConfigItem)inst).ID);
            else return new ConfigMenuItem[0];
        }
        /// <summary>
        /// Direct children of the given item only; deeper levels are found by calling again with
        /// each child.
        /// </summary>
        public ConfigMenuItem[] GetChildMenuItems(ConfigMenuItem parentItem, bool includeDeveloping = false, bool showHidden = false)
        {
            List<ConfigMenuItem> itemList = new List<ConfigMenuItem>();
            ConfigMenuItem[] items = MenuItems.GetItems();
            for (int i = 0; i < items.Length; i++)
                if (includeDeveloping || !items[i].DevelopeOnly)
                    if (!items[i].Hidden || showHidden)
                        if (items[i].ParentMenuItemID == parentItem.ID)
                            itemList.Add(items[i]);
            itemList.Sort(delegate (ConfigMenuItem x, ConfigMenuItem y) { return x.DisplayOrder.CompareTo(y.DisplayOrder); });
            return itemList.ToArray();
        }
        /// <summary>
        /// Same filter as the overload taking an item, but by parent ID and enumerating the
        /// collection itself instead of GetItems.
        /// </summary>
        public ConfigMenuItem[] GetChildMenuItems(int parentID, bool includeDeveloping = false, bool showHidden = false)
        {
            List<ConfigMenuItem> itemList = new List<ConfigMenuItem>();
            foreach (ConfigMenuItem item in MenuItems)
                if (includeDeveloping || !item.DevelopeOnly)
                    if (!item.Hidden || showHidden)
                        if (item.ParentMenuItemID == parentID)
                            itemList.Add(item);
            itemList.Sort(delegate (ConfigMenuItem x, ConfigMenuItem y) { return x.DisplayOrder.CompareTo(y.DisplayOrder); });
            return itemList.ToArray();
        }

        /// <summary>
        /// Picks the table controllers whose LoadModel is onStart, in collection order.
        /// </summary>
        public ConfigDataTableController[] GetStartDataControllers()
        {
            List<ConfigDataTableController> resultList = new List<ConfigDataTableController>();
            ConfigDataTableController[] itemList = DataTableControllers.GetItems();
            for (int i = 0; i < itemList.Length; i++)
                if (itemList[i].LoadModel == DataLoadModel.onStart) resultList.Add(itemList[i]);
            return resultList.ToArray();
        }

        /// <summary>
        /// Each component's type is resolved from its stored type name with Type.GetType, so the
        /// name must be resolvable from this context, usually assembly-qualified, for the interface
        /// check to see the real type.
        /// </summary>
        public ConfigGingerComponent[] GetConfigComponentsWithInterface(Type interfaceType)
        {
            List<ConfigGingerComponent> resultList = new List<ConfigGingerComponent>();
            ConfigGingerComponent[] itemList = Components.GetItems();
            for (int i = 0; i < itemList.Length; i++)
                if (ReflectionUtils.InterfaceImplemented(Type.GetType(itemList[i].ComponentTypeName), interfaceType))
                    resultList.Add(itemList[i]);
            return resultList.ToArray();
        }

        /// <summary>
        /// Every reference book bound to the entity ID, in collection order.
        /// </summary>
        public ConfigReferenceBook[] GetReferenceBooksOfEntity(int entityID)
        {
            List<ConfigReferenceBook> resultList = new List<ConfigReferenceBook>();
            ConfigReferenceBook[] itemList = ReferenceBooks.GetItems();
            for (int i = 0; i < itemList.Length; i++)
                if (itemList[i].EntityInfoID == entityID) resultList.Add(itemList[i]);
            return resultList.ToArray();
        }
        /// <summary>
        /// Returns the first reference book using the controller, or null; if several books share a
        /// controller, the others are never seen here.
        /// </summary>
        public ConfigReferenceBook GetReferenceBookByController(int controllerConfigID)
        {
            foreach (ConfigReferenceBook book in ReferenceBooks.GetItems())
                if (book.DataControllerID == controllerConfigID) return book;
            return null;
        }
        
        /// <summary>
        /// Two-step lookup: entity first, then its data controller. A missing entity raises a
        /// warning and yields null, while a missing controller yields null without a message.
        /// </summary>
        public ConfigDataTableController GetTableControllerOfEntity(int entityID)
        {
            ConfigEntityInfo entityInfo = Entities.Find(entityID);
            if (entityInfo == null)
            {
                RaiseMessageWarning("Unable to find entity with ID #" + entityID.ToString());
                return null;
            }
            return DataTableControllers.Find(entityInfo.DataControllerID);
        }

        /// <summary>
        /// False when no book uses the controller; otherwise the ContextSender flag of the first
        /// book found.
        /// </summary>
        public bool IsControllerContextSender(int controllerConfigID)
        {
            ConfigReferenceBook book = GetReferenceBookByController(controllerConfigID);
            if (book == null) return false;
            else return book.ContextSender;
        }

        /// <summary>
        /// Commands of one data connector, sorted by display name.
        /// </summary>
        public ConfigCommand[] GetCommands(int dataConnectorID)
        {
            List<ConfigCommand> resultList = new List<ConfigCommand>();
            foreach (ConfigCommand cmd in Commands)
                if (cmd.DataConnectorID == dataConnectorID)
                    resultList.Add(cmd);
            resultList.Sort(CompareItemsByDisplayName);
            return resultList.ToArray();
        }
      
        /// <summary>
        /// Same as the connector overload, with the command's Method also required to equal the
        /// given method.
        /// </summary>
        public ConfigCommand[] GetCommands(int dataConnectorID, CommandMethod method)
        {
            List<ConfigCommand> resultList = new List<ConfigCommand>();
            foreach (ConfigCommand cmd in Commands)
                if (cmd.DataConnectorID == dataConnectorID && cmd.Method == method)
                    resultList.Add(cmd);
            resultList.Sort(CompareItemsByDisplayName);
            return resultList.ToArray();
        }

        /// <summary>
        /// Only string properties whose Configurable type derives from ConfigItem are turned into
        /// ID collections, because the string holds a serialized list of IDs. inst is cast to
        /// ConfigItem, so it must be a configuration item. A null value becomes an empty serialize
        /// string, which the collection then presents as no IDs.
        /// </summary>
        public ConfigIDCollection[] GetConfigIdCollections(object inst)
        {
            List<ConfigIDCollection> collections = new List<ConfigIDCollection>();
            foreach (PropertyInfo prop in inst.GetType().GetProperties())
            {
                if (ReflectionUtils.AttributeExists(prop, typeof(ConfigurableAttribute)))
                {
                    ConfigurableAttribute confAttr = prop.GetCustomAttribute(typeof(ConfigurableAttribute)) as ConfigurableAttribute;
                    if (confAttr.ConfigType.IsSubclassOf(typeof(ConfigItem)) && prop.PropertyType.Equals(typeof(string)))
                    {
                        ConfigIDCollection idCollection = new ConfigIDCollection(confAttr.ConfigType, prop.Name, (ConfigItem)inst);
                        idCollection.SetDisplayName(ReflectionUtils.PropertyDisplayName(prop));
                        if (prop.GetValue(inst) == null)
                            idCollection.SerializeString = string.Empty;
                        else idCollection.SerializeString = prop.GetValue(inst).ToString();
                        collections.Add(idCollection);
                    }
                }
            }
            return collections.ToArray();
        }
        /// <summary>
        /// Collects the items a configuration object links to. An int property holds one ID, with 0
        /// meaning no link. A string property holds a serialized ID list parsed by
        /// ConfigIDCollection. IDs that no longer resolve are skipped, and the same item can appear
        /// more than once when several properties point to it.
        /// </summary>
        public ConfigItem[] GetLinkedConfigItems(object inst)
        {
            List<ConfigItem> resultSet = new List<ConfigItem>();
            foreach (PropertyInfo prop in inst.GetType().GetProperties())
            {
                try
                {
                    // When the attribute is absent, AttributeExists can still return a message; a
                    // non-empty message is reported as critical and the property is skipped.
                    if (ReflectionUtils.AttributeExists(prop, typeof(ConfigurableAttribute), out string message))
                    {
                        if (ReflectionUtils.AttributeExists(prop, typeof(ParentConfigIDAttribute)))
                            continue; // parent should be found by itself walking the tree
                        ConfigurableAttribute confAttr = prop.GetCustomAttribute(typeof(ConfigurableAttribute)) as ConfigurableAttribute;
                        if (confAttr.ConfigType.IsSubclassOf(typeof(ConfigItem)))
                        {
                            if (prop.PropertyType.Equals(typeof(int)))
                            {
                                int value = (int)prop.GetValue(inst);
                                if (value == 0) continue;
                                ConfigItem item = Find(confAttr.ConfigType, value);
                                if (item == null) continue;
                                resultSet.Add(item);
                            }
                            else if (prop.PropertyType.Equals(typeof(string)))
                            {
                                int[] values = ConfigIDCollection.ParseSerializeString(ValueUtils.ValueToString(prop.GetValue(inst)));
                                foreach (int id in values)
                                {
                                    ConfigItem item = Find(confAttr.ConfigType, id);
                                    if (item != null) resultSet.Add(item);
                                }
                            }

                        }
                    }
                    else if (!string.IsNullOrEmpty(message))
                        RaiseMessageCritical(message);
                }
                catch (Exception e)
                {
                    RaiseMessageCritical(e.Message);
                }
            }
            return resultSet.ToArray();
        }
        /// <summary>
        /// Narrower form of the link scan: only properties whose Configurable type equals
        /// configType exactly count, so a property declared with a base or derived type is not
        /// matched. With withID above 0 only links to that ID are returned, which lets
        /// GetReferalConfigItems test whether an object points to one particular item.
        /// </summary>
        public ConfigItem[] GetLinkedConfigItems(object inst, Type configType, int withID = 0)
        {
            List<ConfigItem> resultSet = new List<ConfigItem>();
            foreach (PropertyInfo prop in inst.GetType().GetProperties())
            {
                try
                {
                    if (ReflectionUtils.AttributeExists(prop, typeof(ConfigurableAttribute), out string message))
                    {
                        if (ReflectionUtils.AttributeExists(prop, typeof(ParentConfigIDAttribute)))
                            continue; // parent should be found by itself walking the tree
                        ConfigurableAttribute confAttr = prop.GetCustomAttribute(typeof(ConfigurableAttribute)) as ConfigurableAttribute;
                        if (confAttr.ConfigType.Equals(configType))
                        {
                            if (prop.PropertyType.Equals(typeof(int)))
                            {
                                int value = (int)prop.GetValue(inst);
                                if (value == 0) continue;
                                ConfigItem item = Find(confAttr.ConfigType, value);
                                if (item == null) continue;
                                if (withID > 0)
                                {
                                    if (item.ID == withID) resultSet.Add(item);
                                }
                                else resultSet.Add(item);
                            }
                            else if (prop.PropertyType.Equals(typeof(string)))
                            {
                                // A null string property is skipped here, while the wider overload
                                // passes it through ValueUtils.ValueToString before parsing.
                                object obj = prop.GetValue(inst);
                                if (obj != null)
                                {
                                    int[] values = ConfigIDCollection.ParseSerializeString(obj.ToString());
                                    foreach (int id in values)
                                    {
                                        ConfigItem item = Find(confAttr.ConfigType, id);
                                        if (item != null)
                                        {
                                            if (withID > 0)
                                            {
                                                if (item.ID == withID) resultSet.Add(item);
                                            }
                                            else resultSet.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(message))
                        RaiseMessageCritical(message);
                }
                catch (Exception e)
                {
                    RaiseMessageCritical(e.Message);
                }
            }
            return resultSet.ToArray();
        }
        /// <summary>
        /// Finds every item that refers to inst. Every item of every registered collection is
        /// scanned twice: once through its properties via GetLinkedConfigItems, once through its
        /// extended configuration properties via ContainsConfigLink. The cost grows with the total
        /// number of items times their properties. IsSubclassOf is strict, so an object whose exact
        /// type is ConfigItem, or any non-item, yields an empty array.
        /// </summary>
        public ConfigItem[] GetReferalConfigItems(Object inst)
        {
            List<ConfigItem> resultSet = new List<ConfigItem>();
            Type exploreType = inst.GetType();
            if (exploreType.IsSubclassOf(typeof(ConfigItem)))
            {
                int itemID = ((ConfigItem)inst).ID;
                foreach (Type t in CollectionWrappersDict.Keys)
                {
                    ConfigItem[] itemsFromCollection = CollectionWrappersDict[t].GetItems();
                    for (int i = 0; i < itemsFromCollection.Length; i++)
                    {
                        if (GetLinkedConfigItems(itemsFromCollection[i], exploreType, itemID).Length > 0)
                        {
                            if (!resultSet.Contains(itemsFromCollection[i])) resultSet.Add(itemsFromCollection[i]);
                        }
                        if (itemsFromCollection[i].GetExtendedConfigProperties().ContainsConfigLink(exploreType, itemID))
                        {
                            if (!resultSet.Contains(itemsFromCollection[i])) resultSet.Add(itemsFromCollection[i]);
                        }
                    }
                }
            }
            return resultSet.ToArray();
        }
       
      
        /// <summary>
        /// Copies caption, field type name and field properties from the data field onto the
        /// parameter and saves it right away through Save.
        /// </summary>
        public void UpdateConfigParameterFromConfigDataField(ConfigParameter prm, ConfigDataField df)
        {
            prm.DisplayName = df.Caption;
            prm.DataFieldTypeName = df.DataFieldTypeName;
            prm.DataFieldProperties = df.DataFieldProperties;
            prm.Save();
        }
       
        /// <summary>
        /// A null command is ignored. A parameter is updated only when the field set contains its
        /// ColumnSourceName and returns a non-null field for it; other parameters stay as they are.
        /// </summary>
        public void UpdateCommandParametersFromConfigDataFields(ConfigCommand cmd, ConfigDataFieldSet dfs)
        {
            if (cmd == null) return;
            foreach (ConfigParameter param in cmd.GetConfigParameters())
            {
                if (dfs.Contains(param.ColumnSourceName))
                {
                    ConfigDataField srcCol = dfs.GetConfig(param.ColumnSourceName);
                    if (srcCol != null)
                        UpdateConfigParameterFromConfigDataField(param, srcCol);
                }
            }
        }

        /// <summary>
        /// Lists the names of the item's public methods carrying the Configurable attribute,
        /// inherited ones included; overloads with the same name appear once per overload.
        /// </summary>
        public string[] GetConfigMethods(ConfigItem item)
        {
            MethodInfo[] methods = item.GetType().GetMethods();
            List<string> resultList = new List<string>();
            foreach (MethodInfo method in methods)
            {
                if (method.GetCustomAttribute(typeof(ConfigurableAttribute)) != null)
                    resultList.Add(method.Name);
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Turns every public method of the type that has a ScriptableMethod attribute into a name
        /// and description pair.
        /// </summary>
        public ScriptableMethodInfo[] GetScriptableMethods(Type t)
        {
            MethodInfo[] methods = t.GetMethods();
            List<ScriptableMethodInfo> resultList = new List<ScriptableMethodInfo>();
            foreach (MethodInfo method in methods)
            {
                ScriptableMethodAttribute attr = method.GetCustomAttribute(typeof(ScriptableMethodAttribute)) as ScriptableMethodAttribute;
                if (attr != null)
                {
                    ScriptableMethodInfo info = new ScriptableMethodInfo();
                    info.MethodName = method.Name;
                    info.MethodDescription = attr.MethodDescription;
                    resultList.Add(info);
                }
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Scriptable methods of the application manager itself.
        /// </summary>
        public ScriptableMethodInfo[] GetScriptableMethods()
        {
            return GetScriptableMethods(typeof(GingerAppManager));
        }

        /// <summary>
        /// Scriptable methods of the item's extended configurable type, not of the item's own
        /// class.
        /// </summary>
        public ScriptableMethodInfo[] GetScriptableMethods(ConfigItem item)
        {
            return GetScriptableMethods(item.GetExtendedConfigurableType());
        }

        /// <summary>
        /// ID 0 is never a defined component or command, so the collection is not searched for it.
        /// </summary>
        public bool IsDefinedComponent(int id)
        {
            if (id == 0) return false;
            return Components.Exists(id);
        }

        public bool IsDefinedCommand(int id)
        {
            if (id == 0) return false;
            return Commands.Exists(id);
        }

        /// <summary>
        /// A null configuration has no user properties; otherwise the answer comes from the
        /// configuration itself.
        /// </summary>
        public bool HaveUserProperties(ConfigGingerComponent config)
        {
            if (config == null) return false;
            return config.HaveUserProperties();
        }

        /// <summary>
        /// Builds the selection filter text for a property. An explicit ContextConfig attribute
        /// wins; otherwise a ConfigCommandMethod attribute is turned into method conditions: one
        /// method gives "Method=N", several are joined with " OR ". For methods with values 1 and 3
        /// the result is "Method=1 OR Method=3", which GetConfigItemsOfType routes to the OR
        /// variant. With neither attribute the result is empty.
        /// </summary>
        public static string GetContextConfig(PropertyInfo pInfo)
        {
            object[] attrs = pInfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
            {
                ContextConfigAttribute contextConfigAttr = attrs[i] as ContextConfigAttribute;
                if (contextConfigAttr != null)
                    return contextConfigAttr.Context;
            }
            for (int i = 0; i < attrs.Length; i++)
            {
                if (attrs[i] is ConfigCommandMethodAttribute)
                {
                    ConfigCommandMethodAttribute attr = attrs[i] as ConfigCommandMethodAttribute;
                    if (attr.AvailableMethods == 1)
                        return "Method=" + (int)attr.Method;
                    else
                    {
                        StringBuilder strb = new StringBuilder();
                        for (int methodIndex = 0; methodIndex < attr.AvailableMethods; methodIndex++)
                        {
                            if (methodIndex > 0)
                                strb.Append(" OR ");
                            strb.Append("Method=");
                            strb.Append((int)attr[methodIndex]);
                        }
                        return strb.ToString();
                    }
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// An explicit ConfigDescription attribute wins; otherwise the description comes from
        /// ReflectionUtils.PropertyDescription.
        /// </summary>
        public static string GetDescriptionConfig(PropertyInfo pInfo)
        {
            object[] attrs = pInfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
                if (attrs[i] is ConfigDescriptionAttribute) return ((ConfigDescriptionAttribute)attrs[i]).Description;
            return ReflectionUtils.PropertyDescription(pInfo);
        }
        /// <summary>
        /// Returns the configuration type of the first Configurable attribute found, or
        /// typeof(object) when there is none.
        /// </summary>
        public static Type GetTargetPropertyType(PropertyInfo pinfo)
        {
            object[] attrs = pinfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
            {
                if (attrs[i] is ConfigurableAttribute)
                    return ((ConfigurableAttribute)attrs[i]).ConfigType;
            }
            return typeof(object);
        }
        // SelectTypeAttribute
        public static Type GetSelectingType(PropertyInfo pinfo)
        {
            // Null, not an empty type, when the property has no SelectType attribute; callers such
            // as GetDataFieldsForNewItem pass that null on.
            object[] attrs = pinfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
            {
                if (attrs[i] is SelectTypeAttribute)
                    return ((SelectTypeAttribute)attrs[i]).SelectingType;
            }
            return null;
        }
        // SelectFileAttribute
        public static string GetSelectingFile(PropertyInfo pinfo)
        {
            // Empty string when there is no SelectFile attribute.
            object[] attrs = pinfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
            {                
                if (attrs[i] is SelectFileAttribute)
                    return ((SelectFileAttribute)attrs[i]).Filter;
            }
            return string.Empty;
        }
        // TypeNameStoreAttribute
        public static string GetTypeNameStorePropertyName(PropertyInfo pinfo)
        {
            // Returns the name of the property that stores the type name, or an empty string when
            // the attribute is absent.
            object[] attrs = pinfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
            {
                TypeNameStoreAttribute attr = attrs[i] as TypeNameStoreAttribute;
                if (attr != null)
                    return attr.TypeNameStorePropertyName;
            }
            return string.Empty;
        }
        /// <summary>
        /// Snapshot of every configurable property of the item keyed by name, nulls included, in
        /// the shape the filter methods above take as a context.
        /// </summary>
        public static GingerContext GetPropertiesContext(ConfigItem item)
        {
            GingerContext context = new GingerContext();
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(item.GetType(), typeof(ConfigurableAttribute));
            
            for (int i = 0; i < pinfos.Length; i++)
                context.Add(pinfos[i].Name, pinfos[i].GetValue(item, null));
            return context;
        }

        /// <summary>
        /// IsOptional, IsLocked, IsDisposable and IsImportant each only test for the presence of
        /// one marker attribute.
        /// </summary>
        public static bool IsOptional(PropertyInfo pinfo)
        {
            return ReflectionUtils.AttributeExists(pinfo, typeof(ConfigOptionalAttribute));
        }

        public static bool IsLocked(PropertyInfo pinfo)
        {
            return ReflectionUtils.AttributeExists(pinfo, typeof(ConfigNotEditableAttribute));
        }

        public static bool IsDisposable(PropertyInfo pinfo)
        {
            return ReflectionUtils.AttributeExists(pinfo, typeof(ConfigDisposableAttribute));
        }
        /// <summary>
        /// Returns the DisposeValue of the first ConfigDisposable attribute, which may itself be
        /// null, or null when the attribute is absent.
        /// </summary>
        public static object GetDisposeValue(PropertyInfo pinfo)
        {
            object[] attrs = pinfo.GetCustomAttributes(true);
            for (int i = 0; i < attrs.Length; i++)
            {
                ConfigDisposableAttribute attr = attrs[i] as ConfigDisposableAttribute;
                if (attr != null)
                    return attr.DisposeValue;
            }
            return null;
        }
      
        public static bool IsImportant(PropertyInfo pinfo)
        {
            return ReflectionUtils.AttributeExists(pinfo, typeof(ConfigImportantAttribute));
        }

        /// <summary>
        /// Finds the property of the explored type that holds the ID of its parent of the given
        /// type: it must carry ParentConfigID and its Configurable type must equal parentConfigType
        /// exactly. Null means the type has no such parent link.
        /// </summary>
        public static PropertyInfo GetPropertyParent(Type exploredConfigType, Type parentConfigType)
        {
            PropertyInfo[] pinfos = ReflectionUtils.ExtractPropertiesByAttribute(exploredConfigType, typeof(ParentConfigIDAttribute));
            for (int i = 0; i < pinfos.Length; i++)
            {
                Type tp = GetAttributeConfigType(pinfos[i]);
                if (parentConfigType.Equals(tp)) return pinfos[i];
            }
            return null;
        }
        /// <summary>
        /// Only the first Configurable attribute is read; with none the result is typeof(object).
        /// </summary>
        public static Type GetAttributeConfigType(PropertyInfo pInfo)
        {
            object[] attrs = pInfo.GetCustomAttributes(typeof(ConfigurableAttribute), true);
            if (attrs.Length == 0) return typeof(object);
            if (attrs[0] is ConfigurableAttribute) return ((ConfigurableAttribute)attrs[0]).ConfigType;
            else return typeof(object);
        }
       
        /// <summary>
        /// Lets a property take its configuration type from the item at runtime.
        /// SelectConfigTypePropertyName names another property of the item, matched without regard
        /// to case, whose value is used as the type; a value that is not a Type yields null.
        /// Without an item, without the attribute, or when no property matches, the static
        /// attribute type is returned.
        /// </summary>
        public static Type GetAttributeConfigType(PropertyInfo pInfo, ConfigItem item)
        {
            if (item == null) return GetAttributeConfigType(pInfo);
            object[] attrs = pInfo.GetCustomAttributes(typeof(SelectConfigTypePropertyNameAttribute), true);
            if (attrs.Length == 0) return GetAttributeConfigType(pInfo);
            if (attrs[0] is SelectConfigTypePropertyNameAttribute)
            {
                string propName = ((SelectConfigTypePropertyNameAttribute)attrs[0]).PropertyName;
                PropertyInfo[] properties = item.GetType().GetProperties();
                for (int i = 0; i < properties.Length; i++)
                    if (properties[i].Name.Equals(propName, StringComparison.CurrentCultureIgnoreCase))
                        return properties[i].GetValue(item) as Type;
            }
            return GetAttributeConfigType(pInfo);
        }
        
        /// <summary>
        /// Properties without a ConfigOrder attribute get 1000 by default, so explicitly ordered
        /// properties with smaller numbers sort before them.
        /// </summary>
        public static int GetAttributeOrder(PropertyInfo pInfo, int missingValue = 1000)
        {
            ConfigOrderAttribute attrs = pInfo.GetCustomAttribute(typeof(ConfigOrderAttribute), true) as ConfigOrderAttribute;
            if (attrs == null) return missingValue;
            return attrs.Order;
        }
        
        /// <summary>
        /// Builds the input fields a user must fill before creating an item of the type, from
        /// properties marked ConfigCreateNewRequied. Candidates are walked from last to first, so
        /// fields are added in reverse of the order ExtractPropertiesByAttribute returns.
        /// Properties whose type is not handled below (for example bool or DateTime) get no field.
        /// </summary>
        public static DataFieldSet GetDataFieldsForNewItem(Type configType, GingerAppManager appManager)
        {
            DataFieldSet result = new DataFieldSet(appManager);
            PropertyInfo[] candidates = ReflectionUtils.ExtractPropertiesByAttribute(configType, typeof(ConfigCreateNewRequiedAttribute));
            for (int i = candidates.Length - 1; i >= 0; i--)
            {
                if (ReflectionUtils.AttributeExists(candidates[i], typeof(ConfigurableAttribute)))
                {
                    ConfigurableAttribute confAttr = candidates[i].GetCustomAttribute(typeof(ConfigurableAttribute)) as ConfigurableAttribute;
                    // An int property with a Configurable type derived from ConfigItem is a link,
                    // so it becomes a picker of that item type, restricted by any SelectType
                    // attribute and by the filter text from GetContextConfig. The continue keeps
                    // it from also being added as a plain integer field below.
                    if (confAttr.ConfigType.IsSubclassOf(typeof(ConfigItem)))
                        if (candidates[i].PropertyType == typeof(int))
                        {
                            DataFieldConfigItem fieldConfItem = new DataFieldConfigItem();
                            fieldConfItem.FieldName = candidates[i].Name;
                            fieldConfItem.Caption = ReflectionUtils.PropertyDisplayName(candidates[i]);
                            fieldConfItem.ConfigType = confAttr.ConfigType;
                            fieldConfItem.ConfigManager = appManager.ConfigManager;
                            fieldConfItem.DataType = typeof(int);
                            fieldConfItem.SelectType = GetSelectingType(candidates[i]);
                            fieldConfItem.SelectFilter = GetContextConfig(candidates[i]);
                            result.Add(fieldConfItem);
                            continue;
                        }
                }
                if (candidates[i].PropertyType.IsEnum)
                {
                    DataFieldEnum fieldEnum = new DataFieldEnum();
                    fieldEnum.EnumType = candidates[i].PropertyType;
                    fieldEnum.FieldName = candidates[i].Name;
                    fieldEnum.Caption = ReflectionUtils.PropertyDisplayName(candidates[i]);
                    result.Add(fieldEnum);
                }

                else if (candidates[i].PropertyType == typeof(int))
                {
                    // Plain int inputs are created with negatives disallowed.
                    DataFieldInteger fieldInt = new DataFieldInteger();
                    fieldInt.FieldName = candidates[i].Name;
                    fieldInt.Caption = ReflectionUtils.PropertyDisplayName(candidates[i]);
                    fieldInt.AllowNegative = false;
                    result.Add(fieldInt);
                }
                else if (candidates[i].PropertyType == typeof(string))
                {
                    // For strings a file selector takes priority over a type selector, and a plain
                    // text field is the fallback.
                    if (ReflectionUtils.AttributeExists(candidates[i], typeof(SelectFileAttribute)))
                    {
                        SelectFileAttribute selectFileAttr = candidates[i].GetCustomAttribute(typeof(SelectFileAttribute)) as SelectFileAttribute;
                        DataFieldFileName fieldFile = new DataFieldFileName();
                        fieldFile.FieldName = candidates[i].Name;
                        fieldFile.Caption = ReflectionUtils.PropertyDisplayName(candidates[i]);
                        fieldFile.Filter = selectFileAttr.Filter;
                        fieldFile.ShortFileName = selectFileAttr.ShortName;
                        result.Add(fieldFile);
                    }
                    else if (ReflectionUtils.AttributeExists(candidates[i], typeof(SelectTypeAttribute)))
                    {
                        SelectTypeAttribute comboAttr = candidates[i].GetCustomAttribute(typeof(SelectTypeAttribute)) as SelectTypeAttribute;
                        DataFieldTypeName fieldType = new DataFieldTypeName();
                        fieldType.SelectType = comboAttr.SelectingType;
                        fieldType.FieldName = candidates[i].Name;
                        fieldType.Caption = ReflectionUtils.PropertyDisplayName(candidates[i]);
                        result.Add(fieldType);
                    }
                    else
                    {
                        DataFieldString fieldText = new DataFieldString();
                        fieldText.FieldName = candidates[i].Name;
                        fieldText.Caption = ReflectionUtils.PropertyDisplayName(candidates[i]);
                        result.Add(fieldText);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps the value kinds that have a direct CLR type; every other kind, including enum,
        /// entity, bytes and image, maps to object.
        /// </summary>
        public static Type GetTypeOfGinger(GingerValueType gType)
        {
            switch (gType)
            {
                case GingerValueType.gBool:
                    return typeof(bool);
                case GingerValueType.gDateTime:
                    return typeof(DateTime);
                case GingerValueType.gInt:
                    return typeof(int);
                case GingerValueType.gDecimal:
                    return typeof(decimal);
                case GingerValueType.gString:
                    return typeof(string);
                default:
                    return typeof(object);
            }
        }
        /// <summary>
        /// The checks run in order, so DateTime is tested before the numeric checks and any type
        /// that matches none of them, such as Guid or byte[], is reported as gString.
        /// </summary>
        public static GingerValueType GetGingerTypeOfType(Type t)
        {
            if (t.Equals(typeof(DateTime))) return GingerValueType.gDateTime;
            if (ReflectionUtils.IsIntegerDataType(t)) return GingerValueType.gInt;
            if (ReflectionUtils.IsFloatDataType(t)) return GingerValueType.gDecimal;
            if (t.Equals(typeof(bool))) return GingerValueType.gBool;
            if (t.IsEnum) return GingerValueType.gEnum;
            return GingerValueType.gString;

        }
        /// <summary>
        /// A type name that Type.GetType cannot resolve gives null, and the resulting exception in
        /// GetGingerTypeOfType is caught, so unknown names fall back to gString.
        /// </summary>
        public static GingerValueType GetGingerTypeOfTypeName(string typeName)
        {
            try
            {
                return GetGingerTypeOfType(Type.GetType(typeName));
            }
            catch
            {
                return GingerValueType.gString;
            }
        }
        /// <summary>
        /// Parses a text expression into a value of the type, with fallbacks instead of exceptions.
        /// Numeric types yield an int or a double only, and both parse with the current culture:
        /// for an integer type "12" gives 12 and "x" gives 0; for a non-integer numeric type "2"
        /// gives 2.0 and a failed parse gives int 0. Types not handled here get the expression
        /// string back unchanged.
        /// </summary>
        public static object GetDefaultValueOfType(Type dataType, string valueExpression)
        {
            if (ReflectionUtils.IsNumericDataType(dataType))
            {
                if (string.IsNullOrEmpty(valueExpression)) return 0;
                else if (ReflectionUtils.IsIntegerDataType(dataType))
                {
                    int i;
                    if (int.TryParse(valueExpression, out i)) return i;
                    else return 0;
                }
                else
                {
                    double d;
                    if (double.TryParse(valueExpression, out d)) return d;
                    else return 0;
                }
            }
            else if (dataType.Equals(typeof(bool)))
            {
                if (string.IsNullOrEmpty(valueExpression)) return false;
                bool b;
                if (Boolean.TryParse(valueExpression, out b)) return b;
                else return false;
            }
            else if (dataType.Equals(typeof(byte[])))
                return (new byte[0]);
            else if (dataType.Equals(typeof(DateTime)))
            {
                // An empty or unparsable date falls back to the current local time, so two calls
                // with the same empty expression return different values.
                if (string.IsNullOrEmpty(valueExpression)) return DateTime.Now;
                DateTime t;
                if (DateTime.TryParse(valueExpression, out t)) return t;
                return DateTime.Now;
            }
            else if (dataType.Equals(typeof(string)))
            {
                if (string.IsNullOrEmpty(valueExpression)) return string.Empty;
                else return valueExpression;
            }
            return valueExpression;

        }
        public static object GetDefaultValueOfType(GingerValueType gType, string valueExpression)
        {
            return GetDefaultValueOfType(GetTypeOfGinger(gType), valueExpression);

        }
        /// <summary>
        /// Defaults per value kind: compound and entity references default to 0, bytes and image to
        /// an empty array, DateTime to the current time, and every kind not listed, including
        /// string, enum and link, to an empty string.
        /// </summary>
        public static object GetDefaultValueOfType(GingerValueType gType)
        {
            if (gType == GingerValueType.gBool) return false;
            else if (gType == GingerValueType.gBytes) return (new byte[0]);
            else if (gType == GingerValueType.gCompaund) return 0;
            else if (gType == GingerValueType.gCustom) return string.Empty;
            else if (gType == GingerValueType.gDateTime) return DateTime.Now;
            else if (gType == GingerValueType.gDecimal) return decimal.Zero;
            else if (gType == GingerValueType.gEntity) return 0;
            else if (gType == GingerValueType.gImage) return (new byte[0]);
            else if (gType == GingerValueType.gInt) return 0;
            else return string.Empty;
        }
        /// <summary>
        /// Null and unknown items both map to the application category. The type tests run in order
        /// and the first match wins, so a class deriving from two of the listed types would take
        /// the earlier category.
        /// </summary>
        public static GingerObjectCategory GetConfigCategory(ConfigItem item)
        {
            if (item == null)
                return GingerObjectCategory.application;
            else if (item is ConfigDocument)
                return GingerObjectCategory.document;
            else if (item is ConfigDataTableController)
                return GingerObjectCategory.table;
            else if (item is ConfigReferenceBook)
                return GingerObjectCategory.book;
            else if (item is ConfigDataListController)
                return GingerObjectCategory.list;
            else if (item is ConfigDataPresentation)
                return GingerObjectCategory.presentation;
            else if (item is ConfigGingerComponent)
                return GingerObjectCategory.component;
            else
                return GingerObjectCategory.application;
        }
        
        /// <summary>
        /// The manager has no reference to the application manager of its own; it asks the host
        /// through AppManagerRequied and returns whatever the handler put into the arguments, or
        /// null when no handler is attached.
        /// </summary>
        public GingerAppManager GetAppManager()
        {
            GingerApplicationEventArgs eventArgs = new GingerApplicationEventArgs();
            AppManagerRequied?.Invoke(this, eventArgs);
            return eventArgs.AppManager;
        }

        /// <summary>
        /// Accepted starts as false, so with no handler every write check is refused.
        /// </summary>
        internal bool RaiseItemCheckWrite(ConfigItem item)
        {
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = false };
            ItemCheckWrite?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }

        /// <summary>
        /// Creation pipeline with early exits. If the item's new-item properties are not set, the
        /// host must supply them through ItemPropertiesNeed, and a refusal stops creation. Then the
        /// item's PerformInital must succeed, otherwise a critical message is raised. Only after
        /// both does ItemCreating decide, and no handler means no creation.
        /// </summary>
        internal bool RaiseCreatingItem(ConfigItem item)
        {
            if (item.NewItemPropertiesIsSet() == false)
            {
                if (RaiseItemPropertiesNeed(item) == false) return false;
            }
            if (!item.PerformInital())
            {
                RaiseMessageCritical("Initial operations fail");
                return false;
            }
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = false };
            ItemCreating?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }

        /// <summary>
        /// Updating works on a clone, and the host is always asked for properties before
        /// ItemUpdating decides, so cancelling the properties prompt leaves the original item
        /// untouched.
        /// </summary>
        internal bool RaiseUpdateItem(ConfigItem cloneItem)
        {
            if (RaiseItemPropertiesNeed(cloneItem) == false) return false;
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(cloneItem) { Accepted = false };
            ItemUpdating?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }
        /// <summary>
        /// Pure notification after a successful update: Accepted is preset to true and the result
        /// is not read back.
        /// </summary>
        internal void RaiseItemUpdated(ConfigItem item)
        {
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = true };
            ItemUpdated?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Save uses the same ItemUpdating event as an update but skips the properties prompt, so
        /// handlers cannot tell the two apart from the event alone.
        /// </summary>
        internal bool RaiseSaveItem(ConfigItem item)
        {
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = false };
            ItemUpdating?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }

        internal bool RaiseItemPropertiesNeed(ConfigItem item)
        {
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = false };
            ItemPropertiesNeed?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }
        internal bool RaiseConfirmDeleteItem(ConfigItem item)
        {
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = false };
            ItemConfirmDeleteNeed?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }

        /// <summary>
        /// Deletion needs two approvals in order: ItemConfirmDeleteNeed must accept first, and only
        /// then is ItemDeleting raised; either one refusing, or having no handler, keeps the item.
        /// </summary>
        internal bool RaiseDeleteItem(ConfigItem item)
        {
            if (RaiseConfirmDeleteItem(item) != true) return false;
            GingerConfigEventArgs eventArgs = new GingerConfigEventArgs(item) { Accepted = false };
            ItemDeleting?.Invoke(this, eventArgs);
            return eventArgs.Accepted;
        }

        /// <summary>
        /// Result starts as false, so without a handler the assembly counts as not loaded.
        /// </summary>
        internal bool RaiseTryLoadAssembly(string fileName)
        {
            StringEventArgs eventArgs = new StringEventArgs(fileName)
            {
                Result = false
            };
            TryLoadAssembly?.Invoke(this, eventArgs);
            return eventArgs.Result;
        }

        /// <summary>
        /// Maps each value kind to the data field class that edits it; a kind not listed yields
        /// null, so callers must handle a missing editor type.
        /// </summary>
        public static Type GetDataFieldType(GingerValueType valueType)
        {
            if (valueType == GingerValueType.gBool) return typeof(DataFieldBool);
            else if (valueType == GingerValueType.gBytes) return typeof(DataFieldBytes);
            else if (valueType == GingerValueType.gCompaund) return typeof(DataFieldCompaund);
            else if (valueType == GingerValueType.gDateTime) return typeof(DataFieldDateTime);
            else if (valueType == GingerValueType.gDecimal) return typeof(DataFieldDecimal);
            else if (valueType == GingerValueType.gEntity) return typeof(DataFieldEntity);
            else if (valueType == GingerValueType.gImage) return typeof(DataFieldImage);
            else if (valueType == GingerValueType.gInt) return typeof(DataFieldInteger);
            else if (valueType == GingerValueType.gString) return typeof(DataFieldString);
            else if (valueType == GingerValueType.gLink) return typeof(DataFieldStringLink);
            else if (valueType == GingerValueType.gEnum) return typeof(DataFieldEnum);
            else if (valueType == GingerValueType.gCustom) return typeof(DataFieldWithCustomEditor);
            else return null;
        }
        /// <summary>
        /// Culture-sensitive ordering by DisplayName through string.CompareTo; used as the sort
        /// comparison by the query methods above.
        /// </summary>
        public static int CompareItemsByDisplayName(ConfigItem c1, ConfigItem c2)
        {
            return c1.DisplayName.CompareTo(c2.DisplayName);
        }
        /// <summary>
        /// Returns a fixed display caption for each load model. The checks run in order, so the
        /// default(DataLoadModel) branch catches the zero value only if onStart did not already
        /// match it, and a value matching none of the branches gets an empty string.
        /// </summary>
        public static string GetLoadModelDisplayName(DataLoadModel model)
        {
            if (model == DataLoadModel.onStart) return "общая (при запуске)";
            else if (model == default(DataLoadModel)) return "общая (по первому запросу)";
            else if (model == DataLoadModel.lazyLoad) return "общая ('ленивая загрузка')";
            else if (model == DataLoadModel.onRequest) return "частная (новая каждый запрос)";
            if (model == DataLoadModel.onActivate) return "общая (обновляется при запросе)";
            else return string.Empty;
        }
        /// <summary>
        /// Prefers the display name defined for the type in configuration and falls back to the
        /// plain type name; a null type gives an empty string.
        /// </summary>
        public static string GetTypeDisplayName(Type t)
        {
            if (t == null) return string.Empty;
            string configDisplayName = ReflectionUtils.TypeConfigDisplayName(t);
            if (string.IsNullOrEmpty(configDisplayName))
                return t.Name;
            else return configDisplayName;
        }
        /// <summary>
        /// Table controllers are searched before list controllers, so an ID present in both
        /// collections resolves to the table controller.
        /// </summary>
        public IConfigController FindConfigController(int configID)
        {
            if (DataTableControllers.Exists(configID)) return DataTableControllers.Find(configID);
            else if (DataListControllers.Exists(configID)) return DataListControllers.Find(configID);
            else return null;
        }
        /// <summary>
        /// Books are matched by the entity's ID, in collection order.
        /// </summary>
        public ConfigReferenceBook[] DetectSelectableReferenceBooks(ConfigEntityInfo entity)
        {
            List<ConfigReferenceBook> books = new List<ConfigReferenceBook>();
            foreach (ConfigReferenceBook book in ReferenceBooks)
                if (book.EntityInfoID == entity.ID) books.Add(book);
            return books.ToArray();
        }
        /// <summary>
        /// Resolution order for a parameter: an explicitly bound reference book gives exactly that
        /// book; otherwise a bound entity gives all its books; otherwise a parameter whose data
        /// field type is DataFieldEntity may name its entity through the extended property
        /// EntityID. Anything else gives an empty array.
        /// </summary>
        public ConfigReferenceBook[] DetectSelectableReferenceBooks(ConfigParameter configParam)
        {
            if (ReferenceBooks.Exists(configParam.ConfigReferenceBookID))
                return new ConfigReferenceBook[1] { ReferenceBooks.Find(configParam.ConfigReferenceBookID) };
            else if (Entities.Exists(configParam.ConfigEntityID))
                return DetectSelectableReferenceBooks(Entities.Find(configParam.ConfigEntityID));
            else // param with DataFieldEntity should have 'EntityID' property
            {
                int entityID;
                // All three conditions must hold: the field type is DataFieldEntity or derived,
                // EntityID parses as an int, and an entity with that ID exists.
                if (ReflectionUtils.IsTypeOrSubClass(configParam.DataFieldType, typeof(DataFieldEntity)) &&
                    int.TryParse(configParam.GetExtendedConfigPropertyValue("EntityID"),out entityID) &&
                    Entities.Exists(entityID)
                    )
                    return DetectSelectableReferenceBooks(Entities.Find(entityID));
                else
                    return new ConfigReferenceBook[0];
            }
        }
        /// <summary>
        /// Concatenates the books of all the command's parameters in parameter order, without
        /// removing duplicates when parameters share an entity.
        /// </summary>
        public ConfigReferenceBook[] DetectSelectableReferenceBooks(ConfigCommand cmd)
        {
            List<ConfigReferenceBook> collection = new List<ConfigReferenceBook>();
            foreach (ConfigParameter cmdParam in cmd.GetConfigParameters())
                collection.AddRange(DetectSelectableReferenceBooks(cmdParam));
            return collection.ToArray();
        }

        /// <summary>
        /// Only entity fields that are DataFieldEntity instances are resolved, through
        /// GetSelectorEntityID; every other field, or an unknown entity ID, gives an empty array.
        /// </summary>
        public ConfigReferenceBook[] DetectSelectableReferenceBooks(DataField df)
        {
            if (!df.IsEntity) return new ConfigReferenceBook[0];
            if (ReflectionUtils.IsTypeOrSubClass(df.GetType(), typeof(DataFieldEntity)))
            {
                int entityID = ((DataFieldEntity)df).GetSelectorEntityID();
                if (Entities.Exists(entityID)) return DetectSelectableReferenceBooks(Entities.Find(entityID));
            }
            return new ConfigReferenceBook[0];
        }
        /// <summary>
        /// Returns the first entity whose key property name matches, ignoring case under the
        /// current culture, or null.
        /// </summary>
        public ConfigEntityInfo FindEntityInfoByKeyField(string keyField)
        {
            foreach (ConfigEntityInfo entity in this.Entities)
                if (entity.KeyDataPropertyName.Equals(keyField, StringComparison.CurrentCultureIgnoreCase))
                    return entity;
            return null;
        }
     
        /// <summary>
        /// A field counts as edited in place when it has its own in-place edit command (non-zero
        /// ID), or when any table controller or document reports it; the first positive answer ends
        /// the search.
        /// </summary>
        public bool IsConfigFieldUsingEdit(ConfigDataField configField)
        {
            if (configField.ConfigInEditCommandID != 0) return true;
            foreach (ConfigDataTableController controller in DataTableControllers)
                if (controller.IsConfigFieldInEdit(configField)) return true;
            foreach(ConfigDocument doc in Documents)
                if (doc.IsConfigFieldInEdit(configField)) return true;
            return false;
        }
        /// <summary>
        /// Falls back to the ID as text when no item is found, so display never fails on stale
        /// links.
        /// </summary>
        public string GetItemDisplayName(Type configType, int id)
        {
            ConfigItem item = Find(configType, id);
            if (item == null) return id.ToString();
            else return item.DisplayName;
        }
        /// <summary>
        /// Expands a serialized ID list into display names joined by "; ". For IDs 4 and 9 where
        /// only 4 exists with name A, the result is "A; 9".
        /// </summary>
        public string GetCollectionIdDisplayName(Type configType, string idCollectionString)
        {
            int[] idList = ConfigIDCollection.ParseSerializeString(idCollectionString);
            StringBuilder strb = new StringBuilder();
            for (int i = 0; i < idList.Length; i++)
            {
                if (i > 0) strb.Append("; ");
                strb.Append(GetItemDisplayName(configType, idList[i]));
            }
            return strb.ToString();
        }
       
        /// <summary>
        /// Priority for the current user: RunTimeUser when set, then the name stored through
        /// SetCurrentUserName, then ConfigurationUser, which may itself be null or empty.
        /// </summary>
        public string GetCurrentUserName()
        {
            if (!string.IsNullOrEmpty(this.RunTimeUser))
                return this.RunTimeUser;
            if (!string.IsNullOrEmpty(_currentUserName))
                return _currentUserName;
            return this.ConfigurationUser;
        }

        public void SetCurrentUserName(string value)
        {
            _currentUserName = value;
        }

        private string _currentUserName;

        /// <summary>
        /// One Random instance per manager, created once, so NewID calls draw from a single
        /// sequence instead of reseeding each time.
        /// </summary>
        readonly Random rand = new Random();

        /// <summary>
        /// The attributes table has PropertyName as primary key, which makes Rows.Find by name in
        /// FindConfigProperty possible and rejects a second row with the same name. PropertyValue
        /// is typed object, so values keep their own types inside a DataSet.
        /// </summary>
        private DataTable CreateAttributesTable()
        {
            DataTable atrTable = new DataTable("ConfigurationProperties");
            DataColumn nameColumn = new DataColumn("PropertyName", typeof(string));
            atrTable.Columns.Add(nameColumn);
            atrTable.Columns.Add("PropertyValue", typeof(object));
            atrTable.PrimaryKey = new DataColumn[] { nameColumn };
            return atrTable;
        }
        /// <summary>
        /// Returns null when the DataSet has no ConfigurationProperties table or no row for the
        /// name, which the read methods take as leave the property unchanged. Otherwise it returns
        /// the stored value, which can be DBNull.
        /// </summary>
        private object FindConfigProperty(string propertyName, DataSet configDataSet)
        {
            if (configDataSet.Tables.IndexOf("ConfigurationProperties") < 0) return null;
            DataRow row = configDataSet.Tables["ConfigurationProperties"].Rows.Find(propertyName);
            if (row == null) return null;
            else return row[1];
        }
    }
}
