/*
 * Compares a value against a condition value that is built from a template string, choosing the
 * comparison by data type. The abstract base class keeps the template and decides whether it
 * depends on context, which it does when it contains '['. It turns the template into a typed
 * value, evaluating expressions for numeric types. Each subclass stores its own typed condition
 * value and implements Check and a short operator text for display. GetAvailableCheckers picks
 * which checkers fit a given data type. The usual order is to set ConditionTemplate, call
 * ResetConditionValue (passing a context when ContextRequied is true), and then call Check.
 */
using System;
using System.Collections.Generic;

namespace GingerCore
{
    /// <summary>
    /// Базовый класс проверки условия
    /// </summary>
    public abstract class ConditionChecker
    {
        [PropertySerializable]
        public string DataPropertyName { get; set; }

        [PropertySerializable]
        public string DataPropertyDisplayName { get; set; }

        [PropertySerializable]
        public string CheckValueDataProperty { get; set; }

        /// <summary>
        /// Returns the typed value held by the subclass. This reflects the template only after
        /// ResetConditionValue has applied it.
        /// </summary>
        public object ConditionValue => GetConditionValue();

        public string DisplayText => GetDisplayText();

        /// <summary>
        /// Derived in SetConditionTemplate from whether the template contains '['. It decides which
        /// branch ResetConditionValue takes.
        /// </summary>
        private bool _conditionIsContexDependant;
        /// <summary>
        /// Caches the fact that a template without context has already been applied. It is cleared
        /// on every template change so that the next ResetConditionValue applies the new template.
        /// </summary>
        private bool _conditionIsSet;
        private string _conditionTemplate;

        [PropertySerializable]
        public string ConditionTemplate
        {
            get { return _conditionTemplate; }
            set { SetConditionTemplate(value); }
        }

        /// <summary>
        /// Null becomes an empty string. Any '[' marks the template as context dependent:
        /// "[Amount]*2" is, "100" is not.
        /// </summary>
        private void SetConditionTemplate(string value)
        {
            _conditionIsSet = false;
            if (string.IsNullOrEmpty(value))
            {
                _conditionTemplate = string.Empty;
                _conditionIsContexDependant = false;
            }
            else
            {
                _conditionTemplate = value;
                _conditionIsContexDependant = _conditionTemplate.Contains("[");
            }
        }


        /// <summary>
        /// Определяет является ли условие зависимым от контекста
        /// </summary>
        public bool ContextRequied => _conditionIsContexDependant;

        /// <summary>
        /// Проверяемый тип данных
        /// </summary>
        public Type CheckedType => GetCheckedType();

        /// <summary>
        /// Выводит список проверяющих объктов для для указанного типа проверяемых данных
        /// </summary>
        /// <param name="t">Тип проверяемых данных</param>
        /// <returns>Список пригодных для проверки классов(реализующих данный абстрагированный)</returns>
        public static ConditionChecker[] GetAvailableCheckers(Type t)
        {
            // Bool gets 1 checker, integer and float types get 5 each, and every other type falls
            // through to the 4 string checkers. Which types count as integer or float is decided
            // by ReflectionUtils.
            var result = new List<ConditionChecker>();
            if (t.Equals(typeof(bool)))
            {
                result.Add(new ConditionCheckerBool());
            }
            else if (ReflectionUtils.IsIntegerDataType(t))
            {
                result.Add(new ConditionCheckerInteger());
                result.Add(new ConditionCheckerIntegerLess());
                result.Add(new ConditionCheckerIntegerLessOrEqual());
                result.Add(new ConditionCheckerIntegerGreat());
                result.Add(new ConditionCheckerIntegerGreatOrEqual());
            }
            else if (ReflectionUtils.IsFloatDataType(t))
            {
                result.Add(new ConditionCheckerDecimal());
                result.Add(new ConditionCheckerDecimalLess());
                result.Add(new ConditionCheckerDecimalLessOrEqual());
                result.Add(new ConditionCheckerDecimalGreat());
                result.Add(new ConditionCheckerDecimalGreatOrEqual());
            }
            else
            {
                result.Add(new ConditionCheckerString());
                result.Add(new ConditionCheckerStringContains());
                result.Add(new ConditionCheckerStringStart());
                result.Add(new ConditionCheckerStringEnd());
            }
            return result.ToArray();
        }

        protected abstract Type GetCheckedType();

        /// <summary>
        /// Проверяет соответствует ли передаваемый методу объект условиям проверки
        /// </summary>
        /// <param name="checkValue">Проверяемое значение</param>
        /// <returns>Возвращает ИСТИНА если соответствует условиям, иначе возвращает ЛОЖЬ</returns>
        public abstract bool Check(object checkValue);

        protected abstract object GetConditionValue();

        protected abstract void SetConditionValue(object value);

        protected abstract string GetDisplayText();

        /// <summary>
        /// Задает условие в зависимости от конкретного проверяющего объекта
        /// </summary>
        /// <param name="conditionString">Условие проверки</param>
        /// <returns>Объект с проверочным значением</returns>
        public virtual object EvaluateCondition(string conditionString)
        {
            // Numeric templates are evaluated as expressions, so "2*5" gives 10.0. That becomes
            // decimal 10 for float types or int 10 otherwise. The cast to int truncates toward
            // zero, so 7.9 becomes 7.
            if (ReflectionUtils.IsNumericDataType(CheckedType) && new MathParser().Evaluate(conditionString, out double d))
            {
                if (ReflectionUtils.IsFloatDataType(CheckedType))
                    return (decimal)d;
                return (int)d;
            }

            // String checkers take the replaced text exactly as it is.
            if (CheckedType.Equals(typeof(string)))
            {
                return conditionString;
            }

            // Accepts whatever bool.TryParse accepts, such as "True" or "false". Anything else
            // falls through.
            if (CheckedType.Equals(typeof(bool)) && bool.TryParse(conditionString, out var b))
            {
                return b;
            }

            // Null is returned when nothing matched, for example an expression the parser rejects.
            // SetConditionValue then handles it per type: string checkers store an empty string,
            // integer checkers keep their previous value, and decimal checkers store zero.
            return null;
        }

        /// <summary>
        /// Задает значение условия проверки по умолчанию
        /// </summary>
        public bool ResetConditionValue(IGingerValuesContext context = null)
        {
            // A template that depends on context is evaluated again on every call, because the
            // values it refers to can change. Without a context the method returns false and the
            // stored value is left untouched.
            if (_conditionIsContexDependant)
            {
                if (context == null)
                {
                    return false;
                }

                var tContext = new GingerContext(context);
                // Bracketed names are replaced by values from the context before the result is
                // evaluated according to CheckedType.
                var evalCondition = tContext.ReplaceContextByValues(ConditionTemplate);
                var conditionValue = EvaluateCondition(evalCondition);
                SetConditionValue(conditionValue);
                return true;
            }
            else
            {
                if (_conditionIsSet)
                {
                    return true;
                }

                // A template without context goes to SetConditionValue as the raw string, without
                // passing through EvaluateCondition. After the first application, later calls
                // return true and do nothing until the template changes.
                SetConditionValue(ConditionTemplate);
                _conditionIsSet = true;
                return true;
            }
        }

        [PropertySerializable]
        public int BackColorValue { get; set; } = -1;

        [PropertySerializable]
        public int ForeColorValue { get; set; } = -1;
    }

    /// <summary>
    /// Объект проверки строкового условия
    /// </summary>
    public class ConditionCheckerString : ConditionChecker
    {
        protected string _condValue;

        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Non-string values are compared through ToString, ignoring case under the current
            // culture, so "abc" matches "ABC".
            return checkValue.ToString().Equals(_condValue, StringComparison.CurrentCultureIgnoreCase);
        }

        protected override Type GetCheckedType()
        {
            return typeof(string);
        }

        protected override object GetConditionValue()
        {
            return _condValue;
        }

        protected override void SetConditionValue(object value)
        {
            // A null value becomes an empty string. The StartsWith, EndsWith and Contains checks
            // then match every non-null value, because each one is true for an empty argument.
            _condValue = value == null ? string.Empty : value.ToString();
        }

        protected override string GetDisplayText()
        {
            return "  =  ";
        }
    }

    public class ConditionCheckerStringStart : ConditionCheckerString
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: a condition of "ab" matches "Abc" but not "cab".
            return checkValue.ToString().StartsWith(_condValue, StringComparison.CurrentCultureIgnoreCase);
        }

        protected override string GetDisplayText()
        {
            return "ABC__";
        }
    }

    public class ConditionCheckerStringEnd : ConditionCheckerString
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: a condition of "ab" matches "cAB" but not "abc".
            return checkValue.ToString().EndsWith(_condValue, StringComparison.CurrentCultureIgnoreCase);
        }

        protected override string GetDisplayText()
        {
            return "__ABC";
        }
    }

    public class ConditionCheckerStringContains : ConditionCheckerString
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: a condition of "b" matches "ABC", ignoring case under the current culture.
            return checkValue.ToString().Contains(_condValue, StringComparison.CurrentCultureIgnoreCase);
        }

        protected override string GetDisplayText()
        {
            return "_ABC_";
        }
    }

    /// <summary>
    /// Объект проверки целочисленного условия с типом данных integer
    /// </summary>
    public class ConditionCheckerInteger : ConditionChecker
    {
        protected int _condValue;

        /// <summary>
        /// Null or DBNull converts to 0 and reports success. Because Check rejects null first, only
        /// DBNull reaches this path, so DBNull compares equal to a condition of 0.
        /// </summary>
        protected bool TryConvert(object value, out int res)
        {
            if (ValueUtils.IsNullOrDBNull(value))
            {
                res = 0;
                return true;
            }

            if (value is int)
            {
                res = (int)value;
                return true;
            }

            // Other values are parsed from their text. A boxed long 5 becomes "5" and then 5,
            // while "12.5" fails to parse and makes Check return false.
            return int.TryParse(value.ToString(), out res);
        }

        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 10, both the int 10 and the string "10" match.
            return TryConvert(checkValue, out var v) && v.Equals(_condValue);
        }

        protected override Type GetCheckedType()
        {
            return typeof(int);
        }

        protected override object GetConditionValue()
        {
            return _condValue;
        }

        /// <summary>
        /// A null value keeps the previous condition value. Other values go through ValueAsInteger
        /// with 0 as the fallback.
        /// </summary>
        protected override void SetConditionValue(object value)
        {
            if (value == null)
            {
                return;
            }

            _condValue = ValueUtils.ValueAsInteger(value, 0);
        }

        protected override string GetDisplayText()
        {
            return "=";
        }
    }

    public class ConditionCheckerIntegerLess : ConditionCheckerInteger
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 10, the value 9 passes and 10 fails. DBNull counts as
            // 0, so it passes.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) < 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return "<";
        }
    }

    public class ConditionCheckerIntegerLessOrEqual : ConditionCheckerInteger
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 10, the values 10 and 9 pass and 11 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) <= 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return "<=";
        }
    }

    public class ConditionCheckerIntegerGreat : ConditionCheckerInteger
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 10, the value 11 passes and 10 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) > 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return ">";
        }
    }

    public class ConditionCheckerIntegerGreatOrEqual : ConditionCheckerInteger
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 10, the values 10 and 11 pass and 9 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) >= 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return ">=";
        }
    }

    /// <summary>
    /// Проверка вещественного значения условию равенства
    /// </summary>
    public class ConditionCheckerDecimal : ConditionChecker
    {
        protected decimal _condValue;

        /// <summary>
        /// Null or DBNull converts to 0 and reports success. Values classed as float go through
        /// ValueAsDecimal. Everything else is parsed from its text with decimal.TryParse, which
        /// uses the current culture, so whether "1.5" or "1,5" parses depends on the culture.
        /// </summary>
        protected bool TryConvert(object value, out decimal res)
        {
            if (ValueUtils.IsNullOrDBNull(value))
            {
                res = default(decimal);
                return true;
            }
            if (ReflectionUtils.IsFloatDataType(value.GetType()))
            {
                res = ValueUtils.ValueAsDecimal(value, decimal.Zero);
                return true;
            }
            return decimal.TryParse(value.ToString(), out res);
        }

        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // The comparison is exact decimal equality: a condition of 1.5 matches "1.5" or 1.5
            // but not 1.49.
            return TryConvert(checkValue, out var v) && v.Equals(_condValue);
        }

        protected override Type GetCheckedType()
        {
            return typeof(decimal);
        }

        protected override object GetConditionValue()
        {
            return _condValue;
        }

        protected override void SetConditionValue(object value)
        {
            // A null value sets the condition to 0, because TryConvert succeeds on null. Text that
            // does not parse leaves the previous value in place.
            if (TryConvert(value, out decimal dval))
            {
                _condValue = dval;
            }
        }

        protected override string GetDisplayText()
        {
            return "=";
        }
    }

    public class ConditionCheckerDecimalLess : ConditionCheckerDecimal
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 2.5, the value 2.4 passes and 2.5 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) < 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return "<";
        }
    }

    public class ConditionCheckerDecimalLessOrEqual : ConditionCheckerDecimal
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 2.5, the values 2.5 and 2.4 pass and 2.6 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) <= 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return "<=";
        }
    }

    public class ConditionCheckerDecimalGreat : ConditionCheckerDecimal
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 2.5, the value 2.6 passes and 2.5 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) > 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return ">";
        }
    }

    public class ConditionCheckerDecimalGreatOrEqual : ConditionCheckerDecimal
    {
        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            // Example: with a condition of 2.5, the values 2.5 and 2.6 pass and 2.4 fails.
            if (TryConvert(checkValue, out var v) && v.CompareTo(_condValue) >= 0)
            {
                return true;
            }
            return false;
        }

        protected override string GetDisplayText()
        {
            return ">=";
        }
    }

    /// <summary>
    /// Объект проверки логического условия
    /// </summary>
    public class ConditionCheckerBool : ConditionChecker
    {
        private bool _condValue;

        protected override Type GetCheckedType()
        {
            return typeof(bool);
        }

        public override bool Check(object checkValue)
        {
            if (checkValue == null)
            {
                return false;
            }

            bool b;
            // Bool values are used directly. Boxed int and long values count as true when they are
            // non-zero.
            if (checkValue.GetType().Equals(typeof(bool)))
            {
                b = (bool)checkValue;
            }
            else if (checkValue.GetType().Equals(typeof(int)))
            {
                b = (int)checkValue != 0;
            }
            else if (checkValue.GetType().Equals(typeof(long)))
            {
                b = (long)checkValue != 0;
            }
            else
            {
                // Other values go through bool.TryParse, which ignores case, so "TRUE" parses but
                // the string "1" does not. A value that does not parse fails the check whatever
                // the condition is.
                if (!bool.TryParse(checkValue.ToString(), out b))
                {
                    return false;
                }
            }
            // Example: with a false condition, the int 0, the long 0 and the string "False" all
            // match.
            return _condValue.Equals(b);
        }

        protected override object GetConditionValue()
        {
            return _condValue;
        }

        protected override void SetConditionValue(object value)
        {
            // The value from ResetConditionValue, either the raw template or an evaluated bool, is
            // converted by ValueAsBool with false as the fallback.
            _condValue = ValueUtils.ValueAsBool(value, false);
        }

        protected override string GetDisplayText()
        {
            return "=";
        }
    }
}
