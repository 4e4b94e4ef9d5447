using GingerCore.Data;

namespace GingerCore.Models
{
    /// <summary>
    /// Экспортная модель для парфюмерии
    /// </summary>
    public class ParfumExportModel : IGingerData
    {
        /// <summary>
        /// Первичный ключ
        /// </summary>
        public string GingerID { get; set; }
        /// <summary>
        /// Идентификатор сайта
        /// </summary>
        public string SiteID { get; set; }
        /// <summary>
        /// Имя бренда
        /// </summary>
        public string BrandName { get; set; }
        /// <summary>
        /// Наименование аромата
        /// </summary>
        public string AromatName { get; set; }
        /// <summary>
        /// Тип продукции
        /// </summary>
        public string ProductType { get; set; }
        /// <summary>
        /// Объем
        /// </summary>
        public string Vol { get; set; }
        /// <summary>
        /// Спецификации
        /// </summary>
        public string Spec { get; set; }
        /// <summary>
        /// Упаковка
        /// </summary>
        public string PackName { get; set; }
        #region GingrData
        public object GetValue(DataField df)
        {
            return GetType().GetProperty(df.FieldName)?.GetValue(this);
        }
        #endregion
    }
}
