/*
 * Lists two exchange-rate methods, divide (value 0) and multyply (value 1).
 */
using GingerCore;

namespace RaltaTec
{
    public enum ExchangeRateMethod
    {
        divide /*деление*/, multyply /*умножение*/
    }
}
