/*
 * Describes one stored procedure parameter and converts it into ConfigParameter settings and into
 * a DataField. Type information comes from ColumnDataType when it is set and from the DataType
 * text otherwise. Mode decides the direction, and a leading '@' in ParameterName is stripped for
 * field names but kept as the parameter name.
 */
using System;

namespace GingerCore.Config
{
    public class NativeInfoParameter: NativeInfo
    {
        /// <summary>
        /// Only "INOUT" (in any case) maps to output; any other mode, empty included, maps to
        /// input.
        /// </summary>
        private ParameterDirectionConfig GetParameterDirection()
        {
            if (string.IsNullOrEmpty(Mode)) return ParameterDirectionConfig.input;
            if (Mode.Equals("INOUT", StringComparison.OrdinalIgnoreCase)) return ParameterDirectionConfig.output;
            return ParameterDirectionConfig.input;

        }


        /// <summary>
        /// Unlike the column version there is no Type.GetType step. Apart from ColumnDataType, only
        /// the literal names int, DateTime, bit, money and decimal are recognized, and everything
        /// else becomes gString.
        /// </summary>
        private GingerValueType GetGingerDataType()
        {
            if (ColumnDataType != null)
                return ConfigurationManager.GetGingerTypeOfType(ColumnDataType);

            if (string.IsNullOrEmpty(DataType)) return GingerValueType.gString;
            if (DataType.Equals("int", StringComparison.OrdinalIgnoreCase)) return GingerValueType.gInt;
            if (DataType.Equals("DateTime", StringComparison.CurrentCultureIgnoreCase)) return GingerValueType.gDateTime;
            if (DataType.Equals("bit", StringComparison.InvariantCultureIgnoreCase)) return GingerValueType.gBool;
            if (DataType.Equals("money", StringComparison.OrdinalIgnoreCase)) return GingerValueType.gDecimal;
            if (DataType.Equals("decimal", StringComparison.OrdinalIgnoreCase)) return GingerValueType.gDecimal;
            return GingerValueType.gString;
        }

        /// <summary>
        /// Unlike the column version, names starting with "System" are not passed through: every
        /// DataType goes through the SQL type conversion, and unknown names give an empty string.
        /// </summary>
        private string GetDataType()
        {
            if (ColumnDataType != null) return ColumnDataType.FullName;
            if (string.IsNullOrEmpty(DataType)) return string.Empty;
            Type t = DataUtils.ConvertSQLTypeNameInSystemType(DataType);
            if (t == null) return string.Empty;
            return t.FullName;
        }

        internal override string GetItemDisplayValue()
        {
            return ParameterName;
        }

        public NativeInfoProcedure ProcedureInfo { get; set; }


        /// <summary>
        /// When set, it overrides DataType in both ValueType and ParameterDataTypeName.
        /// </summary>
        public Type ColumnDataType { get; set; }

        [ConfigPropertyName("ParameterName")]
        public string ParameterName { get; set; }

        public int OrdinalPosition { get; set; }

        public string Mode { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// Exported under the name MaximumLength, matching the ConfigParameter property.
        /// </summary>
        [ConfigPropertyName("MaximumLength")]
        public int CharacterMaximumLength { get; set; }


        public override Type GetConfiguratedType()
        {
            return typeof (ConfigParameter);
        }

        [ConfigPropertyName("Direction")]
        public ParameterDirectionConfig ParameterDirection
        {
            get { return GetParameterDirection(); }
        }


        [ConfigPropertyName("ValueType")]
        public GingerValueType ValueType
        {
            get { return GetGingerDataType(); }
        }

        [ConfigPropertyName("ParameterDataTypeName")]
        public string ParameterDataTypeName
        {
            get { return GetDataType(); }
        }

        [ConfigPropertyName("DisplayName")]
        public string DisplayName
        {
            get { return ParameterName; }
        }


        public DataField ToDataField()
        {
            DataField df = GingerAppManager.CreateDataField(ValueType);
            String name = ParameterName;
            if (ParameterName.StartsWith("@")) name = ParameterName.Substring(1);
            df.FieldName = name;
            df.Caption = name;
            df.ParameterName = ParameterName;
            df.ValueType = GetGingerDataType();

            if (string.IsNullOrEmpty(ParameterDataTypeName)) df.DataType = DataUtils.ConvertGingerTypeInSystemType(ValueType);
            else
                df.DataType = Type.GetType(ParameterDataTypeName);
            return df;
        }

    }
}
