/*
 * Wires a configured customer-list data controller into the application and makes sure its list is
 * loaded. SetAppManager does all the work: it applies the service configuration, which supplies
 * UserModelsControllerID, then asks the app manager for that controller. It rejects the controller
 * unless it is a UserModelsController whose load model is not Request. Release only drops the
 * references to the controller and the app manager.
 */
using System;
using System.Net.Http;
using GingerCore;
using GingerCore.Config;
using static GingerCore.NetUtils;
using Newtonsoft.Json;

namespace DataServices.Extra.TalbeTia
{
    public class UserModelService : IGingerService, ITestable
    {
        private ConfigService _config;

        /// <summary>
        /// Id of the data list configuration to use. If it does not resolve to a
        /// UserModelsController, SetAppManager fails.
        /// </summary>
        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(UserModelsController))]
        private int UserModelsControllerID { get; set; }

        private UserModelsController _usersController;

        public int ConfigID
        {
            get
            {
                return ((ConfigItem)(this._config)) ?.ID ?? 0;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        public void Dispose()
        {
            this.Release();
        }

        public string GetDescription()
        {
            return (((ConfigItem)(this._config)) ?.Description ?? string.Empty);
        }

        public string GetDisplayName()
        {
            return (((ConfigItem)(this._config)) ?.DisplayName ?? string.Empty);
        }

        public void Release()
        {
            if (this._usersController != null) {
                this._usersController = null;
            }
            if (this.AppManager != null) {
                this.AppManager = null;
            }
        }

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
        }

        /// <summary>
        /// Returns false for a missing app manager, a configuration of the wrong kind, a missing or
        /// wrong controller, or a Request load model. A failed first load is only reported as a
        /// warning and still returns true, so the service starts, and the warning tells the user to
        /// load the list later from the menu.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null) {
                return false;
            }

            this._config = config as ConfigService;
            if (this._config == null) {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }

            ((ConfigItem)(this._config)).GetExtendedConfigProperties().Apply(this);

            this._usersController = this.AppManager.GetDataController(UserModelsControllerID, null) as UserModelsController;
            if (this._usersController == null) {
                this.AppManager.SendConfigurationError("Не удалось получить контроллер списка пользователей", GetDisplayName());
                return false;
            }
            else {
                if (this._usersController.LoadModel == DataLoadModel.Request) {
                    this.AppManager.SendConfigurationError("Контроллер списка пользователей не может быть request", GetDisplayName());
                    return false;
                }
                else if (!this._usersController.DataLoaded) {
                    if (!this._usersController.LoadData()) {
                        this.AppManager.SendMessage("Не удалось загрузить список пользователей с сайта. Попробуйте сделать это позднее через меню", GetDisplayName(), MessageLevel.Warning);
                    }
                }
            }
            return true;
        }

        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            throw new NotSupportedException();
        }
    }
}
