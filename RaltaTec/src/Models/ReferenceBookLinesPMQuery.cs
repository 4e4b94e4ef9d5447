using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{

    /// <summary>
    /// Класс является справочником линий одного выбранного бренда
    /// </summary>
    [ConfigDisplayName("Линии PM по бренду - справочник")]
    public class ReferenceBookLinesPMQuery : IReferenceBook
    {
        #region data
        private List<LinePM> _list = new List<LinePM>();
        private ConfigReferenceBook _config;
        private ConditionCheckerSet _conditionManager = new ConditionCheckerSet();
        private long _currentBrandID = 0;
        /// <summary>
        /// Получить линию
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private LinePM getLine(int index)
        {
            if (index < 0 || index >= _list.Count)
                return null;
            return _list[index];
        }
        #endregion
        #region properties

        /// <summary>
        /// Имя поля, используемое для получения бренда из контекста
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("BrandPMID")]
        public string BrandPMIDFieldName
        {
            get;
            set;
        }

        /// <summary>
        /// Сервис для линий
        /// </summary>
        public ParfumService ParfService { get; private set; }


        #endregion
        #region interface IReferenceBook
        /// <summary>
        /// Вернуть линию по индексу
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IReferenceItem this[int index]
        {
            get { return new LinesPMReferenceItem(this, _list[index]); }
        }

        /// <summary>
        /// Набор данных для отображения.
        /// Справочник не требует промежуточной обработки - выводит линии из коллекции бренда.
        /// </summary>
        public string DisplayMember
        {
            get { return "ItemName"; }
        }

        /// <summary>
        /// Имя поля ключа
        /// </summary>
        public string KeyMember
        {
            get { return "ItemID"; }
        }

        /// <summary>
        /// Требуется контекст
        /// </summary>
        public bool ContextRequied
        {
            get { return true; }
        }

        /// <summary>
        /// Словарь всегда актуален
        /// </summary>
        public bool KeepActual
        {
            get { return true; }
        }

        /// <summary>
        /// Нет, это список
        /// </summary>
        public bool IsTree
        {
            get { return false; }
        }

        /// <summary>
        /// Нет, сам словарь не является дочерним
        /// </summary>
        public bool IsChild
        {
            get { return false; }
        }

        /// <summary>
        /// Не позволяет использовать свою фильтрацию
        /// </summary>
        public bool FilterAllowed
        {
            get { return false; }
        }
        /// <summary>
        /// Всегда используем entity (не наш случай)
        /// </summary>
        public bool UseEnityManagerForSelectedItem
        {
            get { return true; }
        }

        /// <summary>
        /// Уникальный идентификатор конфигурации
        /// </summary>
        public int ConfigID
        {
            get
            {
                return _config?.ID ?? 0;
            }
        }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerCore.GingerAppManager AppManager { get; private set; }


        /// <summary>
        /// Линии PM крутить нельзя
        /// </summary>
        public bool AllowAdd
        {
            get { return false; }
        }
        /// <summary>
        /// Линии PM крутить нельзя
        /// </summary>
        public bool AllowUpdate
        {
            get { return false; }
        }
        /// <summary>
        /// Линии PM крутить нельзя
        /// </summary>
        public bool AllowRemove
        {
            get { return false; }
        }
        /// <summary>
        /// Поля данных.
        /// </summary>
        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        /// <summary>
        /// В том виде, в котором здесь реализуется грид, расчетные поля не реализуются
        /// </summary>
        public GingerCore.ITotalCalculator TotalCalculator
        {
            get { return null; }
        }

        /// <summary>
        /// Менеджер условий.
        /// </summary>
        public ConditionCheckerSet ConditionManager
        {
            get { return _conditionManager; }
        }

        /// <summary>
        /// В этом классе нет глобального контекста
        /// </summary>
        public bool GlobalContextExists
        {
            get { return false; }
        }

        /// <summary>
        /// В этом даннвм объекте редактирование не требуется - он пассивный
        /// </summary>
        public bool IsEditable
        {
            get { return false; }
        }

        /// <summary>
        /// Объект является просто списком, он должен поддерживать обновление
        /// </summary>
        public bool IsRefreshable
        {
            get { return true; }
        }

        /// <summary>
        /// Количество элементов в коллекции
        /// </summary>
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Событие изменения коллекции
        /// </summary>
        public event System.EventHandler ObjectsListChanged;
        #endregion
        #region interface IReferenceBook
        /// <summary>
        /// Перезагрузить для заданного контекста
        /// </summary>
        /// <param name="selectContext"></param>
        /// <returns></returns>
        private bool reloadLines(GingerContext selectContext)
        {
            _currentBrandID = 0;            // Текущий идентификатор бренда по которому загружен список
            _list.Clear();
            if (selectContext == null)
            {
                RaiseListChanged();
                return false;
            }
            if (!selectContext.Contains(BrandPMIDFieldName))
            {
                // Контекст не содержит источника запроса!!!
                AppManager.SendPopupMessage($"Контекст должен содержать {BrandPMIDFieldName} определенное в настройках сервиса", "Ошибка конфигурации", MessageLevel.Error);
                RaiseListChanged();
                return false;
            }
            _currentBrandID = ValueUtils.ValueAsLong(selectContext[BrandPMIDFieldName], 0);
            _list.AddRange(ParfService.GetZenlaToLines(_currentBrandID));
            RaiseListChanged();
            return true;
        }

        /// <summary>
        /// Получить контекст для указанного контекста
        /// </summary>
        /// <param name="selectContext"></param>
        public void ApplyContext(GingerContext selectContext)
        {
            reloadLines(selectContext);
        }

        /// <summary>
        /// Вернуть <c>True</c> , если запись с указанным индексом содержит заданную строку
        /// </summary>
        /// <param name="index">Индекс данных, которые надо оценить</param>
        /// <param name="pattern">Образец для поиска (подстрока)</param>
        /// <param name="allFields">Выполнить поиск на подстроку по всем полям, а не только по отображаемому</param>
        /// <returns></returns>
        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            string name = getLine(index)?.ItemName;
            if (name == null || pattern == null)
                return false;
            return name.Contains(pattern, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Очистка
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Добавление новой записи. Для списка бредов недопустимо
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            return -1;
        }

        /// <summary>
        /// Обновление записей по заданному контексту
        /// </summary>
        /// <param name="context">Контекст для обновления</param>
        /// <returns></returns>
        public bool ExecuteRefresh(GingerContext context = null)
        {
            return reloadLines(context);
        }

        /// <summary>
        /// Обновление данных в коллекции
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            // При обновлении мы просто перечитываем линии бренда по бренду указанному
            _list.Clear();
            _list.AddRange(ParfService.GetZenlaToLines(_currentBrandID));
            RaiseListChanged();
            return true;
        }

        /// <summary>
        /// Удаление записи
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public bool ExecuteRemove(int rowIndex)
        {
            return false;
        }

        /// <summary>
        /// Удаление записи
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }

        /// <summary>
        /// Обновление записи
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }
        /// <summary>
        /// Вернуть индекс строки, начиная с которой отображаемое поле начинается с указанного значения
        /// </summary>
        /// <param name="pattern">Текст для поиска</param>
        /// <param name="contains">Искать не в начале, а в любом месте строки</param>
        /// <param name="allFields">По всем полям данных, а не только по выбранным как отображаемые</param>
        /// <returns></returns>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < _list.Count; ++i)
            {
                if (contains && _list[i].ItemName.Contains(pattern, StringComparison.InvariantCultureIgnoreCase))
                    return i;
                if (_list[i].ItemName.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Вернуть массив идентификаторов типов справочников с которыми данный справочник можно совместно использовать
        /// </summary>
        /// <returns></returns>
        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        /// <summary>
        /// Не требуется для этого списка
        /// </summary>
        /// <returns></returns>
        public string[] GetAddedPropertyNames()
        {
            return new string[0];
        }

        /// <summary>
        /// Вернуть компаратор для сортировки данных
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IComparer<IReferenceItem> GetComparer()
        {
            return new ReferenceItemSortComparer();
        }

        /// <summary>
        /// Создание контекста на указанной строке
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            return new GingerContext(getLine(rowIndex));
        }
        /// <summary>
        /// Вернуть поле данных по имени
        /// </summary>
        /// <param name="dataProperty"></param>
        /// <returns></returns>
        public DataField GetDataField(string dataProperty)
        {
            return this.DataFields.Find(dataProperty);
        }

        /// <summary>
        /// Вернуть набор имен полей
        /// </summary>
        /// <param name="appManager"></param>
        /// <returns></returns>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }
        /// <summary>
        /// Вернуть внешний контроллер словаря
        /// </summary>
        /// <returns></returns>
        public object GetDataSourceController()
        {
            return null;
        }

        /// <summary>
        /// Получить описание компонента
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return _config?.Description ?? String.Empty;
        }

        /// <summary>
        /// Получить отображаемое имя компонента
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? String.Empty;
        }

        /// <summary>
        /// Вернуть менеджер сущности для указанного элемента перечня
        /// </summary>
        /// <returns></returns>
        public IEntityManager GetEntityManager()
        {
            return AppManager.GetEntityManager(_config.EntityInfoID);
        }
        /// <summary>
        /// Вернуть поля данных, которые могут использоваться в 
        /// выражениях условий формата, отображаемых в этом списке
        /// Если массив пуст - условия в этом списке не применяются
        /// <br/>Выбирают все поля данных, помеченные как используемые выражениями формата
        /// </summary>
        /// <returns></returns>
        public DataField[] GetFormatConditionFields()
        {
            List<DataField> fields = new List<DataField>();
            foreach (var df in DataFields)
            {
                if (df.IsCondition)
                {
                    fields.Add(df);
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// Получить глобальный контекст для указанной строки
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(AppManager);
        }

        /// <summary>
        /// Получить ключ на строке
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetKey(int rowIndex)
        {
            return getLine(rowIndex)?.ItemID ?? 0;
        }
        /// <summary>
        /// Вернуть объект на строке
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetObject(int rowIndex)
        {
            return getLine(rowIndex);
        }
        /// <summary>
        /// Вернуть конфигурацияю объекта
        /// </summary>
        /// <returns></returns>
        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        /// <summary>
        /// Вернуть индекс картинки
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return -1;
        }

        /// <summary>
        /// Вернуть значение по имени
        /// </summary>
        /// <param name="dataPropertyName"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            return getLine(rowIndex)?.GetValue(dataPropertyName);
        }

        /// <summary>
        /// Вернуть значение на строке в указанном поле
        /// </summary>
        /// <param name="df"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetValue(DataField df, int rowIndex)
        {
            return getLine(rowIndex)?.GetValue(df);
        }

        /// <summary>
        /// Не требуется - объект нередактируемый
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        /// <summary>
        /// Не требуется - объект нередактируемый
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        /// <summary>
        /// Индекс ключа
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int IndexOf(object key)
        {
            long lineID = ValueUtils.ValueAsLong(key, -1);
            if (lineID < 0)
                return -1;
            for (int i = 0; i < _list.Count; ++i)
            {
                if (_list[i].ItemID == lineID)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Получить отображаемое имя по ключу
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            int index = IndexOf(keyValue);
            if (index < 0)
            {
                displayName = keyValue?.ToString() ?? string.Empty;
                return false;
            }
            displayName = _list[index].ItemName;
            return true;
        }

        /// <summary>
        /// Генерация события это создание объекта
        /// </summary>
        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Release()
        {
            _list.Clear();
        }
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigReferenceBook;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);

            ParfService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (ParfService == null)
            {
                AppManager.SendConfigurationError("Не найден сервис парфюмерии");
                return false;
            }
            DataFields = new DataFieldSet(AppManager);
            DataFields.RetrieveType(typeof(LinePM));
            return true;
        }
        /// <summary>
        /// Для не редактируемого представления не требуется
        /// </summary>
        /// <param name="value"></param>
        /// <param name="rowIndex"></param>
        /// <param name="dataProperty"></param>
        /// <returns></returns>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        #endregion
    }
}
