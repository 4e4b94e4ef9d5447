/*
 * Edits a price markup rule as a list of markups shown in a grid with "save" and "refresh"
 * buttons. SetAppManager must succeed first: it keeps the app manager and config, applies the
 * extended config properties to this instance so that PriceMarkupServiceID and SaveCommandID get
 * their values, and then looks up the markup service. Reload empties the shared list, fills it
 * from the service for RuleID, and rebinds the grid to a table built from the list. Save copies
 * the grid table back into the same list, runs the save command with a table converted from the
 * list, and reloads only when the command succeeds.
 */
using System;
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Редактирование правила наценки сервиса наценок в виде списка наценок (SelfOfferAverageList)
    /// </summary>
    [ConfigDescription("Редактирование правила наценки списком наценок")]
    public class PriceMarkupByAverageListEditComponent : UserControl, IGingerComponent
    {
        /// <summary>
        /// Set only by SetAppManager, and ConfigID, GetDescription and GetDisplayName read it
        /// without a check, so they need a successful SetAppManager first.
        /// </summary>
        private ConfigGingerComponent _config;
        /// <summary>
        /// One list instance for the component's lifetime: Reload clears and refills it, and Save
        /// overwrites it from the grid table.
        /// </summary>
        private SelfOfferAverageList _list = new SelfOfferAverageList();
        private DataGridView grid = new DataGridView { Dock = DockStyle.Fill };
        /// <summary>
        /// Stays null until SetAppManager finds a PriceMarkupService; while it is null, Reload
        /// shows an empty table.
        /// </summary>
        protected PriceMarkupService srv;

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(PriceMarkupService))]
        public int PriceMarkupServiceID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда записи правила")]
        public int SaveCommandID { get; set; }

        public PriceMarkupByAverageListEditComponent()
        {
            ToolStrip ts = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            ts.Items.Add("Записать", Properties.Resources.disk_blue, (s, e) => Save());
            ts.Items.Add("Обновить", Properties.Resources.refresh, (s, e) => Reload());
            // The grid is added before the tool strip so that, in WinForms docking order, the
            // strip (docked to the top by default) is placed first and the grid fills the space
            // left under it.
            Controls.Add(grid);
            Controls.Add(ts);
        }

        /// <summary>
        /// Код редактируемого правила наценки
        /// </summary>
        public int RuleID { get; set; }

        /// <summary>
        /// Перечитывает правило из сервиса и показывает его
        /// </summary>
        public void Reload()
        {
            // Clearing comes before the check, so a missing service or a false UpdateService shows
            // an empty list rather than stale rows.
            _list.Clear();
            if (srv != null && UpdateService(RuleID))
                _list.ReadFromService(RuleID, srv);
            // Save later casts this DataSource back to DataTable, so the grid has to stay bound to
            // the table set here.
            grid.DataSource = FormAverageListEditor.ToTable(_list);
        }

        /// <summary>
        /// Обновление правила в сервисе наценок
        /// </summary>
        protected virtual bool UpdateService(int ruleID)
        {
            // Hook called by Reload before reading; the base class does nothing and returns true,
            // and an override that returns false makes Reload skip reading the rule.
            return true;
        }

        /// <summary>
        /// Записывает правило командой записи и перечитывает его
        /// </summary>
        public bool Save()
        {
            // Commits a cell still being edited, so FromTable sees its value.
            grid.EndEdit();
            FormAverageListEditor.FromTable((DataTable)grid.DataSource, _list);
            // On failure it returns false without reloading, so the user's edits stay in the grid.
            if (!AppManager.ExecuteInsertCommand(SaveCommandID, _list.ConvertToPriceMarkupTable(srv, RuleID)))
                return false;
            Reload();
            return true;
        }

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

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
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            // Any config that is not a ConfigGingerComponent is reported as a configuration error
            // and the component is left unusable.
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // This must run before the service lookup below, because it is what sets
            // PriceMarkupServiceID from the configuration.
            _config.GetExtendedConfigProperties().Apply(this);
            srv = AppManager.GetService(PriceMarkupServiceID) as PriceMarkupService;
            // False when the service id does not resolve to a PriceMarkupService.
            return srv != null;
        }
    }
}
