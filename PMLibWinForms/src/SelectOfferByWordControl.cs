/*
 * Turns a product name into a set of word rules, asks the offer service for the price rows that
 * match the selected words and not the excepted ones, and shows them in a virtual list sorted by
 * price. Every change to the rules funnels into ResetByWordInfos, which rebuilds the row list and
 * refreshes the view. Changes can come from the word strip, the rule grid, an added condition or
 * exception, or a restore. The Service property must be set before a search name is given, because
 * splitting, word production and searching all go through it. A side panel hosts one tool at a
 * time, and the host learns of the user's choice through the Selected, Canceled and Skipped events
 * unless DisableDialogEvents is on.
 */
#region Usings
using GingerCore;
using GingerWinForms;
using RaltaTec;
using RaltaTec.ZenlaToCore;
using PMLibWinForms.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
#endregion

namespace PMLibWinForms
{
  /// <summary>
  /// Представление для выбора правильного наименования товара из списка
  /// </summary>
  public class SelectOfferByWordControl : UserControl, IFocusingControl
  {
    /// <summary>
    /// Settings key, stored under the service's ConfigID, that remembers whether the key-word check
    /// toggle was on.
    /// </summary>
    const string CHECK_RESULT_KEY = "CheckResultOfferSelection"; // for settings key
    /// <summary>
    /// Settings key for the stored array of supplier IDs whose rows are drawn in bold.
    /// </summary>
    const string SELECTED_PARTNERS_KEY = "SelectedPartnersInSelectOffersByWord";

    /// <summary>
    /// Marked supplier IDs. They are loaded in SetService, edited in the supplier checklist and
    /// consulted each time a row is drawn.
    /// </summary>
    private HashSet<int> _selectedPartnersIDList = new HashSet<int>();

    private IOfferService _service;
    /// <summary>
    /// Word rules built from the search name plus any added conditions and exceptions. Its
    /// selection, content and collection events all rerun the search.
    /// </summary>
    private WordInfoCollectionEx _wordInfoCollection = new WordInfoCollectionEx();
    /// <summary>
    /// Word rules parsed from one result row's name for the result rule grid. A content change here
    /// also reruns the main search.
    /// </summary>
    private WordInfoCollectionEx _resultRowWordInfoCollection = new WordInfoCollectionEx();
    /// <summary>
    /// Current result rows. The virtual list reads them by index, so ResetView must follow any
    /// change to their count.
    /// </summary>
    private List<IOfferRow> _list = new List<IOfferRow>();
    /// <summary>
    /// Row captured when Selected is raised and returned later by GetSelectedRow.
    /// </summary>
    private IOfferRow _selectedRow;
    /// <summary>
    /// Name last passed to SetSearchName. Restore and Backspace rebuild the search from it.
    /// </summary>
    private string _originalName;
    /// <summary>
    /// Set only when the service is an OfferServiceDB. It enables the per-row key-word marker and
    /// turns the check back on when a search is restored.
    /// </summary>
    private bool _checkPreview;
    private bool _disableDialogEvents;
    private System.Drawing.Font _boldFont;

    private IContainer components;
    private Panel panel1;
    private SplitContainer splitContainer1;
    private NameByWordsViewControl nameByWordsViewControl1;
    private ListView listView1;
    private ToolStripButton tsbShowWordInfoAdvanced;
    private Button button3;
    private Button button2;
    private Button button1;
    private ToolStripButton tsbCheckResults;
    private ImageList imageList1;
    private ToolStripButton toolStripButton1;
    private ToolStripButton toolStripButton2;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem addExceptionToolStripMenuItem;
    private ToolStripMenuItem addSelectionToolStripMenuItem;
    private ToolStripButton toolStripButton3;
    private ToolStripMenuItem restoreSearchToolStripMenuItem;
    private ToolStripMenuItem mnuSelect;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripButton tsbEditWordInfoFormat;
    private Panel panel2;
    private Button button4;
    private Label lblToolCaption;
    private Panel pnlControlHoler;
    private ToolStripSeparator toolStripMenuItem2;
    private ToolStripMenuItem viewResultRuleToolStripMenuItem;
    private ToolStripMenuItem addCombinationToolStripMenuItem;
    private ToolStripButton tsbAddCombination;
    protected ToolStrip toolStrip1;
    protected Panel panelBottom;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripButton tsbSelectedPartnersEdit;

    /// <summary>
    /// Дает понять контролу, что он вызван в диалоге, нужно генерить события о шелчках на кнопкии
    /// </summary>
    /// <param name="value"></param>
    private void SetDisableDialogEvents(bool value)
    {
      // Hiding the three bottom buttons goes with the Raise methods returning early, so no choice
      // is signalled from this control while the flag is set.
      _disableDialogEvents = value;
      button1.Visible = !_disableDialogEvents;
      button2.Visible = !_disableDialogEvents;
      button3.Visible = !_disableDialogEvents;
    }

    /// <summary>
    /// Сигнализируем событие выбора
    /// </summary>
    protected virtual void RaiseSelectEvent()
    {
      if (DisableDialogEvents)
      {
        return;
      }

      if (listView1.SelectedIndices.Count == 0)// если список пуст
      {
        return;
      }
      // определяем строчку с ценами для выбора
      _selectedRow = _list[listView1.SelectedIndices[0]];
      Selected?.Invoke(this, new EventArgs());
    }
    /// <summary>
    /// Сигнализируем событие прерывания без выбора
    /// </summary>
    protected virtual void RaiseCancelEvent()
    {
      if (DisableDialogEvents)
      {
        return;
      }
      Canceled?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Сигнализируем событие пропуска выбора
    /// </summary>
    protected virtual void RaiseSkippedEvent()
    {
      if (DisableDialogEvents)
      {
        return;
      }
      Skipped?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Unlike RaiseSelectEvent, this reads the current selection without storing it in
    /// _selectedRow, and returns null when nothing is selected.
    /// </summary>
    protected IOfferRow GetSelectedOffer()
    {
      if (listView1.SelectedIndices.Count == 0)
        return null;
      return _list[listView1.SelectedIndices[0]];
    }
    /// <summary>
    /// Если какой-либо контроль хочет добавить что-то своё
    /// </summary>
    protected virtual void ExtraInit()
    {
    }
    /// <summary>
    /// In virtual mode the list holds no items itself. Setting the size and invalidating makes it
    /// ask for rows again through listView1_RetrieveVirtualItem.
    /// </summary>
    private void ResetView()
    {
      listView1.VirtualListSize = _list.Count;
      listView1.Invalidate();
    }
    /// <summary>
    /// Показываем или скрываем детальную информацию по словам
    /// </summary>
    /// <param name="value"></param>
    private void SetDetailWordInfoView(bool value)
    {
      tsbShowWordInfoAdvanced.Checked = value;
      // The side panel is shown exactly when the toggle is checked.
      splitContainer1.Panel2Collapsed = !tsbShowWordInfoAdvanced.Checked;
    }
    /// <summary>
    /// Получить значение детального отображения информации по словам (да или суть нет)
    /// </summary>
    /// <returns></returns>
    private bool GetDetailWordInfoView()
    {
      return tsbShowWordInfoAdvanced.Checked;
    }
    /// <summary>
    /// Получить список подсказок слов
    /// </summary>
    /// <returns></returns>
    private string[] GetSuggestLexems()
    {
      // The set ignores case, so words that differ only by letter case count once. For example, if
      // two names split into {Bolt, M6} and {bolt, M8}, the result holds three words.
      HashSet<string> h = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
      for (int i = 0; i < _list.Count; i++)
      {
        string[] arr = Service.GetDefaultParser().Split(_list[i].NativeName, false);
        foreach (string s in arr)
        {
          h.Add(s);
        }
      }
      // The array follows the set's enumeration order, not the order of the rows.
      return h.ToArray();
    }

    private void RestoreSearch()
    {
      // Only for a DB-backed service is the key-word check switched back on before the search is
      // rebuilt. Otherwise the toggle keeps its state.
      if (_checkPreview)
      {
        tsbCheckResults.Checked = true;
      }
      SetSearchName(_originalName);
    }

    private void SetService(IOfferService value)
    {
      // The columns and list modes are reset first, so a null service leaves an empty virtual list
      // with no columns.
      listView1.Columns.Clear();
      listView1.View = View.Details;
      listView1.FullRowSelect = true;
      listView1.MultiSelect = false;
      listView1.VirtualMode = true;
      _service = value;
      if (_service == null)
      {
        return;
      }
      listView1.Columns.Add("Товар");
      listView1.Columns.Add("Цена");
      listView1.Columns.Add("Прайс");
      listView1.Columns.Add("Поставщик");
      listView1.Columns.Add("Дата");
      // Only for an OfferServiceDB, or a type derived from it, is the key-word check optional. So only
      // then is the toggle user-controlled and restored from settings; for other services it is
      // shown checked and locked.
      if (ReflectionUtils.IsTypeOrSubClass(_service.GetType(), typeof(OfferServiceDB)))
      {
        tsbCheckResults.Checked = _service.AppManager.Settings.ReadBooleanProperty(_service.ConfigID, CHECK_RESULT_KEY, false);
        tsbCheckResults.Enabled = true;
        _checkPreview = true;
      }
      else
      {
        tsbCheckResults.Checked = true;
        tsbCheckResults.Enabled = false;
      }
      // Word styling is restored from the service's serialized format, and Pg_Disposed writes it
      // back.
      nameByWordsViewControl1.Styler.FromSerializeString(Service.WordInfoFormat);
      // Stored supplier marks replace any marks kept from a previously set service.
      int[] pl = _service.AppManager.Settings.ReadIntegerArray(_service.ConfigID, SELECTED_PARTNERS_KEY, 0);
      _selectedPartnersIDList.Clear();
      foreach (int item in pl)
      {
        _selectedPartnersIDList.Add(item);
      }
    }
    /// <summary>
    /// Редактируем информацию для выбранного слова
    /// </summary>
    /// <param name="info"></param>
    /// <returns>Признак изменения</returns>
    private bool EditWordInfo(WordInfo info)
    {
      if (info == null)
      {
        return false;
      }

      // On a confirmed dialog, the word is switched into the search through the evented setter and
      // the strip buttons are redrawn. The method returns false for null or a cancelled dialog.
      if (Service.EditWordInfoDialog(info))
      {
        if (!info.Selected)
        {
          info.SetSelectedWithEvent(true);
        }
        nameByWordsViewControl1.ResetButtonsState();
        return true;
      }
      return false;
    }

    private void ClearControlRight()
    {
      // Disposing a hosted tool runs its own Disposed handlers; for example, closing the settings
      // grid triggers Pg_Disposed.
      foreach (object c in pnlControlHoler.Controls)
      {
        ((Control)c).Dispose();
      }
      if (!splitContainer1.Panel2Collapsed)
      {
        splitContainer1.Panel2Collapsed = true;
      }
    }

    private void PlaceControlRight(Control c, string caption)
    {
      // Only one tool is hosted at a time. The previous one is disposed before the new one is
      // added, and the panel opens if it was collapsed.
      ClearControlRight();
      c.Dock = DockStyle.Fill;
      pnlControlHoler.Controls.Add(c);
      lblToolCaption.Text = caption;
      if (splitContainer1.Panel2Collapsed)
      {
        splitContainer1.Panel2Collapsed = false;
      }
    }


    /// <summary>
    ///  просмотр правил поиска в таблице
    /// </summary>
    private void ViewWordInfoSetInGrid()
    {
      WordInfoSetGridControl grid = new WordInfoSetGridControl();
      // Passing false here and true for the result grid selects the column set. Only this grid
      // gets a save handler.
      grid.ResetWordInfoColumns(false);
      grid.WordInfos = _wordInfoCollection;
      grid.EditWordInfo += InfoSetGrid_EditWordInfo;
      grid.SaveWordInfo += InfoSetGrid_SaveWordInfo;
      PlaceControlRight(grid, "Правила поиска");
    }


    private void ViewWordInfoSetGridResult()
    {
      // если активно уже есть состояние  просмтра правил результата в таблице, то простое не сделать его повторно
      if (!splitContainer1.Panel2Collapsed && pnlControlHoler.Controls.Count == 1 && pnlControlHoler.Controls[0] is WordInfoSetGridControl && ((WordInfoSetGridControl)pnlControlHoler.Controls[0]).WordInfos.Equals(_resultRowWordInfoCollection))
        return;
      WordInfoSetGridControl g = new WordInfoSetGridControl();
      g.ResetWordInfoColumns(true);
      // Here the control is placed before WordInfos is assigned. No save handler is attached, so
      // edits go only through EditWordInfo.
      PlaceControlRight(g, "Правила результата");
      g.WordInfos = _resultRowWordInfoCollection;
      g.EditWordInfo += InfoSetGrid_EditWordInfo;
    }

    private void InfoSetGrid_SaveWordInfo(object sender, WordInfoEventArgs e)
    {
      // The edited rule is persisted through the service and the word buttons are redrawn; the
      // search itself is not rerun here.
      Service.SaveWordInfo(e.Info);
      nameByWordsViewControl1.ResetButtonsState();
    }

    private void InfoSetGrid_EditWordInfo(object sender, WordInfoEventArgs e)
    {
      // The result of EditWordInfo is dropped, so the grid is not told whether anything changed.
      EditWordInfo(e.Info);
    }

    private void ViewSearchSettings()
    {
      PropertyGrid pg = new PropertyGrid();
      // The property grid edits the styler object in place. The change is written back and the
      // search rerun only when the grid is disposed.
      pg.SelectedObject = nameByWordsViewControl1.Styler;
      pg.Dock = DockStyle.Fill;
      PlaceControlRight(pg, "Настройка поиска");
      pg.Disposed += Pg_Disposed;
    }

    private void ViewSelectedPartners()
    {
      CheckedListBox clb = new CheckedListBox();
      // One entry is made per offer document, so a supplier with several documents is listed
      // several times.
      List<PartnerWrapper> list = new List<PartnerWrapper>();
      foreach (IOfferDocument od in _service.OfferDocuments)
      {
        PartnerWrapper pw = new PartnerWrapper(od.GetPartnerID(), od.PartnerName);
        list.Add(pw);
      }
      // Entries are sorted by name through PartnerWrapper.CompareTo. Each check state comes from
      // the stored IDs.
      list.Sort();
      for (int i = 0; i < list.Count; i++)
      {
        clb.Items.Add(list[i], _selectedPartnersIDList.Contains(list[i].PartnerID));
      }
      clb.Dock = DockStyle.Fill;
      PlaceControlRight(clb, "Выбранные поставщики");
      // The handler is attached after the list is filled, so setting the initial check states
      // cannot reach it.
      clb.ItemCheck += Clb_ItemCheck;
    }

    private void Clb_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      var clb = sender as CheckedListBox;
      if (clb == null)
      {
        return;
      }
      var partner = clb.Items[e.Index] as PartnerWrapper;
      if (partner == null)
      {
        return;
      }
      // ItemCheck fires before the box changes, so the new state comes from e.NewValue rather than
      // from the control.
      if (e.NewValue == CheckState.Checked)
      {
        _selectedPartnersIDList.Add(partner.PartnerID);
      }
      else
      {
        if (_selectedPartnersIDList.Contains(partner.PartnerID))
        {
          _selectedPartnersIDList.Remove(partner.PartnerID);
        }
      }
      // Every toggle saves the whole set at once. Invalidating redraws the rows so the bold marks
      // follow.
      _service.AppManager.Settings.SaveIntegerArray(_service.ConfigID, SELECTED_PARTNERS_KEY, _selectedPartnersIDList.ToArray());
      listView1.Invalidate();
    }


    private void Pg_Disposed(object sender, EventArgs e)
    {
      // This runs when the settings grid is closed or replaced. The edited style is serialized
      // back into the service, the search reruns, and the service's user properties are saved.
      Service.WordInfoFormat = nameByWordsViewControl1.Styler.ToSerializeString();
      ResetByWordInfos();
      Service.AppManager.Settings.SaveUserProperties(Service.ConfigID, Service);
    }
    public SelectOfferByWordControl()
    {
      InitializeComponent();
      // The side panel starts hidden until a tool is placed in it.
      splitContainer1.Panel2Collapsed = true;
      // The order of images gives the indices used when drawing rows: 0 grey, 1 blue, 2 yellow.
      imageList1.Images.Add(Resources.star_grey);
      imageList1.Images.Add(Resources.star_blue);
      imageList1.Images.Add(Resources.star_yellow);

      // All three change events of the search rules rerun the search. For the result rules only
      // content changes do.
      _wordInfoCollection.SelectionChanged += WordInfoCollection_SelectionChanged;
      _wordInfoCollection.ContentChanged += WordInfoCollection_ContentChanged;
      _wordInfoCollection.CollectionChanged += WordInfoCollection_CollectionChanged;

      _resultRowWordInfoCollection.ContentChanged += ResultRowWordInfoCollection_ContentChanged;

      // This is called last, so an overriding class works on a fully built control.
      ExtraInit();
    }

    private void ResultRowWordInfoCollection_CollectionChanged(object sender, EventArgs e)
    {
    }

    private void ResultRowWordInfoCollection_ContentChanged(object sender, WordInfoEventArgs e)
    {
      ResetByWordInfos();
    }

    private void WordInfoCollection_CollectionChanged(object sender, EventArgs e)
    {
      ResetByWordInfos();
    }

    private void WordInfoCollection_ContentChanged(object sender, WordInfoEventArgs e)
    {
      ResetByWordInfos();
    }

    private void WordInfoCollection_SelectionChanged(object sender, WordInfoEventArgs e)
    {
      ResetByWordInfos();
    }

    #region Properties

    public IOfferService Service
    {
      get
      {
        return _service;
      }
      set
      {
        // Setting the service rebuilds the columns and reloads the stored toggle, format and
        // supplier marks.
        SetService(value);
      }
    }

    public bool WordInfoDetailView
    {
      get
      {
        return GetDetailWordInfoView();
      }
      set
      {
        SetDetailWordInfoView(value);
      }
    }

    #endregion
    /// <summary>
    /// Дает понять контролу, что он вызван в диалоге, нужно генерить события о шелчках на кнопкии
    /// </summary>
    public bool DisableDialogEvents
    {
      get
      {
        return _disableDialogEvents;
      }
      set
      {
        SetDisableDialogEvents(value);
      }
    }


    /// <summary>
    /// Asks the service for rows matching the selected words minus the excepted ones. It may drop
    /// rows that fail the key-word check, then sorts by price and refreshes the list.
    /// </summary>
    public void ResetByWordInfos()
    {
      if (!nameByWordsViewControl1.Visible)
      {
        nameByWordsViewControl1.Visible = true;
      }
      nameByWordsViewControl1.ResetButtonsState();
      _list.Clear();
      _list.AddRange(Service.SelectOffersRows(_wordInfoCollection.ToSelectionArray(),
                                              _wordInfoCollection.ToExceptionArray()).ToArray());
      if (tsbCheckResults.Checked)
      {
        // The check runs only when the limit is positive and the row count does not exceed it;
        // otherwise the toggle is switched off without being saved. For example, with a limit of
        // 200, 150 rows are checked, while 350 rows switch the check off and all stay shown.
        if (_list.Count <= Service.LimitCheckResults && Service.LimitCheckResults > 0)
        {
          // Walking backwards keeps RemoveAt from shifting rows not yet visited.
          for (int i = _list.Count - 1; i >= 0; i--)
          {
            if (((OfferServiceBase)Service).HasOuterRequiedLexem(_list[i], _wordInfoCollection))
            {
              _list.RemoveAt(i);
            }
          }
        }
        else
        {
          tsbCheckResults.Checked = false;
        }
      }
      OfferServiceBase.SortOfferRowsByPrice(_list);
      ResetView();
    }

    public void FocusToList()
    {
      listView1.Focus();
      // Index 0 is selected only when there are rows, since an empty virtual list has no item to
      // select.
      if (listView1.VirtualListSize > 0)
      {
        listView1.SelectedIndices.Add(0);
      }
    }




    public int[] GetColumnsWidth()
    {
      // Before a service is set the list has no columns, so the result is an empty array.
      int[] widths = new int[listView1.Columns.Count];
      for (int i = 0; i < listView1.Columns.Count; i++)
      {
        widths[i] = listView1.Columns[i].Width;
      }
      return widths;
    }

    public void SetColumnsWidth(int[] widths)
    {
      for (int i = 0; i < widths.Length; i++)
      {
        // Stored widths beyond the current column count are ignored. With fewer widths than
        // columns, the remaining columns keep their width.
        if (i == listView1.Columns.Count)
        {
          return;
        }
        listView1.Columns[i].Width = widths[i];
      }
    }

    /// <summary>
    /// Задаем значение условш для поиска
    /// </summary>
    /// <param name="value"></param>
    public void SetSearchName(string value)
    {
      _originalName = value;
      _wordInfoCollection.Clear();
      // Change events are muted while the words are added, so the search runs once, explicitly,
      // below.
      _wordInfoCollection.IgnoreChangeEvent = true;
      string[] arr = Service.GetDefaultParser().Split(value, false);
      List<string> l = new List<string>(arr.Length);
      for (int i = 0; i < arr.Length; i++)
      {
        WordInfo info = Service.Engine.ProduceWordInfo(arr[i]);
        // Words in the WithoutOutputWord state are left out of both the rules and the displayed
        // word list, which keeps the two aligned.
        if (info.State != WordInfoState.WithoutOutputWord)
        {
          l.Add(arr[i]);
          _wordInfoCollection.Add(info);
        }
      }
      nameByWordsViewControl1.SetWords(l, _wordInfoCollection);
      ResetByWordInfos();
      _wordInfoCollection.IgnoreChangeEvent = false;
    }

    public string GetSearchName()
    {
      return _originalName;
    }

    public IOfferRow GetSelectedRow()
    {
      return _selectedRow;
    }

    #region EventHandlers

    private void nameByWordsViewControl1_WordInfoContainsInSearchArray(object sender, WordInfoEventArgs e)
    {
      // Answers the word strip's question of whether any output word of the rule is a lexem of any
      // offer document. It stops at the first hit.
      for (int i = 0; i < e.Info.OutputWords.Count; i++)
      {
        foreach (IOfferDocument od in _service.OfferDocuments)
        {
          if (od.IndexLexem.Contains(e.Info.OutputWords[i]))
          {
            e.Result = true;
            return;
          }
        }
      }
      e.Result = false;
    }

    private void nameByWordsViewControl1_WordInfoDetail(object sender, WordInfoEventArgs e)
    {
      e.Result = EditWordInfo(e.Info);
    }

    /// <summary>
    /// Each row is built on demand from _list by index. Both price columns use two decimals.
    /// </summary>
    private void listView1_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
    {
      e.Item = new ListViewItem(_list[e.ItemIndex].NativeName);
      e.Item.SubItems.Add(_list[e.ItemIndex].Price.ToString("0.00"));
      e.Item.SubItems.Add(_list[e.ItemIndex].NativePrice.ToString("0.00"));
      e.Item.SubItems.Add(_list[e.ItemIndex].Document.PartnerName);
      e.Item.SubItems.Add(_list[e.ItemIndex].Document.DocumentDate.ToShortDateString());
      // The marker shows only when checking is possible but switched off, so failing rows are
      // still listed. Yellow (2) marks a row that fails the check, blue (1) a defined row, and
      // grey (0) any other.
      if (_checkPreview && !tsbCheckResults.Checked)
      {
        if (((OfferServiceDB)Service).HasOuterRequiedLexem(_list[e.ItemIndex], _wordInfoCollection))
        {
          e.Item.ImageIndex = 2;
        }
        else if (_list[e.ItemIndex].Defined)
        {
          e.Item.ImageIndex = 1;
        }
        else
        {
          e.Item.ImageIndex = 0;
        }
      }
      else if (_list[e.ItemIndex].Defined)
      {
        e.Item.ImageIndex = 1;
      }
      else
      {
        e.Item.ImageIndex = 0;
      }
      // Rows of marked suppliers are drawn bold; with no marks the font is left alone.
      if (_selectedPartnersIDList.Count > 0)
      {
        if (_selectedPartnersIDList.Contains(_list[e.ItemIndex].Document.GetPartnerID()))
        {
          if (_boldFont == null)
          {
            _boldFont = new System.Drawing.Font(listView1.Font, System.Drawing.FontStyle.Bold);
          }
          e.Item.Font = _boldFont;
        }
      }
    }

    private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      RaiseSelectEvent();
    }

    private void InputCondition()
    {
      // Overlays an input box on the list panel. The box is disposed on cancel, or after its text
      // is read on apply.
      InputLexemControl ilc = new InputLexemControl();
      splitContainer1.Panel1.Controls.Add(ilc);
      ilc.BringToFront();
      ilc.OnApply += InputConditionControl_OnApply;
      ilc.OnCancel += InputConditionControl_OnCancel;
      ilc.SetFocusToTextBox();
    }

    private void InputConditionControl_OnCancel(object sender, EventArgs e)
    {
      ((Control)sender).Dispose();
    }

    private WordInfo ProduceWorInfoAdditional(string lexem)
    {
      WordInfo info;
      // A trailing star makes a prefix rule. The star is stripped, and the output words become
      // every word from the current result names that starts with the rest. For example, "bolt*"
      // over names containing "bolt" and "bolts" yields both.
      if (lexem.EndsWith("*"))
      {
        info = Service.Engine.ProduceWordInfo(lexem.Substring(0, lexem.Length - 1));
        string[] arr = GetSuggestLexems();
        foreach (string s in arr)
        {
          // This prefix match is case-sensitive, even though the suggestion set itself ignores
          // case.
          if (s.StartsWith(info.InputWord))
          {
            info.OutputWords.Add(s);
          }
        }
        info.SynonimID = 0;
        info.State = WordInfoState.ByInputLexem;
        info.Behaviour = InputLexemBehaviour.None;
      }
      else
      {
        info = Service.Engine.ProduceWordInfo(lexem);
        // Only a word without a synonym entry becomes an input-lexem rule, with outputs taken from
        // the active documents' lexems that match it as a template. A known synonym is used as
        // produced.
        if (info.SynonimID == 0)
        {
          info.State = WordInfoState.ByInputLexem;
          info.Behaviour = InputLexemBehaviour.None;
          string[] arr = Service.OfferDocuments.GetLexemsByTemplateFromActiveDocuments(lexem, false, false);
          info.OutputWords.AddRange(arr);
        }
      }
      return info;
    }

    private void InputConditionControl_OnApply(object sender, EventArgs e)
    {
      // Events are muted while the rule is added and the strip redrawn, so the search runs once
      // below.
      _wordInfoCollection.IgnoreChangeEvent = true;
      string lexem = ((InputLexemControl)sender).Lexem;
      ((InputLexemControl)sender).Dispose();
      WordInfo info = ProduceWorInfoAdditional(lexem);
      // The new condition is switched on silently, and the explicit ResetByWordInfos call does the
      // refresh.
      info.SetSelectedSilence(true);
      _wordInfoCollection.Add(info);
      nameByWordsViewControl1.SetWords(_wordInfoCollection);
      ResetByWordInfos();
      _wordInfoCollection.IgnoreChangeEvent = false;
    }

    private void InputException()
    {
      InputLexemControl ilc = new InputLexemControl();
      // An exception input gets a minus image and suggestions from the current result words; a
      // condition input gets no suggestions.
      ilc.SetMinusImage();
      ilc.AddSuggest(GetSuggestLexems());
      splitContainer1.Panel1.Controls.Add(ilc);
      ilc.BringToFront();
      ilc.OnApply += InputExceptionControl_OnApply;
      // Cancel shares the condition handler, which only disposes the box.
      ilc.OnCancel += InputConditionControl_OnCancel;
      ilc.SetFocusToTextBox();
    }

    private void InputExceptionControl_OnApply(object sender, EventArgs e)
    {
      _wordInfoCollection.IgnoreChangeEvent = true;
      string lexem = ((InputLexemControl)sender).Lexem;
      ((InputLexemControl)sender).Dispose();
      WordInfo info = ProduceWorInfoAdditional(lexem);
      // Marking the rule as excepted puts it into ToExceptionArray, so the service search leaves
      // out matching rows.
      info.Excepted = true;
      info.SetSelectedSilence(true);
      _wordInfoCollection.Add(info);
      nameByWordsViewControl1.SetWords(_wordInfoCollection);
      // Adding an exception switches the key-word check off, and this is not saved to settings.
      if (tsbCheckResults.Checked)
      {
        tsbCheckResults.Checked = false;
      }
      ResetByWordInfos();
      _wordInfoCollection.IgnoreChangeEvent = false;
    }

    private void listView1_KeyDown(object sender, KeyEventArgs e)
    {
      // Return selects, Escape cancels and Tab skips. Plus adds a condition, minus (main or
      // keypad) adds an exception, and Backspace rebuilds the search from the original name.
      if (e.KeyCode == Keys.Return)
      {
        // Suppressing the key keeps Return and Tab from reaching the list or moving focus.
        e.SuppressKeyPress = true;
        e.Handled = true;
        RaiseSelectEvent();
        return;
      }
      if (e.KeyCode == Keys.Escape)
      {
        RaiseCancelEvent();
        return;
      }
      if (e.KeyCode == Keys.Tab)
      {
        e.SuppressKeyPress = true;
        e.Handled = true;
        RaiseSkippedEvent();
        return;
      }
      if (e.KeyCode == Keys.Oemplus)
      {
        InputCondition();
        return;
      }
      if (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract)
      {
        InputException();
        return;
      }
      if (e.KeyCode == Keys.Back)
      {
        SetSearchName(_originalName);
        return;
      }
    }
    #endregion
    #region Events

    public event EventHandler Selected; // событие выбора

    public event EventHandler Canceled; // событие прерывания без выбора диалога

    public event EventHandler Skipped; // событие пропуска выбора диалога

    private void button1_Click(object sender, EventArgs e)
    {
      // сигнализируем о выборе
      RaiseSelectEvent();
    }

    private void button2_Click(object sender, EventArgs e)
    {
      // сигнализируем о прекращении без выбора
      RaiseCancelEvent();
    }

    private void button3_Click(object sender, EventArgs e)
    {
      // сигнализируем о пропуске
      RaiseSkippedEvent();
    }

    private void tsbShowWordInfoAdvanced_Click(object sender, EventArgs e)
    {

      ViewWordInfoSetInGrid();
    }

    private void addExceptionToolStripMenuItem_Click(object sender, EventArgs e)
    {
      InputException();
    }

    private void addSelectionToolStripMenuItem_Click(object sender, EventArgs e)
    {
      InputCondition();
    }

    private void toolStripButton1_Click(object sender, EventArgs e)
    {
      InputCondition();
    }

    private void toolStripButton2_Click(object sender, EventArgs e)
    {
      InputException();
    }

    private void toolStripButton3_Click(object sender, EventArgs e)
    {
      RestoreSearch();
    }

    private void tsbCheckResults_Click(object sender, EventArgs e)
    {
      // The button does not toggle itself, so its state is flipped here, saved to settings, and
      // then the search reruns.
      tsbCheckResults.Checked = !tsbCheckResults.Checked;
      Service.AppManager.Settings.SaveBooleanProperety(Service.ConfigID, CHECK_RESULT_KEY, tsbCheckResults.Checked);
      ResetByWordInfos();
    }

    private void restoreSearchToolStripMenuItem_Click(object sender, EventArgs e)
    {
      RestoreSearch();
    }

    private void mnuSelect_Click(object sender, EventArgs e)
    {
      RaiseSelectEvent(); // сигнализируем о выборе
    }

    private void tsbEditWordInfoFormat_Click(object sender, EventArgs e)
    {
      ViewSearchSettings();
    }

    private void button4_Click(object sender, EventArgs e)
    {
      ClearControlRight();
    }

    private void viewResultRuleToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (listView1.SelectedIndices.Count == 0) return;
      // Parses the selected row's name the same way SetSearchName does, but into the result
      // collection with events muted, and then shows it in the result grid.
      string lexemString = _list[listView1.SelectedIndices[0]].NativeName;

      _resultRowWordInfoCollection.IgnoreChangeEvent = true;
      _resultRowWordInfoCollection.Clear();
      string[] arr = Service.GetDefaultParser().Split(lexemString, false);
      List<string> l = new List<string>(arr.Length);
      for (int i = 0; i < arr.Length; i++)
      {
        WordInfo info = Service.Engine.ProduceWordInfo(arr[i]);
        if (info.State != WordInfoState.WithoutOutputWord)
        {
          l.Add(arr[i]);
          _resultRowWordInfoCollection.Add(info);
        }
      }
      _resultRowWordInfoCollection.IgnoreChangeEvent = false;
      ViewWordInfoSetGridResult();

    }

    private void addCombinationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (listView1.SelectedIndices.Count == 0)
      {
        return;
      }
      string lexem = _list[listView1.SelectedIndices[0]].NativeName;
      // When the service reports a confirmed input, the search is rebuilt from the original name.
      if (Service.InputCombination(lexem, false))
      {
        RestoreSearch();
      }
    }

    private void tsbAddCombination_Click(object sender, EventArgs e)
    {
      // Works like the menu item, but offers the whole search name instead of a result row's name.
      if (Service.InputCombination(_originalName, false))
      {
        RestoreSearch();
      }
    }

    private void tsbSelectedPartnersEdit_Click(object sender, EventArgs e)
    {
      ViewSelectedPartners();
    }

    #endregion

    #region IFocusingControl
    /// <summary>
    /// Установка фокуса на самый первый элемент
    /// </summary>
    public void SetFocusToBegin()
    {
      // Focus moves only when there are rows; otherwise it stays where it is.
      if (listView1.VirtualListSize > 0)
      {
        FocusToList();
      }
    }
    #endregion

    public void ResetLayout()
    {
      nameByWordsViewControl1.ResetHeight();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      if (disposing && _boldFont != null)
      {
        _boldFont.Dispose();
        _boldFont = null;
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Designer layout: toolbar on top, then the word strip above a split between the virtual
    /// result list and the collapsible tool panel, with the three dialog buttons at the bottom.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      toolStrip1 = new ToolStrip();
      toolStripButton3 = new ToolStripButton();
      tsbCheckResults = new ToolStripButton();
      toolStripSeparator1 = new ToolStripSeparator();
      tsbShowWordInfoAdvanced = new ToolStripButton();
      tsbAddCombination = new ToolStripButton();
      toolStripSeparator2 = new ToolStripSeparator();
      toolStripButton1 = new ToolStripButton();
      toolStripButton2 = new ToolStripButton();
      toolStripSeparator3 = new ToolStripSeparator();
      tsbEditWordInfoFormat = new ToolStripButton();
      tsbSelectedPartnersEdit = new ToolStripButton();
      panel1 = new Panel();
      splitContainer1 = new SplitContainer();
      listView1 = new ListView();
      contextMenuStrip1 = new ContextMenuStrip(components);
      mnuSelect = new ToolStripMenuItem();
      toolStripMenuItem1 = new ToolStripSeparator();
      addSelectionToolStripMenuItem = new ToolStripMenuItem();
      addExceptionToolStripMenuItem = new ToolStripMenuItem();
      restoreSearchToolStripMenuItem = new ToolStripMenuItem();
      toolStripMenuItem2 = new ToolStripSeparator();
      addCombinationToolStripMenuItem = new ToolStripMenuItem();
      viewResultRuleToolStripMenuItem = new ToolStripMenuItem();
      imageList1 = new ImageList(components);
      pnlControlHoler = new Panel();
      panel2 = new Panel();
      lblToolCaption = new Label();
      button4 = new Button();
      nameByWordsViewControl1 = new NameByWordsViewControl();
      panelBottom = new Panel();
      button3 = new Button();
      button2 = new Button();
      button1 = new Button();
      toolStrip1.SuspendLayout();
      panel1.SuspendLayout();
      ((ISupportInitialize)splitContainer1).BeginInit();
      splitContainer1.Panel1.SuspendLayout();
      splitContainer1.Panel2.SuspendLayout();
      splitContainer1.SuspendLayout();
      contextMenuStrip1.SuspendLayout();
      panel2.SuspendLayout();
      panelBottom.SuspendLayout();
      SuspendLayout();
      // 
      // toolStrip1
      // 
      toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
      toolStrip1.Items.AddRange(new ToolStripItem[] {
        toolStripButton3,
        tsbCheckResults,
        toolStripSeparator1,
        tsbShowWordInfoAdvanced,
        tsbAddCombination,
        toolStripSeparator2,
        toolStripButton1,
        toolStripButton2,
        toolStripSeparator3,
        tsbEditWordInfoFormat,
        tsbSelectedPartnersEdit});
      toolStrip1.Location = new System.Drawing.Point(0, 0);
      toolStrip1.Name = "toolStrip1";
      toolStrip1.Size = new System.Drawing.Size(689, 25);
      toolStrip1.TabIndex = 0;
      toolStrip1.Text = "toolStrip1";
      // 
      // toolStripButton3
      // 
      toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButton3.Image = Resources.lightning_16;
      toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
      toolStripButton3.Name = "toolStripButton3";
      toolStripButton3.Size = new System.Drawing.Size(23, 22);
      toolStripButton3.Text = "Выполнить снова";
      toolStripButton3.ToolTipText = "Снова выполнить поиск по названию";
      toolStripButton3.Click += toolStripButton3_Click;
      // 
      // tsbCheckResults
      // 
      tsbCheckResults.DisplayStyle = ToolStripItemDisplayStyle.Image;
      tsbCheckResults.Image = Resources.spellcheck_16;
      tsbCheckResults.ImageTransparentColor = System.Drawing.Color.Magenta;
      tsbCheckResults.Name = "tsbCheckResults";
      tsbCheckResults.Size = new System.Drawing.Size(23, 22);
      tsbCheckResults.Text = "Скрывать лишнее";
      tsbCheckResults.ToolTipText = "Проверка выборки по ключевым словам";
      tsbCheckResults.Click += tsbCheckResults_Click;
      // 
      // toolStripSeparator1
      // 
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // tsbShowWordInfoAdvanced
      // 
      tsbShowWordInfoAdvanced.DisplayStyle = ToolStripItemDisplayStyle.Image;
      tsbShowWordInfoAdvanced.Image = Resources.elements2;
      tsbShowWordInfoAdvanced.ImageTransparentColor = System.Drawing.Color.Magenta;
      tsbShowWordInfoAdvanced.Name = "tsbShowWordInfoAdvanced";
      tsbShowWordInfoAdvanced.Size = new System.Drawing.Size(23, 22);
      tsbShowWordInfoAdvanced.Text = "Показат ь детали";
      tsbShowWordInfoAdvanced.ToolTipText = "Показат ь детали поиска";
      tsbShowWordInfoAdvanced.Click += tsbShowWordInfoAdvanced_Click;
      // 
      // tsbAddCombination
      // 
      tsbAddCombination.DisplayStyle = ToolStripItemDisplayStyle.Image;
      tsbAddCombination.Image = Resources.elements_selection;
      tsbAddCombination.ImageTransparentColor = System.Drawing.Color.Magenta;
      tsbAddCombination.Name = "tsbAddCombination";
      tsbAddCombination.Size = new System.Drawing.Size(23, 22);
      tsbAddCombination.Text = "Добавить словосочетание";
      tsbAddCombination.ToolTipText = "Добавить словосочетание из поиска";
      tsbAddCombination.Click += tsbAddCombination_Click;
      // 
      // toolStripSeparator2
      // 
      toolStripSeparator2.Name = "toolStripSeparator2";
      toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
      // 
      // toolStripButton1
      // 
      toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButton1.Image = Resources.add2;
      toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
      toolStripButton1.Name = "toolStripButton1";
      toolStripButton1.Size = new System.Drawing.Size(23, 22);
      toolStripButton1.Text = "Добавить условие ";
      toolStripButton1.ToolTipText = "Добавить условие  в поиск";
      toolStripButton1.Click += toolStripButton1_Click;
      // 
      // toolStripButton2
      // 
      toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButton2.Image = Resources.minus_16;
      toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
      toolStripButton2.Name = "toolStripButton2";
      toolStripButton2.Size = new System.Drawing.Size(23, 22);
      toolStripButton2.Text = "Добавить исключение";
      toolStripButton2.ToolTipText = "Добавить исключение в поиск";
      toolStripButton2.Click += toolStripButton2_Click;
      // 
      // toolStripSeparator3
      // 
      toolStripSeparator3.Name = "toolStripSeparator3";
      toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
      // 
      // tsbEditWordInfoFormat
      // 
      tsbEditWordInfoFormat.DisplayStyle = ToolStripItemDisplayStyle.Image;
      tsbEditWordInfoFormat.Image = Resources.brush1;
      tsbEditWordInfoFormat.ImageTransparentColor = System.Drawing.Color.Magenta;
      tsbEditWordInfoFormat.Name = "tsbEditWordInfoFormat";
      tsbEditWordInfoFormat.Size = new System.Drawing.Size(23, 22);
      tsbEditWordInfoFormat.Text = "Форматирование слов";
      tsbEditWordInfoFormat.ToolTipText = "Форматирование слов в поиске";
      tsbEditWordInfoFormat.Click += tsbEditWordInfoFormat_Click;
      // 
      // tsbSelectedPartnersEdit
      // 
      tsbSelectedPartnersEdit.DisplayStyle = ToolStripItemDisplayStyle.Image;
      tsbSelectedPartnersEdit.Image = Resources.font_subscript;
      tsbSelectedPartnersEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
      tsbSelectedPartnersEdit.Name = "tsbSelectedPartnersEdit";
      tsbSelectedPartnersEdit.Size = new System.Drawing.Size(23, 22);
      tsbSelectedPartnersEdit.Text = "Выделить поставщиков";
      tsbSelectedPartnersEdit.Click += tsbSelectedPartnersEdit_Click;
      // 
      // panel1
      // 
      panel1.Controls.Add(splitContainer1);
      panel1.Controls.Add(nameByWordsViewControl1);
      panel1.Controls.Add(panelBottom);
      panel1.Dock = DockStyle.Fill;
      panel1.Location = new System.Drawing.Point(0, 25);
      panel1.Name = "panel1";
      panel1.Size = new System.Drawing.Size(689, 363);
      panel1.TabIndex = 1;
      // 
      // splitContainer1
      // 
      splitContainer1.Dock = DockStyle.Fill;
      splitContainer1.FixedPanel = FixedPanel.Panel2;
      splitContainer1.Location = new System.Drawing.Point(0, 45);
      splitContainer1.Name = "splitContainer1";
      splitContainer1.Panel1.Controls.Add(listView1);
      splitContainer1.Panel2.Controls.Add(pnlControlHoler);
      splitContainer1.Panel2.Controls.Add(panel2);
      splitContainer1.Size = new System.Drawing.Size(689, 284);
      splitContainer1.SplitterDistance = 441;
      splitContainer1.TabIndex = 2;
      // 
      // listView1
      // 
      listView1.ContextMenuStrip = contextMenuStrip1;
      listView1.Dock = DockStyle.Fill;
      listView1.FullRowSelect = true;
      listView1.HideSelection = false;
      listView1.Location = new System.Drawing.Point(0, 0);
      listView1.Name = "listView1";
      listView1.Size = new System.Drawing.Size(441, 284);
      listView1.SmallImageList = imageList1;
      listView1.TabIndex = 0;
      listView1.UseCompatibleStateImageBehavior = false;
      listView1.RetrieveVirtualItem += listView1_RetrieveVirtualItem;
      listView1.KeyDown += listView1_KeyDown;
      listView1.MouseDoubleClick += listView1_MouseDoubleClick;
      // 
      // contextMenuStrip1
      // 
      contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
        mnuSelect,
        toolStripMenuItem1,
        addSelectionToolStripMenuItem,
        addExceptionToolStripMenuItem,
        restoreSearchToolStripMenuItem,
        toolStripMenuItem2,
        addCombinationToolStripMenuItem,
        viewResultRuleToolStripMenuItem});
      contextMenuStrip1.Name = "contextMenuStrip1";
      contextMenuStrip1.Size = new System.Drawing.Size(230, 148);
      // 
      // mnuSelect
      // 
      mnuSelect.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      mnuSelect.Name = "mnuSelect";
      mnuSelect.Size = new System.Drawing.Size(229, 22);
      mnuSelect.Text = "Выбрать";
      mnuSelect.Click += mnuSelect_Click;
      // 
      // toolStripMenuItem1
      // 
      toolStripMenuItem1.Name = "toolStripMenuItem1";
      toolStripMenuItem1.Size = new System.Drawing.Size(226, 6);
      // 
      // addSelectionToolStripMenuItem
      // 
      addSelectionToolStripMenuItem.Image = Resources.add2;
      addSelectionToolStripMenuItem.Name = "addSelectionToolStripMenuItem";
      addSelectionToolStripMenuItem.ShortcutKeyDisplayString = "+";
      addSelectionToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
      addSelectionToolStripMenuItem.Text = "Добавить условие";
      addSelectionToolStripMenuItem.Click += addSelectionToolStripMenuItem_Click;
      // 
      // addExceptionToolStripMenuItem
      // 
      addExceptionToolStripMenuItem.Image = Resources.minus_16;
      addExceptionToolStripMenuItem.Name = "addExceptionToolStripMenuItem";
      addExceptionToolStripMenuItem.ShortcutKeyDisplayString = "-";
      addExceptionToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
      addExceptionToolStripMenuItem.Text = "Добавить исключение";
      addExceptionToolStripMenuItem.Click += addExceptionToolStripMenuItem_Click;
      // 
      // restoreSearchToolStripMenuItem
      // 
      restoreSearchToolStripMenuItem.Image = Resources.lightning_16;
      restoreSearchToolStripMenuItem.Name = "restoreSearchToolStripMenuItem";
      restoreSearchToolStripMenuItem.ShortcutKeyDisplayString = "Back";
      restoreSearchToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
      restoreSearchToolStripMenuItem.Text = "Восстановить условия";
      restoreSearchToolStripMenuItem.Click += restoreSearchToolStripMenuItem_Click;
      // 
      // toolStripMenuItem2
      // 
      toolStripMenuItem2.Name = "toolStripMenuItem2";
      toolStripMenuItem2.Size = new System.Drawing.Size(226, 6);
      // 
      // addCombinationToolStripMenuItem
      // 
      addCombinationToolStripMenuItem.Name = "addCombinationToolStripMenuItem";
      addCombinationToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
      addCombinationToolStripMenuItem.Text = "Добавить словосочетание";
      addCombinationToolStripMenuItem.ToolTipText = "Добавить словосочетание из результата";
      addCombinationToolStripMenuItem.Click += addCombinationToolStripMenuItem_Click;
      // 
      // viewResultRuleToolStripMenuItem
      // 
      viewResultRuleToolStripMenuItem.Name = "viewResultRuleToolStripMenuItem";
      viewResultRuleToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
      viewResultRuleToolStripMenuItem.Text = "Правила результата";
      viewResultRuleToolStripMenuItem.Click += viewResultRuleToolStripMenuItem_Click;
      // 
      // imageList1
      // 
      imageList1.ColorDepth = ColorDepth.Depth8Bit;
      imageList1.ImageSize = new System.Drawing.Size(16, 16);
      imageList1.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // pnlControlHoler
      // 
      pnlControlHoler.Dock = DockStyle.Fill;
      pnlControlHoler.Location = new System.Drawing.Point(0, 20);
      pnlControlHoler.Name = "pnlControlHoler";
      pnlControlHoler.Size = new System.Drawing.Size(244, 264);
      pnlControlHoler.TabIndex = 1;
      // 
      // panel2
      // 
      panel2.BackColor = System.Drawing.Color.LightSlateGray;
      panel2.Controls.Add(lblToolCaption);
      panel2.Controls.Add(button4);
      panel2.Dock = DockStyle.Top;
      panel2.ForeColor = System.Drawing.Color.White;
      panel2.Location = new System.Drawing.Point(0, 0);
      panel2.Name = "panel2";
      panel2.Size = new System.Drawing.Size(244, 20);
      panel2.TabIndex = 0;
      // 
      // lblToolCaption
      // 
      lblToolCaption.AutoSize = true;
      lblToolCaption.Location = new System.Drawing.Point(3, 3);
      lblToolCaption.Name = "lblToolCaption";
      lblToolCaption.Size = new System.Drawing.Size(35, 13);
      lblToolCaption.TabIndex = 1;
      lblToolCaption.Text = "label1";
      // 
      // button4
      // 
      button4.Dock = DockStyle.Right;
      button4.FlatAppearance.BorderSize = 0;
      button4.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      button4.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Red;
      button4.FlatStyle = FlatStyle.Flat;
      button4.Location = new System.Drawing.Point(223, 0);
      button4.Name = "button4";
      button4.Size = new System.Drawing.Size(21, 20);
      button4.TabIndex = 0;
      button4.Text = "X";
      button4.UseVisualStyleBackColor = true;
      button4.Click += button4_Click;
      // 
      // nameByWordsViewControl1
      // 
      nameByWordsViewControl1.Dock = DockStyle.Top;
      nameByWordsViewControl1.DrawAsLabel = false;
      nameByWordsViewControl1.HideFlowLayoutPanelOnResetInfos = false;
      nameByWordsViewControl1.Location = new System.Drawing.Point(0, 0);
      nameByWordsViewControl1.Name = "nameByWordsViewControl1";
      nameByWordsViewControl1.ShowDetail = false;
      nameByWordsViewControl1.ShowDetailButtonVisible = false;
      nameByWordsViewControl1.Size = new System.Drawing.Size(689, 45);
      nameByWordsViewControl1.TabIndex = 1;
      nameByWordsViewControl1.WordInfoDetail += nameByWordsViewControl1_WordInfoDetail;
      nameByWordsViewControl1.WordInfoContainsInSearchArray += nameByWordsViewControl1_WordInfoContainsInSearchArray;
      // 
      // panelBottom
      // 
      panelBottom.Controls.Add(button3);
      panelBottom.Controls.Add(button2);
      panelBottom.Controls.Add(button1);
      panelBottom.Dock = DockStyle.Bottom;
      panelBottom.Location = new System.Drawing.Point(0, 329);
      panelBottom.Name = "panelBottom";
      panelBottom.Size = new System.Drawing.Size(689, 34);
      panelBottom.TabIndex = 0;
      // 
      // button3
      // 
      button3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      button3.Location = new System.Drawing.Point(602, 6);
      button3.Name = "button3";
      button3.Size = new System.Drawing.Size(75, 23);
      button3.TabIndex = 6;
      button3.Text = "Пропустить";
      button3.UseVisualStyleBackColor = true;
      button3.Click += button3_Click;
      // 
      // button2
      // 
      button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      button2.Location = new System.Drawing.Point(521, 6);
      button2.Name = "button2";
      button2.Size = new System.Drawing.Size(75, 23);
      button2.TabIndex = 5;
      button2.Text = "Отмена";
      button2.UseVisualStyleBackColor = true;
      button2.Click += button2_Click;
      // 
      // button1
      // 
      button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      button1.Location = new System.Drawing.Point(440, 6);
      button1.Name = "button1";
      button1.Size = new System.Drawing.Size(75, 23);
      button1.TabIndex = 4;
      button1.Text = "Выбрать";
      button1.UseVisualStyleBackColor = true;
      button1.Click += button1_Click;
      // 
      // SelectOfferByWordControl
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(panel1);
      Controls.Add(toolStrip1);
      Name = "SelectOfferByWordControl";
      Size = new System.Drawing.Size(689, 388);
      toolStrip1.ResumeLayout(false);
      toolStrip1.PerformLayout();
      panel1.ResumeLayout(false);
      splitContainer1.Panel1.ResumeLayout(false);
      splitContainer1.Panel2.ResumeLayout(false);
      ((ISupportInitialize)splitContainer1).EndInit();
      splitContainer1.ResumeLayout(false);
      contextMenuStrip1.ResumeLayout(false);
      panel2.ResumeLayout(false);
      panel2.PerformLayout();
      panelBottom.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion

    /// <summary>
    /// List entry that pairs a supplier ID with its name. The name is what the checklist shows and
    /// what sorting compares.
    /// </summary>
    class PartnerWrapper : IComparable
    {
      public PartnerWrapper(int partnerID, string partnerName)
      {
        PartnerID = partnerID;
        PartnerName = partnerName;
      }

      public int PartnerID { get; }
      public string PartnerName { get; }

      public int CompareTo(object obj)
      {
        if (obj == null)
        {
          return 1;
        }
        // Ordering is by text through ToString, so a null argument makes this entry sort after it.
        // String.CompareTo follows the current culture.
        return this.ToString().CompareTo(obj.ToString());
      }

      public override string ToString()
      {
        return PartnerName;
      }
    }
  }
}
