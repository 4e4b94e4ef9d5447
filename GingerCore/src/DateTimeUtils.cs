/*
 * Counts whole days between two dates, and a date's distance from today, with times of day dropped
 * on both sides.
 */
using System;

namespace GingerCore
{
    public static class DateTimeUtils
    {
        public static int GetDaysBetween(DateTime newerDate, DateTime olderDate)
        {
            return (newerDate.Subtract(olderDate)).Days;
        }
        public static int GetDaysFromNow(DateTime checkDate)
        {
            return GetDaysBetween(DateTime.Now.Date, checkDate.Date);
        }
    }
}
