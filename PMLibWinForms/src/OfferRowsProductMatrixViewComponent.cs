/*
 * Shows the rows of an offer document in a product matrix, one row for each defined offer row
 * whose product exists in the product controller's table. SetDocument drives the work: it accepts
 * only offer documents and builds a table of product columns plus offer price, offer row ID and
 * best-price mark. It adds hidden fields for the last two and hands table and fields to the base
 * control. The service and app manager used by the base control come from the document, so
 * SetService refuses any other service. SetAppManager must run before SetDocument, because the
 * table is built through AppManager.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System;
using System.Data;

namespace PMLibWinForms
{
    public class OfferRowsProductMatrixViewComponent : ProductMatrixViewControl, IGingerDocumentVisualComponent
    {
        private ConfigGingerComponent _config;
        private IOfferDocument _offerDoc;

        /// <summary>
        /// Таблица для отображения
        /// </summary>
        private DataTable GetRowsTable()
        {
            var dctrl = AppManager.GetDataController(ProductDataControllerID, null) as IDataTableController;
            var tbl = dctrl.Table.Clone();
            // The cloned key is cleared so that several offer rows for the same product can be
            // added. OfferRowID becomes the key only after filling.
            tbl.PrimaryKey = new DataColumn[0];

            DataColumn priceColumn = tbl.Columns.Add("CurrentOfferPrice", typeof(decimal));
            priceColumn.Caption = "Цена " + _offerDoc.PartnerName;
            priceColumn.DefaultValue = decimal.Zero;

            DataColumn rowIDColumn = tbl.Columns.Add("OfferRowID");
            rowIDColumn.Caption = "Код предложения";

            DataColumn bestPriceColumn = tbl.Columns.Add("BestPriceMark", typeof(bool));
            bestPriceColumn.Caption = "Мин. предложение";
            bestPriceColumn.DefaultValue = false;

            for (int i = 0; i < _offerDoc.Rows.Count; i++)
            {
                if (_offerDoc.Rows[i].Defined)
                {
                    // Rows.Find needs the controller table to have a primary key. Products missing
                    // from it are skipped, so the table can have fewer rows than the document.
                    var productRow = dctrl.Table.Rows.Find(_offerDoc.Rows[i].ProductID);
                    if (productRow != null)
                    {
                        // The product's values are copied into a new row, then price and row ID
                        // are set, while BestPriceMark keeps its default of false.
                        var newRow = DataUtils.InsertRowValues(tbl, new GingerContext(productRow), false);
                        newRow[priceColumn] = _offerDoc.Rows[i].Price;
                        newRow[rowIDColumn] = _offerDoc.Rows[i].GetRowID();
                    }
                }
            }

            // The row IDs of the added rows must be distinct for this key to be set.
            tbl.PrimaryKey = new DataColumn[] { rowIDColumn };
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// Отметка минимальных предложений
        /// </summary>
        private void CheckBestPrice(DataTable tbl)
        {
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                // A row is marked when its price equals OfferPrice1, a column the product table
                // must have. Boxed Equals also needs matching types, so a decimal 10 against a
                // double 10 is not marked.
                tbl.Rows[i]["BestPriceMark"] = tbl.Rows[i]["CurrentOfferPrice"].Equals(tbl.Rows[i]["OfferPrice1"]);
            }
            // Accepting here keeps the marks from showing as pending edits.
            tbl.AcceptChanges();
        }

        /// <summary>
        /// Always refuses, since the service is taken from the offer document.
        /// </summary>
        protected override bool SetService(IOfferService value)
        {
            return false;
        }

        // частный случай применения - конкретный тип получения сервиса
        protected override GingerAppManager GetAppManager()
        {
            // Reaches the manager through the document's service, so it requires _offerDoc to be
            // set by SetDocument first.
            return ((IGingerComponent)GetService()).AppManager;
        }

        protected override IOfferService GetService()
        {
            return _offerDoc.Service;
        }

        public IGingerDocument Document { get; private set; }

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            var cfg = config as ConfigGingerComponent;
            if (cfg != null)
            {
                _config = cfg;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);

            return true;
        }

        public void SetDocument(IGingerDocument value)
        {
            // A null document is ignored, and the table already shown stays.
            if (value == null)
            {
                return;
            }

            _offerDoc = value as IOfferDocument;
            if (_offerDoc == null)
            {
                AppManager.SendConfigurationError("Документ не является предложением");
                return;
            }

            Document = value;

            var tbl = GetRowsTable();

            // The product controller's field list is cloned and extended with hidden fields bound
            // to the mark and row ID columns.
            var fields = AppManager.GetDataController(ProductDataControllerID, null).DataFields.Clone();

            DataFieldBool bestPriceField = new DataFieldBool();
            bestPriceField.RetrieveDataColumn(tbl.Columns["BestPriceMark"]);
            bestPriceField.Visible = false;
            fields.Add(bestPriceField);

            DataFieldInteger rowIDField = new DataFieldInteger();
            rowIDField.RetrieveDataColumn(tbl.Columns["OfferRowID"]);
            rowIDField.Visible = false;
            fields.Add(rowIDField);

            SetTable(tbl, fields);

            // Marks are computed after the table is handed to the control, on that same table
            // object.
            CheckBestPrice(tbl);
        }
    }
}
