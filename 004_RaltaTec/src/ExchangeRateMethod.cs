using GingerCore;
using GingerCore.Drawings;

namespace RaltaTec
{
    public enum ExchangeRateMethod
    {
        divide /*деление*/, multyply /*умножение*/
    }
}
