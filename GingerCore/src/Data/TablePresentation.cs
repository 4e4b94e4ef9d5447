/*
 * A DataView-based presentation of a table controller's rows, configured through a
 * ConfigDataPresentation. SetAppManager must run first. It stores the manager and configuration,
 * applies the extended properties, looks up the controller by its configured ID, and attaches it.
 * Members that read _config or AppManager depend on that call. Release detaches this object from
 * the manager's listener list. The listener callbacks do nothing, so controller notifications
 * leave this view unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore.Data
{
    [Config.ConfigDisplayName("Представление DataView")]
    [Config.ConfigDescription("Не рекомендуется. Унаследовано от DataView")]
    public class TablePresentation : GingerDataView, IDataTablePresentation, IDataControllerListener
    {
        #region Instance
        public TablePresentation() { }
        #endregion Instance

        #region Interfaces

        /// <summary>
        /// Any row state other than Unchanged counts as edited, including Added, Modified and
        /// Deleted. An index with no row gives false.
        /// </summary>
        public bool IsEdited(int rowIndex)
        {
            System.Data.DataRow row = GetRow(rowIndex);
            if (row == null) return false;
            return row.RowState != DataRowState.Unchanged;
        }

        public void RejectChanges(int rowIndex)
        {
            System.Data.DataRow row = GetRow(rowIndex);
            if (row != null) 
                row.RejectChanges();
        }

        /// <summary>
        /// The set is filled from the controller's select command, identified by its ID.
        /// </summary>
        public ValueControllerSet GetValuesControllerForSelect(IGingerValuesContext defaultValuesContext)
        {
            ValueControllerSet set = new ValueControllerSet(AppManager);
            DataUtils.RetriveValuesController(set, TableController.CommandsSet.SelectCommand.ID);
            return set;
        }
        
        public void SetSelectContext(IGingerValuesContext context)
        {
            TableController.SelectContext.Join(context, true);
        }

        /// <summary>
        /// True when the controller's select command has parameters that a context must supply.
        /// </summary>
        public bool ContextRequied
        {
            get { return TableController.CommandsSet.SelectCommand.ParametersExists(); }
        }

        #region IDataControllerMemeber

        /// <summary>
        /// Returns 0 when the configured controller is not found among the manager's table
        /// controllers.
        /// </summary>
        public int GetSelectCommandID()
        {
            Config.ConfigDataTableController controllerConfig = AppManager.ConfigManager.DataTableControllers.Find(_config.ConfigDataControllerID);
            if (controllerConfig == null) return 0;
            return controllerConfig.CommandSelectID;
        }

        public Config.ConfigItem GetControllerConfig()
        {
            return AppManager.ConfigManager.DataTableControllers.Find(_config.ConfigDataControllerID);
        }
        #endregion

        #region IGingerObjectList

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Unregisters and clears AppManager only once. Later calls do nothing.
        /// </summary>
        public override void Release()
        {
            if (AppManager != null)
            {
                AppManager.ListenersManager.Remove(this);
                AppManager = null;
            }          
        }

        /// <summary>
        /// Returns false for a null manager, for a configuration of the wrong type (which is
        /// reported), or for a controller that cannot be resolved as an IDataTableController.
        /// Extended properties are applied before the controller lookup.
        /// </summary>
        public bool SetAppManager(GingerCore.GingerAppManager value, Config.ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            _config = config as Config.ConfigDataPresentation;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }            
            _config.GetExtendedConfigProperties().Apply(this);
            IDataTableController controller = AppManager.GetDataController(_config.ConfigDataControllerID, this) as IDataTableController;
            if (controller == null)
            {
                AppManager.SendConfigurationError("Unable get table controller #" + _config.ConfigDataControllerID.ToString());
                return false;
            }            
            SetTableController(controller, null);
            return true;
        }

        #endregion

        #region IDataControllerListener
        /// <summary>
        /// These four listener callbacks are empty, so locate, refresh, remove and reset
        /// notifications have no effect here.
        /// </summary>
        public void LocateData(object keyValue, IDataController controller)
        {
        }

        public void RefreshData(object keyValue, IDataController controller)
        {
        }

        public void RemoveData(object keyValue, IDataController controller)
        {
        }

        public void ResetData(IDataController controller)
        {
        }
        #endregion

        /// <summary>
        /// Assigned only by SetAppManager. ConfigID, GetDescription, GetDisplayName and
        /// GetSelectCommandID read it, and AppManager is read as well.
        /// </summary>
        private Config.ConfigDataPresentation _config;
        #endregion Interfaces
    }
}
