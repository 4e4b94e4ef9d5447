/*
 * Read-only item with a name, a price and a partner, plus its local ident.
 */
namespace RaltaTec
{
    public interface IParfumServiceIdentItem
    {
        string Name { get; }
        decimal Price { get; }
        string Partner { get; }
        ParfumServiceLocalIdent Ident { get; }
    }
}
