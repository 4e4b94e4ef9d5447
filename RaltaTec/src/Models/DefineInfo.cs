/*
 * Holds the result of matching one product name against a perfume catalog. For each property
 * (brand, line, gender, concentration, pack, flanker, volume) it keeps a list of matched lexems
 * and a chosen catalog object. The ID, name, position and volume values are recomputed from those
 * lists on every read: an empty list gives -1 or an empty string, and several entries give -2 or a
 * bracketed list. LineID is the exception, since it reads the chosen Line object.
 * GetSuggestProductName builds a display name from the chosen objects, and subclasses supply the
 * item identity and the sibling collection from an offer row, an entity row, or a data row.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RaltaTec.Models
{
    /// <summary>
    /// Информация об парфюмерном определителе
    /// </summary>
    public abstract class DefineInfo: IGingerItem, IGingerData
    {
        /// <summary>
        /// These three hooks back ItemID, ItemName and Collection, so each subclass decides where
        /// the identity and the sibling list come from.
        /// </summary>
        protected abstract long getItemID();
        protected abstract string getItemName();
        protected abstract IEnumerable<IGingerItem> getCollection();

        

        /// <summary>
        /// One list of lexem matches per property. They are public and mutable, and every derived
        /// ID, name and position reads them at the moment of the call, so values follow the lists
        /// without any caching.
        /// </summary>
        public DefineLexemInfoCollection BrandLexems = new DefineLexemInfoCollection();
        public DefineLexemInfoCollection LineLexems = new DefineLexemInfoCollection();
        public DefineLexemInfoCollection GenderLexems = new DefineLexemInfoCollection();
        public DefineLexemInfoCollection ConcentreeLexems = new DefineLexemInfoCollection();
        public DefineLexemInfoCollection PackLexems = new DefineLexemInfoCollection();
        public DefineLexemInfoCollection FlankerLexems = new DefineLexemInfoCollection();
        /// <summary>
        /// Volume lexems use a plain list, and Volume is taken from it only when it holds exactly
        /// one entry.
        /// </summary>
        public List<DefineLexemInfo> VolumeLexems = new List<DefineLexemInfo>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ps">Экземпляр сервиса парфюмерии</param>
        public DefineInfo(ParfumService ps)
        {
            ParfumService = ps;
        }

        /// <summary>
        /// Invoked only through RaiseOnChanged, which SetEmpty calls and which other code in the
        /// assembly can call after filling the lists.
        /// </summary>
        public event EventHandler OnChanged;

        /// <summary>
        /// Сервис парфюмерии
        /// </summary>
        public ParfumService ParfumService { get; }
        /// <summary>
        /// Бренд
        /// </summary>
        public BrandPM Brand { get; set; }
        /// <summary>
        /// Код бренда
        /// </summary>
        public long BrandID => getProposalID(BrandLexems);
        /// <summary>
        /// Имя бренда
        /// </summary>
        public string BrandName => getProposalName(BrandLexems);

        /// <summary>
        /// Линия
        /// </summary>
        public LinePM Line { get; set; }
        /// <summary>
        /// Код линии
        /// </summary>
        public int LineID => Line?.id ?? 0;
        /// <summary>
        /// Имя линии
        /// </summary>
        public string LineName => getProposalName(LineLexems);

        /// <summary>
        /// Пол
        /// </summary>
        public GenderPM Gender { get; set; }
        /// <summary>
        /// Код пола
        /// </summary>
        public long GenderID => getProposalID(GenderLexems);
        /// <summary>
        /// Имя пола
        /// </summary>
        public string GenderName => getProposalName(GenderLexems);

        /// <summary>
        /// Концентрация
        /// </summary>
        public ConcPM Concentree { get; set; }
        /// <summary>
        /// Код концентрации
        /// </summary>
        public long ConcentreeID => getProposalID(ConcentreeLexems);
        /// <summary>
        /// Имя конценрации
        /// </summary>
        public string ConcentreeName => getProposalName(ConcentreeLexems);


        /// <summary>
        /// Тара
        /// </summary>
        public PackPM Pack { get; set; }
        /// <summary>
        /// Код тары
        /// </summary>
        public long PackID => getProposalID(PackLexems);
        /// <summary>
        /// Имя тары
        /// </summary>
        public string PackName => getProposalName(PackLexems);


        /// <summary>
        /// Флэнкер
        /// </summary>
        public FlankerPM Flanker { get; set; }
        /// <summary>
        /// Код флэнкера
        /// </summary>
        public long FlankerID => getProposalID(FlankerLexems);
        /// <summary>
        /// Имя флэнкера
        /// </summary>
        public string FlankerName => getProposalName(FlankerLexems);

        /// <summary>
        /// Объём
        /// </summary>
        public decimal Volume => getVolume();
        /// <summary>
        /// Объём (отображение)
        /// </summary>
        public string VolumeString => getVolumeString();
        /// <summary>
        /// Formats Volume with one decimal place unless it is whole, then appends
        /// Concentree.floodType, falling back to "ml" when Concentree or its flood type is null.
        /// For example, 50 gives "50ml" and 7.5 gives "7.5ml".
        /// </summary>
        private string getVolumeString()
        {
            // Zero covers both the case with no single volume match and a zero base volume, and
            // shows nothing rather than "0ml".
            if(Volume == 0)
            {
                return string.Empty;
            }
            string format = "0.0";
            // decimal.Ceiling equals the value only for whole numbers, so 100 prints as "100"
            // while 12.5 keeps the "0.0" format. Longer fractions are rounded to one place, so
            // 3.76 becomes "3.8".
            if (decimal.Ceiling(Volume) == Volume)
            {
                format = "0";
            }
            return Volume.ToString(format) + (Concentree?.floodType ?? "ml");
        }

        /// <summary>
        /// Получить наименование парфюмерного товара, предложенное системой
        /// в соответствии с наилучшими сопоставленными элементами модели
        /// </summary>
        public string GetSuggestProductName()
        {
            // Without both a brand and a line there is no name to suggest. Every later part is
            // optional.
            if (Brand == null) return string.Empty;
            if (Line == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            // When the line's clear name equals the brand's, the name is written once: brand and
            // line both named X give "X" instead of "X X". The comparison is case-sensitive.
            if (Line.ClearName.Equals(Brand.ClearName)){
                sb.Append(Line.ClearName);
            }
            else
            {
                sb.Append(Brand.ClearName);
                sb.Append(" ");
                sb.Append(Line.ClearName);
            }
            // Parts follow the order brand, line, concentration, gender, volume with unit, then
            // pack, each separated by one space. Flanker is not used here.
            if (Concentree != null)
            {
                sb.Append(" ");
                sb.Append(Concentree.ItemName);
            }
            if (Gender != null)
            {
                sb.Append(" ");
                sb.Append(Gender.ItemName);
            }
            // Without a volume the name ends here, so pack is appended only when a volume exists.
            if (Volume == 0) { return sb.ToString(); }
            sb.Append(" ");
            // Follows the same rule as getVolumeString: whole volumes without decimals, others
            // with one decimal, then the unit.
            if (decimal.Ceiling(Volume) == Volume)
            {             
                sb.Append(Volume.ToString("0"));
                sb.Append(Concentree?.floodType ?? "ml");
            }
            else
            {
                sb.Append(Volume.ToString("0.0"));
                sb.Append(Concentree?.floodType ?? "ml");
            }
            if (Pack != null)
            {
                sb.Append(" ");
                sb.Append(Pack.ItemName);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Очистить данные определителя
        /// </summary>
        public void SetEmpty()
        {
            // After clearing, all proposal IDs return -1, LineID returns 0, names are empty,
            // Volume is 0 and every position is -1.
            BrandLexems.Clear();
            LineLexems.Clear();
            GenderLexems.Clear();
            ConcentreeLexems.Clear();
            PackLexems.Clear();
            FlankerLexems.Clear();
            VolumeLexems.Clear();
            
            // The chosen objects are reset as well as the lists, because GetSuggestProductName and
            // the unit lookup read the objects, not the lexems.
            this.Brand = null;
            this.Line = null;
            this.Gender = null;
            this.Concentree = null;
            this.Pack = null;
            this.Flanker = null;
            // Raised once, after every field is reset, so handlers see the fully empty state.
            this.RaiseOnChanged();
        }

        /// <summary>
        /// Internal so code elsewhere in the assembly that fills the lexem lists can announce the
        /// change. A new EventArgs is passed on each call.
        /// </summary>
        internal void RaiseOnChanged()
        {
            OnChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returns the Order of the single lexem, -1 for an empty list, and -2 for two or more
        /// entries even when they all point to the same item.
        /// </summary>
        private int getPosition(List<DefineLexemInfo> lst)
        {
            if(lst.Count == 0)
            {
                return -1;
            }
            if(lst.Count == 1)
            {
                return lst[0].Order;
            }
            return -2;
        }

        /// <summary>
        /// Only an unambiguous match yields a volume. With zero or several volume lexems the result
        /// is 0, which both formatting paths treat as no volume.
        /// </summary>
        private decimal getVolume()
        {
            if(VolumeLexems.Count != 1)
            {
                return 0;
            }
            return VolumeLexems[0].BaseVolume;
        }

        // Получить код по всем найденным лексемам
        // Если -1 - нет данных
        // Если -2 - расхождения инфы по лексемам
        private long getProposalID(List<DefineLexemInfo> lst)
        {
            if(lst.Count == 0)
            {
                return -1;
            }
            if(lst.Count == 1)
            {
                // A single lexem gives its item's ID directly.
                return lst[0]?.Item.ItemID ?? 0;
            }
            // For several lexems the distinct item IDs are collected: IDs 5 and 5 give 5, while 5
            // and 7 give -2.
            HashSet<long> ss = new HashSet<long>();
            foreach(var l  in lst)
            {
                ss.Add(l.Item.ItemID);
            }
            if (ss.Count > 1) {
                return -2;
            }
            // All entries share one ID at this point, so the first entry stands for all of them.
            return lst[0]?.Item.ItemID ?? 0;
        }

        // Получить наименование по всем найденным лексемам
        private string getProposalName(List<DefineLexemInfo> lst)
        {
            if (lst.Count == 0)
            {
                return string.Empty;
            }
            if (lst.Count == 1)
            {
                // When the matched text equals the item name, ignoring case under the current
                // culture, only the item name is shown. Otherwise the matched text follows in
                // parentheses, so item "Eau de Parfum" matched by "edp" gives "Eau de Parfum ( edp
                // )".
                if (lst[0].Lexem.Equals(lst[0].Item?.ItemName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return lst[0].Item.ItemName;
                }
                return (lst[0]?.Item.ItemName ?? string.Empty) + " ( " + lst[0].Lexem + " )";
            }
            // Several lexems are listed by item name inside brackets, duplicates included, e.g.
            // "[A, B]". This marks the match as ambiguous in displays.
            StringBuilder ss = new StringBuilder();
            for (int i = 0; i < lst.Count; i++)
            {
                if (i > 0) ss.Append(", ");
                ss.Append(lst[i]?.Item.ItemName ?? string.Empty);
            }
            return "[" + ss.ToString() + "]";
        }

        /// <summary>
        /// Позиция брендовой информации
        /// </summary>
        public int BrandPosition => getPosition(this.BrandLexems);
        /// <summary>
        /// Позиция гендерной информации
        /// </summary>
        public int GenderPosition => getPosition(this.GenderLexems);
        /// <summary>
        /// Позиция концентрированной информации
        /// </summary>
        public int ConcentreePosition => getPosition(this.ConcentreeLexems);
        /// <summary>
        /// Позиция тары
        /// </summary>
        public int PackPosition => getPosition(this.PackLexems);
        /// <summary>
        /// Позиция объёма
        /// </summary>
        public int VolumePosition => getPosition(this.VolumeLexems);
        // Определён ли: Мужской, Женский или другое
        public int DetectedGender()
        {
            // Returns -1 with no gender lexem, 1 or 2 when the first lexem's item ID is 1 or 2,
            // and 0 for any other ID. Only the first lexem is checked, even when later ones
            // differ.
            if(GenderLexems.Count == 0)
            {
                return -1;
            }
            if(GenderLexems[0].Item.ItemID == 1) return 1;
            if(GenderLexems[0].Item.ItemID == 2) return 2;
            return 0;
        }

        /// <summary>
        /// These properties delegate to the abstract hooks on every read, so they reflect the
        /// subclass's current source.
        /// </summary>
        public long ItemID => getItemID();
        public string ItemName => getItemName();

        public IEnumerable<IGingerItem> Collection => getCollection();

        /// <summary>
        /// Контроллер данных
        /// </summary>
        public IDataController Controller { get; set; }

        public virtual object GetValue(string propertyName)
        {
            // Reads a public property by name via reflection. An unknown name yields null rather
            // than an exception.
            return this.GetType().GetProperty(propertyName)?.GetValue(this);
        }

        public virtual object GetValue(DataField df)
        {
            // Resolves through the string overload by the field's name.
            return GetValue(df.FieldName);
        }
    }


    /// <summary>
    /// Определитель предложения
    /// </summary>
    public class DefineInfoOffer: DefineInfo, IControllable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ps">Экземпляр сервиса парфюмерии</param>
        /// <param name="row">Строка предложения</param>
        /// <param name="holder">Перечень текущих определений</param>
        public DefineInfoOffer(ParfumService ps, IOfferRow row, IGingerItemsCollection holder) : base(ps)
        {
            // The holder is the list this definer belongs to, and it becomes the Collection.
            OfferRow = row;
            this._holder = holder;
        }

        /// <summary>
        /// Строка предложения
        /// </summary>
        public IOfferRow OfferRow { get; }

        public override object GetValue(string propertyName)
        {
            // When the controller is the offer list, the value comes from that list by this item's
            // index, so the list's own value logic applies. Otherwise reflection on this object is
            // used.
            if (!(this.Controller is DefineInfoOfferDataList lst))
            {
                return base.GetValue(propertyName);
            }
            int idx = lst.IndexOf(this);
            return lst.GetValue(idx, propertyName);
        }

        public override object GetValue(DataField df)
        {
            if (!(this.Controller is DefineInfoOfferDataList lst))
            {
                // Reads the property by reflection, which gives the same result as the base lookup
                // for that field name.
                return this.GetType().GetProperty(df.FieldName)?.GetValue(this);
            }
            int idx = lst.IndexOf(this);
            return lst.GetValue(idx, df.FieldName);
        }

        /// <summary>
        /// Коллекция предложений
        /// </summary>
        private IGingerItemsCollection _holder;

        protected override IEnumerable<IGingerItem> getCollection()
        {
            // Returns null when no holder was given.
            return _holder?.GetList();
        }

        protected override long getItemID()
        {
            // Identity and name are read from the offer row on each call rather than stored.
            return OfferRow.GetRowID();
        }

        protected override string getItemName()
        {
            return OfferRow.NativeName;
        }
    }

    /// <summary>
    /// Определитель на основе сущности
    /// </summary>
    public class DefineInfoGingerEntity: DefineInfo, IControllable
    {
        /// <summary>
        /// Entity definers keep only the row key and the manager, and the display name is looked up
        /// from the manager on every read of ItemName.
        /// </summary>
        private long _rowID;
        private GingerEntityManager _entity;
        /// <summary>
        /// Конструктор определения на основе сущности
        /// </summary>
        /// <param name="ps">Парфюмерный сервис</param>
        /// <param name="rowID">Ключ записи</param>
        /// <param name="entity"></param>
        public DefineInfoGingerEntity(ParfumService ps, long rowID, GingerEntityManager entity):base(ps)
        {
            _rowID = rowID;
            _entity = entity;
        }

        protected override IEnumerable<IGingerItem> getCollection()
        {
            // Entity definers have no sibling collection, so Collection is null.
            return null;
        }

        protected override long getItemID()
        {
            return _rowID;
        }

        protected override string getItemName()
        {
            return _entity.GetEntityDisplayName(_rowID);
        }
    }


    /// <summary>
    /// Определитель на основе записи
    /// </summary>
    public class DefineInfoDataRow : DefineInfo
    {
        /// <summary>
        /// Код позиции в прайс-листе
        /// </summary>
        private long _itemID;
        /// <summary>
        /// Наименование позиции в прайслисте
        /// </summary>
        private string _itemName;
        /// <summary>
        /// Коллекция всех определителей
        /// </summary>
        private IEnumerable<IGingerItem> _holder;

        /// <summary>
        /// Конструктор из записи
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="row"></param>
        /// <param name="keyField"></param>
        /// <param name="nameField"></param>
        /// <param name="holder"></param>
        public DefineInfoDataRow(ParfumService ps, DataRow row, string keyField, string nameField, IEnumerable<IGingerItem> holder) : base(ps)
        {
            // When the key cell cannot be read as a long, the ID stays 0 and the name stays null.
            if (ValueUtils.TryObjectToLong(row[keyField], out long key))
            {
                _itemID = key;
                _itemName = ValueUtils.ValueToString(row[nameField]);
            }
            _holder = holder;
        }

        /// <summary>
        /// Конструктор из записи и списка ключ-значение
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="row"></param>
        /// <param name="keyField"></param>
        /// <param name="nameField"></param>
        /// <param name="keyValues"></param>
        public DefineInfoDataRow(ParfumService ps, DataRow row, string keyField, string nameField, Dictionary<long, DefineInfo> keyValues) : base(ps)
        {
            if (ValueUtils.TryObjectToLong(row[keyField], out long key))
            {
                _itemID = key;
                _itemName = ValueUtils.ValueToString(row[nameField]);
            }
            // The definer registers itself under its key, replacing any earlier entry with that
            // key; an unreadable key is stored under 0. The holder is the dictionary's live Values
            // view, so later additions appear in Collection.
            keyValues[_itemID] = this;
            _holder = keyValues.Values;
        }

        /// <summary>
        /// Конструктор простой (не для определителя)
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="key"></param>
        /// <param name="name"></param>
        public DefineInfoDataRow(ParfumService ps, long key, string name): base(ps)
        {
            // No holder is set here, so Collection stays null until Holder is assigned.
            _itemID = key;
            _itemName = name;
        }

        /// <summary>
        /// Текущая коллекция определителей
        /// </summary>
        public IEnumerable<IGingerItem> Holder { get => _holder; set => _holder =value; }

        protected override IEnumerable<IGingerItem> getCollection()
        {
            return _holder;
        }

        protected override long getItemID()
        {
            return _itemID;
        }

        protected override string getItemName()
        {
            return _itemName;
        }
    }

}
