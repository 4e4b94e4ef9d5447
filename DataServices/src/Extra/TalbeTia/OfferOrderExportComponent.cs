/*
 * Sends the order lines of the current document to the shop's web API for one customer. Execute
 * asks for confirmation and builds the request parameters from the configured keys, the action and
 * the document's customer id field. It then gets the lines from getCollectionJsom, which runs the
 * configured SelectRows command and turns its rows into a JSON array. SetDocument must be called
 * first with a document that is an IDataSingleController, because both methods cast Document to
 * that interface.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GingerCore;
using GingerCore.Config;
using static GingerCore.NetUtils;
using System.Data;

namespace DataServices.Extra.TalbeTia
{
    /// <summary>
    /// One order line as sent to the shop; the property names become the JSON keys.
    /// </summary>
    public class OfferOrderExportModel
    {
        public int id { get; set; }
        public decimal price { get; set; }
        public int qty { get; set; }
    }

    public class OfferOrderExportComponent : GingerComponentBase, IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Reads the three configured columns by name from every row. A missing column makes
        /// GetOrdinal throw, and the values must be integer, decimal and integer. If the command
        /// does not run, no rows are read and the result is the empty array []. Example: a single
        /// row (7, 12.5, 3) gives [{"id":7,"price":12.5,"qty":3}].
        /// </summary>
        private string getCollectionJsom()
        {
            List<OfferOrderExportModel> ret = new List<OfferOrderExportModel>();

            IDataReader reader;
            if (AppManager.ExecuteReader(out reader, SelectRowsCommandID, ((IDataSingleController)Document).ValuesController.GetContext()) ){
                try {
                int offerRowIdOrdinal = reader.GetOrdinal(this.FieldOfferRowID);
                int orderPriceOrdinal = reader.GetOrdinal(this.FieldOrderPrice);
                int orderQuantOrdinal = reader.GetOrdinal(this.FieldOrderQuant);
                while (reader.Read()) {
                    ret.Add(new OfferOrderExportModel() {
                        id = reader.GetInt32(offerRowIdOrdinal),
                        price = reader.GetDecimal(orderPriceOrdinal),
                        qty = reader.GetInt32(orderQuantOrdinal)
                    });
                }
                }
                finally {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return JsonConvert.SerializeObject(ret);
        }

        [Configurable]
        [PropertyDisplayName("Адрес")]
        [PropertyDefaultValue("https://shop.example/admin/api.php")]
        public string Url { get; set; }

        [Configurable]
        [PropertyDisplayName("Открытый ключ")]
        public string apiKey { get; set; }

        [Configurable]
        [PropertyDisplayName("Секретный ключ")]
        public string apiSecret { get; set; }

        [Configurable]
        [PropertyDisplayName("Api метод")]
        [PropertyDefaultValue("getUsersList")]
        public string action { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectRows)]
        public int SelectRowsCommandID { get; set; }

        [Configurable]
        [PropertyDefaultValue("id")]
        public string FieldOfferRowID { get; set; }

        [Configurable]
        [PropertyDefaultValue("price")]
        public string FieldOrderPrice { get; set; }

        [Configurable]
        [PropertyDefaultValue("qty")]
        public string FieldOrderQuant { get; set; }

        /// <summary>
        /// Name of the document value sent as the uid parameter, which identifies the customer the
        /// lines belong to.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("ClientPMID")]
        public string FieldClientPMID { get; set; }

        public bool LockOnRegistered
        {
            get
            {
                return false;
            }
        }

        public IGingerDocument Document
        {
            get;
            private set;
        }

        private GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get
            {
                return _executeContext;
            }
        }

        public bool ExecuteResult
        {
            get;
            private set;
        }

        /// <summary>
        /// Cancelling the confirmation returns at once and leaves ExecuteResult as it was. The
        /// prompt says only distributed rows are sent, but which rows those are is decided by the
        /// SelectRows command's query, not here. The JSON array is posted even when it is empty.
        /// ExecuteResult records whether the post succeeded, and any non-empty reply text is shown
        /// to the user.
        /// </summary>
        public void Execute()
        {
            if (!this.AppManager.Confirm("На сайт будут отправлены только распределенные записи.")) {
                return;
            }

            this.ExecuteResult = false;
            GingerContext cmdContextParams = new GingerContext();
            cmdContextParams.Add("apiKey", this.apiKey);
            cmdContextParams.Add("apiSecret", this.apiSecret);
            cmdContextParams.Add("action", this.action);
            cmdContextParams.Add("uid", ((GingerCore.IDataSingleController)this.Document).ValuesController.GetValue(this.FieldClientPMID));

            string jsonArray = this.getCollectionJsom();
            string result;
            if (this.AppManager.PostHttpParamString(Url, jsonArray, "result", out result, cmdContextParams)){
                if (!string.IsNullOrWhiteSpace(result)) {
                    this.AppManager.SendPopupMessage(result, this.GetDisplayName());
                }
                this.ExecuteResult = true;
            }
            else {
                this.ExecuteResult = false;
            }
        }

        public void SetDocument(IGingerDocument value)
        {
            this.Document = value;
        }

        /// <summary>
        /// Initialisation succeeds only if the configured SelectRows command is available.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!this.AppManager.CheckCommandAvailable(this.SelectRowsCommandID, true)) {
                return false;
            }
            return true;
        }
    }
}
