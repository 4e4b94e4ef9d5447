/*
 * An integer data field for auto-increment identifier columns. Its overrides report int storage,
 * the gInt value type, the isIdent edit rule, the internalAutoincreament identifier type, the
 * increment flag, no editing in forms or lists, no formatting and a default value of 0. The
 * configuration attribute names GetIgnoreConfigProperties, which lists the setting names to leave
 * out for this field. Compare orders rows by the integer value in the field's column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore
{
    [GingerCore.Config.ConfigDisplayName("Счетчик")]
    [GingerCore.Config.ConfigDescription("Специальное поле для автоинкрементного столбца в DataTable")]
    [GingerCore.Config.ConfigGetIgnoreConfigMethod("GetIgnoreConfigProperties")]
    public class DataFieldAutoincreamentIdent : DataFieldInteger
    {
        protected override Type GetDataType()
        {
            return typeof(int);
        }
        
        protected override bool GetEditable()
        {
            return false;
        }

        protected override bool GetEditableInList()
        {
            return false;
        }

        protected override bool GetIsFormatable()
        {
            return false;
        }

        protected override DataFieldEditRule GetEditRule()
        {
            return DataFieldEditRule.isIdent;
        }
        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gInt;
        }
        public override object GetDefaultValue(GingerAppManager appManager)
        {
            return 0;
        }
        protected override IdentificatorType GetIdentType()
        {
            return IdentificatorType.internalAutoincreament;
        }
        protected override bool GetIsIncreament()
        {
            return true;
        }
        
        /// <summary>
        /// The method name must match the string given to ConfigGetIgnoreConfigMethod, and the
        /// method must stay public and static so it can be found by that name.
        /// </summary>
        public static string[] GetIgnoreConfigProperties()
        {
            return new List<string>()
            {
                "AllowDismiss",
                "ConfigEntityID",
                "ConfigReferenceID",
                "IdentType",
                
                "Calculated",
                "AutoIncreament",
                "ValueCalculatorClassName",
                "ValueExpression",
                
                "AllowDBNull",
                "AllowDismiss",
                "DataTypeName",
                "DefaultValue",
                "IdentType",
                "ValueType"
                
            }.ToArray();
        }
        
        /// <summary>
        /// Returns the sign of the difference between the two values, so 3 against 7 gives a
        /// negative result. Field&lt;int&gt; throws InvalidCastException when a row holds DBNull in
        /// this column.
        /// </summary>
        public override int Compare(DataRow x, DataRow y)
        {
            return x.Field<int>(FieldName).CompareTo(y.Field<int>(FieldName));
        }
    }
}
