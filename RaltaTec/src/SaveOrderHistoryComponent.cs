/*
 * Exports the offer service's current orders as a DataTable and passes it to a configured command.
 * If the execute context holds a value under the service's document-id field name, only that
 * document's orders are exported; otherwise all orders are. Optional columns stamp every row with
 * the same current time and the same new id. ExecuteWithConfirm checks that at least one document
 * has an order and asks for confirmation before calling Execute.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RaltaTec
{
    [ConfigDescription("Компонент для сохранения текущих заказов из обработчика прайсов в БД")]
    public class SaveOrderHistoryComponent : GingerComponentBase, IGingerExecutableComponent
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

        [Configurable(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.runCmd)]
        public int SaveCommandID { get; set; }

        [Configurable()]
        [PropertyDescription("Если не пустое то будет добавлен он будет добавлен со значением текущей даты и времени.")]
        public string ContextNameMoment { get; set; }

        [Configurable()]
        [PropertyDescription("Если не пустое то будет добавлен он будет добавлен со значением случайного идентификатора (числа)")]
        public string ContextNameID { get; set; }

        #region Руководство

        IOfferService _service;
        ConfigCommand _cmd;

        /// <summary>
        /// Выполнет сохранение таблицы заказов
        /// </summary>
        public void Execute()
        {
            // Reset first, so every early return reports failure.
            ExecuteResult = false;
            DataTable tbl;
            // The context key is the service's document-id field name, which lets a caller limit
            // the export to one document.
            if (ExecuteContext.Contains(_service.FieldNameDocID))
            {
                if ( ValueUtils.IsNullOrDBNull( ExecuteContext[_service.FieldNameDocID]))
                {
                    AppManager.SendMessage("В контексте выполнения задан пустой номер документа", GetDisplayName(), MessageLevel.error);
                    return;
                }
                IOfferDocument doc = _service.OfferDocuments.FindOfferDocument(ExecuteContext[_service.FieldNameDocID]);
                if (doc == null)
                {
                    AppManager.SendMessage("В контексте выполнения задан номер документа '"+ExecuteContext[_service.FieldNameDocID].ToString() 
                        +"',  который не найден в текущих предложениях", GetDisplayName(), MessageLevel.error);
                    return;
                }
                tbl = _service.ExportDocOrderTable(doc);                
            }
            else
            {
                tbl = _service.ExportAllOrderTable();
            }
            // A null export sends nothing to the command, and ExecuteResult stays false.
            if (tbl == null)
                return;
            if (!string.IsNullOrWhiteSpace(this.ContextNameMoment))
            {
                DataColumn colMom = tbl.Columns.Add(this.ContextNameMoment, typeof(DateTime));
                // The time is taken once, so every row of one save shares the same moment.
                DateTime moment = DateTime.Now;
                for ( int i = 0; i < tbl.Rows.Count; i++)
                {
                    tbl.Rows[i][colMom] = moment;
                }
            }
            if (!string.IsNullOrWhiteSpace(this.ContextNameID))
            {
                DataColumn colID = tbl.Columns.Add(this.ContextNameID, typeof(int));
                // One id is taken per run and shared by all rows, so the rows of a single save can
                // be grouped together.
                int newID = AppManager.NewID();
                for (int i = 0; i < tbl.Rows.Count; i++)
                {
                    tbl.Rows[i][colID] = newID;
                }
            }
            // The result is whatever the command execution returns.
            ExecuteResult = AppManager.ExecuteCommand( this.SaveCommandID, tbl);
        }

        /// <summary>
        /// Выполняет сохранение запросов при наличии заказа с подтверждением. метод пригоден для запуска их меню окна.
        /// </summary>
        public void ExecuteWithConfirm()
        {
            bool mblNewOrderExists = false;
            // The search stops at the first document with an existing order.
            foreach (IOfferDocument ox in _service.OfferDocuments)
            {
                if (_service.OrderManager.OrderExists(ox))
                {
                    mblNewOrderExists = true;
                    break;
                }
            }
            if (!mblNewOrderExists)
            {
                AppManager.SendMessage("Нет ни одного заказы в активных предложениях.", GetDisplayName(), MessageLevel.info);
                return;
            }
            // Execute runs only after the user confirms.
            if (AppManager.Confirm("Текущие заказы будут записаны в базу данных.", MessageLevel.info))
                this.Execute();
        }

        #endregion

        protected override bool InitInstanceProperties()
        {
            // Both values are looked up before either is checked. A missing service is reported
            // before a missing command.
            _service = AppManager.GetService(OfferServiceID) as IOfferService;
            _cmd = AppManager.ConfigManager.Commands.Find(SaveCommandID);
            if (_service == null)
            {
                AppManager.SendConfigurationError("Не указан сервис предложений");
                return false;
            }
            if ( _cmd == null)
            {
                AppManager.SendConfigurationError("Не указана команда сохранения");
                return false;
            }
            return true;
        }
    }
}
