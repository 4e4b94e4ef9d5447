/*
 * Describes a field that refers to an entity from the configuration through an IEntityManager. The
 * manager is looked up lazily through FieldSet.AppManager, by the field's own EntityID or else by
 * Config.ConfigEntityID, and then cached. Formatting, display text, create permission, edit rule
 * and jumping depend on whether a manager was found, and fall back to base behaviour or false when
 * none was. Defaults come from the last selected value or the dismiss value 0. TestConfig adds
 * warnings about missing entity settings.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Поле со ссылкой на сущность
    /// </summary>
    [ConfigDisplayName("Сущность"), ConfigDescription("Для ссылок на сущности описанные в конфигурации")]
    public class DataFieldEntity : DataField, IDataFieldEntity
    {
        /// <summary>
        /// Cached manager. It is filled lazily by GetEntityManager, or directly by the
        /// IEntityManager constructor and by ApplyAppManager.
        /// </summary>
        private IEntityManager _entityManager = null;
        /// <summary>
        /// Сущность данных в конфигурации которая может отображаться в элементах управления
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo)), PropertyDisplayName("Сущность (свойства)"), PropertyDescription("Сущность данных поля в конфигурации. " +
        "Это свойство перекрывает значение в конфигурации если не 0.")]
        public int EntityID { get; set; }
        /// <summary>
        /// Поле обновляющее контекст приложения
        /// </summary>
        [Configurable(), PropertyDisplayName("Контекст приложения"), PropertyDescription("Данные этого поля обновляют текущий контекст приложения")]
        public bool AppContextSender { get; set; }
        /// <summary>
        /// Поле запоминающее последний выбранный элемент данных
        /// </summary>
        [Configurable(), PropertyDisplayName("Запоминать значение"), PropertyDescription("Locate last selected value in select dialog if current value is null or default")]
        public bool KeepLastSelectedValue { get; set; }
        /// <summary>
        /// Блокировка возможности создания нового элемента данных.
        /// </summary>
        [Configurable(), PropertyDisplayName("Добавление всегда недоступно"), PropertyDescription("Set lock to ability of create new entity item if instance of EntityManager AllowCreateNew ")]
        public bool LockCreateNew { get; set; }
        /// <summary>
        /// Разрешить восстановление значения сущности по умолчанию или нулевого значения (отсутствия значения)
        /// </summary>
        [Configurable(), PropertyDisplayName("Разрешить сброс"), PropertyDescription("Разрешить сброс на значение определнное в конфиге сущности или 0 при его отсутствии")]
        public bool EnableDismiss { get; set; }

        /// <summary>
        /// Компонент подсказки со значениями
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent)), SelectType(typeof(IHelperSuggestable)), PropertyDisplayName("Подсказка со значениями"), PropertyDescription("Компонент подсказки с набором значений для записи")]
        [ConfigOptional(), ConfigDisposable(0)]
        public int HelperSuggestComponentID { get; set; }
        /// <summary>
        /// Сущность данных, полученная из поля конфигурации, с которой связаны данные этого поля.
        /// </summary>
        public IEntityManager EntityManager
        {
            get
            {
                return GetEntityManager();
            }
        }

        private IEntityManager GetEntityManager()
        {
            // Lookup happens only while the cache is empty and the field belongs to a set. A
            // nonzero EntityID wins over the configured entity. Once found, the manager is kept
            // even if EntityID changes later, while a null result is retried on the next call.
            if (_entityManager == null && this.FieldSet != null)
            {
                if (EntityID != 0)
                    _entityManager = FieldSet.AppManager.GetEntityManager(EntityID);
                else if (this.Config != null)
                    _entityManager = this.FieldSet.AppManager.GetEntityManager(this.Config.ConfigEntityID);
            }
            return _entityManager;
        }

        private bool GetIsEntity()
        {
            // False when no entity ID is set on the field or in Config. Also false when the
            // manager cannot be resolved, for example before the field has a FieldSet.
            if (EntityID == 0 && (this.Config == null || this.Config.ConfigEntityID == 0))
                return false;
            if (EntityManager == null)
                return false;
            else
                return true;
        }

        protected override bool GetIsSimpleList()
        {
            if (EntityManager == null)
                return base.GetIsSimpleList();
            else
                return EntityManager.IsSimpleList;
        }

        protected override bool GetIsHelperSuggestAcceptable()
        {
            if (this.HelperSuggestComponentID == 0)
                return false;
            else
                return true;
        }

        protected override Type GetDataType()
        {
            // Without a stored data type the field reports object, since entity keys are not bound
            // to one type here.
            if (_dataType == null)
                return typeof(object);
            else
                return _dataType;
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gEntity;
        }

        /// <summary>
        /// Возвращает форматтер для строкового представления значения поля в зависимости оттого связано ли поле со 
        /// сущностью в конфигурации или нет.
        /// </summary>
        /// <returns>Если определен менеджер сущности то форматтер объявленный в нем, иначе null.</returns>
        protected override IGingerFormatter GetFormatter()
        {
            if (EntityManager == null)
                return null;
            else
                return EntityManager.Formatter;
        }

        protected override bool GetAllowCreate()
        {
            // Creating new items needs a resolved manager and no LockCreateNew, and is then left
            // to the entity's AllowAdd setting.
            if (EntityManager == null)
                return false;
            if (LockCreateNew)
                return false;
            return EntityManager.Config.AllowAdd;
        }

        protected override bool GetIsFormatable()
        {
            if (EntityManager == null)
                return false;
            else
                return true;
        }

        protected override int GetEntityID()
        {
            // A nonzero EntityID on the field overrides whatever entity the base class would
            // report.
            if (this.EntityID == 0)
                return base.GetEntityID();
            else
                return this.EntityID;
        }

        protected override DataField GetClone()
        {
            // The copy keeps the cached _entityManager reference, but FieldSet is cleared, as in
            // the other field types.
            DataFieldEntity r = MemberwiseClone() as DataFieldEntity;
            r.FieldSet = null;
            return r;
        }

        protected override bool GetIsContextSender()
        {
            // Unlike the compound field, the context entity ID is checked first and
            // AppContextSender decides the result.
            if (this.GetContextEntityID() == 0)
                return false;
            return AppContextSender;
        }

        protected override bool GetIsFinderInList()
        {
            return true;
        }

        /// <summary>
        /// Создать конструктор.
        /// </summary>
        public DataFieldEntity()
            : base()
        {
        }
        /// <summary>
        /// Создание поля на основе заданной временной сущности в памяти приложения
        /// </summary>
        /// <param name="entityID"></param>
        public DataFieldEntity(int entityID)
        {
            this.EntityID = entityID;
        }
        /// <summary>
        /// Создание поля со связью в конфигурации по временной сущности в памяти
        /// </summary>
        /// <param name="em">управитель сущностью</param>
        public DataFieldEntity(IEntityManager em)
        {
            // em must not be null here, since its ConfigID is read at once. The manager is cached
            // directly, so no FieldSet is needed to resolve it.
            _entityManager = em;
            EntityID = em.ConfigID;
        }

        public override string GetDisplayValue(object val)
        {
            if (EntityManager == null)
                return base.GetDisplayValue(val);
            else
                return EntityManager.GetEntityDisplayName(val);
        }

        public override object GetDefaultValue(GingerAppManager appManager)
        {
            // The last selected value is used only when KeepLastSelectedValue is set and the
            // config has a positive reference ID. Otherwise the default is the dismiss value 0.
            if (this.KeepLastSelectedValue == true && this.Config != null && this.Config.ConfigReferenceID > 0)
            {
                return appManager.LastSelectedValue(this.Config.ConfigReferenceID);
            }
            return GetDismissValue();
        }

        public override void RetrieveConfigParameter(ConfigParameter parameter)
        {
            base.RetrieveConfigParameter(parameter);
            // The parameter's entity is taken only when no EntityID was set already, so an
            // explicit field setting is kept.
            if (this.EntityID == 0)
                this.EntityID = parameter.ConfigEntityID;
        }

        public override bool IsEntity
        {
            get { return GetIsEntity(); }
        }

        public override void ApplyAppManager(GingerAppManager appManager)
        {
            // Replaces the cached manager with one looked up by EntityID alone, without the Config
            // fallback that GetEntityManager uses.
            _entityManager = appManager.GetEntityManager(EntityID);
        }

        protected override DataFieldEditRule GetEditRule()
        {
            // Precedence: a key field is isIdent. Otherwise an entity field with an edit component
            // is custom, then one with a reference is referenceSelect, then notionSelect. A field
            // with no entity is edited directly.
            if (this.IsKey)
                return DataFieldEditRule.isIdent;
            
            if(GetIsEntity())
            {
                if (GetEditComponentID() > 0)
                    return DataFieldEditRule.custom;
                else if (GetReferenceID() > 0)
                    return DataFieldEditRule.referenceSelect;
                else
                    return DataFieldEditRule.notionSelect;
            }
            else
            {
                return DataFieldEditRule.valueDirect;
            }
        }

        protected override object GetDismissValue()
        {
            // 0 stands for "no entity selected"; AllowDismiss via EnableDismiss controls whether
            // the user may reset to it.
            return 0;
        }

        protected override bool GetAllowDismiss()
        {
            return EnableDismiss;
        }

        protected override bool GetCanJump()
        {
            // Jumping needs a resolved manager whose entity configuration names a positive card
            // document.
            if (this.EntityManager == null)
                return false;
            return this.EntityManager.Config.CardID > 0;
        }

        public override bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
        {
            // Beyond GetCanJump, this also rejects null or DBNull values and a card ID of 0. It
            // checks that the document exists in the entity config's ConfigManager before opening
            // it with the value.
            if (ValueUtils.IsNullOrDBNull(val))
                return false;
            IEntityManager em = GetEntityManager();
            if (em == null)
                return false;
            if (em.Config.CardID == 0)
                return false;
            if (em.Config.ConfigManager.Documents.Exists(em.Config.CardID))
            {
                appManager.OpenDocument(em.Config.CardID, val);
                return true;
            }
            return false;
        }

        public override int Compare(System.Data.DataRow x, System.Data.DataRow y)
        {
            // Rows sort by entity display names rather than by key, so IDs 2 and 10 order by their
            // names.
            return GetDisplayValue(x[FieldName]).CompareTo(GetDisplayValue(y[FieldName]));
        }
        public override int FindInList(IGingerDataObjectsCollection collection, string pattern, int startIndex = 0)
        {
            // Scans from startIndex and returns the first item whose display name starts with the
            // pattern, ignoring case in the current culture, or -1 if none does. Unlike the
            // compound field, blank names are not skipped.
            for (int i = startIndex; i < collection.Count; i++)
            {
                string s = this.GetDisplayValue(collection.GetValue(this, i));
                if (s.StartsWith(pattern, System.StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }
            return -1;
        }

        public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
        {
            System.Collections.Generic.List<ConfigTestingResult> results = new System.Collections.Generic.List<ConfigTestingResult>();
            results.AddRange(base.TestConfig(appManager));
            // The entity checks run only when the field has a Config. Having neither ID is
            // critical, and having only the config's entity is a warning. An editable field with
            // no selector reference or component adds another warning.
            if (this.Config != null)
            {
                if(this.Config.ConfigEntityID == 0 && this.EntityID == 0)
                {
                    results.Add(new ConfigTestingResult(MessageLevel.critical, this.Config,"Не задана сущность!"));
                }
                else
                {
                    if(this.EntityID == 0)
                        results.Add(new ConfigTestingResult(MessageLevel.warning, this.Config, "Рекомендуется задать сущность в свойствах поля"));
                }
                if (this.GetSelectorReferenceID() == 0 && this.GetSelectorComponentID() == 0 && appManager.ConfigManager.IsConfigFieldUsingEdit(this.Config))
                {
                    results.Add(new ConfigTestingResult(MessageLevel.warning, this.Config, "Поле редактируемое, рекомендуется задать справочник или компонент для выбора значений"));
                }
            }
            return results.ToArray();
        }
    }
}
