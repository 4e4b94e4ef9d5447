/*
 * Contracts for helper panels that take named context parameters, reload, give a parameters title,
 * and raise events when their parameters or their context-listening switch change. A suggestable
 * helper adds a suggest key, can suggest or skip, and raises matching events, including one
 * carrying a response. On the other side, an acceptor reports whether it takes suggestions for a
 * named global context and how it listens. It also accepts key and value pairs, returning a
 * response text and message level with the bool outcome, and can move to its next context.
 */
using System;

namespace GingerCore
{
    public interface IHelper : IVisualGingerComponent, IVisualGingerTabElement, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
    {
        string[] ContextParameterNames { get; }
        IEntityManager[] ContextEntityListening { get; }
        void SetParameterValue(string parameterName, object value);
        void Reload();
        string GetParametersTitle();
        bool ListenContextEnabled { get; set; }
        event EventHandler OnParametersChanged;
        event EventHandler OnListenContextEnableChanged;
    }

    public interface IHelperSuggestAcceptable
    {
        bool CanAcceptHelperSuggest(string globalContextName);
        HelperSuggestListenMethod HelperSuggestListening { get; }
        bool AcceptSuggest(string key, object value, out string response, out MessageLevel level);
        bool NextContext();
    }

    public interface IHelperSuggestable : IHelper, IVisualGingerComponent, IVisualGingerTabElement, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
    {
        string SuggestKey { get; }
        void Suggest();
        void Skip();
        event EventHandler<ResponsableGingerContextEventArgs> OnSuggest;
        event EventHandler OnSkip;
        event EventHandler<ResponseEventArgs> OnGetResponse;
    }
}
