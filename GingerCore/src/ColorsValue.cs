namespace GingerCore
{
    /// <summary>
    /// Цвета и стиль шрифта для отображения значения (цвета как ARGB)
    /// </summary>
    public class ColorsValue
    {
        public ColorsValue()
        {
        }

        public ColorsValue(ColorsValue src)
        {
            ForeColorValue = src.ForeColorValue;
            BackColorValue = src.BackColorValue;
            Style = src.Style;
        }

        public int ForeColorValue { get; set; }

        public int BackColorValue { get; set; }

        public StyleFont Style { get; set; } = StyleFont.normal;
    }
}
