/*
 * Makes every row selection of a controller table require one field to equal a value. The
 * condition "field = value" uses the runtime StaticFilterDataFieldValue, or the configured default
 * while that is null, and is ANDed with any caller filter before the base selection runs.
 */
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    [ConfigDisplayName("Представление - часть таблицы контроллера")]
    [ConfigDescription("Представление данных таблицы контроллера, по значению поля.")]
    public class DataTableControllerPresentationFilteringByValue : DataTableControllerPresentation
    {
        #region Constants

        /// <summary>
        /// Фильтр, который будет использоваться
        /// </summary>
        private static string STATIC_FILTER = "{0} = {1}";

        #endregion

        #region Properties

        [Configurable]
        [PropertyDisplayName("Поле фильтрации")]
        [PropertyDescription("Поле в таблице контроллера для отбора значений")]
        public string StaticFilterDataFieldName { get; set; }

        [Configurable]
        [PropertyDisplayName("Значение фильтра по умолчанию")]
        [PropertyDescription("Это значение будет использовано при создании представления и начального отбора записей")]
        [PropertyDefaultValue("0")]
        public string StaticFilterDefaultValue { get; set; }

        public object StaticFilterDataFieldValue { get; set; }

        #endregion

        #region Methods

        private string getStaticFilter()
        {
            if (StaticFilterDataFieldValue == null)
            {
                // The value is placed into the expression as its formatted text, unquoted.
                // Example: field "DeptID", null value, default "0" gives "DeptID = 0".
                return string.Format(STATIC_FILTER, StaticFilterDataFieldName, StaticFilterDefaultValue);
            }

            return string.Format(STATIC_FILTER, StaticFilterDataFieldName, StaticFilterDataFieldValue);
        }

        /// <summary>
        /// Выборка записей таблицы с учетом переданных условий
        /// </summary>
        /// <param name="filter">переданный пользователем фильтр</param>
        /// <param name="sort">варианты сортировки</param>
        /// <returns>Выбранные записи</returns>
        protected override DataRow[] SelectRows(string filter, string sort)
        {
            string extKeyFilter = getStaticFilter();
            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Both parts are bracketed so an OR in the caller filter cannot escape the
                // equality. Example: "(DeptID = 0) AND (Name LIKE 'A%')"; a blank filter leaves
                // the equality alone.
                extKeyFilter = "(" + extKeyFilter + ") AND (" + filter + ")";
            }

            return base.SelectRows(extKeyFilter, sort);
        }

        /// <summary>
        /// Always reports that a context is required.
        /// </summary>
        protected override bool GetContextRequied()
        {
            return true;
        }

        #endregion
    }
}
