/*
 * Attribute that stores one description string, set at construction and returned unchanged by
 * Description.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigDescriptionAttribute: Attribute
    {
        private readonly string _descriptionString;


        public ConfigDescriptionAttribute(string description)
        {
            _descriptionString = description;
        }

        public string Description
        {
            get { return _descriptionString; }
        }
    }
}
