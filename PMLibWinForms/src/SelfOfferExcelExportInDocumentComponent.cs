/*
 * Document-bound Excel export: the data comes from the configured select command, run with the
 * current document's value context. Execute runs the inherited Create, which shows the save dialog
 * and calls the overridden SaveFile, and reports whether a file was written. SetDocument must be
 * called before Execute, since SaveFile reads Document.
 */
using GingerCore.Config;

using GingerCore;
using System.Windows.Forms;
using System.IO;
using System.Data;

namespace PMLibWinForms
{
    [ConfigDescription("Выгрузка прайс-листа из документа по шаблону")]
    public class SelfOfferExcelExportInDocumentComponent : SelfOfferExcelExportComponent, IGingerDocumentExecutableComponent
    {
        GingerContext _executeContext = new GingerContext();
        /// <summary>
        /// Set by SaveFile and read by Execute. It stays false when the dialog is cancelled,
        /// because SaveFile is then never called.
        /// </summary>
        bool _fileSaved = false;

        /// <summary>
        /// Сохранить данные согласно выбранному конфигурацией в выгрузку
        /// </summary>
        /// <returns></returns>
        public override bool SaveFile(string fileName)
        {
            System.Data.DataTable dt = this.AppManager.ExecuteSelectCommand(SelectCommandID,
                                        this.Document.ValuesController.GetContext());

            if (null == dt)
            {
                return false;
            }

            bool res = SaveFile(dt, fileName);
            DataUtils.EmptyDataTable(dt);

            dt.Dispose();
            _fileSaved = res;
            return res;
        }

        /// <summary>
        /// Блокировать документ после сохранения
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered
        {
            get;
            set;
        }

        #region IGingerDocumentExecutableComponent
        public IGingerDocument Document
        {
            get;
            private set;
        }

        public GingerCore.GingerContext ExecuteContext
        {
            get { return _executeContext; }            
        }


        public bool ExecuteResult
        {
            get;
            private set;
        }

        /// <summary>
        /// Both flags are reset first so an earlier run's result is not reported again.
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            _fileSaved = false;
            this.Create();
            ExecuteResult = _fileSaved;
        }

        public void SetDocument(IGingerDocument value)
        {
            this.Document = value;
        }
        #endregion
    }
}
