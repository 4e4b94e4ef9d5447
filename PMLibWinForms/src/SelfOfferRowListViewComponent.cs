/*
 * Shows a document's calculated price-list rows and recalculates them from settings stored in the
 * document's own fields. The host first calls SetAppManager, which applies the component
 * configuration to the Configurable properties and creates an empty list. It then calls
 * SetDocument, which runs Recalc and restores the saved column layout. Toolbar buttons
 * recalculate, test, drop suspicious rows and export to Excel. Column widths the user changes are
 * saved under the configuration ID, except while a restore is running.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;


using GingerCore.Config;
using GingerCore;
using Config = GingerCore.Config;
using RaltaTec;

namespace PMLibWinForms
{
    [ConfigDescription("Дочерний компонент формирования прайс-листа")]
    public class SelfOfferRowListViewComponent : SelfOfferRowListViewControl, IGingerDocumentVisualComponent
    {
        /// <summary>
        /// Set by SetAppManager; ConfigID, the description and the name getters and the layout
        /// saving all read it.
        /// </summary>
        private ConfigGingerComponent _config;


        /// <summary>
        /// The Configurable string properties hold names of document fields, not values; Recalc and
        /// the export read the values through Document.ValuesController.
        /// </summary>
        [Config.Configurable(typeof(ConfigService))]
        public int OfferService { get; set; }
        [Config.Configurable]
        public string FieldNameSelectedPartners { get; set; }
        [Config.Configurable]
        public string FieldNameExceptedPartners { get; set; }
        [Config.Configurable]
        public string FieldNameAverage { get; set; }
        [Config.Configurable]
        public string FieldNameExRate { get; set; }
        [Config.Configurable]
        public string FieldNameCalculateBaseProductPrice { get; set; }
        [Config.Configurable]
        public string FieldNameRounding { get; set; }
        [Config.Configurable]
        public string FieldNameGroup { get; set; }
        [Config.Configurable]
        public string FieldNameMinPriceIndex { get; set; }
        [Config.Configurable]
        public string FieldNameExcelExportRules { get; set; }

        /// <summary>
        /// ID of a select command that supplies base products; 0 turns off the base-product step of
        /// Recalc.
        /// </summary>
        [Config.Configurable(typeof(ConfigCommand))]
        [Config.ConfigCommandMethod(CommandMethod.GetData)]
        public int BaseProductSelectCommandID { get; set; }

        /// <summary>
        /// ID of an external exporter component; 0 selects the built-in Excel export driven by the
        /// rules field.
        /// </summary>
        [Config.Configurable(typeof(ConfigGingerComponent))]
        [Config.SelectType(typeof(ISelfOfferExporter))]
        [Config.ConfigDisposable(DisposeMethod.Always)]
        public int ExcelExportComponent { get; set; }

        [Config.Configurable]
        public string FieldNameIncludeUndefinedRows { get; set; }

        [Config.Configurable]
        public string FieldNameUseNativeName { get; set; }


        public IGingerDocument Document { get; private set; }

        protected override void InitializeCustom()
        {
            base.InitializeCustom();
            BottomPanel.Visible = false;

            ToolStripButton BtnRecalc = new ToolStripButton("Перерасчет", Properties.Resources.document_gear);
            BtnRecalc.ToolTipText = "Пересчитывает цены согласно параметрам документа";
            toolStrip1.Items.Add(BtnRecalc);
            BtnRecalc.Click += BtnRecalc_Click;

            ToolStripButton BtnRunTest = new ToolStripButton("Тестирование");
            BtnRunTest.ToolTipText = "Запускает проверку цен на наличие логических ошибок";
            toolStrip1.Items.Add(BtnRunTest);
            BtnRunTest.Click += BtnRunTest_Click;

            ToolStripButton BtnRemoveSuspects = new ToolStripButton("Исключить подозрительные");
            BtnRemoveSuspects.ToolTipText = "Исключает все подозрительные записи из результата";
            toolStrip1.Items.Add(BtnRemoveSuspects);
            BtnRemoveSuspects.Click += BtnRemoveSuspects_Click;

            ToolStripButton BtnExcelExport = new ToolStripButton("Выгрузить", Properties.Resources.document_out);
            BtnExcelExport.ToolTipText = "Выгрузка в формате MS Excel";
            toolStrip1.Items.Add(BtnExcelExport);
            BtnExcelExport.Click += BtnExcelExport_Click;


            this.Grid.ColumnHeaderMouseClick += Grid_ColumnHeaderMouseClick;
            this.Grid.ColumnWidthChanged += Grid_ColumnWidthChanged;
        }

        private void BtnRemoveSuspects_Click(object sender, EventArgs e)
        {
            List.RemoveAllSuspicious();
        }

        private void BtnRunTest_Click(object sender, EventArgs e)
        {
            this.List.RunTests();
        }

        /// <summary>
        /// The built-in path deserializes the export rules from the document field, writes the
        /// chosen file and opens it. The configured path creates the component and exports only if
        /// it implements ISelfOfferExporterFile; otherwise the click does nothing.
        /// </summary>
        private void BtnExcelExport_Click(object sender, EventArgs e)
        {
            if (ExcelExportComponent == 0)
            {
                if (string.IsNullOrWhiteSpace(FieldNameExcelExportRules))
                {
                    AppManager.SendConfigurationError("Не задано поле настроек экспорта");
                    return;
                }

                string ExpRules = Document.ValuesController[FieldNameExcelExportRules].ValueAsString();
                SelfOfferExportRules ExpOptions = new SelfOfferExportRules();
                ExpOptions.SetSerializeString(ExpRules);

                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Filter = "Excel files|*.xlsx";
                    dlg.DefaultExt = ".xlsx";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        SelfOfferExcelExporter.ExportToFile(AppManager, List, ExpOptions, dlg.FileName);
                        ShellUtils.OpenFile(dlg.FileName);
                    }
                }
            }
            else
            {
                if (!(AppManager.CreateComponent(ExcelExportComponent) is ISelfOfferExporterFile Exporter)) return;

                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Filter = "Файл Excel|*.xlsx";
                    dlg.DefaultExt = ".xlsx";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        Exporter.SaveFile(List, dlg.FileName);
                    }
                }
            }
        }


        /// <summary>
        /// Saves the whole column layout on every width change; the flag set in SetDocument keeps a
        /// layout restore from writing back over itself.
        /// </summary>
        private void Grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (_config == null) return;
            if (_ignoreColumnWidthChangeEvent) return;

            SettingFieldsSet columnsSet = new SettingFieldsSet(_config.ID);
            GingerWinForms.GridUtils.ColumnsLayoutSave(Grid, columnsSet);
            AppManager.Settings.SettingFieldsStore(columnsSet);
        }

        /// <summary>
        /// Only columns tagged with a DataField sort the list; index -1 is the row-header column.
        /// </summary>
        private void Grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex < 0) return;
            var col = Grid.Columns[e.ColumnIndex];
            if (col.Tag == null) return;

            List.SortBy(((DataField)col.Tag).FieldName);
        }

        private void BtnRecalc_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            Recalc();
            this.Cursor = Cursors.Default;
        }


        /// <summary>
        /// Rebuilds the list from the document's fields: exchange rate, rounding, minimum-price
        /// index, selected partners and averaging rules. The group field name is handed on only
        /// when undefined rows are excluded.
        /// </summary>
        private void Recalc()
        {
            bool IncludeUndefined = Document.ValuesController.TryGetValue(FieldNameIncludeUndefinedRows, false).ValueAsBool();
            bool UseNativeName = Document.ValuesController.TryGetValue(FieldNameUseNativeName, false).ValueAsBool();

            List.OfferService = AppManager.GetService(OfferService) as OfferServiceDB;
            List.ExRate = Document.ValuesController[FieldNameExRate].Value.ValueAsDecimal(1);
            List.Rounding = Document.ValuesController[FieldNameRounding].Value.ValueAsInteger(2);
            if (!IncludeUndefined)
                List.ProductGroupFieldName = FieldNameGroup;
            List.IncludeUndefinedRows = IncludeUndefined;
            List.UseNativeName = UseNativeName;

            int MinPriceIndex = Document.ValuesController[FieldNameMinPriceIndex].Value.ValueAsInteger(0);
            int[] PartnersIDs = ((DataFieldStringEntityIDCollection)Document.ValuesController[FieldNameSelectedPartners].Field).ConvertToIntArray(Document.ValuesController[FieldNameSelectedPartners].Value);

            SelfOfferAverageList Avg = new SelfOfferAverageList();
            string AvgString = Document.ValuesController[FieldNameAverage].Value.ToString();
            Avg.FromSerializeString(AvgString);
            List.AverageList = Avg;
            List.Calculate(MinPriceIndex, PartnersIDs);

            // Without a base-product command the method stops here, so excepted partners are not
            // removed and the list is not sorted by name.
            if (this.BaseProductSelectCommandID == 0) return;

            bool CalculatePrice = Document.ValuesController[FieldNameCalculateBaseProductPrice].Value.ValueAsBool(true);
            // The command runs with the document's key field and ID, so it returns the base
            // products of this document.
            System.Data.DataTable t = AppManager.ExecuteSelectCommand(BaseProductSelectCommandID, new GingerCore.GingerContext(this.Document.KeyFieldName, this.Document.DocumentID));
            if (t == null) return;

            // Each base product either updates the matching row or is added as a new row named
            // through the product service. Every such row is marked FixedPrice. With
            // CalculatePrice the source price times the rate becomes the price. Otherwise the
            // source price becomes SelfPrice and the price is the averaged value times the rate,
            // rounded. Example: if averaging turns 100 into 110, a rate of 1.5 with rounding 2
            // gives 165.00.
            for (int i = 0; i < t.Rows.Count; i++)
            {
                SelfOfferRow soffer = List.FindSelfOfferByProductID(t.Rows[i][List.OfferService.FieldNameProductID].ToString());
                if (soffer == null)
                {
                    soffer = new SelfOfferRow(List);
                    soffer.ProductID = t.Rows[i][List.OfferService.FieldNameProductID].ToString();
                    if (CalculatePrice)
                    {
                        soffer.Price = t.Rows[i][List.OfferService.FieldNamePrice].ValueAsDecimal(soffer.Price) * List.ExRate;
                        soffer.FixedPrice = true;
                    }
                    else
                    {
                        soffer.SelfPrice = t.Rows[i][List.OfferService.FieldNamePrice].ValueAsDecimal(soffer.SelfPrice);
                        soffer.Price = decimal.Round(List.AverageList.Calculate(soffer.SelfPrice) * List.ExRate, List.Rounding);
                        soffer.FixedPrice = true;
                    }
                    soffer.ProductName = List.OfferService.SericeProduct.GetProductName(soffer.ProductID, null);
                    List.Add(soffer);
                }
                else
                {
                    if (CalculatePrice)
                    {
                        soffer.Price = t.Rows[i][List.OfferService.FieldNamePrice].ValueAsDecimal(soffer.Price) * List.ExRate;
                        soffer.FixedPrice = true;
                    }
                    else
                    {
                        soffer.SelfPrice = t.Rows[i][List.OfferService.FieldNamePrice].ValueAsDecimal(soffer.SelfPrice);
                        soffer.Price = decimal.Round(List.AverageList.Calculate(soffer.SelfPrice) * List.ExRate, List.Rounding);
                        soffer.FixedPrice = true;
                    }
                }
            }


            t.EmptyDataTable();
            t.Dispose();



            // Partner exclusion runs only when the field is configured and present in the
            // document, and only when it lists at least one ID.
            if (!string.IsNullOrWhiteSpace(this.FieldNameExceptedPartners) && Document.ValuesController.Contains(this.FieldNameExceptedPartners))
            {
                int[] expPartnersIDs = ((DataFieldStringEntityIDCollection)Document.ValuesController[FieldNameExceptedPartners].Field).ConvertToIntArray(Document.ValuesController[FieldNameExceptedPartners].Value);
                if (expPartnersIDs.Length > 0) List.Except(expPartnersIDs);
            }
            List.SortByName();
        }

        #region IGingerDocumentVisualComponent

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerAppManager AppManager { get; private set; }

        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Releases and clears the row list and drops the manager reference.
        /// </summary>
        public void Release()
        {
            if (List != null) { List.Release(); List.Clear(); }
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        /// <summary>
        /// Returns false when no manager is given or the configuration is not a component
        /// configuration; the second case is also reported as a configuration error. Applying the
        /// extended properties fills the Configurable properties, and the base class gets the same
        /// manager.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null) return false;

            if (config is ConfigGingerComponent)
                _config = (ConfigGingerComponent)config;
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            _config.GetExtendedConfigProperties().Apply(this);
            _appManager = AppManager;
            List = new SelfOfferRowList();
            return true;
        }

        /// <summary>
        /// Recalc runs before the layout restore, so restored widths apply to the rebuilt columns.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            Recalc();

            SettingFieldsSet columnsSet = new SettingFieldsSet(_config.ID);
            AppManager.Settings.SettingFieldsRestore(columnsSet);

            _ignoreColumnWidthChangeEvent = true;
            GingerWinForms.GridUtils.ColumnsLayoutRestore(Grid, columnsSet);
            _ignoreColumnWidthChangeEvent = false;
        }

        #endregion IGingerDocumentVisualComponent
    }
}
