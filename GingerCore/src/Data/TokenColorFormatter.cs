/*
 * Pairs a condition token with the fore color, back color and font style to apply to a value when
 * that condition holds, and records for each of the three whether the default should be used
 * instead. The constructors chain: the style-only one marks both colors as default, and each
 * longer one calls the previous one, sets one more color and clears that color's Default flag.
 * Equality compares the token's field, method type and condition value together with every flag
 * and color, and the hash code is built from a subset of those same values.
 */
namespace GingerCore.Data
{
    /// <summary>
    /// Условие (токен) и цвета, которые применяются к значению при выполнении условия.
    /// Цвет или стиль, помеченный как Default, берется из цветов по умолчанию.
    /// </summary>
    public class TokenColorFormatter
    {
        public TokenColorFormatter(TokenBase token, StyleFont style = StyleFont.normal)
        {
            Token = token;
            Colors = new ColorsValue() { Style = style };
            ForeDefault = true;
            BackDefault = true;
            // Only the normal style counts as default, so passing bold (1) gives FontStyleDefault
            // false and the bold style is kept as explicit.
            FontStyleDefault = (style == StyleFont.normal);
        }

        public TokenColorFormatter(TokenBase token, int foreColor, StyleFont style = StyleFont.normal)
            : this(token, style)
        {
            // This runs after the chained constructor has stored the style, so only the fore color
            // and its flag change here.
            Colors.ForeColorValue = foreColor;
            ForeDefault = false;
        }

        public TokenColorFormatter(TokenBase token, int foreColor, int backColor, StyleFont style = StyleFont.normal)
            : this(token, foreColor, style)
        {
            // For example, (token, 0xFF0000, 0x00FF00) leaves both colors explicit and, with the
            // normal style, FontStyleDefault still true.
            Colors.BackColorValue = backColor;
            BackDefault = false;
        }

        public TokenBase Token { get; }

        public ColorsValue Colors { get; }

        public bool ForeDefault { get; }

        public bool BackDefault { get; }

        public bool FontStyleDefault { get; }

        public override bool Equals(object obj)
        {
            TokenColorFormatter other = obj as TokenColorFormatter;
            if (other == null)
                return false;
            if (!Token.Field.Equals(other.Token.Field))
                return false;
            // This is the static object.Equals, so it tolerates nulls: two tokens without a
            // SelectedMethod both yield null here and count as equal.
            if (!Equals(Token.SelectedMethod?.Type, other.Token.SelectedMethod?.Type))
                return false;
            if (!Equals(Token.ConditionValue, other.Token.ConditionValue))
                return false;
            return ForeDefault == other.ForeDefault && BackDefault == other.BackDefault && FontStyleDefault == other.FontStyleDefault
                && Colors.ForeColorValue == other.Colors.ForeColorValue
                && Colors.BackColorValue == other.Colors.BackColorValue
                && Colors.Style == other.Colors.Style;
        }

        public override int GetHashCode()
        {
            // The hash uses only the field and the two color values, which Equals also compares,
            // so equal formatters hash alike, while formatters that differ only in flags or style
            // share a hash.
            return Token.Field.GetHashCode() ^ Colors.ForeColorValue ^ Colors.BackColorValue;
        }
    }
}
