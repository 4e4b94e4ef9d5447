/*
 * Maps items from an external catalogue, each with an integer id and a name, onto rows of local
 * data tables that the app manager supplies by controller ID. The base adapter keeps a cache from
 * external id to local primary key and resolves items in order: cache, table search, an optional
 * existence command followed by a table reload, and finally an insert command. Subclasses add
 * foreign keys (a line resolves its brand and sex through other adapters first), measure names,
 * pack and product-sex names. A separate adapter turns free-text details into keys. Generic entity
 * wrappers forward untyped items to typed base managers. SetAppManager must succeed before other
 * calls, because it sets AppManager and copies the configured properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore;
using GingerCore.Config;

using RaltaTec.Models;

namespace RaltaTec
{
    /// <summary>
    /// Adapter for one local table keyed by an integer primary key, with one column for the
    /// external id and one for the display name.
    /// </summary>
    public class ParfumDataTableAdapter : IGingerComponent
    {
        ConfigGingerComponent _config;
        protected ConfigGingerComponent Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Returns 0 until SetAppManager has stored a ConfigGingerComponent.
        /// </summary>
        public int ConfigID => _config?.ID ?? 0;

        /// <summary>
        /// Scalar command run by GetLocalID with the external id under the ZenlaToIDField name; a
        /// result above 0 means the row exists in the store but is not yet in the loaded table.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Insert)]
        public int CheckExistsCommand { get; set; }

        /// <summary>
        /// Scalar insert command; its result is read as the new local primary key, and anything not
        /// convertible becomes -1.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Insert)]
        public int AppendCommand { get; set; }

        /// <summary>
        /// Resolved through AppManager.GetDataController on every call, so the adapter itself holds
        /// no table controller.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int TableControllerID { get; set; }

        /// <summary>
        /// Column holding the external id; the same string is the command parameter name and the
        /// left side of the Select filter.
        /// </summary>
        [Configurable]
        public string ZenlaToIDField { get; set; }

        /// <summary>
        /// Column holding the local display name, and the parameter name for the item name on
        /// insert.
        /// </summary>
        [Configurable]
        public string LocalNameField { get; set; }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Disposing only drops the app manager reference; the id cache is kept.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        public string GetDescription() => _config?.Description ?? string.Empty;

        public string GetDisplayName() => _config?.DisplayName ?? string.Empty;

        /// <summary>
        /// After this, any method that touches AppManager needs SetAppManager to be called again.
        /// </summary>
        public void Release()
        {
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// AppManager is stored even when the config is rejected, so a false result can still leave
        /// a manager attached. Apply copies the extended config values onto the [Configurable]
        /// properties, and the field names and command IDs are only set from that point.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (AppManager == null) return false;

            this._config = config as ConfigGingerComponent;
            if (this._config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }


        /// <summary>
        /// Row count seen at the last scan; a rescan only happens when the current count differs
        /// from it.
        /// </summary>
        int _lastCheckTranslatorCount;
        /// <summary>
        /// Rebuilds cache entries from every table row whose external id and primary key are both
        /// above 0. Example: a row with external id 15 and key 3 gives cache[15] = 3, while a row
        /// with external id 0 is skipped. Existing entries are overwritten, never removed.
        /// </summary>
        void checkIdTranslator()
        {
            if (AppManager.GetDataController(TableControllerID, null) is IDataTableController controller
                 && controller.Table.Rows.Count != _lastCheckTranslatorCount)
            {
                foreach (DataRow row in controller.Table.Rows)
                {
                    int pmid = ValueUtils.ValueAsInteger(row[ZenlaToIDField], 0);
                    int lid = ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(row), 0);
                    if (pmid > 0 && lid > 0)
                    {
                        _idTranslatorCashe[pmid] = lid;
                    }
                }
                _lastCheckTranslatorCount = controller.Table.Rows.Count;
            }
        }

        /// <summary>
        /// Maps external id to local primary key. It is filled by checkIdTranslator,
        /// getControllerRow and GetLocalID, and entries are never evicted.
        /// </summary>
        Dictionary<int, int> _idTranslatorCashe = new Dictionary<int, int>();
        /// <summary>
        /// A cached key is checked with Rows.Find, which needs a primary key on the table. A stale
        /// entry whose row is gone falls through to a column search.
        /// </summary>
        DataRow getControllerRow(DataTable table, int pmid)
        {
            if (_idTranslatorCashe.ContainsKey(pmid))
            {
                DataRow row = table.Rows.Find(_idTranslatorCashe[pmid]);
                if (row != null)
                {
                    return row;
                }
            }

            // The filter is built by interpolation. pmid is an int, so the comparison is numeric
            // and no quoting is needed.
            DataRow[] rows = table.Select($"{ZenlaToIDField} = {pmid}");

            // Only a single match whose key converts to int is cached. If that key does not
            // convert, the method returns null even though a row matched.
            if (rows.Length == 1 && ValueUtils.TryObjectToInt(DataUtils.PrimaryKeyValue(rows[0]), out int lid))
            {
                _idTranslatorCashe[pmid] = lid;
                return rows[0];
            }
            else if (rows.Length > 1)
            {
                // With duplicates, a hint is shown and the first row is returned without caching,
                // so the next call searches again.
                AppManager.SendPopupMessage("Более одной записи в локальной таблице соответствует заданному значению " + pmid.ToString(),
                    GetDisplayName(), MessageLevel.Hint);
                return rows[0];
            }

            return null;
        }
        /// <summary>
        /// Looks up by local primary key rather than external id; returns null when the controller
        /// cannot be resolved.
        /// </summary>
        protected DataRow getControllerRow(int localID)
        {
            if (AppManager.GetDataController(TableControllerID, null) is IDataTableController controller)
            {
                return controller.Table.Rows.Find(localID);
            }
            return null;
        }

        /// <summary>
        /// Base insert passes two parameters, external id and name. Subclasses override this to add
        /// their own columns.
        /// </summary>
        protected virtual int executeAppend(IDataTableController controller, IZenlaToGingerItem item)
        {
            var context = new GingerContext();
            context.Add(ZenlaToIDField, item.id);
            context.Add(LocalNameField, item.name);
            return ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(AppendCommand, context), -1);
        }

        /// <summary>
        /// Resolution order: cache, then table, then existence command plus reload, then insert.
        /// Returns -1 when no controller exists. Otherwise it returns whatever key the last step
        /// yields, which can be 0 or -1 after a failed insert.
        /// </summary>
        public int GetLocalID(IZenlaToGingerItem item)
        {
            // A cache hit returns at once, without checking that the row still exists in the
            // table.
            if (_idTranslatorCashe.ContainsKey(item.id))
            {
                return _idTranslatorCashe[item.id];
            }

            IDataTableController controller = AppManager.GetDataController(TableControllerID, null) as IDataTableController;
            if (controller == null) return -1;

            var row = getControllerRow(controller.Table, item.id);

            if (row != null)
            {
                return ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(row), -1);
            }

            // The existence check only runs when the command is available. A positive count means
            // another writer added the row, so the table is reloaded instead of inserting a
            // duplicate.
            if (AppManager.CheckCommandAvailable(this.CheckExistsCommand, false) &&
                ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(CheckExistsCommand, new GingerContext(ZenlaToIDField, item.id)), 0) > 0)
            {
                // Reloads the whole table so that getControllerRow can see the externally added
                // row. If it is still missing, control falls through to the insert.
                controller.LoadData();
                DataRow rowLast = getControllerRow(controller.Table, item.id);
                if (rowLast != null)
                {
                    return ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(rowLast), -1);
                }
            }

            // The key is cached only when the insert returns a positive key and InsureKey reports
            // true. A positive key that InsureKey rejects is still returned but not cached.
            int ret = executeAppend(controller, item);
            if (ret > 0)
            {
                if (controller.InsureKey(ret))
                {
                    _idTranslatorCashe[item.id] = ret;
                }
            }

            return ret;
        }
        /// <summary>
        /// Reads the external id back from a local key; returns -1 when the row is missing or the
        /// value does not convert.
        /// </summary>
        public int GetZenlaToID(int localID)
        {
            DataRow row = getControllerRow(localID);
            if (row != null)
                return ValueUtils.ValueAsInteger(row[ZenlaToIDField], -1);
            return -1;
        }
        /// <summary>
        /// Returns an empty string when the local key has no row.
        /// </summary>
        public virtual string GetLocalName(int localID)
        {
            DataRow row = getControllerRow(localID);
            IDataTableController controller = AppManager.GetDataController(TableControllerID, null) as IDataTableController;
            if (row != null)
                return row[LocalNameField].ToString();
            return string.Empty;
        }

        /// <summary>
        /// Opens a row selection through the app manager, preselected with initialLocalID. It
        /// succeeds only when a row is chosen and its key converts to a value of 0 or more.
        /// </summary>
        public virtual bool SelectLocalID(out int localID, object initialLocalID)
        {
            localID = -1;
            IDataTableController controller = AppManager.GetDataController(TableControllerID, null) as IDataTableController;
            if (controller == null) return false;

            if (AppManager.SelectDataRow(controller, out DataRow row, initialLocalID))
            {
                localID = ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(row), -1);
                if (localID >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Answers from the cache after a refresh scan, so it does not insert anything. It can miss
        /// rows whose id or key is not positive.
        /// </summary>
        public bool LocalExists(IZenlaToGingerItem item)
        {
            checkIdTranslator();
            return this._idTranslatorCashe.ContainsKey(item.id);
        }

        /// <summary>
        /// May return null when the controller ID does not resolve to a table controller.
        /// </summary>
        public IDataTableController GetController()
        {
            return AppManager.GetDataController(TableControllerID, null) as IDataTableController;
        }
    }

    /// <summary>
    /// Adapter for perfume lines, whose rows store the local brand and sex keys taken from two
    /// other adapters.
    /// </summary>
    public class ParfumLineDataTableAdapter : ParfumDataTableAdapter
    {
        /// <summary>
        /// Component config ID of the brand adapter; the instance is created on first use.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ParfumDataTableAdapter))]
        public int LocalBrandAdapter { get; set; }

        ParfumDataTableAdapter _brandAdapter;
        /// <summary>
        /// Creation is retried on each call while it keeps returning null.
        /// </summary>
        private ParfumDataTableAdapter getBrandAdapter()
        {
            if (_brandAdapter == null)
            {
                _brandAdapter = AppManager.CreateComponent(LocalBrandAdapter) as ParfumDataTableAdapter;
            }
            return _brandAdapter;
        }


        /// <summary>
        /// Component config ID of the sex adapter, created on demand like the brand adapter.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ParfumSexDataTableAdapter))]
        public int LocalSexAdapter { get; set; }


        ParfumSexDataTableAdapter _sexAdapter;
        private ParfumSexDataTableAdapter getSexAdapter()
        {
            if (_sexAdapter == null)
            {
                // As with the brand adapter, a failed creation leaves the field null and is tried
                // again next time.
                _sexAdapter = AppManager.CreateComponent(LocalSexAdapter) as ParfumSexDataTableAdapter;
            }
            return _sexAdapter;
        }

        /// <summary>
        /// Column in the line table holding the local brand key; it is also the insert parameter
        /// name.
        /// </summary>
        [Configurable]
        public string BrandFieldName { get; set; }

        /// <summary>
        /// Column holding the local sex key; it is also the insert parameter name.
        /// </summary>
        [Configurable]
        public string SexFieldName { get; set; }

        /// <summary>
        /// Reference book used by the SelectLocalID override in place of a table row picker.
        /// </summary>
        [Configurable(typeof(ConfigReferenceBook))]
        public int LocalAromatReferenceID { get; set; }

        /// <summary>
        /// Before inserting a line, resolves its brand and then its sex to local keys, which may
        /// insert those first through their adapters. Each failure posts an error message and
        /// returns -1 before anything is written.
        /// </summary>
        protected override int executeAppend(IDataTableController controller, IZenlaToGingerItem item)
        {
            if (!(item is LinePM line))
            {
                AppManager.SendMessage("Заданный параметр не является парфюмерной линией", GetDisplayName(), MessageLevel.Error);
                return -1;
            }

            if (!(AppManager.GetService(typeof(ParfumService)) is ParfumService parfumService))
            {
                AppManager.SendMessage("Не найден сервис парфюмерии", GetDisplayName(), MessageLevel.Error);
                return -1;
            }

            // Fills the same field that getBrandAdapter uses, so the BrandAdapter property later
            // reuses this instance.
            if (_brandAdapter == null)
            {
                _brandAdapter = AppManager.CreateComponent(LocalBrandAdapter) as ParfumDataTableAdapter;
                if (_brandAdapter == null)
                {
                    AppManager.SendMessage("Не удалось создать адаптер брендов", GetDisplayName(), MessageLevel.Error);
                    return -1;
                }
            }
            // The brand is looked up in the service by the line's BrandPMID; if it is not found
            // there, the line is not inserted.
            var pmBrand = parfumService.FindBrand(line.BrandPMID);
            if (pmBrand == null)
            {
                AppManager.SendMessage("Не удалось найти бренд в PM с кодом " + line.BrandPMID.ToString(), GetDisplayName(), MessageLevel.Error);
                return -1;
            }
            // The brand adapter's GetLocalID may return -1 or 0 on failure, and that value is
            // passed to the insert unchanged.
            int localBrandID = _brandAdapter.GetLocalID(pmBrand);

            if (_sexAdapter == null)
            {
                _sexAdapter = AppManager.CreateComponent(LocalSexAdapter) as ParfumSexDataTableAdapter;
                if (_sexAdapter == null)
                {
                    AppManager.SendMessage("Не удалось создать гендерный адаптер", GetDisplayName(), MessageLevel.Error);
                    return -1;
                }
            }

            // The gender is looked up by the line's sex value in the service's gender list.
            var pmSex = parfumService.GendersPM.Find(line.sex);
            if (pmSex == null)
            {
                AppManager.SendMessage("Не удалось найти пол '" + line.sex + "'", GetDisplayName(), MessageLevel.Error);
                return -1;
            }
            int localSexID = _sexAdapter.GetLocalID(pmSex);

            // Four parameters go to the insert: external id, line name, local brand key and local
            // sex key.
            var context = new GingerContext();
            context.Add(ZenlaToIDField, line.id);
            context.Add(LocalNameField, line.line);
            context.Add(BrandFieldName, localBrandID);
            context.Add(SexFieldName, localSexID);

            return ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(AppendCommand, context), -1);
        }

        /// <summary>
        /// Returns 0 when the row is missing, unlike GetLocalSexID, which returns -1.
        /// </summary>
        public int GetLocalBrandID(int localID)
        {
            if (AppManager.GetDataController(TableControllerID, null) is IDataTableController controller)
            {
                DataRow row = controller.Table.Rows.Find(localID);
                if (row != null)
                    return ValueUtils.ValueAsInteger(row[BrandFieldName], 0);
            }
            return 0;
        }

        /// <summary>
        /// Returns -1 when the controller or row is missing.
        /// </summary>
        public int GetLocalSexID(int localID)
        {
            if (AppManager.GetDataController(TableControllerID, null) is IDataTableController controller)
            {
                DataRow row = controller.Table.Rows.Find(localID);
                if (row != null)
                    return ValueUtils.ValueAsInteger(row[SexFieldName], -1);
            }
            return -1;
        }

        public ParfumDataTableAdapter BrandAdapter { get { return getBrandAdapter(); } }
        public ParfumSexDataTableAdapter SexAdapter { get { return getSexAdapter(); } }

        /// <summary>
        /// Joins brand name, line name and sex name with single spaces. Example: brand "A", line
        /// "B", sex "C" gives "A B C". A null adapter adds an empty part, so only the spaces remain
        /// around it.
        /// </summary>
        public string GetAromatName(int localAromatID)
        {
            var row = getControllerRow(localAromatID);
            if (row == null) return string.Empty;

            int brandid = ValueUtils.ValueAsInteger(row[BrandFieldName], -1);
            int sexid = ValueUtils.ValueAsInteger(row[SexFieldName], -1);
            string localname = row[LocalNameField].ToString();

            return BrandAdapter?.GetLocalName(brandid) + " " + localname + " " + SexAdapter?.GetLocalName(sexid);
        }

        /// <summary>
        /// Same join as GetAromatName, but the sex part comes from the product-sex column of the
        /// sex adapter.
        /// </summary>
        public string GetAromatNameProduct(int localAromatID)
        {
            var row = getControllerRow(localAromatID);
            if (row == null) return string.Empty;

            int brandid = ValueUtils.ValueAsInteger(row[BrandFieldName], -1);
            int sexid = ValueUtils.ValueAsInteger(row[SexFieldName], -1);
            string localname = row[LocalNameField].ToString();

            return BrandAdapter?.GetLocalName(brandid) + " " + localname + " " + SexAdapter?.GetProductSexName(sexid);
        }

        /// <summary>
        /// Returns only the brand name of the line, or empty when the row or brand adapter is
        /// missing.
        /// </summary>
        public string GetBrandNameProduct(int localAromatID)
        {
            var row = getControllerRow(localAromatID);
            if (row == null) return string.Empty;

            int brandid = ValueUtils.ValueAsInteger(row[BrandFieldName], -1);            
           
            return BrandAdapter?.GetLocalName(brandid) ?? string.Empty;
        }

        /// <summary>
        /// Converts the line's local sex key to the external gender id. Key 0 is still passed on,
        /// and only negative keys give -1.
        /// </summary>
        public int FindGenderPMID(int localAromatID)
        {
            var row = getControllerRow(localAromatID);
            if (row == null) return -1;

            int sexid = ValueUtils.ValueAsInteger(row[SexFieldName], -1);
            if (sexid < 0) return -1;

            return SexAdapter.GetZenlaToID(sexid);
        }

        /// <summary>
        /// Converts the line's local brand key to the external brand id. Keys of 0 or below give
        /// -1.
        /// </summary>
        public int FindBrandPMID(int localAromatID)
        {
            var row = getControllerRow(localAromatID);
            if (row == null) return -1;

            int brandid = ValueUtils.ValueAsInteger(row[BrandFieldName], -1);            
            if (brandid <= 0) return -1;
            
            return BrandAdapter.GetZenlaToID(brandid);
        }
        /// <summary>
        /// Selection goes through the configured reference book instead of the line table. It
        /// returns false when that book is not found.
        /// </summary>
        public override bool SelectLocalID(out int localID, object initialLocalID)
        {
            localID = -1;
            if (AppManager.GetReferenceBook(LocalAromatReferenceID) == null) return false;

            if (AppManager.SelectCompaundItem(LocalAromatReferenceID, out CompaundItem item, initialLocalID))
            {
                localID = ValueUtils.ValueAsInteger(item.Key, -1);
                if (localID >= 0) return true;
            }
            return false;
        }

        
    }

    /// <summary>
    /// Adapter for perfume types, which adds a unit-of-measure name for each row.
    /// </summary>
    public class ParfumTypeDataTableAdapter : ParfumDataTableAdapter
    {
        [Configurable]
        public string MeasureFieldName { get; set; }

        [Configurable(typeof(ConfigDataTableController))]
        public int MeasureControllerID { get; set; }

        /// <summary>
        /// Cached once found; a null result is looked up again on the next call.
        /// </summary>
        IDataTableController _measureController;
        private IDataTableController getMeasureController()
        {
            if (_measureController == null)
            {
                _measureController = AppManager.GetDataController(MeasureControllerID, null) as IDataTableController;
            }
            return _measureController;
        }

        /// <summary>
        /// Returned whenever no specific unit can be resolved.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("ml")]
        public string DefaultMeasure { get; set; }

        /// <summary>
        /// Decision path: no measure column gives the default; a missing row gives the default;
        /// MeasureControllerID 0 returns the raw cell text; otherwise the cell value is found as a
        /// key in the measure table and shown as text, and a miss gives the default.
        /// </summary>
        public string GetMeasureName(int localID)
        {
            if (string.IsNullOrWhiteSpace(MeasureFieldName))
            {
                return DefaultMeasure;
            }

            var row = getControllerRow(localID);
            if (row != null)
            {
                var value = row[MeasureFieldName];
                // A database null comes back as DBNull and passes this check. With
                // MeasureControllerID 0 it returns an empty string.
                if (value != null)
                {
                    if (MeasureControllerID == 0)
                    {
                        return value.ToString();
                    }
                    var controller = getMeasureController();
                    if (controller != null)
                    {
                        DataRow mrow = controller.Table.Rows.Find(value);
                        if (mrow != null)
                        {
                            return DataUtils.DataRowToDisplayString(mrow);
                        }
                        return DefaultMeasure;
                    }
                    return DefaultMeasure;
                }
            }
            return DefaultMeasure;
        }
    }

    /// <summary>
    /// Adapter in which key 0 means no pack.
    /// </summary>
    public class ParfumPackDataTableAdapter : ParfumDataTableAdapter
    {
        public override string GetLocalName(int localID)
        {
            // Key 0 returns an empty name without a table lookup.
            if (localID == 0) return string.Empty;
            return base.GetLocalName(localID);
        }
    }

    /// <summary>
    /// Adapter for genders, with an optional separate column for the wording used in product names.
    /// </summary>
    public class ParfumSexDataTableAdapter : ParfumDataTableAdapter
    {
        [Configurable]
        public string ProductSexFieldName { get; set; }

        /// <summary>
        /// Falls back to the ordinary local name when no product-sex column is configured. Returns
        /// empty when the row is missing.
        /// </summary>
        public string GetProductSexName(int localID)
        {
            if (string.IsNullOrWhiteSpace(ProductSexFieldName))
                return GetLocalName(localID);

            var row = getControllerRow(localID);
            if (row != null)
            {
                return row[ProductSexFieldName].ToString();
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Maps free-text product details to keys in one table, inserting unknown texts through
    /// commands. Unlike the other adapters, it resolves its controller once in SetAppManager.
    /// </summary>
    public class ParfumDetailDataTableAdapter : IGingerComponent
    {
        [Configurable(typeof(ConfigDataTableController))]
        public int TableControllerID { get; set; }

        /// <summary>
        /// Column holding the detail text; the same string is the parameter name for both commands.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("ProductDetail")]
        public string FieldNameDetail { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Insert)]
        public int AppendDetailCommandID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Insert)]
        public int CheckExistsDetailCommandID { get; set; }

        ConfigGingerComponent _config;        

        IDataTableController _controller;        

        public int ConfigID => _config?.ID ?? 0;

        public GingerAppManager AppManager { get; private set; }

        public void Dispose()
        {            
        }

        public string GetDescription() => _config?.Description ?? string.Empty;

        public string GetDisplayName() => _config?.DisplayName ?? string.Empty;        

        public void Release() => this.Dispose();

        /// <summary>
        /// The controller is fetched only here. Every other method except GetExistStrings
        /// dereferences _controller, so this must return true before they are used.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (AppManager == null) return false;

            this._config = config as ConfigGingerComponent;
            if (this._config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            _controller = AppManager.GetDataController(TableControllerID, null) as IDataTableController;
            if (_controller == null)
            {
                AppManager.SendMessage("Не удалось получить контроллер таблицы деталей товаров", MessageLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan comparing texts case-insensitively under the current culture; the first
        /// match wins. Returns -1 when the column is missing or nothing matches.
        /// </summary>
        private int getKey(string detail)
        {
            int ordinal = _controller.Table.Columns.IndexOf(FieldNameDetail);
            if (ordinal < 0) return -1;

            foreach (DataRow row in _controller.Table.Rows)
            {
                if (row[ordinal].ToString().Equals(detail,  StringComparison.CurrentCultureIgnoreCase))
                {
                    return ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(row), -1);
                }
            }
            return -1;
        }

        /// <summary>
        /// Tries the existence command first, and a non-null result is taken as the existing key.
        /// Only then does it run the insert. Either way, InsureKey is called so the local table
        /// holds the key. Posts a hint and returns -1 when both commands fail.
        /// </summary>
        private int appendDetail(string detail)
        {
            GingerContext context = new GingerContext(FieldNameDetail, detail);

            if (AppManager.ExecuteScalar(CheckExistsDetailCommandID, context, out object result) && result != null)
            {
                _controller.InsureKey(result);
                return ValueUtils.ValueAsInteger(result, -1);
            }
            if (AppManager.ExecuteScalar(AppendDetailCommandID, context, out result))
            {
                _controller.InsureKey(result);
                return ValueUtils.ValueAsInteger(result, -1);
            }

            AppManager.SendMessage("Не удалось сохранить примечание", MessageLevel.Hint);
            return -1;
        }

        /// <summary>
        /// A null key gives an empty string, and a key with no row gives the key's own text, so
        /// unknown keys still display something.
        /// </summary>
        public string GetDisplayText(object key)
        {
            if (key == null) return string.Empty;
            var row = _controller.Table.Rows.Find(key);
            if (row == null) return key.ToString();

            return row[FieldNameDetail].ToString();
        }

        /// <summary>
        /// Checks the loaded table first and only then the store, so a text already present locally
        /// never reaches the commands.
        /// </summary>
        public int Append(string detail)
        {
            int key = getKey(detail);
            if (key < 0)
            {
                key = appendDetail(detail);
            }

            return key;
        }

        /// <summary>
        /// Collects distinct texts ignoring case; for texts that differ only in case, the first
        /// spelling seen is kept. Returns an empty array when there is no controller or column.
        /// </summary>
        public string[] GetExistStrings()
        {
            int ordinal = _controller?.Table.Columns.IndexOf(FieldNameDetail) ?? -1;
            if (ordinal < 0) return new string[0];

            HashSet<string> ret = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            
            foreach (DataRow row in _controller.Table.Rows)
            {
                ret.Add(row[ordinal].ToString());
            }
            return ret.ToArray();
        }
    }

    /// <summary>
    /// Command-based entity manager that accepts untyped items and casts them to T. An item of
    /// another type is passed to the base as null.
    /// </summary>
    [ConfigHidden]
    public class ParfumPropertyCommandsEntity<T> : CommandEntityManager<T> 
        where T: class, IZenlaToGingerItem, new()
    {
        private ParfumService _parfumService;
        /// <summary>
        /// The service is looked up lazily and looked up again while it is still null.
        /// </summary>
        private ParfumService getParfumService()
        {
            if (_parfumService == null)
            {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            }
            return _parfumService;
        }
        public ParfumService ParfumService { get { return getParfumService(); } }
       
        public void Append(IZenlaToGingerItem item)
        {
            base.Append(item as T);
        }

        public void Update(IZenlaToGingerItem item)
        {
            base.Update(item as T);
        }

        public void Delete(IZenlaToGingerItem item)
        {
            base.Delete(item as T);
        }

        public void Reset(IZenlaToGingerItem item)
        {
            base.Reset(item as T);
        }

    }

    /// <summary>
    /// Table-based counterpart, which only forwards Append as an untyped overload.
    /// </summary>
    [ConfigHidden]
    public class ParfumPropertyTableEntity<T> : TableEntityManager<T>
        where T : class, IZenlaToGingerItem, new()
    {
        private ParfumService _parfumService;
        /// <summary>
        /// Same lazy lookup as the command-based manager, retried while the service is null.
        /// </summary>
        private ParfumService getParfumService()
        {
            if (_parfumService == null)
            {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            }
            return _parfumService;
        }
        public ParfumService ParfumService { get { return getParfumService(); } }
        
        public void Append(IZenlaToGingerItem item)
        {
            base.Append(item as T);
        }
    }

    /// <summary>
    /// Brand entity over the command-based cache. Exist checks only the ids held in the inherited
    /// dictionary.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Бренд PM")]
    [ConfigDescription("Бренд PM на локальном кеше через команды")]
    public class ParfumBrandCommandsEntity : ParfumPropertyCommandsEntity<BrandPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.brand; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }

    /// <summary>
    /// Brand entity over the database-table cache. Exist works the same way as in the command
    /// variant.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Бренд PM")]
    [ConfigDescription("Бренд PM на локальном кеше в таблице БД")]
    public class ParfumBrandTableEntity : ParfumPropertyTableEntity<BrandPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.brand; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }

    /// <summary>
    /// Gender entity over the command-based cache.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Гендер PM")]
    [ConfigDescription("Гендер PM на локальном кеше через команды")]
    public class ParfumGenderCommandsEntity : ParfumPropertyCommandsEntity<GenderPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.gender; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }

    /// <summary>
    /// Gender entity over the database-table cache.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Гендер PM")]
    [ConfigDescription("Гендер PM на локальном кеше в таблице БД")]
    public class ParfumGenderTableEntity : ParfumPropertyTableEntity<GenderPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.gender; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }

    /// <summary>
    /// Concentration entity over the command-based cache.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Концентрация PM")]
    [ConfigDescription("Концентрация PM на локальном кеше через команды")]
    public class ParfumConcentreeCommandsEntity : ParfumPropertyCommandsEntity<ConcPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.conc; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }

    /// <summary>
    /// Concentration entity over the database-table cache.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Концентрация PM")]
    [ConfigDescription("Концентрация PM на локальном кеше в таблице БД")]
    public class ParfumConcentreeTableEntity : ParfumPropertyTableEntity<ConcPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.conc; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }

    /// <summary>
    /// Pack entity over the command-based cache. Exist checks the inherited dictionary by id.
    /// </summary>
    [ConfigHidden(false)]
    [ConfigDisplayName("Упаковка PM")]
    [ConfigDescription("Упаковка PM на локальном кеше через команды")]
    public class ParfumPackCommandsEntity : ParfumPropertyCommandsEntity<PackPM>, IParfumDataEntity
    {
        public ZenlaToItemType EntityType
        {
            get { return ZenlaToItemType.pack; }
        }
        public bool Exist(long id)
        {
            return _dict.ContainsKey(id);
        }
    }
}
