/*
 * Filter condition for string and link fields, with equality, containment, prefix and suffix
 * tests. CheckValue ignores case under the current culture, while the filter string uses LIKE
 * patterns for the last four methods. A new token starts as "contains an empty string".
 */
using System;

namespace GingerCore.Data
{
	public class TokenString : TokenBase
	{
		public override bool CheckValue(object checkedValue)
		{
			// If either side is null, the value is rejected under every method.
			if (checkedValue == null)
			{ return false; }
			if (ConditionValue == null)
			{ return false; }
			// Example: a condition of "abc" with contains accepts "xABCy" but rejects "ab c".
			if (SelectedMethod.Type == FilteringMethodType.equal)
			{ return checkedValue.ToString().Equals(ConditionValue.ToString(), StringComparison.CurrentCultureIgnoreCase); }
			else if (SelectedMethod.Type == FilteringMethodType.notEqual)
			{ return !checkedValue.ToString().Equals(ConditionValue.ToString(), StringComparison.CurrentCultureIgnoreCase); }
			else if (SelectedMethod.Type == FilteringMethodType.contains)
			{ return checkedValue.ToString().Contains(ConditionValue.ToString(), StringComparison.CurrentCultureIgnoreCase); }
			else if (SelectedMethod.Type == FilteringMethodType.notContains)
			{ return !checkedValue.ToString().Contains(ConditionValue.ToString(), StringComparison.CurrentCultureIgnoreCase); }
			else if (SelectedMethod.Type == FilteringMethodType.startWith)
			{ return checkedValue.ToString().StartsWith(ConditionValue.ToString(), StringComparison.CurrentCultureIgnoreCase); }
			else if (SelectedMethod.Type == FilteringMethodType.endsWith)
			{ return checkedValue.ToString().EndsWith(ConditionValue.ToString(), StringComparison.CurrentCultureIgnoreCase); }
			return false;
		}

		internal override void FillAvailableMethods()
		{
			_availableMethods = new FilteringMethod[6];
			_availableMethods[0] = new FilteringMethod(FilteringMethodType.equal, " = '{0}'", "равно", "=", true);
			_availableMethods[1] = new FilteringMethod(FilteringMethodType.notEqual, " <> '{0}'", "не равно", "<>", true);
			// GetFilterString doubles single quotes in the value, so O'Neil under contains yields
			// " LIKE '%O''Neil%'" after the field name.
			_availableMethods[2] = new FilteringMethod(FilteringMethodType.contains, " LIKE '%{0}%'", "содержит", "Сод.", true);
			_availableMethods[3] = new FilteringMethod(FilteringMethodType.notContains, " NOT LIKE '%{0}%'", "не содержит", "Не сод.", true);
			_availableMethods[4] = new FilteringMethod(FilteringMethodType.startWith, " LIKE '{0}%'", "начинается с", "Нач.", true);
			_availableMethods[5] = new FilteringMethod(FilteringMethodType.endsWith, " LIKE '%{0}'", "оканчивается на", "Оканч.", true);
		}

		public TokenString(DataField df) : base(df)
		{
			base.SetConditionValue(String.Empty);
			// The base constructor has already selected index 0 (equal), so this line replaces
			// that choice.
			SelectedMethod = _availableMethods[2]; // default is Contains
		}

		public override bool Parse(string stringValue)
		{
			SetConditionValue(stringValue);
			return true;
		}

		public void SetConditionValue(string valueString)
		{
			// A null input is turned into an empty string, so the condition never becomes null
			// through this method.
			if (valueString == null)
			{
				base.SetConditionValue(String.Empty);
				return;
			}
			base.SetConditionValue(valueString);
		}

		public override bool CanParseString()
		{ return true; }

		public override bool TryToSetConditionValue(object value)
		{
			// Always reports success and stores the value without notifying the builder.
			_checkValue = ValueUtils.ValueToString(value);
			return true;
		}

	}
}
