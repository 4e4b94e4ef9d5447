using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    /// <summary>
    /// Коллекция линий из ZenlaTo для заданного бренда
    /// </summary>
    [ConfigDisplayName("Линии PM - список запроса")]
    [ConfigDescription("Изменяемая коллекция линий по запросу одного бренда.")]
    public class LinesPMQueryCollection : DataListItems<LinePM>
    {
        #region properties
        /// <summary>
        /// Общий список линий ZenlaTo
        /// </summary>
        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(LinesPMHolderCollection))]
        public int HolderDataListID
        {
            get;
            set;
        }
        /// <summary>
        /// Сервис Парфюмерии
        /// </summary>
        public ParfumService ParfumService
        {
            get
            {
                return getHolderCollection()?.ParfumService;
            }
        }
        /// <summary>
        /// На основе выбранного бренда фильтруем то что есть - показывает линии для заданного бренда
        /// </summary>
        public int BrandPMID
        {
            get { return _brandPMID; }
            set { setBrandPMID(value); }
        }
        #endregion
        #region local
        private LinesPMHolderCollection _holderCollection;
        private int _brandPMID = 0;
        private LinesPMHolderCollection getHolderCollection()
        {
            if (_holderCollection == null)
                _holderCollection = AppManager.GetDataController(HolderDataListID, null) as LinesPMHolderCollection;
            return _holderCollection;
        }

        private BrandPM getOwnerBrand()
        {
            return ParfumService?.BrandsPM.Find(BrandPMID);
        }

        private void setBrandPMID(int value)
        {
            if (_brandPMID == value)
                return;
            _brandPMID = value;
            LoadData();
        }
        #endregion
        #region interface IDataController
        /// <summary>
        /// Загрузка данных
        /// </summary>
        /// <returns></returns>
        public override bool LoadData()
        {
            Clear();
            // Указатель бренда нулевой ничего не отображаем
            if (_brandPMID == 0)
            {
                RaiseDataSourceChanged();
                return true;
            }
            // Загружаем нужный бренд
            AddRange(getHolderCollection().SelectBrand(_brandPMID));
            // Данные загружены - генерируем событие
            RaiseDataSourceChanged();
            DataLoaded = true;
            return true;
        }

        #endregion
    }
}
