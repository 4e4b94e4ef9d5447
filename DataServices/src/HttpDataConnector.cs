using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Xml;
using GingerCore;
using GingerCore.Data;
using GingerCore.Config;
using System.Linq;

namespace DataServices
{
    public class HttpDataConnector : IDataConnector
    {
        ConfigDataConnector _config;
        DataCommandHandlersManager _commandHandlers = new DataCommandHandlersManager();

        private string _dataSourceName;
        private string GetDataSourceName()
        {
            if (string.IsNullOrWhiteSpace(_dataSourceName))
                return Adress;
            else
                return _dataSourceName;
        }

        [Configurable]
        public string Adress { get; set; }

        [Configurable]
        [PropertyDisplayName("Название источника")]
        [PropertyDescription("Для использования в разаработке")]
        public string DataSourceName
        {
            get
            {
                return GetDataSourceName();
            }
            set
            {
                _dataSourceName = value;
            }

        }

        [Configurable]
        [PropertyDisplayName("Корневой узел")]
        [PropertyDescription("Название корневого узла в XML ответах")]
        [PropertyDefaultValue("data")]
        public string XMLRootNodeName { get; set; }

        void ModifyNodeInTable(DataTable table, XmlNode node)
        {
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                string name = node.ChildNodes[i].Name;
                if (!table.Columns.Contains(name))
                {
                    table.Columns.Add(name);
                }
            }
        }

        public bool TransactionSupported
        {
            get { return false; }
        }

        public bool OutputParametersSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        public bool IsDatabaseConnector
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        public bool QuickLoadSupported
        {
            get
            {
                return false;
            }
        }

        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }
        public DataCommandHandlersManager CommandHandlers
        {
            get
            {
                return _commandHandlers;
            }
        }

        public virtual IDataCommandHandler CreateCommandHandler(ConfigCommand config)
        {
            return null;
        }

        /// <summary>
        /// Add new record to table. Always throws NotImplementedException.
        /// </summary>
        /// <param name="cmdSet">Command set need for operation (include insert command etc.)</param>
        /// <param name="context">Selection parameters</param>
        /// <returns></returns>
        public DataTable AddData(ConfigCommandSet cmdSet, GingerContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throw NotImplementedException because not supported
        /// </summary>
        /// <returns></returns>
        public void AddParameterWithValue(IDbCommand cmd, Dictionary<string, object> paramDict)
        {
            throw new NotImplementedException();
        }

        public ValueControllerSet CreateInputParamValuesController(ConfigCommand cmdInfo)
        {
            throw new NotImplementedException();
        }

        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext, IDbConnection connection)
        {
            throw new NotImplementedException();
        }

        public IDataReader CreateReader(ConfigCommand command, GingerContext selectContext)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteBulkPost(DataTable sourceTable, string targetTableName, bool identityInsert = false, bool clearBefore = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, GingerContext context, bool wasChecked = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throw NotImplementedException because not supported
        /// </summary>
        public void ExecuteSQLText(string sql, IDbConnection connection)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, IDbConnection connection, GingerContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, IDbTransaction transaction, GingerContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, GingerContext[] contextArray)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, DataTable sourceParamTable, bool sendAppProgress = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand command, Object keyValue, Object changeValue, out string outputMacros)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public Object ExecuteScalar(ConfigCommand command, GingerContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool ExecuteScalar(ConfigCommand command, GingerContext context, IDbConnection connection, out Object result)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool Fill(IDataSingleController controller)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Operates IDataTableController. Sets result of FillTable(controller.CommandsSet.SelectCommand, controller.Table, new GingerContext()).
        /// </summary>
        public bool Fill(IDataTableController controller)
        {
            return this.FillTable(controller.CommandsSet.SelectCommand, controller.Table, new GingerContext());
        }

        #region Fill

        /// <summary>
        /// Always calls LoadTable(selectCommand, table, context).
        /// </summary>
        /// <param name="selectCommand">Select command to be executed</param>
        /// <param name="table">Data table reference to be updated</param>
        /// <param name="context">Execution context prameters (optional) - null</param>
        /// <returns>Operation result: True - loaded / False - not loaded.
        /// </returns>
        public bool FillTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            table.Rows.Clear();
            table.AcceptChanges();
            return this.LoadTable(selectCommand, table, context);
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public bool FillTable(string tableName, DataTable table)
        {
            throw new NotSupportedException();
        }

        public bool FillTable(DataTable table, string sql)
        {
            throw new NotSupportedException();
        }

        #endregion Fill

        public IDbConnection GetConnection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get description of the object. Returns value of Description property.
        /// </summary>
        /// <returns>Descriptption of the object</returns>
        public string GetDescription()
        {
            return _config.Description;
        }

        /// <summary>
        /// Get display name override if requred. Returns value of DisplayName property of ConfigItem (_config).
        /// </summary>
        /// <returns>Display name of the item</returns>
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Always returns empty array.
        /// </summary>
        public NativeInfoColumn[] GetNativeInfoColumns(NativeInfoTable infoTable)
        {
            return new NativeInfoColumn[0];
        }

        /// <summary>
        /// Always returns empty array.
        /// </summary>
        public NativeInfoColumn[] GetNativeInfoColumns(ConfigCommand command)
        {
            return new NativeInfoColumn[0];
        }

        /// <summary>
        /// Always returns empty array.
        /// </summary>
        public NativeInfoParameter[] GetNativeInfoParameters(ConfigCommand command)
        {
            return new NativeInfoParameter[0];
        }

        /// <summary>
        /// Always returns empty array.
        /// </summary>
        public NativeInfoTable[] GetNativeInfoTables()
        {
            return new NativeInfoTable[0];
        }

        /// <summary>
        /// Always returns empty string.
        /// </summary>
        public string GetProcedureDefinition(string procedureName)
        {
            return String.Empty;
        }

        public bool IsInformationSchemaSupported()
        {
            return false;
        }

        /// <summary>
        /// Always returns empty string.
        /// </summary>
        public string GetSQLName(NativeInfoTable infoTable)
        {
            return String.Empty;
        }

        /// <summary>
        /// Always returns empty string.
        /// </summary>
        public string GetSQLName(NativeInfoColumn infoColumn)
        {
            return String.Empty;
        }

        /// <summary>
        /// Always returns true. The specifity of this connector is that data could be fetched only.
        /// </summary>
        public bool GetTableAccess(string tableName, out bool allowSelect, out bool allowInsert, out bool allowUpdate, out bool allowDelete)
        {
            allowSelect = true;
            allowInsert = false;
            allowUpdate = false;
            allowDelete = false;
            return true;
        }

        /// <summary>
        /// Always returns true. The specifity of this connector is that data could be fetched only.
        /// </summary>
        public bool GetTableAccess(string tableName, out DataPermissionSet permissions)
        {
            permissions = new DataPermissionSet();
            permissions.AllowSelect = true;
            permissions.AllowInsert = false;
            permissions.AllowUpdate = false;
            permissions.AllowDelete = false;
            permissions.AllowRefreshSingle = false;
            return true;
        }

        public void InitConnectionString()
        {
        }

        public bool LoadTable(ConfigCommand selectCommand, DataTable table, GingerContext context)
        {
            if (selectCommand.Syntax == CommandSyntaxType.XMLGenericFileSource)
            {
                XmlDocument xmlDoc;
                if (this.GetResponseXML(selectCommand, out xmlDoc, context))
                {                  
                    XmlNode rootNode = XMLUtils.FindFirstChild(xmlDoc, this.XMLRootNodeName);
                    if (rootNode != null)
                    {
                        //iterate all child nodes (<row>...</row>)
                        foreach (XmlNode childNode in rootNode)
                        {
                            this.ModifyNodeInTable(table, childNode);

                            DataRow row = table.NewRow();

                            foreach (XmlNode valueNode in childNode)
                            {
                                row[valueNode.Name] = valueNode.InnerText;
                            }

                            table.Rows.Add(row);
                        }
                        return true;
                    }
                    else
                    {
                        AppManager.SendMessage("Не найден корневой узел 'data'", this.GetDisplayName(), MessageLevel.WARN, false, false);
                        return false;
                    }
                }
                else
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool Post(IDataSingleController controller)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool Post(IDataTableController controller)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool PostTable(ConfigCommandSet cmdSet, DataTable table, GingerContext selectContext)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool PostTable(string tableName, DataTable table, bool refill = true)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool QuickLoad(DataTable table, string targetTableName, ConfigCommand commandBefore, ConfigCommand commandAfter, GingerContext commandsParametersContext, bool identityInsert = false, int countSize = 0)
        {
            return false;
        }

        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool RefreshRow(DataRow row, ConfigCommand commnad)
        {
            throw new NotImplementedException();
        }

        public void Release()
        {
        }


        /// <summary>
        /// Method send HTTP request and returns data as string
        /// </summary>
        /// <param name="selectCommand">Select command where xml source file should provided as SQL (path to file)</param>
        /// <param name="result">Found source file content</param>
        /// <returns>If the file was found or not</returns>
        public bool GetResponseString(ConfigCommand selectCommand, out string result, GingerContext parametersContext = null)
        {
            result = String.Empty;
            NetUtils.SetSecurityProtocols();

            HttpWebRequest webRequest = WebRequest.CreateHttp(this.Adress + selectCommand.CommandText);
            webRequest.Method = "GET";

            foreach (DataField df in selectCommand.GetConfigParametersList().ToDataFieldSet(AppManager))
            {
                if (parametersContext == null)
                    webRequest.Headers.Add(df.ParameterName, ValueUtils.ValueToString(df.DefaultValue));
                else
                {
                    webRequest.Headers.Add(df.ParameterName, parametersContext.GetStringOrDefault(df.ContextName, ValueUtils.ValueToString(df.DefaultValue)));
                }
            }

            webRequest.Date = DateTime.Now;

            try
            {
                WebResponse webResponse = webRequest.GetResponse();
                using (Stream webStream = webResponse.GetResponseStream())
                {
                    using (StreamReader responseReader = new StreamReader(webStream))
                    {
                        result = responseReader.ReadToEnd();
                    }
                }
                webResponse.Close();
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.WARN);
                return false;
            }
            return true;            
        }


        /// <summary>
        /// Method send HTTP request and returns data as XML
        /// </summary>
        /// <param name="selectCommand">Select command where xml source file should provided as SQL (path to file)</param>
        /// <param name="doc">Constructed XML document</param>
        /// <returns>If the file was found or not</returns>
        public bool GetResponseXML(ConfigCommand selectCommand, out XmlDocument doc, GingerContext parametersContext = null)
        {
            doc = new XmlDocument();

            if (selectCommand.Syntax == CommandSyntaxType.XMLGenericFileSource)
            {
                string XmlResponseText;
                if(this.GetResponseString(selectCommand, out XmlResponseText, parametersContext))
                {
                    try
                    {
                        doc.LoadXml(XmlResponseText);
                    }
                    catch (Exception e)
                    {
                        AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.WARN);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            else
            {
                AppManager.SendConfigurationError("Invalid command syntax");
                return false;
            }

            
        }

        /// <summary>
        /// Loads XML data into DataTable.
        /// </summary>
        /// <param name="selectCommand">Select command where xml source file should provided as SQL (path to file)</param>
        /// <param name="selectContext">Context for select</param>
        /// <returns>XML data provided in DataTable</returns>
        public DataTable SelectTable(ConfigCommand selectCommand, GingerContext selectContext)
        {
            if (selectCommand.Syntax == CommandSyntaxType.XMLGenericFileSource)
            {
                string currXmlRootNode = this.XMLRootNodeName;

                if (selectContext.Contains("XMLRootNode"))
                    currXmlRootNode = selectContext.GetStringOrDefault("XMLRootNode", this.XMLRootNodeName);

                DataTable table = new DataTable(selectCommand.ID.ToString());
                XmlDocument doc;
                if(this.GetResponseXML(selectCommand, out doc, selectContext))
                {
                    XmlNode rootNode = XMLUtils.FindFirstChild(doc, currXmlRootNode);
                    if (rootNode != null)
                    {
                        //iterate all child nodes (<row>...</row>)
                        foreach (XmlNode childNode in rootNode)
                        {
                            this.ModifyNodeInTable(table, childNode);

                            DataRow row = table.NewRow();

                            foreach (XmlNode valueNode in childNode)
                            {
                                row[valueNode.Name] = valueNode.InnerText;
                            }

                            table.Rows.Add(row);
                        }
                    }
                    else
                    {
                        AppManager.SendMessage("Не найден корневой узел '" + currXmlRootNode + "'", this.GetDisplayName(), MessageLevel.WARN, false, false);
                        return null;
                    }
                }
                else
                    return null;
                return table;
                
            }
            return null;
        }

        public DataTable SelectTableEmpty(ConfigCommand selectCommand)
        {
            throw new NotImplementedException();
        }



        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }

            _config = config as ConfigDataConnector;
            if (_config == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);
            return true;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }

        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }


        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool ValidateConfigCommand(ConfigCommand cmdInfo)
        {
            return true;
        }

        public GingerAppManager AppManager { get; private set; }
    }

}
