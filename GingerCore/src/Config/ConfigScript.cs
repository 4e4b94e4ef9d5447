/*
 * Stores a script as a serialized list of step IDs and resolves it into ConfigScriptStep items
 * through ConfigManager.ScriptSteps. Both lookup and validation parse StepsID through
 * ConfigIDCollection in the same way.
 */
using System.Collections.Generic;

namespace GingerCore.Config
{
    public class ConfigScript : ConfigItem
    {
        #region Properties

        [Configurable(typeof(ConfigScriptStep))]
        [PropertyDisplayName("Шаги")]
        public string StepsID { get; set; }

        #endregion

        #region Methods

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }

        /// <summary>
        /// All or nothing: found steps keep their stored order, but if any ID has no matching step,
        /// the whole result is an empty array rather than a partial list.
        /// </summary>
        public ConfigScriptStep[] GetSteps()
        {
            ConfigIDCollection ids = new ConfigIDCollection(typeof(ConfigScriptStep), "StepsID", this) { SerializeString = this.StepsID };
            List<ConfigScriptStep> steps = new List<ConfigScriptStep>();
            for (int id = 0; id < ids.Count; id++)
            {
                ConfigScriptStep step = ConfigManager.ScriptSteps.Find(ids[id]);
                if (step == null)
                {
                    return new ConfigScriptStep[0];
                }

                steps.Add(step);
            }

            return steps.ToArray();
        }

        /// <summary>
        /// Fails on the first ID with no matching step; a list with no IDs passes.
        /// </summary>
        public override bool Validate()
        {
            ConfigIDCollection ids = new ConfigIDCollection(typeof(ConfigScriptStep), "StepsID", this);
            ids.SerializeString = this.StepsID;
            foreach(int id in ids)
            {
                if (ConfigManager.ScriptSteps.Find(id) == null)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
