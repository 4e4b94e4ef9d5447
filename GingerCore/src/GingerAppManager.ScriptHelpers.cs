/*
 * Helper operations of the application manager that scripts, menus and data-field editors call.
 * Scriptable entry points turn string IDs into configuration lookups. ExecuteMethod turns a text
 * command such as "Name(a, [key])" into a reflected call, taking bracketed arguments from a
 * GingerContext. Field editors, dataset import, mail, HTTP and user-property editing hand every
 * dialog to VisualComponentsManager and report problems through SendMessage or
 * SendConfigurationError instead of throwing. Shared state is the startup item list, the service,
 * data-connector and entity-manager dictionaries, ConfigManager, and Settings, where edited user
 * properties are saved.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;



namespace GingerCore
{
    public partial class GingerAppManager
    {
        #region Вспомогетльные методы для скриптов

        /// <summary>
        /// Script entry point: a menuID that is not an integer, or that matches no configured menu
        /// item, is ignored without any message.
        /// </summary>
        [Config.ScriptableMethod("Выполняет действие меню с указанным идентификатором")]
        public void ExecuteMenuItem(string menuID)
        {
            if (int.TryParse(menuID, out int id))
            {
                Config.ConfigMenuItem item = ConfigManager.MenuItems.Find(id);
                if (item != null) ConfigMenuExec(item);
            }
        }

        /// <summary>
        /// Script entry point that takes both IDs as strings. Each failure step reports and stops:
        /// a bad type ID or missing document configuration gives a configuration error, and a false
        /// result from DocumentRegister gives a warning popup naming the document type's
        /// DisplayName and the document number.
        /// </summary>
        [Config.ScriptableMethod("Выполняет проведение и закрытие документа")]
        public void RegisterDocument(string documentTypeID, string documentID)
        {
            if (!int.TryParse(documentTypeID, out int id))
            {
                SendConfigurationError("Проведение невозможно - неверный идентфикатор типа документа: " + documentTypeID, "Ошибка скрипта");
                return;
            }
            var cd = ConfigManager.Documents.Find(id);
            if (cd == null)
            {
                SendConfigurationError("Проведение невозможно - не найдена конфигурация для: " + documentTypeID, "Ошибка скрипта");
                return;
            }
            if (!DocumentRegister(id, documentID))
            {
                SendPopupMessage(String.Format("Не удалось провести {0} №{1}", cd.DisplayName, documentID), "Возможная ошибка", MessageLevel.warning);
            }
        }

        /// <summary>
        /// Script entry point: a configID that is not an integer is ignored; otherwise the document
        /// string is passed to OpenDocument unchanged.
        /// </summary>
        [Config.ScriptableMethod("Открыть докумет для просмотра. Параметры configID, documentID")]
        public void OpenDocumentScriptExec(string configID, string documentID)
        {
            if (int.TryParse(configID, out int id))
            {
                OpenDocument(id, documentID);
            }
        }

        /// <summary>
        /// Queues a startup item that runs a menu item. Items only accumulate in _startupItemsList
        /// and are handed out through GetStartupItems; nothing here runs them.
        /// </summary>
        public void AddStartupMenuItem(int configMenuItemID, string msg, MessageLevel lvl = MessageLevel.info)
        {
            StartupItem si = new StartupItem();
            si.Method = StartupItemMethod.executeMenuItem;
            si.ConfigID = configMenuItemID;
            si.Message = msg;
            si.Level = lvl;
            _startupItemsList.Add(si);
        }

        /// <summary>
        /// Same as the overload above, but also sets a Title on the queued item.
        /// </summary>
        public void AddStartupMenuItem(int configMenuItemID, string msg, string title, MessageLevel lvl = MessageLevel.info)
        {
            StartupItem si = new StartupItem();
            si.Method = StartupItemMethod.executeMenuItem;
            si.ConfigID = configMenuItemID;
            si.Message = msg;
            si.Title = title;
            si.Level = lvl;
            _startupItemsList.Add(si);
        }

        /// <summary>
        /// Queues a message-only startup item. ConfigID is set to 0 because no menu item is tied to
        /// a showMessage entry.
        /// </summary>
        public void AddStartupMessageItem(string msg, string title, MessageLevel lvl)
        {
            StartupItem si = new StartupItem();
            si.Method = StartupItemMethod.showMessage;
            si.ConfigID = 0;
            si.Message = msg;
            si.Title = title;
            si.Level = lvl;
            _startupItemsList.Add(si);
        }

        /// <summary>
        /// ToArray returns a new array, so callers get a snapshot and cannot add to or remove from
        /// the internal list through it.
        /// </summary>
        public StartupItem[] GetStartupItems()
        {
            return _startupItemsList.ToArray();
        }

        /// <summary>
        /// Invokes an already resolved method. paramValues is a comma-separated list: each trimmed
        /// entry in square brackets is looked up by name in context, and any other entry is passed
        /// as a plain string. The result is true with an empty error, or false with the message.
        /// </summary>
        public bool ExecuteMethod(object inst, MethodInfo method, string paramValues, GingerContext context, out string error)
        {
            // Null or empty parameters mean a parameterless call, so null is passed as the
            // argument array.
            if (String.IsNullOrEmpty(paramValues))
            {
                try
                {
                    method.Invoke(inst, null);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    // Reflection wraps exceptions thrown by the target method, so the inner
                    // message is appended to show the real cause.
                    if (ex.InnerException != null) error += ": " + ex.InnerException.Message;
                    return false;
                }
            }
            else
            {
                // Plain commas split the list, so an argument cannot contain a comma. For example,
                // "abc, [user]" gives the string "abc" and the context value stored under "user".
                string[] sp = paramValues.Split(',');
                List<object> arguments = new List<object>();
                for (int i = 0; i < sp.Length; i++)
                {
                    string s = sp[i].Trim();
                    if (s.StartsWith("[") && s.EndsWith("]"))
                    {
                        string k = s.Substring(1, s.Length - 2);
                        // A bracketed name missing from the context stops the whole call before
                        // anything is invoked.
                        if (context.Contains(k))
                        {
                            arguments.Add(context[k]);
                        }
                        else
                        {
                            error = "Parameter " + k + " not found in context";
                            return false;
                        }
                    }
                    else
                    {
                        // Plain arguments stay strings; Invoke does not convert them, so a target
                        // parameter of another type makes the call fail and land in the catch
                        // below.
                        arguments.Add(s);
                    }
                }
                try
                {
                    method.Invoke(inst, arguments.ToArray());
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Parses "Method(args)" text and delegates to the overload above. Example: "Open(12,
        /// [doc])" gives the method name "Open" and the parameters "12, [doc]". Text without "("
        /// calls the method with no arguments.
        /// </summary>
        public bool ExecuteMethod(object inst, string cmdText, GingerContext context, out string error)
        {
            error = string.Empty;
            // Парсим строку, выделяем название метода и значения параметров
            string[] sp = cmdText.Split('(');
            // Everything before the first "(" is taken as the method name, trimmed of spaces.
            string methodName = sp[0].Trim();
            string paramValues = string.Empty;
            int endpar;
            if (sp.Length > 1)
            {
                endpar = sp[1].IndexOf(')');
                // A missing closing ")" is tolerated: the rest of the text after "(" is taken as
                // the parameter list.
                if (endpar < 0) endpar = sp[1].Length;
                paramValues = sp[1].Substring(0, endpar);
                paramValues = paramValues.Trim();
            }
            // найти метод у сервиса
            MethodInfo method = inst.GetType().GetMethod(methodName);
            // The method is looked up by name on the instance's runtime type, so it must be public
            // to be found this way.
            if (method == null)
            {
                error = "'" + methodName + "' not found!";
                return false;
            }
            return ExecuteMethod(inst, method, paramValues, context, out error);
        }


        /// <summary>
        /// Asks the entity manager registered for entityID for a display name of keyValue. With
        /// appendKey the key follows in parentheses, e.g. "Smith (42)". An unregistered ID returns
        /// an error text rather than throwing.
        /// </summary>
        public string GetEntityDisplayText(int entityID, object keyValue, bool appendKey = false)
        {
            if (_entityManagerDict.ContainsKey(entityID))
            {
                if (appendKey)
                {
                    return $"{_entityManagerDict[entityID].GetEntityDisplayName(keyValue)} ({keyValue})";
                }
                else
                {
                    return _entityManagerDict[entityID].GetEntityDisplayName(keyValue);
                }
            }
            return $"Error! Unkown entity ID ({entityID})!";
        }

        // Событие
        // Просто вызывает сообщение
        public void RaiseLoadingEvent(string msg)
        {
            // Does nothing when no handler is subscribed to LoadingEvent.
            LoadingEvent?.Invoke(this, new StringEventArgs(msg));
        }

        #endregion

        /// <summary>
        /// Edits a field value with its configured editor. EditorComponentID 0 means the built-in
        /// editor by editor type, which works on a string. Any other ID creates a component that
        /// must implement IDataFieldEditorComponent. outValue stays null whenever false is
        /// returned.
        /// </summary>
        public bool EditCustomDataField(DataFieldWithCustomEditor df, object inValue, out object outValue,  GingerContext editContext = null)
        {
            outValue = null;
            if (df.EditorComponentID == 0)
            {
                // edit from embedded list
                string inputValue = string.Empty;
                // A null input becomes an empty string for the built-in editor; the value it
                // returns is a string.
                if (inValue != null)
                {
                    inputValue = inValue.ToString();
                }
                if (VisualComponentsManager.EditByEditorType(df, inputValue, out string s, editContext))
                {
                    outValue = s;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // A component that cannot be created ends the edit without a message.
            var component = CreateComponent(df.EditorComponentID);
            if (component == null)
            {
                return false;
            }
            if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IDataFieldEditorComponent)))
            {
                IDataFieldEditorComponent editor = component as IDataFieldEditorComponent;
                return VisualComponentsManager.EditWithComponent(editor, inValue, out outValue, editContext);
            }
            else
            {
                // The component exists but cannot act as an editor, so this is reported as a
                // configuration error.
                SendConfigurationError("Interface IDataFieldEditorComponent not implemented in " + component.GetDisplayName());
                return false;
            }
        }

        /// <summary>
        /// Creates the selector component named by the entity field. The cast with "as" gives null
        /// when creation failed or the component is not an editor, and both cases give the same
        /// configuration error.
        /// </summary>
        public bool EditEntityDataFieldWithCustomEditor(DataFieldEntity df, object inValue, out object outValue, GingerContext editContext = null)
        {
            outValue = null;
            int editorComponentID = df.GetSelectorComponentID();
            var component = CreateComponent(editorComponentID);
            IDataFieldEditorComponent editor = component as IDataFieldEditorComponent;

            if (editor == null)
            {
                SendConfigurationError("Не удалось создать компонент редактирования");
                return false;
            }
            // The editor is given the field before editing so it can read the field's settings.
            editor.Field = df;
            return VisualComponentsManager.EditWithComponent(editor, inValue, out outValue, editContext);
        }

        /// <summary>
        /// Edits a delimited list of entity keys. The first configured reference book whose
        /// EntityInfoID equals the field's EntityID is used. On failure or cancel outValue keeps
        /// the original input, unlike the other editors here, which return null.
        /// </summary>
        public bool EditEntityCollectionDataField(DataFieldStringEntityIDCollection df, object inValue, out object outValue, GingerContext editContext = null)
        {
            // найти справочник с нужным типом EntityInfoID
            IReferenceBook book = null;
            foreach (var refBookItem in ConfigManager.ReferenceBooks)
            {
                if (refBookItem.EntityInfoID == df.EntityID)
                {
                    book = GetReferenceBook(refBookItem.ID);
                    break;
                }
            }
            // No reference book is configured for this entity type, so the value is returned
            // unchanged.
            if (book == null)
            {
                outValue = inValue;
                return false;
            }
            // проверяем, поддерживает ли контроллер множественный выбор
            if (ReflectionUtils.InterfaceImplemented(book.GetType(), typeof(IGingerTableControllerDataRowsCollection)))
            {
                // контроллер поддерживает множественный выбор
                ((IGingerTableControllerDataRowsCollection)book).Delimeter = df.Delimeter;
                ((IGingerTableControllerDataRowsCollection)book).SelectionString = ValueUtils.ValueToString(inValue);
                // Path for books that support multi-selection: the book takes the delimiter and
                // current selection string, the browser opens in multi mode, and the book's
                // updated SelectionString becomes the result.
                if (VisualComponentsManager.SelectFromDataCollection(book, ConfigManager.ReferenceBooks.Find(book.ConfigID), out GingerContext ctx, -1, DataBrowserSelectionMode.multi))
                {
                    outValue = ((IGingerTableControllerDataRowsCollection)book).SelectionString;
                    return true;
                }
                else
                {
                    outValue = inValue;
                    return false;
                }
            }
            else
            {
                // контроллер не поддерживает множественный выбор
                string[] values = ValueUtils.ValueToString(inValue).Split(new string[] { df.Delimeter }, StringSplitOptions.None);
                // Path for books without multi-selection: the current keys are split on the
                // delimiter and passed as the preselection. StringSplitOptions.None keeps empty
                // entries, so an empty input gives one empty key.
                if (VisualComponentsManager.SelectReferenceItemKeysCollection(book, out string[] result, values))
                {
                    // Rejoins the chosen keys with the field's delimiter, e.g. ["3", "7"] with ";"
                    // gives "3;7", and an empty result gives an empty string.
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(df.Delimeter);
                        }
                        sb.Append(result[i]);
                    }
                    outValue = sb.ToString();
                    return true;
                }
                else
                {
                    outValue = inValue;
                    return false;
                }
            }
        }

        /// <summary>
        /// Selects a row from the reference table controller and returns that row's key column
        /// value.
        /// </summary>
        public bool EditReferenceTableDataField(DataFieldReferenceTable df, object inValue, out object outValue, GingerContext editContext = null)
        {
            // Получаем контроллер
            if (GetDataController(df.RefTableControllerID) is IDataTableController controller)
            {
                // The pattern match gives false when the controller is missing or is not an
                // IDataTableController, and the input is then returned unchanged.
                if (SelectDataRow(controller, out DataRow row, inValue))
                {
                    outValue = row[controller.KeyFieldName];
                    if (df.UseAppDisplayValuesCashe)
                    {
                        // When the field opts in, the row's display text is cached under the table
                        // category, controller ID and key, using the field's referenced field
                        // names.
                        this.DisplayValuesCashe.Add(GingerObjectCategory.table, controller.ConfigID, outValue,
                            DataUtils.DataRowToDisplayString(row, controller, df.GetReferedFieldNames()));
                    }
                    return true;
                }
                else
                {
                    outValue = inValue;
                    return false;
                }
            }
            else
            {
                outValue = inValue;
                return false;
            }
        }

        public void RunUpdate()
        {
            VisualComponentsManager.ViewUpdateWin();
        }

        public void ShowHomePath()
        {
            VisualComponentsManager.ViewHomePath();
        }

        /// <summary>
        /// Lets the user pick a file and reads it into a DataSet. The dialog filter joins each
        /// reader's SourceFilter with "|", so readers A and B give "A|B". A cancelled dialog gives
        /// false with a null result.
        /// </summary>
        public bool LoadDatasetFromFile(out DataSet result, string initialFileName = null)
        {
            // формируем строку фильтров для средства выбора файла из источников данных
            result = null;
            var readers = GetFileReaders();
            if (readers.Length == 0)
            {
                // With no readers there is no filter to offer, so the dialog is not shown.
                SendMessage("No dataset readers defined", "Error", MessageLevel.critical, false);
                return false;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < readers.Length; i++)
            {
                if (i > 0) sb.Append("|");
                sb.Append(readers[i].SourceFilter);
            }

            if (VisualComponentsManager.SelectFile(sb.ToString(), out string fileName, initialFileName))
            {
                // Readers are tried in order. A reader that accepts the file but returns null does
                // not end the search; the next reader that can read it gets a turn.
                for (int i = 0; i < readers.Length; i++)
                {
                    if (readers[i].CanRead(fileName))
                    {
                        readers[i].SourceString = fileName;
                        result = readers[i].Read();
                        if (result != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same reader search as LoadDatasetFromFile, but for a given path with no dialog. If no
        /// reader produces data, false is returned with a null result.
        /// </summary>
        public bool LoadDatasetFromFileDirectly(string fileName, out DataSet result)
        {
            result = null;
            var readers = GetFileReaders();
            if (readers.Length == 0)
            {
                SendMessage("No dataset readers defined", "Error", MessageLevel.critical, false);
                return false;
            }
            for (int i = 0; i < readers.Length; i++)
            {
                if (readers[i].CanRead(fileName))
                {
                    readers[i].SourceString = fileName;
                    result = readers[i].Read();
                    if (result != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a one-table DataSet from clipboard text. result is never null, even when false is
        /// returned.
        /// </summary>
        public bool LoadDatasetFromClipboard(out DataSet result)
        {
            result = new DataSet("ClipboardImport");
            string clipboardText = VisualComponentsManager.GetClipboardText();
            // A blank clipboard is rejected before any parsing.
            if (string.IsNullOrWhiteSpace(clipboardText)) return false;

            // разбиваем на строки
            string[] lines = clipboardText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Определяем разделитель
            bool tabMissing = false;
            // Lines come from splitting on "\r\n" with empty entries dropped. If any non-blank
            // line has no tab, the user is asked for a separator; tab is kept only when every
            // non-blank line has one.
            for (int i = 0; i < lines.Length; i++)
            {
                if (!String.IsNullOrWhiteSpace(lines[i]) && !lines[i].Contains("\t"))
                {
                    tabMissing = true;
                    break;
                }
            }
            string sep = "\t";
            if (tabMissing)
            {
                // нужно запросить пользователя разделитель
                if (VisualComponentsManager.EditStringShort(string.Empty, "Уточните разделитель", "Как минимум в одной строке не найден символ разделителя - табуляция. Если хотите использовать его оставьте поле пустым или введите другое значение разделителя.", out string newSep))
                {
                    // An empty answer keeps tab as the separator, and cancelling the prompt aborts
                    // the import.
                    if (!string.IsNullOrWhiteSpace(newSep)) sep = newSep;
                }
                else
                {
                    return false;
                }
            }
            // формируем таблицу
            var t = DataUtils.TableFromTextLines(lines, sep);
            t.TableName = "Clipboard";
            result.Tables.Add(t);
            // Marks the rows as unchanged so the imported data is not counted as pending edits.
            t.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Subscribes the sender's progress events to the wait indicator and messages, then starts
        /// sending. The subscriptions must come before Send so the first events are not missed.
        /// </summary>
        public void ExecuteMailSender(Mail.SimpleMailSender smsender)
        {
            smsender.SendPotionStartSend += Smsender_SendPotionStartSend;
            smsender.SendPotionFailed += Smsender_SendPotionFailed;
            smsender.SendPotionSuccess += Smsender_SendPotionSuccess;
            smsender.SendPaused += Smsender_SendPaused;
            smsender.SendPausedEnded += Smsender_SendPausedEnded;
            smsender.SendAll += Smsender_SendAll;
            smsender.Send();
        }

        /// <summary>
        /// Uses the first mail service found in _serviceDict and returns after it, even when the
        /// dialog produces no sender (the user cancelled). The "not found" message appears only
        /// when no service is a MailService.
        /// </summary>
        public void SendMail(string[] adresses, string subject, string body, string[] attachments)
        {
            foreach (var service in _serviceDict.Values)
            {
                if (service is Mail.MailService mservice)
                {
                    Mail.SimpleMailSender smsender = VisualComponentsManager.CreateSimpleMailSender(mservice, adresses, subject, body, attachments);
                    if (smsender != null)
                    {
                        ExecuteMailSender(smsender);
                    }
                    return;
                }
            }
            SendMessage("Mail service not found", "Error", MessageLevel.critical, false);
        }

        /// <summary>
        /// Same as the overload above but with structured address items instead of strings.
        /// </summary>
        public void SendMail(Mail.MailAdressItem[] adresses, string subject, string body, string[] attachments)
        {
            foreach (var service in _serviceDict.Values)
            {
                if (service is Mail.MailService mservice)
                {
                    Mail.SimpleMailSender smsender = VisualComponentsManager.CreateSimpleMailSender(mservice, adresses, subject, body, attachments);
                    if (smsender != null)
                    {
                        ExecuteMailSender(smsender);
                    }
                    return;
                }
            }
            SendMessage("Mail service not found", "Error", MessageLevel.critical, false);
        }

        /// <summary>
        /// End of the whole run closes the wait indicator opened by the start handler and reports
        /// completion.
        /// </summary>
        private void Smsender_SendAll(object sender, EventArgs e)
        {
            WaitEnd();
            SendMessage("Sending mail completed", "Info", MessageLevel.info, false);
        }

        /// <summary>
        /// Pause and resume only update the open wait indicator text; they do not close it.
        /// </summary>
        private void Smsender_SendPausedEnded(object sender, EventArgs e)
        {
            WaitUpdate("Continue sending mail...");
        }

        private void Smsender_SendPaused(object sender, EventArgs e)
        {
            WaitUpdate("Paused sending mail...");
        }

        /// <summary>
        /// Success of one portion updates the indicator; the indicator stays open until SendAll or
        /// a failure.
        /// </summary>
        private void Smsender_SendPotionSuccess(object sender, EventArgs e)
        {
            WaitUpdate("Sending mail success");
        }

        /// <summary>
        /// A failed portion closes the wait indicator and shows a critical error.
        /// </summary>
        private void Smsender_SendPotionFailed(object sender, EventArgs e)
        {
            WaitEnd();
            SendMessage("Sending mail fail", "Error", MessageLevel.critical, false);
        }

        /// <summary>
        /// Opens the wait indicator that the other handlers update and the end or failure handlers
        /// close.
        /// </summary>
        private void Smsender_SendPotionStartSend(object sender, EventArgs e)
        {
            WaitBegin("Sending mail...");
        }

        /// <summary>
        /// Sets the same value into one field on each row through the controller, so the
        /// controller's own SetValue logic runs for every row. Progress runs from 0 to rows.Length
        /// - 1 against a total of rows.Length.
        /// </summary>
        public void ChangeControllerFieldValues(IDataTableController controller, DataRow[] rows, DataField field, object newValue)
        {
            SendProgressStart("Change " + field.Caption, rows.Length, true);
            for (int i = 0; i < rows.Length; i++)
            {
                controller.SetValue(rows[i], field, newValue);
                SendProgressStep(i);
            }
            SendProgressEnd();
        }

        /// <summary>
        /// Each configured connector is obtained through GetDataConnector; the first one that
        /// exists and is a database connector gives true.
        /// </summary>
        public bool HaveDatabaseConnectors()
        {
            foreach (var dataConnector in ConfigManager.DataConnectors)
            {
                var connector = GetDataConnector(dataConnector.ID);
                if (connector != null && connector.IsDatabaseConnector)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every available database connector and lets the user pick one, listed by
        /// DataSourceName. An empty list returns false without showing a dialog, and cancelling
        /// also gives false with a null connector.
        /// </summary>
        public bool SelectDatabaseConnector(out IDataConnector connectorSelected)
        {
            List<IDataConnector> availableConnectors = new List<IDataConnector>();
            foreach (var configItem in ConfigManager.DataConnectors)
            {
                var connector = GetDataConnector(configItem.ID);
                if (connector != null && connector.IsDatabaseConnector)
                {
                    availableConnectors.Add(connector);
                }
            }
            if (availableConnectors.Count == 0)
            {
                connectorSelected = null;
                return false;
            }
            else
            {
                if (VisualComponentsManager.SelectItem(availableConnectors.ToArray(), "Select connector", "Select connector for query executing", out object s, "DataSourceName"))
                {
                    connectorSelected = (IDataConnector)s;
                    return true;
                }
                else
                {
                    connectorSelected = null;
                    return false;
                }
            }
        }

        public bool SelectFile(string filter, out string fileName)
        {
            return VisualComponentsManager.SelectFile(filter, out fileName);
        }

        public bool SelectFileNameToSave(string filter, out string fileName, string defaultExtension = null, string defaultFileName = null)
        {
            return VisualComponentsManager.SelectFileNameToSave(filter, out fileName, defaultExtension, defaultFileName);
        }

        public bool SelectFolder(out string result, string initialPath = null)
        {
            return VisualComponentsManager.SelectFolder(out result, initialPath);
        }

        /// <summary>
        /// Null or blank links are ignored; anything else is opened through ShellUtils using its
        /// string form.
        /// </summary>
        public void OpenLink(object link)
        {
            if (link == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(link.ToString()))
            {
                return;
            }
            ShellUtils.OpenFile(link.ToString());
        }

        /// <summary>
        /// Columns.IndexOf gives -1 for a missing column, and the warning is shown only when
        /// requested.
        /// </summary>
        public bool CheckColumnExistance(DataTable table, string columnName, bool withWarningMessage = false)
        {
            if (table.Columns.IndexOf(columnName) < 0)
            {
                if (withWarningMessage)
                {
                    SendMessage("Столбец " + columnName + " не найден в таблице " + table.TableName, MessageLevel.warning);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверяет наличие колонки в таблице контроллера.
        /// </summary>
        public bool CheckColumnExistance(IDataTableController controller, string columnName, bool withWarningMessage = false)
        {
            // The table check runs silently so that only the controller-specific warning, which
            // names the controller, can appear.
            if (!CheckColumnExistance(controller.Table, columnName, false))
            {
                if (withWarningMessage)
                {
                    SendMessage("Колонка " + columnName + " не найдена в таблице контроллера " + controller.GetDisplayName(), MessageLevel.warning);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for non-database connectors or a cancelled selection. The list shows
        /// TableName plus the schema, type and catalog columns.
        /// </summary>
        public Config.NativeInfoTable SelectTableDB(IDataConnector connector)
        {
            if (connector.IsDatabaseConnector)
            {
                var infos = connector.GetNativeInfoTables();
                if (VisualComponentsManager.SelectItem(infos, connector.GetDisplayName(), "", out object o, "TableName", true, new string[] { "SchemaName", "TableType", "Catalog" }))
                {
                    return (Config.NativeInfoTable)o;
                }
            }
            return null;

        }

        /// <summary>
        /// The native-info browser can return other kinds of native info; anything that is not a
        /// column gives null, as does a cancel.
        /// </summary>
        public Config.NativeInfoColumn SelectColumnDB(IDataConnector connector)
        {
            Config.NativeInfo nf = VisualComponentsManager.SelectNativeInfoDB(connector);
            if (nf == null)
            {
                return null;
            }
            else
            {
                if (nf is Config.NativeInfoColumn)
                {
                    return (Config.NativeInfoColumn)nf;
                }
                return null;
            }
        }

        public void EditTableDB(IDataConnector connector, Config.NativeInfoTable infoTable)
        {
            VisualComponentsManager.ShowEditorTableDB(connector, infoTable);
        }

        /// <summary>
        /// Runs the table selection and then the table editor; a cancelled selection skips the
        /// editor.
        /// </summary>
        public void SelectEditTableDB(IDataConnector connector)
        {
            Config.NativeInfoTable infoTable = SelectTableDB(connector);
            if (infoTable == null) return;
            EditTableDB(connector, infoTable);
        }

        /// <summary>
        /// Sends a request to the address with paramContext merged in by NetUtils and returns the
        /// whole response body as text. The HTTP method is the enum name, e.g. GET gives "GET".
        /// Errors are shown as messages and give false, never an exception.
        /// </summary>
        public bool GetHttpResultString(string adress, out string result, GingerContext paramContext = null, GingerContext headersContext = null, NetUtils.QueryType queryType = NetUtils.QueryType.GET)
        {
            result = string.Empty;

            // Protocol settings are applied before the request is created so the connection uses
            // them.
            NetUtils.SetSecurityProtocols();
            var request = WebRequest.CreateHttp(NetUtils.GetAdressWithParams(adress, paramContext));
            request.Method = queryType.ToString();
            // A null headersContext is treated as having no headers.
            foreach (var header in headersContext?.Keys ?? new string[0])
            {
                request.Headers.Add(header, headersContext.GetStringOrEmpty(header));
            }
            try
            {
                WebResponse response = request.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        result = sr.ReadToEnd();
                    }
                }
                response.Close();
                return true;
            }
            catch (WebException ex)
            {
                // Web errors get a text built by NetUtils from the WebException and are titled
                // with the exception's source.
                SendMessage(NetUtils.GetWebExceptionError(ex), ex.Source, MessageLevel.critical, false);
                return false;
            }
            catch (Exception ex)
            {
                SendMessage(ex, "Приложение", MessageLevel.critical);
                return false;
            }
        }

        /// <summary>
        /// POSTs the content encoded with the given encoding. headersContext and encoding are used
        /// directly, so both must be non-null. Failures while writing the body and while reading
        /// the response are caught separately, and each returns false after a message.
        /// </summary>
        public bool PostHttpString(string adress, string content, out string result, GingerContext paramContext, GingerContext headersContext, Encoding encoding)
        {
            result = string.Empty;
            NetUtils.SetSecurityProtocols();
            var request = WebRequest.CreateHttp(NetUtils.GetAdressWithParams(adress, paramContext));
            request.Method = "POST";
            foreach (var header in headersContext.Keys)
            {
                request.Headers.Add(header, headersContext.GetStringOrEmpty(header));
            }

            byte[] data = encoding.GetBytes(content);

            try
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex, "Ошибка", MessageLevel.critical);
                return false;
            }

            try
            {
                WebResponse response = request.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        result = sr.ReadToEnd();
                    }
                }
                response.Close();
            }
            catch (WebException ex)
            {
                SendMessage(NetUtils.GetWebExceptionError(ex), ex.Source, MessageLevel.critical, false);
                return false;
            }
            catch (Exception ex)
            {
                SendMessage(ex, "Ошибка", MessageLevel.critical);
                return false;
            }
            return true;
        }

        /// <summary>
        /// POSTs one form field as application/x-www-form-urlencoded, adding no query parameters to
        /// the address. headersContext must be non-null.
        /// </summary>
        public bool PostHttpParamString(string adress, string paramContent, string paramName, out string result, GingerContext headersContext)
        {
            result = string.Empty;
            NetUtils.SetSecurityProtocols();
            var request = WebRequest.CreateHttp(NetUtils.GetAdressWithParams(adress, new GingerContext()));
            request.Method = "POST";
            foreach (var header in headersContext.Keys)
            {
                request.Headers.Add(header, headersContext.GetStringOrEmpty(header));
            }
            byte[] rContent = Encoding.UTF8.GetBytes(paramContent);

            // The value is encoded from its UTF-8 bytes and the body is "name=value"; e.g. name
            // "q" and content "a b" give "q=a+b". The encoded text is plain ASCII, so the ASCII
            // byte count is the correct ContentLength.
            string uriString = HttpUtility.UrlEncode(paramName) + "=" + HttpUtility.UrlEncode(rContent);
            byte[] bytes = Encoding.ASCII.GetBytes(uriString);

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;

            try
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex, "Ошибка", MessageLevel.critical);
                return false;
            }

            try
            {
                WebResponse response = request.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        result = sr.ReadToEnd();
                    }
                }
                response.Close();
            }
            catch (WebException ex)
            {
                SendMessage(NetUtils.GetWebExceptionError(ex), ex.Source, MessageLevel.critical, false);
                return false;
            }
            catch (Exception ex)
            {
                SendMessage(ex, "Ошибка", MessageLevel.critical);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an editable value set from the properties of c marked with UserPropertyAttribute.
        /// The first pass creates fields only for properties editable by the user. The second pass
        /// copies current values, and Contains skips properties that got no field.
        /// </summary>
        public ValueControllerSet GetValueControllerForUserProperties(object c)
        {
            var pi = ReflectionUtils.ExtractPropertiesByAttribute(c.GetType(), typeof(UserPropertyAttribute));
            DataFieldSet df = new DataFieldSet(this);
            for (int i = 0; i < pi.Length; i++)
            {
                if (ReflectionUtils.PropertyEditableByUser(pi[i]))
                {
                    DataField df1 = CreateDataField(pi[i]);
                    df.Add(df1);
                }
            }
            ValueControllerSet valueControllerSet = new ValueControllerSet(df);
            for (int i = 0; i < pi.Length; i++)
            {
                if (valueControllerSet.Contains(pi[i].Name))
                {
                    valueControllerSet[pi[i].Name].Value = pi[i].GetValue(c);
                }
            }
            return valueControllerSet;
        }


        /// <summary>
        /// Same field building as the method above, but for a type with no instance: values come
        /// from Settings stored under id, or the property default.
        /// </summary>
        public ValueControllerSet GetValueControllerForUserPropertiesByType(Type t, int id)
        {
            var pi = ReflectionUtils.ExtractPropertiesByAttribute(t, typeof(UserPropertyAttribute));
            DataFieldSet df = new DataFieldSet(this);
            for (int i = 0; i < pi.Length; i++)
            {
                if (ReflectionUtils.PropertyEditableByUser(pi[i]))
                {
                    DataField df1 = CreateDataField(pi[i]);
                    df.Add(df1);
                }
            }
            ValueControllerSet valueControllerSet = new ValueControllerSet(df);
            for (int i = 0; i < pi.Length; i++)
            {
                if (valueControllerSet.Contains(pi[i].Name))
                {
                    valueControllerSet[pi[i].Name].Value = Settings.GetUserPropertyValueStoredOrDefault(id, pi[i]);
                }
            }
            return valueControllerSet;
        }

        /// <summary>
        /// Writes each value back to the property named by its field; TrySetPropertyValue is used
        /// so a value that cannot be set does not stop the loop.
        /// </summary>
        public void SetPropertiesValuesFromValueController(object c, ValueControllerSet vs)
        {
            for (int i = 0; i < vs.Count; i++)
            {
                ReflectionUtils.TrySetPropertyValue(c, vs[i].Field.FieldName, vs[i].Value);
            }
        }


        /// <summary>
        /// Edits a live component. If it has no user properties the dialog is not shown. On OK the
        /// values are written into the component first and then saved under its ConfigID.
        /// </summary>
        public bool EditUserProperties(IGingerComponent component)
        {
            var valueControllerSet = GetValueControllerForUserProperties(component);
            if (valueControllerSet.Count == 0) return false;
            if (ExecuteValueControllersDialog(valueControllerSet, component.GetDisplayName(), component.GetDescription(), InputDialogType.none))
            {
                SetPropertiesValuesFromValueController(component, valueControllerSet);
                Settings.SaveUserProperties(component.ConfigID, component);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as the component overload, for any object with an explicit config ID and
        /// caption.
        /// </summary>
        public bool EditUserProperties(object c, int configID, string displayName, string description = null)
        {
            var valueControllerSet = GetValueControllerForUserProperties(c);
            if (valueControllerSet.Count == 0) return false;
            if (ExecuteValueControllersDialog(valueControllerSet, displayName, description, InputDialogType.none))
            {
                SetPropertiesValuesFromValueController(c, valueControllerSet);
                Settings.SaveUserProperties(configID, c);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Edits stored properties of a configured component type without creating an instance. The
        /// value set is saved directly because there is no object to write into, and a missing
        /// config ID gives false.
        /// </summary>
        public bool EditUserProperties(int configGingerComponentID)
        {
            var cd = ConfigManager.Components.Find(configGingerComponentID);
            if (cd == null) return false;
            var valueControllerSet = GetValueControllerForUserPropertiesByType(cd.GetComponentType(), cd.ID);
            if (ExecuteValueControllersDialog(valueControllerSet, cd.DisplayName, cd.Description, InputDialogType.none))
            {
                Settings.SaveValueControllerSet(cd.ID, valueControllerSet);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same stored-property flow as the component-ID overload, but looked up among the data
        /// list controllers.
        /// </summary>
        public bool EditUserPropertiesOfDataList(int configListID)
        {
            var cd = ConfigManager.DataListControllers.Find(configListID);
            if (cd == null) return false;
            var valueControllerSet = GetValueControllerForUserPropertiesByType(cd.GetComponentType(), cd.ID);
            if (ExecuteValueControllersDialog(valueControllerSet, cd.DisplayName, cd.Description, InputDialogType.none))
            {
                Settings.SaveValueControllerSet(cd.ID, valueControllerSet);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the service ID as a string; a non-integer or unknown service gives false. The
        /// service is cast to IGingerComponent to edit its live properties.
        /// </summary>
        public bool EditUserPropertiesOfService(string serviceID)
        {
            if (!int.TryParse(serviceID, out int intserviceID)) return false;
            var s = GetService(intserviceID);
            return s != null && EditUserProperties((IGingerComponent)s);
        }

        /// <summary>
        /// Dispatches on the locator's config type. Services are edited as stored properties of the
        /// type named by ServiceTypeName, which must resolve through Type.GetType. Components go to
        /// the ID overload, and every other type gives false.
        /// </summary>
        public bool EditUserProperties(Config.ConfigLocator locator)
        {
            Config.ConfigItem ci;
            if (locator.ConfigType.Equals(typeof(Config.ConfigService)))
            {
                ci = ConfigManager.Services.Find(locator.ConfigID);
                if (ci == null) return false;
                Type t = Type.GetType(((Config.ConfigService)ci).ServiceTypeName);
                if (t == null) return false;
                var valueControllerSet = GetValueControllerForUserPropertiesByType(t, ci.ID);
                if (ExecuteValueControllersDialog(valueControllerSet, ci.DisplayName, ci.Description, InputDialogType.none))
                {
                    Settings.SaveValueControllerSet(ci.ID, valueControllerSet);
                    return true;
                }
                return false;
            }
            if (locator.ConfigType.Equals(typeof(Config.ConfigGingerComponent)))
            {
                return EditUserProperties(locator.ConfigID);
            }
            return false;
        }

        /// <summary>
        /// Offers only services loaded in _serviceDict whose type has at least one
        /// UserPropertyAttribute property. The choice is passed on as an ID string and parsed back
        /// to an integer.
        /// </summary>
        public void EditUserPropertiesOfServices()
        {
            List<Config.ConfigService> serviceItems = new List<Config.ConfigService>();
            foreach (int serviceID in _serviceDict.Keys)
            {
                var ci = ConfigManager.Services.Find(serviceID);
                if (ReflectionUtils.ExtractPropertiesByAttribute(ci.GetExtendedConfigurableType(), typeof(UserPropertyAttribute)).Length > 0)
                {
                    serviceItems.Add(ci);
                }
            }
            if (VisualComponentsManager.SelectItem(serviceItems.ToArray(), "Выберите сервис", "Выберите сервис для настройки параметров", out object o, "DisplayName"))
            {
                EditUserPropertiesOfService(((Config.ConfigService)o).ID.ToString());
            }
        }

        /// <summary>
        /// Same as the service version: a non-integer or unknown connector ID gives false before
        /// any dialog.
        /// </summary>
        public bool EditUserPropertiesOfDataConnector(string dataConnectorID)
        {
            if (!int.TryParse(dataConnectorID, out int intConnectorID))
            {
                return false;
            }
            var connector = GetDataConnector(intConnectorID);
            if (connector == null) return false;
            return EditUserProperties((IGingerComponent)connector);
        }

        /// <summary>
        /// Lists loaded connectors that have user properties and warns when there are none. A
        /// restart is offered after a successful save because the changed settings take effect only
        /// then.
        /// </summary>
        public void EditUserProprtiesOfDataConnectors()
        {
            List<Config.ConfigDataConnector> connItems = new List<Config.ConfigDataConnector>();

            foreach (int connID in _dataConnectorsDict.Keys)
            {
                var ci = ConfigManager.DataConnectors.Find(connID);
                if (ReflectionUtils.ExtractPropertiesByAttribute(ci.GetExtendedConfigurableType(), typeof(UserPropertyAttribute)).Length > 0)
                {
                    connItems.Add(ci);
                }
            }
            if (connItems.Count == 0)
            {
                SendMessage("В конфигурации нет коннекторов с настройками пользователя", "Конфигурация", MessageLevel.warning, false);
                return;
            }
            if (VisualComponentsManager.SelectItem(connItems.ToArray(), "Выберите коннектор", "Выберите коннектор для настройки параметров", out object o, "DisplayName"))
            {
                if (EditUserPropertiesOfDataConnector(((Config.ConfigDataConnector)o).ID.ToString()))
                {
                    if (Confirm("Требуется презагрузка", MessageLevel.info))
                    {
                        Restart();
                    }
                }
            }
        }

        /// <summary>
        /// A non-integer configID is ignored; the edit result is not reported.
        /// </summary>
        public void EditUserPropertiesOfComponent(string configID)
        {
            if (int.TryParse(configID, out int intCompID))
            {
                EditUserProperties(intCompID);
            }
        }

        // Два метода для обзора и сохранения настроек пунктов меню.
        public void SaveUserMenuSettings()
        {
            // Saves the user-adjustable properties of every configured menu item, each one
            // separately through Settings.
            foreach (var mi in ConfigManager.MenuItems)
            {
                Settings.SaveConfigItemUserProperties(mi);
            }
        }

        public void LoadUserMenuSettings()
        {
            // Counterpart of SaveUserMenuSettings: restores stored properties onto each configured
            // menu item.
            foreach (var mi in ConfigManager.MenuItems)
            {
                Settings.LoadConfigItemUserProperties(mi);
            }
        }

        /// <summary>
        /// Asks for the fields a new item of configType needs, optionally prefilled from
        /// enviromentContext, and creates the item from the dialog values. A cancelled dialog gives
        /// null and creates nothing.
        /// </summary>
        public Config.ConfigItem CreateConfigItemDialog(Type configType, GingerContext enviromentContext = null)
        {
            ValueControllerSet vs = new ValueControllerSet(Config.ConfigurationManager.GetDataFieldsForNewItem(configType, this));
            if (enviromentContext != null)
            {
                vs.FillContext(enviromentContext, false);
            }
            if (VisualComponentsManager.ExecuteValuesDialog(vs, "New config item", configType.Name, InputDialogType.none))
            {
                return ConfigManager.NewItem(configType, vs.GetContext());
            }
            return null;
        }

        public void ViewConfigItemProperties(Config.ConfigItem item)
        {
            VisualComponentsManager.ShowConfigItemProperties(item);
        }

    }
}
