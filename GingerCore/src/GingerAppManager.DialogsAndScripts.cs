/*
 * Turns user actions into calls on the rest of the application manager: add, update and remove
 * dialogs for record collections, data import, configured menu items, script steps, and methods
 * that scripts can call. Menu items and script steps carry a component, service, command or method
 * ID. The target object is looked up or created, and the named public method is invoked by
 * reflection through ExecuteMethod with a parameter string and a GingerContext. Most failures are
 * reported through SendMessage or SendConfigurationError and do not throw; the one exception is
 * the invokeOwnerMethod-only overload, which throws NotSupportedException. Several paths end by
 * running an after-script, and ExecuteScript runs its steps over one shared context until a step
 * returns false. The ScriptableMethod members near the end parse IDs from string arguments and
 * refresh controllers, documents or visible components.
 */
namespace GingerCore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using GingerCore.Config;

    public partial class GingerAppManager
    {
        /// <summary>
        /// Returns -1 when the collection offers no add controller set or the add dialog does not
        /// confirm. Otherwise it returns whatever ExecuteAppend yields for the context read from
        /// the same controller set. The dialog runs on that set first, so GetContext is read only
        /// after the user has finished with it.
        /// </summary>
        public int ExecuteDialogAdd(IGingerDataObjectsCollection collection, IGingerValuesContext defaultContext, string caption, string description)
        {
            ValueControllerSet controllerSet = collection.GetValuesControllerAdd(defaultContext);
            if (controllerSet == null)
                return -1;
            if (!VisualComponentsManager.ExecuteValuesDialog(controllerSet, caption, description, InputDialogType.add))
                return -1;
            // The value from ExecuteAppend is passed up unchanged; the early exits above use -1
            // for their own result.
            return collection.ExecuteAppend(controllerSet.GetContext());
        }

        /// <summary>
        /// The shorter forms pass an empty description, and the two-argument form also supplies a
        /// fixed caption; all of them end in the four-argument method.
        /// </summary>
        public int ExecuteDialogAdd(IGingerDataObjectsCollection collection, IGingerValuesContext defaultContext, string caption) =>
            ExecuteDialogAdd(collection, defaultContext, caption, string.Empty);

        public int ExecuteDialogAdd(IGingerDataObjectsCollection collection, IGingerValuesContext defaultContext) =>
            ExecuteDialogAdd(collection, defaultContext, "Добавить", string.Empty);

        /// <summary>
        /// Returns true only when three things succeed in order: a controller set exists for
        /// rowIndex, the update dialog confirms, and ExecuteUpdate succeeds. The first step that
        /// fails returns false and no later step runs, so an unconfirmed dialog never reaches the
        /// collection.
        /// </summary>
        public bool ExecuteDialogUpdate(IGingerDataObjectsCollection collection, int rowIndex, string caption, string description)
        {
            ValueControllerSet controllerSet = collection.GetValuesControllerUpdate(rowIndex);
            if (controllerSet == null)
                return false;
            if (!VisualComponentsManager.ExecuteValuesDialog(controllerSet, caption, description, InputDialogType.update))
                return false;
            if (!collection.ExecuteUpdate(rowIndex, controllerSet.GetContext()))
                return false;
            return true;
        }

        public bool ExecuteDialogUpdate(IGingerDataObjectsCollection collection, int rowIndex, string caption) =>
            ExecuteDialogUpdate(collection, rowIndex, caption, string.Empty);

        /// <summary>
        /// Uses a fixed caption and an empty description, then delegates to the four-argument form.
        /// </summary>
        public bool ExecuteDialogUpdate(IGingerDataObjectsCollection collection, int rowIndex) =>
            ExecuteDialogUpdate(collection, rowIndex, "Изменить", string.Empty);

        /// <summary>
        /// Shows a delete confirmation for a count of one item with the given caption.
        /// ExecuteRemove runs only after the user confirms, and its result is returned as is.
        /// </summary>
        public bool ExecuteDialogRemove(IGingerDataObjectsCollection collection, int rowIndex, string caption, string description)
        {
            if (!VisualComponentsManager.ConfirmDeleteDialog(1, caption))
                return false;
            return collection.ExecuteRemove(rowIndex);
        }

        /// <summary>
        /// Builds the field set that describes a command's parameters. With checkNative true, the
        /// configured parameter list converts itself. Otherwise an empty set owned by this manager
        /// is filled by DataUtils.RetrieveDataFieldSet from two sources: the command's native
        /// parameter info and the configured list. ExecuteDialogImport calls this with both flags
        /// true.
        /// </summary>
        public DataFieldSet GetParametersDataFieldSet(ConfigCommand cmd, bool checkNative = false, bool ignoreExtIncreament = true)
        {
            DataFieldSet dataFieldSet;
            ConfigParametersList configParametersList = cmd.GetConfigParametersList();
            if (checkNative)
                dataFieldSet = configParametersList.ToDataFieldSet(this);
            else
            {
                dataFieldSet = new DataFieldSet(this);
                DataUtils.RetrieveDataFieldSet(dataFieldSet, this.GetNativeInfoParameters(cmd), configParametersList);
            }
            // When ignoreExtIncreament is true, the first field whose IdentificatorType is
            // externalAutoincreament is dropped. The loop stops right after RemoveAt, so it
            // removes at most one field and never reads the index again after the list shifts.
            if (ignoreExtIncreament)
            {
                for (int index = 0; index < dataFieldSet.Count; ++index)
                {
                    if (dataFieldSet[index].IdentificatorType == IdentificatorType.externalAutoincreament)
                    {
                        dataFieldSet.RemoveAt(index);
                        break;
                    }
                }
            }
            return dataFieldSet;
        }

        /// <summary>
        /// Imports an external DataSet through one configured command. The command must exist and
        /// pass CheckCommandAvailable. The user then maps the data set to the command's parameter
        /// fields in a mapping dialog, and the mapped table is handed to ExecuteCommand. The method
        /// returns false at the first failed or unconfirmed step; only the missing-command case
        /// sends its own error from here.
        /// </summary>
        public bool ExecuteDialogImport(int commandID, DataSet importDataSet, IGingerValuesContext requiedContext, string initialMappingSettings, string caption, string description)
        {
            ConfigCommand commandByID = this.ConfigManager.Commands.Find(commandID);
            if (commandByID == null)
            {
                this.SendConfigurationError("Команда не найдена");
                return false;
            }
            if (!this.CheckCommandAvailable(commandID, true))
                return false;
            // With both flags true, the fields come from the configured parameter list and the
            // external autoincrement field is left out of the set given to the mapping dialog.
            DataFieldSet parametersDataFieldSet = this.GetParametersDataFieldSet(commandByID, true, true);
            if (!this.VisualComponentsManager.ExecuteMappingDialog(importDataSet, parametersDataFieldSet, initialMappingSettings, caption, description))
                return false;
            // The wait indicator wraps only the building of the target table, which wraps the
            // required context in a new GingerContext.
            this.WaitBegin("Подготовка");
            DataTable targetTable = SourceMappersCollection.CreateTargetTable(importDataSet, parametersDataFieldSet, new GingerContext(requiedContext), null);
            this.WaitEnd();
            // The result of ExecuteCommand on the mapped table becomes the import result.
            return this.ExecuteCommand(commandID, targetTable);
        }

        /// <summary>
        /// These overloads pass the editor's boolean result and out value straight back from
        /// VisualComponentsManager, one typed editor per value type.
        /// </summary>
        public bool ExecuteDialogInput(int initialValue, string caption, string description, out int result) =>
            VisualComponentsManager.EditInteger(initialValue, caption, description, out result);

        /// <summary>
        /// suggestValues defaults to null and is forwarded unchanged to the short string editor.
        /// </summary>
        public bool ExecuteDialogInput(string initialValue, string caption, string description, out string result, string[] suggestValues = null) =>
            VisualComponentsManager.EditStringShort(initialValue, caption, description, out result, suggestValues);

        public bool ExecuteDialogInput(decimal inititalValue, string caption, string description, out decimal result) =>
            VisualComponentsManager.EditDecimal(inititalValue, caption, description, out result);

        /// <summary>
        /// Returns true at once when the item needs no confirmation. Otherwise the prompt text is
        /// chosen in order: ConfirmExecuteMessage when it has non-whitespace text, else the display
        /// name followed by the description in parentheses, else the display name alone. For
        /// example, DisplayName "Post" with Description "all rows" gives "Post (all rows)". The
        /// user's answer to ConfirmToContinueDialog is the result.
        /// </summary>
        private bool ConfigMenuExecConfirm(ConfigMenuItem item)
        {
            if (!item.ConfirmExecute)
                return true;
            string message = item.DisplayName;
            if (!string.IsNullOrWhiteSpace(item.ConfirmExecuteMessage))
                message = item.ConfirmExecuteMessage;
            else if (!string.IsNullOrWhiteSpace(item.Description))
                message = message + " (" + item.Description + ")";
            return this.VisualComponentsManager.ConfirmToContinueDialog(message, MessageLevel.info);
        }

        /// <summary>
        /// Main dispatcher for a menu item, branching on item.Action after the confirmation prompt.
        /// sender is the object the menu was raised from, and it is used only by the
        /// executeComponentMethod, executeCommand and invokeOwnerMethod branches. An action with no
        /// branch here does nothing. After-scripts run with ApplicationContext, and only when the
        /// Scripts collection contains item.ScriptAfter.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, object sender = null)
        {
            if (!this.ConfigMenuExecConfirm(item))
                return;
            if (item.Action == MenuActionType.visualComponent)
            {
                // In onLocation mode, a component that is already open in item.Container is
                // activated, and no new instance is created.
                if (item.UniqueMode == VisualElementUnique.onLocation && this.VisualComponentActivate(item.ComponentID, item.Container))
                    return;
                // In any mode, the component is tried in main, left, right and bottom, in that
                // order. The || chain stops at the first location where activation succeeds; only
                // when all four fail is a new instance created.
                if (item.UniqueMode == VisualElementUnique.any && (this.VisualComponentActivate(item.ComponentID, VisualElementLocation.main) || this.VisualComponentActivate(item.ComponentID, VisualElementLocation.left) || (this.VisualComponentActivate(item.ComponentID, VisualElementLocation.right) || this.VisualComponentActivate(item.ComponentID, VisualElementLocation.bottom))))
                    return;
                IGingerComponent component = this.CreateComponent(item.ComponentID);
                if (component == null)
                    return;
                // A created component that does not implement IVisualGingerElement is reported as
                // a configuration error and is not shown.
                if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IVisualGingerElement)))
                    this.ShowVisualElement((IVisualGingerElement)component, item.Container);
                else
                    this.SendConfigurationError("Component is not visual", component);
            }
            else if (item.Action == MenuActionType.viewHelper)
                this.HelperView(item.ComponentID, VisualElementLocation.separate);
            else if (item.Action == MenuActionType.showReferenceBook)
            {
                // Reference books honour only onLocation uniqueness; any other mode goes straight
                // to ViewReferenceBook.
                if (item.UniqueMode == VisualElementUnique.onLocation && this.VisualComponentActivate(item.ComponentID, item.Container))
                    return;
                this.ViewReferenceBook(item.ComponentID);
            }
            else if (item.Action == MenuActionType.viewPresentation)
            {
                // A ComponentID of 0 makes the presentation, controller and data-list branches
                // return without a message.
                if (item.ComponentID == 0)
                    return;
                this.ViewDataPresentation(item.ComponentID);
            }
            else if (item.Action == MenuActionType.viewController)
            {
                if (item.ComponentID == 0)
                    return;
                // Passes whether the item asks for onLocation uniqueness, together with its
                // container, to the controller viewer.
                this.ViewDataTableController(item.ComponentID, item.UniqueMode == VisualElementUnique.onLocation, item.Container);
            }
            else if (item.Action == MenuActionType.viewDataList)
            {
                if (item.ComponentID == 0)
                    return;
                this.ViewDataList(item.ComponentID);
            }
            else if (item.Action == MenuActionType.executeServiceMethod)
            {
                // The service is found by ComponentID. A missing service, or a missing method on
                // it, is reported as a critical configuration message, and nothing runs.
                IGingerService service = this.GetService(item.ComponentID);
                if (service == null)
                {
                    this.SendMessage("Service #" + item.ComponentID.ToString() + " not found!", "Configuration error", MessageLevel.critical, false, false);
                }
                else
                {
                    // Type.GetMethod with only a name searches public methods and throws
                    // AmbiguousMatchException when the type has overloads with that name.
                    MethodInfo method = service.GetType().GetMethod(item.MethodName);
                    if (method == null)
                    {
                        this.SendMessage("Method " + item.MethodName + " not found!", "Configuration error", MessageLevel.critical, false, false);
                    }
                    else
                    {
                        string execCaption;
                        // A failed call is reported under the service's display name, but flow
                        // still continues to the after-script check below.
                        if (!this.ExecuteMethod(service, method, item.ParamValues, this.ApplicationContext, out execCaption))
                            this.SendMessage(execCaption, service.GetDisplayName(), MessageLevel.critical, false, false);
                        if (!this.ConfigManager.Scripts.Exists(item.ScriptAfter))
                            return;
                        this.ExecuteScript(item.ScriptAfter, this.ApplicationContext);
                    }
                }
            }
            else if (item.Action == MenuActionType.executeAppMethod)
            {
                // The lookup uses the runtime type of this manager, so public methods of a derived
                // type can also be reached by name.
                MethodInfo method = this.GetType().GetMethod(item.MethodName);
                if (method == null)
                {
                    this.SendMessage("Method " + item.MethodName + " not found!", "Configuration error", MessageLevel.critical, false, false);
                }
                else
                {
                    string execCaption;
                    // As in the service branch, a failure message does not stop the after-script
                    // check that follows.
                    if (!this.ExecuteMethod(this, method, item.ParamValues, this.ApplicationContext, out execCaption))
                        this.SendMessage(execCaption, "Application", MessageLevel.critical, false, false);
                    if (!this.ConfigManager.Scripts.Exists(item.ScriptAfter))
                        return;
                    this.ExecuteScript(item.ScriptAfter, this.ApplicationContext);
                }
            }
            else if (item.Action == MenuActionType.executeComponentMethod)
            {
                IGingerComponent gingerComponent = null;
                // The sender is reused only when it is a component whose ConfigID equals
                // item.ComponentID. That lets a menu raised from a component act on that same
                // instance and its state; in every other case a new component is created.
                if (sender != null && sender is IGingerComponent && ((IGingerComponent)sender).ConfigID == item.ComponentID)
                    gingerComponent = sender as IGingerComponent;
                if (gingerComponent == null)
                    gingerComponent = this.CreateComponent(item.ComponentID);
                if (gingerComponent == null)
                    return;
                // An executable component with a blank MethodName runs Execute directly. Every
                // other case resolves MethodName by reflection on the component's type.
                if (ReflectionUtils.InterfaceImplemented(gingerComponent.GetType(), typeof(IGingerExecutableComponent)) && string.IsNullOrWhiteSpace(item.MethodName))
                {
                    ((IGingerExecutableComponent)gingerComponent).Execute();
                }
                else
                {
                    MethodInfo method = gingerComponent.GetType().GetMethod(item.MethodName);
                    if (method == null)
                    {
                        this.SendMessage("Method " + item.MethodName + " not found!", "Configuration error", MessageLevel.critical, false, false);
                        return;
                    }
                    string execCaption;
                    if (!this.ExecuteMethod(gingerComponent, method, item.ParamValues, this.ApplicationContext, out execCaption))
                    {
                        this.SendMessage(execCaption, gingerComponent.GetDisplayName(), MessageLevel.critical, false, false);
                        return;
                    }
                }
                // This is reached after Execute or after a successful reflected call. A failed
                // reflected call has already returned above, so the after-script is skipped in
                // that case.
                if (!this.ConfigManager.Scripts.Exists(item.ScriptAfter))
                    return;
                this.ExecuteScript(item.ScriptAfter, this.ApplicationContext);
            }
            else if (item.Action == MenuActionType.executeCommand)
            {
                // A missing command sends the shared missing-command error for item.ComponentID.
                ConfigCommand command = this.ConfigManager.Commands.Find(item.ComponentID);
                if (command == null)
                {
                    this.SendConfigurationCommandMissingError(item.ComponentID, "выполнение");
                }
                else
                {
                    // When raised from child data, the command runs with the context of the
                    // parent's values controller, and the method returns straight after, so
                    // ScriptAfter does not run on this path. Otherwise no context is passed and
                    // the after-script check follows.
                    if (sender != null && sender is IChildData)
                    {
                        GingerContext context = ((IChildData)sender).ParentController.ValuesController.GetContext();
                        this.ExecuteCommandDialog(command, true, context);
                        return;
                    }
                    this.ExecuteCommandDialog(command, true, null);
                    if (!this.ConfigManager.Scripts.Exists(item.ScriptAfter))
                        return;
                    this.ExecuteScript(item.ScriptAfter, this.ApplicationContext);
                }
            }
            else if (item.Action == MenuActionType.createNewDocument)
            {
                // A new document needs two things: its type in Documents and that type's insert
                // command in Commands. The document type's own ID is passed to
                // DocumentProduceWithDialog, and a null result shows nothing.
                ConfigDocument document = this.ConfigManager.Documents.Find(item.ComponentID);
                if (document == null)
                {
                    this.SendConfigurationError("Unkown document type #" + item.ComponentID.ToString());
                }
                else
                {
                    if (!this.ConfigManager.Commands.Exists(document.CommandInsertID))
                    {
                        this.SendConfigurationError("Insert command missing");
                        return;
                    }
                    IGingerDocument newDocument = this.DocumentProduceWithDialog(document.ID, null);
                    if (newDocument == null)
                        return;
                    this.ShowDocument(newDocument);
                }
            }
            else if (item.Action == MenuActionType.invokeOwnerMethod)
            {
                // invokeOwnerMethod needs a sender; without one it returns with no message.
                if (sender == null)
                    return;
                string methodName = item.MethodName;
                if (string.IsNullOrWhiteSpace(methodName))
                {
                    this.SendConfigurationError("Необходимо задать название метода");
                }
                else
                {
                    // A sender that is IControllable is replaced by its Controller before the
                    // lookup, so the method name is resolved on the controller's type and not on
                    // the sender's.
                    if (ReflectionUtils.InterfaceImplemented(sender.GetType(), typeof(IControllable)))
                        sender = ((IControllable)sender).Controller;
                    MethodInfo method = sender.GetType().GetMethod(methodName);
                    if (method == null)
                    {
                        this.SendConfigurationError(string.Format("Метод {0} не найден в {1}", methodName, sender.GetType()));
                    }
                    else
                    {
                        string execCaption;
                        // On this path the after-script runs only when the reflected call
                        // succeeds.
                        if (!this.ExecuteMethod(sender, method, item.ParamValues, this.ApplicationContext, out execCaption))
                        {
                            this.SendMessage(execCaption, "Ошибка", MessageLevel.critical, false, false);
                        }
                        else
                        {
                            if (!this.ConfigManager.Scripts.Exists(item.ScriptAfter))
                                return;
                            this.ExecuteScript(item.ScriptAfter, this.ApplicationContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload that handles only invokeOwnerMethod, using a context supplied by the caller
        /// instead of ApplicationContext; any other action throws NotSupportedException. It shows
        /// no confirmation prompt. The method call and the after-script each get their own new
        /// GingerContext built from the same context. A positive ScriptAfter counts as set, without
        /// checking the Scripts collection; ExecuteScript itself returns when the ID is not found.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, object sender, IGingerValuesContext context)
        {
            if (item.Action == MenuActionType.invokeOwnerMethod)
            {
                if (sender == null)
                    return;
                string methodName = item.MethodName;
                if (string.IsNullOrWhiteSpace(methodName))
                {
                    this.SendConfigurationError("Необходимо задать название метода");
                }
                else
                {
                    if (ReflectionUtils.InterfaceImplemented(sender.GetType(), typeof(IControllable)))
                        sender = ((IControllable)sender).Controller;
                    MethodInfo method = sender.GetType().GetMethod(methodName);
                    if (method == null)
                    {
                        this.SendConfigurationError(string.Format("Метод {0} не найден в {1}", methodName, sender.GetType()));
                    }
                    else
                    {
                        string execCaption;
                        if (!this.ExecuteMethod(sender, method, item.ParamValues, new GingerContext(context), out execCaption))
                        {
                            this.SendMessage(execCaption, "Ошибка", MessageLevel.critical, false, false);
                        }
                        else
                        {
                            // ScriptAfter values of zero or below mean no after-script.
                            if (item.ScriptAfter <= 0)
                                return;
                            this.ExecuteScript(item.ScriptAfter, new GingerContext(context));
                        }
                    }
                }
            }
            else
                throw new NotSupportedException("Поддерживается только InvokeOwnerMethod");
        }

        /// <summary>
        /// Document overload: commands, component methods and document methods all see the
        /// document's values context. Confirmation comes first, as in the main overload.
        /// visualComponent items are forwarded to the main overload with a null sender, and other
        /// actions with no branch here do nothing.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, IGingerDocument doc)
        {
            if (!this.ConfigMenuExecConfirm(item))
                return;
            if (item.Action == MenuActionType.executeCommand)
            {
                ConfigCommand command = this.ConfigManager.Commands.Find(item.ComponentID);
                if (command == null)
                {
                    this.SendConfigurationCommandMissingError(item.ComponentID, "выполнение");
                }
                else
                {
                    // The after-script runs only when a script ID is set (non-zero) and
                    // ExecuteCommandDialog returned true. The document context is fetched again
                    // for the script, not reused.
                    bool executed = this.ExecuteCommandDialog(command, true, doc.ValuesController.GetContext());
                    if (item.ScriptAfter == 0 || !executed)
                        return;
                    this.ExecuteScript(item.ScriptAfter, doc.ValuesController.GetContext());
                }
            }
            else if (item.Action == MenuActionType.executeComponentMethod)
            {
                // A component that fails to be created ends the branch with no message from here.
                IGingerComponent component = this.CreateComponent(item.ComponentID);
                if (component == null)
                {
                    return;
                }
                if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IGingerExecutableComponent)))
                {
                    IGingerExecutableComponent gingerExecutableComponent = (IGingerExecutableComponent)component;
                    // The document's context is joined into the executable component's
                    // ExecuteContext before anything else, so both Execute and a reflected method
                    // see the document's values.
                    gingerExecutableComponent.ExecuteContext.Join(doc.ValuesController.GetContext(), true);
                    if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IGingerDocumentExecutableComponent)))
                    {
                        IGingerDocumentExecutableComponent docExecutableComponent = (IGingerDocumentExecutableComponent)gingerExecutableComponent;
                        // A document component flagged LockOnRegistered refuses to run when the
                        // document implements IRegisterable and reports IsRegistered. The check
                        // comes before SetDocument, so the component never receives such a
                        // document.
                        if (docExecutableComponent.LockOnRegistered && doc is IRegisterable && ((IRegisterable)doc).IsRegistered())
                        {
                            this.SendConfigurationError("Выполнение не допускается для проведенного документа", component);
                            return;
                        }
                        docExecutableComponent.SetDocument(doc);
                    }
                    // A blank MethodName means Execute. Otherwise the named method runs with the
                    // component's own ExecuteContext, which now holds the document's values.
                    if (string.IsNullOrWhiteSpace(item.MethodName))
                    {
                        gingerExecutableComponent.Execute();
                        return;
                    }
                    MethodInfo method = component.GetType().GetMethod(item.MethodName);
                    if (method == null)
                    {
                        this.SendMessage("Method " + item.MethodName + " not found!", "Configuration error", MessageLevel.critical, false, false);
                        return;
                    }
                    string execCaption;
                    if (!this.ExecuteMethod(component, method, item.ParamValues, gingerExecutableComponent.ExecuteContext, out execCaption))
                    {
                        this.SendMessage(execCaption, component.GetDisplayName(), MessageLevel.critical, false, false);
                        return;
                    }
                }
                else
                {
                    // Components that are not executable have no ExecuteContext, so the reflected
                    // call takes the document's context directly.
                    MethodInfo method = component.GetType().GetMethod(item.MethodName);
                    if (method == null)
                    {
                        this.SendMessage("Method " + item.MethodName + " not found!", "Configuration error", MessageLevel.critical, false, false);
                        return;
                    }
                    string execCaption;
                    if (!this.ExecuteMethod(component, method, item.ParamValues, doc.ValuesController.GetContext(), out execCaption))
                        this.SendMessage(execCaption, component.GetDisplayName(), MessageLevel.critical, false, false);
                }
            }
            else if (item.Action == MenuActionType.executeDocumentMethod)
            {
                // Document methods are invoked on the document object itself. A blank name is
                // reported as a configuration error before any lookup.
                if (string.IsNullOrWhiteSpace(item.MethodName))
                {
                    this.SendConfigurationError("В конфигурации не указан метод для запуска");
                }
                else
                {
                    MethodInfo method = doc.GetType().GetMethod(item.MethodName);
                    if (method == null)
                    {
                        this.SendConfigurationError("Метод " + item.MethodName + " не найден");
                    }
                    else
                    {
                        string execCaption;
                        if (!this.ExecuteMethod(doc, method, item.ParamValues, doc.ValuesController.GetContext(), out execCaption))
                            this.SendMessage(execCaption, doc.GetDisplayName(), MessageLevel.critical, false, false);
                    }
                }
            }
            else
            {
                if (item.Action != MenuActionType.visualComponent)
                    return;
                this.ConfigMenuExec(item, (object)null);
            }
        }

        /// <summary>
        /// Overload for callers that already hold a GingerContext. executeCommand goes through
        /// ExecuteCommand, not ExecuteCommandDialog, with a null IDbConnection;
        /// executeComponentMethod is also handled, and every other action sends a Not supported
        /// message. There is no confirmation and no after-script here.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, GingerContext context)
        {
            if (item.Action == MenuActionType.executeCommand)
            {
                int commandID = item.ComponentID;
                this.ExecuteCommand(commandID, context, (IDbConnection)null);
            }
            else if (item.Action == MenuActionType.executeComponentMethod)
            {
                IGingerComponent component = this.CreateComponent(item.ComponentID);
                if (component == null)
                    return;
                // context is joined into the component's ExecuteContext on both paths. In the
                // reflected path the as-cast with ?. skips the join for components that are not
                // executable, and the same context is also passed to ExecuteMethod.
                if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IGingerExecutableComponent)) && string.IsNullOrWhiteSpace(item.MethodName))
                {
                    ((IGingerExecutableComponent)component).ExecuteContext.Join(context, true);
                    ((IGingerExecutableComponent)component).Execute();
                }
                else
                {
                    MethodInfo method = component.GetType().GetMethod(item.MethodName);
                    if (method == null)
                    {
                        this.SendMessage("Method " + item.MethodName + " not found!", "Configuration error", MessageLevel.critical, false, false);
                    }
                    else
                    {
                        (component as IGingerExecutableComponent)?.ExecuteContext.Join(context, true);
                        string execCaption;
                        if (!this.ExecuteMethod(component, method, item.ParamValues, context, out execCaption))
                            this.SendMessage(execCaption, component.GetDisplayName(), MessageLevel.critical, false, false);
                    }
                }
            }
            else
                this.SendMessage("Not supported", "Error", MessageLevel.critical, false, false);
        }

        /// <summary>
        /// Multi-context overload: only executeCommand is supported, and all contexts go to
        /// ExecuteCommand in one call.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, GingerContext[] contexts)
        {
            if (item.Action == MenuActionType.executeCommand)
            {
                int commandID = item.ComponentID;
                this.ExecuteCommand(commandID, contexts);
            }
            else
                this.SendMessage("Not supported", "Error", MessageLevel.critical, false, false);
        }

        /// <summary>
        /// Runs one component once for each selected row of a table controller. The component must
        /// implement IGingerExecutableDataRowComponent. It receives the controller once, then Row
        /// is set before each Execute, so a single instance is reused across the rows in array
        /// order.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, IDataTableController controller, DataRow[] selectedRows)
        {
            if (item.Action != MenuActionType.executeComponentOnRows)
            {
                this.SendConfigurationError("Menu is not component method executing");
                return;
            }
            IGingerComponent component = this.CreateComponent(item.ComponentID);
            if (component == null)
                return;
            // Progress reporting starts only above two rows. For example, 3 rows give a start,
            // steps 0, 1 and 2, then an end; 1 or 2 rows make no progress calls at all.
            bool showProgress = false;
            if (selectedRows.Length > 2)
                showProgress = true;
            if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IGingerExecutableDataRowComponent)))
            {
                IGingerExecutableDataRowComponent gingerExecutableDataRow = component as IGingerExecutableDataRowComponent;
                gingerExecutableDataRow.TableController = controller;
                if (showProgress)
                    this.SendProgressStart(gingerExecutableDataRow.GetDisplayName(), selectedRows.Length, true);
                for (int index = 0; index < selectedRows.Length; ++index)
                {
                    // SendProgressStep receives the zero-based index before that row is executed.
                    if (showProgress)
                        this.SendProgressStep(index);
                    gingerExecutableDataRow.Row = selectedRows[index];
                    gingerExecutableDataRow.Execute();
                }
                if (!showProgress)
                    return;
                this.SendProgressEnd();
            }
            else
                this.SendConfigurationError("Interface 'IGingerExecutableDataRowComponent' not implemented in '" + component.GetDisplayName() + "'");
        }

        /// <summary>
        /// Collection variant: the component receives the collection and the whole selected-row
        /// array at once and calls Execute a single time, so iterating the rows is left to the
        /// component. Runs over more than two rows are wrapped in a wait indicator instead of
        /// stepped progress.
        /// </summary>
        public void ConfigMenuExec(ConfigMenuItem item, IGingerDataRowsCollection collection, DataRow[] selectedRows)
        {
            if (item.Action != MenuActionType.executeComponentOnRows)
            {
                this.SendConfigurationError("Menu is not component method executing");
                return;
            }
            IGingerComponent component = this.CreateComponent(item.ComponentID);
            if (component == null)
                return;
            bool showWait = false;
            if (selectedRows.Length > 2)
                showWait = true;
            if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IGingerExecutableDataRowsFromCollectionComponent)))
            {
                IGingerExecutableDataRowsFromCollectionComponent collectionComponent = component as IGingerExecutableDataRowsFromCollectionComponent;
                collectionComponent.Collection = collection;
                collectionComponent.Rows = selectedRows;
                if (showWait)
                    this.WaitBegin("Подождите...");
                collectionComponent.Execute();
                if (!showWait)
                    return;
                this.WaitEnd();
            }
            else
                this.SendConfigurationError("Interface 'IGingerExecutableDataRowsFromCollectionComponent' not implemented in '" + component.GetDisplayName() + "'");
        }

        /// <summary>
        /// Runs one configured step with the given context and returns whether the script may go
        /// on. A missing step, or a failure in any handled branch, returns false, and most of those
        /// send a message first. A step of type none returns true without doing anything. A step
        /// type with no branch here, or a component-method step whose component is not an
        /// IGingerExecutableComponent, falls through to false with no message.
        /// </summary>
        public bool ExecuteScriptStep(int stepID, GingerContext context)
        {
            ConfigScriptStep configScriptStep = this.ConfigManager.ScriptSteps.Find(stepID);
            if (configScriptStep == null)
            {
                this.SendConfigurationError("Script element with ID #" + stepID.ToString() + " not found!");
                return false;
            }
            if (configScriptStep.StepType == ScriptStepType.none)
                return true;
            if (configScriptStep.StepType == ScriptStepType.showVisualComponent)
            {
                // A component set to onLocation that is already open at the step's Location is
                // activated, and that counts as success.
                if (configScriptStep.UniqueMode == VisualElementUnique.onLocation && this.VisualComponentActivate(configScriptStep.ComponentID, configScriptStep.Location))
                {
                    return true;
                }
                IGingerComponent component = this.CreateComponent(configScriptStep.ComponentID);
                if (component == null)
                    return false;
                if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IVisualGingerElement)))
                {
                    // Visual components here are passed straight to VisualComponentsManager.Show
                    // with the step's Location.
                    this.VisualComponentsManager.Show((IVisualGingerElement)component, configScriptStep.Location);
                    return true;
                }
                this.SendMessage("Component is not visual", "Error type", MessageLevel.critical, false, false);
                return false;
            }
            if (configScriptStep.StepType == ScriptStepType.executeServiceMethod)
            {
                IGingerService service = this.GetService(configScriptStep.ComponentID);
                if (service == null)
                {
                    this.SendMessage("Service #" + configScriptStep.ComponentID.ToString() + " not found!", "Configuration error", MessageLevel.critical, false, false);
                    return false;
                }
                MethodInfo method = service.GetType().GetMethod(configScriptStep.Method);
                if (method == null)
                {
                    this.SendMessage("Method " + configScriptStep.Method + " not found!", "Configuration error", MessageLevel.critical, false, false);
                    return false;
                }
                string execCaption;
                if (!this.ExecuteMethod(service, method, configScriptStep.Parameters, context, out execCaption))
                {
                    this.SendMessage(execCaption, service.GetDisplayName(), MessageLevel.critical, false, false);
                    return false;
                }
                return true;
            }
            if (configScriptStep.StepType == ScriptStepType.executeAppMethod)
            {
                MethodInfo method = this.GetType().GetMethod(configScriptStep.Method);
                if (method == null)
                {
                    this.SendMessage("Method " + configScriptStep.Method + " not found!", "Configuration error", MessageLevel.critical, false, false);
                    return false;
                }
                string execCaption;
                if (!this.ExecuteMethod(this, method, configScriptStep.Parameters, context, out execCaption))
                {
                    // Failures of application methods are reported under the configuration name.
                    this.SendMessage(execCaption, this.ConfigManager.ConfigurationName, MessageLevel.critical, false, false);
                    return false;
                }
                return true;
            }
            if (configScriptStep.StepType == ScriptStepType.executeComponentMethod)
            {
                IGingerComponent component = this.CreateComponent(configScriptStep.ComponentID);
                if (component == null)
                    return false;
                if (ReflectionUtils.InterfaceImplemented(component.GetType(), typeof(IGingerExecutableComponent)))
                {
                    // Executable components run the method named in the step, or Execute when that
                    // name is blank, through the ExecuteMethod overload that takes a method name
                    // and no parameter string.
                    string methodName = configScriptStep.Method;
                    if (string.IsNullOrWhiteSpace(methodName))
                        methodName = "Execute";
                    string execCaption;
                    if (!this.ExecuteMethod(component, methodName, context, out execCaption))
                    {
                        this.SendMessage(execCaption, component.GetDisplayName(), MessageLevel.critical, false, false);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs a script's configured steps in order. A new GingerContext is built, and
        /// inputContext, when given, is joined into it, so all steps receive that one new instance
        /// and not inputContext itself. The first step that returns false stops the remaining
        /// steps. An unknown script ID does nothing.
        /// </summary>
        public void ExecuteScript(int scriptID, GingerContext inputContext = null)
        {
            ConfigScript configScript = this.ConfigManager.Scripts.Find(scriptID);
            if (configScript == null)
                return;
            GingerContext context = new GingerContext();
            if (inputContext != null)
                context.Join(inputContext, true);
            foreach (ConfigScriptStep step in configScript.GetSteps())
            {
                if (!this.ExecuteScriptStep(step.ID, context))
                    break;
            }
        }

        /// <summary>
        /// Creates the component by ID, runs it, and returns its ExecuteResult. A component that is
        /// not an IGingerExecutableComponent, or a method name that is not found, returns false.
        /// context is joined into ExecuteContext before either path. The reflected method gets an
        /// empty parameter string and a new empty GingerContext. When that call fails a message is
        /// sent, and ExecuteResult is still returned.
        /// </summary>
        public bool ExecuteComponentOnContect(int componentID, GingerContext context, string methodName = null)
        {
            IGingerExecutableComponent component = this.CreateComponent(componentID) as IGingerExecutableComponent;
            if (component == null)
                return false;
            component.ExecuteContext.Join(context, true);
            if (string.IsNullOrWhiteSpace(methodName))
            {
                component.Execute();
            }
            else
            {
                MethodInfo method = component.GetType().GetMethod(methodName);
                if (method == null)
                {
                    this.SendMessage("Method '" + methodName + "' not found!", "Configuration error", MessageLevel.critical, false, false);
                    return false;
                }
                string execCaption;
                if (!this.ExecuteMethod(component, method, string.Empty, new GingerContext(), out execCaption))
                {
                    this.SendMessage(execCaption, component.GetDisplayName(), MessageLevel.critical, false, false);
                }
            }
            return component.ExecuteResult;
        }

        /// <summary>
        /// Same per-row loop as the table-controller menu overload, but keyed by component ID. A
        /// component that is not an IGingerExecutableDataRowComponent ends the call without a
        /// message, and progress appears only above two rows.
        /// </summary>
        public void ExecuteComponentOnDataRows(int componentID, IDataTableController controller, DataRow[] rows)
        {
            bool showProgress = false;
            IGingerExecutableDataRowComponent executableDataRow = this.CreateComponent(componentID) as IGingerExecutableDataRowComponent;
            if (executableDataRow == null)
                return;
            executableDataRow.TableController = controller;
            if (rows.Length > 2)
                showProgress = true;
            if (showProgress)
                this.SendProgressStart(executableDataRow.GetDisplayName(), rows.Length, true);
            for (int index = 0; index < rows.Length; ++index)
            {
                if (showProgress)
                    this.SendProgressStep(index);
                executableDataRow.Row = rows[index];
                executableDataRow.Execute();
            }
            if (!showProgress)
                return;
            this.SendProgressEnd();
        }

        /// <summary>
        /// configID arrives as a string, so a value that is not an integer, or an ID missing from
        /// _dataControllersDict, ends the call silently. Only controllers that are
        /// IDataTableController reload, because the ?. call skips the others. This method does not
        /// reset the view; ResetControllerView does that.
        /// </summary>
        [ScriptableMethod("Перегружает контроллер с configID как параметр")]
        public void ReloadTableController(string configID)
        {
            int intConfigID;
            if (!int.TryParse(configID, out intConfigID) || !this._dataControllersDict.ContainsKey(intConfigID))
                return;
            (this._dataControllersDict[intConfigID] as IDataTableController)?.LoadData();
        }

        /// <summary>
        /// Resets only the view for the parsed config ID, passing null as the second argument; no
        /// data is reloaded.
        /// </summary>
        [ScriptableMethod("Обновляет данные в интерфейсе приложения контроллера с configID как параметр")]
        public void ResetControllerView(string configID)
        {
            int intConfigID;
            if (!int.TryParse(configID, out intConfigID))
                return;
            this.VisualComponentsManager.ResetControllerView(intConfigID, null);
        }

        /// <summary>
        /// Reloads every registered controller whose KeyFieldName equals keyFieldName, ignoring
        /// case under the current culture, then resets each one's view. The matches are gathered
        /// first, so the dictionary has been fully enumerated before any LoadData or view reset
        /// runs.
        /// </summary>
        [ScriptableMethod("Перегружает все контроллеры с названием ключевого поля как параметр")]
        public void ReloadControllersWithKey(string keyFieldName)
        {
            List<IDataController> dataControllerList = new List<IDataController>();
            foreach (int key in this._dataControllersDict.Keys)
            {
                if (this._dataControllersDict[key].KeyFieldName.Equals(keyFieldName, StringComparison.CurrentCultureIgnoreCase))
                    dataControllerList.Add(this._dataControllersDict[key]);
            }
            foreach (IDataController dataController in dataControllerList)
            {
                dataController.LoadData();
                this.VisualComponentsManager.ResetControllerView(dataController.ConfigID, null);
            }
        }

        /// <summary>
        /// Refreshes the active tab only when its object is an IVisualGingerTabElement. With no
        /// visual components manager or no active object it does nothing.
        /// </summary>
        [ScriptableMethod("Обновить видимый объект в активной вкладке")]
        public void ReloadActiveObject()
        {
            if (this.VisualComponentsManager == null)
                return;
            object activeTabObject = this.VisualComponentsManager.GetActiveTabObject();
            if (activeTabObject == null)
                return;
            if (activeTabObject is IVisualGingerTabElement)
                ((IVisualGingerTabElement)activeTabObject).RefreshView();
        }

        /// <summary>
        /// Refreshes one row in every table controller whose key field matches keyFieldName. The
        /// row is found by DataRowCollection.Find, which searches the table's primary key for
        /// keyValue. A controller with no SelectRowCommand is skipped, and a view is reset only
        /// when RefreshDataRow returns true.
        /// </summary>
        public void ReloadControllersDataRow(string keyFieldName, object keyValue)
        {
            List<IDataTableController> dataTableControllerList = new List<IDataTableController>();
            foreach (int key in this._dataControllersDict.Keys)
            {
                if (this._dataControllersDict[key].KeyFieldName.Equals(keyFieldName, StringComparison.CurrentCultureIgnoreCase) && ReflectionUtils.InterfaceImplemented(this._dataControllersDict[key].GetType(), typeof(IDataTableController)))
                    dataTableControllerList.Add((IDataTableController)this._dataControllersDict[key]);
            }
            foreach (IDataTableController tableController in dataTableControllerList)
            {
                if (tableController.CommandsSet.SelectRowCommand != null)
                {
                    DataRow row = tableController.Table.Rows.Find(keyValue);
                    if (this.RefreshDataRow(row, tableController.CommandsSet.SelectRowCommand))
                        this.VisualComponentsManager.ResetControllerView(tableController.ConfigID, null);
                }
            }
        }

        /// <summary>
        /// Both IDs must parse as integers; if either fails, the call ends before the manager is
        /// asked to reload the opened document.
        /// </summary>
        [ScriptableMethod("Обновляет данные в открытом документе. Параметры documentTypeID, documentID")]
        public void ReloadDocument(string documentTypeID, string documentID)
        {
            int typeId;
            int intDocumentID;
            if (!int.TryParse(documentTypeID, out typeId) || !int.TryParse(documentID, out intDocumentID))
                return;
            this.VisualComponentsManager.ReloadOpenedDocument(typeId, intDocumentID);
        }

        /// <summary>
        /// Reloads the active document. When there is no manager or no active document, nothing
        /// happens.
        /// </summary>
        [ScriptableMethod("Обновляет данные в активном документе (если есть).")]
        public void ReloadCurrentDocument()
        {
            if (this.VisualComponentsManager == null)
                return;
            IGingerDocument activeDocument = this.VisualComponentsManager.GetActiveDocument();
            if (activeDocument == null)
                return;
            activeDocument.Reload();
        }

        /// <summary>
        /// Acts only on a component that is already open, found among the visual components by its
        /// parsed ID. The named public method is invoked with a null argument array, which suits
        /// only parameterless methods. A missing component or method does nothing.
        /// </summary>
        [ScriptableMethod("Выполняет действие в визуальном компоненте если он открыт")]
        public void ExecuteVisualComponentMethod(string componentID, string methodName)
        {
            int intComponentID;
            if (!int.TryParse(componentID, out intComponentID))
                return;
            IVisualGingerComponent gingerComponent = this.VisualComponentsManager.FindVisualComponent(intComponentID);
            if (gingerComponent == null)
                return;
            MethodInfo method = gingerComponent.GetType().GetMethod(methodName);
            if (method != null)
                method.Invoke(gingerComponent, null);
        }

        /// <summary>
        /// Clears _startupItemsList in place.
        /// </summary>
        [ScriptableMethod("Очищает все элементы в StartupList")]
        public void ClearStartupList() => this._startupItemsList.Clear();

        /// <summary>
        /// The three popup methods differ only in the MessageLevel they pass to SendPopupMessage.
        /// </summary>
        [ScriptableMethod("Показывает информирующее popup сообщение")]
        public void ShowMessageInfo(string message, string caption) => this.SendPopupMessage(message, caption, MessageLevel.info);

        [ScriptableMethod("Показывает предупреждающее popup сообщение")]
        public void ShowMessageWarning(string message, string caption) => this.SendPopupMessage(message, caption, MessageLevel.warning);

        [ScriptableMethod("Показывает критическое popup сообщение")]
        public void ShowMessageCritical(string message, string caption) => this.SendPopupMessage(message, caption, MessageLevel.critical);

        /// <summary>
        /// Unlike ExecuteVisualComponentMethod, this acts on every visible object of the
        /// component's configured type. Those objects are requested with a context that carries
        /// ConfigID set to the parsed ID. The method is looked up once on the configured type and
        /// invoked with no arguments on each object. Missing configuration, type or method ends the
        /// call silently.
        /// </summary>
        [ScriptableMethod("Выполняет указанное действие над всеми запущенными компонентами с указанным идентификатором")]
        public void ExecuteMethodVisualComponent(string configID, string methodName)
        {
            int index;
            if (!int.TryParse(configID, out index))
                return;
            ConfigGingerComponent configGingerComponent = this.ConfigManager.Components.Find(index);
            if (configGingerComponent == null)
                return;
            Type componentType = configGingerComponent.GetComponentType();
            if (componentType == null)
                return;
            MethodInfo method = componentType.GetMethod(methodName);
            if (method == null)
                return;
            foreach (object visibleObject in this.VisualComponentsManager.GetVisibleObjects(componentType, new GingerContext("ConfigID", index)))
                method.Invoke(visibleObject, null);
        }
    }
}
