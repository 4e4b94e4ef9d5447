/*
 * Filter condition for integer and decimal fields that offers equal, not-equal, less-than and
 * more-than. Every setter in this class stores the condition as a double, and CheckValue converts
 * the tested value to double before comparing. A new token selects equal with a condition of 0.
 * For decimal fields the value is written with the invariant culture, so the filter string uses a
 * dot as the decimal separator.
 */
using System;

namespace GingerCore.Data
{
    public class TokenNumeric : TokenBase
    {
        /// <summary>
        /// Проверить условие
        /// </summary>
        /// <param name="checkedValue">Проверяемое выражение</param>
        /// <returns>true - если проверяемое выражение удовлетворяет условию</returns>
        public override bool CheckValue(Object checkedValue)
        {
            if (ValueUtils.IsNullOrDBNull(checkedValue))
            {
                return false;
            }
            double itemValue = ValueUtils.ValueAsDouble(checkedValue, Double.MinValue);
            double cond;
            // If the condition cannot be converted to double, no value matches under any method.
            if (ValueUtils.TryObjectToDouble(ConditionValue, out cond))
            {
                // Equality is an exact double comparison, so 0.1 + 0.2 does not equal a condition
                // of 0.3.
                if (SelectedMethod.Type == FilteringMethodType.equal)
                {
                    return itemValue.Equals(cond);
                }
                else if (SelectedMethod.Type == FilteringMethodType.notEqual)
                {
                    return !(itemValue.Equals(cond));
                }
                else if (SelectedMethod.Type == FilteringMethodType.lessThan)
                {
                    // Example: a condition of 10 with lessThan (index 2) accepts 7 and rejects
                    // both 10 and 12.
                    if (itemValue < cond)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (SelectedMethod.Type == FilteringMethodType.moreThan)
                {
                    if (itemValue > cond)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        internal override void FillAvailableMethods()
        {
            _availableMethods = new FilteringMethod[4];
            _availableMethods[0] = new FilteringMethod(FilteringMethodType.equal, " = {0}", "равно", "=", true);
            _availableMethods[1] = new FilteringMethod(FilteringMethodType.notEqual, " <> {0}", "не равно", "<>", true);
            _availableMethods[2] = new FilteringMethod(FilteringMethodType.lessThan, " < {0}", "меньше", "<", true);
            _availableMethods[3] = new FilteringMethod(FilteringMethodType.moreThan, " > {0}", "больше", ">", true);
        }

        public TokenNumeric(DataField df) : base(df)
        {
            double val = 0;
            SetConditionValue(val);
        }

        public override bool Parse(string stringValue)
        {
            double doubleVal;
            // Parsing uses the current culture, so the decimal separator it expects depends on
            // that culture.
            if (Double.TryParse(stringValue, out doubleVal))
            {
                SetConditionValue(doubleVal);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For a DataFieldDecimal, a condition of 3.5 becomes "3.5" even under a culture that uses
        /// a comma, which gives " = 3.5" after the field name. Other fields fall back to the base
        /// current-culture text.
        /// </summary>
        internal override string GetStringConditionValue()
        {
            if (_df is DataFieldDecimal)
            {
                return ValueUtils.ValueAsDouble(ConditionValue, 0.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return base.GetStringConditionValue();
        }

        public override bool CanParseString()
        {
            return true;
        }

        public override bool TryToSetConditionValue(object value)
        {
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return false;
            }
            // Numeric objects are converted directly and other values through their text. Either
            // way the stored value is a double, it is written without notifying the builder, and a
            // failed parse leaves the old value in place.
            if (ReflectionUtils.IsNumericDataType(value.GetType()))
            {
                _checkValue = ValueUtils.ValueAsDouble(value, 0.0);
            }
            else
            {
                double doubleVal;
                if (Double.TryParse(value.ToString(), out doubleVal))
                {
                    _checkValue = doubleVal;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }
}
