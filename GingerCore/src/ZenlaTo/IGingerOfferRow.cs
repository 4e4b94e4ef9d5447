/*
 * An offer row with native ID, name and price, a barcode, further prices, a comment and a product
 * ID.
 */
namespace GingerCore.ZenlaTo
{
    public interface IGingerOfferRow : IGingerData
    {
        string NativeID { get; }
        string NativeName { get; }
        string BarCode { get; }
        decimal NativePrice { get; }
        decimal Price { get; }
        decimal SalePrice { get; }
        string Comment { get; }
        int ProductID { get; }
    }
}
