/*
 * Holds an owner's data field configurations, loaded from a serialized ID collection, and treats
 * column names as unique regardless of case. Name lookups scan the list linearly with a
 * current-culture, case-insensitive comparison. GetOrdered arranges the fields by a
 * comma-separated name list, and ApplyTo pushes their settings onto the columns of a DataTable.
 * The set is built from the string and is never written back to it.
 */
using System.Collections.Generic;
using GingerCore;
using System.Data;

namespace GingerCore.Config
{
    public class ConfigDataFieldSet : List<ConfigDataField>
    {

        /// <summary>
        /// Each ID is resolved through the owner's ConfigManager and passed through Add. A null
        /// lookup result is therefore skipped, and duplicate IDs or column names collapse to one
        /// entry.
        /// </summary>
        public ConfigDataFieldSet(string collectionString, string propertyName, ConfigItem owner)
        {
            ConfigIDCollection ccc = new ConfigIDCollection(typeof(ConfigDataField), propertyName, owner);
            ccc.SerializeString = collectionString;
            for (int i = 0; i < ccc.Count; i++)
            {
                Add(owner.ConfigManager.DataFields.Find(ccc[i]));
            }
        }

        public bool Contains(string dataPropertyName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ColumnName.Equals(dataPropertyName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private ConfigDataField GetByName(string fieldName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ColumnName.Equals(fieldName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return this[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns the position of the first field with that column name, or -1 if none matches.
        /// </summary>
        public int IndexOf(string dataPropertyName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ColumnName.Equals(dataPropertyName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Hides List.Add to keep one entry per ID and per column name. An existing ID returns its
        /// index unchanged, while a matching column name with another ID replaces that entry.
        /// Example: with ID 5 named Name at index 0, adding ID 7 named NAME replaces index 0 and
        /// returns 0.
        /// </summary>
        public int Add(ConfigDataField cdf)
        {
            if (cdf == null) { return -1; }
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID.Equals(cdf.ID)) { return i; }
                if (this[i].ColumnName.Equals(cdf.ColumnName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    this[i] = cdf;
                    return i;
                }
            }
            base.Add(cdf);
            return Count - 1;
        }

        /// <summary>
        /// Only the column name is checked, and a field whose name already exists is dropped rather
        /// than replacing the existing one.
        /// </summary>
        public void AddWithoutID(ConfigDataField cdf)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ColumnName.Equals(cdf.ColumnName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }
            base.Add(cdf);
        }

        /// <summary>
        /// Callers must check Contains first, because an absent name gives index -1 and the list
        /// indexer throws on it.
        /// </summary>
        public ConfigDataField GetConfig(string dataPropertyName)
        {
            return this[IndexOf(dataPropertyName)];
        }

        /// <summary>
        /// Returns list of fields in specified order
        /// </summary>
        /// <param name="fieldsOrder"></param>
        /// <returns></returns>
        public List<ConfigDataField> GetOrdered(string fieldsOrder)
        {
            // Example: with order "Price, Name,,Code" and fields Name, Code, Price, Size, the
            // result is Price, Name, Code, then Size. Empty entries are dropped, names are trimmed
            // and unknown names are ignored.
            List<ConfigDataField> res = new List<ConfigDataField>();

            string[] orderedFields = fieldsOrder.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orderedFields.Length; i++)
            {
                var field = GetByName(orderedFields[i].Trim());
                if (field != null) { res.Add(field); }
            }

            for (int i = 0;i<Count; i++)
            {
                if (!(res.Contains(this[i])))
                {
                    // Only add ones which are not in the order string
                    res.Add(this[i]);
                }
            }

            return res;
        }

        /// <summary>
        /// This method should be used to ceate DataTable from Config
        /// </summary>
        /// <param name="table">Table which must be customized</param>
        public void ApplyTo(DataTable table)
        {

            // Settings from earlier applications are stripped from every column first, so columns
            // with no field here end up with none.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                ConfigDataField.RemoveFrom(table.Columns[i]);
            }

            foreach (ConfigDataField dc in this)
            {
                var colIndex = table.Columns.IndexOf(dc.ColumnName);
                // Fields whose column name is not in the table are skipped.
                if (colIndex >= 0)                
                {
                    dc.ApplyTo(table.Columns[colIndex]);
                }
            }
        }

        /// <summary>
        /// Removes only the first field whose column name matches, ignoring case; an unknown name
        /// does nothing.
        /// </summary>
        public void Remove(string dataPropertyName)
        {
            ConfigDataField res = GetByName(dataPropertyName);
            if (res != null)
            {
                base.Remove(res);
            }
        }

    }
}
