/*
 * Joins a query result table with offers from a configured offer service. For each row, the
 * product ID value selects a list of offers from an offers matrix. That list supplies the summed
 * order quantity, the offer count, a price range string, and the price and partner name of the
 * first three offers, plus an optional difference from a compared price column. CreateTableColumns
 * chooses the mode: either these values are written into extra DataTable columns once after
 * loading, or each row's offer list is cached and the values are computed on request through
 * GetValue and GetContext. SetAppManager resolves the service and then calls LoadData, which runs
 * the base query, fetches the matrix and fills the columns or the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using GingerCore;
using GingerCore.Config;
using GingerCore.Data;

namespace RaltaTec
{
  /// <summary>
  /// Постковый запрос совмещенный с данными о лучших предлжениях для каждого товара
  /// </summary>
  [ConfigDisplayName("Запрос лучших предложений")]
  [ConfigDescription("Склейка запроса с текущей базой прайс-листов")]
  public class ProductOffersQueryPrsentation : DataPresentationQueryTable
  {
    // значения полей внутренних
    static string ORDER = "Ordered";
    /// <summary>
    /// These internal field names are also used as DataTable column names when CreateTableColumns
    /// is on.
    /// </summary>
    static string MID_PRICE = "MidPrice";
    static string OFFERS_COUNT = "OffersCount";
    static string PRICE_FIRST = "PriceFirst";
    static string PARTNER_FIRST = "PartnerFirst";
    static string PRICE_SECOND = "PriceSecond";
    static string PARTNER_SECOND = "PartnerSecond";
    static string PRICE_THIRD = "PriceThird";
    static string PARTNER_THIRD = "PartnerThird";
    static string PRICE_COMPARE = "PriceFirstCompare";

    /// <summary>
    /// Сервис предложений
    /// </summary>
    private IOfferService _service;

    /// <summary>
    /// Матрица предложений
    /// </summary>
    private OffersMatrix _matrix;

    // внутренние поля
    private DataField _orderColumnField;
    /// <summary>
    /// GetDefineFieldValue tells which value to compute by comparing the requested field with these
    /// references using Equals, and GetContext reads their FieldName; each reference is assigned
    /// only when InvalidateDataFields creates that field.
    /// </summary>
    private DataField _midPriceField;
    private DataField _offerCountField;
    private DataField _priceFirstField;
    private DataField _partnerFirstField;
    private DataField _priceSecondField;
    private DataField _partnerSecondField;
    private DataField _priceThirdField;
    private DataField _partnerThirdield;
    private DataField _comparePriceField;

    /// <summary>
    /// Создает поля данных
    /// </summary>
    /// <returns>Истина если созадны или созданы все поля</returns>
    private bool InvalidateDataFields()
    {
      // With no field set nothing can be added; the false result is not checked by InitDataFields.
      if (DataFields == null)
      {
        return false;
      }
      // Each internal field is added only when its name is absent, so repeated calls do not create
      // duplicates.
      if (!DataFields.Contains(ORDER))
      {
        DataField df = GingerAppManager.CreateDataField(ORDER, typeof(decimal), "Заказ");
        DataFields.Add(df);
        this._orderColumnField = df;
      }
      if (!DataFields.Contains(MID_PRICE))
      {
        DataField df = GingerAppManager.CreateDataField(MID_PRICE, typeof(string), "Мин. - макс. цена");
        DataFields.Add(df);
        this._midPriceField = df;
      }
      if (!DataFields.Contains(OFFERS_COUNT))
      {
        DataField df = GingerAppManager.CreateDataField(OFFERS_COUNT, typeof(int), "Всего");
        DataFields.Add(df);
        this._offerCountField = df;
      }
      if (!DataFields.Contains(PRICE_FIRST))
      {
        DataField df = GingerAppManager.CreateDataField(PRICE_FIRST, typeof(decimal), "Цена 1");
        DataFields.Add(df);
        this._priceFirstField = df;
      }
      if (!DataFields.Contains(PARTNER_FIRST))
      {
        DataField df = GingerAppManager.CreateDataField(PARTNER_FIRST, typeof(string), "Поставщик 1");
        DataFields.Add(df);
        this._partnerFirstField = df;
      }
      if (!DataFields.Contains(PRICE_SECOND))
      {
        DataField df = GingerAppManager.CreateDataField(PRICE_SECOND, typeof(decimal), "Цена 2");
        DataFields.Add(df);
        this._priceSecondField = df;
      }
      if (!DataFields.Contains(PARTNER_SECOND))
      {
        DataField df = GingerAppManager.CreateDataField(PARTNER_SECOND, typeof(string), "Поставщик 2");
        DataFields.Add(df);
        this._partnerSecondField = df;
      }
      if (!DataFields.Contains(PRICE_THIRD))
      {
        DataField df = GingerAppManager.CreateDataField(PRICE_THIRD, typeof(decimal), "Цена 3");
        DataFields.Add(df);
        this._priceThirdField = df;
      }
      if (!DataFields.Contains(PARTNER_THIRD))
      {
        DataField df = GingerAppManager.CreateDataField(PARTNER_THIRD, typeof(string), "Поставщик 3");
        DataFields.Add(df);
        this._partnerThirdield = df;
      }

      // The difference field is added only when a compared field name is configured and that name
      // exists in the configured set _dfs.
      if (!string.IsNullOrWhiteSpace(ComparedPriceFieldName))
      {
        if(this._dfs.Contains(ComparedPriceFieldName))
        {
          DataField df = GingerAppManager.CreateDataField(PRICE_COMPARE, typeof(decimal), "Разница");
          DataFields.Add(df);
          this._comparePriceField = df;
        }
      }
      return true;
    }

    /// <summary>
    /// Запись значений полей с ценами и поставщиками в результирующую таблицу
    /// </summary>
    private void SetMatrixValuesToTable()
    {
      // These columns are expected to exist after MapToDataTable in InitDataFields has mapped the
      // internal fields into the table.
      DataColumn countCol = _table.Columns[ORDER];
      DataColumn offersCol = _table.Columns[OFFERS_COUNT];
      DataColumn priceCol = _table.Columns[MID_PRICE];
      DataColumn pc1 = _table.Columns[PRICE_FIRST];
      DataColumn pn1 = _table.Columns[PARTNER_FIRST];
      DataColumn pc2 = _table.Columns[PRICE_SECOND];
      DataColumn pn2 = _table.Columns[PARTNER_SECOND];
      DataColumn pc3 = _table.Columns[PRICE_THIRD];
      DataColumn pn3 = _table.Columns[PARTNER_THIRD];

      OffersMatrix matrix = this._matrix;
      for (int i = 0; i < _table.Rows.Count; i++)
      {
        // Offers are selected by the string form of the product ID value, so an int 42 and the
        // string "42" look up the same key.
        List<IOfferRow> orlist = matrix.Select(_table.Rows[i][ProductIDFieldName].ToString());
        // Rows with no offers get zero order and count; their price and partner columns are left
        // as they were.
        if(orlist.Count == 0)
        {
          _table.Rows[i][countCol] = 0;
          _table.Rows[i][offersCol] = 0;
        } else
        {
          // Example: offers with OrderQuantaty 2, 0 and 5 give 7 in the ORDER column and 3 in
          // OFFERS_COUNT.
          decimal quantaty = 0;
          foreach (IOfferRow r in orlist) quantaty += r.OrderQuantaty;
          _table.Rows[i][countCol] = quantaty;
          _table.Rows[i][offersCol] = orlist.Count;
          // The range uses the first and last offers in list order, formatted with two decimals:
          // prices 10 and 12.5 give "10.00 - 12.50" under a culture that uses a period as its
          // decimal separator.
          _table.Rows[i][priceCol] = orlist[0].Price.ToString("0.00") + " - " + orlist[orlist.Count - 1].Price.ToString("0.00");
          // Only indexes 0 to 2 are written; any further offers are counted but get no price or
          // partner column.
          for (int c = 0; c < orlist.Count; c++)
          {
            if (c == 0)
            {
              _table.Rows[i][pc1] = orlist[c].Price;
              _table.Rows[i][pn1] = orlist[c].Document.PartnerName;
            } else if (c == 1)
            {
              _table.Rows[i][pc2] = orlist[c].Price;
              _table.Rows[i][pn2] = orlist[c].Document.PartnerName;
            } else if (c == 2)
            {
              _table.Rows[i][pc3] = orlist[c].Price;
              _table.Rows[i][pn3] = orlist[c].Document.PartnerName;
            }
          }
        }
      }
      // AcceptChanges returns the rows to the Unchanged state, so the written offer values do not
      // show up as pending edits.
      _table.AcceptChanges();
    }

    /// <summary>
    /// Per-row offer lists for the on-the-fly mode, keyed by DataRow reference; LoadData clears the
    /// cache and refills it only when CreateTableColumns is off.
    /// </summary>
    private Dictionary<DataRow, List<IOfferRow>> _rowsDict = new Dictionary<DataRow, List<IOfferRow>>();

    /// <summary>
    /// Computes an internal field from the cached offer list. The row must already be a key in
    /// _rowsDict, or the indexer throws KeyNotFoundException. Fields that are not internal, and
    /// internal fields with too few offers, fall through to df.GetValue(row).
    /// </summary>
    private object GetDefineFieldValue(DataField df, DataRow row)
    {
      List<IOfferRow> orlist = _rowsDict[row];
      if (df.Equals(_orderColumnField))
      {
        // With no offers this returns a boxed int 0, but with offers it returns a decimal.
        if (orlist.Count == 0)
        {
          return 0;
        }
        else
        {
          decimal ordered = 0;
          foreach (IOfferRow r in orlist)
          {
            ordered += r.OrderQuantaty;
          }
          return ordered;
        }
      } else if (df.Equals(_offerCountField))
      {
        return orlist.Count;
      } else if(df.Equals(_midPriceField))
      {
        if (orlist.Count > 0)
        {
          // Same range string as in column mode, e.g. prices 10 and 12.5 give "10.00 - 12.50" in a
          // period-decimal culture.
          return orlist[0].Price.ToString("0.00") + " - " + orlist[orlist.Count - 1].Price.ToString("0.00");
        }
      }else if(df.Equals(_priceFirstField))
      {
        if (orlist.Count > 0)
        {
          return orlist[0].Price;
        }
      } else if (df.Equals(_partnerFirstField))
      {
        if(orlist.Count > 0)
        {
          return orlist[0].Document.PartnerName;
        }
      }
      else if (df.Equals(_priceSecondField))
      {
        // A second offer exists only when there are two or more; with one offer this falls through
        // to df.GetValue.
        if (orlist.Count > 1)
        {
          return orlist[1].Price;
        }
      }
      else if (df.Equals(_partnerSecondField))
      {
        if (orlist.Count > 1)
        {
          return orlist[1].Document.PartnerName;
        }
      }
      else if (df.Equals(_priceThirdField))
      {
        if (orlist.Count > 2)
        {
          return orlist[2].Price;
        }
      }
      else if (df.Equals(_partnerThirdield))
      {
        if (orlist.Count > 2)
        {
          return orlist[2].Document.PartnerName;
        }
      }else if(df.Equals(_comparePriceField))
      {
        if (orlist.Count > 0)
        {
          // The compared value comes from the source row, and a value that cannot be read as a
          // number becomes 0. Example: a first price of 100 and a compared value of 95 give 5.
          decimal cprice = ValueUtils.ValueAsDecimal(row[ComparedPriceFieldName], 0);
          return orlist[0].Price - cprice;
        }
      }

      // This is the fallback for ordinary fields and for internal fields whose offer index is
      // missing.
      return df.GetValue(row);
    }
    /// <summary>
    /// Returns null for an invalid index or an uncached row, which covers every row in column mode,
    /// since the cache is not filled there.
    /// </summary>
    private object GetDefineFieldValue(DataField df, int rowIndex)
    {
      var r = GetRow(rowIndex);
      if (r == null)
        return null;
      if (_rowsDict.ContainsKey(r))
        return GetDefineFieldValue(df, r);
      return null;
    }

    /// <summary>
    /// Переопределяет операцию загрузки данных
    /// Добавлена настройка набора полей к загрузке
    /// </summary>
    /// <returns>Истина если успешно загружено</returns>
    protected override bool InitDataFields()
    {
      // A fresh field set is built from configuration on each call, and the internal fields are
      // added before mapping so that they get table columns.
      _dfs = new DataFieldSet(AppManager);
      _dfs.RetrieveConfig(GetConfigDataFieldSet());
      InvalidateDataFields();
      if (CreateTableColumns)
      {
        _dfs.MapToDataTable(_table, true);
        // This column exists only when InvalidateDataFields added the difference field.
        if (_table.Columns.IndexOf(PRICE_COMPARE) >= 0)
        {
          // The difference is computed by a DataColumn expression inside the table; it names
          // "PriceFirst" literally, so it depends on the value of PRICE_FIRST.
          _table.Columns[PRICE_COMPARE].Expression = "PriceFirst-" + ComparedPriceFieldName;
        }
      }
      InitFilter();
      return true;
    }

    #region Параметры сервиса
    /// <summary>
    /// Сервис отвечающий за работу с матрицей предложений
    /// </summary>
    [Configurable(typeof(ConfigService))]
    [SelectType(typeof(IOfferService))]
    [PropertyDisplayName("Сервис предложений")]
    public int OfferServiceID { get; set; }
    #endregion

    #region Фильтры
    /// <summary>
    /// Только активные
    /// </summary>
    [Configurable]
    [PropertyDisplayName("Только активные")]
    [PropertyDefaultValue(false)]
    [PropertyDescription("Учитывать только отмеченные предложения")]
    [UserProperty(true)]
    public bool ActiveOnly { get; set; }

    /// <summary>
    /// Название поля в таблице для запроса содержащего код товара
    /// </summary>
    [Configurable]
    [PropertyDisplayName("Поле - код товара")]
    [PropertyDefaultValue("ProductID")]
    [PropertyDescription("Поле в таблице источнике со значением кода товара")]
    public string ProductIDFieldName { get; set; }
    #endregion

    #region Параметры доп. функций
    /// <summary>
    /// Поле в таблице для сравнения с синформцией о минимальном предлжоении
    /// </summary>
    [Configurable]
    [PropertyDisplayName("Поле - контроль цены")]
    [PropertyDescription("Если указано то будет добавлена вычисляемая колонка с разницей первого предложения и значения в этом поле")]

    public string ComparedPriceFieldName
    {
      get;
      set;
    }

    /// <summary>
    /// Создавать колонки с результирующими значениям в таблице
    /// </summary>
    [Configurable]
    [PropertyDisplayName("Создавать колонки")]
    [PropertyDescription("Если ДА то в таблице результатов будут создаваться колонки при загрузкке иначе вычисление через GetValue 'на лету'")]
    public bool CreateTableColumns { get; set; }
    #endregion

    /// <summary>
    /// When true, LoadData brackets loading with WaitBegin, WaitUpdate and WaitEnd.
    /// </summary>
    [Configurable]
    [PropertyDisplayName("Использовать ожидание")]
    [PropertyDescription("При загрузке и расчете данных показывать панель ожидания")]
    public bool UseAppWait { get; set; }

    /// <summary>
    /// Перегружает базовую операцию загрузки
    /// </summary>
    /// <returns>Истина если успешно</returns>
    public override bool LoadData()
    {
      bool b = false;
      // Cached offers are cleared before the service check, so a load that fails here leaves no
      // stale offer data.
      _rowsDict.Clear();
      if (this._matrix != null)
      {
        this._matrix.Clear();
      }

      // Without a service, an error is reported and no base query is run.
      if (this._service == null)
      {
        AppManager.SendConfigurationError("Не указан сервис предложений");
        return false;
      }

      if(UseAppWait)
        AppManager.WaitBegin("Загрузка данных");
      b = base.LoadData();
      if (UseAppWait)
        AppManager.WaitUpdate("Поиск предложений");
      // The matrix is fetched after the base load, and ActiveOnly is passed through to restrict it
      // to marked offers.
      this._matrix = this._service.GetMatrix(ActiveOnly);
      if (CreateTableColumns)
      {
        SetMatrixValuesToTable();
      }else
      {
        // Each DataRow is a distinct key, so Add cannot collide within one load because the cache
        // was cleared above.
        for (int i = 0; i < _table.Rows.Count; i++)
        {
          List<IOfferRow> orlist = _matrix.Select(_table.Rows[i][ProductIDFieldName].ToString());
          _rowsDict.Add(_table.Rows[i], orlist);
        }
      }
      if (UseAppWait)
        AppManager.WaitEnd();
      // Returns the base load result; offer processing does not change it.
      return b;
    }

    /// <summary>
    /// Возвращает контекст по указанной строке
    /// </summary>
    /// <param name="rowIndex">Строка относительно выборки</param>
    /// <returns>Созданный контекст</returns>
    public override IGingerValuesContext GetContext(int rowIndex)
    {
      // In column mode the offer values are already table columns, so the base context carries
      // them.
      if(CreateTableColumns)
      {
        return base.GetContext(rowIndex);
      }else
      {
        DataRow row = GetRow(rowIndex);
        if (row == null)
        {
          // An invalid index yields an empty context, not null.
          return new GingerContext();
        }

        // Internal values are added on top of the row's own fields.
        GingerContext ctx = new GingerContext(row);

        // The difference is added only when the comparison field was configured and created.
        if (_comparePriceField != null)
        {
          ctx.Add(_comparePriceField.FieldName, GetDefineFieldValue(_comparePriceField, row));
        }
        ctx.Add(_orderColumnField.FieldName, GetDefineFieldValue(_orderColumnField, row));
        ctx.Add(_offerCountField.FieldName, GetDefineFieldValue(_offerCountField, row));
        ctx.Add(_midPriceField.FieldName, GetDefineFieldValue(_midPriceField, row));
        ctx.Add(_priceFirstField.FieldName, GetDefineFieldValue(_priceFirstField, row));
        ctx.Add(_partnerFirstField.FieldName, GetDefineFieldValue(_partnerFirstField, row));
        ctx.Add(_priceSecondField.FieldName, GetDefineFieldValue(_priceSecondField, row));
        ctx.Add(_partnerSecondField.FieldName, GetDefineFieldValue(_partnerSecondField, row));
        ctx.Add(_priceThirdField.FieldName, GetDefineFieldValue(_priceThirdField, row));
        ctx.Add(_partnerThirdield.FieldName, GetDefineFieldValue(_partnerThirdield, row));
        return ctx;
      }
    }

    /// <summary>
    /// Перегружает функцию получения значен
    /// </summary>
    /// <param name="df">Поле данных</param>
    /// <param name="rowIndex">Строка в выборке</param>
    /// <returns>Возвращает значение поля</returns>
    public override object GetValue(DataField df, int rowIndex)
    {
      // A null field yields null before either mode is consulted.
      if (df == null)
      {
        return null;
      }
      if (CreateTableColumns)
      {
        return base.GetValue(df, rowIndex);
      }else
      {
        // Internal fields are computed from the cache; other fields are passed through to their
        // own GetValue.
        return GetDefineFieldValue(df, rowIndex);
      }
    }

    /// <summary>
    /// Перегрузка инициализации
    /// </summary>
    /// <param name="value">Ссылка на менеджера приложения</param>
    /// <param name="config">конфигурация</param>
    /// <returns>Истина если успешно</returns>
    public override bool SetAppManager(GingerAppManager value, ConfigItem config)
    {
      // The service is resolved even when base setup fails; the cast yields null for a service
      // that is not an IOfferService, and LoadData then reports a configuration error.
      bool b = base.SetAppManager(value, config);
      this._service = base.AppManager.GetService(OfferServiceID) as IOfferService;
      if (b)
      {
        // Data is loaded right after setup, and then the base list is reset to reflect it.
        LoadData();
        base.ResetList();
      }
      return b;
    }
  }

  /// <summary>
  /// Adds no members; it acts as DataPresentationQueryTableDocument under its own configuration
  /// name.
  /// </summary>
  [ConfigDisplayName("Запрос лучших предложений в документе")]
  [ConfigDescription("")]
  public class ProductOffersQueryPresentationByDoc : DataPresentationQueryTableDocument
  {

  }
}
