using System;
using System.Linq;
using System.Data;

using GingerCore;
using GingerCore.Config;
using GingerCore.Data;

namespace RaltaTec
{
  /// <summary>
  /// Контекст образуемый при расчетах работы с лучшими предложениями
  /// </summary>
  public class OfferRowWithContextEventArgs : OfferRowEventArgs
  {
    public OfferRowWithContextEventArgs(IGingerValuesContext cntxt)
    {
      this.Context = cntxt;
    }
    /// <summary>
    /// Данные контекста
    /// </summary>
    public IGingerValuesContext Context
    {
      get;
      set;
    }
  }

  /// <summary>
  /// Базовый класс имеющий возможность запрашивать предложения
  /// при работе со строкой в результирующей выборке
  /// </summary>
  public abstract class DataFieldLookupOffer : DataField
  {
    protected override bool GetIsVirtual()
    {
      return true;
    }

    protected override bool GetContextRequied()
    {
      return true;
    }

    /// <summary>
    /// Имя поля из кода товара, по этому полю запрашивается плложение
    /// </summary>
    [Configurable]
    public string KeyDataPropertyName
    {
      get;
      set;
    }

    /// <summary>
    /// Порядковый номер предложения в списке отобранных по текущему коду товара
    /// (Для получения 1го предложения тут должно быть 0)
    /// </summary>
    public int OfferPositionIndex
    {
      get;
      set;
    }

    /// <summary>
    /// Событие обработки запроса данных о предложении
    /// </summary>
    public event EventHandler<OfferRowWithContextEventArgs> OfferRowNeed;

    protected IOfferRow GetOfferRow(IGingerValuesContext cntxt)
    {
      OfferRowWithContextEventArgs e = new OfferRowWithContextEventArgs(cntxt);
      OfferRowNeed?.Invoke(this, e);
      return e.Row;
    }

    /// <summary>
    /// Функция получения цены - общая для наследников
    /// </summary>
    internal protected decimal GetPriceValue(IGingerValuesContext context)
    {
      var row = GetOfferRow(context);
      if (row == null) return 0;
      return row.Price;
    }
    internal protected decimal GetPriceValue(DataRow row)
    {
      return GetPriceValue(new GingerDataRowContext(row));
    }
  }

  /// <summary>
  /// Класс производного поля: цена на указанном индкесе в отобраном списке
  /// </summary>
  public class DataFieldLookupOfferPrice : DataFieldLookupOffer
  {
    protected override GingerValueType GetValueType()
    {
      return GingerValueType.Decimal;
    }

    protected override bool GetIsFormatable()
    {
      return true;
    }

    protected override IGingerFormatter GetFormatter()
    {
      return _formatter;
    }

    protected override bool GetLockSorting()
    {
      return false;
    }
    DecimalFormatter _formatter = new DecimalFormatter();

    public override object GetValue(IGingerValuesContext context)
    {
      decimal price = GetPriceValue(context);
      if(price == 0)
      {
        return null;
      }
      return price;
    }

    public override object GetValue(DataRow row)
    {
      return GetPriceValue(new GingerDataRowContext(row));
    }

    public override object GetValue(ValueControllerSet vcs)
    {
      if (vcs.Contains(FieldName))
      {
        return ValueUtils.ValueAsDecimal(vcs[FieldName].Value, 0);
      }
      return 0;
    }

    public override int Compare(DataRow x, DataRow y)
    {
      return this.GetPriceValue(x).CompareTo(this.GetPriceValue(y));
    }
  }
}
