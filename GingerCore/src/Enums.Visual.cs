/*
 * Declares the enumerations for the visual side: image sources, dialog kinds, menu actions,
 * message levels, font styles, element locations and the states of value controllers. As in the
 * data enums, many names are aliases with the same underlying value as another member, so the
 * number of distinct values is smaller than the number of names.
 */
namespace GingerCore
{
    public enum ImageSource { resource, file }

    /// <summary>
    /// Input and OkCancel both equal setParams (3).
    /// </summary>
    public enum InputDialogType { none, add, update, setParams, Input = setParams, OkCancel = setParams }

    public enum MenuActionType
    {
        none,
        viewPresentation,
        executeComponentMethod,
        visualComponent,
        viewDocument,
        viewController,
        addControllerItem,
        executeServiceMethod,
        executeAppMethod,
        executeCommand,
        executeDocumentMethod,
        createNewDocument,
        showReferenceBook,
        createGroup,
        /// <summary>
        /// createGroup is 13, so the explicit 14 continues the plain count; the members after it
        /// take 15 to 18.
        /// </summary>
        executeComponentOnRows = 14,
        viewDataList,
        openWebBrowser,
        viewHelper,
        invokeOwnerMethod
    }

    /// <summary>
    /// There are only three distinct values: info 0, warning 1 and critical 2. Question maps to
    /// warning, Success maps to info, and Fail maps to critical.
    /// </summary>
    public enum MessageLevel { info, warning, critical, Error = critical, error = critical, ERROR = critical, Critical = critical, Fail = critical, Failure = critical, MsgErr = critical, Warning = warning, warn = warning, Warn = warning, WARN = warning, MsgWarn = warning, Question = warning, Info = info, Information = info, Hint = info, Normal = info, Success = info }

    public enum QuickButtonStyle { none, imageOnly, imageAndText }

    public enum RequisiteEditMode { none, context, inedit }

    public enum ScriptStepType { none, executeServiceMethod, showVisualComponent, executeAppMethod, executeComponentMethod }

    public enum StartupItemMethod { executeMenuItem, showMessage }

    /// <summary>
    /// Ok and Loaded both equal success (3), Busy and Loading equal working (2), and Dest equals
    /// none while Source equals wait.
    /// </summary>
    public enum StatusClient { none, wait, working, success, error, Error = error, Ok = success, Loaded = success, Dest = none, Source = wait, Busy = working, Loading = working }

    /// <summary>
    /// normal, bold, italic and strikeout have the values 0, 1, 2 and 4, one bit each. Underline
    /// has the same value as italic (2), and Regular equals normal.
    /// </summary>
    public enum StyleFont { normal = 0, bold = 1, italic = 2, strikeout = 4, Regular = normal, Bold = bold, Underline = italic }

    public enum UsingCharType { custom, tab, comma, CR, CRLF, LF, COMA = comma, TAB = tab }

    public enum ValueControllerState { editable, view, hidden }

    public enum ValueControllerValueState { notAssigned, original, modified, none = notAssigned }

    /// <summary>
    /// main to ToolDocumentsView take 0 to 8. Every alias maps to main, left, right, bottom or
    /// separate; for example, Dialog and CenterScreen both equal separate (4).
    /// </summary>
    public enum VisualElementLocation { main, left, right, bottom, separate, Top, Auto, Embedded, ToolDocumentsView, Tab = main, tabHeader = main, mdi = main, none = main, LeftPane = left, Left = left, RightUp = right, Bottom = bottom, Console = bottom, AsDialog = separate, CenterScreen = separate, Dialog = separate, SizeToContent = separate }

    public enum VisualElementUnique { none, onLocation, any }

    /// <summary>
    /// cancel is 0, so a default-initialized YesNoCancel reads as cancel.
    /// </summary>
    public enum YesNoCancel { cancel, yes, no, Cancel = cancel, Yes = yes }
}
