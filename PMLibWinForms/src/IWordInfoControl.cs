using RaltaTec.ZenlaToCore;

namespace PMLibWinForms
{
    /// <summary>
    /// Элемент, отображающий одно слово (WordInfo) разобранного названия
    /// </summary>
    public interface IWordInfoControl
    {
        WordInfo Info { get; }

        void InvalidateInfo();
    }
}
