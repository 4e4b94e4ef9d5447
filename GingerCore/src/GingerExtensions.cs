/*
 * Adds a string Contains overload that takes a StringComparison, built on IndexOf.
 */
using System;

namespace GingerCore
{
    public static class GingerExtensions
    {
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }
    }
}
