/*
 * Describes one row of a supplier offer: its source ID, name, barcode, prices, order quantity,
 * position in the source file and owning document, plus access to mapped values by mapping field
 * ID. The comparers in this document order rows by a value, then by document name,
 * SourceTableIndex, SourceRowIndex and GetRowID. The DB indexer uses GetRowID as the key and
 * NativeName as the text of index entries.
 */
using GingerCore;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    public interface IOfferRow : IGingerDataObject, IGingerItem
    {
        string NativeID { get; }
        string NativeName { get; }
        string BarCode { get; }

        decimal NativePrice { get; set; }

        decimal Price { get; }

        decimal SalePrice { get; }

        decimal OrderQuantaty { get; set; }

        string Comment { get; }

        object ProductID { get; }

        void SetProductFromDefiner(object productID, IDefineVocabulary definer);

        bool SetDefineProduct(object productID);

        bool Locked { get;set; }

        bool Defined { get; }

        bool IsNew { get;}

        bool Ignored { get; }

        int SourceRowIndex { get; }

        int SourceTableIndex { get; }

        DateTime InputDate { get; set; }

        IOfferDocument Document { get; }

        string[] GetLexems(bool leaveCombinated = true);

        string[] GetLexemsProductName(bool leaveCombinated = true);

        bool SetIgnored(bool value);



        /// <summary>
        /// The row ID is the key stored in LexemOfferRelations and the final tiebreak in the
        /// comparers.
        /// </summary>
        int GetRowID();

        object GetValue(int mappingFieldID);

        string GetStringValue(int mappingFieldID);

        string[] GetStringValues(int[] mappingFieldIDArray);

        object[]  GetValues(int[] mappingFieldIDArray);

        object[] GetValues(string[] dataProperties);

        string GetSerializeString(List<int> mappingFieldIDList, char splitter);

        bool ContainsString(string pattern, int[] mappingFieldIDArray);

        GingerContext GetContext();

        string GetProductName();

        void SetRowID(int value);
    }
}
