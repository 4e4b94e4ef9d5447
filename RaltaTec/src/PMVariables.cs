/*
 * Two read-only data fields that expose the current login and password held by the MobilePMService
 * selected through PMServiceID. Each field resolves the service lazily from its FieldSet's
 * AppManager and caches it, and every value getter ignores its argument and asks the service for
 * the current value. An empty string is returned when no service can be resolved.
 */
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{
    [ConfigDisplayName("ПрайсМастер логин")]
    [ConfigDescription("Текущий логин пользователя прошедшего авторизацию")]
    public class PMCurrentLoginField : DataField
    {
        /// <summary>
        /// Service ID chosen in configuration; only services of type MobilePMService can be
        /// selected.
        /// </summary>
        [Configurable(typeof(ConfigService)), SelectType(typeof(MobilePMService))]
        public int PMServiceID { get; set; }

        /// <summary>
        /// Cached after the first successful lookup; once set, it is never looked up again, even if
        /// PMServiceID changes.
        /// </summary>
        private MobilePMService _pmService;

        private MobilePMService getService()
        {
            // Without a FieldSet there is no AppManager to ask, so the field stays unresolved and
            // the getters return an empty string.
            if (_pmService == null && FieldSet != null)
            {
                // The "as" cast gives null when the ID points to a service of another type, which
                // leads to the same empty result.
                _pmService = FieldSet.AppManager.GetService(PMServiceID) as MobilePMService;
            }
            return _pmService;
        }

        private string getValue()
        {
            MobilePMService s = getService();
            if (s == null)
            {
                return string.Empty;
            }
            // Read from the service on every call, so the value always reflects the current login
            // and is never stored in the field.
            return s.GetCurrentLogin();
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.Alphanumeric;
        }

        public override object GetValue(IGingerValuesContext context)
        {
            return getValue();
        }

        public override object GetValue(DataRow row)
        {
            return getValue();
        }

        public override object GetValue(ValueControllerSet vcs)
        {
            return getValue();
        }

        /// <summary>
        /// The passed value is ignored; the display always shows the service's current login.
        /// </summary>
        public override string GetDisplayValue(object val)
        {
            return getValue();
        }

        protected override object GetDefaultValue()
        {
            return getValue();
        }

        /// <summary>
        /// Lets a default be computed before a FieldSet is attached, by resolving the service
        /// through the given AppManager instead.
        /// </summary>
        public override object GetDefaultValue(GingerAppManager appManager)
        {
            if (_pmService == null && appManager != null)
            {
                _pmService = appManager.GetService(PMServiceID) as MobilePMService;
            }
            return getValue();
        }

        protected override bool GetEditable()
        {
            //NOT Editable. Это же не Running Variable, все ясно - не трогать
            return false;
        }
    }

    /// <summary>
    /// Same structure as the login field, but reads GetCurrentPassword from the service.
    /// </summary>
    [ConfigDisplayName("ПрайсМастер пароль")]
    [ConfigDescription("Текущий пароль пользователя прошедшего авторизацию")]
    public class PMCurrentPasswordField : DataField
    {
        [Configurable(typeof(ConfigService)), SelectType(typeof(MobilePMService))]
        public int PMServiceID { get; set; }
        private MobilePMService _pmService;

        private MobilePMService getService()
        {
            // Same lazy lookup and caching as the login field; a missing FieldSet leaves the value
            // empty.
            if (_pmService == null && FieldSet != null)
            {
                _pmService = FieldSet.AppManager.GetService(PMServiceID) as MobilePMService;
            }
            return _pmService;
        }

        private string getValue()
        {
            MobilePMService s = getService();
            if (s == null)
            {
                return string.Empty;
            }
            return s.GetCurrentPassword();
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.Alphanumeric;
        }

        public override object GetValue(IGingerValuesContext context)
        {
            return getValue();
        }

        public override object GetValue(DataRow row)
        {
            return getValue();
        }

        public override object GetValue(ValueControllerSet vcs)
        {
            return getValue();
        }

        public override string GetDisplayValue(object val)
        {
            return getValue();
        }

        protected override object GetDefaultValue()
        {
            return getValue();
        }

        /// <summary>
        /// As in the login field, resolves through the supplied AppManager when nothing is cached
        /// yet.
        /// </summary>
        public override object GetDefaultValue(GingerAppManager appManager)
        {
            if (_pmService == null && appManager != null)
            {
                _pmService = appManager.GetService(PMServiceID) as MobilePMService;
            }
            return getValue();
        }

        protected override bool GetEditable()
        {
            //NOT Editable. Это же не Running Variable, все ясно - не трогать
            return false;
        }
    }
}
