/*
 * Describes one table by name, schema, catalog and type. The display value is the bare table name,
 * while FullName adds the schema as a prefix.
 */
namespace GingerCore.Config
{
    public class NativeInfoTable: NativeInfo
    {
        /// <summary>
        /// Example: schema "sales" and table "Orders" give "sales.Orders"; an empty schema gives
        /// just "Orders".
        /// </summary>
        private string GetFullName()
        {
            if (string.IsNullOrEmpty(SchemaName)) return TableName;
            return SchemaName + "." + TableName;
        }

        internal override string GetItemDisplayValue()
        {
            return TableName;
        }

        public NativeInfoTable()
        {
        }

        /// <summary>
        /// Sets the other text properties to empty strings, so FullName returns the bare table
        /// name.
        /// </summary>
        public NativeInfoTable(string tableName)
        {
            TableName = tableName;
            SchemaName = string.Empty;
            TableType = string.Empty;
            Catalog = string.Empty;
        }


        public string TableName { get; set; }

        public string SchemaName { get; set; }

        /// <summary>
        /// INSERT, DELETE, SELECT, UPDATE
        /// </summary>
        public string TableType { get; set; }


        public string Catalog { get; set; }

        public string FullName
        {
            get { return GetFullName(); }
        }
    }
}
