/*
 * Defines a fixed-precision decimal field that checks sign and zero, parses input text, and
 * formats display through a DecimalFormatter whose format string is the configurable Format
 * property. Defaults, runtime defaults and values read from rows are all coerced to decimal with 0
 * as the fallback. As a result, null or unparsable data reads and sorts as zero. TotalSum switches
 * on summed totals.
 */
using System;
using System.Collections.Generic;
using System.Data;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле для чисел с дробной часть фиксированной точности. 
	/// </para>
	/// </summary>
	[ConfigDisplayName("Число дробное")]
	[ConfigDescription("Для числовых значений с дробной частью фиксированной точности. Например деньги")]
	[ConfigGetIgnoreConfigMethod("GetIgnoreConfigProperties")]
    public class DataFieldDecimal : DataField
    {
		private DecimalFormatter _formatter = new DecimalFormatter();

		protected override string GetFormat()
		{
			return _formatter.FormatString;
		}

		protected override bool GetIsNumeric() { return true; }

		protected override bool GetIsTotal() { return TotalSum; }


		/// <summary>
		/// Returns false with a message when NotZero rejects 0, or when AllowNegative is off and
		/// the value is below zero. For example, -1.50 with AllowNegative false fails with the
		/// negative message. Otherwise the message is cleared and the method returns true.
		/// </summary>
		private bool ValidateDecimalValue(decimal checkValue, out string errorMessage)
		{
			errorMessage = string.Empty;

			if (NotZero && checkValue == decimal.Zero)
			{
				errorMessage = "Zero values not allowed";
				return false;
			}

			if (!AllowNegative && (checkValue < decimal.Zero))
			{
				errorMessage = "Negative values not allowed";
				return false;
			}

			return true;
		}

		[Configurable]
		public bool AllowNegative
		{ get; set; }

		[Configurable]
		public bool NotZero
		{ get; set; }

		/// <summary>
		/// The getter reads back from the formatter, so it reflects the last string stored there.
		/// </summary>
		[Configurable]
		public string Format
		{
			get { return GetFormat(); }
			set { _formatter.FormatString = value; }
		}

		[Configurable]
		public bool TotalSum
		{
			get;
			set;
		}

		protected override Type GetDataType() { return typeof(decimal); }

		protected override TotalType GetTotal()
		{
			if (TotalSum)
				return TotalType.sum;
			return base.GetTotal();
		}

        
		protected override GingerValueType GetValueType() { return GingerValueType.gDecimal; }

		protected override bool GetIsConditionField() { return true; }

		public override object GetDefaultValue(GingerAppManager appManager)
		{
			// Calls the parameterless base overload and coerces its result, so a missing or
			// non-numeric default becomes 0.
			return ValueUtils.ValueAsDecimal(base.GetDefaultValue(), 0);
		}

		public override string GetDisplayValue(object val)
		{
			// Only null short-circuits here; DBNull and every other value go to the formatter.
			if (val == null)
				return string.Empty;
			return _formatter.GetDisplayValue(val);
		}

		public static string[] GetIgnoreConfigProperties()
		{
			return new List<string>() { "AllowDismiss", "ConfigEntityID", "ConfigReferenceID", "AutoIncreament" }.ToArray();
		}

		public override bool ValidateValue(object val, out string errorMessage)
		{
			// A boxed decimal is checked directly. Any other value is parsed from its ToString
			// text, so both the int -3 and the string "-3" reach the sign check. Text that does
			// not parse goes to the base validation.
			if (val.GetType().Equals(typeof(decimal)))
				return ValidateDecimalValue((decimal)val, out errorMessage);

			decimal checkValue;
			if (decimal.TryParse(val.ToString(), out checkValue))
				return ValidateDecimalValue(checkValue, out errorMessage);

			return base.ValidateValue(val, out errorMessage);
		}

		/// <summary>
		/// On failure parsedValue is still set to decimal zero, so callers get a typed value even
		/// when false is returned.
		/// </summary>
		public override bool ParseStringValue(string inputValue, out object parsedValue)
		{
			decimal val;
			if(ValueUtils.ParseDecimal(inputValue, out val))
			{
				parsedValue = val;
				return true;
			}
			else
			{
				parsedValue = 0M;
				return false;
			}
		}

        protected override bool GetIsFormatable()
        {
            return true;
        }

        protected override IGingerFormatter GetFormatter()
        {
            return _formatter;
        }

		public override void SetDefaultValueRuntime(object value)
		{
			base.SetDefaultValueRuntime(ValueUtils.ValueAsDecimal(value, 0));
		}

		public override int Compare(DataRow x, DataRow y)
		{
			// Reads the column by FieldName directly instead of through GetValue; anything not
			// convertible counts as 0.
			decimal xval = ValueUtils.ValueAsDecimal(x[FieldName], 0);
			decimal yval = ValueUtils.ValueAsDecimal(y[FieldName], 0);
			return xval.CompareTo(yval);
		}

		public override int Compare(IGingerData x, IGingerData y)
		{
			decimal xval = ValueUtils.ValueAsDecimal(x.GetValue(this), 0);
			decimal yval = ValueUtils.ValueAsDecimal(y.GetValue(this), 0);
			return xval.CompareTo(yval);
		}

		public override object GetValue(DataRow row) 
		{ 
			// Coerces whatever the base returns, so callers get a decimal, with 0 when the stored
			// value is not convertible.
			return ValueUtils.ValueAsDecimal(base.GetValue(row), 0); 
		}

		protected override object GetDismissValue() { return 0M; }


    }
}
