using System.Data;
using System.IO;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Экспорт заказа в прайсе из базы данных
    /// </summary>
    [ConfigDisplayName("Выгрузка заказа в прайсе из БД")]
    [ConfigDescription("Выгружает заказ в прай-листе с количеством указанным в запросе к БД")]
    public class ExportNativeOrderFromDBComponent : GingerComponentBase, IGingerDocumentExecutableComponent
    {
        GingerContext _execContext = new GingerContext();
        /// <summary>
        /// Контекст выполнения - не используется
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }
        /// <summary>
        /// Текущий документ
        /// </summary>
        public IGingerDocument Document { get; private set; }

        /// <summary>
        /// Запрос выборки заказанных записей
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteSelect)]
        public int SelectOrderRowsCommandID { get; set; }
        /// <summary>
        /// Имя поля идентификации
        /// </summary>               
        [Configurable]
        [PropertyDefaultValue("RowID")]
        public string RowFieldName { get; set; }
        /// <summary>
        /// Имя поля кол-ва
        /// </summary>              
        [Configurable]
        [PropertyDefaultValue("Quant")]
        public string QuantFieldName { get; set; }
        /// <summary>
        /// Идентификатор компоненты записи файла-источника
        /// </summary>
        public int WriterComponentID { get; set; }
        /// <summary>
        /// Если истина означает что выгрузка произведена
        /// </summary>
        public bool ExecuteResult { get; private set; }
        /// <summary>
        /// Выполняет выгрузку
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            OfferOrderRowIDAloneCollection orders = new OfferOrderRowIDAloneCollection();
            //выгрузка заказа
            DataTable dt = AppManager.ExecuteSelectCommand(SelectOrderRowsCommandID, Document.ValuesController.GetContext());
            foreach (DataRow row in dt.Rows)
            {
                orders.Add(ValueUtils.ValueAsInteger(row[RowFieldName]), ValueUtils.ValueAsDecimal(row[QuantFieldName]));
            }
            DataUtils.EmptyDataTable(dt);
            OfferServiceBase service = ((IOfferDocument)Document).Service as OfferServiceBase;
            //наименование файла-источника
            string sourceFileName = ((IOfferDocument)Document).SourceFileName;
            if (string.IsNullOrWhiteSpace(sourceFileName))
            {
                AppManager.SendMessage("Имя файла - источника не может быть пустым", GetDisplayName(), MessageLevel.Warning);
                return;
            }
            //тип файла определяется по файлу-источнику
            string extension = Path.GetExtension(sourceFileName);
            string fileNameToSave;
            if (AppManager.SelectFileNameToSave("Excel files|*" + extension, out fileNameToSave, extension, sourceFileName))
            {
                //выгрузка
                IExporter exporter = AppManager.GetFileExporterByFileName(fileNameToSave);
                ExecuteResult = service.ExportOrderNative((IOfferDocument)Document, exporter, fileNameToSave, orders);
                //открытие выгруженного файла
                if (ExecuteResult)
                {
                    ShellUtils.OpenFile(fileNameToSave);
                }
            }
        }
        /// <summary>
        /// Установка активного документа
        /// </summary>
        /// <param name="value">Текущий/новый документ</param>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }
        /// <summary>
        /// Блокировка отключена
        /// </summary>
        public bool LockOnRegistered
        {
            get { return false; }
        }
        /// <summary>
        /// Проверка корректности
        /// </summary>
        /// <returns>Успешная проверка всегда</returns>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
