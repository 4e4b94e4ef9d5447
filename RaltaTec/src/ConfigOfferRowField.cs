using System;

using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Элемент описания предложений, построенный на конфигурации
    /// </summary>
    public class ConfigOfferRowField
    {
        /// <summary>
        /// Признак, что конфигурация имеется
        /// </summary>
        public bool ConfigExist { get { return _configExist; } }

        /// <summary>
        /// Конфигурационное описание (null если отсутствует)
        /// </summary>
        public ConfigDataField ConfigField { get { return _configField; } }

        /// <summary>
        /// Требуется, чтобы значение отсутствовало только у одного источника
        /// </summary>
        public bool SingleSource { get; set; }

        /// <summary>
        /// ID для системы сопоставления
        /// </summary>
        public int InternalMappingID { get; set; }

        /// <summary>
        /// Наименование свойства в объекте предложения
        /// </summary>
        public string DataPropertyName { get; private set; }

        /// <summary>
        /// Разрешено отсутствие данных
        /// </summary>
        public bool AllowEmpty { get; set; }

        /// <summary>
        /// Представление в интерфейсе
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Использовать для представления в сопоставлении источников
        /// </summary>
        public bool UseForSourceMapper { get; set; }

        /// <summary>
        /// Конструктор с умолчаниями
        /// </summary>
        /// <param name="dataPropertyName">есть наименований поля в данных</param>
        /// <param name="mapID">ID для системы сопоставления</param>
        public ConfigOfferRowField(IOfferService service, string dataPropertyName, int mapID)
        {
            _service = service;
            DataPropertyName = dataPropertyName;
            InternalMappingID = mapID;
            Caption = dataPropertyName;
            SingleSource = true;
            AllowEmpty = true;
            if (DataPropertyName.Equals(OfferServiceBase.DN_PRICE, StringComparison.CurrentCultureIgnoreCase))
            {
                UseForSourceMapper = false;
            }
            else
            {
                UseForSourceMapper = true;
            }
            _configExist = false;
        }

        /// <summary>
        /// Конструктор с привязкой к конфигурации
        /// </summary>
        /// <param name="configField">конфигурация</param>
        public ConfigOfferRowField(IOfferService service, ConfigDataField configField)
        {
            _service = service;
            DataPropertyName = configField.ColumnName;
            InternalMappingID = configField.ID;
            AllowEmpty = configField.AllowDBNull;
            Caption = configField.GetAnyUIName();
            if (DataPropertyName.Equals(OfferServiceBase.DN_PRICE, StringComparison.CurrentCultureIgnoreCase))
            {
                UseForSourceMapper = false;
            }
            else
            {
                UseForSourceMapper = !configField.Calculated;
            }
            _configExist = true;
            _configField = configField;
        }

        private bool _configExist;
        private ConfigDataField _configField;
        private IOfferService _service;
    }
}
