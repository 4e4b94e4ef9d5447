/*
 * Collects proposed definitions for offer rows and exposes them as a grid-like object list.
 * GetDataFieldSet describes the columns, and GetValue maps each column name to a value from the
 * item or its offer row. DefineOfferRows runs one definer across a set of rows, letting the
 * definer append items to this list, then releases the definer's cached data. WriteDefinition
 * writes each item to its row and removes the items that succeeded. OfferService must be assigned
 * before GetDataFieldSet or GetValue is used, because both read field names from it.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    public class AutoDefineList : List<AutoDefineItem>, IGingerObjectList
    {
        /// <summary>
        /// Linear scan comparing rows with Equals, so each check in DefineOfferRows costs time
        /// proportional to the list's length.
        /// </summary>
        bool Exists(IOfferRow row)
        {
            foreach (var row2 in this)
            {
                if (row2.OfferRow.Equals(row))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Names of the two columns whose values come from the item itself rather than from
        /// OfferService fields.
        /// </summary>
        public static string DEFINER_ID = "DefinerID";
        public static string SUPPOSED_PRODUCT_ID = "SupposedProductID"; 
        
        /// <summary>
        /// Сервис доступа к строкам и документам
        /// </summary>
        public OfferServiceDB OfferService { get; set; }

        /// <summary>
        /// Filtering is always off for this list.
        /// </summary>
        public bool AllowFilter
        {
            get { return false; }
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            DataFieldSet res = new DataFieldSet(appManager);
            DataFieldInteger dfiRowID = new DataFieldInteger() { FieldName = OfferService.FieldNameRowID, Caption = "Код записи", IsLong = true, Visible = false };
            res.Add(dfiRowID);

            // Shows DefinerID, which is the ConfigID of the component that produced the item.
            DataFieldImage dfiDefiner = new DataFieldImage() { FieldName = DEFINER_ID, Caption = "Способ" };
            res.Add(dfiDefiner);

            DataFieldString dfsNativeID = new DataFieldString() { FieldName = OfferService.FieldNameNativeID, Caption = "Артикул" };
            res.Add(dfsNativeID);

            DataFieldString dfsBarCode = new DataFieldString() { FieldName = OfferService.FieldNameBarCode, Caption = "Шрих-код" };
            res.Add(dfsBarCode);

            DataFieldString dfsNativeName = new DataFieldString() { FieldName = OfferService.FieldNameNativeName, Caption = "Название" };
            res.Add(dfsNativeName);

            DataFieldString dfsProductName = new DataFieldString() { FieldName = OfferService.FieldNameProductName, Caption = "Сопоставлено" };
            res.Add(dfsProductName);

            // The proposed-product column uses the entity manager found under the product ID field
            // name.
            DataFieldEntity dfeProduct = new DataFieldEntity(appManager.GetEntityManager(OfferService.FieldNameProductID)) { FieldName = SUPPOSED_PRODUCT_ID, Caption = "Предложено" };
            res.Add(dfeProduct);

            DataFieldString dfsPartner = new DataFieldString() { FieldName = OfferService.FieldNamePartnerName, Caption = "Поставщик" };
            res.Add(dfsPartner);


            return res;
        }

        public object GetValue(DataField df, int rowIndex)
        {
            // Field names are checked in turn; a column that matches none of them yields null.
            if (df.FieldName.Equals(OfferService.FieldNameRowID))
            {
                return this[rowIndex].OfferRow.GetRowID();
            }
            if (df.FieldName.Equals(OfferService.FieldNameNativeID))
            {
                return this[rowIndex].OfferRow.NativeID;
            }
            if (df.FieldName.Equals(OfferService.FieldNameNativeName))
            {
                return this[rowIndex].OfferRow.NativeName;
            }
            if (df.FieldName.Equals(DEFINER_ID))
            {
                return this[rowIndex].DefinerID;
            }
            if (df.FieldName.Equals(OfferService.FieldNameBarCode))
            {
                return this[rowIndex].OfferRow.BarCode;
            }
            if (df.FieldName.Equals(OfferService.FieldNameProductName))
            {
                // Shows the name of the row's current ProductID, while the SUPPOSED_PRODUCT_ID
                // column shows the item's proposed code.
                return OfferService.SericeProduct.GetProductName(this[rowIndex].OfferRow.ProductID, null);
            }
            if (df.FieldName.Equals(OfferService.FieldNamePartnerName))
            {
                return this[rowIndex].OfferRow.Document.PartnerName;
            }
            if (df.FieldName.Equals(SUPPOSED_PRODUCT_ID))
            {
                return this[rowIndex].ProductID; 
            }
            return null;
        }

        /// <summary>
        /// Out-of-range indexes return null here, whereas GetValue and GetContext index the list
        /// directly.
        /// </summary>
        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Count)
            {
                return null;
            }
            return this[rowIndex];
        }
        public event EventHandler ObjectsListChanged;
        /// <summary>
        /// Запуск процедуры определения для набора строк
        /// </summary>
        /// <param name="rows">Обрабатываемые строки</param>
        /// <param name="definer">Определитель</param>
        /// <param name="appManager">API для вывода процесса</param>
        public void DefineOfferRows(IOfferRow[] rows, IAutoDefineComponent definer, GingerAppManager appManager = null)
        {

            if(appManager != null)
            {
                // The progress total is the full row count, although skipped rows do not advance
                // the step.
                appManager.SendProgressStart("Поиск", rows.Length, false);
            }

            int cnt = 0;
            foreach (var row in rows)
            {
                // Rows that already have an item are skipped without being counted, so the final
                // step can stay below rows.Length.
                if (Exists(row))
                {
                    continue;
                }
                // A false result alone moves on to the next row; only false together with Stop
                // ends the loop. Items are appended by the definer itself.
                if (!definer.DefineOffer(row, this) && definer.Stop)
                {
                    break;
                }
                cnt ++;
                if (appManager != null)
                {
                    appManager.SendProgressStep(cnt);
                }
            }
            ObjectsListChanged?.Invoke(this, new EventArgs());
            // ReleaseData also runs after a break, so caches such as loaded tables last for one
            // call only.
            definer.ReleaseData();
            if (appManager != null)
            {
                appManager.SendProgressEnd();
            }

        }
        /// <summary>
        /// These methods hide the List methods with new, so calls made through a
        /// List&lt;AutoDefineItem&gt; reference do not raise ObjectsListChanged.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        public void WriteDefinition()
        {
            // Removal is deferred to a separate list, because removing items while enumerating
            // this list would throw.
            List<AutoDefineItem> toRemove = new List<AutoDefineItem>();
            foreach (var item in this)
            {
                // Items whose write returns false stay in the list.
                if (item.WriteDefinition())
                {
                    toRemove.Add(item);
                }
            }
            foreach (var item in toRemove)
            {
                Remove(item);
            }

            ObjectsListChanged?.Invoke(this, new EventArgs()); 
        }

        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs()); 
        }

        public IGingerValuesContext GetContext(int rowIndex)
        {
            return this[rowIndex].OfferRow.GetContext(); 
        }

        public void Release()
        {
        }
    }
}
