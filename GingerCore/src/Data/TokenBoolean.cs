/*
 * Filter condition for boolean fields that offers only equal and not-equal, starts as equal to
 * false, and tests values by comparing boxed objects.
 */
using System;

namespace GingerCore.Data
{
	public class TokenBoolean : TokenBase
	{
		internal override void FillAvailableMethods()
		{
			_availableMethods = new FilteringMethod[2];
			_availableMethods[0] = new FilteringMethod(FilteringMethodType.equal, " = {0}", "=", "=", true);
			_availableMethods[1] = new FilteringMethod(FilteringMethodType.notEqual, " <> {0}", "<>", "<>", true);
		}

		public override bool CheckValue(object checkedValue)
		{
			if (ValueUtils.IsNullOrDBNull(checkedValue))
			{ return false; }
			// A value matches under equal only when it is a boxed bool with the same value, so a
			// string such as "true" never equals the condition and passes notEqual instead.
			if (SelectedMethod.Type == FilteringMethodType.equal)
			{ return ConditionValue.Equals(checkedValue); }
			else
			{ return !ConditionValue.Equals(checkedValue); }
		}

		public TokenBoolean(DataField df) : base(df)
		{
			SetConditionValue(false);
		}

		public override bool Parse(string stringValue)
		{
			bool b;
			if (Boolean.TryParse(stringValue, out b))
			{
				SetConditionValue(b);
				return true;
			}
			return false;
		}

		public void SetConditionValue(bool value)
		{ SetConditionValue((object)value); }

		public override bool CanParseString()
		{ return false; }

		/// <summary>
		/// Unlike Parse, this writes the field directly, so the builder gets no filter-changed
		/// notice. Values that are not bool are parsed from their ToString text.
		/// </summary>
		public override bool TryToSetConditionValue(object value)
		{
			if (ValueUtils.IsNullOrDBNull(value))
			{ return false; }
			if (value.GetType().Equals(typeof(bool)))
			{
				_checkValue = value;
			}
			else
			{
				bool b;
				if (Boolean.TryParse(value.ToString(), out b))
				{ _checkValue = b; }
				else
				{ return false; }
			}
			return true;
		}

	}
}
