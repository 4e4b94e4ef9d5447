/*
 * Two query-table presentations link perfume price or product rows to the perfume catalogue
 * service, which is resolved lazily from AppManager and cached per instance. The first table
 * builds a define-info object for one row and passes it to ParfumService.ResetDefineInfo. It then
 * writes the brand, line, gender, concentration, volume and pack values back through a configured
 * command and loads the referenced catalogue items into the entity caches, so the grid can show
 * them. The second table keeps one define-info object per row, keyed by row ID, rebuilt on every
 * fill. It shows a detected value wherever the stored cell is empty, and sets each PM cell's font
 * style from how the stored value compares with the detected one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    /// <summary>
    /// Product-level table: each row is one product, identified by the configured product-ID field,
    /// and the PM fields are saved per row on demand.
    /// </summary>
    [ConfigDisplayName("Оперелитель парфюмерной номенклатуры - запрос")]
    [ConfigDescription("Набор записей с кодами номенклатуры ее названием и полями языкой модели Парфюмерный Каталог")]
    public class DefineInfoProductDataPresentation : DataPresentationQueryTable, IParfumeDefineItemsList 
    {
        /// <summary>
        /// Cached service reference; stays null until the first getParfumService call finds a
        /// ParfumService registered with AppManager.
        /// </summary>
        ParfumService _parfumService = null;
        /// <summary>
        /// Lazy lookup: while the cast yields null the field stays null, so the lookup is simply
        /// repeated on the next call rather than remembered as a failure.
        /// </summary>
        private ParfumService getParfumService() {
            if (_parfumService == null) {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            }
            return _parfumService;
        }

        /// <summary>
        /// Looked up by product ID in GetDefineInfo; this class itself only passes it to
        /// DefineInfoDataRow constructors and never adds to it directly.
        /// </summary>
        Dictionary<long, DefineInfo> _keyDict = new Dictionary<long, DefineInfo>();


        /// <summary>
        /// ID of the command run by DetectAndSaveByIndex with the row context; its boolean result
        /// decides whether the row is refreshed afterwards.
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigCommandMethodAttribute(CommandMethod.DoCommand)]
        [PropertyDisplayName("Запись значений")]
        public int UpdateValuesPMCommandID { get; set; }

        /// <summary>
        /// Every FieldName* property holds a column name, used both to read row cells and as a key
        /// in the context handed to the save command, so the command must expect these same names.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - код товара")]
        [PropertyDefaultValue("ProductID")]
        public string FieldNameProductID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - название товара")]
        [PropertyDefaultValue("ProductName")]
        public string FieldNameProductName { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код бренда")]
        [PropertyDescription("Название поля с кодом бренда в PM")]
        [PropertyDefaultValue("BrandPMID")]
        public string FieldNameBrandID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код линии")]
        [PropertyDescription("Название поля с кодом линии в PM")]
        [PropertyDefaultValue("LinePMID")]
        public string FieldNameLineID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код гендера")]
        [PropertyDescription("Название поля с кодом гендера в PM")]
        [PropertyDefaultValue("GenderPMID")]
        public string FieldNameGenderID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код концентрации")]
        [PropertyDescription("Название поля с кодом концентрации в PM")]
        [PropertyDefaultValue("ConcPMID")]
        public string FieldNameConcentreeID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - объем")]
        [PropertyDescription("Название поля с величиной объема")]
        [PropertyDefaultValue("Vol")]
        public string FieldNameVolume { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код упаковки")]
        [PropertyDescription("Название поля с кодом упаковки в PM")]
        [PropertyDefaultValue("PackPMID")]
        public string FieldNamePackID { get; set; }

        /// <summary>
        /// Получает и обновляет значения PM в строке по ее индексу
        /// </summary>
        /// <param name="rowIndex"></param>
        [ConfigurableMethod("Получает и обновляет значения PM в строке по ее индексу")]
        public void DetectAndSaveByIndex(int rowIndex) {
            // An out-of-range index yields a null row, and the method then does nothing at all.
            DataRow row = GetRow(rowIndex);
            if (row == null) return;
            // определяем проницаемый объект
            DefineInfoDataRow defIfo = new DefineInfoDataRow(ParfumService, row, FieldNameProductID, FieldNameProductName, _keyDict);
            // расчитываем и сохраняем значения в НК
            ParfumService.ResetDefineInfo(defIfo.ItemName, defIfo);
            // формируем контекст
            GingerContext ctx = new GingerContext();
            // The context carries the values held by the define-info object, keyed by the
            // configured column names; the product ID is added last as the row identity.
            ctx.Add(FieldNameBrandID, defIfo.BrandID);
            ctx.Add(FieldNameLineID, defIfo.LineID);
            ctx.Add(FieldNameGenderID, defIfo.GenderID);
            ctx.Add(FieldNameConcentreeID, defIfo.ConcentreeID);
            ctx.Add(FieldNameVolume, defIfo.Volume);
            ctx.Add(FieldNamePackID, defIfo.PackID);
            ctx.Add(FieldNameProductID, defIfo.ItemID);
            // выполняем команду, которая обновит значения PM на диске
            if (AppManager.ExecuteCommand(this.UpdateValuesPMCommandID, ctx)) {
                // с очень большой вероятностью строки порядок строк не поменяется, по этому выполним только обновление требуемой строки
                ExecuteRefresh(rowIndex);
                // чтобы сразу отобразились заваливания, найдем загружем объекты в кеш энтитей
                checkCasheRow(rowIndex);
            }
        }

        /// <summary>
        /// Получает и обновляет значения PM в строке по ее ключу
        /// </summary>
        /// <param name="keyValue"></param>
        [ConfigurableMethod("Получает и обновляет значения PM в строке по ее ключу")]
        public void DetectAndSaveByKeyValue(object keyValue) {
            // IndexOf returns a negative index when no row has this key, so an unknown key is a
            // silent no-op.
            int rowIndex = IndexOf(keyValue);
            if (rowIndex >= 0)
                DetectAndSaveByIndex(rowIndex);
        }

        /// <summary>
        /// Reads the row's current brand cell as an integer; an empty or non-numeric cell gives 0,
        /// which callers treat as having no brand.
        /// </summary>
        private int getBrandID(int rowIndex) {
            return GingerCore.ValueUtils.ValueAsInteger(GetValue(FieldNameBrandID, rowIndex), 0);
        }

        /// <summary>
        /// Puts the catalogue object referenced by one entity cell into that field's entity
        /// manager, so the editor and display can resolve the key. Nothing happens if the manager
        /// is not an IParfumDataEntity or the cell value does not parse as a long.
        /// </summary>
        private void checkCasheField(DataFieldEntity field, int rowIndex)
        {
            if (field == null) return;
            IParfumDataEntity entity = field.EntityManager as IParfumDataEntity;
            long entityKey; // по значението поля формируем ключ
            if (entity != null && ValueUtils.TryObjectToLong(GetValue(field, rowIndex), out entityKey) && entity != null)
            {
                // Line keys are resolved through the row's brand: FindLine is called only when the
                // brand cell is above 0 and the entity does not already report that brand ID as
                // existing. For example, brand 12 and line key 340 give FindLine(12, 340).
                if (entity.EntityType == ZenlaToItemType.line)
                {
                    int brandID = getBrandID(rowIndex); // если линия, то доопределяем ключ значением поля с бренда
                    if (brandID > 0 && !entity.Exist(brandID))
                    {
                        LinePM line = ParfumService.FindLine(brandID, entityKey); //загружаем линие с ПК
                        if (line != null)
                        {
                            (entity as IEntityManagerGingerItem).Append(line);
                            return; // если определили ссылку на линию, больше ничего делать не будем
                        }
                    }                        
                }
                else
                {
                    // обнаружили ссылку, которой еще нет в кеше - найдем объект в языковой модели ПК и дабавим в кеш энтити
                    // Все объекты которые сохраняем в IGingerItem, таким образом долны реализовывать IZenlaToGingerItem
                    // Только линии - исключения
                    IZenlaToGingerItem item = ParfumService?.GetZenlaToItem(entity.EntityType, entityKey);
                    // The Exist check keeps the same catalogue object from being appended twice to
                    // the entity manager.
                    if (item != null && !(entity as IEntityManagerGingerItem).Exist(item))
                    {
                        (entity as IEntityManagerGingerItem).Append(item);
                    }
                }
            }
        }

        /// <summary>
        /// Walks every data field but only entity fields, so plain columns such as the name or
        /// volume are never looked up in the catalogue.
        /// </summary>
        private void checkCasheRow(int rowIndex)
        {
            foreach (DataField field in DataFields)
            {
                if (field.IsEntity)
                {
                    checkCasheField(field as DataFieldEntity, rowIndex);
                }
            }
        }

        /// <summary>
        /// Runs after the base class has linked its editors. Each entity field whose editor
        /// implements IGingerItemValueInEditComponent is then given the field's entity manager,
        /// which is null when the manager is not an IEntityManagerGingerItem.
        /// </summary>
        protected override void LinkInplaceEditors()
        {
            base.LinkInplaceEditors();
            foreach (DataField field in DataFields)
            {
                if (field.Editor != null)
                {
                    if (field.Editor is IGingerItemValueInEditComponent)
                    {
                        if (field.IsEntity)
                            (field.Editor as IGingerItemValueInEditComponent).Entity = (field as DataFieldEntity).EntityManager as IEntityManagerGingerItem;
                    }
                }
            }
        }

        /// <summary>
        /// Before storing a new entity key, loads the matching catalogue object into the entity
        /// cache with the same rules as checkCasheField, so the new value resolves as soon as it is
        /// written.
        /// </summary>
        public override bool SetValue(object value, int rowIndex, string dataProperty)
        {
            // The lookup runs only for entity fields with a value that parses as a long;
            // base.SetValue is always reached, and its result is the method's result whatever the
            // cache step did.
            if (DataFields.Find(dataProperty)?.IsEntity == true) {
                DataField field = DataFields.Find(dataProperty);
                long newKey;
                if (ValueUtils.TryObjectToLong(value, out newKey)) {
                    IParfumDataEntity entity = (field as DataFieldEntity).EntityManager as IParfumDataEntity;
                    if (entity != null) {
                        if (entity.EntityType == ZenlaToItemType.line) {
                            // The brand comes from the row's current cell, not from the value
                            // being set. A line set while the brand cell is still 0 therefore
                            // loads no line object, so the brand must be set first.
                            int brandID = getBrandID(rowIndex); // если линия, то доопределяем ключ значением поля с бренда
                            if (brandID > 0 && !entity.Exist(brandID)) {
                                LinePM line = ParfumService.FindLine(brandID, newKey); //загружаем линие с ПК
                                if (line != null) {
                                    (entity as IEntityManagerGingerItem).Append(line);
                                }
                            }
                        }
                        else {
                            IZenlaToGingerItem item = ParfumService?.GetZenlaToItem(entity.EntityType, newKey);
                            if (item != null && !(entity as IEntityManagerGingerItem).Exist(item)) {
                                (entity as IEntityManagerGingerItem).Append(item);
                            }
                        }
                    }
                }
            }
            return base.SetValue(value, rowIndex, dataProperty);
        }


        /// <summary>
        /// Every catalogue call in this class goes through this property, so the service is
        /// resolved at the first use, not at construction.
        /// </summary>
        public ParfumService ParfumService => getParfumService();
        /// <summary>
        /// Returns the cached object for the row's product ID if there is one. Otherwise it builds
        /// a fresh DefineInfoDataRow on each call. A missing row or a non-numeric product ID gives
        /// null.
        /// </summary>
        public DefineInfo GetDefineInfo(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
                return null;
            long keyVal;
            if (ValueUtils.TryObjectToLong(row[FieldNameProductID], out keyVal))
            {
                if (_keyDict.ContainsKey(keyVal))
                    return _keyDict[keyVal];
                else   
                    return new DefineInfoDataRow(ParfumService, row, FieldNameProductID, FieldNameProductName, _keyDict);
            }
            return null;            
        }
    }

    /// <summary>
    /// Child-query table over price-list rows, each identified by the row-ID field; detected PM
    /// values live in memory and are shown in place of empty cells until they are saved.
    /// </summary>
    [ConfigDisplayName("Определитель ПК - дочерний запрос")]
    [ConfigDescription("Набор записей прайса с названием и привязкой к языковой модели Парфюмерный Каталог")]
    public class DataPresentationtQueryTableDocumentDefineInfo: DataPresentationQueryTableDocument, IParfumeDefineItemsList {

        /// <summary>
        /// Same lazy resolution as in the product table: null until AppManager returns a
        /// ParfumService, retried on each access otherwise.
        /// </summary>
        ParfumService _parfumService = null;
        private ParfumService getParfumService() {
            if (_parfumService == null) {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            }
            return _parfumService;
        }

        /// <summary>
        /// Сервис признак номенклатуры
        /// </summary>
        public ParfumService ParfumService => getParfumService();

        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigCommandMethodAttribute(CommandMethod.DoCommand)]
        [PropertyDisplayName("Запись значений")]
        public int UpdateValuesPMCommandID { get; set; }
        /// <summary>
        /// Row-ID column; it is the key of _defineDict and of every FindDefineInfo lookup made from
        /// the state methods.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - код записи")]
        [PropertyDefaultValue("RowID")]
        public string FieldNameRowID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код товара")]
        [PropertyDefaultValue("ProductID")]
        public string FieldNameProductID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - название товара")]
        [PropertyDefaultValue("NativeName")]
        public string FieldNameNativeName { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код бренда")]
        [PropertyDescription("Название поля с кодом бренда в PM")]
        [PropertyDefaultValue("BrandPMID")]
        public string FieldNameBrandID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код линии")]
        [PropertyDescription("Название поля с кодом линии в PM")]
        [PropertyDefaultValue("LinePMID")]
        public string FieldNameLineID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код гендера")]
        [PropertyDescription("Название поля с кодом гендера в PM")]
        [PropertyDefaultValue("GenderPMID")]
        public string FieldNameGenderID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код концентрации")]
        [PropertyDescription("Название поля с кодом концентрации в PM")]
        [PropertyDefaultValue("ConcPMID")]
        public string FieldNameConcentreeID { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - объем")]
        [PropertyDescription("Название поля с величиной объема")]
        [PropertyDefaultValue("Vol")]
        public string FieldNameVolume { get; set; }
        [Configurable]
        [PropertyDisplayName("Поле - код упаковки")]
        [PropertyDescription("Название поля с кодом упаковки в PM")]
        [PropertyDefaultValue("PackPMID")]
        public string FieldNamePackID { get; set; }

        // коллекция проницаемых объектов
        Dictionary<long, DefineInfoDataRow> _defineDict = new Dictionary<long, DefineInfoDataRow>();

        /// <summary>
        /// The six PM fields, matched by name ignoring case under the current culture, are marked
        /// for color formatting, so CheckColors is asked about them; every other field defers to
        /// the base class.
        /// </summary>
        public override bool IsFieldColorFormating(DataField df) {
            if (df.FieldName.Equals(FieldNameBrandID, StringComparison.CurrentCultureIgnoreCase)) return true;
            if (df.FieldName.Equals(FieldNameLineID, StringComparison.CurrentCultureIgnoreCase)) return true;
            if (df.FieldName.Equals(FieldNameGenderID, StringComparison.CurrentCultureIgnoreCase)) return true;
            if (df.FieldName.Equals(FieldNameConcentreeID, StringComparison.CurrentCultureIgnoreCase)) return true;
            if (df.FieldName.Equals(FieldNameVolume, StringComparison.CurrentCultureIgnoreCase)) return true;
            if (df.FieldName.Equals(FieldNamePackID, StringComparison.CurrentCultureIgnoreCase)) return true;
            return base.IsFieldColorFormating(df);
        }

        /// <summary>
        /// Maps a state to a font style only: Determine gives regular, Extend bold and Rebuild
        /// underline. None, or any other state, leaves the style copied from the defaults
        /// untouched.
        /// </summary>
        private void formatColorsByState(ColorsValue formatColors, DefineState state) {
            if (state == DefineState.Determine) {
                formatColors.Style = StyleFont.Regular;
                return;
            }
            if (state == DefineState.Extend) {
                formatColors.Style = StyleFont.Bold;
                return;
            }
            if (state == DefineState.Rebuild) {
                formatColors.Style = StyleFont.Underline;
                return;
            }
            // по умолчанию оставляем канонический стиль
        }

        /// <summary>
        /// Each PM field gets a copy of defaultColors so the shared default object is never
        /// changed; only the style of the copy is set from that field's state, and true is
        /// returned. Other fields go to the base class.
        /// </summary>
        public override bool CheckColors(DataField field, int rowIndex, ColorsValue defaultColors, out ColorsValue formatColors) {
            if (field.FieldName.Equals(FieldNameBrandID, StringComparison.CurrentCultureIgnoreCase)) {
                formatColors = new ColorsValue(defaultColors);
                formatColorsByState(formatColors, getBrandDefineState(rowIndex));
                return true;
            }
            if (field.FieldName.Equals(FieldNameLineID, StringComparison.CurrentCultureIgnoreCase)) {
                formatColors = new ColorsValue(defaultColors);
                formatColorsByState(formatColors, getLineDefineState(rowIndex));
                return true;
            }
            if (field.FieldName.Equals(FieldNameGenderID, StringComparison.CurrentCultureIgnoreCase)) {
                formatColors = new ColorsValue(defaultColors);
                formatColorsByState(formatColors, getGenderDefineState(rowIndex));
                return true;
            }
            if (field.FieldName.Equals(FieldNameConcentreeID, StringComparison.CurrentCultureIgnoreCase)) {
                formatColors = new ColorsValue(defaultColors);
                formatColorsByState(formatColors, getConcDefineState(rowIndex));
                return true;
            }
            if (field.FieldName.Equals(FieldNameVolume, StringComparison.CurrentCultureIgnoreCase)) {
                formatColors = new ColorsValue(defaultColors);
                formatColorsByState(formatColors, getVolDefineState(rowIndex));
                return true;
            }
            if (field.FieldName.Equals(FieldNamePackID, StringComparison.CurrentCultureIgnoreCase)) {
                formatColors = new ColorsValue(defaultColors);
                formatColorsByState(formatColors, getPackDefineState(rowIndex));
                return true;
            }
            return base.CheckColors(field, rowIndex, defaultColors, out formatColors);
        }

        /// <summary>
        /// Shows the stored brand when it is non-zero. Otherwise it falls back to the detected
        /// brand of the object found by the row key from GetKey, and gives 0 when there is no such
        /// object.
        /// </summary>
        private long getBrandValue(int rowIndex) {
            int brandIDPM = ValueUtils.ValueAsInteger(GetValue(FieldNameBrandID, rowIndex), 0);
            if (brandIDPM != 0) return brandIDPM; // если заполенен в источнике, есть как есть
            return FindDefineInfo(ValueUtils.ValueAsLong(GetKey(rowIndex), 0))?.BrandID ?? 0;
        }

        private long getLineValue(int rowIndex) {
            int lineIDPM = ValueUtils.ValueAsInteger(GetValue(FieldNameLineID, rowIndex), 0);
            if (lineIDPM != 0) return lineIDPM; // если заполенен в источнике, есть как есть
            return FindDefineInfo(ValueUtils.ValueAsLong(GetKey(rowIndex), 0))?.LineID ?? 0;
        }

        /// <summary>
        /// Gender uses -1 as its empty marker instead of 0, so a stored 0 counts as a real value
        /// and is shown as is, not replaced by the detected one.
        /// </summary>
        private long getGenderValue(int rowIndex) {
            int genderID = ValueUtils.ValueAsInteger(GetValue(FieldNameGenderID, rowIndex), -1);
            if (genderID >= 0) return genderID; // если заполенен в источнике, есть как есть
            return FindDefineInfo(ValueUtils.ValueAsLong(GetKey(rowIndex), 0))?.GenderID ?? -1;
        }

        private long getConcValue(int rowIndex) {
            int concID = ValueUtils.ValueAsInteger(GetValue(FieldNameConcentreeID, rowIndex), 0);
            if (concID != 0) return concID; // если заполенен в источнике, есть как есть
            return FindDefineInfo(ValueUtils.ValueAsLong(GetKey(rowIndex), 0))?.ConcentreeID ?? 0;
        }

        private long getPackValue(int rowIndex) {
            int packID = ValueUtils.ValueAsInteger(GetValue(FieldNamePackID, rowIndex), 0);
            if (packID != 0) return packID; // если заполенен в источнике, есть как есть
            return FindDefineInfo(ValueUtils.ValueAsLong(GetKey(rowIndex), 0))?.PackID ?? 0;
        }

        /// <summary>
        /// Volume is decimal, and 0 counts as empty, the same way the ID fields treat 0.
        /// </summary>
        private decimal getVolumeValue(int rowIndex) {
            // сначала пытаемся получить значение из самого набора (он уже был заполнен ранее возможно)
            decimal vol = ValueUtils.ValueAsDecimal(GetValue(FieldNameVolume, rowIndex), 0M);
            if (vol != 0) return vol; // если заполенен в источнике, есть как есть
            return FindDefineInfo(ValueUtils.ValueAsLong(GetKey(rowIndex), 0))?.Volume ?? 0M;
        }

        /// <summary>
        /// Compares the stored brand cell with the detected brand for the object found by row ID. A
        /// missing row or a row ID of 0 gives None before any comparison.
        /// </summary>
        private DefineState getBrandDefineState(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return DefineState.None;
            long rowID = ValueUtils.ValueAsLong(row[FieldNameRowID], 0);
            long currVal = ValueUtils.ValueAsLong(row[FieldNameBrandID], 0);
            long calcVal = 0;
            if (rowID == 0) return DefineState.None;
            calcVal = FindDefineInfo(rowID)?.BrandID ?? 0;
            return calculateState(currVal, calcVal, 0);
        }

        private DefineState getLineDefineState(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return DefineState.None;
            long rowID = ValueUtils.ValueAsLong(row[FieldNameRowID], 0);
            long currVal = ValueUtils.ValueAsLong(row[FieldNameLineID], 0);
            long calcVal = 0;
            if (rowID == 0) return DefineState.None;
            calcVal = FindDefineInfo(rowID)?.LineID ?? 0;
            return calculateState(currVal, calcVal, 0);
        }

        private DefineState getGenderDefineState(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return DefineState.None;
            long rowID = ValueUtils.ValueAsLong(row[FieldNameRowID], 0);
            // The stored gender defaults to -1 when empty or unreadable, matching the -1 empty
            // marker passed to calculateState.
            long currVal = ValueUtils.ValueAsLong(row[FieldNameGenderID], -1);
            long calcVal = 0;
            if (rowID == 0) return DefineState.None;
            calcVal = FindDefineInfo(rowID)?.GenderID ?? -1;
            return calculateState(currVal, calcVal, -1);
        }
        
        private DefineState getConcDefineState(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return DefineState.None;
            long rowID = ValueUtils.ValueAsLong(row[FieldNameRowID], 0);
            long currVal = ValueUtils.ValueAsLong(row[FieldNameConcentreeID], 0);
            long calcVal = 0;
            if (rowID == 0) return DefineState.None;
            calcVal = FindDefineInfo(rowID)?.ConcentreeID ?? 0;
            return calculateState(currVal, calcVal, 0);
        }

        private DefineState getPackDefineState(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return DefineState.None;
            long rowID = ValueUtils.ValueAsLong(row[FieldNameRowID], 0);
            long currVal = ValueUtils.ValueAsLong(row[FieldNamePackID], 0);
            long calcVal = 0;
            if (rowID == 0) return DefineState.None;
            calcVal = FindDefineInfo(rowID)?.PackID ?? 0;
            return calculateState(currVal, calcVal, 0);
        }

        /// <summary>
        /// Decimal version of calculateState with 0 as empty. Stored 0 and detected 50 give Extend;
        /// stored 50 and detected 0 or 50 give Determine; stored 50 and detected 100 give Rebuild.
        /// </summary>
        private DefineState getVolDefineState(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return DefineState.None;
            long rowID = ValueUtils.ValueAsLong(row[FieldNameRowID], 0);
            decimal currVal = ValueUtils.ValueAsDecimal(row[FieldNameVolume], 0);
            // The lookup runs before the row-ID check, but a row ID of 0 still returns None on the
            // next line.
            decimal calcVal = FindDefineInfo(rowID)?.Volume ?? 0;
            if (rowID == 0) return DefineState.None;
            if (currVal == 0) {
                if (calcVal == 0) return DefineState.None;
                else return DefineState.Extend;
            }
            else if (currVal == calcVal)
                return DefineState.Determine;
            else if (calcVal == 0)
                return DefineState.Determine;
            return DefineState.Rebuild;
        }

        /// <summary>
        /// Classifies a stored value against a suggested one, with notDefinedValue as the empty
        /// marker. Both empty gives None; stored empty only gives Extend; suggested empty or equal
        /// gives Determine; two different defined values give Rebuild. For example stored 7 and
        /// suggested 9 give Rebuild.
        /// </summary>
        private DefineState calculateState(long stored, long suggested, long notDefinedValue) {
            if (stored == notDefinedValue) {
                if (suggested == notDefinedValue)
                    return DefineState.None;
                else return DefineState.Extend;
            }
            else if (suggested == notDefinedValue)
                return DefineState.Determine;
            else if (suggested == stored)
                return DefineState.Determine;
            return DefineState.Rebuild;
        }

        // если работа ведется в контексте, то пытаемся определить состояние по этому контексту, и подсказать пользователю
        // по идее редактор должен быть реализован в этом же компоненте,
        // по этому после получения значения в редакторе, эта информация может тоже учитываться
        private DefineState getBrandDefineState(IGingerValuesContext context) {
            // A row ID that is absent from the context or equal to 0 gives None. A missing brand
            // entry counts as 0, that is empty.
            long rowID = 0;
            long currVal = 0;
            long calcVal = 0;
            if (context.Contains(FieldNameRowID)) {
                rowID = ValueUtils.ValueAsLong(context[FieldNameRowID], 0);
            }
            if (rowID == 0) return DefineState.None;
            if (context.Contains(FieldNameBrandID)) {
                currVal = ValueUtils.ValueAsLong(context[FieldNameBrandID], 0);
            }
            // Unlike the row-based version, this one compares against the id of the detected Brand
            // object, not its BrandID.
            calcVal = FindDefineInfo(rowID)?.Brand?.id ?? 0;
            return calculateState(currVal, calcVal, 0);
        }

        /// <summary>
        /// After a successful base fill the dictionary is cleared and rebuilt from every table row.
        /// When a fill fails, the previous objects stay in place.
        /// </summary>
        protected override bool fillTable() {
            bool ret = base.fillTable();
            if (ret) {
                _defineDict.Clear();
                foreach (DataRow row in _table.Rows) {
                    // _defineDict.Values is a live view of the dictionary being filled, so each
                    // constructor receives the objects already built for earlier rows.
                    DefineInfoDataRow defIfo = new DefineInfoDataRow(ParfumService, row, FieldNameRowID, FieldNameNativeName, _defineDict.Values);
                    // Keyed by ItemID with the indexer, so two rows with the same ID leave only
                    // the later row's object.
                    _defineDict[defIfo.ItemID] = defIfo;
                }
            }
            return ret;
        }
        /// <summary>
        /// Получает значение ячейки
        /// </summary>
        /// <param name="df">Поле</param>
        /// <param name="rowIndex">Индекс строки</param>
        /// <returns></returns>
        public override object GetValue(DataField df, int rowIndex) {
            if (df.FieldName.Equals(FieldNameBrandID, StringComparison.CurrentCultureIgnoreCase)) {
                return getBrandValue(rowIndex);
            }
            if (df.FieldName.Equals(FieldNameLineID, StringComparison.CurrentCultureIgnoreCase)) {
                return getLineValue(rowIndex);
            }
            if (df.FieldName.Equals(FieldNameConcentreeID, StringComparison.CurrentCultureIgnoreCase)) {
                return getConcValue(rowIndex);
            }
            if (df.FieldName.Equals(FieldNameGenderID, StringComparison.CurrentCultureIgnoreCase)) {
                return getGenderValue(rowIndex);
            }
            if (df.FieldName.Equals(FieldNamePackID, StringComparison.CurrentCultureIgnoreCase)) {
                return getPackValue(rowIndex);
            }
            if (df.FieldName.Equals(FieldNameVolume, StringComparison.CurrentCultureIgnoreCase)) {
                return getVolumeValue(rowIndex);
            }
            return base.GetValue(df, rowIndex);
        }

        /// <summary>
        /// Получает контекст строки
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public override IGingerValuesContext GetContext(int rowIndex) {
            // Name and row ID come from the raw row, and only when it exists. Brand, gender,
            // concentration and pack are always added through the get*Value helpers, so they may
            // hold detected values, or 0 and -1 for a missing row.
            GingerContext context = new GingerContext();
            DataRow row = GetRow(rowIndex);
            if (row != null) {
                context.Add(FieldNameNativeName, row[FieldNameNativeName]);
                context.Add(FieldNameRowID, row[FieldNameRowID]);
            }
            context.Add(FieldNameBrandID, getBrandValue(rowIndex));
            context.Add(FieldNameGenderID, getGenderValue(rowIndex));
            context.Add(FieldNameConcentreeID, getConcValue(rowIndex));
            context.Add(FieldNamePackID, getPackValue(rowIndex));
            return context;
        }

        /// <summary>
        /// Определяет значения для строки по ее индексу
        /// </summary>
        /// <param name="rowIndex"></param>
        public void DetectByIndex(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return;
            // The row ID defaults to -1, so an empty or unreadable ID is rejected by the check
            // below.
            long itemID = ValueUtils.ValueAsLong(row[FieldNameRowID], -1);
            if (itemID < 0) return;
            // An existing object is re-run through ResetDefineInfo in place. Otherwise a new one
            // is built, stored under its ItemID and then reset, so later state and value lookups
            // can find it.
            if (_defineDict.ContainsKey(itemID)) {
                ParfumService.ResetDefineInfo(_defineDict[itemID].ItemName, _defineDict[itemID]);
                return;
            }
            DefineInfoDataRow defIfo = new DefineInfoDataRow(ParfumService, row, FieldNameRowID, FieldNameNativeName, _defineDict.Values);
            _defineDict[defIfo.ItemID] = defIfo;
            ParfumService.ResetDefineInfo(defIfo.ItemName, defIfo);
        }

        /// <summary>
        /// Ищет проницаемый объект
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DefineInfo FindDefineInfo(long key) {
            // Negative keys return null at once; 0 and any other key are looked up normally and
            // give null when absent.
            if (key < 0) return null;
            if (_defineDict.ContainsKey(key))
                return _defineDict[key];
            return null;
        }

        /// <summary>
        /// Возвращает проницаемый объект по индексу строки
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public DefineInfo GetDefineInfo(int rowIndex) {
            DataRow row = GetRow(rowIndex);
            if (row == null) return null;
            // Uses the same -1 default as DetectByIndex, so a row with no readable ID returns null
            // through FindDefineInfo.
            long itemID = ValueUtils.ValueAsLong(row[FieldNameRowID], -1);
            return FindDefineInfo(itemID);
        }

        /// <summary>
        /// Метод сценария, который определяет все, кроме линий
        /// </summary>
        /// <remarks>
        /// Линии определяются последними, так как нужны бренды
        /// </remarks>
        [ScriptableMethod("Автоопределение для всех полей кроме линий")]
        public void ExecuteDetectFirst() {
            // The detector is given every object currently in the dictionary, so rows that were
            // never filled or detected are not part of this pass.
            DefineInfoDetector detector = new DefineInfoDetector(_defineDict.Values, ParfumService);
            detector.DetectAll();
            // Tells the bound list its data changed, so cells re-read GetValue and CheckColors and
            // show the new detected values and styles.
            RaiseListChanged();
            AppManager.SendMessage("Первый шаг завершен.", MessageLevel.Info);
        }

        /// <summary>
        /// Возвращает определенные в строке значения
        /// </summary>
        /// <param name="rowID"></param>
        /// <returns></returns>
        public GingerContext GetDetectedContext(long rowID) {
            // The row ID is always added. The detected values are added only when an object exists
            // for that ID, so an unknown ID gives a context holding the ID alone.
            GingerContext ctx = new GingerContext();
            ctx.Add(FieldNameRowID, rowID);
            if (_defineDict.ContainsKey(rowID)) {
                ctx.Add(FieldNameBrandID, _defineDict[rowID].BrandID);
                ctx.Add(FieldNameLineID, _defineDict[rowID].LineID);
                ctx.Add(FieldNameGenderID, _defineDict[rowID].GenderID);
                ctx.Add(FieldNameVolume, _defineDict[rowID].Volume);
                ctx.Add(FieldNameConcentreeID, _defineDict[rowID].ConcentreeID);
                ctx.Add(FieldNamePackID, _defineDict[rowID].PackID);
            }
            return ctx;
        }
    }
}
