/*
 * Fills in Russian display names for the mapper's five columns. A name is set only when the column
 * has no display name, or when its display name repeats its data property name, ignoring case.
 * Display names already set to anything else are kept.
 */
using System;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Локализация отображаемых имён колонок прайса
    /// </summary>
    public class PMWFUtils
    {
        public static void SetLocalization(OfferColumnInfoBase col, string localizedName)
        {
            if (string.IsNullOrEmpty(col.DisplayName))
            {
                col.DisplayName = localizedName;
                return;
            }
            if (col.DisplayName.Equals(col.DataPropertyName, StringComparison.CurrentCultureIgnoreCase))
            {
                col.DisplayName = localizedName;
            }
        }

        public static void CheckMapperDisplayedNames(OfferSourceColumnMapper mapper)
        {
            SetLocalization(mapper.BarCode, "Штрих-код");
            SetLocalization(mapper.Comment, "Примечание");
            SetLocalization(mapper.NativeID, "Артикул");
            SetLocalization(mapper.NativeName, "Наименование");
            SetLocalization(mapper.NativePrice, "Цена");
        }
    }
}
