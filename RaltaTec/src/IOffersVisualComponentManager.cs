/*
 * Declares the user-interface contracts of the offer subsystem. IAutoDefineComponent defines
 * single rows into an AutoDefineList and exposes a Stop flag. IDefineVocabulary defines whole
 * documents or updates the product of one row. IOffersVisualComponentManager is bound to an
 * OfferServiceBase and declares dialogs and views for creating, importing, updating, searching and
 * deleting offers, for sending orders, and for picking products, combinations, brands and lines.
 * Most of its dialog methods return bool and hand their results back through out parameters.
 */
using GingerCore;
using GingerCore.Mail;
using RaltaTec.Models;
using RaltaTec.ZenlaToCore;
using System.Data;

namespace RaltaTec
{
    public interface IAutoDefineComponent : IGingerComponent {
        bool DefineOffer(IOfferRow row, AutoDefineList outputList);
        void ReleaseData();
        bool Stop { get; }
    }

    public interface IDefineVocabulary
    {
        int VocID { get; }
        bool DefineOffer(IOfferDocument doc);
        bool Update(IOfferRow row, object newProductID);
    }

    public  interface IOffersVisualComponentManager
    {


        OfferServiceBase Service { get; set; }

        /// <summary>
        /// selectedTableIndex defaults to 0, the first table of sourceDataset.
        /// </summary>
        void ShowOfferDocumentImport(IOfferDocument doc, DataSet sourceDataset, int selectedTableIndex = 0);

        /// <summary>
        /// newDocumentContext is optional and defaults to null.
        /// </summary>
        IOfferDocument ShowCreateOfferDialog(string fileName, GingerContext newDocumentContext = null);

        bool ShowUpdateOfferRowsDialog(IOfferDocument doc, string fileName);

        bool ShowSelectOfferSourceDialog(IOfferDocument doc, out string sourceFile);

        bool QueryForDelete(IOfferDocument doc);

        void ShowOfferDocument(IOfferDocument doc);
        void ShowOfferUpdater(IOfferDocument doc, string fileName);

        void ShowOffersTree();

        void ShowOffersSearch();

        void ShowOffersArticulSearch();

        void ShowRowsSelection();

        void SendSearchName(string searchName);

        void ShowMailAccountsForDownload();

        void UpdateOffersTree();

        void UpdateOffersTree(IOfferDocument doc);

        void CloseOfferDocument(IOfferDocument doc);

        bool EditWordInfo(WordInfo info, out WordInfo newWordInfo);

        void BuildQuickButtons();

        IGingerFormatter GetExRateMethodIDFormatter();

        bool ExportNativeOfferDialog(IOfferDocument doc, out string fileName);

        bool SendOrder(IOfferDocument doc);

        /// <summary>
        /// This overload takes quantities from an IOfferOrderAloneCollection and accepts optional
        /// body and subject texts, both of which default to null.
        /// </summary>
        bool SendOrder(IOfferDocument doc, IOfferOrderAloneCollection quantityCollection, string bodyText = null, string subjectText = null);

        bool SendOrderFromRow(IOfferRow row);

        bool EditOfferKeyWords();

        void CheckOffersForMailUpdates();

        void CheckOffersForMailUpdates(MailAccount account);

        bool EditParserSettings(ZenlaToCore.NameParser parser);

        DataTable[] SelectSourceTablesForNewOffers(DataSet ds);

        string SelectOfferFileName();
        void SaveDataSet(DataSet ds, string defaultName, string filter);


        bool SelectProductForDefine(IOfferRow row, out object productID);

        bool SelectCombination(string inputName, out string combination);
        bool SelectTranslation(string inputName, out string combination);

        /// <summary>
        /// SelectByTemplateLinePM needs a BrandPM, such as the one this method returns, so brand
        /// selection comes before line selection.
        /// </summary>
        bool SelectByTemplateBrandPM(ParfumService ps, string template, out  BrandPM brand);

        bool SelectByTemplateLinePM(ParfumService ps, BrandPM brand, string template, out LinePM line);
    }
}
