/*
 * Shows the offer documents of an OfferService in a virtual-mode grid and drives what the user
 * does with them. SetAppManager must run first: it applies the configuration, resolves the service
 * by OfferServiceID, builds the columns from the service's document config and fills _docList,
 * whose indexes are the grid's row indexes. Cell values are fetched on demand from _docList, and
 * button clicks route to open, update and delete, which re-read the list when they succeed. The
 * load button walks the ticked documents, reads rows and rebuilds indexes as asked, then opens the
 * search screens and the order component. Column layout is stored per ConfigID through the app
 * manager's settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using GingerWinForms;

namespace PMLibWinForms
{
  /// <summary>
  /// Список загруженных предложений
  /// </summary>
  public partial class OffersGridJournal : UserControl, IVisualGingerElement
  {
    /// <summary>
    /// Список документов - предложений для поиска 
    /// </summary>
    private List<IOfferDocument> _docList = new List<IOfferDocument>();
    /// <summary>
    /// Set by SetAppManager or SetConfig; its ID is the key under which the column layout is
    /// stored.
    /// </summary>
    private ConfigGingerComponent _config;

    /// <summary>
    /// Host of the control, used for formatters, settings and error reports; Release sets it to
    /// null.
    /// </summary>
    private GingerAppManager _appManager;
    /// <summary>
    /// ССылка на сервис
    /// </summary>
    private OfferService _service;
    /// <summary>
    /// столбец чекбоксов отметки строк - официальных предложений для поиска
    /// </summary>
    private DataGridViewCheckBoxColumn _colSelect;
    /// <summary>
    /// Столбец количества загруженных в БД строк
    /// </summary>
    private DataGridViewTextBoxColumn _colTotalRows;
    /// <summary>
    /// столбец кнопки - открыть
    /// </summary>
    private DataGridViewButtonColumn _colOpen;
    /// <summary>
    /// столбец кнопки - обновить
    /// </summary>
    private DataGridViewButtonColumn _colUpdate;
    /// <summary>
    /// столбец кнопки - удалить
    /// </summary>
    private DataGridViewButtonColumn _colDelete;
    /// <summary>
    /// Список полей базы данных для отображения столбцов таблицы
    /// </summary>
    private ConfigDataFieldSet _fieldSet;
    /// <summary>
    /// Список форматировщиков для столбцов таблицы
    /// </summary>
    private Dictionary<string, IGingerFormatter> _dictFormatters = new Dictionary<string, IGingerFormatter>(StringComparer.CurrentCultureIgnoreCase);

    public OffersGridJournal()
    {
      InitializeComponent();
      // Styling comes after InitializeComponent, because the grid must exist first.
      GridUtils.StyleGingerGridDefault(gingerDataGridView1);
    }
    /// <summary>
    /// ID связанного предложения (ConfServiceDataController)
    /// </summary>
    [Configurable]
    public int OfferServiceID { get; set; }
    /// <summary>
    /// ID связанного визуального элемента с отображением документа (OrderManager)
    /// </summary>
    [Configurable]
    public int OrderManagerViewComponentID { get; set; }
    /// <summary>
    /// ID конфигурационной сущности - не путать с сервисом
    /// </summary>
    public int ConfigID 
    {
      get { return GetConfigID(); } 
    }
    /// <summary>
    /// Сервис предложения
    /// </summary>
    public OfferService Service
    {
      get        { return _service;       }
      // The setter refills the document list only for a non-null service; assigning null leaves
      // the current rows in place.
      set        { SetService(value);     }
    }
    public GingerAppManager AppManager
    {
      get        { return _appManager;       }
    }
    /// <summary>
    /// Returns 0 until a configuration is set, so any settings built before then use key 0.
    /// </summary>
    private int GetConfigID()
    {
      if (_config == null)
        return 0;
      return _config.ID;
    }
    public bool Closeable 
    { 
      get { return true; } 
    }
    public string Caption 
    {
      get {  return Properties.Resources.strOffersList; }
    }
    /// <summary>
    /// Очищает и заново заполняет список документов - предложений для поиска из базы
    /// </summary>
    private void ResetList()
    {
      _docList.Clear();
      if (_service == null)
        return;
      _docList.AddRange(_service.OfferDocuments.ToArray());
      // In virtual mode the grid holds no data; RowCount tells it how many row indexes to request
      // through CellValueNeeded, one per entry of _docList.
      gingerDataGridView1.RowCount = _docList.Count;
    }

    /// <summary>
    /// Создает столбец Grid - кнопка
    /// </summary>
    /// <param name="btnText"></param>
    /// <param name="width"></param>
    /// <returns></returns>
    private DataGridViewButtonColumn AddButtonColumn(string btnText, int width)
    {
      DataGridViewButtonColumn columnOpenOffer = new DataGridViewButtonColumn();
      columnOpenOffer.Text = btnText;
      columnOpenOffer.Width = width;
      columnOpenOffer.Resizable = DataGridViewTriState.False;
      columnOpenOffer.ReadOnly = false;
      // Every row shows the column's Text as its caption, so CellValueNeeded never has to supply
      // values for button columns.
      columnOpenOffer.UseColumnTextForButtonValue = true;
      gingerDataGridView1.Columns.Add(columnOpenOffer);
      return columnOpenOffer;
    }
    /// <summary>
    /// Обновляет столбцы таблицы
    /// </summary>
    private void ResetColumns()
    {
      // Formatters and columns are rebuilt together. Clearing the columns also drops the service
      // columns, which are added again at the end.
      _dictFormatters.Clear();
      gingerDataGridView1.Columns.Clear();
      ConfigDocument cfg = Service.GetOfferDocumentConfig();
      _fieldSet = cfg.ConfigFieldSet;
      // Collects the visible column names under ConfigID, so the stored layout for this
      // configuration can be matched to them.
      SettingFieldsSet srv = new SettingFieldsSet(ConfigID);
      for (int j = 0; j < _fieldSet.Count; ++j)
        if (_fieldSet[j].Visible)
        {
          GridUtils.AddColumn(gingerDataGridView1, _fieldSet[j]);
          // Only fields tied to a config entity get a formatter, and only when the app manager
          // returns one. The key is the ColumnName, and because the dictionary ignores case, two
          // names that differ only in case would make Add throw.
          if (_fieldSet[j].ConfigEntityID > 0)
          {
            IGingerFormatter formatter = _appManager.GetEntityFormatter(_fieldSet[j].ConfigEntityID);
            if (formatter != null)
              _dictFormatters.Add(_fieldSet[j].ColumnName, formatter);
          }
          srv.Add(_fieldSet[j].ColumnName);
        }
      // Stored widths and order are loaded into srv and then applied. This runs before the service
      // columns exist, so those columns keep the fixed widths set below.
      _appManager.Settings.SettingFieldsRestore(srv);
      GridUtils.ColumnsLayoutRestore(gingerDataGridView1, srv);

      //И последние - служебные - Выбор для работы + количество загруженных строк
      _colSelect = GridUtils.AddCheckBoxColumn(gingerDataGridView1, string.Empty, string.Empty);
      _colSelect.Width = 30;
      _colSelect.Resizable = DataGridViewTriState.False;
      _colSelect.ReadOnly = true;
      _colSelect.DisplayIndex = 0;

      _colTotalRows = new DataGridViewTextBoxColumn();
      _colTotalRows.Width = 75;
      _colTotalRows.ReadOnly = true;
      // The custom format groups digits in threes with spaces, so 1234567 shows as 1 234 567; with
      // only # placeholders a count of 0 shows no digits.
      _colTotalRows.DefaultCellStyle.Format = "### ### ###";
      _colTotalRows.HeaderText = "Загружено записей";
      gingerDataGridView1.Columns.AddRange(new[] {_colTotalRows});

      // Kept in fields because click handling compares column objects, not indexes.
      _colOpen = AddButtonColumn(Properties.Resources.strOpen, 75);
      _colUpdate = AddButtonColumn(Properties.Resources.strUpdate, 75);
      _colDelete = AddButtonColumn(Properties.Resources.strDelete, 75);
    }
    private void SetService(OfferService value)
    {
      _service = value;
      if (_service == null)
        return;
      ResetList();
    }

    /// <summary>
    /// Закрывает использование
    /// </summary>
    public void Release()
    {
      // The layout is saved before the references are cleared, because saving goes through
      // _appManager.
      SettingFieldsSet srv = new SettingFieldsSet(ConfigID);
      GridUtils.ColumnsLayoutSave(gingerDataGridView1, srv);
      _appManager.Settings.SettingFieldsStore(srv);

      _docList.Clear();
      _dictFormatters.Clear();
      _service = null;
      _appManager = null;
    }

    /// <summary>
    /// Попросить создать и сохранить документ - предложение
    /// </summary>
    private void tsbAddOffer_Click(object sender, EventArgs e)
    {
      // Three steps must succeed in order: the create dialog returns a document, its source file
      // is saved, then its title is saved. Only then is the list re-read, so a failure at any step
      // leaves the grid as it was.
      using (OpenFileDialog dlg = new OpenFileDialog())
      {
        dlg.Filter = Service.SourceFileFilter;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          IOfferDocument newDoc = Service.VisualManager.ShowCreateOfferDialog(dlg.FileName,null);
          if (newDoc == null)
            return;
          if (Service.SaveDocumentSource(newDoc, dlg.FileName))
          {
            if (Service.SaveNewDocumentTitle(newDoc))
              ResetList();
          }
        }
      }
    }

    private void SaveColumnsLayout()
    {
      SettingFieldsSet srv = new SettingFieldsSet(ConfigID);
      GridUtils.ColumnsLayoutSave(gingerDataGridView1, srv);
      // Goes through the service's AppManager rather than _appManager, so it needs a service to be
      // set.
      _service.AppManager.Settings.SettingFieldsStore(srv);
    }
    public void SetConfig(ConfigItem configItem)
    {
      // The cast throws InvalidCastException when configItem is not a ConfigGingerComponent,
      // whereas SetAppManager reports that case and returns.
      _config = (ConfigGingerComponent)configItem;
      _config.GetExtendedConfigProperties().Apply(this);
    }
    /// <summary>
    /// Вызывается после создания экземпляра.
    /// </summary>
    /// <param name="value">управление приложением</param>
    /// <param name="config">конфигурационная сущность</param>
    /// <returns></returns>
    public bool SetAppManager(GingerAppManager value, ConfigItem config)
    {
      // A null manager returns false and changes nothing. A wrong config type is reported and also
      // returns false, but _appManager stays set.
      if (value == null)
        return false;
      _appManager = value;
      if (config is ConfigGingerComponent)
      {
        _config = (ConfigGingerComponent)config;
        // The extended properties are applied to this control before OfferServiceID is read below.
        _config.GetExtendedConfigProperties().Apply(this);
      }
      else
      {
        _appManager.SendConfigurationError(this, config);
        return false;
      }
      // The as-cast gives null when the ID resolves to a service of another type.
      SetService(_appManager.GetService(OfferServiceID) as OfferService);
      if (_service == null)
      {
        _appManager.SendConfigurationError(this, config);
        return false;
      }
      // Columns are built before the list sets RowCount, so rows are requested against the final
      // column set.
      ResetColumns();
      ResetList();
      return true;
    }
    public string GetDisplayName()
    {
        return _config.DisplayName;
    }
    public string GetDescription()
    {
        return _config.Description;
    }
    private void gingerDataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
    {
      // Every width change, including each one made by the user, stores the whole layout at once.
      SaveColumnsLayout();
    }
    private void gingerDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
      // Virtual mode may ask for any row index; indexes outside _docList get no value.
      if (e.RowIndex < 0 || e.RowIndex >= _docList.Count)
        return;
      DataGridViewColumn col = gingerDataGridView1.Columns[e.ColumnIndex];
      // Service columns are matched by reference. The tick shows the inverse of Disabled, so a
      // document whose Disabled is false appears ticked.
      if (col.Equals(_colSelect))
      {
        e.Value = !_docList[e.RowIndex].Disabled;
        return;
      }
      if (col.Equals(_colTotalRows))
      {
        e.Value = _docList[e.RowIndex].Rows.Count;
        return;
      }
      // The remaining field columns are read by DataPropertyName. Button columns have none and
      // show their column text.
      if (!string.IsNullOrEmpty(col.DataPropertyName))
      {
        e.Value = _docList[e.RowIndex].ValuesController.GetValue(col.DataPropertyName);
      }
    }
    private void gingerDataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      if (e.RowIndex < 0 || e.RowIndex >= _docList.Count)
        return;
      string fieldName = gingerDataGridView1.Columns[e.ColumnIndex].DataPropertyName;
      if (String.IsNullOrEmpty(fieldName))
        return;
      // Runs after the value is supplied and replaces it with the formatter's display value. Only
      // columns whose DataPropertyName matches a registered ColumnName are changed.
      if (_dictFormatters.ContainsKey(fieldName))
      {
        e.Value = _dictFormatters[fieldName].GetDisplayValue(e.Value);
      }
    }
    private void gingerDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex < 0 || e.RowIndex >= _docList.Count)
        return;
      // Clicks on the row header area carry a negative column index and are ignored.
      if (e.ColumnIndex < 0)
        return;
      if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colOpen))
      {
        OpenOffer(_docList[e.RowIndex]);
        return;
      }
      if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colDelete))
      {
        DeleteOffer(_docList[e.RowIndex]);
        return;
      }
      if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colUpdate))
      {
        UpdateOffer(_docList[e.RowIndex]);
        return;
      }
      if (gingerDataGridView1.Columns[e.ColumnIndex].Equals(_colSelect))
      {
        // The toggle changes the document itself. InvalidateRow makes CellValueNeeded read it
        // again, and the load loop uses the same flag; nothing is saved here.
        _docList[e.RowIndex].Disabled = !_docList[e.RowIndex].Disabled;
        gingerDataGridView1.InvalidateRow(e.RowIndex);
        return;
      }
    }
    private void OpenOffer(IOfferDocument doc)
    {
      // A document with rows in memory opens at once. Otherwise its rows are read first and the
      // result decides what happens; a false return from TryReadDocumentRows ends quietly.
      if (doc.Rows.Count == 0)
      {
        OfferLoadResult result;
        if (!Service.TryReadDocumentRows(doc, out result))
        {
          return;
        }
        if (result == OfferLoadResult.Succes)
        {
          Service.ShowOfferDocument(doc);
          return;
        }
        // With no usable source template, the user is sent through UpdateOffer to choose a new
        // source file.
        if (result == OfferLoadResult.UnavaliableTemplate || result == OfferLoadResult.NoTemplate)
        {
          MessageBox.Show("Не указан или отсутствует файл - источник записей.", Service.GetDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          UpdateOffer(doc);
          return;
        }
        if (result == OfferLoadResult.NoFile)
        {
          // The document opens only if the reload returns Succes; otherwise nothing more is shown.
          if (MessageBox.Show("Нет файла с предложением. Попытаться загрузить из источника данных?", Service.GetDisplayName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            if (Service.LoadSourceInDocumentRows(doc, false) == OfferLoadResult.Succes)
            {
              Service.ShowOfferDocument(doc);
              return;
            }
        }
        if (result == OfferLoadResult.DifferentTemplate)
        {
          MessageBox.Show("Разметка столбцов не соответствует источнику записей", Service.GetDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          // ChangeMapping reuses the stored source file, so the mapping can be redone without
          // picking a file.
          if (ChangeMapping(doc))
          {
            Service.ShowOfferDocument(doc);
            return;
          }
        }
      }
      else
        Service.ShowOfferDocument(doc);
    }
    /// <summary>
    /// Пользователя запрашивает имя документа и обновляет предложение
    /// </summary>
    /// <param name="doc"></param>
    private void UpdateOffer(IOfferDocument doc)
    {
      using (OpenFileDialog dlg = new OpenFileDialog())
      {
        dlg.Filter = Service.SourceFileFilter;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          if (!Service.VisualManager.ShowUpdateOfferRowsDialog(doc, dlg.FileName))
            return;
          if (Service.SaveDocumentSource(doc, dlg.FileName))
          {
            // The date is stamped only after the source is saved, and before the title is saved.
            doc.DocumentDate = DateTime.Now;
            if (Service.SaveDocumentTitle(doc))
              ResetList();
          }
        }
      }
    }
    private bool ChangeMapping(IOfferDocument doc)
    {
      // With no stored source file on disk there is nothing to remap, so OpenOffer shows nothing.
      if (!System.IO.File.Exists(doc.SourceFileName))
        return false;
      if (!Service.VisualManager.ShowUpdateOfferRowsDialog(doc, doc.SourceFileName))
        return false;
      if (Service.SaveDocumentSource(doc, doc.SourceFileName))
      {
		// Returns true once the source is saved, whatever the title save returns.
		Service.SaveDocumentTitle(doc);
		return true;
      }
      return false;
    }
    /// <summary>
    /// Пользователя запрашивает эффект от удаления предложения и его удаляет
    /// </summary>
    /// <param name="doc"></param>
    private void DeleteOffer(IOfferDocument doc)
    {
      // The service asks for confirmation and deletes; the list is re-read only when it reports
      // true.
      if (Service.DeleteDocumentDialog(doc))
      {
        ResetList();
      }
    }
    private void LoadSelectedOffersAndStartSearch()
    {
      // Progress is sized by all documents, but a step, with i as its position, is sent only for
      // documents read from source in this pass.
      _service.AppManager.SendProgressStart("Загрузка", _docList.Count, false);
      try
      {
        for (int i = 0; i < _docList.Count; ++i)
          if (!_docList[i].Disabled)
          {
            // Documents whose rows are already loaded are only re-indexed, and only when word search
            // is on and either index is missing.
            if (_docList[i].Rows.Count > 0)
            {
              if (checkBoxEnableIndexes.Checked)
                if (!_docList[i].IndexArticul.IndexCreated || !_docList[i].IndexLexem.IndexCreated)
                {
                  _service.AppManager.WaitBegin("Восстановление индексов " + _docList[i].PartnerName);
                  try
                  {
                    _docList[i].ResetIndex();
                  }
                  finally
                  {
                    _service.AppManager.WaitEnd();
                  }
                }
            }
            else
            {
              _service.AppManager.WaitBegin("Загрузка " + _docList[i].PartnerName);
              try
              {
                OfferLoadResult result;
                // A failed read is skipped without a message; the row is still repainted so its
                // loaded-rows count updates.
                if (Service.TryReadDocumentRows(_docList[i], out result))
                {
                  if (checkBoxEnableIndexes.Checked)
                  {
                    _docList[i].ResetIndex();
                  }
                }
              }
              finally
              {
                _service.AppManager.WaitEnd();
              }
              gingerDataGridView1.InvalidateRow(i);
              _service.AppManager.SendProgressStep(i);

            }
          }
      }
      finally
      {
        _service.AppManager.SendProgressEnd();
      }
      // Word search opens only with indexes enabled, while articul search always opens.
      if (checkBoxEnableIndexes.Checked)
        _service.ShowSearch();
      _service.ShowArticulSearch();
      // 0 means no order component is configured. An existing one is activated, and if that fails
      // it is shown embedded.
      if (OrderManagerViewComponentID != 0)
      {
        if (!_service.AppManager.VisualComponentActivate(OrderManagerViewComponentID, VisualElementLocation.Embedded))
        {
          _service.AppManager.ShowVisualComponent(OrderManagerViewComponentID, VisualElementLocation.Embedded);
        }
      }
    }
    private void btnLoadOffers_Click(object sender, EventArgs e)
    {
      // The finally block restores the cursor even on failure. Any exception stops the loop at
      // that document and is reported as an error message.
      Cursor = Cursors.WaitCursor;
      try
      {
        LoadSelectedOffersAndStartSearch();
      }
      catch (Exception exc)
      {
        Service.AppManager.SendMessage(exc.Message, GetDisplayName(), MessageLevel.Error);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    private void tsbClearLocalCashe_Click(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      Service.ClearLocalCashe();
      Cursor = Cursors.Default;
    }

    private void tsbParserSetup_Click(object sender, EventArgs e)
    {
    }

  }
}
