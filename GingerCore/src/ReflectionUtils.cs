/*
 * Reads and writes object properties through reflection, driven mostly by custom attributes. It
 * finds attributed properties, methods and types across the loaded assemblies, copies property
 * values between objects and DataRow columns, contexts and XML, and turns attribute data into
 * configuration metadata such as display names, access modes and editors.
 * ExtractPropertiesByAttribute and AttributeExists serve as the shared filter step, and text
 * values reach properties through TrySetPropertyValueFromString. Type scans cover only assemblies
 * loaded at call time, and most lookups fall back to the property or type name, or to an empty
 * value, when an attribute is absent.
 */
using GingerCore.Config;
using GingerCore.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace GingerCore
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// A null type gives an empty array. GetCustomAttributes with a type argument also matches
        /// attributes derived from that type; a property is kept when it has at least one, in
        /// GetProperties order.
        /// </summary>
        public static PropertyInfo[] ExtractPropertiesByAttribute(Type typeOfObject, Type typeOFPropertyAttribute)
        {
            if (typeOfObject == null)
            {
                return new PropertyInfo[0];
            }
            List<PropertyInfo> properties = new List<PropertyInfo>();
            foreach (PropertyInfo property in typeOfObject.GetProperties())
            {
                if (property.GetCustomAttributes(typeOFPropertyAttribute, true).Length != 0)
                {
                    properties.Add(property);
                }
            }
            return properties.ToArray();
        }

        /// <summary>
        /// Same scan over public methods; GetMethods also lists inherited public methods.
        /// </summary>
        public static MethodInfo[] ExtractMethodsByAttribute(Type typeOfObject, Type typeOfMethodAttribute)
        {
            if (typeOfObject == null)
            {
                return new MethodInfo[0];
            }
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (MethodInfo method in typeOfObject.GetMethods())
            {
                if (method.GetCustomAttributes(typeOfMethodAttribute, true).Length != 0)
                {
                    methods.Add(method);
                }
            }
            return methods.ToArray();
        }

        /// <summary>
        /// A null info throws on the first call; an empty attribute array gives false.
        /// </summary>
        public static bool AttributeExists(PropertyInfo info, Type typeOFPropertyAttribute)
        {
            object[] attributes = info.GetCustomAttributes(typeOFPropertyAttribute, true);
            if (attributes == null)
            {
                return false;
            }
            return attributes.Length != 0;
        }

        /// <summary>
        /// Only OverflowException is caught; it gives false and a message in error. Any other
        /// exception propagates, and error stays empty on success.
        /// </summary>
        public static bool AttributeExists(PropertyInfo info, Type typeOFPropertyAttribute, out string error)
        {
            error = string.Empty;
            bool exists = false;
            try
            {
                exists = info.GetCustomAttributes(typeOFPropertyAttribute, true).Length != 0;
            }
            catch (OverflowException e)
            {
                error = "OverflowException occured at " + info.Name + " (" + e.ToString() + ")";
                return false;
            }
            return exists;
        }

        public static bool InterfaceImplemented(this Type t, Type interf)
        {
            if (t == null)
            {
                return false;
            }
            // GetInterfaces lists every interface the type implements, inherited ones included,
            // but not the type itself, so an interface tested against itself gives false. Equality
            // is exact: IEnumerable<int> does not match the open IEnumerable<>.
            foreach (Type implemented in t.GetInterfaces())
            {
                if (implemented.Equals(interf))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool InterfaceImplemented(string typeName, Type interf)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return false;
            }
            // For a name without an assembly part, Type.GetType searches only the calling assembly
            // and the core library, so other types need an assembly-qualified name. An unresolved
            // name returns null and so false.
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                return false;
            }
            return InterfaceImplemented(type, interf);
        }

        public static bool IsIntegerDataType(Type t)
        {
            // Exact type match only: byte, sbyte and nullable types such as int? give false.
            return new Type[] { typeof(short), typeof(int), typeof(long), typeof(ushort), typeof(uint), typeof(ulong) }.Contains(t);
        }

        public static bool IsFloatDataType(Type t)
        {
            // Also an exact match; decimal counts here, while float? gives false.
            return new Type[] { typeof(float), typeof(double), typeof(decimal) }.Contains(t);
        }

        public static bool IsNumericDataType(Type t)
        {
            if (IsIntegerDataType(t))
            {
                return true;
            }
            if (IsFloatDataType(t))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans only assemblies already loaded into the current AppDomain, so a type in an
        /// assembly not yet loaded is missed. Only public exported types are checked. With
        /// withotInterfaces true, interfaces that extend interf are dropped and only classes and
        /// structs remain.
        /// </summary>
        public static Type[] GetTypesWithInterface(Type interf, bool skipGlobalAssemblyCache = true, bool withotInterfaces = true)
        {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Global assembly cache assemblies are read only when skipGlobalAssemblyCache is
                // false.
                if (!assembly.GlobalAssemblyCache || !skipGlobalAssemblyCache)
                {
                    // Dynamic assemblies are passed over, since GetExportedTypes is not supported
                    // for them.
                    if (!assembly.IsDynamic)
                    {
                        Type[] exportedTypes = assembly.GetExportedTypes();
                        for (int i = 0; i < exportedTypes.Length; i++)
                        {
                            if (InterfaceImplemented(exportedTypes[i], interf))
                            {
                                if (!exportedTypes[i].IsInterface || !withotInterfaces)
                                {
                                    types.Add(exportedTypes[i]);
                                }
                            }
                        }
                    }
                }
            }
            return types.ToArray();
        }

        public static Type[] GetTypesForConfig(Type interfaceType, bool showHidden = false)
        {
            Type[] types = GetTypesWithInterface(interfaceType, true, true);
            List<Type> result = new List<Type>();
            for (int i = 0; i < types.Length; i++)
            {
                // Keeps only types that can be instantiated: abstract types and open generics are
                // dropped. Types that ConfigHiddenAttribute marks hidden are dropped too, unless
                // showHidden is set.
                if (!types[i].IsAbstract && !types[i].ContainsGenericParameters)
                {
                    if (!TypeConfigHidden(types[i]) || showHidden)
                    {
                        result.Add(types[i]);
                    }
                }
            }
            return result.ToArray();
        }

        public static Type[] GetChildTypes(Type baseType, bool skipGlobalAssemblyCache = true)
        {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GlobalAssemblyCache || !skipGlobalAssemblyCache)
                {
                    if (!assembly.IsDynamic)
                    {
                        Type[] exportedTypes = assembly.GetExportedTypes();
                        for (int i = 0; i < exportedTypes.Length; i++)
                        {
                            // IsSubclassOf is strict, so baseType itself is excluded, and it
                            // returns false for interfaces; GetTypesWithInterface covers those.
                            if (exportedTypes[i].IsSubclassOf(baseType))
                            {
                                types.Add(exportedTypes[i]);
                            }
                        }
                    }
                }
            }
            return types.ToArray();
        }

        public static Type[] GetChildTypesForConfig(Type baseType, bool showHidden = false)
        {
            // Applies the same concrete, closed and not-hidden filter as GetTypesForConfig, here
            // to subclasses.
            Type[] types = GetChildTypes(baseType, true);
            List<Type> result = new List<Type>();
            for (int i = 0; i < types.Length; i++)
            {
                if (!types[i].IsAbstract && !types[i].ContainsGenericParameters)
                {
                    if (!TypeConfigHidden(types[i]) || showHidden)
                    {
                        result.Add(types[i]);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the first match in assembly load order, compared case-insensitively under the
        /// current culture. The comparison is against FullName, or against AssemblyQualifiedName
        /// when qualifiedName is set; that form carries version and key details, which must then
        /// match too. Returns null when nothing matches.
        /// </summary>
        public static Type FindTypeInDomain(string typeName, bool qualifiedName = false, bool skipGlobalAssemblyCache = true)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GlobalAssemblyCache || !skipGlobalAssemblyCache)
                {
                    if (!assembly.IsDynamic)
                    {
                        Type[] exportedTypes = assembly.GetExportedTypes();
                        for (int i = 0; i < exportedTypes.Length; i++)
                        {
                            if (!qualifiedName)
                            {
                                if (exportedTypes[i].FullName.Equals(typeName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    return exportedTypes[i];
                                }
                            }
                            else if (exportedTypes[i].AssemblyQualifiedName.Equals(typeName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                return exportedTypes[i];
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static bool PropertiesMatch(object item, IGingerValuesContext propertiesContext)
        {
            // Every key in the context must name a public property of item whose value is non-null
            // and equal to the context value; an empty key list matches any item.
            string[] keys = propertiesContext.Keys;
            for (int i = 0; i < keys.Length; i++)
            {
                PropertyInfo property = item.GetType().GetProperty(keys[i]);
                if (property == null)
                {
                    return false;
                }
                object value = property.GetValue(item, null);
                if (value == null)
                {
                    return false;
                }
                // Values of the same runtime type are compared with Equals; otherwise their
                // ToString texts are compared, so an int property holding 5 matches a context
                // string "5".
                if (value.GetType().Equals(propertiesContext[keys[i]].GetType()))
                {
                    if (!property.GetValue(item, null).Equals(propertiesContext[keys[i]]))
                    {
                        return false;
                    }
                }
                else if (!value.ToString().Equals(propertiesContext[keys[i]].ToString()))
                {
                    return false;
                }
            }
            return true;
        }

        public static void SetPropertiesFromContext(object item, IGingerValuesContext propertiesContext)
        {
            PropertyInfo[] properties = item.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                // Only writable properties that have an entry in the context are touched; all
                // others keep their values.
                if (properties[i].CanWrite && propertiesContext.Contains(properties[i].Name))
                {
                    // For non-string properties a string context value is parsed first, so "12"
                    // sets an int property to 12. When parsing fails, or the value is not a
                    // string, the raw value is assigned and any exception is swallowed, so "abc"
                    // leaves an int property unchanged.
                    if (!properties[i].PropertyType.Equals(typeof(string)))
                    {
                        object value = propertiesContext[properties[i].Name];
                        if (value != null && value.GetType().Equals(typeof(string)) && TrySetPropertyValueFromString(item, properties[i], value.ToString()))
                        {
                            continue;
                        }
                    }
                    try
                    {
                        properties[i].SetValue(item, propertiesContext[properties[i].Name]);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Copies each column whose name matches a writable public property into inst; DBNull and
        /// missing columns leave the property as it is.
        /// </summary>
        public static void LoadProperties(this object inst, DataRow row)
        {
            PropertyInfo[] properties = inst.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].CanWrite)
                {
                    int columnIndex = row.Table.Columns.IndexOf(properties[i].Name);
                    if (columnIndex >= 0 && !row[columnIndex].Equals(DBNull.Value))
                    {
                        // A value of exactly the property type is assigned directly; otherwise
                        // Convert.ChangeType converts it, for example an int column into a long
                        // property.
                        if (row[columnIndex].GetType().Equals(properties[i].PropertyType))
                        {
                            properties[i].SetValue(inst, row[columnIndex], null);
                        }
                        else
                        {
                            try
                            {
                                properties[i].SetValue(inst, Convert.ChangeType(row[columnIndex], properties[i].PropertyType), null);
                            }
                            catch (InvalidCastException)
                            {
                                try
                                {
                                    properties[i].SetValue(inst, row[columnIndex], null);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void LoadPropertiesDBReflected(object inst, DataRow row)
        {
            // Works only on DBReflected properties. Each one maps to the column named by
            // DataProperty, or to its property name when DataProperty is empty.
            PropertyInfo[] properties = ExtractPropertiesByAttribute(inst.GetType(), typeof(DBReflectedAttribute));
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].CanWrite)
                {
                    int columnIndex;
                    DBReflectedAttribute attribute = properties[i].GetCustomAttribute(typeof(DBReflectedAttribute)) as DBReflectedAttribute;
                    if (string.IsNullOrEmpty(attribute.DataProperty))
                    {
                        columnIndex = row.Table.Columns.IndexOf(properties[i].Name);
                    }
                    else
                    {
                        columnIndex = row.Table.Columns.IndexOf(attribute.DataProperty);
                    }
                    if (columnIndex >= 0 && !row[columnIndex].Equals(DBNull.Value))
                    {
                        // Unlike LoadProperties, no conversion is done: the stored column value
                        // must already be assignable to the property type.
                        properties[i].SetValue(inst, row[columnIndex], null);
                    }
                }
            }
        }

        /// <summary>
        /// Puts every public property, by name, into a new context with its current value, null
        /// values included.
        /// </summary>
        public static GingerContext GetPropertiesContext(this object inst)
        {
            GingerContext context = new GingerContext();
            PropertyInfo[] properties = inst.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                context.Add(properties[i].Name, properties[i].GetValue(inst));
            }
            return context;
        }

        /// <summary>
        /// Same, but only for properties carrying the attribute type atr.
        /// </summary>
        public static GingerContext GetPropertiesContext(object inst, Type atr)
        {
            GingerContext context = new GingerContext();
            PropertyInfo[] properties = inst.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                if (AttributeExists(properties[i], atr))
                {
                    context.Add(properties[i].Name, properties[i].GetValue(inst));
                }
            }
            return context;
        }

        /// <summary>
        /// Writes writable public properties into the same-named columns of row; read-only
        /// properties are not saved, even though they could be read.
        /// </summary>
        public static void SaveProperties(object inst, DataRow row, bool skipPrimaryKey = false)
        {
            PropertyInfo[] properties = inst.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].CanWrite)
                {
                    int columnIndex = row.Table.Columns.IndexOf(properties[i].Name);
                    if (columnIndex >= 0)
                    {
                        // With skipPrimaryKey set, columns that DataUtils.IsPrimaryKey reports are
                        // left untouched.
                        if (!skipPrimaryKey || !DataUtils.IsPrimaryKey(row.Table.Columns[columnIndex]))
                        {
                            // Columns with an Expression are computed by the DataTable and cannot
                            // be assigned, so they are skipped.
                            if (string.IsNullOrEmpty(row.Table.Columns[columnIndex].Expression))
                            {
                                object value = properties[i].GetValue(inst, null);
                                // Null is stored as DBNull.Value, the DataRow form of a missing
                                // value.
                                if (value == null)
                                {
                                    row[columnIndex] = DBNull.Value;
                                }
                                else
                                {
                                    row[columnIndex] = value;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as SaveProperties, but over DBReflected properties, using the column named by
        /// DataProperty when it is set.
        /// </summary>
        public static void SavePropertiesDBReflected(object inst, DataRow row, bool skipPrimaryKey = false)
        {
            PropertyInfo[] properties = ExtractPropertiesByAttribute(inst.GetType(), typeof(DBReflectedAttribute));
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].CanWrite)
                {
                    int columnIndex;
                    DBReflectedAttribute attribute = properties[i].GetCustomAttribute(typeof(DBReflectedAttribute)) as DBReflectedAttribute;
                    if (string.IsNullOrEmpty(attribute.DataProperty))
                    {
                        columnIndex = row.Table.Columns.IndexOf(properties[i].Name);
                    }
                    else
                    {
                        columnIndex = row.Table.Columns.IndexOf(attribute.DataProperty);
                    }
                    if (columnIndex >= 0)
                    {
                        if (!skipPrimaryKey || !DataUtils.IsPrimaryKey(row.Table.Columns[columnIndex]))
                        {
                            if (string.IsNullOrEmpty(row.Table.Columns[columnIndex].Expression))
                            {
                                object value = properties[i].GetValue(inst, null);
                                if (value == null)
                                {
                                    row[columnIndex] = DBNull.Value;
                                }
                                else
                                {
                                    row[columnIndex] = value;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives DataProperty when it holds non-whitespace text. Otherwise it gives the property
        /// name, which also covers a property with no DBReflected attribute.
        /// </summary>
        public static string GetPropertyDBReflectedName(PropertyInfo property)
        {
            DBReflectedAttribute attribute = property.GetCustomAttribute(typeof(DBReflectedAttribute)) as DBReflectedAttribute;
            if (attribute == null)
            {
                return property.Name;
            }
            if (string.IsNullOrWhiteSpace(attribute.DataProperty))
            {
                return property.Name;
            }
            return attribute.DataProperty;
        }

        public static PropertyInfo FindProperty(object inst, string propertyName)
        {
            // Public properties only, matched case-sensitively; null when none is found.
            return inst.GetType().GetProperty(propertyName);
        }

        public static bool TrySetPropertyValue(object inst, string propertyName, object propertyValue)
        {
            PropertyInfo property = FindProperty(inst, propertyName);
            if (property == null)
            {
                return false;
            }
            try
            {
                // Enums are parsed case-sensitively from the value's text, such as "Red" or "2",
                // and an unknown name throws and yields false. A null value for an enum property
                // changes nothing but still returns true.
                if (property.PropertyType.IsEnum)
                {
                    if (propertyValue != null)
                    {
                        property.SetValue(inst, Enum.Parse(property.PropertyType, propertyValue.ToString()));
                    }
                }
                else
                {
                    // Other types are assigned as given, with no conversion; a type mismatch
                    // throws and yields false.
                    property.SetValue(inst, propertyValue);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool TrySetPropertyValueFromString(object inst, PropertyInfo info, string propertyValueString)
        {
            if (info == null)
            {
                return false;
            }
            // Enum text is parsed case-sensitively; a failure gives false and leaves the property
            // unchanged.
            if (info.PropertyType.IsEnum)
            {
                try
                {
                    info.SetValue(inst, Enum.Parse(info.PropertyType, propertyValueString));
                }
                catch
                {
                    return false;
                }
                return true;
            }
            // value stays null until a type branch parses. At most one branch can match, and any
            // failed parse returns false at once.
            object value = null;
            if (info.PropertyType.Equals(typeof(int)))
            {
                int intValue;
                if (int.TryParse(propertyValueString, out intValue))
                {
                    value = intValue;
                }
                else
                {
                    return false;
                }
            }
            if (info.PropertyType.Equals(typeof(float)))
            {
                float floatValue;
                if (float.TryParse(propertyValueString, out floatValue))
                {
                    value = floatValue;
                }
                else
                {
                    return false;
                }
            }
            if (info.PropertyType.Equals(typeof(double)))
            {
                double doubleValue;
                // These TryParse calls use the current culture, so decimal separators and date
                // formats follow the machine settings; "1,5" reads as a number only where the
                // comma is the decimal separator.
                if (double.TryParse(propertyValueString, out doubleValue))
                {
                    value = doubleValue;
                }
                else
                {
                    return false;
                }
            }
            if (info.PropertyType.Equals(typeof(decimal)))
            {
                decimal decimalValue;
                if (decimal.TryParse(propertyValueString, out decimalValue))
                {
                    value = decimalValue;
                }
                else
                {
                    return false;
                }
            }
            if (info.PropertyType.Equals(typeof(DateTime)))
            {
                DateTime dateValue;
                if (DateTime.TryParse(propertyValueString, out dateValue))
                {
                    value = dateValue;
                }
                else
                {
                    return false;
                }
            }
            if (info.PropertyType.Equals(typeof(bool)))
            {
                bool boolValue;
                if (bool.TryParse(propertyValueString, out boolValue))
                {
                    value = boolValue;
                }
                else
                {
                    return false;
                }
            }
            // Types without a branch, such as string, long or int?, receive the text itself. For a
            // non-string type SetValue then throws and the method returns false, so "5" cannot set
            // a long property.
            if (value == null)
            {
                value = propertyValueString;
            }
            try
            {
                info.SetValue(inst, value);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void CheckTableForTypeProperties(Type t, DataTable table)
        {
            PropertyInfo[] properties = t.GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                // Adds a column for each public property that lacks NotDataFieldAttribute and is
                // absent from the table; existing columns are neither checked nor changed.
                if (!AttributeExists(properties[i], typeof(NotDataFieldAttribute)) && table.Columns.IndexOf(properties[i].Name) < 0)
                {
                    // DataColumn does not accept Nullable<T> as its type, so an int? property gets
                    // an int column.
                    if (IsNullable(properties[i].PropertyType))
                    {
                        table.Columns.Add(properties[i].Name, Nullable.GetUnderlyingType(properties[i].PropertyType));
                    }
                    else
                    {
                        table.Columns.Add(properties[i].Name, properties[i].PropertyType);
                    }
                }
            }
        }

        public static void CreatePrimaryKeyByProperties(Type t, DataTable table)
        {
            PropertyInfo[] properties = ExtractPropertiesByAttribute(t, typeof(PrimaryKeyAttribute));
            // With no PrimaryKey properties the table key is left as it is. Otherwise the key is
            // replaced by the columns found, in GetProperties order. Attributed properties without
            // a column are skipped, and when none has a column the key becomes empty.
            if (properties.Length != 0)
            {
                List<DataColumn> keyColumns = new List<DataColumn>();
                for (int i = 0; i < properties.Length; i++)
                {
                    int columnIndex = table.Columns.IndexOf(properties[i].Name);
                    if (columnIndex >= 0)
                    {
                        keyColumns.Add(table.Columns[columnIndex]);
                    }
                }
                table.PrimaryKey = keyColumns.ToArray();
            }
        }

        public static bool IsNullable(Type t)
        {
            // True only for Nullable<T> value types; reference types give false.
            return Nullable.GetUnderlyingType(t) != null;
        }

        public static bool IsTypeOrSubClass(this Type exploredType, Type parentType, Type exceptedType = null)
        {
            // A null exploredType never matches, while a null parentType matches any non-null
            // type.
            if (exploredType == null)
            {
                return false;
            }
            if (parentType == null)
            {
                return true;
            }
            // For an interface parent the type must implement it, and exceptedType and its
            // subclasses are excluded even when they implement it.
            if (parentType.IsInterface && InterfaceImplemented(exploredType, parentType))
            {
                if (exceptedType == null)
                {
                    return true;
                }
                if (exploredType.Equals(exceptedType))
                {
                    return false;
                }
                if (exploredType.IsSubclassOf(exceptedType))
                {
                    return false;
                }
                return true;
            }
            // The parent itself always matches, even when it equals exceptedType. This also covers
            // an interface checked against itself, which InterfaceImplemented rejects.
            if (exploredType.Equals(parentType))
            {
                return true;
            }
            // Subclasses match unless they are exceptedType or derive from it. With C : B : A,
            // IsTypeOrSubClass(C, A, B) is false and IsTypeOrSubClass(B, A, null) is true.
            if (exploredType.IsSubclassOf(parentType))
            {
                if (exceptedType == null)
                {
                    return true;
                }
                if (exploredType.Equals(exceptedType))
                {
                    return false;
                }
                if (exploredType.IsSubclassOf(exceptedType))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool IsTypeOrSubClass(string exploredTypeName, string parentTypeName, GingerAppManager manager)
        {
            // Without a manager, names are resolved without throwing. An unresolved explored name
            // gives false, but an unresolved parent name gives null, which the Type overload
            // treats as matching any type.
            if (manager == null)
            {
                Type exploredType = Type.GetType(exploredTypeName, false);
                Type parentType = Type.GetType(parentTypeName, false);
                return IsTypeOrSubClass(exploredType, parentType, null);
            }
            // With a manager, an unresolved name throws; the error is reported as critical under
            // the configuration name, and false is returned.
            try
            {
                Type exploredType = Type.GetType(exploredTypeName, true);
                Type parentType = Type.GetType(parentTypeName, true);
                return IsTypeOrSubClass(exploredType, parentType, null);
            }
            catch (Exception ex)
            {
                manager.SendMessage(ex, manager.ConfigManager.ConfigurationName, MessageLevel.critical);
                return false;
            }
        }

        public static bool PropertyIsKey(PropertyInfo info)
        {
            return AttributeExists(info, typeof(PropertyIsKeyAttribute));
        }

        /// <summary>
        /// An explicit PropertyValueTypeAttribute wins; otherwise
        /// ConfigurationManager.GetGingerTypeOfType derives the type from the property's CLR type.
        /// </summary>
        public static GingerValueType PropertyGingerValueType(PropertyInfo info)
        {
            if (!AttributeExists(info, typeof(PropertyValueTypeAttribute)))
            {
                return ConfigurationManager.GetGingerTypeOfType(info.PropertyType);
            }
            return (info.GetCustomAttribute(typeof(PropertyValueTypeAttribute)) as PropertyValueTypeAttribute).ValueType;
        }

        /// <summary>
        /// Like GetPropertyDBReflectedName, but only an empty DataProperty falls back to the name,
        /// so a DataProperty made of spaces is returned as it is.
        /// </summary>
        public static string PropertyDataName(PropertyInfo info)
        {
            if (AttributeExists(info, typeof(DBReflectedAttribute)))
            {
                DBReflectedAttribute attribute = info.GetCustomAttribute(typeof(DBReflectedAttribute)) as DBReflectedAttribute;
                if (string.IsNullOrEmpty(attribute.DataProperty))
                {
                    return info.Name;
                }
                return attribute.DataProperty;
            }
            return info.Name;
        }

        /// <summary>
        /// notAssignedValue is the caller's default for properties without
        /// PropertyVisibleAttribute.
        /// </summary>
        public static bool PropertyIsVisible(PropertyInfo info, bool notAssignedValue)
        {
            if (AttributeExists(info, typeof(PropertyVisibleAttribute)))
            {
                return (info.GetCustomAttribute(typeof(PropertyVisibleAttribute)) as PropertyVisibleAttribute).Value;
            }
            return notAssignedValue;
        }

        public static string PropertyAppSettingsKeyName(PropertyInfo info)
        {
            if (AttributeExists(info, typeof(PropertyGingerAppKeyAttribute)))
            {
                return (info.GetCustomAttribute(typeof(PropertyGingerAppKeyAttribute)) as PropertyGingerAppKeyAttribute).KeyName;
            }
            return string.Empty;
        }

        public static void FillXMLNodeChildProperties(this XmlNode node, object inst, Type attributeType)
        {
            // Appends one child element per attributed property whose value is neither null nor
            // DBNull, named after the property, with ToString as its text. node must belong to a
            // document: for an XmlDocument itself OwnerDocument is null, and the call throws.
            PropertyInfo[] properties = ExtractPropertiesByAttribute(inst.GetType(), attributeType);
            for (int i = 0; i < properties.Length; i++)
            {
                object value = properties[i].GetValue(inst);
                if (!ValueUtils.IsNullOrDBNull(value))
                {
                    XmlElement element = node.OwnerDocument.CreateElement(properties[i].Name);
                    element.InnerText = value.ToString();
                    node.AppendChild(element);
                }
            }
        }

        public static XmlDocument GetPropertiesXML(object inst, Type atributeType)
        {
            // Builds a new document with a UserProperties root and one element per attributed
            // property; Convert.ToString turns null values into empty text. SetPropertiesFromXML
            // can read such a document back, but an empty text fails to parse for an int property
            // and leaves it unchanged.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("UserProperties");
            doc.AppendChild(root);
            PropertyInfo[] properties = ExtractPropertiesByAttribute(inst.GetType(), atributeType);
            for (int i = 0; i < properties.Length; i++)
            {
                XmlNode propertyNode = doc.CreateNode(XmlNodeType.Element, properties[i].Name, string.Empty);
                propertyNode.InnerText = Convert.ToString(properties[i].GetValue(inst));
                root.AppendChild(propertyNode);
            }
            return doc;
        }

        public static void SetPropertiesFromXML(this object inst, XmlDocument doc, Type attributeType = null)
        {
            // Reads the root element's children, whose node names must match property names
            // case-sensitively. Text and comment nodes match nothing and are skipped. Parse
            // failures are ignored and leave the property unchanged.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                PropertyInfo property = inst.GetType().GetProperty(node.Name);
                if (property != null && property.CanWrite)
                {
                    if (attributeType == null || AttributeExists(property, attributeType))
                    {
                        TrySetPropertyValueFromString(inst, property, node.InnerText);
                    }
                }
            }
        }

        public static void SetPropertiesFromXML(object inst, XmlNode doc, Type attributeType = null)
        {
            // Reads the children of doc directly, so the parent element must be passed; a call
            // with an XmlDocument resolves to the other overload instead. Read-only properties are
            // not filtered out here, but TrySetPropertyValueFromString returns false for them.
            foreach (XmlNode node in doc.ChildNodes)
            {
                PropertyInfo property = inst.GetType().GetProperty(node.Name);
                if (property != null)
                {
                    if (attributeType == null || AttributeExists(property, attributeType))
                    {
                        TrySetPropertyValueFromString(inst, property, node.InnerText);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string both for a missing property and for a null value, so the two
        /// cases look the same.
        /// </summary>
        public static string GetPropertyDisplayString(object inst, string propertyName)
        {
            PropertyInfo property = FindProperty(inst, propertyName);
            if (property == null)
            {
                return string.Empty;
            }
            object value = property.GetValue(inst, null);
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        public static IGingerFormatter PropertyFormatter(PropertyInfo info)
        {
            // Creates a new formatter on each call through the public parameterless constructor of
            // TypeOfFormatter, which the formatter type must have. A type that is not an
            // IGingerFormatter gives null, as does a property without the attribute.
            if (AttributeExists(info, typeof(PropertyValueFormatterTypeAttribute)))
            {
                return (info.GetCustomAttribute(typeof(PropertyValueFormatterTypeAttribute)) as PropertyValueFormatterTypeAttribute).TypeOfFormatter.GetConstructor(new Type[0]).Invoke(null) as IGingerFormatter;
            }
            return null;
        }

        public static string PropertyDisplayName(PropertyInfo info)
        {
            // Falls back to the property name when PropertyDisplayNameAttribute is absent.
            if (AttributeExists(info, typeof(PropertyDisplayNameAttribute)))
            {
                return info.GetCustomAttribute<PropertyDisplayNameAttribute>().DicsplayName;
            }
            return info.Name;
        }

        public static string PropertyMissingValueText(PropertyInfo info)
        {
            if (AttributeExists(info, typeof(PropertyValueMissingTextAttribute)))
            {
                return info.GetCustomAttribute<PropertyValueMissingTextAttribute>().MissingValueText;
            }
            return string.Empty;
        }

        public static string PropertyEditedInvokeMethod(PropertyInfo info)
        {
            // An empty string means no method is configured for editing.
            if (AttributeExists(info, typeof(InvokeMethodOnEditAttribute)))
            {
                return info.GetCustomAttribute<InvokeMethodOnEditAttribute>().MethodName;
            }
            return string.Empty;
        }

        public static bool PropertyGetValuesMethodName(PropertyInfo info, out string methodName, out bool exactly)
        {
            exactly = false;
            methodName = null;
            // True only with ConfigGetListMethodAttribute, in which case methodName and exactly
            // come from it; otherwise they stay null and false.
            if (AttributeExists(info, typeof(ConfigGetListMethodAttribute)))
            {
                ConfigGetListMethodAttribute attribute = info.GetCustomAttribute<ConfigGetListMethodAttribute>();
                methodName = attribute.MethodName;
                exactly = attribute.Exactly;
                return true;
            }
            return false;
        }

        public static bool PropertyGetDisplayValueMethodName(PropertyInfo info, out string methodName)
        {
            methodName = null;
            if (AttributeExists(info, typeof(ConfigGetDisplayValueMethodAttribute)))
            {
                ConfigGetDisplayValueMethodAttribute attribute = info.GetCustomAttribute<ConfigGetDisplayValueMethodAttribute>();
                methodName = attribute.MethodName;
                return true;
            }
            return false;
        }

        public static bool PropertyEditable(PropertyInfo info)
        {
            // An explicit PropertyEditableAttribute overrides CanWrite, so even a read-only
            // property can be reported editable; without the attribute, editability follows
            // CanWrite.
            if (AttributeExists(info, typeof(PropertyEditableAttribute)))
            {
                return info.GetCustomAttribute<PropertyEditableAttribute>().Editable;
            }
            if (!info.CanWrite)
            {
                return false;
            }
            return true;
        }

        public static bool PropertyEditableByUser(PropertyInfo info)
        {
            // Needs both UserPropertyAttribute and its AllowUserEdit flag.
            return AttributeExists(info, typeof(UserPropertyAttribute)) && info.GetCustomAttribute<UserPropertyAttribute>().AllowUserEdit;
        }

        public static string PropertyDescription(PropertyInfo info)
        {
            if (AttributeExists(info, typeof(PropertyDescriptionAttribute)))
            {
                return info.GetCustomAttribute<PropertyDescriptionAttribute>().Description;
            }
            return string.Empty;
        }

        public static string PropertyEditorTypeName(PropertyInfo info)
        {
            if (AttributeExists(info, typeof(PropertyStringEditorTypeAttribute)))
            {
                return info.GetCustomAttribute<PropertyStringEditorTypeAttribute>().TypeName;
            }
            return string.Empty;
        }

        public static Dictionary<string, object> PropertyCustomValues(PropertyInfo info)
        {
            // Returns null, not an empty dictionary, when the attribute is absent.
            return (info.GetCustomAttribute(typeof(PropertyValuesDictionaryAttribute)) as PropertyValuesDictionaryAttribute)?.Properties;
        }

        public static bool CustomEdiitorDefined(PropertyInfo info)
        {
            return AttributeExists(info, typeof(PropertyStringEditorTypeAttribute));
        }

        public static object PropertyDefaultValueConfigurated(PropertyInfo info)
        {
            // Null means no attribute, but an attribute holding null returns null as well, so the
            // two cannot be told apart.
            if (AttributeExists(info, typeof(PropertyDefaultValueAttribute)))
            {
                return info.GetCustomAttribute<PropertyDefaultValueAttribute>().Value;
            }
            return null;
        }

        public static string PropertyConfigBaseName(PropertyInfo info)
        {
            if (AttributeExists(info, typeof(ConfigPropertyNameAttribute)))
            {
                return info.GetCustomAttribute<ConfigPropertyNameAttribute>().PropertyName;
            }
            return string.Empty;
        }

        public static AccessMode PropertyConfigAccess(PropertyInfo info)
        {
            // Without ConfigNotEditableAttribute a property is editable; with it, Hidden chooses
            // hidden over readOnly.
            AccessMode access = AccessMode.editable;
            if (AttributeExists(info, typeof(ConfigNotEditableAttribute)))
            {
                if (info.GetCustomAttribute<ConfigNotEditableAttribute>().Hidden)
                {
                    access = AccessMode.hidden;
                }
                else
                {
                    access = AccessMode.readOnly;
                }
            }
            return access;
        }

        public static bool TypeIsCompaund(Type t)
        {
            // Goes through IsTypeOrSubClass, so CompaundItem itself counts, and a null type gives
            // false.
            if (IsTypeOrSubClass(t, typeof(CompaundItem), null))
            {
                return true;
            }
            return false;
        }

        public static bool TypeHasKeyProperty(Type t)
        {
            // Any public property named exactly Key counts, whatever its type.
            if (t.GetProperty("Key") == null)
            {
                return false;
            }
            return true;
        }

        public static string TypeConfigDescription(Type t)
        {
            Attribute attribute = t.GetCustomAttribute(typeof(ConfigDescriptionAttribute));
            if (attribute == null)
            {
                return string.Empty;
            }
            return ((ConfigDescriptionAttribute)attribute).Description;
        }

        public static bool TypeConfigHidden(Type t)
        {
            Attribute attribute = t.GetCustomAttribute(typeof(ConfigHiddenAttribute));
            if (attribute == null)
            {
                return false;
            }
            return ((ConfigHiddenAttribute)attribute).Hidden;
        }

        public static string TypeConfigDisplayName(Type t)
        {
            // A null type gives an empty string; without ConfigDisplayNameAttribute the result is
            // the short type name.
            if (t == null)
            {
                return string.Empty;
            }
            Attribute attribute = t.GetCustomAttribute(typeof(ConfigDisplayNameAttribute));
            if (attribute == null)
            {
                return t.Name;
            }
            return ((ConfigDisplayNameAttribute)attribute).DisplayName;
        }

        public static int[] GetIntegerPropertiesArray(object[] collection, string propertyName, int missingValue)
        {
            // Yields one int per item, in the same order. The property is looked up on each item's
            // runtime type, so mixed types work. Missing or non-integer properties give
            // missingValue, and Convert.ToInt32 throws OverflowException for long or ulong values
            // beyond the int range.
            List<int> values = new List<int>();
            for (int i = 0; i < collection.Length; i++)
            {
                object item = collection[i];
                PropertyInfo property = item.GetType().GetProperty(propertyName);
                if (property == null)
                {
                    values.Add(missingValue);
                }
                else if (IsIntegerDataType(property.PropertyType))
                {
                    values.Add(Convert.ToInt32(property.GetValue(item)));
                }
                else
                {
                    values.Add(missingValue);
                }
            }
            return values.ToArray();
        }

        public static void SetIntegerPropertiesToList(int[] values, object[] collection, string propertyName)
        {
            // Pairs values and items by index and stops at the shorter array.
            for (int i = 0; i < values.Length; i++)
            {
                if (i >= collection.Length)
                {
                    return;
                }
                object item = collection[i];
                PropertyInfo property = item.GetType().GetProperty(propertyName);
                if (property != null)
                {
                    // Integer properties get the value converted to their own type, such as long,
                    // and -1 into a uint property throws OverflowException. Other property types
                    // receive the boxed int. Exceptions are not caught.
                    property.SetValue(item, IsIntegerDataType(property.PropertyType) ? Convert.ChangeType(values[i], property.PropertyType) : values[i]);
                }
            }
        }

        public static MethodInfo GetStaticMethod(Type t, string methodName)
        {
            // Looks up a public method by name. The name must not be overloaded, or GetMethod
            // throws AmbiguousMatchException. Instance methods give null.
            MethodInfo method = t.GetMethod(methodName);
            if (method == null)
            {
                return null;
            }
            if (method.IsStatic)
            {
                return method;
            }
            return null;
        }

        public static MethodInfo GetConfigMethod(ConfigItem item, string methodName)
        {
            // Unlike GetStaticMethod, this returns instance and static methods alike.
            return item.GetType().GetMethod(methodName);
        }

        public static string[] GetIgnoreConfigMembers(Type t)
        {
            // Each missing step, from type to attribute to method to an enumerable result, gives
            // an empty array. The named method is invoked with no arguments, so it must be static
            // and parameterless.
            if (t == null)
            {
                return new string[0];
            }
            Attribute attribute = t.GetCustomAttribute(typeof(ConfigGetIgnoreConfigMethodAttribute));
            if (attribute == null)
            {
                return new string[0];
            }
            MethodInfo method = GetStaticMethod(t, ((ConfigGetIgnoreConfigMethodAttribute)attribute).MethodName);
            if (method == null)
            {
                return new string[0];
            }
            object result = method.Invoke(null, null);
            if (result == null)
            {
                return new string[0];
            }
            IEnumerable members = result as IEnumerable;
            if (members == null)
            {
                return new string[0];
            }
            List<string> names = new List<string>();
            // Each element becomes text through ToString; a method that returns a string, which is
            // itself enumerable, yields one entry per character.
            foreach (object member in members)
            {
                names.Add(member.ToString());
            }
            return names.ToArray();
        }

        public static string[] GetIgnoreConfigMembers(ConfigItem item)
        {
            Attribute attribute = item.GetType().GetCustomAttribute(typeof(ConfigGetIgnoreConfigMethodAttribute));
            if (attribute == null)
            {
                return new string[0];
            }
            MethodInfo method = GetConfigMethod(item, ((ConfigGetIgnoreConfigMethodAttribute)attribute).MethodName);
            if (method == null)
            {
                return new string[0];
            }
            // Invoked on item, so the configured method may be an instance member; a static one
            // also works, because Invoke then ignores the target.
            object result = method.Invoke(item, null);
            if (result == null)
            {
                return new string[0];
            }
            IEnumerable members = result as IEnumerable;
            if (members == null)
            {
                return new string[0];
            }
            List<string> names = new List<string>();
            foreach (object member in members)
            {
                names.Add(member.ToString());
            }
            return names.ToArray();
        }

        public static Type GetPropertyGingerSerialObjectType(PropertyInfo prop)
        {
            // The property must carry PropertyGingerSerialObjectAttribute; otherwise the cast
            // gives null and the member access throws.
            return (prop.GetCustomAttribute(typeof(PropertyGingerSerialObjectAttribute)) as PropertyGingerSerialObjectAttribute).GingerSerialObjectType;
        }

        public static string GetPropertyGingerSerialObjectFormattedValue(PropertyInfo info, object propValue)
        {
            if (propValue == null)
            {
                return string.Empty;
            }
            // A fresh serializer is created on each call from the attribute's type through its
            // public parameterless constructor. It receives the value's text through
            // SetSerializeString, and GetFormattedValue then supplies the result.
            GingerSerialObjectBase serialObject = GetPropertyGingerSerialObjectType(info).GetConstructor(new Type[0]).Invoke(null) as GingerSerialObjectBase;
            serialObject.SetSerializeString(propValue.ToString());
            return serialObject.GetFormattedValue();
        }

        public static bool ExecuteValuesControllerDialog(ValueControllerSet valueControllers, string caption, string description)
        {
            // Looks for GingerWinForms.dll in the application's BinPath; without it no dialog is
            // shown and false is returned.
            string assemblyPath = Path.Combine(valueControllers.AppManager.BinPath, "GingerWinForms.dll");
            if (File.Exists(assemblyPath))
            {
                // Loading from bytes does not lock the file, but each call loads a separate copy
                // of the assembly, whose types differ from any copy loaded by path.
                Type inputUtilsType = Assembly.Load(File.ReadAllBytes(assemblyPath)).GetType("GingerWinForms.InputUtils");
                if (inputUtilsType == null)
                {
                    return false;
                }
                // The static ValueControllerSetDialog method receives the set, caption and
                // description, and its result is read as a bool with false as the default.
                return ValueUtils.ValueAsBool(inputUtilsType.GetMethod("ValueControllerSetDialog").Invoke(null, new object[] { valueControllers, caption, description }), false);
            }
            return false;
        }

        private static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            // Walks toCheck and its base classes up to object, comparing each one's generic type
            // definition with generic, so List<int> against typeof(List<>) gives true. Implemented
            // interfaces are not checked.
            for (; toCheck != null && toCheck != typeof(object); toCheck = toCheck.BaseType)
            {
                Type current = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == current)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
