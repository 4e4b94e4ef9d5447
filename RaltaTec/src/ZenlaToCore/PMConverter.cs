namespace RaltaTec.ZenlaToCore
{
    using System;
    using System.Text;
    using System.Collections.Generic;

    /// <summary>
    /// Преобразование строк в указанные типы данных.
    /// </summary>
    public static class PMConverter
    {
        /// <summary>
        /// Преобразует строку в экземпляр типа <typeparamref name="bool"/>.
        /// </summary>
        /// <param name="value">Преобразуемая строка.</param>
        /// <returns>Экземпляр типа <typeparamref name="bool"/>. В случае ошибки возвращает False.</returns>
        public static bool ConvertToBool(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value == DBNull.Value)
            {
                return false;
            }
            bool result;
            try
            {
                result = Convert.ToBoolean(value);
            }
            catch
            {
                if (!bool.TryParse(value.ToString(), out result))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Преобразует строку в экземпляр типа <typeparamref name="int"/>.
        /// </summary>
        /// <param name="value">Преобразуемая строка.</param>
        /// <returns>Экземпляр типа <typeparamref name="int"/>. В случае ошибки возвращает 0.</returns>
        public static int ConvertToInt(object value)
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
                return Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Преобразует строку в экземпляр типа <typeparamref name="double"/>.
        /// </summary>
        /// <param name="value">Преобразуемая строка.</param>
        /// <returns>Экземпляр типа <typeparamref name="double"/>. В случае ошибки возвращает 0.</returns>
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
            double d;
            try
            {
                d = Convert.ToDouble(value);
            }
            catch
            {
                if (!double.TryParse(value.ToString(), out d))
                {
                    d = 0;
                }
            }
            return d;
        }

        /// <summary>
        /// Преобразует строку в экземпляр типа <typeparamref name="decimal"/>.
        /// </summary>
        /// <param name="value">Преобразуемая строка.</param>
        /// <returns>Экземпляр типа <typeparamref name="decimal"/>. В случае ошибки возвращает 0.</returns>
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
            decimal dec;
            try
            {
                dec = Convert.ToDecimal(value);
            }
            catch
            {
                if (!decimal.TryParse(value.ToString(), out dec))
                {
                    dec = 0;
                }
            }
            return dec;
        }

        /// <summary>
        /// Преобразует строку в экземпляр типа <typeparamref name="long"/>.
        /// </summary>
        /// <param name="value">Преобразуемая строка.</param>
        /// <returns>Экземпляр типа <typeparamref name="long"/>. В случае ошибки возвращает 0.</returns>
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
                return Convert.ToInt64(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Преобразует строку в экземпляр типа <typeparamref name="DateTime"/>.
        /// </summary>
        /// <param name="value">Преобразуемая строка.</param>
        /// <returns>Экземпляр типа <typeparamref name="DateTime"/>. В случае ошибки возвращает <typeparamref name="DateTime.MinValue"/>.</returns>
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
            if (value.GetType().Equals(typeof(DateTime)))
            {
                return (DateTime)value;
            }
            DateTime dt;
            if (!DateTime.TryParse(value.ToString(), out dt))
            {
                return DateTime.MinValue;
            }
            return dt;
        }

        /// <summary>
        /// Преобразует значение в строку.
        /// </summary>
        /// <param name="value">Экземпляр для преобразования.</param>
        /// <returns>Строка, содержащая приведения в строку объекта <paramref name="value"/>.</returns>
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
        /// Проверяет что значение пустое.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <returns>True - значение пустое, False - значение имеет значение.</returns>
        public static bool ValueIsEmpty(object value)
        {
            if (value == null)
            {
                return true;
            }
            if (value == DBNull.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет наличие символа в массиве символов.
        /// </summary>
        /// <param name="checkedChar">Проверяемый символ.</param>
        /// <param name="array">Массив символов.</param>
        /// <returns>True - символ существует в массиве, False - отсутствует.</returns>
        private static bool charIsINArray(char checkedChar, char[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (checkedChar.Equals(array[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Преобразует входную строку в строку, содержащую только цифры и односимвольный разделитель между ними.
        /// </summary>
        /// <param name="source">Входная строка.</param>
        /// <param name="inputDelimeters">Массив возможных входных разделителей. Например, 'x', '*', '+' и т.д.</param>
        /// <param name="outputDelimeter">Выходной разделитель. Например, 'x'.</param>
        /// <param name="result">Результирующая строка. Если исходная строка не содержит соответствующих символов, 
        /// то возвращается исходная строка.</param>
        /// <returns>True - входная строка успешно преобразована. False - входная строка не содержит ни одного из 
        /// входных разделителей. В случае отсутствия в исходной строке соответствующих символов, результат 
        /// работы данного метода никого отношения к ней не имеет.</returns>
        public static bool ExtractStringAsDecimal(string source, char[] inputDelimeters, char outputDelimeter,
            out string result)
        {
            StringBuilder sb = new StringBuilder();
            bool haveDigit = false;
            bool haveDelimeter = false;
            List<char> delims = new List<char>();
            delims.AddRange(inputDelimeters);
            for (int i = 0; i < source.Length; i++)
            {
                if (Char.IsDigit(source[i]))
                {
                    sb.Append(source[i]);
                    haveDigit = true;
                }
                if (charIsINArray(source[i], inputDelimeters))
                {
                    if (!haveDigit)
                    {
                        result = source;
                        return false;
                    }
                    if (haveDelimeter)
                    {
                        result = source;
                        return false;
                    }
                    sb.Append(outputDelimeter);
                    haveDelimeter = true;
                }
            }
            result = sb.ToString();
            if (String.IsNullOrEmpty(result))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Преобразует числовые значения к указанному типу.
        /// </summary>
        /// <param name="text">Преобразуемая строка.</param>
        /// <param name="dataType">Конечный тип значения.</param>
        /// <returns>Преобразованное значение.</returns>
        public static object GetNumericValue(string text, Type dataType)
        {
            if (dataType.Equals(typeof(Int16)))
            {
                Int16 result;
                if (Int16.TryParse(text, out result))
                {
                    return result;
                }
                return 0;
            }

            if (dataType.Equals(typeof(Int32)))
            {
                Int32 result;
                if (Int32.TryParse(text, out result))
                {
                    return result;
                }
                return 0;
            }

            if (dataType.Equals(typeof(Int64)))
            {
                Int64 result;
                if (Int64.TryParse(text, out result))
                {
                    return result;
                }
                return 0L;
            }

            if (dataType.Equals(typeof(Decimal)))
            {
                Decimal result;
                if (Decimal.TryParse(text, out result))
                {
                    return result;
                }
                return 0m;
            }

            if (dataType.Equals(typeof(Single)))
            {
                Single result;
                if (Single.TryParse(text, out result))
                {
                    return result;
                }
                return 0;
            }

            if (dataType.Equals(typeof(float)))
            {
                float result;
                if (float.TryParse(text, out result))
                {
                    return result;
                }
                return 0;
            }

            if (dataType.Equals(typeof(double)))
            {
                double result;
                if (double.TryParse(text, out result))
                {
                    return result;
                }
                return 0;
            }
            return 0;
        }
    }
}
