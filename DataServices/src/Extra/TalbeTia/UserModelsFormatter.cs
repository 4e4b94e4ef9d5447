/*
 * Turns account objects into the display text "name (email)" and acts as its own ICustomFormatter.
 * GetFormat hands itself back, so composite formatting with this provider goes through Format.
 * Format ignores the format string and calls GetDisplayValue.
 */
using GingerCore;

namespace DataServices.Extra.TalbeTia
{
    public class UserModelsFormatter : IGingerFormatter
    {
        public bool AllowCreate
        {
            get
            {
                return false;
            }
        }

        public bool AllowDismiss
        {
            get
            {
                return true;
            }
        }

        public string Format(string format, object arg, System.IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        /// <summary>
        /// Null gives an empty string, and values that are not accounts fall back to ToString. For
        /// example, an account named A with an empty email shows as "A ()".
        /// </summary>
        public string GetDisplayValue(object value)
        {
            if (value == null) {
                return string.Empty;
            }
            if (value is UserModel) {
                UserModel o = value as UserModel;
                return string.Format("{0} ({1})", o.name, o.email);
            }

            return value.ToString();
        }

        public object GetFormat(System.Type formatType)
        {
            if (formatType == typeof(System.ICustomFormatter)) {
                return this;
            }
            else {
                return null;
            }
        }
    }
}
