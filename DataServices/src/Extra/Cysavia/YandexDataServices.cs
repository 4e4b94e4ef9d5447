/*
 * Compares Yandex Market orders with Yandex report totals. Each YandexOrderInfo takes its Yandex
 * total, looked up by id_yan, and its commission percent from the owning YandexOrderInfoList, and
 * from these derives the expected amount and the percentage gap. Each order also builds a
 * YandexOrderPaymentList of YandexPaymentInfo lines on first access and can print those lines as
 * text. Until SetOwner is called the Yandex total reads 0 and no commission is deducted.
 */
using GingerCore;
using OfficeOpenXml.Packaging.Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DataServices.Extra.Cysavia
{
    
    #region Items

    public class YandexOrderInfo : IGingerData 
    {
        /// <summary>
        /// Set through SetOwner. It supplies the Yandex totals, the commission percent and the app
        /// manager.
        /// </summary>
        private YandexOrderInfoList _ownerList = null;
        /// <summary>
        /// Created on first access by getPaymentList and never replaced afterwards.
        /// </summary>
        private YandexOrderPaymentList _paymentsList = null;

        private decimal getYanSumma()
        {
            if(_ownerList == null)
                return decimal.Zero;

            return _ownerList.GetYanSum(id_yan);
        }

        /// <summary>
        /// Site amount minus the owner's commission: summa 1000 with YandexPercent 3 gives 1000 *
        /// 97 / 100 = 970. Without an owner the full summa is used.
        /// </summary>
        private decimal getCheckSumma()
        {
            if(_ownerList == null)
                return this.summa;

            return (this.summa * (decimal)(100 - _ownerList.YandexPercent)) / 100;
        }

        /// <summary>
        /// Percentage shortfall of the Yandex total against the check amount, truncated toward
        /// zero: a Yandex total of 950 against a check amount of 970 gives (1 - 0.9794) * 100 =
        /// 2.06, returned as 2. A zero summa returns 100, and a Yandex total above the check amount
        /// gives a negative value.
        /// </summary>
        private int getDiscrepancy()
        {
            if(summa == 0)
                return 100;

            decimal checkSumma = getCheckSumma();

            return (int)((1.0m - (getYanSumma() / checkSumma)) * 100);
        }

        /// <summary>
        /// Creates the list only once. The list keeps the DataFieldSet built with the app manager
        /// available at that moment, so first access before SetOwner builds it with a null app
        /// manager.
        /// </summary>
        private YandexOrderPaymentList getPaymentList()
        {
            if(this._paymentsList == null)
                this._paymentsList = new YandexOrderPaymentList(this);
            return this._paymentsList;
        }



        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldBool))]
        [PropertyDisplayName("")]
        [PropertyDescription("Выбрать для подтверждения")]
        public bool selected { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldLong))]
        [PropertyDisplayName("Код Яндекса")]
        [PropertyDescription("Код заказа на яндекс маркете")]
        public long id_yan { get; set; }

        [PropertyIsKey]
        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldInteger))]
        [PropertyDisplayName("Код Сайта")]
        [PropertyDescription("Код заказа на сайте")]
        public int id_zak { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма заказа")]
        [PropertyDescription("Суииа заказа")]
        public decimal summa {get;set;}

        /// <summary>
        /// Computed from the owner on each read. With no setter, the Yandex total can change only
        /// through the owner list.
        /// </summary>
        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма Яндекса")]
        [PropertyDescription("Итоговая сумма из отчета Яндекса")]
        public decimal yan_summa {get { return getYanSumma(); }}

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма сверки")]
        [PropertyDescription("Сумма заказа с учетом комиссии")]
        public decimal check_summa { get { return this.getCheckSumma(); } }
        
        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Разница %")]
        [PropertyDescription("Разница между суммой сверки и суммой Яндекса в процентах")]
        public int check_discrepancy { get { return getDiscrepancy(); } }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDateTime))]
        [PropertyDisplayName("Дата")]
        [PropertyDescription("Дата заказа на сайте")]
        public DateTime date {get;set;}


        [PropertyVisible(false)]
        public YandexOrderPaymentList PaymentList { get { return getPaymentList(); } }

        /// <summary>
        /// Names are compared case-sensitively. PaymentList and any unknown name return null.
        /// </summary>
        public object GetValue(DataField df)
        {
            if(df.FieldName.Equals("id_yan")) return this.id_yan;
            if(df.FieldName.Equals("id_zak")) return this.id_zak;
            if(df.FieldName.Equals("summa")) return this.summa;
            if(df.FieldName.Equals("yan_summa")) return this.yan_summa;
            if(df.FieldName.Equals("date")) return this.date;
            if(df.FieldName.Equals("selected")) return this.selected;
            if(df.FieldName.Equals("check_summa")) return this.check_summa;
            if(df.FieldName.Equals("check_discrepancy")) return this.check_discrepancy;
            return null;
        }

        internal void SetOwner(YandexOrderInfoList list)
        {
            this._ownerList = list;
        }

        internal GingerAppManager GetAppManager()
        {
            if(_ownerList == null)
                return null;

            return _ownerList.AppManager;
        }

        /// <summary>
        /// Gives one line per payment joined by CRLF with no trailing newline, or an empty string
        /// when there are no payments. The loop condition calls getPaymentList first, so
        /// _paymentsList is not null by the time it is indexed.
        /// </summary>
        public string GetInfoString()
        {
            StringBuilder builder = new StringBuilder();
            for(int i = 0; i < this.getPaymentList().Count; i++)
            {
                if(builder.Length > 0)
                    builder.Append("\r\n");
                builder.Append(this._paymentsList[i].GetInfoString());
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// One transaction line attached to an order, holding type and detail text, an amount and an
    /// optional date.
    /// </summary>
    public class YandexPaymentInfo : IGingerData
    {
        private YandexOrderInfo _parentOrder = null;     

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldString))]
        [PropertyDisplayName("Тип платежа")]
        [PropertyDescription("Источник транзакции")]
        public string PayType { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldString))]
        [PropertyDisplayName("Название")]
        [PropertyDescription("Название товара")]
        public string PayDetail { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма")]
        [PropertyDescription("Сумма транзакции")]
        public decimal PaySum { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDateTime))]
        [PropertyDisplayName("Дата")]
        [PropertyDescription("Дата транзакции")]
        public DateTime? PayDate { get; set; }

        /// <summary>
        /// PayDate stays null when the date value does not parse as a date under the current
        /// culture.
        /// </summary>
        public YandexPaymentInfo(YandexOrderInfo owner, object payType, object payDetail, decimal paySum, object payDate)
        {
            this._parentOrder = owner;
            this.PayType = ValueUtils.ValueToString(payType);
            this.PayDetail = ValueUtils.ValueToString(payDetail);
            this.PaySum = paySum;
            DateTime payDateTime;
            if(DateTime.TryParse(ValueUtils.ValueToString(payDate), out payDateTime))
                this.PayDate = payDateTime;

        }

        /// <summary>
        /// Tab-separated line: the amount in the '### ### ##0.00' pattern, then the type with the
        /// detail in parentheses, then the short date in the current culture, or nothing when
        /// PayDate is null.
        /// </summary>
        public string GetInfoString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.PaySum.ToString("### ### ##0.00"));
            builder.Append("\t");
            builder.Append(this.PayType);
            builder.Append(" (");
            builder.Append(this.PayDetail);
            builder.Append(") ");
            builder.Append("\t");
            builder.Append(this.PayDate?.ToShortDateString());

            return builder.ToString();
        }

        public object GetValue(DataField df)
        {
            if(df.FieldName.Equals("PayType")) return this.PayType;
            if(df.FieldName.Equals("PayDetail")) return this.PayDetail;
            if(df.FieldName.Equals("PaySum")) return this.PaySum;
            if(df.FieldName.Equals("PayDate")) return this.PayDate;

            return null;
        }
    }

    #endregion

    #region Списки

    /// <summary>
    /// Payment lines of one order. Its field set is built in the constructor from the
    /// YandexPaymentInfo attributes, using the owner's app manager.
    /// </summary>
    public class YandexOrderPaymentList : List<YandexPaymentInfo>, IGingerDataList
    {
        public DataFieldSet DataFields { get; }
        public YandexOrderPaymentList(YandexOrderInfo ownerInfo)
        {
            this.DataFields = new DataFieldSet(ownerInfo.GetAppManager());
            this.DataFields.RetrieveType(GetItemsType());
        }

        public Type GetItemsType() => typeof(YandexPaymentInfo);

        /// <summary>
        /// The boxed List enumerator is cast to IEnumerator&lt;IGingerData&gt;. This works through
        /// interface covariance because YandexPaymentInfo is a reference type that implements
        /// IGingerData.
        /// </summary>
        IEnumerator<IGingerData> IEnumerable<IGingerData>.GetEnumerator()
        {
            return (IEnumerator<IGingerData>)GetEnumerator();
        }
    }
    #endregion
}
