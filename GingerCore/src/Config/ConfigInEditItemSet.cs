/*
 * Keeps in-place editor configs that are looked up by edited field name, compared
 * case-insensitively under the current culture. The constructor loads a serialized ID list into a
 * ConfigIDCollection and resolves each ID through the owner's ConfigManager.InPlaceEditors. The
 * results go through the Add below, so nulls are skipped and matching entries are merged.
 */
using System;
using System.Collections.Generic;

namespace GingerCore.Config
{
    public class ConfigInEditItemSet : List<ConfigInEditItem>
    {
        private ConfigInEditItem GetByName(string fieldName)
        {
            foreach (ConfigInEditItem ci in this)
            {
                if (ci.FieldNameEdit.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                    return ci;
            }
            return null;
        }

        public ConfigInEditItemSet(string collectionString, string propertyName, ConfigItem owner)
        {
            ConfigIDCollection ec = new ConfigIDCollection(typeof(ConfigInEditItem), propertyName, owner);
            ec.SerializeString = collectionString;
            for (int i = 0; i < ec.Count; i++)
                Add(owner.ConfigManager.InPlaceEditors.Find(ec[i]));
        }

        public int IndexOf(string dataPropertyName)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].FieldNameEdit.Equals(dataPropertyName, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            return -1;
        }

        public bool Contains(string dataPropertyName)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].FieldNameEdit.Equals(dataPropertyName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the slot the item ends up in, or -1 for null. For each existing entry, an equal
        /// ID returns that index unchanged, an equal field name replaces the entry, and otherwise
        /// the item is appended. This hides List.Add, so calls made through a
        /// List&lt;ConfigInEditItem&gt; reference skip these checks.
        /// </summary>
        public int Add(ConfigInEditItem cdf)
        {
            if (cdf == null)
                return -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID.Equals(cdf.ID))
                    return i;
                if (this[i].FieldNameEdit.Equals(cdf.FieldNameEdit, StringComparison.CurrentCultureIgnoreCase))
                {
                    this[i] = cdf;
                    return i;
                }
            }
            base.Add(cdf);
            return Count - 1;
        }

        public ConfigInEditItem GetConfig(string dataPropertyName)
        {
            return GetByName(dataPropertyName);
        }
    }

}
