/*
 * Exposes one DataRow as a read-only values context keyed by column name. A null row makes the
 * context empty: it has no keys, Contains is false and every lookup returns null. A value is read
 * through the column's mapped DataField when DataUtils finds one, otherwise straight from the row.
 */
using System.Data;
namespace GingerCore.Data
{
    public class GingerDataRowContext : IGingerValuesContext
    {
        private bool _isEmpty;

        private string[] GetKeys()
        {
            if (_isEmpty)
                return new string[0];
            // Keys are the column names in table order.
            string[] res = new string[Row.Table.Columns.Count];
            for (int i = 0; i < Row.Table.Columns.Count; i++)
                res[i] = Row.Table.Columns[i].ColumnName;
            return res;
        }

        private object GetValue(string key)
        {
            if (!Contains(key))
                return null;
            DataColumn col = Row.Table.Columns[key];
            DataField field = DataUtils.GetMappedDataField(col);
            if (field == null)
                return Row[col];
            return field.GetValue(Row);
        }

        public GingerDataRowContext(DataRow row)
        {
            Row = row;
            if (Row == null)
                _isEmpty = true;
        }

        public DataRow Row { get; }

        public bool IsEmpty { get { return _isEmpty; } }

        public string[] Keys { get { return GetKeys(); } }

        public object this[string key]
        {
            get { return GetValue(key); }
        }

        public bool Contains(string dataPropertyName)
        {
            if (IsEmpty)
                return false;
            return Row.Table.Columns.IndexOf(dataPropertyName) >= 0;
        }
    }
}
