/*
 * Wraps one data row of a ReferenceBookDataList as a reference item, reading its key, display and
 * other values through the book's data fields.
 */
namespace GingerCore
{
    public class ReferenceItemGingerDataObject : IReferenceItem
    {
        ReferenceBookDataList _book;

        IGingerData _item;


        /// <summary>
        /// Looks the key field up by name on every access; null when the book has no such field.
        /// </summary>
        object getKeyValue()
        {
            DataField df = _book.DataFields.Find(_book.KeyMember);
            return df == null ? null :  _item.GetValue(df);
        }

        /// <summary>
        /// Falls back to the key value's string when the display member isn't a field of the book.
        /// </summary>
        string getDisplayValue()
        {
            DataField df = _book.DataFields.Find(_book.DisplayMember);
            return df == null ?
                ValueUtils.ValueToString(getKeyValue()) :
                ValueUtils.ValueToString(_item.GetValue(df));
        }


        public ReferenceItemGingerDataObject(ReferenceBookDataList book, IGingerData item)
        {
            _book = book;
            _item = item;
        }

        public object KeyValue
        {
            get { return getKeyValue(); }
        }

        public string DisplayValue
        {
            get { return getDisplayValue(); }
        }

        public IReferenceBook ReferenceBook
        {
            get { return _book; }
        }

        public string GetKeyPropertyName()
        {
            return _book.KeyMember;
        }

        /// <summary>
        /// Null when the book has no field by that name, so a missing field and a null value look
        /// the same.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            DataField df = _book.DataFields.Find(propertyName);
            return df == null ? null : GetPropertyValue(df);
        }

        public object GetPropertyValue(DataField df)
        {
            return _item.GetValue(df);
        }
    }
}
