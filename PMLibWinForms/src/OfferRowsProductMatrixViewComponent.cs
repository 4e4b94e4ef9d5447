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
            tbl.PrimaryKey = new DataColumn[0];

            DataColumn fp = tbl.Columns.Add("CurrentOfferPrice", typeof(decimal));
            fp.Caption = "Цена " + _offerDoc.PartnerName;
            fp.DefaultValue = decimal.Zero;

            DataColumn fr = tbl.Columns.Add("OfferRowID");
            fr.Caption = "Код предложения";

            DataColumn bpm = tbl.Columns.Add("BestPriceMark", typeof(bool));
            bpm.Caption = "Мин. предложение";
            bpm.DefaultValue = false;

            for (int i = 0; i < _offerDoc.Rows.Count; i++)
            {
                if (_offerDoc.Rows[i].Defined)
                {
                    var srow = dctrl.Table.Rows.Find(_offerDoc.Rows[i].ProductID);
                    if (srow != null)
                    {
                        var pr = DataUtils.InsertRowValues(tbl, new GingerContext(srow), false);
                        pr[fp] = _offerDoc.Rows[i].Price;
                        pr[fr] = _offerDoc.Rows[i].GetRowID();
                    }
                }
            }

            tbl.PrimaryKey = new DataColumn[] { fr };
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
                tbl.Rows[i]["BestPriceMark"] = tbl.Rows[i]["CurrentOfferPrice"].Equals(tbl.Rows[i]["OfferPrice1"]);
            }
            tbl.AcceptChanges();
        }

        protected override bool SetService(IOfferService value)
        {
            return false;
        }

        // частный случай применения - конкретный тип получения сервиса
        protected override GingerAppManager GetAppManager()
        {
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

            var flds = AppManager.GetDataController(ProductDataControllerID, null).DataFields.Clone();

            DataFieldBool fbpm = new DataFieldBool();
            fbpm.RetrieveDataColumn(tbl.Columns["BestPriceMark"]);
            fbpm.Visible = false;
            flds.Add(fbpm);

            DataFieldInteger ffr = new DataFieldInteger();
            ffr.RetrieveDataColumn(tbl.Columns["OfferRowID"]);
            ffr.Visible = false;
            flds.Add(ffr);

            SetTable(tbl, flds);

            CheckBestPrice(tbl);
        }
    }
}
