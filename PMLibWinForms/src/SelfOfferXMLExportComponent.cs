/*
 * Writes the company's own offer prices to an XML file. Export asks for a file name and passes it
 * to SaveFile. SaveFile runs the configured select command, overwrites the price of each table row
 * whose product id is in the given list, and can set the quantity of unlisted products to zero. It
 * then writes the table with its schema. InitInstanceProperties rejects a configuration that turns
 * on zeroing of quantities but names no quantity field.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public class SelfOfferXMLExportComponent: GingerComponentBase, ISelfOfferExporterFile
    {
        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.ExecuteCommentedSQL)]
        public Int32 SelectCommandID { get; set; }


        [Configurable]
        public string ExportTableName { get; set; }
        [Configurable]
        public string ProductIDField { get; set; }
        [Configurable]
        public string PriceField { get; set; }
        [Configurable, PropertyDescription("Требуется если надо сбрасывать остатки на 0 для отсутствующих позиций")]
        public string QuantityField { get; set; }
        [Configurable, PropertyDescription("Действует если задано QuantityField")]
        public bool SetMissingProductsQuantityZero { get; set; }

        public bool Export(SelfOfferRowList lst)
        {
            string FileName;
            // Cancelling the file dialog returns false and writes nothing.
            if (AppManager.SelectFileNameToSave("XML files|*.xml", out FileName, ".xml" ) == false) return false;
            return SaveFile(lst, FileName);
        }

        public  bool SaveFile(SelfOfferRowList lst, string fielName)
        {
            var OfferTable = AppManager.ExecuteSelectCommand(SelectCommandID);
            // A null or empty command result returns false and no file is written.
            if (OfferTable == null) return false;
            if (OfferTable.Rows.Count == 0) return false;
            OfferTable.TableName = ExportTableName ;
            // Assigning to a read-only column throws, so every column is made writable before the
            // prices and quantities are set.
            foreach (System.Data.DataColumn col in OfferTable.Columns) col.ReadOnly = false;
            SortedDictionary<string, SelfOfferRow> SelectedProducts = new SortedDictionary<string, SelfOfferRow>();
            // Dictionary.Add throws if the list holds the same ProductID twice.
            foreach (SelfOfferRow r in lst) SelectedProducts.Add(r.ProductID,r);
            for (var i = 0; i < OfferTable.Rows.Count; i++)
            {
                // The id cell is converted to a string to match the list keys, and a DBNull cell
                // becomes an empty string.
                string ProdID = OfferTable.Rows[i][ProductIDField].ToString() ;
                if (SelectedProducts.ContainsKey(ProdID) == true)
                {
                    // For example, if the list has product "A1" at price 10, every table row whose
                    // ProductIDField is "A1" gets 10 in PriceField.
                    OfferTable.Rows[i][PriceField] = SelectedProducts[ProdID].Price;
                } 
                else
                { 
                    // Only rows missing from the list are changed here, and only when the option
                    // is on; their price is left as the command returned it.
                    if (SetMissingProductsQuantityZero == true) OfferTable.Rows[i][QuantityField] = 0;
                }
            }
            // Commits the edits so all rows are written with their new values as current data and
            // no pending changes.
            OfferTable.AcceptChanges();
            // WriteSchema puts the table schema, including the ExportTableName set above, into the
            // file along with the data.
            OfferTable.WriteXml(fielName, System.Data.XmlWriteMode.WriteSchema);
            return true;
        }

        protected override bool InitInstanceProperties()
        {
            // The zero-quantity option needs a field to write to, so turning it on with a blank
            // QuantityField is reported as a configuration error and initialization fails.
            if (String.IsNullOrWhiteSpace(QuantityField) && SetMissingProductsQuantityZero)
            {
                AppManager.SendConfigurationError("Не задано поле с количеством!");
                return false;
            }
            return true;
        }
    }
}
