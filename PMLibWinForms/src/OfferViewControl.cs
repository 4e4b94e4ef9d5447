/*
 * Shows one price-list document as an editable header grid above a tab container whose tabs hold
 * the price-list rows and, when runtime mapping is allowed, an Excel or CSV source loader.
 * Assigning DocumentOffer drives the setup. It binds the header grid, restores the saved expanded
 * state, hands the document to the rows control, builds the loader tab and appends toolbar items
 * for configured components and menu items. When a loader reports an update, the rows view and the
 * document index are reset and the offers tree is refreshed. Toolbar buttons toggle and persist
 * the header state, update the source, delete the document or export the native file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using GingerWinForms;

namespace PMLibWinForms
{
    /// <summary>
    /// Документ содержащий прайс-лист
    /// Отображаются 2 таблицы - первая Offer - шапка документа, вторая - OfferRows - содержимое прайс-листа
    /// </summary>
    public class OfferViewControl : ParentChildsContainer, IVisualDocumentElement
    {
        /// <summary>
        /// Settings key under which the header's expanded state is stored per document type; it is
        /// read in SetOfferDocument and written in tsbExpand_Click.
        /// </summary>
        static readonly string HEADER_EXPANDED_KEY = "HeaderExpandedKey";

        private IOfferDocument _document;
        private OfferRowsViewControl _rowsControl;
        private ValueControllerSetGridEditor valueControllerSetGridEditor1;
        private Panel pnlTitle;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbExpand;
        private Label lblTitle;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbUploadSource;
        private ToolStripButton tsbDeleteOffer;
        private ToolStripButton toolStripButton1;
        /// <summary>
        /// Loader tab built in SetOfferDocument; it is set to null when the document has no source
        /// rows or disallows runtime mapping, and the ShowSourceDataSet overloads do nothing while
        /// it is null.
        /// </summary>
        private Control _loaderControl;

        private void SetOfferDocument(IOfferDocument doc)
        {
            // Reassigning an equal document returns at once, leaving the grid, tabs and toolbar as
            // they are; a null document clears the field and stops before any control is touched.
            if (doc != null && _document != null && _document.Equals(doc))
                return;
            _document = doc;
            if (_document == null)
                return;
            //table Offer editor
            valueControllerSetGridEditor1.ValuesController = _document.ValuesController;
            TitleControl = valueControllerSetGridEditor1;
            // The state is read per document type and defaults to expanded, so every document of
            // one type opens with the same header layout.
            this.Expanded = _document.Service.AppManager.Settings.ReadBooleanProperty(doc.DocumentTypeID, HEADER_EXPANDED_KEY, true);
            _rowsControl.OfferDocument = doc;
            // A loader tab is built only when source rows exist and runtime mapping is allowed.
            // The exact runtime type is compared, so a subclass of either loader gets no tab. The
            // CSV branch also requires the source file to exist on disk.
            if (doc.LoaderSourceRows == null)
                _loaderControl = null;
            else
                if (doc.AllowRuntimeMapping)
            {
                if (doc.LoaderSourceRows.GetType().Equals(typeof(OfferRowsLoaderExcel)))
                {
                    LoaderExcelControl lc = new LoaderExcelControl();
                    lc.SetLoader((OfferRowsLoaderExcel)doc.LoaderSourceRows);
                    virtualTabsContainer1.AddControl(lc, "Источник Excel", null, false);
                    // This subscription lets edits made in the loader refresh the rows through
                    // LoaderControl_DocumentUpdated.
                    lc.DocumentUpdated += LoaderControl_DocumentUpdated;
                    _loaderControl = lc;
                }
                else
                    if (doc.LoaderSourceRows.GetType().Equals(typeof(OfferRowsLoaderCSV)) && 
                        System.IO.File.Exists(doc.GetSourcePath()))
                {
                    LoaderCSVControl lcsv = new LoaderCSVControl();
                    lcsv.SetLoader((OfferRowsLoaderCSV)doc.LoaderSourceRows);
                    virtualTabsContainer1.AddControl(lcsv, "Источник CSV", null, false);
                    lcsv.DocumentUpdated += LoaderControl_DocumentUpdated;
                    _loaderControl = lcsv;
                } 
            } else 
                _loaderControl = null;
            tsbUploadSource.Enabled = doc.Service.AllowUpdateSourceOffer;
            tsbDeleteOffer.Enabled = doc.Service.AllowDeleteOffer;
            GingerAppManager app = doc.Service.AppManager;
            // A null Configuration yields an empty array, so no component buttons are added.
            foreach (GingerCore.Config.ConfigGingerComponent cfg in doc.Configuration?.GetChildComponentsConfig() ?? new GingerCore.Config.ConfigGingerComponent[0])
            {
                // The ID is copied to a local so that each lambda captures its own component's ID.
                int id = cfg.ID;
                toolStrip1.Items.Add(cfg.DisplayName, null, (s, e) => app.ExecuteComponentByDocument(doc.DocumentTypeID, doc.DocumentID, id));
            }
            // Menu items configured for this document type are appended after the component
            // buttons, and each click runs its item against the document.
            foreach (GingerCore.Config.ConfigMenuItem item in app.ConfigManager.GetMenuItems(GingerObjectCategory.document, doc.DocumentTypeID))
                toolStrip1.Items.Add(item.DisplayName, null, (s, e) => app.ConfigMenuExec(item, (IGingerDocument)doc));
        }

        /// <summary>
        /// Runs when a loader tab changes the document. The rows view and the document index are
        /// reset before ShowRows selects the rows tab, and the offers tree is updated last. The
        /// finally block restores the cursor even if a step throws.
        /// </summary>
        private void LoaderControl_DocumentUpdated(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                _rowsControl.Reset();
                _document.ResetIndex();
                ShowRows();
                _document.Service.VisualManager.UpdateOffersTree(_document);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private string GetOfferTitle()
        {
            if (_document == null)
                return string.Empty;
            return _document.GetTitleString();
        }

        /// <summary>
        /// Collapsed mode swaps the header grid for a one-line title label. In both modes the
        /// splitter sits at the toolbar height plus the visible header part, e.g. a 25-pixel
        /// toolbar and a 28-pixel title panel give a distance of 53.
        /// </summary>
        private void SetExpanded(bool value)
        {
            if (value)
            {
                pnlTitle.Visible = false;
                lblTitle.Text = string.Empty;
                tsbExpand.Image = GingerWinForms.Properties.Resources.Collapse_16;
                valueControllerSetGridEditor1.Visible = true;
                splitContainer1.SplitterDistance = toolStrip1.Height + valueControllerSetGridEditor1.GetHeight();
            }
            else
            {
                pnlTitle.Visible = true;
                lblTitle.Text = GetOfferTitle();
                tsbExpand.Image = GingerWinForms.Properties.Resources.Expand_16;
                valueControllerSetGridEditor1.Visible = false;
                splitContainer1.SplitterDistance = toolStrip1.Height +  pnlTitle.Height;
            }
        }
        /// <summary>
        /// The tab caption is the partner name, or a default text while no document is set.
        /// </summary>
        private string GetCaption()
        {
            if (_document == null)
                return "Прайс-лист";
            return _document.PartnerName;
        }

        #region [ controls ]

        public OfferViewControl()
        {
            InitializeComponent();
            _rowsControl = new OfferRowsViewControl();

            // The rows control becomes a child tab here, so it already exists when
            // SetOfferDocument assigns the document to it.
            AddChildControl(_rowsControl, "Записи", null, false);
            valueControllerSetGridEditor1.BeforeStandartEdit += ValueControllerSetGridEditor1_BeforeStandartEdit;
        }

        /// <summary>
        /// Replaces the grid's standard editor with modal dialogs for two fields, matched by field
        /// name ignoring case. For MethodID the chosen exchange-rate method is written back only on
        /// OK. For MailDetectSettings the stored string is parsed into an OfferMailDetector, edited
        /// in a form and serialized back only on OK, and this branch runs only when the document is
        /// an OfferDocument. In each handled case IgnoreStandartProcedure is set even on cancel, so
        /// the grid skips its own editor.
        /// </summary>
        private void ValueControllerSetGridEditor1_BeforeStandartEdit(object sender, ValueControllerBeforeEditEventArgs e)
        {
            if (e.Controller.Field.FieldName.Equals("MethodID", StringComparison.CurrentCultureIgnoreCase))
            {
                SelectMethodExRateForm frm = new SelectMethodExRateForm();
                OfferDocument doc = (_document as OfferDocument);
                frm.Method = doc.ExRateMethod;
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    doc.ExRateMethod = frm.Method;
                }
                frm.Dispose();
                e.IgnoreStandartProcedure = true;
            } else if (e.Controller.Field.FieldName.Equals("MailDetectSettings", StringComparison.CurrentCultureIgnoreCase))
            {
                OfferDocument doc = (_document as OfferDocument);
                if (doc != null)
                {
                    OfferMailDetector mailDetect = new OfferMailDetector(_document);
                    FormEditOfferMailDetector frm = new FormEditOfferMailDetector();
                    mailDetect.SetSerializeString(doc.MailDetectSettings);
                    frm.EMail = mailDetect.MailAdress;
                    frm.SubjectTemplate = mailDetect.SubjectTemplate;
                    frm.AttachmentTemplate = mailDetect.AttachmentTemplate;
                    if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        mailDetect.MailAdress = frm.EMail;
                        mailDetect.SubjectTemplate= frm.SubjectTemplate;
                        mailDetect.AttachmentTemplate = frm.AttachmentTemplate;
                        doc.MailDetectSettings = mailDetect.GetSerializeString();
                    }
                    frm.Dispose();
                    e.IgnoreStandartProcedure = true;
                }
            }
        }

        public void Release()
        {
        }

        #endregion

        #region [ public ]

        /// <summary>
        /// Документ содержащий прайс-лист
        /// </summary>
        public IOfferDocument DocumentOffer
        {
            get
            {
                return _document;
            }
            set
            {
                this.SetOfferDocument(value);
            }
        }

        /// <summary>
        /// Показать страницу (вкладку) с позициями из прайс-листа
        /// </summary>
        public void ShowRows(bool resetRowsControl = false)
        {
            // Callers that have already reset the rows control, such as
            // LoaderControl_DocumentUpdated, leave the flag false.
            if (resetRowsControl)
                _rowsControl.Reset();
            virtualTabsContainer1.SelectOwnedControl(_rowsControl);
        }

        /// <summary>
        /// Показать страницу (вкладку) с исходными таблицами
        /// </summary>
        public void ShowSourceDataSet()
        {
            //не выводим вкладку если в документе нет исходных таблиц из Excel!
            if (DocumentOffer.LoaderSourceRows == null)
                return;
            // The method also returns when no loader tab was built, e.g. when runtime mapping is
            // off.
            if (_loaderControl == null)
                return;
            virtualTabsContainer1.SelectOwnedControl(_loaderControl);
        }

        public void ShowSourceDataSet(int selectedTableIndex)
        {
            if (_loaderControl == null)
                return;
            virtualTabsContainer1.SelectOwnedControl(_loaderControl);
        }

        /// <summary>
        /// Документ можно закрыть
        /// </summary>
        public bool Closeable
        {
            get { return true; }
        }

        /// <summary>
        /// Заголовок страницы для главной панели вкладок 
        /// </summary>
        public string Caption
        {
            get
            {
                return GetCaption();
            }
        }

        /// <summary>
        /// Поместить документ в рамку 
        /// </summary>
        public bool Expanded
        {
            // Expanded is not stored in a field; it is derived from the title panel's visibility,
            // which SetExpanded controls.
            get { return !pnlTitle.Visible; }

            set { SetExpanded(value); }
        }

        /// <summary>
        /// Исходный документ
        /// </summary>
        public IGingerDocument Document
        {
            get { return DocumentOffer; }
        }

        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfferViewControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbExpand = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbUploadSource = new System.Windows.Forms.ToolStripButton();
            this.tsbDeleteOffer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.valueControllerSetGridEditor1 = new GingerWinForms.ValueControllerSetGridEditor();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // virtualTabsContainer1
            // 
            this.virtualTabsContainer1.Margin = new System.Windows.Forms.Padding(2);
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.valueControllerSetGridEditor1);
            this.splitContainer1.Panel1.Controls.Add(this.pnlTitle);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbExpand,
            this.toolStripSeparator1,
            this.tsbUploadSource,
            this.tsbDeleteOffer,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStrip1.Size = new System.Drawing.Size(680, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbExpand
            // 
            this.tsbExpand.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbExpand.Image = ((System.Drawing.Image)(resources.GetObject("tsbExpand.Image")));
            this.tsbExpand.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbExpand.Name = "tsbExpand";
            this.tsbExpand.Size = new System.Drawing.Size(23, 22);
            this.tsbExpand.Text = "Свернуть / развернуть";
            this.tsbExpand.ToolTipText = "Свернуть / развернуть заголовок";
            this.tsbExpand.Click += new System.EventHandler(this.tsbExpand_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbUploadSource
            // 
            this.tsbUploadSource.Image = global::PMLibWinForms.Properties.Resources.folder_add;
            this.tsbUploadSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUploadSource.Name = "tsbUploadSource";
            this.tsbUploadSource.Size = new System.Drawing.Size(81, 22);
            this.tsbUploadSource.Text = "Обновить";
            this.tsbUploadSource.Click += new System.EventHandler(this.tsbUploadSource_Click);
            // 
            // tsbDeleteOffer
            // 
            this.tsbDeleteOffer.Image = global::PMLibWinForms.Properties.Resources.delete2;
            this.tsbDeleteOffer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDeleteOffer.Name = "tsbDeleteOffer";
            this.tsbDeleteOffer.Size = new System.Drawing.Size(71, 22);
            this.tsbDeleteOffer.Text = "Удалить";
            this.tsbDeleteOffer.Click += new System.EventHandler(this.tsbDeleteOffer_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = global::PMLibWinForms.Properties.Resources.document;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(56, 22);
            this.toolStripButton1.Text = "Файл";
            this.toolStripButton1.ToolTipText = "Открыть исходный файл";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.SystemColors.Info;
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 25);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(680, 28);
            this.pnlTitle.TabIndex = 1;
            this.pnlTitle.Visible = false;
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTitle.Location = new System.Drawing.Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(680, 28);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "label1";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // valueControllerSetGridEditor1
            // 
            this.valueControllerSetGridEditor1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.valueControllerSetGridEditor1.Location = new System.Drawing.Point(0, 53);
            this.valueControllerSetGridEditor1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.valueControllerSetGridEditor1.Name = "valueControllerSetGridEditor1";
            this.valueControllerSetGridEditor1.Size = new System.Drawing.Size(680, 173);
            this.valueControllerSetGridEditor1.TabIndex = 2;
            this.valueControllerSetGridEditor1.ValuesController = null;
            // 
            // OfferViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "OfferViewControl";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.pnlTitle.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Toggles the header and saves the new state per document type, where SetOfferDocument
        /// reads it back for the next document of that type.
        /// </summary>
        private void tsbExpand_Click(object sender, EventArgs e)
        {
            this.Expanded = !this.Expanded;
            _document.Service.AppManager.Settings.SaveBooleanProperety(_document.DocumentTypeID, HEADER_EXPANDED_KEY, this.Expanded);
        }

        private void tsbUploadSource_Click(object sender, EventArgs e)
        {
            // The permission is checked again here, even though SetOfferDocument already disables
            // the button when updating is not allowed.
            if (!DocumentOffer.Service.AllowUpdateSourceOffer)
                return;
            // A successful update shows the rows tab, and a failed or cancelled one shows the
            // source tab; the rows control is reset in either case.
            if (DocumentOffer.UpdateSourceDialog())
            {
                ShowRows();
            }
            else
                ShowSourceDataSet();
            _rowsControl.Reset();
        }

        private void tsbDeleteOffer_Click(object sender, EventArgs e)
        {
            if (!DocumentOffer.Service.AllowDeleteOffer)
                return;
            // Deletion happens only after the visual manager's confirmation returns true.
            if (DocumentOffer.Service.VisualManager.QueryForDelete(DocumentOffer))
            {
                DocumentOffer.Service.DeleteDocument(DocumentOffer);
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            _document.Service.ExportNativeOffer(_document);
        }
    }
}
