using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Индексатор для предложения
    /// </summary>
    public class DocumentLexemOfferIndexatorDB : LexemOfferIndexatorDB, IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Запрос на очистку индекса
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteUpdate)]
        public int DeleteAllIndexCommandID { get; set; }
        /// <summary>
        /// Запрос выборки записей предложения
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteSelect)]
        public int SelectOffersCommandID { get; set; }
        /// <summary>
        /// Поле названия товара
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("NativeName")]
        public string FieldNativeName { get; set; }        
        /// <summary>
        /// Блокировка отключена, т.к. возможен конфликт управления подключением
        /// </summary>
        public bool LockOnRegistered
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Документ-источник записей
        /// </summary>
        public IGingerDocument Document { get; private set; }
        GingerContext _execContext = new GingerContext();
        /// <summary>
        /// Контекст выполнения, по умолчанию пустой
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }
        /// <summary>
        /// Результат - обработка выполнена или нет
        /// </summary>
        public bool ExecuteResult { get; private set; }
        /// <summary>
        /// Выполняет индексирование записей документа.
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            IndexateOfferRows(((IOfferDocument)Document).Rows.ToArray(), true);
            ExecuteResult = true;
        }
        //список информации запсией в соединенни и строках
        struct OfferRecord
        {
            public int OfferRowID;
            public string NativeName;
        }
        List<OfferRecord> _rowLIst = new List<OfferRecord>();
        //Загружает записи - названия и код
        bool LoadOfferRows()
        {
            _rowLIst.Clear();
            IDataReader dr; 
            if (AppManager.ExecuteReader(out dr, SelectOffersCommandID, Document.ValuesController.GetContext()))
            {
                try
                {
                    int rowIDIndex = dr.GetOrdinal(FieldOfferRowID);
                    int nameIndex = dr.GetOrdinal(FieldNativeName);
                    while (dr.Read())
                    {
                        _rowLIst.Add(new OfferRecord() { OfferRowID = dr.GetInt32(rowIDIndex), NativeName = dr.GetString(nameIndex) });
                    }
                }
                finally
                {
                    dr.Close();
                    dr.Dispose();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Выполняет индексирование всего что есть в оферах 
        /// </summary>
        public void ExecuteAll()
        {
            ExecuteResult = false;
            //загрузка записей
            if (!LoadOfferRows())
                return;
            IDbConnection connection;
            //очистка индексов
            if (AppManager.ADOGetConnection(DataConnectorID, out connection)
                &&AppManager.ExecuteCommand(DeleteAllIndexCommandID, Document.ValuesController.GetContext(), connection))
            {
                //индексация цикл
                AppManager.SendProgressStart("Индексирование записей", _rowLIst.Count);
                for (int i = 0; i < _rowLIst.Count; i++)
                {
                    AppendRowToIndex(_rowLIst[i].OfferRowID, _rowLIst[i].NativeName, connection);
                    AppManager.SendProgressStep(i);
                }
                AppManager.SendProgressEnd();
                ExecuteResult = true;
            }
        }
        /// <summary>
        /// Запрос подтверждения перед выполнением ExecuteAll
        /// </summary>
        public void ExecuteAllWithConfirm()
        {
            if (AppManager.Confirm("Будут перезаписаны все и индексы прайс-листа. Это может занять некоторое время.", MessageLevel.Error))
            {
                ExecuteAll();
            }
        }
        /// <summary>
        /// Усстановка активного документа
        /// </summary>
        /// <param name="value">Текущий/новый документ</param>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            //Тип документа должне быть предложением
            if (!(Document is IOfferDocument))
            {
                AppManager.SendConfigurationError("Документ не является предложением");
            }
        }
    }
}
