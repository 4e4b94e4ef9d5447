/*
 * Keeps an in-memory cache of free stock units on one warehouse, grouped first by product code and
 * then by invoice row (party), where each unit is one register record id and each party has one
 * unit price. Load, LoadByCommand and LoadProduct fill the cache from reader commands whose
 * columns are register id, row id, product code and price. SetAppManager must run first to bind
 * the manager and the command ids, and RunStartWorkMethods then does the first full Load. Remains,
 * sums and average prices are read from the cache, and OutFreeRegistryID takes units out of it.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;
using GingerCore.Data;

#endregion

namespace GingerCore
{
  /// <summary>
  /// Сервис склада, один склад, отслеживание партий, партия - цена одной партии.
  /// В регистре сохраняется цена и ссылка на запись документа.
  /// </summary>
  [ConfigDisplayName("Складской учет - один склад")]
  [ConfigDescription("Сервис партионного учета товаров в штуках на одном складе")]
  public class StorService: IGingerService, ITestable, IStorService
  {
    #region Private members

    /// <summary>
    /// Product code mapped to that product's parties; it is filled only by the Load methods below
    /// and shrinks as units are taken out.
    /// </summary>
    RemainsList _remainsList = new RemainsList();

    ConfigService _config;

    /// <summary>
    /// Time of the last full Load that got a reader; it stays DateTime.MinValue until then, so
    /// before the first Load any date from the actuality command makes IsActual return false.
    /// </summary>
    DateTime _lastCheckDate;

    #endregion

    #region IGingerService members

    public int ConfigID => this._config.ID;

    public GingerAppManager AppManager { get; private set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.select)]
    [PropertyDisplayName("Получение остатков")]
    [PropertyDescription("Должна возвращать 4 поля: 1-е код записи регистра (long), 2-е код записи накладной (int),  3-е код номенклатуры (int), 4-е цена за единицу (decimal)")]
    public int SelectRegisterFreeCommandID { get; set; }

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.select)]
    [PropertyDisplayName("Получение остатков товара")]
    [PropertyDescription("Должна возвращать 4 поля: 1-е код записи регистра (long), 2-е код записи накладной (int),  3-е код номенклатуры (int), 4-е цена за единицу (decimal)")]
    public int SelectProductRegisterFreeCommandID { get; set; }

    [Configurable]
    [PropertyDisplayName("Параметр - код номенклатуры")]
    [PropertyDefaultValue("ProductID")]
    public string ContextNameProductID { get; set;}

    [Configurable(typeof(ConfigCommand))]
    [ConfigCommandMethod(CommandMethod.scalar)]
    [PropertyDisplayName("Команда даты актуальности")]
    public int ActualityCheckDateCommand { get; set; }

    /// <summary>
    /// Returns false only when the actuality command is available and returns a date later than the
    /// last full Load; without that command the cache is always reported as actual. LoadByCommand
    /// and LoadProduct do not move the last load time.
    /// </summary>
    public bool IsActual()
    {
      if (AppManager.CheckCommandAvailable(ActualityCheckDateCommand, false))
      {
        // DateTime.Now is passed as the fallback value for the conversion.
        var check = ValueUtils.ValueAsDateTime(AppManager.ExecuteScalar(ActualityCheckDateCommand, new GingerContext()), DateTime.Now);
        if (check > this._lastCheckDate) return false;
      }
      return true;
    }

    /// <summary>
    /// Здесь полная перезагрузка данных. 
    /// Для "ленивой" подгрузки минимально достаточно только _remainsList.Clear();
    /// </summary>
    [ScriptableMethod("Полностью перегружает все данные об остатках")]
    public void Load()
    {
      // Every cached party is emptied before the read, so if the reader below is null the cache
      // stays empty and the last load time is not updated.
      foreach (var key in this._remainsList.Keys)
      {
        this._remainsList[key].Clear();
      }
      this._remainsList.Clear();
      using (var reader = this.AppManager.ExecuteReader(this.SelectRegisterFreeCommandID, new GingerContext()))
      {
        if (reader == null) 
        {
          AppManager.SendMessage("Не удалось прочитать данные о товарах на складе.", GetDisplayName(), MessageLevel.critical, false, false);
          return;
        }

        while (reader.Read())
        {
          var registryID = reader.GetInt64(0);
          var rowID = reader.GetInt32(1);
          var productID = reader.GetInt32(2);
          var price = reader.GetDecimal(3);

          // Rows for a product already seen are merged into its PartyList, and rows with the same
          // row id land in one Party; for example, three register rows with row id 5 and product 7
          // give product 7 one party with Count 3.
          if (this._remainsList.ContainsKey(productID))
            this._remainsList[productID].Add(rowID, price, registryID);
          else
            this._remainsList.Add(productID, new PartyList(rowID, price, registryID));
        }
      }

      this._lastCheckDate = DateTime.Now;
    }

    /// <summary>
    /// Orders rows by product code only, so that LoadByCommand sees all rows of one product next to
    /// each other.
    /// </summary>
    private static int registry_comparer(RegistryRow r1, RegistryRow r2)
    {
      return r1.ProductID.CompareTo(r2.ProductID);
    }

    /// <summary>
    /// Refreshes only the products that appear in the command's result and leaves every other
    /// cached product as it was. For example, with products 1 and 2 cached and rows returned only
    /// for product 2, product 1 is kept and product 2 is rebuilt from the new rows. A null reader
    /// changes nothing.
    /// </summary>
    public void LoadByCommand(int selectCommandID, GingerContext context)
    {
      // -1 marks that no product has been handled yet in the loop below.
      var product_cur = -1;
      
      var rows = new List<RegistryRow>();

      using (var reader = this.AppManager.ExecuteReader(selectCommandID, context))
      {
        if (reader == null) return;
        while (reader.Read())
        {
          var row = new RegistryRow(
            reader.GetInt64(0), // рег
            reader.GetInt32(1), // regr
            reader.GetInt32(2), // prod
            reader.GetDecimal(3)// price
            );
          rows.Add(row);
        }
      }

      // Sorting is needed so that the old entry of each product is removed once, on its first row,
      // and not again after new rows have been added for it.
      rows.Sort(registry_comparer);

      for (var x = 0; x < rows.Count; x++)
      {
        if (product_cur != rows[x].ProductID)
        {
          if (this._remainsList.ContainsKey(rows[x].ProductID))
          {
            this._remainsList[rows[x].ProductID].Clear();
            this._remainsList.Remove(rows[x].ProductID);
          }
          product_cur = rows[x].ProductID;
        }

        if (this._remainsList.ContainsKey(rows[x].ProductID))
          this._remainsList[rows[x].ProductID].Add(rows[x].RowID, rows[x].Price, rows[x].RegistryID);
        else
          this._remainsList.Add(rows[x].ProductID, new PartyList(rows[x].RowID, rows[x].Price, rows[x].RegistryID));
      }
    }

    /// <summary>
    /// Перечитать остатки по одной из позиций. Например, если пошла какая-то докачка,
    /// то нельзя полностью перезагружать склад
    /// </summary>
    /// <param name="productID"></param>
    public void LoadProduct(int productID)
    {
      this._remainsList.RemoveProductIfExists(productID);
      using (var reader = this.AppManager.ExecuteReader(SelectProductRegisterFreeCommandID, new GingerContext(this.ContextNameProductID, productID)))
      {
        if (reader == null) return;
        while (reader.Read())
        {
          var registryID = reader.GetInt64(0);
          var rowID = reader.GetInt32(1);
          var price = reader.GetDecimal(3);

          if (this._remainsList.ContainsKey(productID))
            this._remainsList[productID].Add(rowID, price, registryID);
          else
            this._remainsList.Add(productID, new PartyList(rowID, price, registryID));
        }
      }
    }

    /// <summary>
    /// Попытка получения регистра без указания конкретной партии. Например, регистры - перемещения, где
    /// партия и количество не учитываются.
    /// </summary>
    /// <param name="productID"></param>
    public long OutFreeRegistryID(int productID)
    {
      // Returns 0 when the product is not cached or has no units left; otherwise the returned unit
      // is removed from the cache, so the product's remains drop by one until the next load.
      if (_remainsList.ContainsKey(productID))
        return this._remainsList[productID].OutFreeRegistryID();
      return 0; 
    }

    /// <summary>
    /// Остаток по номенклатуре.
    /// </summary>
    /// <param name="productID"></param>
    public int GetProductRemains(int productID)
    {
      return this._remainsList.ContainsKey(productID) ? this._remainsList[productID].GetRemains() : 0;
    }

    /// <summary>
    /// A context without the product parameter gives 0; a value that does not convert to an integer
    /// is looked up as product 0.
    /// </summary>
    public int GetProductRemains(IGingerValuesContext context)
    {
      return context.Contains(ContextNameProductID) ? GetProductRemains(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0)) : 0;
    }

    public decimal GetProductMidPrice(int productID)
    {
      return this._remainsList.ContainsKey(productID) ? this._remainsList[productID].GetPriceMid() : 0.0M;
    }

    public decimal GetProductMidPrice(IGingerValuesContext context)
    {
      return context.Contains(ContextNameProductID) ? GetProductMidPrice(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0)) : 0.0M;
    }

    public decimal GetProductSumma(int productID)
    {
      return this._remainsList.ContainsKey(productID) ? this._remainsList[productID].GetSumma() : 0.0M;
    }

    public decimal GetProductSumma(IGingerValuesContext context)
    {
      return context.Contains(ContextNameProductID) ? GetProductSumma(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0)) : 0.0M;
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
    }

    #endregion

    #region IGingerElement

    public string GetDescription()
    {
      return this._config.Description;
    }

    public string GetDisplayName()
    {
      return this._config.DisplayName;
    }

    public void Release()
    {
      if (this.AppManager != null)
        this.AppManager = null;
    }

    public void RunEndWorkMethods()
    {
    }

    public void RunStartWorkMethods()
    {
      Load();
    }

    public bool SetAppManager(GingerAppManager value, ConfigItem config)
    {
      AppManager = value;
      if (AppManager == null) return false;

      this._config = config as ConfigService;
      if (this._config == null)
      {
        AppManager.SendConfigurationError(this, config);
        return false;
      }

      // Copies the configured values onto this object's properties, which fills the command ids
      // and the context parameter name used by the load methods.
      this._config.GetExtendedConfigProperties().Apply(this);

      // A missing free-units command is only reported; the method still returns true.
      if(!AppManager.ConfigManager.Commands.Exists(this.SelectRegisterFreeCommandID))
        AppManager.SendConfigurationError("Не задана команда получения свободных единиц товаров");

      return true;
    }

    #endregion

    /// <summary>
    /// Builds one row per cached product with the code, the display name from the product manager,
    /// the unit count and the sum; with remainsOnly set, products whose parties are all empty are
    /// skipped. AcceptChanges leaves every row in the Unchanged state.
    /// </summary>
    public DataTable ToDataTable(
      GingerEntityManager productManager, 
      string productIDFieldName, 
      string productNameFieldName, 
      string remainsFieldName, 
      string summaFieldName, 
      bool remainsOnly = false)
    {
      var t = new DataTable("ProductRemains");
      t.Columns.Add(productIDFieldName, typeof(int));
      t.Columns.Add(productNameFieldName, typeof(string));
      t.Columns.Add(remainsFieldName, typeof(int)).DefaultValue = 0;
      t.Columns.Add(summaFieldName, typeof(decimal)).DefaultValue = 0;

      foreach (var productKey in this._remainsList.Keys)
      {
        var remains = this._remainsList[productKey].GetRemains();
        if (remainsOnly && remains == 0) continue;
        var row = t.NewRow();
        row[0] = productKey;
        row[1] = productManager.Formatter.GetDisplayValue(productKey);
        row[2] = remains;
        row[3] = this._remainsList[productKey].GetSumma();
        t.Rows.Add(row);
      }

      t.AcceptChanges();

      return t;
    }

    public int[] GetProductsID()
    {
      var array = new int[_remainsList.Keys.Count];
      this._remainsList.Keys.CopyTo(array, 0);
      return array;
    }

    /// <summary>
    /// Yields at most one result, a warning when the actuality command is not available.
    /// </summary>
    public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
    {
      var result = new List<ConfigTestingResult>();
      if (!appManager.CheckCommandAvailable(ActualityCheckDateCommand, false))
        result.Add(new ConfigTestingResult(MessageLevel.warning, config, "Рекомендуется установить команду получения актуальной даты остатков"));
      return result.ToArray();
    }

    public Dictionary<int, int> GetProductsRemains()
    {
      var result = new Dictionary<int, int>();
      foreach (var id in _remainsList.Keys)
      {
        result.Add(id, GetProductRemains(id));
      }
      return result;
    }
  }

  /// <summary>
  /// The Clear here hides the Dictionary one and empties each PartyList before dropping the keys.
  /// </summary>
  internal class RemainsList : Dictionary<int, PartyList>
  {
    public void Clear()
    {
      foreach (var key in this.Keys)
        this[key].Clear();

      base.Clear();
    }

    public void RemoveProductIfExists(int productID)
    {
      if (this.ContainsKey(productID))
      {
        this[productID].Clear();
        this.Remove(productID);
      }
    }
  }

  /// <summary>
  /// Maps invoice row id to its Party.
  /// </summary>
  internal class PartyList : Dictionary<int, Party>
  {
    /// <summary>
    /// When the party already exists, only the register id is appended; the price passed on the
    /// later row is not used, and the party keeps the price of its first row.
    /// </summary>
    public void Add(int partyID, decimal price, long registryID)
    {
      if (this.ContainsKey(partyID))
        this[partyID].Add(registryID);
      else
        this.Add(partyID, new Party(price, registryID));
    }

    /// <summary>
    /// Starts with one party holding one unit.
    /// </summary>
    public PartyList(int partyID, decimal price, long registryID)
    {
      this.Add(partyID, new Party(price, registryID)) ;
    }

    public int GetRemains()
    {
      var result = 0;
      foreach (var key in this.Keys)
      {
        result += this[key].Count;
      }
      return result; 
    }

    /// <summary>
    /// Weighted average over all units. For example, 2 units at 10 and 1 unit at 40 give (20 + 40)
    /// / 3 = 20; with no units it returns 0.
    /// </summary>
    public decimal GetPriceMid()
    {
      var q = 0;
      var price = 0.0M;
      foreach (var key in this.Keys)
      {
        q += this[key].Count;
        price += this[key].GetSum();
      }
      return q > 0 ? price / q : 0.0M;
    }

    public decimal GetSumma()
    {
      var sum = 0.0M;
      foreach (var key in this.Keys)
        sum += this[key].GetSum();
      return sum;
    }
  
    public void Clear()
    {
      foreach (var key in this.Keys)
        this[key].Clear();
      base.Clear();
    }

    /// <summary>
    /// Удаление одной записи и возвращение ссылки на регистр, который используется для движения по документу.
    /// Цена единицы необязательный параметр для данного сервиса (сервис одного склада)
    /// </summary>
    public long OutFreeRegistryID()
    {
      // Takes the first register id of the first party found with units, removes it, and returns 0
      // when every party is empty.
      foreach (var key in this.Keys)
      {
        var party = this[key];
        if (party.Count > 0)
        {
          var reg = party[0];
          party.Remove(reg);
          return reg;
        }
      }
      return 0;
    }

    /// <summary>
    /// В данном случае, когда простой склад, где нет ячеек, можно не учитывать партию.
    /// требуемая ссылка на регистр - будет гарантированно присутствовать.
    /// </summary>
    /// <param name="requiedRegistryID"></param>
    public long OutFreeRegistryID(long requiedRegistryID)
    {
      // Removes the first occurrence of the given register id from the first party that holds it,
      // whatever its party, and returns 0 when no party holds it.
      foreach (var key in this.Keys)
      {
        var party = this[key];
        if (party.Contains(requiedRegistryID))
        {
          party.Remove(requiedRegistryID);
          return requiedRegistryID;
        }
      }
      return 0;
    }
  }

  /// <summary>
  /// Each element is the register record id of one unit, so Count is the quantity in the party.
  /// </summary>
  internal class Party : List<long>
  {
    /// <summary>
    /// Цена единицы хранения
    /// </summary>
    private decimal PriceStorageUnit { get; set; }

    /// <summary>
    /// Полная партия в рамках запрашиваемого партионного учета
    /// </summary>
    /// <param name="price"></param>
    /// <param name="registryID"></param>
    public Party(decimal price, long registryID)
    {
      this.PriceStorageUnit = price;
      this.Add(registryID);
    }

    public decimal GetSum()
    {
      // Count times unit price; for example, 3 units at 12.50 give 37.50.
      return (decimal)this.Count * this.PriceStorageUnit;
    }
  }

  /// <summary>
  /// One row read by LoadByCommand, held only so that the rows can be sorted by product before they
  /// enter the cache.
  /// </summary>
  internal class RegistryRow
  {
    public long RegistryID { get; }

    public int RowID { get; }

    public int ProductID { get; }

    public decimal Price { get; }

    public int StorID { get; }

    /// <summary>
    /// Досупная для данного наблюдения строка
    /// </summary>
    /// <param name="regID"></param>
    /// <param name="rowID"></param>
    /// <param name="prodID"></param>
    /// <param name="price"></param>
    public RegistryRow(long regID, int rowID, int prodID, decimal price)
    {
      this.RegistryID = regID;
      this.RowID = rowID;
      this.ProductID = prodID;
      this.Price = price;
      // The four-argument form leaves the warehouse id at 0.
      this.StorID = 0;
    }

    /// <summary>
    /// Досупная для данного наблюдения строка
    /// </summary>
    /// <param name="regID"></param>
    /// <param name="rowID"></param>
    /// <param name="prodID"></param>
    /// <param name="price"></param>
    /// <param name="storID"></param>
    public RegistryRow(long regID, int rowID, int prodID, decimal price, int storID)
    {
      this.RegistryID = regID;
      this.RowID = rowID;
      this.ProductID = prodID;
      this.Price = price;
      this.StorID = storID;
    }
  }
}
