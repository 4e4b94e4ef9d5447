/*
 * Minimal implementations of the component, document-child, executable-action and document
 * interfaces for the shell tests. They record only what the tests check: the manager and
 * configuration ID they are given, the document a child is bound to, and the document the action
 * last ran on. TestDocument keeps its header in a one-column DataTable, Number, so its document ID
 * is whatever value is stored there. Its other members return fixed answers.
 */
using System;
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;

// Components and a document type named in the test configuration; the factory creates them by type name.
namespace GingerWinForms.Tests
{
    /// <summary>
    /// Serves as the welcome component and, through TestDocumentRows, as a document tab.
    /// </summary>
    public class TestComponent : UserControl, IVisualGingerComponent
    {
        public int ConfigID { get; private set; }
        public GingerAppManager AppManager { get; private set; }
        /// <summary>
        /// Always accepts; config must not be null, since its ID is read.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config) { AppManager = value; ConfigID = config.ID; return true; }
        public string GetDisplayName() => "Тест";
        public string GetDescription() => string.Empty;
        public bool Closeable => true;
        public string Caption => "Тест";
        public bool AllowCloseNow() => true;
        public void RefreshView() { }
        public void Release() { }
    }

    /// <summary>
    /// Visual child of the document; the shell test compares Document with the active document
    /// after the window opens.
    /// </summary>
    public class TestDocumentRows : TestComponent, IGingerDocumentVisualComponent
    {
        public IGingerDocument Document { get; private set; }
        public void SetDocument(IGingerDocument value) { Document = value; }
        /// <summary>
        /// The new modifier hides Control.Refresh rather than overriding it, so a call through a
        /// Control reference still reaches the base method.
        /// </summary>
        public new void Refresh() { }
    }

    /// <summary>
    /// Not a Control; in the shell test it appears as the "Пересчитать" tool-strip button rather
    /// than as a tab.
    /// </summary>
    public class TestDocumentAction : IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Static, so it outlives instances and tests; it holds the document of the last Execute
        /// and is null before any Execute.
        /// </summary>
        public static IGingerDocument Executed;
        public int ConfigID { get; private set; }
        public GingerAppManager AppManager { get; private set; }
        public bool SetAppManager(GingerAppManager value, ConfigItem config) { AppManager = value; ConfigID = config.ID; return true; }
        public string GetDisplayName() => "Действие";
        public string GetDescription() => string.Empty;
        public IGingerDocument Document { get; private set; }
        public void SetDocument(IGingerDocument value) { Document = value; }
        public bool LockOnRegistered => false;
        public void Execute() { Executed = Document; }
        public GingerContext ExecuteContext { get; } = new GingerContext();
        public bool ExecuteResult => true;
        public void Release() { }
        public void Dispose() { }
    }

    // A document held in memory: its header is one value, the number.
    public class TestDocument : IGingerDocument
    {
        /// <summary>
        /// Set only in SetAppManager; members that read it throw before that call.
        /// </summary>
        private ConfigDocument _config;
        public int ConfigID => _config.ID;
        public GingerAppManager AppManager { get; private set; }
        /// <summary>
        /// Builds the header table and the value set over it; this must run before SetDocumentID or
        /// DocumentID, both of which go through ValuesController.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            _config = (ConfigDocument)config;
            DataTable t = new DataTable();
            t.Columns.Add("Number", typeof(int));
            DataFields = new DataFieldSet(t);
            DataFields.RetrieveDataTable(t, true);
            ValuesController = new ValueControllerSet(DataFields);
            return true;
        }
        public string GetDisplayName() => _config.DisplayName;
        public string GetDescription() => string.Empty;
        public bool SetDocumentID(object value) { ValuesController.SetValue("Number", value); return true; }
        public object DocumentID => ValuesController.GetValue("Number");
        /// <summary>
        /// Compares text forms, so 7, 7L and "7" count as equal, and null equals only null.
        /// </summary>
        public bool EqualDocumentID(object value) => Equals(DocumentID?.ToString(), value?.ToString());
        public bool HasDocumentID() => DocumentID != null;
        /// <summary>
        /// With no ID the title ends at "№", since concatenating null adds nothing.
        /// </summary>
        public string GetTitleString() => "Документ №" + DocumentID;
        /// <summary>
        /// Loads nothing; it only marks the document as loaded.
        /// </summary>
        public bool LoadData() { DataLoaded = true; return true; }
        public bool DataLoaded { get; private set; }
        public ValueControllerSet ValuesController { get; private set; }
        public DataFieldSet DataFields { get; private set; }
        public ConfigDocument Configuration => _config;
        public int DocumentTypeID => _config.ID;
        public object PrimaryKeyValue => DocumentID;
        public DateTime DocumentDate { get; set; }
        public bool SaveData() => true;
        public bool NotSaved => false;
        public bool IsReadOnly() => false;
        public string KeyFieldName => "Number";
        public DataLoadModel LoadModel => default(DataLoadModel);
        public GingerContext SelectContext { get; } = new GingerContext();
        public ConfigCommandSet CommandsSet => null;
        public bool AllowAdd => false;
        public bool AllowUpdate => true;
        public bool AllowDelete => false;
        public bool ListenMapped => false;
        public void SetListenMapped(bool value) { }
        public bool New(GingerContext inputContext) => false;
        public bool Delete() => false;
        public ValueControllerSet GetNewTitleValuesController() => null;
        public bool CheckBeforeDelete() => false;
        public IChildDataController[] GetChildDataControllers() => new IChildDataController[0];
        public ConfigDataPresentation[] GetChildTablePresentations() => new ConfigDataPresentation[0];
        public void Reload() { }
        public void Refresh() { }
        public void Release() { }
        public void Dispose() { }
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;
        public event EventHandler DocumentContentChanged;
    }
}
