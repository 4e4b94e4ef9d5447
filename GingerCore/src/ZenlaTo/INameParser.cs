namespace GingerCore.ZenlaTo
{
    /// <summary>
    /// Парсер номенклатурных имен
    /// выделяет массив смысловых слов, которые нужно учитывать отдельно и попарно при анализе соответствий.
    /// </summary>
    public interface INameParser
    {
        string[] Parse(string value, ILexemJoiner joiner);
    }
}
