/*
 * Imports a price-list file into the controller's table and can bulk-load that table into a
 * database table. LoadDataSet reads the file into a DataSet through a reader type created by name,
 * and RunImportTable later reads that stored DataSet. RunImportTable empties the table, checks its
 * structure once per instance, runs an import script from the DataSet into it, and fills
 * calculated columns. CreateTitle runs a command that creates a title record and writes the
 * returned title ID into the rows present at that moment. UploadTable sends the table to
 * TargetTableName through the connector's quick load, passing the title ID in the context.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace RaltaTec.Ginger4
{
    public class ImportOffersTableControllerGinger4
      : TableControllerBase, IDataSetConverter, IMailPriceListImporter
    {
        public ImportOffersTableControllerGinger4() { }

        /// <summary>
        /// Sends error text raised by the import manager as an error message under this
        /// controller's display name.
        /// </summary>
        private void ImportManager_ErrorOccured(object sender, DMStringEventArgs e)
        {
            AppManager.SendMessage(e.Value, Config.DisplayName, MessageLevel.Error, false, false);
        }

        private int _titleID;

        private void SetTitleID(int value)
        {
            _titleID = value;
        }


        [ConfigurableAttribute]
        public string TitleIDFieldName { get; set; }


        /// <summary>
        /// CreateTitle sets this to 0 after a failed command, and otherwise to the value the
        /// command left in the context.
        /// </summary>
        public int TitleID
        {
            get { return _titleID; }
            set { SetTitleID(value); }
        }

        [ConfigurableAttribute, SelectTypeAttribute(typeof(IDataSetReader))]
        public string DataSourceLoaderTypeName { get; set; }


        [ConfigurableAttribute(typeof(ConfigCommand))]
        public int CommandTitleCreateID { get; set; }

        [ConfigurableAttribute]
        public string DateParameterName { get; set; }

        [ConfigurableAttribute]
        public string PartnerIDParameterName { get; set; }

        [ConfigurableAttribute(typeof(ConfigCommand)), ConfigOptional]
        public int CommandBeforeID { get; set; }

        [ConfigurableAttribute(typeof(ConfigCommand)), ConfigOptional]
        public int CommandAfterID { get; set; }

        public MailMessageInfo MailInfo { get; set; }

        [ConfigurableAttribute, ConfigOptional]
        public string TargetTableName { get; set; }


        private DataSet _sourceDataset;

        /// <summary>
        /// Returns false if the reader type cannot be created, reading throws (the exception
        /// message is reported), the result is null, or the DataSet has no tables.
        /// </summary>
        public bool LoadDataSet(string fileName)
        {
            if (_sourceDataset != null)
                _sourceDataset.Dispose();
            var loader = AppManager.Factory.CreateObject(DataSourceLoaderTypeName) as IDataSetReader;
            if (loader == null)
                return false;
            loader.SourceString = fileName;
            try
            {
                _sourceDataset = loader.Read();
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex.Message, Config.DisplayName, MessageLevel.Error, false, false);
                return false;
            }
            if (_sourceDataset == null)
                return false;
            if (_sourceDataset.Tables.Count == 0)
                return false;
            return true;
        }

        public bool CreateTitle()
        {
            var taskContext = new GingerContext();
            // MailInfo must be set before this call, because its date and partner ID become
            // command parameters.
            taskContext.Add(DateParameterName, MailInfo.Date);
            taskContext.Add(PartnerIDParameterName, MailInfo.PartnerID);
            taskContext.Add("Comment", "Автозагрузка G7");
            if (!taskContext.Contains("ExRate"))
                taskContext.Add("ExRate", 1);
            // The title ID key starts at 0 and is read back after a successful command; if the
            // command does not write it, the title ID stays 0.
            taskContext.Add(TitleIDFieldName, 0);
            bool retval;

            retval = _appManager.GetDataConnector(((ConfigDataSingleController)Config).DataConnectorID)
                .ExecuteCommand(_appManager.ConfigManager.Commands.Find(CommandTitleCreateID), taskContext, false);

            if (!retval)
            {
                TitleID = 0;
                return false;
            }
            TitleID = (int)taskContext[TitleIDFieldName];
            // The column is added only when it is missing, with a default of 0, so rows added
            // later without a value get 0 instead of the title ID.
            if (Table.Columns.IndexOf(TitleIDFieldName) < 0)
                Table.Columns.Add(TitleIDFieldName, typeof(int)).DefaultValue = 0;
            // Only rows already in the table are stamped; RunImportTable clears all rows, so
            // running it after CreateTitle discards this stamping.
            for (int i = 0; i < Table.Rows.Count; i++)
                Table.Rows[i][TitleIDFieldName] = TitleID;
            return true;
        }


        private bool _targetChecked;

        /// <summary>
        /// Turns the configured field set into DataField objects and checks the destination table
        /// against them; _targetChecked stays true afterwards, so later field-set changes are not
        /// rechecked.
        /// </summary>
        private void CheckTargetTable()
        {
            if (_targetChecked)
                return;
            var dp = ((ConfigDataSingleController)Config).ConfigFieldSet;
            var dinfos = new List<DataField>();
            for (int i = 0; i < dp.Count; i++)
            {
                DataField df = AppManager.CreateDataField(dp[i]);
                dinfos.Add(df);
            }
            ImportAutoManager.CheckDestinationTableByInfos(Table, dinfos.ToArray());
            _targetChecked = true;

        }

        public bool RunImportTable(string script)
        {
            // Clearing the rows and accepting changes leaves the table empty, with no pending
            // deletions, before the script fills it.
            Table.Rows.Clear();
            Table.AcceptChanges();
            CheckTargetTable();
            var im = new ImportAutoManager() { SourceDataSet = _sourceDataset, DestinationTable = Table };
            im.BuildLinkerManager();
            // Each run builds a new manager with its own handler, so script errors are reported as
            // messages.
            im.ErrorOccured += ImportManager_ErrorOccured;
            bool retval = im.RunScript(script);
            // Calculated values are filled only when the script succeeds.
            if (retval)
                SetCalculatedValues();
            return retval;
        }
        public bool UploadTable()
        {
            // When no target table is set, or the connector lacks quick load, a warning is sent
            // and nothing is loaded.
            if (String.IsNullOrEmpty(TargetTableName))
            {
                _appManager.SendMessage("Target table is not set", Config.DisplayName, MessageLevel.Warning, false, false);
                return false;
            }
            var dc = _appManager.GetDataConnector(((ConfigDataSingleController)Config).DataConnectorID);
            if (!dc.QuickLoadSupported)
            {
                _appManager.SendMessage("Quick load not supported in connector " + dc.GetType().Name, Config.DisplayName, MessageLevel.Warning, false, false);
                return false;
            }
            // An ID of 0 means the optional before or after command is skipped, and null is passed
            // in its place.
            ConfigCommand commandBefore = CommandBeforeID == 0 ? null : _appManager.ConfigManager.Commands.Find(CommandBeforeID);
            ConfigCommand commandAfter = CommandAfterID == 0 ? null : _appManager.ConfigManager.Commands.Find(CommandAfterID);
            return dc.QuickLoad(Table, TargetTableName, commandBefore, commandAfter
               , new GingerContext(TitleIDFieldName, TitleID), false, 0);
        }


        /// <summary>
        /// For each field with a calculator class name, the calculator is created by name through
        /// its parameterless constructor. It is then run on every row with the field's expression,
        /// and the result goes into that field's column. Type.GetType needs an assembly-qualified
        /// name unless the type is in this assembly or the core library. A calculator that cannot
        /// be created is reported and its field is skipped, while the other fields are still
        /// processed.
        /// </summary>
        private void SetCalculatedValues()
        {
            var dp = ((ConfigDataSingleController)Config).ConfigFieldSet;
            for (int i = 0; i < dp.Count; i++)
            {
                if (String.IsNullOrEmpty(dp[i].ValueCalculatorClassName))
                    continue;
                var cvType = Type.GetType(dp[i].ValueCalculatorClassName);
                var cvCtor = cvType == null ? null : cvType.GetConstructor(new Type[] { });
                var calculator = cvCtor == null ? null : cvCtor.Invoke(null) as IValueCalculator;

                if (calculator == null)
                {
                    _appManager.SendMessage("Unable to create " + dp[i].ValueCalculatorClassName + " for calculating", Config.DisplayName, MessageLevel.Error, false, false);
                    continue;
                }
                for (int j = 0; j < Table.Rows.Count; j++)
                {
                    var val = calculator.Calculate(dp[i].ValueExpression, new GingerContext(Table.Rows[j]));
                    Table.Rows[j][dp[i].ColumnName] = val;
                }

            }
        }

    }
}
