/*
 * Adds a register and unregister workflow to a document controller. A document counts as
 * registered from a boolean flag field in its values, or, failing that, from a read-only check
 * that runs a scalar command and caches its result. Register and Unregister each create a
 * configured executable component, hand it this document and run it, then reset the read-only
 * cache so the next check queries again. Unregister first runs optional dependency, lock and
 * confirmation steps, and any of them can stop it. The IRegisterable captions fall back to fixed
 * texts when none are configured.
 */
using GingerCore.Config;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace GingerCore
{
    [ConfigDescription("Документ с контролем доступа")]
    public class DocumentControllerWithAccess : DocumentController, IRegisterable
    {

        /// <summary>
        /// A registered document can never be deleted; for any other document the base controller
        /// decides.
        /// </summary>
        protected override bool GetAllowDelete()
        {
            if (IsRegistered())
            {
                return false;
            }
            return base.GetAllowDelete();
        }

        /// <summary>
        /// Scalar command whose result decides the read-only state; IsReadOnly treats a command id
        /// of 0 as read-only without running anything.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Команда - доступ только чтение")]
        [PropertyDescription("Команада проверки возможности редактирования документа. Если 0 - то редактирование допускается")]
        public int CheckReadonlyCommand { get; set; }


        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IGingerDocumentExecutableComponent))]
        [PropertyDisplayName("Проведение - компонент")]
        public int RegisterComponentID { get; set; }

        [Configurable]
        [PropertyDisplayName("Проведение - заголовок")]
        [PropertyDescription("Если не указано - то стандартная надпись: Провести")]
        [ConfigOptional]
        [ConfigDisposable("")]
        public string RegisterCaption { get; set; }


        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IGingerDocumentExecutableComponent))]
        [PropertyDisplayName("Распроведение - компонент")]
        public int UnregisterComponentID { get; set; }

        [Configurable]
        [PropertyDisplayName("Распроведение - заголовок")]
        [PropertyDescription("Если не указано - то стандартная надпись: Снять с проводки")]
        [ConfigOptional]
        [ConfigDisposable("")]
        public string UnregisterCaption { get; set; }


        [Configurable]
        [ConfigDisposable("")]
        [ConfigOptional]
        [PropertyDisplayName("Распроведение - подтвеждние")]
        [PropertyDescription("Вопрос задаваемый при распроведении. Если пустое или null вопрос не задается.")]
        public string UnregisterQuestionMessage { get; set; }



        /// <summary>
        /// Name of a value in ValuesController that IsRegistered reads as a boolean; when the name
        /// is blank or no such value exists, registration state falls back to IsReadOnly.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - флаг проведения")]
        public string RegisteredFieldName { get; set; }



        /// <summary>
        /// Optional select command; each row it returns becomes one line in the confirmation that
        /// Unregister shows, so the user sees which other documents are affected.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        [ConfigDisposable(0)]
        [PropertyDisplayName("Команда - получение зависимости")]
        [PropertyDescription("Получение списка документов, которые будут распроведены вместе с текущим автоматически.")]
        public int DocumentDependenceSelectCommandID { get; set; }


        /// <summary>
        /// Optional scalar command run by Unregister; any non-zero count blocks unregistering and
        /// is reported to the user.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.scalar)]
        [PropertyDisplayName("Команда запрета распроведения")]
        [PropertyDescription("Если распроведение разрешено то возвращает 0 иначе распроведение запрещено")]
        [ConfigDisposable(0)]
        public int DocumentDependenceLockCommandID { get; set; }


        [Configurable]
        [PropertyDisplayName("Открыть после проведения")]
        [PropertyDescription("Если документ открыт, то после проведения открыть его заново")]
        [PropertyDefaultValue(false)]
        public bool ReOpenDocument { get; set; }

        /// <summary>
        /// True only when a register component id is set, that component exists in configuration
        /// and the document is not yet registered.
        /// </summary>
        public bool CanRegister()
        {
            // Register component exists
            if (RegisterComponentID > 0)
            {
                if (AppManager.ConfigManager.Components.Exists(RegisterComponentID))
                {
                    if (!IsRegistered())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of CanRegister: it needs an existing unregister component and a document that is
        /// already registered.
        /// </summary>
        public bool CanUnregister()
        {
            // Unregister component exists
            if (UnregisterComponentID > 0)
            {
                if (AppManager.ConfigManager.Components.Exists(UnregisterComponentID))
                {
                    if (IsRegistered())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Cache for IsReadOnly, starting as read-only; Register and Unregister clear
        /// _readOnlyChecked so the state is queried again after either one runs.
        /// </summary>
        private bool _readOnly = true;
        private bool _readOnlyChecked = false;
        public override bool IsReadOnly()
        {
            if (_readOnlyChecked)
            {
                return _readOnly;
            }
            if (CheckReadonlyCommand == 0)
            {
                _readOnly = true;
                _readOnlyChecked = true;
                return true;
            }
            // The command runs with the current document values as its context, and true is passed
            // as the fallback for the boolean conversion.
            var res = AppManager.ExecuteScalar(CheckReadonlyCommand, ValuesController.GetContext());
            _readOnly = ValueUtils.ValueAsBool(res, true);
            _readOnlyChecked = true;
            return _readOnly;
        }

        public bool IsRegistered()
        {
            if (!string.IsNullOrWhiteSpace(RegisteredFieldName))
            {
                if (ValuesController.Contains(RegisteredFieldName))
                {
                    return ValuesController[RegisteredFieldName].ValueAsBoolean();
                }
            }
            // Without a usable flag field, a read-only document is treated as registered, so the
            // read-only command also controls registration state.
            return IsReadOnly();
        }



        public bool Register()
        {
            // An id of 0 means no register component is configured; a component that cannot be
            // created or does not implement the document interface also returns false without
            // running.
            if (RegisterComponentID == 0)
            {
                return false;
            }
            IGingerDocumentExecutableComponent cmp = AppManager.CreateComponent(RegisterComponentID) as IGingerDocumentExecutableComponent;
            if (cmp == null)
            {
                return false;
            }
            cmp.SetDocument(this);
            cmp.Execute();
            // Reset regardless of the component's result, so the next IsReadOnly call runs the
            // check command again.
            _readOnlyChecked = false;
            return cmp.ExecuteResult;
        }


        public bool Unregister()
        {
            if (UnregisterComponentID == 0)
            {
                return false;
            }
            IGingerDocumentExecutableComponent cmp;
            #region Auto Depend Search
            // Find all left ID command - will be removed
            if (AppManager.ConfigManager.Commands.Exists(DocumentDependenceSelectCommandID))
            {
                // Each dependent row is flattened to one string with its columns joined by spaces,
                // and the table is emptied and disposed before the message is built. For example,
                // two rows give a warning with the count 2 followed by two lines, and declining
                // that warning cancels the unregister.
                DataTable tbl = AppManager.ExecuteSelectCommand(DocumentDependenceSelectCommandID, ValuesController.GetContext());
                if (tbl != null)
                {
                    List<string> strings = new List<string>();
                    for (int i = 0; i < tbl.Rows.Count; i++)
                    {
                        strings.Add(DataUtils.DataRowToString(tbl.Rows[i], " "));
                    }
                    DataUtils.EmptyDataTable(tbl);
                    tbl.Dispose();
                    if (strings.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Вместе с этим документом будут сняты с проводок еще ");
                        sb.Append(strings.Count);
                        sb.Append(".\r\n");
                        foreach (string s in strings)
                        {
                            sb.Append(s);
                            sb.Append("\r\n");
                        }
                        strings.Clear();
                        if (!AppManager.Confirm(sb.ToString(), MessageLevel.warning))
                        {
                            // Unregister terminated by user
                            return false;
                        }
                    }
                }
            }
            #endregion
            // Search for depends in other tables -if found - one of the found tables were registered!
            if (AppManager.ConfigManager.Commands.Exists(DocumentDependenceLockCommandID))
            {
                // The result converts with 0 as the fallback, and 0 lets unregistering proceed; a
                // result of 3, for example, shows a critical message naming 3 items and returns
                // false.
                var writtenOffCount = ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(DocumentDependenceLockCommandID, ValuesController.GetContext()), 0);
                if (writtenOffCount != 0)
                {
                    AppManager.SendMessage("Найдено " + writtenOffCount.ToString() + " уже списанных товаров. Снятие с проводки не разрешено.", GetDisplayName(), MessageLevel.critical, false, false);
                    return false;
                }
            }
            // Optional question
            if (!string.IsNullOrWhiteSpace(UnregisterQuestionMessage))
            {
                // Optional question yes/no
                if (!AppManager.Confirm(UnregisterQuestionMessage, MessageLevel.warning))
                {
                    return false;
                }
            }
            // Reached only after every optional check has passed; the component then does the
            // actual unregistering.
            cmp = AppManager.CreateComponent(UnregisterComponentID) as IGingerDocumentExecutableComponent;
            if (cmp == null)
            {
                return false;
            }
            cmp.SetDocument(this);
            cmp.Execute();
            _readOnlyChecked = false;
            return cmp.ExecuteResult;
        }

        string IRegisterable.RegisterCaption()
        {
            // A blank or whitespace caption falls back to the fixed default text.
            if (string.IsNullOrWhiteSpace(RegisterCaption))
            {
                return "Провести";
            }
            return RegisterCaption;
        }

        string IRegisterable.UnregisterCaption()
        {
            // Same fallback rule as the register caption, with its own default text.
            if (string.IsNullOrWhiteSpace(UnregisterCaption))
            {
                return "Снять с проводки";
            }
            return UnregisterCaption;
        }
    }
}
