/*
 * Keeps an in-memory table of free stock units per product and warehouse, fills it from the
 * database through configured select commands, and answers unit count, sum and mean price queries
 * from that table without going back to the database. SetAppManager must run first: it stores the
 * app manager and configuration and applies the configured command IDs, parameter names and
 * warehouse controller ID to the properties. RunStartWorkMethods then calls Load to fill the
 * table. Load replaces everything, LoadByCommand replaces only the products present in a command's
 * result, and LoadProduct replaces one product. Every overload that takes a context reads the
 * product code from it under ContextNameProductID and delegates to the integer overload, and
 * unknown products yield 0.
 */
using System;
using System.Collections.Generic;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Сервис для учета товаров в штуках, приходуемых на нескольких складах с помощью регистра свободных остатков
    /// </summary>
    [ConfigDisplayName("Складской учет - несколько складов")]
    [ConfigDescription("Сервис партионного учета товаров в штуках на нескольких складах")]
    public class MultiStorService : IGingerService, IStorService
    {
        // список остатков
        private RemainsStorList _remainsList = new RemainsStorList();
        // конфигурация
        private ConfigService _config;

        // контроллер таблицы данных
        private IDataTableController _storController;

        // дата последней проверки остатков
        private DateTime _lastCheckDate;

        // компаратор
        private static int registry_comparer(RegistryRow r1, RegistryRow r2)
        {
            // Orders rows by product code, then by warehouse code within a product, so
            // LoadByCommand sees each product's rows as one contiguous run; for example (P2,S1),
            // (P1,S3), (P1,S2) sort to (P1,S2), (P1,S3), (P2,S1).
            if (r1.ProductID.Equals(r2.ProductID))
            {
                return r1.StorID.CompareTo(r2.StorID);
            }
            return r1.ProductID.CompareTo(r2.ProductID);
        }

        #region IGingerService Members

        /// <summary>
        /// Внешний номер конфигурации
        /// </summary>
        public int ConfigID
        {
            // Reads the stored configuration, so it only works after SetAppManager has accepted a
            // ConfigService; before that _config is null and the access throws
            // NullReferenceException.
            get { return _config.ID; }
        }

        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager
        {
            get;
            // Assigned only through SetAppManager and cleared again by Release.
            private set;
        }

        /// <summary>
        /// ID команды выбора свободных единиц
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        // описание полей для поля "Команда" в конфиг. редакторе:
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Получение остатков")]
        [PropertyDescription("Должна возвращать 5 полей: 1-е код записи регистра (long), 2-е код записи накладной (int),  3-е код номенклатуры (int), 4-е цена за единицу (decimal), 5 - код склада (int)")]
        public int SelectRegisterFreeCommandID
        {
            // Read by Load and checked for existence in SetAppManager; its result columns are read
            // by position with typed getters, so their order and types must match the attribute
            // text above.
            get;
            set;
        }

        /// <summary>
        /// ID команды выбора свободных единиц для конкретного товара
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        // описание полей для поля "Команда" в конфиг. редакторе:
        [ConfigCommandMethod(CommandMethod.select)]
        [PropertyDisplayName("Получение остатков товара")]
        [PropertyDescription("Должна возвращать 5 полей: 1-е код записи регистра (long), 2-е код записи накладной (int),  3-е код номенклатуры (int), 4-е цена за единицу (decimal), 5 - код склада (int)")]
        public int SelectProductRegisterFreeCommandID
        {
            // Used only by LoadProduct, which passes the product code as a parameter named by
            // ContextNameProductID.
            get;
            set;
        }

        /// <summary>
        /// Имя параметра при вызове команды для кода номенклатуры
        /// </summary>
        [Configurable]
        // описание полей для поля "Параметр - код номенклатуры" в конфиг. редакторе:
        [PropertyDisplayName("Параметр - код номенклатуры")]
        [PropertyDefaultValue("ProductID")]
        public string ContextNameProductID
        {
            // Key under which product codes are read from incoming contexts and passed to
            // SelectProductRegisterFreeCommandID.
            get;
            set;
        }

        /// <summary>
        /// Имя параметра при вызове команды для кода склада
        /// </summary>
        [Configurable]
        // описание полей для поля "Параметр - код склада" в конфиг. редакторе:
        [PropertyDisplayName("Параметр - код склада")]
        [PropertyDefaultValue("StorID")]
        public string ContextNameStorID
        {
            get;
            set;
        }

        /// <summary>
        /// Контроллер таблицы складов
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        // описание полей для поля "Контроллер складов" в конфиг. редакторе:
        [PropertyDisplayName("Контроллер складов")]
        [ConfigCreateNewRequied]
        public int StorTableControllerID
        {
            // Resolved to a data table controller in SetAppManager, and again on every GetStorsID
            // call.
            get;
            set;
        }

        /// <summary>
        /// ID команды, возвращающей дату последней актуализации остатков
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        // описание полей для поля "Команда даты актуальности" в конфиг. редакторе:
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Команда даты актуальности")]
        public int ActualityCheckDateCommand
        {
            // Optional scalar command; IsActual and TestConfig check that it is available before
            // relying on it.
            get;
            set;
        }


        /// <summary>
        /// Проверку актуальности остатков
        /// </summary>
        public bool IsActual()
        {
            // When no usable date command is configured, the stock is always reported as current.
            if (AppManager.CheckCommandAvailable(ActualityCheckDateCommand, false))
            {
                object objValue = AppManager.ExecuteScalar(ActualityCheckDateCommand, new GingerContext());
                // The table counts as stale when the database reports a moment later than the end
                // of the last full Load. An equal or earlier value keeps it current. Only Load
                // updates _lastCheckDate; LoadByCommand and LoadProduct leave it unchanged.
                if (ValueUtils.ValueAsDateTime(objValue, DateTime.Now) > _lastCheckDate)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Holds nothing to dispose; the app manager reference is dropped by Release instead.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region IGingerComponent Members

        public string GetDescription()
        {
            // Both descriptive methods read the stored configuration and need SetAppManager to
            // have succeeded first.
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        #endregion

        #region IStorService Members

        /// <summary>
        /// Получить остаток по номенклатуре для первого найденного склада
        /// </summary>
        public int GetProductRemains(int productID)
        {
            // A product missing from the table, whether never loaded or dropped by a reload,
            // counts as zero units rather than failing; how units are counted inside an entry is
            // left to its GetRemains.
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].GetRemains() : 0;
        }

        /// <summary>
        /// Получить остаток по номменклатуре и складу
        /// </summary>
        public int GetProductRemains(int productID, int storID)
        {
            // Same zero fallback for an unknown product; an unknown warehouse is handled by the
            // entry's GetRemains(storID).
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].GetRemains(storID) : 0;
        }

        /// <summary>
        /// Получить остаток по номенклатуре из контекста
        /// </summary>
        public int GetProductRemains(IGingerValuesContext context)
        {
            // A context without the product key gives 0. A key whose value ValueAsInteger cannot
            // read falls back to product code 0, which is then looked up like any other code.
            return context.Contains(ContextNameProductID) ?  
                GetProductRemains(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0)) : 0;
        }

        /// <summary>
        /// Получить остаток по номенклатуре из контекста для заданного склада
        /// </summary>
        public int GetProductRemains(IGingerValuesContext context, int storID)
        {
            // Same context rules as the overload above, with the warehouse code passed through
            // unchanged.
            return context.Contains(ContextNameProductID) ?
                GetProductRemains(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0), storID) : 0;
        }

        /// <summary>
        /// Получить сумму по единицам номенклатуры для первого найденного склада
        /// </summary>
        public decimal GetProductSumma(int productID)
        {
            // Returns decimal.Zero for an unknown product, mirroring the unit count overloads.
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].GetSumma() : decimal.Zero;
        }

        /// <summary>
        /// Получить сумму по единицам номенклатуры для заданного склада
        /// </summary>
        public decimal GetProductSumma(int productID, int storID)
        {
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].GetSumma(storID) : decimal.Zero;
        }

        /// <summary>
        /// Получить сумму по единицам номенклатуры из контекста
        /// </summary>
        public decimal GetProductSumma(IGingerValuesContext context)
        {
            return context.Contains(ContextNameProductID) ?
                GetProductSumma(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0)) : decimal.Zero;
        }

        /// <summary>
        /// Получить сумму по единицам номенклатуры из контекста для заданного склада
        /// </summary>
        public decimal GetProductSumma(IGingerValuesContext context, int storID)
        {
            return context.Contains(ContextNameProductID) ?
                GetProductSumma(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0), storID) : decimal.Zero;
        }

        /// <summary>
        /// Получить среднюю цену единицы товара для первого найденого склада
        /// </summary>
        public decimal GetProductMidPrice(int productID)
        {
            // The mean price is computed by the product's entry; an unknown product yields
            // decimal.Zero without consulting any entry.
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].GetPriceMid() : decimal.Zero;
        }

        /// <summary>
        /// Получить среднюю цену единицы товара
        /// </summary>
        public decimal GetProductMidPrice(int productID, int storID)
        {
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].GetPriceMid(storID) : decimal.Zero;
        }

        /// <summary>
        /// Получить среднюю цену единицы товара из контекста
        /// </summary>
        public decimal GetProductMidPrice(IGingerValuesContext context)
        {
            return context.Contains(ContextNameProductID) ?
                GetProductMidPrice(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0)) : decimal.Zero;
        }

        /// <summary>
        /// Получить среднюю цену единицы товара из контекста для заданного склада
        /// </summary>
        public decimal GetProductMidPrice(IGingerValuesContext context, int storID)
        {
            return context.Contains(ContextNameProductID) ?
                GetProductMidPrice(ValueUtils.ValueAsInteger(context[ContextNameProductID], 0), storID) : decimal.Zero;
        }



        /// <summary>
        /// Перегрузить остатки (из БД)
        /// </summary>
        public void Load()
        {
            // Clearing first means that a failed read below leaves the table empty rather than
            // holding stale rows.
            _remainsList.Clear();
            // The command runs with an empty context, so it must select free units for every
            // product and warehouse at once.
            System.Data.IDataReader dr = AppManager.ExecuteReader(SelectRegisterFreeCommandID, new GingerContext());
            if (dr == null)
            {
                // A null reader is reported as critical and ends the load early, leaving
                // _lastCheckDate at the value from the previous successful Load.
                AppManager.SendMessage("Не удалось прочитать данные о товарах на складах.", 
                                        GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }

            try
            {
                while (dr.Read())
                {
                    // Columns are read by ordinal with typed getters, so the command must return this
                    // order: record code as long, invoice row code as int, product code as int, unit
                    // price as decimal, warehouse code as int. Other types make the getter fail.
                    long recID = dr.GetInt64(0);
                    int invoiceID = dr.GetInt32(1);
                    int productID = dr.GetInt32(2);
                    decimal price = dr.GetDecimal(3);
                    int storID = dr.GetInt32(4);
         

                    // The first row of a product creates its StorList; later rows, from any warehouse,
                    // are added to that same entry, so one entry holds all warehouses of a product.
                    if (_remainsList.ContainsKey(productID))
                    {
                        _remainsList[productID].Add(storID, invoiceID, price, recID);
                    }
                    else
                    {
                        _remainsList.Add(productID, new StorList(storID, invoiceID, price, recID));
                    }
                }
            }
            finally
            {
                dr.Dispose();
            }

            // Stamped only after every row has been read; IsActual compares the database's date
            // against this moment.
            _lastCheckDate = DateTime.Now;
        }

        /// <summary>
        /// Перегрузить остатки по команде (важен тип возвращаемых значений. Смотри метод Load())
        /// </summary>
        public void LoadByCommand(int selectCommandID, GingerContext context)
        {
            // код текущей номенклатуры
            //
            int currentID = -1;

            // Rows are buffered and sorted before the table is touched, so a product's old entry
            // is dropped exactly once even if the command returns its rows out of order.
            List<RegistryRow> list = new List<RegistryRow>();

            // выборка команды
            //
            System.Data.IDataReader dr = AppManager.ExecuteReader(selectCommandID, context);
            if (dr == null)
            {
                AppManager.SendMessage("Не удалось прочитать данные о товарах на складах.", 
                                        GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }

            try
            {
                // перемещаемся по строкам 
                //
                while (dr.Read())
                {
                    // Same column layout and types as Load; the caller's context is passed to the
                    // command as given.
                    long recID = dr.GetInt64(0);
                    int invoiceID = dr.GetInt32(1);
                    int productID = dr.GetInt32(2);
                    decimal price = dr.GetDecimal(3);
                    int storID = dr.GetInt32(4);

                    list.Add(new RegistryRow(recID, invoiceID, productID, price, storID));
                }
            }
            finally
            {
                dr.Dispose();
            }

            // Without this sort, a product whose rows were interleaved with other products would
            // be cleared again on its second run, losing the rows added before.
            list.Sort(registry_comparer);

            // перебираем
            //
            for (int i = 0; i < list.Count; i++)
            {
                // next product?
                if (currentID != list[i].ProductID)
                {
                    // выборка остатков по конкретной записи
                    if (_remainsList.ContainsKey(list[i].ProductID))
                    {
                        // On the first row of each product, detected by a change of currentID
                        // (which starts at -1), the old entry is cleared and removed, so the
                        // product is rebuilt only from this result. Products absent from the
                        // result keep their entries: with P1 and P5 loaded and a result holding
                        // only P1 rows, P1 is replaced and P5 stays.
                        _remainsList[list[i].ProductID].Clear();
                        _remainsList.Remove(list[i].ProductID);
                    }

                    currentID = list[i].ProductID;
                }
                // добавляем в список
                //
                if (_remainsList.ContainsKey(list[i].ProductID))
                {
                    // After the removal above, the first row of a product always takes the else
                    // branch and creates a new StorList; later rows of the same product append to
                    // it.
                    _remainsList[list[i].ProductID].Add(list[i].StorID, list[i].RowID, list[i].Price, list[i].RegistryID);
                }
                else
                {
                    _remainsList.Add(list[i].ProductID, new StorList(list[i].StorID, list[i].RowID, list[i].Price, list[i].RegistryID));
                }
            }
        }

        /// <summary>
        /// Перегрузить остатки по конкретному товару
        /// </summary>
        public void LoadProduct(int productID)
        {
            // очистка
            _remainsList.RemoveProductIfExists(productID);

            // выборка команды
            //
            System.Data.IDataReader dr = AppManager.ExecuteReader(SelectProductRegisterFreeCommandID, new GingerContext(ContextNameProductID,productID));
            if (dr == null)
            {
                AppManager.SendMessage("Не удалось прочитать данные о товарах на складах.", 
                                        GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }

            try
            {
                // перемещаемся по строкам 
                //
                while (dr.Read())
                {
                    // The product code column is not read; every row is filed under the productID
                    // argument, which the command received as its filter parameter.
                    long recID = dr.GetInt64(0);
                    int invoiceID = dr.GetInt32(1);
                    decimal price = dr.GetDecimal(3);
                    int storID = dr.GetInt32(4);

                    // добавляем в список
                    //
                    if (_remainsList.ContainsKey(productID))
                    {
                        _remainsList[productID].Add(storID, invoiceID, price, recID);
                    }
                    else
                    {
                        _remainsList.Add(productID, new StorList(storID, invoiceID, price, recID));
                    }
                }
            }
            finally
            {
                dr.Dispose();
            }
        }

        /// <summary>
        /// Получить код записи в регистре для построения расходной накладной (например при перемещении между складами)
        /// </summary>
        public long OutFreeRegistryID(int productID, int storID)
        {
            // Returns 0 when the product has no entry; which record is chosen for a warehouse is
            // decided by the entry's OutFreeRegistryID.
            return _remainsList.ContainsKey(productID) ? _remainsList[productID].OutFreeRegistryID(storID) : 0;
        }


        public void Release()
        {
            // Only the reference is dropped; the stock table and configuration stay in memory, and
            // calls that reach AppManager need SetAppManager again.
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
            // обновление остатков
            Load();
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // Stored before any check, so a null value leaves AppManager null and the method
            // returns false.
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            _config = config as ConfigService;
            if (_config == null)
            {
                // A configuration of the wrong type is reported and rejected, leaving _config
                // null.
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Extended configuration is applied to this object before the checks below read
            // SelectRegisterFreeCommandID and StorTableControllerID.
            _config.GetExtendedConfigProperties().Apply(this);

            // проверка команды
            //
            if (!AppManager.ConfigManager.Commands.Exists(SelectRegisterFreeCommandID))
            {
                // A missing command or warehouse controller is reported as a configuration error
                // but still returns true; only a null manager or a wrongly typed configuration
                // returns false.
                AppManager.SendConfigurationError("Не задана команда получения свободных единиц товаров");
            }

            // проверка табл. контроллера складов
            //
            _storController = AppManager.GetDataController(StorTableControllerID, null) as IDataTableController;
            if (_storController == null)
            {
                AppManager.SendConfigurationError("Не задан контроллер складов");
            }
            return true;
        }

        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            List<ConfigTestingResult> list = new List<ConfigTestingResult>();

            if (!appManager.CheckCommandAvailable(ActualityCheckDateCommand, false))
            {
                // The only check concerns the optional date command, and its absence is a warning
                // rather than an error.
                list.Add(new ConfigTestingResult(MessageLevel.warning, config, "Рекомендуется установить команду получения актуальной даты остатков"));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Список идентификаторов номенклатуры в остатках
        /// </summary>
        public int[] GetProductsID()
        {
            // Copies the keys into a new array, so later reloads do not change an array already
            // returned.
            return new List<int>(_remainsList.Keys).ToArray();
        }

        /// <summary>
        /// Список идентификаторов складов
        /// </summary>
        public int[] GetStorsID()
        {
            // The controller is looked up again on each call, and a missing controller gives an
            // empty array.
            IDataTableController dtController = AppManager.GetDataController(StorTableControllerID, null) as IDataTableController;
            if (dtController == null)
            {
                return new int[0];
            }
            List<int> list = new List<int>(dtController.Table.Rows.Count);
            foreach (System.Data.DataRow row in dtController.Table.Rows)
            {
                // Keys are read from the controller's key field. A value that ValueAsInteger maps
                // to the default -1, or any other negative key, is left out: keys 3, 7 and -2 give
                // [3, 7].
                int ID = ValueUtils.ValueAsInteger(row[dtController.KeyFieldName], -1);
                if (ID >= 0)
                {
                    list.Add(ID);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Словарь остатков по всем товарам на всех складах (собрать все единицы на всех складах)
        /// </summary>
        public Dictionary<int,int> GetProductsRemains()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            foreach (int productID in _remainsList.Keys)
            {
                // Each figure comes from the single-argument GetProductRemains, so its
                // per-warehouse handling is that of the entry's GetRemains(); keys come from the
                // table, so Add never meets a duplicate.
                dic.Add(productID, GetProductRemains(productID));
            }
            return dic;
        }
        #endregion
    } // class MultiStorService
} // namespace
