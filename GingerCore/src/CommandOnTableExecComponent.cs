/*
 * Runs one configured command once for each row of a data table controller, reports progress as it
 * goes, and reports how many rows failed. SetAppManager applies the config's extended properties,
 * checks that the command ID exists, and fetches the table controller. Execute relies on the
 * _controller field set there. For each row it builds a fresh context from that row, joins the
 * component's ExecuteContext into it, and executes the command. A failing row does not stop the
 * run. ExecuteResult becomes true only if every row succeeded.
 */
using System;
using System.Linq;
using GingerCore.Config;

namespace GingerCore
{
    public class CommandOnTableExecComponent : IGingerExecutableComponent
    {
        ConfigGingerComponent _config;
        /// <summary>
        /// Set in SetAppManager through an "as" cast. If the controller is not a table controller
        /// this is null, and SetAppManager returns false.
        /// </summary>
        IDataTableController _controller;

        #region Data properties
        [Configurable]
        public bool ConfirmStart {get; set;}
        [Configurable]
        public string MessageComplete { get; set; }
        [Configurable(typeof(ConfigDataTableController))]
        public int TableControllerConfigID { get; set; }
        [Configurable(typeof(ConfigCommand))]
        public int ExecuteCommandConfigID { get; set; }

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
            ExecuteResult = false;
            // An empty table is treated as nothing to do: a warning is shown and ExecuteResult
            // stays false.
            if (_controller.Table.Rows.Count==0)
            {
                AppManager.SendMessage("No data to execute", GetDisplayName(), MessageLevel.warning);
                return;
            }

            // The start confirmation is asked only when ConfirmStart is on. Declining returns with
            // ExecuteResult false.
            if (ConfirmStart && (!AppManager.ConfirmStartComponent(ConfigID)))
                return;

            // The progress total is the row count, while each step reports the zero-based index i.
            // With 3 rows, the steps sent are 0, 1 and 2.
            AppManager.SendProgressStart(GetDisplayName(), _controller.Table.Rows.Count, true);
            int errCount = 0;
            for (int i = 0 ; i < _controller.Table.Rows.Count; i++)
            {
                // A new context is built for each row so that values from one row do not carry
                // into the next. The component's shared ExecuteContext is joined into each one.
                GingerContext ctx = new GingerContext(_controller.Table.Rows[i]);
                ctx.Join(this.ExecuteContext, false);
                if (!AppManager.ExecuteCommand(ExecuteCommandConfigID, ctx))
                {
                    // A failure is only counted; the remaining rows still run.
                    errCount++;
                }
                AppManager.SendProgressStep(i);
            }
            AppManager.SendProgressEnd();
            // Example: if 2 of 5 rows fail, ExecuteResult is false and the warning reads "2 of 5
            // rows failed". The completion message is then skipped.
            ExecuteResult = (errCount == 0);
            if (errCount > 0)
            {
                AppManager.SendMessage(String.Format("{0} of {1} rows failed", errCount, _controller.Table.Rows.Count), GetDisplayName(), MessageLevel.warning);
            }
            else if (!String.IsNullOrEmpty(MessageComplete))
            {
                AppManager.SendMessage(MessageComplete, GetDisplayName(), MessageLevel.info);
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
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            //Set config properties                
            _config.GetExtendedConfigProperties().Apply(this);
            // Only checks that the command exists. Execute runs it by ExecuteCommandConfigID for
            // every row.
            if (!AppManager.ConfigManager.Commands.Exists(ExecuteCommandConfigID))
            {
                AppManager.SendConfigurationCommandMissingError(ExecuteCommandConfigID, "");
                return false;
            }

            // Fetched once at setup. Execute reads the table's rows from this controller on every
            // run.
            _controller = AppManager.GetDataController(TableControllerConfigID, null) as IDataTableController;
            if (_controller == null)
                return false;

            return true;
        }
    }
}
