namespace GingerCore.ZenlaTo
{
    /// <summary>
    /// набирает "комбинированные" слова из "исходных" слов
    /// </summary>
    public interface ILexemJoiner
    {
        string[] Combine(string[] originelLexems, bool leaveOriginal);
    }
}
