/*
 * Exposes a read-only reference list of every defined offer row, across all documents of one offer
 * service, whose product ID matches a product taken from a context, ordered by price.
 * SetAppManager must run first: it stores the configuration, applies its extended properties to
 * this object, resolves the offer service by OfferServiceID and builds captioned data fields.
 * ExecuteRefresh(GingerContext) remembers the product ID from the context and rebuilds the
 * internal list, which the index-based getters read. Most editing, filtering and sorting members
 * return false, -1 or null, or throw NotImplementedException.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Reflection;
using Config = GingerCore.Config;

namespace RaltaTec
{
    public class OfferByProductReferenceBook : IReferenceBook
    {
        /// <summary>
        /// Offer rows matching the last refresh, sorted by price; every index-based member reads
        /// from this list.
        /// </summary>
        private List<IOfferRow> _list = new List<IOfferRow>();

        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Wraps the row in a new ReferenceItemOfferRowDB on each call; an out-of-range index
        /// throws from the list.
        /// </summary>
        IReferenceItem GetReferenceItem(int index)
        {
            return new ReferenceItemOfferRowDB(_list[index]);
        }
        
        #region IReferenceBook implementation

        public IReferenceItem this[int index] => GetReferenceItem(index);
        public IDataTableController Controller
        {
            get { throw new NotImplementedException(); }
        }

        public string DisplayMember
        {
            get { return OfferServiceBase.DN_NATIVE_NAME; }
        }

        /// <summary>
        /// Reads _config, so it works only after SetAppManager has accepted a ConfigReferenceBook.
        /// </summary>
        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        public  OfferServiceDB OfferService { get; private set; }

        public DataFieldSet DataFields { get; private set; }

        private ConfigReferenceBook _config;
        [Config.Configurable(typeof(Config.ConfigService))] public int OfferServiceID { get; set; }
        [Config.Configurable] public string CaptionNativeName { get; set; }
        [Config.Configurable] public string CaptionNativePrice { get; set; }
        [Config.Configurable] public string CaptionPrice { get; set; }

        [Config.Configurable] public string CaptionPartnerName { get; set; }

        [Config.Configurable] public string CaptionDocDate { get; set; }

        /// <summary>
        /// Product ID remembered from the last context that contained one; later refreshes without
        /// such a context reuse it.
        /// </summary>
        object _productID = null;

        public int Count
        {
            get { return _list.Count; }
        }

        public bool ContextRequied
        {
            get { return true; }
        }

        public bool KeepActual
        {
            get { return true; }
        }

        public bool AllowAdd
        {
            get { return false; }
        }

        public bool AllowUpdate
        {
            get { return false; }
        }

        public bool AllowRemove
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

        public bool UseEnityManagerForSelectedItem
        {
            get { return false; }
        }

        public bool SortDescendant
        {
            get { return false; }
        }

        public string SortFieldName
        {
            get { return string.Empty; }
        }

        public bool Filtered
        {
            get { return false; }
            set { }
        }

        public IGingerFilterEngine Filter
        {
            get { return null; }
        }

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
            get { return false; }
        }

        public bool IsEditable
        {
            get { return false; }
        }

        public bool IsRefreshable
        {
            get { return true; }
        }

        public bool AllowFilter
        {
            get { return false; }
        }

        /// <summary>
        /// The key column name comes from the offer service, so OfferService must be set before
        /// this is read.
        /// </summary>
        public string KeyMember => GetKeyMember();

        string GetKeyMember()
        {
            return OfferService.FieldNameRowID;
        }

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Searches every row of every offer document of the service, not only the filtered list,
        /// and returns the native name of the first row whose row ID matches. keyValue must be a
        /// boxed int for the cast.
        /// </summary>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            displayName = string.Empty;
            if (keyValue == null) return false;
            int rowID = (int)keyValue;
            foreach (IOfferDocument doc in OfferService.OfferDocuments)
                foreach (IOfferRow orderRow in doc.Rows)
                    if (orderRow.GetRowID() == rowID)
                    {
                        displayName = orderRow.NativeName;
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Drops the service and manager references; members that read OfferService need
        /// SetAppManager to be called again.
        /// </summary>
        public void Release()
        {
            if (OfferService != null)
                OfferService = null;
            if (AppManager != null)
                AppManager = null;
        }

        /// <summary>
        /// Order matters: the config must be a ConfigReferenceBook. Its extended properties are
        /// applied to this object before OfferServiceID and the Caption properties are read below.
        /// </summary>
        public bool SetAppManager(GingerCore.GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            if (config is Config.ConfigReferenceBook)
                _config = (Config.ConfigReferenceBook)config;
            else
            {
                // A wrong config type is reported with this object and the config, and _config
                // keeps its previous value.
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            IGingerService service = AppManager.GetService(OfferServiceID);
            if (service == null)
            {
                AppManager.SendConfigurationError("Unable to get service with ID #" + OfferServiceID.ToString());
                return false;
            }
            // Only an OfferServiceDB is accepted; any other service type is reported as a
            // configuration error.
            if (service is OfferServiceDB service1)
                OfferService = service1;
            else
            {
                AppManager.SendConfigurationError("Only OfferServiceDB supported");
                return false;
            }

            DataFields = new DataFieldSet(AppManager);
            // Five fields are created, each captioned through GetCaption from the matching Caption
            // property, or from the field name when that property is empty.
            DataFields.Add(GingerAppManager.CreateDataField(OfferServiceBase.DN_NATIVE_NAME, typeof(string), GetCaption(OfferServiceBase.DN_NATIVE_NAME)));
            DataFields.Add(GingerAppManager.CreateDataField(OfferServiceBase.DN_PRICE, typeof(decimal), GetCaption(OfferServiceBase.DN_PRICE)));
            DataFields.Add(GingerAppManager.CreateDataField(OfferServiceBase.DN_NATIVE_PRICE, typeof(decimal), GetCaption(OfferServiceBase.DN_NATIVE_PRICE)));
            DataFields.Add(GingerAppManager.CreateDataField(OfferServiceBase.DF_PARTNERNAME, typeof(string), GetCaption(OfferServiceBase.DF_PARTNERNAME)));
            DataFields.Add(GingerAppManager.CreateDataField(OfferServiceBase.DF_DOCDATE, typeof(DateTime), GetCaption(OfferServiceBase.DF_DOCDATE)));

            // The service's configured field set then updates these five fields.
            ConfigDataFieldSet configData = OfferService.GetConfigDataFieldSet();
            DataFields.UpdateFromConfigDataFieldSet(configData);

            return true;
        }

        public DataField GetDataField(string dataProperty)
        {
            if (DataFields.Contains(dataProperty))
                return DataFields.Find(dataProperty);
            else
                return null;
        }

        /// <summary>
        /// The four fields besides the display member DN_NATIVE_NAME.
        /// </summary>
        public string[] GetAddedPropertyNames()
        {
            return new List<string>() 
            { 
                OfferServiceBase.DN_PRICE,
                OfferServiceBase.DN_NATIVE_PRICE,
                OfferServiceBase.DF_PARTNERNAME,
                OfferServiceBase.DF_DOCDATE
            }.ToArray();
        }

        public bool ExecuteRemove(int itemIndex)
        {
            return false;
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }

        /// <summary>
        /// rowIndex is ignored. The null argument selects the GingerContext overload, so the list
        /// is rebuilt for the remembered product ID, or cleared if none has been seen yet.
        /// </summary>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            return ExecuteRefresh(null);
        }

        public bool ExecuteRefresh(GingerContext context)
        {
            // A context without DN_PRODUCT_ID leaves the previous product ID in place.
            if (context != null)
            {
                if (context.Contains(OfferServiceBase.DN_PRODUCT_ID)) _productID = context[OfferServiceBase.DN_PRODUCT_ID];
            }
            // With no product known, the list is emptied and the refresh still reports success.
            if (_productID == null)
            {
                _list.Clear();
                return true;
            }
            CollectOffers(_productID);
            return true;
        }

        /// <summary>
        /// The list is cleared first so repeated refreshes don't accumulate rows. Rows not marked
        /// Defined are skipped. Product IDs are compared by their string form, so a boxed int 7 and
        /// the string "7" match. The result is then sorted with SortOfferRowsByPrice.
        /// </summary>
        void CollectOffers(object productID)
        {
            _list.Clear();
            foreach (IOfferDocument offerDoc in OfferService.OfferDocuments)
                foreach (IOfferRow offerRow in offerDoc.Rows)
                    if (offerRow.Defined)
                        if (offerRow.ProductID.ToString().Equals(productID.ToString()))
                            _list.Add(offerRow);

            OfferServiceBase.SortOfferRowsByPrice(_list);
        }

        public GingerContext GetItemContext(int itemIndex)
        {
            // An out-of-range index gives null here, unlike GetValue(string, int),
            // GetGlobalContext and GetContext, which index the list directly.
            if (itemIndex < 0 || itemIndex >= _list.Count) return null;
            return _list[itemIndex].GetContext();
        }

        public object GetValue(int itemIndex)
        {
            if (itemIndex < 0 || itemIndex >= _list.Count) return null;
            return _list[itemIndex];
        }

        public object GetObject(int itemIndex)
        {
            if (itemIndex < 0 || itemIndex >= _list.Count) return null;
            return _list[itemIndex];
        }

        /// <summary>
        /// Reads by reflection a public property named "Caption" plus the field name; a field name
        /// "NativePrice" would read CaptionNativePrice. A missing property, a null value or empty
        /// text falls back to the field name itself.
        /// </summary>
        string GetCaption(string fieldName)
        {
            string propName = "Caption" + fieldName;
            PropertyInfo pi = GetType().GetProperty(propName);
            if (pi == null) return fieldName;
            object val = pi.GetValue(this);
            if (val == null) return fieldName;
            string str = val.ToString();
            if (string.IsNullOrEmpty(str)) return fieldName;
            return str;
        }

        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            // not supported for this reference
            return -1;
        }

        /// <summary>
        /// Matches rows with Equals on the row ID, so the key must have the same boxed type that
        /// GetRowID returns; null or no match gives -1.
        /// </summary>
        public int IndexOf(object key)
        {
            if (key == null) return -1;
            for (int i = 0; i < _list.Count; i++)
                if (_list[i].GetRowID().Equals(key)) return i;
            return -1;
        }

        public IEntityManager GetEntityManager()
        {
            return null; // not supported for this reference
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so callers see later refreshes.
        /// </summary>
        public object GetDataSourceController()
        {
            return _list;
        }

        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            return false;
        }

        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return -1;
        }

        public void ApplyContext(GingerContext selectContext)
        {
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            return _list[rowIndex].GetValue(dataPropertyName);
        }

        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            return false;
        }

        public bool ApplySort(string dataPropertyName)
        {
            return false;
        }

        public GingerContext GetGlobalContext(int index)
        {
            return _list[index].GetContext();
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            throw new NotImplementedException();
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            throw new NotImplementedException();
        }

        public int ExecuteAppend(IGingerValuesContext context)
        {
            return -1;
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return ((_list[rowIndex])).GetValue(df.FieldName);
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            return _list[rowIndex].GetContext();
        }

        #endregion
        /// <summary>
        /// Lets outside code notify listeners; nothing in this class raises the event itself.
        /// </summary>
        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }
        public IComparer<IReferenceItem> GetComparer()
        {
            return new IOfferRowByPriceComaparer();
        }

        public DataField[] GetFormatConditionFields()
        {
            return Array.Empty<DataField>();
        }

        /// <summary>
        /// The key is the row ID, the same value IndexOf searches for and KeyValueToDisplayName
        /// resolves.
        /// </summary>
        public object GetKey(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _list.Count) return null;
            return _list[rowIndex].GetRowID();
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return Array.Empty<int>();
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        /// <summary>
        /// Creates a new context bound to this book and the index on each call; the index isn't
        /// range-checked here.
        /// </summary>
        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }
    }

    /// <summary>
    /// Orders reference items by ascending Price. Both items must be ReferenceItemOfferRowDB, as
    /// GetReferenceItem produces, or the casts throw.
    /// </summary>
    public class IOfferRowByPriceComaparer : IComparer<IReferenceItem>
    {
        public int Compare(IReferenceItem x, IReferenceItem y)
        {
            return ((ReferenceItemOfferRowDB)x).Price.CompareTo(((ReferenceItemOfferRowDB)y).Price);
        }
    }
}
