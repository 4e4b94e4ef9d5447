namespace GingerCore
{
    /// <summary>
    /// Фильтр товаров по лексемам: группы обязательных и исключаемых лексем, как в ProductService.Select
    /// </summary>
    public class ProductLexemFilter
    {
        public string[][] Lexems { get; private set; }

        public string[][] Excepts { get; private set; }

        public void SetFilteredLexems(string[][] lexems, string[][] excepts)
        {
            Lexems = lexems;
            Excepts = excepts;
        }
    }
}
