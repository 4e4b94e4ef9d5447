/*
 * Holds a list of DefineInfoGingerEntity items tied to the perfume service, loaded asynchronously
 * as getLoadModel reports. customInitialize looks up the service through the application manager;
 * if it is absent, it sends a message and fails initialization, and otherwise it defers to base
 * initialization.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    /// <summary>
    /// Список-определитель товара САП
    /// </summary>
    [ConfigDisplayName("Определитель парфюмерной номенклатуры - список")]
    [ConfigDescription("Набор записей с кодами номенклатуры и полями языкой модели Парфюмерный Каталог")]
    public class DefineInfoProductDataList : DataListItems<DefineInfoGingerEntity>, IGingerItemsCollection
    {
        protected override DataLoadModel getLoadModel()
        {
            return DataLoadModel.Async;
        }

        public DefineInfoProductDataList()
        {
            
        }

        /// <summary>
        /// The service given here is replaced by the one customInitialize finds through the
        /// application manager.
        /// </summary>
        public DefineInfoProductDataList(ParfumService ps)
        {
            ParfumService = ps;
        }

        /// <summary>
        /// Парфюмерный сервис
        /// </summary>
        public ParfumService ParfumService { get; private set; }

        protected override bool customInitialize()
        {
            ParfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (ParfumService == null)
            {
                AppManager.SendMessage("Сервис парфюмерии недоступен", GetDisplayName());
                return false;
            }
            return base.customInitialize();
        }
    }

}
