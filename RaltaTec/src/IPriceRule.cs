namespace RaltaTec
{
    /// <summary>
    /// Правило выбора цены
    /// </summary>
    public interface IPriceRule
    {
    }
}
