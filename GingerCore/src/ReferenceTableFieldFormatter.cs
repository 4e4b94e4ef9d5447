/*
 * Formatter that delegates to its reference-table field's GetDisplayValue, giving an empty string
 * when it was created without a field.
 */
namespace GingerCore
{
    public class ReferenceTableFieldFormatter : BaseFormatter
    {
        private DataFieldReferenceTable _field;

        public ReferenceTableFieldFormatter(DataFieldReferenceTable field)
          : base()
        {
            _field = field;
        }

        public override string GetDisplayValue(object value)
        {
            if (_field == null) return string.Empty;
            return _field.GetDisplayValue(value);
        }

    }
}
