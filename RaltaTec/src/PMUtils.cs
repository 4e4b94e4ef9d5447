/*
 * Static helpers that move price-list data between in-memory objects, DataSets and Excel files.
 * WriteArrayToExcel writes a jagged array to a new workbook, with an optional caption row and
 * per-column formats. PrepareExportDataSet and CreateExchangeDataSet both walk the service's offer
 * documents and their rows into new DataTables and add synonym data from the service's engine. The
 * first builds a slim export, and the second builds a full exchange set named by the public table
 * and column fields below. ReadDataSetFromExcelBytes turns workbook bytes into a DataSet, and
 * ChangeExcelFormatNew saves an .xls file as .xlsx beside it.
 */
using ExcelDataReader;
using GingerCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace RaltaTec
{
    public static class PMUtils
    {
        public static string ProductName = "ProductName";
        public static string NativePrice = "NativePrice";
        

        /// <summary>
        /// Table names of the set built by CreateExchangeDataSet. They must differ from every table
        /// name in the engine's data set, because adding a copied table with the same name to that
        /// set throws.
        /// </summary>
        public static string PartnersTableName = "Partners";
        public static string ProductsTableName = "Products";
        public static string OfferTitlesTableName = "OfferDocs";
        public static string OfferRowsTableName = "OfferRows";


        /// <summary>
        /// EmailFielName is also the column read from the source partner table. The remaining names
        /// are offer-title columns filled from each document.
        /// </summary>
        public static string EmailFielName = "Email";
        public static string MappingSingle = "MappingSettings";
        public  static string MappingMulti = "MappingListSettings";
        public static string ExRate = "ExRate";

        public static string MailDetect = "MailDetectSettings";
           
        /// <summary>
        /// Writes every row of itemsArray to one new worksheet and saves the package to fileName.
        /// When dataFields is given, row 1 holds the captions and data starts at row 2. Otherwise
        /// data starts at row 1 and no formats are applied. Column j of every row lines up with
        /// dataFields[j].
        /// </summary>
        public static void WriteArrayToExcel(object[][] itemsArray, string workSheetName, string fileName, DataField[] dataFields = null)
        {
            bool useFields = false;            
            // Maps a zero-based column index to an Excel number format. It is filled only for Date
            // and Money fields and applied only to data cells, never to captions.
            Dictionary<int, string> formats = new Dictionary<int, string>();
            using (OfficeOpenXml.ExcelPackage package = new OfficeOpenXml.ExcelPackage())
            {
                OfficeOpenXml.ExcelWorksheet ws = package.Workbook.Worksheets.Add(workSheetName);
                if (dataFields != null)
                {
                    for (int i = 0; i < dataFields.Length; i++)
                    {
                        var col = ws.Column(i + 1);
                        if (dataFields[i].Width > 0)
                        {
                            // The field width is divided by four for the sheet column, so Width 40
                            // gives a column width of 10. A zero or negative width keeps the
                            // default.
                            col.Width = dataFields[i].Width / 4;
                        }

                        if (dataFields[i].ValueType == GingerValueType.Date)
                        {
                            formats.Add(i, DateTimeFormatInfo.InvariantInfo.ShortDatePattern);
                        }
                        else if (dataFields[i].ValueType == GingerValueType.Money)
                        {
                            // Two decimals, with digit groups separated by spaces.
                            formats.Add(i, "### ### ##0.00");
                        }

                        ws.Cells[1, i + 1].Value = dataFields[i].Caption;
                    }
                    useFields = true;
                }
                // Rows may differ in length. Each row fills as many columns as it has, and a cell
                // gets a format only when its column index has one.
                for (int i = 0; i < itemsArray.Length; i++)
                {
                    for (int j = 0; j < itemsArray[i].Length; j++)
                    {
                        if (useFields)
                        {
                            // Shifted down one row to leave row 1 for the captions.
                            ws.Cells[i + 2, j + 1].Value = itemsArray[i][j];
                            if (formats.ContainsKey(j))
                            {
                                ws.Cells[i + 2, j + 1].Style.Numberformat.Format = formats[j];
                            }                            
                        }
                        else
                        {
                            ws.Cells[i + 1, j + 1].Value = itemsArray[i][j];
                        }                          
                    }
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Builds partners, synonyms, offer headers and offer rows from enabled documents only.
        /// Every header has NotSendClients set to false. A DocumentID repeated among enabled
        /// documents breaks the offers_head primary key and throws.
        /// </summary>
        public static DataSet PrepareExportDataSet(IOfferService service)
        {
            DataSet retvalue = new DataSet("PMExport");

            DataTable partners = retvalue.Tables.Add("partners");
            DataColumn dcPartner_ID = partners.Columns.Add("id", typeof(int));
            partners.Columns.Add("name", typeof(string));
            partners.PrimaryKey = new DataColumn[] { dcPartner_ID };

            DataTable synonims = retvalue.Tables.Add("synonyms");
            DataColumn dcSynonimID = synonims.Columns.Add("SynonimID", typeof(int));
            synonims.Columns.Add("SynonimLexems", typeof(string));
            synonims.PrimaryKey = new DataColumn[] { dcSynonimID };

            DataTable head = retvalue.Tables.Add("offers_head");
            DataColumn dcDoc_ID = head.Columns.Add("id", typeof(int));
            head.Columns.Add("DocDate", typeof(DateTime));
            head.Columns.Add("PartnerID", typeof(int));
            head.Columns.Add("NotSendClients", typeof(bool));
            head.PrimaryKey = new DataColumn[] { dcDoc_ID };

            DataTable rows = retvalue.Tables.Add("offers_rows");
            DataColumn dcRow_ID = rows.Columns.Add("id", typeof(int));
            rows.Columns.Add("NativeName", typeof(string));
            rows.Columns.Add("FormattedNativeName", typeof(string));
            rows.Columns.Add("Price", typeof(decimal));
            rows.Columns.Add("DocID", typeof(int));
            rows.PrimaryKey = new DataColumn[] { dcRow_ID };

            // This id runs across all documents. For example, two enabled documents with 3 and 2
            // rows give row ids 1 to 5, and the second document's rows get 4 and 5.
            int row_id = 1;

            for (int i = 0; i < service.OfferDocuments.Count; i++)
            {
                if (!service.OfferDocuments[i].Disabled)
                {
                    DataRow row;

                    // Find on the primary key keeps one row per partner id, and the name comes
                    // from the first enabled document with that id.
                    if (partners.Rows.Find(service.OfferDocuments[i].GetPartnerID()) == null)
                    {
                        DataRow partRow = partners.NewRow();
                        partRow[0] = service.OfferDocuments[i].GetPartnerID();
                        partRow[1] = service.OfferDocuments[i].PartnerName;
                        partners.Rows.Add(partRow);
                    }

                    row = head.NewRow();
                    row[0] = service.OfferDocuments[i].DocumentID;
                    row[1] = service.OfferDocuments[i].DocumentDate;
                    row[2] = service.OfferDocuments[i].GetPartnerID();
                    row[3] = false;
                    head.Rows.Add(row);
                    // The document's parser supplies FormattedNativeName for each of its rows.
                    ZenlaToCore.NameParser mslInfo = service.OfferDocuments[i].GetParser();
                    for (int j = 0; j < service.OfferDocuments[i].Rows.Count; j++)
                    {
                        DataRow rowRow = rows.NewRow();
                        rowRow[0] = row_id;
                        rowRow[1] = service.OfferDocuments[i].Rows[j].NativeName;
                        rowRow[2] = mslInfo.GetFormattedValue(service.OfferDocuments[i].Rows[j].NativeName);
                        rowRow[3] = service.OfferDocuments[i].Rows[j].Price;
                        rowRow[4] = service.OfferDocuments[i].DocumentID;
                        rows.Rows.Add(rowRow);
                        row_id++;
                    }
                }
            }

            // Only the id and lexem columns are copied from the engine table named by
            // NameSynonimsTable.
            DataTable synonimsTable = service.Engine.EngineDataSet.Tables[service.Engine.NameSynonimsTable];
            for (int i = 0; i < synonimsTable.Rows.Count; i++)
            {
                DataRow rowSyn = synonims.NewRow();
                rowSyn[0] = synonimsTable.Rows[i][ZenlaToCore.SemanticEngine.COLUMN_SYNONIM_ID];
                rowSyn[1] = synonimsTable.Rows[i][ZenlaToCore.SemanticEngine.COLUMN_SYNONIMS];
                synonims.Rows.Add(rowSyn);
            }

            // AcceptChanges marks every added row Unchanged, so the returned set carries no
            // pending changes.
            partners.AcceptChanges();
            head.AcceptChanges();
            rows.AcceptChanges();
            synonims.AcceptChanges();

            return retvalue;
        }

        /// <summary>
        /// 1 and 2 each have their own text. Any other value, including 0 and negatives, gets the
        /// third text.
        /// </summary>
        public static string GetSynonimStatusDescription(int statusID)
        {
            if(statusID == 1)
            {
                return "Выбирать и проверять";
            }
            else if(statusID == 2)
            {
                return "Всегда пропускать";
            }

            return "Только выбирать";
        }

        /// <summary>
        /// ExcelDataReader chooses the reader from the stream content, and AsDataSet yields one
        /// table per worksheet. Code page 1251 is used only as a fallback when the file does not
        /// state its encoding.
        /// </summary>
        public static DataSet ReadDataSetFromExcelBytes(byte[] bytes)
        {
            DataSet retvalue = null;
            using (MemoryStream mem = new MemoryStream(bytes))
            {
                ExcelReaderConfiguration conf = new ExcelReaderConfiguration();
                conf.FallbackEncoding = Encoding.GetEncoding(FileCodePages.WINDOWS_1251);
                using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(mem, conf))
                {
                    retvalue = reader.AsDataSet();
                }
            }

            return retvalue;
        }

        /// <summary>
        /// Column names come from the service's field-name properties, so the source tables must
        /// use the same names. Unlike PrepareExportDataSet, this includes disabled documents.
        /// </summary>
        public static DataSet CreateExchangeDataSet(OfferServiceBase service, DataTable sourcePartnes, DataTable sourceProducts)
        {
            DataSet tmpSet = new DataSet("ExchangePM");

            DataTable partners = new DataTable(PartnersTableName);
            partners.Columns.Add(service.FieldNamePartnerID, typeof(int));
            partners.Columns.Add(service.FieldNamePartnerName);
            partners.Columns.Add(EmailFielName);
            tmpSet.Tables.Add(partners);
            // sourcePartnes must not be null and must have the partner id, partner name and Email
            // columns.
            foreach (DataRow row in sourcePartnes.Rows)
            {
                DataRow newRow = partners.NewRow();
                newRow[service.FieldNamePartnerID] = row[service.FieldNamePartnerID];
                newRow[service.FieldNamePartnerName] = row[service.FieldNamePartnerName];
                newRow[EmailFielName] = row[EmailFielName];
                partners.Rows.Add(newRow);
            }
            partners.AcceptChanges();


            DataTable products = new DataTable(ProductsTableName);
            products.Columns.Add(service.FieldNameProductID, typeof(int));
            products.Columns.Add(service.FieldNameProductName);
            tmpSet.Tables.Add(products);
            // A null sourceProducts is allowed and leaves the products table empty.
            if (sourceProducts != null)
            {
                foreach (DataRow row in sourceProducts.Rows)
                {
                    DataRow newRow = products.NewRow();
                    newRow[service.FieldNameProductID] = row[service.FieldNameProductID];
                    newRow[service.FieldNameProductName] = row[service.FieldNameProductName];
                    products.Rows.Add(newRow);
                }
                products.AcceptChanges();
            }

            DataTable offerTitles = new DataTable(OfferTitlesTableName);
            offerTitles.Columns.Add(service.FieldNameDocID, typeof(int));
            offerTitles.Columns.Add(service.FieldNameDocDate, typeof(DateTime));
            offerTitles.Columns.Add(service.FieldNamePartnerID);
            offerTitles.Columns.Add(MappingSingle );
            offerTitles.Columns.Add(MappingMulti);
            offerTitles.Columns.Add(ExRate, typeof(decimal));            
            offerTitles.Columns.Add(MailDetect);
            tmpSet.Tables.Add(offerTitles);

            DataTable offerRows = new DataTable(OfferRowsTableName);            
            offerRows.Columns.Add(service.FieldNameNativeID);
            offerRows.Columns.Add(service.FieldNameBarCode);
            offerRows.Columns.Add(service.FieldNameNativeName);
            offerRows.Columns.Add(service.FieldNameNativePrice, typeof(decimal));
            offerRows.Columns.Add(service.FieldNameProductID);
            offerRows.Columns.Add(service.FieldNameDocID);
            tmpSet.Tables.Add(offerRows);

            foreach(IOfferDocument doc in service.OfferDocuments)
            {
                DataRow newRow = offerTitles.NewRow();
                newRow[service.FieldNameDocID] = doc.DocumentID;
                newRow[service.FieldNameDocDate] = doc.DocumentDate;
                newRow[service.FieldNamePartnerID] = doc.GetPartnerID();
                newRow[MappingSingle ] = doc.MappingSettings;
                newRow[MappingMulti] = doc.MappingListSettings;
                // MailDetect is read from every document (its configuration holds the field), while a missing
                // ExRate defaults to 1.
                newRow[MailDetect] = doc.ValuesController[MailDetect].Value;
                if(doc.ValuesController.Contains(ExRate))
                {
                    newRow[ExRate] = doc.ValuesController[ExRate].Value;
                }
                else
                {
                    newRow[ExRate] = 1;
                }
                offerTitles.Rows.Add(newRow);

                foreach(IOfferRow row in doc.Rows)
                {
                    DataRow rowRow = offerRows.NewRow();
                    rowRow[service.FieldNameNativeID] = row.NativeID;
                    rowRow[service.FieldNameBarCode] = row.BarCode;
                    rowRow[service.FieldNameNativeName] = row.NativeName;
                    rowRow[service.FieldNameNativePrice] = row.NativePrice;
                    rowRow[service.FieldNameProductID] = row.ProductID;
                    rowRow[service.FieldNameDocID] = doc.DocumentID;
                    offerRows.Rows.Add(rowRow);
                }
            }

            offerTitles.AcceptChanges();
            offerRows.AcceptChanges();

            // Copies are added because a DataTable can belong to only one DataSet, and adding the
            // engine's own tables would throw.
            foreach (DataTable table in service.Engine.EngineDataSet.Tables)
            {
                tmpSet.Tables.Add(table.Copy());
            }

            // This also marks rows in the copied engine tables Unchanged, since Copy keeps their
            // row states.
            tmpSet.AcceptChanges();

            return tmpSet;
        }

        /// <summary>
        /// Only files whose extension is .xls, compared without regard to case, are converted; any
        /// other file returns true at once. The package is saved as a new file beside the original,
        /// so Prices.XLS becomes Prices.xlsx. Any exception is caught, and its message is returned
        /// through error with a false result.
        /// </summary>
        public static bool ChangeExcelFormatNew(string fileName, out string error)
        {
            error = string.Empty;

            if (!Path.GetExtension(fileName).Equals(".xls", StringComparison.CurrentCultureIgnoreCase )) return true;

            try
            {
                DataSet data = ReadDataSetFromExcelBytes(File.ReadAllBytes(fileName));
                using (OfficeOpenXml.ExcelPackage pack = new OfficeOpenXml.ExcelPackage())
                {
                    foreach (DataTable table in data.Tables)
                    {
                        pack.Workbook.Worksheets.Add(table.TableName).Cells["A1"].LoadFromDataTable(table, false);
                    }
                    string newFileName = Path.ChangeExtension(fileName, ".xlsx");
                    pack.SaveAs(new FileInfo(newFileName));
                    return true;
                }
            }
            catch(Exception ex)
            {
                error = ex.Message;
                return false;
            }            
        }
    }
}
