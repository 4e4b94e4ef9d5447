/*
 * Keeps the saved settings of one owner's fields (columns), keyed by field name. Add(fieldName)
 * creates a SettingField stamped with the set's OwnerID and stores it under that name.
 */
using System.Collections.Generic;

namespace GingerCore
{
    /// <summary>
    /// Сохраняемые настройки полей (колонок) одного владельца, по имени поля
    /// </summary>
    public class SettingFieldsSet : Dictionary<string, SettingField>
    {
        public SettingFieldsSet(int ownerID)
        {
            OwnerID = ownerID;
        }

        public int OwnerID { get; set; }

        public SettingField Add(string fieldName)
        {
            SettingField sf = new SettingField() { FieldName = fieldName, OwnerID = OwnerID };
            // Dictionary.Add throws ArgumentException if the field name is already present, so
            // each name can be added this way only once per set.
            Add(fieldName, sf);
            return sf;
        }
    }

    public class SettingField
    {
        public string FieldName { get; set; }
        public int OwnerID { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so readers can use Format without a null
        /// check.
        /// </summary>
        public string Format { get; set; } = string.Empty;
        public int Order { get; set; }
        public bool Frozen { get; set; }
    }
}
