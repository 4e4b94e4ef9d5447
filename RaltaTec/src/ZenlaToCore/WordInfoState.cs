/*
 * Five word states plus alias names; value 0 is normal, also called Initial, and ToString may
 * return any alias that shares a value.
 */
namespace RaltaTec.ZenlaToCore
{
    public enum WordInfoState
    {
        normal,
        requied,
        locked,
        generated,
        WithoutOutputWord,
        Initial = normal, Required = requied, Active = requied, Ignored = locked, Disallow = locked, Excepted = locked, Exception = locked,
        Removed = generated, Unknown = generated, Optional = generated, ByInputLexem = generated
    }
}
