/*
 * Holds one source value of an offer row together with its column index; the shorter constructors
 * default to column index -1 and an empty value. IsValid accepts any non-empty value, so text made
 * only of whitespace counts as valid.
 */
namespace RaltaTec
{
    public class OfferCell
    {
        public OfferCell(OfferRow offerRow)
        {
            Row = offerRow;
            IndexColumn = -1;
            Value = string.Empty;
        }

        public OfferCell(OfferRow offerRow, int columnIndex)
        {
            Row = offerRow;
            IndexColumn = columnIndex;
            Value = string.Empty;
        }

        public OfferCell(OfferRow offerRow, int columnIndex, string sourceValue)
        {
            Row = offerRow;
            IndexColumn = columnIndex;
            Value = sourceValue;
        }

        public OfferRow Row { get; }
        public int IndexColumn { get; set; }
        public string Value { get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Value);
        }
    }
}
