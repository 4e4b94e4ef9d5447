/*
 * Lenient converters for values that may come from database records. Null and DBNull map to a type
 * default (false, 0, DateTime.MinValue or an empty string), and conversion errors become that
 * default instead of an exception. The bool, double and decimal versions try System.Convert first
 * and then parse the value's text. The int and long versions return 0 on any failure. The DateTime
 * version accepts a boxed DateTime as is, or else parses its text.
 */
using System;

namespace GingerCore
{
    public static class GingerConverter
    {
        public static bool ConvertToBool(object value)
        {
            if(value == null)
            {
                return false;
            }
            if(value == DBNull.Value)
            {
                return false;
            }
            bool result;
            try
            {
                // Convert handles numbers, where non-zero is true, and the strings "True" and
                // "False". Anything else throws, and the value's ToString text is parsed instead,
                // giving false if that fails too.
                result = Convert.ToBoolean(value);
            }
            catch
            {
                if(!Boolean.TryParse(value.ToString(), out result))
                {
                    result = false;
                }
            }
            return result;
        }

        public static int ConvertToInt(object value)
        {
            if(value == null)
            {
                return 0;
            }
            if(value == DBNull.Value)
            {
                return 0;
            }
            try
            {
                // Convert rounds fractions to the nearest even integer, so 2.5 becomes 2 and 3.5
                // becomes 4. Out-of-range values and unparsable text give 0.
                return Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }

        public static double ConvertToDouble(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value == DBNull.Value)
            {
                return 0;
            }
            double result;
            try
            {
                // Convert and TryParse both use the current culture, so "1,5" reads as 1.5 under a
                // comma-decimal culture.
                result = Convert.ToDouble(value);
            }
            catch
            {
                if (!Double.TryParse(value.ToString(), out result))
                {
                    result = 0;
                }
            }
            return result;
        }

        public static decimal ConvertToDecimal(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value == DBNull.Value)
            {
                return 0;
            }
            decimal result;
            try
            {
                result = Convert.ToDecimal(value);
            }
            catch
            {
                if (!Decimal.TryParse(value.ToString(), out result))
                {
                    result = 0;
                }
            }
            return result;
        }

        public static long ConvertToLong(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value == DBNull.Value)
            {
                return 0;
            }
            try
            {
                // Like ConvertToInt, rounds fractions to even and returns 0 for anything Convert
                // rejects.
                return Convert.ToInt64(value);
            }
            catch
            {
                return 0;
            }
        }

        public static DateTime ConvertToDateTime(object value)
        {
            if (value == null)
            {
                return DateTime.MinValue;
            }
            if (value == DBNull.Value)
            {
                return DateTime.MinValue;
            }
            if(value.GetType().Equals(typeof(DateTime)))
            {
                return (DateTime)value;
            }
            DateTime result;
            // Text is parsed with the current culture; DateTime.MinValue is the marker for no
            // value.
            if(!DateTime.TryParse(value.ToString(), out result))
            {
                return DateTime.MinValue;
            }
            return result;
        }

        public static string ConvertToString(object value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            if (value == DBNull.Value)
            {
                return String.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// Only null and DBNull count as empty; an empty or blank string does not.
        /// </summary>
        public static bool ValueIsEmpty(object value)
        {
            if(value == null)
            {
                return true;
            }
            if(value == DBNull.Value)
            {
                return true;
            }
            return false;
        }
    }
}
