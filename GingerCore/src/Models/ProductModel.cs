/*
 * A product record with ID, name, stock and sale price that can be read both as a generic item and
 * by field name. As an item, ItemID and ItemName map to ProductID and ProductName. Equality and
 * hashing use only ProductID, so two instances with the same ID count as one in sets and
 * dictionaries, whatever their other fields hold.
 */
using System;
using System.Runtime.CompilerServices;

namespace GingerCore.Models
{
    public class ProductModel : IProductModel, IGingerItem
    {
        /// <summary>
        /// Идентификатор товара
        /// </summary>
        [PropertyIsKey]
        public int ProductID { get; set; }
        /// <summary>
        /// Наименование товара
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// Остаток на складе
        /// </summary>
        public Decimal Stor { get; set; }
        /// <summary>
        /// Цена продажи
        /// </summary>
        public Decimal SalePrice { get; set; }
        #region IGingerItem

        public long ItemID
        {
            get
            {
                return ProductID;
            }
        }

        public string ItemName
        {
            get
            {
                return ProductName;
            }
        }
        public IGingerItemsCollection Collection
        {
            get;
            set;
        }
        public IDataController Controller
        {
            get;
            set;
        }
        #endregion

        #region GingrData
        public object GetValue(DataField df)
        {
            if (df == null) return null;

            // Names match exactly and case-sensitively; any other field name returns null, and
            // numeric values come back boxed.
            switch (df.FieldName)
            {
                case "ProductID":
                    {
                        return ProductID;
                    }
                case "ProductName":
                    {
                        return ProductName;
                    }
                case "Stor":
                    {
                        return Stor;
                    }
                case "SalePrice":
                    {
                        return SalePrice;
                    }
            }
            return null;
        }
        /// <summary>
        /// Derived instances pass the as-cast, so one with the same ID equals this object.
        /// </summary>
        public override bool Equals(object obj)
        {
            ProductModel p = obj as ProductModel;
            if (p == null)
                return false;

            return ProductID.Equals(p.ProductID);
        }
        public override int GetHashCode()
        {
            // The int ID is its own hash, which stays consistent with Equals because equal IDs
            // give equal hashes.
            return ProductID;
        }

        /// <summary>
        /// Same lookup as GetValue(DataField) but by plain name; unknown names, and null, fall
        /// through and return null.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ProductID":
                    {
                        return ProductID;
                    }
                case "ProductName":
                    {
                        return ProductName;
                    }
                case "Stor":
                    {
                        return Stor;
                    }
                case "SalePrice":
                    {
                        return SalePrice;
                    }
            }
            return null;
        }
        #endregion

    }

}
