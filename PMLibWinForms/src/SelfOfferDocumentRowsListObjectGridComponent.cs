/*
 * A grid over the rows of a SelfOfferDocument, with a leading status-icon column and a toolbar.
 * The toolbar recalculates prices, checks rows for suspicious prices, steps to and removes flagged
 * rows, toggles sending the current product into the global context, and writes the list to the
 * database. SetAppManager applies the config and hides the bottom panel; SetDocument then binds
 * the document's rows as the list and decides whether the recalc button shows. The status column
 * is virtual: Grid_CellValueNeeded picks each row's icon from IsDefined and TestFail. Clicking a
 * status cell pushes the row's offer or name to the offer service and, for a flagged row, shows
 * the row that triggered the check.
 */
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RaltaTec;
using PMLibWinForms.Properties;

namespace PMLibWinForms
{
    [ConfigDescription("Просмотр виртуальных записей в документе Наш Прайс-лист")]
    public class SelfOfferDocumentRowsListObjectGridComponent : ListObjectGridControl, IGingerDocumentVisualComponent
    {
        ConfigGingerComponent _config;
        private DataGridViewImageColumn _rowLightColumn;
        private ToolStripButton _btnSendContext;
        private ToolStripButton _btnRecalc;
        private ToolStripButton _btnPostDB;

        /// <summary>
        /// Returns null without a document. It also returns null when the rows' offer service is
        /// not an OfferServiceDB.
        /// </summary>
        private OfferServiceDB GetOfferService()
        {
            if (Document != null)
                return (Document as SelfOfferDocument).Rows.OfferService as OfferServiceDB;
            return null;
        }

        /// <summary>
        /// Consulted by SetDocument only when the document calculates automatically. Otherwise the
        /// recalc button is always shown.
        /// </summary>
        [Configurable]
        public bool ShowRecalcButton
        { get; set; }

        /// <summary>
        /// Config ID of the SelfOfferDBWriter that is created anew on each click of the write
        /// button.
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(SelfOfferDBWriter))]
        public int PostListDBComponent
        {
            get; set;
        }

        #region Инициализация компонента

        /// <summary>
        /// The status column is inserted at index 0, which is why Grid_CellContentClick tests
        /// ColumnIndex == 0. It is 25 pixels wide and cannot be resized. FixedPrice and GroupName
        /// are hidden only if the grid has columns bound to them.
        /// </summary>
        protected override void InitializeCustomColumns()
        {
            _rowLightColumn = new DataGridViewImageColumn(false);
            _rowLightColumn.Width = 25;
            _rowLightColumn.Resizable = DataGridViewTriState.False;
            this.Grid.Columns.Insert(0, _rowLightColumn);

            DataGridViewColumn c = GridUtils.FindGridColumnByDataProperty(this.Grid, "FixedPrice");
            if (c != null)
                c.Visible = false;
            c = GridUtils.FindGridColumnByDataProperty(this.Grid, "GroupName");
            if (c != null)
                c.Visible = false;
        
            this.Grid.RowHeadersVisible = false;
        }

        /// <summary>
        /// Toolbar order is recalc, navigation buttons, separator, context toggle (checked by
        /// default), check prices, next error (image only), remove errors, separator, write. The
        /// check, next-error and remove buttons are kept only through their click handlers.
        /// </summary>
        protected override void InitializeCustom()
        {
            _btnRecalc = new ToolStripButton("Перерасчет", Resources.lightning_16);
            _btnRecalc.ToolTipText = "Расчет цена на основе параметров документа";
            _btnRecalc.Click += BtnRecalc_Click;
            this.toolStrip1.Items.Add(_btnRecalc);

            AddNavigationButtons();
            ToolStripSeparator sep = new ToolStripSeparator();
            this.toolStrip1.Items.Add(sep);

            _btnSendContext = new ToolStripButton("В контекст", Resources.bell_go_16);
            _btnSendContext.Checked = true;
            _btnSendContext.Click += BtnSendContext_Click;
            this.toolStrip1.Items.Add(_btnSendContext);

            ToolStripButton _btnCheckPrices = new ToolStripButton("Проверить цены", Resources.shield);
            _btnCheckPrices.ToolTipText = "Запусть поиск логических ошибок.";
            _btnCheckPrices.Click += BtnCheckPrices_Click;
            this.toolStrip1.Items.Add(_btnCheckPrices);

            ToolStripButton _btnGoToNextSuspect = new ToolStripButton("Следующая ошибка", Resources.shield_go);
            _btnGoToNextSuspect.ToolTipText = "Перейти к следующей записи с ошибкой";
            _btnGoToNextSuspect.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _btnGoToNextSuspect.Click += BtnGoToNextSuspect_Click; ;
            this.toolStrip1.Items.Add(_btnGoToNextSuspect);

            ToolStripButton _btnRemoveSuspects = new ToolStripButton("Убрать ошибки", Resources.shield_delete);
            _btnRemoveSuspects.ToolTipText = "Удалить из набора все записи с подозрительными ценами";
            _btnRemoveSuspects.Click += BtnRemoveSuspects_Click;
            this.toolStrip1.Items.Add(_btnRemoveSuspects);

            ToolStripSeparator sep2 = new ToolStripSeparator();
            this.toolStrip1.Items.Add(sep2);

            _btnPostDB = new ToolStripButton("Записать", Resources.disk_blue);
            _btnPostDB.ToolTipText = "Записать прайс-лист в базу данных";
            _btnPostDB.Click += BtnPostDB_Click;
            this.toolStrip1.Items.Add(_btnPostDB);
        }

        #endregion

        /// <summary>
        /// Reports a configuration error and stops when the configured ID does not yield a
        /// SelfOfferDBWriter.
        /// </summary>
        private void BtnPostDB_Click(object sender, EventArgs e)
        {
            SelfOfferDBWriter writerComponent = AppManager.CreateComponent(this.PostListDBComponent) as SelfOfferDBWriter;
            if (writerComponent == null)
            {
                AppManager.SendConfigurationError("Компонент записи не определен.");
                return;
            }
            // Gives the writer the document's current values context before exporting.
            writerComponent.ExecuteContext.Join((this.Document as IDataSingleController).ValuesController.GetContext(), true);
            AppManager.WaitBegin("Запись новых данных...");
            try
            {
                writerComponent.Export(this.List as SelfOfferRowList);
            }
            finally
            {
                // In finally so the wait indicator closes even if Export throws. In that case the
                // reload below is skipped.
                AppManager.WaitEnd();
            }
            // перечитываем все для очистки удаленных
            this.Document.Reload();
        }

        private void BtnRecalc_Click(object sender, EventArgs e)
        {
            (Document as SelfOfferDocument).Recalc();
            // Repaints so recalculated prices and the virtual status icons are redrawn.
            Grid.Invalidate();
        }

        /// <summary>
        /// Searches forward only, without wrapping, and keeps the current column. For example, with
        /// the current row at 3 and flagged rows 1 and 7, it moves to row 7. If no later row is
        /// flagged, it stays put. Nothing happens without a current cell.
        /// </summary>
        private void BtnGoToNextSuspect_Click(object sender, EventArgs e)
        {
            if (this.Grid.CurrentCell == null)
                return;
            for (int i = Grid.CurrentCell.RowIndex + 1; i < this.List.Count; i++)
            {
                SelfOfferRow row = (List as SelfOfferRowList)[i];
                if (row.TestFail)
                {
                    Grid.CurrentCell = Grid[Grid.CurrentCell.ColumnIndex, i];
                    break;
                }
            }
        }

        private void BtnRemoveSuspects_Click(object sender, EventArgs e)
        {
            (List as SelfOfferRowList).RemoveAllSuspicious();
        }

        private void BtnCheckPrices_Click(object sender, EventArgs e)
        {
            (List as SelfOfferRowList).RunTests();
        }

        /// <summary>
        /// Flips the flag that Grid_RowEnter reads before publishing a product ID. The icon turns
        /// green or red here, and the button keeps its initial bell icon until the first click.
        /// </summary>
        private void BtnSendContext_Click(object sender, EventArgs e)
        {
            _btnSendContext.Checked = !_btnSendContext.Checked;
            if (_btnSendContext.Checked)
            {
                _btnSendContext.Image = Resources.nav_up_green;
            }
            else
            {
                _btnSendContext.Image = Resources.nav_up_red;
            }
        }

        /// <summary>
        /// The checker's config supplies the caption; with no config for checkerID, no message is
        /// shown. The text lists the row that caused the check, a divider and then the current row,
        /// each with its name and its price formatted by the same pattern.
        /// </summary>
        private void ShowSuspectReason(int checkerID, SelfOfferRow reasonRow, SelfOfferRow currentRow)
        {
            ConfigGingerComponent cfgChecker = AppManager.ConfigManager.Components.Find(checkerID);
            if (cfgChecker == null)
                return;
            StringBuilder sb = new StringBuilder();
            sb.Append(reasonRow.ProductName);
            sb.Append("\r\n");
            sb.Append("Цена: ");
            sb.Append(reasonRow.Price.ToString("### ### ##0.00"));
            sb.Append("\r\n");
            sb.Append("-------------");
            sb.Append("\r\n");
            sb.Append(currentRow.ProductName);
            sb.Append("\r\n");
            sb.Append("Цена: ");
            sb.Append(currentRow.Price.ToString("### ### ##0.00"));
            AppManager.SendMessage(sb.ToString(), cfgChecker.DisplayName, MessageLevel.Critical);
        }

        /// <summary>
        /// Hooks the grid events in the constructor, before any document is set. Each handler
        /// therefore bounds-checks row indexes against the document rows.
        /// </summary>
        public SelfOfferDocumentRowsListObjectGridComponent()
        {
            this.Grid.CellValueNeeded += Grid_CellValueNeeded;
            this.Grid.CellContentClick += Grid_CellContentClick;
            this.Grid.RowEnter += Grid_RowEnter;
        }

        /// <summary>
        /// Only while the context toggle is checked. It publishes the entered row's product ID as
        /// an integer under the offer service's product-ID field name, with 0 as the conversion
        /// default.
        /// </summary>
        private void Grid_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.RowIndex < (Document as SelfOfferDocument).Rows.Count)
            {
                if (_btnSendContext.Checked)
                {
                    SelfOfferRow row = (Document as SelfOfferDocument).Rows[e.RowIndex];
                    OfferServiceDB srv = GetOfferService();
                    AppManager.GlobalContextAdd(srv.FieldNameProductID, ValueUtils.ValueAsInteger(row.ProductID, 0));
                }
            }
        }

        /// <summary>
        /// Only the status column reacts. A defined row puts its selected offer, if any, into the
        /// service's context, and an undefined row sends its product name as a search. Afterwards,
        /// a row in the owner list's suspicious dictionary with a positive checker ID and a known
        /// reason row shows the comparison.
        /// </summary>
        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.RowIndex < (Document as SelfOfferDocument).Rows.Count && e.ColumnIndex == 0)
            {
                SelfOfferRow row = (Document as SelfOfferDocument).Rows[e.RowIndex];
                OfferServiceDB srv = GetOfferService();
                if (row.IsDefined())
                {
                    if (row.SelectedOffer != null)
                    {
                        srv.SetOfferRowInContext(row.SelectedOffer);
                    }
                }
                else
                {
                    srv.SendSearchName(row.ProductName);
                }
                
                if (row.OwnerList.SuspiciouseDictionary.ContainsKey(row))
                {
                    int suspectID = row.GetSuspectCheckerConfigID();
                    if (suspectID > 0)
                    {
                        SelfOfferRow reason = row.OwnerList.SuspiciouseDictionary.GetReason(row, suspectID);
                        if (reason != null)
                        {
                            ShowSuspectReason(suspectID, reason, row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills only the status column. A defined row whose test failed shows an exclamation, a
        /// defined passing row a lit bulb, and an undefined row a plain bulb.
        /// </summary>
        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && e.RowIndex < (Document as SelfOfferDocument).Rows.Count)
            {
                if (this.Grid.Columns[e.ColumnIndex].Equals(_rowLightColumn))
                {
                    if ((Document as SelfOfferDocument).Rows[e.RowIndex].IsDefined())
                    {
                        if ((Document as SelfOfferDocument).Rows[e.RowIndex].TestFail)
                            e.Value = Resources.exclamation;
                        else
                            e.Value = Resources.lightbulb_on;
                    }
                    else
                    {
                        e.Value = Resources.lightbulb;
                    }
                }
            }
        }

        #region Визуальный компонент

        public IGingerDocument Document
        {
            get; private set;
        }

        public int ConfigID
        {
            get { return _config.ID; }
        }

        public GingerCore.GingerAppManager AppManager
        {
            get { return _appManager; }
        }


        public string GetDescription()
        {
            return _config.Description;
        }

        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        /// <summary>
        /// Only drops the manager reference; nothing is saved or unregistered.
        /// </summary>
        public void Release()
        {
            if (_appManager != null)
                _appManager = null;
        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this._appManager = value;
            if (this._appManager == null)
            {
                return false;
            }
            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            ConfigComponentPropertiesSet cfgs = _config.GetExtendedConfigProperties();
            cfgs.Apply(this);



            this.BottomPanel.Visible = false;
            return true;
        }

        /// <summary>
        /// A document that is not a SelfOfferDocument is stored but not bound as the list.
        /// _btnRecalc is created in InitializeCustom, so it must exist before this runs.
        /// </summary>
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
            if (Document is SelfOfferDocument)
            {
                base.List = (Document as SelfOfferDocument).Rows;
                if ((Document as SelfOfferDocument).NotCalculateAuto)
                {
                    this._btnRecalc.Visible = true;
                }
                else
                {
                    this._btnRecalc.Visible = this.ShowRecalcButton;
                }
            }
        }

        #endregion
    }
}
