using System.Collections.Generic;

namespace RaltaTec
{
    /// <summary>
    /// Базовый компаратор строк предложений. Равные по значению строки упорядочиваются по прайс-листу и позиции,
    /// чтобы сортированный набор (SortedSet) не отбрасывал разные предложения с одинаковым значением
    /// </summary>
    public abstract class OfferComparerBase : IComparer<IOfferRow>
    {
        protected abstract int CompareValues(IOfferRow x, IOfferRow y);

        public int Compare(IOfferRow x, IOfferRow y)
        {
            int result = CompareValues(x, y);
            if (result == 0)
                result = string.Compare(x.Document.DisplayName, y.Document.DisplayName);
            if (result == 0)
                result = x.SourceTableIndex.CompareTo(y.SourceTableIndex);
            if (result == 0)
                result = x.SourceRowIndex.CompareTo(y.SourceRowIndex);
            if (result == 0)
                result = x.GetRowID().CompareTo(y.GetRowID());
            return result;
        }
    }

    /// <summary>
    /// Сравнение по названию в прайсе поставщика
    /// </summary>
    public class OfferComparerNativeName : OfferComparerBase
    {
        protected override int CompareValues(IOfferRow x, IOfferRow y) { return string.Compare(x.NativeName, y.NativeName); }
    }

    /// <summary>
    /// Сравнение по цене в прайсе поставщика
    /// </summary>
    public class OfferComparerNativePrice : OfferComparerBase
    {
        protected override int CompareValues(IOfferRow x, IOfferRow y) { return x.NativePrice.CompareTo(y.NativePrice); }
    }

    /// <summary>
    /// Сравнение по базовой цене
    /// </summary>
    public class OfferComparerBasePrice : OfferComparerBase
    {
        protected override int CompareValues(IOfferRow x, IOfferRow y) { return x.Price.CompareTo(y.Price); }
    }

    /// <summary>
    /// Сравнение по цене продажи
    /// </summary>
    public class OfferComparerSalePrice : OfferComparerBase
    {
        protected override int CompareValues(IOfferRow x, IOfferRow y) { return x.SalePrice.CompareTo(y.SalePrice); }
    }

    /// <summary>
    /// Сравнение по дате прайс-листа
    /// </summary>
    public class OfferComparerDocDate : OfferComparerBase
    {
        protected override int CompareValues(IOfferRow x, IOfferRow y) { return x.Document.DocumentDate.CompareTo(y.Document.DocumentDate); }
    }

    /// <summary>
    /// Сравнение по имени поставщика
    /// </summary>
    public class OfferComparerPartnerName : OfferComparerBase
    {
        protected override int CompareValues(IOfferRow x, IOfferRow y) { return string.Compare(x.Document.PartnerName, y.Document.PartnerName); }
    }
}
