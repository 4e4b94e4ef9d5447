/*
 * A ListView base in virtual mode that renders a list of offer rows. SetRows swaps the list and
 * sets VirtualListSize, and RetrieveVirtualItem builds each item on demand, asking GetDisplayValue
 * for every column by the tag ResetColumns stored on it. The Show flags decide which columns
 * ResetColumns adds. SetRows calls it only while there are no columns, so the flags must be set
 * before the first SetRows.
 */
using RaltaTec;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public class OfferRowsListView : ListView
    {
        /// <summary>
        /// SetRows may set this to null; VirtualListSize is then 0, so no item is requested from
        /// it.
        /// </summary>
        protected List<IOfferRow> lst = new List<IOfferRow>();

        public OfferRowsListView()
        {
            RetrieveVirtualItem += OfferRowsListView_RetrieveVirtualItem;
        }

        private void OfferRowsListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // For an index outside the list, e.Item is left unset.
            if (e.ItemIndex < 0
                || e.ItemIndex >= lst.Count)
                return;

            IOfferRow row = lst[e.ItemIndex];

            e.Item = new ListViewItem();

            // The first column becomes the item text and every later one a subitem, so subitem
            // order matches column order.
            for (int n = 0; n < Columns.Count; n++)
            {
                if (n == 0)
                    e.Item.Text = GetDisplayValue(Columns[n], row);
                else
                    e.Item.SubItems.Add(GetDisplayValue(Columns[n], row));
            }
        }

        /// <summary>
        /// Columns are matched by the tag object, not by header text; a null or unknown tag yields
        /// an empty cell.
        /// </summary>
        string GetDisplayValue(ColumnHeader header, IOfferRow row)
        {
            if (header.Tag == null)
                return string.Empty;

            if (header.Tag.Equals(OfferServiceBase.DN_PRICE))
                return row.Price.ToString("### ### ##0.00");

            if (header.Tag.Equals(OfferServiceBase.DN_NATIVE_PRICE))
                return row.NativePrice.ToString("### ### ##0.00");

            if (header.Tag.Equals(OfferServiceBase.DN_ORDER))
                return row.OrderQuantaty.ToString();

            if (header.Tag.Equals(OfferServiceBase.DF_PARTNERNAME))
                return row.Document.PartnerName;

            if (header.Tag.Equals(OfferServiceBase.DF_DOCDATE))
                return row.Document.DocumentDate.ToShortDateString();

            if (header.Tag.Equals(OfferServiceBase.DN_NATIVE_NAME))
                return row.NativeName;

            if (header.Tag.Equals(OfferServiceBase.DN_PRODUCT_ID))
                return row.ProductID.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Clears and rebuilds the columns in this fixed order: price, then optional supplier price
        /// and order, supplier, optional date, name, then optional product code. The flags are read
        /// only at this moment.
        /// </summary>
        public void ResetColumns()
        {
            Columns.Clear();
            Columns.Add("Цена").Tag = OfferServiceBase.DN_PRICE;
            if (ShowNativePrice)
                Columns.Add("Цена поставщика").Tag = OfferServiceBase.DN_NATIVE_PRICE;
            if (ShowOrder)
                Columns.Add("Заказ").Tag = OfferServiceBase.DN_ORDER;
            Columns.Add("Поставщик").Tag = OfferServiceBase.DF_PARTNERNAME;
            if (ShowOfferDate)
                Columns.Add("Дата").Tag = OfferServiceBase.DF_DOCDATE;
            Columns.Add("Название").Tag = OfferServiceBase.DN_NATIVE_NAME;
            if (ShowProductName)
                Columns.Add("Код номенклатуры").Tag = OfferServiceBase.DN_PRODUCT_ID;
        }

        public bool ShowProductName { get; set; }

        public bool ShowOfferDate { get; set; }

        public bool ShowOrder { get; set; }

        public bool ShowNativePrice { get; set; }

        /// <summary>
        /// Zeroing the size first means a null list leaves the view empty; otherwise the size
        /// equals the new count, for example 5 rows gives VirtualListSize 5. The list is kept by
        /// reference, not copied.
        /// </summary>
        public void SetRows(List<IOfferRow> rows)
        {
            VirtualMode = true;
            VirtualListSize = 0;

            if (Columns.Count == 0)
                ResetColumns();

            lst = rows;
            if (lst == null)
                return;
            VirtualListSize = lst.Count;
        }
    }
}
