using System;
using System.Data;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Выгрузка прайс-листа в Excel
    /// из остатков склада
    /// с автонаценками
    /// для видимого прайса
    /// </summary>
    [ConfigDescription("Выгрузка прайс-листа по остаткам сервиса склада с выбором автонаценки к себестоимости")]
    public class ExcelExportOfferByStorServiceWithAutoPriceComponent : ExcelExportOfferByStorServiceComponent
    {
        protected override bool UpdateTableWithPriceValues(DataTable table, GingerEntityManager em)
        {
            if (!table.Columns.Contains(FieldNamePrice))
            {
                table.Columns.Add(FieldNamePrice, typeof(decimal));
            }
            IPriceMarkupCalculator service = AppManager.GetService(PriceMarkupServiceID) as IPriceMarkupCalculator;
            if (service == null)
            {
                AppManager.SendConfigurationError("Не задан сервис  наценок");
                return false;
            }
            /*
             * Основный прайс лист
             * 
             */
            CompaundItem item;
            // Справочник наценок
            if (!AppManager.SelectCompaundItem(ReferencePriceMarkupRule, out item))
            {
                return false;
            }
            for (int i = 0; i < table.Rows.Count; i++)
            {
                /*
                 * (FIELD_SUMMA=SumRemains конечно не очень понятно, но ведь конкретнее СТОИМОСТЬ)
                 * 
                 * Суммируем все входящие в один товар передаем в переменную
                 * Деленим сумму на остаток всех вх.
                 * 
                 * Получается разделение стоимости
                 * 
                 * 
                 */
                decimal originalPrice = ValueUtils.ValueAsDecimal(table.Rows[i][FIELD_SUMMA]) / ValueUtils.ValueAsDecimal(table.Rows[i][FIELD_REMAINS], Decimal.One);
                decimal price = service.GetPrice(ValueUtils.ValueAsInteger(item.Key), originalPrice, true);
                /*
                 * В колонке Основного прайса ставим цену из реализации Калькулятора цен
                 */
                table.Rows[i][FieldNamePrice] = price;
            }
            table.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Справочник правил наценок
        /// </summary>
        [Configurable(typeof(ConfigReferenceBook))]
        [PropertyDisplayName("Справочник наценок")]
        public int ReferencePriceMarkupRule { get; set; }

        /// <summary>
        /// Калькулятор наценок
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IPriceMarkupCalculator))]
        [PropertyDisplayName("Сервис наценок")]
        public int PriceMarkupServiceID { get; set; }
    }
}
