/*
 * Item collection tied to a ParfumService and a lexem joiner; it refreshes index names by id,
 * gives testing lexems for an input name and fills a DefineInfo from it.
 */
using GingerCore;
using GingerCore.ZenlaTo;
using RaltaTec.Models;

namespace RaltaTec
{
    public interface IZenlaToGingerItemsCollection : IGingerItemsCollection
    {
        ParfumService ParfumService { get; }
        ILexemJoiner Joiner { get; }
        void UpdateIndexNames(int id);
        string[] GetTestingLexems(string inputName);
        void DetectInfo(DefineInfo info, string inputName);
    }
}
