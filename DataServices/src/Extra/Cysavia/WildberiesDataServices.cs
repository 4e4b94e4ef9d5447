/*
 * Wildberries orders are loaded as JSON from a site into a grid-backed list, checked against WB
 * payout spreadsheets, and confirmed back to the site. WBOrderInfoList must first get an app
 * manager and a configuration through SetAppManager, which also builds the field set. LoadData
 * then replaces the items with the result of an HTTP GET and sets the list as each item's owner.
 * LoadCheckList or LoadCheckFolder add spreadsheet amounts to the items matched by WB code, and
 * MarkSelectedChecked posts each ticked order with its rounded payout and then reloads. Views made
 * by CreateView are registered as listeners and are redrawn after each of these steps.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Text;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json;
using System.IO;
using GingerCore.Config;
using System.Data;

namespace DataServices.Extra.Cysavia
{
    #region Items

    /// <summary>
    /// One order row in the grid. The stored amounts come from the site JSON and from the
    /// spreadsheet loaders, while the discrepancy and payout columns are recomputed on every read.
    /// </summary>
    public class WBOrderInfo : IGingerData
    {
        /// <summary>
        /// Set by WBOrderInfoList.AddRange. Until then GetAppManager returns null.
        /// </summary>
        private WBOrderInfoList _ownerList = null;        

        /// <summary>
        /// Gives the share of the site amount that WB did not pay, in percent: summa 1000 and
        /// wb_summa 850 give (1 - 0.85) * 100 = 15. If either amount is zero the result is 0, which
        /// avoids dividing by zero and avoids reporting 100 before any spreadsheet is loaded.
        /// </summary>
        private decimal getDiscrepancy()
        {
            if(this.summa == 0m)
                return 0m;

            if(this.wb_summa == 0m)
                return 0m;

            return (1.0m - (wb_summa / summa)) * 100m;
        }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldBool))]
        [PropertyDisplayName("")]
        [PropertyDescription("Выбрать для подтверждения")]
        [PropertyValuesDictionary("UseCheckBox", true)]
        public bool selected {get;set;}

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldLong))]
        [PropertyDisplayName("Код WB")]
        [PropertyDescription("Код сборочного задания на WB")]
        public long id_yan { get; set; }

        [PropertyIsKey]
        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldInteger))]
        [PropertyDisplayName("Код Сайта")]
        [PropertyDescription("Код заказа на сайте")]
        public int id_zak { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldInteger))]
        [PropertyDisplayName("Код товара")]
        [PropertyDescription("Код товара на сайте")]
        public int kods { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldString))]
        [PropertyDisplayName("Стикер WB")]
        [PropertyDescription("Штрих-код WB")]
        public string nomer { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма заказа")]
        [PropertyDescription("Суииа заказа")]
        public decimal summa {get;set;}

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма WB")]
        [PropertyDescription("Суииа заказа WB")]
        public decimal wb_summa {get;set;}

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        [PropertyDisplayName("Сумма вычета WB")]
        [PropertyDescription("Суииа вычета услуг WB")]
        public decimal wb_summa_logist { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldDateTime))]
        [PropertyDisplayName("Дата")]
        [PropertyDescription("Дата заказа на сайте")]
        public DateTime date {get;set;}
    
        /// <summary>
        /// Read-only and recomputed from summa and wb_summa on each access, so it follows the sums
        /// added by the spreadsheet loaders without a separate refresh step.
        /// </summary>
        [PropertyIsDataField]
        [PropertyDisplayName("Удержано WB")]
        [PropertyDescription("Процент удержания WB к общей сумме заказа")]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        public decimal discrepancy { get { return getDiscrepancy(); } }

        [PropertyIsDataField]
        [PropertyDisplayName("Выплата WB")]
        [PropertyDescription("Сумма минус вычет для записи в статистику")]
        [PropertyDataFieldType(typeof(DataFieldDecimal))]
        public decimal wb_summa_pay { get { return getSummaWBPay(); } }


        /// <summary>
        /// Gives the net WB payout rounded up to a whole unit: 850.20 - 100.75 = 749.45 becomes
        /// 750. A negative net such as -3.5 rounds toward zero to -3.
        /// </summary>
        private decimal getSummaWBPay()
        {
            return Math.Ceiling(wb_summa - wb_summa_logist);
        }

        /// <summary>
        /// Text form of the rounded payout, which markChecked posts as the SummaWB field.
        /// </summary>
        public string GetSummaWB()
        { 
            return getSummaWBPay().ToString();
        }

        /// <summary>
        /// Field names are compared with case-sensitive ordinal equality. A property without a
        /// branch here reads as null through this method, and so does any unknown name.
        /// </summary>
        public object GetValue(DataField df)
        {
            if(df.FieldName.Equals("id_yan")) return this.id_yan;
            if(df.FieldName.Equals("id_zak")) return this.id_zak;
            if(df.FieldName.Equals("summa")) return this.summa;
            if(df.FieldName.Equals("wb_summa")) return this.wb_summa;
            if(df.FieldName.Equals("date")) return this.date;
            if(df.FieldName.Equals("selected")) return this.selected;
            if (df.FieldName.Equals("wb_summa_logist")) return this.wb_summa_logist;
            if(df.FieldName.Equals("discrepancy")) return this.discrepancy;
            if(df.FieldName.Equals("nomer")) return this.nomer;
            if(df.FieldName.Equals("kods")) return this.kods;
            if (df.FieldName.Equals("wb_summa_pay")) return this.wb_summa_pay;
            return null;
        }

        /// <summary>
        /// Called by WBOrderInfoList.AddRange for each loaded item, which gives the item a path to
        /// the app manager.
        /// </summary>
        internal void SetOwner(WBOrderInfoList list)
        {
            this._ownerList = list;
        }

        internal GingerAppManager GetAppManager()
        {
            if(_ownerList == null)
                return null;

            return _ownerList.AppManager;
        }
    }

    

    #endregion

    #region Списки

    /// <summary>
    /// Read-only controller over the WB orders: adding and updating are off, and SetValue can write
    /// only the selected flag. It holds the loaded items, the registered views, and a net total per
    /// WB code taken from the payout spreadsheets.
    /// </summary>
    public class WBOrderInfoList : List<WBOrderInfo>, IDataListController
    {
        /// <summary>
        /// Views registered by AddListenCollection. noticeListeners casts each one to
        /// IGingerObjectList, so every entry must also implement that interface or the cast throws.
        /// </summary>
        private List<IGingerDataObjectsCollection> _listeners = new List<IGingerDataObjectsCollection>();
        /// <summary>
        /// Net paid amount (payout minus deduction) per WB code, summed over every spreadsheet row
        /// read since LoadCheckFolder last cleared it. LoadCheckList adds to it without clearing.
        /// </summary>
        private Dictionary<long, decimal> _checkDict = new Dictionary<long, decimal>();        

        #region Конфигурация

        /// <summary>
        /// Key name sent together with HeaderKeyValue: as a header pair on the GET in LoadData and
        /// as a form field in markChecked.
        /// </summary>
        [Configurable] [PropertyDefaultValue("key")]
        public string HeaderKey { get; set; } = "key";

        /// <summary>
        /// Form field name under which markChecked posts the site order code.
        /// </summary>
        [Configurable] [PropertyDefaultValue("id")]
        public string OrderKey { get; set; } = "id";


        public GingerContext SelectContext { get; } = new GingerContext();

        #endregion

        #region IDataController

        /// <summary>
        /// Matches the id_zak property marked PropertyIsKey, and TryToFindIndexOfKey searches the
        /// same field.
        /// </summary>
        public string KeyFieldName { get { return "id_zak"; } }
        

        public DataLoadModel LoadModel { get { return DataLoadModel.AllDataModel; } }

        public ConfigCommandSet CommandsSet { get; private set; }

        public ConfigDataListController Configuration { get; private set; }

        public bool AllowAdd { get { return false; } }

        public bool AllowUpdate { get { return false; } }

        public bool AllowDelete { get { return true; } }

        public DataFieldSet DataFields { get; private set; }

        public bool ListenMapped { get { return _listeners.Count > 0; } }

        public int ConfigID { get { return Configuration?.ID ?? 0; } }

        public GingerAppManager AppManager { get; private set; }

        public bool DataLoaded { get; private set; }

        public event EventHandler ListenCollectionAdd;

        public event EventHandler ListenCollectionRemoved;

        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        #endregion

        /// <summary>
        /// Dispose does the same as Release: it clears the items and drops the app manager.
        /// </summary>
        public void Dispose()
        {
            this.Release();
        }

        /// <summary>
        /// Asks every registered view to redraw. It is called after the items or their sums change.
        /// </summary>
        private void noticeListeners()
        {
            foreach(IGingerObjectList collection in _listeners)
                collection.RaiseListChanged();
        }
        /// <summary>
        /// Builds the grid fields from the WBOrderInfo attributes, turns on totals for the four
        /// money columns and makes only selected editable. The casts need those fields to exist as
        /// DataFieldDecimal. Configuration must already be set because its KeyFieldName marks the
        /// key column, and a key name that isn't found is ignored.
        /// </summary>
        private void initDataFields()
        {
            this.DataFields = new DataFieldSet(this.AppManager);
            this.DataFields.RetrieveType(typeof(WBOrderInfo));
            DataField df = this.DataFields.Find("summa");
            ((DataFieldDecimal)df).TotalSum = true;
            df = this.DataFields.Find("wb_summa");
            ((DataFieldDecimal)df).TotalSum = true;
            df = this.DataFields.Find("wb_summa_logist");
            ((DataFieldDecimal)df).TotalSum = true;
            df = this.DataFields.Find("wb_summa_pay");
            ((DataFieldDecimal)df).TotalSum = true;
            df = this.DataFields.Find("selected");
            df.Editable = true;
            df.EditableInList = true;

            df = this.DataFields.Find(Configuration.KeyFieldName);
            if(df != null)
            {
                df.IsKey = true;
            }
        }

        /// <summary>
        /// Must be called first. It returns false and leaves the field set and commands unset when
        /// the app manager is null or the config is not a ConfigDataListController; the wrong
        /// config type is also reported through SendConfigurationError.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if(this.AppManager == null)
                return false;

            this.Configuration = config as ConfigDataListController;
            if(this.Configuration == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }
            this.Configuration.GetExtendedConfigProperties().Apply(this);
            this.AppManager.Settings.RestoreGingerComponentUserProperties(this);

            // Delete is the only command turned on, which matches AllowDelete.
            ConfigCommandSetNoCommands commands = new ConfigCommandSetNoCommands(this);
            commands.SetAllowDelete(true);
            this.CommandsSet = commands;
            // Runs last because it reads Configuration.KeyFieldName.
            this.initDataFields();

            

            return true;
        }

        public string GetDescription()
        {
            return Configuration?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return Configuration?.DisplayName ?? string.Empty;
        }

        public bool IsReadOnly()
        {
            return true;
        }

        public void SetReadOnly()
        {
            // Do nothing
        }

        public void SetListenMapped(bool value)
        {
            // Do nothing
        }

        public int GetListenCollectionCount()
        {
            return _listeners.Count;
        }


        /// <summary>
        /// Zero-based index of the sheet in the loaded DataSet that uploadCheckList reads. An index
        /// past the number of tables throws when the table is looked up.
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Excel - индекс листа")]
        [PropertyDescription("Нумерация с 0")]
        public int ExcelTableIndex { get; set; }


        /// <summary>
        /// Zero-based column holding the WB code that is matched against id_yan.
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Excel - колонка заказа")]
        [PropertyDescription("Нумерация с 0")]
        public int ExcelColumnOrderKeyIndex { get; set; }


        /// <summary>
        /// Zero-based column holding the gross payout amount of each row.
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Excel - колонка суммы выплаты")]
        [PropertyDescription("Нумерация с 0")]
        public int ExceColumnOrderSumIndex { get; set; }

        /// <summary>
        /// Zero-based column holding the deduction that is subtracted from the payout.
        /// </summary>
        [UserProperty(true)]
        [Configurable]
        [PropertyDisplayName("Excel - колонка суммы удержания")]
        [PropertyDescription("Нумерация с 0")]
        public int ExceColumnLogistSumIndex { get; set; }

        /// <summary>
        /// Endpoint used by both the GET in LoadData and the POST in markChecked.
        /// </summary>
        [Configurable]
        public string SiteUrl
        {
            get;set;
        }

        [Configurable]
        public string HeaderKeyValue
        {
            get; set;
        }

        public DataFieldSet GetDataFieldsForAdd()
        {
            return null;
        }

        public DataFieldSet GetDataFieldsForEdit()
        {
            return null;
        }

        public DataFieldSet GetDataFieldsForImport()
        {
            throw null;
        }

        /// <summary>
        /// Hides List.AddRange so that loaded items get this list as their owner. The sequence is
        /// enumerated twice, so pass a materialized collection such as the array LoadData passes.
        /// </summary>
        public void AddRange(IEnumerable<WBOrderInfo> infos)
        {
            base.AddRange(infos);
            foreach(WBOrderInfo item in infos)
                item.SetOwner(this);
        }

        public IGingerData Add(GingerContext context)
        {
            return null;
        }

        /// <summary>
        /// A duplicate registration is ignored and raises no event.
        /// </summary>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if(!this._listeners.Contains(collection))
            {
                this._listeners.Add(collection);
                this.ListenCollectionAdd?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The view is registered as a listener so that later loads and checks redraw it.
        /// </summary>
        public IGingerDataObjectsCollection CreateView()
        {
            IGingerDataObjectsCollection view = new GingerCore.Data.GingerDataListView(this);            
            this.AddListenCollection(view);
            return view;
        }

        public bool Update(GingerContext context)
        {
            return false;
        }

        public bool Delete(GingerContext context)
        {
            return false;
        }

        /// <summary>
        /// Replaces all items. The list is emptied first, so after any failure it stays empty with
        /// DataLoaded false. The response must be a JSON array of orders. A parse error is reported
        /// through SendMessage and returns false, while a failed request returns false here without
        /// a message.
        /// </summary>
        public bool LoadData()
        {
            this.DataLoaded = false;
            this.Clear();

            string respondText;
            if(!AppManager.GetHttpResultString(this.SiteUrl, out respondText, new GingerContext(), new GingerContext(HeaderKey, HeaderKeyValue), NetUtils.QueryType.GET))
                return false;

            try
            {
                // A JSON null body deserializes to null, which then fails on ToArray inside the
                // try and is reported like a parse error.
                List<WBOrderInfo> infoList = JsonConvert.DeserializeObject<List<WBOrderInfo>>(respondText);
                this.AddRange(infoList.ToArray());
            }
            catch(Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                return false;
            }

            // Listeners and DataSourceChanged are notified only after a successful load.
            this.DataLoaded = true;
            this.noticeListeners();
            this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            return true;
        }

        /// <summary>
        /// An unknown collection is ignored and raises no event.
        /// </summary>
        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if(this._listeners.Contains(collection))
            {
                this._listeners.Remove(collection);
                this.ListenCollectionRemoved?.Invoke(this, new EventArgs());
            }
        }

        public void Release()
        {
            this.Clear();
            if(this.AppManager != null)
                AppManager = null;
            
        }

        public bool SaveData()
        {
            return false;
        }

        /// <summary>
        /// Compares by reference, since WBOrderInfo does not override Equals. Any other IGingerData
        /// type throws InvalidCastException instead of returning -1.
        /// </summary>
        public int IndexOf(IGingerData item)
        {
            if(item is WBOrderInfo order)
            {
                for(int i = 0; i < this.Count; i++)
                {
                    if(this[i].Equals(order))
                        return i;
                }

                return -1;
            }
            throw new InvalidCastException("Искомый элемент не является WbOrderInfo");
        }

        /// <summary>
        /// Linear search on id_zak. int.Equals(object) is true only for a boxed int, so a long or
        /// string key with the same digits finds nothing and index stays -1.
        /// </summary>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            index = -1;
            for(int i = 0;i < this.Count; i++)
            {
                if (this[i].id_zak.Equals(key))
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }
        public IGingerData GetItem(int index)
        {
            if(index < 0 || index >= this.Count)
                return null;

            return this[index];            
        }

        public IGingerData[] GetItems()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Reads any public property by name through reflection and returns null for an
        /// out-of-range index or an unknown name. Unlike the item's GetValue, it is not limited to
        /// the listed fields.
        /// </summary>
        public object GetValue(int index, string dataProperty)
        {
            return GetItem(index)?.GetType().GetProperty(dataProperty)?.GetValue(GetItem(index));
        }

        /// <summary>
        /// Only the selected column can be written, matching the field made editable in
        /// initDataFields. rowIndex is not range-checked, so an invalid row throws from the list
        /// indexer.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (dataProperty.Equals("selected"))
            {
                this[rowIndex].selected = ValueUtils.ValueAsBool(value, false);
                return true;
            }

            return false;
        }
        
        public void Import(DataTable sourceTable)
        {
        }

        #region Сверка платежей
        /// <summary>
        /// Posts each ticked order to the site and goes on past failed posts, each of which
        /// markChecked reports, then reloads from the site. The reload replaces every item, so the
        /// ticks and any spreadsheet sums added to the old items are discarded and have to be
        /// loaded again.
        /// </summary>
        [ConfigurableMethod("Выбранные отметить как проверенные")]
        public void MarkSelectedChecked()
        {
            foreach(WBOrderInfo item in this)
            {
                if(item.selected)
                {
                    this.markChecked(item);
                }
            }
            this.LoadData();
        }
        /// <summary>
        /// Checks against every file directly in the chosen folder; subfolders are not read. All WB
        /// sums and net totals are reset before reading, so the result reflects this folder alone,
        /// and files the app manager cannot load are skipped. The wait indicator closes in finally
        /// even if a file throws, but DataSourceChanged is raised only after all files are
        /// processed.
        /// </summary>
        [ConfigurableMethod("Загрузка файлов WB из папаки для сверки платежей")]
        public void LoadCheckFolder()
        {
            string path;
            if(!AppManager.SelectFolder(out path))
                return;

            string[] files = Directory.GetFiles(path);
            this._checkDict.Clear();
            foreach(WBOrderInfo item in this)
            {
                item.wb_summa = 0m;
                item.wb_summa_logist = 0m;
            }
            AppManager.WaitBegin("Загрузка файлов WB");
            try
            {
            int fileIndex = 1;
            foreach(string f in files)
            {
                AppManager.WaitUpdate($"Загрузка {fileIndex} из {files.Length}");
                DataSet ds;
                if(AppManager.LoadDatasetFromFileDirectly(f, out ds))
                {
                    this.uploadCheckList(ds);
                    DataUtils.EmptyDataSet(ds);


                }
                fileIndex++;
            }
            this.noticeListeners();
            }
            finally
            {
                AppManager.WaitEnd();
            }
            this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }
        /// <summary>
        /// Adds one chosen file on top of the current sums without resetting them or the net
        /// totals, so loading the same file twice doubles its amounts. Nothing changes if loading
        /// returns false.
        /// </summary>
        [ConfigurableMethod("Загрузка файла WB для сверки платежей")]
        public void LoadCheckList()
        {
            DataSet xlDataset;
            if(AppManager.LoadDatasetFromFile(out xlDataset))
            {
                this.uploadCheckList(xlDataset);
                DataUtils.EmptyDataSet(xlDataset);
                this.noticeListeners();
                this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));

                
            }
        }

        /// <summary>
        /// Linear search by WB code that returns the first match or null.
        /// </summary>
        private WBOrderInfo findByWbKey(long wbKey)
        {
            foreach (WBOrderInfo info in this)
            {
                if (info.id_yan == wbKey)
                    return info;
            }
            return null;
        }
        /// <summary>
        /// Posts the confirmation to SiteUrl with ASCII encoding, passing the string
        /// id=&lt;id_zak&gt; as the second argument. The form fields are HeaderKey with
        /// HeaderKeyValue, OrderKey with the site order code, and SummaWB with the rounded payout.
        /// On failure the response text is shown as an error and false is returned.
        /// </summary>
        private bool markChecked(WBOrderInfo info)
        {
            GingerContext post = new GingerContext();
            post.Add(HeaderKey, HeaderKeyValue);
            post.Add(OrderKey, info.id_zak.ToString());
            post.Add("SummaWB", info.GetSummaWB());

            string url = $"id={info.id_zak}";
            string respText;
            
            if(!this.AppManager.PostHttpString(this.SiteUrl, url, out respText, new GingerContext(), post, ASCIIEncoding.ASCII))
            {
                this.AppManager.SendMessage(respText, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }
          
            
            return true;
        }
        /// <summary>
        /// Each row of the configured sheet adds its amounts to the order whose id_yan equals the
        /// row's WB code. For example, payout 1200 and deduction 150 add 1200 to wb_summa, 150 to
        /// wb_summa_logist and a net 1050 to _checkDict. Rows whose code does not convert to a
        /// value of at least zero (the fallback is -1) are skipped. Codes with no loaded order
        /// still count in _checkDict.
        /// </summary>
        private void uploadCheckList(DataSet xlDataset)
        {
            DataTable table = xlDataset.Tables[this.ExcelTableIndex];
            for(int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
            {
                object orderKeyObj = table.Rows[rowIndex][this.ExcelColumnOrderKeyIndex];                
                object orderSummObj = table.Rows[rowIndex][this.ExceColumnOrderSumIndex];
                object logistSummObj = table.Rows[rowIndex][this.ExceColumnLogistSumIndex];

                decimal orderSum = ValueUtils.ValueAsDecimal(orderSummObj, 0);
                decimal logistSum = ValueUtils.ValueAsDecimal(logistSummObj, 0);

                decimal summ = orderSum - logistSum;

                // A row whose payout equals its deduction is also skipped, even though its gross
                // amounts are not zero.
                if(summ == 0)
                    continue;
                long orderKey = ValueUtils.ValueAsLong(orderKeyObj, -1);
                if(orderKey < 0)
                    continue;

                if(this._checkDict.ContainsKey(orderKey))
                    this._checkDict[orderKey] += summ;
                else
                    this._checkDict.Add(orderKey, summ);

                WBOrderInfo item = this.findByWbKey(orderKey);
                if(item != null)
                {
                    item.wb_summa += orderSum;
                    item.wb_summa_logist += logistSum;                    
                }


            }
            
        }
        #endregion
    }

    #endregion
}
