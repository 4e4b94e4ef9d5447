/*
 * A table controller whose add, update and delete permissions come from configurable flags and
 * whose commands come from a ConfigDataTableController. GetCommandsSet reads the stored
 * configuration, so SetConfiguration must have succeeded first.
 */
using GingerCore.Config;

namespace GingerCore.Data
{
    public class TableControllerVirtual: TableController
    {
        [Configurable]
        public bool CanAdd { get; set; }

        [Configurable]
        public bool CanUpdate { get; set; }

        [Configurable]
        public bool CanDelete { get; set; }

        /// <summary>
        /// Each permission override reports the matching configurable flag.
        /// </summary>
        protected override bool GetAllowAdd()
        {
            return CanAdd;
        }

        protected override bool GetAllowUpdate()
        {
            return CanUpdate;
        }

        protected override bool GetAllowDelete()
        {
            return CanDelete;
        }

        protected override bool SetConfiguration(ConfigItem item)
        {
            _existsConfig = false;

            // An item that is neither a ConfigDataTableController nor a subclass of it is reported
            // through the application manager and rejected with false, which leaves _existsConfig
            // false.
            if (ReflectionUtils.IsTypeOrSubClass(item.GetType(), typeof(ConfigDataTableController)))
            {
                _config = (ConfigDataTableController)item;
                _existsConfig = true;
            }
            else { _appManager.SendConfigurationError(item.DisplayName + " IS NOT ConfigDataTableController"); return false; }

            _config.GetExtendedConfigProperties().Apply(this);

            return true;
        }

        protected override bool SetApplicationManager(GingerAppManager value)
        {
            // Fails if no application manager is held; otherwise the table is created before the
            // controller registers itself as a listener.
            if (_appManager == null) { return false; }
            this.CreateTable();
            this._appManager.ListenersManager.Add(this);

            return true;
        }


        protected override ConfigCommandSet GetCommandsSet()
        {
            ConfigCommandSet commandSet = new ConfigCommandSet(this)
            {
                SelectCommand = SelectCommandConfig,
                SelectRowCommand = _config.GetSelectRowCommand(),
                InsertCommand = _config.GetInsertCommand(),
                UpdateCommand = _config.GetUpdateCommand(),
                DeleteCommand = _config.GetDeleteCommand()
            };
            // If SelectCommandConfig gives no select command, a positive CommandSelectID is looked
            // up in the configuration manager's commands; an ID of zero or less leaves the command
            // null.
            if(commandSet.SelectCommand == null && _config.CommandSelectID > 0)
            {
                commandSet.SelectCommand = _config.ConfigManager.Commands.Find(_config.CommandSelectID);
            }

            return commandSet;
        }
    }
}
