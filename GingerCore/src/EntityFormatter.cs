/*
 * Adapts an entity manager to the formatter interfaces: every formatted or displayed value becomes
 * the entity display name the manager gives for it, and permission to create follows the manager's
 * configuration. GetFormat returns the formatter itself as ICustomFormatter, so String.Format
 * passes its arguments through Format.
 */
using System;

namespace GingerCore
{
    public class EntityFormatter : IGingerFormatter
    {
        #region Constructor

        public EntityFormatter(IEntityManager mng)
        {
            Manager = mng;
        }

        #endregion

        #region Properties

        internal IEntityManager Manager { get; }

        #endregion

        #region IGingerFormatter Members

        public bool AllowCreate
        {
            get
            {
                return Manager.Config.AllowAdd;
            }
        }

        public bool AllowDismiss
        {
            get
            {
                // Dismissing is never offered by this formatter.
                return false;
            }
        }

        /// <summary>
        /// The format string and provider are ignored; only arg reaches the manager.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return Manager.GetEntityDisplayName(arg);
        }

        public string GetDisplayValue(object value)
        {
            return Manager.GetEntityDisplayName(value);
        }

        /// <summary>
        /// Any format type other than ICustomFormatter gets null, which makes String.Format use its
        /// default formatting.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            if(formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }

        #endregion
    }
}
