/*
 * Read-only reference book that lists product IDs held by a warehouse service and shows fields for
 * each product. SetAppManager must run first. It binds the configuration, resolves the product
 * entity manager and the warehouse service, builds the data fields, loads the service if needed,
 * and fills the sorted product ID list. Every index-based member maps a row index to
 * _productIDList[index]. Field values come either from the product entity manager or from
 * DataField.GetValue over a context built for the row. Add, update and remove always report
 * failure, and SetValue only writes the appended product fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GingerCore.Config;
using GingerCore.Utils;


namespace GingerCore
{
    /// <summary>
    /// The controller of operation references of goods of different warehouses.
    /// Allows you to get data on current balances and average prices, filter items by analyzing the balances.
    /// </summary>
    public class ReferenceBookMultiStor : IReferenceBook
    {
        /// <summary>
        /// Caption templates for the remains and purchase-price columns; {0} receives a warehouse
        /// display name or the label for the total.
        /// </summary>
        private static string CAPTION_REMAINS = "Остаток {0}";

        private static string CAPTION_MIDPRIE = "Закупка {0}";

        private ConfigReferenceBook _config;

        private GingerEntityManager _productManager;

        /// <summary>
        /// Source of the product IDs and the target of full and single-product loads.
        /// </summary>
        private IStorService _storService;

        private DataFieldEntity _productField;

        /// <summary>
        /// Row order of the book: row i is the product with ID _productIDList[i]. It is sorted by
        /// the product field's display value after each full load.
        /// </summary>
        private List<int> _productIDList = new List<int>();

        /// <summary>
        /// Case-insensitive set of the appended product property names. For these fields, values
        /// are read from and written to the product entity manager directly, and they are the only
        /// fields SetValue accepts.
        /// </summary>
        private HashSet<string> _appendFieldNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

 
        /// <summary>
        /// Building a set of data fields. 
        /// Contains items (id and description), additional nomenclature fields, and stock balances with average prices.
        /// </summary>
        /// <returns>ok</returns>
        private bool CreateDataFields()
        {
            // Replaces the field set each time it runs. The order is: product field, appended
            // product fields, a remains and price pair per warehouse, then the two total fields.
            DataFields = new DataFieldSet(AppManager);

            _productField = new DataFieldEntity(_productManager);

            // The product field is named after the entity's key property and marked as an app
            // context sender.
            _productField.FieldName = _productManager.Config.KeyDataPropertyName;
            _productField.Caption = _productManager.Config.DisplayName;
            _productField.AppContextSender = true;

            DataFields.Add(_productField);

            // Cleared so names from an earlier build don't remain.
            _appendFieldNames.Clear();

            // append feilds of entity collection
            foreach (string sfn in AppendProductFields.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The entity's display property is excluded, empty segments are dropped and
                // duplicates collapse in the set. For example, "Code;;Unit;code" gives Code and
                // Unit, because the set ignores case.
                if (!sfn.Equals(_productManager.Config.DisplayDataPropertyName))
                    _appendFieldNames.Add(sfn);
            }

            foreach (string sfn in _appendFieldNames)
            {
                // A name with no source field clone adds no column, but it stays in
                // _appendFieldNames.
                DataField df = _productManager.GetSourceDataFieldClone(sfn);

                if (df != null)
                    DataFields.Add(df);
            }


            // Per-warehouse columns are added only when the service type passes the
            // MultiStorService check and the warehouse entity manager resolves.
            if (_storService.GetType().IsTypeOrSubClass(typeof(MultiStorService), null))
            {
                IEntityManager sem = AppManager.GetEntityManager(StorEntityID);

                if (sem != null)
                {
                    // Each warehouse item yields two fields bound to its integer key. For example,
                    // key 3 gives "Remains3" and "MidPrice3", captioned with that warehouse's
                    // display name.
                    foreach (CompaundItem ci in sem.GetItems())
                    {
                        DataFieldMultiStorRemains df = new DataFieldMultiStorRemains();

                        df.StorServiceID = StorServiceID;
                        df.StorID = ci.Key.ValueAsInteger(0);
                        df.FieldName = "Remains" + df.StorID.ToString();
                        df.Caption = string.Format(CAPTION_REMAINS, ci.DisplayName);

                        DataFields.Add(df);

                        DataFieldMultiStorPriceMid df2 = new DataFieldMultiStorPriceMid();


                        df2.StorServiceID = StorServiceID;
                        df2.StorID = ci.Key.ValueAsInteger(0);
                        df2.FieldName = "MidPrice" + df2.StorID.ToString();
                        df2.Caption = string.Format(CAPTION_MIDPRIE, ci.DisplayName);

                        DataFields.Add(df2);

                    }

                }
            }

            // The total remains and total purchase-price fields are added whatever the service
            // type.
            DataFieldStorRemains all_remainfield = new DataFieldStorRemains();

            all_remainfield.StorServiceID = StorServiceID;
            all_remainfield.FieldName = "RemainsAll";
            all_remainfield.Caption = string.Format(CAPTION_REMAINS, "общий");

            DataFields.Add(all_remainfield);

            DataFieldStroePriceMid all_pricemidfield = new DataFieldStroePriceMid();

            all_pricemidfield.StorServiceID = StorServiceID;
            all_pricemidfield.FieldName = "MidPriceAll";
            all_pricemidfield.Caption = string.Format(CAPTION_MIDPRIE, "общая");

            DataFields.Add(all_pricemidfield);

            return true;
        }

 
        /// <summary>
        /// Loading and updating data in the controller
        /// </summary>
        /// <returns>ok</returns>
        private bool Reload()
        {
            // The list is emptied and listeners are notified before loading, so they never show
            // stale rows while the service reloads.
            _productIDList.Clear();

            RaiseListChanged();

            try
            {
                _storService.Load();
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.critical);
                return false;
            }

            _productIDList.AddRange(_storService.GetProductsID());

            // Sorted by the display value of the product field through ReferenceProductIDComparer.
            _productIDList.Sort(new ReferenceProductIDComparer(_productField));

            RaiseListChanged();

            return true;
        }

        /// <summary>
        /// An out-of-range index gives null. Otherwise a new item wrapping the product ID is built
        /// on every call.
        /// </summary>
        private ProductStorReferenceItem GetReferenceItem(int index)
        {
            if (index < 0 || index >= _productIDList.Count)
                return null;
            else
                return new ProductStorReferenceItem(this, _productIDList[index]);
        }

        /////////////////////////////
        //Config properties
        /////////////////////////////
 
        /// <summary>
        /// Warehouse service configuration object ID
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IStorService))]
        public int StorServiceID { get; set; }

        /// <summary>
        /// Warehauses entity configuration item ID. From this object pass names of warehous
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        public int StorEntityID { get; set; }

        /// <summary>
        /// Names product entity collection of fields with dividers ";" for appending this to reference
        /// </summary>
        [Configurable]
        [PropertyDescription("Имена полей с разделителем \";\" контроллера номенклатуры занчения которых надо показывать")]
        public string AppendProductFields { get; set; }

        /// <summary>
        /// Entity manager for entity collection item in this reference
        /// </summary>
        public GingerEntityManager ProductEntityManager
        {
            get { return _productManager; }
        }


        /////////////////////////////////////
        //IReferenceBook Implement
        /////////////////////////////////////

        public IReferenceItem this[int index]
        {
            get { return GetReferenceItem(index); }
        }

        public string DisplayMember
        {
            get { return string.Empty; }
        }

        public string KeyMember
        {
            // The product entity's key property serves as the key member of this book.
            get { return _productManager.Config.KeyDataPropertyName; }
        }

        public bool ContextRequied
        {
            get { return false; }
        }

        public bool KeepActual
        {
            get { return false; }
        }

        public bool IsTree
        {
            get { return false; }
        }

        public bool IsChild
        {
            get { return false; }
        }

        public bool FilterAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// Reports true, so the product entity manager is used for the selected item.
        /// </summary>
        public bool UseEnityManagerForSelectedItem { get { return true; } }


        public DataFieldSet DataFields { get; private set; }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        public bool AllowAdd { get { return false; } }

        public bool AllowUpdate { get { return false; } }

        public bool AllowRemove { get { return false; } }

        public ITotalCalculator TotalCalculator
        {
            get { return null; }
        }

        public ConditionCheckerSet ConditionManager
        {
            get { return null; }
        }

        public bool GlobalContextExists
        {
            get { return true; }
        }

        public bool IsEditable
        {
            get { return false; }
        }

        public bool IsRefreshable
        {
            get { return true; }
        }

        /// <summary>
        /// One row per product ID in the list.
        /// </summary>
        public int Count
        {
            get { return _productIDList.Count; }
        }

        /// <summary>
        /// Context is not applied; the row list depends only on the warehouse service.
        /// </summary>
        public void ApplyContext(GingerContext selectContext)
        {
        }

        /// <summary>
        /// Matches the pattern only against the product display name, ignoring case in the current
        /// culture; allFields is not consulted. Out-of-range rows give false.
        /// </summary>
        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            if (index < 0 || index >= _productIDList.Count)
                return false;

            return _productManager.GetEntityDisplayName(_productIDList[index]).Contains(pattern, StringComparison.CurrentCultureIgnoreCase);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Adding is not supported; -1 is returned.
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            return -1;
        }

        /// <summary>
        /// With no context, the whole book reloads. With a key in the context, only that product
        /// refreshes. A negative key gives false. A key not in the list gives index -1, which falls
        /// back to a full reload, as does a context without the key.
        /// </summary>
        public bool ExecuteRefresh(GingerContext context = null)
        {
            if (context == null)
            {
                return ExecuteRefresh(-1);
            }
            else
            {
                if (context.Contains(_productManager.Config.KeyDataPropertyName))
                {
                    int pid = context[_productManager.Config.KeyDataPropertyName].ValueAsInteger(-1);

                    if (pid < 0)
                        return false;

                    int index = _productIDList.IndexOf(pid);

                    return ExecuteRefresh(index);
                }
                else
                    return ExecuteRefresh(-1);
            }
        }

        /// <summary>
        /// An out-of-range row index, including the default -1, means a full Reload. Otherwise only
        /// that product is reloaded in the service, and the list is neither re-sorted nor notified.
        /// </summary>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            if (rowIndex < 0 || rowIndex >= _productIDList.Count)
                return Reload();

            try
            {
                _storService.LoadProduct(_productIDList[rowIndex]);
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.critical);
                return false;
            }

            return true;
        }

        public bool ExecuteRemove(int rowIndex)
        {
            return false;
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }

        /// <summary>
        /// Linear scan that returns the first row whose display name contains the pattern or, by
        /// default, starts with it, ignoring case. allFields is not consulted. An empty pattern
        /// matches row 0 whenever the list has rows, and no match gives -1.
        /// </summary>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < _productIDList.Count; i++)
            {
                string s = _productManager.GetEntityDisplayName(_productIDList[i]);

                if (contains)
                {
                    if (s.Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                        return i;
                }
                else if (s.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }

            return -1;
        }


        public int[] GetAcceptableReferenceBooksID()
        {
            // No other reference books are accepted; the array is empty.
            return new int[0];
        }

        /// <summary>
        /// Exposes the appended product property names in the set's order.
        /// </summary>
        public string[] GetAddedPropertyNames()
        {
            return _appendFieldNames.ToArray();
        }

        public IComparer<IReferenceItem> GetComparer()
        {
            return new ProductStorReferenceItemComparer();
        }

        /// <summary>
        /// An out-of-range row gives an empty context. Otherwise the context maps the product key
        /// property to the ID and adds the row's reference item under "ReferenceItem".
        /// </summary>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _productIDList.Count)
                return new GingerContext();

            GingerContext context = new GingerContext(_productManager.Config.KeyDataPropertyName, _productIDList[rowIndex]);

            context.Add("ReferenceItem", GetReferenceItem(rowIndex));

            return context;
        }

        /// <summary>
        /// Linear search by field name, ignoring case in the current culture; null when no field
        /// matches.
        /// </summary>
        public DataField GetDataField(string dataProperty)
        {
            foreach (DataField df in DataFields)
            {
                if (df.FieldName.Equals(dataProperty, StringComparison.CurrentCultureIgnoreCase))
                    return df;
            }

            return null;
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        public object GetDataSourceController()
        {
            return null;
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public IEntityManager GetEntityManager()
        {
            return _productManager;
        }

        public DataField[] GetFormatConditionFields()
        {
            // Format conditions can only use the product field.
            return new DataField[] { _productField };
        }


        /// <summary>
        /// The context is always created. It holds the product only for a valid index and stays
        /// empty otherwise.
        /// </summary>
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            GingerEntityContext context = new GingerEntityContext(AppManager);

            if (index < 0 || index >= _productIDList.Count)
                return context;

            context.Add(_productManager, _productIDList[index]);

            return context;
        }

        /// <summary>
        /// An out-of-range row gives 0 instead of null.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _productIDList.Count)
                return 0;

            return _productIDList[rowIndex];
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return -1;
        }

        /// <summary>
        /// Resolves the field by case-insensitive name, then uses the DataField overload.
        /// </summary>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            DataField field = GetDataField(dataPropertyName);

            return GetValue(field, rowIndex);
        }

        /// <summary>
        /// Appended fields are read straight from the product entity manager. All others compute
        /// their value from the row context that GetContext builds. rowIndex must be in range for
        /// the appended branch, which indexes the list directly.
        /// </summary>
        public object GetValue(DataField df, int rowIndex)
        {
            if (_appendFieldNames.Contains(df.FieldName))
                return _productManager.GetItemPropertyValue(_productIDList[rowIndex], df.FieldName);
            else
                return df.GetValue(GetContext(rowIndex));
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        /// <summary>
        /// The key is converted to an integer with -1 as the fallback. A non-positive conversion
        /// failure or a negative ID gives -1; otherwise the result is the ID's row position.
        /// </summary>
        public int IndexOf(object key)
        {
            int pid = ValueUtils.ValueAsInteger(key, -1);

            if (pid < 0)
                return -1;

            return _productIDList.IndexOf(pid);
        }

        /// <summary>
        /// Set values for display from keys. Main use for reference filter.
        /// <see cref="ReferenceFilterSet.GetFieldDisplayValue(DataFieldEntity, object)"/>
        /// </summary>
        /// <param name="keyValue">reference key</param>
        /// <param name="displayName">Reference to external variable values</param>
        /// <returns>success or fail</returns>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            // The display name comes from the product entity manager, and the method reports
            // success without checking it.
            displayName = _productManager.GetEntityDisplayName(keyValue);
            return true;
        }

        public event EventHandler ObjectsListChanged;
        
        /// <summary>
        /// Notify listener to ObjectListChanged EventHandler and transmit "sender" object as sender
        /// </summary>
        public void RaiseListChanged()
        {
            if (ObjectsListChanged != null)
                ObjectsListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Empties the rows and drops the app manager. SetAppManager must run again before the book
        /// is used.
        /// </summary>
        public void Release()
        {
            _productIDList.Clear();

            if (AppManager != null)
                AppManager = null;
        }

        /// <summary>
        /// Setup order matters here. The app manager comes first, then the configuration, the
        /// extended properties, the product manager, the service and the fields. Each missing piece
        /// reports a configuration error and returns false.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null)
                return false;

            _config = config as ConfigReferenceBook;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // Applied before StorServiceID, StorEntityID and AppendProductFields are read below.
            _config.GetExtendedConfigProperties().Apply(this);
            // reference to entity
            _productManager = AppManager.GetEntityManager(_config.EntityInfoID) as GingerEntityManager;

            if (_productManager == null)
            {
                AppManager.SendConfigurationError("Не найдена сущность номенклатуры");
                return false;
            }

            _storService = AppManager.GetService(StorServiceID) as IStorService;

            if (_storService == null)
            {
                AppManager.SendConfigurationError("Не найден сервис складов");
                return false;
            }

            if (!CreateDataFields())
            {
                AppManager.SendConfigurationError("Не удалось создать поля");
                return false;
            }

            // The service is loaded only when it has no products or reports that it is not up to
            // date. Unlike Reload, this call does not catch exceptions, so they reach the caller.
            if (_storService.GetProductsID().Length == 0 || !_storService.IsActual())
            {
                _storService.Load();
            }

            // Fills and sorts the rows as Reload does, but raises no ObjectsListChanged.
            _productIDList.AddRange(_storService.GetProductsID());

            _productIDList.Sort(new ReferenceProductIDComparer(_productField));

            return true;
        }

        /// <summary>
        /// Only appended product fields are writable. rowIndex must be in range, and the entity
        /// manager's result is returned.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (!_appendFieldNames.Contains(dataProperty))
                return false;

            return _productManager.SetItemPropertyValue(_productIDList[rowIndex], dataProperty, value);
        }

        /// <summary>
        /// The row object is the product ID itself; out-of-range rows give null.
        /// </summary>
        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _productIDList.Count)
                return null;

            return _productIDList[rowIndex];
        }
    }

    /// <summary>
    /// One product row viewed through its book. The ID is fixed, while the display value and
    /// property values are fetched live from the book's product entity manager on each access.
    /// </summary>
    public class ProductStorReferenceItem :  IReferenceItem
    {

        private int _productID;

        private ReferenceBookMultiStor _book;

        public ProductStorReferenceItem(ReferenceBookMultiStor book, int productID)
        {
            _book = book;
            _productID = productID;
        }

        public object KeyValue
        {
            get { return _productID; }
        }

        public string DisplayValue
        {
            get { return _book.ProductEntityManager.GetEntityDisplayName(_productID); }
        }

        public IReferenceBook ReferenceBook
        {
            get { return _book; }
        }

        public string GetKeyPropertyName()
        {
            return _book.ProductEntityManager.Config.KeyDataPropertyName;
        }

        public object GetPropertyValue(string propertyName)
        {
            return _book.ProductEntityManager.GetItemPropertyValue(_productID, propertyName);
        }

        public object GetPropertyValue(DataField df)
        {
            return _book.ProductEntityManager.GetItemPropertyValue(_productID, df.FieldName);
        }

    }

    /// <summary>
    /// Orders reference items by DisplayValue with culture-sensitive string comparison. Both items
    /// are cast to ProductStorReferenceItem first.
    /// </summary>
    public class ProductStorReferenceItemComparer : IComparer<IReferenceItem>
    {
        public int Compare(IReferenceItem x, IReferenceItem y)
        {
            return (((x as ProductStorReferenceItem).DisplayValue).CompareTo((y as ProductStorReferenceItem).DisplayValue));
        }
    }

    /// <summary>
    /// Orders product IDs by the display value the product field gives for each. For example, with
    /// ID 7 shown as "Bolt" and ID 3 as "Anchor", 3 sorts before 7.
    /// </summary>
    class ReferenceProductIDComparer : IComparer<int>
    {
        private DataField _field;

        public ReferenceProductIDComparer(DataFieldEntity df)
        {
            _field = df;
        }

        public int Compare(int x, int y)
        {
            return _field.GetDisplayValue(x).CompareTo(_field.GetDisplayValue(y));
        }
    }
}
