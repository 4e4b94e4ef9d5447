/*
 * Stands in for the offer screens with scripted answers taken from static fields that every
 * instance shares. ShowCreateOfferDialog runs a real import: it creates a document through
 * Service, attaches and preloads a loader, hands the mapper to the test's Mapping callback, fills
 * the rows and saves the loader settings. The file dialogs answer from SelectedFile. Most other
 * dialogs decline and leave out values null. Calls only grows and is never cleared here.
 */
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Mail;
using RaltaTec.Models;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Tests
{
    // The WinForms offer screens (PMLibWinForms) stand in here as a scripted user: the service creates this by
    // VisualManagerTypeName, dialogs answer from the fields set by the test, window calls are recorded.
    public class TestVisualManager : IOffersVisualComponentManager
    {
        /// <summary>
        /// When null, ShowSelectOfferSourceDialog and ExportNativeOfferDialog return false and
        /// SelectOfferFileName returns null.
        /// </summary>
        public static string SelectedFile;
        /// <summary>
        /// Invoked once per ShowCreateOfferDialog, so it must be set before that call or the
        /// invocation throws a NullReferenceException.
        /// </summary>
        public static System.Action<OfferSourceColumnMapper> Mapping;
        public static List<string> Calls = new List<string>();

        /// <summary>
        /// Must be assigned before ShowCreateOfferDialog, which creates its document from it.
        /// </summary>
        public OfferServiceBase Service { get; set; }
        public void ShowOfferDocumentImport(IOfferDocument doc, DataSet sourceDataset, int selectedTableIndex = 0) { }
        // As the PMLibWinForms FormNewOffersAndMapping: load the file, map the first sheet, fill the rows, keep the mapping.
        public IOfferDocument ShowCreateOfferDialog(string fileName, GingerContext newDocumentContext = null)
        {
            IOfferDocument doc = Service.CreateDocument();
            doc.SourceFileName = fileName;
            // The loader has to be attached before LoaderSourceRows is used on the next lines.
            OfferRowsLoaderUtil.SetLoader(doc, fileName);
            doc.LoaderSourceRows.FullPreload(fileName);
            OfferRowsLoaderExcel excel = doc.LoaderSourceRows as OfferRowsLoaderExcel;
            // An Excel loader gets a new mapper for sheet 0 from AddMapper(0). Any other loader
            // uses the document's own Mapper.
            Mapping(excel != null ? excel.AddMapper(0) : doc.Mapper);
            // Any result other than successfull yields null, and the settings are then not
            // written.
            if (doc.LoaderSourceRows.FillDocument(fileName) != OfferLoadResult.successfull)
                return null;
            doc.LoaderSourceRows.WriteSettings();
            return doc;
        }
        /// <summary>
        /// Updating rows is declined, while QueryForDelete below always confirms.
        /// </summary>
        public bool ShowUpdateOfferRowsDialog(IOfferDocument doc, string fileName) { return false; }
        public bool ShowSelectOfferSourceDialog(IOfferDocument doc, out string sourceFile) { sourceFile = SelectedFile; return sourceFile != null; }
        public bool QueryForDelete(IOfferDocument doc) { return true; }
        public void ShowOfferDocument(IOfferDocument doc) { Calls.Add("ShowOfferDocument"); }
        public void ShowOfferUpdater(IOfferDocument doc, string fileName) { }
        public void ShowOffersTree() { }
        public void ShowOffersSearch() { }
        public void ShowOffersArticulSearch() { }
        public void ShowRowsSelection() { }
        public void SendSearchName(string searchName) { }
        public void ShowMailAccountsForDownload() { }
        /// <summary>
        /// Both overloads record the same name, so tests cannot tell them apart.
        /// </summary>
        public void UpdateOffersTree() { Calls.Add("UpdateOffersTree"); }
        public void UpdateOffersTree(IOfferDocument doc) { Calls.Add("UpdateOffersTree"); }
        public void CloseOfferDocument(IOfferDocument doc) { }
        /// <summary>
        /// Returns the same info unchanged and reports that nothing was edited.
        /// </summary>
        public bool EditWordInfo(WordInfo info, out WordInfo newWordInfo) { newWordInfo = info; return false; }
        public void BuildQuickButtons() { }
        public IGingerFormatter GetExRateMethodIDFormatter() { return null; }
        public bool ExportNativeOfferDialog(IOfferDocument doc, out string fileName) { fileName = SelectedFile; return fileName != null; }
        public bool SendOrder(IOfferDocument doc) { return false; }
        public bool SendOrder(IOfferDocument doc, IOfferOrderAloneCollection quantityCollection, string bodyText = null, string subjectText = null) { return false; }
        public bool SendOrderFromRow(IOfferRow row) { return false; }
        public bool EditOfferKeyWords() { return false; }
        public void CheckOffersForMailUpdates() { }
        public void CheckOffersForMailUpdates(MailAccount account) { }
        public bool EditParserSettings(NameParser parser) { return false; }
        /// <summary>
        /// Returns an empty array, so no source tables are selected.
        /// </summary>
        public DataTable[] SelectSourceTablesForNewOffers(DataSet ds) { return new DataTable[0]; }
        public string SelectOfferFileName() { return SelectedFile; }
        public void SaveDataSet(DataSet ds, string defaultName, string filter) { }
        /// <summary>
        /// This method and the selection methods after it decline and leave their out values null.
        /// </summary>
        public bool SelectProductForDefine(IOfferRow row, out object productID) { productID = null; return false; }
        public bool SelectCombination(string inputName, out string combination) { combination = null; return false; }
        public bool SelectTranslation(string inputName, out string combination) { combination = null; return false; }
        public bool SelectByTemplateBrandPM(ParfumService ps, string template, out BrandPM brand) { brand = null; return false; }
        public bool SelectByTemplateLinePM(ParfumService ps, BrandPM brand, string template, out LinePM line) { line = null; return false; }
    }
}
