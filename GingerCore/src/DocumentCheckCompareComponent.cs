/*
 * Loads documents from one or more configured query components into rows that are sorted by date
 * and carry running balances. It also lets the user mark rows as checked against a counterparty,
 * or cancel that check. SetAppManager prepares everything: it applies the configuration, creates
 * the query components, builds the data fields and the total calculator, and then runs the first
 * load through setContextAndLoadDocuments. Each reload clears the list, reads every component's
 * select command through loadDataReader, then sorts and recomputes the balances. Subclasses supply
 * the query parameters by overriding getQueryContext and setQueryContext.
 */
using GingerCore.Config;
using GingerCore.Config.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace GingerCore
{
    /// <summary>
    /// A read-only collection for the data browser: add, update and remove all report no support,
    /// and only the Selected column can be written, through SetValue.
    /// </summary>
    public class DocumentCheckCompareComponent : DocumentCheckCompareList, IGingerComponent, IGingerDataObjectsCollection
    {
        /// <summary>
        /// Null until SetAppManager accepts a ConfigGingerComponent. GetDisplayName and
        /// GetDescription fall back to an empty string, but ConfigID reads it with no null check.
        /// </summary>
        private ConfigGingerComponent _config;
        /// <summary>
        /// Query components in the order their IDs appear in QueryDocComponents. That order decides
        /// the load order before the date sort, and the order of the writes in ExecuteCheck and
        /// ExecuteCheckCancel.
        /// </summary>
        private List<DocumentCheckCompareConfigQueryComponent> queryDocComponentList = new List<DocumentCheckCompareConfigQueryComponent>();
        /// <summary>
        /// Maps DocumentCheckCompare property names to their reflection info for GetValue. It is
        /// filled on first use and matched ignoring case under the current culture, so "balance"
        /// finds Balance.
        /// </summary>
        private Dictionary<string, PropertyInfo> _propDict = new Dictionary<string, PropertyInfo>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Caption set by subclasses for the current selection; getCaption uses the configuration's
        /// display name while it is empty.
        /// </summary>
        protected internal string _currentCaption = string.Empty;

        /// <summary>
        /// Serialized list of query component IDs, parsed by ConfigIDCollection in SetAppManager;
        /// an empty list makes SetAppManager fail.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(DocumentCheckCompareConfigQueryComponent))]
        [PropertyDisplayName("Компоненты запросов")]
        public string QueryDocComponents { get; set; }

        /// <summary>
        /// Entity bound to the CurrencyID column in initDataFields.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Сущность - валюта")]
        public int CurrencyEntityID { get; set; }

        /// <summary>
        /// Command run at the end of ExecuteCheck, on the same connection or transaction as the
        /// document writes, with the checked sum and the current time as parameters.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.execute)]
        [PropertyDisplayName("Команда - поставить общую сверку")]
        [PropertyDescription("Записывает текущую сумму сверки для текущего контрагента на текущую дату")]
        public int SetCheckTotalCommandID { get; set; }

        /// <summary>
        /// ParamCheckSum and ParamCheckDate are the names under which ExecuteCheck passes the sum
        /// and the date to SetCheckTotalCommandID.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - сумма сверки")]
        [PropertyDescription("Название параметра без @")]
        [PropertyDefaultValue("CheckSum")]
        public string ParamCheckSum { get; set; } = "CheckSum";

        [Configurable]
        [PropertyDisplayName("Параметр - дата сверки")]
        [PropertyDescription("Название параметра без @")]
        [PropertyDefaultValue("CheckDate")]
        public string ParamCheckDate { get; set; } = "CheckDate";

        /// <summary>
        /// Add, update and remove are all reported as unsupported; rows change only by reloading,
        /// apart from the Selected flag.
        /// </summary>
        public bool AllowAdd
        {
            get
            {
                return false;
            }
        }

        public bool AllowUpdate
        {
            get
            {
                return false;
            }
        }
        public bool AllowRemove
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Created in SetAppManager as a DocumentCheckCompareTotalCalculator; ExecuteCheck casts it
        /// back to that type to read the checked sum.
        /// </summary>
        public ITotalCalculator TotalCalculator
        {
            get;
            private set;
        }

        public ConditionCheckerSet ConditionManager
        {
            get;
            private set;
        }

        public DataFieldSet DataFields
        {
            get;
            private set;
        }

        public bool GlobalContextExists
        {
            get
            {
                return false;
            }
        }

        public bool IsEditable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshable though not editable: ExecuteRefresh reloads the whole list.
        /// </summary>
        public bool IsRefreshable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Raised by RaiseListChanged, twice per reload: once after clearing and once after
        /// loading.
        /// </summary>
        public event EventHandler ObjectsListChanged;


        public int ConfigID
        {
            get
            {
                return _config.ID;
            }
        }

        public void Dispose()
        {
        }

        public int ExecuteAppend(IGingerValuesContext context)
        {
            return -1;
        }

        /// <summary>
        /// A non-negative rowIndex asks for a single row and is answered with true without reading
        /// anything. The default -1 clears the list and reloads it through loadDocuments with its
        /// default argument, the same command choice as ExecuteLoadNotChecked. Listeners are
        /// notified after the clear and again after the load, even when the load fails partway, and
        /// the load result is returned.
        /// </summary>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            if (rowIndex >= 0)
            {
                return true;
            }
            Clear();
            RaiseListChanged();

            bool retVal = loadDocuments();
            RaiseListChanged();

            return retVal;
        }

        public bool ExecuteRemove(int rowIndex)
        {
            return false;
        }

        public bool ExecuteRemove(IGingerValuesContext context)
        {
            return false;
        }

        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            return false;
        }

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[] { };
        }

        /// <summary>
        /// Builds a name-to-value context for one row by reading each data field's property from
        /// the row through reflection; fields without a property are skipped. An index outside
        /// 0..Count-1 yields an empty context rather than an error.
        /// </summary>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            GingerContext retVal = new GingerContext();
            if ((rowIndex < 0) || (rowIndex >= this.Count))
            {
                return retVal;
            }
            DocumentCheckCompare dcc = this[rowIndex];
            foreach (DataField df in DataFields)
            {
                PropertyInfo pi = df.GetPropertyInfo();
                if (pi != null)
                {
                    retVal.Add(pi.Name, pi.GetValue(dcc));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds a fresh field set on every call. Images for DocumentTypeID come only from query
        /// components that already exist, so before SetAppManager the set has none.
        /// </summary>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return initDataFields(appManager);
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public DataField[] GetFormatConditionFields()
        {
            return DataFields.ToArray();
        }

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(AppManager);
        }

        public object GetKey(int rowIndex)
        {
            return null;
        }

        public ConfigItem GetOwnerConfiguration()
        {
            return _config;
        }

        /// <summary>
        /// Fills the property map on the first call, even when the index is out of range. An index
        /// outside 0..Count-1 or an unknown name returns null. The lookup ignores case, so
        /// "docdate" reads the row's DocDate.
        /// </summary>
        public object GetValue(string dataPropertyName, int rowIndex)
        {
            if (_propDict.Count == 0)
            {
                fillPropertyDict();
            }
            if ((rowIndex < 0) || (rowIndex >= this.Count))
            {
                return null;
            }
            if (_propDict.ContainsKey(dataPropertyName))
            {
                return _propDict[dataPropertyName].GetValue(this[rowIndex]);
            }
            return null;
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return GetValue(df.FieldName, rowIndex);
        }

        public object GetObject(int index)
        {
            return null;
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            return null;
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            return null;
        }

        public int IndexOf(object key)
        {
            return -1;
        }

        /// <summary>
        /// Comparison for List.Sort. Documents without a date sort before dated ones, and two
        /// undated documents count as equal; dated ones compare by DocDate. For example, undated,
        /// day 5 and day 1 sort as undated, day 1, day 5. The last line is reached only when both
        /// dates exist, because every other combination has already returned.
        /// </summary>
        private static int sortByDate(DocumentCheckCompare d1, DocumentCheckCompare d2)
        {
            if (!d1.DocDate.HasValue)
            {
                if (!d2.DocDate.HasValue)
                {
                    return 0;
                }
            }
            if (!d1.DocDate.HasValue)
            {
                if (d2.DocDate.HasValue)
                {
                    return -1;
                }
            }
            if (d1.DocDate.HasValue)
            {
                if (!d2.DocDate.HasValue)
                {
                    return 1;
                }
            }
            return d1.DocDate.Value.CompareTo(d2.DocDate.Value);
        }       

        private void fillPropertyDict()
        {
            // Clearing first means a refill does not add duplicate keys; the case-insensitive
            // comparer would also reject two properties that differ only in case.
            _propDict.Clear();
            foreach (PropertyInfo p in typeof(DocumentCheckCompare).GetProperties())
            {
                _propDict.Add(p.Name, p);
            }
        }

        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Drops only the rows; the query components and configuration are kept.
        /// </summary>
        public void Release()
        {
            Clear();
        }

        protected string getCaption()
        {
            if (string.IsNullOrEmpty(_currentCaption))
            {
                return _config?.DisplayName ?? string.Empty;
            }
            return _currentCaption;
        }

        [ConfigurableMethod("Отменяет сверку")]
        public void ExecuteCheckCancel()
        {
            // -1 means no connector has been seen yet, and the > 0 test skips the comparison for
            // the first component. Example: connector configs 3, 3, 5 stop at the third with the
            // mismatch warning.
            int checkConfigID = -1;
            foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
            {
                if (!AppManager.ConfigManager.Commands.Exists(cmp.SetUncheckedCommandID))
                {
                    AppManager.SendMessage("Отмена сверки не предусмотрена!", GetDisplayName(),MessageLevel.warning,false,false);
                    return;
                }
                var cfgID = AppManager.GetDataConnectorOfCommand(cmp.SetUncheckedCommandID).ConfigID;
                if ((checkConfigID > 0) && (checkConfigID != cfgID))
                {
                    AppManager.SendMessage("Отмена сверки не предусмотрена в документах с разными источниками данных",GetDisplayName(), MessageLevel.warning, false,false);
                    return;
                }
                checkConfigID = cfgID;
            }
            var dataConnector = AppManager.GetDataConnector(checkConfigID);
            if (dataConnector == null)
            {
                return;
            }
            // Parameters come from getQueryContext, so the writes use the same values that loaded
            // the rows.
            var context = getQueryContext();
            using (var connection = dataConnector.GetConnection())
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                    return;
                }
                // With a transaction, all components are reverted together and the first failure
                // rolls back the others. Without one, each component writes directly, and a
                // failure leaves the earlier components' changes in place.
                if (dataConnector.TransactionSupported)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
                        {
                            if (!cmp.setDocumentsUnchecked(context, transaction))
                            {
                                AppManager.SendMessage(string.Format("При выполнении команды для {0} произошла ошибка.",cmp.ConfigDoc.DisplayName), GetDisplayName(), MessageLevel.critical,false,false);
                                transaction.Rollback();
                                return;
                            }
                        }
                        transaction.Commit();
                    }
                }
                else
                {
                    foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
                    {
                        if (!cmp.setDocumentsUnchecked(context, connection))
                        {
                            AppManager.SendMessage(string.Format("При выполнении команды для {0} произошла ошибка. Обратитесь к администратору системы для исправления", cmp.ConfigDoc.DisplayName), GetDisplayName(), MessageLevel.critical,false,false);
                            return;
                        }
                    }
                }
            }
            // Reached only after every write succeeded; it reloads all documents, checked or not.
            ExecuteLoadAll();
        }

        [ConfigurableMethod("Загружает только не сверенные документы")]
        public void ExecuteLoadNotChecked()
        {
            Clear();
            RaiseListChanged();

            // The false argument makes every component use its BalanceSelectCommandID; clearing
            // and notifying first lets listeners drop the old rows.
            loadDocuments(false);
            RaiseListChanged();
        }

        [ConfigurableMethod("Загружает все документы")]
        public void ExecuteLoadAll()
        {
            Clear();
            RaiseListChanged();

            // The true argument makes every component use its BalanceSelectAllCommandID.
            loadDocuments(true);
            RaiseListChanged();
        }

        [ConfigurableMethod("Ставит сверку")]
        public void ExecuteCheck()
        {
            int checkConfigID = -1;
            foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
            {
                if (!cmp.IgnoreCheck)
                {                    
                    var cfgID = AppManager.GetDataConnectorOfCommand(cmp.SetCheckedDocumentCommandID).ConfigID;
                    if ((checkConfigID > 0) && (checkConfigID != cfgID))
                    {
                        AppManager.SendMessage("Общая сверка не предусмотрена в документах с разными источниками данных", GetDisplayName(), MessageLevel.warning, false, false);
                        return;
                    }
                    checkConfigID = cfgID;
                }
            }
            var dataConnector = AppManager.GetDataConnector(checkConfigID);
            if (dataConnector == null)
            {
                return;
            }
            // The sum comes from the calculator that OnDocumentCheckedChanged keeps current, so it
            // reflects the Selected flags at this moment. The cast relies on SetAppManager having
            // created a DocumentCheckCompareTotalCalculator.
            Decimal sum = ((DocumentCheckCompareTotalCalculator)TotalCalculator).GetCheckedSum();

            // The custom format puts literal spaces between digit groups and keeps two decimals.
            string msg = string.Format("Будет записана сумма {0} как текущая сверка с контрагентом.",sum.ToString("### ### ##0.00"));
            // Declining the confirmation leaves the database untouched.
            if (!AppManager.Confirm(msg, MessageLevel.info))
            {
                return;
            }

            // Taken before the connection opens; the sum and date parameters are later added to
            // this same context object.
            GingerContext context = getQueryContext();

            using (var connection = dataConnector.GetConnection())
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                    return;
                }
                if (dataConnector.TransactionSupported)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
                        {
                            if (cmp.IgnoreCheck)
                            {
                                continue;
                            }
                            if (! cmp.setDocumentsChecked(this, transaction))
                            {
                                transaction.Rollback();
                                return;
                            }
                        }
                        // The total is written inside the same transaction, so a failure here also
                        // rolls back every component's document marks.
                        context.Add(ParamCheckSum, sum);
                        context.Add(ParamCheckDate, DateTime.Now);
                        if (! AppManager.ExecuteCommand(SetCheckTotalCommandID, context, transaction))
                        {
                            transaction.Rollback();
                            return;
                        }
                        transaction.Commit();
                    }

                }
                else
                {
                    // Without a transaction, each write is final. A failure stops the loop, and
                    // the message suggests cancelling the check because the earlier components'
                    // changes remain.
                    foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
                    {
                        if (cmp.IgnoreCheck)
                        {
                            continue;
                        }
                        if (!cmp.setDocumentsChecked(this, connection))
                        {
                            AppManager.SendMessage("При выполнении команды произошла ошибка. Рекомендуется отменить сверку или обратиться к администратору.", GetDisplayName(), MessageLevel.critical,false,false);
                            return;
                        }
                    }
                    context.Add(ParamCheckSum, sum);
                    context.Add(ParamCheckDate, DateTime.Now);
                    if (!AppManager.ExecuteCommand(SetCheckTotalCommandID, context, connection))
                    {
                        AppManager.SendMessage("При выполнении команды произошла ошибка. Рекомендуется отменить сверку или обратиться к администратору.", GetDisplayName(), MessageLevel.critical, false, false);
                        return;
                    }
                }
                //если все выполнил нормально, обновляем список
                ExecuteLoadNotChecked();
            }
        }

        /// <summary>
        /// Derives the columns from DocumentCheckCompare's properties, then adjusts five of them
        /// when they exist with the expected field type. Selected becomes a checkbox, Registered
        /// and IsChecked get display texts for yes, no and unknown, CurrencyID is bound to
        /// CurrencyEntityID, and DocumentTypeID gets one image per query component's document type.
        /// When Find returns a field of another type, the as-cast gives null and that step is
        /// skipped.
        /// </summary>
        private DataFieldSet initDataFields(GingerAppManager appManager)
        {
            DataFieldSet retVal = new DataFieldSet(appManager);
            retVal.RetrieveType(typeof(DocumentCheckCompare));
            DataFieldBool bdf = (retVal.Find("Selected")) as DataFieldBool;
            if (bdf != null)
            {
                bdf.UseCheckBox = true;
            }
            bdf = (retVal.Find("Registered")) as DataFieldBool;
            if (bdf != null)
            {
                bdf.StringValueYes = "Да";
                bdf.StringValueNo = "Нет";
                // Registered stays null when the query has no registration column, and such rows
                // show this third text.
                bdf.StringValueUnkown = "Не требуется";
                bdf.UseFormatter = true;
            }
            DataFieldEntity dfe = (retVal.Find("CurrencyID")) as DataFieldEntity;
            if (dfe != null)
            {
                dfe.EntityID = CurrencyEntityID;
            }
            DataFieldRowImageDict dfdd = (retVal.Find("DocumentTypeID")) as DataFieldRowImageDict;
            if (dfdd != null)
            {
                foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
                {
                    // A component whose document config has no image resource adds nothing for its
                    // document type.
                    if (cmp.ConfigDoc.GetImageResource() != null)
                    {
                        dfdd.AddImageResource(cmp.DocumentTypeID, cmp.ConfigDoc.GetImageResource());
                    }
                }
                dfdd.NotRowImage = false;
            }
            bdf = (retVal.Find("IsChecked")) as DataFieldBool;
            if (bdf != null)
            {
                bdf.StringValueYes = "Был сверен";
                bdf.StringValueNo = "Не сверялся";
                bdf.StringValueUnkown = string.Empty;
                bdf.UseFormatter = true;
            }

            return retVal;
        }

        /// <summary>
        /// Called through the base list whenever any document's Selected is set, so the totals
        /// follow every checkbox change.
        /// </summary>
        protected override void OnDocumentCheckedChanged()
        {
            TotalCalculator.Calculate();
        }

        /// <summary>
        /// Hook for subclasses that supplies the parameters for every select and write command; the
        /// base returns a new empty context on each call.
        /// </summary>
        protected virtual GingerContext getQueryContext()
        {
            return new GingerContext();
        }

        /// <summary>
        /// Hook run before the first load; returning false cancels that load.
        /// </summary>
        protected virtual bool setQueryContext()
        {
            return true;
        }

        /// <summary>
        /// Appends rows from each query component in list order; callers clear the list first.
        /// allDocuments picks BalanceSelectAllCommandID instead of BalanceSelectCommandID. Any
        /// connection or reader failure reports a message, closes the connection and returns false,
        /// keeping the earlier components' rows. On success, the rows are sorted by date and given
        /// running balances.
        /// </summary>
        protected bool loadDocuments(bool allDocuments = false)
        {
            IDbConnection connection = null;
            IDataConnector dataConnector = null;
            foreach (DocumentCheckCompareConfigQueryComponent cmp in queryDocComponentList)
            {
                var cmdID = cmp.BalanceSelectCommandID;
                if (allDocuments)
                {
                    cmdID = cmp.BalanceSelectAllCommandID;
                }
                if (dataConnector == null)
                {
                    dataConnector = AppManager.GetDataConnectorOfCommand(cmdID);
                    connection = dataConnector.GetConnection();
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                        connection.Dispose();
                        return false;
                    }
                }
                else
                {
                    // One connection is reused while consecutive commands share a data connector
                    // config. For example, components on configs 2, 2, 4 open one connection for
                    // the first two and a second one for the third.
                    if (dataConnector.ConfigID != AppManager.GetDataConnectorOfCommand(cmdID).ConfigID)
                    {
                        connection.Close();
                        connection.Dispose();
                        dataConnector = AppManager.GetDataConnectorOfCommand(cmdID);
                        connection = dataConnector.GetConnection();
                        try
                        {
                            connection.Open();
                        }
                        catch (Exception ex)
                        {
                            AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.critical);
                            connection.Dispose();
                            return false;
                        }
                    }
                }
                IDataReader reader;
                if (AppManager.ExecuteReader(out reader, cmdID, getQueryContext(),connection))
                {
                    loadDataReader(reader, cmp);
                }
                else
                {
                    AppManager.SendMessage(string.Format("Не удалось загрузить {0}", cmp.ConfigDoc.DisplayName), GetDisplayName(), MessageLevel.critical, false, false);
                    connection.Close();
                    connection.Dispose();
                    return false;
                }
            }
            connection.Close();
            connection.Dispose();
            // Sorting must come before the balance pass, because each row's BalanceBefore is the
            // sum of the Balance of every earlier row.
            this.Sort(sortByDate);

            //calculate balance
            Decimal balance = 0;
            Decimal balanceNext;
            // Balance values of 100 and -30 give the first row 0 before and 100 after, and the
            // second row 100 before and 70 after.
            for (int i = 0; i < this.Count; i++)
            {
                this[i].BalanceBefore = balance;
                balanceNext = balance + this[i].Balance;
                this[i].BalanceAfter = balanceNext;
                balance = balanceNext;
            }

            return true;
        }

        /// <summary>
        /// SetAppManager calls this for the first load; the totals are recalculated only when both
        /// the context hook and the load succeed.
        /// </summary>
        protected virtual bool setContextAndLoadDocuments()
        {
            if (setQueryContext() && loadDocuments())
            {
                TotalCalculator.Calculate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initializes the component, and its steps depend on each other. Configuration values are
        /// applied to the Configurable properties before QueryDocComponents is parsed. The query
        /// components exist before initDataFields reads their images, and the calculator exists
        /// before the first load recalculates it. Any failure returns false; a component that
        /// cannot be created stops the loop and leaves the earlier ones in the list. Otherwise the
        /// result is that of setContextAndLoadDocuments.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            int[] cmpIDs = ConfigIDCollection.ParseSerializeString(QueryDocComponents);
            if (cmpIDs.Length == 0)
            {
                AppManager.SendConfigurationError("Не указаны компоненты документов для сверки", this);
                return false;
            }
            foreach (int cmpID in cmpIDs)
            {
                var cmp = AppManager.CreateComponent(cmpID) as DocumentCheckCompareConfigQueryComponent;
                if (cmp == null)
                {
                    AppManager.SendConfigurationError("Не удалось создать компонент запроса #" + cmpID.ToString(), GetDisplayName());
                    return false;
                }
                queryDocComponentList.Add(cmp);
            }
            DataFields = initDataFields(AppManager);

            TotalCalculator = new DocumentCheckCompareTotalCalculator(this);
            TotalCalculator.Enable = true;
            // Computed once on the still-empty list, before any rows are loaded.
            TotalCalculator.Calculate();

            ConditionManager = new ConditionCheckerSet();

            return setContextAndLoadDocuments();
        }

        /// <summary>
        /// Only the Selected column is writable, and the name match here is exact and
        /// case-sensitive, unlike GetValue. Setting it raises the document's CheckedChanged and so
        /// recalculates the totals; ValueAsBool is given false as its default.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (dataProperty.Equals("Selected"))
            {
                this[rowIndex].Selected = ValueUtils.ValueAsBool(value, false);
                return true;
            }
            return false;
        }        
    }
}
