/*
 * Keeps a set of supplier price-list documents in memory and works across them: it searches their
 * rows by lexem, article and pattern, tracks order quantities and the selected ordered rows, turns
 * orders into request documents, and exports offers and orders through exporters. SetAppManager
 * must run first, because it fills the config, basket, markup calculator, entities and visual
 * manager that most other members read. Column names come from overridable GetFieldName* methods
 * and map to negative internal IDs. Subclasses supply storage, document creation, mail updating
 * and order export through the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Data;

using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;

using RaltaTec.ZenlaToCore;


namespace RaltaTec
{
	/// <summary>
	/// Serves both as the application service and as the document manager; _docList is the one
	/// in-memory list that search, ordering, mail checks and export all walk in stored order.
	/// </summary>
	public abstract class OfferServiceBase : IGingerService, IDocumentsManager
	{
		#region Fields

		const string COMBINATION_WARNING = "Новое словосочетание добавлено в базу знаний. Чтобы изменения вступили в силу необходимо перестроить индекс источника.";

		/// <summary>
		/// Exposed as OfferDocuments. AddOfferToList relies on its Add to reject duplicates and
		/// report why, and ClearOffersList empties it after unloading each document's rows.
		/// </summary>
		private readonly OfferDocumentsCollection _docList = new OfferDocumentsCollection();

		/// <summary>
		/// Per-field configuration keyed by field name. The comparer is current-culture
		/// case-insensitive, so "NativeName" and "nativename" share one entry.
		/// CheckConfigRequiedField fills it and GetSortedFieldsID reads it.
		/// </summary>
		protected readonly Dictionary<string, ConfigOfferRowField> _dictFieldsConfig = new Dictionary<string, ConfigOfferRowField>(StringComparer.CurrentCultureIgnoreCase);

		
		/// <summary>
		/// Cached by GetMailService after the first lookup that returns a service; while
		/// MailServiceID is 0 or the lookup fails, it stays null and later calls look it up again.
		/// </summary>
		private MailService _mailService;

		/// <summary>
		/// Assigned only in SetAppManager, and only when the config item is a ConfigService.
		/// ConfigID, GetDisplayName and GetDescription dereference it, so they need a successful
		/// SetAppManager first.
		/// </summary>
		protected ConfigService _config;

		protected GingerAppManager _appManager;
		
		/// <summary>
		/// Filled in SetAppManager only when OrderManagerComponentID is positive and the created
		/// component implements IOrderManager. The public OrderManager property does not read this
		/// field; it goes through the abstract GetOrderManager.
		/// </summary>
		protected IOrderManager _orderManager;

		/// <summary>
		/// Created in SetAppManager with this service as its owner.
		/// CreateRequestDocumentsFromBasket reads its documents and items, and clears it only when
		/// every request succeeds.
		/// </summary>
		private OffersBasket _basket;

		/// <summary>
		/// Parsed form of PriceListKeyWords. The PriceListKeyWords setter replaces this whole list
		/// rather than changing it in place, so references taken earlier keep the old contents.
		/// </summary>
		public List<string> PriceListKeyWordsList { get; private set; } = new List<string>();

		/// <summary>
		/// Default parser. GetDefaultParser creates it on first use and ResetDefaultParser replaces
		/// it; documents may use a parser of their own through GetParser.
		/// </summary>
		private NameParser _parser;

		/// <summary>
		/// Last key passed to SetProductInContext, kept so that passing the same object instance
		/// again does not notify the listeners a second time.
		/// </summary>
		private object _currentProductKey;

		private SemanticEngine _engine = new SemanticEngine();

		/// <summary>
		/// Created on first use by GetSelectionManager from SelectionOffersManagerComponentID. It
		/// stays null when that ID is 0.
		/// </summary>
		private SelectionOffersManager _selectionOffersManager;

		/// <summary>
		/// Markup calculator. After SetAppManager passes the markup step it is never null: when no
		/// configured service resolves, an AverageManager built from DefaultPriceMarkupSettings is
		/// used instead.
		/// </summary>
		private IPriceMarkupCalculator _averageManager;

		private List<string> _nativeNameAliasesList = new List<string>();

		/// <summary>
		/// Rows whose order quantity was last seen as positive by SetOfferRowOrdered. Each change
		/// made there, in RemoveRowFromSelection or in ClearOffersSelection raises
		/// SelectedOfferRowsChanged.
		/// </summary>
		private List<IOfferRow> _selectedRows = new List<IOfferRow>();

        /// <summary>
        /// Listeners registered through AddListener, which refuses duplicates. The context methods
        /// notify them in registration order and skip any that are not Visible or not
        /// ContextListening.
        /// </summary>
        private List<IOfferServiceContextListener> _listenersList = new List<IOfferServiceContextListener>();



		/// <summary>
		/// Cache for GetDataFields. It is built once from ProduceOfferRowFields and reused until
		/// something sets it back to null.
		/// </summary>
		internal DataFieldSet _dataFields;

        /// <summary>
        /// Entity that receives the selected row ID in GlobalContextSend. SetAppManager resolves it
        /// from OfferEntityID or, failing that, by scanning configured entities.
        /// </summary>
        internal IEntityManager _offerEntity;

		/// <summary>
		/// Entity that receives the selected row's native name in GlobalContextSend. SetAppManager
		/// resolves it from NativeNameEntityID or by the key FieldNameNativeName.
		/// </summary>
		internal IEntityManager _nativeNameEntity;

		#endregion

		#region internal mapID



		/// <summary>
		/// Default data-property names that the GetFieldName* methods return. They are public
		/// static fields and not readonly, so assigning one changes the default for every instance
		/// of every subclass.
		/// </summary>
		public static string DN_NATIVE_NAME = "NativeName";

		public static string DN_NATIVE_ID = "NativeID";

		public static string DN_NATIVE_PRICE = "NativePrice";

		public static string DN_BARCODE = "BarCode";

		public static string DN_PRICE = "Price";

		public static string DN_SALE_PRICE = "SalePrice";

		public static string DN_COMMENT = "Comment";

		public static string DN_ORDER = "Order";



		public static string DN_PRODUCT_ID = "ProductID";

		public static string DN_PRODUCT_NAME = "ProductName";

		public static string DN_FORMATTED_NAME = "FormattedNativeName";

		public static string DN_ROWID = "RowID";

		public static string DN_IGNORE = "Ignore";

		public static string DN_IGNORED = "Ignored";

		public static string DN_SOURCE_ORDER_COLUMN_INDEX = "ColumnOrderIndex";

		public static string DN_SOURCE_ROW_INDEX = "SourceRowIndex";

		public static string DN_SOURCE_TABLE_INDEX = "SourceTableIndex";

		public static string DN_SOURCE_TABLE_NAME = "SourceTableName";



		public static string DN_IS_NEW = "IsNew";



		/// <summary>
		/// Internal mapping IDs, all negative and grouped in ranges: -1000s for native row values,
		/// -2000s for document header values, -3000s for product ID, formatted name, row ID and
		/// ignore flag, -4000s for source location, and -5003 for IsNew. GetSortedFieldsID sorts
		/// them ascending, so lower ranges come first.
		/// </summary>
		public static int MN_NATIVE_NAME = -1000;

		public static int MN_NATIVE_ID = -1001;

		public static int MN_NATIVE_PRICE = -1002;

		public static int MN_BARCODE = -1003;

		public static int MN_PRICE = -1004;

		public static int MN_COMMENT = -1005;

		public static int MN_ORDER = -1006;



		/// <summary>
		/// Document-level IDs. GetFieldInternalMapping returns these for the partner, date and
		/// document-ID names, although those columns describe the document rather than a row.
		/// </summary>
		public static int MN_DOCUMENT_DATE = -2000;

		public static int MN_DOCUMENT_PARTNERNAME = -2001;

		public static int MN_DOCUMENT_PARTNERID = -2002;

		public static int MN_DOCUMENT_ID = -2003;



		public static int MN_PRODUCT_ID = -3000;

		public static int MN_FORMATTED_NAME = -3001;

		public static int MN_ROWID = -3002;

		public static int MN_IGNORE = -3003;



		/// <summary>
		/// Source-location IDs. They tie an offer row back to a cell position in the original file,
		/// the same information ExportOrderNative reads through SourceRowIndex and
		/// SourceTableIndex.
		/// </summary>
		public static int MN_SOURCER_ORDER_COLUMN_INDEX = -4000;

		public static int MN_SOURCE_ROW_INDEX = -4001;

		public static int MN_SOURCE_TABLE_INDEX = -4002;

		public static int MN_SOURCE_TABLE_NAME = -4003;



		public static int MN_IS_NEW = -5003;



		/// <summary>
		/// Document-level field names. FieldNameDocID, FieldNameDocDate, FieldNamePartnerID,
		/// FieldNamePartnerName and FieldNameSourceFileName return them unless a subclass overrides
		/// the getter.
		/// </summary>
		public static string DF_PARTNERID = "PartnerID";

		public static string DF_PARTNERNAME = "PartnerName";

		public static string DF_DOCDATE = "DocDate";

		public static string DF_DOCID = "DocID";

		public static string DF_SOURCE_FILENAME = "SourceFileName";

		#endregion



		#region overridable



		/// <summary>
		/// Each GetFieldName* method returns its default constant. Subclasses override them to
		/// rename columns; the public FieldName* properties, GetFieldInternalMapping,
		/// CreateExportOrderTable and the default native-name entity lookup all read through these
		/// overrides.
		/// </summary>
		protected virtual string GetFieldNameRowID()

		{

			return DN_ROWID;

		}



		protected virtual string GetFieldNameNativeID()

		{

			return DN_NATIVE_ID;

		}



		protected virtual string GetFieldNameBarCode()

		{

			return DN_BARCODE;

		}



		protected virtual string GetFieldNameNativeName()

		{

			return DN_NATIVE_NAME;

		}



		protected virtual string GetFieldNameNativePrice()

		{

			return DN_NATIVE_PRICE;

		}



		protected virtual string GetFieldNamePrice()

		{

			return DN_PRICE;

		}



		protected virtual string GetFieldNameComment()

		{

			return DN_COMMENT;

		}



		protected virtual string GetFieldNameFormattedNativeName()

		{

			return DN_FORMATTED_NAME;

		}



		protected virtual string GetFieldNameProductID()

		{

			return DN_PRODUCT_ID;

		}



		protected virtual string GetFieldNameProductName()

		{

			return DN_PRODUCT_NAME;

		}



		protected virtual string GetFieldNameOrder()

		{

			return DN_ORDER;

		}



		protected virtual string GetFieldNameSourceTableName()

		{

			return DN_SOURCE_TABLE_NAME;

		}



		protected virtual string GetFieldNameSourceTableIndex()

		{

			return DN_SOURCE_TABLE_INDEX;

		}



		protected virtual string GetFieldNameSourceRowIndex()

		{

			return DN_SOURCE_ROW_INDEX;

		}



		protected virtual string GetFieldNameSourceOrderColumnIndex()

		{

			return DN_SOURCE_ORDER_COLUMN_INDEX;

		}



		protected virtual string GetFieldNameDocID()

		{

			return DF_DOCID;

		}



		protected virtual string GetFieldNameDocDate()

		{

			return DF_DOCDATE;

		}



		protected virtual string GetFieldNamePartnerID()

		{

			return DF_PARTNERID;

		}



		protected virtual string GetFieldNamePartnerName()

		{

			return DF_PARTNERNAME;

		}



		protected virtual string GetFieldNameSourceFileName()

		{

			return DF_SOURCE_FILENAME;

		}



		protected virtual string GetFieldNameIsNew()

		{

			return DN_IS_NEW;

		}



		/// <summary>
		/// Returns a literal with the same text as DN_SALE_PRICE instead of reading that field, so
		/// assigning a new value to DN_SALE_PRICE does not change this default.
		/// </summary>
		protected virtual string GetFieldNameSalePrice()

		{

			return "SalePrice";

		}



		/// <summary>
		/// Partner and product tables for WriteExchangeDataSet. A null partners table stops the
		/// export with an error; the products table is passed on as returned.
		/// </summary>
		protected abstract DataTable GetPartnersTable();



		protected abstract DataTable GetProductsTable();



		/// <summary>
		/// Permission hooks behind AllowNewOffer, AllowDeleteOffer and AllowUpdateSourceOffer. The
		/// properties call them on every read and cache nothing.
		/// </summary>
		protected abstract bool GetAllowNewOffer();



		protected abstract bool GetAllowDeleteOffer();



		protected abstract bool GetAllowUpdateSourceOffer();



		/// <summary>
		/// Called near the end of SetAppManager, after the visual manager has its Service set. It
		/// is skipped entirely when no visual manager could be created.
		/// </summary>
		protected abstract void InitializeRequied();



		/// <summary>
		/// Behind OfferRowsHaveID. When it returns false, FindOfferRow returns null for every ID,
		/// and DeActivateOfferRow therefore always returns false.
		/// </summary>
		protected abstract bool GetOfferRowsHaveID();



		public abstract void RunStartWorkMethods();



		public abstract void RunEndWorkMethods();



		public abstract void Release();



		public abstract void LoadEngineData();



		/// <summary>
		/// ExportEngineData calls SaveEngineData right before it writes Engine.EngineDataSet to
		/// XML, so whatever this method puts into that data set is included in the file.
		/// </summary>
		public abstract void SaveEngineData();



		public abstract string GetDataPath();



		/// <summary>
		/// Called in SetAppManager after configuration properties are applied and user properties
		/// restored, so it sees their final values. Subclasses typically rebuild _dictFieldsConfig
		/// here through CheckConfigRequiedField.
		/// </summary>
		protected abstract void ResetConfigOfferRowFields();



		public abstract DataFieldSet GetOfferRowsDataFieldSetForTable();



		public abstract IOfferDocument CreateDocument();



		public abstract IOfferDocument CreateDocumentFromMailInfo(MailMessageInfo info, string attachmentFileName);



		public abstract bool SaveNewDocumentTitle(IOfferDocument doc);



		public abstract bool SaveDocumentTitle(IOfferDocument doc);



		/// <summary>
		/// Restart calls this to reload documents; the base class keeps no other reload path.
		/// </summary>
		public abstract void ReadStoredDocuments();



		public abstract bool UpdateDocumentFromFile(IOfferDocument document, string inputFileName);



		/// <summary>
		/// CheckMailForUpdates calls this for each document with a newer matching message, passing
		/// the attachment name stored on the message in FileNameToExport.
		/// </summary>
		public abstract bool UpdateDocumentFromMailInfo(MailMessageInfo info, IOfferDocument document, string attachmentFileName, bool notOpenDialog = false);



		public abstract bool UpdateExistOfferDocumentSource(IOfferDocument doc);



		public abstract bool SaveDocumentSource(IOfferDocument doc, string sourceFileName);



		/// <summary>
		/// DeleteDocumentDialog calls this only after the visual manager's QueryForDelete has
		/// agreed.
		/// </summary>
		public abstract bool DeleteDocument(IOfferDocument doc);



		public abstract bool CheckDocumentIsActual(IOfferDocument doc);



		/// <summary>
		/// Source of the OrderManager property. ImportMobilePMOrder saves every document with
		/// orders through it, so it must not return null when that import is used.
		/// </summary>
		protected abstract IOrderManager GetOrderManager();



		public abstract bool ExportOrder(IOfferDocument doc, IExporter exporter, string outputFileName);



		public abstract void ExecuteNewOffer();



		#endregion



		#region protected methods



		/// <summary>
		/// Sends the text to the application as an error under the service's display name.
		/// ExportCommonOffer, ExportOfferRows and ExportOrders route exporter exceptions here.
		/// </summary>
		protected virtual void RaiseErrorMessage(string errorMessage)

		{

			_appManager.SendMessage(errorMessage, GetDisplayName(), MessageLevel.error);

		}



		/// <summary>
		/// Reached through AppManager_GlobalContextChanged once SetAppManager has subscribed. An
		/// override that does not call the base version stops listeners from being refreshed out of
		/// the global context.
		/// </summary>
		protected virtual void GlobalContextChangedEventHandler()

		{

			UpdateListenersFromGlobalContext();

		}





		/// <summary>
		/// Default product name is just the ID text. ExportAllOrderTable and ExportDocOrderTable
		/// use it for the product-name column; a null or DBNull ID gives an empty string.
		/// </summary>
		protected virtual string GetProductName(object productID)

		{

			if (productID.IsNullOrDBNull())

			{

				return string.Empty;

			}

			return productID.ToString();

		}



		protected virtual DataFieldSet GetDataFields()

		{

			// Built only on the first call. Later changes to configuration, such as DataFieldsID,
			// are not picked up until _dataFields is set back to null.
			if (_dataFields == null)
			{
				_dataFields = new DataFieldSet(AppManager);

				// The set keeps the order that ProduceOfferRowFields returns: configured fields
				// first, then any required defaults that were missing.
				var fieldsList = ProduceOfferRowFields();

				foreach (var fld in fieldsList)

				{

					_dataFields.Add(fld);

				}



			}

			return _dataFields;

		}



		#endregion



		#region interface



		#region field names interface



		/// <summary>
		/// Each of these properties calls its hook again on every read; none of them caches the
		/// result.
		/// </summary>
		public bool AllowNewOffer => GetAllowNewOffer();

		public bool AllowDeleteOffer => GetAllowDeleteOffer();

		public bool AllowUpdateSourceOffer => GetAllowUpdateSourceOffer();



		public string FieldNameRowID => GetFieldNameRowID();

		public string FieldNameNativeID => GetFieldNameNativeID();

		public string FieldNameBarCode => GetFieldNameBarCode();

		public string FieldNameNativeName => GetFieldNameNativeName();

		public string FieldNameFormattedNativeName => GetFieldNameFormattedNativeName();

		public string FieldNameProductID => GetFieldNameProductID();

		public string FieldNameProductName => GetFieldNameProductName();

		public string FieldNameNativePrice => GetFieldNameNativePrice();

		public string FieldNameComment => GetFieldNameComment();

		public string FieldNamePrice => GetFieldNamePrice();

		public string FieldNameOrder => GetFieldNameOrder();

		public string FieldNameDocID => GetFieldNameDocID();

		public string FieldNameDocDate => GetFieldNameDocDate();

		public string FieldNamePartnerID => GetFieldNamePartnerID();

		public string FieldNamePartnerName => GetFieldNamePartnerName();

		public string FieldNameSourceTableName => GetFieldNameSourceTableName();

		public string FieldNameSourceTableIndex => GetFieldNameSourceTableIndex();

		public string FieldNameSourceRowIndex => GetFieldNameSourceRowIndex();

		public string FieldNameSourceOrderColumnIndex => GetFieldNameSourceOrderColumnIndex();

		public string FieldNameIsNew => GetFieldNameIsNew();

		public string FieldNameSalePrice => GetFieldNameSalePrice();



		/// <summary>
		/// Turns a data-property name into its internal ID by a case-insensitive comparison against
		/// the current, possibly overridden, field names, tested in a fixed order where the first
		/// match wins. With default names, "nativeprice" gives MN_NATIVE_PRICE. IsNew, SalePrice,
		/// ProductName, SourceFileName and unknown names give 0. The argument must not be null,
		/// because Equals is called on it.
		/// </summary>
		public int GetFieldInternalMapping(string dataPropertyName)

		{

			if (dataPropertyName.Equals(FieldNameNativeName, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_NATIVE_NAME;

			}



			if (dataPropertyName.Equals(FieldNameNativeID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_NATIVE_ID;

			}



			if (dataPropertyName.Equals(FieldNameNativePrice, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_NATIVE_PRICE;

			}



			if (dataPropertyName.Equals(FieldNameBarCode, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_BARCODE;

			}



			if (dataPropertyName.Equals(FieldNamePrice, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_PRICE;

			}



			if (dataPropertyName.Equals(FieldNameComment, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_COMMENT;

			}



			if (dataPropertyName.Equals(FieldNameOrder, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_ORDER;

			}



			if (dataPropertyName.Equals(FieldNameProductID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_PRODUCT_ID;

			}



			if (dataPropertyName.Equals(FieldNameFormattedNativeName, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_FORMATTED_NAME;

			}



			if (dataPropertyName.Equals(FieldNameRowID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_ROWID;

			}



			if (dataPropertyName.Equals(FieldNamePartnerID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_PARTNERID;

			}



			if (dataPropertyName.Equals(FieldNamePartnerName, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_PARTNERNAME;

			}



			if (dataPropertyName.Equals(FieldNameDocDate, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_DATE;

			}



			if (dataPropertyName.Equals(FieldNameDocID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_ID;

			}



			if (dataPropertyName.Equals(FieldNameSourceOrderColumnIndex, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCER_ORDER_COLUMN_INDEX;

			}



			if (dataPropertyName.Equals(FieldNameSourceRowIndex, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCE_ROW_INDEX;

			}



			if (dataPropertyName.Equals(FieldNameSourceTableIndex, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCE_TABLE_INDEX;

			}



			if (dataPropertyName.Equals(FieldNameSourceTableName, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCE_TABLE_NAME;

			}



			// 0 means no mapping. It cannot collide with a real ID, since every MN_ constant is
			// negative.
			return 0;



		}



		/// <summary>
		/// Lazily built row-field set; see GetDataFields.
		/// </summary>
		public DataFieldSet DataFields => GetDataFields();

		#endregion



		#region Configurable properties



		/// <summary>
		/// Resolved through the factory in SetAppManager. If the name yields no
		/// IOffersVisualComponentManager, VisualManager stays null and SetAppManager returns true
		/// early, before InitializeRequied and the global-context subscription.
		/// </summary>
		[Configurable]

		[PropertyDisplayName("Тип визуального менеджера")]

		[SelectType(typeof(IOffersVisualComponentManager))]

		public string VisualManagerTypeName { get; set; }



		[Configurable(typeof(ConfigDocument))]

		[PropertyDisplayName("Вид документа")]

		public int DocumentTypeID { get; set; }





		[Configurable(typeof(ConfigService))]

		[PropertyDisplayName("Сервис почты")]

		public int MailServiceID { get; set; }



		[Configurable]

		[PropertyDisplayName("Менеджер заказов (тип)")]

		[PropertyDescription("Только если не указан компонент. Если не указан будет 'OrderManagerFileDocument'")]

		[ConfigOptional]

		[ConfigDisposable("")]

		[SelectType(typeof(IOrderManager))]

		public string OrderManagerTypeName { get; set; }



		[Configurable(typeof(ConfigDocument))]

		[SelectType(typeof(IRequestDocument))]

		[PropertyDisplayName("Запрос поставщику")]

		[PropertyDescription("Документ для сохранения и обработки запроса поставщику")]

		[ConfigDisposable(0)]

		public int RequestDocumentConfigID { get; set; }



		/// <summary>
		/// Read in SetAppManager only when greater than zero. A component that is created but does
		/// not implement IOrderManager is left unused.
		/// </summary>
		[Configurable(typeof(ConfigGingerComponent))]

		[SelectType(typeof(IOrderManager))]

		[ConfigOptional()]

		[ConfigDisposable(0)]

		[PropertyDisplayName("Менеджер заказов (компонент)")]

		[PropertyDescription("Должен реализовывать интерфейс IOrderManager. Если указан игнорируется тип менеджера заказов")]

		public int OrderManagerComponentID { get; set; }





		[Configurable(typeof(ConfigDataField))]

		[ConfigOptional]

		[PropertyDisplayName("Набор полей")]

		public string DataFieldsID { get; set; }



		[Configurable]

		[PropertyDisplayName("Нет быстрого заказа")]

		[PropertyDescription("Блокирует быстрый заказ из результатов поиска")]

		public bool LockQuickOrder { get; set; }



		/// <summary>
		/// Changes what ClearOffersSelection clears: when true, the order of every document; when
		/// false, only the _selectedRows list.
		/// </summary>
		[Configurable]

		[PropertyDisplayName("Использовать выборку для заказа")]

		[PropertyDescription("Если ДА - то используется свойство OfferRow.Quant")]

		public bool UseOffersSelectionForOrder { get; set; }



		[Configurable]

		[PropertyDisplayName("Использовать менеджер приложения")]

		[PropertyDescription("Для отображения документов - предложений используется менеджер приложения")]

		public bool UseAppManagerToShowOffer { get; set; }



		[Configurable]

		[PropertyDisplayName("Обновление на вкладке")]

		[PropertyDescription("Вместо диалогового окна открывается компонент обновления в основном окне")]

		public bool UpdateOfferInMainWindow { get; set; }



		/// <summary>
		/// When positive, ClearOrderAll and ClearOrderDocument create this component and offer to
		/// run it before orders are cleared; clearing after "yes" waits for its ExecuteResult.
		/// </summary>
		[Configurable(typeof(ConfigGingerComponent))]

		[PropertyDisplayName("Компонент сохранения истории заказов")]

		[PropertyDescription("Компонент вызываемый перед общей очисткой заказов для сохранения их в БД")]

		public int SaveOrderHistoryComponentID { get; set; }



		/// <summary>
		/// ShowParserSetup opens this component as a dialog only when the ID is non-zero and
		/// present among configured components.
		/// </summary>
		[Configurable(typeof(ConfigGingerComponent))]

		[PropertyDisplayName("Компонент настойки парсера")]

		public int ParserSetupComponentID { get; set; }



		/// <summary>
		/// Read by GetSelectionManager; 0 means no selection manager is created.
		/// </summary>
		[Configurable(typeof(ConfigGingerComponent))]

		[SelectType(typeof(SelectionOffersManager))]

		[PropertyDisplayName("Компонент управления выборками")]

		[PropertyDescription("Профили отметок активности прайс-листов")]

		public int SelectionOffersManagerComponentID { get; set; }



		[Configurable]

		[PropertyDisplayName("Корзина заказов")]

		[PropertyDescription("Активировать кнопку корзины в результатах поиска")]

		public bool UseBasket { get; set; }





		/// <summary>
		/// CaptionBarCode, CaptionNativeID and CaptionComment become captions of the default fields
		/// that ProduceOfferRowFields adds. The default name, native-price and price fields use the
		/// DN_ constants as captions instead.
		/// </summary>
		[Configurable]

		[PropertyDisplayName("Надпись артикула")]

		[PropertyDefaultValue("Артикул")]

		public string CaptionNativeID { get; set; }



		[Configurable]

		[PropertyDisplayName("Надпись названия")]

		[PropertyDefaultValue("Название")]

		public string CaptionNativeName { get; set; }



		[Configurable]

		[PropertyDisplayName("Надпись штрих-кода")]

		[PropertyDefaultValue("Штрих-код")]

		public string CaptionBarCode { get; set; }



		[Configurable]

		[PropertyDisplayName("Надпись номенклатуры")]

		[PropertyDefaultValue("Номенклатура")]

		public string CaptionProductID { get; set; }



		[Configurable]

		[PropertyDisplayName("Надпись цены в источнике")]

		[PropertyDefaultValue("Цена в источнике")]

		public string CaptionNativePrice { get; set; }



		[Configurable]

		[PropertyDisplayName("Надпись цены расчета")]

		[PropertyDefaultValue("Цена расчета")]

		public string CaptionPrice { get; set; }

		

		[Configurable]

		[PropertyDisplayName("Надпись примечания")]

		[PropertyDefaultValue("Примечание")]

		public string CaptionComment { get; set; }



		[Configurable]

		[PropertyDisplayName("Наценка - использовать в прайсе")]

		[UserProperty(true)]

		public bool UseAverages { get; set; }



		/// <summary>
		/// Non-zero makes SetAppManager look the service up. A lookup that fails reports a
		/// configuration error and falls back to the default AverageManager.
		/// </summary>
		[Configurable(typeof(ConfigService))]

		[SelectType(typeof(IPriceMarkupCalculator))]

		[PropertyDisplayName("Сервис наценок")]

		public int PriceMarkupServiceID { get; set; }



		[Configurable(typeof(ConfigService))]

		[SelectType(typeof(SemanticServiceBase))]

		[PropertyDisplayName("Сервис семантики")]

		public int SemanticServiceID { get; set; }



		/// <summary>
		/// SetOfferRowInContext pushes the row into the global context only when this and the
		/// caller's translateGlobalContext argument are both true.
		/// </summary>
		[Configurable]

		[PropertyDisplayName("Контекст приложения")]

		[PropertyDescription("При обновлении слушателей отправлять данные названия в прайс-листе и код товара в контекст приложения")]

		[PropertyDefaultValue(true)]

		public bool EnableGlobalContextSending { get; set; }



		/// <summary>
		/// When 0, or when the configured entity cannot be obtained, SetAppManager scans configured
		/// entities for a manager type that is OfferEntity or derives from it; the first match
		/// wins.
		/// </summary>
		[Configurable(typeof(ConfigEntityInfo))]

		[PropertyDisplayName("Сущность предложения")]

		[PropertyDescription("Опцинонально. Если не указано при запуске будет предпринята попытка найти OfferEntity в конфигурации приложения. Если не найдено будет выдано предупреждение")]

		public int OfferEntityID { get; set; }



		/// <summary>
		/// Only values above 0 are looked up. Otherwise, or when that lookup gives null, the entity
		/// is searched by the key FieldNameNativeName.
		/// </summary>
		[Configurable(typeof(ConfigEntityInfo))]

		[PropertyDisplayName("Сущность названия")]

		[PropertyDescription("Опциноально. Если не указано при запуске будет предпринята попытка найти сущность с ключом 'NativeName'. Если не найдено будет выдано предупреждение")]

		public int NativeNameEntityID { get; set; }



		[UserProperty]

		[PropertyDefaultValue(255)]

		[PropertyVisible]

		[PropertyDataFieldType(typeof(DataFieldColorValue))]

		public int DefineColorValue { get; set; }



		/// <summary>
		/// Stored as a single ';'-separated string but held as PriceListKeyWordsList. The getter
		/// serializes the list and the setter replaces it, so each read builds a new string.
		/// </summary>
		[UserProperty]

		[PropertyDefaultValue("прайс;price;предложение;offer")]

		[PropertyDisplayName("Выделить в почте")]

		[PropertyDescription("Список слов (через точку с запятой) для визуального выделения писем с прайс-листами")]

		public string PriceListKeyWords

		{

			get => GetPriceListKeyWords();

			set => SetPriceListKeyWords(value);

		}



		[UserProperty]

		[PropertyDefaultValue(1)]

		[PropertyDisplayName("Курс")]

		[PropertyDescription("Курс обратного пересчета учетной цены")]

		public decimal OutputPriceExrate { get; set; }



		/// <summary>
		/// Read by the limited SelectOffersRows overloads. A value of 0 or below disables the cap,
		/// because the limit check also requires LimitCheckResults &gt; 0.
		/// </summary>
		[UserProperty]

		[PropertyDefaultValue(3000)]

		[PropertyDisplayName("Лимит результатов")]

		[PropertyDescription("Ограничение количества результатов в поиске или споставлении. Для вывода без ограничений введите 0")]

        public int LimitCheckResults { get; set; }



		[UserProperty]

		[PropertyDefaultValue(false)]

		[PropertyDisplayName("Сжатый вид лексем")]

		[PropertyDescription("Использовать сжатый стиль поисковых лексем (для небольших мониторов")]

		public bool LexemsInLabelStyle { get; set; }



		[UserProperty]

		[PropertyDefaultValue("Заказ")]

		[PropertyDisplayName("Тема письма с заказом")]

		[PropertyDescription("Текст в письме с заказом по умолчанию")]

		public string OrderMailSubjectDefault { get; set; }



		[UserProperty]

		[PropertyDisplayName("Наценки по умолчанию")]

		public string DefaultPriceMarkupSettings { get; set; }



        [UserProperty]

        [PropertyDisplayName("Формат слов")]

		[PropertyDescription("Форматирование поиска по словам")]

		public string WordInfoFormat { get; set; }



		#endregion



		/// <summary>
		/// Dereferences _config, so it throws until SetAppManager has accepted a ConfigService.
		/// </summary>
		public int ConfigID => _config.ID;



		public GingerAppManager AppManager => _appManager;



		public OfferDocumentsCollection OfferDocuments => _docList;



		public OffersBasket Basket => _basket;



		public bool AllowDefineOffer => GetAllowDefineOffer();



		public bool HaveIsNewMarker => GetHaveIsNewMarker();



		#region Service methods



		/// <summary>
		/// Wires the service into the application and must run before most other members. It
		/// returns false for a null manager or a config item that is not a ConfigService. It
		/// returns true but skips InitializeRequied and the global-context subscription when no
		/// visual manager can be created. User properties are restored after configuration
		/// properties are applied, and both happen before ResetConfigOfferRowFields.
		/// </summary>
		public bool SetAppManager(GingerAppManager value, ConfigItem configItem)

		{



			// The field is assigned before the null check, so a null argument also clears any
			// manager set by an earlier call.
			_appManager = value;



			if (_appManager == null)

			{

				return false;

			}



            if (configItem is ConfigService)
            {
                _config = configItem as ConfigService;

                _config.GetExtendedConfigProperties().Apply(this);



                _appManager.Settings.RestoreGingerComponentUserProperties(this);



                ResetConfigOfferRowFields();

            }

            else

            {

                _appManager.SendConfigurationError("Configuration IS NOT service");

                return false;

            }



			// The engine is initialized only after configuration was accepted, and before the
			// basket and collaborators are created.
			Engine.Initialize();



			_basket = new OffersBasket(this);



			// An order-manager component is tried only for a positive ID. If creation gives null
			// or a non-IOrderManager object, _orderManager keeps its earlier value.
			if (OrderManagerComponentID > 0)

			{

				var orderManager = _appManager.CreateComponent(OrderManagerComponentID);

				if (orderManager != null)

				{

					if (orderManager is IOrderManager)

					{

						_orderManager = orderManager as IOrderManager;

					}

				}

			}



			// Three outcomes: a configured service that resolves is used; a configured ID that
			// does not resolve reports a configuration error and falls back; an ID of 0 falls back
			// silently. Both fallbacks build an AverageManager from DefaultPriceMarkupSettings.
			if (PriceMarkupServiceID != 0)

			{

				_averageManager = AppManager.GetService(PriceMarkupServiceID) as IPriceMarkupCalculator;

			}



			if (PriceMarkupServiceID != 0 && _averageManager == null)

			{

				AppManager.SendConfigurationError("Не удалось запустить сервис наценок. Будут использованы наценки по умолчанию", _config);

			}



			if (_averageManager == null)

			{

				_averageManager = new AverageManager();

				((AverageManager)_averageManager).Initialize("по умолчанию", this.DefaultPriceMarkupSettings);

			}



            if (OfferEntityID != 0)

            {

                _offerEntity = _appManager.GetEntityManager(OfferEntityID);

            }



            // Type.GetType gives null for type names that cannot be resolved here, and those
            // entities are skipped. The loop stops at the first manager type that is OfferEntity
            // or a subclass.
            if (_offerEntity == null)
            {
				foreach (var itm in _appManager.ConfigManager.Entities)
				{
					var entityMngType = Type.GetType(itm.EntityManagerTypeName);
					if (entityMngType != null)
					{
						if (ReflectionUtils.IsTypeOrSubClass(entityMngType, typeof(OfferEntity)))
						{
							_offerEntity = _appManager.GetEntityManager(itm.ID);
							break;
						}
					}
				}
            }



            if (NativeNameEntityID > 0)

            {

                _nativeNameEntity = AppManager.GetEntityManager(NativeNameEntityID);

            }



            // Runs when NativeNameEntityID is 0 or its lookup gave nothing. It uses the possibly
            // overridden native-name field name as the entity key.
            if (_nativeNameEntity == null)

            {

                _nativeNameEntity = AppManager.FindEntityByKey(FieldNameNativeName);

            }



			// A type name that is empty, unknown or not an IOffersVisualComponentManager leaves
			// VisualManager null. Callers that use VisualManager later, such as AddOfferToList,
			// then fail.
			VisualManager = _appManager.Factory.CreateObject(VisualManagerTypeName) as IOffersVisualComponentManager;

			if (VisualManager == null)

			{

				return true;

			}



			// Service is set before InitializeRequied, so subclass initialization can already
			// reach this service through the visual manager.
			VisualManager.Service = this;



			InitializeRequied();



			// From here on, each global-context change reaches GlobalContextChangedEventHandler,
			// which by default refreshes the listeners.
			AppManager.GlobalContextChanged += AppManager_GlobalContextChanged;



			return true;

		}



		public virtual void Restart()

		{

			// Restart only reloads stored documents. It does not clear the list first, so
			// duplicates depend on how ReadStoredDocuments adds documents.
			ReadStoredDocuments();



		}



		private void AppManager_GlobalContextChanged(object sender, EventArgs e)

		{

			GlobalContextChangedEventHandler();

		}



		#endregion



		#region IGingerComponent implementation



		/// <summary>
		/// Both accessors need _config, so they throw before a successful SetAppManager.
		/// </summary>
		public string GetDisplayName() => _config.DisplayName;



		public string GetDescription() => _config.Description;



		public void SaveUserSettings()

		{

			// Persists the properties marked as user properties through the application settings,
			// the counterpart of the restore done in SetAppManager.
			AppManager.Settings.SaveGingerComponentUserProperties(this);

		}



		#endregion



		#region IDisposable implementation

		public void Dispose()

		{

			// Dispose only delegates to the abstract Release, so subclasses own all cleanup.
			Release();

		}

		#endregion



		#region Not overred methods

		/// <summary>
		/// Defaults for AllowDefineOffer and HaveIsNewMarker; subclasses override them to enable
		/// those features.
		/// </summary>
		protected virtual bool GetAllowDefineOffer() => false;



		protected virtual bool GetHaveIsNewMarker() => false;



		/// <summary>
		/// Inspects only the two entity fields resolved by SetAppManager. Each one missing adds one
		/// warning, so the result holds 0 to 2 entries; called before SetAppManager, it reports
		/// both.
		/// </summary>
		public virtual ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)

		{

			var result = new List<ConfigTestingResult>();



			

            if (_nativeNameEntity == null)
            {

				result.Add(new ConfigTestingResult(MessageLevel.warning, _config, "Не найдена сущность 'название товара в источнике'. Если есть подсказки по этой сущности, то они не будут обновляться"));

			}



            if (_offerEntity == null)
            {

				result.Add(new ConfigTestingResult(MessageLevel.warning, _config, "Не найдена сущность 'предложение по товару'. Если есть подсказки по этой сущности, то они не будут обновляться"));

			}



			return result.ToArray();

		}

		#endregion



		#endregion



		#region Service tools





		/// <summary>
		/// Each call asks the engine for a new parser, with its argument set to true.
		/// </summary>
		private NameParser ProduceParser()
		{
			return Engine.CreateParser(true);
		}



		public SemanticEngine Engine => _engine;



		/// <summary>

		/// Reindex all offers. May be long time operation.

		/// </summary>

		public void ReindexAllOffers()

		{

			// Progress steps run from 1 up to the document count, and each document's ResetIndex
			// runs in list order on the calling thread.
			AppManager.SendProgressStart("Перестроение индексов...", OfferDocuments.Count, false);



			int docId = 0;



			foreach (var offer in OfferDocuments)

			{

				offer.ResetIndex();

				docId++;

				AppManager.SendProgressStep(docId);

			}



			AppManager.SendProgressEnd();

		}



        /// <returns>

        /// Return default parser. An offer document may have his own parser.

        /// </returns>

        public NameParser GetDefaultParser()

        {

            // Created on first request and then shared. Callers that need their own parser state
            // should use a document's GetParser instead.
            if (_parser == null)

            {

                _parser = ProduceParser();

            }

			return _parser;

        }



        /// <summary>

        /// Produce parser and replace existing parser.

        /// </summary>

        public void ResetDefaultParser()

        {

           // Callers that already hold the old parser keep using it; only later GetDefaultParser
           // calls get the new one.
           _parser= ProduceParser();

        }



        /// <summary>

        /// Run visual component for parser setup. 

        /// </summary>

        public void ShowParserSetup()

        {

			// Does nothing when the ID is 0 or is not among configured components, so no error
			// reaches the user in either case.
			if (ParserSetupComponentID != 0)

			{

				if (AppManager.ConfigManager.Components.Exists(ParserSetupComponentID))

				{

					AppManager.ShowVisualComponent(ParserSetupComponentID, VisualElementLocation.Dialog);

					return;

				}

			}

        }



        public virtual void RebuilIndexAll()

        {

            // Kept as a virtual entry point so subclasses can extend the full rebuild; the base
            // only reindexes every document.
            ReindexAllOffers();

        }



        /// <summary>

        /// Export engine data to file

        /// </summary>

        public void ExportEngineData()

        {



            string fileName;



            // Nothing is saved when the user cancels the file dialog. SaveEngineData runs first,
            // so the data set written holds whatever it just put there.
            if (AppManager.SelectFileNameToSave("XML|*.xml", out fileName, "*.xml"))

            {

                SaveEngineData();

                _engine.EngineDataSet.WriteXml(fileName);

            }





        }





        #endregion



        #region Input offers





        private string GetSourceFileFilter()

        {

            // Builds a dialog filter from the supported extensions. With the defaults it gives
            // "Offers|*.xls;*.xlsx;*.csv", with ';' only between entries.
            var supportedExtensions = GetSupportedFileExtensions();



            StringBuilder sb = new StringBuilder();

            sb.Append("Offers|");



            for (int i = 0; i < supportedExtensions.Length; i++)

            {

                if (i > 0)

                {

                    sb.Append(";");

                }

                sb.Append("*.");

                sb.Append(supportedExtensions[i]);

            }



            return sb.ToString();



        }



        /// <summary>
        /// Override to support other formats; GetSourceFileFilter and IsFileExtensionSupported both
        /// read this list.
        /// </summary>
        public virtual string[] GetSupportedFileExtensions() => new string[] { "xls", "xlsx", "csv" };



        public bool IsFileExtensionSupported(string fileName)

        {

            // Case-insensitive suffix test against each extension in turn; "Prices.XLSX" matches
            // "xlsx". An empty extension list returns false for every name.
            var supportedExtensions = GetSupportedFileExtensions();

            for (int i = 0; i < supportedExtensions.Length; i++)

            {

                if (fileName.EndsWith(supportedExtensions[i], StringComparison.CurrentCultureIgnoreCase))

                {

                    return true;

                }

            }



            return false;

        }



		public string SourceFileFilter => GetSourceFileFilter();



		#endregion



		#region Mail





		/// <summary>
		/// The attachment name must equal the document's SourceFileName as a whole string, ignoring
		/// case under the current culture.
		/// </summary>
		private bool OfferFileCheckName(IOfferDocument doc, string fileNameToCheck)

        {

            if (doc.SourceFileName.Equals(fileNameToCheck, StringComparison.CurrentCultureIgnoreCase))

            {

                return true;

            }



            return false;



        }



        /// <summary>
        /// Looks for the newest message from the document's partner, dated after the document, that
        /// carries an attachment named like the document's source file. Returns null when the
        /// document has no "PartnerID" value, the partner has no order e-mail, or no such message
        /// exists.
        /// </summary>
        private MailMessageInfo DocumentCheckMailForUpdates(MailAccount account, IOfferDocument doc)

        {



            if (!doc.ValuesController.Contains("PartnerID"))

            {

                return null;

            }



            // The literal key "PartnerID" is used here rather than FieldNamePartnerID, so a
            // renamed partner field is not found by this lookup.
            var email = MailService.GetPartnerOrderEmail(doc.ValuesController["PartnerID"].KeyValue);



            if (string.IsNullOrEmpty(email))

            {

                return null;

            }



            // Messages are loaded from the document date onward. Those without attachments are
            // removed and the rest are ordered newest first, which the early exit below depends
            // on.
            var msgColl = MailService.LoadMessageFromSince(account, email, doc.DocumentDate, null);



            msgColl.RemoveMailWithNoAttachments();



            msgColl.SortByDateDesc();



            for (int i = 0; i < msgColl.Count; i++)

            {



                // Since the list is newest first, the first message dated at or before
                // DocumentDate ends the scan, as every later one is older still. Messages without
                // a date are not cut off and have their attachments checked.
                if (msgColl[i].Date.HasValue)

                {

                    if (msgColl[i].Date.Value <= doc.DocumentDate)

                    {

                        return null;

                    }

                }



                var fileNames = msgColl[i].GetAttachemtFileNames();



                for (int j = 0; j < fileNames.Length; j++)

                {

                    if (OfferFileCheckName(doc, fileNames[j]))

                    {

                        // The matching attachment name is stored on the message so
                        // CheckMailForUpdates can pass it on to UpdateDocumentFromMailInfo.
                        msgColl[i].FileNameToExport = fileNames[j];

                        return msgColl[i];

                    }

                }

            }



            return null;



        }



        /// <summary>

        /// Lazy initialize MailService.

        /// If MailService not exists in system returns null.

        /// </summary>

        private MailService GetMailService()

        {



            // Returns null when MailServiceID is 0. On the first successful lookup, a service
            // without an address book gets one: the only registered PartnerService when exactly
            // one exists, otherwise an AdressBookOffersBased over this service. Later calls return
            // the cached instance at once, so that setup runs only once.
            if (MailServiceID == 0)

            {

                return null;

            }



            if (_mailService == null)

            {

                _mailService = AppManager.GetService(MailServiceID) as MailService;

            }

            else

            {

                return _mailService;

            }



            // A lookup that gives nothing is not cached, so the next access tries the service
            // again.
            if (_mailService == null)

            {

                return null;

            }



            if (_mailService.AdressBook == null)

            {

                var ports = AppManager.GetServices(typeof(PartnerService));



                // Zero or several PartnerService instances both lead to the offers-based address
                // book, which draws partners from this service's documents.
                if (ports.Length == 1)

                {

                    _mailService.AdressBook = ports[0] as PartnerService;

                }

                else

                {

                    _mailService.AdressBook = new AdressBookOffersBased(this);

                }



            }



            return _mailService;



        }



        public MailService MailService => GetMailService();



        /// <remarks>

        /// Run to force check mail accounts 

        /// for update  prices

        /// </remarks>

        public virtual void CheckMailForUpdates(MailAccount account)

        {

            // MailService goes through GetMailService, so the first check also performs the lazy
            // lookup and the address-book setup.
            if (MailService == null)

            {

                return;

            }



            // Matches are collected in a first pass and applied in a second, so the updates run
            // only after the enumeration of OfferDocuments has finished.
            var dict = new Dictionary<IOfferDocument, MailMessageInfo>();



            foreach (var doc in OfferDocuments)

            {

                var info = DocumentCheckMailForUpdates(account, doc);

                if (info != null)

                {

                    dict.Add(doc, info);

                }

            }



            foreach (var doc in dict.Keys)

            {

                UpdateDocumentFromMailInfo(dict[doc], doc, dict[doc].FileNameToExport);

            }



        }





        #endregion



        #region Offer document interface



        /// <summary>
        /// Reads the abstract hook on every access; see FindOfferRow.
        /// </summary>
        public bool OfferRowsHaveID => GetOfferRowsHaveID();



        /// <summary>
        /// Inserts or updates a field configuration. A new entry gets the mapping ID and both
        /// flags; an existing entry has those three values overwritten. srv is used only when
        /// creating. Keys match case-insensitively through the dictionary comparer.
        /// </summary>
        protected void CheckConfigRequiedField(IOfferService srv, string fieldName, int intMapID, bool singleSource, bool allowEmpty)

        {

            if (!_dictFieldsConfig.ContainsKey(fieldName))

            {

                var fieldConfig = new ConfigOfferRowField(srv, fieldName, intMapID);

                fieldConfig.AllowEmpty = allowEmpty;

                fieldConfig.SingleSource = singleSource;



                _dictFieldsConfig.Add(fieldName, fieldConfig);

            }

            else

            {

                _dictFieldsConfig[fieldName].InternalMappingID = intMapID;

                _dictFieldsConfig[fieldName].SingleSource = singleSource;

                _dictFieldsConfig[fieldName].AllowEmpty = allowEmpty;

            }

        }



        /// <summary>
        /// Builds a new set from DataFieldsID and _config on every call; nothing is cached.
        /// </summary>
        public ConfigDataFieldSet GetConfigDataFieldSet()

        {

            return new ConfigDataFieldSet(DataFieldsID, "DataFieldsID", _config);

        }



        /// <summary>
        /// Uses the configured type name through the factory. An empty name, or a type that is not
        /// an OfferRowDataField, falls back to the plain OfferRowDataField. Configuration is copied
        /// in before the service is attached.
        /// </summary>
        private OfferRowDataField CreateOfferRowDataField(ConfigDataField config)

        {

            OfferRowDataField df;



            if (string.IsNullOrEmpty(config.DataFieldTypeName))

            {

                df = new OfferRowDataField();

            }

            else

            {

                df = AppManager.Factory.CreateObject(config.DataFieldTypeName) as OfferRowDataField;

                if (df == null)

                {

                    df = new OfferRowDataField();

                }

            }



            df.RetrieveConfigField(config);

            df.Service = this as IOfferService;



            return df;



        }



        /// <summary>
        /// True when no field in the list has the given content type, so an empty list counts every
        /// type as missing.
        /// </summary>
        private bool RequiuedColumnContentTypeMissing(List<OfferRowDataField> list, OfferColumnType tp)

        {

            for (int i = 0; i < list.Count; i++)

            {

                if (list[i].ColumnContentType.Equals(tp))

                {

                    return false;

                }

            }

            return true;

        }



        /// <summary>
        /// A field with the same name (case-insensitive) is replaced in place only when its content
        /// type differs, so it keeps its position. With the same type, the existing field stays and
        /// df is dropped. Otherwise df is appended.
        /// </summary>
        private void AddRequiedOfferRowField(List<OfferRowDataField> list, OfferRowDataField df)

        {

            for (int i = 0; i < list.Count; i++)

            {

                if (list[i].FieldName.Equals(df.FieldName, StringComparison.CurrentCultureIgnoreCase))

                {

                    if (list[i].ColumnContentType != df.ColumnContentType)

                    {

                        list[i] = df;

                    }

                    return;

                }

            }



            list.Add(df);

        }



        /// <summary>

        /// Overwrote for add more fields. Must call base methods. THE ORDER OF THE FIELDS IS IMPORTANT.

        /// </summary>

        public virtual OfferRowDataField[] ProduceOfferRowFields()

        {

            // Configured fields come first, in configuration order. Required defaults follow in a
            // fixed order, each only if its content type is missing: native name, native price,
            // calculated price, bar code, native ID, comment. If configuration defines only a
            // native-name field, five defaults are added after it. Overrides must call the base
            // method and keep this order.
            var fieldSet = new ConfigDataFieldSet(DataFieldsID, "DataFieldsID", _config);

            var lst = new List<OfferRowDataField>();

            for (int i = 0; i < fieldSet.Count; i++)

            {

                var df = CreateOfferRowDataField(fieldSet[i]);

                lst.Add(df);

            }



            if (RequiuedColumnContentTypeMissing(lst, OfferColumnType.nativeName))

            {

                var natNameField = new OfferRowDataFieldNativeName();

                // The native-name, native-price and price defaults take the DN_ constants as
                // captions, while the later three use the configurable Caption* properties.
                natNameField.Caption = RaltaTec.OfferServiceBase.DN_NATIVE_NAME;

				natNameField.Service = this as IOfferService;



                AddRequiedOfferRowField(lst, natNameField);

            }



            if (RequiuedColumnContentTypeMissing(lst, OfferColumnType.nativePrice))

            {

                var natPriceField = new OfferRowDataFieldNativePrice();

                natPriceField.Caption = RaltaTec.OfferServiceBase.DN_NATIVE_PRICE;

				natPriceField.Service = this as IOfferService;



                AddRequiedOfferRowField(lst, natPriceField);



            }



            if (RequiuedColumnContentTypeMissing(lst, OfferColumnType.calculatedPrice))

            {

                var prcPriceField = new OfferRowDataFieldPrice();

                prcPriceField.Caption = OfferServiceBase.DN_PRICE;

				prcPriceField.Service = this as IOfferService;



                AddRequiedOfferRowField(lst, prcPriceField);

            }



            if (RequiuedColumnContentTypeMissing(lst, OfferColumnType.barCode))

            {

                var barCodeField = new OfferRowDataFieldBarCode();

                barCodeField.Caption = CaptionBarCode;

				barCodeField.Service = this as IOfferService;



                AddRequiedOfferRowField(lst, barCodeField);



            }



            if (RequiuedColumnContentTypeMissing(lst, OfferColumnType.nativeID))

            {

                var nativeIdField = new OfferRowDataFieldNativeID();

                nativeIdField.Caption = CaptionNativeID;

				nativeIdField.Service = this as IOfferService;



                AddRequiedOfferRowField(lst, nativeIdField);



            }



            if (RequiuedColumnContentTypeMissing(lst, OfferColumnType.comment))

            {

                var commentField = new OfferRowDataFieldComment();

                commentField.Caption = CaptionComment;

				commentField.Service = this as IOfferService;



                AddRequiedOfferRowField(lst, commentField);



            }



            return lst.ToArray();



        }



        /// <summary>
        /// Gathers internal mapping IDs from _dictFieldsConfig and sorts them ascending. With
        /// onlySerializable, MN_PRICE and every field whose config exists and is Calculated are
        /// left out. Entries -1000, -1001 and -1004 give [-1001, -1000] by default and [-1004,
        /// -1001, -1000] when onlySerializable is false.
        /// </summary>
        public List<int> GetSortedFieldsID(bool onlySerializable = true)

        {

            var result = new List<int>();



            foreach (var itm in _dictFieldsConfig.Keys)

            {

                if (!onlySerializable)

                {

                    result.Add(_dictFieldsConfig[itm].InternalMappingID);

                }

                else

                {

                    if ((_dictFieldsConfig[itm].InternalMappingID == MN_PRICE)

                        || (_dictFieldsConfig[itm].ConfigExist && _dictFieldsConfig[itm].ConfigField.Calculated))

                    {

                        continue;

                    }

                    result.Add(_dictFieldsConfig[itm].InternalMappingID);

                }

            }



            result.Sort();

            return result;

        }



        /// <summary>
        /// Returns null at once when rows carry no IDs. Otherwise it asks each document in list
        /// order and returns the first row found.
        /// </summary>
        public IOfferRow FindOfferRow(int rowID)

        {

            if (!OfferRowsHaveID)

            {

                return null;

            }



            foreach (var doc in OfferDocuments)

            {

                var r = doc.Rows.FindRow(rowID);

                if (r != null)

                {

                    return r;

                }

            }



            return null;

        }



        #endregion



        #region Offers Info



        /// <summary>
        /// Pair behind the PriceListKeyWords property, using ';' as the separator in both
        /// directions.
        /// </summary>
        private string GetPriceListKeyWords()

        {

            return PriceListKeyWordsList.ToSerializeString(";");

        }



        private void SetPriceListKeyWords(string val)

		{

			PriceListKeyWordsList = val.FromSerializeString(";");

		}



		#endregion



		#region interface implementation



		#region IOfferService





		#region offers list control



		/// <returns>

		/// If doc is already in list return false and show error messages if errorMessageIfExists set to true.

		/// </returns>

		public bool AddOfferToList(IOfferDocument doc, bool errorMessageIfExists = false)

		{



			// When Add refuses the document and errorMessageIfExists is true, the reason is shown
			// and false is returned. When it is false, control goes on: the tree is refreshed and
			// true is returned. VisualManager is dereferenced without a check, so it must be set.
			if (!OfferDocuments.Add(doc, out string errMsg))

			{

				if (errorMessageIfExists)

				{

					AppManager.SendMessage(errMsg, GetDisplayName(), MessageLevel.error);

					return false;

				}            

			}



			VisualManager.UpdateOffersTree();



			return true;

		}



        /// <summary>
        /// The tree is refreshed only when the document was actually in the list.
        /// </summary>
        public void RemoveOfferFromList(IOfferDocument doc)

        {

            if (OfferDocuments.Contains(doc))

            {

                OfferDocuments.Remove(doc);

                VisualManager.UpdateOffersTree();

            }

        }



        public void UnloadDocumentRows(IOfferDocument doc)

        {

            // Rows and order are dropped, but the document stays in OfferDocuments;
            // ClearOffersList removes the documents themselves.
            doc.Rows.Clear();

            doc.ClearOrder();

        }



        public void ClearOffersList()

        {



            // Each document is unloaded before the list is emptied, and the offers tree is not
            // refreshed here.
            foreach (var doc in OfferDocuments)

            {

                UnloadDocumentRows(doc);

            }



            OfferDocuments.Clear();



        }



        /// <returns>

        /// Returns all documents for  specified partner

        /// </returns>

        public IOfferDocument[] GetOfferDocumentsByPartnerID(object partnerID)

        {

            // Matches by string form, so an int 42 matches a document whose partner ID is the
            // string "42". A null or DBNull argument returns an empty array instead of searching.
            if (partnerID.IsNullOrDBNull())

            {

                return new IOfferDocument[0];

            }



            var lst = new List<IOfferDocument>();



            foreach (var doc in OfferDocuments)

            {

                if (doc.GetPartnerID().ToString().Equals(partnerID.ToString()))

                {

                    lst.Add(doc);

                }

            }



            return lst.ToArray();

        }



        #region Actual checks



        /// <summary>

        /// Проверяет являются ли документы актуальными. Все документы данного сервиса!

        /// </summary>

        /// <param name="description">Текстовое описание, которое будет отображаться в качестве описания прогресса выполнения.</param>

        /// <param name="formatStringStepSecription">Строка с форматом - должна содержать два параметра - первый параметр, индекс, второй параметр, значение, которе будет отображаться в качестве описания шага прогресса</param>

        public virtual void CheckAllDocumentsActual(string description, string formatStringStepSecription)

		{



		}



        #endregion



        #endregion



        #region IGingerService service members



        public IGingerDocument GetDocument(object documentID)

        {

            // Returns the first document whose ID has the same string form as documentID; null
            // gives null without a search.
            if (documentID == null)

            {

                return null;

            }



            foreach (var doc in OfferDocuments)

            {

                if (doc.DocumentID.ToString().Equals(documentID.ToString()))

                {

                    return doc;

                }

            }



            return null;

        }



        #endregion



        public SelectionOffersManager GetSelectionManager()

        {

            // Returns null when the component ID is 0. A creation that gives null, or a
            // non-SelectionOffersManager object, is not cached, so later calls try again.
            if (SelectionOffersManagerComponentID == 0)

            {

                return null;

            }



            if (_selectionOffersManager == null)

            {

                _selectionOffersManager = AppManager.CreateComponent(SelectionOffersManagerComponentID) as SelectionOffersManager;

            }



            return _selectionOffersManager;

        }



        /// <summary>

        /// Удаляет явно указанную OfferRow из результирующей выборки. Удаяление производится с помощью SetDoNotActivate() соответствующего Document

        /// </summary>

        /// <param name="rowID">ID записи, которая не должна быть выбрана в списке результатов</param>

        /// <returns>В случае успешного удаления возвращает true, иначе false</returns>

        public bool DeActivateOfferRow(int rowID)

        {

            // Depends on FindOfferRow, so it returns false whenever rows have no IDs or the ID is
            // not found; otherwise the row's own document decides.
            var row = FindOfferRow(rowID);

            if (row == null)

            {

                return false;

            }



            return row.Document.DeActivateOfferRow(row);

        }



        #region Offers selection





        /// <summary>
        /// The live list, not a copy; callers that change it bypass SelectedOfferRowsChanged.
        /// </summary>
        public List<IOfferRow> SelectedRows => _selectedRows;



        public event EventHandler SelectedOfferRowsChanged;



        /// <summary>
        /// Returns a snapshot array, so later selection changes do not affect it.
        /// </summary>
        public IOfferRow[] GetOffersSelection()

        {

            return _selectedRows.ToArray();

        }



        /// <summary>
        /// An out-of-range index gives null rather than an exception.
        /// </summary>
        public IOfferRow GetOfferSelectionRow(int index)

        {

            if (index < 0 || index >= _selectedRows.Count)

            {

                return null;

            }



            return _selectedRows[index];

        }



        /// <summary>

        /// Очищает список выбранных записей

        /// </summary>

        public void ClearOffersSelection()

        {

            // With UseOffersSelectionForOrder set, the orders of every document are cleared and
            // _selectedRows is left untouched; otherwise only the list is cleared.
            if (UseOffersSelectionForOrder)

            {

                for (int i = 0; i < OfferDocuments.Count; i++)

                {

                    OfferDocuments[i].ClearOrder();

                }

            }

            else

            {

                _selectedRows.Clear();

            }



            // Raised in both branches, even when nothing was selected.
            SelectedOfferRowsChanged?.Invoke(this, new EventArgs());

        }



        /// <summary>

        /// Удаляет запись из выбранных

        /// </summary>

        /// <param name="row"></param>

        public void RemoveRowFromSelection(IOfferRow row)

        {

            // The event is raised even when the row was not in the selection.
            if (_selectedRows.Contains(row))

            {

                _selectedRows.Remove(row);

            }



            SelectedOfferRowsChanged?.Invoke(this, new EventArgs());

        }



        #endregion



        #region Orders



        /// <summary>
        /// Evaluates GetOrderManager on every access.
        /// </summary>
        public IOrderManager OrderManager => GetOrderManager();



        /// <summary>

        /// Возвращает заказы в виде разделенных табуляцией строк.Записи разделяются переводом на новую строку.

        /// </summary>

        /// <param name="doc">Документ, для которого возвращаетсмя заказ</param>

        /// <returns>Заказ для переноса (Ctrl+C, Ctrl+V)</returns>

        public string GetOrderTabulatedString(IOfferDocument doc)

        {

            StringBuilder result = new StringBuilder();



            // One line per row with a non-zero order, negative quantities included: native name,
            // quantity and price, separated by tabs. Lines are joined with CRLF and the text has
            // no trailing newline, so no ordered rows give an empty string.
            for (int i = 0; i < doc.Rows.Count; i++)

            {

                var order=doc.Rows[i].OrderQuantaty;

                if (order == 0m)

                {

                    continue;

                }



                if (result.Length > 0)

                {

                    result.Append("\r\n");

                }



                result.Append(doc.Rows[i].NativeName);

                result.Append("\t");

                result.Append(order);

                result.Append("\t");

                // The custom format writes the spaces as literal group separators, while the
                // decimal separator follows the current culture.
                result.Append(doc.Rows[i].NativePrice.ToString("### ### ##0.00"));

            }



            return result.ToString();

        }



		/// <summary>
		/// Keeps _selectedRows in step with one row's quantity: zero removes it and a positive
		/// quantity adds it once. The event fires only when the list actually changes. A negative
		/// quantity matches neither branch and leaves the list as it is.
		/// </summary>
		public virtual void SetOfferRowOrdered(IOfferRow row)

		{

			if (row.OrderQuantaty == 0m)

			{

				if (_selectedRows.Contains(row))

				{

					_selectedRows.Remove(row);

					SelectedOfferRowsChanged?.Invoke(this, new EventArgs());

				}



				return;



			}



			if (row.OrderQuantaty > 0m && !_selectedRows.Contains(row))

			{

				_selectedRows.Add(row);

				SelectedOfferRowsChanged?.Invoke(this, new EventArgs());

			}



		}



        /// <summary>

        /// Возвращает запись для заказа, пример (артикул , наименова, количество, цена) – Ctrl+C, Ctrl+V

        /// </summary>

        /// <param name="row">

        /// Запись прайс-листа

        /// </param>

        /// <returns>Разделенная табуляцией строка</returns>

        public virtual string GetOrderFromOfferRowTabulatedString(IOfferRow row)

        {

            // Quantity is always "1". The article column is written only when NativeID is not
            // blank, so a row gives four tab-separated fields with an article and three without.
            StringBuilder result = new StringBuilder();



            if (!string.IsNullOrWhiteSpace(row.NativeID))

            {

                result.Append(row.NativeID);

                result.Append("\t");

            }



            result.Append(row.NativeName);

            result.Append("\t");

            result.Append("1");

            result.Append("\t");

            result.Append(row.NativePrice.ToString("### ### ##0.00"));



            return result.ToString();

        }



        /// <summary>

        /// Устанавливает значение для заказа

        /// </summary>

        /// <param name="nativeName">Наименование товара в нативном формате</param>

        /// <param name="quant">Количество</param>

        /// <param name="partnerID">Код «партнера», дилера, поставщика</param>

        /// <returns>При успешном завершении возвращает true, иначе false</returns>

        public bool AddOrder(string nativeName, decimal quant, int partnerID)

        {

            // Adds quant to the first row whose NativeName matches exactly (ordinal,
            // case-sensitive), searching the partner's documents in list order, and returns true.
            // An existing quantity of 2 plus quant 3 gives 5. False means no document of that
            // partner has such a row.
            foreach (var doc in OfferDocuments)

            {

                if (doc.GetPartnerID() == partnerID)

                {

                    foreach (var row in doc.Rows)

                    {

                        if (row.NativeName == nativeName)

                        {

                            decimal newQuant = row.OrderQuantaty + quant;

                            row.OrderQuantaty = newQuant;

                            return true;

                        }

                    }

                }

            }



            return false;

        }



        /// <summary>

        /// Оформляет заказ MobilePM

        /// </summary>

        /// <param name="doc">Файл заказа MobilePM</param>

        public bool ImportMobilePMOrder(MobilePMOrderDocument doc)

        {

            // Everything is checked before any change. An empty order, or one with rows missing
            // from current price lists, returns false with a message and changes nothing.
            if (doc.Rows.Count == 0)

            {

                AppManager.SendMessage("В заказе нет записей", GetDisplayName(), MessageLevel.info);

                return false;

            }



            if (doc.HaveRowsNotExistsOffer())

            {

                AppManager.SendMessage("В заказе есть записи отсутствующие в текущих прайс-листах.", GetDisplayName(), MessageLevel.warning);

                return false;

            }



            // Each imported row adds its quantity to its offer row.
            foreach (var row in doc.Rows)

            {

                row.AddOrderToOfferRow();

            }





            // Every document that has an order afterwards is saved, including documents that
            // already had orders before this import.
            foreach (var doc2 in OfferDocuments)

            {

                if (doc2.GetOrderExists())

                {

                    OrderManager.Save(doc2);

                }

            }



            return true;

        }



        /// <summary>
        /// Column order is fixed, and ExportAllOrderTable and ExportDocOrderTable write by index (0
        /// for row ID through 12 for partner name), so any change here must be made there too. Only
        /// the native price, price and order columns are typed decimal; the rest default to string.
        /// </summary>
        private DataTable CreateExportOrderTable()

        {

            var table = new DataTable("ExportOrders");



            table.Columns.Add(FieldNameRowID);

            table.Columns.Add(FieldNameNativeID);

            table.Columns.Add(FieldNameBarCode);

            table.Columns.Add(FieldNameNativeName);

            table.Columns.Add(FieldNameNativePrice, typeof(decimal));

            table.Columns.Add(FieldNamePrice, typeof(decimal));

            table.Columns.Add(FieldNameOrder, typeof(decimal));

            table.Columns.Add(FieldNameProductID);

            table.Columns.Add(FieldNameProductName);

            table.Columns.Add(FieldNameDocID);

            table.Columns.Add(FieldNameDocDate);

            table.Columns.Add(FieldNamePartnerID);

            table.Columns.Add(FieldNamePartnerName);



            return table;



        }



        /// <summary>
        /// One table row per ordered row across all documents, in document order. The document
        /// columns repeat the owning document's values on each row.
        /// </summary>
        public DataTable ExportAllOrderTable()

        {

            var table = CreateExportOrderTable();



            foreach (var doc in OfferDocuments)

            {

                var lst = doc.GetOrderedRows();

                for (int i = 0; i < lst.Count; i++)

                {

                    var dr = table.NewRow();



                    dr[0] = lst[i].GetRowID();

                    dr[1] = lst[i].NativeID;

                    dr[2] = lst[i].BarCode;

                    dr[3] = lst[i].NativeName;

                    dr[4] = lst[i].NativePrice;

                    // Math.Round with two digits rounds midpoints to even by default, so 2.125
                    // becomes 2.12 and 2.135 becomes 2.14.
                    dr[5] = Math.Round(lst[i].Price, 2);

                    dr[6] = lst[i].OrderQuantaty;

                    dr[7] = lst[i].ProductID;

                    dr[8] = GetProductName(lst[i].ProductID);

                    dr[9] = doc.DocumentID;

                    dr[10] = doc.DocumentDate;

                    dr[11] = doc.GetPartnerID();

                    dr[12] = doc.PartnerName;



                    table.Rows.Add(dr);

                }

            }

            return table;

        }



        /// <summary>
        /// Same layout as ExportAllOrderTable, limited to one document's ordered rows.
        /// </summary>
        public DataTable ExportDocOrderTable(IOfferDocument doc)

        {

            var table = CreateExportOrderTable();



            var lst = doc.GetOrderedRows();



            for (int i = 0; i < lst.Count; i++)

            {

                var dr = table.NewRow();



                dr[0] = lst[i].GetRowID();

                dr[1] = lst[i].NativeID;

                dr[2] = lst[i].BarCode;

                dr[3] = lst[i].NativeName;

                dr[4] = lst[i].NativePrice;

                dr[5] = Math.Round(lst[i].Price, 2);

                dr[6] = lst[i].OrderQuantaty;

                dr[7] = lst[i].ProductID;

                dr[8] = GetProductName(lst[i].ProductID);

                dr[9] = doc.DocumentID;

                dr[10] = doc.DocumentDate;

                dr[11] = doc.GetPartnerID();

                dr[12] = doc.PartnerName;



                table.Rows.Add(dr);

            }



            return table;

        }





        /// <summary>

        /// Очищает заказы перед новым действием

        /// </summary>

        /// <param name="withConfirm">Запрашивать подвтерждение у пользователя перед выполнением действия. Если false - подчистку выполняет быстро без запроса</param>

        public virtual void ClearOrderAll(bool withConfirm = true)

        {



            // Without confirmation, every document with an order is cleared and the whole tree is
            // refreshed once at the end.
            if (!withConfirm)

            {

                foreach (var doc in OfferDocuments)

                {

                    if (doc.GetOrderExists())

                    {

                        doc.ClearOrder();

                    }

                }



                VisualManager.UpdateOffersTree();



                return;

            }



            // With a history component configured, the user chooses yes (save, then clear only if
            // the save reports success), no (clear without saving) or cancel (nothing happens).
            // Without a usable component, a plain confirmation decides.
            if (SaveOrderHistoryComponentID > 0)

            {

                var compSave = AppManager.CreateComponent(SaveOrderHistoryComponentID) as IGingerExecutableComponent;



                if (compSave != null)

                {



                    var conf = AppManager.ConfirmOrCancel("Сохранить заказы перед удалением?", MessageLevel.info);



                    if (conf == YesNoCancel.yes)

                    {

                        compSave.Execute();



                        // A failed save leaves every order in place, so history is never lost by
                        // clearing.
                        if (compSave.ExecuteResult)

                        {

                            ClearOrderAll(false);

                        }



                    }

                    else if (conf == YesNoCancel.no)

                    {

                        ClearOrderAll(false);

                    }

                }

                else

                {

                    if (AppManager.Confirm("Все заказы будут удалены", MessageLevel.warning))

                    {

                        ClearOrderAll(false);

                    }

                }

            }

            else

            {

                if (AppManager.Confirm("Все заказы будут удалены", MessageLevel.warning))

                {

                    ClearOrderAll(false);

                }



            }



        }



        /// <summary>

        /// Очищает заказ перед новым действием в пределах одного документа

        /// </summary>

        /// <param name="withConfirm">Запрашивать подвтерждение у пользователя перед выполнением действия. Если false - подчистку выполняет быстро без запроса</param>

        public virtual void ClearOrderDocument(IOfferDocument doc, bool withConfirm = true)

        {



            // Without confirmation only this document is cleared, and only its node in the tree is
            // refreshed.
            if (!withConfirm)

            {

                doc.ClearOrder();

                VisualManager.UpdateOffersTree(doc);

                return;

            }



            if (SaveOrderHistoryComponentID > 0)

            {

                var compSave = AppManager.CreateComponent(SaveOrderHistoryComponentID) as IGingerExecutableComponent;



                if (compSave != null)

                {

                    var conf = AppManager.ConfirmOrCancel("Сохранить заказ перед удалением?", MessageLevel.info);



                    if (conf == YesNoCancel.yes)

                    {

                        // The document ID goes into the component's execute context under
                        // FieldNameDocID so the save can be limited to this document;
                        // ClearOrderAll passes no such key.
                        compSave.ExecuteContext.Add(FieldNameDocID, doc.DocumentID);

                        compSave.Execute();



                        if (compSave.ExecuteResult)

                        {

                            ClearOrderDocument(doc, false);

                        }



                    }

                    else if (conf == YesNoCancel.no)

                    {

                        ClearOrderDocument(doc, false);

                    }

                }

                else

                {

                    if (AppManager.Confirm("Заказ будет удален.", MessageLevel.warning))

                    {

                        ClearOrderDocument(doc, false);

                    }

                }

            }

            else

            {

                if (AppManager.Confirm("Заказ будет удален.", MessageLevel.warning))

                {

                    ClearOrderDocument(doc, false);

                }

            }



        }



        #region Request documents



        /// <summary>

        /// Создает документ-запрос на основе документа-прайс-листа, которые выбран пользователем. Документ-запрос при этом дополняется, но не сохраняется

        /// </summary>

        /// <param name="offerDoc">Документ-прайс-лист, выбранный пользователем</param>

        /// <param name="requestDoc">Документ-запрос, который создается. В случае возникновения ошибки равен null.</param>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool CreateRequestDocumentFromOrder(IOfferDocument offerDoc, out IRequestDocument requestDoc)

        {



            // Creates an empty document of configuration RequestDocumentConfigID. A creation that
            // is not an IRequestDocument shows a popup and returns false.
            requestDoc = AppManager.DocumentCreateEmpty(RequestDocumentConfigID) as IRequestDocument;



            if (requestDoc == null)

            {

                AppManager.SendPopupMessage("Не удается создать документ - запрос поставщику", GetDisplayName(), MessageLevel.error);

                return false;

            }



            // The app manager is attached only when the document has none. If that setup fails,
            // false is returned while requestDoc still holds the created object.
            if (requestDoc.AppManager == null)

            {

                if (!((IGingerComponent)requestDoc).SetAppManager(AppManager, AppManager.ConfigManager.Documents.Find(RequestDocumentConfigID)))

                {

                    return false;

                }

            }





            // Fill with a document copies its order into the request; the two siblings below
            // differ only in calling FillTitle with the document or Fill with a single row.
            return requestDoc.Fill(offerDoc);



        }



        /// <summary>

        /// Создает документ-запрос на основе документа-прайс-листа, которые выбран пользователем. Документ-запрос при этом дополняется, но не сохраняется

        /// </summary>

        /// <param name="offerDoc">Документ-прайс-лист, выбранный пользователем</param>

        /// <param name="requestDoc">Документ-запрос, который создается. В случае возникновения ошибки равен null.</param>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool CreateRequestDocumentFromOffer(IOfferDocument offerDoc, out IRequestDocument requestDoc)

        {

            requestDoc = AppManager.DocumentCreateEmpty(RequestDocumentConfigID) as IRequestDocument;



            if (requestDoc == null)

            {

                AppManager.SendPopupMessage("Не удается создать документ - запрос поставщику", GetDisplayName(), MessageLevel.error);

                return false;

            }



            if (requestDoc.AppManager == null)

            {

                if (!((IGingerComponent)requestDoc).SetAppManager(AppManager, AppManager.ConfigManager.Documents.Find(RequestDocumentConfigID)))

                {

                    return false;

                }

            }





            // Only the header is filled here; CreateRequestDocumentsFromBasket then appends the
            // basket lines with AppendOrder.
            return requestDoc.FillTitle(offerDoc);



        }



        /// <summary>

        /// Создает документ-запрос на основе OfferRow, которая выбрана пользователем, подсчитывая заказанные товары. Документ-запрос при этом дополняется, но не сохраняется

        /// </summary>

        /// <param name="row">Запись прайс-листа, выбранная пользователем</param>

        /// <param name="requestDoc">Документ-запрос, который создается. В случае возникновения ошибки равен null.</param>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool CreateRequestDocumentFromRow(IOfferRow row, out IRequestDocument requestDoc)

        {

            requestDoc = AppManager.DocumentCreateEmpty(RequestDocumentConfigID) as IRequestDocument;



            if (requestDoc == null)

            {

                AppManager.SendPopupMessage("Не удается создать документ - запрос поставщику", GetDisplayName(), MessageLevel.error);

                return false;

            }



            if (requestDoc.AppManager == null)

            {

                if (!((IGingerComponent)requestDoc).SetAppManager(AppManager, AppManager.ConfigManager.Documents.Find(RequestDocumentConfigID)))

                {

                    return false;

                }

            }





            // Fill receives one row, so the request is built from that row alone.
            return requestDoc.Fill(row);



        }



        /// <summary>

        /// Возвращает true, если в системе настроен документ-запрос

        /// </summary>

        public bool CanRequest => AppManager.ConfigManager.Documents.Exists(RequestDocumentConfigID);



        /// <summary>

        /// Создает запросы из заказов

        /// </summary>

        /// <remarks>

        /// После создания очищает перенесенные в запрос заказы

        /// </remarks>

        [ScriptableMethod("Перенести заказы из прайс-листов в запросы")]

        public void CreateRequestDocumentsFromOrder(string confirm = null)

        {

            // A blank confirm text skips the prompt; a non-blank one must be accepted or nothing
            // happens.
            if (!string.IsNullOrWhiteSpace(confirm))

            {

                if (!AppManager.Confirm(confirm, MessageLevel.info))

                {

                    return;

                }

            }



            // Each document with an order gets its own request. The order is cleared only after
            // its request was created and filled, so a failure leaves that order in place and
            // shows a warning.
            foreach (var doc in OfferDocuments)

            {

                if (doc.GetOrderExists())

                {

                    IRequestDocument requestDoc;

                    if (CreateRequestDocumentFromOrder(doc, out requestDoc))

                    {

                        var sb = new StringBuilder();

                        sb.Append("Заказ для ");

                        sb.Append(doc.PartnerName);

                        sb.Append(" перенсен в ");

                        sb.Append(requestDoc.GetTitleString());



                        doc.ClearOrder();



                        AppManager.SendPopupMessage(sb.ToString(), GetDisplayName(), MessageLevel.info);

                    }

                    else

                    {

                        AppManager.SendMessage("Заказ для " + doc.PartnerName + " не удалось перенести", GetDisplayName(), MessageLevel.warning);

                    }

                }

            }



        }



        /// <summary>

        /// Создает запросы из корзины

        /// </summary>

        /// <remarks>

        /// После создания запросов корзина очищается, если ошибок не было

        /// </remarks>

        [ScriptableMethod("Перенести корзину в запросы")]

        public void CreateRequestDocumentsFromBasket(string confirm = null)

        {

            // An empty basket stops with a popup before any prompt.
            if (_basket.Count == 0)

            {

                AppManager.SendPopupMessage("Корзина пуста", GetDisplayName(), MessageLevel.warning);

                return;

            }



            if (!string.IsNullOrWhiteSpace(confirm))

            {

                if (!AppManager.Confirm(confirm, MessageLevel.info))

                {

                    return;

                }

            }



            var docList = _basket.GetOfferDocuments();



            // Failures are counted rather than returned early, so the remaining documents are
            // still processed.
            int errorCount = 0;

            foreach (var doc in docList)

            {



                IRequestDocument requestDoc;

                // Creation fills only the header; AppendOrder then adds this document's basket
                // items, and either step failing counts as one error.
                if (CreateRequestDocumentFromOffer(doc, out requestDoc))

                {

                    if (!requestDoc.AppendOrder(_basket.GetBasketItems(doc)))

                    {

                        errorCount++;

                    }

                }

                else

                {

                    errorCount++;

                }

            }



            // The basket is cleared only if every document succeeded. One failure keeps it whole,
            // including items already copied into requests that did succeed.
            if (errorCount == 0)

            {

                _basket.Clear();

                AppManager.SendPopupMessage("Новые запросы успешно сохранены", GetDisplayName(), MessageLevel.info);



            }

            else

            {

                AppManager.SendPopupMessage("Есть ошибки при сохранении запросов. Корзина НЕ БЫЛА очищена.", GetDisplayName(), MessageLevel.warning);

            }



        }



        #endregion



        #endregion



        #region Search in offers

        /// <summary>

        /// Возвращает коллекцию всех лексем, со всех  прайс-листов (используется при построении пользовательского интерфейса подсказок в результатах поиска)

        /// </summary>

        /// <returns>Массив строк</returns>

        public virtual string[] GetAllLexems()

        {

            // Lexems are deduplicated case-insensitively across all documents, disabled ones
            // included, and the resulting array has no defined order.
            var col = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);



            foreach (var ofr in OfferDocuments)

            {

                foreach (var lex in ofr.IndexLexem.GetLexems())

                {

                    col.Add(lex);

                }

            }



            return col.ToArray();

        }



        /// <summary>

        /// Возвращает ИСТИНА, если в строке прайс-листа есть обязательные лексемы, отсутствующие в поиске

        /// </summary>

        public bool HasOuterRequiedLexem(OfferNameProducer nameProducer, IOfferRow row)

        {

            // Fetches the row's lexems with the flag set to true and returns true at the first one
            // the engine marks as required that the query's word infos lack. If a row has lexems
            // "cable" and "3m", "3m" is required and the query lacks it, the result is true;
            // missing lexems that are not required never count.
            var lexems = row.GetLexems(true);

            for (int i = 0; i < lexems.Length; i++)

            {

                if (Engine.IsRequied(lexems[i]))

                {

                    if (!nameProducer.ContainsInWordInfos(lexems[i]))

                    {

                        //Если лексема из прайса требует совпадения, и ее нет в списке для поиска

                        return true;

                    }

                }

            }



            return false;



        }



		/// <summary>

		/// Возвращает ИСТИНА, если в строке прайс-листа есть лексемы, отсутсвующие у пользователя

		/// </summary>

		public bool HasOuterRequiedLexem(IOfferRow row, WordInfoCollection checkWordsCollection)

		{

			// Same test as the overload above, with the user's words given as a
			// WordInfoCollection.
			var lexems = row.GetLexems(true);

			for (int i = 0; i < lexems.Length; i++)

			{

				if (Engine.IsRequied(lexems[i]))

				{

					if (!checkWordsCollection.Exists(lexems[i]))

					{

						//Если лексема из прайса требует совпадения, и ее нет в списке для поиска

						return true;

					}

				}

			}



			return false;



		}



		/// <summary>

		/// Возвращает ИСТИНА, если в коллекции есть лексемы, отсутсвующие у пользователя

		/// </summary>

		public bool HasOuterRequiedLexem(string[] lexems, WordInfoCollection checkWordsCollection)

		{

			// Same test over a ready lexem array; an empty array returns false.
			for (int i = 0; i < lexems.Length; i++)

			{

				if (Engine.IsRequied(lexems[i]))

				{

					if (!checkWordsCollection.Exists(lexems[i]))

					{

						//Если лексема из прайса требует совпадения, и ее нет в списке для поиска

						return true;

					}

				}

			}



			return false;



		}



		public bool HasOuterRequiedLexem(string fullName, NameParser parser, WordInfoCollection checkWordsCollection)

		{

			// The name is split by the given parser with its flag false, then tested like a lexem
			// array.
			var lexems = parser.Split(fullName, false);



			return HasOuterRequiedLexem(lexems, checkWordsCollection);

		}



		/// <summary>

		/// Выбор прайс-лист строк по лексемам. Прайс-листы, отключенные методом SetDoNotActivate() игнорируются 

		/// </summary>

		/// <param name="lexems">Лексемы для поиска</param>

		/// <returns>В случае отсутствия или null в lexems возвращает пустую коллекцию, иначе непустую коллекцию</returns>

		/// <remarks>

		/// Используется при подсветке лексем справочников.

		/// </remarks>

		public List<IOfferRow> SelectByLexems(string[] lexems)

        {

            // All lexems are combined into one SelectionWords query, so rows are selected by the
            // index's rule for the whole set. Disabled documents are skipped, and results follow
            // document order.
            var result = new List<IOfferRow>();

            var si = new SelectionWords();



            for (int i = 0; i < lexems.Length; i++)

            {

                si.AddWordInfo(Engine.ProduceWordInfo(lexems[i]));

            }



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    result.AddRange(offer.IndexLexem.Select(si.ToArray()).ToArray());

                }

            }



            return result;

        }



        /// <summary>

        /// Выбор прайс-лист строк по артиклу. Прайс-листы, отключенные методом SetDoNotActivate() игнорируются 

        /// </summary>

        /// <param name="articul">Артикул для поиска</param>

        /// <returns>В случае отсутствия возвращает пустую коллекцию, иначе непустую коллекцию</returns>

        public List<IOfferRow> SelectByArticuls(string articul)

        {

            // Each enabled document's article index is asked with the same article; results follow
            // document order.
            var result = new List<IOfferRow>();



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    result.AddRange(offer.IndexArticul.Select(articul));

                }

            }



            return result;

        }



        /// <summary>

        /// Выбор прайс-лист строк по образцу. Прайс-листы, отключенные методом SetDoNotActivate() игнорируются 

        /// </summary>

        /// <param name="pattern">Образец для поиска</param>

        /// <returns>В случае отсутствия возвращает пустую коллекцию, иначе непустую коллекцию</returns>

        public List<IOfferRow> SelectWith(string pattern)

        {

            // The pattern matching rule belongs to each document's SelectOfferRowsWith; here
            // results from enabled documents are simply concatenated.
            var result = new List<IOfferRow>();



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    result.AddRange(offer.SelectOfferRowsWith(pattern));

                }

            }



            return result;

        }





        /// <summary>

        /// Закрытый метод выборки записей

        /// </summary>        

        /// <remarks>

        /// Выборка не блокируется, то есть можно вызывать асинхронно. Если selectLexems равен null, возвращает пустой список

        /// </remarks>

        public List<IOfferRow> SelectOffersRows(string[][] selectLexems, string[][] exceptLexems)

        {

            // Null selectLexems gives an empty list; exceptLexems is passed through unchanged.
            // There is no result limit in this overload.
            if (selectLexems == null)

            {

                return new List<IOfferRow>();

            }



            int allOffers = 0;



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    allOffers += offer.Rows.Count;

                }

            }



            var result = new List<IOfferRow>();



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    result.AddRange(offer.SelectOfferRows(selectLexems, exceptLexems));

                }

            }



            return result;



        }





        /// <summary>

        /// Закрытый метод выборки записей

        /// </summary>        

        /// <param name="selectLexems">Данные  для поиска вхождение, разделенные по строкам</param>

        /// <remarks>

        /// Выборка не блокируется, то есть можно вызывать асинхронно. Если selectLexems равен null, возвращает пустой список

        /// </remarks>

        public List<IOfferRow> SelectOffersRows(string[][] selectLexems, string[][] exceptLexems, out bool limited)

        {

            // limited is set first, so it is false on every path that does not reach the cap.
            limited = false;



            if (selectLexems == null)

            {

                return new List<IOfferRow>();

            }



            int allOffers = 0;



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    allOffers += offer.Rows.Count;

                }

            }



            var result = new List<IOfferRow>();



            foreach (var offer in OfferDocuments)

            {

                if (!offer.Disabled)

                {

                    var lst = offer.SelectOfferRows(selectLexems, exceptLexems);

                    // Results are added whole per document. When the next batch would bring the
                    // total to or past the cap, that batch is dropped and the partial list
                    // returned. With a cap of 3000, 2500 rows found so far and 600 in the next
                    // document, 2500 rows come back with limited set; 2400 plus 600 also stops.
                    if (result.Count + lst.Count >= LimitCheckResults && LimitCheckResults > 0)

                    {

                        limited = true;

                        return result;

                    }

					result.AddRange(lst);

                }

            }



            return result;



        }



        public List<IOfferRow> SelectOffersRows(OfferNameProducer nameProducer, out bool limited, bool checkResults=false)

        {

           

		   // When the cap is hit, the partial list is returned without the required-lexem filter.
		   var baseResult = SelectOffersRows(nameProducer.GetSelectLexems(), nameProducer.GetExceptLexems(), out limited);



           if(limited)

           {

				return baseResult;

           }



		   // With checkResults, rows that need a required lexem missing from the query are
		   // removed, so the result can only shrink.
		   if(!checkResults)

           {

				return baseResult;

		   }



		   var result = new List<IOfferRow>(baseResult.Count);



		   foreach(var row in baseResult)

           {

				if(!HasOuterRequiedLexem(nameProducer, row))

                {

						result.Add(row);

                }



           }



		   return result;

        }





		#endregion



		#region offers

		/// <summary>

		/// Возвращает все записи из всех прайс-листов

		/// </summary>

		/// <returns>В случае отсутствия возвращает пустую коллекцию, иначе непустую коллекцию</returns>

		public List<IOfferRow> GetAllActiveOffers()

        {

            // Rows from every document, disabled ones included, are gathered and sorted by native
            // name.
            var result = new List<IOfferRow>();

            foreach (var offerDoc in OfferDocuments)

            {

                result.AddRange(offerDoc.Rows.ToArray());

            }



            SortOfferRowsByNativeName(result);



            return result;

        }



        /// <summary>
        /// Base answer is false; subclasses that support excluding rows override it.
        /// </summary>
        public virtual bool AllowExcludeOfferRows() => false;



		/// <summary>

		/// Returns all linked offers for specified productID

		/// </summary>

		/// <param name="productID">ProductID to be checked</param>

		/// <returns>

		/// List of offers relevant to productID provided.

		/// </returns>

		public virtual List<IOfferRow> GetAllLinkedOffers(object productID)

        {	

			// A null productID returns an empty list. Only rows marked Defined are compared, by
			// string form, so 5 and "5" match.
			var result = new List<IOfferRow>();

			if (productID == null)

			{

				return result;

			}



			for (int i = 0; i < OfferDocuments.Count; i++)

			{



				foreach (var row in OfferDocuments[i].Rows)

				{

					if (row.Defined)

					{

						if (productID.ToString().Equals(row.ProductID.ToString()))

						{

							result.Add(row);

						}

					}

				}

			}

			return result;

        }



		/// <summary>

		/// Returns row x document matrix

		/// </summary>

		/// <param name="activeOnly">

		/// If True returns only rows avaliable now, if False returns all rows for all documents 

		/// </param>

		public virtual OffersMatrix GetMatrix(bool activeOnly = false)

        {



			return new OffersMatrix();



		}



		#endregion



		#region Offer services



		/// <summary>
		/// A listener already in the list is ignored, so it is never notified twice per call.
		/// </summary>
		public void AddListener(IOfferServiceContextListener listener)

        {

            if (_listenersList.Contains(listener))

            {

                return;

            }

            _listenersList.Add(listener);

        }



        public void RemoveListener(IOfferServiceContextListener listener)

        {

            if (_listenersList.Contains(listener))

            {

                _listenersList.Remove(listener);

            }

        }



        /// <summary>

        /// Плдоставляет выбранную запись из прайс-листа, который выбрал пользователь в область ITypeListener 

        /// </summary>

        /// <param name="row">Выбранная запись</param>

        public void SetOfferRowInContext(IOfferRow row, bool translateGlobalContext=true)

        {

            // Every visible, listening listener gets the row first, in registration order.
            for (int i = 0; i < _listenersList.Count; i++)

            {

                if (_listenersList[i].Visible)

                {

                    if (_listenersList[i].ContextListening)

                    {

                        _listenersList[i].SetOffer(row);

                    }

                }

            }



            if (EnableGlobalContextSending && translateGlobalContext)

            {



                // Listeners that are listening are switched off during the global send and
                // switched back on afterwards. If the raised change event reaches
                // UpdateListenersFromGlobalContext during the send, these listeners are skipped
                // and do not get their own selection echoed back.
                var lst = new List<IOfferServiceContextListener>();



                foreach (var listener in _listenersList)

                {

                    if (listener.ContextListening)

                    {

                        lst.Add(listener);

                        listener.ContextListening = false;

                    }

                }



                GlobalContextSend(row);



                // Only listeners that were switched off above are re-enabled; those that were not
                // listening stay off.
                for (int i = 0; i < lst.Count; i++)

                {

                    lst[i].ContextListening = true;

                }

            }



        }



        /// <summary>
        /// Adds the row ID under the offer entity and the native name under the native-name entity,
        /// each only when resolved, then raises one change event either way.
        /// </summary>
        public void GlobalContextSend(IOfferRow row)

        {

            if (_offerEntity != null)

            {

                AppManager.GlobalContextValueAdd(_offerEntity, row.GetRowID(), true);

            }



            if (_nativeNameEntity != null)

            {

                AppManager.GlobalContextValueAdd(_nativeNameEntity, row.NativeName, true);

            }



            AppManager.GlobalContextRaiseChangeEvent();



        }



        /// <summary>

        /// Поставляет выбранный  пользователем код номенклатуры в область ITypeListener 

        /// </summary>

        /// <param name="productKey">Код номенклаутуры</param>

        public void SetProductInContext(object productKey)

        {

            // The check uses reference equality on object, so the same instance passed twice is
            // skipped, while a null key always goes through.
            if ((_currentProductKey != null) && (_currentProductKey == productKey))

            {

                return;

            }



            // The key is remembered before the listeners are notified, so a listener that calls
            // back with the same instance is ignored.
            _currentProductKey = productKey;



            for (int i = 0; i < _listenersList.Count; i++)

            {

                if (_listenersList[i].Visible)

                {

                    if (_listenersList[i].ContextListening)

                    {

                        _listenersList[i].SetProductID(productKey);

                    }

                }

            }

        }



        public void UpdateListenersFromGlobalContext()

        {

            // Each visible, listening listener gets the current global value under its own context
            // name, and only when that name exists in the global context.
            for (int i = 0; i < _listenersList.Count; i++)

            {

                if (_listenersList[i].Visible)

                {

                    if (_listenersList[i].ContextListening)

                    {

                        if (AppManager.GlobalContextValueExists(_listenersList[i].ContextNameListen))

                        {

                            _listenersList[i].SetGlobalContextValue(AppManager.GlobalContextValueGet(_listenersList[i].ContextNameListen));

                        }

                    }

                }

            }

        }



        public void SetListeningValueFromContext(string key, object value)

        {



            // Null or DBNull values are ignored. The key is matched against each listener's
            // ContextNameListen case-insensitively.
            if (value.IsNullOrDBNull())

            {

                return;

            }



            for (int i = 0; i < _listenersList.Count; i++)

            {

                if (_listenersList[i].Visible)

                {

                    if (_listenersList[i].ContextListening)

                    {

                        if (_listenersList[i].ContextNameListen.Equals(key, StringComparison.CurrentCultureIgnoreCase))

                        {

                            _listenersList[i].SetGlobalContextValue(value);

                        }

                    }

                }

            }

        }



		#endregion



		#region Visual manager members



		/// <summary>

		/// Gets assigned visual manager. 

		/// </summary>

		public IOffersVisualComponentManager VisualManager { get; private set; }



		/// <summary>
		/// These show methods only forward to VisualManager, so they need the visual manager that
		/// SetAppManager creates.
		/// </summary>
		public void ShowOfferDocument(IOfferDocument doc)

		{

			VisualManager.ShowOfferDocument(doc);

		}



		public void ShowOfferSelector()

		{

			VisualManager.ShowOffersTree();

		}



		public void ShowSearch()

		{

			VisualManager.ShowOffersSearch();

		}



		public void ShowArticulSearch()

		{

			VisualManager.ShowOffersArticulSearch();

		}



		public void ShowMail() => VisualManager.ShowMailAccountsForDownload();



		/// <summary>
		/// Deletion runs only after the visual manager's confirmation, and its result is returned
		/// unchanged.
		/// </summary>
		public bool DeleteDocumentDialog(IOfferDocument document)

		{

			if (!VisualManager.QueryForDelete(document))

			{

				return false;

			}

			return DeleteDocument(document);

		}



		/// <summary>
		/// The dialog edits a separate WordInfo. Only on confirmation is it copied onto the
		/// original, a generated state promoted to normal, and the result posted to the engine.
		/// </summary>
		public bool EditWordInfoDialog(WordInfo info)

		{



			bool result = false;



			WordInfo newInfo;

			if (VisualManager.EditWordInfo(info, out newInfo))

			{

				newInfo.CopyTo(info);

				if (info.State == WordInfoState.generated)

				{

					info.State = WordInfoState.normal;

				}

				Engine.PostWordInfo(info);

				result = true;

			}



			return result;

		}



		public void SaveWordInfo(WordInfo info)

		{

			// A generated state is promoted to normal before posting, just as EditWordInfoDialog
			// does after a confirmed edit.
			if (info.State == WordInfoState.generated)

			{

				info.State = WordInfoState.normal;

			}

			Engine.PostWordInfo(info);



		}



		/// <summary>

		/// Вызывает диалог редактирования ключевых слов для писем с прайсами. 

		/// </summary>

		/// <returns>В случае успешного завершения возвращает true, иначе false</returns>

		public bool EditPriceListKeyWords()

		{

			// The new list is persisted under the key "PriceListKeyWords" only when the dialog
			// reports success.
			bool result = VisualManager.EditOfferKeyWords();

			if (result)

			{

				AppManager.Settings.SaveStringProperty(ConfigID, "PriceListKeyWords", PriceListKeyWords);

			}



			return result;



		}



		public void SendSearchName(string value)

		{

			// Null or empty names are not sent.
			if (string.IsNullOrEmpty(value))

			{

				return;

			}



			VisualManager.SendSearchName(value);



		}



        /// <summary>
        /// Rows found by the given lexems are reindexed, each with its own document's parser,
        /// instead of rebuilding whole indexes.
        /// </summary>
        private void RebuildIndexesInSelection(string[] lexems)

        {

            var rowsList = SelectByLexems(lexems);



            foreach (var row in rowsList)

            {

                row.Document.IndexLexem.ReindexOfferRow(row.Document.GetParser(), row, lexems);

            }

        }



        /// <summary>

        /// Вызывает диалог ввода словосочетаний

        /// </summary>

        /// <param name="inputName">Строка, по которой будет произведен поиск прайльстов, выбор или объединение их и вызван диалог объединения слов</param>

        /// <param name="noRebuildIndex">True - пользователь отвечает за перестроение индексов. В любом другом случае произвести перестроение под свою ответственность</param>

        /// <returns>

        /// Возвращает true, если пользователь успешно объединил введенные слова в одно словосочетание, иначе false

        /// </returns>

        /// <remarks>

        /// Для приложений без ГУИ не работает

        /// </remarks>

        public bool InputCombination(string inputName, bool noRebuildIndex = false)

        {

            // Blank input returns false without opening the dialog. Cancelling the dialog also
            // returns false and leaves the engine unchanged.
            if (string.IsNullOrWhiteSpace(inputName))

            {

                return false;

            }



            string combination;



            if (!VisualManager.SelectCombination(inputName, out combination))

            {

                return false;

            }



            // The chosen combination is split on spaces with empty parts removed, so "red  wine"
            // gives "red" and "wine".
            var combinationLexems = combination.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);



            Engine.LexemsCombinationAdd(combinationLexems);



            // With noRebuildIndex the combination is stored, but existing indexes are left as they
            // are until the caller rebuilds them.
            if (noRebuildIndex)

            {

                return true;

            }



            // Only the rows matching the combination's words are reindexed.
            RebuildIndexesInSelection(combinationLexems);



            return true;

        }



        /// <summary>

        /// Вызывает диалог ввода словосочетаний

        /// </summary>

        /// <param name="inputName">Строка, по которой будет вызван диалог объединения слов</param>

        /// <param name="combination">Объединенная строка</param>

        /// <param name="combinatedLexems">Разделенные пробелом лексемы объедененной строки</param>

        /// <param name="noRebuildIndex">True - пользователь отвечает за перестроение индексов. В любом другом случае произвести перестроение под свою ответственность</param>

        /// <returns>

        /// Возвращает true, если пользователь успешно объединил введенные слова в одно словосочетание, иначе false. В случае неудачного завершения дополнительные параметры равны пустой строке и пустому массиву строк.

        /// </returns>

        /// <remarks>

        /// Для приложений без ГУИ не работает

        /// </remarks>

        public bool InputCombination(string inputName, out string combination, out string[] combinatedLexems, bool noRebuildIndex = false)

        {

            // The out values are set before any return, so callers get an empty string and empty
            // array on every failure path.
            combination = string.Empty;

            combinatedLexems = new string[0];



            if (string.IsNullOrWhiteSpace(inputName))

            {

                return false;

            }



            string combinationStr;



            if (!VisualManager.SelectCombination(inputName, out combinationStr))

            {

                return false;

            }



            // The outputs are filled only after the dialog was confirmed.
            combination = combinationStr;



            combinatedLexems = combination.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);



            Engine.LexemsCombinationAdd(combinatedLexems);



            if (noRebuildIndex)

            {

                return true;

            }



            RebuildIndexesInSelection(combinatedLexems);



            return true;

        }



        /// <summary>

        /// Удаляет словосочетание и делает с него разбор на лексемы

        /// </summary>

        /// <param name="combination">Удаляемое словосочетание</param>

        /// <param name="noRebuildIndex">True - пользователь отвечает за перестроение индексов. В любом другом случае произвести перестроение под свою ответственность</param>

        /// <returns>

        /// True в случае успешного завершения, иначе false

        /// </returns>

        public bool RemoveCombination(string combination, bool noRebuildIndex = false)

        {

            // Rows are selected before the engine forgets the combination, since the lookup by the
            // combination may no longer find them afterwards.
            var rowsList = SelectByLexems(new string[] { combination });



            Engine.LexemCombinationRemove(combination);



            if (noRebuildIndex)

            {

                return true;

            }



            // Each affected row is reindexed with its document's parser, now without the removed
            // combination.
            foreach (var row in rowsList)

            {

                row.Document.IndexLexem.ReindexOfferRow(row.Document.GetParser(), row, new string[] { combination });

            }



            return true;



        }



        /// <summary>

        /// Удаляет словосочетание и делает с него разбор на лексемы

        /// </summary>

        /// <param name="combination">Удаляемое словосочетание</param>

        /// <param name="noRebuildIndex">True - пользователь отвечает за перестроение индексов. В любом другом случае произвести перестроение под свою ответственность</param>

        /// <param name="newLexems">Массив лексем, полученный при разборе на лексемы словосочетания</param>

        /// <returns>

        /// True в случае успешного завершения, иначе false

        /// </returns>

        public bool RemoveCombination(string combination, out string[] newLexems, bool noRebuildIndex = false)

        {

            var rowsList = SelectByLexems(new string[] { combination });



            // newLexems is computed by a plain space split whether or not the index is rebuilt.
            newLexems = combination.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);



            Engine.LexemCombinationRemove(combination);



            if (noRebuildIndex)

            {

                return true;

            }



            foreach (var row in rowsList)

            {

                row.Document.IndexLexem.ReindexOfferRow(row.Document.GetParser(), row, new string[] { combination });

            }



            return true;



        }



        /// <summary>

        /// Вызывает диалог С ГВИ для редактирования лимита результатов поиска

        /// </summary>

        public void EditLimitResults()

        {

            // Builds an integer editor from the LimitCheckResults property metadata, so its
            // caption and description come from that property's attributes.
            var df = new DataFieldInteger();

            df.ApplyAppManager(AppManager);

            df.RetrievePropertyInfo(GetType().GetProperty("LimitCheckResults"));



            var val = new ValueController(df);

            val.Value = LimitCheckResults;



            // The limit changes only when the dialog is confirmed.
            if (AppManager.ExecuteValueControllerDialog(val))

            {

                LimitCheckResults = val.ValueAsInteger();

            }

        }



        #endregion



        #region Export Api



        /// <summary>

        /// Создает выходной массив данных

        /// </summary>

        /// <param name="exportFieldNames">Названия полей, которые будут выгружены</param>

        /// <param name="captions">Названия колонок в целевой выгрузке. Размер массива должен соответсвовать exportFieldNames</param>

        /// <param name="lst">Выгружаемый список</param>

        /// <returns>Вфходной массив данных, готовый для отправки экспортеру</returns>

        public object[][] CreateExportArray(List<IOfferRow> lst, string[] exportFieldNames, string[] captions = null)

        {

            // When captions are given, their count must equal the field-name count; otherwise an
            // error is sent and null returned.
            if (captions != null)

            {

                if (captions.Length != exportFieldNames.Length)

                {

                    AppManager.SendMessage("Using captions requied to be equal fieldNames order and length", GetDisplayName(), MessageLevel.error);

                    return null;

                }

            }



            // Row 0 is the header, so 3 rows give 4 entries: field names or captions, then one
            // value array per row in list order.
            var result = new object[lst.Count + 1][];



            var fieldValues = new object[exportFieldNames.Length];

            for (int i = 0; i < exportFieldNames.Length; i++)

            {

                if (captions == null)

                {

                    fieldValues[i] = exportFieldNames[i];

                }

                else

                {

                    fieldValues[i] = captions[i];

                }

            }

            result[0] = fieldValues;



            for (int i = 0; i < lst.Count; i++)

            {

                result[i + 1] = lst[i].GetValues(exportFieldNames);

            }



            return result;

        }



        /// <summary>

        /// Создает входной массив данных для экпспортера

        /// </summary>

        /// <param name="lst">Данные для отправки экспортеру</param>

        /// <param name="fields">Поля, которые будут выгружены</param>

        /// <returns>Массив для заполнения</returns>

        public object[][] CreateExportArray(List<IOfferRow> lst, DataField[] fields)

        {

            // Unlike the overload above, there is no header row: the result has exactly lst.Count
            // entries.
            var fieldNames = new string[fields.Length];



            for (int i = 0; i < fields.Length; i++)

            {

                fieldNames[i] = fields[i].FieldName;

            }



            var result = new object[lst.Count][];



            for (int i = 0; i < lst.Count; i++)

            {

                result[i] = lst[i].GetValues(fieldNames);

            }



            return result;

        }



        /// <summary>

        /// Создает массив для экспорта выбранных записей

        /// </summary>

        public object[][] CreateOffersSelectionExportArray(DataField[] fields, List<IOfferRow> selectedRows)

        {

            // Same as CreateExportArray with fields, so no header row.
            return CreateExportArray(selectedRows, fields);

        }



        /// <summary>

        /// Выгрузка общих предложений

        /// </summary>

        /// <param name="exporter">Переданный объект экспортера</param>

        /// <param name="exportName">Название выгружаемого предмета</param>

        /// <param name="fileName">Имя выходного файла результата экспорта</param>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool ExportCommonOffer(IExporter exporter, string exportName, string fileName)

        {

            var lst = new List<IOfferRow>();



            object[][] data = new object[lst.Count + 1][];



            var captions = new object[] { "Артикул", "Штрих-код", "Наименование", "Цена", "Поставщик", "Дата" };



            data[0] = captions;



            for (int i = 0; i < lst.Count; i++)

            {

                object[] row = new object[6];

                row[0] = lst[i].NativeID;

                row[1] = lst[i].BarCode;

                row[2] = lst[i].NativeName;

                row[3] = lst[i].NativePrice;

                row[4] = lst[i].Document.PartnerName;

                row[5] = lst[i].Document.DocumentDate.ToString("dd.MM.yy");

                data[i + 1] = row;

            }



            // Exporter exceptions go to RaiseErrorMessage and become a false result.
            try

            {

                exporter.WriteArray(data, exportName, fileName);

            }

            catch (Exception ex)

            {

                RaiseErrorMessage(ex.Message);

                return false;

            }



            return true;

        }



        public bool ExportOfferRows(List<IOfferRow> lst, IExporter exporter, string exportName, string fileName)

        {



            // Row 0 holds seven fixed Russian captions; each data row follows that column order.
            // The date is written with two-digit day, month and year separated by dots.
            object[][] data = new object[lst.Count + 1][];



            var captions = new object[] { "Артикул", "Штрих-код", "Наименование", "Заказ", "Цена", "Поставщик", "Дата" };



            data[0] = captions;



            for (int i = 0; i < lst.Count; i++)

            {

                object[] row = new object[7];

                row[0] = lst[i].NativeID;

                row[1] = lst[i].BarCode;

                row[2] = lst[i].NativeName;

                row[3] = lst[i].OrderQuantaty;

                row[4] = lst[i].NativePrice;

                row[5] = lst[i].Document.PartnerName;

                row[6] = lst[i].Document.DocumentDate.ToString("dd.MM.yy");

                data[i + 1] = row;

            }



            // Any exporter exception is reported and turned into false; nothing is retried.
            try

            {

                exporter.WriteArray(data, exportName, fileName);

            }

            catch (Exception ex)

            {

                RaiseErrorMessage(ex.Message);

                return false;

            }



            return true;

        }



        #endregion





        #region Export orders

        /// <summary>

        /// Создает упрощенный заказ для прайс-листа

        /// </summary>

        /// <param name="doc">Прайс-лист для экспорта заказа</param>

        /// <param name="exporter">Переданный объект экспортера</param>

        /// <param name="outputFileName">Имя выходного файла результата экспорта</param>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool ExportOrderSimple(IOfferDocument doc, IExporter exporter, string outputFileName)

        {



            // Writes only rows with a non-zero order under five fixed captions, taking quantities
            // from the rows themselves; negative quantities are included.
            try

            {

                var outputDataList = new List<object[]>();



                object[] captions = new object[] { "Артикул", "Штрих-код", "Наименование", "Заказ", "Цена" };



                outputDataList.Add(captions);



                for (int i = 0; i < doc.Rows.Count; i++)

                {

                    var times = doc.Rows[i].OrderQuantaty;

                    if (times == 0m)

                    {

                        continue;

                    }



                    var row = new object[] { doc.Rows[i].NativeID, doc.Rows[i].BarCode, doc.Rows[i].NativeName, times, doc.Rows[i].NativePrice };



                    outputDataList.Add(row);

                }



                exporter.WriteArray(outputDataList.ToArray(), "Заказ", outputFileName);



            }

            catch (Exception ex)

            {

                // Any failure while building or writing is reported under the service's name and
                // returns false.
                AppManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.error);

                return false;

            }



            return true;



        }



        /// <summary>

        /// Создает вариант прайс-листа с проставленными количествами в качестве заказа

        /// </summary>

        /// <param name="doc">Прайс-лист для экспорта заказа</param>

        /// <param name="exporter">Переданный объект экспортера</param>

        /// <param name="outputFileName">Имя выходного файла результата экспорта</param>

        /// <remarks>

        /// Прайс-лист должен быть установленного формата для экспорта - иначе выдается предупреждение и экспорт НЕ выполняется и возращается false.

        /// </remarks>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool ExportOrderNative(IOfferDocument doc, IExporter exporter, string outputFileName)

        {

			// Writes quantities back into a copy of the original source file, so the document must
			// keep its source bytes and a column mapping with an order column.
			var sourceData = doc.GetSourceBytes();



			if (sourceData == null)

			{

				AppManager.SendMessage("Нет исходных двоичных данных для выгрузки прайс-листа.", doc.GetDisplayName(), MessageLevel.warning);

				return false;

			}



			if (sourceData.Length == 0)

			{

				AppManager.SendMessage("Массив исходных двоичных данных для выгрузки прайс-листа пустой.", doc.GetDisplayName(), MessageLevel.warning);

				return false;

			}



            var outputValues = new CellValuesCollection();



            // Any table mapper without an order column fails the whole export before anything is
            // written.
            var mapper = OfferSourceColumnMapperList.Create(doc);



            if (mapper.Count == 0)

            {

                AppManager.SendMessage("Отсутсвует разметка исходных данных!", GetDisplayName(), MessageLevel.warning);

                return false;

            }



            if (!mapper.AllMappersHaveOrder())

            {

                AppManager.SendMessage("В разметке исходных данных не указана колонка для заказа.", GetDisplayName(), MessageLevel.warning);

                return false;

            }



            var skiped = new List<IOfferRow>();

            try

            {

                for (int i = 0; i < doc.Rows.Count; i++)

                {

                    var times = doc.Rows[i].OrderQuantaty;

                    if (times == 0)

                    {

                        continue;

                    }



                    // Each ordered row is addressed by the table and row it came from in the
                    // source file.
                    var adr = new CellAdress();

                    adr.RowIndex = doc.Rows[i].SourceRowIndex;

                    adr.TableIndex = doc.Rows[i].SourceTableIndex;



                    // Rows with a negative table or row index, no mapper for their table, or a
                    // negative order column are skipped and counted.
                    if ((adr.TableIndex < 0) || (adr.RowIndex < 0))

                    {

                        skiped.Add(doc.Rows[i]);

                        continue;

                    }



                    var tableMapper = mapper.GetTableMapper(adr.TableIndex);



                    if (tableMapper == null)

                    {

                        skiped.Add(doc.Rows[i]);

                        continue;

                    }



                    if (tableMapper.ColumnOrderIndex < 0)

                    {

                        skiped.Add(doc.Rows[i]);

                        continue;

                    }



                    // The quantity goes into the order column of the row's table, at its original
                    // row.
                    adr.ColumnIndex = tableMapper.ColumnOrderIndex;

                    outputValues.Add(adr, times);

                }



                // The exporter takes the collected cell values together with the source bytes and
                // produces the output file.
                exporter.Export(outputValues, sourceData, outputFileName);



            }

            catch (Exception ex)

            {

                AppManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.error);

                return false;

            }



            // Skipped rows do not fail the export; their count is reported as a warning after
            // success.
            if (skiped.Count > 0)

            {

                AppManager.SendMessage(skiped.Count.ToString() + " записи(ей) были пропущены!", GetDisplayName(), MessageLevel.warning);

            }



            return true;



        }





		/// <summary>

		/// Экспорт отдельно определенных количеств

		/// </summary>

		public bool ExportOrderSimple(IOfferDocument doc, IExporter exporter, string outputFileName, IOfferOrderAloneCollection quantityCollection)

        {



            // Same layout as ExportOrderSimple, but quantities come from quantityCollection
            // instead of the rows, so row orders are not needed or changed.
            try

            {

                var outputDataList = new List<object[]>();



                object[] captions = new object[] { "Артикул", "Штрих-код", "Наименование", "Заказ", "Цена" };



                outputDataList.Add(captions);



                for (int i = 0; i < doc.Rows.Count; i++)

                {

                    var times = quantityCollection.GetOrderQuantity(doc.Rows[i]);

                    if (times == 0m)

                    {

                        continue;

                    }



                    var row = new object[] { doc.Rows[i].NativeID, doc.Rows[i].BarCode, doc.Rows[i].NativeName, times, doc.Rows[i].NativePrice };



                    outputDataList.Add(row);

                }



                exporter.WriteArray(outputDataList.ToArray(), "Заказ", outputFileName);



            }

            catch (Exception ex)

            {

                AppManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.error);

                return false;

            }



            return true;



        }



        /// <summary>

        /// Создает вариант прайс-листа с проставленными количествами в качестве заказа

        /// </summary>

        /// <param name="doc">Прайс-лист для экспорта заказа</param>

        /// <param name="exporter">Переданный объект экспортера</param>

        /// <param name="outputFileName">Имя выходного файла результата экспорта</param>

        /// <remarks>

        /// Прайс-лист должен быть установленного формата для экспорта - иначе выдается предупреждение и экспорт НЕ выполняется и возращается false.

        /// </remarks>

        /// <returns>В случае успешного завершения возвращает true, иначе false</returns>

        public bool ExportOrderNative(IOfferDocument doc, IExporter exporter, string outputFileName, IOfferOrderAloneCollection quantityCollection)

        {



			// Same flow as ExportOrderNative, taking quantities from quantityCollection and
			// sending English messages.
			var sourceData = doc.GetSourceBytes();



			if(sourceData == null)

			{

				AppManager.SendMessage("No source loaded", doc.GetDisplayName(), MessageLevel.warning);

				return false;

			}



			if(sourceData.Length == 0)

            {

				AppManager.SendMessage("Source is empty", doc.GetDisplayName(), MessageLevel.warning);

				return false;

			}



            var outputValues = new CellValuesCollection();





            var mapper = OfferSourceColumnMapperList.Create(doc);



            if (mapper.Count == 0)

            {

                AppManager.SendMessage("No mappers found!", GetDisplayName(), MessageLevel.warning);

                return false;

            }



            if (!mapper.AllMappersHaveOrder())

            {

                AppManager.SendMessage("Not all mappers have valid order column", GetDisplayName(), MessageLevel.warning);

                return false;

            }



            var skiped = new List<IOfferRow>();

            try

            {

                for (int i = 0; i < doc.Rows.Count; i++)

                {

                    // A row with zero quantity in the collection is left out of the written
                    // values.
                    decimal times = quantityCollection.GetOrderQuantity(doc.Rows[i]);

                    if (times == 0)

                    {

                        continue;

                    }



                    var adr = new CellAdress();

                    adr.RowIndex = doc.Rows[i].SourceRowIndex;

                    adr.TableIndex = doc.Rows[i].SourceTableIndex;



                    if ((adr.TableIndex < 0) || (adr.RowIndex < 0))

                    {

                        skiped.Add(doc.Rows[i]);

                        continue;

                    }



                    var tableMapper = mapper.GetTableMapper(adr.TableIndex);



                    if (tableMapper == null)

                    {

                        skiped.Add(doc.Rows[i]);

                        continue;

                    }



                    if (tableMapper.ColumnOrderIndex < 0)

                    {

                        skiped.Add(doc.Rows[i]);

                        continue;

                    }



                    adr.ColumnIndex = tableMapper.ColumnOrderIndex;

                    outputValues.Add(adr, times);

                }



                exporter.Export(outputValues, sourceData, outputFileName);



            }

            catch (Exception ex)

            {

                AppManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.error);

                return false;

            }



            if (skiped.Count > 0)

            {

                AppManager.SendMessage(skiped.Count.ToString() + " was missing!", GetDisplayName(), MessageLevel.warning);

            }



            return true;



        }



		/// <summary>

		/// Сохраняет заказы – выгружаются все заказы из всех документов в соответствии с переданным экспортером и именем файла

		/// </summary>

		/// <param name="exporter">Переданный объект экспортера</param>

		/// <param name="outputFileName">Имя выходного файла результата экспорта</param>

		/// <returns>В случае успешного завершения возвращает true, иначе false</returns>

		public virtual bool ExportOrders(IExporter exporter, string outputFileName)

        {

            // Ordered rows from every document are gathered and sorted by partner name, so each
            // partner's rows end up grouped together.
            var lst = new List<IOfferRow>();



            foreach (var doc in OfferDocuments)

            {

                lst.AddRange(doc.GetOrderedRows());

            }



            SortOfferRowsByDocumentPartnerName(lst);



            // Row 0 is the five-column header, so n ordered rows give n + 1 entries.
            object[][] data = new object[lst.Count + 1][];



            var captions = new object[] { "Артикул", "Наименование", "Количество", "Цена", "Поставщик" };



            data[0] = captions;



            for (int i = 0; i < lst.Count; i++)

            {

                object[] row = new object[5];

                row[0] = lst[i].NativeID;

                row[1] = lst[i].NativeName;

                row[2] = lst[i].OrderQuantaty;

                row[3] = lst[i].NativePrice;

                row[4] = lst[i].Document.PartnerName;

                data[i + 1] = row;

            }



            try

            {

                exporter.WriteArray(data, "Заказы", outputFileName);

            }

            catch (Exception ex)

            {

                RaiseErrorMessage(ex.Message);

                return false;

            }



            return true;

        }

        #endregion



        /// <summary>

        /// Записывает XML DataSet

        /// </summary>

        public void WriteExchangeDataSet()

        {

            // The partners table is required; the products table is passed on as returned.
            var partnersTable = GetPartnersTable();



            if (partnersTable == null)

            {

                AppManager.SendMessage("Не удалось получить таблицу поставщиков", GetDisplayName(), MessageLevel.error);

                return;

            }



            // Cancelling the file dialog writes nothing. WriteSchema stores the schema in the same
            // XML file as the data.
            if (AppManager.SelectFileNameToSave("XML Dataset|*.xml", out string fileName, ".xml"))

            {

                var ds = PMUtils.CreateExchangeDataSet(this, partnersTable, GetProductsTable());

                ds.WriteXml(fileName, XmlWriteMode.WriteSchema);

                AppManager.SendMessage("Данные выгружены", GetDisplayName(), MessageLevel.info);

            }



        }



		#endregion



		#region Averages



		/// <summary>
		/// Never null after SetAppManager, thanks to the AverageManager fallback.
		/// </summary>
		public IPriceMarkupCalculator Averages => _averageManager;



		#endregion



		#region statics



		/// <summary>
		/// Static twin of GetFieldInternalMapping that always compares with the default DN_ and DF_
		/// constants and ignores overrides. It maps the same eighteen names and returns 0 for
		/// others, IsNew included.
		/// </summary>
		public static int GetDefinedInternalMappingID(string dataPropertyName)

		{

			if (dataPropertyName.Equals(DN_NATIVE_NAME, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_NATIVE_NAME;

			}



			if (dataPropertyName.Equals(DN_NATIVE_ID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_NATIVE_ID;

			}



			if (dataPropertyName.Equals(DN_NATIVE_PRICE, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_NATIVE_PRICE;

			}



			if (dataPropertyName.Equals(DN_BARCODE, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_BARCODE;

			}



			if (dataPropertyName.Equals(DN_PRICE, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_PRICE;

			}



			if (dataPropertyName.Equals(DN_COMMENT, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_COMMENT;

			}



			if (dataPropertyName.Equals(DN_ORDER, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_ORDER;

			}



			if (dataPropertyName.Equals(DN_PRODUCT_ID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_PRODUCT_ID;

			}



			if (dataPropertyName.Equals(DN_FORMATTED_NAME, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_FORMATTED_NAME;

			}



			if (dataPropertyName.Equals(DN_ROWID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_ROWID;

			}



			if (dataPropertyName.Equals(DF_PARTNERID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_PARTNERID;

			}



			if (dataPropertyName.Equals(DF_PARTNERNAME, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_PARTNERNAME;

			}



			if (dataPropertyName.Equals(DF_DOCDATE, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_DATE;

			}



			if (dataPropertyName.Equals(DF_DOCID, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_DOCUMENT_ID;

			}



			if (dataPropertyName.Equals(DN_SOURCE_ORDER_COLUMN_INDEX, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCER_ORDER_COLUMN_INDEX;

			}



			if (dataPropertyName.Equals(DN_SOURCE_ROW_INDEX, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCE_ROW_INDEX;

			}



			if (dataPropertyName.Equals(DN_SOURCE_TABLE_INDEX, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCE_TABLE_INDEX;

			}



			if (dataPropertyName.Equals(DN_SOURCE_TABLE_NAME, StringComparison.CurrentCultureIgnoreCase))

			{

				return MN_SOURCE_TABLE_NAME;

			}



			return 0;



		}



		/// <summary>
		/// Leaves in mainList only the rows found in both lists, with membership tested through
		/// Contains, which uses Equals. When mainList is not smaller, addedList is trimmed as well
		/// and mainList takes its order. Main [a, b, c] and added [b, c, d] make both lists [b, c].
		/// </summary>
		public static void OffersJoin(List<IOfferRow> mainList, List<IOfferRow> addedList)

		{

			if (mainList.Count < addedList.Count)

			{

				// Walking backwards keeps the indexes of unvisited items valid while RemoveAt
				// shifts the list.
				for (int i = mainList.Count - 1; i >= 0; i--)

				{

					if (!addedList.Contains(mainList[i]))

					{

						mainList.RemoveAt(i);

					}

				}

			}

			else

			{

				for (int i = addedList.Count - 1; i >= 0; i--)

				{

					if (!mainList.Contains(addedList[i]))

					{

						addedList.RemoveAt(i);

					}

				}

				mainList.Clear();

				mainList.AddRange(addedList.ToArray());

			}

		}



		/// <summary>
		/// Makes mainList the union of both lists. When mainList is smaller, its rows are appended
		/// to addedList, which is changed too, and mainList is rebuilt from that without
		/// duplicates: main [a, b] and added [b, c, d] give [b, c, d, a] in both. Otherwise new
		/// rows are appended to mainList and addedList is left alone.
		/// </summary>
		public static void OffersMerge(List<IOfferRow> mainList, List<IOfferRow> addedList)

		{

			if (mainList.Count < addedList.Count)

			{

				for (int i = 0; i < mainList.Count; i++)

				{

					if (!addedList.Contains(mainList[i]))

					{

						addedList.Add(mainList[i]);

					}

				}

				mainList.Clear();

				for (int i = 0; i < addedList.Count; i++)

				{

					if (!mainList.Contains(addedList[i]))

					{

						mainList.Add(addedList[i]);

					}

				}

			}

			else

			{

				for (int i = 0; i < addedList.Count; i++)

				{

					if (!mainList.Contains(addedList[i]))

					{

						mainList.Add(addedList[i]);

					}

				}

			}

		}



		/// <summary>
		/// Removes from mainList every row that exceptList contains; exceptList is never changed.
		/// The loop runs over whichever list is shorter.
		/// </summary>
		public static void OffersExcept(List<IOfferRow> mainList, List<IOfferRow> exceptList)

		{

			if (exceptList.Count < mainList.Count)

			{

				for (int i = 0; i < exceptList.Count; i++)

				{

					if (mainList.Contains(exceptList[i]))

					{

						mainList.Remove(exceptList[i]);

					}

				}

			}

			else

			{

				for (int i = mainList.Count - 1; i >= 0; i--)

				{

					if (exceptList.Contains(mainList[i]))

					{

						mainList.RemoveAt(i);

					}

				}

			}

		}



		/// <summary>
		/// These sorts use List.Sort, which is not stable, so items that compare equal may change
		/// their relative order.
		/// </summary>
		public static void SortOfferDocumentsByPartner(List<IOfferDocument> documentList)

		{

			documentList.Sort(CompareOfferDocumentsByPartner);

		}



		public static void SortOfferDocumentsByDate(List<IOfferDocument> documentList)

		{

			documentList.Sort(CompareOfferDocumentsByDate);

		}



		public static void SortOfferDocumentByOrderNativeSum(List<IOfferDocument> documentList)

		{

			documentList.Sort(CompareOfferDocumentsByOrderNativeSum);

		}



		public static void SortOfferDocumentByOrderBaseSum(List<IOfferDocument> documentList)

		{

			documentList.Sort(CompareOfferDocumentsByOrderBaseSum);

		}



		public static void SortOfferDocumentByPriceFactor(List<IOfferDocument> documentList)

		{

			documentList.Sort(CompareOfferDocumentByPriceFactor);

		}



		public static void SortOfferRowsByPrice(List<IOfferRow> rowsList)

		{

			rowsList.Sort(CompareOfferRowByPrice);

		}



		public static void SortOfferRowsBySalePrice(List<IOfferRow> rowsList)

		{

			rowsList.Sort(CompareOfferRowBySalePrice);

		}



		public static void SortOfferRowsByNativeName(List<IOfferRow> rowsList)

		{

			rowsList.Sort(CompareOfferRowByNativeName);

		}



		public static void SortOfferRowsByNativePrice(List<IOfferRow> rowsList)

		{

			rowsList.Sort(CompareOfferRowByNativePrice);

		}



		public static void SortOfferRowsByDocumentDate(List<IOfferRow> rowsList)

		{

			rowsList.Sort(CompareOfferRowByDocumentDate);

		}



		public static void SortOfferRowsByDocumentPartnerName(List<IOfferRow> rowsList)

		{

			rowsList.Sort(CompareOfferRowByDocumentPartnerName);

		}





		/// <summary>
		/// Null documents sort before non-null ones and two nulls count as equal. Partner names are
		/// compared with string.CompareTo, which uses the current culture.
		/// </summary>
		private static int CompareOfferDocumentsByPartner(IOfferDocument x, IOfferDocument y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					return x.PartnerName.CompareTo(y.PartnerName);

				}

			}

		}



		private static int CompareOfferDocumentsByDate(IOfferDocument x, IOfferDocument y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Earlier document dates come first.
					return x.DocumentDate.CompareTo(y.DocumentDate);

				}

			}

		}



		private static int CompareOfferDocumentsByOrderNativeSum(IOfferDocument x, IOfferDocument y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Documents with a smaller native order sum come first.
					return x.GetOrderNativeSum().CompareTo(y.GetOrderNativeSum());

				}

			}

		}



		private static int CompareOfferDocumentsByOrderBaseSum(IOfferDocument x, IOfferDocument y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					return x.GetOrderBaseSum().CompareTo(y.GetOrderBaseSum());

				}

			}

		}



		private static int CompareOfferDocumentByPriceFactor(IOfferDocument x, IOfferDocument y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Ascending by price factor.
					return x.PriceFactor.CompareTo(y.PriceFactor);

				}

			}

		}



		private static int CompareOfferRowByPrice(IOfferRow x, IOfferRow y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Ascending by calculated price, with null rows first.
					return x.Price.CompareTo(y.Price);

				}

			}

		}



		private static int CompareOfferRowBySalePrice(IOfferRow x, IOfferRow y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					return x.SalePrice.CompareTo(y.SalePrice);

				}

			}

		}



		private static int CompareOfferRowByNativeName(IOfferRow x, IOfferRow y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Native names are compared with the current culture; GetAllActiveOffers
					// relies on this order.
					return x.NativeName.CompareTo(y.NativeName);

				}

			}

		}



		private static int CompareOfferRowByNativePrice(IOfferRow x, IOfferRow y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					return x.NativePrice.CompareTo(y.NativePrice);

				}

			}

		}



		private static int CompareOfferRowByDocumentDate(IOfferRow x, IOfferRow y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Rows are compared by their documents' dates, so rows of the same document
					// compare as equal.
					return x.Document.DocumentDate.CompareTo(y.Document.DocumentDate);

				}

			}

		}



		private static int CompareOfferRowByDocumentPartnerName(IOfferRow x, IOfferRow y)

		{

			if (x == null)

			{

				if (y == null)

				{

					return 0;

				}

				else

				{

					return -1;

				}

			}

			else

			{

				if (y == null)

				{

					return 1;

				}

				else

				{

					// Compares the owning documents' partner names; ExportOrders uses this to
					// group rows by supplier.
					return x.Document.PartnerName.CompareTo(y.Document.PartnerName);

				}

			}

		}





        #endregion

        #endregion

    }

}
