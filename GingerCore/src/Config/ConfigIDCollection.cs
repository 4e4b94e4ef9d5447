/*
 * Keeps an ordered list of IDs of config items of one exact type, as referenced by a property of
 * an owner item, and converts that list to and from a comma-separated string. Add takes whole
 * items but stores only their IDs, rejecting other types and IDs already present, and the Move
 * methods reorder the list by swapping neighbours. Items and display names are looked up by ID
 * through a ConfigurationManager, either the one passed in or the owner's. The static helpers
 * produce and read the same string format for plain int arrays.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace GingerCore.Config
{
    public class ConfigIDCollection : IConfigCollection
    {
        private readonly Type _configType;

        private static readonly char  DELIMETER = ',';

        readonly List<int> _lst = new List<int>();

        public ConfigIDCollection(Type configType, string property, ConfigItem ownerItem)
        {
            _configType = configType;
            PropertyName = property;
            Owner = ownerItem;
        }

        public bool Add(ConfigItem item)
        {
            // The type must match exactly, so an item of a derived type is rejected as well.
            if (item.GetType().Equals(_configType))
            {
                if (!_lst.Contains(item.ID))
                {
                    _lst.Add(item.ID);
                    return true;
                }
            }

            return false;
        }

        public void Delete(int id)
        {
            if (_lst.Contains(id))
            {
                _lst.Remove(id);
            }
        }

        /// <summary>
        /// Swaps the entry with its predecessor; index 0 is already first and is left alone. For
        /// example, moving index 2 in [4,8,9] gives [4,9,8].
        /// </summary>
        public void MoveUp(int index)
        {
            if(index <= 0)
            {
                return;
            }

            int temp = _lst[index - 1];
            _lst[index - 1] = _lst[index];
            _lst[index] = temp;
        }

        /// <summary>
        /// Swaps the entry with the following one; the last index, and any index on an empty list,
        /// return without change.
        /// </summary>
        public void MoveDown(int index)
        {
            if (index >= _lst.Count - 1)
            {
                return;
            }

            int temp = _lst[index + 1];
            _lst[index + 1] = _lst[index];
            _lst[index] = temp;
        }

        public void Remove(int id)
        {
            _lst.Remove(id);
        }

        public void RemoveAt(int index)
        {
            _lst.RemoveAt(index);
        }

        public Type ConfigType
        {
            get {return _configType;}
        }

        public int Count
        {
            get {return _lst.Count;}
        }

        public string PropertyName { get; }

        public ConfigItem Owner { get; }

        public bool Contains(int id)
        {
            return _lst.Contains(id);
        }

        public int this[int index]
        {
            get { return _lst[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _lst.GetEnumerator();
        }

        string _displayName;

        public void SetDisplayName(string value)
        {
            _displayName = value;
        }

        /// <summary>
        /// Falls back to the stored type's name when no display name has been set, or when it was
        /// set to an empty string.
        /// </summary>
        private string GetDisplayName()
        {
            if (string.IsNullOrEmpty(_displayName))
            {
                return _configType.Name;
            }
            else
            {
                return _displayName;
            }
        }

        public string DisplayName
        {
            get
            {
                return GetDisplayName();
            }
        }

        /// <summary>
        /// An out-of-range index yields null instead of throwing; a valid index is resolved through
        /// the manager that is passed in.
        /// </summary>
        public ConfigItem GetConfigItem(int index, ConfigurationManager cm)
        {
            if (index < 0 || index >= _lst.Count)
            {
                return null;
            }
            else
            {
                return cm.Find(ConfigType, _lst[index]);
            }
        }

        /// <summary>
        /// Joins the IDs with commas and no spaces: [3,7,12] becomes "3,7,12", and an empty list
        /// becomes an empty string.
        /// </summary>
        private string GetString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < _lst.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(DELIMETER);
                }

                sb.Append(_lst[i].ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces the whole list. Empty entries and entries that are not integers are skipped, so
        /// "3,,x,7" yields [3,7]; duplicates in the string are not filtered out.
        /// </summary>
        private void SetString(string value)
        {
            _lst.Clear();

            if(string.IsNullOrEmpty(value))
            {
                return;
            }

            string[] s = value.Split(new char[] { DELIMETER} , StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in s)
            {
                int id;
                if (int.TryParse(item, out id))
                {
                    _lst.Add(id);
                }
            }
        }

        public string SerializeString
        {
            get
            {
                return GetString();
            }
            set
            {
                SetString(value);
            }
        }

        /// <summary>
        /// Builds display text for the user: each ID is turned into its item's display name through
        /// the owner's ConfigManager, and the names are joined with a comma and a space.
        /// </summary>
        public string GetFormattedString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < _lst.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(Owner.ConfigManager.GetItemDisplayName(_configType, _lst[i]));
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Produces the same format as SerializeString for IDs that are held outside a collection.
        /// </summary>
        public static string GetSerializeString(int[] idArray)
        {
            StringBuilder sb = new StringBuilder();

            var n = idArray.Length;
            for (int i = 0; i < n; i++)
            {
                if (i > 0)
                {
                    sb.Append(DELIMETER);
                }

                sb.Append(idArray[i].ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Mirrors SetString: null or empty input gives an empty array, and unparsable entries are
        /// dropped.
        /// </summary>
        public static int[] ParseSerializeString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new int[0];
            }

            string[] s = value.Split(new char[] { DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
            List<int> lst = new List<int>();

            foreach (string item in s)
            {
                int id;
                if (int.TryParse(item, out id))
                {
                    lst.Add(id);
                }
            }

            return lst.ToArray();
        }
    }
}
