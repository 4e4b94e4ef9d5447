/*
 * Keeps an in-memory cache of customer accounts keyed by id and answers the host's lookups of
 * display text, property values and item lists from it. SetAppManager applies the configuration
 * and fills the cache with a first request. After that, findUserModel refetches the whole list
 * when a positive id is missing. loadCashe merges each response into the dictionary rather than
 * replacing it, so account objects already handed out stay the same instances, and nothing is
 * removed until Release clears everything.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using GingerCore;
using GingerCore.Config;
using static GingerCore.NetUtils;
using Newtonsoft.Json;

namespace DataServices.Extra.TalbeTia
{
    public class UserModelsEntityManager : IEntityManager
    {
        private IGingerFormatter _formatter = new UserModelsFormatter();
        /// <summary>
        /// Shared by every lookup. Besides the server's accounts, it can hold the objects
        /// UserModel.NotFoundModel produced for ids the server did not list.
        /// </summary>
        private Dictionary<int, UserModel> _dict = new Dictionary<int, UserModel>();
        private ConfigEntityInfo _config;
        public IGingerFormatter Formatter
        {
            get
            {
                return this._formatter;
            }
        }

        public ConfigEntityInfo Config
        {
            get
            {
                return this._config;
            }
        }

        public bool IsSimpleList
        {
            get
            {
                return true;
            }
        }

        public int ConfigID
        {
            get
            {
                // Yields 0 while no configuration has been set.
                return ((ConfigItem)(this._config)) ?.ID ?? 0;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        [Configurable]
        [PropertyDisplayName("Адрес")]
        [PropertyDefaultValue("https://shop.example/admin/api.php")]
        public string Url { get; set; }

        [Configurable]
        [PropertyDisplayName("Открытый ключ")]
        public string apiKey { get; set; }

        [Configurable]
        [PropertyDisplayName("Секретный ключ")]
        public string apiSecret { get; set; }

        [Configurable]
        [PropertyDisplayName("Api метод")]
        [PropertyDefaultValue("getUsersList")]
        public string action { get; set; }

        public void Dispose()
        {
            this.Release();
        }

        /// <summary>
        /// Returns null for a null key or one whose integer value is below zero. For a positive id
        /// missing from the cache, it refetches the whole list once. If the id is still absent, the
        /// not-found object is cached under that id, so a later lookup of the same id is answered
        /// without another request. Id 0 never triggers a fetch. Example: key 42 is not cached; if
        /// the reload lists 42, the real account is returned, otherwise the placeholder is stored
        /// and returned.
        /// </summary>
        private UserModel findUserModel(object key)
        {
            if (key == null) {
                return null;
            }
            int i = ValueUtils.ValueAsInteger(key, -1);
            if (i < 0) {
                return null;
            }
            else {
                if (this._dict.ContainsKey(i)) {
                    return this._dict[i];
                }
                else if (i > 0) {
                    this.loadCashe();
                }
                if (this._dict.ContainsKey(i)) {
                    return this._dict[i];
                }
                else {
                    UserModel d = UserModel.NotFoundModel(i);
                    this._dict.Add(i, d);
                    return d;
                }
            }
        }

        /// <summary>
        /// Compares the formatted "name (email)" text of each cached entry with displayValue and
        /// returns the first matching id, or null if none matches. It looks only at the cache and
        /// never fetches from the server.
        /// </summary>
        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
            foreach (UserModel a in this._dict.Values) {
                if (string.Equals(this._formatter.GetDisplayValue(a), displayValue, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture)) {
                    return a.id;
                }
            }
            return null;
        }

        public string GetDescription()
        {
            return (((ConfigItem)(this._config)) ?. Description ?? string.Empty);
        }

        public string GetDisplayName()
        {
            return (((ConfigItem)(this._config)) ?.DisplayName ?? string.Empty);
        }

        public string GetEntityDisplayName(object keyValue)
        {
            UserModel o = this.findUserModel(keyValue);
            if (o == null) {
                return string.Empty;
            }
            return this._formatter.GetDisplayValue(o);
        }

        /// <summary>
        /// Only the exact names id, name and email are recognised. Any other name, or a key that
        /// resolves to no account, gives null.
        /// </summary>
        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            UserModel o = this.findUserModel(keyValue);
            if (o == null) {
                return null;
            }
            if (propertyName.Equals("id")) {
                return o.id;
            }
            else if (propertyName.Equals("name")) {
                return o.name;
            }
            else if (propertyName.Equals("email")) {
                return o.email;
            }
            else return null;
        }

        /// <summary>
        /// Returns a snapshot of everything cached, in dictionary order, including not-found
        /// objects added by earlier lookups.
        /// </summary>
        public GingerCore.CompaundItem[] GetItems()
        {
            List<CompaundItem> items = new List<CompaundItem>();
            foreach (UserModel u in this._dict.Values) {
                items.Add(new CompaundItem(u.id, this._formatter.GetDisplayValue(u)));
            }
            return items.ToArray();
        }

        /// <summary>
        /// Filters the cache by a public property found through reflection, and an unknown property
        /// name yields an empty array. The match uses object.Equals on boxed values, so the types
        /// must agree: an int 5 matches id 5, but a long 5 does not.
        /// </summary>
        public GingerCore.CompaundItem[] GetItems(string propertyName, object propertyValue)
        {
            PropertyInfo propertyInfo = typeof(UserModel).GetProperty(propertyName);
            if (propertyInfo == null) {
                return new CompaundItem[] {
                };
            }

            List<CompaundItem> items = new List<CompaundItem>();
            foreach (UserModel u in this._dict.Values) {
                if (object.Equals(propertyInfo.GetValue(u), propertyValue)) {
                    items.Add(new CompaundItem(u.id, this._formatter.GetDisplayValue(u)));
                }
            }
            return items.ToArray();
        }

        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            throw new NotSupportedException();
        }

        public void Release()
        {
            this._dict.Clear();
        }

        public bool Select(out CompaundItem result, object initialValue = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The configuration must be applied before loadCashe, because the request reads Url,
        /// apiKey, apiSecret and action. The return value is whether that first load succeeded.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null) {
                return false;
            }

            this._config = config as ConfigEntityInfo;
            if (this._config == null) {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }

            ((ConfigItem)(this._config)).GetExtendedConfigProperties().Apply(this);

            return this.loadCashe();
        }

        /// <summary>
        /// Builds the same request as the data list controller: the three configured values go as
        /// parameters with an empty base context. On failure it shows an error and returns false.
        /// </summary>
        private bool getGetResult(out string result)
        {
            result = string.Empty;
            GingerContext cmdContextParams = new GingerContext();
            cmdContextParams.Add("apiKey", this.apiKey);
            cmdContextParams.Add("apiSecret", this.apiSecret);
            cmdContextParams.Add("action", this.action);

            string r;
            if (AppManager.GetHttpResultString(Url, out r, new GingerContext(), cmdContextParams)) {
                result = r;
                return true;
            }
            else {
                AppManager.SendMessage("Ошибка выполнения запроса", GetDisplayName(), MessageLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Merges a response, expected as a bare JSON array of accounts, into the cache and returns
        /// whether it succeeded. An empty response gives a warning and a parse error is reported,
        /// and both return false.
        /// </summary>
        private bool loadCashe()
        {
            string result;
            if (!getGetResult(out result)) {
                return false;
            }
            if (string.IsNullOrWhiteSpace(result)) {
                AppManager.SendPopupMessage("Запрос вернул пустой ответ", GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            else {
                try {
                    List<TalbeTia.UserModel> users = JsonConvert.DeserializeObject<List<TalbeTia.UserModel>>(result);
                    foreach (TalbeTia.UserModel um in users) {
                        // Existing entries are updated in place rather than replaced, so a cached
                        // not-found object becomes the real account once the server lists its id.
                        // If one response repeats an id, the later entry's name and email win.
                        if (this._dict.ContainsKey(um.id)) {
                            this._dict[um.id].name = um.name;
                            this._dict[um.id].email = um.email;
                        }
                        else {
                            this._dict.Add(um.id, um);
                        }
                    }
                    return true;
                }
                catch (Exception e) {
                    AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
        }
    }
}
