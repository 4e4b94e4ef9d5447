/*
 * Filter condition for date-time fields that offers only earlier-than and later-than tests. The
 * base constructor fills the two methods and selects the first, so a new token means "earlier than
 * the moment it was created". For DataFieldDateTime fields, the condition text goes into the
 * filter string formatted with the invariant culture, so it does not depend on the current
 * culture.
 */
using System;

namespace GingerCore.Data
{
    public class TokenDateTime : TokenBase
    {
        public TokenDateTime(DataField df) : base(df)
        {
            SetConditionValue(DateTime.Now);
        }

        public override bool CheckValue(object checkedValue)
        {
            if(ValueUtils.IsNullOrDBNull(checkedValue))
            {
                return false;
            }

            // checkedValue must be a boxed DateTime, because the cast throws for any other type.
            // An equal instant fails both tests, since CompareTo returns 0.
            if (SelectedMethod.Type == FilteringMethodType.lessThan)
            {
                DateTime currentDate = (DateTime)checkedValue;
                return currentDate.CompareTo(ConditionValue) < 0;
            }
            else if (SelectedMethod.Type == FilteringMethodType.moreThan)
            {
                DateTime currentDate = (DateTime)checkedValue;
                return currentDate.CompareTo(ConditionValue) > 0;
            }
            return false;
        }

        internal override void FillAvailableMethods()
        {
            _availableMethods = new FilteringMethod[2];
            // The # signs around {0} mark the formatted value as a date literal in the string that
            // GetFilterString builds after the field name.
            _availableMethods[0] = new FilteringMethod(FilteringMethodType.lessThan, " < #{0}#", "раньше", "<", true);
            _availableMethods[1] = new FilteringMethod(FilteringMethodType.moreThan, " > #{0}#", "позже", ">", true);
        }

        public override bool Parse(string stringValue)
        {
            DateTime dateTimeVal;
            if (DateTime.TryParse(stringValue, out dateTimeVal))
            {
                SetConditionValue(dateTimeVal);
                return true;
            }
            return false;
        }

        public void SetConditionValue(DateTime val)
        {
            SetConditionValue((object)val);
        }

        internal override string GetStringConditionValue()
        {
            // A non-blank FilterFormat takes priority, and without one the invariant culture's
            // default pattern is used. If the condition is not a DateTime, or the field is of
            // another type, the base text is returned: the current-culture ToString or "NULL".
            if (_df is DataFieldDateTime)
            {
                var customFormat = ((DataFieldDateTime)_df).FilterFormat;
                if (!String.IsNullOrWhiteSpace(customFormat))
                {
                    if (ConditionValue is DateTime)
                    {
                        return ((DateTime)ConditionValue).ToString(customFormat, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    if (ConditionValue is DateTime)
                    {
                        return ((DateTime)ConditionValue).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            return base.GetStringConditionValue();
        }

        public override bool CanParseString()
        {
            return false;
        }

        /// <summary>
        /// Stores straight into the field without notifying the builder. A value that is not a
        /// DateTime is parsed from its ToString text under the current culture, and a failed parse
        /// leaves the old value in place.
        /// </summary>
        public override bool TryToSetConditionValue(object value)
        {
            if (ValueUtils.IsNullOrDBNull(value))
            {
                return false;
            }
            if (value.GetType().Equals(typeof(DateTime)))
            {
                _checkValue = value;
            }
            else
            {
                DateTime dateVal;
                if (DateTime.TryParse(value.ToString(), out dateVal))
                {
                    _checkValue = dateVal;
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
