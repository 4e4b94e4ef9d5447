/*
 * Keeps a lexem index of row IDs in step with a configured data table controller. SetAppManager
 * resolves the controller configuration and its primary key, which serves as the row ID column.
 * When the load model keeps data in memory, Load indexes the controller's table and subscribes to
 * its DataSourceChanged event; otherwise it runs the configured select command. Later data changes
 * are applied either incrementally, for rows with keys above MaxRowID, or by rebuilding the whole
 * index.
 */
using GingerCore.Config;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore
{
    public class IndexatorTableControllerRowIDComponent : IndexatorRowID, IGingerComponent
    {
        ConfigDataTableController _controllerConfig;

        List<string> _indexFieldNames;

        ConfigGingerComponent _config;

        /// <summary>
        /// The controller whose DataSourceChanged event is currently handled; kept so the handler
        /// can be detached on reload or release.
        /// </summary>
        IDataTableController _subscribedController;

        public int ConfigID
        {
            get { return _config.ID; }
        }

        [Config.Configurable(typeof(ConfigDataTableController))]
        public int TableControllerID
        {
            get; set; }

        /// <summary>
        /// When true, keys only grow, so a data change indexes just the rows with keys above
        /// MaxRowID instead of rebuilding.
        /// </summary>
        [Config.Configurable]
        public bool KeyFieldIsIncreament
        {
            get; set;
        }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Service used by the change handler for splitting; the semanticService argument of Load
        /// isn't stored here.
        /// </summary>
        public SemanticServiceBase SemanticService { get; set; }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Detaches from the controller first so later data changes no longer reach this component,
        /// then empties the index and drops the manager.
        /// </summary>
        public void Release()
        {
            if (_subscribedController != null)
            {
                _subscribedController.DataSourceChanged -= Controller_DataSourceChanged;
                _subscribedController = null;
            }
            Clear();
            if (AppManager != null)
                AppManager = null;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            // The controller configuration supplies the primary key used as row ID, and also the
            // load model and select command that Load relies on.
            _controllerConfig = AppManager.ConfigManager.DataTableControllers.Find(TableControllerID);
            if (_controllerConfig == null)
            {
                AppManager.SendConfigurationError(
                    "Неверный ID контроллера (" + TableControllerID.ToString() + ")",
                    this);
                return false;
            }
            if (string.IsNullOrWhiteSpace(_controllerConfig.PrimaryKey))
            {
                AppManager.SendConfigurationError(
                    "Не указан первичный ключ в конфигурации контроллера",
                    this);
                return false;
            }
            _indexFieldNames = ListUtils.FromSerializeString(IndexFieldNames, ";");
            if (_indexFieldNames.Count == 0)
            {
                AppManager.SendConfigurationError(
                    "Неверный параметр полей для индексации ('" + IndexFieldNames + "')",
                    this);
                return false;
            }
            return true;
        }

        public override void Load(SemanticServiceBase semanticService)
        {
            // For these load models the controller holds a table in memory to index; otherwise, or
            // when no table controller is returned, the select command is run and no event is
            // subscribed.
            if (_controllerConfig.LoadModel == DataLoadModel.onStart ||
                _controllerConfig.LoadModel == DataLoadModel.useStoredData)
            {
                IDataTableController ctrl = AppManager.GetDataController(_controllerConfig.ID, null) as IDataTableController;
                if (ctrl != null)
                {
                    Load(semanticService, ctrl.Table, _controllerConfig.PrimaryKey, _indexFieldNames.ToArray());
                    // Detaching the previous subscription first keeps repeated Load calls from
                    // attaching the handler more than once.
                    if (_subscribedController != null)
                        _subscribedController.DataSourceChanged -= Controller_DataSourceChanged;
                    ctrl.DataSourceChanged += Controller_DataSourceChanged;
                    _subscribedController = ctrl;
                    return;
                }
            }
            Load(semanticService, _controllerConfig.CommandSelectID, _controllerConfig.PrimaryKey, _indexFieldNames.ToArray());
        }

        private void Controller_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            if (KeyFieldIsIncreament)
            {
                // For key field ID and MaxRowID 120 the filter is "ID > 120", so DataTable.Select
                // returns only rows added since the last load; an empty result changes nothing.
                string flt = _controllerConfig.PrimaryKey + " > " + MaxRowID.ToString();
                DataRow[] rows = ((IDataTableController)e.DataController).Table.Select(flt);
                Load(SemanticService, rows, _controllerConfig.PrimaryKey, _indexFieldNames.ToArray());
            }
            else
            {
                // Without increasing keys, new rows can't be told apart from old ones by key, so
                // the index is cleared and the whole table is indexed again.
                Clear();
                Load(SemanticService, ((IDataTableController)e.DataController).Table, _controllerConfig.PrimaryKey, _indexFieldNames.ToArray());
            }
        }
    }
}
