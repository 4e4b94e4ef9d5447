/*
 * Presents a data list view as a reference book: a lookup list whose rows have a key value and a
 * display value, with search, display-name resolution and refresh. SetAppManager takes the
 * reference book configuration, obtains the list controller named by DataListID and initialises
 * the base view with it; most other members depend on that having succeeded. Rows are handed out
 * as ReferenceItemGingerDataObject wrappers. Behaviour switches such as context requirement, tree
 * shape and filtering come from protected virtual methods that subclasses override.
 */
using GingerCore.Config;
using GingerCore.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore
{
    public class ReferenceBookDataList: GingerDataListView, IReferenceBook
    {
        
        /// <summary>
        /// Reference book configuration; supplies the display property, the entity info ID, the
        /// description and the display name.
        /// </summary>
        ConfigReferenceBook _config;

        [Config.Configurable(typeof(ConfigDataListController))]
        public int DataListID { get; set; }

        /// <summary>
        /// Each access wraps the row in a new ReferenceItemGingerDataObject, so two reads of one
        /// index give distinct objects.
        /// </summary>
        IReferenceItem IReferenceBook.this[int index]
        {
            get
            {
                return getItem(index);
            }
        }

        public string DisplayMember
        { get  { return _config.DisplayDataPropertyName; } }

        /// <summary>
        /// Comes from the list controller's configuration, so it is only available once
        /// SetAppManager has initialised the controller.
        /// </summary>
        public string KeyMember
        { get { return _controller.Configuration.KeyFieldName; } }

        public bool ContextRequied
        { get  { return getContextRequied(); } }

        public bool KeepActual
        { get { return false; } }

        public bool IsTree
        { get { return getIsTree(); } }

        public bool IsChild
        { get { return getIsChild(); } }

        ReferenceItemGingerDataObject getItem(int index)
        {
            return new ReferenceItemGingerDataObject(this, this[index]);
        }

        public bool FilterAllowed
        { get { return getAllowFilter(); } }

        public bool UseEnityManagerForSelectedItem
        { get { return getUseEntityManagerForSelectedItem(); } }

        public int ConfigID
        {
            get  { return _config == null ? 0 : _config.ID; }
        }

        public GingerAppManager AppManager
        {
            get; private set;
        }

        DataField getDisplayMemberField()
        {
            return string.IsNullOrWhiteSpace(DisplayMember) ? null : DataFields.Find(DisplayMember);
        }

        public virtual void ApplyContext(GingerContext selectContext)
        {
        }

        /// <summary>
        /// With allFields, every data field of the row is checked and the first case-insensitive
        /// match wins; otherwise only the display member field is checked, and a missing display
        /// member or field yields false.
        /// </summary>
        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            IGingerData row = this[index];
            if (allFields)
            {
                foreach(DataField c in DataFields)
                {
                    if (ValueUtils.ValueToString(row.GetValue(c)).Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(DisplayMember))
                    return false;
                DataField field = GetDataField(DisplayMember);
                if (field == null)
                    return false;
                return ValueUtils.ValueToString(row.GetValue(field)).Contains(pattern, StringComparison.CurrentCultureIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Walks the fields but skips all except the display member unless allFields is set;
        /// matching is a case-insensitive prefix test in the current culture.
        /// </summary>
        bool startsWithString(int index, string pattern, bool allFields)
        {
            IGingerData row = this[index];
            foreach (DataField c in DataFields)
            {
                if (!allFields && !c.DataPropertyName.Equals(DisplayMember, StringComparison.CurrentCultureIgnoreCase))
                    continue;
                if (ValueUtils.ValueToString(row.GetValue(c)).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Linear scan returning the first matching row index or -1. For example, pattern "ab"
        /// matches "Abc" by prefix and, with contains set, also matches "Cab".
        /// </summary>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < Count; i++)
            {
                if (contains ? ContainsString(i, pattern, allFields) : startsWithString(i, pattern, allFields))
                    return i;
            }
            return -1;
        }


        protected virtual bool getContextRequied()
        { return false; }

        protected virtual bool getIsTree()
        { return false; }

        protected virtual bool getIsChild()
        { return false; }

        protected virtual bool getAllowFilter()
        { return true; }

        /// <summary>
        /// True when the entity info ID from the configuration exists among the configured
        /// entities.
        /// </summary>
        protected virtual bool getUseEntityManagerForSelectedItem()
        {
            return AppManager.ConfigManager.Entities.Exists(_config.EntityInfoID);
        }

        /// <summary>
        /// Key field resolved once in SetAppManager; null when the key member isn't among the data
        /// fields, in which case KeyValueToDisplayName just echoes keys.
        /// </summary>
        DataField _keyField;

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// A context is only honoured when the book requires one; otherwise, or when it is null,
        /// the controller reloads with its current select context.
        /// </summary>
        public bool ExecuteRefresh(GingerContext context = null)
        {
            if (context != null && ContextRequied)
                return executeRefreshWithContext(context);
            return executeRefresh();
        }

        protected virtual bool executeRefresh()
        {
            return _controller.LoadData();
        }

        protected virtual bool executeRefreshWithContext(IGingerValuesContext context)
        {
            // The select context is emptied before the new values are joined, so values from an
            // earlier refresh don't carry over.
            _controller.SelectContext.Clear();
            _controller.SelectContext.Join(context, true);
            return _controller.LoadData();
        }

        /// <summary>
        /// Lists visible fields other than the key and display members, compared case-insensitively
        /// by data property name; the names returned are FieldName values, not data property names.
        /// </summary>
        public string[] GetAddedPropertyNames()
        {
            List<string> res = new List<string>(DataFields.Count - 1);
            foreach(DataField field in DataFields)
            {
                if (field.DataPropertyName.Equals(KeyMember, StringComparison.CurrentCultureIgnoreCase))
                    continue;
                if (field.DataPropertyName.Equals(DisplayMember, StringComparison.CurrentCultureIgnoreCase))
                    continue;
                if (field.Visible)
                    res.Add(field.FieldName);
            }
            return res.ToArray();
        }

        public IComparer<IReferenceItem> GetComparer()
        {
            return new ReferenceItemSortComparer();
        }

        public DataField GetDataField(string dataProperty)
        {
            return _controller.DataFields.Find(dataProperty);
        }

        public object GetDataSourceController()
        {
            return _controller;
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public IEntityManager GetEntityManager()
        {
            return AppManager.GetEntityManager(_config.EntityInfoID);
        }

        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            return -1;
        }

        /// <summary>
        /// Returns false only for a null key. Otherwise the rows are scanned for the first whose
        /// key equals keyValue, and its display field value is returned; with no key field, no
        /// display field or no match, the key's own string is used. Equals on boxed values is
        /// type-sensitive, so an int 5 doesn't match a stored long 5.
        /// </summary>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            if (keyValue == null)
            {
                displayName = string.Empty;
                return false;
            }
            if(_keyField == null)
            {
                displayName = ValueUtils.ValueToString(keyValue);
                return true;
            }
            DataField df = getDisplayMemberField();
            if (df == null)
            {
                displayName = ValueUtils.ValueToString(keyValue);
                return true;
            }
            for(int i = 0; i < Count; ++i)
            {
                if(keyValue.Equals(this[i].GetValue(_keyField)))
                {
                    displayName = ValueUtils.ValueToString(this[i].GetValue(df));
                    return true;
                }
            }
            displayName = ValueUtils.ValueToString(keyValue);
            return true;
        }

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
            _config.GetExtendedConfigProperties().Apply(this);
            // DataListID is read after the extended configuration is applied.
            IDataListController ctrl = AppManager.GetDataController(DataListID, null) as IDataListController;
            if (ctrl == null)
            {
                AppManager.SendMessage(
                    "Не удалось получить контроллер списка",
                    GetDisplayName(), 
                    MessageLevel.critical);
                return false;
            }
            // KeyMember reads the controller's configuration and DataFields comes from the
            // initialised view, so the key field can only be resolved after this call.
            initController(ctrl);
            _keyField = DataFields.Find(KeyMember);
            // Rows are sorted by the display member when one is configured.
            if (!string.IsNullOrWhiteSpace(DisplayMember))
                ApplySort(DisplayMember);
            return true;
        }
    }
}
