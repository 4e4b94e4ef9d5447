/*
 * Filter condition for entity and compound fields that offers only equal and not-equal. Values are
 * compared by their string forms, so an int key and its text match, and the filter string puts the
 * value in single quotes.
 */
using System;

namespace GingerCore.Data
{
    public class TokenEntity : TokenBase
    {
        public TokenEntity(DataField df) : base(df)
        {
            // Create builds this token only for gEntity and gCompaund fields, so this branch runs
            // only when the token is constructed directly for a gInt field.
            if (df.ValueType == GingerValueType.gInt)
            {
                SetConditionValue(0);
            }
            else
            {
                SetConditionValue(String.Empty);
            }
        }

        public override bool CheckValue(object checkedValue)
        {
            // Only null is rejected here. DBNull.Value turns into an empty string, so it equals an
            // empty condition.
            if (checkedValue == null)
            {
                return false;
            }

            if (SelectedMethod.Type == FilteringMethodType.equal)
            {
                return checkedValue.ToString().Equals(ConditionValue.ToString());
            }
            else if (SelectedMethod.Type == FilteringMethodType.notEqual)
            {
                return !(checkedValue.ToString().Equals(ConditionValue.ToString()));
            }
            return false;
        }

        internal override void FillAvailableMethods()
        {
            _availableMethods = new FilteringMethod[2];
            _availableMethods[0] = new FilteringMethod(FilteringMethodType.equal, " = '{0}'", "равно", "=", true);
            _availableMethods[1] = new FilteringMethod(FilteringMethodType.notEqual, " <> '{0}'", "не равно", "<>", true);
        }

        public override bool Parse(string stringValue)
        {
            // The check uses DataType rather than ValueType. For any non-int type, every text is
            // accepted as-is, including an empty one.
            if (Field.DataType.Equals(typeof(int)))
            {
                var iVal = 0;
                if (int.TryParse(stringValue, out iVal))
                {
                    SetConditionValue(iVal);
                    return true;
                }
                return false;
            }
            SetConditionValue(stringValue);
            return true;
        }

        public void SetConditionValue(object val)
        {
            base.SetConditionValue(val);
        }

        public override bool CanParseString()
        {
            return false;
        }

        public override bool TryToSetConditionValue(object value)
        {
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return false;
            }

            if (value.GetType().Equals(typeof(int)))
            {
                _checkValue = value;
            }
            else if (value.GetType().Equals(typeof(CompaundItem)))
            {
                _checkValue = ((CompaundItem)value).Key;
            }
            else
            {
                _checkValue = value;
            }

            return true;
        }
    }
}
