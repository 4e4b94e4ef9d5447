/*
 * Runs a configured command through the app manager's command dialog and, only if the dialog
 * succeeds, opens a configured data table controller. SetAppManager must run before Execute. It
 * stores the manager and takes the component config. It applies the config's extended properties
 * onto the [Configurable] properties. It then looks up the command by ConfigExecuteCommandID.
 * Execute passes that command and the component's own ExecuteContext to the dialog. Release, also
 * called by Dispose, drops the manager reference, so Execute cannot be used again until
 * SetAppManager is called.
 */
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDescription("Execute command and show table controller")]
    public class CommandExecuteAndReturnTableComponent : IGingerExecutableComponent
    {
        ConfigGingerComponent _config;
        /// <summary>
        /// Filled in SetAppManager from ConfigExecuteCommandID. It stays null until then, and if
        /// the lookup finds nothing, SetAppManager returns false.
        /// </summary>
        public ConfigCommand _executeCommandConfig;

        #region Data properties

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ContextConfig("Method = 4")]
        public int ConfigExecuteCommandID { get; set; }

        [Configurable(typeof(ConfigDataTableController))]
        public int ConfigTableControllerID { get; set; }

        GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }

        public bool ExecuteResult
        {
            get;
            private set;
        }

        #endregion Data properties

        public void Dispose()
        {
            this.Release();
        }

        public void Execute()
        {
            // The table controller is opened only when the command dialog returns true. A false
            // result leaves ExecuteResult as it was.
            if (AppManager.ExecuteCommandDialog(_executeCommandConfig, false, ExecuteContext))
            {
                ExecuteResult = true;
                AppManager.ViewDataTableController(ConfigTableControllerID, false, VisualElementLocation.main);
            }
        }

        public string GetDescription()
        {
            return _config.Description;
        }
        
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;

            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                // A config that is not a ConfigGingerComponent is reported and rejected before any
                // properties are applied.
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            //Set config properties                
            _config.GetExtendedConfigProperties().Apply(this);
            // This lookup depends on ConfigExecuteCommandID, which the Apply call above has just
            // filled, so the two steps cannot be swapped.
            _executeCommandConfig = AppManager.ConfigManager.Commands.Find(ConfigExecuteCommandID);
            if (_executeCommandConfig == null)
                return false;

            return true;
        }
    }
}
