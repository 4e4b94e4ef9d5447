/*
 * Represents one price-list document: its header values, such as partner, date, exchange rate,
 * price factor and mapping settings, are kept in a value-controller set keyed by column name, and
 * its positions are kept in an OfferRowsCollection. Setup must follow a set order. The constructor
 * creates Rows. The Service setter then builds the field set. SetAppManager then creates the value
 * set, merges class fields with configuration fields, resets them to defaults and subscribes to
 * value changes. The header is filled from a DataRow by LoadTitle; the rows are filled from a
 * table through the Mapper, after which ResetIndex rebuilds the search indexes. Order quantities
 * and sums are delegated to the service's OrderManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.Config;
using RaltaTec.ZenlaToCore;

using System.Xml;

namespace RaltaTec
{
	/// <summary>
	/// Nearly all header properties read and write through _vset. They therefore work only after
	/// SetAppManager has succeeded.
	/// </summary>
	public class OfferDocument : IOfferDocument
	{
		/// <summary>
		/// Cleared at the start of each load call and set only after rows are added and the index
		/// is rebuilt. A rejected load therefore leaves it false.
		/// </summary>
		private bool _dataLoaded;
		/// <summary>
		/// Holds the service as the concrete OfferService via the cast in SetService. Several
		/// members call it directly instead of going through Service.
		/// </summary>
		private OfferService _service;
		/// <summary>
		/// Created in SetService from the service's AppManager and filled by InitializeTitleFields.
		/// For that reason a service must be assigned before SetAppManager.
		/// </summary>
		private DataFieldSet _dfs;
		/// <summary>
		/// Created anew on every successful SetAppManager call and cleared by Release. It is the
		/// store behind every data-mapped property.
		/// </summary>
		private ValueControllerSet _vset;
		private GingerAppManager _appManager;
		private OfferSourceColumnMapper _mapper;
		/// <summary>
		/// Set by SetConfig or SetAppManager. While it is null, the title, key field name and
		/// document type ID fall back to defaults.
		/// </summary>
		private ConfigDataSingleController _config;
		/// <summary>
		/// Changed only through SetListenMapped.
		/// </summary>
		private bool _listenMapped;
		
		/// <summary>
		/// Raised for every value change in _vset, and carries the current DocumentID.
		/// </summary>
		public event EventHandler<DataControllerEventArgs> DataSourceChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="RaltaTec.OfferDocument"/> class.
		/// </summary>
		public OfferDocument()
			: base()
		{
			// Rows exists from construction with a back-reference to this document, so it can be
			// used before any service or configuration is attached.
			this.Rows = new OfferRowsCollection(this);
		}

		#region IDataSingleController implementation


		/// <summary>
		/// A null service clears the row fields and drops the service but leaves _dfs untouched. A
		/// service equal to the current one is ignored, so the fields are not rebuilt. Any other
		/// service replaces _dfs and resets the row fields to that service.
		/// </summary>
		private void SetService(IOfferService service)
		{
			if (service == null)
			{
				this.Rows.ClearFields();
				this._service = null;
				return;
			}
			if (service.Equals(this._service))
			{
				return;
			}
			this._service = service as OfferService;
			// This replaces the field set, so InitializeTitleFields has to run after this point
			// for the header fields to exist.
			this._dfs = new DataFieldSet(this._service.AppManager);
			this.Rows.ResetDataFields(_service);
		}

		/// <summary>
		/// A stored factor of 0 yields 1 and ignores the exchange rate. With divide, a zero rate
		/// yields just the factor, which avoids a division by zero. Example: rate 2 and factor 1.5
		/// give 1/2*1.5 = 0.75 with divide, and 2*1.5 = 3 with multiply.
		/// </summary>
		private decimal GetPriceFactor()
		{
			if (this.CustomPriceFactor == 0)
			{
				return 1;
			}
			if (this.ExRateMethod == ExchangeRateMethod.divide)
			{
				if (this.ExchangeRate == 0)
				{
					return CustomPriceFactor;
				}
				return 1 / this.ExchangeRate * CustomPriceFactor;
			}
			return this.ExchangeRate * this.CustomPriceFactor;
		}

		/// <summary>
		/// Null and DBNull leave the ID unchanged, as does any value whose text does not parse as
		/// an Int32. For integer types both branches assign the same number.
		/// </summary>
		private void SetPrimaryKey(object value)
		{
			if (ValueUtils.IsNullOrDBNull(value))
			{
				return;
			}
			if (ReflectionUtils.IsIntegerDataType(value.GetType()))
			{
				this.DocumentID = Convert.ToInt32(value);
			}
			int val;
			if (Int32.TryParse(value.ToString(), out val))
			{
				this.DocumentID = val;
			}
		}

		/// <summary>
		/// Attached in SetAppManager, after the initial defaults are set.
		/// </summary>
		private void ValueSet_ControllerValueChanged(object sender, ValueControllerEventArgs e)
		{
			DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this, this.DocumentID));
		}

		#endregion

		#region get/set data value implementation

		private int GetDocumentID()
		{
			// The integer is returned boxed through the object-typed DocumentID property.
			return this._vset["DocID"].ValueAsInteger();
		}
		/// <summary>
		/// For extended unit tests
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool SetDocumentID(object value)
		{
			// Stores the raw value without conversion; the getter converts it to an integer when
			// read.
			this._vset["DocID"].Value = value;
			return true;
		}

		private DateTime GetDocumentDate()
		{
			return this._vset["DocDate"].ValueAsDateTime();
		}
		private void SetDocumentDate(DateTime value)
		{
			this._vset["DocDate"].Value = value;
		}

		/// <summary>
		/// Zero is stored as 1, so a rate written through this setter never makes GetPriceFactor
		/// divide by zero.
		/// </summary>
		private void SetExchangeRate(decimal value)
		{
			if (value == 0)
			{
				this._vset["ExRate"].Value = 1m;
			}
			else
			{
				this._vset["ExRate"].Value = value;
			}
		}

		private decimal GetExchangeRate()
		{
			return this._vset["ExRate"].ValueAsDecimal();
		}

		/// <summary>
		/// Zero is stored as 1, the same as for the exchange rate.
		/// </summary>
		private void SetCustomPriceFactor(decimal value)
		{
			if (value == 0)
			{
				this._vset["Koef"].Value = 1m;
			}
			else
			{
				this._vset["Koef"].Value = value;
			}
		}

		private decimal GetCustomPriceFactor()
		{
			return this._vset["Koef"].ValueAsDecimal();
		}

		private int GetMethodID()
		{
			return this._vset["MethodID"].ValueAsInteger();
		}

		private void SetMethodID(int value)
		{
			this._vset["MethodID"].Value = value;
		}

		/// <summary>
		/// Only 1 maps to multiply. Every other stored value, including 0 from an empty field, maps
		/// to divide.
		/// </summary>
		private ExchangeRateMethod GetMethod()
		{
			if (this._vset["MethodID"].ValueAsInteger() == 1)
			{
				return ExchangeRateMethod.multyply;
			}
			return ExchangeRateMethod.divide;
		}

		private void SetMethod(ExchangeRateMethod value)
		{
			this._vset["MethodID"].Value = (int)value;
		}
		/// <summary>
		/// Возвращает ID контрагента. Если 0 - контрагент не определён
		/// </summary>
		/// <returns></returns>
		public int GetPartnerID()
		{
			if (this._vset.Contains(OfferServiceBase.DF_PARTNERID))
			{
				if (this._vset[OfferServiceBase.DF_PARTNERID].ValueIsCompaund)
				{
					return (int)this._vset[OfferServiceBase.DF_PARTNERID].KeyValue;
				}
					return this._vset[OfferServiceBase.DF_PARTNERID].ValueAsInteger();
			}
			return 0;
		}

		/// <summary>
		/// Unlike the getter, this assumes the partner field exists in _vset.
		/// </summary>
		private void SetPartnerID(int value)
		{
			this._vset[OfferServiceBase.DF_PARTNERID].Value = value;
		}

		/// <summary>
		/// Precedence is the configuration's ID, then the service's ConfigID, then 0 when there is
		/// neither.
		/// </summary>
		private int GetDocumentTypeID()
		{
			if (this._config == null)
			{
				if (this.Service == null)
				{
					return 0;
				}
				
				return this.Service.ConfigID;
			}
			return this._config.ID;
		}
		#endregion

		#region InitializeTitleFields implementation

		/// <summary>
		/// Ищет уже существующее поле с данными именем и меняет его название, если оно по умолчанию вычисляется из имени поля
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="caption"></param>
		private void CheckFieldName(string fieldName, string caption)
		{
			DataField fld = this._dfs.Find(fieldName);
			if (fld == null)
			{
				return;
			}
			if (!fld.Caption.Equals(fld.FieldName))
			{
				return;
			}
			fld.Caption = caption;
		}

		/// <summary>
		/// Обновляет набор полей из класса, подключает конфигурацию, заполняет поля
		/// </summary>
		private void InitializeTitleFields()
		{
			// Для нативных полей класса ищем их в конфигурации
			_dfs.UpdateFromGingerObject(this);
			CheckFieldName("DocID", "Номер");
			CheckFieldName("MailDetectSettings", "Автозагрузка из почты");
			if (_config != null)
			{
				ConfigDataFieldSet cfs = _config.ConfigFieldSet;
				for (int i = 0; i < cfs.Count; i++)
				{
					if (this._dfs.Contains(cfs[i].ColumnName))
					{
						DataField fld = this._dfs.Find(cfs[i].ColumnName);
						fld.Caption = cfs[i].Caption;
						fld.Visible = cfs[i].Visible;
					}
					else
					{
						DataField fld = Service.AppManager.CreateDataField(cfs[i]);
						this._dfs.Add(fld);
					}
				}
			}
			// Binding happens after the merge so that the value set gets a slot for every field,
			// including fields that exist only in the configuration. The following reset
			// overwrites any values held before.
			this._vset.RetrieveDataFieldSet(this._dfs);
			this._vset.ResetToDefaultValues();
		}
		#endregion

		/// <summary>
		/// Возвращает имя поставщика: из заголовка, из справочника контрагентов или его ID
		/// </summary>
		/// <returns></returns>
		private string GetPartnerName()
		{
			if (this._vset.Contains("PartnerName"))
			{
				return this._vset["PartnerName"].Value.ToString();
			}
			if (this._service.PartnerEntityID > 0)
			{
				return this.AppManager.GetEntityDisplayText(this._service.PartnerEntityID, this.GetPartnerID(), false);
			}
			return this.GetPartnerID().ToString();
		}

		/// <summary>
		/// Returns null while Rows has no fields. Once built, the mapper is cached and returned
		/// unchanged on every later call.
		/// </summary>
		private OfferSourceColumnMapper GetMapper()
		{
			if (this._mapper == null)
			{
				if (this.Rows.FieldsCount == 0)
				{
					return null;
				}
				this._mapper = new OfferSourceColumnMapper(this.Rows);
			}
			return this._mapper;
		}

		/// <summary>
		/// A deferred loader, when present, decides the source type; otherwise the rows do.
		/// </summary>
		protected virtual OfferSourceType GetOfferSourceType()
		{
			if (this.LoaderSourceRows == null)
			{
				return this.Rows.GetOfferSourceType();
			}
			return this.LoaderSourceRows.GetOfferSourceType();
		}

		/// <summary>
		/// Cleared here only by a successful SaveData.
		/// </summary>
		public bool NotSaved { get; set; }

		#region data field mapped properties

		/// <summary>
		/// The names in these attributes are the same keys the getters and setters use to index
		/// _vset.
		/// </summary>
		[DBReflected("DocID")]
		[PropertyIsKey]
		public object DocumentID
		{
			get { return this.GetDocumentID(); }
			set { this.SetDocumentID(value); }
		}

		[DBReflected("DocDate")]
		public DateTime DocumentDate
		{
			get { return this.GetDocumentDate(); }
			set { this.SetDocumentDate(value); }
		}

		[DBReflected("PartnerID")]
		[PropertyValueType(GingerValueType.IntegerNumber)]
		public int PartnerID
		{
			get { return this.GetPartnerID(); }
			set { this.SetPartnerID(value); }
		}

		[DBReflected("ExRate")]
		public decimal ExchangeRate
		{
			get { return this.GetExchangeRate(); }
			set { this.SetExchangeRate(value); }
		}

		[DBReflected("MethodID")]
		public int ExRateMethodID
		{
			get { return this.GetMethodID(); }
			set { this.SetMethodID(value); }
		}

		/// <summary>
		/// This is not a stored column but an enum view of MethodID. See GetMethod for how values
		/// map.
		/// </summary>
		public ExchangeRateMethod ExRateMethod
		{
			get { return this.GetMethod(); }
			set { this.SetMethod(value); }
		}

		[DBReflected("Koef")]
		public decimal CustomPriceFactor
		{
			get { return this.GetCustomPriceFactor(); }
			set { this.SetCustomPriceFactor(value); }
		}

		[DBReflected("Comment")]
		public string Comment
		{
			get { return this._vset["Comment"].Value.ToString(); }
			set { this._vset["Comment"].Value = value; }
		}

		[DBReflected("SourceFileName")]
		public string SourceFileName
		{
			get { return this._vset["SourceFileName"].Value.ToString(); }
			set { this._vset["SourceFileName"].Value = value; }
		}

		[DBReflected("MappingSettings")]
		[PropertyVisible(false)]
		public string MappingSettings
		{
			get { return this._vset["MappingSettings"].Value.ToString(); }
			// Writes go through SetDocumentMapping. Reads call ToString on the stored value, so
			// that value must not be null.
			set { this.SetDocumentMapping(value); }
		}

		[DBReflected("MappingListSettings")]
		[PropertyVisible(false)]
		public string MappingListSettings
		{
			get { return this._vset["MappingListSettings"].Value.ToString(); }
			set { this.SetDocumentMappingList(value); }
		}

		[DBReflected("MailDetectSettings")]
		[PropertyValueFormatterType(typeof(MailDetectorSettingsFormatter))]
		public string MailDetectSettings
		{
			get { return this._vset["MailDetectSettings"].Value.ToString(); }
			set { this.SetMailDetect(value); }
		}

		private void SetDocumentMappingList(string value)
		{
			this._vset["MappingListSettings"].Value = value;
		}

		private void SetDocumentMapping(string value)
		{
			this._vset["MappingSettings"].Value = value;
		}

		private void SetMailDetect(string value)
		{
			this._vset["MailDetectSettings"].Value = value;
		}

		[DBReflected("ExtendedSource")]
		[PropertyVisible(false)]
		public bool ExtendedSource
		{
			get { return this._vset["ExtendedSource"].ValueAsBoolean(); }
			set { this._vset["ExtendedSource"].Value = value; }
		}

#endregion

		#region IOfferDocument implementation

		/// <summary>
		/// Возвращает определенный для этого прайса К агента
		/// </summary>
		public decimal PriceFactor
		{
			get { return GetPriceFactor(); }
		}

		/// <summary>
		/// Возвращает имя поставщика, к которому относится этот прайс
		/// </summary>
		public string PartnerName
		{
			get { return this.GetPartnerName(); }
		}

		/// <summary>
		/// Возвращает коллекцию всех позиций прайс-листа
		/// </summary>
		public OfferRowsCollection Rows { get; private set; }

		/// <summary>
		/// Возвращает объект, содержащий данные связывания источника с документом
		/// </summary>
		public OfferSourceColumnMapper Mapper
		{
			// This can be null until the rows have fields.
			get { return this.GetMapper(); }
		}

		public OfferIndex IndexLexem
		{
			get { return Rows.IndexLexem; }
		}


		public IndexArticuls IndexArticul
		{
			get { return Rows.IndexArticul; }
		}


		/// <summary>
		/// Возвращает и позволяет задать сервис, породивший данный объект
		/// </summary>
		/// <value>The service.</value>
		public IOfferService Service { 
			get { return this._service; } 
			set { this.SetService(value); } 
}

		/// <summary>
		/// Возвращает первичный ключ документа
		/// </summary>
		/// <value>The primary key value.</value>
		public object PrimaryKeyValue { 
			// Reads return the integer ID. Writes accept any value and keep it only if it is
			// integer-like.
			get { return this.DocumentID; } 
			set { this.SetPrimaryKey(value); } 
		}

		/// <summary>
		/// Возвращает внутренний объект - помощник для работы со значениями
		/// </summary>
		public ValueControllerSet ValuesController
		{ 
			get { return this._vset; }
		}

		#endregion

		#region IGingerDocument implementation

		/// <summary>
		/// Возвращает метод загрузки документа (полная/порционная)
		/// </summary>
		public DataLoadModel LoadModel
		{
			// Always Complete; the document has no partial loading mode.
			get { return DataLoadModel.Complete; }
		}

		public GingerContext SelectContext
		{
			get { throw new NotSupportedException(); }
		}

		public ConfigCommandSet CommandsSet { get { throw new NotSupportedException(); } }

		/// <summary>
		/// Данные успешно загружены, документ инициализирован
		/// </summary>
		public bool DataLoaded
		{
			get { return this._dataLoaded; }
		}


		#endregion

		#region IDataController implementation

		/// <summary>
		/// Документ разрешает добавление новых объектов
		/// </summary>
		public bool AllowAdd
		{
			// These three permissions come from the configuration, so they need _config to be set.
			get { return this._config.AllowAdd(); }
		}

		/// <summary>
		/// Документ разрешает редактирование объектов
		/// </summary>
		public bool AllowUpdate
		{
			get { return this._config.AllowUpdate(); }
		}

		/// <summary>
		/// Документ разрешает удаление объектов
		/// </summary>
		public bool AllowDelete
		{
			get { return this._config.AllowDelete(); }
		}

		/// <summary>
		/// Возвращает набор полей
		/// </summary>
		public DataFieldSet DataFields
		{
			get { return this._dfs; }
		}

		public bool Disabled { get; set; }

		/// <summary>
		/// Листинг обновления отмеченных (в список и обратно)
		/// </summary>
		public bool ListenMapped { get { return _listenMapped; } }

		/// <summary>
		/// ID конфигурации, используемой для инициализации
		/// </summary>
		public int ConfigID { get { return GetDocumentTypeID(); } }

		/// <summary>
		/// Возвращает стоку вида "Прайс-лист от [Поставщик] за 18.02.11"
		/// </summary>
		/// <returns></returns>
		public string GetTitleString()
		{
			if (_config == null)
			{
				return "Прайс-лист от " + this.PartnerName + " за " + DocumentDate.ToString("dd.MM.yy");
			}
			return _config.DisplayName + " от " + this.PartnerName + " за " + DocumentDate.ToString("dd.MM.yy");
		}

		/// <summary>
		/// Old interface implementation, use Configuration instead. This return same values only.
		/// </summary>
		public int DocumentTypeID
		{
			get { return GetDocumentTypeID(); }
		}
		
		#endregion

		#region IOfferService implementation
		/// <summary>
		/// Возвращает тип источника. Расширенный - документ не внутри коллекции прайсов.
		/// </summary>
		public OfferSourceType SourceType { get { return this.GetOfferSourceType(); } }

		/// <summary>
		/// Объект для отложенной загрузки строк документа
		/// </summary>
		public OfferRowsLoaderBase LoaderSourceRows { get; set; }

		private List<OfferSourceColumnMapper> _mappersList = new List<OfferSourceColumnMapper>();


		/// <summary>
		/// Runtime mapping is allowed only for external CSV and XLS sources. Database, inner-file
		/// and any other types return false.
		/// </summary>
		private bool GetAllowRuntimeMapping()
		{
			if (SourceType == OfferSourceType.database)
			{
				return false;
			}
			if (SourceType == OfferSourceType.externalFileCSV)
			{
				return true;
			}
			if (SourceType == OfferSourceType.externalFileXLS)
			{
				return true;
			}
			if (SourceType == OfferSourceType.innerFile) 
			{
				return false;
			}
			return false;
		}
		
		/// <summary>
		/// Without a configuration the key is "DocID". Otherwise the configuration document is
		/// looked up by DocumentTypeID, which here equals _config.ID. The result is an empty string
		/// when that document or its ID field is not found.
		/// </summary>
		private string GetKeyFieldName()
		{
			if (_config == null)
			{
				return "DocID";
			}
			ConfigDocument doc = this.AppManager.ConfigManager.Documents.Find(this.DocumentTypeID);
			if (doc == null)
			{
				return string.Empty;
			}
			if (doc.ConfigFieldDocumentID == null)
			{
				return string.Empty;
			}
			return doc.ConfigFieldDocumentID.ColumnName;
		}
		#endregion

		#region IGingerElement / IDataSingleController

		public bool AllowRuntimeMapping
		{
			get { return this.GetAllowRuntimeMapping(); }
		}

		public GingerAppManager AppManager
		{
			get { return this._appManager; }
		}

		public string KeyFieldName
		{
			get { return this.GetKeyFieldName(); }
		}

		public ConfigDocument Configuration
		{
			get { return this._config as ConfigDocument; }
		}

		public string DisplayName
		{
			get { return this.GetTitleString(); }
		}

		public int Rate
		{
			get { return 0; }
		}
		#endregion


		#region IGingerDocument

		/// <summary>
		/// Загружает заголовки из источника данных
		/// </summary>
		/// <param name="row">The row.</param>
		public void LoadTitle(System.Data.DataRow row)
		{
			this._vset.SetRowValues(row);
		}


		/// <summary>
		/// Загружает прайс-лист из указанной таблицы
		/// </summary>
		/// <param name="table">The table.</param>
		public void LoadSourceTable(System.Data.DataTable table)
		{

			this.Rows.Clear();
			_dataLoaded = false;
			this.Mapper.ValidateIndexes(table);
			if (!this.Mapper.IsAllRequiedMapped())
			{
				// The warning lists the display name of each required column on its own line after
				// a fixed header.
				StringBuilder sb = new StringBuilder();
				sb.Append("Не все требуемые данные размечены в источнике.");
				sb.Append("\r\n");
				sb.Append("Требуются: ");
				sb.Append("\r\n");
				OfferColumnInfoBase[] requied = this.Mapper.GetRequiedInfos();
				foreach (OfferColumnInfoBase info in requied)
				{
					sb.Append("\r\n");
					sb.Append(info.DisplayName);
				}
				this.RaiseErrorMessage(sb.ToString(), MessageLevel.Warning);
				return;
			}
			// Rows for which IsValid is false are skipped silently, so Rows.Count can be smaller
			// than the table's row count.
			for (int i = 0; i < table.Rows.Count; i++)
			{
				OfferRowData rd = new OfferRowData(this, table.Rows[i]);
				if (rd.IsValid())
				{
					this.Rows.Add(rd);
				}
			}
			// The index is rebuilt only after all rows are added, and before the document is
			// marked as loaded.
			this.ResetIndex();
			_dataLoaded = true;
		}

		public void LoadSourceDataSet(System.Data.DataSet ds)
		{
			this.Rows.Clear();
			_dataLoaded = false;
			// The index must lie in the range 0 to Tables.Count-1. For example, with 2 tables an
			// index of 2 or -1 reports an error and loads nothing.
			if (this.Mapper.SourceTableIndex < 0 || this.Mapper.SourceTableIndex >= ds.Tables.Count)
			{
				RaiseErrorMessage("Неверная разметка. Таблица с индексом " + this.Mapper.SourceTableIndex.ToString() + " не найдена в источнике.", MessageLevel.Error);
				return;
			}
			this.LoadSourceTable(ds.Tables[this.Mapper.SourceTableIndex]);
		}


		/// <summary>
		/// Новый документ. Не поддерживается
		/// </summary>
		/// <param name="inputContext">Ожидаемый тип GingerCore.GingerContext</param>
		/// <returns>bool</returns>
		public bool New(GingerContext inputContext)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Удалить документ из источника данных
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			return _service.DeleteDocument(this);
		}
		/// <summary>
		/// Загружает данные, относящиеся к документу - заголовки и наполнение. Не поддерживается
		/// </summary>
		/// <returns></returns>
		public bool LoadData()
		{
			throw new NotSupportedException();
		}


		/// <summary>
		/// Сохраняет заголовки документа в источник
		/// </summary>
		/// <returns></returns>
		public bool SaveData()
		{
			bool saved = this._service.SaveDocumentTitle(this);
			if (saved)
			{
				this.NotSaved = false;
			}
			return saved;
		}

		/// <summary>
		/// Листинг обновления отмеченных (в список и обратно)
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public void SetListenMapped(bool value)
		{
			this._listenMapped = value;
		}

		/// <summary>
		/// /// Зачастую документ инициализируется без указания AppManager и не может использоваться. Это вызов необходимый при инициализации для устранения проблемы
		/// </summary>
		/// <param name="configItem">The configuration item.</param>
		public void SetConfig(ConfigItem configItem)
		{
			if (configItem is ConfigDataSingleController)
			{
				this._config = configItem as ConfigDataSingleController;
				return;
			}
			throw new Exception("Incorrect configuration type " + configItem.GetType().ToString());
		}

		/// <summary>
		/// Зачастую документ инициализируется без указания AppManager и не может использоваться. Это вызов необходимый при инициализации для устранения проблемы
		/// </summary>
		/// <param name="value">AppManager</param>
		/// <param name="configItem"></param>
		/// <returns></returns>
		public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
		{
			this._appManager = value;
			if (this._appManager == null)
			{
				return false;
			}
			if (configItem is ConfigDataSingleController)
			{
				this._config = configItem as ConfigDataSingleController;
			}
			else
			{
				this._appManager.SendConfigurationError("Incorrect configuration type " + configItem.GetType().ToString());
				return false;
			}
			// Модель для работы со значениями
			this._vset = new ValueControllerSet(this._appManager);
			this.InitializeTitleFields();
			this._vset.ControllerValueChanged += new EventHandler<ValueControllerEventArgs>(ValueSet_ControllerValueChanged);
			return true;
		}

		/// <summary>
		/// Получить имя документа
		/// </summary>
		/// <returns>string</returns>
		public string GetDisplayName()
		{
			return this._config.DisplayName;
		}
		/// <summary>
		/// Получить описание документа
		/// </summary>
		/// <returns>string</returns>
		public string GetDescription()
		{
			return this._config.Description;
		}

		/// <summary>
		/// Dispose only clears the value and field sets via Release.
		/// </summary>
		public void Dispose()
		{
			this.Release();
		}

		public void Release()
		{
			this._vset.Clear();
			this._dfs.Clear();
		}
		#endregion
		#region IOfferDocument interface implementation members
		/// <summary>
		/// Устанавливает заказанное количество по выбранной позиции прайса в этом документе.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="quant"></param>
		public void SetOrdered(IOfferRow row, decimal quant)
		{
			this.Service.OrderManager.AddOrderQuantaty(row, quant);
		}

		/// <summary>
		/// Возвращает заказанное количество по позиции прайса данного документа(0 - не указано)
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public decimal GetOrdered(IOfferRow row)
		{
			return Service.OrderManager.GetOrderQuantaty(row);
		}

		/// <summary>
		/// Возвращает общую сумму заказа в родной валюте
		/// </summary>
		/// <returns></returns>
		public decimal GetOrderNativeSum()
		{
			return this.Service.OrderManager.GetOrderNativeSum(this);
		}

		/// <summary>
		/// Возвращает общую сумму заказа в валюте программы
		/// </summary>
		/// <returns></returns>
		public decimal GetOrderBaseSum()
		{
			return this.Service.OrderManager.GetOrderBaseSum(this);
		}

		/// <summary>
		/// Очищает данные заказа. Сбрасывает заказанные количества состояние документа к первоночальному. Данные заголовков не затрагиваются.
		/// </summary>
		public void ClearOrder()
		{
			this.Service.OrderManager.ClearOrder(this);
		}

		/// <summary>
		/// Возвращает список позиций заказа. Пустой лист - если документ не заказан.
		/// </summary>
		/// <returns></returns>
		public System.Collections.Generic.List<IOfferRow> GetOrderedRows()
		{
			System.Collections.Generic.List<IOfferRow> r = new System.Collections.Generic.List<IOfferRow>();
			for (int i = 0; i < this.Rows.Count; i++)
			{
				if (this.Rows[i].OrderQuantaty > 0)
				{
					r.Add(this.Rows[i]);
				}
			}
			return r;
		}

		/// <summary>
		/// Возвращает «детектор-распознаватель» для автоматического создания заказов из писем.
		/// </summary>
		/// <returns></returns>
		public RaltaTec.OfferMailDetector GetDetector()
		{
			OfferMailDetector r = new OfferMailDetector(this);
			r.SetSerializeString(this.MailDetectSettings);
			if (string.IsNullOrEmpty(r.MailAdress))
			{
				if (Service.MailService == null)
				{
					return r;
				}
				r.MailAdress = this.Service.MailService.GetPartnerOrderEmail(this.PartnerID);
			}
			if (string.IsNullOrEmpty(r.AttachmentTemplate))
			{
                string[] ext = this._service.GetSupportedFileExtensions();
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < ext.Length; i++)
				{
					if (i > 0)
					{
						sb.Append(",");
					}
					sb.Append("*");
					sb.Append(".");
					sb.Append(ext[i]);
				}
			}
			return r;
		}


		/// <summary>
		/// Обновляет данные — распознаватель из взятого документа в существующем.
		/// </summary>
		/// <param name="result"></param>
		public void ResetDetector(RaltaTec.OfferMailDetector result)
		{
			result.SetSerializeString(this.MailDetectSettings);
			if (string.IsNullOrEmpty(result.MailAdress))
			{
				if (Service.MailService == null)
				{
					return;
				}
				result.MailAdress = this.Service.MailService.GetPartnerOrderEmail(this.PartnerID);
			}
			if (string.IsNullOrEmpty(result.AttachmentTemplate))
			{
                string[] ext = this._service.GetSupportedFileExtensions();
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < ext.Length; i++)
				{
					if (i > 0)
					{
						sb.Append(",");
					}
					sb.Append("*");
					sb.Append(".");
					sb.Append(ext[i]);
				}
				result.AttachmentTemplate = sb.ToString();
			}
		}
		/// <summary>
		/// Производит поиск всех позиций, содержащих все указанные в любой сочетании лексемы и не содержащих лексем-исключений
		/// </summary>
		/// <param name="selectLexems"></param>
		/// <param name="exceptLexems"></param>
		/// <returns></returns>
		public System.Collections.Generic.List<IOfferRow> SelectOfferRows(string[][] selectLexems, string[][] exceptLexems)
		{
			return this.Rows.SelectOfferRows(selectLexems, exceptLexems);
		}

		/// <summary>
		/// Выполняет поиск по всем позициям содержащим шаблон строки.
		/// </summary>
		/// <param name="template"></param>
		/// <returns></returns>
		public System.Collections.Generic.List<IOfferRow> SelectOfferRowsWith(string template)
		{
			if (!this.IndexLexem.IndexCreated)
			{
				return this.SelectOfferRowsWithByFields(template);
			}
			HashSet<IOfferRow> r = this.IndexLexem.SelectAllEntries(template);
			r.UnionWith(this.IndexArticul.SelectAllEntries(template));
			List<IOfferRow> list = new List<IOfferRow>(r.Count);
			list.AddRange(r);
			return list;
		}


		/// <summary>
		/// Only fields whose IndexType is not none are searched, identified by their internal
		/// mapping IDs. Each row is then tested in a linear pass.
		/// </summary>
		public System.Collections.Generic.List<IOfferRow> SelectOfferRowsWithByFields(string template)
		{
			List<int> fieldIDs = new List<int>();
			for (int i = 0; i < this.Rows.FieldsCount; i++)
			{
				OfferRowDataField fld = this.Rows.GetField(i);
				if (fld.IndexType != SearchIndexFieldType.none)
				{
					fieldIDs.Add(fld.InternalMappingID);
				}
			}
			List<IOfferRow> r = new List<IOfferRow>(this.Rows.Count + 1);
			foreach (IOfferRow row in this.Rows)
			{
				if (row.ContainsString(template, fieldIDs.ToArray()))
				{
					r.Add(row);
				}
			}
			return r;
		}

		/// <summary>
		/// Очищает и перезаполняет индекс для оптимизации поиска
		/// </summary>
		public void ResetIndex()
		{
			Rows.ResetIndex(this.GetParser());
		}
		/// <summary>
		/// Выводит сообщение, с признаком, что сообщение имеет этот документ в качестве источника.
		/// </summary>
		/// <param name="msg"></param>
		public void RaiseErrorMessage(string msg, MessageLevel level)
		{
			this.Service.AppManager.SendMessage(msg, this.GetTitleString(), level);
		}

		/// <summary>
		/// Возвращает полный путь к файлу с источником данных, если он был именно сохранен. В остальных случаях - пустая строка.
		/// </summary>
		/// <returns></returns>
		public string GetSourcePath()
		{
			string path;
			if (this.Service.GetType().Equals(typeof(OfferServiceSF)))
			{
                path = ((OfferServiceSF)this.Service).SharedFolder;
			}
			else if (this.Service.GetType().Equals(typeof(OfferService)))
			{
                path = this._service.GetDataPath();
			}
			else
			{
				return string.Empty;
			}
			string file;
			if (this.ExtendedSource)
			{
				file = Path.GetFileName(this.SourceFileName);
			}
			else
			{
                file = this._service.GetInternalStoreFileName(this);
			}
			return Path.Combine(path, file);
		}


		public NameParser GetParser()
		{
			return this.Service.GetDefaultParser();
		}

		/// <summary>
		/// Возвращает набор данных для инициализации контроллера данных новой позиции прайса
		/// </summary>
		/// <returns>DataFieldSet.</returns>
		private DataField[] GetNewFields()
		{
			List<DataField> result = new List<DataField>();
			if (this.ValuesController.Contains(OfferServiceBase.DF_DOCDATE))
			{
				DataField fld = this.ValuesController[OfferServiceBase.DF_DOCDATE].Field;
				result.Add(fld.Clone());
			}
            if (this._service.PartnerEntityID != 0)
            {
                IEntityManager manager = this.Service.AppManager.GetEntityManager(this._service.PartnerEntityID);
                if (manager != null)
                {
                    DataFieldEntity entityField = new DataFieldEntity(manager);
                    entityField.FieldName = OfferServiceBase.DF_PARTNERID;
                    entityField.Caption = this.ValuesController[OfferServiceBase.DF_PARTNERID].Field.Caption;
                    entityField.Requied = true;
                    result.Add(entityField.Clone());

                }
                else
                {
                    this.Service.AppManager.SendMessage("Entity manager with ID " + this._service.PartnerEntityID.ToString() + " not found", this.Service.GetDisplayName(), MessageLevel.Error);
                    return new DataField[0];
                }
            }
            else if (this._vset.Contains(OfferServiceBase.DF_PARTNERNAME))
            {
                DataField fld = this.ValuesController[OfferServiceBase.DF_PARTNERNAME].Field.Clone();
                fld.Requied = true;
                result.Add(fld);
            }
			if (this.ValuesController.Contains("ExRate"))
			{
				DataField fld = this.ValuesController["ExRate"].Field.Clone();
				fld.Requied = false;
				fld.SetDefaultValueRuntime(1);
				result.Add(fld);
			}
			if (this.ValuesController.Contains(OfferServiceBase.DN_COMMENT))
			{
				DataField fld = this.ValuesController[OfferServiceBase.DN_COMMENT].Field.Clone();
				fld.Requied = false;
				result.Add(fld);
			}
			return result.ToArray();

		}

		/// <summary>
		/// Создаёт контроллер данных для создания нового документа прайса и инициализирует его базовыми данными
		/// </summary>
		/// <returns>DataFieldSet.</returns>
		public ValueControllerSet GetNewTitleValuesController()
		{
			DataFieldSet dfs = new DataFieldSet(this.AppManager);
			DataField[] flds = this.GetNewFields();
			for (int i = 0; i < flds.Length; i++)
			{
				dfs.Add(flds[i]);
			}
			ValueControllerSet vset = new ValueControllerSet(dfs);
			vset.ResetToDefaultValues();
			return vset;
		}

		/// <summary>
		/// Возвращает флаг, заказ по этому документу существует.
		/// </summary>
		/// <returns></returns>
		public bool GetOrderExists()
		{
			return this.Service.OrderManager.OrderExists(this);
		}

		/// <summary>
		/// Обновляет, а также сохраняет строку распознавания почты в документе
		/// </summary>
		/// <param name="settingString"></param>
		public void UpdateMailDetectSettings(string settingString)
		{
			this.MailDetectSettings = settingString;
			this._service.SaveDocumentTitle(this);
		}

		/// <summary>
		/// Обновляет источник документа из данного файла
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool UpdateSource(string fileName)
		{
			return this._service.UpdateDocumentFromFile(this, fileName);
		}

		/// <summary>
		/// An empty or cancelled file choice returns false without touching the source.
		/// </summary>
		public bool UpdateSourceDialog()
		{
			string fileName = this.Service.VisualManager.SelectOfferFileName();
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}
			return this.UpdateSource(fileName);
		}

		/// <summary>
		/// Returns null after sending an error message when the resolved path does not exist.
		/// </summary>
		public byte[] GetSourceBytes()
		{
			string fileName = GetSourcePath();
			if (File.Exists(fileName))
			{
				return File.ReadAllBytes(fileName);
			}
			AppManager.SendMessage("Source file '" + fileName + "' NOT FOUND!", this.GetTitleString(), MessageLevel.Error);
			return null;
		}

		/// <summary>
		/// With no list settings, the single Mapper is used and tableIndex is ignored; the result
		/// is -1 when there is no mapper. Otherwise _mappersList, filled by ResetMappingList, is
		/// searched. For example, with mappers for tables 0 and 2, asking for table 1 returns -1.
		/// </summary>
		public int GetSourcePriceIndex(int tableIndex)
		{
			if (string.IsNullOrEmpty(this.MappingListSettings))
			{
				if (this.Mapper == null)
				{
					return -1;
				} 
				return Mapper.NativePrice.SourceIndex;
			}
			if (this._mappersList.Count == 0)
			{
				return -1;
			}
			for (int i = 0; i < this._mappersList.Count; i++)
			{
				if (this._mappersList[i].SourceTableIndex == tableIndex)
				{
					return this._mappersList[i].NativePrice.SourceIndex;
				}
			}
			return -1;
		}

		/// <summary>
		/// Each child element of the XML root holds one serialized mapper in its inner text, and
		/// only mappers with a non-negative table index are kept. A parse error is reported, and
		/// the mappers added before the error stay in the list.
		/// </summary>
		public void ResetMappingList()
		{
			_mappersList.Clear();
			if (string.IsNullOrEmpty(this.MappingListSettings))
			{
				return;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(this.MappingListSettings);
				foreach (XmlNode cnode in doc.DocumentElement.ChildNodes)
				{
					OfferSourceColumnMapper mapper = new OfferSourceColumnMapper(this.Rows);
					mapper.SetSerializeString(cnode.InnerText);
					if (mapper.SourceTableIndex >= 0)
					{
						this._mappersList.Add(mapper);
					}
				}
			}
			catch (Exception exc)
			{
				this.Service.AppManager.SendMessage(exc, this.GetDisplayName(), MessageLevel.Error);
			}
		}


		/// <summary>
		/// CSV stores only the first mapper, in MappingSettings. XLS stores the whole collection,
		/// in MappingListSettings. Any other source type stores nothing, but the title is saved in
		/// every case.
		/// </summary>
		public void SetMapping(OfferSourceColumnMapperList mappingCollection, OfferSourceType sourceType)
		{
			if (sourceType == OfferSourceType.externalFileCSV)
			{
				if (mappingCollection.Count > 0)
				{
					this.MappingSettings = mappingCollection[0].GetSerializeString();
				}
			}
			else if (sourceType == OfferSourceType.externalFileXLS)
			{
				this.MappingListSettings = mappingCollection.GetSerializeString();
			}
			this.SaveData();
		}

		/// <summary>
		/// For XLS the list setting takes priority, and the single setting is used as a fallback.
		/// Other source types give an empty list.
		/// </summary>
		public OfferSourceColumnMapperList GetMapping(OfferSourceType sourceType)
		{
			OfferSourceColumnMapperList l = new OfferSourceColumnMapperList();
			if (sourceType == OfferSourceType.externalFileCSV)
			{
				if (!string.IsNullOrEmpty(this.MappingSettings))
				{
					l.ReadSingle(this);
				}
			}
			else if (sourceType == OfferSourceType.externalFileXLS)
			{
					if (!string.IsNullOrEmpty(this.MappingListSettings))
					{
						l.ReadArray(this);
					}
					else if (!string.IsNullOrEmpty(this.MappingSettings))
					{
					l.ReadSingle(this);
					}
			}
			return l;
		}

		public bool CheckBeforeDelete()
		{
			return true;
		}

		/// <summary>
		/// An XLS file needs at least one stored mapper; a CSV file needs exactly one.
		/// </summary>
		public bool HasMapper(string fileName)
		{
			OfferSourceFileType fileType = OfferRowsLoaderUtil.DetectFileType(fileName);
			if (fileType == OfferSourceFileType.xls) 
			{
				if (this.GetMapping(OfferSourceType.externalFileXLS).Count > 0)
				{
					return true;
				}	
			}
			else if (fileType == OfferSourceFileType.csv)
			{
				if (this.GetMapping(OfferSourceType.externalFileCSV).Count == 1)
				{
					return true;
				}
			}
			return false;
			
		}

		/// <summary>
		/// The index and rows are cleared first. If no loader is chosen for SourceFileName, the
		/// document stays empty with no index. After filling, the index is rebuilt and a full
		/// garbage collection is forced.
		/// </summary>
		public void ReloadOfferRows()
		{
			this.Rows.ClearIndex();
			this.Rows.Clear();
			OfferRowsLoaderUtil.SetLoader(this, SourceFileName);
			if (LoaderSourceRows != null)
			{
				this.LoaderSourceRows.FillDocument();
				ResetIndex();
				GC.Collect();
			}
		}

		/// <summary>
		/// The IDs are compared as strings, so an integer 5 and the string "5" count as equal.
		/// </summary>
		public bool EqualDocumentID(object value)
		{
			if (ValueUtils.IsNullOrDBNull(this.DocumentID))
			{
				return false;
			}
			if (value == null)
			{
				return false;
			}
			return this.DocumentID.ToString().Equals(value.ToString());
		}

		/// <summary>
		/// Treats a stored 0 the same as a missing ID.
		/// </summary>
		public bool HasDocumentID()
		{
			if (ValueUtils.IsNullOrDBNull(this.DocumentID))
			{
				return false;
			}
			if (this.DocumentID.ToString().Equals("0"))
			{
				return false;
			}
			return true;
		}

		public void ReloadAll()
		{
			this.ReloadOfferRows();
		}

		public List<IOfferRow> SelectOfferRowsLinked(object productID)
		{
			return new List<IOfferRow>();
		}

		/// <summary>
		/// The source file's extension builds the save-dialog filter; for example, ".xls" gives
		/// "File|*.xls". The chosen path is returned after the file is written and opened. An empty
		/// string means there is no file name, no source bytes, or the dialog was cancelled.
		/// </summary>
		public string ExportSourceFile()
		{
			if (string.IsNullOrWhiteSpace(this.SourceFileName))
			{
				return string.Empty;
			}
			string ext = System.IO.Path.GetExtension(SourceFileName);
			byte[] buf = this.GetSourceBytes();
			if (buf == null)
			{
				return string.Empty;
			}
			string filter = "File|*" + ext;
			string path;
			if (this.Service.AppManager.SelectFileNameToSave(filter, out path, ext, null))
			{
				File.WriteAllBytes(path, buf);
				ShellUtils.OpenFile(path);
				return path;
			}
			return string.Empty;
		}

		public bool IsReadOnly()
		{
			return false;
		}

		public string GetOrderMail()
		{
			return string.Empty;
		}

		public decimal GetSalePrice(IOfferRow row)
		{
			return 0;
		}

		public ExportMobileOfferSettings GetExportMobileSettings()
		{
			return new ExportMobileOfferSettings();
		}


		public IChildDataController[] GetChildDataControllers()
		{
            return new IChildDataController[] { };
		}

        public ConfigDataPresentation[] GetChildTablePresentations()
        {
            return new ConfigDataPresentation[] { };
        }

		/// <summary>
		/// Example: a native price of 100 with a price factor of 0.75 gives 75.
		/// </summary>
		public decimal GetPrice(IOfferRow row)
		{
			return row.NativePrice * this.PriceFactor;
		}

        /// <summary>
        /// Warns that the document cannot be updated, yet still raises DocumentContentChanged;
        /// Refresh only warns.
        /// </summary>
        public void Reload()
        {
            this.AppManager.SendMessage("Документ не может быть обновлен", this.GetDisplayName(), MessageLevel.Warning);
            DocumentContentChanged?.Invoke(this, new EventArgs());
        }

        public void Refresh()
        {
            this.AppManager.SendMessage("Документ не может быть обновлен", this.GetDisplayName(), MessageLevel.Warning);
        }

        public bool CheckActual()
        {
            return true;
        }

        public bool DeActivateOfferRow(IOfferRow row)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IGingerDocument implementation

        /// <summary>
        /// Событие при изменении 
        /// </summary>
        public event EventHandler DocumentContentChanged;

        #endregion
	}
}
