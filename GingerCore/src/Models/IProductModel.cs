/*
 * Product item contract exposing a product ID and name.
 */
namespace GingerCore.Models
{
    public interface IProductModel : IGingerItem, IGingerData
    {
        int ProductID { get; }
        string ProductName { get; }
    }
}
