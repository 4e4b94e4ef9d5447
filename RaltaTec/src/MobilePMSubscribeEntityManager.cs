/*
 * Wraps the subscriber manager in the IEntityManager interface, so a subscriber ID can be shown as
 * that subscriber's login. Most interface members throw NotSupportedException; the ones that work
 * are the configuration accessors, display-name lookup, Release and SetAppManager. SetAppManager
 * must succeed before Config, ConfigID, GetDescription or GetDisplayName are used, because they
 * all read the stored configuration. The inherited subscriber List acts as a lazy cache: the first
 * lookup fills it over the network, and Release empties it so that the next lookup fetches it
 * again.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    public class MobilePMSubscribeEntityManager : MobilePMSubscribeManager, IEntityManager
    {
        /// <summary>
        /// Stays null until SetAppManager receives a ConfigEntityInfo. ConfigID, GetDescription and
        /// GetDisplayName dereference it directly.
        /// </summary>
        private ConfigEntityInfo _config;
        public IGingerFormatter Formatter
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public ConfigEntityInfo Config
        {
            get
            {
                return _config;
            }
        }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public GingerAppManager AppManager { get; private set; }

        public bool IsSimpleList
        {
            get
            {
                return false;
            }
        }

        public void Dispose()
        {
            
        }

        public object FindEntityObjectIDWithDisplayValue(string displayValue, bool ignoreCase = true)
        {
            throw new NotSupportedException();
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
        /// Turns a subscriber ID into that subscriber's login. A null or empty key gives an empty
        /// string. When the fill fails or no ID matches, the key's own text is returned. A key of
        /// 17, for example, is compared as "17" with each SubscribeID string.
        /// </summary>
        public string GetEntityDisplayName(object keyValue)
        {
            if (ValueUtils.IsNullOrEmpty(keyValue)) return string.Empty;
            // The fill runs only when the cache is empty. A fill that succeeds but returns no
            // subscribers leaves the list empty, so the next call fetches it again.
            if (List.Count == 0) if (!Fill()) return keyValue.ToString();
            foreach(MobilePMSubsribe a in List)
            {
                if (a.SubscribeID.Equals(keyValue.ToString()))
                    return a.Login;
            }
            return keyValue.ToString();
        }

        public object GetItemPropertyValue(object keyValue, string propertyName)
        {
            throw new NotSupportedException();
        }

        public CompaundItem[] GetItems()
        {
            throw new NotSupportedException();
        }

        public CompaundItem[] GetItems(string propertyName, object propertyValue)
        {
            throw new NotSupportedException();
        }

        public CompaundItem ProduceCompaundItem(GingerContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only empties the cached subscriber list; the next GetEntityDisplayName call refills it
        /// from the server.
        /// </summary>
        public void Release()
        {
            List.Clear();
        }

        public bool Select(out CompaundItem result, object initialValue = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The manager is stored even when it is null, and a null manager makes the method return
        /// false. A config of any other type is reported back through the app manager and also
        /// gives false. On success, the extended configuration properties are applied to this
        /// object.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigEntityInfo;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }
    }
}
