/*
 * Exposes StorService remains as a read-only table with one row per cached product holding its
 * code, unit count and sum. SetAppManager has to succeed first: it binds the configuration, finds
 * the StorService by id, checks that the three configured fields exist and builds the table.
 * LoadData then reloads the service fully and refills the table, and RefreshRow recomputes one row
 * from the service's current cache. Add, Update and Delete raise their events and return false.
 * StorList and RemainsStorList hold parties per warehouse and per product with the same operations
 * as the single-warehouse lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
  [ConfigDisplayName("Таблица склада")]
  [ConfigDescription("Виртуальная таблица для просмотра сервиса склада")]
  public class TableControllerStor: IDataTableController, IDataOwner, ISourceTableImportable
  {
    #region Protected

    /// <summary>
    /// Fails on the first of the three configured fields (product, remains, sum) that is missing
    /// from the field set and reports it, because LoadData and RefreshRow write to these columns by
    /// name.
    /// </summary>
    protected virtual bool InitDataFields()
    {
      this.DataFields = new DataFieldSet(AppManager);
      this.DataFields.RetrieveConfig(this._config.ConfigFieldSet);
      if (!this.DataFields.Contains(this.ConfigProductField))
      {
        AppManager.SendConfigurationError(String.Format(ERR_DEFINE_FIELD, "Товар"), this.GetDisplayName());
        return false;
      }
      if (!this.DataFields.Contains(this.ConfigRemainsField))
      {
        AppManager.SendConfigurationError(String.Format(ERR_DEFINE_FIELD, "Остаток в шт."), this.GetDisplayName());
        return false;
      }
      if (!this.DataFields.Contains(this.ConfigSumRemainsField))
      {
        AppManager.SendConfigurationError(String.Format(ERR_DEFINE_FIELD, "Сумма остатка"), this.GetDisplayName());
        return false;
      }
      return true;
    }

    /// <summary>
    /// Collections registered through AddListenCollection; each one is held once.
    /// </summary>
    protected List<IGingerDataRowsCollection> _listenCollectionsList = new List<IGingerDataRowsCollection>();

    /// <summary>
    /// The placeholder is filled with the caption of the missing field.
    /// </summary>
    private static string ERR_DEFINE_FIELD = "Не найдена конфигурация для поля '{0}'";
    #endregion

    #region Private Members
    ConfigDataTableController _config;

    StorService _storService;

    private bool InitTable()
    {
      // The table's columns and primary key come from the field set and the configuration, so
      // InitDataFields must run before this.
      this.Table = DataUtils.CreateTable(_config.TableName, DataFields, _config.PrimaryKey);
      DataUtils.SetTableController(this.Table, this);
      return true;
    }
    #endregion

    #region Configurable

    [Configurable]
    public string ConfigProductField { get; set; }

    [Configurable]
    public string ConfigRemainsField { get; set; }

    [Configurable]
    public string ConfigSumRemainsField { get; set; }

    /// <summary>
    /// Id of the service that SetAppManager looks up; anything other than a StorService makes
    /// SetAppManager return false.
    /// </summary>
    [Configurable(typeof(ConfigService))]
    [SelectType(typeof(StorService))]
    public int ConfigStorServiceID { get; set; }

    #endregion

    #region IDataArrayController implement

    public DataTable Table { get; private set; }

    public DataExchangeMode ExchangeMode => DataExchangeMode.tableDirectCodeFirst;

    public bool AutoSave => true;

    public int Count => Table.Rows.Count;

    public string KeyFieldName => this._config.PrimaryKey;

    public DataLoadModel LoadModel => DataLoadModel.onRequest;

    /// <summary>
    /// Each read returns a new, empty context.
    /// </summary>
    public GingerContext SelectContext => new GingerContext();

    public ConfigCommandSet CommandsSet { get; private set; }

    public bool DataLoaded { get; private set; }
    #endregion

    #region Public members

    public bool AllowAdd => false;

    public bool AllowUpdate => false;

    public bool AllowDelete => false;

    public DataFieldSet DataFields { get; private set; }

    public bool ListenMapped => false;

    public int ConfigID => this._config.ID;

    public GingerAppManager AppManager { get; private set; }

    public ConfigDataTableController Configuration => this._config;
    #endregion

    #region IDataTableController implement

    public bool AllowImport => false;

    public bool PrimaryKeyAuto => false;

    public event EventHandler<DataControllerEventArgs> AddData;

    public event EventHandler<DataControllerEventArgs> UpdateData;

    public event EventHandler<DataControllerEventArgs> DeleteData;

    public event EventHandler<DataControllerEventArgs> DataSourceChanged;

    public event EventHandler ListenCollectionAdd;

    public event EventHandler ListenCollectionRemoved;

    /// <summary>
    /// The event is raised for listeners, but no row is added and the call reports failure.
    /// </summary>
    public bool Add(GingerContext context)
    {
      AddData?.Invoke(this, new DataControllerEventArgs(this));

      return false;
    }

    public int ChangesCount()
    {
      return 0;
    }

    public bool Delete(GingerContext context)
    {
      DeleteData?.Invoke(this, new DataControllerEventArgs(this));

      return false;
    }

    public void Dispose()
    {
      Release();
    }

    public DataRow ExecuteDialogAdd()
    {
      return null;
    }

    public DataRow ExecuteDialogAdd(GingerContext context)
    {
      return null;
    }

    public void ExecuteDialogDelete(DataRow[] rows)
    {
    }

    public void ExecuteDialogEdit(DataRow row)
    {

    }

    public DataFieldSet GetDataFieldsForAdd()
    {
      return null;
    }

    public string GetDescription()
    {
      return this._config.Description;
    }

    public string GetDisplayName()
    {
      return this._config.DisplayName;
    }

    public bool IsReadOnly()
    {
      return true;
    }

    /// <summary>
    /// Calls the service's full Load, so the service's cache is rebuilt and not only the table.
    /// Only the product, remains and sum columns are set; other columns keep their defaults.
    /// DataLoaded is false while the table is refilled, and AcceptChanges leaves every row
    /// Unchanged before listeners get DataSourceChanged.
    /// </summary>
    public bool LoadData()
    {
      this.DataLoaded = false;
      this.Table.Rows.Clear();
      this.Table.AcceptChanges();
      this._storService.Load();
      foreach (var productID in this._storService.GetProductsID())
      {
        var row = this.Table.NewRow();
        row[this.ConfigProductField] = productID;
        row[this.ConfigRemainsField] = _storService.GetProductRemains(productID);
        row[this.ConfigSumRemainsField] = _storService.GetProductSumma(productID);
        this.Table.Rows.Add(row);
      }
      this.Table.AcceptChanges();
      this.DataLoaded = true;
      this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
      return true;
    }

    public DataViewTotalCalculator ProduceTotalCalculator()
    {
      DataViewTotalCalculator calculator = new DataViewTotalCalculator();

      // The column is taken by the field's position i, while the name check only confirms the
      // field has a column in the table.
      for (int i = 0; i < DataFields.Count; i++)
        if (DataFields[i].Total != TotalType.none && Table.Columns.IndexOf(DataFields[i].FieldName) >= 0)
          calculator.Add(Table.Columns[i], DataFields[i].Total, DataFields[i].Format);

      return calculator;
    }

    /// <summary>
    /// Does not reload the service; the row gets the counts currently cached, which already reflect
    /// units taken out since the last load.
    /// </summary>
    public bool RefreshRow(DataRow row)
    {
      var productID = ValueUtils.ValueAsInteger(row[this.ConfigProductField], 0);
      row[this.ConfigRemainsField] = _storService.GetProductRemains(productID);
      row[this.ConfigSumRemainsField] = _storService.GetProductSumma(productID);
      // Keeps the row Unchanged so the updated values are not counted as edits.
      row.AcceptChanges();
      this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
      return true;
    }

    public void Release()
    {
      if (Table != null)
      {
        DataUtils.EmptyDataTable(Table);
        this.Table.Dispose();
      }
      if (AppManager != null)
        AppManager = null;
    }

    public bool SaveData()
    {
      return true;
    }

    /// <summary>
    /// Returns false when the manager is null, the configuration is not a
    /// ConfigDataTableController, the service is not found, or a configured field is missing; Table
    /// stays null in those cases.
    /// </summary>
    public bool SetAppManager(GingerAppManager value, ConfigItem config)
    {
      AppManager = value;
      if (AppManager == null) return false;
      this._config = config as ConfigDataTableController;
      if (this._config == null)
      {
        AppManager.SendConfigurationError(this, config);
        return false;
      }
      this._config.GetExtendedConfigProperties().Apply(this);

      this._storService = AppManager.GetService(this.ConfigStorServiceID) as StorService;
      if (this._storService == null)
        return false;
      this.CommandsSet = new ConfigCommandSetNoCommands(this);
      if (!InitDataFields()) return false;
      if (!InitTable()) return false;
      return true;
    }

    public void SetListenMapped(bool value)
    {
    }

    public void SetReadOnly()
    {
    }

    public bool SetValue(DataRow row, DataField df, Object val)
    {
      return false;
    }

    public virtual Object GetValue(DataRow row, DataField df)
    {
      return df.GetKeyValue(row[df.Column]);
    }

    public bool Update(GingerContext context)
    {
      UpdateData?.Invoke(this, new DataControllerEventArgs(this));

      return false;
    }
    #endregion

    #region IDataController implement

    public DataFieldSet GetDataFieldsForEdit()
    {
      return null;
    }
    #endregion

    #region IDataArrayController implement

    public DataRow AddRow(IGingerValuesContext context)
    {
      return null;
    }
    #endregion

    #region IDataOwner implenet

    /// <summary>
    /// A collection already present is ignored and raises no event.
    /// </summary>
    public void AddListenCollection(IGingerDataRowsCollection collection)
    {
      if (this._listenCollectionsList.IndexOf(collection) >= 0) return;
      this._listenCollectionsList.Add(collection);
      this.ListenCollectionAdd?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// The event is raised only when the collection was actually registered.
    /// </summary>
    public void RemoveListenCollection(IGingerDataRowsCollection collection)
    {
      if (this._listenCollectionsList.IndexOf(collection) < 0) return;
      this._listenCollectionsList.Remove(collection);
      this.ListenCollectionRemoved?.Invoke(this, new EventArgs());
    }

    public int GetListenCollectionCount()
    {
      return this._listenCollectionsList.Count;
    }
    #endregion

    #region IDataRowsCollectionsHolder implement

    /// <summary>
    /// With no view type configured, the default view is returned. Otherwise the type is loaded by
    /// name and built through a constructor taking this object's runtime type; a type that cannot
    /// be found, or a missing constructor, raises an exception here that is reported as a warning
    /// before falling back to the default view.
    /// </summary>
    public virtual IGingerDataObjectsCollection CreateView()
    {
      if (string.IsNullOrWhiteSpace(this._config.ViewCollectionType)) return new GingerDataRowsView(this);
      try
      {
        return Type.GetType(this._config.ViewCollectionType, true).GetConstructor(new Type[] { GetType() })
          .Invoke(new object[] { this }) as IGingerDataRowsCollection;
      }
      catch (Exception ex)
      {
        AppManager.SendMessage(ex, this.GetDisplayName(), MessageLevel.warning);
        return new GingerDataRowsView(this);
      }
    }
    #endregion

    #region ISourceTableImportable
    public void Import(DataTable sourceTable)
    {

    }

    #endregion

    #region ISourceTableImportable

    public DataFieldSet GetDataFieldsForImport()
    {
      return null;
    }

    public bool InsureKey(object keyValue)
    {
      return false;
    }

    #endregion

  }

  /// <summary>
  /// Warehouse id mapped to that warehouse's parties for one product.
  /// </summary>
  internal class StorList : Dictionary<int, PartyList>
  {
    public void Clear()
    {
      foreach (var key in this.Keys)
        this[key].Clear();

      base.Clear();
    }

    /// <summary>
    /// Creates the warehouse entry with its first party on first use; otherwise the party is merged
    /// into the existing PartyList.
    /// </summary>
    public void Add(int storID, int partyID, decimal price, long registryID)
    {
      if (this.ContainsKey(storID))
        this[storID].Add(partyID, price, registryID);
      else
      {
        var list = new PartyList(partyID, price, registryID);
        this.Add(storID, list);
      }
    }

    public StorList(int storID, int partyID, decimal price, long registryID)
    {
      Add(storID, partyID, price, registryID);
    }

    /// <summary>
    /// Total units over all warehouses.
    /// </summary>
    public int GetRemains()
    {
      var result = 0;
      foreach (var key in this.Keys)
      {
        result += this[key].GetRemains();
      }
      return result;
    }

    public int GetRemains(int storID)
    {
      return this.ContainsKey(storID) ? this[storID].GetRemains() : 0;
    }

    public decimal GetSumma()
    {
      var summa = 0.0M;
      foreach (var key in this.Keys)
        summa += this[key].GetSumma();
      return summa;
    }

    public decimal GetSumma(int storID)
    {
      return this.ContainsKey(storID) ? this[storID].GetSumma() : 0.0M;
    }

    /// <summary>
    /// Weighted average over all warehouses. For example, warehouse 1 with 2 units summing 30 and
    /// warehouse 2 with 2 units summing 50 give 80 / 4 = 20; with no units it returns 0.
    /// </summary>
    public decimal GetPriceMid()
    {

      var q = 0;
      var price = 0.0M;
      foreach (var key in this.Keys)
      {
        q += this[key].GetRemains();
        price += this[key].GetSumma();
      }

      return q == 0 ? 0.0M : price / q;
    }

    public decimal GetPriceMid(int storID)
    {
      if (!this.ContainsKey(storID)) return 0.0M;

      var q = this[storID].GetRemains();
      var price = this[storID].GetSumma();

      return q > 0 ? price / q : 0.0M;
    }

    /// <summary>
    /// Same as PartyList.OutFreeRegistryID but only within the given warehouse; returns 0 when the
    /// warehouse is absent or has no units, and otherwise removes the returned unit.
    /// </summary>
    public long OutFreeRegistryID(int storID)
    {
      if (this.ContainsKey(storID))
      {
        foreach (var key in this[storID].Keys)
        {
          var party = this[storID][key];
          if (party.Count > 0)
          {
            var reg = party[0];
            party.Remove(reg);
            return reg;
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// Looks for the given register id only among that warehouse's parties.
    /// </summary>
    public long OutFreeRegistryID(int storID, long requiedRegistryID)
    {
      return this.ContainsKey(storID) ? this[storID].OutFreeRegistryID(requiedRegistryID) : 0;
    }
  }

  /// <summary>
  /// Product code mapped to its per-warehouse StorList.
  /// </summary>
  internal class RemainsStorList : Dictionary<int, StorList>
  {
    public void Clear()
    {
      foreach (var key in this.Keys)
        this[key].Clear();
      base.Clear();
    }

    /// <summary>
    /// Empties the product's warehouses before removing its key.
    /// </summary>
    public void RemoveProductIfExists(int productID)
    {
      if (this.ContainsKey(productID))
      {
        this[productID].Clear();
        this.Remove(productID);
      }
    }
  }
}
