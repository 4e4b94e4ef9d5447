/*
 * Presents the rows of a data table controller as a flat reference book: items, display text and
 * key lookups are all read straight from DataRow objects. SetAppManager must run first, because it
 * stores the configuration and attaches the controller that DisplayMember, KeyMember and the
 * lookups read. ContainsString and FindIndex compare either the display column or every column,
 * ignoring case under the current culture. Release and Dispose detach the controller unless the
 * application manager reports the book as shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    /// <summary>
    /// Справочник - список строк таблицы контроллера данных (без иерархии).
    /// </summary>
    public class GingerReferenceBookDataRowsList : GingerDataRowsView, IReferenceBookDataTableController
    {
        /// <summary>
        /// Set only by SetAppManager; DisplayMember, ConfigID, GetDisplayName and the other members
        /// that read it need that call to have succeeded.
        /// </summary>
        private GingerCore.Config.ConfigReferenceBook _config;

        /// <summary>
        /// Builds a new ReferenceItemDataRow on every call, so two calls give different objects for
        /// the same row; returns null when GetRow finds no row at index.
        /// </summary>
        private ReferenceItemDataRow GetReferenceItem(int index)
        {
            var row = GetRow(index);
            if (row == null) return null;
            return new ReferenceItemDataRow(this, row);
        }

        #region IReferenceBook

        IReferenceItem IReferenceBook.this[int index]
        {
            get
            {
                return GetReferenceItem(index);
            }
        }

        #endregion

        public string DisplayMember
        {
            get
            {
                return this._config.DisplayDataPropertyName;
            }
        }

        public string KeyMember
        {
            get
            {
                return this._controller.KeyFieldName;
            }
        }

        public bool ContextRequied
        {
            get { return false; }
        }

        [Configurable]
        public bool KeepActual { get; set; }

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
            get { return AllowFilter; }
        }

        [Configurable]
        public bool UseEnityManagerForSelectedItem { get; set; }

        public int ConfigID
        {
            get
            {
                return this._config.ID;
            }
        }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// An index with no row yields an empty context; otherwise the base context is copied and
        /// the row, wrapped as a reference item, is added under the key ReferenceItem.
        /// </summary>
        public override IGingerValuesContext GetContext(int rowIndex)
        {
            if (GetRow(rowIndex) == null)
                return new GingerContext();
            var context = new GingerContext(base.GetContext(rowIndex));
            context.Add("ReferenceItem", GetReferenceItem(rowIndex));
            return context;
        }

        public void ApplyContext(GingerContext selectContext)
        {
        }

        /// <summary>
        /// Matches pattern anywhere in the text through the Contains extension. With allFields,
        /// every column value is converted to text and any match counts; otherwise only the display
        /// column is checked. A missing row gives false.
        /// </summary>
        public bool ContainsString(int index, string pattern, bool allFields = false)
        {
            var dr = GetRow(index);
            if (dr == null) return false;
            if (allFields)
                return dr.ItemArray.Any(v => ValueUtils.ValueToString(v).Contains(pattern, StringComparison.CurrentCultureIgnoreCase));
            return GetDisplayValueFromRow(dr).Contains(pattern, StringComparison.CurrentCultureIgnoreCase);
        }

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Any exception from ReloadSource is reported to the application manager as a critical
        /// message and turned into a false result instead of propagating.
        /// </summary>
        public bool ExecuteRefresh(GingerContext context = null)
        {
            try
            {
                this.ReloadSource(context);
            }
            catch (Exception e)
            {
                this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.critical);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan that returns the first matching index, or -1. With contains the pattern may
        /// occur anywhere; otherwise it must be a prefix. For display values Pineapple then Apple
        /// and pattern apple, contains finds 0, while the prefix search finds 1.
        /// </summary>
        public int FindIndex(string pattern, bool contains = false, bool allFields = false)
        {
            for (int i = 0; i < Count; i++)
            {
                if (contains)
                {
                    if (ContainsString(i, pattern, allFields)) return i;
                }
                else
                {
                    var dr = GetRow(i);
                    if (allFields)
                    {
                        if (dr.ItemArray.Any(v => ValueUtils.ValueToString(v).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))) return i;
                    }
                    else if (GetDisplayValueFromRow(dr).StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase)) return i;
                }
            }
            return -1;
        }

        public string[] GetAddedPropertyNames()
        {
            return new string[0];
        }

        public IComparer<IReferenceItem> GetComparer()
        {
            return new ReferenceItemSortComparer();
        }

        public DataField GetDataField(string dataProperty)
        {
            return this._controller.DataFields.Find(dataProperty);
        }

        public object GetDataSourceController()
        {
            return this._controller;
        }

        public string GetDescription()
        {
            return this._config.Description;
        }

        public virtual string GetDisplayName()
        {
            return this._config.DisplayName;
        }

        /// <summary>
        /// An EntityInfoID of zero means no entity is configured, so the application manager is not
        /// asked.
        /// </summary>
        public IEntityManager GetEntityManager()
        {
            if (_config.EntityInfoID == 0) return null;
            return AppManager.GetEntityManager(_config.EntityInfoID);
        }

        /// <summary>
        /// Returns -1 when no image field is configured; -1 is also the fallback passed to the
        /// integer conversion.
        /// </summary>
        public int GetReferenceItemImageIndex(IReferenceItem item)
        {
            if (string.IsNullOrWhiteSpace(_config.ItemImageIndexFieldName)) return -1;
            return ValueUtils.ValueAsInteger(item.GetPropertyValue(_config.ItemImageIndexFieldName), -1);
        }

        /// <summary>
        /// Rows.Find searches by the table's primary key. Null or DBNull keys, and keys with no
        /// row, return false with displayName left empty.
        /// </summary>
        public bool KeyValueToDisplayName(object keyValue, out string displayName)
        {
            displayName = string.Empty;
            if (ValueUtils.IsNullOrDBNull(keyValue)) return false;
            var dr = _controller.Table.Rows.Find(keyValue);
            if (dr == null) return false;
            displayName = GetDisplayValueFromRow(dr);
            return true;
        }

        /// <summary>
        /// The manager is stored before the null check. The configuration is then cast and its
        /// extended properties applied to this object, and only after that is the table controller
        /// fetched by ID and attached. Each failure is reported to the manager and returns false,
        /// leaving no controller attached.
        /// </summary>
        public virtual bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null) return false;
            this._config = config as ConfigReferenceBook;
            if (this._config == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }
            this._config.GetExtendedConfigProperties().Apply(this);
            IDataTableController controller = AppManager.GetDataController(_config.DataControllerID) as IDataTableController;
            if (controller == null)
            {
                AppManager.SendConfigurationError("Не удается получить контроллер таблицы #" + this._config.DataControllerID, this.GetDisplayName());
                return false;
            }
            SetController(controller);
            return true;
        }

        /// <summary>
        /// Returns at once while AppManager is null, so a second call after a release does nothing;
        /// a shared book keeps its controller and manager.
        /// </summary>
        public override void Release()
        {
            if (this.AppManager == null) return;
            if (AppManager.GetReferenceBookIsShared(this)) return;
            base.Release();
            this.AppManager = null;
        }

        /// <summary>
        /// Looks the display column up by name in the row's own table; an absent column yields an
        /// empty string.
        /// </summary>
        public string GetDisplayValueFromRow(DataRow row)
        {
            var index = row.Table.Columns.IndexOf(DisplayMember);
            if (index >= 0) return ValueUtils.ValueToString(row[index]);
            return string.Empty;
        }
    }
}
