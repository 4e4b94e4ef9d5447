namespace GingerCore
{
    public enum ImageSource { resource, file }

    public enum InputDialogType { none, add, update, setParams }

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
        executeComponentOnRows = 14,
        viewDataList,
        openWebBrowser,
        viewHelper,
        invokeOwnerMethod
    }

    public enum MessageLevel { info, warning, critical }

    public enum QuickButtonStyle { none, imageOnly, imageAndText }

    public enum RequisiteEditMode { none, context, inedit }

    public enum ScriptStepType { none, executeServiceMethod, showVisualComponent, executeAppMethod, executeComponentMethod }

    public enum StartupItemMethod { executeMenuItem, showMessage }

    public enum StatusClient { none, wait, working, success, error }

    public enum StyleFont { normal = 0, bold = 1, italic = 2, strikeout = 4 }

    public enum UsingCharType { custom, tab, comma, CR, CRLF, LF }

    public enum ValueControllerState { editable, view, hidden }

    public enum ValueControllerValueState { notAssigned, original, modified }

    public enum VisualElementLocation { main, left, right, bottom, separate }

    public enum VisualElementUnique { none, onLocation, any }

    public enum YesNoCancel { cancel, yes, no }
}
