/*
 * Acts as the application's central hub for messages, object creation and shutdown. Messages go
 * into a newest-first log (_log), and are either raised as events or shown through
 * VisualComponentsManager. Data fields, connectors, controllers, services, reference books and
 * in-place editors are built from ConfigManager entries through Factory, then bound with
 * SetAppManager; several kinds are cached in dictionaries so repeat requests share one instance.
 * Progress calls switch between loading and runtime events depending on IsLoading, and runtime
 * progress gathers messages logged while busy so SendProgressEnd can show them. The shutdown
 * methods run each service's end-work methods before handing exit or restart to the visual layer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Runtime;
using GingerCore.Config;

namespace GingerCore
{
    public partial class GingerAppManager
    {
        #region Exchange Context
        /// <summary>
        /// Returns the first entry of ExchangeContextList; when the list is empty it returns a new
        /// empty context that is not added to the list, so changes made to it are not kept.
        /// </summary>
        public GingerContext GetExchangeContext()
        {
            if (ExchangeContextList.Count == 0)
                return new GingerContext();
            return ExchangeContextList[0];
        }

        public void ExchangeContextClear()
        {
            ExchangeContextList.Clear();
        }
        #endregion Exchange Context

        #region Messages & Log

        // Send simple message
        public void SendMessageToLog(string message, string caption, MessageLevel level = MessageLevel.info)
        {
            // Inserting at index 0 keeps _log newest-first, which the other log readers rely on.
            // Unlike SendMessage, this raises no event and does not add to the busy-error count.
            _log.Insert(0, new ErrorInfoItem(message, caption, level));
        }

        /// <summary>
        /// A message flagged inDevelopeMode is dropped entirely, unlogged, unless DevelopeMode is
        /// on. Every other message is logged first, then either shown as HTML or raised through
        /// MessageOccured with the in-box flag false.
        /// </summary>
        public void SendMessage(string message, string caption, MessageLevel level = MessageLevel.critical, bool inDevelopeMode = false, bool checkHtml = false)
        {
            if (inDevelopeMode && !DevelopeMode) return;
            _log.Insert(0, new ErrorInfoItem(message, caption, level));
            // Counts every message logged here while busy, whatever its level; SendProgressEnd
            // later shows that many of the newest log entries.
            if (IsBusy) _busyErrorsCount++;
            // HTML is only checked when checkHtml is set. HTML messages are shown through
            // SendHtmlMessage instead of the event, so MessageOccured subscribers never see them,
            // though the log and busy count already include them.
            if (checkHtml && TextUtils.IsHTML(message))
            {
                SendHtmlMessage(message, caption, level);
                return;
            }
            MessageOccured?.Invoke(this, new MessageEventArgs(message, caption, level, false));
        }

        /// <summary>
        /// Same as the plain message path but with the in-box flag set to true, and with no
        /// develop-mode filter, HTML check or busy counting.
        /// </summary>
        public void SendMessageInBox(string message, string caption, MessageLevel level)
        {
            _log.Insert(0, new ErrorInfoItem(message, caption, level));
            MessageOccured?.Invoke(this, new MessageEventArgs(message, caption, level, true));
        }

        /// <summary>
        /// Only one level of inner exception is folded in; for example, an outer message "Load
        /// failed" with inner "Timeout" produces "Load failed: Timeout".
        /// </summary>
        public void SendMessage(Exception exept, string caption, MessageLevel level = MessageLevel.critical)
        {
            if (exept.InnerException == null)
                SendMessage(exept.Message, caption, level);
            else
                SendMessage(exept.Message + ": " + exept.InnerException.Message, caption, level);
        }

        public void SendMessage(Exception exept, MessageLevel level)
        {
            // A null, empty or whitespace configuration name falls back to the fixed caption
            // "Ginger Application".
            string caption = ConfigManager.ConfigurationName;
            if (String.IsNullOrWhiteSpace(caption))
                caption = "Ginger Application";
            SendMessage(exept, caption, level);
        }

        public void SendMessage(string messsage, MessageLevel level)
        {
            // Uses the same caption fallback as the exception overload above, then goes through
            // the full string SendMessage path with its defaults for develop mode and HTML.
            string caption = ConfigManager.ConfigurationName;
            if (String.IsNullOrWhiteSpace(caption))
                caption = "Ginger Application";
            SendMessage(messsage, caption, level);
        }

        // send message: create configuration object failed
        public void SendMessageCreateConfigObjectFailed(ConfigItem item)
        {
            // Always logged as critical with the caption "Error", using the item's display name.
            SendMessage("Failed to create '" + item.DisplayName + "'.", "Error", MessageLevel.critical);
        }

        // send message error in configuration
        public void SendConfigurationError(string msg)
        {
            // Every configuration error is sent at critical level; this overload only supplies the
            // default caption "Configuration error".
            SendConfigurationError(msg, "Configuration error");
        }

        public void SendConfigurationError(string msg, string caption)
        {
            SendMessage(msg, caption, MessageLevel.critical);
        }

        public void SendConfigurationError(string msg, IGingerComponent component)
        {
            // The component's display name becomes the caption, so a null component throws here
            // before anything is logged.
            string caption = component.GetDisplayName();
            SendMessage(msg, caption, MessageLevel.critical);
        }

        public void SendConfigurationCommandMissingError(int commandID, string purpose)
        {
            // For commandID 12 and purpose "loading", the text becomes "Configuration for command
            // with ID #12 not found. This command use for loading", sent with the default
            // configuration-error caption.
            string message = "Configuration for command with ID #" + commandID.ToString() + " not found. This command use for " + purpose;
            SendConfigurationError(message);
        }

        public void SendConfigurationError(object sender, ConfigItem config)
        {
            // A null config is reported by the sender's type name alone; otherwise the message
            // also names the item and its ID. A null sender throws at GetType.
            if (config == null)
            {
                SendConfigurationError(sender.GetType().Name + ": Configuration item is null");
                return;
            }
            SendConfigurationError(sender.GetType().Name + ": Configuration item " + config.DisplayName + " with ID#" + config.ID.ToString() + "is wrong type or invalid for " + sender.GetType().Name);
        }

        public int GetLogErrorsCount()
        {
            // Counts every entry whose level is not info, so warnings and critical messages both
            // count.
            int c = 0;
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level != MessageLevel.info) c++;
            return c;
        }

        public int GetLogInfoWarningCount()
        {
            // Counts every entry whose level is not critical, so info and warning entries both
            // count.
            int c = 0;
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level != MessageLevel.critical) c++;
            return c;
        }

        public int GetLogInfoCount()
        {
            int c = 0;
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level == MessageLevel.info) c++;
            return c;
        }

        public ErrorInfoItem[] GetLogInfoWarning()
        {
            // Collects the same non-critical entries that GetLogInfoWarningCount counts, keeping
            // the newest-first order of _log.
            List<ErrorInfoItem> list = new List<ErrorInfoItem>();
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level != MessageLevel.critical) list.Add(_log[i]);
            return list.ToArray();

        }

        public ErrorInfoItem[] GetLogInfo()
        {
            // Selects only info-level entries, newest first.
            List<ErrorInfoItem> list = new List<ErrorInfoItem>();
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level == MessageLevel.info) list.Add(_log[i]);
            return list.ToArray();

        }

        public ErrorInfoItem[] GetLogErrors()
        {
            // Selects only critical entries, newest first; entries of other levels are excluded.
            List<ErrorInfoItem> list = new List<ErrorInfoItem>();
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level == MessageLevel.critical) list.Add(_log[i]);
            return list.ToArray();
        }

        public ErrorInfoItem[] GetLogErrorWarning()
        {
            // Selects every non-info entry, newest first; ShowLog uses this for its onlyErrors
            // view.
            List<ErrorInfoItem> list = new List<ErrorInfoItem>();
            for (int i = 0; i < _log.Count; i++)
                if (_log[i].Level != MessageLevel.info) list.Add(_log[i]);
            return list.ToArray();
        }

        public string GetLogString()
        {
            // Joins each entry's own log text with CRLF between entries and none after the last,
            // newest first; an empty log yields an empty string.
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < _log.Count; i++)
            {
                if (i > 0) stb.Append("\r\n");
                stb.Append(_log[i].GetLogString());
            }
            return stb.ToString();
        }

        public void ShowLog(bool onlyErrors = true, VisualElementLocation location = VisualElementLocation.bottom)
        {
            // With onlyErrors, the view shows non-info entries; otherwise it shows a snapshot copy
            // of the whole log.
            if (onlyErrors)
                VisualComponentsManager.ViewMessages(GetLogErrorWarning(), location);
            else
                VisualComponentsManager.ViewMessages(_log.ToArray(), location);
        }

        public void ShowLogFrom(DateTime begin, VisualElementLocation location = VisualElementLocation.bottom)
        {
            // The begin bound is inclusive, and the result stays newest first because it follows
            // the order of _log.
            List<ErrorInfoItem> viewLog = new List<ErrorInfoItem>();
            foreach (ErrorInfoItem item in _log)
            {
                if (item.OccuredAt >= begin)
                    viewLog.Add(item);
            }
            VisualComponentsManager.ViewMessages(viewLog.ToArray(), location);
        }

        public void ShowLastErrors(int errorsCount)
        {

            // Clamps the request to the log size, so asking for 10 with 4 entries shows those 4.
            if (errorsCount > _log.Count)
                errorsCount = _log.Count;

            ErrorInfoItem[] items = new ErrorInfoItem[errorsCount];
            // Because _log is newest-first, indexes 0 to errorsCount-1 are the most recent entries
            // of any level, not only errors. For example, after three SendMessage calls while
            // busy, this shows the three newest entries, which may include lines from
            // SendMessageToLog or SendMessageInBox logged in between.
            for (int i = 0; i < errorsCount; i++)
            {
                items[i] = _log[i];
            }
            VisualComponentsManager.ViewMessages(items, VisualElementLocation.bottom);
        }

        public void SendPopupMessage(string message, string caption, MessageLevel level = MessageLevel.info)
        {
            // Popup messages are only raised as an event; they are neither logged nor counted as
            // busy errors.
            MessagePopupOccured?.Invoke(this, new MessageEventArgs(message, caption, level, false));
        }

        public void SendPopupMessage(Exception expt, string caption, MessageLevel level)
        {
            // Only the top-level exception message is used; inner exceptions are ignored here,
            // unlike SendMessage.
            string message = expt.Message;
            SendPopupMessage(message, caption, level);
        }

        public void SendHtmlMessage(string message, string caption, MessageLevel level)
        {
            // Builds a new item just for display; it is not inserted into _log, since SendMessage
            // has already logged the same text when it routes here.
            ErrorInfoItem item = new ErrorInfoItem(message, caption, level);
            VisualComponentsManager.ViewMessageHTML(item);
        }

        public void SendProgressStart(string processName, int totalCount, bool setBusy = false)
        {
            // While loading, only the loading event fires and busy state is left alone. At
            // runtime, the busy flag and error count are reset before the runtime start event.
            if (IsLoading)
            {
                LoadingProgressStart?.Invoke(this, new StringIntegerEventArgs(processName, totalCount));
            }
            else
            {
                _isBusy = setBusy;
                // Resetting the count here means errors logged before this start are not shown
                // again at the matching end.
                _busyErrorsCount = 0;
                RuntimeProgressStart?.Invoke(this, new StringIntegerEventArgs(processName, totalCount));
            }
        }

        public void SendProgressStep(int position)
        {
            // Routes the step to the loading or runtime event, based on the same IsLoading check
            // used by start and end, so a start, its steps and its end must run under one loading
            // state.
            if (IsLoading)
            {
                LoadingProgress?.Invoke(this, new IntegerEventArgs(position));
            }
            else
            {
                RuntimeProgress?.Invoke(this, new IntegerEventArgs(position));
            }
        }

        public void SendProgressEnd()
        {
            if (IsLoading)
            {
                LoadingProgressEnd?.Invoke(this, new EventArgs());
            }
            else
            {
                // Busy is cleared before the end event. Errors gathered while busy are then shown
                // as the newest log entries, and the count is zeroed so a later end shows nothing
                // twice.
                _isBusy = false;
                RuntimeProgressEnd?.Invoke(this, new EventArgs());
                if (_busyErrorsCount > 0)
                {
                    ShowLastErrors(_busyErrorsCount);
                }
                _busyErrorsCount = 0;
            }
        }

        public void SetLoadingStatus(bool value)
        {
            // Sets the _isLoading field that the progress methods read through IsLoading, which
            // selects loading or runtime events.
            _isLoading = value;
        }


        #endregion Messages Queue

        #region DataField brokering. Data Manipulation 
        public static DataField CreateDataField(Type dataType)
        {
            // Maps the CLR type to a Ginger value type, then to a DataField class. When no class
            // is registered, the result is null.
            GingerValueType valueType = ConfigurationManager.GetGingerTypeOfType(dataType);
            Type fieldType = ConfigurationManager.GetDataFieldType(valueType);
            if (fieldType == null) return null;
            // Enums get a DataFieldEnum carrying the concrete enum type; other types are built
            // through the public parameterless constructor, and the "as" cast yields null for a
            // type that is not a DataField.
            if (valueType == GingerValueType.gEnum)
            {
                return new DataFieldEnum { EnumType = dataType };
            }
            else
            {
                return fieldType.GetConstructor(Type.EmptyTypes).Invoke(null) as DataField;
            }
        }

        public static DataField CreateDataField(string fieldName, Type dataType, string caption = null)
        {
            // The caption falls back to the field name when none is given; for example, fieldName
            // "Price" with caption null gives Caption "Price".
            DataField field = CreateDataField(dataType);
            field.FieldName = fieldName;
            if (String.IsNullOrEmpty(caption))
                field.Caption = fieldName;
            else
                field.Caption = caption;
            return field;
        }

        public static DataField CreateDataField(GingerValueType valueType)
        {
            // Same lookup as the Type overload, but starts from a value type directly, so there is
            // no enum special case.
            Type fieldType = ConfigurationManager.GetDataFieldType(valueType);
            if (fieldType == null) return null;
            return fieldType.GetConstructor(Type.EmptyTypes).Invoke(null) as DataField;
        }

        // Create DataField for column in DataTable
        public static DataField CreateDataField(DataColumn column)
        {
            // Auto-increment columns always become the identity field, whatever their data type;
            // other columns are typed by DataType, and both take their settings from the column.
            if (column.AutoIncrement)
            {
                DataFieldAutoincreamentIdent adf = new DataFieldAutoincreamentIdent();
                adf.RetrieveDataColumn(column);
                return adf;
            }
            else
            {
                DataField df = CreateDataField(column.DataType);
                df.RetrieveDataColumn(column);
                return df;
            }
        }

        // Create DataField for PropertyInfo
        public static DataField CreateDataField(PropertyInfo info)
        {
            // Resolution order: an explicit field-type attribute first, then a value-type
            // attribute, then the property's CLR type. If the attribute's type does not produce a
            // DataField, control falls through to the next rule.
            if (ReflectionUtils.AttributeExists(info, typeof(PropertyDataFieldTypeAttribute)))
            {
                PropertyDataFieldTypeAttribute attribute =
                    info.GetCustomAttribute<PropertyDataFieldTypeAttribute>() as PropertyDataFieldTypeAttribute;
                DataField df = attribute.DataFieldType.GetConstructor(Type.EmptyTypes).Invoke(null) as DataField;
                if (df != null)
                {
                    df.RetrievePropertyInfo(info);
                    return df;
                }
            }

            if (ReflectionUtils.AttributeExists(info, typeof(PropertyValueTypeAttribute)))
            {
                // The value type comes from the attribute rather than the property's declared
                // type, which lets a property override how it is edited.
                DataField df = CreateDataField(ReflectionUtils.PropertyGingerValueType(info));
                df.RetrievePropertyInfo(info);
                return df;
            }
            else
            {
                DataField df = CreateDataField(info.PropertyType);
                df.RetrievePropertyInfo(info);
                return df;
            }
        }
        public DataField CreateDataField(Type configType, int configID)
        {
            // Matching uses exact type equality, so subclasses of ConfigDataField or
            // ConfigParameter do not match and end up in the unsupported-type message.
            if (configType.Equals(typeof(ConfigDataField)))
            {
                ConfigDataField cdf = ConfigManager.DataFields.Find(configID);
                if (cdf == null)
                {
                    SendConfigurationError("Configuration field invalid ID #" + configID.ToString());
                    return null;
                }
                return CreateDataField(cdf);
            }
            if (configType.Equals(typeof(ConfigParameter)))
            {
                ConfigParameter prm = ConfigManager.Parameters.Find(configID);
                if (prm == null)
                {
                    SendConfigurationError("Configuration parameter invalid ID #" + configID.ToString());
                    return null;
                }
                return CreateDataField(prm);
            }
            SendMessage("Unsupported type " + configType.Name + " for datafields  create", "Error", MessageLevel.critical);
            return null;
        }

        public DataField CreateDataField(ConfigDataField cdf)
        {
            DataField df = null;
            // A named field type is tried first through Factory. If it cannot be created, a
            // warning is logged and the value-type default below is used instead.
            if (!String.IsNullOrEmpty(cdf.DataFieldTypeName))
            {
                df = Factory.CreateObject(cdf.DataFieldTypeName) as DataField;
                if (df == null)
                    SendMessage("Unable to create " + cdf.DataFieldTypeName + ". Default data field will be created", "Factory", MessageLevel.warning);
                else
                {
                    //Load data
                    df.RetrieveConfigField(cdf);
                    // Extended properties are applied after the config field is loaded, so they
                    // win over values set by RetrieveConfigField.
                    cdf.GetExtendedConfigProperties().Apply(df);
                }
            }
            if (df == null)
            {
                df = CreateDataField(cdf.ValueType);
                df.RetrieveConfigField(cdf);
                cdf.GetExtendedConfigProperties().Apply(df);
            }
            // Every field built here is bound to this manager last, after all configuration has
            // been applied.
            df.ApplyAppManager(this);
            return df;
        }

        public DataField CreateDataField(ConfigParameter prm)
        {
            DataField df = null;
            if (!String.IsNullOrEmpty(prm.DataFieldTypeName))
            {
                df = Factory.CreateObject(prm.DataFieldTypeName) as DataField;
                // Same flow as the ConfigDataField overload, but a factory failure is reported as
                // critical instead of warning before the default field is used.
                if (df == null) SendMessage("Unable to create " + prm.DataFieldTypeName, "Factory", MessageLevel.critical);
                else
                {
                    df.RetrieveConfigParameter(prm);
                    prm.GetExtendedConfigProperties().Apply(df);
                }
            }
            if (df == null)
            {
                df = CreateDataField(prm.ValueType);
                df.RetrieveConfigParameter(prm);
                prm.GetExtendedConfigProperties().Apply(df);
            }
            df.ApplyAppManager(this);
            return df;
        }
        public DataField CreateDataField(PropertyInfo info, string editorTypeName = null)
        {
            // A blank editor name or one Factory cannot resolve falls back to the static
            // PropertyInfo path. Only a resolved editor type produces a DataFieldWithCustomEditor.
            if (String.IsNullOrWhiteSpace(editorTypeName))
                return CreateDataField(info);

            Type editorType = Factory.CreateType(editorTypeName);

            if (editorType == null)
                return CreateDataField(info);

            DataFieldWithCustomEditor dataField = new DataFieldWithCustomEditor();
            dataField.RetrievePropertyInfo(info);
            dataField.EditorType = editorType;
            return dataField;
        }

        #endregion DataField brokering. Data Manipulation 

        #region Object brokering

        public IGingerComponent CreateComponent(int configID)
        {
            // Components are not cached: each call creates and initializes a new instance. Each of
            // the three failure points reports its own message and returns null.
            ConfigGingerComponent config = ConfigManager.Components.Find(configID);
            if (config == null)
            {
                SendMessage("Configuration for item with ID #" + configID.ToString() + " not found", "Confiuration error", MessageLevel.warning);
                return null;
            }
            IGingerComponent comp = Factory.CreateGingerComponent(config);
            if (comp == null)
            {
                SendConfigurationError("Unable to create " + config.DisplayName);
                return null;
            }
            if (!comp.SetAppManager(this, config))
            {
                SendConfigurationError("Failed to initialize component " + config.DisplayName);
                return null;
            }
            return comp;
        }

        public IDataPresentation CreateDataPresentation(int configID)
        {
            ConfigDataPresentation config = ConfigManager.DataPresentations.Find(configID);
            if (config == null)
            {
                SendMessage("Configuration for item with ID #" + configID.ToString() + " not found", "Confiuration error", MessageLevel.warning);
                return null;
            }
            // A failed SetAppManager returns null without a message, unlike the component and
            // connector paths.
            IDataPresentation dp = Factory.CreateObject(config.DataPresentationTypeName) as IDataPresentation;
            if (dp == null)
            {
                SendMessage("Unable to create " + config.DataPresentationTypeName, "Configuration parameter error", MessageLevel.critical);
                return null;
            }
            if (!dp.SetAppManager(this, config)) return null;
            return dp;
        }

        public IDataConnector CreateDataConnector(int configID)
        {
            // Creates a new connector on each call; GetDataConnector adds the caching.
            ConfigDataConnector config = ConfigManager.DataConnectors.Find(configID);
            if (config == null)
            {
                SendConfigurationError("Unkown connector with ID #" + configID.ToString());
                return null;
            }
            IDataConnector connector = Factory.CreateDataConnector(config);
            if (connector == null)
            {
                SendMessage("Unable to create connector '" + config.ConnectorTypeName + "'", config.DisplayName, MessageLevel.critical);
                return null;
            }
            if (!connector.SetAppManager(this, config))
            {
                SendMessage("Unable initialize connector " + config.DisplayName, "Error", MessageLevel.critical);
                return null;
            }
            return connector;
        }

        public IDataConnector GetDataConnector(int configID)
        {
            // The cache is read by the requested ID but written under the connector's own
            // ConfigID, so the two must be equal for a later lookup to hit and for Add not to meet
            // an existing key.
            if (_dataConnectorsDict.ContainsKey(configID))
            {
                return _dataConnectorsDict[configID];
            }
            IDataConnector dataConnector = CreateDataConnector(configID);
            if (dataConnector == null) return null;
            _dataConnectorsDict.Add(dataConnector.ConfigID, dataConnector);
            return dataConnector;
        }

        public IDataConnector GetDataConnectorOfCommand(int configCommandID)
        {
            // Resolves the command, then reuses the cached connector for its DataConnectorID; an
            // unknown command is reported and returns null.
            ConfigCommand config = ConfigManager.Commands.Find(configCommandID);
            if (config == null)
            {
                SendConfigurationError("Configuration for command with ID #" + configCommandID.ToString() + " not found!");
                return null;
            }
            return GetDataConnector(config.DataConnectorID);
        }

        public IDataConnector GetDataConnector(ConfigCommand configCommand)
        {
            return GetDataConnector(configCommand.DataConnectorID);
        }

        public bool IsDataTableControllerLoaded(int configID)
        {
            // Only reports controllers held in the shared dictionary. On-request and unshared
            // controllers are never stored there, so they return false.
            return _dataControllersDict.ContainsKey(configID);
        }
        public IDataController GetDataController(int configID, GingerContext selectContext, IDataControllerListener listener = null, bool notShare = false)
        {
            // An ID with no controller configuration returns null without a message.
            IConfigController configController = ConfigManager.FindConfigController(configID);
            if (configController == null) return null;
            return GetDataController(configController, selectContext, listener, notShare);
        }

        public IDataController GetDataController(IConfigController configController, GingerContext selectContext, IDataControllerListener listener = null, bool notShare = false)
        {
            IDataController dataController = null;
            // A shared instance is reused unless notShare is set; in that case a fresh controller
            // is always built, even when a shared one exists.
            if (_dataControllersDict.ContainsKey(configController.ID) && !notShare)
            {
                dataController = _dataControllersDict[configController.ID];
            }
            else
            {
                if (configController.Category == ControllerType.table)
                {
                    ConfigDataTableController configDTC = ConfigManager.DataTableControllers.Find(configController.ID);
                    dataController = Factory.CreateDataTableController(configDTC);
                    if (dataController == null) return null;
                    if (!dataController.SetAppManager(this, configDTC)) return null;
                    // Only controllers that are not on-request and not explicitly unshared are
                    // stored for sharing. On-request controllers instead subscribe to listener
                    // removal, so they can be released once unused.
                    if (configDTC.LoadModel != DataLoadModel.onRequest && !notShare)
                    {
                        _dataControllersDict.Add(dataController.ConfigID, dataController);
                    }
                    if (configDTC.LoadModel == DataLoadModel.onRequest)
                    {
                        ((IDataTableController)dataController).ListenCollectionRemoved += DataTableController_ListenCollectionRemoved;
                    }
                }
                else if (configController.Category == ControllerType.list)
                {
                    ConfigDataListController configDTC = ConfigManager.DataListControllers.Find(configController.ID);
                    dataController = Factory.CreateDataListController(configDTC);
                    if (dataController == null) return null;
                    if (!dataController.SetAppManager(this, configDTC)) return null;
                    // Same sharing rules as the table branch, applied to list controllers.
                    if (configDTC.LoadModel != DataLoadModel.onRequest && !notShare)
                    {
                        _dataControllersDict.Add(dataController.ConfigID, dataController);
                    }
                    if (configDTC.LoadModel == DataLoadModel.onRequest)
                    {
                        ((IDataListController)dataController).ListenCollectionRemoved += DataListController_ListenCollectionRemoved;
                    }
                }
                else if (configController.Category == ControllerType.unknown)
                {
                    SendConfigurationError("No any data controller configurations found for #" + configController.DisplayName);
                    return null;
                }
                // The selection context is joined only into newly created controllers; a reused
                // shared controller keeps the context it already has.
                if (selectContext != null)
                    dataController.SelectContext.Join(selectContext, true);
            }
            // Loading happens once per controller, between the start and end events. A load
            // exception is reported as critical, but the end event still fires and the controller
            // is still returned.
            if (!dataController.DataLoaded)
            {
                StartLoadController?.Invoke(this, new DataControllerEventArgs(dataController));
                try
                {
                    dataController.LoadData();
                }
                catch (Exception e)
                {
                    SendMessage(e.Message, "Ginger", MessageLevel.critical);
                }
                EndLoadController?.Invoke(this, new DataControllerEventArgs(dataController));
            }
            // The listener is registered for both reused and new controllers, which is what later
            // lets removal of the last listener trigger release.
            if (listener != null)
                ListenersManager.Add(listener, dataController);
            return dataController;
        }

        private void DataListController_ListenCollectionRemoved(object sender, System.EventArgs e)
        {
            // Releases a list controller only when no listeners remain, it is not shared, and it
            // is not a child controller. In that case it is cleared, disposed, and a full
            // collection is forced.
            IDataListController DTController = sender as IDataListController;
            if (DTController == null)
                return;

            if (DTController.GetListenCollectionCount() > 0)
                return;

            if (_dataControllersDict.ContainsKey(DTController.ConfigID))
                return;
            if (ReflectionUtils.InterfaceImplemented(DTController.GetType(), typeof(IChildDataController)))
                return;
            DTController.Clear();
            DTController.Dispose();
            // CompactOnce asks the runtime to compact the large object heap during the next full
            // blocking collection, which GC.Collect then performs; after that the setting reverts
            // to its default.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        private void DataTableController_ListenCollectionRemoved(object sender, System.EventArgs e)
        {
            // Uses the same release rules as the list handler, but empties the controller's
            // DataTable before disposing it.
            IDataTableController DTController = sender as IDataTableController;
            if (DTController == null)
                return;
           
            if (DTController.GetListenCollectionCount() > 0)
                return;

            if (_dataControllersDict.ContainsKey(DTController.ConfigID))
                return;
            if (ReflectionUtils.InterfaceImplemented(DTController.GetType(), typeof(IChildDataController)))
                return;

            DataUtils.EmptyDataTable(DTController.Table);
            DTController.Dispose();
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }


        public IDataController GetDataController(int configID, IDataControllerListener listener = null)
        {
            IConfigController configController = ConfigManager.FindConfigController(configID);
            if (configController == null)
                return null;
            // An on-request controller whose select command takes parameters first asks the user
            // for values. Confirming builds an unshared controller with that context; cancelling
            // returns null.
            if (configController.LoadModel == DataLoadModel.onRequest)
            {
                ConfigCommand configCommand = ConfigManager.Commands.Find(configController.CommandSelectID);
                if (configCommand != null)
                {
                    if (configCommand.ParametersExists())
                    {
                        DataFieldSet fieldSet = new DataFieldSet(this);
                        // Parameter fields come from the connector's native parameter info merged
                        // with the command's configured parameters, so the command's connector
                        // must resolve here.
                        NativeInfoParameter[] natives = GetDataConnector(configCommand).GetNativeInfoParameters(configCommand);
                        DataUtils.RetrieveDataFieldSet(fieldSet, natives, configCommand.GetConfigParametersList());
                        ValueControllerSet vSet = new ValueControllerSet(fieldSet);
                        if (VisualComponentsManager.ExecuteValuesDialog(vSet, configController.DisplayName, configController.Description, InputDialogType.setParams))
                        {
                            return GetDataController(configController, vSet.GetContext(), listener, true);
                        }
                        return null;
                    }
                }
            }
            // Every other case, including on-request controllers without parameters, goes through
            // the shared path with no extra context.
            return GetDataController(configController, null, listener);
        }

        public object FindDataTableControllerFieldValue(int configControllerID, object keyValue, string fieldName)
        {
            // Going through the int overload means an on-request controller with parameters
            // prompts the user before the lookup.
            IDataTableController dtCntrl = GetDataController(configControllerID, null) as IDataTableController;
            if (dtCntrl == null) return null;
            // DataRowCollection.Find searches by primary key, so the table needs one; a missing
            // key value returns null.
            DataRow row = dtCntrl.Table.Rows.Find(keyValue);
            if (row == null) return null;
            // A defined DataField formats the value through GetValue. Without one, the raw column
            // value is returned, or null if the column does not exist; for example, "Name" with no
            // field but an existing column returns row["Name"].
            DataField field = dtCntrl.DataFields.Find(fieldName);
            if (field == null)
            {
                if (dtCntrl.Table.Columns.IndexOf(fieldName) < 0) return null;
                return row[fieldName];
            }
            return field.GetValue(row);
        }

        // Obtain specialized child data controller
        public IChildTableController GetDataTableControllerChild(int configID, IDataSingleController parentController)
        {
            // Child controllers are never cached. The parent is set before SetAppManager, and data
            // is loaded immediately.
            ConfigDataTableController config = ConfigManager.DataTableControllers.Find(configID);
            if (config == null) { SendConfigurationError("Unkown configuration with ID #" + configID.ToString()); return null; }
            IChildTableController tc = Factory.CreateDataTableController(config) as IChildTableController;
            if (tc == null) return null;
            tc.ParentController = parentController;
            if (!tc.SetAppManager(this, config)) return null;
            tc.LoadData();
            tc.ListenCollectionRemoved += DataTableController_ListenCollectionRemoved;
            return tc;
        }

        // Obtain specialized child data controller
        public IChildDataListController GetDataListControllerChild(int configID, IDataSingleController parentController)
        {
            // Mirrors the table child path for list controllers: parent first, then
            // initialization, immediate load and release subscription.
            ConfigDataListController config = ConfigManager.DataListControllers.Find(configID);
            if (config == null) { SendConfigurationError("Unkown configuration with ID #" + configID.ToString()); return null; }
            IChildDataListController tc = Factory.CreateDataListController(config) as IChildDataListController;
            if (tc == null) return null;
            tc.ParentController = parentController;
            if (!tc.SetAppManager(this, config)) return null;
            tc.LoadData();
            tc.ListenCollectionRemoved += DataTableController_ListenCollectionRemoved;
            return tc;
        }

        public IDataController CreateDataControllerSeparate(IConfigController config)
        {
            // A command with parameters prompts for values and cancelling returns null; a missing
            // command or one without parameters uses an empty context.
            ConfigCommand cmd = ConfigManager.Commands.Find(config.CommandSelectID);
            if (cmd != null)
            {
                if (cmd.ParametersExists())
                {
                    DataFieldSet fieldSet = new DataFieldSet(this);
                    NativeInfoParameter[] natives = GetDataConnector(cmd).GetNativeInfoParameters(cmd);
                    DataUtils.RetrieveDataFieldSet(fieldSet, natives, cmd.GetConfigParametersList());
                    ValueControllerSet vSet = new ValueControllerSet(fieldSet);
                    if (VisualComponentsManager.ExecuteValuesDialog(vSet, config.DisplayName, config.Description, InputDialogType.setParams))
                    {
                        return CreateDataControllerSeparate(config, vSet.GetContext());
                    }
                    return null;
                }
                else
                {
                    return CreateDataControllerSeparate(config, new GingerContext());
                }
            }
            return CreateDataControllerSeparate(config, new GingerContext());
        }

        /// <summary>
        /// Builds a controller that is never placed in the shared dictionary and is not loaded
        /// here, and subscribes it for release when its last listener goes.
        /// </summary>
        public IDataController CreateDataControllerSeparate(IConfigController configController, GingerContext selectContext)
        {
            IDataController dataController = null;
            if (configController.Category == ControllerType.table)
            {
                ConfigDataTableController configDTC = ConfigManager.DataTableControllers.Find(configController.ID);
                dataController = Factory.CreateDataTableController(configDTC);
                if (dataController == null) return null;
                if (!dataController.SetAppManager(this, configDTC)) return null;
                ((IDataTableController)dataController).ListenCollectionRemoved += DataTableController_ListenCollectionRemoved;
            }
            else if (configController.Category == ControllerType.list)
            {
                ConfigDataListController configDTC = ConfigManager.DataListControllers.Find(configController.ID);
                dataController = Factory.CreateDataListController(configDTC);
                if (dataController == null) return null;
                if (!dataController.SetAppManager(this, configDTC)) return null;
                ((IDataListController)dataController).ListenCollectionRemoved += DataListController_ListenCollectionRemoved;
            }
            else if (configController.Category == ControllerType.unknown)
            {
                SendConfigurationError("No any data controller configurations found for #" + configController.DisplayName);
                return null;
            }
            return dataController;
        }

        public IDataController GetLoadedController(int configID)
        {
            // Returns only shared controllers already in the dictionary; nothing is created or
            // loaded.
            if (_dataControllersDict.ContainsKey(configID))
            {
                return _dataControllersDict[configID];
            }
            return null;
        }

        public IGingerService GetService(int configID)
        {
            // Lookup only; an ID not in the dictionary returns null without creating the service.
            if (_serviceDict.ContainsKey(configID))
            {
                return _serviceDict[configID];
            }
            return null;
        }

        public IGingerService GetService(Type serviceType)
        {
            // Running services match by type or subclass. Configured services are then matched by
            // exact type only, created, and stored under their config ID.
            foreach (var service in _serviceDict.Values)
            {
                if (ReflectionUtils.IsTypeOrSubClass(service.GetType(), serviceType))
                {
                    return service;
                }
            }
            foreach (var config in ConfigManager.Services)
            {
                Type curValueType = config.GetServiceType();
                if (serviceType.Equals(curValueType))
                {
                    IGingerService obj = Factory.CreateService(config);
                    if (obj == null)
                    {
                        SendMessageCreateConfigObjectFailed(config);
                    }
                    else
                    {
                        // A service whose initialization fails is not stored, and the search
                        // continues with the remaining configurations.
                        if (obj.SetAppManager(this, config))
                        {
                            _serviceDict[config.ID] = obj;
                            return obj;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///  Returns all registered services assignable from argument value
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public IGingerService[] GetServices(Type serviceType)
        {
            // Interfaces match any implementing service, while class types match only on exact
            // type equality, so subclasses are excluded.
            List<IGingerService> lst = new List<IGingerService>();
            foreach (int key in _serviceDict.Keys)
            {
                if (serviceType.IsInterface)
                {
                    if (ReflectionUtils.InterfaceImplemented(_serviceDict[key].GetType(), serviceType))
                    {
                        lst.Add(_serviceDict[key]);
                    }
                }
                else
                {
                    if (_serviceDict[key].GetType().Equals(serviceType))
                    {
                        lst.Add(_serviceDict[key]);
                    }
                }
            }
            return lst.ToArray();
        }

        public bool GetReferenceBookIsShared(IReferenceBook book)
        {
            // True only when the dictionary holds this same book (by Equals) under its ConfigID,
            // not just any book with that ID.
            if (_referenceBookDict.ContainsKey(book.ConfigID) && _referenceBookDict[book.ConfigID].Equals(book))
                return true;
            return false;
        }

        public IReferenceBook GetReferenceBook(int configID)
        {
            // Books locked to the application are always built fresh; others reuse the shared
            // copy, and a null entry left in the dictionary is removed so a new book replaces it.
            ConfigReferenceBook config = ConfigManager.ReferenceBooks.Find(configID);
            if (config == null) return null;

            // Проверка возможности использовать уже созданную копию
            if (!config.LockToAppRefBooksManage && _referenceBookDict.ContainsKey(configID))
            {
                if (_referenceBookDict[configID] != null)
                    return _referenceBookDict[configID];
                else
                    _referenceBookDict.Remove(configID);
            }

            IReferenceBook answer = Factory.CreateReferenceBook(config);
            if (answer == null) return null;

            if (!answer.SetAppManager(this, config))
            {
                SendConfigurationError("Не удалось установить менеджер приложения для " + config.DisplayName);
                return null;
            }

            //LockToAppRefBooksManage means the ref book is a lone and not a shared one.
            if (config.LockToAppRefBooksManage)
                return answer;
            // Child books are returned without being shared, like locked ones; only the remaining
            // books are added to the dictionary.
            if (answer.IsChild)
                return answer;

            _referenceBookDict.Add(answer.ConfigID, answer); // сохранение в коллекци. расшаривание разделяемых книг текста
            return answer;
        }

        // obtain directly
        public IReferenceBook GetReferenceBookAlone(int configID)
        {
            // Always creates a new book and never touches the shared dictionary, whatever the lock
            // setting.
            ConfigReferenceBook config = ConfigManager.ReferenceBooks.Find(configID);
            if (config == null) return null;
            IReferenceBook answer = Factory.CreateReferenceBook(config);
            if (answer == null) return null;
            if (!answer.SetAppManager(this, config))
            {
                SendConfigurationError("Не удалось установить менеджер приложения для " + config.DisplayName);
                return null;
            }
            return answer;
        }

        public void RemoveSharedReferenceBook(IReferenceBook book)
        {
            // Removes whatever book is stored under this book's ConfigID, even when it is a
            // different instance.
            if (_referenceBookDict.ContainsKey(book.ConfigID))
                _referenceBookDict.Remove(book.ConfigID);
        }

        // Entyty manager - services for work with business entyties and presentation
        public IEntityManager GetEntityManager(int entityID)
        {
            // Entity managers are only looked up here; nothing in this class adds to
            // _entityManagerDict.
            if (_entityManagerDict.ContainsKey(entityID))
            {
                return _entityManagerDict[entityID];
            }
            return null;
        }

        public IEntityManager GetEntityManager(string keyDataPropertyName)
        {
            // Returns the first manager whose key property name matches with case-sensitive
            // ordinal comparison; with several matches, which one wins follows dictionary
            // enumeration order.
            foreach (int id in _entityManagerDict.Keys)
            {
                if (_entityManagerDict[id].Config.KeyDataPropertyName.Equals(keyDataPropertyName))
                {
                    return _entityManagerDict[id];
                }
            }
            return null;
        }

        public IGingerFormatter GetEntityFormatter(int entityID)
        {
            // Returns the matching manager's formatter, or null when no manager exists for the ID.
            if (_entityManagerDict.ContainsKey(entityID))
            {
                return _entityManagerDict[entityID].Formatter;
            }
            return null;
        }

        public IGingerInEditComponent GetInplaceEditor(int inEditID)
        {
            // Editors are created once per ID through Factory and cached; a creation or
            // initialization failure returns null and caches nothing.
            if (_inEditDict.ContainsKey(inEditID))
            {
                return _inEditDict[inEditID];
            }
            ConfigInEditItem config = ConfigManager.InPlaceEditors.Find(inEditID);
            if (config == null) return null;
            IGingerInEditComponent editor = Factory.CreateObject(config.EditorTypeName) as IGingerInEditComponent;
            if (editor == null) return null;
            if (!editor.SetAppManager(this, config)) return null;
            _inEditDict.Add(inEditID, editor);
            return editor;
        }
        #endregion Object brokering

        #region Application Run|Exit

        // Предварительная подготовка к закрытию приложения
        public void PrepareToExist()
        {
            // Runs every service's end-work methods, then forces a collection; unlike Restart and
            // Exit, it does not skip null entries.
            foreach (int i in _serviceDict.Keys)
            {
                _serviceDict[i].RunEndWorkMethods();
            }
            GC.Collect();
        }

        public void Restart()
        {
            // Null service entries are skipped. SilenceExit is set before restarting through the
            // visual layer.
            foreach (int i in _serviceDict.Keys)
            {
                if (_serviceDict[i] != null) _serviceDict[i].RunEndWorkMethods();
            }
            SilenceExit = true;
            VisualComponentsManager.Restart();
        }

        public void Exit()
        {
            // Same service shutdown as Restart, followed by an exit through the visual layer with
            // SilenceExit set.
            foreach (int i in _serviceDict.Keys)
            {
                if (_serviceDict[i] != null) _serviceDict[i].RunEndWorkMethods();
            }
            SilenceExit = true;
            VisualComponentsManager.Exit();
        }

        public void ExitNoSave()
        {
            // Skips the services' end-work methods entirely and only marks the exit silent before
            // exiting.
            SilenceExit = true;
            VisualComponentsManager.Exit();
        }

        public void DocumentCreate(string configDocumentID)
        {
            int config;
            // The ID arrives as text; anything int.TryParse rejects, such as "12a", is reported as
            // a configuration error and nothing is opened.
            if (!int.TryParse(configDocumentID, out config))
            {
                SendConfigurationError(configDocumentID + " is not valid integer cocnfiguration id");
                return;
            }
            // The document is built through a dialog, and a null result, such as a cancelled or
            // failed creation, shows nothing.
            IGingerDocument doc = DocumentProduceWithDialog(config, null);
            if (doc != null)
            {
                ShowDocument(doc);
            }
        }

        #endregion Application Run|Exit
    }
}
