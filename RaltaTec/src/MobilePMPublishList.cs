/*
 * Adapts a list of export rows to the host's grid interfaces by turning each public property of
 * MobilePMPublishItem into a data field and reading cell values by reflection. FillItemsSubscribe
 * attaches subscriber records fetched from the account, and RemoveItemsWithoutSubscribe then drops
 * rows that cannot be exported. Both raise ObjectsListChanged afterwards so listeners learn of the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaTec
{
    public class MobilePMPublishList : List<MobilePMPublishItem>, GingerCore.IGingerObjectList, GingerCore.IGingerElement
    {
        public bool AllowFilter
        {
            get { return false; }
        }

        #region Object list

        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Every public property of the row type becomes a field, including ExpiredDate.
        /// </summary>
        public GingerCore.DataFieldSet GetDataFieldSet(GingerCore.GingerAppManager appManager)
        {
            var result = new GingerCore.DataFieldSet(appManager);
            foreach (PropertyInfo pi in typeof(MobilePMPublishItem).GetProperties())
            {
                GingerCore.DataField newField = appManager.CreateDataField(pi);
                result.Add(newField);
            }
            return result;
        }

        /// <summary>
        /// Finds the row property whose name equals the field's FieldName; an out-of-range index or
        /// an unknown name gives null instead of an exception.
        /// </summary>
        public object GetValue(GingerCore.DataField df, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= this.Count) return null;
            var pi = typeof(MobilePMPublishItem).GetProperty(df.FieldName);
            if (pi == null) return null;
            return pi.GetValue(this[rowIndex]);
        }

        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Count)
                return null;
            return this[rowIndex];
        }

        public void FillItemsSubscribe(GingerCore.GingerAppManager appManager)
        {
            // All subscriptions are cleared first, so if no account can be built the rows end up
            // with none rather than keeping stale data.
            foreach (var item in this) item.SetSubscribe(null);
            var account = MobilePMAccount.CreateFromApplicationVaraiables(appManager);
            if (account == null)
            {
                ObjectsListChanged?.Invoke(this, new EventArgs());
                return;
            }
            var manager = account.GetSubscribers(false);
            foreach (var item in this)
                item.SetSubscribe(manager.Find(item.ClientLoginPM));
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Drops a row when its login is blank, when it has no subscriber ID (which includes having
        /// no subscriber at all), or when its expiry date is in the past. A missing or unparseable
        /// expiry does not by itself remove a row. Rows are collected first because removing from a
        /// List inside its own foreach throws.
        /// </summary>
        public void RemoveItemsWithoutSubscribe()
        {
            var idesToRemove = new List<MobilePMPublishItem>();
            foreach (var item in this)
            {
                if (string.IsNullOrWhiteSpace(item.ClientLoginPM))
                    idesToRemove.Add(item);
                if (string.IsNullOrWhiteSpace(item.SubscriberID))
                    idesToRemove.Add(item);
                if (item.ExpiredDate != null)
                    if (item.ExpiredDate.Value < DateTime.Now)
                        idesToRemove.Add(item);
            }
            foreach (var item in idesToRemove)
                this.Remove(item);
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        #endregion

        #region IGingerValueContext

        /// <summary>
        /// Unlike GetObject, this does not check the index, so an out-of-range value throws from
        /// the list indexer.
        /// </summary>
        public GingerCore.IGingerValuesContext GetContext(int rowIndex)
        {
            return this[rowIndex].GetContext();
        }

        #endregion

        #region IGingerElement

        public void Release()
        {
        }

        #endregion
    }
}
