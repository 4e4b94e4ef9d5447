/*
 * A document controller built on the single-record base. It adds a document type, ID and date read
 * from the loaded values, a title built from a template, and child tables taken from the document
 * configuration. Its configuration must be a ConfigDocument, because every accessor casts
 * GetConfigItem to that type. A successful LoadData also reloads children flagged for parent
 * changes and raises DocumentContentChanged.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Контроллер базового документа
    /// </summary>
    [ConfigDescription("Универсальный базовый контроллер одиночной записи")]
    public class DocumentController : DataSingleControllerBase, IGingerDocument
    {
        protected ConfigDocument GetDocumentConfig()
        {
            return (ConfigDocument)GetConfigItem();
        }

        /// <summary>
        /// Any exception while reading the config, including a failed cast, yields 0.
        /// </summary>
        protected int GetCommandSelectID()
        {
            try
            {
                return GetDocumentConfig().CommandSelectRowID;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A missing key is reported as 0, which HasDocumentID treats as having no ID.
        /// </summary>
        private object GetDocumentID()
        {
            if (PrimaryKeyValue == null)
                return 0;
            return PrimaryKeyValue;
        }

        protected override ConfigItem[] GetConfigChildControllers()
        {
            return GetDocumentConfig().GetChildTablesConfig();
        }

        /// <summary>
        /// Defaults to the field name DocDate when the config leaves it empty.
        /// FieldNameDocumentDate exposes the raw config value without this default.
        /// </summary>
        protected virtual string GetDocumentDateFieldName()
        {
            string retVal = GetDocumentConfig().DocumentDateFieldName;
            if (string.IsNullOrEmpty(retVal))
                retVal = "DocDate";
            return retVal;
        }

        protected virtual DateTime GetDocumentDate()
        {
            string fieldName = GetDocumentDateFieldName();
            // Returns DateTime.MinValue when no value controller carries the date field name.
            if (ValuesController.Contains(fieldName))
                return ValuesController[fieldName].ValueAsDateTime();
            return DateTime.MinValue;
        }

        protected virtual void SetDocumentDate(DateTime value)
        {
            string fieldName = GetDocumentDateFieldName();
            // Setting a date does nothing when the date field is absent.
            if (ValuesController.Contains(fieldName))
                ValuesController.SetContextValues(new GingerContext(fieldName, value));
        }


        #region IGingerDocument

        public int DocumentTypeID
        {
            get { return GetDocumentConfig().ID; }
        }

        public object DocumentID
        {
            get { return GetDocumentID(); }
        }

        public DateTime DocumentDate
        {
            get { return GetDocumentDate(); }
            set { SetDocumentDate(value); }
        }

        public string FieldNameDocumentDate
        {
            get
            {
                return GetDocumentConfig().DocumentDateFieldName;
            }
        }

        public ConfigDocument Configuration
        {
            get
            {
                return GetDocumentConfig();
            }
        }

        #endregion

        /// <summary>
        /// Builds a fresh set of value controllers for the insert command's input parameters, reset
        /// to their defaults, for entering a new document. Returns null when no insert command is
        /// configured.
        /// </summary>
        public ValueControllerSet GetNewTitleValuesController()
        {
            ConfigCommand insertCommand = this.CommandsSet.InsertCommand;
            if (insertCommand == null) return null;
            ValueControllerSet vcs = AppManager.GetDataConnector(insertCommand.DataConnectorID).CreateInputParamValuesController(insertCommand);
            vcs.ResetToDefaultValues();
            return vcs;
        }

        public virtual string GetTitleString()
        {
            string title = GetDocumentConfig().DocumentTitleTemplate;
            // Without a template, a loaded document's title is its display name, key and short
            // date, and an unloaded one gets the name followed by a question mark. With a
            // template, placeholders are replaced by the fields' display values.
            if(string.IsNullOrEmpty(title))
            {
                if (DataLoaded)
                    return GetConfigItem().DisplayName + " №" + this.PrimaryKeyValue.ToString() + " от " + this.DocumentDate.ToShortDateString();
                else
                    return GetConfigItem().DisplayName + "?";
            }
            return ValuesController.ReplaceTemplateByFieldsDisplayValues(title);
        }
        /// <summary>
        /// Установка ID документа
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <remarks>Посколько документы загружаются с БД, можно смело вызывать LoadData после вызова этого метода</remarks>
        public bool SetDocumentID(object value)
        {
            // Only stores the key and always returns true. Nothing is loaded until LoadData is
            // called.
            SetPrimaryKeyValue(value);
            return true;
        }

        public virtual bool CheckBeforeDelete()
        {
            return true;
        }

        public bool EqualDocumentID(object value)
        {
            if (ValueUtils.IsNullOrDBNull(this.DocumentID))
                return false;
            if (value == null)
                return false;
            // Compares string forms, so the number 5 and the text "5" count as equal. The result
            // is false when either side is missing.
            return (this.DocumentID.ToString().Equals(value.ToString()));
        }

        public bool HasDocumentID()
        {
            if (ValueUtils.IsNullOrDBNull(this.DocumentID))
                return false;
            // The text "0" counts as no ID, matching the 0 that GetDocumentID returns for a
            // missing key.
            if (this.DocumentID.ToString().Equals("0"))
                return false;
            return true;
        }

        public override bool LoadData()
        {
            bool retVal = base.LoadData();
            if (retVal)
                RaiseDocumentContentChanged();
            return retVal;
        }

        public void Refresh()
        {
            // Re-reads values without rebuilding or reloading children. DataSourceChanged is
            // raised whether or not the read succeeded.
            this.RefreshControllerValues();
            RaiseDataSourceChanged();
        }

        protected void RaiseDocumentContentChanged()
        {
            // Children flagged to follow parent content reload before subscribers are notified.
            ReloadChildControllers(true);
            DocumentContentChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler DocumentContentChanged;

        public IChildDataController[] GetChildDataControllers()
        {
            return this._childDataControllers.ToArray();
        }

        public ConfigDataPresentation[] GetChildTablePresentations()
        {
            return GetDocumentConfig().GetChildPresentationsConfig();
        }
    }
}
