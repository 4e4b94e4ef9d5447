/*
 * Replaces repeated reflection calls with compiled delegates for reading and writing properties of
 * T. CashedPropertyAccessor compiles a getter, and a setter for writable properties, from
 * expression trees when it is constructed, so the reflection cost is paid once per property.
 * PropertiesAccessorSet indexes accessors by property name, and DataFieldsPropertiesAccessorSet
 * indexes them by the IDataField entries of a DataFieldSet. In both sets an unknown key makes Get
 * return null and Set do nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace GingerCore.Utils
{
    public class CashedPropertyAccessor<T>
    {
        Func<T, object> getter;

        Action<T, object> settter;

        /// <summary>
        /// The getter is always compiled, but the setter only when the property is writable, so Set
        /// on a read-only property is silently ignored.
        /// </summary>
        public CashedPropertyAccessor(PropertyInfo propertyInfo)
        {
            getter = CreateGetter(propertyInfo);
            if (propertyInfo.CanWrite)
                settter = CreateSetter(propertyInfo);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        Func<T, object> CreateGetter(PropertyInfo propertyInfo)
        {

            ParameterExpression instanceParameter = Expression.Parameter(typeof(T), "instance");

            MemberExpression instanceProperty = Expression.Property(instanceParameter, propertyInfo);

            // TypeAs to object boxes value-type results, so an int property comes back as a boxed
            // int.
            UnaryExpression valueCast = Expression.TypeAs(instanceProperty, typeof(Object)); 

            Expression<Func<T, object>> lambda = Expression.Lambda<Func<T, object>>(valueCast, instanceParameter);
            return lambda.Compile();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        Action<T, object> CreateSetter(PropertyInfo propertyInfo)
        {
            ParameterExpression instanceParameter = Expression.Parameter(typeof(T), "instance");
            ParameterExpression valueParameter = Expression.Parameter(typeof(Object), "value");

            MemberExpression instanceProperty = Expression.Property(instanceParameter, propertyInfo);
            
            // For value-type properties, Convert from object is an unbox that requires the exact
            // boxed type: a boxed int cannot set a long property and throws InvalidCastException,
            // and null fails as well.
            UnaryExpression valueCast = Expression.Convert(valueParameter, propertyInfo.PropertyType);

            BinaryExpression assignExp = Expression.Assign(instanceProperty, valueCast);

            Expression<Action<T,object>> lambda = Expression.Lambda<Action<T, object>>(assignExp, instanceParameter, valueParameter);
            return lambda.Compile();
        }

        public object Get(T instance)
        {
            return getter(instance);
        }

        public void Set(T instance, object value)
        {
            settter?.Invoke(instance, value);
        }
    }

    public class PropertiesAccessorSet<T>
    {
        /// <summary>
        /// Lookups ignore case using the current culture, so "price" and "Price" reach the same
        /// accessor.
        /// </summary>
        Dictionary<string, CashedPropertyAccessor<T>> _dict = new Dictionary<string, CashedPropertyAccessor<T>>(StringComparer.CurrentCultureIgnoreCase);

        public PropertiesAccessorSet()
        {
            PropertyInfo[] lst = ReflectionUtils.ExtractPropertiesByAttribute(typeof(T), typeof(PropertyIsDataFieldAttribute));
            foreach (PropertyInfo pinf in lst)
            {
                // When two properties share a name, the first one returned by ReflectionUtils
                // keeps the slot.
                if (!_dict.ContainsKey(pinf.Name))
                    _dict[pinf.Name] = new CashedPropertyAccessor<T>(pinf);
            }
        }

        public PropertiesAccessorSet(string[] propertyNames)
        {
            foreach (string propName in propertyNames)
            {
                // Names with no matching public instance property are skipped silently, and the
                // caller's spelling becomes the key.
                PropertyInfo pinf = typeof(T).GetProperty(propName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                if (pinf != null && !_dict.ContainsKey(propName))
                    _dict[propName] = new CashedPropertyAccessor<T>(pinf);
            }
        }

        public bool Contains(string propertyName)
        {
            return _dict.ContainsKey(propertyName);
        }

        public object Get(T inst, string propertyName)
        {
            if (_dict.ContainsKey(propertyName))
                return _dict[propertyName].Get(inst);

            return null;
        }

        public void Set(T inst,  string propertyName, object propertyValue)
        {
            if (_dict.ContainsKey(propertyName))
                _dict[propertyName].Set(inst, propertyValue);
        }
    }

    public class DataFieldsPropertiesAccessorSet<T>
    {
        Dictionary<IDataField, CashedPropertyAccessor<T>> _dict = new Dictionary<IDataField, CashedPropertyAccessor<T>>();

        public DataFieldsPropertiesAccessorSet(DataFieldSet dataFieldsSet)
        {
            Type t = typeof(T);
            foreach (DataField df in dataFieldsSet)
            {
                // GetProperty is case-sensitive here, so a field whose name differs from the
                // property only in case is skipped; Add throws if two fields of the set compare
                // equal.
                PropertyInfo pinf = t.GetProperty(df.FieldName);
                if (pinf != null)
                {
                    CashedPropertyAccessor<T> cpa = new CashedPropertyAccessor<T>(pinf);
                    if (cpa != null)
                        _dict.Add(df, cpa);
                }
            }
        }

        public bool Contains(IDataField df)
        {
            return _dict.ContainsKey(df);
        }

        public object Get(T inst, IDataField field)
        {
            if (_dict.ContainsKey(field))
                return _dict[field].Get(inst);

            return null;
        }

        public void Set(T inst, IDataField field, object propertyValue)
        {
            if (_dict.ContainsKey(field))
                _dict[field].Set(inst, propertyValue);
        }
    }

}
