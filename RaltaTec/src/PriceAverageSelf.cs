/*
 * Maps a price through a piecewise linear markup: each band is keyed by the lowest price it covers
 * (MinPrice), ends where the next band starts, and turns a value into value*Koefficient + Average.
 * The list constructor and Clear seed a band at MinPrice 0, which Find falls back to and which
 * Remove and RemoveAt will not drop. Add keeps the bands sorted by MinPrice and replaces a band
 * with an equal MinPrice. The list can be saved and loaded as XML that holds one tab-separated
 * line per band, or as DataTable rows whose MinPrice is stored in hundredths. Every load path runs
 * Clear first and then Add.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using GingerCore;
using System.Xml;

namespace RaltaTec
{
    public class SelfOfferAverage
    {
        /// <summary>
        /// Works out the band's upper bound from its position in the owning list: it is the next
        /// band's MinPrice, or decimal.MaxValue for the last band or when there is no list. For
        /// bands 0, 100 and 500, band 100 gets 500 and band 500 gets MaxValue. A band missing from
        /// its list gets its own MinPrice, so its range is empty and Find passes over it.
        /// </summary>
        private decimal GetMaxPrice()
        {
            if (List == null) return decimal.MaxValue;
            int index = List.IndexOf(this);
            if (index < 0) return MinPrice;
            if (index >= List.Count - 1) return decimal.MaxValue;
            return List[index + 1].MinPrice;
        }

        public decimal MinPrice { get; private set; }
        public decimal MaxPrice { get { return GetMaxPrice(); } }
        public decimal Koefficient { get; set; }
        public decimal Average { get; set; }

        public SelfOfferAverageList List { get; internal set; }

        public SelfOfferAverage(decimal minPrice, SelfOfferAverageList lst)
        {
            MinPrice = minPrice;
            Koefficient = 1;
            Average = 0;
            List = lst;
        }

        /// <summary>
        /// Parses the tab-separated form written by ToString; any field that is missing or fails to
        /// parse keeps the default 0, 1 or 0 set above.
        /// </summary>
        internal SelfOfferAverage(string val, SelfOfferAverageList lst)
        {
            MinPrice = 0;
            Koefficient = 1;
            Average = 0;
            List = lst;
            Read(val);
        }

        /// <summary>
        /// Example: with Koefficient 1.2 and Average 50, an input of 100 gives 170.
        /// </summary>
        public Decimal Calculate(decimal val)
        {
            return (val * Koefficient) + Average;
        }

        /// <summary>
        /// The field order MinPrice, Koefficient, Average must match the positions that Read
        /// expects.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MinPrice.ToString());
            sb.Append('\t');
            sb.Append(Koefficient.ToString());
            sb.Append('\t');
            sb.Append(Average.ToString());
            return sb.ToString();
        }

       private bool ReadDecimal(string value, out decimal result)
       {
            return ValueUtils.ExtractPrice(value, out result);
       }

        /// <summary>
        /// Because empty entries are removed, an empty field moves the later fields down by one
        /// position: "100\t\t5" yields two parts, so 5 is read as Koefficient.
        /// </summary>
        public void Read(string value)
        {
            if (String.IsNullOrWhiteSpace(value)) return;
            string[] arr = value.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            decimal dd;
            if (arr.Length >= 1)
            {
                if (ReadDecimal(arr[0], out dd)) MinPrice = dd;
            }
            if (arr.Length >= 2)
            {
                if (ReadDecimal(arr[1], out dd)) Koefficient = dd;
            }
            if (arr.Length >= 3)
            {
                if (ReadDecimal(arr[2], out dd)) Average = dd;
            }
        }

        /// <summary>
        /// True when the band leaves the price unchanged, that is Koefficient 1 and Average 0.
        /// Decimal equality ignores scale, so 1.00 also counts.
        /// </summary>
        public bool IsDisable()
        {
            if (this.Koefficient.Equals(1))
            {
                if (this.Average.Equals(0))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class SelfOfferAverageList : IList<SelfOfferAverage>
    {
        private int compareSOA(SelfOfferAverage r1, SelfOfferAverage r2)
        {
            return r1.MinPrice.CompareTo(r2.MinPrice);
        }

        List<SelfOfferAverage> _lst = new List<SelfOfferAverage>();
        /// <summary>
        /// The seeded zero band means _lst[0] exists for Find's fallbacks, unless Insert, the
        /// indexer or Remove change it later.
        /// </summary>
        public SelfOfferAverageList()
        {
            SelfOfferAverage soa = new SelfOfferAverage(0, this);
            _lst.Add(soa);
        }

        public string DisplayName { get; set; }

        #region IList<SelfOfferAverage>
        public SelfOfferAverage this[int index]
        {
            get
            {
                return _lst[index];
            }
            set
            {
                _lst[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return _lst.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A band whose MinPrice already exists replaces the old one in place, so no re-sort is
        /// needed. Otherwise the item is appended and the list re-sorted. Adding MinPrice 0
        /// therefore replaces the seeded band.
        /// </summary>
        public void Add(SelfOfferAverage item)
        {
            for (int l = 0; l < _lst.Count; l++)
            {
                if (_lst[l].MinPrice.Equals(item.MinPrice))
                {
                    _lst[l] = item;
                    return;
                }
            }
            _lst.Add(item);
            _lst.Sort(compareSOA);
        }

        public void Clear()
        {
            _lst.Clear();
            SelfOfferAverage soa = new SelfOfferAverage(0, this);
            _lst.Add(soa);
        }

        public bool Contains(SelfOfferAverage item)
        {
            return _lst.Contains(item);
        }

        public void CopyTo(SelfOfferAverage[] array, int arrayIndex)
        {
            _lst.CopyTo(array, arrayIndex);
        }

        public IEnumerator<SelfOfferAverage> GetEnumerator()
        {
            return _lst.GetEnumerator();
        }

        public int IndexOf(SelfOfferAverage item)
        {
            return _lst.IndexOf(item);
        }

        /// <summary>
        /// The index only matters until the sort runs. Unlike Add, this path does not merge bands
        /// with equal MinPrice.
        /// </summary>
        public void Insert(int index, SelfOfferAverage item)
        {
            _lst.Insert(index, item);
            _lst.Sort(compareSOA);
        }

        /// <summary>
        /// The check looks at the price, not the identity, so no band with MinPrice 0 can be
        /// removed this way.
        /// </summary>
        public bool Remove(SelfOfferAverage item)
        {
            if (item.MinPrice == 0) return false;
            return _lst.Remove(item);
        }

        /// <summary>
        /// Position 0 holds the lowest MinPrice after sorting, and it is kept.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index == 0) return;
            _lst.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _lst.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Returns the band where MinPrice &lt;= value &lt; MaxPrice. With bands 0 and 100, a value
        /// of 99.99 picks band 0 and 100 picks band 100. Negative values, and values below every
        /// band, fall back to the first band.
        /// </summary>
        public SelfOfferAverage Find(decimal value)
        {
            if (value < 0) return _lst[0];
            foreach (SelfOfferAverage soa in _lst)
            {
                if (soa.MinPrice <= value && soa.MaxPrice > value)  return soa;
            }
            return _lst[0];
        }

        public Decimal Calculate(decimal value)
        {
            SelfOfferAverage soa = Find(value);
            return soa.Calculate(value);
        }

        /// <summary>
        /// Builds a root element named after the runtime type, with DisplayName and an
        /// ItemsCollection of Item0..ItemN whose text comes from each band's ToString.
        /// </summary>
        public string ToSerializeString()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement typeNode = doc.CreateElement(this.GetType().Name);
            XmlNode n = doc.CreateNode(XmlNodeType.Element, "DisplayName", string.Empty);
            n.InnerText = DisplayName;
            typeNode.AppendChild(n);
            XmlNode col = doc.CreateNode(XmlNodeType.Element, "ItemsCollection", string.Empty);
            for (int i = 0; i < this._lst.Count; i++)
            {
                XmlNode itm = doc.CreateNode(XmlNodeType.Element, "Item" + i.ToString(), string.Empty);
                itm.InnerText = _lst[i].ToString();
                col.AppendChild(itm);
            }
            typeNode.AppendChild(col);
            doc.AppendChild(typeNode);
            return doc.OuterXml;
        }

        /// <summary>
        /// Clearing first means that empty or malformed XML leaves only the seeded zero band.
        /// DisplayName is not reset, so it keeps its old value when the node is absent. Items are
        /// read from any child element, whatever its name, and passed through Add, so the last
        /// duplicate MinPrice wins.
        /// </summary>
        public void FromSerializeString(string value)
        {
            this.Clear();
            if (String.IsNullOrWhiteSpace(value)) return;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(value);
            }
            catch
            {
                return;
            }
            var root = doc.DocumentElement;
            XmlNode n = root.SelectSingleNode("DisplayName");
            if (n != null) DisplayName = n.InnerText;
            XmlNode col = root.SelectSingleNode("ItemsCollection");
            if (col == null) return;
            foreach (XmlNode itm in col.SelectNodes("*"))
            {
                SelfOfferAverage soa = new SelfOfferAverage(itm.InnerText, this);
                this.Add(soa);
            }
        }

        /// <summary>
        /// Merges into the current bands without clearing them first.
        /// </summary>
        public void Read(string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                SelfOfferAverage soa = new SelfOfferAverage(values[i], this);
                this.Add(soa);
            }
        }

        /// <summary>
        /// A single band that leaves prices unchanged counts as having no markups.
        /// </summary>
        public bool HaveAverages()
        {
            if (this.Count == 0) return false;
            if (this.Count == 1)
            {
                if (this[0].IsDisable()) return false;
            }
            return true;
        }

        /// <summary>
        /// MinPrice is stored as an int in hundredths. Decimal.ToInt32 truncates toward zero
        /// (12.345 becomes 1234) and throws OverflowException beyond the int range. AcceptChanges
        /// marks the rows as unchanged.
        /// </summary>
        public DataTable ConvertToPriceMarkupTable(PriceMarkupService priceMarkupService, int ruleID)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add(priceMarkupService.ContextMinPrice, typeof(int));
            tbl.Columns.Add(priceMarkupService.ContextKoef, typeof(decimal));
            tbl.Columns.Add(priceMarkupService.ContextExtra, typeof(decimal));
            tbl.Columns.Add(priceMarkupService.ContextRuleID, typeof(int));
            for (int i = 0; i < this.Count; i++)
            {
                DataRow row = tbl.NewRow();
                row[0] = Decimal.ToInt32(this[i].MinPrice*100);
                row[1] = this[i].Koefficient;
                row[2] = this[i].Average;
                row[3] = ruleID;
                tbl.Rows.Add(row);
            }
            tbl.AcceptChanges();
            return tbl;
        }

        public void ReadFromPriceMarkupTable(DataTable tbl, PriceMarkupService priceMarkupService)
        {
            this.Clear();
            if (tbl == null) return;
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                // Dividing by 100 undoes the hundredths scaling used by ConvertToPriceMarkupTable.
                // The fallbacks 0, 1 and 0 match the constructor defaults.
                SelfOfferAverage soa = new SelfOfferAverage(ValueUtils.ValueAsDecimal(tbl.Rows[i][priceMarkupService.ContextMinPrice], 0) / 100, this);
                soa.Koefficient = ValueUtils.ValueAsDecimal(tbl.Rows[i][priceMarkupService.ContextKoef], 1);
                soa.Average = ValueUtils.ValueAsDecimal(tbl.Rows[i][priceMarkupService.ContextExtra], 0);
                this.Add(soa);
            }
        }

        /// <summary>
        /// A null result leaves the current bands untouched, because Clear only runs inside
        /// ReadFromPriceMarkupTable.
        /// </summary>
        public void ReadFromService(int ruleID, PriceMarkupService srv)
        {
            DataTable tbl = srv.AppManager.ExecuteSelectCommand(srv.SelectSetCommandID, new GingerContext(srv.ContextRuleID, ruleID));
            if (tbl != null)
            {
                ReadFromPriceMarkupTable(tbl, srv);
                tbl.EmptyDataTable();
                tbl.Dispose();
            }
        }
    }
}
