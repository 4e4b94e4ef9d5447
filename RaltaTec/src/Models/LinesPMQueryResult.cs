using System;
using System.Collections.Generic;
using System.Reflection;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    [ConfigDisplayName("Линии PM - коллекция")]
    [ConfigDescription("Компонент для отображения запроса линий по бренду в стандартном браузере данных. Не фильтруемая!!!")]
    public class LinesPMQueryResult : IGingerDataObjectsCollection
    {
        #region propertyes
        /// <summary>
        /// Линии бренда по которому построена коллекция
        /// </summary>
        private LinesPMQuery _linesQuery;
        /// <summary>
        /// Конфигурация элемента 
        /// </summary>
        private ConfigGingerComponent _config;
        /// <summary>
        /// Количество записей в коллекции
        /// </summary>
        public int Count
        {
            get
            {
                return _linesQuery?.Count ?? 0;
            }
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
        /// Менеджер приложения. Через него содержит все остальные компоненты
        /// </summary>
        public GingerCore.GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Запрос, на котором построен грид
        /// </summary>
        public LinesPMQuery Query
        {
            get { return _linesQuery; }
        }
        #endregion
        #region interface IGingerDataObjectsCollection
        /// <summary>
        /// Нельзя добавить новую запись в не фильтруемое представление
        /// </summary>
        public bool AllowAdd
        {
            get { return false; }
        }
        /// <summary>
        /// Нельзя обновить запись в не фильтруемом представлении
        /// </summary>
        public bool AllowUpdate
        {
            get { return false; }
        }
        /// <summary>
        /// Нельзя удалить записьв не фильтруемом представлении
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
        /// В этом гриде нет правил форматирования
        /// </summary>
        public ConditionCheckerSet ConditionManager
        {
            get { return null; }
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
        /// Генерация события изменения объекта
        /// </summary>
        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Освобождение ресурсов объекта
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
        /// Обновление записи
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            LinePM item = GetObject(rowIndex) as LinePM;
            if (item == null)
                return false;
            ParfumService service = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (service != null)
            {
                service.ResetZenlaToLine(item);
                return true;
            }
            return false;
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

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        /// <summary>
        /// Создание контекста на указанной строке
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _linesQuery.Count)
                return GingerContext.Empty();
            return new GingerContext(_linesQuery[rowIndex]);
        }
        /// <summary>
        /// Описать поля данных (DataFields)
        /// </summary>
        /// <param name="appManager"></param>
        /// <returns></returns>
        public DataFieldSet GetDataFieldSet(GingerCore.GingerAppManager appManager)
        {
            if (DataFields == null)
            {
                DataFields = new DataFieldSet(appManager);
                PropertyInfo[] fields = typeof(LinePM).GetProperties();
                for (int i = 0; i < fields.Length; ++i)
                {
                    DataField df = appManager.CreateDataField(fields[i], null);
                    DataFields.Add(df);
                }
            }
            return DataFields;
        }
        /// <summary>
        /// Получить описание компонента
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        /// <summary>
        /// Получить отображаемое имя компонента
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// Вернуть пустой массив. В компоненте не требующем редактирования условное форматирование неинтересно
        /// </summary>
        /// <returns></returns>
        public DataField[] GetFormatConditionFields()
        {
            return new DataField[0];
        }

        /// <summary>
        /// Глобального контекста не существует
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return null;
        }

        /// <summary>
        /// Получить ключ на строке
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetKey(int rowIndex)
        {
            return _linesQuery[rowIndex].id;
        }

        /// <summary>
        /// Получить конфигурацию владельца
        /// </summary>
        /// <returns></returns>
        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        /// <summary>
        /// Вернуть значение по имени
        /// </summary>
        /// <param name="dataPropertyName"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _linesQuery.Count)
                return null;
            PropertyInfo pi = _linesQuery[rowIndex].GetType().GetProperty(dataPropertyName);
            return pi?.GetValue(_linesQuery[rowIndex]);
        }

        /// <summary>
        /// Вернуть значение на строке в указанном поле
        /// </summary>
        /// <param name="df"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetValue(DataField df, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _linesQuery.Count)
                return null;
            return _linesQuery[rowIndex].GetValue(df);
        }

        /// <summary>
        /// Вернуть значение на строке
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _linesQuery.Count)
                return null;
            return _linesQuery[rowIndex];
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
            foreach(LinePM l in _linesQuery)
            {
                if (l.id.Equals(key))
                    return _linesQuery.IndexOf(l);
            }
            return -1;
        }

        /// <summary>
        /// Генерация события это создание объекта
        /// </summary>
        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Release()
        {
            _linesQuery?.Clear();
            if (AppManager != null)
            {
                AppManager = null;
            }
        }
        /// <summary>
        /// Иницализация
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetAppManager(GingerCore.GingerAppManager value, GingerCore.Config.ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
                return false;
            _config.GetExtendedConfigProperties().Apply(this);
            _linesQuery = new LinesPMQuery(AppManager.GetService(typeof(ParfumService)) as ParfumService);
            GetDataFieldSet(AppManager);
            return true;
        }

        /// <summary>
        /// Выполнить специальный запрос
        /// </summary>
        /// <param name="brandID">Код бренда</param>
        public void ExecuteQuery(int brandID)
        {
            _linesQuery.Load(brandID);
            RaiseListChanged();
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

        /// <summary>
        /// Вернуть список линий
        /// </summary>
        /// <returns></returns>
        public List<IGingerItem> GetList()
        {
            List<IGingerItem> result = new List<IGingerItem>();
            foreach (LinePM line in _linesQuery)
            {
                result.Add(line);
            }
            return result;
        }
        /// <summary>
        /// Нативные названия полей
        /// </summary>
        /// <returns></returns>
        public NativeInfoColumn[] GetNativeInfoColumns()
        {
            List<NativeInfoColumn> list = new List<NativeInfoColumn>();
            foreach (PropertyInfo pi in typeof(LinePM).GetProperties())
            {
                list.Add(new NativeInfoColumn(pi));
            }
            return list.ToArray();
        }
        #endregion
    }
}
