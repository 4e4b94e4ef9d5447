/*
 * Builds a display layout over the visible fields of a data field set: each field becomes an item
 * with a default order, an optional custom order, a width and a visibility flag, chained through
 * PrevItem and NextItem. Items whose field has a secondary order follow the main item of the same
 * data property: they take its order whenever it is set, share its visibility, and sort just
 * before or after it. Sorting relinks the chain and rebuilds DisplayList of main items. MoveUp and
 * MoveDown swap orders with the neighbouring main item and sort again. Save and Load persist
 * hidden properties and property order as semicolon lists in XML settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

namespace GingerCore
{
    public class DataFieldDisplayItem
    {

        /// <summary>
        /// Position given by the manager at construction, in steps of 100 over the visible fields.
        /// </summary>
        private int _defaultOrder;
        /// <summary>
        /// Any negative value means no custom order is set, and GetOrder falls back to the default
        /// order.
        /// </summary>
        private int _customOrder = -1;
        /// <summary>
        /// Owning manager, which also holds the hidden-property set that Visible reads and writes.
        /// </summary>
        private DataFieldDisplayManager _list;

        /// <summary>
        /// Collects every item in the manager that has a secondary order and the same
        /// DataPropertyName, ignoring case; if this item is itself secondary, it is included.
        /// </summary>
        private DataFieldDisplayItem[] GetSecondaries()
        {
            List<DataFieldDisplayItem> rs = new List<DataFieldDisplayItem>();
            foreach (DataFieldDisplayItem secondary in _list)
            {
                if (secondary.Field.SecondaryOrder != DataFieldSecondaryOrder.none
                    && secondary.Field.DataPropertyName.Equals(Field.DataPropertyName, StringComparison.CurrentCultureIgnoreCase))
                {
                    rs.Add(secondary);
                }
            }

            return rs.ToArray();
        }

        /// <summary>
        /// Visibility lives in the manager keyed by DataPropertyName, so hiding one item hides
        /// every item of that property; adding or removing a name twice changes nothing.
        /// </summary>
        private bool GetVisible()
        {
            return !_list._hiddenProperties.Contains(Field.DataPropertyName);
        }

        private void SetVisible(bool value)
        {
            if (value)
            {
                _list._hiddenProperties.Remove(Field.DataPropertyName);
            }
            else
            {
                _list._hiddenProperties.Add(Field.DataPropertyName);
            }
        }

        /// <summary>
        /// Secondaries of the same property take the same custom order, so the tie-break in
        /// sort_list places them just before or after their main item.
        /// </summary>
        private void SetOrder(int value)
        {
            _customOrder = value;
            DataFieldDisplayItem[] ary = GetSecondaries();
            foreach(DataFieldDisplayItem df in ary)
            {
                df._customOrder = _customOrder;
            }
        }

        private int GetOrder()
        {
            if (_customOrder < 0)
            {
                return _defaultOrder;
            }
            return _customOrder;
        }

        /// <summary>
        /// Walks back from the previous item over secondary items and returns the first main item,
        /// or null at the start of the chain.
        /// </summary>
        private DataFieldDisplayItem GetPrevMain()
        {
            if (PrevItem == null)
            {
                return null;
            }
            DataFieldDisplayItem di = PrevItem;
            while (di.Field.SecondaryOrder != DataFieldSecondaryOrder.none)
            {
                di = di.PrevItem;
                if (di == null)
                {
                    return null;
                }
            }
            return di;
        }

        /// <summary>
        /// Finds the following item through GetNextItem, then walks NextItem over secondaries to
        /// the next main item, or null at the end.
        /// </summary>
        private DataFieldDisplayItem GetNextMain()
        {
            DataFieldDisplayItem di = GetNextItem();
            if (di == null)
            {
                return null;
            }

            while (di.Field.SecondaryOrder != DataFieldSecondaryOrder.none)
            {
                di = di.NextItem;
                if (di == null)
                {
                    return null;
                }
            }
            return di;
        }

        /// <summary>
        /// Scans the manager for the item whose PrevItem is this one, so it depends on PrevItem
        /// links being current; the manager's Sort rewrites them.
        /// </summary>
        private DataFieldDisplayItem GetNextItem()
        {
            for (int i = 0; i < _list.Count; ++i)
            {
                if (_list[i].PrevItem != null && _list[i].PrevItem.Equals(this))
                {
                    return _list[i];
                }
            }
            return null;
        }

        public bool Visible
        {
            get
            {
                return GetVisible();
            }
            set
            {
                SetVisible(value);
            }
        }

        public int Order
        {
            get
            {
                return GetOrder();
            }
            set
            {
                SetOrder(value);
            }
        }

        public int Width { get; set; } = 0;

        public DataField Field { get; }

        public bool CanMoveUp
        {
            get
            {
                return GetPrevMain() != null;
            }
        }

        public bool CanMoveDown
        {
            get
            {
                return GetNextMain() != null;
            }
        }

        /// <summary>
        /// Swaps orders with the previous main item. For example, this item at 200 and the previous
        /// main item at 100 become 100 and 200, each carrying its secondaries along through
        /// SetOrder. The manager then re-sorts, which relinks the chain, even when there was
        /// nothing to swap.
        /// </summary>
        public void MoveUp()
        {
            DataFieldDisplayItem prev = GetPrevMain();
            if (prev != null)
            {
                int tmp = prev.Order;
                prev.Order = Order;
                SetOrder(tmp);
            }
            _list.Sort();
        }

        /// <summary>
        /// Mirror of MoveUp using the next main item.
        /// </summary>
        public void MoveDown()
        {
            DataFieldDisplayItem next = GetNextMain();
            if (next != null)
            {
                int tmp = next.Order;
                next.Order = Order;
                SetOrder(tmp);
            }
            _list.Sort();
        }

        public DataFieldDisplayItem PrevItem { get; internal set; }

        public DataFieldDisplayItem NextItem { get; internal set; }

        /// <summary>
        /// NextItem is not set here; the manager links it when the next item is created and again
        /// on every Sort.
        /// </summary>
        public DataFieldDisplayItem(DataFieldDisplayManager manager, DataField df, int defaultOrder, DataFieldDisplayItem prevItem)
        {
            _list = manager;
            Field = df;
            _defaultOrder = defaultOrder;
            PrevItem = prevItem;
        }
    }

    /// <summary>
    /// List of display items, kept in display order by Sort; Load, SetOrderString and
    /// GetVisibleFields also re-sort it and relink every item's PrevItem and NextItem.
    /// </summary>
    public class DataFieldDisplayManager : List<DataFieldDisplayItem>
    {
        private DataFieldSet _dataFields;
        /// <summary>
        /// Settings key and root element name of the saved XML; the next two are the child element
        /// names.
        /// </summary>
        private static string SETTINGS_KEY = "DataDisplaySettings";
        private static string HIDDEN_FIELDS_KEY = "HiddenDataProperties";
        private static string DISPLAY_ORDER_KEY = "DisplayOrderDataProperty";
        /// <summary>
        /// Data property names hidden across all items, compared ignoring case; the items reach
        /// this set through internal access.
        /// </summary>
        internal HashSet<string> _hiddenProperties = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Main items only, in the list's current order. It is cleared and refilled after
        /// construction and after every Sort, so direct edits to it are lost.
        /// </summary>
        public readonly List<DataFieldDisplayItem> DisplayList = new List<DataFieldDisplayItem>();

        /// <summary>
        /// Only fields whose Visible is true get items, with default orders 0, 100, 200 in list
        /// order. For fields A, B (not visible) and C, A gets 0 and C gets 100. Each new item is
        /// linked back to the previous one and forward from it.
        /// </summary>
        public DataFieldDisplayManager(DataFieldSet dfs)
        {
            _dataFields = dfs;
            int defaultOrder = 0;
            DataFieldDisplayItem prevItem = null;
            for (int i = 0; i < _dataFields.Count; ++i)
            {
                if (_dataFields[i].Visible)
                {
                    DataFieldDisplayItem displayItem = new DataFieldDisplayItem(this, _dataFields[i], defaultOrder, prevItem);
                    Add(displayItem);
                    if (prevItem != null)
                    {
                        prevItem.NextItem = displayItem;
                    }
                    prevItem = displayItem;
                    defaultOrder += 100;
                }
            }
            ResetDisplayList();
        }

        public new void Sort()
        {
            Sort(sort_list);
        }

        private List<DataFieldDisplayItem> GetOrderedDisplayItemsList()
        {
            List<DataFieldDisplayItem> ls = new List<DataFieldDisplayItem>();
            foreach (DataFieldDisplayItem di in this)
            {
                ls.Add(di);
            }
            ls.Sort(sort_list);
            return ls;
        }

        /// <summary>
        /// Returns the distinct data property names, ignoring case, in sorted order joined by
        /// semicolons, e.g. Code;Name when two items share Code. A sorted copy is used, so the list
        /// itself keeps its order.
        /// </summary>
        private string GetOrderString()
        {
            List<string> orderedProperties = new List<string>();
            List<DataFieldDisplayItem> ls = GetOrderedDisplayItemsList();
            for (int i = 0; i < ls.Count; ++i)
            {
                if (!orderedProperties.Contains(ls[i].Field.DataPropertyName, StringComparer.CurrentCultureIgnoreCase))
                {
                    orderedProperties.Add(ls[i].Field.DataPropertyName);
                }
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < orderedProperties.Count; ++i)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }
                sb.Append(orderedProperties[i]);
            }
            ls.Clear();
            orderedProperties.Clear();
            return sb.ToString();
        }

        /// <summary>
        /// With onlyMain, secondary items are skipped; returns the first match in list order, or
        /// null.
        /// </summary>
        private DataFieldDisplayItem GetItem(string dataProperty, bool onlyMain = false)
        {
            foreach (DataFieldDisplayItem di in this)
            {
                if (onlyMain && di.Field.SecondaryOrder != DataFieldSecondaryOrder.none)
                {
                    continue;
                }
                if (di.Field.DataPropertyName.Equals(dataProperty, StringComparison.CurrentCultureIgnoreCase))
                {
                    return di;
                }
            }
            return null;
        }

        private void ResetDisplayList()
        {
            DisplayList.Clear();
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].Field.SecondaryOrder == DataFieldSecondaryOrder.none)
                {
                    DisplayList.Add(this[i]);
                }
            }
        }

        /// <summary>
        /// Orders by Order ascending. On a tie with a main item, a before secondary comes first and
        /// an after secondary last, so a main item and a before secondary both at 100 sort as
        /// secondary, then main. Two main items or two secondaries that tie compare equal.
        /// </summary>
        private static int sort_list(DataFieldDisplayItem item1, DataFieldDisplayItem item2)
        {
            int rs = item1.Order.CompareTo(item2.Order);
            if(rs == 0)
            {
                if(item2.Field.SecondaryOrder == DataFieldSecondaryOrder.none)
                {
                    if(item1.Field.SecondaryOrder == DataFieldSecondaryOrder.before)
                    {
                        rs = -1;
                    }
                    else if (item1.Field.SecondaryOrder == DataFieldSecondaryOrder.after)
                    {
                        rs = 1;
                    }
                }

                if (item1.Field.SecondaryOrder == DataFieldSecondaryOrder.none)
                {
                    if (item2.Field.SecondaryOrder == DataFieldSecondaryOrder.before)
                    {
                        rs = 1;
                    }
                    else if (item2.Field.SecondaryOrder == DataFieldSecondaryOrder.after)
                    {
                        rs = -1;
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// After sorting, PrevItem and NextItem are rewritten from list positions, so GetPrevMain
        /// and GetNextItem follow the new order, and DisplayList is rebuilt.
        /// </summary>
        public new void Sort(Comparison<DataFieldDisplayItem> comparison)
        {
            base.Sort(comparison);
            for (int i = 0; i < Count; ++i)
            {
                if (i == 0)
                {
                    this[i].PrevItem = null;
                }
                else
                {
                    this[i].PrevItem = this[i - 1];
                }

                if (i < Count - 1)
                {
                    this[i].NextItem = this[i + 1];
                }
                else
                {
                    this[i].NextItem = null;
                }
            }
            ResetDisplayList();
        }

        /// <summary>
        /// Applies to every item of the property, secondaries included; each item's setter also
        /// pushes the value to the property's secondaries.
        /// </summary>
        private void SetOrder(string dataProperty, int value)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].Field.DataPropertyName.Equals(dataProperty, StringComparison.CurrentCultureIgnoreCase))
                {
                    this[i].Order = value;
                }
            }
        }

        /// <summary>
        /// Order of the main item for the property, or -1 when no main item has it.
        /// </summary>
        public int GetOrder(string dataProperty)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].Field.SecondaryOrder == DataFieldSecondaryOrder.none
                    && this[i].Field.DataPropertyName.Equals(dataProperty, StringComparison.CurrentCultureIgnoreCase))
                {
                    return this[i].Order;
                }
            }
            return -1;

        }

        /// <summary>
        /// Writes a DataDisplaySettings element with two children, the hidden names and the order
        /// string, each joined by semicolons, and stores the XML text under the settings key for
        /// configID. Hidden names come out in hash-set enumeration order.
        /// </summary>
        public void Save(GingerAppManager appManager, int configID)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode settingsNode = doc.CreateElement(SETTINGS_KEY);
            doc.AppendChild(settingsNode);
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (string s in _hiddenProperties)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }
                sb.Append(s);
                ++i;
            }
            XmlNode hidden = doc.CreateElement(HIDDEN_FIELDS_KEY);
            hidden.InnerText = sb.ToString();
            doc.DocumentElement.AppendChild(hidden);
            sb.Clear();
            XmlNode order = doc.CreateElement(DISPLAY_ORDER_KEY);
            order.InnerText = GetOrderString();
            doc.DocumentElement.AppendChild(order);

            appManager.Settings.SaveStringProperty(configID, SETTINGS_KEY, doc.OuterXml);
        }

        public void Load(GingerAppManager appManager, int configID)
        {
            string data = appManager.Settings.ReadStringProperty(configID, SETTINGS_KEY, string.Empty);
            // Missing or blank settings leave the current layout untouched.
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            string text;
            try
            {
                // Unparsable XML is reported as a warning and the layout is left as it was.
                doc.LoadXml(data);
            }
            catch (Exception e)
            {
                appManager.SendMessage(e, "Ошибка", MessageLevel.warning);
                return;
            }
            text = XMLUtils.GetDocumentSingleNodeInnerText(doc, HIDDEN_FIELDS_KEY);
            // Once the XML parses, the hidden names are replaced, not merged.
            _hiddenProperties.Clear();
            if (!string.IsNullOrWhiteSpace(text))
            {
                string[] dataProperties = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in dataProperties)
                {
                    _hiddenProperties.Add(s);
                }

            }
            text = XMLUtils.GetDocumentSingleNodeInnerText(doc, DISPLAY_ORDER_KEY);
            if (!string.IsNullOrWhiteSpace(text))
            {
                string[] ary = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                int order = 0;
                // Each listed property that matches an item gets the next order step, and unknown
                // names take no step: for X;Name;Code with X unknown, Name gets 0 and Code 100.
                // Items not listed keep their current order and may fall between listed ones.
                for (int i = 0; i < ary.Length; ++i)
                {
                    if (GetItem(ary[i], false) != null)
                    {
                        SetOrder(ary[i], order);
                        order += 100;
                    }
                }
            }
            // Sorting relinks the chain and rebuilds DisplayList in the loaded order.
            Sort(sort_list);
        }

        /// <summary>
        /// Applies an order string like the one Save writes, with the same rules as the order part
        /// of Load; a blank value changes nothing.
        /// </summary>
        public void SetOrderString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) {
                return;
            }
            string[] ary = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int order = 0;
            for (int i = 0; i < ary.Length; ++i)
            {
                if (GetItem(ary[i], false) != null)
                {
                    SetOrder(ary[i], order);
                    order += 100;
                }
            }
            Sort(sort_list);
        }

        /// <summary>
        /// Sorts the list first, then returns the fields of visible items, secondaries included, in
        /// that order.
        /// </summary>
        public DataField[] GetVisibleFields()
        {
            Sort(sort_list);
            List<DataField> rs = new List<DataField>();
            for(int i = 0; i<Count; ++i)
            {
                if(this[i].Visible)
                {
                    rs.Add(this[i].Field);
                }
            }
            return rs.ToArray();
        }

        /// <summary>
        /// Order is the item's current list position, which reflects the last sort, and Format is
        /// left empty; a field name already added is not added again.
        /// </summary>
        public SettingFieldsSet GetSettingFieldSet(int ownerID)
        {
            SettingFieldsSet rs = new SettingFieldsSet(ownerID);
            for(int i=0; i<Count; ++i)
            {
                SettingField sf = new SettingField()
                {
                    FieldName = this[i].Field.FieldName,
                    OwnerID = rs.OwnerID,
                    Width = this[i].Width,
                    Hidden = !this[i].Visible,
                    Format = string.Empty,
                    Order = i,
                    Caption = this[i].Field.Caption,
                };
                if(!rs.ContainsKey(sf.FieldName))
                {
                    rs.Add(sf.FieldName, sf);
                }

            }
            return rs;
        }

        /// <summary>
        /// Copies width and visibility for items whose field name the set contains; orders are not
        /// touched. Because visibility is stored per data property, the last item of a property
        /// processed decides whether that property is hidden.
        /// </summary>
        public void UpdateBySettingFieldSet(SettingFieldsSet sfs)
        {
            for(int i=0; i<Count; ++i)
            {
                if(sfs.ContainsKey(this[i].Field.FieldName))
                {
                    this[i].Width = sfs[this[i].Field.FieldName].Width;
                    this[i].Visible = !sfs[this[i].Field.FieldName].Hidden;
                }
            }
        }

        /// <summary>
        /// Matches FieldName ignoring case, unlike GetItem, which matches DataPropertyName.
        /// </summary>
        public DataFieldDisplayItem GetItemByFieldName(string fieldName)
        {
            foreach (DataFieldDisplayItem df in this)
            {
                if (df.Field.FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return df;
                }
            }
            return null;
        }
    }
}
