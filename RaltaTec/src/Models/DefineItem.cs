/*
 * Wraps any IGingerItem so it can carry a DefineInfo while still acting as an item itself. ItemID
 * and ItemName come from the wrapped item, and every other property lookup, by name or by
 * DataField, is forwarded to the wrapped item's own GetValue.
 */
using GingerCore;

namespace RaltaTec.Models
{
    public class DefineItem<T> : IGingerItem where T: IGingerItem
    {
        public IGingerItem Item { get; }

        public DefineItem(T instance)
        {
            Item = instance;
        }

        public long ItemID => Item.ItemID;

        public string ItemName => Item.ItemName;

        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ItemID":
                    return ItemID;
                case "ItemName":
                    return ItemName;
                default:
                    return Item.GetValue(propertyName);
            }

        }

        public object GetValue(DataField df)
        {
            switch (df.FieldName)
            {
                case "ItemID":
                    return ItemID;
                case "ItemName":
                    return ItemName;
                default:
                    return Item.GetValue(df);
            }
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public DefineInfo DefineInfo { get; set; }
    }
}
