/*
 * Reference book whose rows belong to records of a parent reference book. It narrows its view to
 * the rows of a chosen parent item, optionally merging fresh rows from a command first, and it
 * resolves a child key back to its parent item. Select records the chosen parent key in a context
 * that UpdateValuesControllerForInsert copies into inserted rows, so rows added after a selection
 * get that parent key. SelectAll and the fallback branch clear that context and keep only the
 * static filter.
 */
using GingerCore.Config;
using System.Collections.Generic;
using System.Data;

namespace GingerCore
{
    [ConfigDisplayName("Справочник - подчиненный")]
    [ConfigDescription("Справочник для контроллера таблиц с записями, подчиненными другому справочнику")]
    public class GingerReferenceBookChild : GingerReferenceBook, IReferenceBookChild
    {
        /// <summary>
        /// Parent key of the last selection, keyed by the parent book's key member; it is empty
        /// after SelectAll or when no parent applies.
        /// </summary>
        private GingerContext _currentSelectContext = new GingerContext();

        protected override bool GetIsChild()
        {
            return true;
        }
        protected override void UpdateValuesControllerForInsert(ValueControllerSet vcs)
        {
            vcs.SetContextValues(_currentSelectContext);
        }

        public IReferenceBook GetParent()
        {
            // Null until SetAppManager has stored a configuration.
            if (_config == null) return null;
            return AppManager.GetReferenceBook(ParentReferenceBookID);
        }

        [Configurable(typeof(ConfigReferenceBook))]
        public int ParentReferenceBookID { get; set; }
        [Configurable, PropertyDescription("Обновлять данные при выборе родителя. Должна быть задана команда обновления")]
        public bool RefreshOnSelect { get; set; }
        /// <summary>
        /// Name of the field holding the parent's key. When it is blank, GetChildItems returns
        /// nothing, Select reports a configuration error and GetParentItem returns null.
        /// </summary>
        [Configurable]
        public string SelectDataProperty { get; set; }
        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.select), PropertyDescription("Команда получения таблицы с обновлениями при выборе родителя. Флаг обновления должен быть true")]
        public int PartRefreshConfigCommandID { get; set; }
        [Configurable, PropertyDescription("Разрешить выбор полного списка")]
        public bool AllowSelectAll { get; set; }
        [Configurable, PropertyDescription("Отображаемое поле родителя (если пусто - то все)")]
        public string ParentDisplayDataProperty { get; set; }

        public IReferenceItem[] GetChildItems(IReferenceItem parentItem)
        {
            // With no link field configured, no rows can be matched to a parent.
            if (string.IsNullOrWhiteSpace(SelectDataProperty))
            {
                return new ReferenceItemDataRow[] { };
            }
            // For example, link field ParentID, parent key 5 and static filter Active = 1 give the
            // expression Active = 1 AND ParentID = '5'.
            string filter = string.Empty;
            if (string.IsNullOrEmpty(StaticFilter))
            {
                filter = SelectDataProperty + " = '" + parentItem.KeyValue.ToString() + "'";
            }
            else
            {
                filter = StaticFilter + " AND " + SelectDataProperty + " = '" + parentItem.KeyValue.ToString() + "'";
            }
            // Rows come from the whole table rather than the filtered view, so the current
            // selection does not affect the result.
            DataRow[] rows = TableController.Table.Select(filter);
            ReferenceItemDataRow[] resultRows = new ReferenceItemDataRow[rows.Length];
            for (int i = 0; i < rows.Length; i++) resultRows[i] = new ReferenceItemDataRow(this, rows[i]);
            return resultRows;
        }
        public void Select(IReferenceItem parentReferenceItem)
        {
            string filter = string.Empty;
            // The parent key is stored before any branch runs, so even the error branch leaves it
            // set; only the final else branch clears it again.
            _currentSelectContext.Clear();
            _currentSelectContext.Add(parentReferenceItem.ReferenceBook.KeyMember, parentReferenceItem.KeyValue);
            if (string.IsNullOrEmpty(SelectDataProperty))
            {
                AppManager.SendConfigurationError("Select data property not defined!");

            }
            else if (parentReferenceItem.ReferenceBook.Equals(GetParent()))
            {
                // Merges rows returned by the refresh command into the local table by key. Unknown
                // keys are inserted, existing rows are updated in place, and rows missing from the
                // result are left alone.
                if (RefreshOnSelect)
                {
                    DataTable dt = AppManager.ExecuteSelectCommand(PartRefreshConfigCommandID, new GingerContext(SelectDataProperty, parentReferenceItem.KeyValue));
                    if (dt != null)
                    {
                        int keyColumnIndex = dt.Columns.IndexOf(TableController.KeyFieldName);
                        if (keyColumnIndex >= 0)
                        {
                            for (int rowIdx = 0; rowIdx < dt.Rows.Count; rowIdx++)
                            {
                                DataRow row = TableController.Table.Rows.Find(dt.Rows[rowIdx][keyColumnIndex]);
                                if (row == null)
                                {
                                    DataUtils.InsertRowValues(TableController.Table, new GingerContext(dt.Rows[rowIdx]), true);
                                }
                                else
                                {
                                    DataUtils.RefreshRowValues(row, dt.Rows[rowIdx], true);
                                }
                            }
                        }
                        DataUtils.EmptyDataTable(dt);
                        dt.Dispose();
                    }
                }
                // Filters on the parent key, combined with the static filter in the same way as
                // GetChildItems.
                if (string.IsNullOrEmpty(StaticFilter))
                {
                    filter = SelectDataProperty + " = '" + parentReferenceItem.KeyValue.ToString() + "'";
                }
                else
                {
                    filter = StaticFilter + " AND " + SelectDataProperty + " = '" + parentReferenceItem.KeyValue.ToString() + "'";
                }
            }
            else
            {
                // The item is not from the direct parent book; if the parent is itself a child
                // book, the item may come from the grandparent.
                IReferenceBook parentRef = GetParent();
                if (parentRef != null && parentRef.IsChild)
                {
                    IReferenceBookChild currentParent = parentRef as IReferenceBookChild;
                    if (currentParent != null)
                    {
                        IReferenceBook parentParent = currentParent.GetParent();
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        // For a grandparent item, every parent row under it is matched; for
                        // example, parent keys 3 and 4 give ParentID = '3' OR ParentID = '4'. With
                        // no parent rows the expression is 1 = 0, which matches nothing.
                        if (parentReferenceItem.ReferenceBook.Equals(parentParent))
                        {
                            List<IReferenceItem> l = new List<IReferenceItem>();
                            l.AddRange(currentParent.GetChildItems(parentReferenceItem));
                            for (int i = 0; i < l.Count; i++)
                            {
                                if (sb.Length > 0) sb.Append(" OR ");
                                sb.Append(SelectDataProperty);
                                sb.Append(" = '");
                                sb.Append(l[i].KeyValue.ToString());
                                sb.Append("'");
                            }
                            if (sb.Length == 0) sb.Append("1 = 0");
                        }
                        else
                        {
                            // An item from any other book is matched on its key directly.
                            sb.Append(SelectDataProperty);
                            sb.Append(" = '");
                            sb.Append(parentReferenceItem.KeyValue.ToString());
                            sb.Append("'");
                        }

                        // Parentheses keep the OR chain grouped before the static filter is joined
                        // with AND, e.g. (ParentID = '3' OR ParentID = '4') AND Active = 1.
                        if (!string.IsNullOrWhiteSpace(StaticFilter) && sb.Length > 0)
                        {
                            sb.Insert(0, "(");
                            sb.Append(")");
                            sb.Append(" AND ");
                            sb.Append(StaticFilter);
                        }
                        filter = sb.ToString();
                    }
                }
                else
                {
                    // The parent is not a child book, so no parent applies: the context is cleared
                    // and only the static filter remains.
                    _currentSelectContext.Clear();
                    if (string.IsNullOrEmpty(StaticFilter))
                    {
                        filter = string.Empty;
                    }
                    else
                    {
                        filter = StaticFilter;
                    }
                }
            }
            // Every path, including the configuration error with its empty filter, applies the
            // expression and raises the view's list-changed notification.
            _view.RowFilter = filter;
            _view.RaiseListChanged();
        }
        public void SelectAll()
        {
            string filter = string.Empty;
            _currentSelectContext.Clear();

            if (string.IsNullOrEmpty(StaticFilter))
            {
                filter = string.Empty;
            }
            else
            {
                filter = StaticFilter;
            }
            _view.RowFilter = filter;
            _view.RaiseListChanged();
        }
        /// <summary>
        /// Resolves the parent item of a child record. The entity manager supplies the record's
        /// SelectDataProperty value, which is then located in the parent book by index; any missing
        /// step yields null.
        /// </summary>
        public IReferenceItem GetParentItem(object keyValue)
        {
            IReferenceBook parent = AppManager.GetReferenceBook(ParentReferenceBookID);
            if (parent == null) return null;
            IEntityManager em = this.GetEntityManager();
            if (em == null) return null;
            if (string.IsNullOrEmpty(SelectDataProperty)) return null;
            object parentValue = em.GetItemPropertyValue(keyValue, SelectDataProperty);
            if (parentValue == null) return null;
            int parentIdx = parent.IndexOf(parentValue);
            if (parentIdx < 0) return null;
            return parent[parentIdx];
        }
        public IGingerDataObjectsCollection GetParentCollection()
        {
            return AppManager.CreateViewListFromReference(GetParent());
        }
        public object GetParentKey(object childKey)
        {
            IReferenceItem item = GetParentItem(childKey);
            if (item != null) return item.KeyValue;
            return null;
        }

        public void RemoveParentReferenceBook(int configID)
        {
        }
    }
}
