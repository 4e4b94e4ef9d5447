/*
 * Fills the mobile export's head, row and search-word tables from offer documents. LoadHeads
 * writes one head row per document. LoadRows writes the price rows and a sorted list of search
 * words taken from every row, with each word kept once. Both methods skip disabled documents when
 * ActiveOffersOnly is set, so the same documents appear in both tables. Prices are recalculated
 * from the row price or native price, the optional markup list and ExRate. Order quantities are
 * copied only when ExportOrder is on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using GingerCore;

namespace RaltaTec
{
	public class ExportMobileCreater : ExportMobileCreaterBase
	{
        /// <summary>
        /// Reads and writes the base class field _exrate. LoadRows multiplies prices by it, but in
        /// native-price mode it does so only for rows whose native price equals the row price.
        /// </summary>
        [UserProperty(true)]
        [PropertyDisplayName("Коэффициент цен.")]
        [PropertyDescription("Величина на которую будет умножаться цена расчета из прайса. Можно использовать для перевода валюты или общей наценки. По умолчанию 1")]
        [PropertyDefaultValue(1)]
        public decimal ExRate
        {
            get { return _exrate; }
            set { _exrate = value; }
        }

        [UserProperty(true)]
        [PropertyDisplayName("Использовать цену в прайсе")]
        [PropertyDescription("Будет использоваться входная цена из прайса. Если курс в прайс-листе 1 то будет умножаться на коэффициент цен")]
        public bool UseNativePriceForOffersWithExRate { get; set; }

        [UserProperty(true)]
        [PropertyDisplayName("Только активные")]
        [PropertyDescription("Выгружать только активные предложения (отмечены галочкой в журнале).")]
        [PropertyDefaultValue("")]
        public bool ActiveOffersOnly { get; set; }

        /// <summary>
        /// When off, every row gets quantity 0 even if the document holds an order quantity.
        /// </summary>
        [UserProperty(true)]
        [PropertyDisplayName("Выгрузить заказ")]
        [PropertyDescription("Выгружать текущие заказы в корзину (для сборки)")]
        [PropertyDefaultValue("")]
        public bool ExportOrder
        {
            get; set;
        }

        protected override void LoadHeads(DataSet ds, IOfferDocument[] documents)
        {
            // An empty or whitespace PartnerNameFormat keeps the document's own partner name.
            // Otherwise the name is built from the format with the partner ID as argument 0, e.g.
            // format "P-{0}" with ID 42 gives "P-42".
            bool allowPartnerName = string.IsNullOrWhiteSpace(PartnerNameFormat);

            DataTable tableHeads = ds.Tables[TABLE_HEADS_NAME];

            foreach (IOfferDocument doc in documents)
            {
                if (ActiveOffersOnly && doc.Disabled) {
                    continue;
                }

                DataRow row = tableHeads.NewRow();
                row[HEAD_DOCID] = doc.DocumentID;
                row[HEAD_DOCDATE] = doc.DocumentDate.ToString("yyyy-MM-dd");
                row[HEAD_PARTNERID] = doc.GetPartnerID();
                if (allowPartnerName)
                {
                    row[HEAD_PARTNERNAME] = doc.PartnerName;
                }
                else
                {
                    row[HEAD_PARTNERNAME] = string.Format(PartnerNameFormat, doc.GetPartnerID());
                }

                row[HEAD_PARTNER_MAIL] = doc.GetOrderMail();

                tableHeads.Rows.Add(row);
            }
        }

        protected override void LoadRows(DataSet ds, IOfferDocument[] documents)
        {
            // Row IDs are written only when the offer service reports that rows carry them;
            // otherwise ROW_ID is left unset.
            bool allowID = _offerService.OfferRowsHaveID;

            DataTable tableRows = ds.Tables[TABLE_ROWS_NAME];
            DataTable tableLexems = ds.Tables[TABLE_LEXEMS];

            // The comparer ignores case and words are lowercased before they are added, so each
            // word is stored once and later written in sorted order.
            SortedSet<string> allLexems = new SortedSet<string>(StringComparer.InvariantCultureIgnoreCase);

            bool haveAverages = false;
            SelfOfferAverageList avgList = null;
            // An unreadable markup string is reported and ends the call before any document is
            // read, so no rows and no words are written.
            if (!string.IsNullOrWhiteSpace(Averages))
            {
                try
                {
                    avgList = new SelfOfferAverageList();
                    avgList.FromSerializeString(Averages);
                    haveAverages = avgList.HaveAverages();
                }
                catch(Exception err)
                {
                    Service.AppManager.SendMessage("Ошибка чтения наценок. " + err.Message, Service.GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }

            foreach (IOfferDocument doc in documents)
            {
                if (ActiveOffersOnly && doc.Disabled)
                {
                    continue;
                }


                for (int i = 0; i < doc.Rows.Count; i++)
                {
                    ExportMobileOfferSettings exSettings = doc.GetExportMobileSettings();

                    DataRow row = tableRows.NewRow();
                    if (allowID)
                    {
                        row[ROW_ID] = doc.Rows[i].GetRowID();
                    }
                    row[ROW_DOCID] = doc.DocumentID;
                    row[ROW_NATIVE_ID] = doc.Rows[i].NativeID;
                    String[] lexems;
                    // The stored name is either the product name or the row's own name, depending
                    // on the document's export settings. It is lowercased in both cases.
                    if (exSettings.UseProductName)
                    {
                        row[ROW_NATIVE_NAME] = doc.Rows[i].GetProductName().ToLower();
                        lexems = doc.Rows[i].GetLexems(false);
                    }
                    else
                    {
                        row[ROW_NATIVE_NAME] = doc.Rows[i].NativeName.ToLower();
                        lexems = doc.Rows[i].GetLexems(false);
                    }
                    // Joins the lowercased words with underscores that also open and close the
                    // string, e.g. words "Red" and "Apple" give "_red_apple_".
                    StringBuilder formattedName = new StringBuilder();
                    formattedName.Append("_");
                    for (int l = 0; l < lexems.Length; l++)
                    {
                        string lexem = lexems[l].ToLower();
                        formattedName.Append(lexem);
                        formattedName.Append("_");

                        // A single character that is neither a letter nor a digit, such as "-",
                        // stays in the formatted name but is kept out of the word list.
                        if (lexem.Length == 1 && !char.IsLetterOrDigit(lexem[0]))
                        {
                            continue;
                        }

                        if (!allLexems.Contains(lexem))
                        {
                            allLexems.Add(lexem);
                        }
                    }
                    row[ROW_FORMATTED_NAME] = formattedName.ToString();
                    row[ROW_PRODUCT_ID] = doc.Rows[i].ProductID;

                    // In native-price mode, ExRate is applied only when the native price equals
                    // the row price, and markups come after it. For example, native 100 and price
                    // 100 with ExRate 1.5 give 150 before markups, while native 100 and price 120
                    // keep 100. Otherwise markups are applied to the row price first and ExRate
                    // last, e.g. 100 marked up to 110 with ExRate 2 ends at 220.
                    decimal price;
                    if (UseNativePriceForOffersWithExRate) {
                        if (doc.Rows[i].NativePrice == doc.Rows[i].Price)
                        {
                            price = doc.Rows[i].NativePrice * ExRate;
                        }
                        else
                        {
                            price = doc.Rows[i].NativePrice;
                        }
                        if (haveAverages)
                        {
                            price = avgList.Calculate(price);
                        }
                    } else {
                        price = doc.Rows[i].Price;
                        if (haveAverages)
                        {
                            price = avgList.Calculate(price);
                        }
                        price *= ExRate;
                    }
                    row[ROW_PRICE] = price;

                    // Only positive order quantities are exported, and only when ExportOrder is
                    // set; the decimal is converted with ValueUtils.DecimalToInt.
                    if(doc.Rows[i].OrderQuantaty > 0 && ExportOrder)
                    {
                        row[ROW_QUANT] = ValueUtils.DecimalToInt(doc.Rows[i].OrderQuantaty);
                    }
                    else
                    {
                        row[ROW_QUANT] = 0;
                    }
                    
                    row[ROW_COMMENT] = string.Empty;
                    tableRows.Rows.Add(row);
                }
            }

            // Words are written once all documents are done, one per row in the first column. Any
            // exception from adding a row is swallowed, so a rejected word is skipped and the
            // remaining words still load.
            foreach (string item in allLexems)
            {
                DataRow row = tableLexems.NewRow();
                row[0] = item;
                try
                {
                    tableLexems.Rows.Add(row);
                }
                catch
                {
                }
            }
        }
    }
}
