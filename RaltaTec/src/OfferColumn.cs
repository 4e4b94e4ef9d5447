/*
 * Describes the columns of an offer source. Each column exposes its name, type, required and
 * unique flags and value type through public properties backed by protected virtual methods, so
 * subclasses change behaviour by overriding those methods. The base column is an undefined,
 * optional, non-unique text column named "F" plus its index; index 3, for example, gives "F3".
 * OfferColumnCustom takes its settings from SetBehaviour. The product-name column calls
 * SetBehaviour as required text, and the native-price column as a required, unique money column.
 */
using GingerCore;

namespace RaltaTec
{
    public class OfferColumn
    {
        protected virtual OfferColumnType GetColumnType()
        {
            return OfferColumnType.undefined;
        }

        protected virtual bool IsRequied()
        {
            return false;
        }

        protected virtual bool IsUnique()
        {
            return false;
        }

        protected virtual string GetColumnName()
        {
            return "F" + Index.ToString();
        }

        public OfferColumn(int sourceIndex)
        {
            Index = sourceIndex;
        }

        public string ColumnName { get { return GetColumnName(); } }

        public string Caption { get; set; }

        public OfferColumnType ColumnType { get { return GetColumnType(); } }

        public int Index { get; }

        public bool Requied { get { return IsRequied(); } }

        public bool Unique { get { return IsUnique(); } }

        protected virtual GingerValueType GetGingerType()
        {
            return GingerValueType.text;
        }

        public GingerValueType GingerType { get { return GetGingerType(); } }
    }

    public class OfferColumnProductName : OfferColumnCustom
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.nativeName;
        }

        public OfferColumnProductName(int sourceIndex) : base(sourceIndex)
        {
            SetBehaviour(PMUtils.ProductName, true, false, GingerValueType.text);
        }
    }

    public class OfferColumnNativePrice : OfferColumnCustom
    {
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.nativePrice;
        }

        public OfferColumnNativePrice(int sourceIndex) : base(sourceIndex)
        {
            SetBehaviour(PMUtils.NativePrice, true, true, GingerValueType.money);
        }
    }

    public class OfferColumnCustom : OfferColumn
    {
        /// <summary>
        /// Until SetBehaviour runs, _columnName is null and _gingerDataType holds the default
        /// GingerValueType, so ColumnName is null rather than the base "F" name.
        /// </summary>
        string _columnName;
        bool _requied;
        bool _unique;
        GingerValueType _gingerDataType;

        protected override bool IsRequied()
        {
            return _requied;
        }

        protected override bool IsUnique()
        {
            return _unique;
        }

        /// <summary>
        /// The two subclasses override this again to report their own column types.
        /// </summary>
        protected override OfferColumnType GetColumnType()
        {
            return OfferColumnType.custom;
        }

        protected override GingerValueType GetGingerType()
        {
            return _gingerDataType;
        }

        protected override string GetColumnName()
        {
            return _columnName;
        }

        public OfferColumnCustom(int sourceIndex) : base(sourceIndex)
        {
            _requied = false;
            _unique = false;
        }

        public void SetBehaviour(string columnName, bool requied, bool unique, GingerValueType t)
        {
            _columnName = columnName;
            _requied = requied;
            _unique = unique;
            _gingerDataType = t;
        }
    }
}
