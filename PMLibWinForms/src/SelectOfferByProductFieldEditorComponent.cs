/*
 * Wraps the offer-selection list as a configurable data-field editor. SetAppManager must run
 * first: it stores the manager and configuration, applies the configured properties, looks up the
 * offer service and restores the saved column widths. SetInitialValue then fills the list using a
 * product ID taken from the context. Selecting a row stores it and raises Apply, while cancelling
 * clears it and raises Cancel. Both paths save the column widths under the configuration ID, and
 * GetOutputValue returns the chosen row's ID or null.
 */
using System;
using GingerCore;
using GingerCore.Config;
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms
{
    public class SelectOfferByProductFieldEditorComponent  : SelectOfferByProductControl, IDataFieldEditorComponent
    {
        /// <summary>
        /// Settings key that is paired with ConfigID, so column widths are stored separately for
        /// each configuration.
        /// </summary>
        private const string COLUMNS_WIDTH_KEY = "SelectorColumnsWidth";
        private ConfigGingerComponent _config; //конфигурация из пула конфигураций
        private IOfferRow _selectedRow;  //выбраная строка

        private void SaveColumnsWidth()
        {
            AppManager.Settings.SaveIntegerArray(ConfigID, COLUMNS_WIDTH_KEY, GetColumnsWidth());
        }

        /// <summary>
        /// Only the first selected index is used, and it indexes _lst by list-view position. With
        /// no selection, nothing is saved or raised.
        /// </summary>
        protected override void RaiseSelectEvent()
        {
            if (listView1.SelectedIndices.Count > 0)
            {
                SaveColumnsWidth();
                _selectedRow = _lst[listView1.SelectedIndices[0]];
                Apply?.Invoke(this, new EventArgs());
            }
        }

        protected override void RaiseCancelEvent()
        {
            SaveColumnsWidth();
            // Clearing the row makes GetOutputValue return null after a cancel.
            _selectedRow = null;
            Cancel?.Invoke(this, new EventArgs());
        }


        //свойства из конфигурации
        [ConfigurableAttribute(typeof(ConfigService)), SelectTypeAttribute(typeof(IOfferService)), PropertyDisplayName("Сервис приложений")]
        public int OfferServiceID { get; set; } //идентификатор application service 
        [ConfigurableAttribute, PropertyDisplayName("Контекст - код товара"), PropertyDefaultValue("ProductID")]
        public string ProductIDContextName { get; set; } //имя переменной из контекста = идентификатор товара, для фильтрации по нему

        public DataField Field { get; set; }   //поле, в котором выполняется компонент
        /// <summary>
        /// Throws NullReferenceException if read before SetAppManager has stored a configuration.
        /// </summary>
        public int ConfigID //идентификатор конфигурации
        {
            get
            {
                return _config.ID;
            }
        }
        public GingerAppManager AppManager { get; private set; }  //менеджер приложений

        //события
        public new event EventHandler Apply;
        public new event EventHandler Cancel;


       //описание компонента
        public string GetDescription()
        {
            return _config.Description;
        }

        //название компонента
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        //выходное значение
        public object GetOutputValue()
        {
            return _selectedRow?.GetRowID();
        }

        //освобождение ресурсов компонента
        public void Release()
        {
            // Only the manager reference is dropped; the configuration and selected row are kept.
            AppManager = null;
        }


        //определение менеджера приложений
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            //проверяем входные данные
            AppManager = value;
            // The manager is assigned before the check, so passing null also clears any earlier
            // manager.
            if (AppManager == null)
                return false;

            //получаем конфигурацию
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            //применяем конфигурацию из конфигурации в компонент
            _config.GetExtendedConfigProperties().Apply(this);

            //получаем сервис приложения
            OfferService = AppManager.GetService(OfferServiceID) as IOfferService;
            if (OfferService == null)
            {
                AppManager.SendMessage("Не удалось получить доступ к сервису прайс-листов",
                    GetDisplayName(), MessageLevel.Critical, false, false);
                return false;
            }

            // The display flags are set only after every lookup has succeeded.
            ShowOfferDate = true;
            ShowNativePrice = true;
            ShowOrder = false;
            AllowSkipEvent = false;

            // Reads from the same configuration ID and key that SaveColumnsWidth writes to.
            SetColumnsWidth(AppManager.Settings.ReadIntegerArray(_config.ID, COLUMNS_WIDTH_KEY, 100));
            return true;
        }

        //установка входного значения компонента
        public void SetInitialValue(object value, IGingerValuesContext context = null)
        {
            // The value argument is ignored. When the context is null or lacks the named entry,
            // the list is filled with 0 instead.
            if (context != null && context.Contains(ProductIDContextName))
            {
                FillListByDocuments(context[ProductIDContextName]);
            }
            else
            {
                FillListByDocuments(0);
            }
        }

    }
}
