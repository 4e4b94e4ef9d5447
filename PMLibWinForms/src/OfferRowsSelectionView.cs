/*
 * Shows an IOfferService's current offer selection in a grid, with toolbar buttons that act on it.
 * Setting Service goes through SetService, which sets up the grid, restores the saved column
 * layout and widths, loads the rows and subscribes to the service's selection-changed event.
 * Column width changes are written back to settings, except while SetService is restoring them.
 * The button handlers all use _service, so they expect a service to have been set, and Release
 * detaches it again.
 */
using GingerCore;
using GingerWinForms;
using RaltaTec;
using PMLibWinForms.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace PMLibWinForms {
  public class OfferRowsSelectionView : UserControl, IVisualGingerElement {
    /// <summary>
    /// Settings key, scoped by the service's ConfigID, holding the serialized column widths;
    /// SetService reads it and Grid_ColumnWidthChanged writes it.
    /// </summary>
    private static readonly string COLUMNS_WIDTH_KEY = "SearchControlColumnsWidth";

    /// <summary>
    /// True only while SetService restores layout, so widths it applies are not saved back as user
    /// changes.
    /// </summary>
    private bool _ignoreColumnsWidthChange;
    private IOfferService _service;

    /// <summary>
    /// A null service, or one equal to the current one, leaves the control unchanged. The column
    /// set is restored before the widths, so the widths apply to the restored columns, and rows are
    /// loaded last.
    /// </summary>
    protected void SetService(IOfferService value) {
      if (value == null) {
        return;
      }
      if (value.Equals(_service)) {
        return;
      }
      if (_service != null) {
        _service.SelectedOfferRowsChanged -= Service_SelectedOfferRowsChanged;
      }
      _service = value;

      // On a later call with a different service the width handler is already attached, and this
      // flag keeps the restore below from saving.
      _ignoreColumnsWidthChange = true;
      offerSearchResultGridControl1.SetService(_service);
      GridUtils.RemoveAnyFrozenColumns(offerSearchResultGridControl1.Grid);
      GridUtils.GetGridColumnByDataProperty(offerSearchResultGridControl1.Grid, OfferServiceBase.DN_ORDER).ReadOnly = true;
      SettingFieldsSet settingFieldsSetStored = new SettingFieldsSet(_service.ConfigID);
      _service.AppManager.Settings.SettingFieldsRestore(settingFieldsSetStored);
      offerSearchResultGridControl1.RestoreColumns(settingFieldsSetStored);
      GridUtils.SetColumnsWithSerializeString(offerSearchResultGridControl1.Grid,
        _service.AppManager.Settings.ReadStringProperty(_service.ConfigID, COLUMNS_WIDTH_KEY, null));
      offerSearchResultGridControl1.SetRows(_service.GetOffersSelection());
      _ignoreColumnsWidthChange = false;

      offerSearchResultGridControl1.Grid.ColumnWidthChanged += Grid_ColumnWidthChanged;
      _service.SelectedOfferRowsChanged += Service_SelectedOfferRowsChanged;
    }

    protected virtual String GetCaption() {
      return "Выборка";
    }

    /// <summary>
    /// Reloads every row from the service, then moves the current cell to the last row in the same
    /// column: with 5 rows and column 2 current, it goes to cell [2, 4]. Any exception, such as a
    /// null CurrentCell, is swallowed and the cell is not moved.
    /// </summary>
    private void Service_SelectedOfferRowsChanged(object sender, EventArgs e) {
      offerSearchResultGridControl1.SetRows(Service.GetOffersSelection());
      if (offerSearchResultGridControl1.Grid.RowCount > 0) {
        try {
          // last row select
          int columnIndex = offerSearchResultGridControl1.Grid.CurrentCell.ColumnIndex;
          offerSearchResultGridControl1.Grid.CurrentCell = offerSearchResultGridControl1.Grid[columnIndex, offerSearchResultGridControl1.Grid.RowCount - 1];
        } catch {
        }
      }
    }

    /// <summary>
    /// Saves the widths of all columns as one string, not just the column that changed.
    /// </summary>
    private void Grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) {
      if (_ignoreColumnsWidthChange) {
        return;
      }
      _service.AppManager.Settings.SaveStringProperty(
            _service.ConfigID,
            COLUMNS_WIDTH_KEY,
            GridUtils.GetColumnsWidthSerializeString(offerSearchResultGridControl1.Grid)
      );
    }

    #region UI
    private IContainer components;
    private ToolStrip toolStrip1;
    private OfferSearchResultGridControl offerSearchResultGridControl1;
    private ToolStripButton toolStripButton1;
    private ToolStripButton toolStripButton2;
    private ToolStripButton tsbDeleteOrder;
    private ToolStripButton tsbQuantChange;
    private ToolStripButton tsbRemoveRows;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripSeparator toolStripSeparator2;
    public OfferRowsSelectionView() {
      this.InitializeComponent();
    }
    #endregion

    #region IVisualGingerElement
    public IOfferService Service {
      get {
        return _service;
      }
      set {
        SetService(value);
      }
    }

    public bool Closeable => true;

    public string Caption => GetCaption();

    /// <summary>
    /// Only the selection event is detached; Service is null afterwards.
    /// </summary>
    public virtual void Release() {
      if (_service != null) {
        _service.SelectedOfferRowsChanged -= Service_SelectedOfferRowsChanged;
      }
      _service = null;
    }
    #endregion

    /// <summary>
    /// A null result from the editor means there is nothing to apply. Otherwise the layout is
    /// applied to the grid and stored, so SetService restores it next time.
    /// </summary>
    private void toolStripButton1_Click(object sender, EventArgs e) {
      SettingFieldsSet fieldsSet = GridUtils.ColumnsLayoutOrderEdit(offerSearchResultGridControl1.Grid, _service.ConfigID);
      if (fieldsSet != null) {
        offerSearchResultGridControl1.RestoreColumns(fieldsSet);
        Service.AppManager.Settings.SettingFieldsStore(fieldsSet);
      }
    }

    /// <summary>
    /// Exports only visible bound columns, sorted by DisplayIndex so the file follows the on-screen
    /// order: columns shown at positions 2 and 0 are written 0 first. Unbound columns are skipped,
    /// and with none left no dialog is shown.
    /// </summary>
    private void toolStripButton2_Click(object sender, EventArgs e) {
      List<DataField> fieldsToUnload = new List<DataField>();
      for (int i = 0; i < offerSearchResultGridControl1.Grid.ColumnCount; i++) {
        if (!string.IsNullOrEmpty(offerSearchResultGridControl1.Grid.Columns[i].DataPropertyName)
            && offerSearchResultGridControl1.Grid.Columns[i].Visible) {
          DataField field = GingerAppManager.CreateDataField(typeof(object));
          field.FieldName = offerSearchResultGridControl1.Grid.Columns[i].DataPropertyName;
          field.Caption = offerSearchResultGridControl1.Grid.Columns[i].HeaderText;
          field.Width = offerSearchResultGridControl1.Grid.Columns[i].Width;
          field.OrderRange = offerSearchResultGridControl1.Grid.Columns[i].DisplayIndex;
          fieldsToUnload.Add(field);
        }
      }
      if (fieldsToUnload.Count == 0) {
        return;
      }
      DataField.SortDataFieldsByOrderRange(fieldsToUnload);
      using (SaveFileDialog dialog = new SaveFileDialog()) {
        dialog.Filter = "XLSX|*.xlsx";
        dialog.DefaultExt = ".xlsx";
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        if (dialog.ShowDialog() == DialogResult.OK) {
          DataField[] fields = fieldsToUnload.ToArray();
          // The rows exported are the service's SelectedRows, with the chosen fields; the file is
          // then opened.
          PMUtils.WriteArrayToExcel(_service.CreateOffersSelectionExportArray(fields, _service.SelectedRows), Resources.strSelectedOfferRows, dialog.FileName, fields);
          ShellUtils.OpenFile(dialog.FileName);
        }
      }
    }

    #region Buttons
    private void tsbDeleteOrder_Click(object sender, EventArgs e) {
      if (MessageBox.Show(Resources.strConfirmToClearRowsSelection, Resources.strConfirmRequied, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
        _service.ClearOffersSelection();
      }
    }

    /// <summary>
    /// The grid row index is used as an index into the service's selection, which relies on the
    /// grid rows being in GetOffersSelection order as loaded by SetRows.
    /// </summary>
    private void tsbQuantChange_Click(object sender, EventArgs e) {
      if (offerSearchResultGridControl1.Grid.RowCount == 0) {
        return;
      }
      if (offerSearchResultGridControl1.Grid.CurrentCell == null) {
        return;
      }
      IOfferRow row = _service.GetOfferSelectionRow(offerSearchResultGridControl1.Grid.CurrentCell.RowIndex);
      if (row == null) {
        return;
      }
      decimal quant = row.OrderQuantaty;
      string caption = row.Document.PartnerName + ": " + row.NativeName;
      decimal newQuant;
      if (InputUtils.EditDecimal(quant, "Изменить количество?", caption, out newQuant)) {
        row.OrderQuantaty = newQuant;
        // The quantity is written onto the row object itself, so only that row is repainted rather
        // than reloading the grid.
        offerSearchResultGridControl1.Grid.InvalidateRow(offerSearchResultGridControl1.Grid.CurrentCell.RowIndex);
      }
    }

    private void tsbRemoveRows_Click(object sender, EventArgs e) {
      if (offerSearchResultGridControl1.Grid.RowCount == 0) {
        return;
      }
      if (offerSearchResultGridControl1.Grid.CurrentCell == null) {
        return;
      }
      IOfferRow row = _service.GetOfferSelectionRow(offerSearchResultGridControl1.Grid.CurrentCell.RowIndex);
      if (row == null) {
        return;
      }
      // When the selection is used for the order, the row stays in it with quantity 0; otherwise
      // it is removed from the selection.
      if (MessageBox.Show("Удалить " + row.NativeName + "?", Resources.strConfirmRequied, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
        if (_service.UseOffersSelectionForOrder) {
          row.OrderQuantaty = 0;
        } else {
          _service.RemoveRowFromSelection(row);
        }
      }
    }

    #endregion

    #region Component Designer generated code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The grid's own checking, export and column setup are turned off, so the toolbar provides
    /// column setup and export instead.
    /// </summary>
    private void InitializeComponent() {
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.tsbQuantChange = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
      this.tsbDeleteOrder = new System.Windows.Forms.ToolStripButton();
      this.tsbRemoveRows = new System.Windows.Forms.ToolStripButton();
      this.offerSearchResultGridControl1 = new PMLibWinForms.OfferSearchResultGridControl();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbQuantChange,
            this.tsbRemoveRows,
            this.toolStripSeparator1,
            this.toolStripButton1,
            this.toolStripButton2,
            this.toolStripSeparator2,
            this.tsbDeleteOrder});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(634, 25);
      this.toolStrip1.TabIndex = 0;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // tsbQuantChange
      // 
      this.tsbQuantChange.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbQuantChange.Image = global::PMLibWinForms.Properties.Resources.check;
      this.tsbQuantChange.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbQuantChange.Name = "tsbQuantChange";
      this.tsbQuantChange.Size = new System.Drawing.Size(23, 22);
      this.tsbQuantChange.Text = "Изменить количество";
      this.tsbQuantChange.Click += new System.EventHandler(this.tsbQuantChange_Click);
      // 
      // toolStripButton1
      // 
      this.toolStripButton1.Image = global::PMLibWinForms.Properties.Resources.preferences;
      this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton1.Name = "toolStripButton1";
      this.toolStripButton1.Size = new System.Drawing.Size(75, 22);
      this.toolStripButton1.Text = "Колонки";
      this.toolStripButton1.ToolTipText = "Настроить расположение и видимость колонок";
      this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
      // 
      // toolStripButton2
      // 
      this.toolStripButton2.Image = global::PMLibWinForms.Properties.Resources.excel_16;
      this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton2.Name = "toolStripButton2";
      this.toolStripButton2.Size = new System.Drawing.Size(84, 22);
      this.toolStripButton2.Text = "Выгрузить";
      this.toolStripButton2.ToolTipText = "Выгрузить таблицу в MS Excel";
      this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
      // 
      // tsbDeleteOrder
      // 
      this.tsbDeleteOrder.Image = global::PMLibWinForms.Properties.Resources.delete2;
      this.tsbDeleteOrder.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbDeleteOrder.Name = "tsbDeleteOrder";
      this.tsbDeleteOrder.Size = new System.Drawing.Size(130, 22);
      this.tsbDeleteOrder.Text = "Очистить выборку";
      this.tsbDeleteOrder.ToolTipText = "Удаляет ВСЕ записи из текущей выборки";
      this.tsbDeleteOrder.Click += new System.EventHandler(this.tsbDeleteOrder_Click);
      // 
      // tsbRemoveRows
      // 
      this.tsbRemoveRows.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbRemoveRows.Image = global::PMLibWinForms.Properties.Resources.delete;
      this.tsbRemoveRows.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbRemoveRows.Name = "tsbRemoveRows";
      this.tsbRemoveRows.Size = new System.Drawing.Size(23, 22);
      this.tsbRemoveRows.Text = "Удалить строку";
      this.tsbRemoveRows.ToolTipText = "Удалить строку из выборки";
      this.tsbRemoveRows.Click += new System.EventHandler(this.tsbRemoveRows_Click);
      // 
      // offerSearchResultGridControl1
      // 
      this.offerSearchResultGridControl1.CheckResultForOtherKeys = false;
      this.offerSearchResultGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.offerSearchResultGridControl1.EnableCheck = false;
      this.offerSearchResultGridControl1.EnableColumnsSetup = false;
      this.offerSearchResultGridControl1.EnableExport = false;
      this.offerSearchResultGridControl1.EnableQuickOrder = false;
      this.offerSearchResultGridControl1.EnableRowHeaders = false;
      this.offerSearchResultGridControl1.EnableState = false;
      this.offerSearchResultGridControl1.Location = new System.Drawing.Point(0, 25);
      this.offerSearchResultGridControl1.Name = "offerSearchResultGridControl1";
      this.offerSearchResultGridControl1.SettingID = 0;
      this.offerSearchResultGridControl1.Size = new System.Drawing.Size(634, 333);
      this.offerSearchResultGridControl1.TabIndex = 1;
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
      // 
      // OfferRowsSelectionView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.offerSearchResultGridControl1);
      this.Controls.Add(this.toolStrip1);
      this.Name = "OfferRowsSelectionView";
      this.Size = new System.Drawing.Size(634, 358);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
