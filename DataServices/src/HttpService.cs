/*
 * A service object that holds its ConfigService and a queue of status clients posted to it.
 * SetAppManager must succeed before ConfigID, GetDescription or GetDisplayName are read, since
 * they dereference _config. The start and end work methods do nothing, and TestConfig reports no
 * results.
 */
using System.Net.Http;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;


namespace DataServices
{
    public class HttpService : IGingerService
    {
        private ConfigService _config;
        /// <summary>
        /// Static, so one HttpClient instance is shared by every HttpService.
        /// </summary>
        static HttpClient _httpClient = new HttpClient();

        public int ConfigID { get { return this._config.ID; } }
        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {
          this.Release();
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
        /// Drops only the manager reference; _config is kept.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
        }

        /// <summary>
        /// A null manager returns false before assignment, so any earlier manager stays. A wrong
        /// config type keeps the new manager, reports the error and leaves _config unchanged.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (value == null)
            {
                return false;
            }
            AppManager = value;
            if (config is ConfigService)
            {
                _config = (ConfigService)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            return true;
        }

        Queue<IStatusClient> _queue = new Queue<IStatusClient>();

        /// <summary>
        /// Only enqueues the client; Queue allows duplicates, so a client posted twice appears
        /// twice.
        /// </summary>
        public void Post(IStatusClient client)
        {
            this._queue.Enqueue(client);
        }

        /// <summary>
        /// Always returns an empty array, whatever the config.
        /// </summary>
        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            return new ConfigTestingResult[0];
        }
    }
}
