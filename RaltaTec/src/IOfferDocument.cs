/*
 * Contract for one offer document: its rows, lexem and articul indexes, column mapper, source file
 * and mapping settings, and an order kept per row. Order members work together: SetOrdered records
 * a quantity for a row, GetOrdered and GetOrderedRows read it back, the native and base sum
 * methods total it, and ClearOrder empties it. Source members read, replace or export the
 * underlying file. The Select methods query rows by lexem arrays, by a template string or by a
 * linked product ID.
 */
using System.Collections.Generic;
using GingerCore;
using RaltaTec.ZenlaToCore;
using System.Runtime.Remoting.Messaging;

namespace RaltaTec
{
    public interface IOfferDocument : IGingerDocument
    {
        IOfferService Service { get; set; }

        OfferRowsCollection Rows { get; }

        OfferSourceColumnMapper Mapper { get; }

        OfferIndex IndexLexem { get; }

        IndexArticuls IndexArticul { get; }

        OfferSourceType SourceType { get; }

        int Rate { get; }

        string DisplayName { get; }

        int GetPartnerID();

        string PartnerName { get; }



        bool Disabled { get; set; }

        string SourceFileName { get; set; }

        string MappingSettings { get; set; }

        string MappingListSettings { get; set; }

        decimal PriceFactor { get; }

        bool ExtendedSource { get; set; }



        void SetOrdered(IOfferRow row, decimal quant);

        bool GetOrderExists();

        decimal GetOrdered(IOfferRow row);

        decimal GetOrderNativeSum();

        decimal GetOrderBaseSum();

        void ClearOrder();

        OfferMailDetector GetDetector();

        void ResetDetector(OfferMailDetector result);

        void UpdateMailDetectSettings(string settingString);

        string GetSourcePath();







        List<IOfferRow> GetOrderedRows();

        /// <summary>
        /// Takes lexem groups as jagged arrays, one for selection and one for exclusion, in the
        /// same shape as IOfferService.SelectOffersRows.
        /// </summary>
        List<IOfferRow> SelectOfferRows(string[][] selectLexems, string[][] exceptLexems);
        List<IOfferRow> SelectOfferRowsWith(string template);
        /// <summary>
        /// productID is typed object, so the signature leaves the product key type to the
        /// implementation.
        /// </summary>
        List<IOfferRow> SelectOfferRowsLinked(object productID);

        void ReloadAll();

        void ReloadOfferRows();

        void ResetIndex();

        NameParser GetParser();

        OfferRowsLoaderBase LoaderSourceRows { get; set;}

        bool AllowRuntimeMapping { get; }

        bool UpdateSource(string fileName);

        bool UpdateSourceDialog();

        byte[] GetSourceBytes();

        int GetSourcePriceIndex(int tableIndex);

        void ResetMappingList();

        /// <summary>
        /// SetMapping and GetMapping both take an OfferSourceType, so a mapping list is set and
        /// read per source type.
        /// </summary>
        void SetMapping(OfferSourceColumnMapperList mappingCollection, OfferSourceType sourceType);

        OfferSourceColumnMapperList GetMapping(OfferSourceType sourceType);

        bool HasMapper(string fileName);

        string ExportSourceFile();

        string GetOrderMail();

        decimal GetPrice(IOfferRow row);

        decimal GetSalePrice(IOfferRow row);

        bool DeActivateOfferRow(IOfferRow row);

        ExportMobileOfferSettings GetExportMobileSettings();

        bool CheckActual();
    }
}
