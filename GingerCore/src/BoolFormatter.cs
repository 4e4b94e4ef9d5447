/*
 * Turns a value into one of three configurable labels. Null or DBNull gives the not-set label. Any
 * other value gives the true or false text, chosen by ValueUtils.ValueAsBool.
 */
#region using

using System.Xml.Serialization;

#endregion
namespace GingerCore
{
    public class BoolFormatter : BaseFormatter
    {
        public string StringTrue { get; set; }

        public string StringFalse { get; set; }

        public string StringNotSet { get; set; }

        /// <summary> Получает текстовое значение</summary>
        /// <param name="value">Исходное значение</param>
        /// <returns>Строка с значением</returns>
        public override string GetDisplayValue(object value)
        {
            // Null and DBNull return StringNotSet as it is, and StringNotSet may itself be null.
            if (ValueUtils.IsNullOrDBNull(value))
                return StringNotSet; 

            // A value that ValueAsBool cannot read falls to its false default, so it shows the
            // false text. An unset or empty label falls back to True or False.
            if (ValueUtils.ValueAsBool(value, false))
            {
                if (string.IsNullOrEmpty(StringTrue))
                    return "True";
                return StringTrue;
            }
            else
            {
                if (string.IsNullOrEmpty(StringFalse))
                    return "False";
                return StringFalse;
            }

        }
    }
}
