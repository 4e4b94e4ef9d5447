/*
 * Base for one offer row, where subclasses supply the actual storage through abstract and virtual
 * getters. The row reaches its document through the owning OfferRowsCollection, and through the
 * document it reaches the service, order manager, parser and configured field names. Values can be
 * read by numeric mapping ID, by data property name, by DataField name, or as a whole context.
 * Negative IDs select built-in values and other IDs read _additionalValues. Price is NativePrice
 * times the document's PriceFactor, rounded to two places. Setting OrderQuantaty writes through
 * the order manager and then marks the row as ordered on the service.
 */
using System;
using System.Collections.Generic;
using GingerCore;

namespace RaltaTec {
    /// <summary>
    /// Subclasses must supply the ID, name, barcode, native price, comment, product ID setter,
    /// source indices, validity and the ignored flag. Every other member has a default here or is
    /// overridable.
    /// </summary>
    public abstract class OfferRowBase : IOfferRow, IGingerDataObject, IGingerData, IGingerItem {
        protected abstract string GetNativeID();
        protected abstract string GetNativeName();
        protected abstract string GetBarCode();
        protected abstract decimal GetNativePrice();
        protected abstract void SetNativePrice(decimal value);
        protected abstract string GetComment();
        /// <summary>
        /// Holds values for mapping IDs that are not built in. GetAdditionalValue returns an empty
        /// string, not null, for an ID that is missing.
        /// </summary>
        protected readonly Dictionary<int, string> _additionalValues = new Dictionary<int, string>();
        private OfferRowsCollection _offerRowsCollection;
        /// <summary>
        /// Both constructors only store the collection. When a document is passed, its Rows
        /// collection is used, so Document later resolves back through that collection.
        /// </summary>
        public OfferRowBase(IOfferDocument doc) {
            _offerRowsCollection = doc.Rows;
        }
        public OfferRowBase(OfferRowsCollection collection) {
            _offerRowsCollection = collection;
        }
        protected abstract bool SetProductID(object productID);
        protected abstract int GetSourceRowIndex();
        protected abstract int GetSourceTableIndex();
        public abstract bool IsValid();
        public abstract bool SetIgnored(bool value);
        private GingerCore.DataFieldSet GetDataFields() {
            // The field set comes from the service, reached through the collection's document, not
            // from the row itself.
            return _offerRowsCollection.Document.Service.DataFields;
        }
        protected virtual string GetAdditionalValue(int id) {
            if (_additionalValues.ContainsKey(id))
                return _additionalValues[id];
            return string.Empty;
        }
        /// <summary>
        /// In this class, VocID is set only by SetProductFromDefiner, and only when the subclass
        /// accepts the product ID.
        /// </summary>
        public int VocID {
            get; private set;
        }
        public string NativeID {
            get {
                return GetNativeID();
            }
        }
        public string BarCode {
            get {
                return GetBarCode();
            }
        }
        public string NativeName {
            get {
                return GetNativeName();
            }
        }
        public decimal NativePrice {
            get {
                return GetNativePrice();
            }
            set {
                SetNativePrice(value);
            }
        }
        /// <summary>
        /// For example, NativePrice 10.333 with a PriceFactor of 1.2 gives 12.3996, which rounds to
        /// 12.40. Math.Round on decimal uses banker's rounding by default, so 0.125 becomes 0.12.
        /// </summary>
        private decimal GetPrice() {
            return Math.Round(NativePrice * Document.PriceFactor, 2);
        }
        public decimal Price {
            get {
                return GetPrice();
            }
        }
        /// <summary>
        /// Quantities are kept in the service's order manager, not in the row, unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual decimal GetOrderQuantaty() {
            return Document.Service.OrderManager.GetOrderQuantaty(this);
        }
        /// <summary>
        /// Writes through the order manager's AddOrderQuantaty.
        /// </summary>
        protected virtual void SetOrderQuantaty(decimal value) {
            Document.Service.OrderManager.AddOrderQuantaty(this, value);
        }
        protected virtual string GetSourceTableName() {
            return string.Empty;
        }
        protected virtual int GetOrderColumnIndex() {
            return -1;
        }
        public decimal SalePrice {
            get {
                return GetSalePrice();
            }
        }
        public string Comment {
            get {
                return GetComment();
            }
        }
        /// <summary>
        /// The default product ID is the boxed integer 0. GetProductName falls back to NativeName
        /// when the product ID's text is "0".
        /// </summary>
        protected virtual object GetProductID() {
            return 0;
        }
        public object ProductID {
            get {
                return GetProductID();
            }
        }
        public bool Locked { get; set; }
        /// <summary>
        /// -3000 returns the product ID, and -1000 through -1005 return the name, native ID, native
        /// price, barcode, computed price and comment. Every other ID reads _additionalValues,
        /// including IDs that GetValue(int) maps to document or source values.
        /// </summary>
        protected internal object GetValueByID(int id) {
            if (id == -3000) {
                return GetProductID();
            } else {
                switch (id) {
                    case -1000:
                        return GetNativeName();
                    case -1001:
                        return GetNativeID();
                    case -1002:
                        return GetNativePrice();
                    case -1003:
                        return GetBarCode();
                    case -1004:
                        return GetPrice();
                    case -1005:
                        return GetComment();
                    default:
                        return GetAdditionalValue(id);
                }
            }
        }
        /// <summary>
        /// Defined, Ignored and IsNew all default to false until a subclass overrides their
        /// getters.
        /// </summary>
        protected virtual bool GetDefined() {
            return false;
        }
        public bool Ignored {
            get {
                return GetIgnored();
            }
        }
        protected virtual bool GetIgnored() {
            return false;
        }
        public bool IsNew {
            get {
                return GetIsNew();
            }
        }
        protected virtual bool GetIsNew() {
            return false;
        }
        public IOfferDocument Document {
            get {
                return _offerRowsCollection.Document;
            }
        }
        public DateTime InputDate { get; set; }
        public decimal OrderQuantaty {
            get {
                return GetOrderQuantaty();
            }
            // First stores the quantity through SetOrderQuantaty, then calls SetOfferRowOrdered.
            // The cast requires Document.Service to be an OfferServiceBase and throws
            // InvalidCastException otherwise.
            set {
                SetOrderQuantaty(value);
                ((OfferServiceBase)Document.Service).SetOfferRowOrdered(this);
            }
        }
        public int SourceRowIndex {
            get {
                return GetSourceRowIndex();
            }
        }
        public int SourceTableIndex {
            get {
                return GetSourceTableIndex();
            }
        }
        public int SourceOrderColumnIndex {
            get {
                return GetOrderColumnIndex();
            }
        }
        public string SourceTableName {
            get {
                return GetSourceTableName();
            }
        }
        protected decimal GetSalePrice() {
            return Document.GetSalePrice(this);
        }
        public bool Defined {
            get {
                return GetDefined();
            }
        }
        /// <summary>
        /// Splits NativeName with the document's parser. GetLexemsProductName does the same on the
        /// resolved product name instead.
        /// </summary>
        public string[] GetLexems(bool leaveCombinated = true) {
            return Document.GetParser().Split(NativeName, leaveCombinated);
        }
        public string[] GetLexemsProductName(bool leaveCombinated = true) {
            return Document.GetParser().Split(GetProductName(), leaveCombinated);
        }
        public GingerCore.DataFieldSet DataFields {
            get {
                return GetDataFields();
            }
        }
        /// <summary>
        /// Prices are formatted with "G17" here, unlike GetStringValue, which uses the default
        /// ToString. Text values can be null; GetSerializableStringValue replaces null with an
        /// empty string.
        /// </summary>
        private string GetSerializableExistsStringValue(int mappingFieldID) {
            switch (mappingFieldID) {
                case -1000:
                    return GetNativeName();
                case -1001:
                    return GetNativeID();
                case -1002:
                    return GetNativePrice().ToString("G17");
                case -1003:
                    return GetBarCode();
                case -1004:
                    return GetPrice().ToString("G17");
                case -1005:
                    return GetComment();
                default:
                    return GetAdditionalValue(mappingFieldID);
            }
        }
        private string GetSerializableStringValue(int mappingFieldID) {
            string s = GetSerializableExistsStringValue(mappingFieldID);
            if (s == null)
                return string.Empty;
            return s;
        }
        /// <summary>
        /// Checks the built-in IDs in turn. -3000 is the product ID; -1000..-1005 are row values;
        /// -4000..-4003 are the source order column, row index, table index and table name; -1006
        /// is the order quantity; and -2003, -2000 and -2001 are the document ID, date and partner
        /// name. Anything else reads _additionalValues.
        /// </summary>
        public object GetValue(int mappingFieldID) {
            if (mappingFieldID == -3000)
                return GetProductID();
            if (mappingFieldID == -1000)
                return GetNativeName();
            if (mappingFieldID == -1001)
                return GetNativeID();
            if (mappingFieldID == -1002)
                return GetNativePrice();
            if (mappingFieldID == -1003)
                return GetBarCode();
            if (mappingFieldID == -1004)
                return GetPrice();
            if (mappingFieldID == -1005)
                return GetComment();
            if (mappingFieldID == -4000)
                return SourceOrderColumnIndex;
            if (mappingFieldID == -4002)
                return SourceTableIndex;
            if (mappingFieldID == -4003)
                return SourceTableName;
            if (mappingFieldID == -4001)
                return SourceRowIndex;
            if (mappingFieldID == -1006)
                return OrderQuantaty;
            if (mappingFieldID == -2003)
                return Document.DocumentID;
            if (mappingFieldID == -2000)
                return Document.DocumentDate;
            if (mappingFieldID == -2001)
                return Document.PartnerName;
            return GetAdditionalValue(mappingFieldID);
        }
        public object GetValue(string dataProperty) {
            // A negative internal mapping from the service wins first, then a collection field by
            // that name. After that, a document-level field returns its KeyValue, and otherwise
            // the result is null. For example, a property the service maps to -1002 returns the
            // native price without consulting the collection.
            int internalMappingID = Document.Service.GetFieldInternalMapping(dataProperty);
            if (internalMappingID < 0)
                return GetValue(internalMappingID);
            OfferRowDataField field = _offerRowsCollection.GetField(dataProperty);
            if (field == null) {
                if (Document.DataFields.Contains(dataProperty))
                    return Document.ValuesController[dataProperty].KeyValue;
                return null;
            }
            return GetValue(field.InternalMappingID);
        }
        /// <summary>
        /// Covers only the row-value IDs and returns them as text, with prices formatted by the
        /// current culture's ToString. Any other ID, including -3000, reads _additionalValues.
        /// </summary>
        public string GetStringValue(int mappingFieldID) {
            if (mappingFieldID == -1000)
                return GetNativeName();
            if (mappingFieldID == -1001)
                return GetNativeID();
            if (mappingFieldID == -1002)
                return GetNativePrice().ToString();
            if (mappingFieldID == -1003)
                return GetBarCode();
            if (mappingFieldID == -1004)
                return GetPrice().ToString();
            if (mappingFieldID == -1005)
                return GetComment();
            return GetAdditionalValue(mappingFieldID);
        }
        public string[] GetStringValues(int[] mappingFieldsID) {
            string[] result = new string[mappingFieldsID.Length];
            for (int i = 0; i < mappingFieldsID.Length; i++) {
                result[i] = GetStringValue(mappingFieldsID[i]);
            }
            return result;
        }
        /// <summary>
        /// Joins the values with the splitter. In each value, the splitter, CR and LF are replaced
        /// by spaces, so the output stays on one line with exactly count minus one separators. For
        /// example, IDs [-1000, -1001] with ';', name "A;B" and native ID "7" give "A B;7".
        /// </summary>
        public string GetSerializeString(List<int> mappingFieldsIDList, char splitter) {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            for (int i = 0; i < mappingFieldsIDList.Count; i++) {
                if (i > 0)
                    b.Append(splitter);
                string s = GetSerializableStringValue(mappingFieldsIDList[i]).Replace(splitter, ' ');
                s = s.Replace(splitter, ' ');
                s = s.Replace('\r', ' ');
                s = s.Replace('\n', ' ');
                b.Append(s);
            }
            return b.ToString();
        }
        /// <summary>
        /// Performs a case-insensitive substring search in the current culture. Null or empty
        /// values are skipped, and the method returns true at the first field that matches.
        /// </summary>
        public bool ContainsString(string pattern, int[] mappingFieldsID) {
            for (int i = 0; i < mappingFieldsID.Length; i++) {
                string s = GetStringValue(mappingFieldsID[i]);
                if (string.IsNullOrEmpty(s) == false) {
                    if (s.IndexOf(pattern, StringComparison.CurrentCultureIgnoreCase) >= 0) {
                        return true;
                    }
                }
            }
            return false;
        }
        public object[] GetValues(int[] fieldsID) {
            object[] result = new object[fieldsID.Length];
            for (int i = 0; i < fieldsID.Length; i++) {
                result[i] = GetValue(fieldsID[i]);
            }
            return result;
        }
        public object[] GetValues(string[] dataProperties) {
            object[] result = new object[dataProperties.Length];
            for (int i = 0; i < dataProperties.Length; i++) {
                result[i] = GetValue(dataProperties[i]);
            }
            return result;
        }
        /// <summary>
        /// Defaults to false. SetProductFromDefiner uses the abstract SetProductID instead.
        /// </summary>
        public virtual bool SetDefineProduct(object productID) {
            return false;
        }
        /// <summary>
        /// VocID changes only when SetProductID reports success, so a rejected ID leaves the
        /// previous vocabulary ID in place.
        /// </summary>
        public void SetProductFromDefiner(object productID, IDefineVocabulary definer) {
            if (SetProductID(productID)) {
                VocID = definer.VocID;
            }
        }
        public virtual int GetRowID() {
            return 0;
        }
        public virtual void SetRowID(int value) {
        }
        /// <summary>
        /// Puts row, product, price, document and partner values under the service's configured
        /// field names. Subclasses can override this to add or change entries.
        /// </summary>
        public virtual GingerCore.GingerContext GetContext() {
            GingerCore.GingerContext c = new GingerCore.GingerContext();
            c.Add(Document.Service.FieldNameRowID, GetRowID());
            c.Add(Document.Service.FieldNameProductID, GetProductID());
            c.Add(Document.Service.FieldNameNativeID, GetNativeID());
            c.Add(Document.Service.FieldNameBarCode, GetBarCode());
            c.Add(Document.Service.FieldNameNativeName, GetNativeName());
            c.Add(Document.Service.FieldNameNativePrice, GetNativePrice());
            c.Add(Document.Service.FieldNamePrice, GetPrice());
            c.Add(Document.Service.FieldNameComment, GetComment());
            c.Add(Document.Service.FieldNameDocID, Document.DocumentID);
            c.Add(Document.Service.FieldNameDocDate, Document.DocumentDate);
            c.Add(Document.Service.FieldNamePartnerID, Document.GetPartnerID());
            c.Add(Document.Service.FieldNamePartnerName, Document.PartnerName);
            return c;
        }
        IGingerValuesContext IGingerDataObject.GetContext() {
            return GetContext();
        }
        public virtual void SetContext(IGingerValuesContext context) {
        }
        /// <summary>
        /// Falls back to NativeName when the service is not an OfferServiceDB, has no product
        /// service, or the product ID's text is "0". Otherwise the product service resolves the
        /// name, with NativeName passed along.
        /// </summary>
        public virtual string GetProductName() {
            OfferServiceDB ser = Document.Service as OfferServiceDB;
            if (ser == null)
                return NativeName;
            if (ser.SericeProduct == null)
                return NativeName;
            if (ProductID.ToString().Equals("0"))
                return NativeName;
            return ser.SericeProduct.GetProductName(ProductID, NativeName);
        }
        /// <summary>
        /// Compares the field name case-insensitively against the service's configured names in a
        /// fixed order, so the first match wins. A name that reaches the FormattedNativeName check
        /// returns an empty string.
        /// </summary>
        public object GetValue(GingerCore.DataField df) {
            if (df.FieldName.Equals(Document.Service.FieldNameBarCode, System.StringComparison.CurrentCultureIgnoreCase)) {
                return BarCode;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameComment, System.StringComparison.CurrentCultureIgnoreCase)) {
                return Comment;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameDocDate, System.StringComparison.CurrentCultureIgnoreCase)) {
                return Document.DocumentDate;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameDocID, System.StringComparison.CurrentCultureIgnoreCase)) {
                return Document.DocumentID;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameFormattedNativeName, System.StringComparison.CurrentCultureIgnoreCase)) {
                return "";
            }
            if (df.FieldName.Equals(Document.Service.FieldNameIsNew, System.StringComparison.CurrentCultureIgnoreCase)) {
                return IsNew;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameNativeID, System.StringComparison.CurrentCultureIgnoreCase)) {
                return NativeID;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameNativeName, System.StringComparison.CurrentCultureIgnoreCase)) {
                return NativeName;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameNativePrice, System.StringComparison.CurrentCultureIgnoreCase)) {
                return NativePrice;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameOrder, System.StringComparison.CurrentCultureIgnoreCase)) {
                return OrderQuantaty;
            }
            if (df.FieldName.Equals(Document.Service.FieldNamePartnerID, System.StringComparison.CurrentCultureIgnoreCase)) {
                return Document.GetPartnerID();
            }
            if (df.FieldName.Equals(Document.Service.FieldNamePartnerName, System.StringComparison.CurrentCultureIgnoreCase)) {
                return Document.PartnerName;
            }
            if (df.FieldName.Equals(Document.Service.FieldNamePrice, System.StringComparison.CurrentCultureIgnoreCase)) {
                return Price;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameSalePrice, System.StringComparison.CurrentCultureIgnoreCase)) {
                return SalePrice;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameProductID, System.StringComparison.CurrentCultureIgnoreCase)) {
                return ProductID;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameProductName, System.StringComparison.CurrentCultureIgnoreCase)) {
                return GetProductName();
            }
            if (df.FieldName.Equals(Document.Service.FieldNameRowID, System.StringComparison.CurrentCultureIgnoreCase)) {
                return GetRowID();
            }
            if (df.FieldName.Equals(Document.Service.FieldNameSourceOrderColumnIndex, System.StringComparison.CurrentCultureIgnoreCase)) {
                return SourceOrderColumnIndex;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameSourceRowIndex, System.StringComparison.CurrentCultureIgnoreCase)) {
                return SourceRowIndex;
            }
            if (df.FieldName.Equals(Document.Service.FieldNameSourceTableIndex, System.StringComparison.CurrentCultureIgnoreCase)) {
                return SourceTableIndex;
            }
            // A name that matches none of the configured names falls back to a public property of
            // that name on the runtime type, looked up case-sensitively. If there is no such
            // property, the result is null.
            System.Reflection.PropertyInfo pi = GetType().GetProperty(df.FieldName);
            if (pi == null) {
                return null;
            }
            return pi.GetValue(this);
        }
        public virtual void SetValue(GingerCore.DataField df, object value) {
        }
        /// <summary>
        /// ItemID and ItemName expose GetRowID and NativeName for the item-collection interface.
        /// </summary>
        public long ItemID {
            get {
                return GetRowID();
            }
        }
        /// <summary>
        /// Controller and Collection are plain stored references, and this class never assigns them
        /// itself.
        /// </summary>
        private IDataController _controller;
        public IDataController Controller {
            get {
                return _controller;
            }
            set {
                _controller = value;
            }
        }
        private IGingerItemsCollection _collection;
        public IGingerItemsCollection Collection {
            get {
                return _collection;
            }
            set {
                _collection = value;
            }
        }
        public string ItemName {
            get {
                return NativeName;
            }
        }
    }
}
