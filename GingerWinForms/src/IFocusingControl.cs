namespace GingerWinForms
{
    /// <summary>
    /// Элемент, который умеет поставить фокус на начало ввода
    /// </summary>
    public interface IFocusingControl
    {
        void SetFocusToBegin();
    }
}
