/*
 * Contract for rounding a decimal price and giving the rounding a display name.
 */
namespace RaltaTec
{
    public interface IOutputPriceRounder
    {
        decimal Round(decimal value);
        string DisplayName { get; }
    }
}
