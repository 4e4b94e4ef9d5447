/*
 * An editor for a field that holds a product code, filled by matching the words of another field's
 * value from the context; the chosen row's primary key is the output. SetAppManager loads the
 * configuration and picks the offer service and a product service, either the configured one or
 * the offer service's own. It then initializes the base selector with the offer service's default
 * parser and restores the view settings. SetInitialValue can seed the search text from the
 * context. Selecting or cancelling saves the view settings and raises Apply or Cancel, and the
 * host then reads GetOutputValue.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using GingerWinForms;
using GingerCore.Config;
using GingerCore;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDisplayName("Редактор поля с подбором номенклатуры")]
    [ConfigDescription("Комопнент редактирования поля с кодом номенклатуры путем подбора по словам значения другого поля в источнике")]
    public class SelectProductByWordFieldEditorComponent : OfferDefineSelectProductControl, IDataFieldEditorComponent
    {
        //! Признак необходимости отображения детальной информации
        private static string WORD_INFO_DETAIL_VIEW = "WordInfoDetailView";
        /// <summary>
        /// Settings key for the selector column widths, stored per configuration ID next to the
        /// detail-view flag.
        /// </summary>
        private static string SELECTOR_COLUMNS_WITH = "SelectorColumnsWidth";
        //-----------------------------------------------
        // Свойства конфигурации 

        /// <summary>
        /// ID сервиса ПЛ определяет поставщика в текущем компоненте
        /// </summary>
        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// Ключ в контексте ярлыками для которого будет выполняться подбор
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле с названием")]
        [PropertyDescription("Поле с названием для поиска в контексте")]
        public string FieldNameWithSearchName { get; set; }

        //! ID сервиса номенклатуры, используется если не совпадает спомощью с сервисом ПЛ
        [Configurable(typeof(ConfigService))]
        [PropertyDisplayName("Сервис номенклатуры")]
        [PropertyDescription("Альтернативный сервис номенклатуры, если нужен отличный от определенного в сервисе прайс-листов")]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int ProductServiceID { get; set; }

        //-----------------------------------------------
        // Реализация событий

        //! Применение выбранного значения
        public event EventHandler Apply;
        //! Изменения отменены
        public event EventHandler Cancel;
        
        //-----------------------------------------------
        // Реализация IDataFieldEditorComponent

        //! Графическое представление поля поиска
        public DataField Field { get; set; }

        //-----------------------------------------------
        // Реализация IGingerComponent

        //! Получение описания компонента
        public string GetDescription()
        {
            return _config.Description;
        }

        //! Получение отображаемого названия
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        //! Значение для внешней системы - изменения команды
        public object GetOutputValue()
        {
            // With no row selected the output is null; otherwise DataUtils extracts the primary
            // key of the selected row.
            if (_selectedRow == null)
            {
                return null;
            }
            return DataUtils.PrimaryKeyValue(_selectedRow);
        }

        //-----------------------------------------------
        // Поля

        //! Компонент в соответствии с базой данных
        private ConfigGingerComponent _config;

        //! Инциализиррующее значение 
        private object _selectedValue;

        // id конфигурации
        public int ConfigID => _config.ID;

        //! Освобождение компонента
        public void Release()
        {
        }


        //! Установка менеджера приложения
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            // Only an OfferServiceDB is accepted; an offer service of any other type ends setup
            // with false.
            OfferServiceDB service = AppManager.GetService(OfferServiceID) as OfferServiceDB;
            if (service == null)
            {
                return false;
            }
           

            ProductService pservice = null;
            // ProductServiceID 0 means the offer service's own product service is used. A
            // configured ID that does not resolve to a ProductService falls back to it as well.
            if (ProductServiceID != 0)
            {
                pservice = AppManager.GetService(ProductServiceID) as ProductService;
                if (pservice == null)
                {
                    pservice = service.SericeProduct;
                }
            }
            else
            {
                pservice = service.SericeProduct;
            }

            if (pservice == null)
            {
                return false;
            }

            // View settings are restored only when Init reports success, and Init's result is
            // returned unchanged.
            bool res = this.Init(pservice, service.GetDefaultParser(), service);
            if (res)
            {
                loadSettings();  
            }

            return res;
        }


        //! Менеджер приложения
        public GingerAppManager AppManager { get; private set; }

        //! Инициализация выбранного значения
        public void SetInitialValue(object value, IGingerValuesContext context = null)
        {
            _selectedValue = value;

            // The search text comes from the context entry named by FieldNameWithSearchName, and
            // focus then moves to the list. Without a context or that key, only the value is
            // stored.
            if (context != null && context.Contains(FieldNameWithSearchName))
            {
                SetNativeName(context[FieldNameWithSearchName].ToString());
                FocusToList();
            }
        }

        //! Событие изменения слова
        protected override void RaiseSelectEvent()
        {
            // When no row can be taken as selected, nothing is saved and Apply is not raised.
            if (!tryGetSelectedRow())
            {
                return;
            }
            saveSettings();
            Apply?.Invoke(this, new EventArgs());
        }

        //! Событие отмены изменения слова
        protected override void RaiseCancelEvent()
        {
            // Cancelling also saves the view settings, so they persist whichever way the editor is
            // left.
            saveSettings();
            Cancel?.Invoke(this, new EventArgs());
        }

        //! Сохранение настроек отображения
        private void saveSettings()
        {
            var widths = GetColumnsWidth();

            AppManager.Settings.SaveBooleanProperety(ConfigID, WORD_INFO_DETAIL_VIEW, WordInfoDetailView);
            AppManager.Settings.SaveIntegerArray(ConfigID, SELECTOR_COLUMNS_WITH, GetColumnsWidth());
        }

        //! Загрузка настроек отображения
        private void loadSettings()
        {
            // Missing settings fall back to the detail view being off, with 100 passed as the
            // default for the column widths.
            WordInfoDetailView = AppManager.Settings.ReadBooleanProperty(ConfigID, WORD_INFO_DETAIL_VIEW, false);
            SetColumnsWidth(AppManager.Settings.ReadIntegerArray(ConfigID, SELECTOR_COLUMNS_WITH, 100));
        }

        /// <summary>
        /// Moves focus to the result list, the same step SetInitialValue takes after filling in a
        /// search name.
        /// </summary>
        public void SetFocusToBegin()
        {
            FocusToList();
        }
    }
}
