using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// Класс для хранения результата пакета действий
    /// </summary>
    public class AutoDefineItem
    {
        public AutoDefineItem(IOfferRow row, object productID, int autoDefineComponentID)
        {
            OfferRow = row; ProductID = productID;  DefinerID = autoDefineComponentID;
        }
        /// <summary>
        /// Строка, которая определяется
        /// </summary>
        public IOfferRow OfferRow { get; }

        /// <summary>
        /// ID элемента определения
        /// </summary>
        public int DefinerID { get; }

        /// <summary>
        /// Код номенклатурной позиции, если есть
        /// </summary>
        public object ProductID { get; set; }

        public bool WriteDefinition()
        {
            return OfferRow.SetDefineProduct(ProductID);
        }
    }
}
