/*
 * Lists offers for a product taken from the global context and hands the chosen offer's row ID on
 * to a receiving component. SetAppManager has to succeed first. It loads the configuration,
 * resolves the offer service and the product entity manager, fixes the single context parameter
 * name and restores the saved column widths. After that the host pushes context values through
 * SetParameterValue, which only acts while listening is on, or calls Reload; both update
 * _currentProductID and raise OnParametersChanged. Suggest and Skip go through the overridden
 * raise methods to the outward events, and Release saves the column widths and detaches the
 * manager.
 */
using System;
using System.Windows.Forms;
using GingerWinForms;
using System.ComponentModel;
using GingerCore.Config;
using GingerCore;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDisplayName("Подсказка предложений по коду товара")]
    [ConfigDescription("Подсказка предложений по номенклатурному коду товара из текущего контекста")]
    public class SelectOfferByProductHelperComponent : SelectOfferByProductControl, IHelperSuggestable, IVisualGingerComponent
    {
        /// <summary>
        /// Settings key for the table's column widths, stored per configuration ID; Release writes
        /// it and SetAppManager reads it back.
        /// </summary>
        private static string COLUMNS_WIDTH = "SelectionColumnsWidth"; //! название свойства конфигурации в котором хранится ширина колонок таблицы
        //-----------------------------------------------
        // Класс подсказки 

        private ConfigGingerComponent _config;
        /// <summary>
        /// Holds exactly one name, the offer service's product-ID field, assigned in SetAppManager;
        /// it stays null until that call succeeds that far.
        /// </summary>
        private string[] _contextParamArray;
        private IEntityManager _entity;

        /// <summary>
        /// Backing flag for ListenContextEnabled; while it is false SetParameterValue drops every
        /// incoming value.
        /// </summary>
        private bool _isLinked;

        //! Включает и выключает контроллер обработки контекста
        private void SetLinked(bool value)
        {
            // The event fires only on a real change, so assigning the current value again raises
            // nothing.
            if (_isLinked != value)
            {
                _isLinked = value;
                if (OnListenContextEnableChanged != null)
                {
                    OnListenContextEnableChanged(this, new EventArgs());
                }
            }
        }

        //! Список сущностей искомых в глобальном контексте для контроллера обработки контекста
        private IEntityManager[] GetEntityListenArray()
        {
            // Zero means no product entity is configured; an empty array rather than null is
            // returned, so callers can always iterate the result.
            if (ProductEntityID == 0)
            {
                return new IEntityManager[0];
            }

            // Looked up again on each call, separately from the _entity manager cached in
            // SetAppManager.
            IEntityManager entity = AppManager.GetEntityManager(ProductEntityID);
            if (entity == null)
            {
                return new IEntityManager[0];
            }

            return new IEntityManager[] { entity };
        }


        //-----------------------------------------------
        // Свойства конфигурации 

        //! ID сервиса пс шаблонам предложений
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferServiceID { get; set; }

        //! ID сущности номенклатур из справочника которых берется название - конфигурация
        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Сущность номенклатуры")]
        [PropertyDescription("Используется для получения номенклатурного названия по коду")]
        public int ProductEntityID { get; set; }

        //! Режим работы с матрицей
        [Configurable]
        [PropertyDisplayName("Использовать матрицу")]
        [PropertyDescription("Использовать матрицу предложений из сервиса. Работает бысрее, но при обновлении прайс-листов выстраивается заново.")]
        [PropertyDefaultValue(false)]
        public bool UseMatrix { get; set; }

        //-----------------------------------------------
        // Реализация событий

        //! Событие вызывается при изменении параметров контроллера
        public event EventHandler OnParametersChanged;
        //! Событие вызывается при изменении состояния контроллера обработки контекста
        public event EventHandler OnListenContextEnableChanged;
        //! Событие вызывается при активиации подсказки
        public event EventHandler<ResponsableGingerContextEventArgs> OnSuggest;
        //! Событие вызывается при пропуске подсказки
        public event EventHandler OnSkip;
        //! Ответ формы подсказки
        public event EventHandler<ResponseEventArgs> OnGetResponse;

        //-----------------------------------------------
        // Реализация IHelperSuggestable

        //! Имена параметров контекста
        public string[] ContextParameterNames
        {
            get { return _contextParamArray; }
        }

        //! Включает обработку контекста 
        public bool ListenContextEnabled
        {
            get
            {
                return _isLinked;
            }
            set
            {
                SetLinked(value);
            }
        }

        //-----------------------------------------------
        // реализация ISuggestable

        //! Значение которое будет выдано в качестве 
        [Configurable]
        [PropertyDisplayName("Ключ подстановки")]
        [PropertyDescription("Название под которым выбранное значение отправляется в премный компонент ")]
        [PropertyDefaultValue("OfferRowID")]
        public string SuggestKey { get; set; }

        //-----------------------------------------------
        // Реализация IHelper

        //! Признак того что управляющая форма подсказки может быть закрыта, форма будет спрседивать о действиях если закрытие невозможно
        public bool Closeable
        {
            get { return true; }
        }

        //! Заголовахк формы подсказки - название подсказки
        public string Caption
        {
            // _config is assigned only inside SetAppManager, so this and the other _config readers
            // need that call to have run.
            get { return _config.DisplayName; }
        }

        // id конфигурации
        public int ConfigID => _config.ID;

        //! В каком контексте действует этот помошник подсказок
        public IEntityManager[] ContextEntityListening
        {
            get { return GetEntityListenArray(); }
        }

        //! Проверяет разрешение закрытия формы 
        public bool AllowCloseNow()
        {
            return true;
        }

        //! Описание компонента
        public string GetDescription()
        {
            return _config.Description;
        }

        //! Отображаемое имя подсказки
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        //! Описание параметров поиска - выбранный товар
        public string GetParametersTitle()
        {
            // Asks the product entity manager for the display name of the current product ID,
            // which Reload sets to 0 when the context holds no value.
            return _entity.GetEntityDisplayName(_currentProductID);
        }

        //! Обновление представления
        public void RefreshView()
        {
        }

        //! Освобождение компонента
        public void Release()
        {
            // AppManager is cleared after saving, so a second Release does nothing.
            if (AppManager != null)
            {
                AppManager.Settings.SaveIntegerArray(_config.ID, COLUMNS_WIDTH, GetColumnsWidth());
                AppManager = null;
            }
        }

        //! Перезапуск компонента
        public void Reload()
        {
            // Without a configured product entity the context is not read and no parameters event
            // fires, but the list is still refilled.
            if (ProductEntityID > 0)
            {
                if (AppManager.GlobalContextEntityExist(ProductEntityID))
                {
                    _currentProductID = AppManager.GlobalContextValueGet(ProductEntityID);
                }
                else
                {
                    _currentProductID = 0;
                }

                // Listeners are told about the new product before Refill rebuilds the list.
                if (OnParametersChanged != null) OnParametersChanged(this, new EventArgs());
            }
            Refill();
        }

        //! Менеджер приложения
        public GingerAppManager AppManager { get; private set; }

        //! Установка менеджера приложения
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }

            // A configuration of any other type is reported to the manager and setup stops with
            // false.
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // This fills OfferServiceID, ProductEntityID, UseMatrix and SuggestKey from the
            // configuration, so it must come before the service and entity lookups below.
            _config.GetExtendedConfigProperties().Apply(this);

            OfferService = AppManager.GetService(OfferServiceID) as IOfferService;
            if (OfferService == null)
            {
                return false;
            }

            _entity = AppManager.GetEntityManager(ProductEntityID);
            if (_entity == null)
            {
                return false;
            }

            _contextParamArray = new string[] { OfferService.FieldNameProductID };

            // In matrix mode the offer matrix is fetched once here and the only-active toggle is
            // hidden. Otherwise the toggle stays visible.
            if (UseMatrix)
            {
                _matrix = OfferService.GetMatrix(false);
                OnlyActiveButtonVisible = false;
            }
            else
            {
                OnlyActiveButtonVisible = true;
            }
            // The panel's own action buttons are hidden; selection and skipping are triggered by
            // the host through Suggest and Skip.
            pnlActionButtons.Visible = false;

            // Restores the widths that Release saved for this configuration ID, passing 100 as the
            // read default.
            SetColumnsWidth(AppManager.Settings.ReadIntegerArray(_config.ID, COLUMNS_WIDTH, 100));

            return true;
        }

        //! Установка значения контекстной переменной
        public void SetParameterValue(string parameterName, object value)
        {
            // The name is matched case-sensitively against the product-ID field; any other
            // parameter name is ignored.
            if (ListenContextEnabled && parameterName.Equals(OfferService.FieldNameProductID))
            {
                _currentProductID = value;
                if (OnParametersChanged != null)
                {
                    OnParametersChanged(this, new EventArgs());
                }
            }
        }

        //! Пропуск зачитывания 
        public void Skip()
        {
            RaiseSkipEvent();
        }

        //! Зачитывание выбранного значения подсказке 
        public void Suggest()
        {
            RaiseSelectEvent();
        }

        //! Возникает при нажатии на кнопку выбора 
        protected override void RaiseSelectEvent()
        {
            if (listView1.SelectedIndices.Count > 0)
            {
                // Only the first selected row counts. Its row ID, taken from _lst at the same
                // index, is sent under SuggestKey, and with nothing selected neither event fires.
                ResponsableGingerContextEventArgs e = new ResponsableGingerContextEventArgs(new GingerContext(SuggestKey, _lst[listView1.SelectedIndices[0]].GetRowID()));
                OnSuggest?.Invoke(this, e);
                // Result, Response and ResponseLevel are read after OnSuggest returns, so whatever
                // a handler stored in e is forwarded through OnGetResponse.
                ResponseEventArgs e2 = new ResponseEventArgs(e.Result, e.Response, e.ResponseLevel);
                OnGetResponse?.Invoke(this, e2);
            }
        }

        //! Возникает при нажатии на кнопку пропуска подсказки
        protected override void RaiseSkipEvent()
        {
            OnSkip?.Invoke(this, new EventArgs());
        }
    }
}
