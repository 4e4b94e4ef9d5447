/*
 * Extends a table presentation with computed columns that come from an offers matrix, keyed by a
 * product-code field. SetDataFields clones the base field set and appends lookup fields for each
 * offer position, either as separate price and partner pairs or as one compound cell. It can also
 * add count, average, minimum and maximum columns, each with a difference column when the
 * comparison field exists. The added fields raise events, and the handlers read the product key
 * from the row context and answer from _dict, which caches each key's matrix selection.
 * SetSourceController resolves _service and _matrix, ReloadSource refetches the matrix and empties
 * the cache, and Release drops both.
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
  /// Представление с применением объединеиня матрицы предложений
  /// </summary>
  [ConfigDescription("Представление таблицы совмещенное с матрицей предложений")]
  public class OfferMatrixDataTableControllerPresentation : DataTableControllerPresentation
  {
    /// <summary>
    /// Ссылка на сервис для доступа к матрице предложений
    /// </summary>
    private OfferServiceBase _service;
    /// <summary>
    /// Ссылка на матрицу
    /// </summary>
    private OffersMatrix _matrix;

    /// <summary>
    /// Словарь для кеширования запросов
    /// </summary>
    private Dictionary<string, List<IOfferRow>> _dict = new Dictionary<string, List<IOfferRow>>();

    #region Настройки
    /// <summary>
    /// This is the ID of a configured service. SetSourceController and the lookup methods cast the
    /// resolved service to OfferServiceBase.
    /// </summary>
    [Configurable(typeof(ConfigService))]
    [PropertyDisplayName("Сервис предложений")]
    public int OfferServiceID
    {
      get;
      set;
    }

    [Configurable]
    [PropertyDisplayName("Только активные")]
    [PropertyDescription("Выбирать только активные предложения (отмеченные в обозревателе)")]
    public bool OnlyActiveOffers { get; set; }

    /// <summary>
    /// Sets how many offer positions get columns. At the default of 3, separate mode adds six
    /// columns (OfferPrice0..2 and OfferPartner0..2) and compound mode adds three (Offer0..2). Zero
    /// or a negative value adds none.
    /// </summary>
    [Configurable]
    [PropertyDefaultValue(3)]
    [PropertyDisplayName("Макс. предложений")]
    [PropertyDescription("Максимальное количество предложений в одной строке")]
    public int MaxOffersCount { get; set; }

    /// <summary>
    /// SetDataFields uses this flag to choose between AppendCompaundFields and
    /// AppendSeparateFields.
    /// </summary>
    [Configurable]
    [PropertyDisplayName("В одну колонку")]
    [PropertyDescription("Цена и поставщик объединены в одной ячейке")]
    public bool CompaundOffer { get; set; }

    /// <summary>
    /// Each of these four flags adds one summary column in SetDataFields. Average, minimum and
    /// maximum also add a difference column when FieldNameForDifference resolves to a field.
    /// </summary>
    [Configurable]
    public bool ShowTotalCount { get; set; }

    [Configurable]
    public bool ShowMinPrice { get; set; }

    [Configurable]
    public bool ShowMaxPrice { get; set; }

    [Configurable]
    public bool ShowAvgPrice { get; set; }
    #endregion

    #region Сопоставления с таблицей по полям
    /// <summary>
    /// Names the table field whose context value is the key for matrix selection. Every lookup and
    /// summary field added here gets it as KeyDataPropertyName.
    /// </summary>
    [Configurable]
    [PropertyDefaultValue("ProductID")]
    [PropertyDisplayName("Поле - код товара")]
    public string FieldNameProductID { get; set; }

    /// <summary>
    /// SetDataFields looks this name up after the offer columns are added. If Find returns null, no
    /// difference columns are created.
    /// </summary>
    [Configurable]
    [PropertyDisplayName("Поле - для сравнения")]
    [PropertyDescription("Поле с ценой в таблице для сравнения с минимальной ценой. (Только если она есть в строке!)")]
    public string FieldNameForDifference { get; set; }
    #endregion

    /// <summary>
    /// Добавление полей для разделенных предложений
    /// первый поставщик, первая цена, второй поставщик, вторая цена, ...
    /// </summary>
    private void AppendSeparateFields()
    {
      // Each position i gets a price column and a partner column, both with OfferPositionIndex i,
      // so Field_OfferRowNeed returns the same matrix row for the pair. Captions count from 1 and
      // field names from 0.
      for (int i = 0; i < this.MaxOffersCount; i++)
      {
        DataFieldLookupOfferPrice df = new DataFieldLookupOfferPrice();
        df.KeyDataPropertyName = FieldNameProductID;
        df.FieldName = "OfferPrice" + i.ToString();
        df.Caption = string.Format("{0}-я цена", i + 1);
        df.OfferPositionIndex = i;
        // The handler supplies the offer row at this position for the product key taken from the
        // row context.
        df.OfferRowNeed += new EventHandler<OfferRowWithContextEventArgs>(Field_OfferRowNeed);
        this._dataFields.Add(df);

        DataFieldLookupOfferPartner df2 = new DataFieldLookupOfferPartner();
        df2.KeyDataPropertyName = FieldNameProductID;
        df2.FieldName = "OfferPartner" + i.ToString();
        df2.Caption = string.Format("{0}-й поставщик", i + 1);
        df2.OfferPositionIndex = i;
        df2.OfferRowNeed += new EventHandler<OfferRowWithContextEventArgs>(Field_OfferRowNeed);
        this._dataFields.Add(df2);
      }
    }

    /// <summary>
    /// Добавление полей для объединенной записи предложения
    /// || поставщик | цена||
    /// </summary>
    private void AppendCompaundFields()
    {
      // Adds one column per position. With MaxOffersCount 2 this yields Offer0 and Offer1,
      // captioned 1-е and 2-е предложение.
      for (int i = 0; i < this.MaxOffersCount; i++)
      {
        DataFieldLookupOfferCompaund df = new DataFieldLookupOfferCompaund();
        df.KeyDataPropertyName = FieldNameProductID;
        df.FieldName = "Offer" + i.ToString();
        df.Caption = string.Format("{0}-е предложение", i + 1);
        df.OfferPositionIndex = i;
        df.OfferRowNeed += new EventHandler<OfferRowWithContextEventArgs>(Field_OfferRowNeed);
        this._dataFields.Add(df);
      }
    }

    /// <summary>
    /// Перегрузка базовой операции чтобы зарегистрировать собственные поля
    /// </summary>
    protected override void SetDataFields()
    {
      // The base call must fill _dataFields before it is cloned and extended below.
      base.SetDataFields();
      _dataFields = _dataFields.Clone();

      if (this.CompaundOffer)
      {
        this.AppendCompaundFields();
      }
      else
      {
        this.AppendSeparateFields();
      }

      // Resolved only after the offer columns are appended. A null result skips every difference
      // column below.
      GingerCore.DataField df = this._dataFields.Find(this.FieldNameForDifference);

      if (this.ShowTotalCount)
      {
        DataFieldArrayOffers df2 = new DataFieldArrayOffers();
        df2.KeyDataPropertyName = FieldNameProductID;
        df2.FieldName = "OfferCount";
        df2.Caption = "Всего";
        // TotalRowType selects which aggregate this field computes over the list supplied by
        // TotalField_OfferRowsListNeed.
        df2.TotalRowType = TotalType.OffersCount;
        df2.OfferRowsListNeed += new EventHandler<OfferRowsListWithContextEventArgs>(this.TotalField_OfferRowsListNeed);
        this._dataFields.Add(df2);
      }
      if (this.ShowAvgPrice)
      {
        DataFieldArrayOffers df2 = new DataFieldArrayOffers();
        df2.KeyDataPropertyName = FieldNameProductID;
        df2.FieldName = "OfferAvgPrice";
        df2.Caption = "Средняя";
        df2.TotalRowType = TotalType.AveragePrice;
        df2.OfferRowsListNeed += new EventHandler<OfferRowsListWithContextEventArgs>(this.TotalField_OfferRowsListNeed);
        this._dataFields.Add(df2);
        // The difference column pairs the table's comparison field with this summary field. It
        // gets no key or event handler of its own.
        if (df != null)
        {
          DataFieldArrayOffersDifference df3 = new DataFieldArrayOffersDifference();
          df3.FieldName = "OfferDiffAvg";
          df3.Caption = "Разница со средн.";
          df3.ComparedPriceField = df;
          df3.OfferPriceField = df2;
          this._dataFields.Add(df3);
        }
      }

      // Follows the same pattern as the average block, for the minimum price.
      if (this.ShowMinPrice)
      {
        DataFieldArrayOffers df2 = new DataFieldArrayOffers();
        df2.KeyDataPropertyName = FieldNameProductID;
        df2.FieldName = "OfferMinPrice";
        df2.Caption = "Минимальная";
        df2.TotalRowType = TotalType.MinPrice;
        df2.OfferRowsListNeed += new EventHandler<OfferRowsListWithContextEventArgs>(this.TotalField_OfferRowsListNeed);
        this._dataFields.Add(df2);
        if (df != null)
        {
          DataFieldArrayOffersDifference df3 = new DataFieldArrayOffersDifference();
          df3.FieldName = "OfferDiffMin";
          df3.Caption = "Разница с мин.";
          df3.ComparedPriceField = df;
          df3.OfferPriceField = df2;
          this._dataFields.Add(df3);
        }
      }
      // Follows the same pattern again, for the maximum price.
      if (this.ShowMaxPrice)
      {
        DataFieldArrayOffers df2 = new DataFieldArrayOffers();
        df2.KeyDataPropertyName = FieldNameProductID;
        df2.FieldName = "OfferMaxPrice";
        df2.Caption = "Максимальная";
        df2.TotalRowType = TotalType.MaxPrice;
        df2.OfferRowsListNeed += new EventHandler<OfferRowsListWithContextEventArgs>(this.TotalField_OfferRowsListNeed);
        this._dataFields.Add(df2);
        if (df != null)
        {
          DataFieldArrayOffersDifference df3 = new DataFieldArrayOffersDifference();
          df3.FieldName = "OfferDiffMax";
          df3.Caption = "Разница с макс.";
          df3.ComparedPriceField = df;
          df3.OfferPriceField = df2;
          this._dataFields.Add(df3);
        }
      }

      // Rebuilds the filter builder over the extended field set, so that filters see the added
      // offer and summary fields.
      InitFilter();
    }

    /// <summary>
    /// Перегрузка операции получения контекста записи
    /// </summary>
    public override IGingerValuesContext GetContext(int rowIndex)
    {
      // Returns an empty context when no row exists at the index.
      GingerCore.GingerContext result = new GingerContext();
      DataRow row = GetRow(rowIndex);
      if (row == null)
      {
        return result;
      }
      // Iterates DataFields rather than table columns, so the computed offer columns appear in the
      // context alongside the stored ones.
      foreach (DataField df in DataFields)
      {
        result.Add(df.FieldName, df.GetValue(row));
      }
      return result;
    }

    /// <summary>
    /// Перегрузка инициализации, перехват ссылки обеспечения источника данных и получения сервиса отвечающего за матрицу
    /// </summary>
    /// <returns>Истина если успешно</returns>
    protected override bool SetSourceController()
    {
      // The service and matrix are resolved only after the base call succeeds. A missing service
      // reports a configuration error and a null matrix reports a warning, and either one makes
      // the method return false.
      bool b = base.SetSourceController();
      if (b)
      {
        _service = AppManager.GetService(OfferServiceID) as OfferServiceBase;
        if (_service == null)
        {
          AppManager.SendConfigurationError("Не задан сервис предложений");
          b = false;
        }
      }
      if (b)
      {
        this._matrix = _service.GetMatrix(false);
        if (this._matrix == null)
        {
          AppManager.SendMessage("Не удалось создать матрицу предложений", GetDisplayName(), MessageLevel.Warning);
          b = false;
        }
      }
      return b;
    }

    protected override void InitFilter()
    {
      // This step is skipped while the fields are not set, which leaves _filterBuilder null.
      // SelectRows treats a null builder as no filter.
      if(_dataFields != null)
      {
        this._filterBuilder = new DataFieldsFilterBuilder(this);
        this._filterBuilder.SetDataFields(_dataFields);
        this._filterBuilder.FilterChanged += DataFieldsfilterBuilder_FilterChanged;
      }
    }

    /// <summary>
    /// Перегрузка операции отбора записей
    /// Добавлен учет созданных полей
    /// </summary>
    protected override void PerfomSelection()
    {
      // Rows are selected from Table before Clear empties the list. RaiseListChanged then reports
      // the refilled list.
      DataRow[] rows = SelectRows();
      Clear();
      AddRange(rows);
      RaiseListChanged();
    }

    /// <summary>
    /// Выделение всех записей
    /// </summary>
    private DataRow[] SelectAllRows()
    {
      // Copies every table row, then sorts with the sort field as comparer. Descending order is
      // produced by reversing the ascending result.
      GingerCore.DataField df = GetSortDataField();
      DataRow[] result = new DataRow[this.Table.Rows.Count];
      Table.Rows.CopyTo(result, 0);
      if (df != null)
      {
        Array.Sort(result, df);
        if (SortDescendant)
        {
          Array.Reverse(result);
        }
      }
      return result;
    }

    /// <summary>
    /// Выделение только прошедших фильтр записей
    /// </summary>
    private DataRow[] SelectFilteredRows()
    {
      // The capacity is the table size, since at most every row can pass the filter.
      List<DataRow> result = new List<DataRow>(Table.Rows.Count);
      foreach (DataRow row in Table.Rows)
      {
        if (this._filterBuilder.Check(row))
        {
          result.Add(row);
        }
      }
      // Sorts the same way as SelectAllRows, but only over the rows that passed.
      DataField df = GetSortDataField();
      if (df != null)
      {
        result.Sort(df);
        if (SortDescendant)
        {
          result.Reverse();
        }
      }
      return result.ToArray();
    }

    private DataRow[] SelectRows()
    {
      // Filtering applies only when a builder exists, it has a filter, and Filtered is set. Every
      // other case returns all rows, sorted.
      if (_filterBuilder == null)
      {
        return SelectAllRows();
      }
      if (!_filterBuilder.FilterExists)
      {
        return SelectAllRows();
      }
      if (Filtered)
      {
        return SelectFilteredRows();
      }
      return SelectAllRows();
    }

    /// <summary>
    /// Any change to the filter reruns the full selection.
    /// </summary>
    private void DataFieldsfilterBuilder_FilterChanged(object sender, EventArgs e)
    {
      PerfomSelection();
    }

    /// <summary>
    /// Обработка события запроса набора результатов
    /// </summary>
    private void TotalField_OfferRowsListNeed(object sender, OfferRowsListWithContextEventArgs e)
    {
      // The sender is cast to DataFieldArrayOffers, and its key property names the context entry
      // that holds the product code. A blank key gets an empty list instead of a matrix lookup.
      string key = e.Context[((DataFieldArrayOffers)sender).KeyDataPropertyName].ToString();
      if(string.IsNullOrWhiteSpace(key))
      {
        e.OffersList = new List<IOfferRow>();
      }
      else
      {
        e.OffersList = this.GetOffersList(key);
      }
    }
    /// <summary>
    /// Обработка события запроса одиночного результата
    /// </summary>
    private void Field_OfferRowNeed(object sender, OfferRowWithContextEventArgs e)
    {
      // A blank key sets Result to false with no row. Otherwise Result is true even when the
      // position has no offer and Row is null.
      string key = e.Context[((DataFieldLookupOffer)sender).KeyDataPropertyName].ToString();
      if (string.IsNullOrWhiteSpace(key))
      {
        e.Row = null;
        e.Result = false;
      }
      else
      {
        e.Row = GetOffer(key, ((DataFieldLookupOffer)sender).OfferPositionIndex);
        e.Result = true;
      }
    }

    /// <summary>
    /// Запрос предложения
    /// Операция сначала обращается к словарю чтобы узанть есть-ли список.
    /// Если нет - запрашивает матрицу, если она не существует создает ее
    /// и добавляет список в словарь.
    /// </summary>
    /// <param name="key">Ключ по которому выбирается строка</param>
    /// <param name="rowOrderIndex">Порядковый номер искомой строки</param>
    /// <returns>Найденая строка или ничего если по этому индексу нет данных</returns>
    private IOfferRow GetOffer(string key, int rowOrderIndex)
    {
      // Resolves the service here if it has not been set yet.
      if(_service == null)
      {
        _service = AppManager.GetService(OfferServiceID) as OfferServiceBase;
      }
      // Each key's matrix selection is fetched once and cached in _dict until ReloadSource or
      // Release clears it. Further positions for the same product then read the cached list.
      if (!_dict.ContainsKey(key))
      {
        if (_matrix == null)
        {
          _matrix = _service.GetMatrix(false);
        }

        List<IOfferRow> list = _matrix.Select(key);
        _dict.Add(key, list);
      }

      List<IOfferRow> x = _dict[key];
      // Out-of-range positions return null. For example, for a product with two offers, index 2
      // (the third column) gives null, and so does a negative index.
      if (rowOrderIndex < x.Count && rowOrderIndex >= 0)
      {
        return x[rowOrderIndex];
      }

      return null;
    }

    /// <summary>
    /// Запрос списка предложений
    /// Операция сначала обращается к словарю чтобы узнать есть-ли список.
    /// Если нет - запрашивает матрицу, если она не существует создает ее
    /// и добавляет список в словарь.
    /// </summary>
    /// <param name="key">Ключ по которому выбирается строка</param>
    /// <returns>Возвращает найденый или новый список предложений</returns>
    private List<IOfferRow> GetOffersList(string key)
    {
      if (_service == null)
      {
        _service = AppManager.GetService(OfferServiceID) as OfferServiceBase;
      }
      // Uses the same caching as GetOffer, but returns the whole cached list instance instead of
      // one position.
      if (!_dict.ContainsKey(key))
      {
        if (_matrix == null)
        {
          _matrix = _service.GetMatrix(false);
        }

        List<IOfferRow> list = _matrix.Select(key);
        _dict.Add(key, list);
      }
      return _dict[key];
    }

    /// <summary>
    /// Перегрузка операции перезагрузки данных источника
    /// Дополнительно перезагружает считанную матрицу
    /// </summary>
    /// <param name="parametersContext">Контекст</param>
    public override void ReloadSource(GingerCore.GingerContext parametersContext = null)
    {
      // The order matters here. Parameters are merged into the select context before LoadData
      // runs, the matrix is refetched, and _dict is emptied before PerfomSelection, so no lookup
      // reads lists cached from the old matrix.
      this.Clear();
      if(parametersContext != null)
      {
        this._controller.SelectContext.Join(parametersContext, true);
      }
      this._controller.LoadData();
      // When _service is null the old matrix stays in place, and only the cache is cleared.
      if(this._service != null)
      {
        this._matrix = this._service.GetMatrix(false);
      }
      this._dict.Clear();
      PerfomSelection();
    }

    /// <summary>
    /// Освобождение данных и зачистка словаря
    /// </summary>
    public override void Release()
    {
      // After the base release, clears and drops the matrix and the cache. It then requests a
      // one-time large object heap compaction and forces a full blocking collection so the
      // compaction happens.
      base.Release();
      if (this._matrix != null)
      {
        this._matrix.Clear();
        this._matrix = null;
      }
      this._dict.Clear();
      System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;

      GC.Collect();
    }
  }
}
