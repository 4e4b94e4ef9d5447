/*
 * Serves a read-only list of order records that is loaded on demand as JSON from SiteUrl, and
 * checks these orders against payment spreadsheets. LoadCheckList or LoadCheckFolder read
 * spreadsheet rows into _checkDict, which sums amounts per Yandex id, and attach payment details
 * to orders whose id_yan matches. Deleting an order, directly or through Delete, posts its id back
 * to SiteUrl and removes it locally only when the post succeeds. SetAppManager must run first,
 * because it sets AppManager, Configuration and the field set that the other members rely on.
 * Changes reach registered views through noticeListeners and the DataSourceChanged event.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static GingerCore.NetUtils;

namespace DataServices.Extra.Cysavia
{
    public class YandexOrderInfoList : List<YandexOrderInfo>, IDataListController
    {
        /// <summary>
        /// Sum of spreadsheet amounts per Yandex id. For example, two rows for id 5 with 100 and 50
        /// give 150. LoadData does not clear it; it is reset only when check files are loaded
        /// again.
        /// </summary>
        Dictionary<long, decimal> _checkDict = new Dictionary<long, decimal>();

        /// <summary>
        /// Tells every registered view to refresh its display.
        /// </summary>
        void noticeListeners()
        {
            foreach (IGingerDataObjectsCollection collection in _listeners)
            {
                collection.RaiseListChanged();
            }
        }

        /// <summary>
        /// Builds the field set from YandexOrderInfo's properties and marks the three amount fields
        /// for totals. It makes "selected" editable in the list so users can tick orders for
        /// MarkSelectedChecked; SetValue accepts writes only to that field.
        /// </summary>
        private void initDataFields()
        {
            DataFields = new DataFieldSet(this.AppManager);
            DataFields.RetrieveType(typeof(YandexOrderInfo));
            ((DataFieldDecimal)DataFields.Find("summa")).TotalSum = true;
            ((DataFieldDecimal)DataFields.Find("yan_summa")).TotalSum = true;
            ((DataFieldDecimal)DataFields.Find("check_summa")).TotalSum = true;

            DataField selected = DataFields.Find("selected");
            selected.Editable = true;
            selected.EditableInList = true;
        }
        GingerContext _selectContext = new GingerContext();
        public GingerContext SelectContext
        {
            get { return _selectContext; }
        }

        public ConfigDataListController Configuration { get; private set; }

        /// <summary>
        /// The order key that Delete looks up in its context.
        /// </summary>
        public string KeyFieldName
        {
            get { return "id_zak"; }
        }

        public DataLoadModel LoadModel
        {
            get { return DataLoadModel.Manual; }
        }

        public ConfigCommandSet CommandsSet { get; private set; }

        public bool AllowAdd
        {
            get { return false; }
        }

        public bool AllowUpdate
        {
            get { return false; }
        }

        /// <summary>
        /// Deletion is the only change allowed, which matches the command set built in
        /// SetAppManager.
        /// </summary>
        public bool AllowDelete
        {
            get { return true; }
        }

        public DataFieldSet DataFields { get; private set; }

        /// <summary>
        /// True once at least one view is registered.
        /// </summary>
        public bool ListenMapped
        {
            get { return _listeners.Count > 0; }
        }

        public int ConfigID
        {
            get { return Configuration?.ID ?? 0; }
        }

        public GingerAppManager AppManager { get; private set; }

        public bool DataLoaded { get; private set; }

        [Configurable]
        public string SiteUrl { get; set; }

        [Configurable]
        [PropertyDefaultValue("key")]
        public string HeaderKey { get; set; } = "key";

        [Configurable]
        public string HeaderKeyValue { get; set; }

        [Configurable]
        [PropertyDefaultValue("id")]
        public string OrderKey
        {
            get; set;
        } = "id";

        /// <summary>
        /// These are zero-based indexes into the DataSet's tables and a row's columns, used by
        /// uploadCheckList. The default table index 1 means the second table.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(1)]
        public int ExcelTableIndex { get; set; }

        [Configurable]
        [PropertyDefaultValue(7)]
        public int ExcelColumnOrderKeyIndex { get; set; }

        [Configurable]
        [PropertyDefaultValue(15)]
        public int ExceColumnOrderSumIndex { get; set; }

        [Configurable]
        [PropertyDefaultValue(16)]
        public int ExcelColumnOrderPayTypeIndex { get; set; }

        [Configurable]
        [PropertyDefaultValue(13)]
        public int ExcelColumnOrderPayDetailIndex { get; set; }

        [Configurable]
        [PropertyDefaultValue(19)]
        public int ExcepColumnOrderPayDateIndex { get; set; }

        [Configurable]
        [PropertyDefaultValue(27)]
        public int YandexPercent { get; set; }

        /// <summary>
        /// The cast to decimal happens before the division, so with the default 27 the result is
        /// (100 - 27) / 100 = 0.73 rather than integer 0.
        /// </summary>
        private decimal getCheckKoef()
        {
            return (decimal)(100 - YandexPercent) / 100;
        }

        public decimal CheckKoef { get => getCheckKoef(); }



        public event EventHandler ListenCollectionAdd;
        public event EventHandler ListenCollectionRemoved;
        public event EventHandler<DataControllerEventArgs> DataSourceChanged;

        /// <summary>
        /// Posts "id=&lt;id_zak&gt;" as ASCII to SiteUrl. The headers carry HeaderKeyValue under
        /// HeaderKey and the order id under OrderKey. On failure the response text is reported. The
        /// list itself is not changed.
        /// </summary>
        bool markChecked(YandexOrderInfo info)
        {
            GingerContext headerData = new GingerContext();
            headerData.Add(this.HeaderKey, this.HeaderKeyValue);
            headerData.Add(this.OrderKey, info.id_zak.ToString());
            string query = "id=" + info.id_zak.ToString();
            string response;
            if (!this.AppManager.PostHttpString(this.SiteUrl, query, out response, new GingerContext(), headerData, Encoding.ASCII))
            {
                this.AppManager.SendMessage(response, this.GetDisplayName(), MessageLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The local copy is removed only after the server accepts the post. Then views refresh and
        /// DataSourceChanged fires.
        /// </summary>
        public bool MarkAsCheckedAndRemove(YandexOrderInfo info)
        {
            if (!markChecked(info))
                return false;
            this.Remove(info);
            noticeListeners();
            DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            return true;
        }


        public IGingerData Add(GingerContext context)
        {
            return null;
        }

        /// <summary>
        /// A collection that is already registered is ignored, so the event fires only for a new
        /// registration.
        /// </summary>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_listeners.Contains(collection))
            {
                _listeners.Add(collection);
                ListenCollectionAdd?.Invoke(this, new EventArgs());
            }
        }

        private List<IGingerDataObjectsCollection> _listeners = new List<IGingerDataObjectsCollection>();

        /// <summary>
        /// The view is registered as a listener so noticeListeners refreshes it.
        /// </summary>
        public IGingerDataObjectsCollection CreateView()
        {
            GingerDataListView view = new GingerDataListView(this);
            this.AddListenCollection(view);
            return view;
        }

        /// <summary>
        /// The id is converted with a fallback of -1, so a value that can't be converted is
        /// reported as an error. The method returns as soon as the first match is handled, so the
        /// foreach does not continue over the list that Remove has just changed. It returns false
        /// when the key is missing or no order matches.
        /// </summary>
        public bool Delete(GingerContext context)
        {
            if (context.Contains("id_zak"))
            {
                int id_zak = ValueUtils.ValueAsInteger(context["id_zak"], -1);
                if (id_zak < 0)
                {
                    AppManager.SendMessage("Ошибка преобразования значения идентификатора заказа на сайте в целое число", GetDisplayName(), MessageLevel.Error, false, false);
                    return false;
                }
                foreach (YandexOrderInfo info in this)
                {
                    if (info.id_zak == id_zak)
                    {
                        // find and delete!
                        return this.MarkAsCheckedAndRemove(info);
                    }
                }
            }
            return false;
        }

        public void Dispose()
        {
            this.Release();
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
            return null;
        }

        public string GetDescription()
        {
            return Configuration?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return Configuration?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// An index out of range gives null instead of throwing.
        /// </summary>
        public IGingerData GetItem(int index)
        {
            if (index < 0 || index >= this.Count)
                return null;
            return this[index];
        }

        public IGingerData[] GetItems()
        {
            return this.ToArray();
        }

        public int GetListenCollectionCount()
        {
            return this._listeners.Count;
        }

        public void Import(DataTable sourceTable)
        {
            return;
        }

        public bool IsReadOnly()
        {
            return true;
        }

        /// <summary>
        /// Sets this list as the owner of each added item. infos is enumerated twice, so LoadData
        /// passes an array to get the same items both times.
        /// </summary>
        public void AddRange(IEnumerable<YandexOrderInfo> infos)
        {
            base.AddRange(infos);
            foreach(YandexOrderInfo info in infos)
            {
                info.SetOwner(this);
            }
        }

        /// <summary>
        /// The list is cleared before the request, so a failed request leaves it empty. Payments
        /// attached earlier are lost with the old objects until a check file is loaded again.
        /// </summary>
        public bool LoadData()
        {
            DataLoaded = false;
            Clear();

            string jsonString;
            if (!AppManager.GetHttpResultString(this.SiteUrl, out jsonString, new GingerContext(), new GingerContext(this.HeaderKey, this.HeaderKeyValue), QueryType.GET))
            {
                return false;
            }
            try
            {
                List<YandexOrderInfo> list = JsonConvert.DeserializeObject<List<YandexOrderInfo>>(jsonString);
                AddRange(list.ToArray());
            }
            catch (Exception ex)
            {
                this.AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                return false;
            }
            DataLoaded = true;
            noticeListeners();
            this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            return true;
        }

        /// <summary>
        /// Uses Equals on the boxed id_zak, so a key boxed as a different numeric type does not
        /// match.
        /// </summary>
        public bool TryToFindIndexOfKey(object key, out int index)
        {
            index = -1;
            for (int i = 0; i < this.Count; i++)
                if ((this[i].id_zak).Equals(key))
                {
                    index = i;
                    return true;
                }
            return false;
        }
        /// <summary>
        /// Reads a property by name through reflection. It returns null when the index is out of
        /// range or no such property exists.
        /// </summary>
        public object GetValue(int index, string dataProperty)
        {
            return GetItem(index)?.GetType().GetProperty(dataProperty)?.GetValue(GetItem(index));
        }


        /// <summary>
        /// Clears the items and drops AppManager. Members that use AppManager need SetAppManager
        /// again after this.
        /// </summary>
        public void Release()
        {
            this.Clear();
            if (this.AppManager != null)
            {
                this.AppManager = null;
            }
        }



        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (this._listeners.Contains(collection))
            {
                this._listeners.Remove(collection);
                this.ListenCollectionRemoved?.Invoke(this, new EventArgs());
            }
        }

        public bool SaveData()
        {
            return false;
        }

        /// <summary>
        /// AppManager is set first so a configuration error can be reported through it. The config
        /// must be a ConfigDataListController; its extended properties are then applied to the
        /// [Configurable] members, a command set that allows only delete is built, and the fields
        /// are set up last.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null)
                return false;
            this.Configuration = config as ConfigDataListController;
            if (this.Configuration == null)
            {
                this.AppManager.SendConfigurationError(this, config);
                return false;
            }
            this.Configuration.GetExtendedConfigProperties().Apply(this);
            ConfigCommandSetNoCommands commandSet = new ConfigCommandSetNoCommands(this);
            commandSet.SetAllowDelete(true);
            this.CommandsSet = commandSet;
            initDataFields();
            return true;
        }

        public void SetListenMapped(bool value)
        {
        }

        public void SetReadOnly()
        {
        }

        /// <summary>
        /// Only "selected" can be written; any other property returns false.
        /// </summary>
        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            if (dataProperty.Equals("selected"))
            {
                this[rowIndex].selected = ValueUtils.ValueAsBool(value);
                return true;
            }
            return false;
        }

        public bool Update(GingerContext context)
        {
            return false;
        }

        /// <summary>
        /// An item of another type throws InvalidCastException instead of returning -1.
        /// </summary>
        public int IndexOf(IGingerData item)
        {
            if (item is YandexOrderInfo)
            {
                YandexOrderInfo info = (YandexOrderInfo)item;
                for (int i = 0; i < this.Count; i++)
                    if (this[i].Equals(info))
                        return i;
                return -1;
            }
            throw new InvalidCastException("Искомый элемент не является YandexOrderInfo");
        }


        /// <summary>
        /// Sums and payment lists are reset before reading, so the result reflects only this
        /// DataSet.
        /// </summary>
        private  void initCheckList(DataSet xlDataset)
        {
            this._checkDict.Clear();
            clearPayments();
            uploadCheckList(xlDataset);
        }

        private void clearPayments()
        {
            foreach (YandexOrderInfo info in this)
            {
                info.PaymentList.Clear();
            }
        }


        /// <summary>
        /// Rows with a zero amount are skipped, and so are rows whose id is negative or can't be
        /// converted (the fallback is -1). The amount goes into _checkDict even when no order has
        /// that id, so GetYanSum can report ids that are not in the list. A payment record is
        /// attached only to the order whose id_yan matches.
        /// </summary>
        private void uploadCheckList(DataSet xlDataset)
        {
            DataTable dt = xlDataset.Tables[this.ExcelTableIndex];
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                object idValue = dt.Rows[r][this.ExcelColumnOrderKeyIndex];
                object sumValue = dt.Rows[r][this.ExceColumnOrderSumIndex];
                object payTypeValue = dt.Rows[r][this.ExcelColumnOrderPayTypeIndex];
                object payDetailValue = dt.Rows[r][this.ExcelColumnOrderPayDetailIndex];
                object payDateValue = dt.Rows[r][this.ExcepColumnOrderPayDateIndex];
                decimal sum = ValueUtils.ValueAsDecimal(sumValue);
                if (sum != decimal.Zero)
                {
                    long id = ValueUtils.ValueAsLong(idValue, -1);
                    if (id >= 0)
                    {
                        if (_checkDict.ContainsKey(id))
                        {
                            this._checkDict[id] += sum;
                        }
                        else
                        {
                            _checkDict.Add(id, sum);
                        }

                        YandexOrderInfo info = findByYandexKey(id);
                        if (info != null)
                        {
                            YandexPaymentInfo paymentInfo = new YandexPaymentInfo(info, payTypeValue, payDetailValue, sum, payDateValue);
                            info.PaymentList.Add(paymentInfo);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// If the user cancels the file dialog, nothing changes. The DataSet is emptied after it
        /// has been read.
        /// </summary>
        [ConfigurableMethod("Загрузка файла Яндекс для сверки платежей")]
        public void LoadCheckList()
        {
            DataSet ds;
            if (this.AppManager.LoadDatasetFromFile(out ds))
            {
                this.initCheckList(ds);
                DataUtils.EmptyDataSet(ds);
                noticeListeners();
                this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
            }
        }

        [ConfigurableMethod("Просмотр детальной информации")]
        public void ViewDetails(long yandexID)
        {
            YandexOrderInfo info = findByYandexKey(yandexID);
            if (info != null)
            {
                AppManager.VisualComponentsManager.ViewGingerDataList(info.PaymentList);
            }
        }

        /// <summary>
        /// Reads every file in the chosen folder, not its subfolders, into one dictionary, so
        /// amounts for the same id in different files are added together. Files that fail to load
        /// are skipped, and the wait indicator is closed in finally even if reading throws.
        /// </summary>
        [ConfigurableMethod("Загрузка файлов Яндекса из папаки для сверки платежей")]
        public void LoadCheckFolder()
        {
            string folder;
            if (!AppManager.SelectFolder(out folder))
            {
                return;
            }
            string[] files = Directory.GetFiles(folder);
            this._checkDict.Clear();
            clearPayments();
            this.AppManager.WaitBegin("Загрузка файлов Яндекса");
            try
            {
            int ind = 1;
            foreach(string file in files)
            {
                // Progress counts from 1, for example "Загрузка 1 из 3".
                this.AppManager.WaitUpdate(string.Format("Загрузка {0} из {1}", ind, files.Length));
                DataSet ds;
                if (this.AppManager.LoadDatasetFromFileDirectly(file, out ds))
                {
                    uploadCheckList(ds);
                    DataUtils.EmptyDataSet(ds);
                }
                ind++;
            }
            noticeListeners();
            }
            finally
            {
                this.AppManager.WaitEnd();
            }
            this.DataSourceChanged?.Invoke(this, new DataControllerEventArgs(this));
        }

        /// <summary>
        /// Linear search by id_yan that returns the first match, or null.
        /// </summary>
        private YandexOrderInfo findByYandexKey(long key)
        {
            foreach (YandexOrderInfo info in this)
            {
                if (info.id_yan == key)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts each selected order. A failure is reported but does not stop the loop. Afterwards
        /// the whole list is reloaded from the server instead of removing items locally.
        /// </summary>
        [ConfigurableMethod("Выбранные отметить как проверенные")]
        public void MarkSelectedChecked()
        {
            foreach (YandexOrderInfo info in this)
            {
                if (info.selected)
                {
                    markChecked(info);
                }
            }
            this.LoadData();
        }

        /// <summary>
        /// Ids that are not in the dictionary give zero.
        /// </summary>
        public decimal GetYanSum(long yan_id)
        {
            if (this._checkDict.ContainsKey(yan_id))
                return this._checkDict[yan_id];
            else
                return decimal.Zero;
        }

    }
}
