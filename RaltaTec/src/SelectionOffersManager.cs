/*
 * Keeps named profiles of which price-list offer documents are enabled, storing each profile
 * through configured commands as one delimited string. SetAppManager must run first: it applies
 * the configuration and resolves the offer service that every other method reads. Saving turns the
 * current enabled set into either distinct partner IDs or active document IDs, depending on
 * UsePartnerID, and sends it through the add or update command. Loading reads the string back,
 * splits it, and enables only the matching documents before refreshing the offers tree. The same
 * UsePartnerID setting must be used for saving and loading, since the stored values are read back
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace RaltaTec
{

    [ConfigDescription("Мненеджер выборок активных предложений для сервиса прайс-листов")]
    public class SelectionOffersManager : IGingerComponent, ISelectionOffersManager
    {

        /// <summary>
        /// Separator used both to join a selection when saving and to split it when reading, so
        /// changing it makes existing stored profiles unreadable.
        /// </summary>
        private static String DELIMETER = ",";
        private ConfigGingerComponent _config;
        private IOfferService _service;

        public int ConfigID{get{return _config.ID;}}


        /// <summary>
        /// Walks all offer documents, skips disabled ones and keeps each partner ID once, in
        /// first-seen order, returned as boxed objects for serialization; for example, enabled
        /// documents of partners 5, 7, 5 give [5, 7].
        /// </summary>
        private Object[] GetPartnersID()
        {
            List<int> lst = new List<int>();
            foreach(IOfferDocument doc in _service.OfferDocuments)
            {
                if (doc.Disabled) continue;
                if (lst.Contains(doc.GetPartnerID())) continue;
                lst.Add(doc.GetPartnerID());
            }
            Object[] result = new Object[lst.Count];
            for (int i = 0; i < lst.Count; i++)
                result[i] = lst[i];
            return result;
        }

        /// <summary>
        /// Выборка кодов активных документов
        /// </summary>
        private Object[] GetDocumentsID()
        {
            // The selection used when profiles are keyed by document rather than by partner.
            return _service.OfferDocuments.GetActiveDocuments().ToArray();
        }

        public GingerAppManager AppManager { get; private set; }

		[Configurable(typeof(ConfigService)), SelectType(typeof(IOfferService))]
		[PropertyDisplayName("Сервис предложений"), ConfigImportant]
        public int OfferServiceID { get; set; }

        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Exists)]
        [PropertyDisplayName("Профиль - добавление")]
        public int ProfileAddCommandID { get; set; }

        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Update)]
        [PropertyDisplayName("Профиль - изменение")]
        public int ProfileUpdateCommandID { get; set; }

        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Delete)]
        [PropertyDisplayName("Профиль - удаление")]
        public int ProfileDeleteCommandID { get; set; }

        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Select)]
        [PropertyDisplayName("Профиль - выборка заголовков"), PropertyDescription("Должны возвращать код профиля (индекс 0) и его название (индекс 1)")]
        public int ProfileSelectCommandID { get; set; }

        [Configurable(typeof(ConfigCommand)), ConfigCommandMethod(CommandMethod.Value)]
        [PropertyDisplayName("Профиль - получить содержимое")]
        public int ProfileSelectContentCommandID { get; set; }

        [Configurable]
        [PropertyDisplayName("Параметр - код профиля")]
        public String ContextProfileID { get; set; }

        [Configurable]
        [PropertyDisplayName("Параметр - имя профиля")]
        public String ContextProfileName { get; set; }

        [Configurable]
        [PropertyDisplayName("Параметр - выборка профиля")]
        public String ContextProfileArray { get; set; }


        [Configurable]
        [PropertyDisplayName("Использовать код поставщика"), PropertyDefaultValue(true)]
        [PropertyDescription("Для выборки использовать код поставщика, иначе код предложения")]
        public bool UsePartnerID { get; set; }


        public void Dispose()
        {
            Release();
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
            if (AppManager != null) AppManager = null;
        }

        /// <summary>
        /// The manager is stored before the null check, so passing null clears it and returns
        /// false; the config properties must be applied before GetService because OfferServiceID is
        /// one of them.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null) return false;
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);

            _service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_service == null)
            {
                AppManager.SendConfigurationError("Не удолось получить сервис прайс-листов");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Добавление содержимого профиля
        /// </summary>
        /// <param name="profileName">Имя профиля</param>
        /// <param name="values">Выборка, сериализуется в строку</param>
        public bool AddProfile(String profileName, Object[] values)
        {
            // Values are turned into strings and joined with the comma delimiter; the selection is
            // checked before the name, so an empty selection is reported even when the name is
            // also blank.
            String profileString = ListUtils.ToSerializeString(ListUtils.ToStringList(values, true), DELIMETER);
            if (String.IsNullOrWhiteSpace(profileString))
            {
                AppManager.SendMessage("Не задана выборка", 
                    GetDisplayName(), MessageLevel.Error);
                return false;
            }
            if (String.IsNullOrWhiteSpace(profileName))
            {
                AppManager.SendMessage("Не задано имя профиля", 
                    GetDisplayName(), MessageLevel.Error);
                return false;
            }


            // The new profile gets a fresh ID from the config manager, and the three context keys
            // are the configured parameter names the add command expects.
            GingerContext ctx = new GingerContext(); 
            ctx.Add(ContextProfileID, AppManager.ConfigManager.NewID());
            ctx.Add(ContextProfileName, profileName);
            ctx.Add(ContextProfileArray, profileString);
            if (AppManager.ExecuteCommand(ProfileAddCommandID, ctx)) return true;
            return false;
        }

        /// <summary>
        /// Изменение выборки профиля
        /// </summary>
        /// <param name="profileID">Код профиля</param>
        /// <param name="values">Выборка</param>
        public bool UpdateProfileSelection(Object profileID, Object[] values)
        {
            // Unlike AddProfile, there is no name check here; the existing profile is addressed
            // only by its ID.
            String profileString = ListUtils.ToSerializeString(ListUtils.ToStringList(values, true), DELIMETER);
            if (String.IsNullOrWhiteSpace(profileString))
            {
                AppManager.SendMessage("Не задана выборка",
                        GetDisplayName(), MessageLevel.Error);
                return false;
            }

            GingerContext ctx = new GingerContext();
            ctx.Add(ContextProfileID, profileID);
            ctx.Add(ContextProfileArray, profileString);
            return AppManager.ExecuteCommand(ProfileUpdateCommandID, ctx);
        }

        public bool DeleteProfileID(Object profileID)
        {
            return AppManager.ExecuteCommand(ProfileDeleteCommandID, new GingerContext(ContextProfileID, profileID));
        }

        public CompaundItem[] GetProfileItems()
        {
            return AppManager.SelectCompaundItems(ProfileSelectCommandID, new GingerContext());
        }

        /// <summary>
        /// A null or DBNull result from the content command yields an empty array, which
        /// EnableByProfile treats as a profile with nothing enabled.
        /// </summary>
        public Object[] GetSelectionContent(Object profileID)
        {
            Object v = AppManager.ExecuteScalar(ProfileSelectContentCommandID, new GingerContext(ContextProfileID, profileID));
            if (ValueUtils.IsNullOrDBNull(v)) return new Object[0];
            return ListUtils.FromSerializeString(v.ToString(), DELIMETER).ToArray();
        }

        public void EnableAll(bool refresh = true)
        {
            // Flag changes alone do not redraw the view; the tree is updated only when refresh is
            // true, which lets callers batch several changes.
            foreach (IOfferDocument doc in _service.OfferDocuments)
            {
                doc.Disabled = false;
            }
            if (refresh) _service.VisualManager.UpdateOffersTree();
        }

        public void DisableAll(bool refresh = true)
        {
            foreach (IOfferDocument doc in _service.OfferDocuments)
            {
                doc.Disabled = true;
            }
            if (refresh) _service.VisualManager.UpdateOffersTree();
        }


        public void EnableAfter(DateTime begin, bool refresh = true)
        {
            foreach (IOfferDocument doc in _service.OfferDocuments)
            {
                // Documents dated strictly before begin are disabled and all others enabled, so a
                // document dated exactly at begin stays enabled.
                doc.Disabled = doc.DocumentDate < begin;
            }
            if (refresh) _service.VisualManager.UpdateOffersTree();
        }


        /// <summary>
        /// Включить документы по выборке профиля
        /// </summary>
        public void EnableByProfile(object profileID, bool refresh = true)
        {
            //Предварительно все выключается
            this.DisableAll(false);

            //Выбор данных
            Object[] values = this.GetSelectionContent(profileID);
            // Stored values are parsed as partner IDs and every document of that partner is
            // enabled; a value that does not parse as an integer is silently skipped, and with an
            // empty profile every document stays disabled.
            if (UsePartnerID)
            {
                int val;
                foreach(Object o in values)
                {
                    if (int.TryParse(o.ToString(), out val))
                    {
                        foreach (IOfferDocument doc in _service.OfferDocuments.SelectDocumentByPartnerID(val))
                            doc.Disabled = false;
                    }
                }
            }
            else
            {
                // Document mode looks each stored value up directly, and values with no matching
                // document are ignored.
                foreach (Object o in values)
                {
                    IOfferDocument val = _service.OfferDocuments.FindOfferDocument(o);
                    if (val != null) val.Disabled = false;
                }
            }

            // Only one tree refresh happens, since the initial DisableAll ran with refresh off.
            if (refresh) _service.VisualManager.UpdateOffersTree();
        }

        /// <summary>
        /// Сохранение текущей выборки под заданным именем
        /// </summary>
        public void SaveNew(String profileName)
        {
            foreach(CompaundItem item in this.GetProfileItems())
            {
                // Names are compared ignoring case under the current culture, so "Main" blocks
                // saving "main"; the add result is not checked afterwards.
                if (item.DisplayName.Equals(profileName, StringComparison.CurrentCultureIgnoreCase))
                {
                    this.AppManager.SendMessage("Такой профиль уже существует",
                        this.GetDisplayName(), MessageLevel.Error);
                    return;
                }
            }

            if (UsePartnerID)
                AddProfile(profileName, GetPartnersID());
            else
                AddProfile(profileName, GetDocumentsID());
                
        }

        public void Save(String profileName)
        {
            foreach (CompaundItem item in this.GetProfileItems())
            {
                // This match uses case-sensitive Equals on Display, and every item that matches
                // has its selection overwritten.
                if (item.Display.Equals(profileName))
                {
                    if (UsePartnerID)
                        UpdateProfileSelection(item.Key, GetPartnersID());
                    else
                        UpdateProfileSelection(item.Key, GetDocumentsID());
                }
            }
        }

        public void Delete(String profileName)
        {
            foreach (CompaundItem item in this.GetProfileItems())
            {
                // Matching is case-sensitive on DisplayName, and all profiles with that name are
                // deleted.
                if (item.DisplayName.Equals(profileName))
                {
                    DeleteProfileID(item.Key);
                }
            }
        }

        /// <summary>
        /// Resolves a profile to documents the same way EnableByProfile does, but only returns them
        /// and leaves every Disabled flag unchanged.
        /// </summary>
        public IOfferDocument[] SelectionDocuments(Object profileID)
        {
            List<IOfferDocument> result = new List<IOfferDocument>();

            if (UsePartnerID)
            {
                int[] ids = ListUtils.ToIntList(GetSelectionContent(profileID), true).ToArray();
                foreach (int i in ids)
                {
                    result.AddRange(_service.OfferDocuments.SelectDocumentByPartnerID(i));
                }
            }
            else
            {
                foreach (Object o in GetSelectionContent(profileID))
                {
                    IOfferDocument val = _service.OfferDocuments.FindOfferDocument(o);
                    if (val != null) result.Add(val);
                }    
            }
            
            return result.ToArray();
        }

    }
}
