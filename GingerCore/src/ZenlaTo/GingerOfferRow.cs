/*
 * Holds one offer row of a GingerOfferDataList: typed properties for the four required fields,
 * plus a dictionary for any other field. GetValue and SetValue route a DataField by comparing it
 * with the owner's resolved field objects, so the owner must have passed SetAppManager first.
 * Price and SalePrice are not stored; they are computed on every read through the owner's
 * Document.
 */
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.ZenlaTo
{
    public class GingerOfferRow : IGingerDataObject, IGingerOfferRow
    {
        /// <summary>
        /// Владелец
        /// </summary>
        GingerOfferDataList _owner;

        /// <summary>
        /// Values of configured fields that match none of the owner's typed or computed fields,
        /// keyed by field object.
        /// </summary>
        internal Dictionary<DataField, object> OtherValuesDict = new Dictionary<DataField, object>();

        public int RowID
        {
            get;
            internal set;
        }
        

        public string NativeID
        {
            get;
            internal set;
        }

        public string NativeName
        {
            get;
            internal set;
        }

        public decimal NativePrice
        {
            get;
            internal set;
        }
        
        public string BarCode
        {
            get;
            internal set;
        }
        
        /// <summary>
        /// Converts NativePrice through the document's exchange rate; SalePrice then applies the
        /// markup to this converted price, not to NativePrice.
        /// </summary>
        private decimal GetPrice()
        {
            return _owner.Document.GetComparingPrice(NativePrice);
        }

        public decimal Price
        {
            get
            {
                return GetPrice();
            }
        }

        private decimal GetSalePrice()
        {
            return _owner.Document.GetSalePrice(GetPrice());
        }

        public decimal SalePrice
        {
            get
            {
                return GetSalePrice();
            }
        }
        

        public int ProductID
        {
            get;
            internal set;
        }
        
        public DataFieldSet DataFields
        {
            get
            {
                return _owner.DataFields;
            }
        }

        public string Comment
        {
            get;
            internal set;
        }

        internal GingerOfferRow(GingerOfferDataList owner)
        {
            _owner = owner;
        }
        
        /// <summary>
        /// Checks the typed fields first, then the computed prices, then the stored extra values; a
        /// field that was never set gives null.
        /// </summary>
        public object GetValue(DataField df)
        {
            if (df.Equals(_owner.FieldRowID))
            {
                return this.RowID;
            }
            if (df.Equals(_owner.FieldNativeName))
            {
                return this.NativeName;
            }
            if (df.Equals(_owner.FieldNativePrice))
            {
                return this.NativePrice;
            }
            if (df.Equals(_owner.FieldProductID))
            {
                return this.ProductID;
            }
            if (df.Equals(_owner.FieldBasePrice))
            {
                return this.Price;
            }
            if (df.Equals(_owner.FieldSalePrice))
            {
                return SalePrice;
            }
            if (OtherValuesDict.ContainsKey(df))
            {
                return OtherValuesDict[df];
            }
            return null;
        }

        /// <summary>
        /// RowID, NativePrice and ProductID use 0 as the fallback passed to the converters. Values
        /// for the computed price fields are discarded; any other field is stored, replacing an
        /// earlier value.
        /// </summary>
        public void SetValue(DataField df, object value)
        {
            if (df.Equals(_owner.FieldRowID))
            {
                RowID = ValueUtils.ValueAsInteger(value, 0);
                return;
            }
            if (df.Equals(_owner.FieldNativeName))
            {
                NativeName = ValueUtils.ValueToString(value);
                return;
            }
            if (df.Equals(_owner.FieldNativePrice))
            {
                NativePrice = ValueUtils.ValueAsDecimal(value, 0);
                return;
            }
            if (df.Equals(_owner.FieldProductID))
            {
                ProductID = ValueUtils.ValueAsInteger(value, 0);
                return;
            }

            if (df.Equals(_owner.FieldBasePrice))
            {
                return;
            }

            if (df.Equals(_owner.FieldSalePrice))
            {
                return;
            }
            
            if(OtherValuesDict.ContainsKey(df))
            {
                OtherValuesDict[df] = value;
            }
            else
            {
                OtherValuesDict.Add(df, value);
            }
        }

        /// <summary>
        /// The owner's loaders keep only rows with a non-blank NativeName.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(NativeName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a context with one entry per owner field, keyed by the field's ContextName, with
        /// the computed prices included.
        /// </summary>
        public IGingerValuesContext GetContext()
        {
            GingerContext ret = new GingerContext();
            foreach (DataField df in this.DataFields)
            {
                ret.Add(df.ContextName, GetValue(df));
            }
            return ret;
        }

        /// <summary>
        /// Sets only the keys the owner's field set recognises and ignores the rest; SetValue also
        /// drops values for the computed price fields.
        /// </summary>
        public void SetContext(IGingerValuesContext context)
        {
            foreach (string key in context.Keys)
            {
                if (DataFields.Contains(key))
                {
                    SetValue(DataFields.Find(key), context[key]);
                }
            }
        }
    }
}
