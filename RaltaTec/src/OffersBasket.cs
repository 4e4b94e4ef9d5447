/*
 * Holds a basket of offer rows with requested quantities and exposes it to the UI as an object
 * list. Items are matched to rows by Equals, so adding a row already present raises its quantity
 * instead of adding a second item, and each change raises ObjectsListChanged. SendToOrders adds
 * the basket quantities to the rows' order quantities, refreshes the offers tree through the
 * owning service and clears the basket only if the user confirms. The field set and value lookup
 * share the column name Quant, which is read from the basket item while every other column is read
 * from the offer row.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    public class OffersBasket : IGingerObjectList, IEnumerable<OffersBasketItem>
    {
        /// <summary>
        /// Owning offer service; it supplies the column field names, the visual manager and,
        /// through GetAppManager, the application manager.
        /// </summary>
        OfferServiceBase service;
        List<OffersBasketItem> list = new List<OffersBasketItem>();

        public OffersBasket(OfferServiceBase service)
        {
            this.service = service;
        }

        /// <summary>
        /// Количество элементов корзины
        /// </summary>
        public int Count { get { return list.Count; } }
        /// <summary>
        /// Фильтрация невозможна
        /// </summary>
        public bool AllowFilter { get { return false; } }

        /// <summary>
        /// Индексатор
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public OffersBasketItem this[int index] { get { return list[index]; } }

        /// <summary>
        /// Найти элемент корзины
        /// </summary>
        /// <param name="row">строка предложения</param>
        /// <returns>null если отсутствует, иначе элемент</returns>
        public OffersBasketItem GetItem(IOfferRow row)
        {
            // Linear search with the row's Equals, returning the first matching item.
            foreach (var item in list)
            {
                if (row.Equals(item.OfferRow)) return item;
            }
            return null;
        }

        /// <summary>
        /// Добавить к заказу предложение
        /// </summary>
        /// <param name="row">предложение</param>
        /// <param name="quant">количество</param>
        /// <returns></returns>
        public OffersBasketItem Add(IOfferRow row, decimal quant)
        {
            // Example: Add(r, 2) then Add(r, 3) leaves one item for r with BasketQuant 5; both
            // calls raise the list-changed event.
            var basketItem = GetItem(row);
            if (basketItem == null)
            {
                basketItem = new OffersBasketItem();
                basketItem.OfferRow = row;
                basketItem.BasketQuant = quant;
                list.Add(basketItem);
                RaiseListChanged();
                return basketItem;
            }
            else
            {
                basketItem.BasketQuant = basketItem.BasketQuant + quant;
                RaiseListChanged();
                return basketItem;
            }
        }

        /// <summary>
        /// Удалить элемент корзины
        /// </summary>
        /// <param name="item"></param>
        public void Remove(OffersBasketItem item)
        {
            // Removing an item that is not in the basket does nothing and raises no event.
            if (list.Contains(item))
            {
                list.Remove(item);
                RaiseListChanged();
            }
        }

        /// <summary>
        /// Очистить корзину
        /// </summary>
        public void Clear()
        {
            list.Clear();
            RaiseListChanged();
        }

        /// <summary>
        /// Переместить товары корзины в заказ
        /// </summary>
        public void SendToOrders()
        {
            // Example: a row with OrderQuantaty 10 and a basket item of 4 ends with 14; the items
            // stay in the basket unless the user confirms clearing, so calling this again would
            // add them once more.
            foreach (var item in list)
            {
                item.OfferRow.OrderQuantaty = item.OfferRow.OrderQuantaty + item.BasketQuant;
            }
            this.service.VisualManager.UpdateOffersTree();
            if (GetAppManager().Confirm("Корзина будет очищена. ", MessageLevel.Information))
            {
                this.Clear();
            }
        }

        /// <summary>   
        /// IGingerObjectList members
        /// </summary>
        /// <param name="appManager"></param>
        /// <returns></returns>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            DataFieldSet dfs = new DataFieldSet(appManager);
            DataFieldString n = new DataFieldString();
            n.FieldName = service.FieldNameNativeName;
            n.Caption = "Название";
            dfs.Add(n);
            DataFieldDecimal j = new DataFieldDecimal();
            j.FieldName = "Quant";
            j.Caption = "Заказ";
            dfs.Add(j);
            DataFieldDecimal od = new DataFieldDecimal();
            od.FieldName = service.FieldNamePrice;
            od.Caption = "Цена";
            dfs.Add(od);
            DataFieldString pr = new DataFieldString();
            pr.FieldName = service.FieldNamePartnerName;
            pr.Caption = "Поставщик";
            dfs.Add(pr);
            return dfs;
        }

        /// <summary>
        /// Returns null when the basket was built without a service.
        /// </summary>
        public GingerAppManager GetAppManager()
        {
            if (service == null) return null;
            return service.AppManager;
        }

        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// "Quant" must match the field name declared in GetDataFieldSet; any other field is looked
        /// up on the offer row by name, and rowIndex is not range-checked here as it is in
        /// GetObject.
        /// </summary>
        public object GetValue(DataField df, int rowIndex)
        {
            if (df.FieldName.Equals("Quant"))
                return list[rowIndex].BasketQuant;
            return list[rowIndex].OfferRow.GetValue(df.FieldName);
        }

        public object GetObject(int rowIndex)
        {
            // Out-of-range indexes return null instead of throwing.
            if ((rowIndex < 0) || (rowIndex >= Count))
                return null;
            else
                return this[rowIndex];
        }

        public void RaiseListChanged()
        {
            this.ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            return list[rowIndex].GetContext();
        }

        public void Release()
        {
            
        }

        /// <summary>
        /// Получить список документов
        /// </summary>
        /// <returns></returns>
        public IOfferDocument[] GetOfferDocuments()
        {
            // The local list hides the field of the same name; Contains keeps each document once,
            // in the order of its first item in the basket.
            List<IOfferDocument> list = new List<IOfferDocument>();
            foreach (var item in this.list)
            {
                if (!list.Contains(item.OfferRow.Document)) list.Add(item.OfferRow.Document);
            }
            return list.ToArray();
        }
        
        /// <summary>
        /// Получить набор элемеентов корзины по документу
        /// </summary>
        /// <param name="doc">документ</param>
        /// <returns></returns>
        public OffersBasketItem[] GetBasketItems(IOfferDocument doc)
        {
            List<OffersBasketItem> list = new List<OffersBasketItem>();
            foreach (var item in this.list)
            {
                // Items are chosen by Equals on their row's document and keep basket order; a
                // document with no items yields an empty array.
                if (item.OfferRow.Document.Equals(doc)) list.Add(item);
            }
            return list.ToArray();
        }

        #region IEnumerable impelemetation
        public System.Collections.Generic.IEnumerator<OffersBasketItem> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion IEnumerable impelemetation
    }

    /// <summary>
    /// Pairs an offer row with the quantity requested in the basket and exposes them as request
    /// data, using the row's native price as the request price.
    /// </summary>
    public class OffersBasketItem : IRequestData
    {
        public decimal BasketQuant { get; set; }

        public IOfferRow OfferRow { get; set; }

        public int OfferRowID { get { return OfferRow.GetRowID(); } }

        /// <summary>
        /// указывает на источник контекста
        /// </summary>
        public GingerContext GetContext()
        {
            // The row's context is extended with BasketQuant so users of the context can read the
            // requested quantity alongside the row's values.
            GingerContext ctx = this.OfferRow.GetContext();
            ctx.Add("BasketQuant", this.BasketQuant);
            return ctx;
        }

        #region IRequestData impelemetation
        public decimal RequestQuant { get { return BasketQuant; } }

        public decimal RequestPrice { get { return this.OfferRow.NativePrice; } }
        #endregion IRequestData impelemetation
    }

    /// <summary>
    /// Event data carrying a single basket item, set once in the constructor.
    /// </summary>
    public class OffersBasketItemEvenetArgs : EventArgs
    {
        public OffersBasketItemEvenetArgs(OffersBasketItem basketItem)
        {
            Item = basketItem;
        }

        /// <summary>
        /// Элемент корзины в событии
        /// </summary>
        public OffersBasketItem Item { get; }
    }
}
