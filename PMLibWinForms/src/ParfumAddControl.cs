/*
 * Connects the form to its host. SetAppManager stores the manager and takes the configuration. It
 * then applies the configuration's extended properties to this control and looks up the perfume
 * service by ParfumServiceID. Caption, the description and ConfigID all read the stored
 * configuration, so the host must call SetAppManager successfully before reading ConfigID.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public partial class ParfumAddControl : UserControl, IVisualGingerComponent
    {
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(ParfumService))]
        public int ParfumServiceID { get; set; }

        ConfigGingerComponent _config;
        ParfumService _parfumService;

        public ParfumAddControl()
        {
            InitializeComponent();
        }


        public bool Closeable { get { return true; } }
        public string Caption { get { return GetDisplayName(); } }

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        public bool AllowCloseNow()
        {
            return true;
        }

        public string GetDescription()
        {
            // Falls back to an empty string until a configuration has been stored.
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public void RefreshView()
        {
        }

        public void Release()
        {
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Runs before the lookup below, which reads ParfumServiceID.
            _config.GetExtendedConfigProperties().Apply(this);
            // проверка соответствия сервиса
            _parfumService = AppManager.GetService(ParfumServiceID) as ParfumService;
            // The as-cast turns a service of another type into null, so a missing service and a
            // mismatched one both fail here.
            if (_parfumService == null) return false;

            return true;
        }
    }
}
