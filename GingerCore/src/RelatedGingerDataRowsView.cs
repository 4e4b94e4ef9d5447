/*
 * Data rows view narrowed to rows related to a parent record. SetParent reads the parent field's
 * value from a context and stores an equality filter on the child field. GetFilterStringIfExist
 * then combines that filter with the base filter whenever PerfomSelection re-selects rows. For
 * controllers implementing IDataTableControllerPartial, the matching part of the data is refreshed
 * for the context before re-selection.
 */
#region Using
using System;
using System.Linq;
using GingerCore.Config;
#endregion

namespace GingerCore
{
    /// <summary>
    /// Зависимый набор данных.
    /// Для данных полученных по определенным признакам.
    /// Требует установки фильтра по образцу значений контекста.
    /// </summary>
    public class RelatedGingerDataRowsView : GingerDataRowsView, IGingerRelatedDataObjectsCollection
    {
       public string ParentFieldName
       {
            get;
            set;
       }
       
        public string ChildFieldName
       {
            get;
            set;
       }

       /// <summary>
       /// Относительный фильтр.
       /// </summary>
        private string _relationFilter;

        private bool _controllerIsPartial;

        #region Methods

        /// <summary>
        /// Возращает строку фильтра.
        /// Объединяет фильтр parent - child с внутренним фильтром данных.
        /// </summary>
        /// <returns></returns>
        protected override string GetFilterStringIfExist()
        {
            // Combination rules: with no base filter, only the relation filter is used. With no
            // relation filter, only the base filter is used. With both, each is parenthesised and
            // joined with AND. Example: "(Code = '5') AND (Active = 1)".
            string filter = base.GetFilterStringIfExist();

            if (string.IsNullOrWhiteSpace(filter))
            {
                return _relationFilter;
            }
            else
            {
                if(string.IsNullOrEmpty(_relationFilter))
                {
                    return filter;
                }
                else
                {
                    return "(" + _relationFilter + ") AND (" + filter + ")";
                }
            }
        }

        #endregion
        #region Constructors
        public RelatedGingerDataRowsView(IDataTableController controller)
            : base(controller)
        {
            // Decided once, from the controller's type, when the view is constructed.
            _controllerIsPartial = ReflectionUtils.InterfaceImplemented(controller.GetType(), typeof(IDataTableControllerPartial));
        }

        
        #endregion

        public void SetParent(IGingerValuesContext context)
        {
            // Missing field names, a null context or a context without the parent field each clear
            // the relation filter and still re-select rows.
            if (String.IsNullOrWhiteSpace(ParentFieldName) || String.IsNullOrWhiteSpace(ChildFieldName))
            {
                _relationFilter = string.Empty;
                PerfomSelection();
                return;
            }

            if (context == null)
            {
                _relationFilter = string.Empty;
                PerfomSelection();
                return;
            }

            if (!context.Contains(ParentFieldName))
            {
                _relationFilter = string.Empty;
                PerfomSelection();
                return;
            }

            string parentValue = ValueUtils.ValueToString(context[ParentFieldName]) ?? string.Empty;
            // The parent value is converted to text, with null treated as empty, and its single
            // quotes are doubled. Example: A'B gives "ChildCode = 'A''B'".
            _relationFilter = ChildFieldName + " = '" + parentValue.Replace("'", "''") + "'";
            if (_controllerIsPartial)
            {
                ((IDataTableControllerPartial)_controller).RefreshPart(context);
            }
            PerfomSelection();
        }
    }
}
