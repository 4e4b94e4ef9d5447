using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data.Common;
using System.Data;
using System.IO;
using GingerCore;
using GingerCore.Config;
using Config = GingerCore.Config;
using RaltaTec;
using RaltaTec.ZenlaToCore;
namespace RaltaTec
{
#region Document
    /// <summary>
    /// Реализация внешнего прайс-листа закрузка из готового источника БД
    /// </summary>
    public class OfferDocumentDB : DocumentController, IOfferDocument
    {
        #region tools atoms
        private readonly OfferRowsCollection _rowsList;
        private int _ratingValue;
        private bool _ratingNotFound;
        private void CheckRating()
        {
            if (string.IsNullOrWhiteSpace(FieldNameRate))
            {
                _ratingValue = 0;
                _ratingNotFound = true;
                return;
            }
            if (ValuesController.Contains(FieldNameRate))
            {
                _ratingValue = ValueUtils.ValueAsInteger(ValuesController.GetValue(FieldNameRate),0);
                _ratingNotFound = false;
            }
            else {
                _ratingValue = 0;
                _ratingNotFound = true;
            }
        }
        private int GetRating()
        {
            if (!_ratingNotFound) {
                CheckRating();
            }
            return _ratingValue;
        }

        private OfferServiceDB _service;
        private void SetService(IOfferService service)
        {
            if (service == null)
            {
                Rows.ClearFields();
                _service = null;
                return;
            }

            if (_service != null && _service.Equals(service))
            {
                return;
            }

            _service  = service as OfferServiceDB;
            if (_service == null)
            {
                Rows.ClearFields();
            }
            else
            {
                Rows.ResetDataFields(_service);
            }
        }
        private IOfferService GetService()
        {
            if (_service == null)
            {
                if (AppManager == null)
                {
                    return null;
                }
                _service = AppManager.GetService(OfferServiceID) as OfferServiceDB;
            }
            return _service;
        }

        private decimal _priceFactor;
        /// <summary>
        /// Установка коэффициента для получения цены в базовой валюте из цены в нативной валюте
        /// Полученное значение сохраняется поле _priceFactor
        /// </summary>
        private void resetPriceFactor()
        {
            if (ValuesController.Contains(FieldNamePriceFactor))
            {
                decimal d = ValuesController[FieldNamePriceFactor].ValueAsDecimal();
                if (d == decimal.Zero) d = decimal.One;

                if (ValuesController.Contains(FieldNamePriceFactorType))
                {
                    if (ValueUtils.ValueAsBool(ValuesController[FieldNamePriceFactorType].Value, true))
                    {
                        _priceFactor = decimal.One/d;
                    }
                    else
                    {
                        _priceFactor = d;
                    }
                }
                else
                {
                    _priceFactor = decimal.One / d;
                }
            }
            else
            {
                if (ValuesController.Contains("ExRate"))
                {
                    decimal rate = ValuesController["ExRate"].ValueAsDecimal();
                    _priceFactor = rate == decimal.Zero ? decimal.One : decimal.One / rate;
                }
                else
                {
                    _priceFactor = decimal.One;
                }
            }
        }
        /// <summary>
        /// Получение коэффициента для получения цены в базовой валюте из цены в нативной валюте
        /// </summary>
        /// <returns> коэффициент</returns>
        private decimal GetPriceFactor()
        {
            if (_priceFactor == decimal.Zero)
            {
                resetPriceFactor();
            }
            return _priceFactor;
        }

        /// <summary>
        /// Получение id поставщика
        /// </summary>
        /// <returns>id поставщика или 0 если id не определён</returns>
        public int GetPartnerID()
        {
            if (ValuesController.Contains(FieldNamePartnerID))
            {
                return ValuesController[FieldNamePartnerID].ValueAsInteger();
            }
            return 0;
        }
        private string GetPartnerName()
        {
            if (ValuesController.Contains(FieldNamePartnerID))
            {
                return ValuesController[FieldNamePartnerID].DisplayValue;
            }
            if (ValuesController.Contains(FieldNamePartnerName))
            {
                return ValuesController[FieldNamePartnerName].DisplayValue;
            }
            return "<нет данных>";
        }

        #region fields string values
        /// <summary>
        /// Получение строкого поля документа с учетом что могут быть незагруженные данные
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private string GetValueByFieldNameString(string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName)) return string.Empty;
            if (ValuesController.Contains(fieldName))
            {
                if (ValueUtils.IsNullOrDBNull(ValuesController[fieldName].Value))
                {
                    return string.Empty;
                }
                else
                {
                    return ValuesController[fieldName].Value.ToString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Получение целочисленного поля документа с учетом что могут быть незагруженные данные
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private int GetValueByFieldNameInt(string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName)) return 0;
            if (ValuesController.Contains(fieldName))
            {
                return ValuesController[fieldName].ValueAsInteger();
            }
            return 0;
        }
        private bool GetValueByFieldNameBool(string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName)) return false;
            if (ValuesController.Contains(fieldName))
            {
                return ValuesController[fieldName].ValueAsBoolean();
            }
            return false;
        }
        private bool SetValueByFieldName(string fieldName, object value)
        {

            if (String.IsNullOrEmpty(fieldName)) return false;
            if (ValuesController.Contains(fieldName))
            {
                ValuesController[fieldName].Value = value;
                return true;
            }
            return false;
        }
        #endregion

        private OfferSourceColumnMapper _mapper;
        /// <summary>
        /// Получение объекта - мэппера данных источников.
        /// Объект создает с учетом файла строки мэппинга из файла источника прайс-листа CSV
        /// </summary>
        /// <returns></returns>
        private OfferSourceColumnMapper GetMapper()
        {
            if (_mapper == null)
            {
                _mapper = new OfferSourceColumnMapper(Rows);
                _mapper.SetSerializeString(MappingSettings);
            }
            return _mapper;
        }

        /// <summary>
        /// мэпперы, вычитанные из xls-файла (возможен одновременный мэппинг нескольких таблиц)
        /// </summary>
        private readonly List<OfferSourceColumnMapper> _mappersList = new List<OfferSourceColumnMapper>();

        #region avarage cash
        private int _averagerID;
        private bool _useSalePrice;

        #endregion

        #endregion
        #region Events

        /// <summary>
        /// Конструктор
        /// </summary>
        public OfferDocumentDB()
        {
            _rowsList = new OfferRowsCollection(this);
            DataSourceChanged += OfferDocumentDB_DataSourceChanged;
        }
        #endregion
        #region IOffer interface
        /// <summary>
        /// Указатель на сервис. Может быть как присоединен к объекту так и установлен позже при открытии документа вне сервиса
        /// </summary>
        public IOfferService Service { get { return GetService(); } set { SetService(value); } }
        /// <summary>
        /// Список всех строк прайса
        /// </summary>
        public OfferRowsCollection Rows { get { return _rowsList; } }
        public OfferSourceColumnMapper Mapper
        {
            get { return GetMapper(); }
        }

        public OfferIndex IndexLexem
        {
            get { return _rowsList.IndexLexem; }
        }
        public IndexArticuls IndexArticul
        {
            get { return _rowsList.IndexArticul; }
        }

        public OfferSourceType SourceType
        {
            get { return OfferSourceType.database; }
        }

        /// <summary>
        /// Код партнера
        /// </summary>
        public int PartnerID { get { return GetPartnerID(); } }
        /// <summary>
        /// Название партнера
        /// </summary>
        public string PartnerName { get { return GetPartnerName(); } }
        /// <summary>
        /// Документ выключен.
        /// В БД не важно
        /// </summary>
        public bool Disabled { get; set; }
        /// <summary>
        /// Поле документа БД - исходное имя файла прайса
        /// </summary>
        public string SourceFileName
        {
            get { return GetValueByFieldNameString(FieldNameSourceFileName); }
            set { SetValueByFieldName(FieldNameSourceFileName, value); }
        }
        public string MappingSettings
        {
            get { return GetValueByFieldNameString(FieldNameMappingSetting); }
            set { SetValueByFieldName(FieldNameMappingSetting, value); }
        }
        public string MappingListSettings
        {
            get { return GetValueByFieldNameString(FieldNameMappingListSetting); }
            set { SetValueByFieldName(FieldNameMappingListSetting, value); }
        }
        public string MailDetectSettings
        {
            get { return GetValueByFieldNameString(FieldNameMailDetectSetting); }
            set { SetValueByFieldName(FieldNameMailDetectSetting, value); }
        }

        public decimal PriceFactor { get { return GetPriceFactor(); } }
        /// <summary>
        /// Рейтинг строки. Для моментального доступа в БД хранится в конфиге
        /// </summary>
        public int Rate { get { return GetRating(); } }
        public bool ExtendedSource { get { return false; } set { } }

        /// <summary>
        /// Загрузчик строк и мэппинга применяется в случае совсем отсутствующего мэппинга при обновлении колонки обработанных данных update - локальный и shared
        /// </summary>
        public OfferRowsLoaderBase LoaderSourceRows { get; set; }
        #endregion
        #region properties
        /// <summary>
        /// Убрать флаги индексации из всех товаров
        /// </summary>
        public void ClearIndex()
        {
            _rowsList.ClearIndex();
        }
        /// <summary>
        /// Очистка заказов
        /// </summary>
        public void ClearOrder()
        {
            Service.OrderManager.ClearOrder(this);
        }
        /// <summary>
        /// Получение детектора почтовых сообщений. В детектор записываются данные документа
        /// </summary>
        /// <returns></returns>
        public OfferMailDetector GetDetector()
        {
            OfferMailDetector result = new OfferMailDetector(this);
            result.SetSerializeString(MailDetectSettings);
            if(String.IsNullOrEmpty(result.MailAdress))
                result.MailAdress = Service.MailService.AdressBook.GetPartnerOrderMail(GetPartnerID());
            return result;
        }
        /// <summary>
        /// Количество заказанного товара
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public decimal GetOrdered(IOfferRow row)
        {
            return Service.OrderManager.GetOrderQuantaty(row);
        }
        /// <summary>
        /// Признак наличия заказов
        /// </summary>
        /// <returns></returns>
        public bool GetOrderExists()
        {
            return Service.OrderManager.OrderExists(this);
        }
        /// <summary>
        /// Получение списка заказаных строк
        /// </summary>
        /// <returns></returns>
        public List<IOfferRow> GetOrderedRows()
        {
            List<IOfferRow> result = new List<IOfferRow>();
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i].OrderQuantaty > 0)
                {
                    result.Add(Rows[i]);
                }
            }
            return result;
        }
        /// <summary>
        /// Получение суммы заказа в нативной валюте
        /// </summary>
        /// <returns></returns>
        public decimal GetOrderNativeSum()
        {
            if (Service == null)
            {
                return 0;
            }
            var orderManager = Service.OrderManager;
            return orderManager?.GetOrderNativeSum(this) ?? decimal.Zero;
        }
        /// <summary>
        /// Получение суммы заказа в базовой валюте
        /// </summary>
        /// <returns></returns>
        public decimal GetOrderBaseSum()
        {
            var orderManager = Service.OrderManager;
            return orderManager?.GetOrderBaseSum(this) ?? decimal.Zero;
        }

        /// <summary>
        /// Получение лексического парсера сервиса
        /// </summary>
        /// <returns></returns>
        public NameParser GetParser()
        {
            return Service.GetDefaultParser();
        }
        /// <summary>
        /// Получение пути к локальному файлу источника
        /// </summary>
        /// <returns></returns>
        public string GetSourcePath()
        {
            return SourceFileName;
        }
        /// <summary>
        /// Получение представления документа в виджетах и пикчерах
        /// </summary>
        /// <returns></returns>
        public override string GetTitleString()
        {
            return "Прайс-лист от " + GetPartnerName() + " за " + (DocumentDate).ToString("dd.MM.yy");
        }
        /// <summary>
        /// Проверка возможности удаления перед удаление из кэша
        /// </summary>
        /// <returns></returns>
        public override bool CheckBeforeDelete()
        {
            return Service.DeleteDocument(this);
        }
        /// <summary>
        /// Перенастройка детектора по документу. Новые данные сохраняются в документ, переносится расширение в файлы шаблонов
        /// </summary>
        /// <param name="result"></param>
        public void ResetDetector(OfferMailDetector result)
        {
            result.SetSerializeString(MailDetectSettings);
            if (String.IsNullOrEmpty(result.MailAdress))
            {
                if(Service.MailService == null)
                    return;

                result.MailAdress = Service.MailService.GetPartnerOrderEmail(PartnerID);
            }
            if (String.IsNullOrEmpty(result.AttachmentTemplate))
            {
                var extensions = _service.GetSupportedFileExtensions();
                StringBuilder attachment = new StringBuilder();
                for(int i=0;i< extensions.Length; i++)
                {
                    if (i > 0)
                        attachment.Append(",");
                    attachment.Append( "*");
                    attachment.Append(".");
                    attachment.Append(extensions[i]);
                }
                result.AttachmentTemplate = attachment.ToString();
            }
        }
        /// <summary>
        /// Запись кэша лексем в БД. Выполняется комманда переданная в конфигурации незвисимо от результата. Ничего не делает если функция вернула false.
        /// </summary>
        public void SaveLexemCashe()
        {
            if (SaveIndexComponentID != 0)
            {
                IGingerDocumentExecutableComponent cmp = AppManager.CreateComponent(SaveIndexComponentID) as IGingerDocumentExecutableComponent;
                if (cmp == null)
                {
                    AppManager.SendConfigurationError("Не удалось создать компонент записи кэша лексем в БД");
                    return;
                }
                cmp.SetDocument(this);
                cmp.Execute();
                if (!cmp.ExecuteResult)
                {
                    AppManager.SendMessage("Не удалось записать кэш лексем в БД", cmp.GetDisplayName(), MessageLevel.warning);
                }

            }
        }

        /// <summary>
        /// перенастройка индекса при изменении настроек парсера
        /// </summary>
        public void ResetIndex()
        {
            NameParser np = GetParser();
            _rowsList.ResetIndex(np);
        }

        /// <summary>
        /// Выборка строк по фильтрам и индексам на основе лексем. Фильтры задаются массивом значений. Значения должны быть отсортированы по размеру, кол-во слогов по убыванию.
        /// </summary>
        /// <param name="selectLexems">Массив массивов лексем которые должны быть в обрабатываемой строке один или все сразу. 0 уровень - и, первый - или</param>
        /// <param name="exceptLexems">Массив массивов лексем которые не должны быть в обрабатываемой строке один или все сразу. 0 уровень - и, первый - или</param>
        /// <returns>Список найденых строк или null</returns>
        public List<IOfferRow> SelectOfferRows(string[][] selectLexems, string[][] exceptLexems)
        {
            return _rowsList.SelectOfferRows(selectLexems, exceptLexems);
        }
        /// <summary>
        /// Выборка строк по фильтрам и индексам на основе лексем. Фильтры задаются строкой. Значения должны быть отсортированы по размеру, кол-во слогов по убыванию.
        /// По умолчанию формат тела строки поиска: [ + | - ] word [ * ] для одного; и [ + | - ](word1 word2 word2)[ * ] для массива слов
        /// </summary>
        /// <param name="template">Шаблон. Критерии и словарные статьи разделяются пробелами.  
        /// Критерии поиска: 
        ///   Слово - word, для множества слов - (word1 word2) 
        ///   Слово или слова должны присутствовать - +word. 
        ///   Слово или слова не должны присутствовать -word.
        ///   Поиск подстроки - *; - сразу после слова. В остальных случаях интерпретируется как одно из слов и игнорируется вместе с + + ( ) и (числами)    
        ///   Остальное игнорируется
        /// Пример #1:
        /// +MX390 (door rear)
        /// означает все строки должны иметь слово MX390, обязательно + и два слова "door rear"
        /// Пример #2:
        /// #eu* learfield l200
        /// Означает - слова #eu* необязательно но если есть значит должно быть *eu* - использовался запасной сепаратор - #, на равне с ним learfield l200 - два слова</param>
        /// <returns>Список найденных строк или null</returns>
        public List<IOfferRow> SelectOfferRowsWith(string template)
        {
            return _rowsList.SelectOfferRowsWith(template);
        }
        /// <summary>
        /// Запись кода документа
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetDocumentID(int value)
        {
            return false;
        }
        /// <summary>
        /// Запись количества заказанного товара.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="quant"></param>
        public void SetOrdered(IOfferRow row, decimal quant)
        {
            Service.OrderManager.AddOrderQuantaty(row, quant);
        }
        /// <summary>
        /// Обновление настроек детектора  почты - записывает настройки в БД
        /// </summary>
        /// <param name="settingString"></param>
        public void UpdateMailDetectSettings(string settingString)
        {
            if (AppManager.ExecuteInplaceEdit(_service.SaveMailDetectSettingsCommandID, DocumentID, settingString))
            {
                MailDetectSettings = settingString;
            }
        }
        /// <summary>
        /// Обновление данных по файлу источнику
        /// </summary>
        /// <param name="fileName">Имя файла источника</param>
        /// <returns></returns>
        public bool UpdateSource(string fileName)
        {
            return _service.UpdateDocumentFromFile(this, fileName);
        }
        /// <summary>
        /// Открыть диалог для замены файла источника
        /// </summary>
        /// <returns></returns>
        public bool UpdateSourceDialog()
        {
            return _service.UpdateExistOfferDocumentSource(this);
        }
        /// <summary>
        /// Получение исходного файла
        /// </summary>
        /// <returns></returns>
        public byte[] GetSourceBytes()
        {
            return _service.GetDocumentSource(this);
        }

        /// <summary>
        /// Возвращает индекс колонки цен в таблице Excel по индексу таблицу.
        /// если какой-либо экземпляр мэппинг не определен, то возвращается -1
        /// </summary>
        /// <param name="tableIndex"></param>
        /// <returns></returns>
        public int GetSourcePriceIndex(int tableIndex)
        {
            if (string.IsNullOrEmpty(MappingListSettings))
            {
                if (Mapper == null)
                    return -1;
                return Mapper.NativePrice.SourceIndex;// когда был один мэппинг
            }
            
            if (_mappersList.Count == 0)
            {
                return -1;
            }
            for (var i = 0; i < _mappersList.Count; i++)
            {
                if (_mappersList[i].SourceTableIndex == tableIndex)
                {
                    return _mappersList[i].NativePrice.SourceIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Прочитать список мэпперов из сохраненной структуры (при создании объекта, по-умолчанию, создаётся пустой)
        /// </summary>
        public void ResetMappingList()
        {
            _mappersList.Clear();
            if (String.IsNullOrEmpty(MappingListSettings))
            {
                return;
            }
            
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(MappingListSettings);

                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    OfferSourceColumnMapper mapper = new OfferSourceColumnMapper(Rows);
                    mapper.SetSerializeString(node.InnerText);
                    if (mapper.SourceTableIndex >= 0)
                    {
                        _mappersList.Add(mapper);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Service.AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.error);
            }
            
        }
        /// <summary>
        /// Перезагрузка только записей.
        /// </summary>
        /// <remarks>
        /// Данные по комиссиям и наценкам всех прайсов сбрасываются, потом каждый документ высчитывает их заново
        /// </remarks>
        public void ReloadOfferRows()
        {
            GetService();
            ClearIndex();//сброс индексов
            Rows.Clear();
            _service.LoadDocumentRowsFromDB(this);
            ResetIndex();
            //requare rows loaded
            if (_service.OrderManager != null)
            {
                _service.OrderManager.Load(this);
            }
            
        }
        /// <summary>
        /// Переинициализация данных прайса. Обновление коэффициентов комиссии и наценки.
        /// Нужно для заполнения вирт. функций
        /// </summary>
        public void ResetPriceFactorAndAverageID()
        {
            resetPriceFactor();

            if (ValuesController.Contains(FieldNameAverageID))
            {
                _averagerID = ValuesController[FieldNameAverageID].ValueAsInteger();
                _useSalePrice = true;
            }
            else
            {
                _averagerID = 0;
                _useSalePrice = false; 
            }
            
        }
        /// <summary>
        /// Установка комплекта маперов по имени xls-файла
        /// </summary>
        /// <param name="mappingCollection"></param>
        /// <param name="sourceType"></param>
        public void SetMapping(OfferSourceColumnMapperList mappingCollection, OfferSourceType sourceType)
        {
            if (sourceType == OfferSourceType.externalFileCSV)
            {
                if (mappingCollection.Count > 0)
                    MappingSettings = mappingCollection[0].GetSerializeString();
            }
            else if (sourceType == OfferSourceType.externalFileXLS)
            {
                MappingListSettings = mappingCollection.GetSerializeString();
            }
        }
        /// <summary>
        /// Проверка наличия маппинга для XLS
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool HasMapper(string fileName)
        {
            switch (OfferRowsLoaderUtil.DetectFileType(fileName))
            {
                case OfferSourceFileType.xls:
                {
                    if (GetMapping(OfferSourceType.externalFileXLS).Count > 0)
                    {
                        return true;
                    }

                    break;
                }
                case OfferSourceFileType.csv:
                {
                    if (GetMapping(OfferSourceType.externalFileCSV).Count > 0)
                    {
                        return true;
                    }

                    break;
                }
            }
            return false;
        }
        /// <summary>
        /// Получение комплекта маперов по имени xls-файла
        /// </summary>
        /// <param name="sourceType"></param>
        public OfferSourceColumnMapperList GetMapping(OfferSourceType sourceType)
        {
            OfferSourceColumnMapperList result = new OfferSourceColumnMapperList();
            if (sourceType == OfferSourceType.externalFileCSV)
            {
                if (!string.IsNullOrEmpty(MappingSettings))
                {
                    result.ReadSingle(this);
                }
                
            }
            else if (sourceType == OfferSourceType.externalFileXLS)
            {
                if (!string.IsNullOrEmpty(MappingListSettings))
                {
                    result.ReadArray(this);
                }
                else if (!string.IsNullOrEmpty(MappingSettings))
                {
                    result.ReadSingle(this);
                }
            }
            return result;
        }
        /// <summary>
        /// Перезагрузка всего. Документа и строк
        /// </summary>
        public void ReloadAll()
        {
            LoadData();
            ReloadOfferRows();
        }
        /// <summary>
        /// Выборка строк привязанных к настраданию из номенклатуры
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public List<IOfferRow> SelectOfferRowsLinked(object productID)
        {
            if (ValueUtils.IsNullOrDBNull(productID))
            {
                return new List<IOfferRow>();
            }
            return Rows.IndexProductID.Select(productID.ToString());
        }

        /// <summary>
        /// Экспорт исходного файла
        /// </summary>
        public string ExportSourceFile()
        {
            if (String.IsNullOrWhiteSpace(SourceFileName))
            {
                return string.Empty;
            }
            string Ext = Path.GetExtension(SourceFileName);
            byte[] bytes = GetSourceBytes();
            if (bytes == null)
            {
                return string.Empty;
            }
            string filter = "File (" + Ext + ")|*" + Ext;
            string path;
            if (Service.AppManager.SelectFileNameToSave(filter, out path, Ext, Path.GetFileName(SourceFileName)))
            {
                File.WriteAllBytes(path, bytes);
                ShellUtils.OpenFile(path);
                return path;
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Редактирование колонки заказа
        /// </summary>
        public void EditOrderColumnMapping()
        {
            if (!HasMapper(SourceFileName)) return;

            var mappingList = GetMapping(OfferSourceType.externalFileXLS);
            if (mappingList == null) return;

            var map = mappingList.GetTableMapper(0);
            if (map == null) return;

            if (AppManager.ExecuteEditDialog(map.ColumnOrderIndex, "Индекс колонки заказа", "Нумерация начинается с 0. Отсутствие - '-1'", out int value))
            {
                map.ColumnOrderIndex = value;
            }
            SetMapping(mappingList, OfferSourceType.externalFileXLS);
        }

        /// <summary>
        /// E-mail для отправки заказов, по-умолчанию - по коду поставщика (контроллера)
        /// </summary>
        /// <returns></returns>
        public string GetOrderMail()
        {
            if (_service == null)
            {
                return string.Empty;
            }

            if (_service.MailService == null)
            {
                return string.Empty;
            }

            var result = _service.MailService.GetPartnerOrderEmail(PartnerID);
            return string.IsNullOrWhiteSpace(result) 
                ? string.Empty 
                : result;
        }

        /// <summary>
        /// Расчитать цену со скидками по строке 
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public decimal GetSalePrice(IOfferRow row)
        {
            if (_useSalePrice)
            {
                return Service.Averages.GetPrice(_averagerID, row.Price, false);
            }
            return decimal.Zero;
        }

        public void Export(int exportComponentID)
        {
            if (AppManager.CreateComponent(exportComponentID) is ITableRequiedExecutableComponent component)
            {
                DataTable table = new DataTable();
                table.Columns.Add(Service.FieldNameNativeName, typeof(string));
                table.Columns.Add(Service.FieldNamePrice, typeof(decimal));
                for (int i = 0; i < Rows.Count; i++)
                {
                    DataRow row = table.NewRow();
                    row[0] = Rows[i].NativeName;
                    row[1] = GetSalePrice(Rows[i]);
                    table.Rows.Add(row);
                }
                table.AcceptChanges();
                component.SetTable(table);
                component.Execute();
            }
        }

        public void RunExport(string id)
        {
            if (int.TryParse(id,out var cmp))
            {
                Export(cmp);
            }
        }

        /// <summary>
        /// Кэшированные параметры мобильной выгрузки
        /// </summary>
        /// <returns></returns>
        public ExportMobileOfferSettings GetExportMobileSettings()
        {
            if (string.IsNullOrWhiteSpace(FieldNameExportMobileSettings))
            {
                return new ExportMobileOfferSettings();
            }
            if (ValuesController.Contains(FieldNameExportMobileSettings))
            {
                string sets = ValuesController[FieldNameExportMobileSettings].ValueAsString();
                ExportMobileOfferSettings ext = new ExportMobileOfferSettings();
                ext.SetSerializeString(sets);
                return ext;
            }
            return new ExportMobileOfferSettings();
        }

        /// <summary>
        /// Цена строки
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public decimal GetPrice(IOfferRow row) { return row.Price; }
        #endregion
        #region DataSingleController members
        private void OfferDocumentDB_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            ResetPriceFactorAndAverageID();
        }

        /// <summary>
        /// Загрузка данных
        /// </summary>
        public override void Reload()
        {
            DateTime dt =  DocumentDate;
            if (LoadData())
            {
                if (Rows.Count == 0 || dt != DocumentDate)
                {
                    ReloadOfferRows();
                }
            }
        }

        #endregion
        #region custom config

        /// <summary>
        /// Проверка актуальности документа: дата и количество строк сверяются с БД
        /// </summary>
        /// <returns></returns>
        public bool CheckActual()
        {
            if (AppManager.ConfigManager.Commands.Exists(CheckUpDateCommand))
            {
                if (ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(CheckUpDateCommand, ValuesController.GetContext()), -1) != 0)
                {
                    return false;
                }
            }

            if (AppManager.ConfigManager.Commands.Exists(CheckRowCountCommand))
            {
                if (ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(CheckRowCountCommand, ValuesController.GetContext()), -1) != Rows.Count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Обновление цены в строках документа
        /// </summary>
        /// <param name="sourcePrice">Источник новых цен</param>
        public void ChangeNativePrice(IOfferDocument sourcePrice)
        {
            IDataConnector DataConnectorOfUpdateNativePrice = AppManager.GetDataConnectorOfCommand(UpdateRowNativePriceCommand);
            IDbConnection connection;
            if (!AppManager.ADOGetConnection(DataConnectorOfUpdateNativePrice.ConfigID, out connection, true))
            {
                AppManager.SendMessage("Не удалось открыть соединение с БД", GetDisplayName(), MessageLevel.error);
                return;
            }

            foreach (IOfferRow row in sourcePrice.Rows)
            {
                IOfferRow targetRow = Rows.FindRow(row.NativeName);
                if (targetRow != null)
                {
                    if (AppManager.ExecuteInplaceEdit(UpdateRowNativePriceCommand, targetRow.GetRowID(), row.NativePrice, connection))
                    {
                        targetRow.NativePrice = row.NativePrice;
                    }
                }
            }

            connection.Close();
            connection.Dispose();
        }

        /// <summary>
        /// Взять цену из других прайсов
        /// </summary>
        [ConfigurableMethod("Переносит цены из источников в текущий прайс по названию товара")]
        public void UpdateNativePriceFromOthers()
        {
            if (UpdateRowNativePriceCommand == 0)
            {
                AppManager.SendConfigurationError("Не задана команда изменения цены");
                return;
            }

            int[] sources = AppManager.Settings.ReadIntegerArray(ConfigID, "OfferPriceSources");

            List<IOfferDocument> Sources = new List<IOfferDocument>();
            foreach (int id in sources)
            {
                IOfferDocument doc = Service.OfferDocuments.FindOfferDocument(id);
                if (doc != null)
                {
                    Sources.Add(doc);
                }
            }

            SelectingViewModel ViewModelToSelect = new SelectingViewModel(typeof(IOfferDocument), "PartnerName", new string[] { "DocumentDate" });
            object[] Selected;

            if (AppManager.SelectObjects(Service.OfferDocuments.ToArray(), ViewModelToSelect, out Selected, Sources.ToArray()))
            {
                List<int> ints = new List<int>();
                foreach (IOfferDocument Document in Selected)
                {
                    ChangeNativePrice(Document);
                    int id = ValueUtils.ValueAsInteger(Document.DocumentID);
                    if (id > 0) ints.Add(id);
                }
                AppManager.Settings.SaveIntegerArray(ConfigID, "OfferPriceSources", ints.ToArray());
            }
        }

        /// <summary>
        /// Команда деактивации товара
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        [PropertyDisplayNameAttribute("Команда деактивации")]
        [PropertyDescriptionAttribute("Команда для отметки строки в бд как неактивной. Параметр - код строки предложения")]
        public int CommandDeactivateOfferRow { get; set; }
        /// <summary>
        /// Индекс команды обновления цены прайса
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigCommandMethodAttribute(CommandMethod.InplaceEdit)]
        [PropertyDisplayNameAttribute("Команда изменения цены")]
        [PropertyDescriptionAttribute("Команда редактирования цены прайса")]
        public int UpdateRowNativePriceCommand { get; set; }
        /// <summary>
        /// Поле документа с рейтингом предложения
        /// </summary>
        [ConfigurableAttribute]
        [PropertyDisplayNameAttribute("Поле - рейтинг")]
        [PropertyDescriptionAttribute("Поле документа возвращающее рейтинг предложения для подбора цены")]
        public string FieldNameRate { get; set; }
        /// <summary>
        /// Указатель на сервис если прайс был открыт вне сервиса.
        /// При работе всегда запрашиваем через указатель _service - метод GetService()
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigService))]
        [PropertyDisplayNameAttribute("Сервис предложений")]
        [PropertyDescriptionAttribute("Указатель на сервис предложений если документ открывается вне его")]
        public int OfferServiceID { get; set; }
        /// <summary>
        /// Имя поля прайс-листа коэффициента цен - переносим цену в nativePrice в базовую валюту 
        /// Определяется ExRate в случае если внутренние данные отличны от 1, то цена1 = (цена0/прайс) или (цена0*коэф в зависимости от типа операции)
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - PriceFactor")]
        [GingerCore.PropertyDescription("Если не указано будет искать поле ExRate и метод пересчета - деление")]
        [Config.ConfigGetSuggestListMethod(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        [Config.ConfigOptional, Config.ConfigDisposable("")]
        public string FieldNamePriceFactor { get; set; }
        /// <summary>
        /// Имя поля прайс-листа int - или decimal - обработки FieldNameCurrenceFactor    
        /// true - nativePrice1 = (nativePrice0/FieldNameCurrenceFactor)    false - nativePrice1 = (nativePrice0 * FieldNameCurrenceFactor)    
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Метод пересчета")]
        [PropertyDescription("Название поля с булевым значением указывающим что для расчета цены надо вход цену делить на значение поля PriceFactor")]
        [Config.ConfigGetSuggestListMethod(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNamePriceFactorType { get; set; }

        /// <summary>
        /// Имя поля (кода) поставщика
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - код поставщика")]
        [Config.ConfigGetSuggestListMethod(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNamePartnerID { get; set; }
        /// <summary>
        /// Имя поля названия поставщика
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - название поставщика")]
        [Config.ConfigGetSuggestListMethod(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNamePartnerName { get; set; }
        /// <summary>
        /// Поле с именем файла источника
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - название файла источника")]
        [Config.ConfigGetSuggestListMethod(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNameSourceFileName { get;set; }
        /// <summary>
        /// Поле с мэппингом полей
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - мэппинг CSV")]
        [Config.ConfigGetSuggestListMethodAttribute(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNameMappingSetting { get; set; }
        /// <summary>
        /// Поле с мэппингом полей XLS
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - мэппинг XLS")]
        [Config.ConfigGetSuggestListMethodAttribute(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNameMappingListSetting { get; set; }
        /// <summary>
        /// Поле с настройкой детектора почты
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - детектор почты")]
        [Config.ConfigGetSuggestListMethodAttribute(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNameMailDetectSetting { get; set; }
        /// <summary>
        /// Поле с кодом настройки наценок и комиссий
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - id наценки")]
        [Config.ConfigGetSuggestListMethodAttribute(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNameAverageID { get; set; }
        /// <summary>
        /// Поле с текстом настройки мобильной выгрузки
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - настройка выгрузки в PM")]
        [Config.ConfigGetSuggestListMethodAttribute(GingerCore.Config.ConfigGetSuggestListMethodAttribute.SuggestListMethod.Standard)]
        public string FieldNameExportMobileSettings { get; set; }        
        /// <summary>
        /// Индекс компонента отвечающего за создание индекса для лексем в БД - запускается методом SaveLexenCashe вызываемым вращем после импорта строк
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigGingerComponent))]
        [SelectTypeAttribute(typeof(IGingerDocumentExecutableComponent))]
        [PropertyDisplayNameAttribute("Компонент записи кэша лексем")]
        [PropertyDescriptionAttribute("Необязательный компонент записи слов и сочетаний в таблицу БД. Вызывается методом SaveLexenCashe(). Если компонент не определен вызов метода будет БЕЗ ошибки")]
        [ConfigOptional, ConfigDisposable(0)]
        public int SaveIndexComponentID { get; set; }

        /// <summary>
        /// Индекс команды Контроля даты
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigCommandMethodAttribute(CommandMethod.Scalar)]
        [PropertyDisplayNameAttribute("Разницы даты с БД")]
        [PropertyDescriptionAttribute("Скалярная команда проверки даты в БД. 0 - идентично, любое значение - данные не совападают")]
        public int CheckUpDateCommand { get; set; }

        /// <summary>
        /// Индекс команды Контроля кол-ва строк
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigCommandMethodAttribute(CommandMethod.Scalar)]
        [PropertyDisplayNameAttribute("Количество строк в БД")]
        [PropertyDescriptionAttribute("Скалярная команда возвращает количество активных строк в БД")]
        public int CheckRowCountCommand { get; set; }
        #endregion
        /// <summary>
        /// Разрешить применение мэппинга полей во время обновлениия документа в виджете или пиктчере
        /// </summary>
        public bool AllowRuntimeMapping { get { return false; } }

        public string DisplayName
        {
            get { return GetTitleString(); }
        }

        public bool DeActivateOfferRow(IOfferRow row)
        {
            GingerContext c = new GingerContext(Service.FieldNameRowID, row.GetRowID());
            if (AppManager.ExecuteCommand(CommandDeactivateOfferRow,c)) {
                IndexLexem.RemoveOfferRow(row);
                IndexArticul.RemoveOfferRow(row);
                Rows.Remove(row);
                return true;
            }
            return false;
        }
    }
#endregion
}
