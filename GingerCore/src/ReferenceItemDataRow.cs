/*
 * Wraps one DataRow of a reference book controller as a reference item. The key and display text
 * are read from the row each time they are used, so they follow edits to the row. Equality and
 * hash code go by the wrapped row object, while ordering goes by display text.
 */
using System;
using System.Data;

// В каждом справочнике есть отображаемое поле и поле ключа.
// По ключу справочник ищет значение для отображения.

namespace GingerCore
{
    public class ReferenceItemDataRow : IReferenceItem, IComparable<IReferenceItem>
    {
        private IReferenceBookDataTableController _book;
        private DataRow _row;

        private object GetKeyValue()
        {
            return DataUtils.PrimaryKeyValue(_row);
        }

        private  string GetDisplayValue()
        {
            // When the book has no DisplayMember, the key's text is shown instead.
            if (string.IsNullOrEmpty(_book.DisplayMember))
            {
                return GetKeyValue().ToString();
            }
            return _book.GetDisplayValueFromRow(_row);
        }

        public ReferenceItemDataRow(IReferenceBookDataTableController book, DataRow row)
        {
            this._book = book;
            this._row = row;
        }

        public object KeyValue { get { return GetKeyValue(); } }

        public string DisplayValue { get { return GetDisplayValue(); } }

        public DataRow Row { get { return _row; } }

        public IReferenceBook ReferenceBook { get { return _book; } }

        public object GetPropertyValue(string propertyName)
        {
            int col = _row.Table.Columns.IndexOf(propertyName);
            // An unknown column name gives null rather than an exception.
            if (col < 0) return null;
            return _row[col];   
        }

        public object GetPropertyValue(DataField df)
        {
            return df.GetValue(_row);
        }

        public string GetKeyPropertyName()
        {
            // A table without a primary key gives an empty string. With a compound key, only the
            // first column is named.
            if (_row.Table.PrimaryKey.Length == 0) return string.Empty;
            return _row.Table.PrimaryKey[0].ColumnName;
        }

        public override int GetHashCode()
        {
            return _row.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ReferenceItemDataRow other = obj as ReferenceItemDataRow;
            // A wrapper is compared by its row. Any other object is compared directly with the
            // row, so item.Equals(row) is true for the wrapped row itself.
            return _row.Equals(other != null ? other._row : obj);
        }

        public int CompareTo(IReferenceItem other)
        {
            // A null item sorts before any item.
            if (other == null) return 1;
            return DisplayValue.CompareTo(other.DisplayValue);
        }
    }
}
