/*
 * Attribute that stores one display name string, set at construction and returned unchanged by
 * DisplayName.
 */
using System;


namespace GingerCore.Config
{
    public class ConfigDisplayNameAttribute : Attribute
    {
        private readonly string _displayName;


        public ConfigDisplayNameAttribute(string displayName)
        {
            _displayName = displayName;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }
    }
}
