/*
 * Describes one table column, built from a DataColumn, from a name alone, or from a property's
 * PropertyInfo. Type information comes from the stored .NET type in the PropertyInfo case and from
 * the DataType text otherwise. The derived properties turn that into a Ginger value type, a .NET
 * type name and a nullability flag, and ToDataField combines them into a DataField.
 */
using System;
using System.Data;
using System.Reflection;

namespace GingerCore.Config
{
    public class NativeInfoColumn : NativeInfo
    {
        /// <summary>
        /// Set only by the PropertyInfo constructor; when present it takes precedence over DataType
        /// in both type lookups.
        /// </summary>
        Type _nativeType;

        /// <summary>
        /// Метод конвертации типа 
        /// </summary>
        /// <returns></returns>
        private GingerValueType GetGingerDataType()
        {
            if (_nativeType != null) return ConfigurationManager.GetGingerTypeOfType(_nativeType);
            if (string.IsNullOrEmpty(DataType)) return GingerValueType.gString;
            // Example: DataType "System.Int32" passes through GetDataTypeName unchanged and
            // resolves here. If the name cannot be resolved, the literal SQL names int, DateTime,
            // bit and money are tried in turn, and anything else becomes gString.
            Type t = Type.GetType(GetDataTypeName());
            if (t != null) return ConfigurationManager.GetGingerTypeOfType(t);
            if (DataType.Equals("int", StringComparison.OrdinalIgnoreCase)) return GingerValueType.gInt;
            if (DataType.Equals("DateTime", StringComparison.CurrentCultureIgnoreCase)) return GingerValueType.gDateTime;
            if (DataType.Equals("bit", StringComparison.InvariantCultureIgnoreCase)) return GingerValueType.gBool;
            if (DataType.Equals("money", StringComparison.OrdinalIgnoreCase)) return GingerValueType.gDecimal;
            return GingerValueType.gString;
        }

        /// <summary>
        /// Accepts "YES" or "TRUE" in any case, which covers the "True" written by the DataColumn
        /// constructor; null, empty or any other text means not nullable.
        /// </summary>
        private bool GetAllowDbNull()
        {
            if (string.IsNullOrEmpty(IsNullable)) return false;
            if (IsNullable.Equals("YES", StringComparison.CurrentCultureIgnoreCase)) return true;
            if (IsNullable.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase)) return true;

            return false;
        }

        internal override string GetItemDisplayValue()
        {
            return ColumnName;
        }

        /// <summary>
        /// Names starting with "System" are taken as .NET type names already. Others go through the
        /// SQL type conversion, and an unknown SQL name gives an empty string.
        /// </summary>
        private string GetDataTypeName()
        {
            if(_nativeType != null) return _nativeType.FullName;
            if (string.IsNullOrEmpty(DataType)) return string.Empty;
            if (DataType.StartsWith("System")) return DataType;
            Type t = DataUtils.ConvertSQLTypeNameInSystemType(DataType);
            if (t == null) return string.Empty;

            return t.FullName;
        }

        public NativeInfoColumn()
        {
        }

        public NativeInfoColumn(DataColumn col)
        {
            ColumnName = col.ColumnName;
            OrdinalPosition = col.Ordinal;
            // DataColumn.DefaultValue is DBNull.Value when unset, and that is not null, so
            // ColumnDefault then holds DBNull's empty text.
            if (col.DefaultValue != null) ColumnDefault = col.DefaultValue.ToString();
            IsNullable = col.AllowDBNull.ToString();
            DataType = col.DataType.FullName;
        }

        public NativeInfoColumn(string columnName)
        {
            ColumnName = columnName;
            DataType = typeof (string).FullName;
        }


        /// <summary>
        /// Leaves IsNullable unset, so AllowDBNull is false and the resulting DataField is marked
        /// required.
        /// </summary>
        public NativeInfoColumn(PropertyInfo info)
        {
            ColumnName = info.Name;
            _nativeType = info.PropertyType;
        }

        public NativeInfoTable TableInfo { get; set; }

        [ConfigPropertyName("ColumnName")]
        public string ColumnName { get; set; }

        public int OrdinalPosition { get; set; }

        public string ColumnDefault { get; set; }

        public string IsNullable { get; set; }

        public string DataType { get; set; }

        public int CharacterMaximimLength { get; set; }


        public bool IsPrimaryKey { get; set; }

        public override Type GetConfiguratedType()
        {
            return typeof (ConfigDataField);
        }


        /// <summary>
        /// ConfigPropertyName sets the key GetPropertiesForConfig uses for each derived value; for
        /// example, GingerDataType goes in as ValueType.
        /// </summary>
        [ConfigPropertyName("ValueType")]
        public GingerValueType GingerDataType
        {
            get { return GetGingerDataType(); }
        }

        [ConfigPropertyName("AllowDBNull")]
        public bool AllowDBNull
        {
            get { return GetAllowDbNull(); }
        }

        [ConfigPropertyName("DataTypeName")]
        public string DataTypeName
        {
            get { return GetDataTypeName(); }
        }

        [ConfigPropertyName("DisplayName")]
        public string DisplayName
        {
            get { return ColumnName; }
        }

        [ConfigPropertyName("Caption")]
        public string Caption
        {
            get { return ColumnName; }
        }


        /// <summary>
        /// Requied is the inverse of AllowDBNull. DataType falls back to object when DataTypeName
        /// is empty or Type.GetType cannot resolve it.
        /// </summary>
        public DataField ToDataField()
        {
            DataField df = GingerAppManager.CreateDataField(GingerDataType);
            df.FieldName = ColumnName;
            df.Caption = Caption;
            df.Requied = !AllowDBNull;
            if (!string.IsNullOrEmpty(DataTypeName)) df.DataType = Type.GetType(DataTypeName);

            if (df.DataType == null) df.DataType = typeof (object);

            return df;
        }


    }
}
