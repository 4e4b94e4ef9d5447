using GingerCore;


namespace RaltaTec
{
    /// <summary>
    /// Настройки выгрузки предложения для мобильного приложения
    /// </summary>
    public class ExportMobileOfferSettings : GingerSerialObjectBase
    {
        /// <summary>
        /// Выгружать название из нашей базы
        /// </summary>
        [PropertyDisplayName("Выгружать название номенклатуры")]
        [PropertyDescription("Для сопоставленных с номенклатурой записей использовать название из номенклатуры")]
        [PropertyDefaultValue(false)]
        public bool UseProductName
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Поле настроек выгрузки для мобильных приложений
    /// </summary>
    public class DataFieldExportMobileOfferSettings : DataFieldSerial<ExportMobileOfferSettings>
    {
        
    }
    
}
