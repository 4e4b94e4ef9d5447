/*
 * Splits names into lexems and compares strings. Tokenizing splits on a fixed set of separators
 * and drops empty pieces. Wildcard templates become anchored, case-insensitive regular
 * expressions. The lexem check builds a case-insensitive set from a string's tokens. Every method
 * is static and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GingerCore
{
    public static class StringUtils
    {
        /// Разделители лексем в наименованиях (точка, дефис и апостроф остаются внутри лексемы)
        public static char[] TokenizeDelimeters()
        {
            // A new array is built on each call, so a caller that changes the returned array does
            // not affect later calls.
            return new char[] { ' ', '\t', '\r', '\n', ',', ';', ':', '(', ')', '[', ']', '/', '\\', '|', '"', '!', '?' };
        }

        public static string[] Tokenize(string value, char[] delimeters)
        {
            if (string.IsNullOrEmpty(value))
                return new string[0];
            // RemoveEmptyEntries drops the empty pieces between adjacent separators: "a,,b" gives
            // ["a","b"]. Null or empty input gives an empty array instead of throwing.
            return value.Split(delimeters, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] Tokenize(string value, char delimeter)
        {
            return Tokenize(value, new char[] { delimeter });
        }

        public static string[] Tokenize(string value)
        {
            return Tokenize(value, TokenizeDelimeters());
        }

        public static string ArrayToString(string[] values, string delimeter)
        {
            // A null array gives an empty string, and null items in the array join as empty text.
            return values == null ? string.Empty : string.Join(delimeter, values);
        }

        public static string[] StringToArray(string value, string delimeter)
        {
            if (string.IsNullOrEmpty(value))
                return new string[0];
            // Splits on the whole delimiter string, not on its single characters. For example,
            // "x||y||" with "||" gives ["x","y"].
            return value.Split(new string[] { delimeter }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// Часть строки после последнего разделителя (вся строка, если разделителя нет)
        public static string GetLastPart(string value, string delimeter)
        {
            int index = value.LastIndexOf(delimeter, StringComparison.Ordinal);
            // Ordinal search, so culture plays no part. For example, "a.b.c" with "." gives "c". A
            // value ending in the delimiter gives an empty string.
            return index < 0 ? value : value.Substring(index + delimeter.Length);
        }

        /// Сравнение с шаблоном без учета регистра, wildcard заменяет любую последовательность символов
        public static bool IsMatch(string value, string template, char wildcard)
        {
            // Each piece between wildcards is escaped, so regex characters in the template stay
            // literal. For example, template "ab*c" with '*' becomes "^ab.*c$". Singleline lets
            // ".*" cross line breaks.
            string pattern = "^" + string.Join(".*", template.Split(wildcard).Select(Regex.Escape)) + "$";
            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// Все лексемы присутствуют среди лексем строки (без учета регистра)
        public static bool StringContainsLexems(string value, IEnumerable<string> lexems)
        {
            HashSet<string> tokens = new HashSet<string>(Tokenize(value), StringComparer.CurrentCultureIgnoreCase);
            // An empty lexems sequence gives true. Comparison is current-culture and
            // case-insensitive, so the lexem "Foo" matches the token "foo".
            return lexems.All(tokens.Contains);
        }
    }
}
