namespace GingerCore.Semantic
{
    /// <summary>
    /// Состояние одного основного лексемма
    /// </summary>
    public enum LexemSetState { selectable, requied, ignored, Excepted = ignored, Required = requied }
}
