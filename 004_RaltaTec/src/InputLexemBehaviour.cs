namespace RaltaTec
{
    public enum InputLexemBehaviour
    {
        startWith,
        wholeWord,
        contains
    }
}
