/*
 * Declares the central offer service and two helper contracts. IOfferService holds the offer
 * documents collection, the semantic engine, the order manager, the mail service and the basket.
 * It exposes operations that span documents: row selection by lexems or patterns, order export and
 * clearing, creating and updating documents from mail, index rebuilding and field-name lookup.
 * Context listeners, which accept rows, product IDs or global values, register through AddListener
 * and RemoveListener. Journals offer a full reload and a refresh per document.
 * SelectedOfferRowsChanged announces changes to the selection.
 */
using System;
using System.Collections.Generic;
using GingerCore;
using System.Data;
using RaltaTec.ZenlaToCore;
using GingerCore.Mail;
using GingerCore.Config;
using RaltaTec.Models;

namespace RaltaTec
{
    /// <summary>
    /// Journal contract with a full Reload and a RefreshRow that takes one document.
    /// </summary>
    public interface IOfferJournal
    {
        void Reload();

        void RefreshRow(IOfferDocument doc);
    }

    /// <summary>
    /// Listener for context changes; ContextListening can be set at runtime, while
    /// ContextNameListen and Visible are read-only.
    /// </summary>
    public interface IOfferServiceContextListener
    {
        void SetOffer(IOfferRow row);

        void SetProductID(object productID);
        void SetGlobalContextValue(object value);

        bool Visible { get; }

        bool ContextListening { get; set; }
        string ContextNameListen { get; }

    }
    
    public interface IOfferService : IGingerService
    {
        /// <summary>
        /// Capability flags; all of them are read-only on this contract.
        /// </summary>
        bool UseOffersSelectionForOrder { get; }

        bool AllowNewOffer { get; }
        bool AllowUpdateSourceOffer { get; }
        bool AllowDeleteOffer { get; }
        bool AllowDefineOffer { get; }
        bool HaveIsNewMarker { get; }
        bool UpdateOfferInMainWindow { get; }
        bool LexemsInLabelStyle { get; }

        string WordInfoFormat { get; set; }

        SemanticEngine Engine { get; }

        OfferDocumentsCollection OfferDocuments { get; }

        IOrderManager OrderManager { get; }

        MailService MailService { get; }

        OffersBasket Basket { get; }

        bool UseBasket { get; }

        NameParser GetDefaultParser();

        IOffersVisualComponentManager VisualManager { get; }

        DataFieldSet DataFields { get; }

        List<string> PriceListKeyWordsList { get; }

        void ExecuteNewOffer();

        /// <summary>
        /// showDocument defaults to true, so a caller must pass false explicitly to keep the new
        /// document from being shown.
        /// </summary>
        IOfferDocument ExecuteNewOfferFromFile(string fileName, GingerContext context, bool showDocument = true);

        bool ExecuteUpdateOfferFromFile(IOfferDocument doc, string fileName, bool showDoc = true);

        bool DeleteDocument(IOfferDocument doc);

        bool IsFileExtensionSupported(string fileName);


        string GetDataPath();


        /// <summary>
        /// Omitting onlySerializable passes true.
        /// </summary>
        List<int> GetSortedFieldsID(bool onlySerializable = true);

        ConfigDataFieldSet GetConfigDataFieldSet();

        OfferRowDataField[] ProduceOfferRowFields();

        DataFieldSet GetOfferRowsDataFieldSetForTable();

        bool HasOuterRequiedLexem(OfferNameProducer nameProducer, IOfferRow row);

        List<IOfferRow> SelectedRows { get; }

        ///// selection

        IOfferRow[] GetOffersSelection();

        /// <summary>
        /// Selection members: GetOfferSelectionRow reads one entry of the selection by int index,
        /// ClearOffersSelection and RemoveRowFromSelection shrink the selection, and
        /// SelectedOfferRowsChanged is the event subscribers use to follow it.
        /// </summary>
        IOfferRow GetOfferSelectionRow(int index);

        void ClearOffersSelection();

        void RemoveRowFromSelection(IOfferRow row);

        event EventHandler SelectedOfferRowsChanged;

        List<IOfferRow> SelectWith(string pattern);

        /// <summary>
        /// Three overloads: the first takes lexem groups, the second takes the same groups and also
        /// returns limited through an out parameter, and the third takes an OfferNameProducer with
        /// an optional checkResults flag that defaults to false.
        /// </summary>
        List<IOfferRow> SelectOffersRows(string[][] selectLexems, string[][] exceptLexems);

        List<IOfferRow> SelectOffersRows(string[][] selectLexems, string[][] exceptLexems, out bool limited);

        List<IOfferRow> SelectOffersRows(OfferNameProducer nameProducer, out bool limited, bool checkResults = false);





        bool LockQuickOrder { get; }

        string GetOrderTabulatedString(IOfferDocument doc);

        bool CanExportNativeOrder(IOfferDocument doc);



        void CheckMailForUpdates(MailAccount account);

        object[][] CreateOffersSelectionExportArray(DataField[] fields, List<IOfferRow> selectedRows);

        string ExportNativeOffer(IOfferDocument doc);

        /// <summary>
        /// The export methods return bool and take an IExporter plus an output file name;
        /// ExportOrders is the only one that takes no document or row list.
        /// </summary>
        bool ExportOrderSimple(IOfferDocument doc, IExporter exporter, string outputFileName);

        bool ExportOrderNative(IOfferDocument doc, IExporter exporter, string outputFileName);

        bool ExportOrders(IExporter exporter, string outputFileName);

        bool ExportOfferRows(List<IOfferRow> lst, IExporter exporter, string exportName, string fileName);



        bool EditPriceListKeyWords();

        bool EditWordInfoDialog(WordInfo info);

        void SaveWordInfo(WordInfo info);

        void SendSearchName(string value);


        /// <summary>
        /// Creating and updating documents from mail take the attachment file name separately from
        /// the MailMessageInfo; notOpenDialog defaults to false.
        /// </summary>
        IOfferDocument CreateDocumentFromMailInfo(MailMessageInfo info, string attachmentFileName);


        bool UpdateDocumentFromFile(IOfferDocument document, string fileName);

        bool UpdateDocumentFromMailInfo(MailMessageInfo info, IOfferDocument document, string attachmentFileName, bool notOpenDialog = false);

        bool CheckDocumentIsActual(IOfferDocument doc);

        int DocumentTypeID { get; }

        OffersMatrix GetMatrix(bool activeOnly = false);

        /// <summary>
        /// AddListener and RemoveListener take the listener contract declared above.
        /// </summary>
        void AddListener(IOfferServiceContextListener listener);
        void RemoveListener(IOfferServiceContextListener listener);


        /// <summary>
        /// translateGlobalContext defaults to true.
        /// </summary>
        void SetOfferRowInContext(IOfferRow row, bool translateGlobalContext = true);

        bool UseAppManagerToShowOffer { get; }

        void SaveEngineData();

        void LoadEngineData();

        void ExportEngineData();

        void ReindexAllOffers();

        void ResetDefaultParser();

        void RebuilIndexAll();

        void ShowParserSetup();

        bool AddOrder(string nativeName, decimal quant, int partnerID);

        void Restart();

        void CheckAllDocumentsActual(string description, string formatStringStepSecription);

        bool OfferRowsHaveID { get; }

        bool ImportMobilePMOrder(MobilePMOrderDocument doc);


        /// <summary>
        /// The FieldName properties supply the names used for offer row data fields;
        /// GetFieldInternalMapping takes such a dataPropertyName and returns an int.
        /// </summary>
        string FieldNameRowID { get; }
        string FieldNameNativeID { get; }
        string FieldNameBarCode { get; }
        string FieldNameNativeName { get; }
        string FieldNameFormattedNativeName { get; }
        string FieldNameProductID { get; }
        string FieldNameProductName { get; }
        string FieldNameNativePrice { get; }
        string FieldNameComment { get; }
        string FieldNamePrice { get; }
        string FieldNameOrder { get; }
        string FieldNameDocID { get; }
        string FieldNameDocDate { get; }
        string FieldNamePartnerID { get; }
        string FieldNamePartnerName { get; }
        string FieldNameSourceTableName { get; }
        string FieldNameSourceTableIndex { get; }
        string FieldNameSourceRowIndex { get; }
        string FieldNameSourceOrderColumnIndex { get; }
        string FieldNameIsNew { get; }
        string FieldNameSalePrice { get; }

        int GetFieldInternalMapping(string dataPropertyName);

        DataTable ExportAllOrderTable();

        DataTable ExportDocOrderTable(IOfferDocument doc);

        /// <summary>
        /// withConfirm defaults to true for both clear methods, so skipping confirmation needs an
        /// explicit false.
        /// </summary>
        void ClearOrderAll(bool withConfirm = true);

        void ClearOrderDocument(IOfferDocument doc, bool withConfirm = true);

        int SaveOrderHistoryComponentID { get; set; }

        /// <summary>
        /// Both request-creation methods report success through the bool result and return the new
        /// IRequestDocument through an out parameter.
        /// </summary>
        bool CreateRequestDocumentFromOrder(IOfferDocument offerDoc, out IRequestDocument requestDoc);

        bool CreateRequestDocumentFromRow(IOfferRow row, out IRequestDocument requestDoc);

        bool CanRequest { get; }

        int RequestDocumentConfigID { get; }

        int LimitCheckResults { get; }

        void EditLimitResults();

        /// <summary>
        /// noRebuildIndex defaults to false.
        /// </summary>
        bool InputCombination(string inputName, bool noRebuildIndex = false);

        void WriteExchangeDataSet();


        SelectionOffersManager GetSelectionManager();

        GingerCore.IPriceMarkupCalculator Averages { get; }

        bool UseAverages { get; }

        IOfferRow FindOfferRow(int rowID);

        /// <summary>
        /// partnerID is typed object and the result is an array, so one partner can map to several
        /// documents.
        /// </summary>
        IOfferDocument[] GetOfferDocumentsByPartnerID(object partnerID);
    }
}
