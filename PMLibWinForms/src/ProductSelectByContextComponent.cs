/*
 * Lets the user pick a product for a name taken from a context, either as a component that runs a
 * command or as an object selector that returns the row's key. InitInstanceProperties resolves the
 * offer service, which must be an OfferServiceDB, and a product service, falling back to the one
 * the offer service provides. Execute and SelectDataRow build the same modal form around an
 * OfferDefineSelectProductControl with its layout restored. The control's three events save that
 * layout and close the form with a result. Execute turns the chosen DataRow into a new context,
 * joins the execution context into it and runs the command, while Select just hands back the row's
 * primary key.
 */
using System;
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    public class ProductSelectByContextComponent : GingerComponentBase, IGingerExecutableComponent, IObjectSelector
    {
        private RaltaTec.OfferServiceDB _service;
        private ProductService _prodService;

        /// <summary>
        /// Builds and shows the selection dialog for searchName and returns the chosen row. It
        /// returns null when the dialog ends with Cancel or Ignore, or when the control has no
        /// selected row. Select uses this method, while Execute repeats the same setup inline.
        /// </summary>
        private DataRow SelectDataRow(string searchName)
        {
            using (var f = new Form() { StartPosition = FormStartPosition.Manual, Name = FORM_SELECTION_NAME, Text = searchName, FormBorderStyle = FormBorderStyle.SizableToolWindow })
            {
                var ctrl = new OfferDefineSelectProductControl();
                // Init receives the product service chosen in InitInstanceProperties plus the
                // offer service and its default parser, so both fields must already be set.
                ctrl.Init(_prodService, _service.GetDefaultParser(), _service);
                ctrl.Selected += Ctrl_Selected;
                ctrl.Canceled += Ctrl_Canceled;
                ctrl.Skipped += Ctrl_Skipped;
                ctrl.Dock = DockStyle.Fill;
                f.Controls.Add(ctrl);
                f.Activated += F_Activated;

                ctrl.SetNativeName(searchName);

                // RestoreSelectionForm finds the control at f.Controls[0], so it must follow the
                // Add above.
                RestoreSelectionForm(f);
                ctrl.ResetLayout();
                
                if (f.ShowDialog() == DialogResult.OK)
                {
                    return ctrl.GetSelectedRow();
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the same setting keys as the offer selector ("WordInfoDetailView",
        /// "SelectorColumnsWidth"), stored under this component's ConfigID, followed by the form's
        /// own placement settings.
        /// </summary>
        protected virtual void SaveSelectionForm(Form f)
        {
            var ctrl = (OfferDefineSelectProductControl)(f.Controls[0]);
            ctrl.GetColumnsWidth();
            AppManager.Settings.SaveBooleanProperety(ConfigID, "WordInfoDetailView", ctrl.WordInfoDetailView);
            AppManager.Settings.SaveIntegerArray(ConfigID, "SelectorColumnsWidth", ctrl.GetColumnsWidth());
            GingerWinForms.AppUtils.FormSettingSave(f, AppManager.Settings);
        }

        /// <summary>
        /// Restores the form's placement against the primary screen, then the detail-view flag
        /// (false if it was never saved) and the column widths, with 100 given as the default
        /// argument.
        /// </summary>
        protected virtual void RestoreSelectionForm(Form f)
        {
            GingerWinForms.AppUtils.FormSettingRestore(f, AppManager.Settings, Screen.PrimaryScreen);

            var ctrl = (OfferDefineSelectProductControl)(f.Controls[0]);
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
        /// Имя поля в котором хранится определение товара
        /// </summary>
        [ConfigurableAttribute]
        [PropertyDisplayName("Поле с названием")]
        [PropertyDescription("Поле с названием для поиска в контексте")]
        public string FieldNameWithSearchName { get; set; }

        /// <summary>
        /// Команда исполняемая при нажатии кнопки выбрать
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigCommand))]
        [ConfigOptionalAttribute]
        [PropertyDisplayName("Команда выбрать")]
        [PropertyDescription("Команда выполняемая при нажатии кнопки выбрать")]
        public int OnSelectCommandExecuteCommandID { get; set; }

        /// <summary>
        /// Сервис номенклатуры
        /// </summary>
        [ConfigurableAttribute(typeof(ConfigService))]
        [PropertyDisplayName("Сервис номенклатуры")]
        [PropertyDescription("Альтернативный сервис номенклатуры, если нужен отличный от определенного в сервисе прайс-листов")]
        [ConfigOptional]
        [ConfigDisposable(0)]
        public int ProductServiceID { get; set; }
        #endregion

        #region Реализации интерфейсов
        /// <summary>
        /// Input context for Execute. Unlike the offer selector, Execute here passes a separate
        /// combined context to the command rather than this one.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        public GingerContext ExecuteContext { get { return _executeContext; } }

        /// <summary>
        /// Stays false after any early return, cancel, skip, null row or failed command.
        /// </summary>
        public bool ExecuteResult { get; private set; }

        /// <summary>
        /// Выводит окно выбора определения предложения
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;

            // A missing or blank search name is reported through SendMessage, and no window opens.
            if(!ExecuteContext.Contains(FieldNameWithSearchName))
            {
                AppManager.SendMessage($"Компонент требует наличие поля '{FieldNameWithSearchName}' в контексте", GetDisplayName());
                return;
            }
            string searchName = ExecuteContext[FieldNameWithSearchName].ToString();
            if(String.IsNullOrWhiteSpace(searchName))
            {
                AppManager.SendMessage($"Компонент требует непустое значение '{FieldNameWithSearchName}' в контексте", GetDisplayName());
                return;
            }

            using (var f = new Form() { StartPosition = FormStartPosition.Manual, Name = FORM_SELECTION_NAME, Text = searchName, FormBorderStyle = FormBorderStyle.SizableToolWindow })
            {
                var ctrl = new OfferDefineSelectProductControl();
                ctrl.Init(_prodService, _service.GetDefaultParser(), _service);
                ctrl.Selected += Ctrl_Selected;
                ctrl.Canceled += Ctrl_Canceled;
                ctrl.Skipped += Ctrl_Skipped;
                ctrl.Dock = DockStyle.Fill;
                f.Controls.Add(ctrl);
                f.Activated += F_Activated;

                ctrl.SetNativeName(searchName);

                RestoreSelectionForm(f);
                ctrl.ResetLayout();
                
                if (f.ShowDialog() == DialogResult.OK)
                {
                    var selRow = ctrl.GetSelectedRow();
                    if (selRow == null) return;

                    // The new context is built from the selected DataRow, and ExecuteContext is
                    // joined into it with flag false. This combined context, not ExecuteContext,
                    // is what the command receives.
                    var selrowCtx = new GingerContext(selRow);

                    selrowCtx.Join(ExecuteContext, false);

                    // OnSelectCommandExecuteCommandID is marked optional and
                    // InitInstanceProperties does not check it, so the outcome for an unset ID
                    // depends on what ExecuteCommand returns.
                    if (AppManager.ExecuteCommand(OnSelectCommandExecuteCommandID, selrowCtx))
                    {
                        ExecuteResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// The three handlers differ only in their result. Each saves the layout first, then closes
        /// with Ignore, Cancel or OK, and only OK makes Execute or SelectDataRow read the selected
        /// row.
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

        private void Ctrl_Selected(object sender, EventArgs e)
        {
            var f = ((Control)sender).FindForm();
            SaveSelectionForm(f);
            f.Close();
            f.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Focuses the product list whenever the dialog is activated.
        /// </summary>
        private void F_Activated(object sender, EventArgs e)
        {
            var f = (sender as Form);
            var ctrl = (OfferDefineSelectProductControl)(f.Controls[0]);
            ctrl.FocusToList();
        }

        /// <summary>
        /// Example: an OfferServiceID that is not configured gives the "not found" error, and a
        /// configured service that is not an OfferServiceDB gives the incompatible-version error. A
        /// ProductServiceID of 0 takes the product service from the offer service, otherwise the
        /// service with that ID is used, and a null from either path is reported. The method
        /// returns true only when both _service and _prodService are set.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if(!AppManager.ConfigManager.Services.Exists(OfferServiceID))
            {
                AppManager.SendConfigurationError($"Не найден сервис предложений с ID #{OfferServiceID}");
                return false;
            }

            _service = AppManager.GetService(OfferServiceID) as RaltaTec.OfferServiceDB;
            if(_service == null)
            {
                AppManager.SendConfigurationError("Несовместимая версия сервиса предложений");
                return false;
            }

            // Zero means no alternative product service was configured.
            if(ProductServiceID != 0)
            {
                _prodService = AppManager.GetService(ProductServiceID) as ProductService;
            }
            else
            {
                _prodService = _service.SericeProduct;
            }

            if(_prodService == null)
            {
                AppManager.SendConfigurationError($"Сервис номенклатуры не установлен");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Entry point for the selector. GetStringOrEmpty means a missing field gives an empty
        /// search name rather than the early return that Execute makes. On success it returns true
        /// with the row's primary key in result and runs no command. On cancel, skip or no row,
        /// result stays null and it returns false.
        /// </summary>
        public bool Select(GingerContext context, out object result)
        {
            result = null;
            var selRow = SelectDataRow(context.GetStringOrEmpty(FieldNameWithSearchName));
            if (selRow == null) return false;
            result = selRow.PrimaryKeyValue();
            return (true);
        }
        #endregion

        /// <summary>
        /// Assigned as the Name of each selection form this component creates.
        /// </summary>
        private static string FORM_SELECTION_NAME = "ProductSelectByContextForm";
    }
}
