/*
 * Collects static helpers that turn loosely typed values, such as cells that may be null or
 * DBNull, into typed values, and that pull numbers out of free text. The ValueAs family returns
 * the caller's default instead of throwing when a value is missing or unconvertible, and the Try
 * family reports the same cases as false. Other helpers split and join integer lists, check e-mail
 * syntax and document IDs, and pick a default per type. ExtractPrice and the Parse helpers scan
 * text right to left and rebuild the number in current-culture form before parsing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GingerCore
{
    public static class ValueUtils
    {
        /// <summary>
        /// This field is public and writable, so changing it alters the one-argument
        /// StringToIntArray and IntArrayToString(int[]) together.
        /// </summary>
        public static char DEFAULT_DELIMETER = ';';

        public static bool IsNullOrDBNull(this object value)
        {
            if (value == null)
                return true;

            if (Convert.IsDBNull(value))
                return true;

            return false;
        }

        /// <summary>
        /// Whitespace-only text counts as empty, so " " gives true, while 0 gives false because its
        /// text is "0".
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            if (IsNullOrDBNull(value))
                return true;

            return string.IsNullOrWhiteSpace(value.ToString());
        }

        /// <summary>
        /// Non-bool values go through Convert.ToBoolean: numbers give true unless they are zero,
        /// and strings must read True or False in any letter case. Anything else, such as "yes" or
        /// "1", yields the default.
        /// </summary>
        public static bool ValueAsBool(this object value, bool defaultValue = false)
        {
            if (value == null)
                return defaultValue;

            if (Convert.IsDBNull(value))
                return defaultValue;

            if ((value is bool ))
            {
                return (bool)value;
            }
            else 
            {
                try
                {
                    return Convert.ToBoolean(value);
                }
                catch
                {
                    return defaultValue;
                }
            }
        }


        /// <summary>
        /// Convert.ToInt32 rounds fractions to the nearest even integer, so 2.5 gives 2 and 3.5
        /// gives 4. Strings are parsed in the current culture, and unparsable or out-of-range
        /// values give the default.
        /// </summary>
        public static int ValueAsInteger(this object value, int defaultValue = 0)
        {
            if (value == null)
                return defaultValue;

            if (Convert.IsDBNull(value))
                return defaultValue;

            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Works from the text form only, so a double 3.0 (text "3") parses while 2.5 falls back to
        /// the default; DBNull reaches TryParse as empty text and also yields the default.
        /// </summary>
        public static int StringToInt(object value, int defaultValue)
        {
            if (value == null)
                return defaultValue;

            int x;
            if (Int32.TryParse(value.ToString(), out x))
                return x;

            return defaultValue;
        }


        public static long ValueAsLong(this object value, long defaultValue = 0)
        {
            if (IsNullOrDBNull(value))
                return defaultValue;

            Type t = value.GetType();
            if (t == typeof(long))
                return (long)value;

            // Integer types are widened directly; anything else is parsed from its text, so a
            // double 2.0 (text "2") converts while 2.5 yields the default rather than being
            // rounded.
            if (ReflectionUtils.IsIntegerDataType(t))
                return Convert.ToInt64(value);
            else
            {
                long result;
                if (Int64.TryParse(value.ToString(), out result))
                    return result;
                else
                    return defaultValue;
            }

        }

        /// <summary>
        /// DateTime.TryParse reads the text in the current culture, so the same string can give
        /// different dates, or the default, under other regional settings.
        /// </summary>
        public static DateTime ValueAsDateTime(object value, DateTime defaultValue)
        {
            if (value == null)
                return defaultValue;

            if (Convert.IsDBNull(value))
                return defaultValue;

            if ((value is DateTime))
            {
                return (DateTime)value;
            }
            else
            {
                DateTime result;
                if (DateTime.TryParse(value.ToString(), out result))
                {
                    return result;
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        public static decimal ValueAsDecimal(this object value, decimal defaultValue = 0)
        {
            if (value == null)
                return defaultValue;

            if (Convert.IsDBNull(value))
                return defaultValue;

            if ((value is decimal))
            {
                return (decimal)value;
            }
            else if ((value is string))
            {
                decimal result;
                // Strings are tried first in the invariant culture with group separators
                // disallowed, so "1.5" always means one and a half. Only if that fails is the
                // current culture tried, so "1,5" depends on the regional settings. A string that
                // fails both falls through to Convert.ToDecimal below, which normally throws and
                // returns the default.
                if (Decimal.TryParse(value.ToString(), NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out result))
                    return result;
                else if (Decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture.NumberFormat, out result))
                    return result;

            }

            // Non-string values such as int, double or bool are converted directly; for example,
            // true gives 1.
            try
            {
                return Convert.ToDecimal(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Follows the same order as ValueAsDecimal with float parsing: a float passes through,
        /// strings are tried in the invariant and then the current culture, and other values go
        /// through Convert.ToSingle.
        /// </summary>
        public static float ValueAsFloat(object value, float defaultValue)
        {
            if (value == null)
                return defaultValue;

            if (Convert.IsDBNull(value))
                return defaultValue;

            if ((value is float))
            {
                return (float)value;
            }
            else if ((value is string))
            {
                float result;
                if (Single.TryParse(value.ToString(), NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out result))
                    return result;
                else if (Single.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture.NumberFormat, out result))
                    return result;

            }

            try
            {
                return Convert.ToSingle(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static double ValueAsDouble(object value, double defaultValue)
        {
            if (value == null)
                return defaultValue;

            if (Convert.IsDBNull(value))
                return defaultValue;

            if ((value is float))
            {
                return (float)value;
            }
            else if ((value is string))
            {
                double result;
                if (Double.TryParse(value.ToString(), NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out result))
                    return result;
                else if (Double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture.NumberFormat, out result))
                    return result;

            }


            try
            {
                return Convert.ToDouble(value);
            }
            catch
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Blank or whitespace-only text, as well as null and DBNull, gives defaultValue.
        /// </summary>
        public static string ValueAsString(object value, string defaultValue)
        {
            string result = ValueToString(value);
            if (string.IsNullOrWhiteSpace(result))
                return defaultValue;
            else
                return result;
        }

        /// <summary>
        /// Scans source from right to left and keeps digits. The first '.' or ',' met after at
        /// least one digit becomes the current-culture decimal separator, and every other
        /// character, including further separators and signs, is dropped. Example: "$1,234.56"
        /// becomes "1234.56", which parses as 1234.56, while "1,234" gives 1.234 because its only
        /// separator is taken as the decimal point. source must not be null.
        /// </summary>
        public static bool ExtractPrice(string source, out decimal result)
        {
            List<char> tmp = new List<char>();
            bool decimalSeparatorFound = false;
            for (int i = (source.Length - 1); i >= 0; i--)
            {
                if ((source[i] == '.') || (source[i] == ','))
                {
                    // A separator with no digits to its right, as in "12.", is dropped rather than
                    // kept as the decimal point.
                    if ((!decimalSeparatorFound) && (tmp.Count > 0))
                    {
                        AddStringToCharlistReverse(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, tmp);
                        decimalSeparatorFound = true;
                        continue;
                    }
                }
                if (Char.IsDigit(source[i]))
                    tmp.Insert(0, source[i]);
            }

            return decimal.TryParse(new string(tmp.ToArray()), NumberStyles.Any, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// Uses the same scan as ExtractPrice but keeps a sign, because ExtractNumericString stops
        /// at the first '-' or '+' that has digits to its right.
        /// </summary>
        public static bool ParseDecimal(string source, out decimal result)
        {
            return decimal.TryParse(ExtractNumericString(source), NumberStyles.Any, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// Every digit is kept and separators are ignored, so "1.5" parses as 15 and "1,234" as
        /// 1234; a digit run beyond the int range makes TryParse fail.
        /// </summary>
        public static bool ParseInteger(string source, out int result)
        {
            return int.TryParse(ExtractDigitString(source), out result);
        }

        public static bool ParseLong(string source, out long result)
        {
            return long.TryParse(ExtractDigitString(source), out result);
        }

        public static string ValueToString(this object value)
        {
            if (IsNullOrDBNull(value))
                return string.Empty;

            return value.ToString();
        }

        /// <summary>
        /// The format string applies only to Int16, Int32, Int64, Single, Double, Decimal and
        /// DateTime. A blank format gives each type's default text, and values of any other type
        /// ignore the format.
        /// </summary>
        public static string ValueToString(this object value, string format)
        {
            if (IsNullOrDBNull(value))
                return string.Empty;

            Type t = value.GetType();
            if (t.Equals(typeof(Int16)))
            {
                Int16 v = Convert.ToInt16(value);
                if (string.IsNullOrWhiteSpace(format))
                    return v.ToString();
                else
                    return v.ToString(format);
            }
            else if (t.Equals(typeof(Int32)))
            {
                if (string.IsNullOrWhiteSpace(format))
                    return Convert.ToInt32(value).ToString();
                else
                    return Convert.ToInt32(value).ToString(format);
            }
            else if (t.Equals(typeof(Int64)))
            {
                if (string.IsNullOrWhiteSpace(format))
                    return Convert.ToInt64(value).ToString();
                else
                    return Convert.ToInt64(value).ToString(format);
            }
            else if (t.Equals(typeof(Single)))
            {
                if (string.IsNullOrWhiteSpace(format))
                    return Convert.ToSingle(value).ToString();
                else
                    return Convert.ToSingle(value).ToString(format);
            }
            else if (t.Equals(typeof(Double)))
            {
                if (string.IsNullOrWhiteSpace(format))
                    return Convert.ToDouble(value).ToString();
                else
                    return Convert.ToDouble(value).ToString(format);
            }
            else if (t.Equals(typeof(Decimal)))
            {
                if (string.IsNullOrWhiteSpace(format))
                    return Convert.ToDecimal(value).ToString();
                else
                    return Convert.ToDecimal(value).ToString(format);
            }
            else if (t.Equals(typeof(DateTime)))
            {
                if (string.IsNullOrWhiteSpace(format))
                    return Convert.ToDateTime(value).ToString();
                else
                    return Convert.ToDateTime(value).ToString(format);
            }

            return value.ToString();
        }

        static void AddStringToCharlistReverse(string strValue, List<char> lst)
        {
            for (int i = (strValue.Length - 1); i >= 0; i--)
                lst.Insert(0, strValue[i]);
        }

        /// <summary>
        /// Example: "abc -12.5x" is read as 5, the separator, 2 and 1, and then the '-' ends the
        /// scan, giving "-12.5". Likewise "7-3" gives "-3", because everything to the left of the
        /// sign is discarded.
        /// </summary>
        static string ExtractNumericString(string source)
        {
            List<char> tmp = new List<char>(source.Length);
            bool decimalSeparatorFound = false;
            for (int i = (source.Length - 1); i >= 0; i--)
            {
                if ((source[i] == '.') || (source[i] == ','))
                {
                    if ((!decimalSeparatorFound) && (tmp.Count > 0))
                    {
                        AddStringToCharlistReverse(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, tmp);
                        decimalSeparatorFound = true;
                        continue;
                    }
                }
                // A sign with no digits to its right is skipped, so the trailing '-' in "5-" does
                // not negate the number.
                if ((source[i] == '-') && (tmp.Count > 0))
                {
                    AddStringToCharlistReverse(CultureInfo.CurrentCulture.NumberFormat.NegativeSign, tmp);
                    break;
                }
                if ((source[i] == '+') && (tmp.Count > 0))
                {
                    AddStringToCharlistReverse(CultureInfo.CurrentCulture.NumberFormat.PositiveSign, tmp);
                    break;
                }
                if (Char.IsDigit(source[i]))
                    tmp.Insert(0, source[i]);
            }
            return new string(tmp.ToArray());
        }

        /// <summary>
        /// Works like ExtractNumericString without decimal handling, so '.' and ',' are dropped
        /// like any other non-digit.
        /// </summary>
        static string ExtractDigitString(string source)
        {
            List<char> tmp = new List<char>(source.Length);
            for (int i = (source.Length - 1); i >= 0; i--)
            {
                if ((source[i] == '-') && (tmp.Count > 0))
                {
                    AddStringToCharlistReverse(CultureInfo.CurrentCulture.NumberFormat.NegativeSign, tmp);
                    break;
                }
                if ((source[i] == '+') && (tmp.Count > 0))
                {
                    AddStringToCharlistReverse(CultureInfo.CurrentCulture.NumberFormat.PositiveSign, tmp);
                    break;
                }
                if (Char.IsDigit(source[i]))
                    tmp.Insert(0, source[i]);
            }
            return new string(tmp.ToArray());
        }

        /// <summary>
        /// Every type that ReflectionUtils treats as numeric gets a boxed int 0, not a zero of that
        /// type, so callers must convert it rather than unbox it as decimal or long. DateTime gets
        /// the current time on each call, and unlisted types get null.
        /// </summary>
        public static object DefaultValue(Type t)
        {
            if (ReflectionUtils.IsNumericDataType(t))
                return 0;

            if (t.Equals(typeof(DateTime)))
                return DateTime.Now;

            if (t.Equals(typeof(Boolean)))
                return false;

            if (t.Equals(typeof(String)))
                return string.Empty;

            return null;
        }

        static int compareInt(int i1, int i2)
        {
            return i1.CompareTo(i2);
        }

        /// <summary>
        /// Splits on the delimiter, drops empty parts, trims each part, and silently skips parts
        /// that are not ints, while keeping duplicates. Example: "3; x;1;;2" with sorting gives [1,
        /// 2, 3].
        /// </summary>
        public static int[] StringToIntArray(string value, char delimeter, bool sortResult = false)
        {
            if (string.IsNullOrWhiteSpace(value))
                return new int[0];

            var arr = value.Split(new char[] { delimeter }, StringSplitOptions.RemoveEmptyEntries);

            List<int> l = new List<int>(arr.Length);
            foreach (string s in arr)
            {
                int i;
                if (Int32.TryParse(s.Trim(), out i))
                    l.Add(i);

            }

            if (sortResult)
                l.Sort(new Comparison<int>(compareInt));

            return l.ToArray();
        }

        public static int[] StringToIntArray(string value)
        {
            return StringToIntArray(value, DEFAULT_DELIMETER, false);
        }

        public static int[] StringToIntArray(string value, string delimeter, bool sortResult = false)
        {
            if (string.IsNullOrWhiteSpace(value))
                return new int[0];

            string[] arr = value.Split(new string[] { delimeter }, StringSplitOptions.RemoveEmptyEntries);

            List<int> l = new List<int>(arr.Length);
            foreach (string s in arr)
            {
                int i;
                if (Int32.TryParse(s.Trim(), out i))
                    l.Add(i);

            }

            if (sortResult)
                l.Sort(new Comparison<int>(compareInt));

            return l.ToArray();
        }

        /// <summary>
        /// Puts the delimiter only between items, so [1, 2, 3] with ';' gives "1;2;3" and an empty
        /// sequence gives an empty string; StringToIntArray reverses this.
        /// </summary>
        public static string IntArrayToString(IEnumerable<int> arr, char delimeter)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int i in arr)
            {
                if (sb.Length > 0)
                    sb.Append(delimeter);
                sb.Append(i);
            }

            return sb.ToString();
        }

        public static string IntArrayToString(IEnumerable<int> arr, string delimeter)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int i in arr)
            {
                if (sb.Length > 0)
                    sb.Append(delimeter);
                sb.Append(i);
            }

            return sb.ToString();
        }

        public static string IntArrayToString(int[] arr)
        {
            return IntArrayToString(arr, DEFAULT_DELIMETER);
        }


        /// <summary>
        /// parts must not contain null entries, since each entry is trimmed; entries that are not
        /// ints are skipped.
        /// </summary>
        public static int[] StringArrayToIntArray(string[] parts)
        {
            List<int> l = new List<int>(parts.Length);
            foreach (string s in parts)
            {
                int i;
                if (Int32.TryParse(s.Trim(), out i))
                    l.Add(i);

            }
            return l.ToArray();
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                                      RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                                     @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                                     RegexOptions.IgnoreCase,
                                     TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Group 1 is the '@' and group 2 is everything after it, so only the domain is converted.
        /// GetAscii throws ArgumentException for invalid domains, and IsValidEmail catches it.
        /// </summary>
        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = idn.GetAscii(match.Groups[2].Value);

            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// Округляет десятичное значение до целого числа не меньшего аргумента
        /// </summary>
        /// <param name="value"></param>
        public static int DecimalToInt(decimal value)
        {
            // Example: 2.1 gives 3 and -2.1 gives -2; a ceiling outside the int range makes
            // Convert.ToInt32 throw OverflowException.
            return (Convert.ToInt32(Decimal.Ceiling(value)));
        }

        /// <summary>
        /// Жесткое правило проверки на 0 не стоит убирать или дорабатывать без ВЕСКОВ причин
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool ValidateDocumentID(object id)
        {
            if (IsNullOrDBNull(id))
                return false;

            // The check compares text, so int 0, double 0.0 and "0" fail, while "00" and a decimal
            // 0.00m, whose text is "0.00", pass.
            if (id.ToString().Equals("0"))
                return false;

            return true;
        }

        /// <summary>
        /// Convert.ToInt64 is tried first, so numbers convert with rounding (2.7 gives 3) and
        /// strings are parsed in the current culture. On a format or cast failure the text is
        /// parsed again with TryParse, and an overflow gives false with 0.
        /// </summary>
        public static bool TryObjectToLong(object value, out long result)
        {
            if (IsNullOrDBNull(value))
            {
                result = 0;
                return false;
            }

            try
            {
                result = Convert.ToInt64(value);
            }
            catch (FormatException)
            {
                return Int64.TryParse(value.ToString(), out result);
            }
            catch (InvalidCastException)
            {
                return Int64.TryParse(value.ToString(), out result);
            }
            catch (OverflowException)
            {
                result = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the same steps as TryObjectToLong, but for int; a long above int.MaxValue raises
        /// OverflowException and gives false.
        /// </summary>
        public static bool TryObjectToInt(object value, out int result)
        {
            if (IsNullOrDBNull(value))
            {
                result = 0;
                return false;
            }

            try
            {
                result = Convert.ToInt32(value);
            }
            catch (FormatException)
            {
                return Int32.TryParse(value.ToString(), out result);
            }
            catch (InvalidCastException)
            {
                return Int32.TryParse(value.ToString(), out result);
            }
            catch (OverflowException)
            {
                result = 0;
                return false;
            }
            return true;
        }


        public static bool TryObjectToDouble(object value, out double result)
        {
            if (IsNullOrDBNull(value))
            {
                result = 0.0;
                return false;
            }

            try
            {
                result = Convert.ToDouble(value);
            }
            catch (FormatException)
            {
                return Double.TryParse(value.ToString(), out result);
            }
            catch (InvalidCastException)
            {
                return Double.TryParse(value.ToString(), out result);
            }
            catch (OverflowException)
            {
                result = 0;
                return false;
            }
            return true;
        }
    }
}
