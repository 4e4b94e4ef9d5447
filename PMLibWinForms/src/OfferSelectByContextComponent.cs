/*
 * Shows a modal window where the user picks an offer that matches a name taken from the execution
 * context. It then merges the chosen row's values into that context and runs a configured command.
 * InitInstanceProperties resolves the offer service and checks the command and the field name.
 * Execute builds the form around a SelectOfferByWordControl, restores its saved layout and waits
 * for one of the control's three events. Each event handler stores the layout and closes the form
 * with a result, and only an OK result with a selected row leads to the command.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public class OfferSelectByContextComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private ConfigCommand _execCommand;
        private RaltaTec.IOfferService _service;

        /// <summary>
        /// Saves the selector's detail-view flag and column widths under this component's ConfigID,
        /// then the form's own settings. It expects the selector to be the form's first control,
        /// which is how Execute adds it.
        /// </summary>
        protected virtual void SaveSelectionForm(Form f)
        {
            var ctrl = (SelectOfferByWordControl)(f.Controls[0]);
            ctrl.GetColumnsWidth();
            AppManager.Settings.SaveBooleanProperety(ConfigID, "WordInfoDetailView", ctrl.WordInfoDetailView);
            AppManager.Settings.SaveIntegerArray(ConfigID, "SelectorColumnsWidth", ctrl.GetColumnsWidth());
            GingerWinForms.AppUtils.FormSettingSave(f, AppManager.Settings);
        }

        /// <summary>
        /// Does the reverse of SaveSelectionForm. It restores the form's settings against the
        /// primary screen, then the detail-view flag (false when nothing was saved) and the column
        /// widths, with 100 passed to ReadIntegerArray as its default. It must run after the
        /// selector has been added to the form.
        /// </summary>
        protected virtual void RestoreSelectionForm(Form f)
        {
            GingerWinForms.AppUtils.FormSettingRestore(f, AppManager.Settings, Screen.PrimaryScreen);

            var ctrl = (SelectOfferByWordControl)(f.Controls[0]);
            ctrl.WordInfoDetailView = AppManager.Settings.ReadBooleanProperty(ConfigID, "WordInfoDetailView", false);
            ctrl.SetColumnsWidth(AppManager.Settings.ReadIntegerArray(ConfigID, "SelectorColumnsWidth", 100));
        }

        #region Свойства

        /// <summary>
        /// Ссылка на сервис поиска
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigService))]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// Имя поля в котором хранится определениу товара или запроса
        /// </summary>
        [ConfigurableAttribute]
        public string FieldNameWithSearchName { get; set; }

        /// <summary>
        /// Команда исполняемая при нажатии кнопки выбрать
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        public int OnSelectCommandExecuteCommandID { get; set; }

        /// <summary>
        /// Имя параметра контекста куда будет передан идентификатор предложения
        /// </summary>
        [ConfigurableAttribute]
        [PropertyDescriptionAttribute("Если требуется параметр идентификатора строки предложения в базе иначе имя в контепксте выполнения - RowID")]
        public string OfferRowIDParameterContextName { get; set; }
        #endregion


        /// <summary>
        /// Holds the values the caller supplies before Execute and receives the selected row's
        /// values afterward. The same instance is kept for the component's lifetime.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        public GingerContext ExecuteContext { get { return _executeContext; } }

        /// <summary>
        /// Reset to false at the start of each Execute. It becomes true only when a row was chosen
        /// and the command reported success.
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Выводит окно выбора определения предложения
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            // Both checks report through SendMessage and return with ExecuteResult still false,
            // and no window is shown.
            if (!ExecuteContext.Contains(FieldNameWithSearchName))
            {
                AppManager.SendMessage($"Компонент требует наличие поля '{FieldNameWithSearchName}' в контексте", GetDisplayName());
                return;
            }
            string searchName = ExecuteContext[FieldNameWithSearchName].ToString();
            if (String.IsNullOrWhiteSpace(searchName))
            {
                AppManager.SendMessage($"Компонент требует непустое значение '{FieldNameWithSearchName}' в контексте", GetDisplayName());
                return;
            }

            using (var f = new Form() { StartPosition = FormStartPosition.Manual, Name = FORM_SELECTION_NAME, Text = searchName, FormBorderStyle = FormBorderStyle.SizableToolWindow })
            {
                var ctrl = new SelectOfferByWordControl();
                ctrl.Service = _service;
                ctrl.Selected += Ctrl_Selected;
                ctrl.Canceled += Ctrl_Canceled;
                ctrl.Skipped += Ctrl_Skipped;
                ctrl.Dock = DockStyle.Fill;
                f.Controls.Add(ctrl);
                f.Activated += F_Activated;

                // The search name is set before RestoreSelectionForm and ResetLayout.
                // RestoreSelectionForm reads the control back from f.Controls[0], so the Add above
                // must come first.
                ctrl.SetSearchName(searchName);
                
                RestoreSelectionForm(f);
                ctrl.ResetLayout();

                // Skip and Cancel end the dialog with Ignore or Cancel, and Execute falls through
                // with the context unchanged.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    var selRow = ctrl.GetSelectedRow();
                    if (selRow == null) return;
                    
                    var selrowCtx = selRow.GetContext();

                    // Example: with OfferRowIDParameterContextName set to "OfferID", the row
                    // context gets OfferID set to the row ID and loses the service's own row-ID
                    // field before being joined into ExecuteContext. When the name is blank, the
                    // same ID is stored under "RowID" instead.
                    if (!String.IsNullOrWhiteSpace(OfferRowIDParameterContextName))
                    {
                        selrowCtx.Add(OfferRowIDParameterContextName, selRow.GetRowID());
                        selrowCtx.Remove(_service.FieldNameRowID);
                        ExecuteContext.Join(selrowCtx, true);
                    }
                    else
                    {
                        selrowCtx.Remove(_service.FieldNameRowID);
                        selrowCtx.Add("RowID", selRow.GetRowID());
                        ExecuteContext.Join(selrowCtx, true);
                    }

                    // The command receives the merged ExecuteContext, and only its success return
                    // sets ExecuteResult.
                    if(AppManager.ExecuteCommand(OnSelectCommandExecuteCommandID, ExecuteContext))
                    {
                        ExecuteResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// All three handlers save the layout before closing, so widths and view mode are kept
        /// whether the user selects, cancels or skips. The result set here is what ShowDialog
        /// returns to Execute.
        /// </summary>
        private void Ctrl_Skipped(object sender, EventArgs e)
        {
            var f = ((Control)sender).FindForm();
            SaveSelectionForm(f);
            f.Close();
            f.DialogResult = DialogResult.Ignore;
        }

        private void Ctrl_Canceled(object sender, EventArgs e)
        {
            var f = ((Control)sender).FindForm();
            SaveSelectionForm(f);
            f.Close();
            f.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// This is the only handler whose OK result lets Execute read the selected row.
        /// </summary>
        private void Ctrl_Selected(object sender, EventArgs e)
        {
            var f = ((Control)sender).FindForm();
            SaveSelectionForm(f);
            f.Close();
            f.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Moves keyboard focus to the selector's list each time the form becomes active.
        /// </summary>
        private void F_Activated(object sender, EventArgs e)
        {
            var f = (sender as Form);
            var ctrl = (SelectOfferByWordControl)(f.Controls[0]);
            ctrl.FocusToList();
        }

        /// <summary>
        /// The checks run in order, and the first failure reports a configuration error and returns
        /// false. The service must implement IOfferService, otherwise the cast yields null and is
        /// reported. Execute reads _service.FieldNameRowID, so it depends on this having succeeded.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if(String.IsNullOrWhiteSpace(FieldNameWithSearchName))
            {
                AppManager.SendConfigurationError("Не задано поле с названием для поиска");
                return false;
            }

            _execCommand = AppManager.ConfigManager.Commands.Find(OnSelectCommandExecuteCommandID);
            if(_execCommand == null)
            {
                AppManager.SendConfigurationError("Не найдена команда для изменения");
                return false;
            }

            _service = AppManager.GetService(OfferServiceID) as RaltaTec.IOfferService;
            if(_service == null)
            {
                AppManager.SendConfigurationError("Не задан сервис предложений");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Assigned as the Name of each selection form this component creates.
        /// </summary>
        private static string FORM_SELECTION_NAME = "OfferSelectByContextForm"; 
    }
}
