/*
 * Imports product lines for one brand from a select command into product groups in the database.
 * Execute and ExecuteWithBrands differ mainly in how they settle the brand key; both then read the
 * brand's PM code, pass it through the shared ExecuteContext to the select command, turn the rows
 * into PMLineObject items and let the user pick some. For each picked line the sex text is matched
 * to an ID, then an existence check decides between updating the group's PM code after a prompt
 * and appending a new group. InitInstanceProperties must resolve the brand and sex entity managers
 * before either entry point runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{
    /// <summary>
    /// Импорт информации об линиях с ZenlaTo
    /// </summary>
    public class ImportPMGroupComponent : GingerComponentBase, IGingerExecutableComponent
    {
        #region Context

        /// <summary>
        /// Задает контекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Задает результат выполнения
        /// </summary>
        public bool ExecuteResult
        {
            get;
            private set;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Select command run with ExecuteContext after the designer code and the XMLRootNode value
        /// "reply" have been added to it.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда - получения данных")]
        [ConfigCommandMethod(CommandMethod.ExecuteSelectCommand)]
        public int SelectTableCommandID { get; set; }

        /// <summary>
        /// Its KeyDataPropertyName is both the context key checked for a preset brand and the
        /// parameter name for the brand in each per-line command.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Сущность - бренды")]
        public int BrandEntityID { get; set; }

        /// <summary>
        /// Entity whose display values are matched against each line's sex text to get a numeric
        /// ID.
        /// </summary>
        [Configurable(typeof(ConfigEntityInfo))]
        [PropertyDisplayName("Сущность - пол")]
        public int SexEntityID { get; set; }

        /// <summary>
        /// Brand property holding the PM code; a null value for the chosen brand stops the import
        /// before the select command runs.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - код бренда в PM")]
        [PropertyDefaultValue("PMID")]
        public string PMIDFieldName { get; set; }

        /// <summary>
        /// ExecuteContext parameter that carries the brand's PM code into the select command.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - дизайнер")]
        [PropertyDefaultValue("DesignerID")]
        public string ParameterDesignerForDataList { get; set; }

        /// <summary>
        /// This and the next two names are the per-line parameters passed to both the existence
        /// check and the append command.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - гендерный код")]
        [PropertyDefaultValue("SexID")]
        public string ParameterSexID { get; set; }

        [Configurable]
        [PropertyDisplayName("Параметр - название группы")]
        [PropertyDefaultValue("ProductGroupName")]
        public string ParameterProductGroupName { get; set; }

        /// <summary>
        /// Carries the line's id, which is also the value the update command writes into an
        /// existing group.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Параметр - код линии в PM")]
        [PropertyDefaultValue("LinePMID")]
        public string ParameterLinePMID { get; set; }

        /// <summary>
        /// Its scalar result is converted with a default of 0, and a value above 0 is read as the
        /// existing group ID.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда проверки существования")]
        [ConfigCommandMethod(CommandMethod.ExecuteScalarCommand)]
        public int CheckExistanceGroupCommandID { get; set; }

        /// <summary>
        /// Receives the existing group ID and the line's id, and runs only after the user answers
        /// Yes.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда обновления кода PM")]
        [ConfigCommandMethod(CommandMethod.ExecuteInplaceEditCommand)]
        public int IneditPMIDCommandID { get; set; }

        /// <summary>
        /// Runs with the per-line context when the existence check gives 0 or less.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [PropertyDisplayName("Команда добавления")]
        [ConfigCommandMethod(CommandMethod.ExecuteCommand)]
        public int AppendNewGroupCommandID { get; set; }

        #endregion

        #region Methods

        #region Private
        /// <summary>
        /// Both are set by InitInstanceProperties and used afterwards without null checks.
        /// </summary>
        IEntityManager _brandEntity;
        IEntityManager _sexEntity;

        /// <summary>
        /// Used by ExecuteWithBrands; repeats the fetch, selection and per-line import steps of
        /// Execute for a brand key already chosen.
        /// </summary>
        void ImportLines(object brandID)
        {
            //Определяем дизайнера
            object designerID = _brandEntity.GetItemPropertyValue(brandID, this.PMIDFieldName);
            if (designerID == null)
                return;
            //Получаем таблицу с данными
            ExecuteContext.Add(ParameterDesignerForDataList, designerID);
            // Added to the shared ExecuteContext next to the designer code, so the select command
            // sees both values.
            ExecuteContext.Add("XMLRootNode", "reply");
            var data = AppManager.ExecuteSelectCommand(SelectTableCommandID, ExecuteContext);
            if (data == null)
                return;
            // An empty result is disposed and reported instead of opening an empty selection.
            if (data.Rows.Count == 0)
            {
                data.Dispose();
                AppManager.SendMessage("Получена пустая таблица", GetDisplayName());
                return;
            }
            //Загоняем данные в список объектов
            List<PMLineObject> lst = new List<PMLineObject>(data.Rows.Count);
            foreach (DataRow row in data.Rows)
            {
                PMLineObject litem = new PMLineObject();
                // Rows that ParseDataRow rejects are dropped without a message.
                if (litem.ParseDataRow(row))
                    lst.Add(litem);
            }
            // The table is emptied and disposed once its rows are copied into objects, so only lst
            // is used from here on.
            DataUtils.EmptyDataTable(data);
            data.Dispose();
            //Выбираем то что нужно долить
            SelectingViewModel model = new SelectingViewModel(typeof(PMLineObject),
                "line",
                new string[]{
                    "sex",
                    "year",
                    "id"
                });
            object[] items;
            // If the user cancels the selection, nothing is imported, yet ExecuteResult is still
            // set to true below.
            if (AppManager.SelectObjects(lst.ToArray(), model, out items))
            {
                foreach (PMLineObject litem in items)
                {
                    // Matches the sex text by display value; a result that does not convert to an
                    // integer becomes -1, and the line is skipped with a message.
                    int sexID = _sexEntity.FindEntityObjectIDWithDisplayValue(litem.sex, true).ValueAsInteger(-1);
                    if (sexID < 0)
                    {
                        AppManager.SendMessage("Не определяется пол '" + litem.sex + "'. Запись не будет добавлена.", GetDisplayName());
                        continue;
                    }
                    // A fresh context for each line keeps one line's parameters from carrying into
                    // the next.
                    GingerContext ctx = new GingerContext();
                    ctx.Add(_brandEntity.Config.KeyDataPropertyName, brandID);
                    ctx.Add(this.ParameterSexID, sexID);
                    ctx.Add(this.ParameterProductGroupName, litem.line);
                    ctx.Add(this.ParameterLinePMID, litem.id);
                    int old_group_id = ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(this.CheckExistanceGroupCommandID, ctx), 0);
                    if (old_group_id > 0) //Запись в группу уже существует. Проверяем какой код задан
                    {
                        // Cancel stops the whole loop while lines already processed stay imported;
                        // No leaves this group untouched and moves on to the next line.
                        var yn = AppManager.ConfirmOrCancel("Группа " + litem.line + " уже существует. Обновить ссылку на ZenlaTo Online?", MessageLevel.Question);
                        if (yn == YesNoCancel.Cancel)
                        { //Прервать операцию
                            AppManager.SendMessage("Опреация прервана", GetDisplayName());
                            // Returns without setting ExecuteResult, so it keeps the false that
                            // ExecuteWithBrands set.
                            return;
                        }
                        if (yn == YesNoCancel.Yes)
                        { //Выполняем команду INEDIT
                            AppManager.ExecuteInplaceEdit(IneditPMIDCommandID, old_group_id, litem.id);
                        }
                    }
                    else
                    { //Добавляем новую запись
                        AppManager.ExecuteCommand(AppendNewGroupCommandID, ctx);
                    }
                }
            }
            ExecuteResult = true;
        }

        #endregion

        #region IGingerExecutableComponent Members


        /// <summary>
        /// Импортирует данные
        /// </summary>
        public void Execute()
        {
            // ExecuteResult is not reset here, so an early return leaves whatever value an earlier
            // run set.
            object entityID = null;
            object designerID = null;
            //Определяем бренд
            if (ExecuteContext.Contains(_brandEntity.Config.KeyDataPropertyName))
                entityID = ExecuteContext[_brandEntity.Config.KeyDataPropertyName];
            // The brand dialog opens only when the context has no brand key or its value converts
            // to 0; a preset key of 7, for example, skips the dialog.
            if (entityID.ValueAsInteger() == 0)
            {
                CompaundItem bi;
                if (!AppManager.SelectEntity(_brandEntity.ConfigID, out bi))
                    return;
                entityID = bi.Key;
            }
            if (entityID == null)
                return;
            // Brands without a PM code end the run here without a message.
            designerID = _brandEntity.GetItemPropertyValue(entityID, this.PMIDFieldName);
            if (designerID == null)
                return;
            //Получаем таблицу с данными
            ExecuteContext.Add(ParameterDesignerForDataList, designerID);
            ExecuteContext.Add("XMLRootNode", "reply");
            var data = AppManager.ExecuteSelectCommand(SelectTableCommandID, ExecuteContext);
            if (data == null)
                return;
            if (data.Rows.Count == 0)
            {
                data.Dispose();
                AppManager.SendMessage("Получена пустая таблица", GetDisplayName());
                return;
            }
            //Загоняем данные в список объектов
            List<PMLineObject> lst = new List<PMLineObject>(data.Rows.Count);
            foreach (DataRow row in data.Rows)
            {
                PMLineObject litem = new PMLineObject();
                if (litem.ParseDataRow(row))
                    lst.Add(litem);
            }
            DataUtils.EmptyDataTable(data);
            data.Dispose();
            //Выбираем то что нужно долить
            SelectingViewModel model = new SelectingViewModel(typeof(PMLineObject),
                "line",
                new string[]{
                    "sex",
                    "year",
                    "id"
                });
            object[] items;
            // Unlike ImportLines, cancelling the line selection here returns before ExecuteResult
            // is set to true.
            if (!AppManager.SelectObjects(lst.ToArray(), model, out items))
                return;
            foreach (PMLineObject litem in items)
            {
                int sexID = _sexEntity.FindEntityObjectIDWithDisplayValue(litem.sex, true).ValueAsInteger(-1);
                if (sexID < 0)
                {
                    AppManager.SendMessage("Не определяется пол '" + litem.sex + "'. Запись не будет добавлена.", GetDisplayName());
                    continue;
                }
                GingerContext ctx = new GingerContext();
                // Uses the brand key taken from the context or from the dialog.
                ctx.Add(_brandEntity.Config.KeyDataPropertyName, entityID);
                ctx.Add(this.ParameterSexID, sexID);
                ctx.Add(this.ParameterProductGroupName, litem.line);
                ctx.Add(this.ParameterLinePMID, litem.id);
                int old_group_id = ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(this.CheckExistanceGroupCommandID, ctx), 0);
                if (old_group_id > 0) //Запись в группу уже существует. Проверяем какой код задан
                {
                    var yn = AppManager.ConfirmOrCancel("Группа " + litem.line + " уже существует. Обновить ссылку на ZenlaTo Online?", MessageLevel.Question);
                    if (yn == YesNoCancel.Cancel)
                    { //Прервать операцию
                        AppManager.SendMessage("Опреация прервана", GetDisplayName());
                        // Cancel here still reports success, unlike the same branch in
                        // ImportLines.
                        ExecuteResult = true;
                        return;
                    }
                    if (yn == YesNoCancel.Yes)
                    { //Выполняем команду INEDIT
                        AppManager.ExecuteInplaceEdit(IneditPMIDCommandID, old_group_id, litem.id);
                    }
                }
                else
                { //Добавляем новую запись
                    AppManager.ExecuteCommand(AppendNewGroupCommandID, ctx);
                }
            }
            ExecuteResult = true;
        }

        /// <summary>
        /// Импортирует данные
        /// </summary>
        public void ExecuteWithBrands()
        {
            // Reset first, so the early returns in this path and the Cancel return inside
            // ImportLines report failure.
            ExecuteResult = false;
            object entityID = null;
            //Определяем бренд
            if (ExecuteContext.Contains(_brandEntity.Config.KeyDataPropertyName))
                entityID = ExecuteContext[_brandEntity.Config.KeyDataPropertyName];
            CompaundItem bi;
            // The dialog always opens in this path; the context brand, converted to an integer, is
            // passed as its extra argument.
            if (!AppManager.SelectEntity(_brandEntity.ConfigID, out bi, entityID.ValueAsInteger()))
                return;
            entityID = bi.Key;
            if (entityID == null)
                return;

            // ImportLines sets ExecuteResult to true on completion, including when the user
            // cancels the line selection.
            ImportLines(entityID);
        }

        #endregion



        /// <summary>
        /// Fails with a configuration error if either entity manager cannot be resolved; the
        /// commands and field names are not checked here.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            _brandEntity = AppManager.GetEntityManager(BrandEntityID);
            if (_brandEntity == null)
            {
                AppManager.SendConfigurationError("Не указан код сущности бренда");
                return false;
            }
            _sexEntity = AppManager.GetEntityManager(SexEntityID);
            if (_sexEntity == null)
            {
                AppManager.SendConfigurationError("Не указан код сущности гендера");
                return false;
            }
            return true;
        }
        #endregion
    }
}
