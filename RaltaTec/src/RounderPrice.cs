/*
 * Rounds a price according to a decimals setting. A value of 1–2 rounds normally with the given
 * midpoint mode, and anything above 2 is capped at 2 places. A value of 0 rounds up to an integer,
 * -1 rounds up to tens, and -2 or below rounds up to hundreds; for example, 123.4 with -1 gives
 * 130.
 */
using System;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Класс реализует округление цены по значению параметра decimals
    /// </summary>    
    public static class RounderPrice
    {
        public static decimal Round(decimal price, int decimals, MidpointRounding rounding = MidpointRounding.AwayFromZero)
        {
            if (decimals > 2)
                return decimal.Round(price, 2, rounding);
            if (decimals > 0 && decimals < 3)
                return decimal.Round(price, decimals, rounding);
            if (decimals == 0)
                return decimal.Ceiling(price);
            if (decimals == -1)
                return decimal.Ceiling(price / 10) * 10;
            if (decimals <= -2)
                return decimal.Ceiling(price / 100) * 100;
            return price;
        }
    }
}
