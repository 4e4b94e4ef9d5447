/*
 * Copies order lines from a configured data-table controller into the offer service. The user
 * first picks partners from those present in the table. Orders are then cleared on all offer
 * documents, and each row of a chosen partner is added as an order by native name and quantity.
 * Accepted rows get the configured boolean field set to true, and failures are counted and
 * reported in one warning. Execute relies on the service, controller and field resolved by
 * InitInstanceProperties.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RaltaTec
{
    [ConfigDisplayName("Запросы в предложения")]
    [ConfigDescription("Перенос записей заказов из контроллера в сервис предложений")]
    public class OrderRetriveComponent : GingerComponentBase, IGingerExecutableComponent
    {
        GingerContext _execContext = new GingerContext();
        public GingerContext ExecuteContext
        {
            get
            {
                return this._execContext;
            }
        }
        public bool ExecuteResult { get; private set; }

        #region Конфигурируемые свойства

        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        [Configurable( typeof(ConfigDataTableController))]
        public int OrderRowsTableControllerID { get; set; }

        [Configurable()]
        [PropertyDescription("Редактируемое bool поле в которое будет записано true если заказ перенесен")]
        public string FieldNameToSetSended { get; set; }

        /// <summary>
        /// Column holding the order quantity. A value that does not convert becomes 0.
        /// </summary>
        [Configurable()]
        public string FieldNameQuant { get; set; }

        #endregion

        IOfferService _service;
        IDataTableController _controller;
        DataField _df;

        public void Execute()
        {
            // Reset first, so a cancelled selection leaves it false.
            ExecuteResult = false;
            // обработка
            int errorCount = 0;
            // An empty selection returns before any orders are cleared.
            int[] pids = SelectPartnersID();
            if (pids.Length == 0)
                return;
            // Orders are cleared on every document, including those of unselected partners, before
            // rows are re-added.
            foreach (IOfferDocument ox in _service.OfferDocuments)
                ox.ClearOrder();
            for (int i = 0; i < _controller.Table.Rows.Count; i++)
            {
                // The partner column name comes from the service, and a missing or non-numeric id
                // becomes 0.
                int pid = ValueUtils.ValueAsInteger(_controller.Table.Rows[i][_service.FieldNamePartnerID], 0);
                if (!pids.Contains(pid))
                    continue; // пропускаем нерелевантных поставщиков
                if (_service.AddOrder(
                    _controller.Table.Rows[i][_service.FieldNameNativeName].ToString(),
                    ValueUtils.ValueAsDecimal(_controller.Table.Rows[i][FieldNameQuant], 0M),
                    pid))
                {
                    // Only rows the service accepted are flagged, so rows that failed can be
                    // retried later.
                    _controller.SetValue( _controller.Table.Rows[i], _df,  true);
                }
                else errorCount++;
            }
            if (errorCount > 0)
                AppManager.SendMessage("Не все записи удалось перенести! Проверьте '" + _controller.GetDisplayName() + "'", this.GetDisplayName(), MessageLevel.warn);
            // Refreshes the offers tree, then reloads the controller so the new flags become
            // visible.
            _service.VisualManager.UpdateOffersTree();
            _controller.LoadData();
            ExecuteResult = true;
        }

        /// <summary>
        /// формирует выборку из доступных поставщиков и выбор исключительно из них
        /// </summary>
        /// <returns></returns>
        int[] SelectPartnersID()
        {
            #region Формирование списка поставщиков

            // перенося только ID
            DataField df = _controller.DataFields.Find(_service.FieldNamePartnerID);
            // list
            List<int> idList = new List<int>();
            // Collects distinct partner ids in row order. Rows without a valid id add a single 0
            // entry.
            for (int i = 0; i < _controller.Table.Rows.Count; i++)
            {
                int pid = ValueUtils.ValueAsInteger(_controller.Table.Rows[i][_service.FieldNamePartnerID], 0);
                if (!idList.Contains(pid))
                    idList.Add(pid);
            }
            CompaundItem[] cis = new CompaundItem[idList.Count];
            for (int j = 0; j < idList.Count; j++)
            {
                // Each item pairs a partner id with the partner field's display value for that id.
                CompaundItem item = new CompaundItem(idList[j], df.GetDisplayValue(idList[j]));
                cis[j] = item;
            }
            #endregion

            object[] sys;
            // On confirmation, the keys of the chosen items become the result. Cancelling returns
            // an empty array.
            if (this.AppManager.VisualComponentsManager.SelectItems( cis, 
                "Поставщици в заказы", "Отметьте поставщиков для записи заказов", out sys, "Display", cis))
            {
                idList.Clear();
                foreach (CompaundItem item in sys)
                    idList.Add( ValueUtils.ValueAsInteger(item.Key, 0));
                return idList.ToArray();
            }
            else return new int[0]; 
        }

        protected override bool InitInstanceProperties()
        {
            _service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_service == null)
                return false;

            ConfigDataTableController ct = AppManager.ConfigManager.DataTableControllers.Find(OrderRowsTableControllerID);
            if (ct == null)
            {
                AppManager.SendConfigurationError("Не найдена конфигурация контроллера #" + OrderRowsTableControllerID.ToString());
                return false;
            }
            // A controller that loads on request only triggers a warning and does not fail
            // initialization.
            if (ct.LoadModel == DataLoadModel.onRequest)
            {
                AppManager.SendMessage("Модель загрузки контроллера установлена 'по запросу'. После выполнения необходимо обновить данные источника", 
                    this.GetDisplayName(), MessageLevel.warn);
            }
            _controller = AppManager.GetDataController(OrderRowsTableControllerID) as IDataTableController;
            if (_controller == null)
                return false;
            if (string.IsNullOrWhiteSpace(FieldNameToSetSended))
            {
                AppManager.SendConfigurationError("Не задано поле Sended");
                return false;
            }
            _df = _controller.DataFields.Find(FieldNameToSetSended);
            if (_df == null)
            {
                AppManager.SendConfigurationError("Не найдено поле '"+FieldNameToSetSended+"' для записи Sended");
                return false;
            }
            // The field must be editable, because Execute writes the sent flag into it.
            if (!_df.Editable)
            {
                AppManager.SendConfigurationError("Поле "+_df.Caption + " только для чтения!");
                return false;
            }

            return true;
        }
    }
}
