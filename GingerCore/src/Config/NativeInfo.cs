/*
 * Base for metadata items such as tables, columns, procedures and parameters, giving them
 * reflection-based access to their own public properties. Each subclass supplies a display value
 * and may override the configuration type it describes. GetPropertiesForConfig copies every
 * property marked with ConfigPropertyName into a context under the attribute's name, not the
 * property's own name; for example, NativeInfoParameter's CharacterMaximumLength goes in as
 * MaximumLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GingerCore.Config
{
    public abstract class NativeInfo
    {

        internal abstract string GetItemDisplayValue();

        public string ItemValue
        {
            get { return GetItemDisplayValue();}
        }

        public string [] GetPropertiesNames()
        {
            PropertyInfo [] nis = this.GetType().GetProperties();
            List<string> names = new List<string>();
            for (int i = 0; i < nis.Length; i++)
            {
                names.Add(nis[i].Name);
            }
            return names.ToArray();
        }

        /// <summary>
        /// The name match ignores case and takes the first hit; a missing property and a null value
        /// both return an empty string.
        /// </summary>
        public string GetPropertyValue(string propertyName)
        {
            PropertyInfo[] nis = this.GetType().GetProperties();
            for (int i = 0; i < nis.Length; i++)
            {
                if (nis[i].Name.Equals(propertyName, StringComparison.CurrentCultureIgnoreCase))
                {
                    object ob = nis[i].GetValue(this, null);
                    if (ob == null) return string.Empty;
                    return ob.ToString();
                }
            }
            return string.Empty;
        }

        public virtual Type GetConfiguratedType()
        {
            return typeof (object);
        }

        /// <summary>
        /// Values are stored as the raw property objects, not as strings like GetPropertyValue
        /// returns.
        /// </summary>
        public GingerContext GetPropertiesForConfig()
        {
            GingerContext context = new GingerContext();
            
            PropertyInfo [] pis = ReflectionUtils.ExtractPropertiesByAttribute(this.GetType(), typeof (ConfigPropertyNameAttribute));
            for (int i = 0; i < pis.Length; i++)
            {
                ConfigPropertyNameAttribute cpa = pis[i].GetCustomAttribute(typeof (ConfigPropertyNameAttribute))
                             as ConfigPropertyNameAttribute;
                context.Add(cpa.PropertyName, pis[i].GetValue(this));
            }
            return context;
        }

    }
}
