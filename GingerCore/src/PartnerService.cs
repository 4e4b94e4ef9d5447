/*
 * Exposes a partner table, held by a data table controller, as lookups and edits on three
 * configurable columns: partner ID, partner name and e-mail. SetAppManager must run first and
 * succeed. It stores the app manager and config, applies the config's properties to this object,
 * resolves the controller and verifies the three columns. The lookup and e-mail methods then read
 * _controller directly. Setup failures go to the app manager as critical messages and make
 * SetAppManager return false, while RaiseError throws instead when no app manager is set.
 */
using GingerCore.Config;
using System;

namespace GingerCore
{
    public class PartnerService : IGingerService, IDataControllerListener, IAdressBook
    {
        
        /// <summary>
        /// Read in SetAppManager and CreatePartner to fetch the controller, and in AllowNewPartner
        /// to find that controller's configuration entry.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int TableControllerID { get; set; }

        [Configurable(typeof(ConfigEntityInfo))]
        public int EntityID { get; set; }

        /// <summary>
        /// Column names may be left blank in the configuration; CheckControllerForRequiedFields
        /// replaces blank ones with the COLUMN_ defaults below.
        /// </summary>
        [Configurable]
        public string FieldNamePartnerID { get; set; }

        [Configurable]
        public string FieldNamePartnerName { get; set; }

        [Configurable]
        public string FieldNameEmail { get; set; }

        private static readonly string COLUMN_PARTNERID = "PartnerID";
        private static readonly string COLUMN_PARTNERNAME = "PartnerName";
        private static readonly string COLUMN_EMAIL = "EMail";

        private static readonly string MISSING_COLUMN_FORMAT_MSG = "В источнике отсутствует требуемая колонка {0}. Сервис будет недоступен.";

        private ConfigService _config;
        private IDataTableController _controller;

        private GingerAppManager _appManager;

        /// <summary>
        /// Sends the message to the app manager as a critical message, or throws an Exception
        /// carrying it when no app manager is set, so the failure is reported either way before
        /// callers return false.
        /// </summary>
        private void RaiseError(string message)
        {
            if (_appManager == null) { throw new Exception(message); }
            _appManager.SendMessage(message, GetDisplayName(), MessageLevel.critical, false, false);
        }

        /// <summary>
        /// Fills each blank field name with its default (an unset FieldNameEmail becomes "EMail")
        /// and then checks the controller's table for each column in the order ID, name, e-mail. It
        /// stops at the first missing column, reports only that one and returns false. Being
        /// virtual, a subclass can replace the whole check.
        /// </summary>
        protected virtual bool CheckControllerForRequiedFields()
        {
            if (string.IsNullOrWhiteSpace(FieldNamePartnerID)) { FieldNamePartnerID = COLUMN_PARTNERID;}
            if (string.IsNullOrWhiteSpace(FieldNamePartnerName)) { FieldNamePartnerName = COLUMN_PARTNERNAME;}
            if (string.IsNullOrWhiteSpace(FieldNameEmail)) { FieldNameEmail = COLUMN_EMAIL;}

            if (_controller.Table.Columns.IndexOf(FieldNamePartnerID) < 0)
            {
                RaiseError(string.Format(MISSING_COLUMN_FORMAT_MSG, FieldNamePartnerID));
                return false;
            }

            if (_controller.Table.Columns.IndexOf(FieldNamePartnerName) < 0)
            {
                RaiseError(string.Format(MISSING_COLUMN_FORMAT_MSG, FieldNamePartnerName));
                return false;
            }

            if (_controller.Table.Columns.IndexOf(FieldNameEmail) < 0)
            {
                RaiseError(string.Format(MISSING_COLUMN_FORMAT_MSG, FieldNameEmail));
                return false;
            }

            return true;
        }

        public int ConfigID => _config.ID;

        public GingerAppManager AppManager => _appManager;

        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        public void LocateData(object keyValue, IDataController controller)
        {
            
        }

        public void RefreshData(object keyValue, IDataController controller)
        {
            
        }

        public void Release()
        {
            
        }

        public void RemoveData(object keyValue, IDataController controller)
        {
       
        }

        public void ResetData(IDataController controller)
        {
           
        }

        public void RunEndWorkMethods()
        {
          
        }

        public void RunStartWorkMethods()
        {
           
        }

        /// <summary>
        /// Binds the service to an app manager and config item in a fixed order, because each step
        /// needs the one before. A null manager is stored, replacing any earlier one, and returns
        /// false at once. A config item that is not a ConfigService is reported and rejected. A
        /// missing controller or a missing column also returns false.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            _appManager = value;
            if (_appManager == null) { return false; }

            if (configItem is ConfigService)
            {
                _config = (ConfigService)configItem;
                // Applies the config's extended properties to this object before TableControllerID
                // is read below, so the controller lookup sees the configured values.
                _config.GetExtendedConfigProperties().Apply(this);
            }
            else
            {
                _appManager.SendConfigurationError(configItem.DisplayName + " IS NOT Service");
                return false;
            }

            // Passes this object as the listener when fetching the controller; a controller that
            // is not an IDataTableController counts as unavailable.
            _controller = (_appManager.GetDataController(TableControllerID, this) as IDataTableController);
            if (_controller == null)
            {
                _appManager.SendMessage("Контроллер контрагентов недоступен. Сервис будет отключен", GetDisplayName(), MessageLevel.critical, false, false);
                return false;
            }

            if (!CheckControllerForRequiedFields())
            {
                _appManager.SendMessage("Requied fields missing in partner controller. Servis is unavailable", GetDisplayName(), MessageLevel.critical, false, false);
                // Clears the controller after a failed column check, so _controller stays set only
                // when all three columns exist.
                _controller = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the add dialog of a controller fetched without a listener (not _controller) and
        /// hands back the new row's partner ID. Returns false with partnerID null when the
        /// controller is missing or the dialog yields no row.
        /// </summary>
        public virtual bool CreatePartner(out object partnerID)
        {
            partnerID = null;

            IDataTableController ctrl = _appManager.GetDataController(TableControllerID, null) as IDataTableController;

            if (ctrl == null) { return false; }
            
            System.Data.DataRow newRow = ctrl.ExecuteDialogAdd();

            if (newRow == null) { return false; }

            partnerID = newRow[FieldNamePartnerID];

            return true;
        }

        public virtual bool AddEmailForPartner(object partnerID, string adress)
        {
            // Rows.Find searches by the table's primary key, so partnerID must be a key value; on
            // a table without a primary key DataRowCollection.Find throws
            // MissingPrimaryKeyException.
            System.Data.DataRow row = _controller.Table.Rows.Find(partnerID);
            if (row == null)
            {
                RaiseError("Контрагент не найден");
                return false;
            }

            // A TableControllerCommands controller writes the address through SetValue on the
            // e-mail data field; any other controller gets the cell set directly, followed by
            // SaveData.
            if (_controller is Data.TableControllerCommands)
            {
                return _controller.SetValue(row,  _controller.DataFields.Find(FieldNameEmail), adress);
            }
            
            row[FieldNameEmail] = adress;
            return _controller.SaveData();
        }

        public virtual bool RemoveEmailFromPartner(object partnerID, string adress)
        {
            System.Data.DataRow row = _controller.Table.Rows.Find(partnerID);
            if (row == null)
            {
                RaiseError("Контрагент не найден");
                return false;
            }

            if (!string.Equals(adress, row[FieldNameEmail].ToString(), StringComparison.CurrentCultureIgnoreCase)) { return false; }

            row[FieldNameEmail] = string.Empty;
            return _controller.SaveData();
        }

        /// <summary>
        /// Reads the add permission from the configuration entry for TableControllerID rather than
        /// from _controller, and returns false when that entry is absent.
        /// </summary>
        public virtual bool AllowNewPartner()
        {
            ConfigDataTableController dtcController = _appManager.ConfigManager.DataTableControllers.Find(TableControllerID);
            
            if (dtcController == null) { return false; }

            return dtcController.AllowAdd();
        }

        /// <summary>
        /// Scans every row in order and returns the partner ID of the first row whose e-mail equals
        /// the address, ignoring case. Blank input, rows with null or DBNull e-mail and no match
        /// all lead to null.
        /// </summary>
        public object GetPartnerIDByEMail(string adress)
        {
            if (string.IsNullOrWhiteSpace(adress)) { return null; }

            for (int i = 0; i < _controller.Table.Rows.Count; i++)
            {
                if (!ValueUtils.IsNullOrDBNull(_controller.Table.Rows[i][FieldNameEmail]))
                {
                    if (adress.Equals(_controller.Table.Rows[i][FieldNameEmail].ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        return _controller.Table.Rows[i][FieldNamePartnerID];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null or DBNull keys give an empty string, a key with no row gives the key's own text,
        /// and otherwise the name column's text is returned.
        /// </summary>
        public object GetPartnerNameByID(object key)
        {
            if (ValueUtils.IsNullOrDBNull(key)) { return string.Empty; }

            System.Data.DataRow row = _controller.Table.Rows.Find(key);
            
            if (row == null) { return key.ToString(); }

            return row[FieldNamePartnerName].ToString();
        }

        /// <summary>
        /// EntityID 0 means no partner entity is configured; this is reported and yields null.
        /// Otherwise the user selects an entity and its Key is returned, or null when SelectEntity
        /// returns false.
        /// </summary>
        public object SelectPartnerID()
        {
            if (EntityID == 0)
            {
                _appManager.SendMessage("Сущность контрагента не определена", GetDisplayName(), MessageLevel.critical, false, false);
                return null;
            }

            CompaundItem ci;
            if (_appManager.SelectEntity(EntityID, out ci, null))
            {
                return ci.Key;
            }
            return null;
        }

        /// <summary>
        /// Returns the e-mail column's text for the row with this primary key, or an empty string
        /// when no row matches; a DBNull cell also converts to an empty string.
        /// </summary>
        public string GetPartnerOrderMail(object key)
        {
            System.Data.DataRow row = _controller.Table.Rows.Find(key);
            if (row == null) { return string.Empty; }

            return row[FieldNameEmail].ToString();
        }

        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            // No checks are made: every call returns an empty result array.
            return new ConfigTestingResult[0];
        }


    }
}
