/*
 * Contracts for the visual layer: closeable captioned elements, tabs that refresh and answer
 * whether they may close, data and document elements, filters, list child components, tool windows
 * and the data browser. A data browser takes a data collection with its config and selection mode.
 * It reports its current context and position, and raises events for context selection and
 * position changes. Browser helpers attach to a browser, take its row position and can set focus
 * to their first element.
 */
using System;

namespace GingerCore
{
    public interface IVisualDataBrowserHelper : IVisualGingerElement, IDisposable, IGingerElement
    {
        VisualElementLocation LocationInContainer { get; }
        /// <summary>
        /// SetDataBrowser attaches the helper and returns a bool, and BrowserPositionChanged passes
        /// in the browser's new row index.
        /// </summary>
        bool SetDataBrowser(IVisualGingerDataBrowser browser);
        void BrowserPositionChanged(int rowIndex);
        void SetFocusToFirst();
    }

    public interface IVisualGingerDataBrowserHelper : IVisualDataBrowserHelper, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
    {
    }

    public interface IVisualGingerComponent : IVisualGingerTabElement, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
    {
    }

    public interface IVisualDataElement : IVisualGingerElement, IDisposable, IGingerElement
    {
        bool SetDataPresentation(IDataPresentation value);
    }

    public interface IVisualDocumentElement : IVisualGingerElement, IDisposable, IGingerElement
    {
        IGingerDocument Document { get; }
    }

    public interface IVisualGingerDataBrowser
    {
        /// <summary>
        /// mode defaults to none and selectCaption to null, so both may be omitted when only the
        /// collection and config are set.
        /// </summary>
        void SetDataCollection(IGingerDataObjectsCollection collection, Config.ConfigItem config, DataBrowserSelectionMode mode = DataBrowserSelectionMode.none, string selectCaption = null);
        Config.ConfigItem Configuration { get; }
        IGingerDataObjectsCollection Collection { get; }
        IGingerValuesContext CurrentContext { get; }
        int CurrentPosition { get; }
        /// <summary>
        /// rowIndex defaults to -1 when omitted.
        /// </summary>
        void InvalidateView(int rowIndex = -1);
        event EventHandler<GingerContextEventArgs> SelectContext;
        event EventHandler<IntegerEventArgs> PositionChanged;
        event EventHandler<IntegerEventArgs> PositionChangedAwait;
    }

    public interface IVisualGingerElement : IDisposable, IGingerElement
    {
        bool Closeable { get; }
        string Caption { get; }
    }

    public interface IVisualGingerElementFilter : IVisualGingerElement, IDisposable, IGingerElement
    {
        IGingerFilterEngine Filter { get; }
    }

    public interface IVisualGingerListChildComponent : IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
    {
        bool RightAllignment { get; }
        void UpdateView(IGingerValuesContext context);
    }

    public interface IVisualGingerReferenceBookComponent : IVisualGingerComponent, IVisualGingerTabElement, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
    {
        IReferenceBook ReferenceBook { get; }
    }

    public interface IVisualGingerTab
    {
        int Width { get; }
        int Height { get; }
        string Caption { get; set; }
    }

    public interface IVisualGingerTabElement : IVisualGingerElement, IDisposable, IGingerElement
    {
        /// <summary>
        /// AllowCloseNow returns a bool that a container can check before closing the tab.
        /// </summary>
        bool AllowCloseNow();
        void RefreshView();
    }

    public interface IVisualMainObject
    {
        GingerAppManager AppManager { get; set; }
    }

    public interface IVisualToolWindow
    {
        void SaveLocation();
        /// <summary>
        /// GetLocation takes a default location as its argument, and SaveLocation stores the
        /// window's current location.
        /// </summary>
        VisualElementLocation GetLocation(VisualElementLocation defaultLocation);
    }
}
