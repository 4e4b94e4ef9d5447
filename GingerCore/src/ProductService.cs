/*
 * Wraps a product data table controller, builds each product's display name by joining configured
 * columns, and keeps a word index from name lexemes to primary key values. SetAppManager must
 * succeed before the other members are used, because it applies configuration, fetches the
 * controller and resolves column positions. ResetIndex builds the whole index. Create,
 * AppendProduct, Change and the two combination methods keep it in step with row changes. Searches
 * return keys that are turned back into rows through Rows.Find, so keys with no matching row are
 * dropped. The remaining members supply additional columns, image indexes and a formatter for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace GingerCore
{
    /// <summary>
    /// Предоставляет дополнительные методы и индексирует по словам контроллер номенклатуры.
    /// </summary>
    [Config.ConfigDescription("Предоставляет дополнительные методы и индексирует по словам контроллера номенклатуры")]
    public class ProductService : IGingerService, ITestable
    {
        /// <summary>
        /// Set only by SetAppManager; ConfigID, GetDescription and GetDisplayName read it.
        /// </summary>
        private Config.ConfigService _config;

        /// <summary>
        /// Контроллер таблицы номенклатуры.
        /// </summary>
        private IDataTableController _controller;

        /// <summary>
        /// Возвращает контроллер таблицы номенклатуры.
        /// </summary>
        public IDataTableController Controller { get { return _controller; } }

        /// <summary>
        /// Дополнительный объект, осуществляющий поиск по словам.
        /// </summary>
        private GingerIndex<object> _index = new GingerIndex<object>();

        /// <summary>
        /// Список полей, которые объединенются на в номенклатуру.
        /// </summary>
        private string _nameFieldsDefinition;

        /// <summary>
        /// Устанавливает строку полей, преобразованща их в список названий.
        /// </summary>
        private void SetNameFieldsDefinition(string s)
        {
            // The raw string is kept for the getter, and NameFields is derived from it. For " Name
            // , Brand,," the result is { "Name", "Brand" }, because empty entries are removed and
            // each token is trimmed. Cached column positions are not rebuilt here;
            // GetProductNameFromDataRow rebuilds them only when its list is empty.
            _nameFieldsDefinition = s;
            if (string.IsNullOrEmpty(_nameFieldsDefinition))
            {
                // A null or empty definition falls back to the single column "ProductName".
                this.NameFields = new string[1] { "ProductName" };
                return;
            }
            string[] tokens = _nameFieldsDefinition.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> names = new List<string>();
            for (int i = 0; i < tokens.Length; i++)
            {
                string name = tokens[i].Trim();
                names.Add(name);
            }
            this.NameFields = names.ToArray();
        }

        public int ConfigID { get { return _config.ID; } }

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Идетификатор контроллера, объединяющего наименование и доп.столбцы.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigDataTableController))]
        public int ProductControllerID { get; set; }

        /// <summary>
        /// Поля, которые объединяются в номенклатуру.
        /// </summary>
        [Config.Configurable]
        [Config.ConfigDescription("Названия полей контроллера для получения составного имени через запятую")]
        public string NameFieldsDefinition { get { return this._nameFieldsDefinition; } set { this.SetNameFieldsDefinition(value); } }

        /// <summary>
        /// Заголовок первой колонки в списке.
        /// </summary>
        [Config.Configurable]
        [Config.ConfigDescription("Заголовок первой колонки (с именем) в списке")]
        public string ItemNameCaption { get; set; }

        /// <summary>
        /// Дополнительные поля в контроллере, перечисленные через запятую.
        /// </summary>
        [Config.Configurable]
        [Config.ConfigDescription("Названия дполнительных полей контроллера через запятую")]
        public string AddionalFieldNames { get; set; }

        /// <summary>
        /// Список ресурсов с изображениями, рассматриваются как один список.
        /// В поле содержаться идентификаторы ресурс с изображением через запятую.
        /// </summary>
        [Config.Configurable(typeof(Config.ConfigImageResource))]
        [Config.ConfigDescription("Коллекция ресурсов для создания ImageList в интерфейсе")]
        public string ItemImageResources { get; set; }

        /// <summary>
        /// Имя поля контроллера, определяющее позицию изображения в ImageList
        /// </summary>
        [Config.Configurable]
        [Config.ConfigDescription("Поле контроллера возвращающее индекс изображения в ImageList")]
        public string ItemImageIndexFieldName { get; set; }

        /// <summary>
        /// Имя поля - внешнего номера номенклатуры.
        /// </summary>
        [Config.Configurable]
        [PropertyDisplayName("Поле - код синхронизации")]
        [PropertyDescription("Поле контроллера с внешним кодом номенклатуры")]
        public string ExtIDFieldName { get; set; }

        public string KeyFieldName { get { return _controller.KeyFieldName; } }

        public string[] NameFields { get; private set; }

        public bool AllowAdd { get { return _controller.AllowAdd; } }

        public bool AllowUpdate { get { return _controller.AllowUpdate; } }

        public bool AllowDelete { get { return _controller.AllowDelete; } }

        /// <summary>
        /// When set, ResetIndex, Create and the combination updates split names with it. Otherwise
        /// they use StringUtils.Tokenize. AppendProduct ignores this property and uses its own
        /// splitter argument.
        /// </summary>
        public IStringSplitter Splitter { get; set; }

        public bool IndexCreated()
        {
            return _index.IndexCreated;
        }

        public bool IndexContains(string lexem)
        {
            return _index.Contains(lexem);
        }

        /// <summary>
        /// Сбрасывает индекс
        /// </summary>
        [Config.ScriptableMethod("Переиндексирует словарь")]
        public void ResetIndex()
        {
            // The wait indicator opened here is closed on both return paths.
            this.AppManager.WaitBegin("Индексирование " + _controller.GetDisplayName() + "...");
            // The index is rebuilt from scratch, so entries for deleted rows or old names
            // disappear.
            _index.Clear();
            if (Splitter != null)
            {
                for (int i = 0; i < _controller.Table.Rows.Count; i++)
                {
                    var words = Splitter.Split(GetProductNameFromDataRow(_controller.Table.Rows[i]), true);
                    // The stored value is the row's value in the first primary key column, so the
                    // table must have a primary key. Select later finds rows again by this value.
                    _index.Add(words, _controller.Table.Rows[i][_controller.Table.PrimaryKey[0]]);
                }
                this.AppManager.WaitEnd();
                return;
            }
            // Reached only without a Splitter, because the splitter branch returns early.
            for (int i = 0; i < _controller.Table.Rows.Count; i++)
            {
                string[] words = StringUtils.Tokenize(GetProductNameFromDataRow(_controller.Table.Rows[i]), StringUtils.TokenizeDelimeters());
                _index.Add(words, _controller.Table.Rows[i][_controller.Table.PrimaryKey[0]]);
            }
            this.AppManager.WaitEnd();
        }

        #region IDisposable Members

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

        public void Release()
        {
        }

        #endregion IDisposable Members

        #region IGingerService

        public void RunEndWorkMethods()
        {
        }

        public void RunStartWorkMethods()
        {
        }

        #endregion IGingerService

        /// <summary>
        /// Возвращает список всех данных.
        /// </summary>
        public DataRow[] Select()
        {
            // Copies the rows into a new array, so rows added to the table later do not change an
            // array that was already returned.
            DataRow[] rows = new DataRow[_controller.Table.Rows.Count];
            for (int i = 0; i < _controller.Table.Rows.Count; i++)
            {
                rows[i] = _controller.Table.Rows[i];
            }
            return rows;
        }

        /// <summary>
        /// Возвращает список строк, содержащих искомые слова на основание разбора лексем.
        /// </summary>
        /// <param name="lexems">Список обязательных лексем, если нет в списке - не включается.</param>
        /// <param name="excepts">Список исключаемых лексем, если есть в списке - не включается.</param>
        /// <returns>Вовзращает список строк.</returns>
        /// <seealso cref="IStringSplitter"/>
        public DataRow[] Select(string[][] lexems, string[][] excepts)
        {
            // The index yields key values. A key whose row is no longer in the table is skipped,
            // so the result can be shorter than the index match.
            List<object> values = _index.Select(lexems, excepts);
            List<DataRow> rows = new List<DataRow>();
            foreach (object value in values)
            {
                DataRow row = _controller.Table.Rows.Find(value);
                if (row != null)
                {
                    rows.Add(row);
                }
            }
            return rows.ToArray();
        }

        /// <summary>
        /// Вызывает диалог добавления записи в справочник контроллера
        /// и добавляет новую запись в индекс.
        /// </summary>
        public DataRow Create(GingerContext context)
        {
            // Nothing is indexed when the dialog returns no row.
            DataRow row = _controller.ExecuteDialogAdd(context);
            if (row != null)
            {
                // Uses the same tokenizing rule as ResetIndex, so the new row can be found the
                // same way as rows indexed earlier.
                string[] words = Splitter != null
                    ? Splitter.Split(GetProductNameFromDataRow(row), true)
                    : StringUtils.Tokenize(GetProductNameFromDataRow(row), StringUtils.TokenizeDelimeters());
                _index.Add(words, row[_controller.Table.PrimaryKey[0]]);
            }
            return row;
        }

        /// <summary>
        /// Вызывает диалог изменения значний в данный.
        /// </summary>
        public void Change(DataRow row)
        {
            // The name is captured before the edit so that a change can be detected. The whole
            // index is rebuilt only when the displayed name actually changed.
            string oldName = GetProductNameFromDataRow(row);
            _controller.ExecuteDialogEdit(row);
            if (GetProductNameFromDataRow(row) != oldName) ResetIndex();
        }

        public DataRow SelectDialog(object initalKey = null)
        {
            DataRow row;
            // Returns null when no row is selected.
            if (AppManager.SelectDataRow(_controller, out row, initalKey))
            {
                return row;
            }
            return null;
        }

        /// <summary>
        /// Получает отображаемое название товара или услуги по значению ключа.
        /// Если ключ не найден - возвращается значение notFoundDataValue, а если оно не задано - ключ.
        /// </summary>
        /// <param name="key">Значение ключа</param>
        /// <param name="notFoundDataValue">Значение, если данный не найдены.</param>
        /// <returns>Отображаемое значение</returns>
        public string GetProductName(object key, string notFoundDataValue = null)
        {
            // Null and DBNull keys give an empty string. A missing key gives notFoundDataValue, or
            // the key's text when that is empty. For example, key 42 with no row and no fallback
            // returns "42".
            if (ValueUtils.IsNullOrDBNull(key))
            {
                return string.Empty;
            }
            DataRow row = _controller.Table.Rows.Find(key);
            if (row == null)
            {
                if (string.IsNullOrEmpty(notFoundDataValue)) return key.ToString();
                return notFoundDataValue;
            }
            return GetProductNameFromDataRow(row);
        }

        /// <summary>
        /// Собранные индексы полей, которые объединенются в имени.
        /// </summary>
        private List<IndexDataField> _displayFieldsIndexes = new List<IndexDataField>();

        /// <summary>
        /// Собранные индексы дополнительных полей
        /// </summary>
        private List<IndexDataField> _additionalFieldsIndexes = new List<IndexDataField>();

        /// <summary>
        /// Заполняет индексы имен полей, которые необходимо объеиденить.
        /// </summary>
        /// <remarks>
        /// NameFieldsDefinition - заполняет индексы свойств
        /// </remarks>
        private void ResetColumnsIndexList()
        {
            // The list stays empty when there is no controller, and GetProductNameFromDataRow then
            // returns an empty string.
            _displayFieldsIndexes.Clear();
            if (_controller == null) return;
            for (int i = 0; i < NameFields.Length; i++)
            {
                // Names that are not columns of the table are skipped without error. Field stays
                // null when the controller has no DataField with that name.
                int index = _controller.Table.Columns.IndexOf(NameFields[i]);
                if (index >= 0)
                {
                    IndexDataField ir = new IndexDataField();
                    ir.Index = index;
                    ir.Field = _controller.DataFields.Find(NameFields[i]);
                    _displayFieldsIndexes.Add(ir);
                }
            }
        }

        /// <summary>
        /// Заполняет индексы имен полей, которые досполнительно отображаются в номенклатуре.
        /// </summary>
        /// <remarks>
        /// AddionalFieldNames - заполняет индексы свойств
        /// </remarks>
        private void ResetAddionalColumnsIndexList()
        {
            // The list order follows the order of AddionalFieldNames; orderIndex in the caption
            // and value getters refers to that order.
            _additionalFieldsIndexes.Clear();
            if (String.IsNullOrEmpty(AddionalFieldNames)) return;
            if (_controller == null) return;
            string[] tokens = AddionalFieldNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                tokens[i] = tokens[i].Trim();
                int index = _controller.Table.Columns.IndexOf(tokens[i]);
                if (index >= 0)
                {
                    IndexDataField ir = new IndexDataField();
                    ir.Index = index;
                    ir.Field = _controller.DataFields.Find(tokens[i]);
                    _additionalFieldsIndexes.Add(ir);
                }
            }
        }

        public string GetProductNameFromDataRow(DataRow row)
        {
            // Resolves columns lazily on first use. A configuration that matches no columns
            // retries on every call.
            if (_displayFieldsIndexes.Count == 0)
            {
                ResetColumnsIndexList();
            }
            if (_displayFieldsIndexes.Count == 0) return string.Empty;
            // A single column returns its raw ToString, which skips DataField formatting.
            if (_displayFieldsIndexes.Count == 1)
            {
                int index = _displayFieldsIndexes[0].Index;
                return row[index].ToString();
            }
            // Several columns are joined with spaces, using the DataField display value where one
            // is known. For example, Name "Bolt" and Size "M6" give "Bolt M6".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _displayFieldsIndexes.Count; i++)
            {
                if (i > 0) sb.Append(" ");
                DataField field = _displayFieldsIndexes[i].Field;
                if (field == null) sb.Append(row[_displayFieldsIndexes[i].Index]);
                else sb.Append(field.GetDisplayValue(row[_displayFieldsIndexes[i].Index]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Valid orderIndex values range from 0 to this count minus 1.
        /// </summary>
        public int AddionalColumnsCount { get { return _additionalFieldsIndexes.Count; } }

        public string GetAddionalColumnCaptionByOrder(int orderIndex)
        {
            // Uses the DataField caption when a field was resolved and the DataColumn caption
            // otherwise.
            if (_additionalFieldsIndexes[orderIndex].Field == null)
            {
                return _controller.Table.Columns[_additionalFieldsIndexes[orderIndex].Index].Caption;
            }
            else
            {
                return _additionalFieldsIndexes[orderIndex].Field.Caption;
            }
        }

        public string GetAddionalDisplayValue(DataRow row, int orderIndex)
        {
            if (_additionalFieldsIndexes[orderIndex].Field == null)
            {
                return row[_additionalFieldsIndexes[orderIndex].Index].ToString();
            }
            return _additionalFieldsIndexes[orderIndex].Field.GetDisplayValue(row[_additionalFieldsIndexes[orderIndex].Index]);
        }

        /// <summary>
        /// The order matters. Apply sets ProductControllerID and NameFieldsDefinition, and through
        /// its setter NameFields, before the controller is looked up and the column positions are
        /// resolved. Returns false on a null manager, the wrong config type or a missing
        /// controller.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, Config.ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null) return false;
            _config = config as Config.ConfigService;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            this._config.GetExtendedConfigProperties().Apply(this);
            _controller = AppManager.GetDataController(ProductControllerID, null) as IDataTableController;
            if (_controller == null)
            {
                AppManager.SendMessage("Unable to get DataTable controller with id = " + this.ProductControllerID.ToString(), GetDisplayName());
                return false;
            }
            // NameFields is still null when the configuration never assigned NameFieldsDefinition.
            if (NameFields == null) NameFields = new string[1] { "ProductName" };
            else if (NameFields.Length == 0) NameFields = new string[1] { "ProductName" };
            ResetColumnsIndexList();
            ResetAddionalColumnsIndexList();
            if (!String.IsNullOrWhiteSpace(ItemImageIndexFieldName))
            {
                // IndexOf returns -1 for an unknown column, which GetIndexImage and
                // HasImageResource treat the same as no image column.
                this._indexImageFieldIndex = _controller.Table.Columns.IndexOf(ItemImageIndexFieldName);
            }
            else
            {
                this._indexImageFieldIndex = -1;
            }
            return true;
        }

    #region Visualization

        public ProductServiceFormatter CreateFormatter()
        {
            return new ProductServiceFormatter(this);
        }

        public DataField[] GetAdditionalFields()
        {
            List<DataField> fields = new List<DataField>();
            if (String.IsNullOrEmpty(AddionalFieldNames)) return fields.ToArray();
            // Unlike ResetAddionalColumnsIndexList, these tokens are not trimmed and names without
            // a DataField are left out, so the two lists can differ.
            string[] tokens = AddionalFieldNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                if (_controller.Table.Columns.IndexOf(tokens[i]) >= 0)
                {
                    DataField field = _controller.DataFields.Find(tokens[i]);
                    if (field != null)
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields.ToArray();
        }

        public object GetAdditionalValue(DataField df, object productID)
        {
            // Returns null when no row has this key.
            DataRow row = _controller.Table.Rows.Find(productID);
            if (row == null) return null;
            return row[df.FieldName];
        }

        public bool SetAdditionalValue(DataField df, object productID, object val)
        {
            DataRow row = _controller.Table.Rows.Find(productID);
            if (row == null) return false;
            // Returns false without calling the controller when the row is missing.
            return _controller.SetValue(row, df, val);
        }

        public string GetAdditionalFormatValue(DataField df, object productID)
        {
            DataRow row = _controller.Table.Rows.Find(productID);
            // Returns an empty string when the row is missing.
            if (row == null) return string.Empty;
            return df.GetDisplayValue(row[df.FieldName]);
        }

        public Config.ConfigImageResource[] GetConfigImageResources()
        {
            // ItemImageResources is passed as the whole comma-separated string.
            return AppManager.ConfigManager.ImageResources.GetItems(this.ItemImageResources);
        }

        /// <summary>
        /// Индекс столбца, содержащего индекс изображения.
        /// </summary>
        private int _indexImageFieldIndex = -1; // Не найдено

        /// <summary>
        /// Определяет индекс изображения из ImageList на основании поля ItemImageIndexFieldName.
        /// </summary>
        /// <param name="row">Строка данных</param>
        /// <returns>Если поле определено - возвращается значение из таблицы. 
        /// Иначе - возвращается индекс -1, который предполагает, что изображение не определено.</returns>
        public int GetIndexImage(DataRow row)
        {
            // Returns -1 when there is no image column or no row. A value that cannot be read as
            // an integer also gives -1, the fallback passed to ValueAsInteger.
            if (_indexImageFieldIndex < 0) return -1;
            if (row == null) return -1;
            return ValueUtils.ValueAsInteger(row[_indexImageFieldIndex], -1);
        }

        public bool HasImageResource()
        {
            if (String.IsNullOrEmpty(this.ItemImageResources)) return false;
            // Requires both a list of resources and a resolved image column.
            if (_indexImageFieldIndex < 0) return false;
            return true;
        }

    #endregion  Visualization

        public void UpdateIndexOnAddedCombination(string combination, string[] removeLexems)
        {
            // Rows are collected before their lexemes are removed, because after removal the index
            // can no longer find them.
            List<object> select = _index.Select(removeLexems);
            List<DataRow> rows = new List<DataRow>();
            foreach (object value in select)
            {
                DataRow row = _controller.Table.Rows.Find(value);
                if (row != null)
                {
                    rows.Add(row);
                }
            }
            foreach (string removeLexem in removeLexems)
            {
                _index.RemoveIndex(removeLexem);
            }
            // Re-adds the collected rows with Split(..., false). Without a Splitter the lexemes
            // stay removed and nothing is re-added.
            if (Splitter != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    var words = Splitter.Split(GetProductNameFromDataRow(rows[i]), false);
                    _index.Add(words, rows[i][_controller.Table.PrimaryKey[0]]);
                }
            }
        }

        public void UpdateIndexOnRemoveCombination(string[] keyLexems, string combination)
        {
            // Finds the rows indexed under the combination before the combination is removed, so
            // they can be re-split afterwards.
            List<object> select = _index.Select(combination);
            List<DataRow> rows = new List<DataRow>();
            foreach (object value in select)
            {
                DataRow row = _controller.Table.Rows.Find(value);
                if (row != null)
                {
                    rows.Add(row);
                }
            }
            _index.RemoveIndex(combination);
            if (Splitter != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    var words = Splitter.Split(GetProductNameFromDataRow(rows[i]), false);
                    _index.Add(words, rows[i][_controller.Table.PrimaryKey[0]]);
                }
            }
        }

        #region ITestable

        /// <summary>
        /// Возвращает результаты проверки конфигурации (проверки не выполняются).
        /// </summary>
        /// <returns>Массив сделанных тестов</returns>
        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, Config.ConfigItem config)
        {
            // Returns an empty array, so configuration testing always reports no results.
            return new ConfigTestingResult[0];
        }

        #endregion ITestable
    /// <summary>
    /// Вызывает команду добавления в конфигурации.
    /// </summary>
    /// <param name="context">Входной контекст добавления</param>
    /// <param name="key">Созданное значение ключа</param>
    /// <param name="splitter">Объект, разделяющий сочетание на индексируемые лексемы</param>
    /// <returns>Возвращает Истину в случае успешного добавления.</returns>
    public bool AppendProduct(GingerContext context, out object key, IStringSplitter splitter)
        {
            key = null;
            // The key column is the first primary key column, whose value Controller.Add is
            // expected to write back into the context.
            string keyField = this.Controller.Table.PrimaryKey[0].ColumnName;
            bool result = this.Controller.Add(context);
            if (result)
            {
                if (context.Contains(keyField))
                {
                    key = context[keyField];
                }
                else
                {
                    // The add has already happened, but false is returned and key stays null
                    // because the new row cannot be identified.
                    this.AppManager.SendConfigurationError("Команда добавления выполнена успешно, но знвачение первичного ключа отсутствует в выходном контексте", this.GetDisplayName());
                    return false;
                }
            }
            if (result)
            {
                // A row that is not found in the table is not indexed, yet the method still
                // returns true.
                DataRow row = this.Controller.Table.Rows.Find(key);
                if (row != null)
                {
                    // Indexes the row with the splitter argument, or with StringUtils.Tokenize
                    // when that argument is null.
                    if (splitter != null)
                    {
                        var words = splitter.Split(this.GetProductNameFromDataRow(row), true);
                        _index.Add(words, row[_controller.Table.PrimaryKey[0]]);
                    }
                    else
                    {
                        string[] words = StringUtils.Tokenize(this.GetProductNameFromDataRow(row), StringUtils.TokenizeDelimeters());
                        _index.Add(words, row[_controller.Table.PrimaryKey[0]]);
                    }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Индекс столбца в таблице контроллера и связанное с ним поле данных.
    /// </summary>
    class IndexDataField
    {
        public int Index { get; set; } // Индекс поля в источнике контроллера
        public DataField Field { get; set; } // Связанное поле, если имеется
    }
}
