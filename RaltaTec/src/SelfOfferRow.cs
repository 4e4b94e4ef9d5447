/*
 * Models one product row of the seller's own price list: its identity, purchase price (SelfPrice)
 * and computed sale price (Price), plus the supplier offers matched to it. Each row may belong to
 * a SelfOfferRowList, whose SuspiciouseDictionary is filled by price checkers; TestFail and
 * GetSuspectCheckerConfigID read that dictionary back. RecalcOutputPrice must run before Price,
 * GetContext or the IProductOffer members reflect current averages and exchange rate. GetValue
 * serves data-bound consumers, using reflection or fixed field names. Lexems holds the split words
 * of the name, which the checkers use to find related rows.
 */
using System;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;
using System.Runtime.CompilerServices;
using System.Reflection;
using OfficeOpenXml;

namespace RaltaTec
{
    public class SelfOfferRow : IGingerData, IProductOffer
    {
        /// <summary>
        /// Код записи в БД
        /// </summary>
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Код записи")]
        [PropertyDescription("Код записи в БД")]
        public int RowID { get; set; }
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Код")]
        [PropertyDescription("Внутренний код номенклатуры")]
        public string ProductID { get; set; }
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Группа")]
        [PropertyDescription("Номенклатурная группа")]
        public string GroupName { get; set; }
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Название")]
        [PropertyDescription("Название номенклатуры")]
        public string ProductName { get; set; }
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Закупка")]
        [PropertyDescription("Цена своего товара или товара поставщика")]
        public decimal SelfPrice { get; set; }
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Цена")]
        [PropertyDescription("Расчетная продажная цена")]
        public decimal Price { get; set; }
        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Свой")]
        [PropertyDescription("Номенклатурная позиция в списке своего товара")]
        public bool FixedPrice { get; set; }

        [PropertyIsDataFieldAttribute]
        [PropertyDisplayNameAttribute("Предложения")]
        [PropertyDescription("Количество предложений на товар от выбранных поставщиков")]
        public int OffersCount
        {
            get
            {
                return AvailableOffersList.Count;
            }
        }

        [PropertyIsDataFieldAttribute]
        [PropertyVisibleAttribute(false)]
        [PropertyDisplayNameAttribute("Ошибки тестирования")]
        [PropertyDescription("Есть ли ошибки при прохождении последнего теста")]
        public bool TestFail
        {
            get
            {
                return GetTestFailed();
            }
        }
        /// <summary>
        /// True only when the owner list exists and holds at least one suspicion entry for this
        /// exact row; a row with no owner is never flagged.
        /// </summary>
        private bool GetTestFailed()
        {
            if (OwnerList == null)
            {
                return false;
            }
            if (OwnerList.SuspiciouseDictionary.ContainsKey(this) && OwnerList.SuspiciouseDictionary[this].Count>0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the checker config ID of the first recorded suspicion for this row, so 0 means
        /// both "no owner" and "nothing suspicious".
        /// </summary>
        public int GetSuspectCheckerConfigID()
        {
            if (OwnerList == null)
            {
                return 0;
            }
            if (OwnerList.SuspiciouseDictionary.ContainsKey(this) && OwnerList.SuspiciouseDictionary[this].Count > 0)
            {
                return OwnerList.SuspiciouseDictionary[this][0].CheckerConfigID;
            }
            return 0;
        }

        [PropertyVisibleAttribute(false)]
        public string BarCode { get; set; }
        [PropertyVisibleAttribute(false)]
        public string Comment { get; set; }
        [PropertyVisibleAttribute(false)]
        public IOfferRow SelectedOffer { get; set; }
        [PropertyVisibleAttribute(false)]
        public bool IsAdded { get; set; }
        [PropertyVisibleAttribute(false)]
        public SelfOfferRowList OwnerList { get; internal set; }

        /// <summary>
        /// Starts as an empty array, so checkers that loop over Lexems see no words rather than
        /// null until a value is assigned.
        /// </summary>
        private string[] _lexems = new string[0];
        [PropertyVisibleAttribute(false)]
        public string[] Lexems { get { return _lexems; } set { _lexems = value; } }

        /// <summary>
        /// Public list field; OffersCount counts it live, so nothing else needs updating when
        /// offers are added.
        /// </summary>
        [PropertyVisibleAttribute(false)]
        public List<IOfferRow> AvailableOffersList = new List<IOfferRow>();


        /// <summary>
        /// The owner may be null; TestFail then reads false and GetSuspectCheckerConfigID reads 0.
        /// </summary>
        public SelfOfferRow(SelfOfferRowList owner)
        {
            OwnerList = owner;
        }

        /// <summary>
        /// Carries ProductID and the current Price under the OfferServiceBase keys, so call
        /// RecalcOutputPrice first if the price must reflect current averages.
        /// </summary>
        public GingerContext GetContext()
        {
            GingerContext c = new GingerContext();
            c.Add(OfferServiceBase.DN_PRODUCT_ID, ProductID);
            c.Add(OfferServiceBase.DN_PRICE, Price);
            return c;
        }

        /// <summary>
        /// Price comes from averageList.Calculate(SelfPrice) and, when exRate is non-zero, is
        /// multiplied by it and rounded to 2 decimals. Example: a calculated 12.345 at rate 2 gives
        /// 24.69. A rate of 0 leaves the calculated price unconverted.
        /// </summary>
        public void RecalcOutputPrice(SelfOfferAverageList averageList, decimal exRate)
        {
            Price = averageList.Calculate(SelfPrice);
            if (exRate != 0)
            {
                Price = decimal.Round(Price * exRate, 2);
            }
        }

        /// <summary>
        /// Null, empty, whitespace or exactly "0" count as undefined; "00" or " 0" would count as
        /// defined.
        /// </summary>
        public bool IsDefined()
        {
            if (string.IsNullOrWhiteSpace(ProductID))
            {
                return false;
            }
            if (ProductID.Equals("0"))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// For DataMatchesTypeSelectedField with a resolvable property, the value is read by
        /// reflection. Otherwise, including when that property cannot be resolved, FieldName is
        /// matched case-sensitively against seven property names, and any other name yields null.
        /// </summary>
        public object GetValue(DataField df)
        {
            if (df.DefinitionType == DataFieldDefineType.DataMatchesTypeSelectedField)
            {
                PropertyInfo pi = df.GetPropertyInfo();
                if (pi != null)
                {
                    return pi.GetValue(this);
                }
            }
            if (df.FieldName.Equals("ProductID"))
            {
                return ProductID;
            }
            if (df.FieldName.Equals("GroupName"))
            {
                return GroupName;
            }
            if (df.FieldName.Equals("ProductName"))
            {
                return ProductName;
            }
            if (df.FieldName.Equals("SelfPrice"))
            {
                return SelfPrice;
            }
            if (df.FieldName.Equals("Price"))
            {
                return Price;
            }
            if (df.FieldName.Equals("FixedPrice"))
            {
                return FixedPrice;
            }
            if (df.FieldName.Equals("OffersCount"))
            {
                return OffersCount;
            }

            return null;
        }

        /// <summary>
        /// The three IProductOffer members map straight to ProductID, ProductName and Price.
        /// </summary>
        [PropertyVisibleAttribute(false)]
        public object ProductOfferID
        {
            get
            {
                return ProductID;
            }
        }

        [PropertyVisibleAttribute(false)]
        public string ProductOfferName
        {
            get
            {
                return ProductName;
            }
        }

        [PropertyVisibleAttribute(false)]
        public decimal ProductOfferPrice
        {
            get
            {
                return Price;
            }
        }
    }
}
