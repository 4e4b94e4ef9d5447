using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using GingerCore.Config;
using GingerCore.Data;
using GingerCore.Repository;
using GingerCore.Semantic;

namespace GingerCore.ZenlaTo
{
    /// <summary>
    /// Класс предоставляет доступ на доступ спискам(реестрам) предложений. На вход получает параметры доступа к
    /// команде выборки предложений, возвращаемым которой является список предложений.
    /// </summary>
    public class OfferDataObjectList : List<GingerOfferRow>, IDataListController
    {
        GingerContext _selectContext = new GingerContext();
        LexemToIdTranslator _lexemTranslator = new LexemToIdTranslator();

        SemanticServiceBase _semanticService;

        /// <summary>
        /// Если тру, то в конфигурации команды выборки есть предложение WHERE
        /// </summary>
        bool _lexemTranslatorAndRequied = false;

        //Коллекция представлений
        // которые следят за изменениями в этом списке 
        List<IGingerDataObjectsCollection> _listenList = new List<IGingerDataObjectsCollection>();
        //Словарь ключей объеков со списком
        Dictionary<int, int> _keyPositionDict = new Dictionary<int, int>();
        
        /// <summary>
        /// Возвращает индекс объекта в списке по идентификатору。
        /// </summary>
        int GetIndexOfRowID(int rowID)
        {
            if (_keyPositionDict.ContainsKey(rowID))
            {
                return _keyPositionDict[rowID];
            }
            foreach (GingerOfferRow row in this)
            {
                if (row.RowID == rowID)
                {
                    return IndexOf(row);
                }
            }
            return -1;
        }
        private void RaiseDataSourceChanged()
        {
            if (DataSourceChanged != null)
            {
                DataSourceChanged(this, new DataControllerEventArgs(this));
            }
        }
        #region Configuration

        /// <summary>
        /// Конфигурация сервиса семантики
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(SemanticServiceBase))]
        public int SemanticServiceID { get; set; }

        /// <summary>
        /// Конфигурация команды перевода лексем в идентификаторы
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        public int LexemTranslatorSelectCommandID { get; set; }
        /// <summary>
        /// Имя колонки со значениями лексема
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("Lexem")]
        public string FieldLexemInTranslator { get; set; }
        /// <summary>
        /// Имя колонки со значениями идентификаторов лексем
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("LexemID")]
        public string FieldLexemIDInTranslator { get; set; }
        /// <summary>
        /// Имя колонки со значениями идентификаторов объекта
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("OfferRowID")]
        public string FielOfferIDInTranslator { get; set; }
        /// <summary>
        /// Конфигурация команды выборки строки
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.selectRow)]
        public int SelectRowCommandID { get; set; }
        /// <summary>
        /// Конфигурация команды вставки объекта
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.insert)]
        public int InsertCommandID { get; set; }
        /// <summary>
        /// Конфигурация команды обновления объекта
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.update)]
        public int UpdateCommandID { get; set; }
        /// <summary>
        ///  Конфигурация команды удаления объекта
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.delete)]
        public int DeleteCommandID { get; set; }
        /// <summary>
        /// Имя колонки с идентификатором объектов
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("RowID")]
        public string FieldRowID { get; set; }
        /// <summary>
        /// Имя колонки с идентификатором объекта, на который сылается объект (родительский объект)
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("NativeID")]
        public string FieldNativeID { get; set; }
        /// <summary>
        /// Имя колонки с лексемой продукта на языке отрпвителя
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("NativeName")]
        public string FieldNativeName { get; set; }
        /// <summary>
        /// Имя колонки с ценой продукта на языке отправителя (в валюте отпрвителя)
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("NativePrice")]
        public string FieldNativePrice { get; set; }

        public ConfigDataListController Configuration
        {
            get;
            private set;
        }

        #endregion

        public string KeyFieldName
        {
            get
            {
                return Configuration.KeyFieldName;
            }
        }

        public DataLoadModel LoadModel
        {
            get
            {
                return Configuration.LoadModel;
            }
        }

        public GingerContext SelectContext
        {
            get { return _selectContext; }
        }

        /// <summary>
        /// Управляет командами
        /// </summary>
        public ConfigCommandSet CommandsSet
        {
            get;
            private set;
        }

        public bool AllowAdd
        {
            get { return CommandsSet.AllowInsert; }
        }

        public bool AllowUpdate
        {
            get { return CommandsSet.AllowUpdate; }
        }

        public bool AllowDelete
        {
            get { return CommandsSet.AllowDelete; }
        }

        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        #region Mapped List

        public bool ListenMapped
        {
            get
            {
                return _listenList.Count > 0;
            }
        }

        #endregion

        #region IAppManagerComponent members

        public int ConfigID
        {
            get
            {
                return Configuration.ID;
            }
        }

        /// <summary>
        /// Ссылка на объект app manager
        /// </summary>
        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Загружены ли данные
        /// </summary>
        public bool DataLoaded
        {
            get;
            private set;
        }

        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;
        
        /// <summary>
        /// Присоединяет список, в котором требуется уведомление об изменениях в списке
        /// </summary>
        /// <param name="collection">Присоединяемый список</param>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_listenList.Contains(collection))
            {
                _listenList.Add(collection);
                ListenCollectionAdd?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Возвращает описание списка
        /// </summary>
        public string GetDescription()
        {
            return Configuration.Description;
        }

        /// <summary>
        /// Возвращает краткое описание компонента
        /// </summary>
        public string GetDisplayName()
        {
            return Configuration.DisplayName;
        }

        /// <summary>
        /// Возвращает объект списка по индексу
        /// </summary>
        public IGingerData GetItem(int index)
        {
            return this[index];
        }

        public IGingerData[] GetItems()
        {
            IGingerData[] array = ToArray();
            return array;
        }

        public int GetListenCollectionCount()
        {
            return _listenList.Count;
        }

        /// <summary>
        /// Загружает список объектов
        /// </summary>
        public bool LoadData()
        {
            _keyPositionDict.Clear();
            DataLoaded = false;
            return DataLoaded;
        }

        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_listenList.Contains(collection))
            {
                _listenList.Remove(collection);
                ListenCollectionRemoved?.Invoke(this, new EventArgs());
            }
        }

        public bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Устанавливает параметры объекта
        /// </summary>
        /// <param name="value">Параметры менеджера объектов</param>
        /// <param name="config">Конфигурация данного объекта</param>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            Configuration = config as ConfigDataListController;
            if (Configuration == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            ConfigCommand selectCommand = AppManager.ConfigManager.Commands.Find(Configuration.SelectCommandID);
            if (selectCommand == null)
            {
                AppManager.SendConfigurationError("Не задана команда выборки предложений", Configuration);
                return false;
            }
            if (selectCommand.Method != CommandMethod.select || selectCommand.Syntax != CommandSyntax.sql)
            {
                AppManager.SendConfigurationError("Команда выборки должна быть sql запросом.", Configuration);
                return false;
            }
            Configuration.GetExtendedConfigProperties().Apply(this);
            //Сервис семантики
            _semanticService = AppManager.GetService(SemanticServiceID) as SemanticServiceBase;
            if (_semanticService == null)
            {
                AppManager.SendConfigurationError("Не задан сервис семантики", Configuration);
                return false;
            }
            IDataReader translatorReader;
            if (AppManager.ExecuteReader(out translatorReader, LexemTranslatorSelectCommandID, SelectContext))
            {
                _lexemTranslator.Load(translatorReader, FieldLexemInTranslator, FieldLexemIDInTranslator);
            }
            else
            {
                AppManager.SendConfigurationError("Не удалось загрузить транслятор лексем", Configuration);
                return false;
            }
            DataFields = new DataFieldSet(AppManager);
            DataTable table = AppManager.ExecuteSelectCommandEmpty(selectCommand);
            DataFields.RetrieveDataTable(table, false);
            DataFields.RetrieveConfig(Configuration.GetConfigDataFieldSet());
            table.Dispose();
            _lexemTranslatorAndRequied = selectCommand.CommandText.Contains(" WHERE ", StringComparison.CurrentCultureIgnoreCase);
            //настройка доступа к командам
            CommandsSet = new ConfigCommandSet(this);
            CommandsSet.SelectCommand = selectCommand;
            CommandsSet.SelectRowCommand = AppManager.ConfigManager.Commands.Find(SelectRowCommandID);
            CommandsSet.InsertCommand = AppManager.ConfigManager.Commands.Find(InsertCommandID);
            CommandsSet.UpdateCommand = AppManager.ConfigManager.Commands.Find(UpdateCommandID);
            CommandsSet.DeleteCommand = AppManager.ConfigManager.Commands.Find(DeleteCommandID);
            return true;
        }

        /// <summary>
        /// Обновляет объект
        /// </summary>
        public bool Update(GingerContext context)
        {
            if (CommandsSet.AllowUpdate)
            {
                if (AppManager.ExecuteCommand(CommandsSet.UpdateCommand, context))
                {
                    if (CommandsSet.AllowRefreshRow)
                    {

                    }
                    return true;
                }
            }
            return false;
        }

        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }
        #endregion

        #region IGingerObjectsList

        
        public int IndexOf(IGingerData item)
        {

            if (item is GingerOfferRow)
            {
                GingerOfferRow row = (GingerOfferRow)item;
                return base.IndexOf(row);
            }
            throw new InvalidCastException("Элемент не является GingerOfferRow");
        }
       
        public bool TryToFindIndexOfKey(object key,out int index)
        {
            index = -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].RowID.Equals(key))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Возвращает значение указанного свойства для объекта по индексу
        /// </summary>
        /// <param name="index">Индекс объекта</param>
        /// <param name="dataProperty">имя свойства</param>
        public object GetValue(int index, string dataProperty)
        {
            return GetItem(index)?.GetType().GetProperty(dataProperty)?.GetValue(GetItem(index));
        }
        #endregion
    }
}
