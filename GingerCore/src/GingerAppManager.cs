/*
 * Acts as the application hub. It ties itself to a configuration manager, an optional developer
 * configurator and an object factory through event subscriptions, and uses them to build
 * connectors, data controllers, services, reference books and entity managers, kept in
 * dictionaries keyed by configuration ID. Each startup loader reads config items, creates an
 * object through Factory, lets it accept the manager through SetAppManager, and registers only the
 * objects that accept. The constructor must run first because it creates the ConfigManager and the
 * listen manager; developer-only handlers do real work only after SetDevelopeMode. The class also
 * keeps exporter and reader registries, per-type bookmarks, a global entity context that raises
 * GlobalContextChanged, and an exchange context that can be turned into a DataTable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using GingerCore;
using GingerCore.Config;

namespace GingerCore
{
    public partial class GingerAppManager
    {
        /// <summary>
        /// Filled only by ConfigManager_ComponentValidated, keyed by the connector's ConfigID.
        /// DataConnectors returns this same dictionary instance, so callers see later additions and
        /// replacements.
        /// </summary>
        private Dictionary<int, IDataConnector> _dataConnectorsDict;
        public Dictionary<int, IDataConnector> DataConnectors { get { return _dataConnectorsDict; } }
        /// <summary>
        /// Live data controllers keyed by ConfigID. LoadDataControllers and RecreateObject add to
        /// it. ListenersManager_DataControllerRemove removes only those whose LoadModel is
        /// alwaysNew.
        /// </summary>
        private Dictionary<int, IDataController> _dataControllersDict;
        /// <summary>
        /// Holds only the services whose SetAppManager returned true in LoadServices. The start and
        /// end methods iterate this dictionary.
        /// </summary>
        private Dictionary<int, IGingerService> _serviceDict;
        /// <summary>
        /// Reference books already loaded; LoadReferenceBooks checks it so an ID is never loaded
        /// twice.
        /// </summary>
        private Dictionary<int, IReferenceBook> _referenceBookDict;
        /// <summary>
        /// Entity managers accepted in LoadEntityManagers, keyed by ConfigID.
        /// </summary>
        private Dictionary<int, IEntityManager> _entityManagerDict;
        private Dictionary<int, object> _refereceBookmarkDict;
        private Dictionary<int, string[]> _autoCompleteCasheDict;
        private Dictionary<int, IGingerInEditComponent> _inEditDict;
        /// <summary>
        /// Holds at most one reader per concrete runtime type; AddDataSetReader enforces this.
        /// </summary>
        private List<IDataSetReader> _readersList;
        /// <summary>
        /// Holds at most one exporter per concrete runtime type; AddExporter enforces this, and the
        /// GetFileExporter lookups search it in insertion order.
        /// </summary>
        private List<IExporter> _writersList;
        /// <summary>
        /// Created in the constructor and subscribed to DataControllerRemove, so releasing
        /// controllers is driven by this listen manager.
        /// </summary>
        DataListenManager _dataListenManager;
        /// <summary>
        /// Each SetExchangeContext overload clears and refills it. It is never appended to across
        /// calls.
        /// </summary>
        private List<GingerContext> ExchangeContextList { get; set; }
        /// <summary>
        /// Constructed with this manager and never replaced. Values are read both by entity
        /// ConfigID and by string key (see GlobalContextExport).
        /// </summary>
        private readonly GingerEntityContext _globalEntityContext;
        private List<StartupItem> _startupItemsList;
        private string _homePath;
        private string _binPath;
        private string _workstationID;
        private string _workstationName;
        private GingerFactoryBase _factory;
        private ConfigurationManager _configManager;
        private ConfigurationDeveloper _configDeveloper;
        /// <summary>
        /// Becomes true only when SetConfigDeveloper receives a non-null developer and has
        /// subscribed to its events.
        /// </summary>
        private bool _inDevelopeMode;

        private bool _isLoading;
        /// <summary>
        /// Set by ExecuteEnd before the services' end methods run.
        /// </summary>
        private bool _isExiting;
        private bool _isBusy;
        private int _busyErrorsCount;

        private string _currentAdress;
        private string _currentUser;

        private const string MACROS_PARAMETER_NAME = "RunMacroG7";

        public const string REFERENCE_ITEM_NAME = "ReferenceItem";

        public const string PM_ACCOUNT_LOGIN = "ZenlaToOnlineLogin";
        public const string PM_ACCOUNT_PASS = "ZenlaToOnlinePass";
        public const string PM_ACCOUNT_ADRESS = "ZenlaToOnlineAdress";

        public const string FILE_SETTINGS = "Settings.xml";
        public const string FILE_USER = "User.txt";

        public const string APP_VERSION = "AppVersion";
        public const string APP_PRODUCT_NAME = "AppProductName";

        public const string WORKSTATION_ID = "WorkstationID";
        public const string WORKSTATION_NAME = "WorkstationName";

        private readonly List<ErrorInfoItem> _log = new List<ErrorInfoItem>();
        #region messages helper stuff
        /// <summary>
        /// The helpers below only format text from the given names and IDs; they write nothing to
        /// any log.
        /// </summary>
        private string getMesUnkownConfigString(string objectName, int objectID)
        {
            return string.Format("Не найдена конфигурация для {0} с идентификатром {1}", objectName, objectID);
        }

        private string getMesUnableCreateString(string objectName, string typeName)
        {
            return string.Format("Не удалось создать {0} с типом {1}", objectName, typeName);
        }

        private string getMesFailedInitialize(string objectName)
        {
            return string.Format("Ошибка иницализации {0}", objectName);
        }

        /// <summary>
        /// Adds only the first inner exception, in parentheses. For outer "A" and inner "B" the
        /// result is "A (B)"; deeper inner exceptions are dropped.
        /// </summary>
        private string getMesException(Exception err)
        {
            if (err.InnerException == null)
            {
                return err.Message;
            }
            return string.Format("{0} ({1})", err.Message, err.InnerException.Message);
        }

        private string getMesAccessFailed(string objectName, Exception err)
        {
            return string.Format("Ошибка доступа к {0}: {1}", objectName, getMesException(err));
        }
        #endregion messages helper stuff


        /// <summary>
        /// A null value is ignored and leaves any current manager and its subscriptions in place.
        /// Each call subscribes all nine handlers again, so passing the same instance twice would
        /// make every event fire its handler twice.
        /// </summary>
        private void SetConfigManager(ConfigurationManager value)
        {
            if (value == null)
            {
                return;
            }
            _configManager = value;
            // Error, Warning and Info all go to the same handler, which passes the level through
            // to SendMessage.
            _configManager.Error += ConfigManager_Message;
            _configManager.Warning += ConfigManager_Message;
            _configManager.Info += ConfigManager_Message;
            _configManager.ComponentValidated += ConfigManager_ComponentValidated;
            _configManager.CommandValidateRequied += ConfigManager_CommandValidateRequied;
            _configManager.ItemCheckWrite += ConfigManager_ItemCheckWrite;
            _configManager.TryLoadAssembly += ConfigManager_TryLoadAssembly;
            _configManager.ItemImport += ConfigManager_ItemImport;
            _configManager.AppManagerRequied += ConfigManager_AppManagerRequied;

        }

        /// <summary>
        /// Answers the manager's request for an application manager by giving it this instance.
        /// </summary>
        private void ConfigManager_AppManagerRequied(object sender, GingerApplicationEventArgs e)
        {
            e.AppManager = this;
        }

        /// <summary>
        /// The import is accepted or refused entirely by the developer configurator's
        /// ImportConfigItem.
        /// </summary>
        void ConfigManager_ItemImport(object sender, GingerConfigEventArgs e)
        {
            e.Accepted = ConfigDeveloper.ImportConfigItem(e.Item);
        }
        /// <summary>
        /// Loads the assembly at the path in e.Value. e.Result reports whether the load worked, and
        /// a failure is also sent as a critical message instead of being thrown.
        /// </summary>
        private void ConfigManager_TryLoadAssembly(object sender, StringEventArgs e)
        {
            try
            {
                Assembly.LoadFrom(e.Value);
            }
            catch (Exception err)
            {
                SendMessage(err, "Application", MessageLevel.critical);
                e.Result = false;
                return;
            }
            e.Result = true;
        }


        /// <summary>
        /// Clears the flag first so a null developer leaves developer mode off. The flag is set to
        /// true only after all four handlers are attached.
        /// </summary>
        private void SetConfigDeveloper(ConfigurationDeveloper value)
        {
            _inDevelopeMode = false;
            _configDeveloper = value;
            if (_configDeveloper == null)
            {
                return;
            }
            _configDeveloper.ItemPropertiesNeed += ConfigDeveloper_ItemPropertiesNeed;
            _configDeveloper.ViewConfigTable += ConfigDeveloper_ViewConfigTable;
            _configDeveloper.DataConnectorRequied += ConfigDeveloper_DataConnectorRequied;
            _configDeveloper.ItemReferenceCheck += ConfigDeveloper_ItemReferenceCheck;
            _inDevelopeMode = true;
        }

        /// <summary>
        /// Allows removal only when no other config item references this one. Otherwise it refuses
        /// and sends a warning: a header line, then one line per referencing item with its
        /// DisplayName and Description. Two references A and B give "header\r\nA descA\r\nB descB".
        /// </summary>
        private void ConfigDeveloper_ItemReferenceCheck(object sender, GingerConfigEventArgs e)
        {
            GingerCore.Config.ConfigItem[] references = ConfigDeveloper.ConfigManager.GetReferenceItems(e.Item);
            if (references.Length == 0)
            {
                e.Accepted = true;
                return;
            }
            e.Accepted = false;
            StringBuilder builder = new StringBuilder();
            builder.Append("To remove this item free links at first:");
            builder.Append("\r\n");
            for (int i = 0; i < references.Length; ++i)
            {
                if (i > 0)
                {
                    builder.Append("\r\n");
                }
                builder.Append(references[i].DisplayName);
                builder.Append(" ");
                builder.Append(references[i].Description);
            }
            SendMessage(builder.ToString(), "Configuration", MessageLevel.warning, false, false);
        }

        /// <summary>
        /// Lets the developer configurator reach a loaded connector by its config ID, through the
        /// same lookup used elsewhere in this class.
        /// </summary>
        void ConfigDeveloper_DataConnectorRequied(object sender, DataConnectorEventArgs e)
        {
            e.Connector = GetDataConnector(e.ConfigID);
        }

        void ConfigDeveloper_ViewConfigTable(object sender, DataTableEventArgs e)
        {
        }

        void ConfigDeveloper_ItemPropertiesNeed(object sender, GingerConfigEventArgs e)
        {
        }

        /// <summary>
        /// Outside developer mode every write is refused. In developer mode a write is accepted
        /// only when the developer reports that the item exists.
        /// </summary>
        void ConfigManager_ItemCheckWrite(object sender, GingerConfigEventArgs e)
        {
            if (DevelopeMode == false)
            {
                e.Accepted = false;
                return;
            }
            e.Accepted = ConfigDeveloper.ItemExists(e.Item);
        }

        /// <summary>
        /// Validation is delegated to the connector named by the command's DataConnectorID. If that
        /// connector is not loaded, a critical message is sent and Validated is left as it was.
        /// </summary>
        void ConfigManager_CommandValidateRequied(object sender, ConfigCommandEventArgs e)
        {
            IDataConnector connector = GetDataConnector(e.ConfigCmd.DataConnectorID);
            if (connector == null)
            {
                this.SendMessage("Data connector with ID#" + e.ConfigCmd.DataConnectorID.ToString() + " is not loaded", "Application error", MessageLevel.critical, false, false);
                return;
            }
            e.ConfigCmd.Validated = connector.ValidateConfigCommand(e.ConfigCmd);
        }

        /// <summary>
        /// Only components that implement IDataConnector are recorded; all others are ignored. A
        /// later connector with the same ConfigID replaces the earlier one rather than throwing.
        /// </summary>
        void ConfigManager_ComponentValidated(object sender, GingerComponentEventArgs e)
        {
            if (ReflectionUtils.InterfaceImplemented(e.Component.GetType(), typeof(IDataConnector)) == true)
            {
                IDataConnector connector = e.Component as IDataConnector;
                if (_dataConnectorsDict.ContainsKey(connector.ConfigID) == true)
                {
                    _dataConnectorsDict[connector.ConfigID] = connector;
                }
                else
                {
                    _dataConnectorsDict.Add(connector.ConfigID, connector);
                }
            }
        }

        /// <summary>
        /// Passes configuration messages on unchanged, with both trailing flags false.
        /// </summary>
        void ConfigManager_Message(object sender, MessageEventArgs e)
        {
            SendMessage(e.Message, e.Caption, e.Level, false, false);
        }

        /// <summary>
        /// A null factory is ignored, and the current one stays active. A non-null factory gets its
        /// MessageOccured event routed to SendMessage.
        /// </summary>
        private void SetFactory(GingerFactoryBase value)
        {
            if (value == null)
            {
                return;
            }
            _factory = value;
            _factory.MessageOccured += Factory_MessageOccured;
        }

        void Factory_MessageOccured(object sender, MessageEventArgs e)
        {
            SendMessage(e.Message, e.Caption, e.Level, false, false);
        }

        /// <summary>
        /// Only controllers whose LoadModel is alwaysNew are dropped; all others stay cached for
        /// reuse. The entry is removed from the dictionary before Release and Dispose, so no lookup
        /// can return a disposed controller. GC.Collect then runs straight away.
        /// </summary>
        void ListenersManager_DataControllerRemove(object sender, IntegerEventArgs e)
        {
            if (this._dataControllersDict.ContainsKey(e.Value))
            {
                if (this._dataControllersDict[e.Value].LoadModel == DataLoadModel.alwaysNew)
                {
                    IDataController controller = this._dataControllersDict[e.Value];
                    this._dataControllersDict.Remove(e.Value);
                    controller.Release();
                    controller.Dispose();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Reload data requied for all current listened components
        /// </summary>
        /// <param name="sender">Manager</param>
        /// <param name="e">Event argument</param>
        void Controller_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            // Every listener registered for this controller is asked to reset its data from it, in
            // the order the listen manager returns them.
            IDataControllerListener[] listeners = ListenersManager.GetListeners(e.DataController);
            foreach (IDataControllerListener listener in listeners)
            {
                listener.ResetData(e.DataController);
            }
        }

        /// <summary>
        /// A WelcomeComponentID of 0 or less means no welcome component, and Components is not
        /// searched. A positive ID counts only if that component exists in the configuration.
        /// </summary>
        private bool UseWelcomeComponent()
        {
            if (ConfigManager.WelcomeComponentID > 0)
            {
                return ConfigManager.Components.Exists(ConfigManager.WelcomeComponentID);
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string instead of null when not in developer mode.
        /// </summary>
        private string GetProjectSourceAdress()
        {
            if (ConfigDeveloper == null)
            {
                return string.Empty;
            }
            return ConfigDeveloper.ProjectSourceAdress;
        }

        /// <summary>
        /// Creates every registry before the config manager and the factory are attached, so event
        /// handlers they raise find the dictionaries ready. Developer mode stays off until
        /// SetDevelopeMode is called.
        /// </summary>
        public GingerAppManager()
        {
            _globalEntityContext = new GingerEntityContext(this);

            _dataConnectorsDict = new Dictionary<int, IDataConnector>();
            _dataControllersDict = new Dictionary<int, IDataController>();
            _serviceDict = new Dictionary<int, IGingerService>();
            _referenceBookDict = new Dictionary<int, IReferenceBook>();
            _entityManagerDict = new Dictionary<int, IEntityManager>();
            _refereceBookmarkDict = new Dictionary<int, object>();
            _autoCompleteCasheDict = new Dictionary<int, string[]>();
            _inEditDict = new Dictionary<int, IGingerInEditComponent>();
            _readersList = new List<IDataSetReader>();
            _writersList = new List<IExporter>();
            _startupItemsList = new List<StartupItem>();

            SetConfigManager(new ConfigurationManager());
            // SetConfigManager does not touch this flag, so it is reset here explicitly.
            _inDevelopeMode = false;

            Settings = new SettingsManager();
            // HelpersManager is given this instance, so it is built after the dictionaries and the
            // config manager are ready.
            Helpers = new HelpersManager(this);

            SetFactory(new GingerFactoryBase());

            _dataListenManager = new DataListenManager();
            // Controllers with the alwaysNew load model are released through this subscription
            // when the listen manager removes them.
            _dataListenManager.DataControllerRemove += ListenersManager_DataControllerRemove;

            this.ApplicationContext = new GingerContext();
            this.ApplicationVariables = new GingerContext();

            _dispValuesCashe = new DisplayValuesCashe();

            _bookMarkDictionary = new Dictionary<Type, Dictionary<int, object>>();

            ExchangeContextList = new List<GingerContext>();
        }


        /// <summary>
        /// Worked out again on every read from the current configuration; it is not cached.
        /// </summary>
        public bool UseWelcome
        {
            get
            {
                return UseWelcomeComponent();
            }
        }


        public bool SilenceExit { get; set; }

        public ConfigurationManager ConfigManager
        {
            get
            {
                return _configManager;
            }
        }

        public ConfigurationDeveloper ConfigDeveloper
        {
            get
            {
                return _configDeveloper;
            }
        }

        public GingerFactoryBase Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                SetFactory(value);
            }
        }

        public DataListenManager ListenersManager
        {
            get { return _dataListenManager; }
        }

        public SettingsManager Settings { get; set; }

        public IVisualElementManager VisualComponentsManager { get; set; }

        public HelpersManager Helpers { get; }

        public GingerContext ApplicationContext { get; }

        public GingerContext ApplicationVariables { get; }

        private DisplayValuesCashe _dispValuesCashe;
        public DisplayValuesCashe DisplayValuesCashe { get { return _dispValuesCashe; } }

        public string HomePath { get { return _homePath; } }

        public string BinPath { get { return _binPath; } }

        public bool DevelopeMode { get { return _inDevelopeMode; } }

        public bool IsLoading { get { return _isLoading; } }

        public bool IsExiting { get { return _isExiting; } }

        public bool IsBusy { get { return _isBusy; } }

        /// <summary>
        /// Empty outside developer mode; see GetProjectSourceAdress.
        /// </summary>
        public string ProjectSourceAdress { get { return GetProjectSourceAdress(); } }

        public string UserName { get { return _currentUser; } }
        public string ConfigSourceAdress { get { return _currentAdress; } }

        public string WorkstationID { get { return _workstationID; } }

        public string WorkstationName { get { return _workstationName; } }

        /// <summary>
        /// Only stores the pair that ConfigSourceAdress and UserName return; nothing is checked.
        /// </summary>
        public void SetDisplayUserAdress(string adress, string user)
        {
            _currentAdress = adress;
            _currentUser = user;
        }

        public void SetHomePath(string value)
        {
            _homePath = value;
        }

        public void SetWorkstationID(string value)
        {
            _workstationID = value;
        }

        /// <summary>
        /// The name is stored after TextUtils.Translit, so WorkstationName can differ from the
        /// value passed in.
        /// </summary>
        public void SetWorkstationName(string value)
        {
            _workstationName = TextUtils.Translit(value);
        }

        public void SetBinPath(string value)
        {
            _binPath = value;
        }

        /// <summary>
        /// Always creates a new developer bound to ConfigManager, which switches developer mode on,
        /// and then sets the source type. Only the MSSQL and Postgres types get a data adapter,
        /// created by type and assembly name through the factory and given this manager. Any other
        /// type, including the fileProject default, gets none. If adapter creation fails, a
        /// critical message is sent but developer mode stays on without an adapter.
        /// </summary>
        public void SetDevelopeMode(ConfigSourceType st = ConfigSourceType.fileProject)
        {
            SetConfigDeveloper(new ConfigurationDeveloper(ConfigManager));
            if (ConfigDeveloper == null)
            {
                SendMessage("Unable to create confugurator", "Configuration error", MessageLevel.critical, false, false);
                return;
            }
            ConfigDeveloper.ProjectSourceType = st;
            if (ConfigDeveloper.ProjectSourceType == ConfigSourceType.databaseMSSQL)
            {
                GingerCore.Config.IConfigDataAdapter adapter = Factory.CreateObject("DataConnectorMSSQL.ConfigAdapterSQL", "DataConnectorMSSQL") as GingerCore.Config.IConfigDataAdapter;
                if (adapter == null)
                {
                    SendMessage("Unable to create ms sql data adapter for confugurator", "Configuration error", MessageLevel.critical, false, false);
                    return;
                }
                adapter.AppManager = this;
                ConfigDeveloper.ConfigDataAdapter = adapter;
                return;
            }
            if (ConfigDeveloper.ProjectSourceType == ConfigSourceType.databasePostgres)
            {
                GingerCore.Config.IConfigDataAdapter adapter = Factory.CreateObject("DataConnectorNPSQL.ConfigAdapterPostgres", "DataConnectorNPSQL") as GingerCore.Config.IConfigDataAdapter;
                if (adapter == null)
                {
                    SendMessage("Unable to create postgres sql data adapter for confugurator", "Configuration error", MessageLevel.critical, false, false);
                    return;
                }
                adapter.AppManager = this;
                ConfigDeveloper.ConfigDataAdapter = adapter;
                return;
            }
        }

        /// <summary>
        /// ID generation belongs entirely to ConfigManager.
        /// </summary>
        public int NewID()
        {
            return ConfigManager.NewID();
        }

        /// <summary>
        /// Raises LoadingEvent with each assembly's display name before loading it, so a progress
        /// display can show the current item. A failed load is reported as critical, with the inner
        /// exception's message appended, and the loop goes on with the next assembly.
        /// </summary>
        public void LoadAssemblies()
        {
            GingerCore.Config.ConfigAssembly[] assemblies = ConfigManager.Assemblies.GetItems();
            for (int i = 0; i < assemblies.Length; ++i)
            {
                try
                {
                    LoadingEvent?.Invoke(this, new StringEventArgs(assemblies[i].DisplayName));
                    Assembly.LoadFrom(assemblies[i].AssemblyLocation);
                }
                catch (Exception err)
                {
                    string msg = err.Message;
                    if (err.InnerException != null)
                    {
                        msg = msg + " " + err.InnerException.Message;
                    }
                    this.SendMessage(msg, "Application", MessageLevel.critical, false, false);
                }
            }
        }

        /// <summary>
        /// Returns false at the first connector whose database does not exist or whose structure
        /// check fails. Connectors with a tester ID of 0, testers that are not IDatabaseTester, and
        /// data connectors that are not loaded are skipped. An empty connector list gives true.
        /// </summary>
        public bool CheckDataConnectors()
        {
            foreach (GingerCore.Config.ConfigDataConnector connector in ConfigManager.DataConnectors.GetItems())
            {
                if (connector.DatabaseTesterComponentID != 0)
                {
                    IDatabaseTester tester = CreateComponent(connector.DatabaseTesterComponentID) as IDatabaseTester;
                    if (tester != null)
                    {
                        if (tester.CheckExistance(connector.ID) == false)
                        {
                            return false;
                        }
                        {
                            IDataConnector dataConnector = GetDataConnector(connector.ID);
                            if(dataConnector != null)
                            { 
                                if (tester.CheckStructure(dataConnector, false) == false)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike CheckDataConnectors, a missing database is created from createScript and the
        /// result of that creation is returned, without a structure check. Having no tester, or one
        /// that is not IDatabaseTester, counts as success.
        /// </summary>
        public bool CheckDataConnector(GingerCore.Config.ConfigDataConnector connector, string createScript)
        {
            if (connector.DatabaseTesterComponentID == 0)
            {
                return true;
            }
            IDatabaseTester tester = CreateComponent(connector.DatabaseTesterComponentID) as IDatabaseTester;
            if (tester == null)
            {
                return true;
            }
            if (tester.CheckExistance(connector.ID) == false)
            {
                return tester.CreateDatabase(connector.ID, createScript);
            }
            IDataConnector dataConnector = GetDataConnector(connector.ID);
            if (tester.CheckStructure(dataConnector, false) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads only the controllers that GetStartDataControllers returns. For each one it raises
        /// LoadingEvent, creates it, and then calls SetAppManager, skipping the controller silently
        /// if that returns false. It then adds the controller to the dictionary, loads its data,
        /// registers it with the listen manager and subscribes to DataSourceChanged. A duplicate
        /// ConfigID makes Add throw, which is caught and reported for that item. Because the add
        /// comes before LoadData, a controller whose LoadData throws stays in the dictionary
        /// without listener registration.
        /// </summary>
        public void LoadDataControllers()
        {
            GingerCore.Config.ConfigDataTableController[] controllersConfig = ConfigManager.GetStartDataControllers();
            for (int i = 0; i < controllersConfig.Length; ++i)
            {
                LoadingEvent?.Invoke(this, new StringEventArgs(controllersConfig[i].DisplayName));
                try
                {
                    IDataController controller = Factory.CreateDataTableController(controllersConfig[i]);
                    if (controller == null)
                    {
                        SendMessageCreateConfigObjectFailed(controllersConfig[i]);
                        continue;
                    }
                    if (controller.SetAppManager(this, controllersConfig[i]) == false)
                    {
                        continue;
                    }
                    _dataControllersDict.Add(controller.ConfigID, controller);
                    controller.LoadData();
                    ListenersManager.Add(controller);
                    controller.DataSourceChanged += Controller_DataSourceChanged;
                }
                catch (Exception err)
                {
                    SendMessage(err, controllersConfig[i].DisplayName, MessageLevel.critical);
                }
            }
        }

        /// <summary>
        /// A service refused by SetAppManager is dropped without a message. Exceptions, including a
        /// duplicate ConfigID on Add, are reported per service, and the loop goes on.
        /// </summary>
        public void LoadServices()
        {
            GingerCore.Config.ConfigService[] servicesConfig = ConfigManager.Services.GetItems();
            for (int i = 0; i < servicesConfig.Length; ++i)
            {
                LoadingEvent?.Invoke(this, new StringEventArgs(servicesConfig[i].DisplayName));
                try
                {
                    IGingerService service = Factory.CreateService(servicesConfig[i]);
                    if (service == null)
                    {
                        SendMessageCreateConfigObjectFailed(servicesConfig[i]);
                        continue;
                    }
                    if (service.SetAppManager(this, servicesConfig[i]))
                    {
                        _serviceDict.Add(service.ConfigID, service);
                    }
                }
                catch (Exception err)
                {
                    SendMessage(err, servicesConfig[i].DisplayName, MessageLevel.critical);
                }
            }
        }

        /// <summary>
        /// Skips books locked to app management, books marked SkipLoadOnStart and IDs already
        /// loaded. LoadingEvent fires only for books that are actually built. Nothing here catches
        /// exceptions, so a factory or SetAppManager exception reaches the caller and stops the
        /// loop. Calling it again loads only books still missing.
        /// </summary>
        public void LoadReferenceBooks()
        {
            GingerCore.Config.ConfigReferenceBook[] referencesConfig = ConfigManager.ReferenceBooks.GetItems();
            for (int i = 0; i < referencesConfig.Length; ++i)
            {
                if (referencesConfig[i].LockToAppRefBooksManage == false)
                {
                    if (referencesConfig[i].SkipLoadOnStart == false)
                    {
                        if (_referenceBookDict.ContainsKey(referencesConfig[i].ID) == false)
                        {
                            LoadingEvent?.Invoke(this, new StringEventArgs(referencesConfig[i].DisplayName));
                            IReferenceBook referenceBook = Factory.CreateReferenceBook(referencesConfig[i]);
                            if (referenceBook == null)
                            {
                                SendMessageCreateConfigObjectFailed(referencesConfig[i]);
                                continue;
                            }
                            if (false == referenceBook.SetAppManager(this, referencesConfig[i]))
                            {
                                continue;
                            }
                            _referenceBookDict.Add(referenceBook.ConfigID, referenceBook);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadServices: create, let the entity manager accept the app manager,
        /// register on acceptance, report exceptions per item.
        /// </summary>
        public void LoadEntityManagers()
        {
            GingerCore.Config.ConfigEntityInfo[] infosConfig = ConfigManager.Entities.GetItems();
            for (int i = 0; i < infosConfig.Length; ++i)
            {
                LoadingEvent?.Invoke(this, new StringEventArgs(infosConfig[i].DisplayName));
                try
                {
                    IEntityManager entity = Factory.CreateEntityManager(infosConfig[i]);
                    if (entity == null)
                    {
                        SendMessageCreateConfigObjectFailed(infosConfig[i]);
                        continue;
                    }
                    if (entity.SetAppManager(this, infosConfig[i])) 
                    {
                        _entityManagerDict.Add(entity.ConfigID, entity);
                    }
                }
                catch (Exception err)
                {
                    SendMessage(err, infosConfig[i].DisplayName, MessageLevel.critical);
                }
            }
        }

        /// <summary>
        /// Supports only items whose exact type is ConfigDataTableController; a subclass takes the
        /// unsupported branch. The new controller is created and accepted first, and only then is
        /// an existing controller under the same config ID removed from the listeners and the
        /// dictionary, released and disposed. A failed creation therefore keeps the old instance
        /// working. LoadData runs only if the new controller has not already loaded.
        /// </summary>
        public void RecreateObject(GingerCore.Config.ConfigItem item)
        {
            if (item.GetType().Equals(typeof(GingerCore.Config.ConfigDataTableController)))
            {
                GingerCore.Config.ConfigDataTableController controllerConfig = item as GingerCore.Config.ConfigDataTableController;
                try
                {
                    IDataController controller = Factory.CreateDataTableController(controllerConfig);
                    if (controller == null)
                    {
                        SendMessageCreateConfigObjectFailed(controllerConfig);
                        return;
                    }
                    if (controller.SetAppManager(this, controllerConfig) == false)
                    {
                        return;
                    }
                    if (_dataControllersDict.ContainsKey(controllerConfig.ID))
                    {
                        IDataController oldVersion = _dataControllersDict[controllerConfig.ID];
                        ListenersManager.Remove(oldVersion);
                        _dataControllersDict.Remove(controllerConfig.ID);
                        oldVersion.Release();
                        oldVersion.Dispose();
                    }
                    _dataControllersDict.Add(controller.ConfigID, controller);
                    if (controller.DataLoaded == false)
                    {
                        controller.LoadData();
                    }
                    ListenersManager.Add(controller);
                    controller.DataSourceChanged += Controller_DataSourceChanged;
                }
                catch (Exception err)
                {
                    SendMessage(err, controllerConfig.DisplayName, MessageLevel.critical);
                    return;
                }
            }

            else
            {
                SendMessage("Recreate object not supported", "Error", MessageLevel.warning, false, false);
                return;
            }
            // Reached only when the controller branch finishes without returning early.
            SendMessage("New instance of '" + item.DisplayName + "' was created!", "Success", MessageLevel.info, false, false);
        }

        /// <summary>
        /// Keys are copied to an array first, so a start method that changes _serviceDict does not
        /// break the enumeration. There is no try here: an exception from one service stops the
        /// remaining ones and goes to the caller.
        /// </summary>
        public void ExecuteServicesStartMethods()
        {
            int[] keys = _serviceDict.Keys.ToArray();
            foreach (int key in keys)
            {
                _serviceDict[key].RunStartWorkMethods();
            }
        }

        /// <summary>
        /// Unlike the start methods, each service's failure is reported and the next service still
        /// runs. Null entries are skipped.
        /// </summary>
        protected void ExecuteServicesEndMethods()
        {
            int[] keys = _serviceDict.Keys.ToArray();
            foreach (int key in keys)
            {
                if (_serviceDict[key] == null)
                {
                    continue;
                }
                try
                {
                    _serviceDict[key].RunEndWorkMethods();
                }
                catch (Exception err)
                {
                    SendMessage(err, _serviceDict[key].GetDisplayName(), MessageLevel.critical);
                }
            }
        }

        public void ExecuteApplicationStartScript()
        {
        }

        /// <summary>
        /// _isExiting is set before the end methods run, so services see IsExiting as true while
        /// they shut down.
        /// </summary>
        public void ExecuteEnd()
        {
            _isExiting = true;
            this.ExecuteServicesEndMethods();
        }

        /// <summary>
        /// Compares exact runtime types. The first reader of a type is kept, and later ones of the
        /// same type are ignored even if they are different instances.
        /// </summary>
        public void AddDataSetReader(IDataSetReader reader)
        {
            for (int i = 0; i < _readersList.Count; ++i)
            {
                if (_readersList[i].GetType().Equals(reader.GetType()))
                {
                    return;
                }
            }
            _readersList.Add(reader);
        }

        /// <summary>
        /// Same rule as AddDataSetReader: one exporter per concrete type, the first one kept.
        /// </summary>
        public void AddExporter(IExporter exporter)
        {
            for (int i = 0; i < _writersList.Count; ++i)
            {
                if (_writersList[i].GetType().Equals(exporter.GetType()))
                {
                    return;
                }
            }
            _writersList.Add(exporter);
        }

        /// <summary>
        /// Returns a new array with only the readers whose source type is fileSelect; changing it
        /// does not affect the registry.
        /// </summary>
        public IDataSetReader[] GetFileReaders()
        {
            List<IDataSetReader> result = new List<IDataSetReader>();
            for (int i = 0; i < _readersList.Count; ++i)
            {
                if (_readersList[i].SourceType == DataSetReaderSourceType.fileSelect)
                {
                    result.Add(_readersList[i]);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns a new array with only the exporters whose type is fileExport.
        /// </summary>
        public IExporter[] GetFileExporters()
        {
            List<IExporter> result = new List<IExporter>();
            for (int i = 0; i < _writersList.Count; ++i)
            {
                if (_writersList[i].TypeExport == ExportType.fileExport)
                {
                    result.Add(_writersList[i]);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the first file exporter whose ExportFilter contains "*." plus the extension,
        /// ignoring case. This is a plain substring test, so "xls" also matches a filter that lists
        /// "*.xlsx". With no match the result is null.
        /// </summary>
        public IExporter GetFileExporter(string fileExtension)
        {
            for (int i = 0; i < _writersList.Count; ++i)
            {
                if (_writersList[i].TypeExport == ExportType.fileExport)
                {
                    if (_writersList[i].ExportFilter.Contains("*." + fileExtension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return _writersList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one more condition to the single-argument lookup: the exporter's
        /// SourceExtensionString must equal sourceExtension, ignoring case.
        /// </summary>
        public IExporter GetFileExporter(string fileExtension, string sourceExtension)
        {
            for (int i = 0; i < _writersList.Count; ++i)
            {
                if (_writersList[i].TypeExport == ExportType.fileExport)
                {
                    if (_writersList[i].ExportFilter.Contains("*." + fileExtension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (_writersList[i].SourceExtensionString.Equals(sourceExtension, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return _writersList[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, so only "*" is prefixed: "report.csv" gives ".csv" and
        /// the search text "*.csv". A name with no extension returns null without searching.
        /// </summary>
        public IExporter GetFileExporterByFileName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }
            for (int i = 0; i < _writersList.Count; ++i)
            {
                if (_writersList[i].TypeExport == ExportType.fileExport)
                {
                    if (_writersList[i].ExportFilter.Contains("*" + extension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return _writersList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Outer key is the sender's type and inner key is a config ID, so two types can keep
        /// separate bookmarks for the same ID.
        /// </summary>
        Dictionary<Type, Dictionary<int, Object>> _bookMarkDictionary;

        /// <summary>
        /// A null or DBNull value is ignored, so an existing bookmark is never cleared by this
        /// method. Any other value overwrites or creates the entry, and the inner dictionary is
        /// created on first use.
        /// </summary>
        public void BookmarkSave(Type senderType, int configID, object value)
        {
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return;
            }
            if (_bookMarkDictionary.ContainsKey(senderType))
            {
                Dictionary<int, Object> dic = _bookMarkDictionary[senderType];
                if (dic.ContainsKey(configID))
                {
                    dic[configID] = value;
                }
                else
                {
                    dic.Add(configID, value);
                }
            }
            else
            {
                Dictionary<int, Object> dic = new Dictionary<int, object>();
                dic.Add(configID, value);
                _bookMarkDictionary.Add(senderType, dic);
            }
        }

        /// <summary>
        /// value is null whenever the type or ID is absent, and the result is then false. True
        /// means a non-null, non-DBNull value was found.
        /// </summary>
        public bool BookmarkRead(Type senderType, int configID, out object value)
        {
            value = null;
            if (_bookMarkDictionary.ContainsKey(senderType) == false)
            {
                return false;
            }
            Dictionary<int, Object> dic = _bookMarkDictionary[senderType];
            if (dic.ContainsKey(configID) == false)
            {
                return false;
            }
            value = dic[configID];
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks only that the entry exists, not its value.
        /// </summary>
        public bool BookmarkExists(Type senderType, int configID)
        {
            if (_bookMarkDictionary.ContainsKey(senderType))
            {
                return _bookMarkDictionary[senderType].ContainsKey(configID);
            }
            return false;
        }

        /// <summary>
        /// The adapter type name comes from ConfigManager.UpdaterType. On success the adapter gets
        /// this manager. On failure a critical message is sent and null is returned, so callers
        /// must check for null.
        /// </summary>
        public IUpdatesAdapter CreateUpdatesAdapter()
        {
            IUpdatesAdapter adapter = this.Factory.CreateObject(ConfigManager.UpdaterType) as IUpdatesAdapter;
            if (adapter != null)
            {
                adapter.AppManager = this;
            }
            else
            {
                this.SendMessage("Unable to create '" + ConfigManager.UpdaterType + "'", "Config", MessageLevel.critical, false, false);
            }
            return adapter;
        }

        #region Entities

        /// <summary>
        /// Linear search over the configured entities, matching KeyDataPropertyName without regard
        /// to case. The first match is resolved to its manager through GetEntityManager, and no
        /// match gives null.
        /// </summary>
        public IEntityManager FindEntityByKey(string key)
        {
            foreach (GingerCore.Config.ConfigEntityInfo info in ConfigManager.Entities)
            {
                if (info.KeyDataPropertyName.Equals(key, StringComparison.CurrentCultureIgnoreCase))
                {
                    return this.GetEntityManager(info.ID);
                }
            }
            return null;
        }

        /// <summary>
        /// If the entity already holds an equal value, nothing is written and no event is raised.
        /// Otherwise the value is added and GlobalContextChanged is raised unless noChangeEvent is
        /// true.
        /// </summary>
        public void GlobalContextValueAdd(IEntityManager entity, object value, bool noChangeEvent = false)
        {
            if (_globalEntityContext.Contains(entity))
            {
                if (_globalEntityContext[entity.ConfigID].Equals(value))
                {
                    return;
                }
            }
            _globalEntityContext.Add(entity, value);
            if (noChangeEvent)
            {
                return;
            }
            GlobalContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Always raises GlobalContextChanged, even if the joined context added nothing.
        /// </summary>
        public void GlobalContextJoin(GingerEntityContext context)
        {
            _globalEntityContext.Join(context, true);
            GlobalContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Always raises GlobalContextChanged, even if the context was already empty.
        /// </summary>
        public void GlobalContextClear()
        {
            _globalEntityContext.Clear();
            GlobalContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Lets callers that added values with noChangeEvent true send one notification afterwards.
        /// </summary>
        public void GlobalContextRaiseChangeEvent()
        {
            GlobalContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// An unknown key does nothing: no value, no event.
        /// </summary>
        public void GlobalContextAdd(string key, object value)
        {
            IEntityManager entity = FindEntityByKey(key);
            if (entity == null)
            {
                return;
            }
            GlobalContextValueAdd(entity, value);
        }

        /// <summary>
        /// An unknown or unloaded entity ID does nothing: no value, no event.
        /// </summary>
        public void GlobalContextAdd(int entityID, object value)
        {
            IEntityManager entity = GetEntityManager(entityID);
            if (entity == null)
            {
                return;
            }
            GlobalContextValueAdd(entity, value);
        }

        /// <summary>
        /// Skips null or DBNull values, keys without a matching entity, and values equal to the
        /// stored one. It raises one event only if at least one value was added. Keys "A" (null),
        /// "B" (unchanged) and "C" (new) give one add and one event.
        /// </summary>
        public void GlobalContextValueAdd(GingerContext context)
        {
            int addCount = 0;
            foreach (string key in context.Keys)
            {
                if (ValueUtils.IsNullOrDBNull(context[key]))
                {
                    continue;
                }
                IEntityManager entity = FindEntityByKey(key);
                if (entity == null)
                {
                    continue;
                }
                if (context[key].Equals(_globalEntityContext[entity.ConfigID]))
                {
                    continue;
                }
                _globalEntityContext.Add(entity, context[key]);
                addCount = addCount + 1;
            }
            if(addCount > 0)
            {
                GlobalContextChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// False both for a key with no entity and for an entity with no value in the context.
        /// </summary>
        public bool GlobalContextValueExists(string key)
        {
            IEntityManager manager = FindEntityByKey(key);
            if (manager == null)
            {
                return false;
            }
            return _globalEntityContext.Contains(manager);
        }

        public bool GlobalContextEntityExist(IEntityManager entity)
        {
            return _globalEntityContext.Contains(entity);
        }

        public bool GlobalContextEntityExist(int entityID)
        {
            return _globalEntityContext.Contains(entityID);
        }

        /// <summary>
        /// An unknown key passes null to the entity overload, which returns null.
        /// </summary>
        public object GlobalContextValueGet(string key)
        {
            return GlobalContextValueGet(FindEntityByKey(key));
        }

        public object GlobalContextValueGet(int entityID)
        {
            return _globalEntityContext[entityID];
        }

        public object GlobalContextValueGet(IEntityManager entity)
        {
            if (entity == null)
            {
                return null;
            }
            return _globalEntityContext[entity.ConfigID];
        }

        public int[] GlobalContextEntityID()
        {
            return _globalEntityContext.KeysID;
        }

        /// <summary>
        /// Copies entries by string key into a new GingerContext, so later changes to the global
        /// context do not reach the export.
        /// </summary>
        public GingerContext GlobalContextExport()
        {
            GingerContext result = new GingerContext();
            if (_globalEntityContext != null)
            {
                foreach (string key in _globalEntityContext.Keys)
                {
                    result.Add(key, _globalEntityContext[key]);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole exchange context with this single entry and always raises
        /// ExchangeContextChanged.
        /// </summary>
        public void SetExchangeContext(IGingerValuesContext context)
        {
            ExchangeContextList.Clear();
            ExchangeContextList.Add(new GingerContext(context));
            ExchangeContextChanged?.Invoke(this, new EventArgs());
        }

        public void SetExchangeContext(DataRow row)
        {
            ExchangeContextList.Clear();
            ExchangeContextList.Add(new GingerContext(row));
            ExchangeContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// An empty array leaves the list empty but still raises ExchangeContextChanged.
        /// </summary>
        public void SetExchangeContext(IGingerValuesContext[] contexts)
        {
            ExchangeContextList.Clear();
            foreach (IGingerValuesContext context in contexts)
            {
                ExchangeContextList.Add(new GingerContext(context));
            }
            ExchangeContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Builds one context per row in array order, after clearing the earlier contents.
        /// </summary>
        public void SetExchangeContext(DataRow[] rows)
        {
            ExchangeContextList.Clear();
            foreach (DataRow row in rows)
            {
                ExchangeContextList.Add(new GingerContext(row));
            }
            ExchangeContextChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returns null when there is no exchange context. The columns are the union of all
        /// contexts' keys in first-seen order; they are added by name only, so they are string
        /// columns. Contexts {A,B} and {B,C} give columns A, B and C, and each cell comes from
        /// GetValueOrDBNull. AcceptChanges leaves every row Unchanged, so the table does not look
        /// edited.
        /// </summary>
        public DataTable GetExchangeContextTable()
        {
            if (ExchangeContextList.Count == 0)
            {
                return null;
            }
            DataTable result = new DataTable("Exchange");
            //Create columns
            for (int i = 0; i < ExchangeContextList.Count; ++i)
            {
                foreach (string key in ExchangeContextList[i].Keys)
                {
                    if (result.Columns.IndexOf(key) < 0)
                    {
                        result.Columns.Add(key);
                    }
                }
            }
            //Submit rows
            for (int i = 0; i < ExchangeContextList.Count; ++i)
            {
                DataRow newRow = result.NewRow();
                foreach (DataColumn column in result.Columns)
                {
                    newRow[column] = ExchangeContextList[i].GetValueOrDBNull(column.ColumnName);
                }
                result.Rows.Add(newRow);
            }
            result.AcceptChanges();
            return result;
        }

        /// <summary>
        /// Shows how many contexts the last SetExchangeContext call stored.
        /// </summary>
        public int ExchangeContextCount
        {
            get
            {
                return ExchangeContextList.Count;
            }
        }
        #endregion
    }
}
