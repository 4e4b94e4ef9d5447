using System.Collections.Generic;
namespace GingerCore
{
    public interface IStorService
    {
        /// <summary>
        /// константа данного сервиса - имя контекста товаров
        /// </summary>
        string ContextNameProductID { get; }
        /// <summary>
        /// загрузить !
        /// </summary>
        void Load();
        /// <summary>
        /// загрузка данных по команде
        /// </summary>
        /// <param name="selectCommandID"></param>
        void LoadByCommand(int selectCommandID, GingerContext context);
        /// <summary>
        /// загрузка актуальных данных по конкретному элементу
        /// </summary>
        /// <param name="productID">ID товара</param>
        void LoadProduct(int productID);

        /// <summary>
        /// Остаток по конкретному товару
        /// </summary>
        int GetProductRemains(int productID);

        int GetProductRemains(IGingerValuesContext context);

        /// <summary>
        /// все остатки актуальные.
        /// </summary>
        /// <returns>возвращает словарь - по ID товара - остаток записи</returns>
        Dictionary<int, int> GetProductsRemains();

        decimal GetProductSumma(int productID);

        decimal GetProductMidPrice(int productID);

        decimal GetProductMidPrice(IGingerValuesContext context);

        bool IsActual();

        int[] GetProductsID();
    }
}
