/*
 * Matches an offer row to a product by its barcode. On the first call it loads a lookup table
 * through the configured select command and keeps it until ReleaseData. Each call then filters
 * that table on the barcode field and takes the product code from the first matching record.
 * InitInstanceProperties requires the command to exist and both field names to be set. Stop is
 * raised only when the table cannot be loaded, which lets the caller end the run.
 */
using GingerCore;
using System.Data;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Определение по таблице поиска по штрих-коду
    /// </summary>
    [ConfigDisplayName("Определитель по штрих-коду")]
    [ConfigDescription("Поиск в ассортменте или словаре штрих-кода. Успех в случае любого нахождения")]
    public class AutoDefineBarcodeComponent : GingerComponentBase, IAutoDefineComponent
    {
        /// <summary>
        /// Команда, которая читает штрих-коды из базы
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectCommand)]
        public int SelectBarcodeCommand { get; set; }
        /// <summary>
        /// Поле с штрих-кодами
        /// </summary>
        [Configurable ]
        public string FieldNameBarcode { get; set; }
        /// <summary>
        /// Поле с кодами
        /// </summary>
        [Configurable ]
        public string FieldNameProductID { get; set; }

        /// <summary>
        /// Reset at the start of every DefineOffer and set only when the lookup table could not be
        /// loaded. AutoDefineList.DefineOfferRows ends its loop when a call returns false with Stop
        /// set.
        /// </summary>
        bool _stop = false;
        public bool Stop { get => _stop; }

        /// <summary>
        /// Cached lookup table, loaded once with a null context and shared by all rows until
        /// ReleaseData disposes it.
        /// </summary>
        DataTable _table;
        public bool DefineOffer(IOfferRow row, AutoDefineList outputList)
        {
            _stop = false;
            // Rows without a barcode fail before any database access and leave Stop false.
            if( string.IsNullOrWhiteSpace (row.BarCode)) 
            {
                return false;
            }
            if(_table == null)
            {
                _table = AppManager.ExecuteSelectCommand(SelectBarcodeCommand, null);
            }
            // Reached only when the load just above returned null, so the whole run is stopped.
            if(_table == null)
            {
                _stop  = true;
                return false;
            }
            // Single quotes are doubled so the filter literal stays valid; for example ab'c
            // becomes 'ab''c'. The field name is inserted as configured.
            DataRow[] dra = _table.Select(FieldNameBarcode + " = '" + row.BarCode.Replace("'", "''") + "'");
            if (dra.Length == 0) { return false; }
            // When several records share the barcode, only the first one is used.
            var productID = dra[0][FieldNameProductID];
            // A match whose product code is null or DBNull counts as not found.
            if (productID.IsNullOrDBNull())
            {
                return false;
            }
            outputList.Add(new AutoDefineItem(row, productID, this.ConfigID));
            return true;
        }

        /// <summary>
        /// Setting the field to null makes the next DefineOffer reload fresh data.
        /// </summary>
        public void ReleaseData()
        {
            if(_table != null)
            {
                DataUtils.EmptyDataTable(_table);
                _table.Dispose();
                _table = null;
            }
        }

        /// <summary>
        /// Each failure reports a configuration error and returns false.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if(!AppManager.ConfigManager.Commands.Exists(SelectBarcodeCommand))
            {
                AppManager.SendConfigurationError("Не задана команда получения штрих-кодов");
                return false;
            }
            if(string.IsNullOrWhiteSpace(FieldNameBarcode) || string.IsNullOrWhiteSpace(FieldNameProductID))
            {
                AppManager.SendConfigurationError("Не заданы необходимые поля");
                return false ;
            }
            return true;
        }
    }
}
