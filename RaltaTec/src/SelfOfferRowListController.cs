using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RaltaTec
{
    /// <summary>
    /// Класс взаимодействия с базой данных для строк предложения
    /// </summary>
    public class SelfOfferRowListController : SelfOfferRowList, IChildDataListController
    {
        /// <summary>
        /// Экземпляр класса конфигурирования
        /// </summary>
        private ConfigDataListController _config;

        /// <summary>
        /// Закрепленный документ
        /// </summary>
        private SelfOfferDocument _document;

        /// <summary>
        /// ID-команды выборки
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Select)]
        public int SelectCommandID { get; set; }

        /// <summary>
        /// ID-команды удаления
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Delete)]
        public int DeleteCommandID { get; set; }

        /// <summary>
        /// ID-данных настройки полей данных
        /// </summary>
        [Configurable(typeof(ConfigDataField))]
        public string ConfigDataFieldsID { get; set; }

        /// <summary>
        /// Экземпляр класса конфигурирования
        /// </summary>
        public ConfigDataListController Configuration
        {
            get { return _config; }
        }

        /// <summary>
        /// Изменялся ли контент родительского документа
        /// </summary>
        public bool ReloadOnParentContentChanged
        {
            get { return true; }
        }

        /// <summary>
        /// Родительский контроллер
        /// </summary>
        public IDataSingleController ParentController
        {
            get { return _document; }
            set
            {
                _document = value as SelfOfferDocument;
                if (_document != null)
                {
                    _selectContext.Join(_document.ValuesController.GetContext(), true);
                }
            }
        }

        /// <summary>
        /// Видимость
        /// </summary>
        public bool Visible
        {
            get { return false; }
        }

        /// <summary>
        /// Имя поля ключа
        /// </summary>
        public string KeyFieldName
        {
            get { return "RowID"; }
        }

        /// <summary>
        /// Модель загрузки данных
        /// </summary>
        public DataLoadModel LoadModel
        {
            get { return DataLoadModel.Managed; }
        }

        /// <summary>
        /// Контекст выборки
        /// </summary>
        public GingerContext SelectContext
        {
            get { return _selectContext; }
        }

        /// <summary>
        /// Набор команд
        /// </summary>
        public ConfigCommandSet CommandsSet { get; private set; }

        /// <summary>
        /// Разрешено ли добавление записей
        /// </summary>
        public bool AllowAdd
        {
            get { return false; }
        }

        /// <summary>
        /// Разрешено ли обновление записей
        /// </summary>
        public bool AllowUpdate
        {
            get { return false; }
        }
        /// <summary>
        /// Разрешено ли удаление записей
        /// </summary>
        public bool AllowDelete
        {
            get { return CommandsSet.AllowDelete; }
        }

        /// <summary>
        /// Набор полей данных
        /// </summary>
        public DataFieldSet DataFields { get; private set; }

        /// <summary>
        /// Получен ли список полей данных
        /// </summary>
        public bool ListenMapped { get; private set; }

        /// <summary>
        /// ID-конфигурирования
        /// </summary>
        public int ConfigID
        {
            get { return _config.ID; }
        }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Загружены ли данные
        /// </summary>
        public bool DataLoaded { get; private set; }

        /// <summary>
        /// Обработчик событий добавления записи в хранилище данных
        /// </summary>
        public event EventHandler ListenCollectionAdd;

        /// <summary>
        /// Обработчик событий удаления записи из хранилища данных
        /// </summary>
        public event EventHandler ListenCollectionRemoved;

        /// <summary>
        /// Обработчик событий изменения источника данных
        /// </summary>
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Добавить запись в хранилище данных
        /// </summary>
        /// <param name="context">Контекст добавления</param>
        /// <returns>Всегда null</returns>
        public IGingerData Add(GingerContext context)
        {
            return null;
        }

        /// <summary>
        /// Возбуждает событие DataSourceChanged
        /// </summary>
        public void RaiseDataSourceChanged()
        {
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this, new DataControllerEventArgs(this));
            }
        }

        /// <summary>
        /// Добавляет коллекцию в список слушателей
        /// </summary>
        /// <param name="collection">Коллекция данных</param>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_listenersList.Contains(collection))
            {
                _listenersList.Add(collection);
                if (ListenCollectionAdd != null)
                {
                    ListenCollectionAdd(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Создать представление имеющихся данных
        /// </summary>
        /// <returns>Всегда null</returns>
        public IGingerDataObjectsCollection CreateView()
        {
            return null;
        }

        /// <summary>
        /// Удалить запись с хранилища данных
        /// </summary>
        /// <param name="context">Контекст удаления</param>
        /// <returns>true в случае успешного удаления, в противном случае - false</returns>
        public bool Delete(GingerContext context)
        {
            if (!CommandsSet.AllowDelete)
            {
                return false;
            }
            if (context.Contains(KeyFieldName))
            {
                int index = ValueUtils.ValueAsInteger(context[KeyFieldName], 0);
                if (index > 0)
                {
                    return AppManager.ExecuteCommand(CommandsSet.DeleteCommand, new GingerContext(KeyFieldName, index));
                }
            }
            return false;
        }

        /// <summary>
        /// Освободить память
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Получить конфигурирование
        /// </summary>
        /// <returns>Экземпляр ConfigItem</returns>
        public ConfigItem GetConfiguration()
        {
            return _config;
        }

        /// <summary>
        /// Получить набор полей данных для добавления
        /// </summary>
        /// <returns>Экземпляр DataFieldSet</returns>
        public DataFieldSet GetDataFieldsForAdd()
        {
            return new DataFieldSet(AppManager);
        }

        /// <summary>
        /// Получить набор полей данных для редактирования
        /// </summary>
        /// <returns>Экземпляр DataFieldSet</returns>
        public DataFieldSet GetDataFieldsForEdit()
        {
            return new DataFieldSet(AppManager);
        }

        /// <summary>
        /// Получить набор полей данных для импорта
        /// </summary>
        /// <returns>Экземпляр DataFieldSet</returns>
        public DataFieldSet GetDataFieldsForImport()
        {
            return new DataFieldSet(AppManager);
        }

        /// <summary>
        /// Получить описание компонента
        /// </summary>
        /// <returns>Описание компонента</returns>
        public string GetDescription()
        {
            return _config.Description;
        }

        /// <summary>
        /// Получить отображаемое имя компонента
        /// </summary>
        /// <returns>Отображаемое имя компонента</returns>
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Получить элемент по индексу
        /// </summary>
        /// <param name="index">Индекс элемента</param>
        /// <returns>Экземпляр IGingerData, в случае ошибки - null</returns>
        public IGingerData GetItem(int index)
        {
            if (index < 0 || index >= Count)
            {
                return null;
            }
            return this[index];
        }

        /// <summary>
        /// Получить все элементы
        /// </summary>
        /// <returns>Список элементов</returns>
        public IGingerData[] GetItems()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Получить количество записей прослушивателей коллекции
        /// </summary>
        /// <returns>Целое число</returns>
        public int GetListenCollectionCount()
        {
            return _listenersList.Count;
        }

        /// <summary>
        /// Импортировать данные
        /// </summary>
        /// <param name="sourceTable">Исходная таблица с данными</param>
        public void Import(DataTable sourceTable)
        {
        }

        /// <summary>
        /// Удалить коллекцию из списка прослушивателей
        /// </summary>
        /// <param name="collection">Коллекция данных</param>
        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_listenersList.Contains(collection))
            {
                _listenersList.Remove(collection);
                if (ListenCollectionRemoved != null)
                {
                    ListenCollectionRemoved(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Метод, устанавливающий менеджер приложения
        /// </summary>
        /// <param name="value">Менеджер приложения</param>
        /// <param name="config">Конфигурация</param>
        /// <returns>true в случае успешной установки, в противном случае - false</returns>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigDataListController;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            CommandsSet = new ConfigCommandSet(this);
            CommandsSet.SelectCommand = AppManager.ConfigManager.Commands.Find(SelectCommandID);
            CommandsSet.DeleteCommand = AppManager.ConfigManager.Commands.Find(DeleteCommandID);

            ConfigDataFieldSet fsConfig = new ConfigDataFieldSet(ConfigDataFieldsID, "ConfigDataFieldsID", _config);
            DataFields = new DataFieldSet(AppManager);
            DataFields.RetrieveConfig(fsConfig);
            DataFields.UpdateFromType(typeof(SelfOfferRow));

            return true;
        }

        /// <summary>
        /// Установить получен ли список полей данных 
        /// </summary>
        /// <param name="value">Получен ли список полей данных</param>
        public void SetListenMapped(bool value)
        {
            ListenMapped = value;
        }

        /// <summary>
        /// Установить значение ячейки с индексом элемента с индексом поля данных
        /// </summary>
        /// <param name="value">Новое значение</param>
        /// <param name="rowIndex">Индекс элемента</param>
        /// <param name="dataProperty">Имя поля данных</param>
        /// <returns>Всегда false</returns>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        /// <summary>
        /// Получить индекс записи
        /// </summary>
        /// <param name="item">Элемент данных</param>
        /// <returns>Индекс записи</returns>
        public int IndexOf(IGingerData item)
        {
            if (item is SelfOfferRow)
            {
                SelfOfferRow row = (SelfOfferRow)item;
                return base.IndexOf(row);
            }
            throw new InvalidCastException("Элемент не является SelfOfferRow");
        }

        /// <summary>
        /// Найти индекс по ключу
        /// </summary>
        /// <param name="key">Ключ поиска</param>
        /// <param name="index">Возвращаемый индекс</param>
        /// <returns>true в случае успешного нахождения, в противном случае - false</returns>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            index = -1;
            for (int num = 0; num < Count; num++)
            {
                if (this[num].RowID.Equals(key))
                {
                    index = num;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получить значения по индексу элемента со свойства объекта
        /// </summary>
        /// <param name="index">Индекс элемента</param>
        /// <param name="dataProperty">Имя свойства</param>
        /// <returns>Экземпляр object со значением свойства</returns>
        public object GetValue(int index, string dataProperty)
        {
            return GetItem(index)?.GetType().GetProperty(dataProperty)?.GetValue(GetItem(index));
        }

        /// <summary>
        /// Обновить запись (не поддерживается)
        /// </summary>
        /// <returns>Всегда false</returns>
        public bool Update(GingerContext context)
        {
            return false;
        }

        /// <summary>
        /// Список только для чтения: добавление и обновление не разрешены
        /// </summary>
        public bool IsReadOnly()
        {
            return true;
        }

        /// <summary>
        /// Список и так только для чтения
        /// </summary>
        public void SetReadOnly()
        {
        }

        /// <summary>
        /// Загрузить строки командой выборки в контексте документа
        /// </summary>
        /// <returns>true в случае успешной загрузки</returns>
        public bool LoadData()
        {
            DataLoaded = false;
            Clear();
            DataTable table = AppManager.ExecuteSelectCommand(CommandsSet.SelectCommand, _selectContext);
            if (table == null)
            {
                return false;
            }
            foreach (DataRow dataRow in table.Rows)
            {
                SelfOfferRow row = new SelfOfferRow(this);
                row.LoadProperties(dataRow);
                Add(row);
            }
            table.Dispose();
            DataLoaded = true;
            RaiseDataSourceChanged();
            return true;
        }

        /// <summary>
        /// Сохранять нечего: строки записывает SelfOfferDBWriter
        /// </summary>
        public bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Список слушателей
        /// </summary>
        private List<IGingerDataObjectsCollection> _listenersList = new List<IGingerDataObjectsCollection>();

        /// <summary>
        /// Контекст выборки
        /// </summary>
        private GingerContext _selectContext = new GingerContext();
    }
}
