using System;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Объект в предложении
    /// </summary>
    public partial class GingerOfferRowDataObject : GingerDataObjectBase, IOfferRow
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner"></param>
        public GingerOfferRowDataObject(OfferRowsCollectionDataList owner)
        {
            _owner = owner;
        }

        int _rowID;
        OfferRowsCollectionDataList _owner;

        /// <summary>
        /// Задает получение определения товара
        /// </summary>
        private bool GetIsDefined() { return _productID != 0; }

        /// <summary>
        /// Надо получить стоимость
        /// </summary>
        private decimal GetComparingPrice() { return Document.GetPrice(this); }
        /// <summary>
        /// Надо получить стоимость по акции
        /// </summary>
        private decimal GetSalePrice() { return Document.GetSalePrice(this); }

        /// <summary>
        /// Надо получить заказанное
        /// </summary>
        private decimal GetOrderQuantity() { return Document.GetOrdered(this); }

        /// <summary>
        /// Задает заказанное количество
        /// </summary>
        /// <param name="value"></param>
        private void SetOrdered(decimal value) { Document.SetOrdered(this, value); }

        /// <summary>
        /// Задает исходное наименование
        /// </summary>
        /// <param name="value"></param>
        public void SetNativeName(string value)
        {
            _nativeName = value;
        }

        /// <summary>
        /// Задает исходную цену
        /// </summary>
        /// <param name="value"></param>
        public void SetNativePrice(decimal value)
        {
            _nativePrice = value;
        }

        /// <summary>
        /// Задает идентификатор товара
        /// </summary>
        /// <param name="value"></param>
        public void SetProductID(int value)
        {
            _productID = value;
        }

        private string GetNativeName() { return _nativeName; }

        private decimal GetNativePrice() { return _nativePrice; }

        private int GetProductID() { return _productID; }


        string _nativeName;
        decimal _nativePrice;
        int _productID;

        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(_nativeName))
                return false;
            if (_nativePrice == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Изменяет идентификатор товара установленный из формы определителя
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="definer"></param>
        public void SetProductFromDefiner(object productID, IDefineVocabulary definer)
        {
            SetDefineProduct(productID);
        }

        public bool SetDefineProduct(object productID)
        {
            var f = _owner.DataFields.Find(Document.Service.FieldNameProductID);
            if (f == null)
                return false;
            if (!f.Editor.Execute(productID, GetContext()))
                return false;
            SetProductID(ValueUtils.ValueAsInteger(productID, 0));
            return true;
        }

        /// <summary>
        /// Надо получить лексемы из наименования
        /// </summary>
        public string[] GetLexems(bool leaveCombinated = true)
        {
            return Document.GetParser().Split(NativeName, leaveCombinated);
        }

        public string[] GetLexemsProductName(bool leaveCombinated = true)
        {
            return Document.GetParser().Split(GetProductName(), leaveCombinated);
        }

        /// <summary>
        /// Задает получение строкового значения поля
        /// </summary>
        /// <param name="mappingFieldID"></param>
        /// <returns></returns>
        public string GetStringValue(int mappingFieldID)
        {
            switch (mappingFieldID)
            {
                case -1000: return this.GetNativeName();
                case -1001: return NativeID;
                case -1002: return NativePrice.ToString();
                case -1003: return BarCode;
                case -1004: return Price.ToString();
                case -1005: return Comment;
            }

            return string.Empty;
        }

        /// <summary>
        /// Задает получение набора строковых значений по полям
        /// </summary>
        /// <param name="mappingFieldIDArray"></param>
        /// <returns></returns>
        public string[] GetStringValues(int[] mappingFieldIDArray)
        {
            var res = new string[mappingFieldIDArray.Length];
            for (int i = 0; i < mappingFieldIDArray.Length; i++)
                res[i] = this.GetStringValue(mappingFieldIDArray[i]);
            return res;
        }

        /// <summary>
        /// Задает установку значения поля
        /// </summary>
        /// <param name="df"></param>
        /// <param name="value"></param>
        public override void SetValue(DataField df, object value)
        {
            if (!df.IsInEdit)
                return;
            if (!df.Editor.Execute(value, GetContext()))
                return;
            SetReadingValue(df, value);
        }

        /// <summary>
        /// Выполняет загрузку выбранного из файла значения
        /// </summary>
        /// <param name="df"></param>
        /// <param name="value"></param>
        internal void SetReadingValue(DataField df, object value)
        {
            if (df.FieldName.Equals(Document.Service.FieldNameNativeName))
                _nativeName = value.ToString();
            else if (df.FieldName.Equals(Document.Service.FieldNameNativePrice))
            {
                _nativePrice = value.ValueAsDecimal(0);
            }
            else if (df.FieldName.Equals(Document.Service.FieldNameProductID))
                _productID = value.ValueAsInteger(0);
            else
                base.SetValue(df, value);
        }

        /// <summary>
        /// Задает получение значения
        /// </summary>
        /// <param name="df"></param>
        /// <returns></returns>
        public override object GetValue(DataField df)
        {
            if (df.FieldName.Equals(Document.Service.FieldNameNativeName))
                return _nativeName;
            if (df.FieldName.Equals(Document.Service.FieldNameNativePrice))
                return _nativePrice;
            if (df.FieldName.Equals(Document.Service.FieldNameProductID))
                return _productID;
            return base.GetValue(df);
        }

        /// <summary>
        /// Требуется получить поле команды, которая будет вызвана при определении товара (ГРЯЗНО!!!)
        /// </summary>
        public int DefineProductCommandID { get; set; }

        /// <summary>
        /// Задает код исходных данных
        /// </summary>
        public string NativeID
        {
            get { return ValueUtils.ValueToString(GetValue(Document.Service.FieldNameNativeID)); }
        }

        /// <summary>
        /// Задает исходное наименование
        /// </summary>
        public string NativeName
        {
            get { return GetNativeName(); }
        }

        /// <summary>
        /// Задает штриход код
        /// </summary>
        public string BarCode
        {
            get { return ValueUtils.ValueToString(GetValue(Document.Service.FieldNameBarCode)); }
        }

        /// <summary>
        /// Задает исходную цену
        /// </summary>
        public decimal NativePrice
        {
            get { return GetNativePrice(); }
            set { SetNativePrice(value); }
        }

        /// <summary>
        /// Задает стоимость товара
        /// </summary>
        public decimal Price
        {
            get { return GetComparingPrice(); }
        }

        /// <summary>
        /// Задает цену по акции
        /// </summary>
        public decimal SalePrice
        {
            get { return GetSalePrice(); }
        }

        /// <summary>
        /// Задает параметры заказа
        /// </summary>
        public decimal OrderQuantaty
        {
            get { return GetOrderQuantity(); }
            set { SetOrdered(value); }
        }

        /// <summary>
        /// Надо получить комментарий
        /// </summary>
        public string Comment
        {
            get { return ValueUtils.ValueToString(GetValue(Document.Service.FieldNameComment)); }
        }

        /// <summary>
        /// Задает идентификатор товара
        /// </summary>
        public object ProductID
        {
            get { return GetProductID(); }
        }

        /// <summary>
        /// Задает блокирующее состояние
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Задает получение определения объекта
        /// </summary>
        public bool Defined { get { return GetIsDefined(); } }

        /// <summary>
        /// Задает получение состояния игнорирования
        /// </summary>
        public bool Ignored { get { return false; } }

        /// <summary>
        /// Задает получение состояния новой позиции
        /// </summary>
        public bool IsNew
        {
            get { return ValueUtils.ValueAsBool(GetValue(Document.Service.FieldNameIsNew), false); }
        }

        /// <summary>
        /// Задает получение индекса исходной строки
        /// </summary>
        public int SourceRowIndex
        {
            get { return ValueUtils.ValueAsInteger(GetValue(Document.Service.FieldNameSourceRowIndex), -1); }
        }

        /// <summary>
        /// Задает получение индекса исходной таблицы
        /// </summary>
        public int SourceTableIndex
        {
            get { return ValueUtils.ValueAsInteger(GetValue(Document.Service.FieldNameSourceTableIndex), -1); }
        }

        /// <summary>
        /// Задает владелец-документ
        /// </summary>
        public IOfferDocument Document
        {
            get { return _owner.Document; }
        }

        /// <summary>
        /// Задает код поля данных объекта
        /// </summary>
        public override DataFieldSet DataFields { get { return _owner.DataFields; } }

        /// <summary>
        /// Задает имя элемента
        /// </summary>
        public string ItemName { get { return NativeName; } }

        /// <summary>
        /// Задает контроллер данных
        /// </summary>
        public IDataController Controller
        {
            get
            {
                return _owner;
            }
            set
            {
            }
        }

        /// <summary>
        /// Задает коллекцию объектов
        /// </summary>
        public IGingerItemsCollection Collection { get { return _owner; } set { } }

        /// <summary>
        /// Получить наименование товара
        /// </summary>
        /// <returns></returns>
        public string GetProductName()
        {
            var f = _owner.DataFields.Find(Document.Service.FieldNameProductID);
            if (f == null)
                return string.Empty;
            return f.GetDisplayValue(_productID);
        }

        /// <summary>
        /// Получить код строки
        /// </summary>
        /// <returns></returns>
        public int GetRowID()
        {
            return _rowID;
        }

        /// <summary>
        /// Установить код строки
        /// </summary>
        /// <param name="value"></param>
        public void SetRowID(int value)
        {
            _rowID = value;
        }

        /// <summary>
        /// Задает идентификатор объекта
        /// </summary>
        public long ItemID
        {
            get { return GetRowID(); }
        }



        #region IOfferRow Members

        /// <summary>
        /// Дата ввода
        /// </summary>
        public DateTime InputDate { get; set; }

        /// <summary>
        /// Игнорирование не поддерживается (Ignored всегда false)
        /// </summary>
        public bool SetIgnored(bool value)
        {
            return false;
        }

        /// <summary>
        /// Значение поля по коду сопоставления
        /// </summary>
        public object GetValue(int mappingFieldID)
        {
            switch (mappingFieldID)
            {
                case -1000: return NativeName;
                case -1001: return NativeID;
                case -1002: return NativePrice;
                case -1003: return BarCode;
                case -1004: return Price;
                case -1005: return Comment;
                case -3000: return ProductID;
            }
            return null;
        }

        public object[] GetValues(int[] mappingFieldIDArray)
        {
            object[] res = new object[mappingFieldIDArray.Length];
            for (int i = 0; i < mappingFieldIDArray.Length; i++)
                res[i] = GetValue(mappingFieldIDArray[i]);
            return res;
        }

        public object[] GetValues(string[] dataProperties)
        {
            object[] res = new object[dataProperties.Length];
            for (int i = 0; i < dataProperties.Length; i++)
                res[i] = base.GetValue(dataProperties[i]);
            return res;
        }

        public string GetSerializeString(System.Collections.Generic.List<int> mappingFieldIDList, char splitter)
        {
            string[] values = GetStringValues(mappingFieldIDList.ToArray());
            for (int i = 0; i < values.Length; i++)
                values[i] = (values[i] ?? string.Empty).Replace(splitter, ' ').Replace('\r', ' ').Replace('\n', ' ');
            return string.Join(splitter.ToString(), values);
        }

        public bool ContainsString(string pattern, int[] mappingFieldIDArray)
        {
            foreach (string s in GetStringValues(mappingFieldIDArray))
            {
                if (!string.IsNullOrEmpty(s) && s.IndexOf(pattern, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        GingerContext IOfferRow.GetContext()
        {
            return new GingerContext(base.GetContext());
        }

        object IGingerItem.GetValue(string propertyName)
        {
            return base.GetValue(propertyName);
        }

        #endregion
    }
}
