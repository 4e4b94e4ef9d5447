/*
 * Tracks ordered quantities per offer row ID in memory and keeps them in step with a database
 * through commands chosen in configuration. SetAppManager has to run first: it stores the
 * application manager and configuration, and applies the configured command IDs and field names to
 * the properties marked Configurable. It then loads every order row through ReloadAll. Changes are
 * written with ExecuteInplaceEdit and the affected row is then re-read by RefreshOrder, so the
 * cache holds what the database returns rather than what was passed in. Sums, quantities and
 * existence checks read only the cache.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    public class OrderManagerDBComponent : IOrderManager, IGingerComponent
    {
        private ConfigGingerComponent _config;
        
        /// <summary>
        /// Command run by ExecuteInplaceEdit with a row ID and a quantity. Adding, removing and
        /// clearing orders work only when this command exists in the configuration.
        /// </summary>
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
        [GingerCore.Config.ConfigCommandMethodAttribute(CommandMethod.Insert)]
        public int SetOrderCommandID { get; set; }

        /// <summary>
        /// Scalar command that takes the row ID under OrderRowIDFieldName and returns that row's
        /// current quantity.
        /// </summary>
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
        [GingerCore.Config.ConfigCommandMethodAttribute(CommandMethod.Scalar)]
        public int SelectOfferOrderRowQuantatyCommandID { get; set; }

        /// <summary>
        /// Select command filtered by a document's key field name and key value.
        /// </summary>
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
        [GingerCore.Config.ConfigCommandMethodAttribute(CommandMethod.Select)]
        public int SelectOfferOrderDocumentCommandID { get; set; }

        /// <summary>
        /// Select command run without parameters to load all order rows.
        /// </summary>
        [GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
        [GingerCore.Config.ConfigCommandMethodAttribute(CommandMethod.Select)]
        public int SelectOfferOrderAllCommandID { get; set; }

        /// <summary>
        /// Column holding the quantity in rows returned by the select commands.
        /// </summary>
        [GingerCore.Config.Configurable()]
        [PropertyDescriptionAttribute("Имя поля с заказом")]
        public string OrderFieldName { get; set; }

        /// <summary>
        /// Column holding the offer row ID; it is also the parameter name for the scalar command.
        /// </summary>
        [GingerCore.Config.Configurable()]
        [PropertyDescriptionAttribute("Имя поля с кодом записи")]
        public string OrderRowIDFieldName { get; set; }

        /// <summary>
        /// Maps a row ID to its total quantity. Rows with no order have no entry, and lookups treat
        /// a missing key as zero.
        /// </summary>
        private Dictionary<int, decimal> _orderRows = new Dictionary<int, decimal>();

        /// <summary>
        /// Drops cached quantities only for this document's rows; entries for other rows stay.
        /// </summary>
        private void RemoveDocumentOrder(IOfferDocument doc)
        {
            foreach (IOfferRow row in doc.Rows)
            {
                if (_orderRows.ContainsKey(row.GetRowID()))
                {
                    _orderRows.Remove(row.GetRowID());
                }
            }
        }

        /// <summary>
        /// Refreshes one document by clearing its rows from the cache, then summing the selected
        /// quantities per row ID. Row IDs that are zero, negative or convert to 0 are skipped.
        /// Example: result rows (5, 2) and (5, 3) leave row 5 at a quantity of 5.
        /// </summary>
        private void RealoadDocumentOrder(IOfferDocument doc)
        {
            RemoveDocumentOrder(doc);
            GingerContext gc = new GingerContext();
            gc.Add(doc.KeyFieldName, doc.PrimaryKeyValue);
            DataTable dt = AppManager.ExecuteSelectCommand(SelectOfferOrderDocumentCommandID, gc);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    int rowId = ValueUtils.ValueAsInteger(dt.Rows[i][OrderRowIDFieldName], 0);
                    if (rowId > 0)
                    {
                        decimal quant = ValueUtils.ValueAsDecimal(dt.Rows[i][OrderFieldName], 0);
                        if (_orderRows.ContainsKey(rowId))
                        {
                            _orderRows[rowId] += quant;
                        }
                        else
                        {
                            _orderRows.Add(rowId, quant);
                        }
                    }
                }
                // The table is emptied and disposed here once its values have been copied into the
                // cache.
                DataUtils.EmptyDataTable(dt);
                dt.Dispose();
            }
        }

        /// <summary>
        /// Uses the same accumulation as RealoadDocumentOrder, but over all order rows after
        /// clearing the entire cache.
        /// </summary>
        public void ReloadAll()
        {
            _orderRows.Clear();
            DataTable dt = AppManager.ExecuteSelectCommand(SelectOfferOrderAllCommandID, null);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    int rowId = ValueUtils.ValueAsInteger(dt.Rows[i][OrderRowIDFieldName], 0);
                    if (rowId > 0)
                    {
                        decimal quant = ValueUtils.ValueAsDecimal(dt.Rows[i][OrderFieldName], 0);
                        if (_orderRows.ContainsKey(rowId))
                        {
                            _orderRows[rowId] += quant;
                        }
                        else
                        {
                            _orderRows.Add(rowId, quant);
                        }
                    }
                }
                DataUtils.EmptyDataTable(dt);
                dt.Dispose();
            }
        }

        private void RefreshOrder(int rowID)
        {
            // A value that cannot be read as a decimal becomes -1 here. Negative and zero results
            // both remove the row from the cache; the first does so without a key check, since
            // Dictionary.Remove ignores a missing key. A positive result replaces or adds the
            // entry.
            decimal quant = ValueUtils.ValueAsDecimal(AppManager.ExecuteScalar(SelectOfferOrderRowQuantatyCommandID, new GingerContext(OrderRowIDFieldName, rowID)), -1);
            if (quant < 0)
            {
                _orderRows.Remove(rowID);
                return;
            }
            if (quant == 0)
            {
                if (_orderRows.ContainsKey(rowID))
                {
                    _orderRows.Remove(rowID);
                }
                return;
            }
            if (_orderRows.ContainsKey(rowID))
            {
                _orderRows[rowID] = quant;
                return;
            }
            _orderRows.Add(rowID, quant);
        }

#region IOrderManager
        /// <summary>
        /// Reads _config, so this property, GetDescription and GetDisplayName need a successful
        /// SetAppManager call first.
        /// </summary>
        public int ConfigID
        {
            get { return _config.ID; }
        }

        /// <summary>
        /// Null until SetAppManager runs; every command call goes through it.
        /// </summary>
        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        public bool RemoteDB
        {
            get { return true; }
        }

        /// <summary>
        /// Writes the quantity for the row, and updates the cache from the database only when the
        /// write succeeds. Without the configured command, the user gets a warning and the method
        /// returns false.
        /// </summary>
        public bool AddOrderQuantaty(IOfferRow row, decimal quantaty)
        {
            if (AppManager.ConfigManager.Commands.Exists(SetOrderCommandID))
            {
                if (AppManager.ExecuteInplaceEdit(SetOrderCommandID, row.GetRowID(), quantaty))
                {
                    RefreshOrder(row.GetRowID());
                    return true;
                }
                return false;
            }
            else
            {
                AppManager.SendMessage("Конфигурация не предусматривает прямой ввод заказа", GetDisplayName(), MessageLevel.Warning);
            }
            return false;
        }

        /// <summary>
        /// Returns true without doing any work; the cache is filled by ReloadAll and by per-row
        /// refreshes.
        /// </summary>
        public bool Load(IOfferDocument doc)
        {
            return true;
        }

        /// <summary>
        /// Sets zero only for rows that have a cached entry, refreshing each one after a successful
        /// write. Rows whose write fails keep their old cached quantity.
        /// </summary>
        public void ClearOrder(IOfferDocument doc)
        {
            if (AppManager.ConfigManager.Commands.Exists(SetOrderCommandID))
            {
                foreach (IOfferRow row in doc.Rows)
                {
                    if (_orderRows.ContainsKey(row.GetRowID()))
                    {
                        if (AppManager.ExecuteInplaceEdit(SetOrderCommandID, row.GetRowID(), 0))
                        {
                            RefreshOrder(row.GetRowID());
                        }
                    }
                }
            }
            else
            {
                AppManager.SendMessage("Конфигурация не предусматривает прямое удаление заказа", GetDisplayName(), MessageLevel.Warning);
            }
        }

        public void Dispose()
        {
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Sums Price times the cached quantity over the document's rows. Example: Price 10 with
        /// quantity 3 plus Price 2.5 with quantity 2 gives 35.
        /// </summary>
        public decimal GetOrderBaseSum(IOfferDocument doc)
        {
            decimal acc = 0;
            foreach (IOfferRow row in doc.Rows)
            {
                if (_orderRows.ContainsKey(row.GetRowID()))
                {
                    acc += row.Price * _orderRows[row.GetRowID()];
                }
            }
            return acc;
        }

        /// <summary>
        /// Same calculation as GetOrderBaseSum, but using NativePrice.
        /// </summary>
        public decimal GetOrderNativeSum(IOfferDocument doc)
        {
            decimal acc = 0;
            foreach (IOfferRow row in doc.Rows)
            {
                if (_orderRows.ContainsKey(row.GetRowID()))
                {
                    acc += row.NativePrice * _orderRows[row.GetRowID()];
                }
            }
            return acc;
        }

        public decimal GetOrderQuantaty(IOfferRow row)
        {
            if (_orderRows.ContainsKey(row.GetRowID()))
            {
                return _orderRows[row.GetRowID()];
            }
            return 0;
        }

        /// <summary>
        /// Returns a new empty collection regardless of the document.
        /// </summary>
        public OfferOrderRowsCollection GetOrderRowsCollection(IOfferDocument doc)
        {
            return new OfferOrderRowsCollection();
        }

        public bool OrderExists(IOfferDocument doc)
        {
            foreach (IOfferRow row in doc.Rows)
            {
                if (_orderRows.ContainsKey(row.GetRowID()))
                {
                    return true;
                }
            }
            return false;
        }

        public void Release()
        {
        }

        /// <summary>
        /// Writes zero for the row and refreshes it from the database, which removes its cache
        /// entry when the stored quantity is zero or unreadable.
        /// </summary>
        public bool RemoveOrder(IOfferRow row)
        {
            if (AppManager.ConfigManager.Commands.Exists(SetOrderCommandID))
            {
                if (AppManager.ExecuteInplaceEdit(SetOrderCommandID, row.GetRowID(), 0))
                {
                    RefreshOrder(row.GetRowID());
                    return true;
                }
                return false;
            }
            else
            {
                AppManager.SendMessage("Конфигурация не предусматривает прямое удаление заказа", GetDisplayName(), MessageLevel.Warning);
            }
            return false;
        }

        /// <summary>
        /// Returns true without doing any work, because each change is written to the database as
        /// it is made.
        /// </summary>
        public bool Save(IOfferDocument doc)
        {
            return true;
        }


        /// <summary>
        /// Returns false when the manager is null or when config is not a ConfigGingerComponent; in
        /// the second case the problem is also reported through SendConfigurationError. Configured
        /// values are applied before ReloadAll because the load needs the command ID and field
        /// names.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
                return false;
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            ReloadAll();
            return true;
        }
#endregion

    }
}
