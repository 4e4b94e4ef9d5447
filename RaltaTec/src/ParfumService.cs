/*
 * Links a local perfume catalogue with dictionaries of brands, lines, genders, concentrations,
 * packs, flankers and phrases that MobilePMService fetches as JSON. The host sets a
 * GingerAppManager and a ConfigService through SetAppManager, which copies the configured
 * properties onto this object; RunStartWorkMethods then fills the volume list, the local-ID
 * translators and the per-row identification map. Adapters, entities and dictionary collections
 * are resolved lazily from their configured integer IDs and cached in private fields. Offer names
 * are tokenized, joined into multi-word lexems and matched against the dictionary indexes to
 * detect brand, line, type, pack and volume. The resulting identifications are kept in memory by
 * offer row ID and written back through configured commands, and they can also create products.
 */
using GingerCore;
using GingerCore.Config;
using Newtonsoft.Json;
using RaltaTec;
using RaltaTec.Models;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RaltaTec
{
    /// <summary>
    /// Implements the host's service lifecycle (SetAppManager, RunStartWorkMethods, Release),
    /// configuration testing through TestConfig, and string splitting through Split, which hands
    /// off to GetLexems.
    /// </summary>
    public class ParfumService : IGingerService, ITestable, IStringSplitter
    {
        #region Constants

        /// <summary>
        /// GetSexID and GetSexName compare LinePM.sex against Female and Male exactly as written;
        /// any other value, including null, is treated as unisex.
        /// </summary>
        public const string Female = "female";
        public const string Male = "male";
        public const string Unisex = "unisex";
        public const string Edt = "eau de toilette";
        public const string Edp = "eau de parfum";
        public const string Hair = "hair mist";
        public const string GroupFieldName = "Brand";

        #endregion
        #region Configs

        /// <summary>
        /// Each integer setting below is an identifier that AppManager resolves into a service,
        /// component, entity, controller or command. The attributes let the host's configuration
        /// editor fill it in, and SetAppManager applies the stored values.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        [PropertyDisplayName("Сервис предложений")]
        public int OfferSeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// getProductService treats 0 as "not chosen" and then falls back to looking up the first
        /// ProductService by type instead of by ID.
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(ProductService))]
        [PropertyDisplayName("Сервис номенклатуры")]
        public int ProductServiceID
        {
            get;
            set;
        }

        /// <summary>
        /// For each of the four adapter IDs, 0 makes the matching getter return null without
        /// caching anything, so every caller of LocalAromatAdapter and the others must be ready for
        /// null.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ParfumLineDataTableAdapter))]
        public int LocalAromatAdapterID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ParfumTypeDataTableAdapter))]
        public int LocalProductTypeAdapterID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ParfumPackDataTableAdapter))]
        public int LocalPackAdapterID
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the adapters, this entity is fetched from AppManager again on every access of
        /// LocalDetailEntity and is never cached.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        public int LocalDetailEntityID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(ParfumDetailDataTableAdapter))]
        public int LocalDetailAdapterID
        {
            get;
            set;
        }

        /// <summary>
        /// SetAromatToOffers uses this one ID twice: first to get the data connector whose
        /// connection is opened, then as the command run for each offer row.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.InplaceEdit)]
        public int SetLocalAromatToOffer
        {
            get;
            set;
        }

        /// <summary>
        /// LoadOfferIdents() skips reading when this ID is 0 or negative, but it still clears the
        /// in-memory identification map first.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDescription("Команда загрузки идентификаторов парфюмерии на старте. Без параметров")]
        public int LoadOfferIdentCommand
        {
            get;
            set;
        }

        /// <summary>
        /// A positive value turns on RefreshOfferIdent and GetOfferIdent. With 0, GetOfferIdent
        /// always hands back a new empty ident and RefreshOfferIdent returns false.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.GetSingleRow)]
        [PropertyDescription("Команда загрузки идентификатора парфюмерии одной строки. Параметр должен быть RowID")]
        public int LoadOfferIdentRowCommand
        {
            get;
            set;
        }

        /// <summary>
        /// LoadOfferIdents(IOfferDocument) passes the document's DocumentID as the "DocID"
        /// parameter and does nothing when this ID is not positive.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDescription("Команда загрузки идентификаторов парфюмерии отдельного прайс-листа. Параметр должен быть DocID")]
        public int LoadOfferIdentDocumentCommand
        {
            get;
            set;
        }

        /// <summary>
        /// PostOfferIdent runs this command with RowID, the five ident fields and the ident string.
        /// Only on success is the ident stored back as saved.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.put)]
        [PropertyDescription("Команда записи идентификатора предложения в бд.")]
        public int UpdateOfferIdentCommand
        {
            get;
            set;
        }

        /// <summary>
        /// AppendProduct runs this only after ProductService has created a new product, passing the
        /// product key under ProductService.KeyFieldName together with the ident string.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.put)]
        [PropertyDescription("Команда записи идентификатора товара в бд.")]
        public int UpdateProductIdentCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Both AppendProduct and FindProductID convert the scalar result with a default of 0, so
        /// any result that is not a positive integer counts as "no such product".
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.GetSingleField)]
        [PropertyDescription("Команда возвращающая id товара по его идентификатору. Если не найдено то 0")]
        public int GetProductIdByIdentCommand
        {
            get;
            set;
        }

        /// <summary>
        /// These read-only properties only forward to the lazy getters below; the returned adapter
        /// is shared and cached for the life of this service.
        /// </summary>
        public ParfumLineDataTableAdapter LocalAromatAdapter
        {
            get => getAromatAdapter();
        }

        public ParfumTypeDataTableAdapter LocalProductTypeAdapter
        {
            get => getProductTypeAdapter();
        }

        public ParfumPackDataTableAdapter LocalPackAdapter
        {
            get => getPackAdapter();
        }

        public ParfumDetailDataTableAdapter LocalDetailAdapter
        {
            get => getDetailAdapter();
        }

        public IEntityManager LocalDetailEntity
        {
            get => getDetailEntity();
        }

        /// <summary>
        /// Cache fields for the adapters. They stay null until the first successful creation, so if
        /// a configured ID yields a component of the wrong type, creation is tried again on every
        /// access.
        /// </summary>
        private ParfumLineDataTableAdapter _aromatAdapter = null;
        private ParfumTypeDataTableAdapter _productTypeAdapter = null;
        private ParfumPackDataTableAdapter _packAdapter = null;
        private ParfumDetailDataTableAdapter _detailAdapter = null;

        /// <summary>
        /// Creates the component once through AppManager.CreateComponent and keeps it. The `as`
        /// cast gives null when the component has a different type, and that null is returned
        /// without caching.
        /// </summary>
        private ParfumLineDataTableAdapter getAromatAdapter()
        {
            if(_aromatAdapter == null)
            {
                if(LocalAromatAdapterID == 0)
                {
                    return null;
                }
                _aromatAdapter = AppManager.CreateComponent(LocalAromatAdapterID) as ParfumLineDataTableAdapter;
            }
            return _aromatAdapter;
        }

        private ParfumTypeDataTableAdapter getProductTypeAdapter()
        {
            if(_productTypeAdapter == null)
            {
                if(LocalProductTypeAdapterID == 0)
                {
                    return null;
                }
                _productTypeAdapter = AppManager.CreateComponent(LocalProductTypeAdapterID) as ParfumTypeDataTableAdapter;
            }
            return _productTypeAdapter;
        }

        private ParfumPackDataTableAdapter getPackAdapter()
        {
            if(_packAdapter == null)
            {
                if(LocalPackAdapterID == 0)
                {
                    return null;
                }
                _packAdapter = AppManager.CreateComponent(LocalPackAdapterID) as ParfumPackDataTableAdapter;
            }
            return _packAdapter;
        }

        /// <summary>
        /// Not cached: GetEntityManager is called with LocalDetailEntityID each time
        /// LocalDetailEntity is read.
        /// </summary>
        private IEntityManager getDetailEntity()
        {
            return AppManager.GetEntityManager(LocalDetailEntityID);
        }

        private ParfumDetailDataTableAdapter getDetailAdapter()
        {
            if(_detailAdapter == null)
            {
                if(LocalDetailAdapterID == 0)
                {
                    return null;
                }
                _detailAdapter = AppManager.CreateComponent(LocalDetailAdapterID) as ParfumDetailDataTableAdapter;
            }
            return _detailAdapter;
        }

        /// <summary>
        /// Writes the local aromat key of one line into every given offer row as a single
        /// transaction. It returns false when no aromat adapter is configured, when the connection
        /// cannot be opened, or when any row's edit fails; an empty array commits an empty
        /// transaction and returns true.
        /// </summary>
        public bool SetAromatToOffers(IOfferRow[] rows, LinePM line)
        {
            if(LocalAromatAdapter == null)
            {
                return false;
            }
            // Resolves the local aromat key once and uses the same value for every row.
            int aromatID = LocalAromatAdapter.GetLocalID(line);
            // The connection comes from the data connector of the SetLocalAromatToOffer command
            // itself, so the edits run on the same database the command targets.
            IDbConnection connect = AppManager.GetDataConnector(SetLocalAromatToOffer).GetConnection();
            if(connect.State != ConnectionState.Open)
            {
                connect.Open();
            }
            // Checks the state again after Open so that a connection that stays closed gives false
            // instead of an exception from BeginTransaction.
            if(connect.State != ConnectionState.Open)
            {
                return false;
            }
            IDbTransaction tran = connect.BeginTransaction();
            foreach (IOfferRow row in rows)
            {
                // The edit is keyed by each row's RowID. The first failing row rolls back all
                // earlier edits in the loop, and the connection is closed and disposed before
                // returning.
                if(!AppManager.ExecuteInplaceEdit(SetLocalAromatToOffer, row.GetRowID(), aromatID, connect))
                {
                    tran.Rollback();
                    tran.Dispose();
                    connect.Close();
                    connect.Dispose();
                    return false;
                }
            }
            // Reached only when every row succeeded; the commit makes all the edits visible
            // together.
            tran.Commit();
            tran.Dispose();
            connect.Close();
            connect.Dispose();
            return true;
        }

        #endregion
        #region Sync

        /// <summary>
        /// The following controller IDs and field names tell the loadPMIDTranslator* methods which
        /// local table holds each dictionary and which column in it stores the remote PM code.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Таблица брендов")]
        public int LocalBrandController
        {
            get;
            set;
        }

        /// <summary>
        /// Default "PMID". If the brand table has no column with this name, loadPMIDTranslatorBrand
        /// only warns and leaves the brand translator empty.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("PMID бренда")]
        [PropertyDefaultValue("PMID")]
        [PropertyDescription("Поле кода PM в таблице брендов")]
        public string LocalBrandPMField
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Таблица ароматов")]
        public int LocalAromatController
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("PMID аромата")]
        [PropertyDefaultValue("LinePMID")]
        [PropertyDescription("Поле кода PM в таблице ароматов")]
        public string LocalAromaPMField
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Таблица полов")]
        public int LocalSexController
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("PMID пола")]
        [PropertyDefaultValue("GenderPMID")]
        [PropertyDescription("Поле кода PM в таблице полов")]
        public string LocalSexPMField
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Таблица типов")]
        public int LocalProductTypeController
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("PMID типа")]
        [PropertyDefaultValue("ConcPMID")]
        [PropertyDescription("Поле кода PM в таблице полов")]
        public string LocalProductTypePMField
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Таблица упаковок")]
        public int LocalPackController
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("PMID упаковки")]
        [PropertyDefaultValue("PackPMID")]
        [PropertyDescription("Поле кода PM в таблице полов")]
        public string LocalPackPMField
        {
            get;
            set;
        }

        /// <summary>
        /// The FieldName* values serve as parameter names in GingerContext objects and as column
        /// names looked up in IDataReader results, so they must match the configured SQL commands
        /// exactly.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("AromatID")]
        public string FieldNameAromatID
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDefaultValue("ProductTypeID")]
        public string FieldNameProductTypeID
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDefaultValue("PackID")]
        public string FieldNamePackID
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDefaultValue("Vol")]
        public string FieldNameVolume
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDefaultValue("ProductDetail")]
        public string FieldNameDetail
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDefaultValue("DetailID")]
        public string FieldNameDetailID
        {
            get;
            set;
        }

        /// <summary>
        /// PostOfferIdent and AppendProduct write ident.ToString() under this name, and the
        /// product-by-ident lookup receives the same string.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("ParfumIdent")]
        [PropertyDescription("Строковое представление локального идентификатора парфюмерии")]
        public string FieldNameParfumIdent
        {
            get;
            set;
        }

        /// <summary>
        /// Used only in AppendProduct, as the parameter that carries the composed local product
        /// name to the new-product command.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("ProductName")]
        [PropertyDescription("Параметр в контексте добавления нового товара в номенклатуру")]
        public string FieldNameProductName
        {
            get;
            set;
        }

        /// <summary>
        /// Optional brand entity. Because the code that uses EntityBrand does not check it for
        /// null, except ExistsLocal(BrandPM), the brand append and lookup paths need it configured.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [SelectType(typeof(BrandPMEntity))]
        [ConfigOptional]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Сущность - бренд PM")]
        [PropertyDescription("Может ссылаться на контроллер локальных брендов")]
        public int BrandEntityID
        {
            get; set;
        }

        /// <summary>
        /// Cache for the brand entity. As with the adapters, it stays null and is fetched again on
        /// each access until GetEntityManager returns an object of the right type.
        /// </summary>
        private BrandPMEntity _zenlaToBrandEntity = null;

        private BrandPMEntity getBrandEntity()
        {
            if(_zenlaToBrandEntity == null)
            {
                _zenlaToBrandEntity = AppManager.GetEntityManager(BrandEntityID) as BrandPMEntity;
            }
            return _zenlaToBrandEntity;
        }

        public BrandPMEntity EntityBrand
        {
            get => getBrandEntity();
        }

        /// <summary>
        /// ExistsLocal(LinePM), AppendLinePMToLocal and RunStartWorkMethods read the aromat entity
        /// resolved from this ID.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [SelectType(typeof(LinesPMEntity))]
        [PropertyDisplayName("Сущность - аромат")]
        [PropertyDescription("Может ссылаться на контроллер локальных ароматов")]
        public int AromatEnityID
        {
            get;
            set;
        }

        /// <summary>
        /// Lazily resolved aromat entity; only a non-null result of the cast is kept.
        /// </summary>
        private LinesPMEntity _zenlaToAromatEntity = null;
        private LinesPMEntity getAromatEntity()
        {
            if(_zenlaToAromatEntity == null)
            {
                _zenlaToAromatEntity = AppManager.GetEntityManager(AromatEnityID) as LinesPMEntity;
            }
            return _zenlaToAromatEntity;
        }

        public LinesPMEntity EntityAromat
        {
            get => getAromatEntity();
        }

        [Configurable(typeof(ConfigEntityInfo))]
        [SelectType(typeof(GenderPMEntity))]
        [PropertyDisplayName("Сущность - пол")]
        [PropertyDescription("Источник - только ZenlaTo")]
        public int GenderEntityID
        {
            get;
            set;
        }

        private GenderPMEntity _zenlaToGenderEntity = null;

        /// <summary>
        /// Same lazy pattern as the brand entity. The result also goes into the CheckLocalData loop
        /// in RunStartWorkMethods, where a null entity is skipped.
        /// </summary>
        private GenderPMEntity getGenderEntity()
        {
            if(_zenlaToGenderEntity == null)
            {
                _zenlaToGenderEntity = AppManager.GetEntityManager(GenderEntityID) as GenderPMEntity;
            }
            return _zenlaToGenderEntity;
        }

        public GenderPMEntity EntityGender
        {
            get => getGenderEntity();
        }

        [Configurable(typeof(ConfigEntityInfo))]
        [SelectType(typeof(ConcPMEntity))]
        [PropertyDisplayName("Сущность - концентрация")]
        [PropertyDescription("Источник - только ZenlaTo")]
        public int ConcEntityID
        {
            get;
            set;
        }

        private ConcPMEntity _zenlaToConcEntity = null;

        /// <summary>
        /// Lazily resolved concentration entity, cached only once the cast succeeds.
        /// </summary>
        private ConcPMEntity getConcEntity()
        {
            if(_zenlaToConcEntity == null)
            {
                _zenlaToConcEntity = AppManager.GetEntityManager(ConcEntityID) as ConcPMEntity;
            }
            return _zenlaToConcEntity;
        }
        public ConcPMEntity EntityConcentree
        {
            get => getConcEntity();
        }

        [Configurable(typeof(ConfigEntityInfo))]
        [SelectType(typeof(PackPMEntity))]
        [PropertyDisplayName("Сущность - упаковка")]
        [PropertyDescription("Источник - только ZenlaTo")]
        public int PackEntityID
        {
            get;
            set;
        }

        private PackPMEntity _zenlaToPackEntity = null;

        /// <summary>
        /// Lazily resolved pack entity, cached only once the cast succeeds.
        /// </summary>
        private PackPMEntity getPackEntity()
        {
            if(_zenlaToPackEntity == null)
            {
                _zenlaToPackEntity = AppManager.GetEntityManager(PackEntityID) as PackPMEntity;
            }
            return _zenlaToPackEntity;
        }
        public PackPMEntity EntityPack
        {
            get => getPackEntity();
        }

        [Configurable(typeof(ConfigEntityInfo))]
        [SelectType(typeof(FlankerPMEntity))]
        [PropertyDisplayName("Сущность - фланкеры")]
        [PropertyDescription("Источник - только ZenlaTo")]
        public int FlankerEntityID
        {
            get;
            set;
        }

        private FlankerPMEntity _zenlaToFlankerEntity = null;

        /// <summary>
        /// Lazily resolved flanker entity, exposed through the EnityFlanker property below.
        /// </summary>
        private FlankerPMEntity getFlankerEntity()
        {
            if(_zenlaToFlankerEntity == null)
            {
                _zenlaToFlankerEntity = AppManager.GetEntityManager(FlankerEntityID) as FlankerPMEntity;
            }
            return _zenlaToFlankerEntity;
        }
        public FlankerPMEntity EnityFlanker
        {
            get => getFlankerEntity();
        }

        [Configurable(typeof(ConfigDataTableController))]
        [PropertyDisplayName("Контроллер товаров")]
        [PropertyDescription("Контроллер товаров парфюмерной продукции")]
        public int LocalProductControllerID
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - код товара")]
        [PropertyDefaultValue("ProductID")]
        public string LocalProductIDField
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - название товара")]
        [PropertyDefaultValue("ProductName")]
        public string LocalProductNameField
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - объем товара")]
        [PropertyDefaultValue("Vol")]
        public string LocalProductVolumField
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - спецификация товара")]
        [PropertyDefaultValue("Spec")]
        public string LocalProductSpecifictionField
        {
            get;
            set;
        }

        /// <summary>
        /// getBrandsPM resolves this list. Many methods (FindBrand, fillJoiner, ResetDefineInfo and
        /// others) use BrandsPM without a null check, so this ID has to point to a
        /// BrandPMCollection.
        /// </summary>
        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(BrandPMCollection))]
        [PropertyDisplayName("Список брендов PM")]
        [PropertyDescription("Загружаемый один раз список брендов PM")]
        public int BrandsPMDataListID
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - код бренда в PM")]
        [PropertyDefaultValue("PMID")]
        public string PMBrandIDField
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.GetSingleField)]
        [PropertyDisplayName("Команда - проверка бренда PM")]
        [PropertyDescription("Команда проверки существования бренда в локальной базе по коду в PM или названию")]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int CheckExistsPMBrandCommandID
        {
            get;
            set;
        }

        /// <summary>
        /// CreateLinePMCollection asks AppManager for this controller and then sets its BrandPMID
        /// to the requested brand.
        /// </summary>
        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(LinesPMQueryCollection))]
        [PropertyDisplayName("Список линий в бренде PM")]
        [PropertyDescription("Создаваемый по запросу контроллер линий для формирования представления")]
        public int LinesPMDataListID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(LinesPMHolderCollection))]
        [PropertyDisplayName("Список линий PM общий")]
        [PropertyDescription("Контроллер линий созаваемый при запуске (ленивая загрузка) для менеджера сущности линии.")]
        public int LinesPMHolderDataListID
        {
            get;
            set;
        }

        [Configurable]
        [PropertyDisplayName("Поле - код аромата в PM")]
        [PropertyDefaultValue("LinePMID")]
        public string PMLineIDField
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.GetSingleField)]
        [PropertyDisplayName("Команда - проверка аромата PM")]
        [PropertyDescription("Команда проверки существования аромата в локальной базе по коду в PM")]
        [ConfigOptional]
        [ConfigDisposable(0)]      
        public int CheckExistsPMLineCommandID
        {
            get;
            set;
        }

        /// <summary>
        /// GendersPM, ConcentreesPM, PacksPM and FlankersPM are resolved from these IDs in the same
        /// lazy, uncached-on-null way as BrandsPM.
        /// </summary>
        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(GenderPMCollection))]
        [PropertyDisplayName("Список полов PM")]
        [PropertyDescription("Предопределенный список полов PM. Требуется для синхронизации локального гендерного справочника")]
        public int GenderPMDataListID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(ConcPMCollection))]
        [PropertyDisplayName("Список концентраций PM")]
        [PropertyDescription("Список предопределенных концентраций")]
        public int ConcentreesPMDataListID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(PackPMCollection))]
        [PropertyDisplayName("Список упаковок PM")]
        [PropertyDescription("Списрк предопределенных упаковок")]
        public int PacksPMDataListID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigDataListController))]
        [SelectType(typeof(FlankerPMCollection))]
        [PropertyDisplayName("Список фланкеров PM")]
        [PropertyDescription("Списрк предопределенных слов - фланкеров ароматов")]
        public int FlankerPMDataListID
        {
            get;
            set;
        }

        /// <summary>
        /// Whitelist of package volumes accepted by IsValidVolume. It stays empty until
        /// RunStartWorkMethods calls fillValidVolumesList, so before that every volume check
        /// returns false.
        /// </summary>
        private List<decimal> _validVolumes = new List<decimal>();
        /// <summary>
        /// Clears the list before adding, so running the start methods again does not create
        /// duplicates. Values run from 0.3 up to 500 in uneven steps, and only these exact values
        /// pass IsValidVolume.
        /// </summary>
        private void fillValidVolumesList()
        {
            _validVolumes.Clear();
            _validVolumes.Add(0.3m);
            _validVolumes.Add(0.4m);
            _validVolumes.Add(0.5m);
            _validVolumes.Add(0.6m);
            _validVolumes.Add(0.7m);
            _validVolumes.Add(0.8m);
            _validVolumes.Add(0.9m);
            _validVolumes.Add(1.0m);
            _validVolumes.Add(1.1m);
            _validVolumes.Add(1.2m);
            _validVolumes.Add(1.3m);
            _validVolumes.Add(1.4m);
            _validVolumes.Add(1.5m);
            _validVolumes.Add(1.6m);
            _validVolumes.Add(1.7m);
            _validVolumes.Add(1.8m);
            _validVolumes.Add(1.9m);
            _validVolumes.Add(2.0m);
            _validVolumes.Add(2.5m);
            _validVolumes.Add(3.0m);
            _validVolumes.Add(3.5m);
            _validVolumes.Add(4.0m);
            _validVolumes.Add(4.5m);
            _validVolumes.Add(5.0m);
            _validVolumes.Add(6.0m);
            _validVolumes.Add(7.0m);
            _validVolumes.Add(7.5m);
            _validVolumes.Add(10);
            _validVolumes.Add(12);
            _validVolumes.Add(12.5m);
            _validVolumes.Add(15);
            _validVolumes.Add(20);
            _validVolumes.Add(25);
            _validVolumes.Add(30);
            _validVolumes.Add(35);
            _validVolumes.Add(40);
            _validVolumes.Add(45);
            _validVolumes.Add(50);
            _validVolumes.Add(65);
            _validVolumes.Add(70);
            _validVolumes.Add(75);
            _validVolumes.Add(80);
            _validVolumes.Add(90);
            _validVolumes.Add(100);
            _validVolumes.Add(120);
            _validVolumes.Add(125);
            _validVolumes.Add(150);
            _validVolumes.Add(200);
            _validVolumes.Add(250);
            _validVolumes.Add(300);
            _validVolumes.Add(500);
        }

        /// <summary>
        /// List.Contains uses decimal.Equals, which compares value and not scale, so 1m matches the
        /// stored 1.0m and 10.00m matches 10.
        /// </summary>
        public bool IsValidVolume(decimal value)
        {
            return _validVolumes.Contains(value);
        }

        /// <summary>
        /// Parses through ValueUtils.ValueAsDecimal with a fallback of zero, so unparsable text
        /// becomes 0 and fails the `&lt;= 0` test. For example, "100" gives 100, which is in the
        /// list, so the result is true; "110" parses but is not listed, so the result is false.
        /// </summary>
        public bool IsValidVolume(string lexem)
        {
            decimal result = GingerCore.ValueUtils.ValueAsDecimal(lexem, decimal.Zero);
            if(result <= 0)
            {
                return false;
            }
            return _validVolumes.Contains(result);
        }


        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDisplayName("Перевод кодов брендов")]
        [PropertyDescription("Команда запроса массива с двумя полями. Первое - поле кода прайс мастера, второе - локальный код")]
        public int BrandPMIDTranslateCommandID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDisplayName("Перевод кодов линий")]
        [PropertyDescription("Команда запроса массива с двумя полями. Первое - поле кода прайс мастера, второе - локальный код")]
        public int LinePMIDTranslateCommandID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDisplayName("Перевод кодов гендера")]
        [PropertyDescription("Команда запроса массива с двумя полями. Первое - поле кода прайс мастера, второе - локальный код")]
        public int GenderPMIDTranslateCommandID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDisplayName("Перевод кодов концентраций")]
        [PropertyDescription("Команда запроса массива с двумя полями. Первое - поле кода прайс мастера, второе - локальный код")]
        public int ConcentreePMIDTranslateCommandID
        {
            get;
            set;
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.get)]
        [PropertyDisplayName("Перевод кодов упаковок")]
        [PropertyDescription("Команда запроса массива с двумя полями. Первое - поле кода прайс мастера, второе - локальный код")]
        public int PackPMIDTranslateCommandID
        {
            get;
            set;
        }

        /// <summary>
        /// One translator per dictionary kind, each mapping remote PM codes to local keys.
        /// GetLocalID reads them; they remain empty when their loader gave up with a warning.
        /// </summary>
        private PMIDTranslator _brandTranslator = new PMIDTranslator();
        private PMIDTranslator _lineTranslator = new PMIDTranslator();
        private PMIDTranslator _genderTranslator = new PMIDTranslator();
        private PMIDTranslator _concTranslator = new PMIDTranslator();
        private PMIDTranslator _packTranslator = new PMIDTranslator();

        /// <summary>
        /// Fills a translator from a reader command. The reader is closed and disposed only when
        /// ExecuteReader reports success; on failure the translator is left as it was.
        /// </summary>
        private void loadPMIDTranslator(int commandID, PMIDTranslator translator)
        {
            IDataReader reader;
            if (AppManager.ExecuteReader(out reader, commandID, new GingerContext()))
            {
                translator.Load(reader);
                reader.Close();
                reader.Dispose();
            }
        }

        /// <summary>
        /// Loads the brand translator from the local brands table. A missing controller or a
        /// missing PM column produces a warning and an early return, so the start sequence goes on
        /// with an empty translator instead of failing.
        /// </summary>
        private void loadPMIDTranslatorBrand()
        {
            IDataTableController brandsController = AppManager.GetDataController(LocalBrandController) as IDataTableController;

            if(brandsController == null)
            {
                AppManager.SendMessage("Локальная таблица брендов не найдена. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            if(!brandsController.DataFields.Contains(LocalBrandPMField))
            {
                AppManager.SendMessage("Поле" + LocalBrandPMField + " не найдено в таблице брендов. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }

            _brandTranslator.Load(brandsController, LocalBrandPMField);
        }

        /// <summary>
        /// Same checks and outcome as the brand loader, using the aromat table and
        /// LocalAromaPMField.
        /// </summary>
        private void loadPMIDTranslatorAromat()
        {
            IDataTableController aromatController = AppManager.GetDataController(LocalAromatController) as IDataTableController;

            if(aromatController == null)
            {
                AppManager.SendMessage("Локальная таблица ароматов не найдена. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            if(!aromatController.DataFields.Contains(LocalAromaPMField))
            {
                AppManager.SendMessage("Поле" + LocalAromaPMField + " не найдено в таблице ароматов. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }

            _lineTranslator.Load(aromatController, LocalAromaPMField);
        }

        /// <summary>
        /// Same checks and outcome, using the gender table and LocalSexPMField.
        /// </summary>
        private void loadPMIDTranslatorSex()
        {
            IDataTableController sexController = AppManager.GetDataController(LocalSexController) as IDataTableController;

            if(sexController == null)
            {
                AppManager.SendMessage("Локальная  гендерная таблица  не найдена. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            if(!sexController.DataFields.Contains(LocalSexPMField))
            {
                AppManager.SendMessage("Поле" + LocalSexPMField + " не найдено в гендерной таблице. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }

            _genderTranslator.Load(sexController, LocalSexPMField);
        }

        /// <summary>
        /// Same checks and outcome, using the product type (concentration) table and
        /// LocalProductTypePMField.
        /// </summary>
        private void loadPMIDTranslatorProductType()
        {
            IDataTableController productTypeController = AppManager.GetDataController(LocalProductTypeController) as IDataTableController;
            if(productTypeController == null)
            {
                AppManager.SendMessage("Локальная таблица типов (концентраций) не найдена. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            if(!productTypeController.DataFields.Contains(LocalProductTypePMField))
            {
                AppManager.SendMessage("Поле" + LocalProductTypePMField + " не найдено в таблице типов (концентраций). Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            _concTranslator.Load(productTypeController, LocalProductTypePMField);
        }

        /// <summary>
        /// Same checks and outcome, using the pack table and LocalPackPMField.
        /// </summary>
        private void loadPMIDTranslatorPack()
        {
            IDataTableController packgController = AppManager.GetDataController(LocalPackController) as IDataTableController;

            if(packgController == null)
            {
                AppManager.SendMessage("Локальная таблица упаковок не найдена. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            if(!packgController.DataFields.Contains(LocalPackPMField))
            {
                AppManager.SendMessage("Поле" + LocalPackPMField + " не найдено в таблице упаковок. Компонент 'Парфюмерный каталог' может работать с ошибками", MessageLevel.Warning);
                return;
            }
            _packTranslator.Load(packgController, LocalPackPMField);
        }

        /// <summary>
        /// The five loads are independent; a failure in one only logs a warning and does not stop
        /// the others.
        /// </summary>
        private void loadPMIDTranslatorsAll()
        {
            loadPMIDTranslatorBrand();
            loadPMIDTranslatorAromat();
            loadPMIDTranslatorSex();
            loadPMIDTranslatorProductType();
            loadPMIDTranslatorPack();
        }

        /// <summary>
        /// Chooses a translator by item type. Types without a translator here, such as flanker or
        /// unkown, give -1. What a translator returns for an unknown code depends on
        /// PMIDTranslator.GetLocalID.
        /// </summary>
        public int GetLocalID(int pmid, ZenlaToItemType tp)
        {
            if (tp == ZenlaToItemType.brand)
            {
                return _brandTranslator.GetLocalID(pmid);
            }
            if (tp == ZenlaToItemType.line)
            {
                return _lineTranslator.GetLocalID(pmid);
            }
            if (tp == ZenlaToItemType.gender)
            {
                return _genderTranslator.GetLocalID(pmid);
            }
            if (tp == ZenlaToItemType.conc)
            {
                return _concTranslator.GetLocalID(pmid);
            }
            if (tp == ZenlaToItemType.pack)
            {
                return _packTranslator.GetLocalID(pmid);
            }
            return -1;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for values outside the int range. That is
        /// caught and turned into -1, so for example 3000000000 gives -1 instead of a wrapped key.
        /// </summary>
        public int GetLocalID(long pmid, ZenlaToItemType tp)
        {
            int localPMID;
            try
            {
                localPMID = Convert.ToInt32(pmid);
            }
            catch (OverflowException)
            {
                return -1;
            }
            return GetLocalID(localPMID, tp);
        }

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.GetSingleField)]
        public int CheckLocalExistsBrandPM
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Set only in SetAppManager. It stays null if that call failed, and then every remote call
        /// (GetZenlaTo*, Append*, Reset*) fails on a null PMService.
        /// </summary>
        private MobilePMService _pmService = null;
        public MobilePMService PMService
        {
            get
            {
                return _pmService;
            }
        }

        /// <summary>
        /// Resolved lazily from OfferSeviceID on first access of OfferService; PostOffersIdents,
        /// SelectOffersByLine and the SelectByTemplate methods depend on it.
        /// </summary>
        private IOfferService _offerService = null;
        public IOfferService OfferService
        {
            get
            {
                return getOfferService();
            }
        }

        private ProductService _productService = null;
        public ProductService ProductService
        {
            get
            {
                return getProductService();
            }
        }

        private IDataTableController _products = null;
        public IDataTableController ProductsController
        {
            get
            {
                return _products;
            }
        }

        /// <summary>
        /// Returns whatever controller AppManager supplies for LinesPMDataListID, with BrandPMID
        /// set to the given brand. It returns null when that ID does not resolve to a
        /// LinesPMQueryCollection.
        /// </summary>
        public LinesPMQueryCollection CreateLinePMCollection(int brandPMID)
        {
            LinesPMQueryCollection result = AppManager.GetDataController(LinesPMDataListID) as LinesPMQueryCollection;
            if (result != null)
            {
                result.BrandPMID = brandPMID;
            }
            return result;
        }

        private ConfigService _config = null;


        /// <summary>
        /// Gives 0 until SetAppManager has stored a valid ConfigService; GetDescription and
        /// GetDisplayName likewise fall back to empty strings.
        /// </summary>
        public int ConfigID
        {
            get
            {
                return _config?.ID ?? 0;
            }
        }

        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Dispose only calls Release, whose body is empty, so cached adapters, entities and
        /// collections are not released here.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public void Release()
        {

        }

        public void RunEndWorkMethods()
        {

        }

        /// <summary>
        /// The order matters: the volume whitelist and the translators are filled before the offer
        /// idents are loaded, and the entities check their local data last. Each entity may be null
        /// when it is not configured, and the null-conditional call skips it.
        /// </summary>
        public void RunStartWorkMethods()
        {
            fillValidVolumesList();
            loadPMIDTranslatorsAll();
            LoadOfferIdents();
            foreach (IParfumServiceEntity entity in new IParfumServiceEntity[] { EntityBrand, EntityAromat, EntityGender, EntityConcentree, EntityPack, EnityFlanker })
            {
                entity?.CheckLocalData();
            }
        }

        public void LoadRequiedData()
        {
        }

        #region ZenlaTo

        /// <summary>
        /// Cache for the brands dictionary, resolved once from BrandsPMDataListID. RestartBrands
        /// reloads its contents in place instead of replacing the object.
        /// </summary>
        private BrandPMCollection _brandsPM = null;
        public BrandPMCollection BrandsPM
        {
            get
            {
                return getBrandsPM();
            }
        }

        private BrandPMCollection getBrandsPM()
        {
            if(_brandsPM == null)
            {
                _brandsPM = AppManager.GetDataController(BrandsPMDataListID) as BrandPMCollection;
            }
            return _brandsPM;
        }

        private GenderPMCollection _gendersPM = null;
        public GenderPMCollection GendersPM
        {
            get
            {
                return getGendersPM();
            }
        }

        private GenderPMCollection getGendersPM()
        {
            if(_gendersPM == null)
            {
                _gendersPM = AppManager.GetDataController(GenderPMDataListID) as GenderPMCollection;
            }
            return _gendersPM;
        }

        private ConcPMCollection _concentreesPM = null;
        public ConcPMCollection ConcentreesPM
        {
            get
            {
                return getConcentreesPM();
            }
        }

        private ConcPMCollection getConcentreesPM()
        {
            if(_concentreesPM == null)
            {
                _concentreesPM = AppManager.GetDataController(ConcentreesPMDataListID) as ConcPMCollection;
            }
            return _concentreesPM;
        }

        /// <summary>
        /// Bare unit tokens that LexemIsMeasure accepts. The set is built on first use and compares
        /// case-insensitively under the current culture, so "ML" and "Мл." match too.
        /// </summary>
        private HashSet<string> _measuresHash = null;

        public HashSet<string> Measures
        {
            get => getMeasures();
        }

        private HashSet<string> getMeasures()
        {
            if(_measuresHash == null)
            {
                _measuresHash = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                _measuresHash.Add("ml");
                _measuresHash.Add("ml.");
                _measuresHash.Add("мл");
                _measuresHash.Add("мл.");
            }
            return _measuresHash;
        }

        private PackPMCollection _packsPM = null;
        public PackPMCollection PacksPM
        {
            get
            {
                return getPacksPM();
            }
        }
        
        /// <summary>
        /// Lazily resolved pack dictionary. LexemIsPack, DetectLocalPackID and
        /// LexemsWithoutPackAndVolume depend on its IndexNames and Joiner.
        /// </summary>
        private PackPMCollection getPacksPM()
        {
            if(_packsPM == null)
            {
                _packsPM = AppManager.GetDataController(PacksPMDataListID) as PackPMCollection;
            }
            return _packsPM;
        }

        private FlankerPMCollection _flankersPM = null;

        public FlankerPMCollection FlankersPM
        {
            get => getFlankersPM();
        }

        private FlankerPMCollection getFlankersPM()
        {
            if(_flankersPM == null)
            {
                _flankersPM = AppManager.GetDataController(FlankerPMDataListID) as FlankerPMCollection;
            }
            return _flankersPM;
        }

        /// <summary>
        /// Cached after the first non-null result; it stays null if OfferSeviceID does not resolve
        /// to an IOfferService.
        /// </summary>
        private IOfferService getOfferService()
        {
            if(_offerService == null)
            {
                _offerService = AppManager.GetService(OfferSeviceID) as IOfferService;
            }
            return _offerService;
        }

        /// <summary>
        /// The null-conditional calls mean that, when AppManager is not set yet, the result is null
        /// and nothing is cached, so a later call tries again.
        /// </summary>
        private ProductService getProductService()
        {
            if(_productService == null)
            {
                if (ProductServiceID == 0)
                {
                    _productService = AppManager?.GetService(typeof(ProductService)) as ProductService;
                }
                else
                {
                    _productService = AppManager?.GetService(ProductServiceID) as ProductService;
                }
            }
            return _productService;
        }

        /// <summary>
        /// Joiner shared by GetLexems and Split; it merges adjacent tokens back into known
        /// multi-word names.
        /// </summary>
        private LexemJoinManager _lexemJoiner = null;

        public RaltaTec.ZenlaToCore.LexemJoinManager LexemJoiner
        {
            get
            {
                return getLexemJoiner();
            }
        }

        /// <summary>
        /// Built once on first use. fillJoiner runs then and makes a remote phrase request, so the
        /// first GetLexems call can be slow or log a warning. The Restart* methods do not rebuild
        /// the joiner, so names added later are not joined until a new service instance is created.
        /// </summary>
        private LexemJoinManager getLexemJoiner()
        {
            if (_lexemJoiner == null)
            {
                _lexemJoiner = new LexemJoinManager();               
                fillJoiner(_lexemJoiner);
            }
            return _lexemJoiner;
        }

        /// <summary>
        /// Capitalizes the first character and lowercases the rest, but only when the first
        /// character is a letter. For example, "hELLO" becomes "Hello", while "5ml" and "" come
        /// back unchanged.
        /// </summary>
        private string firstLetterUpper(string source)
        {
            if (source.Length == 0)
            {
                return source;
            }
            if (!char.IsLetter(source[0]))
            {
                return source;
            }
            return char.ToUpper(source[0]) + source.Substring(1).ToLower();
        }

        /// <summary>
        /// Splitting with RemoveEmptyEntries and joining with single spaces also collapses extra
        /// whitespace, so "  eau  de " becomes "Eau De".
        /// </summary>
        private string firstLetterInWordsToUpper(string source)
        {
            string[] words = source.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words.Select(firstLetterUpper));
        }

        /// <summary>
        /// Clears the gender dictionary and loads it again. GendersPM must resolve, or this throws;
        /// the joiner built from the old data is left as it is.
        /// </summary>
        [ConfigurableMethod("Перезапуск гендерного словаря")]
        public void RestartGender()
        {
            GendersPM.Clear();
            GendersPM.LoadData();
        }

        [ConfigurableMethod("Перезапуск словаря брендов")]
        public void RestartBrands()
        {
            BrandsPM.Clear();
            BrandsPM.LoadData();
        }

        [ConfigurableMethod("Перезапуск словаря типов (концентраций)")]
        public void RestartConcentrees()
        {
            ConcentreesPM.Clear();
            ConcentreesPM.LoadData();
        }

        [ConfigurableMethod("Перезапуск словаря форм-факторов (упаковок)")]
        public void RestartPacks()
        {
            PacksPM.Clear();
            PacksPM.LoadData();
        }

        [ConfigurableMethod("Перезапуск словаря фланкеров")]
        public void RestartFlankers()
        {
            FlankersPM.Clear();
            FlankersPM.LoadData();
        }

        /// <summary>
        /// Must be called before anything else. AppManager is assigned even when null, and the
        /// method returns false in that case. A config that is not a ConfigService is reported as a
        /// configuration error. Only after the extended properties are applied does it look up the
        /// required MobilePMService.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if(AppManager == null)
            {
                return false;
            }
            _config = (config as ConfigService);
            if(_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            // Copies the stored values of every [Configurable] property onto this instance; all ID
            // and field-name properties get their values here.
            _config.GetExtendedConfigProperties().Apply(this);

            // MobilePMService is found by type and not by a configured ID. Without it the service
            // reports a critical message and returns false.
            _pmService = AppManager.GetService(typeof(MobilePMService)) as MobilePMService;
            if(_pmService == null)
            {
                AppManager.SendMessage("Не найден сервис ZenlaTo Online", GetDisplayName(), MessageLevel.Critical);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty array, so configuration testing reports no results for this service.
        /// </summary>
        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            return new ConfigTestingResult[0];
        }

        /// <summary>
        /// Converts a remote brand ID into a local key using EntityBrand.ExternalKeys, but only
        /// when the entity is set to use local IDs. It returns false with result -1 when the key is
        /// missing or its value does not convert to int. EntityBrand must not be null here.
        /// </summary>
        public bool TryGetLocalBrandIDByZenlaToID(long pmid, out int result)
        {
            result = -1;
            if (EntityBrand.UseLocalID && EntityBrand.ExternalKeys.ContainsKey(pmid))
            {
                int localKey;
                if (ValueUtils.TryObjectToInt(EntityBrand.ExternalKeys[pmid], out localKey))
                {
                    result = localKey;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reverse lookup: finds the local row by primary key and reads its PM code column.
        /// DataRowCollection.Find requires the table to have a primary key, and it returns null
        /// when there is no match, which gives false.
        /// </summary>
        public bool TryGetZenlaToIDByLocalID(object brandID, out int result)
        {
            result = -1;
            if (EntityBrand.UseDBController)
            {
                DataRow row = EntityBrand.DataBaseController.Table.Rows.Find(brandID);
                if (row != null)
                {
                    int pmid;
                    if (ValueUtils.TryObjectToInt(row[EntityBrand.DataBaseFieldName], out pmid))
                    {
                        result = pmid;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Numeric gender code passed as the gender parameter when appending a line: female is 1,
        /// male is 2, and anything else is 0.
        /// </summary>
        public int GetSexID(LinePM line)
        {
            switch (line.sex)
            {
                case Female:
                    return 1;
                case Male:
                    return 2;
                default:
                    return 0;
            }
        }

        public string GetSexName(LinePM line)
        {
            switch (line.sex)
            {
                case Female:
                    return Female;
                case Male:                  
                    return Male;
                default:
                    return Unisex;
            }
        }

        /// <summary>
        /// Appends a remote brand to the local table through EntityBrand.AppendMissingCommandID. It
        /// refuses, with newKey -1, when the brand already exists (a popup warning is shown) or
        /// when runtime appends are turned off on the entity.
        /// </summary>
        public bool AppendBrandPMToLocal(BrandPM brandPM, out int newKey)
        {
            newKey = -1;
            if (ExistsLocal(brandPM, true))
            {
                return false;
            }
            if (EntityBrand.UseRuntimeAppend == false)
            {
                return false;
            }
            GingerContext context = new GingerContext();
            // AddNotEmpty is used for all three values, so a blank name, id or link is simply left
            // out of the command parameters.
            context.AddNotEmpty(EntityBrand.DataBaseLocalNameFieldName, brandPM.name);
            context.AddNotEmpty(EntityBrand.DataBaseFieldName, brandPM.id);
            context.AddNotEmpty(EntityBrand.DataBaseOriginalLinkFieldName, brandPM.originalLink);
            object newID;
            // The command returns the new key as a scalar. It is first made known to the cached
            // table controller through InsureKey, and then converted to int with -1 as the
            // fallback.
            if (AppManager.ExecuteScalar(EntityBrand.AppendMissingCommandID, context, out newID))
            {
                EntityBrand.DataBaseController.InsureKey(newID);
                newKey = ValueUtils.ValueAsInteger(newID, -1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like AppendBrandPMToLocal, but for a line. The remote ID and name are always added, even
        /// when empty, while gender, year and link are optional.
        /// </summary>
        public bool AppendLinePMToLocal(LinePM linePM, out int newKey)
        {
            newKey = -1;
            if (ExistsLocal(linePM, true))
            {
                return false;
            }
            if (EntityAromat.UseRuntimeAppend == false)
            {
                return false;
            }
            GingerContext context = new GingerContext();
            context.Add(EntityAromat.DataBaseFieldName, linePM.id);
            context.Add(EntityAromat.DataBaseLocalNameFieldName, linePM.name);
            context.AddNotEmpty(EntityAromat.DataBaseGenderIDFieldName, GetSexID(linePM));
            context.AddNotEmpty(EntityAromat.DataBaseYearFieldName, linePM.year);
            context.AddNotEmpty(EntityAromat.DataBaseLinkFieldName, linePM.link);
            // The local brand key is added only when the line's brand can be translated, and it
            // goes under EntityBrand.DataBaseFieldName, the same field name the brand entity uses
            // for its PM code.
            int localBrandID;
            if (TryGetLocalBrandIDByZenlaToID(linePM.Brand.id, out localBrandID))
            {
                context.AddNotEmpty(EntityBrand.DataBaseFieldName, localBrandID);
            }
            object newID;
            if (AppManager.ExecuteScalar(EntityAromat.AppendMissingCommandID, context, out newID))
            {
                EntityAromat.DataBaseController.InsureKey(newID);
                newKey = ValueUtils.ValueAsInteger(newID, -1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the brand is already stored locally. With no brand entity configured
        /// it also returns true, after reporting a configuration error, which stops
        /// AppendBrandPMToLocal from inserting.
        /// </summary>
        public bool ExistsLocal(BrandPM brandPM, bool showWarning = false)
        {
            if (EntityBrand == null)
            {
                AppManager.SendConfigurationError("Не указана сущность бренда PM в настройках сервиса парфюмерии.");
                return true;
            }
            // The configured check command takes precedence over scanning the table. Its scalar is
            // read as a count or key, where non-zero means the brand exists; if the command fails,
            // the brand is treated as not existing.
            if (AppManager.CheckCommandAvailable(EntityBrand.CheckExistsCommandID, false))
            {
                GingerContext context = new GingerContext();
                context.Add(EntityBrand.DataBaseFieldName, brandPM.id);
                context.Add(EntityBrand.DataBaseLocalNameFieldName, brandPM.name);
                object comResult;
                if (AppManager.ExecuteScalar(EntityBrand.CheckExistsCommandID, context, out comResult))
                {
                    if (ValueUtils.ValueAsInteger(comResult, 0) != 0)
                    {
                        if (showWarning)
                        {
                            AppManager.SendPopupMessage("Бренд с таким кодом PM или таким именем уже существует", GetDisplayName(), MessageLevel.Warning);
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }       
            // Fallback when the command is not available: scans the cached table rows, matching
            // either the PM code as a string or the name case-insensitively, and stops at the
            // first match.
            foreach (DataRow row in EntityBrand.DataBaseController.Table.Rows)
            {
                string localStringPMID = ValueUtils.ValueToString(row[EntityBrand.DataBaseFieldName]);
                if (localStringPMID.Equals(brandPM.id.ToString()))
                {
                    if (showWarning)
                    {
                        AppManager.SendPopupMessage("Бренд с таким кодом PM уже существует", GetDisplayName(), MessageLevel.Warning);
                    }
                    return true;
                }
                string localStringName = ValueUtils.ValueToString(row[EntityBrand.DataBaseLocalNameFieldName]);
                if (localStringName.Equals(brandPM.name, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (showWarning)
                    {
                        AppManager.SendPopupMessage("Бренд с таким именем уже существует", GetDisplayName(), MessageLevel.Warning);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same two-step check as for brands, but by PM code only, with no name comparison.
        /// EntityAromat is used without a null check.
        /// </summary>
        public bool ExistsLocal(LinePM linePM, bool showWarning = false)
        {         
            if (AppManager.CheckCommandAvailable(EntityAromat.CheckExistsCommandID, false))
            {
                object comResult;
                if (AppManager.ExecuteScalar(EntityAromat.CheckExistsCommandID, new GingerContext(EntityAromat.DataBaseFieldName, linePM.id), out comResult))
                {
                    if (ValueUtils.ValueAsInteger(comResult, 0) != 0)
                    {
                        if (showWarning)
                        {
                            AppManager.SendPopupMessage("Аромат с таким кодом PM уже существует", GetDisplayName(), MessageLevel.Warning);
                        }
                        return true;
                    }
                    return false;
                }

                return false;
            }      
            foreach (DataRow row in EntityAromat.DataBaseController.Table.Rows)
            {
                string localStringPMID = ValueUtils.ValueToString(row[EntityAromat.DataBaseFieldName]);
                if (localStringPMID.Equals(linePM.id.ToString()))
                {
                    if (showWarning)
                    {
                        AppManager.SendPopupMessage("Аромат с таким кодом PM уже существует", GetDisplayName(), MessageLevel.Warning);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks the brand up in the cached dictionary collection; the result depends on
        /// BrandPMCollection.Find, and no remote request is made here.
        /// </summary>
        public BrandPM FindBrand(long id)
        {
            return BrandsPM.Find(id);
        }

        /// <summary>
        /// Goes from a local brand key to the remote ID through the brand adapter that hangs off
        /// the aromat adapter, so the aromat adapter must be configured.
        /// </summary>
        public BrandPM FindBrandByLocalID(int localID)
        {
            return FindBrand(LocalAromatAdapter.BrandAdapter.GetZenlaToID(localID));
        }

        /// <summary>
        /// Returns the first brand, in collection order, whose filtering_name or any translation
        /// equals the name case-insensitively; blank input gives null immediately.
        /// </summary>
        public BrandPM FindBrandByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            foreach (BrandPM brand in BrandsPM)
            {
                if (brand.filtering_name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return brand;
                }
                foreach (string translation in brand.translations)
                {
                    if (translation.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return brand;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the lines already held by the cached brand, comparing ItemID; it returns
        /// null when the brand is not cached or has no such line.
        /// </summary>
        public LinePM FindLine(long brandID, long lineID)
        {
            BrandPM brand = FindBrand(brandID);
            if (brand != null)
            {
                foreach (LinePM line in brand.lines)
                {
                    if (line.ItemID == lineID)
                    {
                        return line;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Three lookups in a chain: local aromat to remote line ID, local aromat to local brand,
        /// and local brand to remote brand ID. Any result of 0 or less ends the chain with null
        /// before FindLine runs.
        /// </summary>
        public LinePM FindLineByLocalID(int localID)
        {
            int aromatid = LocalAromatAdapter.GetZenlaToID(localID);
            if (aromatid <= 0)
            {
                return null;
            }
            int localBrandID = LocalAromatAdapter.GetLocalBrandID(localID);
            if (localBrandID <= 0)
            {
                return null;
            }
            int brandPMID = LocalAromatAdapter.BrandAdapter.GetZenlaToID(localBrandID);
            if (brandPMID <= 0)
            {
                return null;
            }
            return FindLine(brandPMID, aromatid);
        }

        /// <summary>
        /// Compares the line's `line` text and its translations, not its `name`. The brand must not
        /// be null.
        /// </summary>
        public LinePM FindLineByName(BrandPM brand, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            foreach (LinePM line in brand.lines)
            {
                if (line.line.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return line;
                }
                foreach (string translation in line.translations)
                {
                    if (translation.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return line;
                    }
                }
            }

            return null;
        }

        public ConcPM FindConcentree(long id)
        {
            return ConcentreesPM.Find(id);
        }

        /// <summary>
        /// Turns a local product type key into the remote ID through LocalProductTypeAdapter, which
        /// must be configured.
        /// </summary>
        public ConcPM FindConcentreeByLocalID(int localID)
        {
            return FindConcentree(LocalProductTypeAdapter.GetZenlaToID(localID));
        }

        /// <summary>
        /// Same matching rule as FindBrandByName, but it compares ConcPM.name instead of
        /// filtering_name.
        /// </summary>
        public ConcPM FindConcentreeByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            foreach (ConcPM conc in ConcentreesPM)
            {
                if (conc.name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return conc;
                }
                foreach (string translation in conc.translations)
                {
                    if (translation.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return conc;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the full brand list. A failed request or JSON that will not parse is logged as a
        /// warning and gives an empty array, so callers always get something to enumerate and never
        /// an exception from this method.
        /// </summary>
        public IEnumerable<BrandPM> GetZenlaToBrands()
        {
            InfoApiZenlaToBrand request = new InfoApiZenlaToBrand(PMService);
            string response = string.Empty;
            IEnumerable<BrandPM> result;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<BrandPM>>(response);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    result = new BrandPM[0];
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return new BrandPM[0];
            }
            return result;
        }

        /// <summary>
        /// Same request-and-deserialize pattern as GetZenlaToBrands, applied to flankers.
        /// </summary>
        public IEnumerable<FlankerPM> GetZenlaToFlankers()
        {
            InfoApiZenlaToFlanker request = new InfoApiZenlaToFlanker(PMService);
            string response = string.Empty;
            IEnumerable<FlankerPM> result;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<FlankerPM>>(response);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    result = new FlankerPM[0];
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return new FlankerPM[0];
            }
            return result;
        }

        /// <summary>
        /// Prefers the lines of the cached brand. Only brands missing from the cache cause a remote
        /// request.
        /// </summary>
        public IEnumerable<LinePM> GetZenlaToLines(long brandID)
        {
            BrandPM brand = FindBrand(brandID);
            if (brand == null)
            {
                return GetZenlaToLinesList(brandID);
            }
            return brand.lines;
        }

        /// <summary>
        /// Returns a new list each time. Brand ID 0 returns an empty list without a request. Each
        /// fetched line gets BrandPMID set to the requested brand, because the response itself is
        /// not relied on to carry it. Any exception, including JSON errors, is logged and gives an
        /// empty list.
        /// </summary>
        public List<LinePM> GetZenlaToLinesList(long brandID)
        {
            if (brandID == 0)
            {
                return new List<LinePM>();
            }
            InfoApiZenlaToAromatByBrand request = new InfoApiZenlaToAromatByBrand(PMService);
            request.FragranticaBrandID = brandID;
            try
            {
                string response;
                if (!PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
                {
                    AppManager.SendPopupMessage(response, PMService.GetDisplayName(), MessageLevel.Warning);
                    return new List<LinePM>();
                }
                List<LinePM> result = JsonConvert.DeserializeObject<List<LinePM>>(response);
                foreach (LinePM line in result)
                {
                    line.BrandPMID = brandID;
                }
                return result;
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Warning);
                return new List<LinePM>();
            }
        }

        /// <summary>
        /// Wraps the fetched lines in a LinesPMQuery bound to this service. Non-positive brand IDs
        /// give an empty query without a request.
        /// </summary>
        public LinesPMQuery GetZenlaToLinesQueryResult(long brandID)
        {
            LinesPMQuery result = new LinesPMQuery(this);
            if (brandID <= 0)
            {
                return result;
            }
            result.AddRange(GetZenlaToLinesList(brandID));            
            return result;
        }

        /// <summary>
        /// Gender list, using the same failure handling as GetZenlaToBrands.
        /// </summary>
        public IEnumerable<GenderPM> GetZenlaToGenders()
        {
            InfoApiZenlaToGender request = new InfoApiZenlaToGender(PMService);
            string response = string.Empty;
            IEnumerable<GenderPM> result;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<GenderPM>>(response);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    result = new GenderPM[0];
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return new GenderPM[0];
            }
            return result;
        }

        /// <summary>
        /// Concentration list, using the same failure handling as GetZenlaToBrands.
        /// </summary>
        public IEnumerable<ConcPM> GetZenlaToConcentree()
        {
            InfoApiZenlaToConcentree request = new InfoApiZenlaToConcentree(PMService);
            string response = string.Empty;
            IEnumerable<ConcPM> result;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<ConcPM>>(response);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    result = new ConcPM[0];
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return new ConcPM[0];
            }
            return result;
        }

        /// <summary>
        /// Pack list, using the same failure handling as GetZenlaToBrands.
        /// </summary>
        public IEnumerable<PackPM> GetZenlaToPacks()
        {
            InfoApiZenlaToPack request = new InfoApiZenlaToPack(PMService);
            string response = string.Empty;
            IEnumerable<PackPM> result;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<PackPM>>(response);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    result = new PackPM[0];
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return new PackPM[0];
            }
            return result;
        }

        /// <summary>
        /// Phrase list, called only while the lexem joiner is being built.
        /// </summary>
        public IEnumerable<PhrasePM> GetZenlaToPhrases()
        {
            InfoApiZenlaToPhrase request = new InfoApiZenlaToPhrase(PMService);
            string response = string.Empty;
            IEnumerable<PhrasePM> result;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<PhrasePM>>(response);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    result = new PhrasePM[0];
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return new PhrasePM[0];
            }
            return result;
        }

        /// <summary>
        /// Registers every multi-word name the joiner should recognise: brand and concentration
        /// index keys, gender names with their translations, and remote phrases. Single words are
        /// skipped because they need no joining. A gender's translations are looked at only when
        /// the gender's own name contains a space.
        /// </summary>
        private void fillJoiner(LexemJoinManager joiner)
        {
            joiner.Clear();
            foreach (string brandName in BrandsPM.IndexNames.Keys)
            {
                if (brandName.Contains(' '))
                {
                    joiner.AppendSource(brandName);
                }
            }
            foreach (string concName in ConcentreesPM.IndexNames.Keys)
            {
                if (concName.Contains(' '))
                {
                    joiner.AppendSource(concName);
                }
            }
            foreach (GenderPM gender in GendersPM)
            {
                if (gender.name.Contains(' '))
                {
                    joiner.AppendSource(gender.name);
                    foreach (string translation in gender.translations)
                    {
                        if (translation.Contains(' '))
                        {
                            joiner.AppendSource(translation);
                        }
                    }
                }
            }
            foreach (PhrasePM item in GetZenlaToPhrases())
            {
                if (item.name.Contains(' '))
                {
                    joiner.AppendSource(item.name);
                }
            }
        }

        /// <summary>
        /// Accepts only digits with at most one '.' or ',' and a parsed value in the range (0,
        /// 500]. For example, "100" gives true with 100; "1.2.3" fails at the second separator;
        /// "750" parses but is over 500; "100ml" fails because 'm' is not a digit. An empty string
        /// reaches TryParse, which fails.
        /// </summary>
        private bool isVolume(string lexem, out decimal value)
        {
            value = 0;
            int pointCount = 0;
            for (int index = 0; index < lexem.Length; index++)
            {
                if (lexem[index].Equals('.') || lexem[index].Equals(','))
                {
                    if (pointCount == 1)
                    {
                        return false;
                    }
                    pointCount++;
                    continue;
                }
                if (char.IsDigit(lexem[index]) == false)
                {
                    return false;
                }
            }
            // Changes every dot to a comma before decimal.TryParse. Parsing uses the current
            // culture, so whether "12,5" reads as 12.5 depends on that culture's decimal
            // separator.
            lexem = lexem.Replace('.', ',');
            decimal parsed;
            if (decimal.TryParse(lexem, out parsed))
            {
                value = parsed;
            }
            else
            {
                return false;
            }
            if (value > 0 && value <= 500)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when the whole lexem is a key in the pack dictionary index. Multi-word packs match
        /// only after the pack joiner has merged them into one lexem.
        /// </summary>
        public bool LexemIsPack(string lexem)
        {
            return PacksPM.IndexNames.ContainsKey(lexem);
        }
        /// <summary>
        /// Checks only for a unit suffix with at least one character before it; the prefix is not
        /// checked for digits. For example, "100ml" and "50мл." pass, while "ml" alone fails the
        /// length test and is left for LexemIsMeasure.
        /// </summary>
        public bool LexemIsVolume(string lexem)
        {
            if (lexem.EndsWith("ml", StringComparison.CurrentCultureIgnoreCase) && lexem.Length > 2)
            {
                return true;
            }
            if (lexem.EndsWith("ml.", StringComparison.CurrentCultureIgnoreCase) && lexem.Length > 3)
            {
                return true;
            }
            if (lexem.EndsWith("мл", StringComparison.CurrentCultureIgnoreCase) && lexem.Length > 2)
            {
                return true;
            }
            if (lexem.EndsWith("мл.", StringComparison.CurrentCultureIgnoreCase) && lexem.Length > 3)
            {
                return true;
            }
            return false;
        }

        public bool LexemIsMeasure(string lexem)
        {
            return Measures.Contains(lexem);
        }

        /// <summary>
        /// Expects a digit at both ends and no letters in between. A whole number above 1900 is
        /// rejected, so "2019" gives false, while "100" and "12.5" give true. The loop stops at
        /// Length - 2, so it checks positions 1 through Length - 3. The lexem must not be empty,
        /// because lexem[0] is read first.
        /// </summary>
        public bool LexemIsVolumeNumeric(string lexem)
        {
            if (char.IsDigit(lexem[0]) == false)
            {
                return false;
            }
            if (char.IsDigit(lexem[lexem.Length - 1]) == false)
            {
                return false;
            }
            int dtCount = 0;
            int intValue;
            for (int index = 1; index < lexem.Length - 2; index++)
            {
                if (lexem[index] == '.' || lexem[index] == ',')
                {
                    if (dtCount == 0)
                    {
                        dtCount++;
                        continue;
                    }
                    return false;
                }
                if (char.IsLetter(lexem[index]))
                {
                    return false;
                }
            }
            if (int.TryParse(lexem, out intValue))
            {
                if (intValue > 1900)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Walks the lexems from the end and drops at most one pack, one volume and one standalone
        /// unit, keeping the rest in their original order. Example with P in the pack index:
        /// ["Aroma","100","ml","P"] drops P as the pack, "ml" as a measure and "100" as a numeric
        /// volume, leaving ["Aroma"].
        /// </summary>
        private string[] LexemsWithoutPackAndVolume(IEnumerable<string> sourceLexems)
        {
            List<string> lexems = new List<string>(sourceLexems);
            List<string> result = new List<string>(lexems.Count);
            bool packFind = false;
            bool volumeUnit = false;
            bool volumeFind = false;
            for (int index = lexems.Count - 1; index >= 0; index--)
            {
                if (packFind == false && LexemIsPack(lexems[index]))
                {
                    packFind = true;
                    continue;
                }
                // A lexem with the unit attached, such as "100ml", counts as both the volume and
                // its unit. It is skipped only when neither has been seen yet, so a separate "ml"
                // found earlier in the backward scan blocks this branch.
                if (volumeFind == false && volumeUnit == false && LexemIsVolume(lexems[index]))
                {
                    volumeFind = true;
                    volumeUnit = true;
                    continue;
                }
                if (volumeUnit == false && LexemIsMeasure(lexems[index]))
                {
                    volumeUnit = true;
                    continue;
                }
                if (volumeFind == false && LexemIsVolumeNumeric(lexems[index]))
                {
                    volumeFind = true;
                    volumeUnit = true;
                    continue;
                }
                result.Insert(0, lexems[index]);
            }
            return result.ToArray();
        }
        /// <summary>
        /// Removes double quotes and turns backticks into apostrophes, then splits on the shared
        /// tokenize delimiters. The pack joiner merges multi-word pack names before the removal
        /// pass, so a pack written as two words is removed as one lexem.
        /// </summary>
        public string[] LexemsWithoutPackAndVolume(string inputName)
        {
            StringBuilder nameConverted = new StringBuilder();
            for (int index = 0; index < inputName.Length; index++)
            {
                if (inputName[index] == '"')
                {
                    continue; // skip
                }
                if (inputName[index] == '`')
                {
                    nameConverted.Append('\'');
                    continue;
                }
                nameConverted.Append(inputName[index]);
            }
            string[] lexems = nameConverted.ToString().Split(StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries);
            
            return LexemsWithoutPackAndVolume(PacksPM.Joiner.Combine(lexems, false));
        }

        /// <summary>
        /// Tokenizes with StringUtils and merges multi-word names with the service's joiner. The
        /// first call builds the joiner, which includes a remote phrase request.
        /// </summary>
        public string[] GetLexems(string sourceName, bool leaveCombinated = false)
        {
            string[] convertedName = StringUtils.Tokenize(sourceName, StringUtils.TokenizeDelimeters());
            return LexemJoiner.Combine(convertedName, leaveCombinated);
        }

        /// <summary>
        /// Unlike LexemsWithoutPackAndVolume, this drops every pack and every unit-suffixed lexem,
        /// does not join multi-word names first, and keeps bare numbers and standalone units.
        /// </summary>
        public List<string> GetLexemsAromat(string sourceName)
        {
            string[] lexems = sourceName.Split(StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries);
            List<string> result = new List<string>();
            for (int index = 0; index < lexems.Length; index++)
            {
                if (!LexemIsPack(lexems[index]) && !LexemIsVolume(lexems[index])) 
                {
                    result.Add(lexems[index]);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the info object from scratch. Each dictionary adds its own lexems; then only
        /// the last volume-looking lexem is recorded, with its index in the joined lexem array.
        /// Lines are searched only when a brand was found, by loading that brand's lines into a new
        /// LinesPMQuery, which can mean a remote request.
        /// </summary>
        public void ResetDefineInfo(string sourceName, DefineInfo info)
        {
            info.SetEmpty();
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return;
            }

            BrandsPM.DetectInfo(info, sourceName);
            GendersPM.DetectInfo(info, sourceName);
            ConcentreesPM.DetectInfo(info, sourceName);
            PacksPM.DetectInfo(info, sourceName);

            string[] lexems = GetLexems(sourceName);
            // The loop runs backwards and breaks at the first hit, so in "Aroma 50 100" only "100"
            // at index 2 is recorded.
            for (int index = lexems.Length - 1; index >= 0; index--)
            {
                decimal volValue;
                if (isVolume(lexems[index], out volValue))
                {
                    info.VolumeLexems.Add(new DefineLexemInfo(lexems[index], index, volValue));
                    break;
                }
            }

            if (info.BrandID > 0)
            {
                LinesPMQuery q = new LinesPMQuery(this);
                q.Load(info.BrandID);
                q.DetectInfo(info, sourceName);
            }
        }

        /// <summary>
        /// Resets only the brand and line lexems. Gender and concentration are detected again only
        /// when nothing was found for them before, and volume and pack results stay as they were.
        /// </summary>
        public void ResetDefineInfoBrandAndLine(string sourceName, DefineInfo info)
        {
            info.BrandLexems.Clear();
            info.LineLexems.Clear();
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return;
            }
            BrandsPM.DetectInfo(info, sourceName);
            if (info.GenderLexems.Count == 0)
            {
                GendersPM.DetectInfo(info, sourceName);
            }
            if (info.ConcentreeLexems.Count == 0)
            {
                ConcentreesPM.DetectInfo(info, sourceName);
            }
            if (info.BrandID > 0)
            {
                LinesPMQuery q = new LinesPMQuery(this);
                q.Load(info.BrandID);
                q.DetectInfo(info, sourceName);
            }
        }
        /// <summary>
        /// Has no blank-input guard, so what happens with an empty or null name depends on
        /// BrandPMCollection.DetectInfo.
        /// </summary>
        public void ResetDefineInfoBrandOnly(string sourceName, DefineInfo info)
        {
            info.BrandLexems.Clear();
            info.LineLexems.Clear();
            BrandsPM.DetectInfo(info, sourceName);
        }

        /// <summary>
        /// Same as ResetDefineInfo without the line search; the method returns as soon as the last
        /// volume lexem is recorded.
        /// </summary>
        public void ResetDefineInfoExceptLine(string sourceName, DefineInfo info)
        {
            info.SetEmpty();
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return;
            }

            BrandsPM.DetectInfo(info, sourceName);
            GendersPM.DetectInfo(info, sourceName);
            ConcentreesPM.DetectInfo(info, sourceName);
            PacksPM.DetectInfo(info, sourceName);

            string[] lexems = GetLexems(sourceName);
            for (int index = lexems.Length - 1; index >= 0; index--)
            {
                decimal volValue;
                if (isVolume(lexems[index], out volValue))
                {
                    info.VolumeLexems.Add(new DefineLexemInfo(lexems[index], index, volValue));
                    return;
                }
            }
        }

        /// <summary>
        /// Detects only concentration, pack and volume; brand, gender and line stay empty after
        /// SetEmpty.
        /// </summary>
        public void ResetDefineInfoSpecification(string sourceName, DefineInfo info)
        {
            info.SetEmpty();
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return;
            }

            ConcentreesPM.DetectInfo(info, sourceName);
            PacksPM.DetectInfo(info, sourceName);

            string[] lexems = GetLexems(sourceName);
            for (int index = lexems.Length - 1; index >= 0; index--)
            {
                decimal volValue;
                if (isVolume(lexems[index], out volValue))
                {
                    info.VolumeLexems.Add(new DefineLexemInfo(lexems[index], index, volValue));
                    return;
                }
            }
        }

        /// <summary>
        /// Every Append* and Delete* call that follows uses the same pattern. Blank text returns
        /// false with no request; otherwise the item is posted as JSON to the matching remote
        /// endpoint. The service's response text is shown as a popup on success and logged as a
        /// warning on failure. The local dictionary is not updated; ResetZenlaTo* reloads an item
        /// afterwards.
        /// </summary>
        public bool AppendSynonimBrandPM(long brandPMID, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(brandPMID, synonim);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendBrandSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        /// <summary>
        /// Posts an exception word for a brand, using the same success and failure handling as the
        /// synonym call.
        /// </summary>
        public bool AppendExceptionBrandPM(long brandPMID, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(brandPMID, exception);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendBrandException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        /// <summary>
        /// Line synonym; the ID is the line's remote ID.
        /// </summary>
        public bool AppendSynonimLinePM(long linePMID, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(linePMID, synonim);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendAromatSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendExceptionLinePM(long linePMID, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(linePMID, exception);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendAromatException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendSynonimGenderPM(long genderPMID, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(genderPMID, synonim);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendGenderSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendExceptionGenderPM(long genderPMID, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(genderPMID, exception);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendGenderException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendSynonimConcentreePM(long concPMID, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(concPMID, synonim);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendConcentreeSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendExceptionConcentreePM(long concPMID, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(concPMID, exception);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendConcentreeException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendSynonimPackPM(long packPMID, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(packPMID, synonim);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendPackSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendExceptionPackPM(long packPMID, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(packPMID, exception);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendPackException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendSynonimFlankerPM(long flankerPMID, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(flankerPMID, synonim);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendFlankerSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool AppendExceptionFlankerPM(long flankerPMID, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(flankerPMID, exception);
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToAppendFlankerException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        /// <summary>
        /// Dispatches on the runtime type of the item. An item of any other type returns false with
        /// no request.
        /// </summary>
        public bool AppendSynonim(IZenlaToGingerItem item, string synonim)
        {
            if (item is BrandPM)
            {
                return AppendSynonimBrandPM(item.ItemID, synonim);
            }
            if (item is LinePM)
            {
                return AppendSynonimLinePM(item.ItemID, synonim);
            }
            if (item is GenderPM)
            {
                return AppendSynonimGenderPM(item.ItemID, synonim);
            }
            if (item is ConcPM)
            {
                return AppendSynonimConcentreePM(item.ItemID, synonim);
            }
            if (item is PackPM)
            {
                return AppendSynonimPackPM(item.ItemID, synonim);
            }
            if(item is FlankerPM)
            {
                return AppendSynonimFlankerPM(item.ItemID, synonim);
            }
            return false;
        }

        /// <summary>
        /// Exception counterpart of AppendSynonim, with the same type order and the same false for
        /// unknown types.
        /// </summary>
        public bool AppendException(IZenlaToGingerItem item, string except)
        {
            if (item is BrandPM)
            {
                return AppendExceptionBrandPM(item.ItemID, except);
            }
            if (item is LinePM)
            {
                return AppendExceptionLinePM(item.ItemID, except);
            }
            if (item is GenderPM)
            {
                return AppendExceptionGenderPM(item.ItemID, except);
            }
            if (item is ConcPM)
            {
                return AppendExceptionConcentreePM(item.ItemID, except);
            }
            if (item is PackPM)
            {
                return AppendExceptionPackPM(item.ItemID, except);
            }
            if(item is FlankerPM)
            {
                return AppendExceptionFlankerPM(item.ItemID, except);
            }
            return false;
        }

        /// <summary>
        /// Unlike the type-specific appends, deletion uses a single endpoint, so the JSON carries
        /// elementReqID taken from DetectZenlaToType. For an unrecognised item that value is unkown
        /// and the field is left out.
        /// </summary>
        public bool DeleteSynonim(IZenlaToGingerItem zenlaToItem, string synonim)
        {
            if (string.IsNullOrWhiteSpace(synonim))
            {
                return false;
            }

            TranslationItem item = new TranslationItem(zenlaToItem.ItemID, synonim, DetectZenlaToType(zenlaToItem));
        
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToDeleteSynonim(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        public bool DeleteException(IZenlaToGingerItem zenlaToItem, string exception)
        {
            if (string.IsNullOrWhiteSpace(exception))
            {
                return false;
            }

            ExceptionItem item = new ExceptionItem(zenlaToItem.ItemID, exception, DetectZenlaToType(zenlaToItem));
            
            string response;
            if (PMService.ExecutePost(new InfoApiZenlaToDeleteException(PMService), item.ToJson(), out response))
            {
                AppManager.SendPopupMessage(response, GetDisplayName(), MessageLevel.Information);
                return true;
            }
            AppManager.SendMessage(response, GetDisplayName(), MessageLevel.Warning);
            return false;
        }

        /// <summary>
        /// Re-fetches one brand and copies its name, translations and exceptions into the existing
        /// object, so references held elsewhere see the new values. Then the brand index names are
        /// rebuilt. Returns false, with a warning logged, on request or parse failure.
        /// </summary>
        public bool ResetZenlaToBrand(BrandPM brand)
        {
            InfoApiZenlaToRegetParfumItem request = new InfoApiZenlaToRegetParfumItem(PMService, ZenlaToItemType.brand, brand.id);
            string response = string.Empty;
            BrandPM result;
            bool returnResult;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<BrandPM>(response);
                    brand.name = result.name;
                    brand.translations = result.translations;
                    brand.exceptions = result.exceptions;
                    BrandsPM.UpdateIndexNames(brand.id);
                    returnResult = true;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    returnResult = false;
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return returnResult;
        }

        /// <summary>
        /// Also copies `name`, but the line path calls no UpdateIndexNames, unlike the other kinds.
        /// </summary>
        public bool ResetZenlaToLine(LinePM line)
        {
            InfoApiZenlaToRegetParfumItem request = new InfoApiZenlaToRegetParfumItem(PMService, ZenlaToItemType.line, line.id);
            string response = string.Empty;
            LinePM result;
            bool returnResult;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<LinePM>(response);
                    line.line = result.line;                  
                    line.translations = result.translations;
                    line.exceptions = result.exceptions;
                    line.name = result.name;
                    returnResult = true;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    returnResult = false;
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return returnResult;
        }

        public bool ResetZenlaToGender(GenderPM gender)
        {
            InfoApiZenlaToRegetParfumItem request = new InfoApiZenlaToRegetParfumItem(PMService, ZenlaToItemType.gender, gender.id);
            string response = string.Empty;
            GenderPM result;
            bool returnResult;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<GenderPM>(response);
                    gender.name = result.name;
                    gender.translations = result.translations;
                    gender.exceptions = result.exceptions;
                    GendersPM.UpdateIndexNames(gender.id);
                    returnResult = true;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    returnResult = false;
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return returnResult;
        }

        /// <summary>
        /// Concentrations also copy floodType before the index is rebuilt.
        /// </summary>
        public bool ResetZenlaToConcentree(ConcPM conc)
        {
            InfoApiZenlaToRegetParfumItem request = new InfoApiZenlaToRegetParfumItem(PMService, ZenlaToItemType.conc, conc.id);
            string response = string.Empty;
            ConcPM result;
            bool returnResult;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<ConcPM>(response);
                    conc.name = result.name;
                    conc.translations = result.translations;
                    conc.floodType = result.floodType;
                    conc.exceptions = result.exceptions;
                    ConcentreesPM.UpdateIndexNames(conc.id);
                    returnResult = true;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    returnResult = false;
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return returnResult;
        }

        public bool ResetZenlaToPack(PackPM pack)
        {
            InfoApiZenlaToRegetParfumItem request = new InfoApiZenlaToRegetParfumItem(PMService, ZenlaToItemType.pack, pack.id);
            string response = string.Empty;
            PackPM result;
            bool returnResult;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<PackPM>(response);
                    pack.name = result.name;
                    pack.translations = result.translations;
                    pack.exceptions = result.exceptions;
                    PacksPM.UpdateIndexNames(pack.id);
                    returnResult = true;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    returnResult = false;
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return returnResult;
        }

        public bool ResetZenlaToFlanker(FlankerPM flanker)
        {
            InfoApiZenlaToRegetParfumItem request = new InfoApiZenlaToRegetParfumItem(PMService, ZenlaToItemType.flanker, flanker.id);
            string response = string.Empty;
            FlankerPM result;
            bool returnResult;

            if (PMService.ExecuteQueryString(request, MobilePMQueryMethod.get, out response))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<FlankerPM>(response);
                    flanker.name = result.name;
                    flanker.translations = result.translations;
                    flanker.exceptions = result.exceptions;
                    FlankersPM.UpdateIndexNames(flanker.id);
                    returnResult = true;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + e.Message, GetDisplayName(), MessageLevel.Warning);
                    returnResult = false;
                }
            }
            else
            {
                AppManager.SendMessage("API: " + request.DisplayName + ". Ошибка: " + response, GetDisplayName(), MessageLevel.Warning);
                return false;
            }
            return returnResult;
        }

        /// <summary>
        /// Type dispatch for the reload methods; the `is` test runs before the `as` cast, so the
        /// argument passed on is never null.
        /// </summary>
        public bool ResetZenlaToItem(IZenlaToGingerItem item)
        {
            if(item is BrandPM)
            {
                return ResetZenlaToBrand(item as BrandPM);
            }
            if (item is LinePM)
            {
                return ResetZenlaToLine(item as LinePM);
            }
            if (item is ConcPM)
            {
                return ResetZenlaToConcentree(item as ConcPM);
            }
            if (item is GenderPM)
            {
                return ResetZenlaToGender(item as GenderPM);
            }
            if (item is PackPM)
            {
                return ResetZenlaToPack(item as PackPM);
            }
            if (item is FlankerPM)
            {
                return ResetZenlaToFlanker(item as FlankerPM);
            }
            return false;
        }

        /// <summary>
        /// Static mapping from the runtime item class to the enum used by the remote API; any other
        /// class gives unkown.
        /// </summary>
        public static ZenlaToItemType DetectZenlaToType(IZenlaToGingerItem item)
        {            
            if(item is BrandPM)
            {
                return ZenlaToItemType.brand;
            }
            if (item is LinePM)
            {
                return ZenlaToItemType.line;
            }
            if (item is ConcPM)
            {
                return ZenlaToItemType.conc;
            }
            if (item is GenderPM)
            {
                return ZenlaToItemType.gender;
            }
            if (item is PackPM)
            {
                return ZenlaToItemType.pack;
            }
            if (item is FlankerPM)
            {
                return ZenlaToItemType.flanker;
            }
            return ZenlaToItemType.unkown;
        }

        /// <summary>
        /// Lookup for brand, concentration, gender and pack only; any other type, line and flanker
        /// included, returns null.
        /// </summary>
        public IZenlaToGingerItem GetZenlaToItem(ZenlaToItemType itemType, long id)
        {
            if(itemType == ZenlaToItemType.brand)
            {
                return BrandsPM.Find(id);
            }
            if (itemType == ZenlaToItemType.conc)
            {
                return ConcentreesPM.Find(id);
            }
            if (itemType == ZenlaToItemType.gender)
            {
                return GendersPM.Find(id);
            }
            if (itemType == ZenlaToItemType.pack)
            {
                return PacksPM.Find(id);
            }
            return null;
        }

        /// <summary>
        /// Exact lookup in the concentration index; how case is handled depends on the comparer of
        /// IndexNames.
        /// </summary>
        public bool TryGetLexemConcentree(string lexem, out ConcPM result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(lexem))
            {
                return false;
            }
            if(ConcentreesPM.IndexNames.ContainsKey(lexem))
            {
                result = ConcentreesPM.IndexNames[lexem];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins multi-word concentration names first, then returns the local key of the last
        /// matching lexem in the name, or -1 when none matches.
        /// </summary>
        public int DetectLocalTypeID(string inputName)
        {
            string[] lexems = StringUtils.Tokenize(inputName, StringUtils.TokenizeDelimeters());
            string[] combined = ConcentreesPM.Joiner.Combine(lexems, false);
            for (int index = combined.Length - 1; index >= 0; index--)
            {
                if (ConcentreesPM.IndexNames.ContainsKey(combined[index]))
                {
                    ConcPM conc = ConcentreesPM.IndexNames[combined[index]];
                    return LocalProductTypeAdapter.GetLocalID(conc);
                }
            }
            return -1;
        }

        /// <summary>
        /// Scans forward, unlike DetectLocalTypeID, so the first pack in the name wins; it returns
        /// 0, not -1, when no pack matches.
        /// </summary>
        public int DetectLocalPackID(string inputName)
        {
            string[] lexems = StringUtils.Tokenize(inputName, StringUtils.TokenizeDelimeters());
            foreach (string lexem in PacksPM.Joiner.Combine(lexems, false))
            {
                if (PacksPM.IndexNames.ContainsKey(lexem))
                {
                    PackPM pack = PacksPM.IndexNames[lexem];
                    return LocalPackAdapter.GetLocalID(pack);
                }
            }
            return 0;
        }

        /// <summary>
        /// The last volume-looking lexem wins, by the same rule as in ResetDefineInfo; 0 means no
        /// volume was found.
        /// </summary>
        public decimal DetectVolume(string inputName)
        {
            string[] lexems = GetLexems(inputName);
            for (int index = lexems.Length - 1; index >= 0; index--)
            {
                decimal volValue;
                if (isVolume(lexems[index], out volValue))
                {
                    return volValue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Overwrites only the parts that were detected in the name, and returns true if any field
        /// was set; a null ident gives false.
        /// </summary>
        public bool UpdateLocalIdentWithTypePackAndVolume(string inputName, ParfumServiceLocalIdent ident)
        {
            bool result = false;
            if (ident == null)
            {
                return result;
            }
            int typeID = DetectLocalTypeID(inputName);
            if (typeID >= 0)
            {
                ident.ProductTypeID = typeID;
                result = true;
            }
            int packID = DetectLocalPackID(inputName);
            if (packID >= 0)
            {
                ident.PackID = packID;
                result = true;
            }
            decimal vol = DetectVolume(inputName);
            if (vol > 0)
            {
                ident.Volume = vol;
                result = true;
            }
            return result;
        }

        private Dictionary<int, ParfumServiceLocalIdent> _offersIdents = new Dictionary<int, ParfumServiceLocalIdent>();

        /// <summary>
        /// Returns the cached ident or null and never queries the database; see GetOfferIdent for
        /// the refreshing variant.
        /// </summary>
        public ParfumServiceLocalIdent FindOfferIdent(IOfferRow row)
        {
            int rowID = row.GetRowID();
            if (_offersIdents.ContainsKey(rowID))
            {
                return _offersIdents[rowID];
            }
            return null;
        }

        /// <summary>
        /// Идентификация предложения; если ее нет - создается пустая
        /// </summary>
        public ParfumServiceLocalIdent GetIdentOfferCreateMissing(IOfferRow row)
        {
            ParfumServiceLocalIdent ident = FindOfferIdent(row);
            if (ident == null)
            {
                // The new ident is marked saved straight away, so HasUnsavedIdents ignores it
                // until the caller edits it.
                ident = new ParfumServiceLocalIdent().SetSaved();
                _offersIdents[row.GetRowID()] = ident;
            }
            return ident;
        }

        /// <summary>
        /// Есть измененные и не записанные идентификации предложений
        /// </summary>
        public bool HasUnsavedIdents()
        {
            // Edited means changed since the last SetSaved; one such ident is enough to return
            // true.
            foreach (ParfumServiceLocalIdent ident in _offersIdents.Values)
            {
                if (ident.IsEdited()) return true;
            }
            return false;
        }

        /// <summary>
        /// Записывает измененные идентификации предложений всех прайс-листов
        /// </summary>
        public void PostOffersIdents()
        {
            // Walks the rows of every offer document and posts only edited idents. Idents kept for
            // rows that no longer appear in any document are never posted, and a failed post
            // leaves the ident edited.
            foreach (IOfferDocument doc in OfferService.OfferDocuments)
            {
                foreach (IOfferRow row in doc.Rows)
                {
                    ParfumServiceLocalIdent ident = FindOfferIdent(row);
                    if (ident != null && ident.IsEdited())
                    {
                        PostOfferIdent(row, ident);
                    }
                }
            }
        }

        /// <summary>
        /// Дополняет линии бренда новыми линиями с сайта, возвращает число добавленных
        /// </summary>
        public int CheckNewZenlaToBrandLines(BrandPM brand)
        {
            // Casts brand.lines to List<LinePM>, which throws at run time if the collection is of
            // another type. New lines are appended in place, matched by id, and the count of
            // appended lines is returned.
            List<LinePM> lines = (List<LinePM>)brand.lines;
            int count = 0;
            foreach (LinePM line in GetZenlaToLinesList(brand.id))
            {
                if (!lines.Exists(l => l.id == line.id))
                {
                    lines.Add(line);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Always re-reads from the database when the row command is configured and returns the
        /// stored object. Otherwise it returns a new empty ident that is not put in the map, so
        /// edits to it are lost.
        /// </summary>
        public ParfumServiceLocalIdent GetOfferIdent(IOfferRow row)
        {
            if (LoadOfferIdentRowCommand > 0)
            {              
                if (RefreshOfferIdent(row))
                {
                    return _offersIdents[row.GetRowID()];
                }             
                return new ParfumServiceLocalIdent();
            }
            return new ParfumServiceLocalIdent();
        }

        /// <summary>
        /// Compares with ident.Equals on each row's cached ident, which may be null for rows never
        /// identified; ident itself must not be null.
        /// </summary>
        public IEnumerable<IOfferRow> FindOffersWithIdent(IEnumerable<IOfferDocument> docs, ParfumServiceLocalIdent ident)
        {
            List<IOfferRow> result = new List<IOfferRow>();
            foreach (IOfferDocument doc in docs)
            {
                foreach (IOfferRow row in doc.Rows)
                {
                    ParfumServiceLocalIdent lclIdent = FindOfferIdent(row);
                    if (ident.Equals(lclIdent))
                    {
                        result.Add(row);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the cheapest row among the matches. The strict comparison keeps the first row seen
        /// when prices are equal, so for prices 10, 8, 8 the first row priced 8 is returned.
        /// </summary>
        public IOfferRow BestOfferWithIdent(ParfumServiceLocalIdent ident, IEnumerable<IOfferDocument> docs)
        {
            List<IOfferRow> list = new List<IOfferRow>(FindOffersWithIdent(docs, ident));
            if (list.Count == 0)
            {
                return null;
            }
            IOfferRow result = null;
            foreach (IOfferRow row in list)
            {
                if (result == null)
                {
                    result = row;
                    continue;
                }
                if (result.Price > row.Price)
                {
                    result = row;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the single-row command with "RowID" and builds the ident from the five configured
        /// fields, where a missing field becomes 0. It replaces any unsaved in-memory edit for that
        /// row.
        /// </summary>
        public bool RefreshOfferIdent(IOfferRow row)
        {
            if (LoadOfferIdentRowCommand > 0)
            {
                GingerContext result = AppManager.ExecuteContext(LoadOfferIdentRowCommand, new GingerContext("RowID", row.GetRowID()));
                ParfumServiceLocalIdent ident = new ParfumServiceLocalIdent(
                    ValueUtils.ValueAsInteger(result.GetValueOrDBNull(FieldNameAromatID), 0),
                    ValueUtils.ValueAsInteger(result.GetValueOrDBNull(FieldNameProductTypeID), 0),
                    ValueUtils.ValueAsInteger(result.GetValueOrDBNull(FieldNamePackID), 0),
                    ValueUtils.ValueAsDecimal(result.GetValueOrDBNull(FieldNameVolume), decimal.Zero),
                    ValueUtils.ValueAsInteger(result.GetValueOrDBNull(FieldNameDetailID), 0)
                    );
                _offersIdents[row.GetRowID()] = ident.SetSaved();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends RowID, the five fields and the ident string in one command. Only after success is
        /// the ident stored in the map as saved; on failure the map keeps whatever it held before.
        /// </summary>
        public bool PostOfferIdent(IOfferRow row, ParfumServiceLocalIdent ident)
        {
            GingerContext context = new GingerContext();
            context.Add("RowID", row.GetRowID());
            context.Add(FieldNameAromatID, ident.AromatID);
            context.Add(FieldNameProductTypeID, ident.ProductTypeID);
            context.Add(FieldNamePackID, ident.PackID);
            context.Add(FieldNameVolume, ident.Volume);
            context.Add(FieldNameDetailID, ident.DetailID);
            context.Add(FieldNameParfumIdent, ident.ToString());
            
            bool execResult = AppManager.ExecuteCommand(UpdateOfferIdentCommand, context);
            if (execResult)
            {

                _offersIdents[row.GetRowID()] = ident.SetSaved();
            }
            return execResult;
        }

        /// <summary>
        /// Full reload: the map is cleared before the command check, so an unset command leaves it
        /// empty.
        /// </summary>
        public void LoadOfferIdents()
        {
            _offersIdents.Clear();
            if (LoadOfferIdentCommand <= 0)
            {
                return;
            }
            IDataReader reader = AppManager.ExecuteReader(LoadOfferIdentCommand, new GingerContext());
            if (reader != null)
            {
                // Column positions are looked up once by name. A negative index means the column
                // is missing, and that field keeps the default from the ParfumServiceLocalIdent
                // constructor.
                int rowIDIndex = DataUtils.IndexOfFieldInReader("RowID", reader);
                int aromatIDIndex = DataUtils.IndexOfFieldInReader(FieldNameAromatID, reader);
                int typeIDIndex = DataUtils.IndexOfFieldInReader(FieldNameProductTypeID, reader);
                int packIDIndex = DataUtils.IndexOfFieldInReader(FieldNamePackID, reader);
                int volIDIndex = DataUtils.IndexOfFieldInReader(FieldNameVolume, reader);
                int detailIDIndex = DataUtils.IndexOfFieldInReader(FieldNameDetailID, reader);
                while(reader.Read())
                {
                    // Without a RowID column no entry can be keyed, so every row is skipped and
                    // the map stays empty.
                    if(rowIDIndex >= 0)
                    {
                        ParfumServiceLocalIdent ident = new ParfumServiceLocalIdent();
                        if(aromatIDIndex >= 0)
                        {
                            ident.AromatID = reader.GetInt32(aromatIDIndex);
                        }
                        if(typeIDIndex >= 0)
                        {
                            ident.ProductTypeID = reader.GetInt32(typeIDIndex);
                        }
                        if (packIDIndex >= 0)
                        {
                            ident.PackID = reader.GetInt32(packIDIndex);
                        }
                        if (volIDIndex >= 0)
                        {
                            ident.Volume = reader.GetDecimal(volIDIndex);
                        }
                        if(detailIDIndex >= 0)
                        {
                            ident.DetailID = reader.GetInt32(detailIDIndex);
                        }

                        // A later row with the same RowID overwrites an earlier one; every entry
                        // is stored as saved.
                        _offersIdents[reader.GetInt32(rowIDIndex)] = ident.SetSaved();
                    }
                }
            }
        }
        /// <summary>
        /// Per-document variant: it does not clear the map, so entries for other documents survive,
        /// and rows of this document overwrite their earlier entries, including unsaved edits.
        /// </summary>
        public void LoadOfferIdents(IOfferDocument doc)
        {
            if (LoadOfferIdentDocumentCommand <= 0)
            {
                return;
            }
            IDataReader reader = AppManager.ExecuteReader(LoadOfferIdentDocumentCommand, new GingerContext("DocID", doc.DocumentID));
            if (reader != null)
            {
                int rowIDIndex = DataUtils.IndexOfFieldInReader("RowID", reader);
                int aromatIDIndex = DataUtils.IndexOfFieldInReader(FieldNameAromatID, reader);
                int typeIDIndex = DataUtils.IndexOfFieldInReader(FieldNameProductTypeID, reader);
                int packIDIndex = DataUtils.IndexOfFieldInReader(FieldNamePackID, reader);
                int volIDIndex = DataUtils.IndexOfFieldInReader(FieldNameVolume, reader);
                int detailIDIndex = DataUtils.IndexOfFieldInReader(FieldNameDetailID, reader);
                while (reader.Read())
                {
                    if (rowIDIndex >= 0)
                    {
                        ParfumServiceLocalIdent ident = new ParfumServiceLocalIdent();
                        if (aromatIDIndex >= 0)
                        {
                            ident.AromatID = reader.GetInt32(aromatIDIndex);
                        }
                        if (typeIDIndex >= 0)
                        {
                            ident.ProductTypeID = reader.GetInt32(typeIDIndex);
                        }
                        if (packIDIndex >= 0)
                        {
                            ident.PackID = reader.GetInt32(packIDIndex);
                        }
                        if (volIDIndex >= 0)
                        {
                            ident.Volume = reader.GetDecimal(volIDIndex);
                        }
                        if (detailIDIndex >= 0)
                        {
                            ident.DetailID = reader.GetInt32(detailIDIndex);
                        }

                        _offersIdents[reader.GetInt32(rowIDIndex)] = ident.SetSaved();
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty array when no detail adapter is configured, so callers need no null
        /// check.
        /// </summary>
        public string[] GetOfferIdentDetailStrings()
        {
            if(LocalDetailAdapter == null)
            {
                return new string[0];
            }
            return LocalDetailAdapter.GetExistStrings();
        }

        /// <summary>
        /// A row counts as identified only when its cached ident has a positive AromatID; type,
        /// pack and volume alone do not count.
        /// </summary>
        public bool OfferIsIdented(IOfferRow row)
        {
            if (row == null)
            {
                return false;
            }
            return _offersIdents.ContainsKey(row.GetRowID()) && _offersIdents[row.GetRowID()].AromatID > 0;
        }

        public bool TryGetOfferIdent(IOfferRow row, out ParfumServiceLocalIdent ident)
        {
            int rowID = row.GetRowID();
            if (_offersIdents.ContainsKey(rowID))
            {
                ident = _offersIdents[rowID];
                return true;
            }
            ident = null;
            return false;
        }

        /// <summary>
        /// Parses a stored ident string and rebuilds the product name and the brand name through
        /// the local adapters. An unparsable string gives false with both outputs empty.
        /// </summary>
        public bool TryParseNameOfIdentString(string identString, out string productName, out string brandName)
        {
            productName = string.Empty;
            brandName = string.Empty;
            if (ParfumServiceLocalIdent.TryParse(identString, out ParfumServiceLocalIdent parfumServiceLocalIdent))
            {
                productName = GetParfumProductLocalName(parfumServiceLocalIdent);
                brandName = LocalAromatAdapter.GetBrandNameProduct(parfumServiceLocalIdent.AromatID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each output word, in order, tests brand, gender, concentration, pack and then the
        /// volume whitelist, and the first hit decides the type. For example, "100" that is in no
        /// dictionary becomes vol. When no word matches, the type becomes all.
        /// </summary>
        public WordInfoParfumType SetWordInfoParfumType(WordInfoParfum wi)
        {
            foreach (string item in wi.OutputWords)
            {
                if (BrandsPM.IndexNames.ContainsKey(item))
                {
                    wi.ParfumType = WordInfoParfumType.brand;
                    return wi.ParfumType;
                }
                if (GendersPM.IndexNames.ContainsKey(item))
                {
                    wi.ParfumType = WordInfoParfumType.gender;
                    return wi.ParfumType;
                }
                if (ConcentreesPM.IndexNames.ContainsKey(item))
                {
                    wi.ParfumType = WordInfoParfumType.conc;
                    return wi.ParfumType;
                }
                if (PacksPM.IndexNames.ContainsKey(item))
                {
                    wi.ParfumType = WordInfoParfumType.pack;
                    return WordInfoParfumType.pack;
                }
                if (IsValidVolume(item))
                {
                    wi.ParfumType = WordInfoParfumType.vol;
                    return wi.ParfumType;
                }
            }
            wi.ParfumType = WordInfoParfumType.all;
            return wi.ParfumType;
        }

        /// <summary>
        /// Falls back to controller ID 0 when no aromat adapter is configured; the result is null
        /// when that ID does not resolve to an IDataTableController.
        /// </summary>
        public IDataTableController GetLocalBrandTableController()
        {
            return AppManager.GetDataController(LocalAromatAdapter?.BrandAdapter.TableControllerID ?? 0) as IDataTableController;
        }

        /// <summary>
        /// Uses exact type equality, so subclasses of BrandPM or LinePM are not recognised. Other
        /// kinds give false.
        /// </summary>
        public bool IsZenlaToItemStoredLocal(IZenlaToGingerItem item)
        {
            if (item == null)
            {
                return false;
            }
            if (item.GetType().Equals(typeof(BrandPM)))
            {
                return LocalAromatAdapter.BrandAdapter.LocalExists(item);
            }
            if (item.GetType().Equals(typeof(LinePM)))
            {
                return LocalAromatAdapter.LocalExists(item);
            }
            return false;
        }

        /// <summary>
        /// Hands the selection to the offer service's visual manager and returns its choice; result
        /// is null when nothing was selected.
        /// </summary>
        public bool SelectByTemplateBrandPM(out BrandPM result, string template)
        {
            BrandPM selected;
            if (OfferService.VisualManager.SelectByTemplateBrandPM(this, template, out selected))
            {
                result = selected;
                return true;
            }
            result = null;
            return false;
        }

        public bool SelectByTemplateLinePM(out LinePM result, BrandPM brand, string template)
        {
            LinePM selected;
            if (OfferService.VisualManager.SelectByTemplateLinePM(this, brand, template, out selected))
            {
                result = selected;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Gives the opposite gender for ids 1 and 2 (looking up 2 and 1 respectively). Id 0 and
        /// any other id give null, which means no filtering.
        /// </summary>
        public GenderPM GetGenderRefused(GenderPM genderAccept)
        {
            if(genderAccept.id == 0)
            {
                return null;
            }
            if(genderAccept.id == 1)
            {
                return GendersPM.Find(2);
            }
            if (genderAccept.id == 2)
            {
                return GendersPM.Find(1);
            }
            return null;
        }

        /// <summary>
        /// Tests the row's lexems against the gender's translations only, case-insensitively; the
        /// gender's own name is not compared.
        /// </summary>
        public bool GenderExists(IOfferRow row, GenderPM gender)
        {
            string[] lexems = row.GetLexems(false);
            foreach (string item in gender.translations)
            {
                if(lexems.Contains(item, StringComparer.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the name in the fixed order: aromat, type, volume with unit, detail, pack, each
        /// separated by a space and present only when its key is positive. For example, aromat "A",
        /// type "T", volume 100 and unit "ml" give "A T 100ml". Volume is appended with the current
        /// culture's decimal format.
        /// </summary>
        public string GetParfumProductLocalName(ParfumServiceLocalIdent ident)
        {
            StringBuilder namBuilder = new StringBuilder();
            namBuilder.Append(LocalAromatAdapter.GetAromatNameProduct(ident.AromatID)); 
            if (ident.ProductTypeID > 0)
            {
                namBuilder.Append(" ");
                namBuilder.Append(LocalProductTypeAdapter.GetLocalName(ident.ProductTypeID));
            }
            if (ident.Volume > 0)
            {
                namBuilder.Append(" ");
                namBuilder.Append(ident.Volume);
                // The unit name comes from the product type adapter using ProductTypeID, even when
                // that ID is 0.
                namBuilder.Append(LocalProductTypeAdapter.GetMeasureName(ident.ProductTypeID));
            }
            if (ident.DetailID > 0)
            {
                namBuilder.Append(" ");
                namBuilder.Append(LocalDetailAdapter.GetDisplayText(ident.DetailID));
            }
            if (ident.PackID > 0)
            {
                namBuilder.Append(" ");
                namBuilder.Append(LocalPackAdapter.GetLocalName(ident.PackID));
            }
            return namBuilder.ToString();
        }

        /// <summary>
        /// Same lookup as FindOfferIdent: the cached ident for the row, or null.
        /// </summary>
        public ParfumServiceLocalIdent FindIdentOffer(IOfferRow row)
        {
            if(_offersIdents.ContainsKey(row.GetRowID()))
            {
                return _offersIdents[row.GetRowID()];
            }
            return null; 
        }

        /// <summary>
        /// Builds lexem groups for the line and asks the offer service for matching rows. The first
        /// group holds the aromat name plus each of its words; when a concentration is split off, a
        /// second group holds that concentration's name and translations. Exceptions from the line
        /// and the concentration are passed as one group.
        /// </summary>
        public IEnumerable<IOfferRow> SelectOffersByLine(LinePM line)
        {
            List<IOfferRow> result = new List<IOfferRow>();
            if(line == null)
            {
                return result;
            }
            List<string[]> collocationList = new List<string[]>();
            HashSet<string> exceptions = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

            foreach (string item in line.exceptions)
            {
                exceptions.Add(item);
            }            

            // For example, when SpliteConcentree splits a line into "Aroma Intense" and a
            // concentration found by name, the first group is {"Aroma Intense","Aroma","Intense"}.
            // If the concentration is not found by name, only the aromat group is used.
            if (line.SpliteConcentree(out string aromatName, out string concentreeName))
            {
                HashSet<string> lexemHash = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                string[] aromatParts = aromatName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                lexemHash.Add(aromatName);
                foreach (string aromatLexem in aromatParts)
                {
                    lexemHash.Add(aromatLexem);
                }
                collocationList.Add(lexemHash.ToArray());

                ConcPM conc = FindConcentreeByName(concentreeName);
                if (conc != null)
                {
                    HashSet<string> combHash = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                    combHash.Add(conc.name);
                    foreach (string item in conc.translations)
                    {
                        combHash.Add(item);
                    }
                    collocationList.Add(combHash.ToArray());
                    foreach (string item in conc.exceptions)
                    {
                        exceptions.Add(item);
                    }
                }
            }
            else
            {
                HashSet<string> lexemHash = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                string[] aromatParts = line.line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                lexemHash.Add(line.line);
                foreach (string aromatLexem in aromatParts)
                {
                    lexemHash.Add(aromatLexem);
                }
                collocationList.Add(lexemHash.ToArray());
            }
            
            string[][] lexems = collocationList.ToArray();
            string[][] exceptionsArray = new string[][]
            {
                    exceptions.ToArray()
            };
            List<IOfferRow> allOffers = OfferService.SelectOffersRows(lexems, exceptionsArray);
            
            // With a known gender on the line, rows whose lexems contain a translation of the
            // opposite gender are removed. Unisex lines skip this step.
            GenderPM refusedGender = GetGenderRefused(line.GenderPM);
            if (refusedGender != null)
            {
                List<IOfferRow> refused = new List<IOfferRow>(allOffers.Count);
                foreach (IOfferRow item in allOffers)
                {
                    if (!GenderExists(item, refusedGender))
                    {
                        refused.Add(item);
                    }
                }
                return refused;
            }

            return allOffers;
        }

        /// <summary>
        /// Finds or creates a product for a complete ident. An existing product found by ident is
        /// made known to the product controller and returned. Otherwise the product is appended
        /// through ProductService with the composed name, and the ident string is written to it.
        /// errorMessage explains the false results that this method produces itself.
        /// </summary>
        public bool AppendProduct(ParfumServiceLocalIdent ident, out int productID, out string errorMessage)
        {
            productID = 0;
            errorMessage = string.Empty;
            if (ident == null)
            {
                errorMessage = "Идентификатор не может быть null";
                return false;
            }
            if (!ident.IsComplete())
            {
                errorMessage = string.Format("Код {0} не завершен", ident);
                return false;
            }

            string localName = GetParfumProductLocalName(ident);
            GingerContext context = ident.GetContext();
            context.Add(FieldNameProductName, localName);
            context.Add(FieldNameParfumIdent, ident.ToString());

            // This overload of ExecuteScalar returns the value directly; a non-positive or
            // unconvertible result falls through to creating a new product.
            int existsProductID = ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(GetProductIdByIdentCommand, context), 0);
            if (existsProductID > 0)
            {
                ProductService.Controller.InsureKey(existsProductID);
                productID = existsProductID;
                return true;
            }

            object newID;
            // The same context, including name and ident string, goes to
            // ProductService.AppendProduct. Its returned key must convert to a positive int before
            // the ident update runs.
            if (ProductService.AppendProduct(context, out newID, this))
            {                
                productID = ValueUtils.ValueAsInteger(newID, 0);                
                if (productID > 0)
                {
                    GingerContext updContext = new GingerContext();
                    updContext.Add(ProductService.KeyFieldName, productID);                    
                    updContext.Add(FieldNameParfumIdent, ident.ToString());
                    // The final result is the success of the ident update, so a product can exist
                    // even when this returns false.
                    return AppManager.ExecuteCommand(UpdateProductIdentCommand, updContext);
                }
                errorMessage = "Не удалось получить код товара";
                return false;
            }
            errorMessage = "Не удалось добавить товар или получить его код";
            return false;
        }

        /// <summary>
        /// Lookup only, never creates. The context has no product name, and any ident that is null
        /// or incomplete gives false with productID 0.
        /// </summary>
        public bool FindProductID(ParfumServiceLocalIdent ident, out int productID)
        {
            productID = 0;
            if (ident == null)
            {                
                return false;
            }
            if (!ident.IsComplete())
            {                
                return false;
            }

            GingerContext context = ident.GetContext();
        
            context.Add(FieldNameParfumIdent, ident.ToString());

            if (AppManager.ExecuteScalar(GetProductIdByIdentCommand, context, out object newID))
            {
                productID = ValueUtils.ValueAsInteger(newID, 0);
            }

            return productID > 0;
        }

        #endregion

        #region IStringSplitter

        /// <summary>
        /// IStringSplitter entry point, with the same tokenizing and joining as GetLexems,
        /// including the lazy joiner build.
        /// </summary>
        public string[] Split(string value, bool leaveCombinedLexems)
        {
            return GetLexems(value, leaveCombinedLexems);
        }

        #endregion

        #region Inside class
        /// <summary>
        /// Request body for synonym calls. The optional type is added as elementReqID only when it
        /// is not unkown, which is how the shared delete endpoint learns the item's kind.
        /// </summary>
        internal class TranslationItem
        {
            public TranslationItem(long itemID, string itemTranslation)
            {
                id = itemID.ToString();
                translation = itemTranslation;
                req = ZenlaToItemType.unkown;
            }

            public TranslationItem(long itemID, string itemTranslation, ZenlaToItemType typePM)
            {
                id = itemID.ToString();
                translation = itemTranslation;
                req = typePM;
            }

            private ZenlaToItemType req;

            public string id
            {
                get;
            }

            public string translation
            {
                get;
            }

            /// <summary>
            /// Builds the JSON by hand: the id is written as a bare number, since it comes from a
            /// long, and the translation is escaped and quoted by JsonConvert.ToString. For
            /// example, id 42 and text a"b give {"id":42,"translation":"a\"b"}. With a type,
            /// ,"elementReqID":"N" follows, where N is the enum's integer value written as a
            /// string.
            /// </summary>
            public string ToJson()
            {
                StringBuilder result = new StringBuilder();
                result.Append("{");
                result.Append("\"id\"" + ":");
                result.Append(id ?? "");
                result.Append(",");
                result.Append("\"translation\"" + ":");
                result.Append(JsonConvert.ToString(translation ?? string.Empty));
                if(req != ZenlaToItemType.unkown)
                {
                    result.Append(",");
                    result.Append("\"elementReqID\"" + ":");
                    result.Append(string.Format("\"{0}\"", (int)req));
                }
                result.Append("}");
                return result.ToString();
            }
        }

        /// <summary>
        /// Request body for exception calls, with the same layout as TranslationItem except that
        /// the text goes under the "exception" key.
        /// </summary>
        internal class ExceptionItem
        {
            public ExceptionItem(long itemID, string itemException)
            {
                id = itemID.ToString();
                exception = itemException;
                req = ZenlaToItemType.unkown;
            }

            public ExceptionItem(long itemID, string itemException, ZenlaToItemType typePM)
            {
                id = itemID.ToString();
                exception = itemException;
                req = typePM;
            }

            private ZenlaToItemType req;

            public string id
            {
                get;
            }

            public string exception
            {
                get;
            }

            /// <summary>
            /// Same serialization rules as TranslationItem.ToJson: bare numeric id, escaped text,
            /// optional quoted type number.
            /// </summary>
            public string ToJson()
            {
                StringBuilder result = new StringBuilder();
                result.Append("{");
                result.Append("\"id\"" + ":");
                result.Append(id ?? "");
                result.Append(",");
                result.Append("\"exception\"" + ":");
                result.Append(JsonConvert.ToString(exception ?? string.Empty));
                if (req != ZenlaToItemType.unkown)
                {
                    result.Append(",");
                    result.Append("\"elementReqID\"" + ":");
                    result.Append(string.Format("\"{0}\"", (int)req));
                }
                result.Append("}");

                return result.ToString();
            }
        }

        /// <summary>
        /// Letter-case options with fixed integer values.
        /// </summary>
        public enum LetterCase
        {
            noChange = 0,
            firstUpper = 1,
            toUpper = 2,
            toLower = 3
        }

        #endregion
    }
}
