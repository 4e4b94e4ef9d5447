/*
 * Three matching modes plus alias names; the default value 0 is startWith, while None equals
 * wholeWord.
 */
namespace RaltaTec
{
    public enum InputLexemBehaviour
    {
        startWith,
        wholeWord,
        contains,
        None = wholeWord, LeftAnalysis = startWith, BeginOrEnd = startWith, AnyIncluding = startWith,
        BothStrongOrPartial = contains, Subsrt = contains, PartOfIncluding = contains
    }
}
