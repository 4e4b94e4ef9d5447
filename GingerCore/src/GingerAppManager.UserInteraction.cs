/*
 * Routes the application manager's user interaction through VisualComponentsManager: editing
 * single values held in ValueController objects, collecting command parameters in value-controller
 * dialogs, picking reference items, entities, rows and objects, viewing data collections, and
 * showing a wait indicator. The command-parameter methods share one sequence: build a
 * ValueControllerSet from the command's data connector, reset it to defaults, fill computed
 * defaults with ExecuteScalar, overlay the caller's context, then show a dialog or return the set.
 * Reference-book selections record the chosen key in _refereceBookmarkDict, so a later selection
 * without an initial key starts from it. WaitBegin resets the _isBusy flag and the
 * _busyErrorsCount counter that WaitEnd later reads.
 */
using GingerCore.Config;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace GingerCore
{
    public partial class GingerAppManager
    {
        #region ValueController
        /// <summary>
        /// Picks the editor first by the field's edit rule (custom, configItemSelect, tableRow) and
        /// otherwise by vc.ValueType. Returns true only when a dialog confirms and the new value
        /// has been written into vc.Value. Read-only fields are refused with a configuration error
        /// before any dialog opens. An unmatched value type or a cancelled dialog falls through to
        /// the final false, leaving vc.Value unchanged.
        /// </summary>
        public bool ExecuteValueControllerDialog(ValueController vc)
        {
            if (!vc.Field.Editable)
            {
                SendConfigurationError(vc.Field.FieldName + " is read only");
                return false;
            }

            //Custom edit rule doesn't depend on the other codition
            if (vc.Field.EditRule == DataFieldEditRule.custom)
            {
                object resultValue;
                // The cast requires every field with the custom rule to be a
                // DataFieldWithCustomEditor; any other field type throws InvalidCastException
                // here.
                if (EditCustomDataField((DataFieldWithCustomEditor)vc.Field, vc.Value, out resultValue, null))
                {
                    vc.Value = resultValue;
                    return true;
                }
                return false;
            }

            if (vc.Field.EditRule == DataFieldEditRule.configItemSelect)
            {
                int resultId;
                // The chosen ConfigItem's ID is stored in vc.Value as an int, not as the item
                // itself.
                if (EditFieldComponentID(vc, out resultId))
                {
                    vc.Value = resultId;
                    return true;
                }
                return false;
            }

            //Field with select table row
            if (vc.Field.EditRule == DataFieldEditRule.tableRow)
            {
                object resultValue;
                // As with the custom rule, the cast requires a DataFieldReferenceTable for the
                // tableRow rule.
                if (EditReferenceTableDataField((DataFieldReferenceTable)vc.Field, vc.Value, out resultValue, null))
                {
                    vc.Value = resultValue;
                    return true;
                }
                return false;
            }

            // Fields with no dedicated edit rule land here. Each typed editor receives the current
            // value converted by the matching vc.ValueAs helper, together with the caption and
            // description.
            if (vc.ValueType == GingerValueType.gBool)
            {
                //gBool
                bool newValue;
                if (VisualComponentsManager.EditBool(vc.ValueAsBoolean(), vc.Caption, vc.Description, out newValue))
                {
                    vc.Value = newValue;
                    return true;
                }
            }
            
            else if (vc.ValueType == GingerValueType.gDateTime)
            {
                //gDateTime
                DateTime newValue;
                if (VisualComponentsManager.EditDateTime(vc.ValueAsDateTime(), vc.Caption, vc.Description, out newValue))
                {
                    vc.Value = newValue;
                    return true;
                }
            }

            else if (vc.ValueType == GingerValueType.gDecimal)
            {
                //gDecimal
                decimal newValue;
                if (VisualComponentsManager.EditDecimal(vc.ValueAsDecimal(), vc.Caption, vc.Description, out newValue))
                {
                    vc.Value = newValue;
                    return true;
                }
            }
            
            else if (vc.ValueType == GingerValueType.gInt)
            {
                //gInt
                int newValue;
                if (VisualComponentsManager.EditInteger(vc.ValueAsInteger(), vc.Caption, vc.Description, out newValue))
                {
                    vc.Value = newValue;
                    return true;
                }
            }
            
            else if (vc.ValueType == GingerValueType.gString)
            {
                // Suggestions go to the short string editor only when the field implements
                // IDataFieldSuggestable; otherwise null is passed.
                string[] sugestValues = null;
                if (ReflectionUtils.InterfaceImplemented(vc.Field.GetType(), typeof(IDataFieldSuggestable)))
                {
                    sugestValues = ((IDataFieldSuggestable)vc.Field).GetSuggestValues();
                }

                //gString
                string newValue;
                // vc.Value.ToString() is called directly, so a string controller must hold a
                // non-null value when it reaches this point.
                if (VisualComponentsManager.EditStringShort(vc.Value.ToString(), vc.Caption, vc.Description, out newValue, sugestValues))
                {
                    vc.Value = newValue;
                    return true;
                }
            }
            
            else if (vc.ValueType == GingerValueType.gCompaund)
            {
                //gCompaund
                CompaundItem newValue;
                // The field's selector reference ID names the reference book to choose from, and
                // vc.KeyValue is the starting key.
                if (SelectCompaundItem(vc.Field.GetSelectorReferenceID(), out newValue, vc.KeyValue))
                {
                    vc.Value = newValue;
                    return true;
                }
            }
            
            else if (vc.ValueType == GingerValueType.gEntity)
            {
                // With referenceSelect, the context of the sibling controllers is passed along, so
                // a context-requiring book can be filtered by the other values in the same set.
                // Otherwise the choice goes through the entity's books via SelectEntity.
                if (vc.Field.EditRule == DataFieldEditRule.referenceSelect)
                {
                    CompaundItem newValue;
                    if (SelectCompaundItem(vc.Field.GetSelectorReferenceID(), out newValue, vc.KeyValue, vc.ValueControllers.GetContext()))
                    {
                        vc.Value = newValue;
                        return true;
                    }
                }
                else
                {
                    CompaundItem newValue;
                    if (SelectEntity(vc.Field.GetSelectorEntityID(), out newValue, vc.KeyValue))
                    {
                        vc.Value = newValue;
                        return true;
                    }
                }
            }

            else if (vc.ValueType == GingerValueType.gSerial)
            {
                //gSerial
                IGingerSerialObject inst = vc.Field.GetObject(vc.Value) as IGingerSerialObject;
                // The field builds an editable object from the current value. After a confirmed
                // edit, the object is serialized back to a string and that string becomes
                // vc.Value.
                if (inst == null)
                {
                    SendConfigurationError("Unable  to create edit object" + vc.Field.Caption);
                    return false;
                }
                if (EditSerialDialog(inst, vc.Field.Caption, vc.Field.Description))
                {
                    vc.Value = inst.GetSerializeString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The type check uses exact equality, so a subclass of DataFieldComponentItem is also
        /// refused. Items of field.TypeForSelect, filtered by TypeForFilter, are listed by
        /// DisplayName with a Description column. The item whose ID equals the current integer
        /// value is preselected. componentID is 0 on error or cancel.
        /// </summary>
        public bool EditFieldComponentID(ValueController vc, out int componentID)
        {
            if (vc.Field.GetType() != typeof(DataFieldComponentItem))
            {
                componentID = 0;
                SendConfigurationError("Поле контроллера должно иметь тип 'DataFieldComponentItem'");
                return false;
            }
            else
            {
                DataFieldComponentItem field = vc.Field as DataFieldComponentItem;
                ConfigItem[] items = ConfigManager.GetConfigItemsOfType(field.TypeForSelect, field.TypeForFilter);
                ConfigItem defaultItem = ConfigManager.Find(field.TypeForSelect, vc.ValueAsInteger());

                object result;
                if (VisualComponentsManager.SelectItem(items, field.Caption, field.Description, out result, "DisplayName",
                    true, new[] { "Description" }, defaultItem))
                {
                    componentID = ((ConfigItem)result).ID;
                    return true;
                }
                else
                {
                    componentID = 0;
                    return false;
                }
            }
        }
        #endregion ValueController

        #region SelectValues

        /// <summary>
        /// Without a VisualComponentsManager, a reflection-based dialog is used instead, and
        /// inputType is ignored on that path.
        /// </summary>
        public bool ExecuteValueControllersDialog(
            ValueControllerSet valueControllers,
            string caption,
            string description,
            InputDialogType inputType = InputDialogType.none)
        {
            if (VisualComponentsManager == null)
            {
                return ReflectionUtils.ExecuteValuesControllerDialog(valueControllers, caption, description);
            }
            else
            {
                return VisualComponentsManager.ExecuteValuesDialog(valueControllers, caption, description, inputType);
            }
        }

        /// <summary>
        /// Delegates to the overload that takes a command ID. The success message is sent only when
        /// showEndMessage is true and execution succeeded.
        /// </summary>
        public bool ExecuteCommand(ConfigCommand cfgCommand, bool showEndMessage = true, GingerContext executeContext = null)
        {
            if (ExecuteCommand(cfgCommand.ID, executeContext))
            {
                if (showEndMessage)
                {
                    SendMessage(string.Format("Команда '{0}' упешно выполнена.", cfgCommand.DisplayName), "Application", MessageLevel.info);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The question is DisplayName + ". " + Description. Because &amp;&amp; short-circuits, the
        /// command never runs when the user declines.
        /// </summary>
        public bool ExecuteCommandWithConfirm(ConfigCommand cfgCommand, bool showEndMessage = true, GingerContext executeContext = null)
        {
            string question = cfgCommand.DisplayName + ". " + cfgCommand.Description;
            return VisualComponentsManager.ConfirmToContinueDialog(question, MessageLevel.info) &&
                ExecuteCommand(cfgCommand, showEndMessage, executeContext);
        }

        /// <summary>
        /// Prepares and shows the parameter dialog but does not execute the command; it only
        /// returns the entered values as a context. The ValueControllerSet comes from the command's
        /// data connector and is reset to its declared defaults first.
        /// </summary>
        public bool GetContextForCommandDialog(GingerCore.Config.ConfigCommand cfgCommand, out GingerContext resultContext, GingerContext executeContext = null)
        {
            GingerCore.Config.ConfigParameter[] cfgParameters = cfgCommand.GetConfigParameters();

            ValueControllerSet valueControllers = GetDataConnector(cfgCommand.DataConnectorID).CreateInputParamValuesController(cfgCommand);
            valueControllers.ResetToDefaultValues();

            for (int i = 0; i < cfgParameters.Length; i++)
            {
                // A computed default is requested only for parameters that both exist in the set
                // and name a nonzero default-value command; other parameters keep their reset
                // defaults.
                if (valueControllers.Contains(cfgParameters[i].ContextName) && cfgParameters[i].GetDefaultValueCommandID != 0)
                {
                    // Defaults are computed in parameter order, and each scalar command receives
                    // the set's current context, so a later parameter's default command can read a
                    // value computed for an earlier one.
                    object defaultValue = ExecuteScalar(cfgParameters[i].GetDefaultValueCommandID, valueControllers.GetContext());
                    // A null scalar result leaves the reset default in place.
                    if (defaultValue != null)
                    {
                        valueControllers[cfgParameters[i].ContextName].Value = defaultValue;
                    }
                }
            }

            // The caller's context is applied after the computed defaults, so values passed in
            // executeContext take precedence over them.
            if (executeContext != null)
            {
                valueControllers.SetContextValues(executeContext);
            }

            if (ExecuteValueControllersDialog(valueControllers, cfgCommand.DisplayName, cfgCommand.Description))
            {
                GingerContext newContext = valueControllers.GetContext();
                resultContext = newContext;
                return true;
            }
            // On cancel the out context is null, so callers must check the return value before
            // using it.
            resultContext = null;
            return false;
        }

        /// <summary>
        /// Follows the same sequence as GetContextForCommandDialog but reports the outcome through
        /// the return value: the entered context, or null when the dialog is cancelled.
        /// </summary>
        public GingerContext GetParametersContext(Config.ConfigCommand cfgCommand, GingerContext defaultContext = null)
        {

            ConfigParameter[] cfgParameters = cfgCommand.GetConfigParameters();

            ValueControllerSet valueControllers = GetDataConnector(cfgCommand.DataConnectorID).CreateInputParamValuesController(cfgCommand);
            valueControllers.ResetToDefaultValues();

            for (int i = 0; i < cfgParameters.Length; i++)
            {
                if (valueControllers.Contains(cfgParameters[i].ContextName) && cfgParameters[i].GetDefaultValueCommandID != 0)
                {
                    object defaultValue = ExecuteScalar(cfgParameters[i].GetDefaultValueCommandID, valueControllers.GetContext());
                    if (defaultValue != null)
                    {
                        valueControllers[cfgParameters[i].ContextName].Value = defaultValue;
                    }
                }
            }
            if (defaultContext != null)
            {
                valueControllers.SetContextValues(defaultContext);
            }

            if (ExecuteValueControllersDialog(valueControllers, cfgCommand.DisplayName, cfgCommand.Description))
            {
                return valueControllers.GetContext();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the parameter set without showing any dialog. The context is applied twice:
        /// before the defaults are computed, so default-value commands can see the caller's values,
        /// and again afterwards, so those values win over computed defaults. For example, if the
        /// caller supplies a parameter whose default command also returns a value, the second
        /// SetContextValues puts the caller's value back.
        /// </summary>
        public ValueControllerSet GetValuesControllerForCommandParameters(ConfigCommand cfgCommand, IGingerValuesContext context = null)
        {
            ConfigParameter[] cfgParameters = cfgCommand.GetConfigParameters();

            ValueControllerSet valueControllers = GetDataConnector(cfgCommand.DataConnectorID).
                CreateInputParamValuesController(cfgCommand);

            valueControllers.ResetToDefaultValues();
            if (context != null)
            {
                valueControllers.SetContextValues(context);
            }

            for (int i = 0; i < cfgParameters.Length; i++)
            {
                if (valueControllers.Contains(cfgParameters[i].ContextName) && 
                    cfgParameters[i].GetDefaultValueCommandID != 0)
                {
                    object defaultValue = ExecuteScalar(
                        cfgParameters[i].GetDefaultValueCommandID, 
                        valueControllers.GetContext());

                    if (defaultValue != null)
                    {
                        valueControllers[cfgParameters[i].ContextName].Value = defaultValue;
                    }
                }
            }
            if (context != null)
            {
                valueControllers.SetContextValues(context);
            }
            return valueControllers;
        }

        /// <summary>
        /// An unknown command ID yields an empty ValueControllerSet bound to this manager rather
        /// than null, so callers can iterate the result without a null check.
        /// </summary>
        public ValueControllerSet GetValuesControllerForCommandParameters(int commandID, IGingerValuesContext context = null)
        {
            ConfigCommand cfgCommand = ConfigManager.Commands.Find(commandID);
            if (cfgCommand == null)
            {
                return new ValueControllerSet(this);
            }
            else
            {
                return GetValuesControllerForCommandParameters(cfgCommand, context);
            }
        }

        /// <summary>
        /// Prepares parameters like the other dialog methods, then executes the command. If no
        /// parameter is visible (GetVisibleCount(false) is 0), a plain confirmation replaces the
        /// parameter dialog and the prepared context is passed to execution.
        /// </summary>
        public bool ExecuteCommandDialog(ConfigCommand cfgCommand, bool showEndMessage = true, GingerContext executeContext = null)
        {
                ConfigParameter[] cfgParameters = cfgCommand.GetConfigParameters();

                ValueControllerSet valueControllers = GetDataConnector(cfgCommand.DataConnectorID).CreateInputParamValuesController(cfgCommand);
                valueControllers.ResetToDefaultValues();

                for (int i = 0; i < cfgParameters.Length; i++)
                {
                    if (valueControllers.Contains(cfgParameters[i].ContextName) && cfgParameters[i].GetDefaultValueCommandID != 0)
                    {
                        object defaultValue = ExecuteScalar(cfgParameters[i].GetDefaultValueCommandID, valueControllers.GetContext());
                        if (defaultValue != null)
                        {
                            valueControllers[cfgParameters[i].ContextName].Value = defaultValue;
                        }
                    }
                }
                if (executeContext != null)
                {
                    valueControllers.SetContextValues(executeContext);
                }

                if (valueControllers.GetVisibleCount(false) == 0)
                {
                    return ExecuteCommandWithConfirm(cfgCommand, showEndMessage, valueControllers.GetContext());
                }

                if (ExecuteValueControllersDialog(valueControllers, cfgCommand.DisplayName, cfgCommand.Description))
                {
                    GingerContext newContext = valueControllers.GetContext();

                    // Execution receives the values entered in the dialog. Only after it succeeds
                    // is the caller's executeContext joined with them (Join with true), so the
                    // caller sees the parameters that were actually used.
                    if (ExecuteCommand(cfgCommand, showEndMessage, newContext))
                    {
                        if (executeContext != null)
                        {
                            executeContext.Join(newContext, true);
                        }
                        return true;
                    }
                }
                return false;
        }
        #endregion SelectValues

        #region Entity managment

        /// <summary>
        /// Without a visual manager there is no way to ask, so deletion is reported as not
        /// confirmed.
        /// </summary>
        public bool ConfirmDataRowsDelete(IDataTableController controller, int itemsToDeleteCount)
        {
            if (VisualComponentsManager == null)
            {
                return false;
            }
            return VisualComponentsManager.ConfirmDeleteDialog(itemsToDeleteCount, controller.GetDisplayName());
        }
        #endregion Entity managment

        #region Reference managment

        public void ProcessReferenceItem(IReferenceItem item)
        /*
         * Process IReferenceItem
         * if possible - try send to main windows as CompaundItem
         * else - open reference card
         */
        {
            if (item == null)
            {
                return;
            }
            // The main element gets the first chance to accept the item. Only if it refuses does
            // the card document configured for the item's reference book open at item.KeyValue.
            if (!VisualComponentsManager.MainElementAcceptReferenceItem(item))
            {
                IReferenceBook book = item.ReferenceBook;
                // A missing book or card document ends processing silently, with no message.
                if (book == null)
                {
                    return;
                }
                ConfigReferenceBook cfgBook = ConfigManager.ReferenceBooks.Find(book.ConfigID);

                ConfigDocument cfgCard = ConfigManager.Documents.Find(cfgBook.CardID);
                if (cfgCard == null)
                {
                    return;
                }
                OpenCardDocument(cfgCard.ID, item.KeyValue);
            }
        }
        #endregion Reference managment

        #region Refernce and Bottom

        public void ShowSuggestReference(int referenceID)
        {
            VisualComponentsManager.ShowBottomReferenceBrowser(referenceID);
        }

        /// <summary>
        /// Opens a bottom browser for every reference book whose EntityInfoID matches, so several
        /// browsers can open for one entity, or none.
        /// </summary>
        public void ShowSuggestEntities(int entityID)
        {
            foreach (ConfigReferenceBook configBook in ConfigManager.ReferenceBooks)
            {
                if (configBook.EntityInfoID == entityID)
                {
                    ShowSuggestReference(configBook.ID);
                }
            }
        }

        #endregion Refernce and Bottom

        #region User Interaction

        public bool Confirm(string msg, MessageLevel level = MessageLevel.warning)
        {
            return VisualComponentsManager.ConfirmToContinueDialog(msg, level);
        }

        /// <summary>
        /// The message shows the field's DismissValue formatted by ValueUtils.ValueToString and is
        /// asked at info level through Confirm.
        /// </summary>
        public bool ConfirmDismiss(DataField df)
        {
            object setValue = df.DismissValue;
            string msg = string.Format("Значение в поле '{0}' будет '{1}'", df.Caption, ValueUtils.ValueToString(setValue));
            return Confirm(msg, MessageLevel.info);
        }

        public YesNoCancel ConfirmOrCancel(string msg, MessageLevel level = MessageLevel.warning)
        {
            return VisualComponentsManager.ConfirmActionDialog(msg, level);
        }

        /// <summary>
        /// Returns the key saved by the last successful selection from that reference book, or null
        /// if nothing has been recorded for it.
        /// </summary>
        public object LastSelectedValue(int referenceBookID)
        {
            if (_refereceBookmarkDict.ContainsKey(referenceBookID))
            {
                return _refereceBookmarkDict[referenceBookID];
            }
            return null;
        }

        /// <summary>
        /// Looks up the entity's table controller configuration and runs that controller's add
        /// dialog with newValueContext. The new row is wrapped in a GingerContext and handed to the
        /// entity manager to produce the item. Returns false if the configuration is missing, the
        /// controller is not an IDataTableController, the dialog returns no row, or no item is
        /// produced.
        /// </summary>
        public bool CreateCompaundItem(int entityID, out CompaundItem result, GingerContext newValueContext)
        {
            result = null;
            ConfigDataTableController cfgCtrl = ConfigManager.GetTableControllerOfEntity(entityID);
            if (cfgCtrl == null)
            {
                SendMessage("Configuration for data controller not found", "Error", MessageLevel.critical);
                return false;
            }
            else
            {
                IDataController ctrl = GetDataController(cfgCtrl.ID);
                if (ReflectionUtils.InterfaceImplemented(ctrl.GetType(), typeof(IDataTableController)))
                {
                    DataRow newRow = ((IDataTableController)ctrl).ExecuteDialogAdd(newValueContext);
                    if (newRow != null)
                    {
                        result = GetEntityManager(entityID).ProduceCompaundItem(new GingerContext(newRow));
                        if (result != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Refreshes the book when KeepActual is set, passing selectContext only if the book
        /// requires context. It then applies the context to non-child books that require it and
        /// chooses an initial key. Finally it selects either through the data-collection browser
        /// (UseTableForSelect) or through the reference item dialog.
        /// </summary>
        public bool SelectCompaundItem(int referenceBookID, out CompaundItem result, object initialKeyValue = null, GingerContext selectContext = null)
        {
            bool hasChanges = false;

            result = null;
            ConfigReferenceBook cfgRefBook = ConfigManager.ReferenceBooks.Find(referenceBookID);
            if (cfgRefBook == null)
            {
                SendConfigurationError(string.Format("Unkown reference book configuration with id #{0}", referenceBookID));
                return false;
            }
            IReferenceBook book = GetReferenceBook(referenceBookID);
            if (book == null)
            {
                SendConfigurationError(string.Format("No reference book found with ID #{0}", referenceBookID));
                return false;
            }
            if (book.KeepActual)
            {
                if (book.ContextRequied)
                {
                    book.ExecuteRefresh(selectContext);
                }
                else
                {
                    book.ExecuteRefresh(null);
                }
            }
            if (book.ContextRequied)
            {
                if (!book.IsChild) //if book is child it's context is set by parent book
                {
                    book.ApplyContext(selectContext);
                }
            }
            
            // An explicit initialKeyValue wins. Otherwise the last bookmarked key for this book is
            // used, if one exists.
            object initKeyValue = null;
            if (initialKeyValue == null)
            {
                if (_refereceBookmarkDict.ContainsKey(referenceBookID))
                {
                    initKeyValue = _refereceBookmarkDict[referenceBookID];
                }
            }
            else
            {
                initKeyValue = initialKeyValue;
            }

            //Сначала проверяем как должна работать выборка
            //Если UseTableForSelect установлен, значит выборка черещ дополнительную таблицу
            if (cfgRefBook.UseTableForSelect)
            {
                // The table path also treats a key equal to a boxed int 0 as absent and falls back
                // to the bookmark. Object.Equals compares types, so an int 0 is replaced while a
                // long 0L or decimal 0m is kept as given.
                object initKeyForTable = initialKeyValue;
                if (initKeyForTable == null)
                {
                    if (_refereceBookmarkDict.ContainsKey(referenceBookID))
                    {
                        initKeyForTable = _refereceBookmarkDict[referenceBookID];
                    }
                }
                else if (initKeyForTable.Equals(0))
                {
                    if (_refereceBookmarkDict.ContainsKey(referenceBookID))
                    {
                        initKeyForTable = _refereceBookmarkDict[referenceBookID];
                    }
                }
                // Returns directly; the helper saves the bookmark itself when a row is chosen.
                return SelectCompaundItemFromReferenceBook(book, out result, initKeyForTable);
            }
            else
            {
                IReferenceItem selectedItem;
                if (VisualComponentsManager.SelectReferenceItem(book, out selectedItem, initKeyValue))
                {
                    // A confirmed dialog with no selected item leaves result null and the method
                    // returns false.
                    if (selectedItem != null)
                    {
                        string displayValue = selectedItem.DisplayValue;
                        // When the book asks for it and an entity manager exists, the entity
                        // display name replaces the item's own DisplayValue.
                        if (book.UseEnityManagerForSelectedItem)
                        {
                            IEntityManager mgr = book.GetEntityManager();
                            if (mgr != null)
                            {
                                displayValue = mgr.GetEntityDisplayName(selectedItem.KeyValue);
                            }
                        }
                        result = new CompaundItem(selectedItem.KeyValue, displayValue);
                        // Recording the key here makes it the starting point for the next
                        // selection from this book that has no initial key.
                        SaveReferenceBookmark(referenceBookID, result);
                        hasChanges = true;
                    }
                }
            }
            return hasChanges;
        }

        /// <summary>
        /// Builds a fixed list from the field itself. The default item is found by comparing string
        /// forms, so an int key 5 matches an initial value of "5", and the first match wins. A
        /// confirmed dialog returns true even if the selection is not a CompaundItem, in which case
        /// item is null.
        /// </summary>
        public bool SelectCompaundItem(DataFieldKeyValuePair field, out CompaundItem item, object initialKeyValue = null)
        {
            item = null;
            if (VisualComponentsManager == null)
            {
                return false;
            }
            CompaundItem[] itemsForSelect = field.GetCompaundItemsForSelect();
            CompaundItem defaultItem = null;
            if (initialKeyValue != null)
            {
                foreach (CompaundItem checkItem in itemsForSelect)
                {
                    if (checkItem.Key.ToString().Equals(initialKeyValue.ToString()))
                    {
                        defaultItem = checkItem;
                        break;
                    }
                }
            }

            object selectedObject = null;
            if (VisualComponentsManager.SelectItem(itemsForSelect, field.Caption, field.Description,
                out selectedObject, "DisplayName", true, null, defaultItem))
            {
                item = selectedObject as CompaundItem;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The entity must be registered in _entityManagerDict. With zero reference books it
        /// reports an error and returns EmptyItem. With exactly one book it selects from that book
        /// using the initial key. With several books it uses the entity selection dialog, which
        /// does not receive initialKeyValue.
        /// </summary>
        public bool SelectEntity(int entityID, out CompaundItem result, object initialKeyValue = null)
        {
            if (!_entityManagerDict.ContainsKey(entityID))
            {
                SendMessage("Unkown entity ID " + entityID, "Configuration error", MessageLevel.critical);
                result = null;
                return false;
            }
            ConfigReferenceBook[] cfgBooks = ConfigManager.GetReferenceBooksOfEntity(entityID);
            if (cfgBooks.Length == 0)
            {
                SendConfigurationError("Нет ни одного справочника данной сущности");
                result = CompaundItem.EmptyItem();
                return false;
            }
            else if (cfgBooks.Length == 1)
            {
                return SelectCompaundItem(cfgBooks[0].ID, out result, initialKeyValue);
            }
            else
            {
                return SelectCompaundItemFromEntity(entityID, out result);
            }
        }

        /// <summary>
        /// The initial index comes from rowsView.IndexOf, and -1 means no preselected row. The
        /// chosen row is found again in controller.Table.Rows by the primary key from the returned
        /// context. False means the dialog was cancelled, the context lacked the primary key, or no
        /// row had that key.
        /// </summary>
        public bool SelectDataRow(IDataTableController controller, out DataRow result, object initialKey = null)
        /*
         * result - the seleted row
         */
        {
            GingerDataRowsView rowsView = new GingerDataRowsView(controller);
            int initialIndex = -1;
            if (initialKey != null)
            {
                initialIndex = rowsView.IndexOf(initialKey);
            }

            GingerContext selectContext;
            if (VisualComponentsManager.SelectFromDataCollection(rowsView, controller.Configuration, out selectContext, initialIndex))
            {
                if (selectContext.Contains(controller.Configuration.PrimaryKey))
                {
                    result = controller.Table.Rows.Find(selectContext[controller.Configuration.PrimaryKey]);
                    if (result == null)
                    {
                        return false;
                    }
                    return true;
                }
            }
            result = null;
            return false;
        }

        public bool SelectObject(
            object[] items,
            out object selectedItem,
            string displayMember,
            string title,
            string description,
            string[] addedDisplayProperties = null)
        {
            return VisualComponentsManager.SelectItem(
                items, title, description,
                out selectedItem, displayMember, true, addedDisplayProperties);
        }

        public bool SelectObjects(
            object[] items,
            SelectingViewModel selectingModel,
            out object[] selectedObjects,
            object[] initialSelection = null)
        {
            return VisualComponentsManager.SelectItems(items, selectingModel, out selectedObjects, initialSelection);
        }

        /// <summary>
        /// A presentation that cannot be built gives an empty context and false. Otherwise the user
        /// selects from it with no preselected row (-1).
        /// </summary>
        public bool SelectPresentationContext(int presentationID, out GingerContext resultContext, IGingerValuesContext selectionContext = null)
        {
            IDataPresentation page = GetDataPresentation(presentationID, selectionContext);
            if (page == null)
            {
                resultContext = GingerContext.Empty();
                return false;
            }
            else
            {
                return VisualComponentsManager.SelectFromDataCollection(
                    page, ConfigManager.DataPresentations.Find(presentationID), out resultContext, -1);
            }
        }
        #endregion User Interaction

        #region Main Area Elements

        /// <summary>
        /// Reuses an always-on-top component that is already shown. A new one is created and shown
        /// only when none with this ID is found.
        /// </summary>
        public IVisualGingerComponent GetAllwaysTopComponent(int componentID)
        {
            IVisualGingerComponent comp = VisualComponentsManager.FindAllwaysTopComponent(componentID);
            if (comp == null)
            {
                comp = CreateComponent(componentID) as IVisualGingerComponent;
                VisualComponentsManager.ShowAllwaysTopComponent(comp);
            }
            return comp;
        }
        #endregion Main Area Elements

        #region Select methods addionation

        /// <summary>
        /// Stores only item.Key, replacing any earlier entry for the same reference ID, so each
        /// book keeps one bookmark.
        /// </summary>
        private void SaveReferenceBookmark(int referenceID, CompaundItem item)
        {
            if (_refereceBookmarkDict.ContainsKey(referenceID))
            {
                _refereceBookmarkDict[referenceID] = item.Key;
            }
            else
            {
                _refereceBookmarkDict.Add(referenceID, item.Key);
            }
        }

        /// <summary>
        /// The initial row is book.IndexOf(initialKeyValue). The display text starts as the key's
        /// string (key 42 gives "42"). It is replaced by the DisplayMember value through
        /// ValueUtils.ValueAsString when the context contains that member, and then by the entity
        /// display name when the book uses its entity manager and one exists.
        /// </summary>
        private bool SelectCompaundItemFromReferenceBook(IReferenceBook book, out CompaundItem item, object initialKeyValue = null)
        {
            /* return true if user selected value in index
             * item - selected item if exists else null
             */

            ConfigReferenceBook cfgBook = ConfigManager.ReferenceBooks.Find(book.ConfigID);
            GingerContext selectContext;
            if (VisualComponentsManager.SelectFromDataCollection(
                book,
                ConfigManager.ReferenceBooks.Find(book.ConfigID),
                out selectContext,
                book.IndexOf(initialKeyValue)))
            {
                if (selectContext.Contains(book.KeyMember))
                {
                    object key = selectContext[book.KeyMember];
                    string display = key.ToString();
                    if (selectContext.Contains(book.DisplayMember))
                    {
                        display = ValueUtils.ValueAsString(selectContext[book.DisplayMember], display);
                    }
                    if (book.UseEnityManagerForSelectedItem)
                    {
                        //try to get display name from entity manager
                        IEntityManager mgr = book.GetEntityManager();
                        if (mgr != null)
                        {
                            display = mgr.GetEntityDisplayName(key);
                        }
                    }
                    item = new CompaundItem(key, display);
                    // The bookmark is saved under book.ConfigID, which is the key
                    // LastSelectedValue and SelectCompaundItem read back.
                    SaveReferenceBookmark(book.ConfigID, item);
                    return true;
                }
                else
                {
                    // A confirmed selection whose context lacks the key member is reported as a
                    // configuration error and ends as false with item null.
                    SendConfigurationError($"Результат не содержит '{book.KeyMember}'");
                }
            }
            item = null;
            return false;
        }

        /// <summary>
        /// On any failure, including cancel, this path returns CompaundItem.EmptyItem(), whereas
        /// the reference-book helper leaves its item null.
        /// </summary>
        private bool SelectCompaundItemFromEntity(int entityID, out CompaundItem item)
        {
            /* return true if user selected value in index
             * item - selected item if exists else null
             */

            ConfigEntityInfo cfgEntityInfo = ConfigManager.Entities.Find(entityID);
            if (cfgEntityInfo == null)
            {
                item = CompaundItem.EmptyItem();
                SendConfigurationError("Неверный идентификатор сущности " + entityID);
                return false;
            }

            GingerContext selectContext;
            if (VisualComponentsManager.SelectEntity(entityID, out selectContext))
            {
                if (selectContext.Contains(cfgEntityInfo.KeyDataPropertyName))
                {
                    object key = selectContext[cfgEntityInfo.KeyDataPropertyName];
                    // The key is read from the entity's KeyDataPropertyName, and the display name
                    // always comes from the entity manager rather than from the selected context.
                    string display = GetEntityManager(entityID).GetEntityDisplayName(key);
                    item = new CompaundItem(key, display);
                    return true;
                }
                else
                {
                    SendConfigurationError($"Ответ не содержит необходимого значения '{cfgEntityInfo.KeyDataPropertyName}'");
                }
            }
            item = CompaundItem.EmptyItem();
            return false;
        }
        #endregion Select methods addionation

        #region DataRow actions
        /// <summary>
        /// The refresh itself is done by the command's data connector. A missing command gives a
        /// configuration error; a missing connector gives false with no message.
        /// </summary>
        public bool RefreshDataRow(DataRow row, ConfigCommand refreshRowCommand)
        {
            if (refreshRowCommand == null)
            {
                SendConfigurationError("Не задана команда обновления строки");
                return false;
            }

            IDataConnector connector = GetDataConnector(refreshRowCommand.DataConnectorID);
            if (connector == null)
            {
                return false;
            }
            return connector.RefreshRow(row, refreshRowCommand);
        }

        /// <summary>
        /// Refreshes only when the controller's command set allows row refresh. The row is located
        /// by its primary key in controller.Table, and the set's SelectRowCommand serves as the
        /// refresh command.
        /// </summary>
        public bool RefreshDataRow(IDataTableController controller, object keyValue)
        {
            ConfigCommandSet cfgCommandSet = controller.CommandsSet;
            if (cfgCommandSet.AllowRefreshRow)
            {
                DataRow row = controller.Table.Rows.Find(keyValue);
                if (row == null)
                {
                    return false;
                }
                return RefreshDataRow(row, cfgCommandSet.SelectRowCommand);
            }
            return false;
        }
        #endregion DataRowActions

        #region Wait Cursor

        /// <summary>
        /// The counter is reset before anything is shown, so WaitEnd reports only the errors
        /// counted since this call. WaitStart is raised even when there is no visual manager, so
        /// headless listeners are still notified.
        /// </summary>
        public void WaitBegin(string description)
        {
            _isBusy = true;
            _busyErrorsCount = 0;
            WaitStart?.Invoke(this, new StringEventArgs(description));
            if (VisualComponentsManager != null)
            {
                VisualComponentsManager.ShowWait(description);
            }
        }

        public void WaitUpdate(string description)
        {
            if (VisualComponentsManager != null)
            {
                VisualComponentsManager.ShowWaitDuring(description);
            }
        }

        /// <summary>
        /// WaitStop is raised before the indicator closes. When errors were counted since
        /// WaitBegin, that many of the last errors are shown, and then the counter is cleared.
        /// </summary>
        public void WaitEnd()
        {
            _isBusy = false;
            WaitStop?.Invoke(this, new EventArgs());
            if (VisualComponentsManager != null)
            {
                VisualComponentsManager.ShowWaitEnd();
                if (_busyErrorsCount > 0)
                {
                    ShowLastErrors(_busyErrorsCount);
                }
                _busyErrorsCount = 0;
            }
        }
        #endregion Wait Cursor

        #region ConfigComponents

        /// <summary>
        /// Asks the user to confirm, showing the component's configured DisplayName as the question
        /// at info level.
        /// </summary>
        public bool ConfirmStartComponent(int componentConfigID)
        {
            ConfigGingerComponent cfgComponent = ConfigManager.Components.Find(componentConfigID);
            if (VisualComponentsManager.ConfirmToContinueDialog(cfgComponent.DisplayName, MessageLevel.info))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        #endregion ConfigComponents

        #region View methods

        public void ViewContent(string content, string caption)
        {
            VisualComponentsManager.ViewContent(content, caption);
        }

        /// <summary>
        /// In singleMode an already open view is activated instead of creating a second one. If the
        /// controller supplies no view collection, the controller itself is shown. IJournal views
        /// allow single selection and open the selected document through Journal_SelectContext;
        /// other views show with no selection.
        /// </summary>
        public void ViewDataTableController(int configID, bool singleMode = false, VisualElementLocation location = VisualElementLocation.main)
        {
            ConfigDataTableController cfgController = ConfigManager.DataTableControllers.Find(configID);
            if (cfgController != null)
            {
                if (singleMode)
                {
                    if (VisualComponentsManager.Activate(configID, location))
                    {
                        return;
                    }
                }
                IDataTableController ctrl = GetDataController(configID) as IDataTableController;
                if (ctrl == null)
                {
                    SendMessage("Не удалось получить данные", cfgController.DisplayName, MessageLevel.critical);
                    return;
                }
                IGingerDataObjectsCollection viewCollection = ctrl.CreateView();
                if (viewCollection == null)
                {
                    VisualComponentsManager.ViewDataTableController(ctrl);
                    return;
                }
                if (ReflectionUtils.InterfaceImplemented(viewCollection.GetType(), typeof(IJournal)))
                {
                    IVisualGingerDataBrowser browser = VisualComponentsManager.ViewDataCollection(
                    viewCollection, cfgController, DataBrowserSelectionMode.single);
                    browser.SelectContext += Journal_SelectContext;
                }
                else
                {
                    VisualComponentsManager.ViewDataCollection(
                    viewCollection, cfgController, DataBrowserSelectionMode.none);
                }
            }
        }

        private void Journal_SelectContext(object sender, GingerContextEventArgs e)
        {
            // The sender must be an IVisualGingerDataBrowser whose Collection is an IJournal. If
            // the journal's DocumentTypeID matches a configured document, that type is used.
            // Otherwise the type is read per row from FieldDocumentTypeID, with -1 when it cannot
            // be converted to an integer.
            IJournal journal = ((IVisualGingerDataBrowser)sender).Collection as IJournal;
            ConfigDocument cfgDoc = ConfigManager.Documents.Find(journal.DocumentTypeID);
            if (cfgDoc == null)
            {
                OpenDocument(ValueUtils.ValueAsInteger(e.Context[journal.FieldDocumentTypeID], -1),
                    e.Context[journal.FieldDocumentID]);
            }
            else
            {
                OpenDocument(cfgDoc.ID, e.Context[journal.FieldDocumentID]);
            }
        }

        /// <summary>
        /// A presentation that requires context but gets no selectContext is refused with a
        /// configuration error and null. Data is loaded only for an IDataOwner that has not loaded
        /// yet, so repeated calls do not reload.
        /// </summary>
        public IDataPresentation GetDataPresentation(int configID, IGingerValuesContext selectContext = null)
        {
            IDataPresentation presentation = CreateDataPresentation(configID);
            if (presentation == null)
            {
                return null;
            }
            if (presentation.ContextRequied)
            {
                if (selectContext != null)
                {
                    presentation.SetSelectContext(selectContext);
                }
                else
                {
                    SendConfigurationError("Представление не может быть загружено, т.к. требуется контекст");
                    return null;
                }
            }
            if (presentation is IDataOwner && !((IDataOwner)presentation).DataLoaded)
            {
                ((IDataOwner)presentation).LoadData();
            }
            return presentation;
        }

        /// <summary>
        /// For a context-requiring presentation, an IDataArrayPresentation asks the user for its
        /// selection parameters in a setParams dialog, and cancelling aborts the view. Any other
        /// context-requiring presentation is refused. Presentations without a context requirement
        /// that own data load it here.
        /// </summary>
        public void ViewDataPresentation(int configID)
        {
            IDataPresentation presentation = CreateDataPresentation(configID);
            if (presentation == null)
            {
                return;
            }
            if (presentation.ContextRequied)
            {
                if (presentation is IDataArrayPresentation)
                {
                    ValueControllerSet valueSet = ((IDataArrayPresentation)presentation).GetValuesControllerForSelect(new GingerContext());
                    if (VisualComponentsManager.ExecuteValuesDialog(valueSet, presentation.GetDisplayName(), string.Empty, InputDialogType.setParams))
                    {
                        presentation.SetSelectContext(valueSet.GetContext());
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    SendConfigurationError("Представление не может быть загружено, т.к. требуется контекст");
                    return;
                }
            }
            else if (presentation is IDataOwner)
            {
                ((IDataOwner)presentation).LoadData();
            }

            // As in ViewDataTableController, a journal presentation opens documents on selection,
            // while other presentations are shown without selection.
            if (ReflectionUtils.InterfaceImplemented(presentation.GetType(), typeof(IJournal)))
            {
                ConfigDataPresentation cfgPresentation = ConfigManager.DataPresentations.Find(configID);
                IVisualGingerDataBrowser browser = VisualComponentsManager.ViewDataCollection(
                presentation, cfgPresentation, DataBrowserSelectionMode.single);
                browser.SelectContext += Journal_SelectContext;
            }
            else
            {
                VisualComponentsManager.ViewDataCollection(
                presentation, ConfigManager.DataPresentations.Find(presentation.ConfigID), DataBrowserSelectionMode.none);
            }
        }

        /// <summary>
        /// Loads data only if the list controller has not loaded yet. A failed load shows a
        /// critical message and nothing is displayed.
        /// </summary>
        public void ViewDataList(int configID)
        {
            IDataListController ctrl = GetDataController(configID) as IDataListController;
            if (ctrl == null)
            {
                SendMessage("Не удалось полчить контроллер списка", "Ошибка", MessageLevel.critical);
                return;
            }
            if (!ctrl.DataLoaded)
            {
                if (!ctrl.LoadData())
                {
                    SendMessage("Не удалось загрузить данные", "Ошибка", MessageLevel.critical);
                    return;
                }
            }
            IGingerDataObjectsCollection view = ctrl.CreateView();
            VisualComponentsManager.ViewDataCollection(view, ConfigManager.DataListControllers.Find(configID),
                DataBrowserSelectionMode.none);
        }

        /// <summary>
        /// Shows nothing when the reference book cannot be obtained.
        /// </summary>
        public void ViewReferenceBook(int configID)
        {
            IReferenceBook book = GetReferenceBook(configID);
            if (book == null)
            {
                return;
            }
            ConfigReferenceBook cfgBook = ConfigManager.ReferenceBooks.Find(configID);
            VisualComponentsManager.ViewDataCollection(book, cfgBook, DataBrowserSelectionMode.none);
        }

        /// <summary>
        /// An undefined category is ignored. Only the table and list categories produce a view,
        /// each paired with its own configuration collection looked up by config.ID.
        /// </summary>
        public void ViewDataControllerSeparate(IConfigController config)
        {
            if (config.Category == ControllerType.undefined)
            {
                return;
            }
            IDataController dataCtrl = CreateDataControllerSeparate(config);
            if (dataCtrl == null)
            {
                SendMessage("Не удалось создать контроллер", config.DisplayName, MessageLevel.warning);
                return;
            }

            if (config.Category == ControllerType.table)
            {
                IGingerDataObjectsCollection obs = ((IDataTableController)dataCtrl).CreateView();
                VisualComponentsManager.ViewDataCollection(obs, ConfigManager.DataTableControllers.Find(config.ID),
                    DataBrowserSelectionMode.none);
            }
            else if (config.Category == ControllerType.list)
            {
                IGingerDataObjectsCollection obs = ((IDataListController)dataCtrl).CreateView();
                VisualComponentsManager.ViewDataCollection(obs, ConfigManager.DataListControllers.Find(config.ID),
                    DataBrowserSelectionMode.none);
            }
        }

        /// <summary>
        /// The edit controller is built by the instance and bound to this manager. Edited values
        /// are written back into the instance only when the update dialog is confirmed.
        /// </summary>
        public bool EditSerialDialog(IGingerSerialObject inst, string caption, string description = null)
        {
            ValueControllerSet valueSet = inst.CreateEditController(this);

            if (VisualComponentsManager.ExecuteValuesDialog(valueSet, caption, description, InputDialogType.update))
            {
                inst.SetValues(valueSet);
                return true;
            }
            return false;
        }

        /// <summary>
        /// newSerialString starts as the input, so a failure or cancel hands back the original
        /// string unchanged.
        /// </summary>
        public bool EditSerialDialog(string serialString, Type serialType, out string newSerialString, string caption,
            string description = null)
        {
            newSerialString = serialString;

            // serialType needs a public parameterless constructor, which is what GetConstructor
            // with an empty type array looks up.
            IGingerSerialObject inst = serialType.GetConstructor(new Type[0]).Invoke(null) as IGingerSerialObject;
            if (inst == null)
            {
                SendConfigurationError("Unable to create serial object from " + serialType.ToString());
                return false;
            }

            // A string that cannot be applied only raises a warning. Editing still proceeds from
            // whatever state the new instance has.
            if (!inst.SetSerializeString(serialString))
            {
                SendMessage("Unable to set properties for " + inst.GetType().Name, "Warning", MessageLevel.warning);
            }

            if (EditSerialDialog(inst, caption, description))
            {
                newSerialString = inst.GetSerializeString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the reference book configuration items by DisplayName with a Description column
        /// and opens the chosen book in the main page browser.
        /// </summary>
        public void ShowReferenceBook()
        {
            ConfigItem[] items = ConfigManager.GetConfigItemsOfType(typeof(ConfigReferenceBook), true);
            object selectResult;
            if (VisualComponentsManager.SelectItem(items, "Справочники", string.Empty, out selectResult,
                "DisplayName", true, new[] { "Description" }))
            {
                ConfigItem resultItem = (ConfigItem)selectResult;
                ShowReferenceBookByConfigID(resultItem.ID);
            }
        }

        private void ShowReferenceBookByConfigID(int id)
        {
            VisualComponentsManager.ShowMainPageReferenceBrowser(id);
        }

        public void CloseDocument(int documentTypeID, object documentID)
        {
            VisualComponentsManager.CloseDocument(documentTypeID, documentID);
        }

        public void CloseDocument(IGingerDocument doc)
        {
            CloseDocument(doc.ConfigID, doc.DocumentID);
        }

        /// <summary>
        /// Does nothing when no visual manager is attached.
        /// </summary>
        public void ShowText(string text, string caption, VisualElementLocation location = VisualElementLocation.main)
        {
            if (VisualComponentsManager != null)
            {
                VisualComponentsManager.ShowText(text, caption, location);
            }
        }

        public void ShowConnectionString(IDataConnector connector)
        {
            // The connection string is read and shown while the connection is held in the using
            // block, which disposes it afterwards.
            using (connector.GetConnection())
            {
                ShowText(connector.GetConnection().ConnectionString, connector.GetDisplayName());
            }
        }

        /// <summary>
        /// The user picks a connector first; nothing is shown if the choice is cancelled.
        /// </summary>
        public void ShowConnectionString()
        {
            IDataConnector connector;
            if (SelectDatabaseConnector(out connector))
            {
                ShowConnectionString(connector);
            }
        }
        #endregion View methods
    }
}
