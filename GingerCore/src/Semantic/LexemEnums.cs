/*
 * Lexem enums: how input matches a word, and a word's state.
 */
namespace GingerCore.Semantic
{
    public enum InputLexemBehaviour { startWith, wholeWord, contains }

    public enum WordInfoState { normal, requied, locked, generated }
}
