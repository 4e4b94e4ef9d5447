/*
 * Points at another config item by type name and ID, and adds a method name and a parameter
 * string. ExecuteItem resolves the target through ConfigManager on each read.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigTask : ConfigItem
    {
        #region Properties

        [Configurable]
        [SelectType(typeof(ConfigItem))]
        public string ExecuteItemTypeName { get; set; }

        [Configurable]
        public int ExecuteItemID { get; set; }

        [Configurable]
        public string MethodName { get; set; }

        [Configurable]
        public string MethodParams { get; set; }

        #endregion

        #region Extended Properties

        /// <summary>
        /// Resolved again on every read; a name that Type.GetType cannot resolve gives null.
        /// </summary>
        public Type ExecuteItemType
        {
            get
            {
                return Type.GetType(this.ExecuteItemTypeName);
            }
        }

        /// <summary>
        /// Relies on ExecuteItemType, so the type name has to resolve before the ID can be looked
        /// up.
        /// </summary>
        public ConfigItem ExecuteItem
        {
            get
            {
                return ConfigManager.Find(this.ExecuteItemType, this.ExecuteItemID);
            }
        }

        #endregion

        #region Methods

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }

        public override bool Validate()
        {
            return true;
        }

        #endregion
    }
}
