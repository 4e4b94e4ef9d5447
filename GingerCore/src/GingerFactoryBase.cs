/*
 * Creates configured runtime objects — data connectors, table and list controllers, components,
 * services, reference books and entity managers — from type names stored in configuration.
 * ProduceType resolves the type: it loads the named assembly when one is given, and otherwise
 * looks the name up, falling back to a search of the current domain. ProduceObject then calls the
 * public parameterless constructor. Failures are reported through the MessageOccured event and
 * produce null results instead of exceptions; the one exception is a reference book without a type
 * name, which throws.
 */
using System;
using System.Reflection;
using GingerCore.Config;

namespace GingerCore
{
    public class GingerFactoryBase
    {
        private void SendMessage(string message, string caption, MessageLevel level)
        {
            // With no subscribers, the message is dropped.
            MessageOccured?.Invoke(this, new MessageEventArgs(message, caption, level));
        }

        /// <summary>
        /// Strips the assembly part from an assembly-qualified name: "Ns.Type, MyAsm" gives
        /// "Ns.Type". A name without a dot is returned unchanged, even if it contains a comma.
        /// </summary>
        private string ExtractTypeName(string src)
        {
            if(!src.Contains("."))
            {
                return src;
            }
            string name = src;
            if(src.Contains(","))
            {
                name = src.Split(new char[] { ',' })[0];
            }
            return name;
        }

        /// <summary>
        /// With an assembly name, loads that assembly by name and looks the type up ignoring case,
        /// throwing when it is missing so the catch reports it. Without one, it tries Type.GetType
        /// and then ReflectionUtils.FindTypeInDomain, and reports only when both fail.
        /// </summary>
        private bool ProduceType(string typeName, string assemblyName, out Type t)
        {
            t = null;
            if(!String.IsNullOrEmpty(assemblyName))
            {
                try
                {
                    Assembly a = System.AppDomain.CurrentDomain.Load(assemblyName);
                    string name = ExtractTypeName(typeName);
                    t = a.GetType(name, true, true);
                }
                catch(Exception ex)
                {
                    SendMessage(ex.Message, "Loading assebly error", MessageLevel.critical);
                    return false;
                }
            }
            else
            {
                try
                {
                    t = System.Type.GetType(typeName, true);
                }
                catch(Exception ex)
                {
                    t = ReflectionUtils.FindTypeInDomain(typeName);
                    if (t == null)
                    {
                        SendMessage(ex.Message, "Reflection type error", MessageLevel.critical);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only a public parameterless constructor is used. If there is none, GetConstructor
        /// returns null and the Invoke call throws, which is caught and reported.
        /// </summary>
        private bool ProduceObject(Type t, out object result)
        {
            result = null;
            try
            {
                result = t.GetConstructor(new Type[] { }).Invoke(null);
                return true;
            }
            catch (Exception ex)
            {
                SendMessage(ex.Message, "Factory error", MessageLevel.critical);
                return false;
            }
        }

        #region IGingerFactory Members

        /// <summary>
        /// Loads the assembly first, so a load failure is reported under its own caption. The type
        /// test then returns null, with no message, for an object that is not an IDataConnector.
        /// </summary>
        public IDataConnector CreateDataConnector(ConfigDataConnector connectorInfo)
        {
            if(!String.IsNullOrEmpty(connectorInfo.AssemblyName))
            {
                try
                {
                    System.AppDomain.CurrentDomain.Load(connectorInfo.AssemblyName);
                }
                catch(Exception ex)
                {
                    SendMessage(ex.Message, "Loading error", MessageLevel.critical);
                    return null;
                }
            }
            if(ProduceType(connectorInfo.ConnectorTypeName, 
                connectorInfo.AssemblyName, 
                out Type t) 
                && ProduceObject(t, out object o) 
                && o is IDataConnector)
            {
                return (IDataConnector)o;
            }
            return null;
        }


        public IDataTableController CreateDataTableController(ConfigDataTableController controllerInfo)
        {
            if(controllerInfo == null)
            {
                SendMessage("Configuration for data controller not supplied", "Error", MessageLevel.critical);
                return null;
            }
            if (ProduceType(controllerInfo.ControllerTypeName,
                controllerInfo.AssemblyName,
                out Type t)
                && ProduceObject(t, out object o))
            {
                // The as cast returns null, with no message, for an object of the wrong type; the
                // same holds in the other Create methods.
                return o as IDataTableController;
            }
            return null;

        }

        public IDataListController CreateDataListController(ConfigDataListController controllerInfo)
        {
            if (controllerInfo == null)
            {
                SendMessage("Configuration for data controller not supplied", "Error", MessageLevel.critical);
                return null;
            }
            if (ProduceType(controllerInfo.ComponentTypeName,
                controllerInfo.AssemblyName,
                out Type t)
                && ProduceObject(t, out object o))
            {
                return o as IDataListController;
            }
            return null;

        }


        public IGingerComponent CreateGingerComponent(ConfigGingerComponent config)
        {
            if(!String.IsNullOrEmpty(config.AssemblyName))
            {
                try
                {
                    System.AppDomain.CurrentDomain.Load(config.AssemblyName);
                }
                catch(Exception ex)
                {
                    SendMessage(ex.Message, "Loading assebly error", MessageLevel.critical);
                    return null;
                }
            }
            if(ProduceType(config.ComponentTypeName, 
                config.AssemblyName, out Type t) 
                && ProduceObject(t, out object o))
            {
                return o as IGingerComponent;
            }
            return null;
        }


        /// <summary>
        /// Services are resolved from the type name alone. A missing type and a failed or wrongly
        /// typed instance are each reported with their own message.
        /// </summary>
        public IGingerService CreateService(ConfigService serviceInfo)
        {
            if (serviceInfo == null)
            {
                SendMessage("Configuration for service not supplied", "Error", MessageLevel.critical);
                return null;
            }
            // Имя сборки сервисам не нужно, могут быть только глобальные сервисы
            if(ProduceType(serviceInfo.ServiceTypeName, 
                String.Empty, 
                out Type t))
            {
                IGingerService service = ProduceObject(t, out object o) ? o as IGingerService : null;
                if(service != null)
                {
                    return service;
                }
                else
                {
                    SendMessage("Unable to create instatnce of '" + serviceInfo.DisplayName + "'", "Factory error", MessageLevel.critical);
                    return null;
                }
            }
            else
            {
                SendMessage("Unable to get type '" + serviceInfo.ServiceTypeName + "'.", "Configuration error", MessageLevel.critical);
                return null;
            }
        }

        public IReferenceBook CreateReferenceBook(ConfigReferenceBook referenceInfo)
        {
            if (referenceInfo == null)
            {
                SendMessage("Configuration for reference book not supplied", "Error", MessageLevel.critical);
                return null;
            }
            if (String.IsNullOrEmpty(referenceInfo.ReferenceBookTypeName))
            {
                // A missing type name throws instead of being reported and returning null.
                throw new Exception("В конфигурации не указан тип справочника");
            }
            if(ProduceType(referenceInfo.ReferenceBookTypeName,
                referenceInfo.AssemblyName,
                out Type t)
                && ProduceObject(t, out object o))
            {
                return o as IReferenceBook;
            }
            return null;
        }

        public IEntityManager CreateEntityManager(ConfigEntityInfo entityInfo)
        {
            if (entityInfo == null)
            {
                SendMessage("Configuration for entity not supplied", "Error", MessageLevel.critical);
                return null;
            }
            // An empty manager type name selects the built-in GingerEntityManager.
            if (String.IsNullOrEmpty(entityInfo.EntityManagerTypeName))
            {
                // Объект по умолчанию
                return new GingerEntityManager();
            }

            if (ProduceType(entityInfo.EntityManagerTypeName,
                entityInfo.AssemblyName,
                out Type t)
                && ProduceObject(t, out object o))
            {
                return o as IEntityManager;
            }
            return null;
        }

        /// <summary>
        /// Returns null on failure; the message has already been sent.
        /// </summary>
        public Type CreateType(string typeName, string assemblyName = null)
        {
            if(ProduceType(typeName, assemblyName, out Type t))
            {
                return t;
            }
            return null;
        }

        public object CreateObject(Type t)
        {
            if(ProduceObject(t, out object o))
            {
                return o;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks the type up without an assembly name, using the domain-wide search fallback.
        /// </summary>
        public object CreateObject(string typeName)
        {
            if(ProduceType(typeName, string.Empty, out Type t))
            {
                if(ProduceObject(t, out object o))
                {
                    return o;
                }
            }
            return null;
        }

        public object CreateObject(string typeName, string assemblyName)
        {
            if (ProduceType(typeName, assemblyName, out Type t))
            {
                if (ProduceObject(t, out object o))
                {
                    return o;
                }
            }
            return null;
        }


        #endregion
        #region Event

        public event EventHandler<MessageEventArgs> MessageOccured;

        #endregion
    }
}
