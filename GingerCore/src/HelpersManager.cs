/*
 * Keeps helper components keyed by configuration ID, creates them on demand through AppManager and
 * routes their events. When the app manager's global context changes, every helper that is
 * listening to context reloads. Suggestable helpers raise suggest and skip events. These events
 * are forwarded to the active suggest-acceptable object for the helper's SuggestKey, and the
 * outcome is written back into the event arguments. CloseHelper and CloseAllHelpers remove
 * helpers, then release and dispose them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Reference to presentation or controller of reference list.
    /// Controller use this object for parse context if IVisualGingerComponentslisten context
    /// </summary>
    public class HelpersManager : Dictionary<int, IHelper>
    {
        public GingerAppManager AppManager { get; }

        /// <summary>
        /// Holds the IDs closed by the most recent CloseAllHelpers call. GetLastIDs returns them,
        /// for example so the same helpers can be reopened.
        /// </summary>
        List<int> _lastIDSet = new List<int>();

        public HelpersManager(GingerAppManager appManager)
            : base()
        {
            AppManager = appManager;
            // The subscription is made in the constructor, so context reloads start as soon as the
            // manager exists.
            appManager.GlobalContextChanged += new EventHandler(AppManager_GlobalContextChanged);
        }

        private void AppManager_GlobalContextChanged(object sender, EventArgs e)
        {
            // Only helpers with ListenContextEnabled reload. A disabled helper keeps its data
            // until it is enabled and reloaded again.
            foreach (var id in this.Keys)
            {
                if (this[id].ListenContextEnabled)
                {
                    this[id].Reload();
                }
            }
        }

        /// <summary>
        /// Get helper by configuration ID. 
        /// If not find find this create object by configuration and reset current helper
        /// <see cref="ConfigGingerComponent"/>
        /// </summary>
        /// <param name="configID">ID config IHelper</param>
        /// <returns>IHelper object</returns>
        public IHelper GetHelper(int configID)
        {
            // An existing helper is enabled for context again and returned without being reloaded.
            if (this.ContainsKey(configID))
            {
                this[configID].ListenContextEnabled = true;
                return this[configID];
            }

            ConfigGingerComponent cnfg = AppManager.ConfigManager.Components.Find(configID);

            // The component is built from the found configuration's ID. A null result means
            // creation failed, and null is returned.
            IGingerComponent gcomponent = AppManager.CreateComponent(cnfg.ID);

            if (gcomponent == null)
                return null;

            // Only visual components are accepted. Any other created component gives null.
            if (gcomponent is IVisualGingerComponent)
            {

                if (gcomponent is IHelper)
                {
                    // The helper is stored under the component's own ConfigID. It is then enabled
                    // and reloaded, so it shows the current context at once.
                    Add(gcomponent.ConfigID, (IHelper)gcomponent);
                    ((IHelper)gcomponent).ListenContextEnabled = true;
                    ((IHelper)gcomponent).Reload();
                }

                // Suggestable components get both handlers. A visual component that is suggestable
                // but not an IHelper is wired but not stored, and the "as IHelper" below returns
                // null for it.
                if (gcomponent is IHelperSuggestable)
                {
                    ((IHelperSuggestable)gcomponent).OnSuggest += Helper_OnSuggest;
                    ((IHelperSuggestable)gcomponent).OnSkip += Helper_OnSkip;
                }

                return gcomponent as IHelper;
            }

            return null;
        }

        /// <summary>
        /// Close and remove helper
        /// </summary>
        /// <param name="configID">ID config IHelper</param>
        public void CloseHelper(int configID)
        {
            // An unknown ID does nothing. The entry is removed first, then Release and Dispose run
            // on the detached helper.
            if (this.ContainsKey(configID))
            {
                IHelper helper = this[configID];
                Remove(configID);
                helper.Release();
                helper.Dispose();
            }
        }

        /// <summary>
        /// Set value for property ListenContextEnabled to all helper allow or deny listen context
        /// <see cref="IHelper.ListenContextEnabled"/>
        /// </summary>
        /// <param name="value">value for set</param>
        public void SetAllHelpersEnableValue(bool value)
        {
            foreach (var id in this.Keys)
            {
                this[id].ListenContextEnabled = value;
            }
        }

        /// <summary>
        /// Remove all helper
        /// </summary>
        public void CloseAllHelpers()
        {
            // The keys are copied first because CloseHelper removes entries, and removing from a
            // Dictionary while enumerating its Keys throws InvalidOperationException.
            _lastIDSet.Clear();
            _lastIDSet.AddRange(Keys);

            foreach (var id in _lastIDSet)
            {
                CloseHelper(id);
            }
        }

        /// <summary>
        /// Orders configurations by DisplayName using the culture-sensitive string.CompareTo.
        /// </summary>
        private static int compare_configs(ConfigGingerComponent c1, ConfigGingerComponent c2)
        {
            return c1.DisplayName.CompareTo(c2.DisplayName);
        }

        /// <summary>
        /// Get list of available configuration for create IHelper
        /// </summary>
        /// <returns>array of ConfigGingerComponent</returns>
        public ConfigGingerComponent[] GetAvailableConfigs()
        {
            List<ConfigGingerComponent> ls = new List<ConfigGingerComponent>();

            foreach (ConfigGingerComponent cnfg in AppManager.ConfigManager.Components)
            {
                Type ctype = cnfg.GetComponentType();

                // Configurations whose component type can't be resolved are skipped. GetInterfaces
                // also lists interfaces inherited from base types, so derived helper types count.
                if (ctype != null && ctype.GetInterfaces().Contains(typeof(IHelper)))
                    ls.Add(cnfg);
            }

            ls.Sort((item1, item2) => compare_configs(item1, item2));

            return ls.ToArray();
        }

        /// <summary>
        /// Get array of ID helpers by update last.
        /// </summary>
        /// <returns>array of helpers ID</returns>
        public int[] GetLastIDs()
        {
            return _lastIDSet.ToArray();
        }

        private void Helper_OnSkip(object sender, EventArgs e)
        {
            // Skip asks the active suggest-acceptable object for the helper's key to move to its
            // next context. When none is active, nothing happens.
            var key = ((IHelperSuggestable)sender).SuggestKey;

            IHelperSuggestAcceptable helper = AppManager.GetActiveHelperSuggestAcceptableObject(key);

            if (helper != null)
                helper.NextContext();
        }

        private void Helper_OnSuggest(object sender, ResponsableGingerContextEventArgs e)
        {
            // An empty context is declined quietly: result false, no text, info level, and no
            // lookup.
            if (e.Context.IsEmpty)
            {
                e.Result = false;
                e.Response = string.Empty;
                e.ResponseLevel = MessageLevel.info;
            }
            else
            {
                var key = ((IHelperSuggestable)sender).SuggestKey;

                // The configured SuggestKey must be present in the context data before any object
                // is asked.
                if (e.Context.Contains(key))
                {
                    IHelperSuggestAcceptable helper = AppManager.GetActiveHelperSuggestAcceptableObject(key);

                    // Without an active acceptable object, the suggestion fails with a
                    // warning-level response.
                    if (helper == null)
                    {
                        e.Result = false;
                        e.Response = @"Нет документа для получения";
                        e.ResponseLevel = MessageLevel.warning;
                    }
                    else
                    {
                        string s;
                        MessageLevel lv;

                        // The object receives the key and the key's value from the context. Its
                        // result, response text and level are copied straight into the event
                        // arguments.
                        e.Result = helper.AcceptSuggest(key, e.Context.GetValueOrDBNull(key), out s, out lv);

                        e.Response = s;
                        e.ResponseLevel = lv;
                    }
                }
                else
                {
                    // A key missing from the data is declined for the caller and also reported as
                    // a configuration error.
                    e.Result = false;
                    e.Response = string.Empty;
                    e.ResponseLevel = MessageLevel.info;

                    AppManager.SendConfigurationError(@"Данные не содержат " + key + @", указанный в конфигурации");
                }
            }
        }
    }
}
