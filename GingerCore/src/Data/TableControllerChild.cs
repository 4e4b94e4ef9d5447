/*
 * Binds a command-driven table to one row of a parent controller, so every select, insert and
 * import carries a value taken from that parent. The parent is assigned through ParentController.
 * If it implements IGingerDocument, its read-only state is inherited, and when
 * RefreshParentOnListChanged is set, a successful Add, Update or Delete makes the document
 * refresh. Parameter names resolve through a fallback chain that ends in the parent's key field.
 * Loading is always on demand, and a configuration that asks for loading at start is rejected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using GingerCore.Config;
using System.Runtime;

namespace GingerCore.Data
{
    [ConfigDisplayName("Дочерняя таблица")]
    [ConfigDescription("Таблица с командами. Создается вместе с владельцем, независимо от модели загрузки")]
    public class TableControllerChild : TableControllerCommands, IChildTableController
    {
        /// <summary>
        /// Set through ChildColumnName; while it is empty the getter returns ParentFieldName
        /// instead.
        /// </summary>
        string _childColumnName;
        IDataSingleController _parentController;
        /// <summary>
        /// True when the current parent implements IGingerDocument; it gates the parent Refresh
        /// calls after list changes.
        /// </summary>
        bool _parentIsDocument;
        /// <summary>
        /// A null value is ignored, so the previous parent stays assigned. A read-only document
        /// parent makes this table read-only as well; a non-document parent leaves _readOnly
        /// unchanged.
        /// </summary>
        void SetParentController(IDataSingleController value)
        {
            if (value == null)
                return;
            _parentController = value;
            if (ReflectionUtils.InterfaceImplemented(_parentController.GetType(), typeof(IGingerDocument)))
            {
                _parentIsDocument = true;
                if (((IGingerDocument)_parentController).IsReadOnly())
                {
                    _readOnly = true;
                }
            }
            else
                _parentIsDocument = false;
        }
        IDataSingleController GetParentController()
        {
            return _parentController;
        }
        /// <summary>
        /// Uses InsertParentKeyParameterName when set, otherwise the select chain. For example,
        /// with only ParentFieldName = "DocID" set, both insert and select use "DocID".
        /// </summary>
        public string GetParentParameterForInsert()
        {
            if (!string.IsNullOrWhiteSpace(InsertParentKeyParameterName))
                return InsertParentKeyParameterName;
            return GetParentParameterForSelect();
        }

        /// <summary>
        /// Tries ParentParameterName, then ParentFieldName, then the parent's KeyFieldName. It
        /// throws when none of them is available, which includes the case of no parent.
        /// </summary>
        string GetParentParameterForSelect()
        {
            if (!string.IsNullOrWhiteSpace(ParentParameterName))
                return ParentParameterName;
            if (!string.IsNullOrWhiteSpace(ParentFieldName))
                return ParentFieldName;
            if (ParentController != null)
                return ParentController.KeyFieldName;
            throw new Exception("Unable to detect parent parameter");
        }

        /// <summary>
        /// Names the parent value to read: ParentFieldName, or else the parent's key field. It
        /// throws without either.
        /// </summary>
        public string GetParentField()
        {
            if (!string.IsNullOrWhiteSpace(ParentFieldName))
                return ParentFieldName;
            if (ParentController != null)
                return ParentController.KeyFieldName;
            throw new Exception("Unable to detect parent parameter");
        }

        string GetChildColumnName()
        {
            if (string.IsNullOrEmpty(_childColumnName))
                return ParentFieldName;
            return _childColumnName;
        }
        protected override DataLoadModel GetLoadModel()
        {
            return DataLoadModel.onDemand;
        }
        /// <summary>
        /// Keeps the base result unless the item asks for onStart loading. That case is reported as
        /// a configuration error and rejected, in line with GetLoadModel.
        /// </summary>
        protected override bool SetConfiguration(ConfigItem item)
        {
            bool result = base.SetConfiguration(item);
            if (result && ((ConfigDataTableController)item).LoadModel == DataLoadModel.onStart )
            {
                AppManager.SendConfigurationError("Дочерняя таблица '" + GetDisplayName() + "' не может быть загружена при старте");
                return false;
            }
            return result;
        }

        [Configurable(typeof(ConfigDocument))]
        public int ParentControllerID { get; set; }
        [Configurable]
        [PropertyDescription("Поле в контроллере родителя. Если не указано будес использовано поле первичного ключа")]
        public string ParentFieldName { get; set; }
        public string ChildColumnName { get { return GetChildColumnName(); } set { _childColumnName = value; } }
        [Configurable]
        [PropertyDescription("Имя параметра в командах выборки и добавления без @. Если не указано - будет импользовано имя ParentFieldName")]
        public string ParentParameterName { get; set; }
        [Configurable]
        [PropertyDescription("Имя параметра в команде добавления без @. Если не указано - будет использовано ParentParameterName")]
        public string InsertParentKeyParameterName { get; set; }
        [Configurable]
        [PropertyDescription("Перегружать при изменении контента в  родителе")]
        public bool ReloadOnParentContentChanged { get; set; }
        [Configurable]
        [PropertyDescription("Обновлять данные в родителе при изменении списка. Работает только если родитель IGingerDocument")]
        public bool RefreshParentOnListChanged { get; set; }

        [Configurable]
        [PropertyDescription("Скрывать в интерфейсе документа.")]
        public bool HideInDocumentView { get; set; }

        public bool Visible { get { return !HideInDocumentView; } }
        public IDataSingleController ParentController { get { return GetParentController(); } set { SetParentController(value); } }
        /// <summary>
        /// The parent's current value is put into the context under the insert parameter name
        /// before the base insert runs, so the insert command receives the parent key.
        /// </summary>
        public override bool Add(GingerContext context, out DataRow newRow)
        {
            context.Add(GetParentParameterForInsert(), ParentController.ValuesController.GetValue(GetParentField()));
            bool result = base.Add(context, out newRow);
            // The parent document is refreshed only after a successful base operation; a failure
            // returns without touching the parent.
            if (RefreshParentOnListChanged)
            {
                if (result && _parentIsDocument)
                {
                    ((IGingerDocument)ParentController).Refresh();
                }
            }
            return result;
        }
        public override bool Update(DataRow row, GingerContext context)
        {
            bool result = base.Update(row, context);
            if (RefreshParentOnListChanged)
            {
                if (result && _parentIsDocument)
                {
                    ((IGingerDocument)ParentController).Refresh();
                }
            }
            return result;
        }

        public override bool Delete(DataRow row)
        {
            bool result = base.Delete(row);
            if (RefreshParentOnListChanged)
            {
                if (result && _parentIsDocument)
                {
                    ((IGingerDocument)ParentController).Refresh();
                }
            }
            return result;
        }
        /// <summary>
        /// With no parent, or when the parent lacks the resolved field, an error is reported and
        /// nothing loads. Otherwise the parent value is added to SelectContext under the select
        /// parameter name, and then the base load runs the select command with it.
        /// </summary>
        public override bool LoadData()
        {
            if (ParentController == null)
            {
                AppManager.SendConfigurationError(string.Empty + "Не задан контроллер - родитель", GetDisplayName());
                return false;
            }
            var field = GetParentField();
            if (ParentController.ValuesController.Contains(field))
            {
                SelectContext.Add(GetParentParameterForSelect(), ParentController.ValuesController[field].Value);
            }
            else
            {
                AppManager.SendConfigurationError("Контроллер - родитель не содержит " + field);
                return false;
            }
            return base.LoadData();
        }
        /// <summary>
        /// Stamps every source row with the parent value before handing the table to the base
        /// import. The column is named after the insert parameter and is created if absent. A null
        /// or DBNull parent value aborts the import with an error, and a column added just before
        /// stays in the table.
        /// </summary>
        public override void Import(DataTable sourceTable)
        {
            string childColumnName = GetParentParameterForInsert();
            if (string.IsNullOrWhiteSpace(childColumnName))
            {
                AppManager.SendConfigurationError("Не указан параметр - родитель");
                return;
            }
            if (sourceTable.Columns.IndexOf(childColumnName) < 0)
                sourceTable.Columns.Add(childColumnName);
            DataColumn childColumn = sourceTable.Columns[childColumnName];
            object val = ParentController.ValuesController.GetValue(GetParentField());
            if (ValueUtils.IsNullOrDBNull(val))
            {
                AppManager.SendConfigurationError("Пустое значение параметра - родителя");
                return;
            }
            for (int i = 0; i < sourceTable.Rows.Count; i++)
            {
                sourceTable.Rows[i][childColumn] = val;
            }
            base.Import(sourceTable);
        }
        public override DataFieldSet GetDataFieldsForAdd()
        {
            DataFieldSet fields = base.GetDataFieldsForAdd();
            // Removes the parent key parameter from the add form, because Add supplies it from the
            // parent.
            fields.Remove(GetParentParameterForInsert());
            return fields;
        }

        public override DataFieldSet GetDataFieldsForImport()
        {
            // Excludes the parent parameter from import fields for the same reason, since Import
            // fills that column itself; it is removed only when present.
            DataFieldSet fields = base.GetDataFieldsForImport();
            string parentParameterForInsert = GetParentParameterForInsert();
            if (!string.IsNullOrWhiteSpace(parentParameterForInsert))
            {
                int ind = fields.IndexOf(parentParameterForInsert);
                if (ind >= 0)
                    fields.RemoveAt(ind);
            }
            return fields;
        }

        public ConfigItem GetConfiguration()
        {
            return Configuration;
        }
    }
}
