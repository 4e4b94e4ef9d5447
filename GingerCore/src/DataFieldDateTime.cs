/*
 * Describes a date/time field whose display format comes from a DateTimeFormatter owned by each
 * instance. The OnlyDate property keeps that formatter in step. Default values are parsed from the
 * field or parameter configuration, or taken from the current time, and are cut to midnight when
 * only the date is kept. Sorting compares values as DateTime, with DateTime.MinValue passed as the
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Поле данных содержащее значение дата/время
    /// </summary>
    [ConfigDisplayName("Дата / время")]
    [ConfigGetIgnoreConfigMethod("GetIgnoreConfigProperties")]
    public class DataFieldDateTime : DataField
    {
        /// <summary>
        /// GetFormat and GetFormatter both read this same instance, so its OnlyDate setting drives
        /// both.
        /// </summary>
        private DateTimeFormatter _formatter = new DateTimeFormatter();

        protected override string GetFormat()
        {
            return _formatter.FormatString;
        }

        private bool _onlyDate;

        /// <summary>
        /// Поле содержит только дату без времени
        /// </summary>
        [Configurable]
        public bool OnlyDate
        {
            get { return _onlyDate; }
            // The setter also updates the formatter. Writing _onlyDate alone would leave the
            // format out of step with the property.
            set { _onlyDate = value; _formatter.OnlyDate = value; }
        }
        /// <summary>
        /// Формат для использования в фильтрации данных
        /// </summary>
        [Configurable]
        public string FilterFormat { get; set; }

        protected override DataField GetClone()
        {
            DataFieldDateTime r = MemberwiseClone() as DataFieldDateTime;
            // MemberwiseClone would share one formatter between original and copy, so the copy
            // gets its own formatter, set to the same OnlyDate.
            r._formatter = new DateTimeFormatter();
            r._formatter.OnlyDate = _onlyDate;
            r.FieldSet = null;
            return r;
        }

        protected override Type GetDataType()
        {
            return typeof(DateTime);
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gDateTime;
        }

        protected override DataFieldEditRule GetEditRule()
        {
            if (OnlyDate)
                return DataFieldEditRule.date;
            return DataFieldEditRule.datetime;
        }

        protected override bool GetIsFormatable()
        {
            return true;
        }

        protected override IGingerFormatter GetFormatter()
        {
            return _formatter;
        }

        public override object GetDefaultValue(GingerAppManager appManager)
        {
            DateTime val;
            // The configuration source is chosen by DefinitionType. Missing or unparseable text
            // falls through to the current time. With OnlyDate set, a parsed value of 14:30
            // becomes midnight of the same day.
            if (DefinitionType == DataFieldDefineType.byConfigDataField && this.Config != null && !String.IsNullOrEmpty(this.Config.DefaultValue))
            {
                if (DateTime.TryParse(this.Config.DefaultValue, out val))
                    return OnlyDate ? val.Date : val;
            }
            if (DefinitionType == DataFieldDefineType.byConfigParameter && this.ParameterConfig != null && !String.IsNullOrEmpty(this.ParameterConfig.DefaultValue))
            {
                if (DateTime.TryParse(this.ParameterConfig.DefaultValue, out val))
                    return OnlyDate ? val.Date : val;
            }
            return OnlyDate ? DateTime.Now.Date : DateTime.Now;
        }

        public override int Compare(IGingerData x, IGingerData y)
        {
            return ValueUtils.ValueAsDateTime(x.GetValue(this), DateTime.MinValue).CompareTo(ValueUtils.ValueAsDateTime(y.GetValue(this), DateTime.MinValue));
        }

        public override int Compare(DataRow x, DataRow y)
        {
            return ValueUtils.ValueAsDateTime(x[this.FieldName], DateTime.MinValue).CompareTo(ValueUtils.ValueAsDateTime(y[this.FieldName], DateTime.MinValue));
        }

        public static string[] GetIgnoreConfigProperties()
        {
            // The class attribute names this method as a string, so renaming it breaks that link.
            // The listed properties are the ones excluded from configuration for this field type.
            List<string> props = new List<string>(new string[]{"AllowDismiss", "ConfigEntityID", "ConfigReferenceID", "IdentType", "Calculated", "AutoIncreament",
            "ValueCalculatorClassName", "ValueExpression"});
            return props.ToArray();
        }
    }
}
