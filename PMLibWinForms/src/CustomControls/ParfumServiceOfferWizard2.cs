/*
 * Runs a three-stage matching screen that takes a supplier product name through brand, fragrance
 * line and offer selection, all in one virtual-mode grid whose columns are rebuilt for each stage.
 * Setting SourceName splits the name into word chips, pre-selects brand, gender, concentration and
 * stop words, and lists brands. Choosing a brand lists its lines, filtered by the selected gender
 * and concentration words; choosing a line fixes the local aromat ID; the offers button then
 * queries price-list rows by the selected words minus the exception words. Cell values and
 * tooltips are pulled on demand from _brandsList, _linesList or _offerModelsList by row index, and
 * _currentDataMode decides which list applies. Any change in the word selection re-runs the
 * current stage's query. SetAppManager must succeed before SourceName is set, because every stage
 * reads ParfumService, which only SetAppManager assigns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using GingerWinForms.Grids;
using RaltaTec;
using RaltaTec.Models;
using PMLibWinForms.Properties;
using Models = RaltaTec.Models;
using ZenlaToCore = RaltaTec.ZenlaToCore;

namespace PMLibWinForms.CustomControls
{
  public partial class ParfumServiceOfferWizard2 : UserControl, IVisualGingerComponent, IVisualGingerTabElement, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
  {
    /// <summary>
    /// Host configuration. It stays null unless SetAppManager receives a ConfigGingerComponent, and
    /// while it is null Caption, ConfigID and GetDisplayName fall back to defaults.
    /// </summary>
    private ConfigGingerComponent _config;
    /// <summary>
    /// Word chips of the source name. Their selection feeds the brand and line filters and the
    /// offer query, and the collection's SelectionChanged event re-runs the current stage.
    /// </summary>
    private ZenlaToCore.WordInfoCollectionEx _nativeWordsCollection = new ZenlaToCore.WordInfoCollectionEx();
    /// <summary>
    /// Words that listed offers must not contain. fillAvailableOffers only adds to this collection,
    /// and its Exists check keeps each word once.
    /// </summary>
    private ZenlaToCore.WordInfoCollectionEx _exceptWordsCollection = new ZenlaToCore.WordInfoCollectionEx();
    private string _nativeName;
    /// <summary>
    /// Column keys for the three grid layouts. The build methods and every cell handler write the
    /// same text as literals, so renaming a key means changing all of those places together.
    /// </summary>
    private const string DATA_PROPERTY_BRAND_EXIST_DB = "BrandExistDB";
    private const string DATA_PROPERTY_BRAND_NAME = "BrandName";
    private const string DATA_PROPERTY_BRAND_COUNTRY = "BrandCountry";
    private const string DATA_PROPERTY_BRAND_SELECT = "BrandSelect";
    private const string DATA_PROPERTY_LINE_EXIST_DB = "LineExistDB";
    private const string DATA_PROPERTY_LINE_BRAND_NAME = "LineBrandName";
    private const string DATA_PROPERTY_LINE_NAME = "LineName";
    private const string DATA_PROPERTY_LINE_SEX = "LineSex";
    private const string DATA_PROPERTY_LINE_YEAR = "LineYear";
    private const string DATA_PROPERTY_LINE_SELECT = "LineSelect";
    private const string DATA_PROPERTY_OFFER_REMOVE = "OfferRemove";
    private const string DATA_PROPERTY_OFFER_NAME = "OfferName";
    private const string DATA_PROPERTY_OFFER_PRICE = "OfferPrice";
    private const string DATA_PROPERTY_OFFER_POSTAV = "OfferPostav";
    private const string DATA_PROPERTY_OFFER_CONC = "OfferConcentree";
    private const string DATA_PROPERTY_OFFER_VOL = "OfferVolume";
    private const string DATA_PROPERTY_OFFER_PACK = "OfferPack";
    private const string DATA_PROPERTY_OFFER_DETAIL = "OfferDetail";
    private const string DATA_PROPERTY_OFFER_STATUS = "OfferAromatDefineStatus";
    /// <summary>
    /// Rows of the grid in brand mode; grid row index equals list index, so every refill is
    /// followed by a reset that sets RowCount to the new Count.
    /// </summary>
    private List<Models.BrandPM> _brandsList = new List<Models.BrandPM>();
    private List<Models.LinePM> _linesList = new List<Models.LinePM>();
    /// <summary>
    /// Rows in offer mode, indexed the same way; only offers without a complete local identity end
    /// up here.
    /// </summary>
    private List<Models.ParfumServiceOfferModel> _offerModelsList = new List<Models.ParfumServiceOfferModel>();
    /// <summary>
    /// User exception words, compared ignoring case in the current culture and merged into
    /// _exceptWordsCollection on each offer query.
    /// </summary>
    private HashSet<string> _userExceptionsHash = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
    /// <summary>
    /// Brand chosen by its Select button; lines cannot be listed without it.
    /// </summary>
    private Models.BrandPM _selectedBrand;
    /// <summary>
    /// Line whose exception words join the offer query; null until a line is chosen.
    /// </summary>
    private Models.LinePM _selectedLine;
    /// <summary>
    /// Local aromat ID of the chosen line. 0 means none is chosen, which gives the red prompt and
    /// grey offer stars.
    /// </summary>
    private int _selectedAromatID;
    /// <summary>
    /// Stage whose columns are currently built. It stays none until the first build method runs,
    /// and reloadGridByDataMode does nothing in that state.
    /// </summary>
    private ParfumServiceOfferWizard2.GridDataMode _currentDataMode;

    public event EventHandler OnAccept;

    public ParfumServiceOfferWizard2()
    {
      // The selection handler is attached only after InitializeComponent, so the grid it reloads
      // already exists.
      this.InitializeComponent();
      this._nativeWordsCollection.SelectionChanged += new EventHandler<ZenlaToCore.WordInfoEventArgs>(this.nativeWordsCollection_SelectionChanged);
    }

    /// <summary>
    /// Any word toggle re-runs the query of the stage on screen, so the brand, line and offer lists
    /// always follow the current selection.
    /// </summary>
    private void nativeWordsCollection_SelectionChanged(object sender, ZenlaToCore.WordInfoEventArgs e)
    {
      this.reloadGridByDataMode();
    }

    /// <summary>
    /// Rebuilds the grid as a brand list with a star, name, country and Select button. The handlers
    /// find columns by DataPropertyName, not by position.
    /// </summary>
    private void buildBrandSelectGrid()
    {
      this.gingerDataGridViewSelection.Columns.Clear();
      // A width equal to the row height, with autosizing off, gives a fixed square cell for the
      // star image.
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewImageColumn()
      {
        DataPropertyName = "BrandExistDB",
        Width = this.gingerDataGridViewSelection.RowTemplate.Height,
        AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
        SortMode = DataGridViewColumnSortMode.NotSortable,
        Resizable = DataGridViewTriState.False
      });
      DataGridViewTextBoxColumn brandNameColumn = new DataGridViewTextBoxColumn();
      brandNameColumn.DataPropertyName = "BrandName";
      brandNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      brandNameColumn.HeaderText = "Бренд";
      brandNameColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
      this.gingerDataGridViewSelection.Columns.Add(brandNameColumn);
      DataGridViewTextBoxColumn countryColumn = new DataGridViewTextBoxColumn();
      countryColumn.DataPropertyName = "BrandCountry";
      countryColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
      countryColumn.HeaderText = "Страна";
      countryColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.gingerDataGridViewSelection.Columns.Add(countryColumn);
      // Every row shows the column Text on the button because UseColumnTextForButtonValue is set;
      // CellValueNeeded supplies no value for it.
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewButtonColumn()
      {
        DataPropertyName = "BrandSelect",
        Width = 75,
        Resizable = DataGridViewTriState.False,
        SortMode = DataGridViewColumnSortMode.NotSortable,
        Text = "Выбрать",
        UseColumnTextForButtonValue = true
      });
      // resetBrandGrid reads this mode to skip rebuilding when the brand layout is already in
      // place.
      this._currentDataMode = ParfumServiceOfferWizard2.GridDataMode.brand;
    }

    /// <summary>
    /// Rebuilds the grid as a line list with a star, brand, line name, gender, year and Select
    /// button.
    /// </summary>
    private void buildLineSelectGrid()
    {
      this.gingerDataGridViewSelection.Columns.Clear();
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewImageColumn()
      {
        DataPropertyName = "LineExistDB",
        Width = this.gingerDataGridViewSelection.RowTemplate.Height,
        AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
        SortMode = DataGridViewColumnSortMode.NotSortable,
        Resizable = DataGridViewTriState.False
      });
      DataGridViewTextBoxColumn brandNameColumn = new DataGridViewTextBoxColumn();
      brandNameColumn.DataPropertyName = "LineBrandName";
      brandNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
      brandNameColumn.HeaderText = "Бренд";
      brandNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.gingerDataGridViewSelection.Columns.Add(brandNameColumn);
      DataGridViewTextBoxColumn lineNameColumn = new DataGridViewTextBoxColumn();
      lineNameColumn.DataPropertyName = "LineName";
      lineNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      lineNameColumn.HeaderText = "Линия";
      lineNameColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
      this.gingerDataGridViewSelection.Columns.Add(lineNameColumn);
      DataGridViewTextBoxColumn sexColumn = new DataGridViewTextBoxColumn();
      sexColumn.DataPropertyName = "LineSex";
      sexColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
      sexColumn.HeaderText = "Пол";
      sexColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.gingerDataGridViewSelection.Columns.Add(sexColumn);
      DataGridViewTextBoxColumn yearColumn = new DataGridViewTextBoxColumn();
      yearColumn.DataPropertyName = "LineYear";
      yearColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
      yearColumn.HeaderText = "Год";
      yearColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      this.gingerDataGridViewSelection.Columns.Add(yearColumn);
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewButtonColumn()
      {
        DataPropertyName = "LineSelect",
        Width = 75,
        Resizable = DataGridViewTriState.False,
        Text = "Выбрать",
        UseColumnTextForButtonValue = true
      });
      this._currentDataMode = ParfumServiceOfferWizard2.GridDataMode.line;
    }

    /// <summary>
    /// Rebuilds the grid as an offer list with a remove button, link-status star, name, price and
    /// supplier, plus four columns for type, volume, pack and details.
    /// </summary>
    private void buildOfferModelsSelectGrid()
    {
      this.gingerDataGridViewSelection.Columns.Clear();
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewButtonColumn()
      {
        DataPropertyName = "OfferRemove",
        Text = "X",
        UseColumnTextForButtonValue = true,
        Width = this.gingerDataGridViewSelection.RowTemplate.Height,
        SortMode = DataGridViewColumnSortMode.NotSortable,
        Resizable = DataGridViewTriState.False
      });
      // Status star whose image and tooltip compare the offer's AromatID with _selectedAromatID.
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewImageColumn()
      {
        DataPropertyName = "OfferAromatDefineStatus",
        Width = this.gingerDataGridViewSelection.RowTemplate.Height,
        SortMode = DataGridViewColumnSortMode.NotSortable,
        Resizable = DataGridViewTriState.False
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewTextBoxColumn()
      {
        DataPropertyName = "OfferName",
        Width = 200,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Предложения"
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewTextBoxColumn()
      {
        DataPropertyName = "OfferPrice",
        Width = 75,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Цена"
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewTextBoxColumn()
      {
        DataPropertyName = "OfferPostav",
        Width = 75,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Поставщик"
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewLabelButtonColumn()
      {
        DataPropertyName = "OfferConcentree",
        Width = 75,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Тип"
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewLabelButtonColumn()
      {
        DataPropertyName = "OfferVolume",
        Width = 75,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Объем/вес"
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewLabelButtonColumn()
      {
        DataPropertyName = "OfferPack",
        Width = 100,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Упаковка"
      });
      this.gingerDataGridViewSelection.Columns.Add(new DataGridViewLabelButtonColumn()
      {
        DataPropertyName = "OfferDetail",
        Width = 100,
        SortMode = DataGridViewColumnSortMode.Programmatic,
        HeaderText = "Детали"
      });
      this._currentDataMode = ParfumServiceOfferWizard2.GridDataMode.offer;
    }

    /// <summary>
    /// All three reset methods follow the same pattern. They drop all rows, rebuild the columns
    /// only when the stage changes, then set RowCount so the virtual grid asks CellValueNeeded for
    /// each visible cell.
    /// </summary>
    private void resetBrandGrid()
    {
      // With zero rows, no cell of the old layout is requested while the columns are cleared and
      // rebuilt.
      this.gingerDataGridViewSelection.RowCount = 0;
      if (this.GridMode != ParfumServiceOfferWizard2.GridDataMode.brand)
        this.buildBrandSelectGrid();
      this.gingerDataGridViewSelection.RowCount = this._brandsList.Count;
      // Invalidate forces a repaint, so cells re-query their values even when the row count has
      // not changed.
      this.gingerDataGridViewSelection.Invalidate();
    }

    private void resetLinesGrid()
    {
      this.gingerDataGridViewSelection.RowCount = 0;
      if (this.GridMode != ParfumServiceOfferWizard2.GridDataMode.line)
        this.buildLineSelectGrid();
      this.gingerDataGridViewSelection.RowCount = this._linesList.Count;
      this.gingerDataGridViewSelection.Invalidate();
    }

    private void resetOffersGrid()
    {
      this.gingerDataGridViewSelection.RowCount = 0;
      if (this.GridMode != ParfumServiceOfferWizard2.GridDataMode.offer)
        this.buildOfferModelsSelectGrid();
      this.gingerDataGridViewSelection.RowCount = this._offerModelsList.Count;
      this.gingerDataGridViewSelection.Invalidate();
    }

    /// <summary>
    /// Refills whichever stage is on screen. In line mode the gender and concentration filters are
    /// first recomputed from the current word selection.
    /// </summary>
    private void reloadGridByDataMode()
    {
      if (this.GridMode == ParfumServiceOfferWizard2.GridDataMode.brand)
      {
        this.fillAvailableBrands();
      }
      else
      {
        if (this.GridMode != ParfumServiceOfferWizard2.GridDataMode.line)
        {
          // In none mode the method returns without touching the grid.
          if (this.GridMode != ParfumServiceOfferWizard2.GridDataMode.offer)
            return;
          this.fillAvailableOffers();
          return;
        }
        ParfumServiceOfferWizard2.LineListGenderFilter linesGenderFilter = this.getLinesGenderFilter();
        ParfumServiceOfferWizard2.LineListConcentreeFilter linesConcentreeFilter = this.getLinesConcentreeFilter();
        this.fillAvailableLines(linesGenderFilter, linesConcentreeFilter);
      }
    }

    /// <summary>
    /// Set only by SetAppManager. Every query method dereferences it, so it must be non-null before
    /// SourceName or any button is used.
    /// </summary>
    public RaltaTec.ParfumService ParfumService { get; private set; }

    /// <summary>
    /// Splits the name into tokens and lets LexemJoiner.Combine merge them into word units. Each
    /// unit is classified and shown as a chip, and the method then lists brands.
    /// </summary>
    private void setNativeName(string name)
    {
      this._nativeName = name;
      this._nativeWordsCollection.Clear();
      this._exceptWordsCollection.Clear();
      string[] words = StringUtils.Tokenize(this._nativeName, StringUtils.TokenizeDelimeters());
      // Each combined unit becomes one chip and is added to the collection before it is classified
      // and translated.
      foreach (string original in ParfumService.LexemJoiner.Combine(words, true))
      {
        Models.WordInfoParfum wordInfoParfum = new Models.WordInfoParfum(original);
        this._nativeWordsCollection.Add(wordInfoParfum);
        // SetWordInfoParfumType fixes the unit's ParfumType, which getLinesGenderFilter and
        // getLinesConcentreeFilter read later.
        Models.WordInfoParfumType parfumType = ParfumService.SetWordInfoParfumType(wordInfoParfum);
        ParfumService.OfferService.Engine.FillTranslations(wordInfoParfum);
        // Brand, gender, concentration and stop-word units start out selected, so the first brand
        // list and later filters use them without a click; units of other types keep their initial
        // state.
        switch (parfumType)
        {
          case Models.WordInfoParfumType.brand:
          case Models.WordInfoParfumType.gender:
          case Models.WordInfoParfumType.concentree:
          case Models.WordInfoParfumType.stopWord:
            wordInfoParfum.SetSelectedSilence(true);
            break;
        }
      }
      this.nameByWordsViewControlSource.SetWords(this._nativeWordsCollection);
      // Whatever stage was shown before, this call leaves the grid in brand mode.
      this.fillAvailableBrands();
    }

    /// <summary>
    /// Writing the property runs the whole tokenize-and-list-brands pass; reading it returns the
    /// raw name.
    /// </summary>
    public string SourceName
    {
      get
      {
        return this._nativeName;
      }
      set
      {
        this.setNativeName(value);
      }
    }

    /// <summary>
    /// 0 while no line is chosen.
    /// </summary>
    public int SelectedAromatID
    {
      get
      {
        return this._selectedAromatID;
      }
    }

    public ParfumServiceOfferWizard2.GridDataMode GridMode
    {
      get
      {
        return this._currentDataMode;
      }
    }

    /// <summary>
    /// Takes the first selected gender word whose text is found in GendersPM.IndexNames. Its
    /// SexName "male" gives forMan and "female" gives forWomen, both compared case-sensitively.
    /// </summary>
    private ParfumServiceOfferWizard2.LineListGenderFilter getLinesGenderFilter()
    {
      foreach (ZenlaToCore.WordInfo wordInfo in this._nativeWordsCollection)
      {
        if (wordInfo is Models.WordInfoParfum parfumWord && parfumWord.Selected && parfumWord.ParfumType == Models.WordInfoParfumType.gender)
        {
          Models.GenderPM genderPm;
          if (ParfumService.GendersPM.IndexNames.TryGetValue(parfumWord.InputWord, out genderPm))
          {
            if (genderPm.SexName.Equals("male"))
              return ParfumServiceOfferWizard2.LineListGenderFilter.forMan;
            if (genderPm.SexName == "female")
              return ParfumServiceOfferWizard2.LineListGenderFilter.forWomen;
          }
        }
      }
      return ParfumServiceOfferWizard2.LineListGenderFilter.all;
    }

    /// <summary>
    /// Checks edt, then edp, then hair, each first against the name and then against all
    /// translations, ignoring case. Example: a conc named "EDP" with the translation "Eau de
    /// Parfum" fails both edt checks, fails the edp name check, then matches the edp translation
    /// and returns edp. A conc matching none of the three phrases returns all.
    /// </summary>
    private ParfumServiceOfferWizard2.LineListConcentreeFilter detectConcentreeFilter(
      Models.ConcPM conc)
    {
      if (conc.name.Equals("eau de toilette", StringComparison.CurrentCultureIgnoreCase))
        return ParfumServiceOfferWizard2.LineListConcentreeFilter.edt;
      foreach (string translation in conc.translations)
      {
        if (translation.Equals("eau de toilette", StringComparison.CurrentCultureIgnoreCase))
          return ParfumServiceOfferWizard2.LineListConcentreeFilter.edt;
      }
      if (conc.name.Equals("eau de parfum", StringComparison.CurrentCultureIgnoreCase))
        return ParfumServiceOfferWizard2.LineListConcentreeFilter.edp;
      foreach (string translation in conc.translations)
      {
        if (translation.Equals("eau de parfum", StringComparison.CurrentCultureIgnoreCase))
          return ParfumServiceOfferWizard2.LineListConcentreeFilter.edp;
      }
      if (conc.name.Equals("hair mist", StringComparison.CurrentCultureIgnoreCase))
        return ParfumServiceOfferWizard2.LineListConcentreeFilter.hair;
      foreach (string translation in conc.translations)
      {
        if (translation.Equals("hair mist", StringComparison.CurrentCultureIgnoreCase))
          return ParfumServiceOfferWizard2.LineListConcentreeFilter.hair;
      }
      return ParfumServiceOfferWizard2.LineListConcentreeFilter.all;
    }

    /// <summary>
    /// The first selected concentration word found in ConcentreesPM.IndexNames decides the result,
    /// even when it maps to all; later words are not examined.
    /// </summary>
    private ParfumServiceOfferWizard2.LineListConcentreeFilter getLinesConcentreeFilter()
    {
      foreach (ZenlaToCore.WordInfo wordInfo in this._nativeWordsCollection)
      {
        if (wordInfo is Models.WordInfoParfum parfumWord && parfumWord.Selected && parfumWord.ParfumType == Models.WordInfoParfumType.concentree)
        {
          Models.ConcPM conc;
          if (ParfumService.ConcentreesPM.IndexNames.TryGetValue(parfumWord.InputWord, out conc))
            return this.detectConcentreeFilter(conc);
        }
      }
      return ParfumServiceOfferWizard2.LineListConcentreeFilter.all;
    }

    /// <summary>
    /// Stores the brand and switches the grid to its lines. The line and aromat ID chosen under an
    /// earlier brand are kept until another line is chosen.
    /// </summary>
    private void setSelectedBrand(Models.BrandPM brand)
    {
      this._linesList.Clear();
      this._selectedBrand = brand;
      ParfumServiceOfferWizard2.LineListGenderFilter linesGenderFilter = this.getLinesGenderFilter();
      ParfumServiceOfferWizard2.LineListConcentreeFilter linesConcentreeFilter = this.getLinesConcentreeFilter();
      this.fillAvailableLines(linesGenderFilter, linesConcentreeFilter);
    }

    /// <summary>
    /// 0 shows the red "choose a fragrance" prompt; any other ID shows the local aromat name in
    /// blue.
    /// </summary>
    private void updateSelectedLocalAromatName(int localAromatID)
    {
      if (localAromatID == 0)
      {
        this.labelSelectedLocalAromatName.Text = "Выберите аромат";
        this.labelSelectedLocalAromatName.ForeColor = Color.Red;
      }
      else
      {
        this.labelSelectedLocalAromatName.Text = ParfumService.LocalAromatAdapter.GetAromatName(localAromatID);
        this.labelSelectedLocalAromatName.ForeColor = Color.Blue;
      }
    }

    /// <summary>
    /// Null resets the ID to 0; otherwise the ID comes from LocalAromatAdapter.GetLocalID. The grid
    /// stays in line mode, and offers appear only when the offers button is pressed.
    /// </summary>
    private void setSelectedAromat(Models.LinePM line)
    {
      this._selectedLine = line;
      this._exceptWordsCollection.Clear();
      if (line != null)
      {
        this._selectedAromatID = ParfumService.LocalAromatAdapter.GetLocalID(line);
        this.updateSelectedLocalAromatName(this._selectedAromatID);
      }
      else
      {
        this._selectedAromatID = 0;
        this.updateSelectedLocalAromatName(this._selectedAromatID);
      }
    }

    /// <summary>
    /// With an empty selection, every brand from GetZenlaToBrands is listed. Otherwise each
    /// brand in BrandsPM is kept when any string in any group of the selection array is in its
    /// GetAllMeansNames set.
    /// </summary>
    private void fillAvailableBrands()
    {
      this._brandsList.Clear();
      // Resetting here also switches to brand mode and shows zero rows while the list is rebuilt.
      this.resetBrandGrid();
      string[][] selectionArray = this._nativeWordsCollection.ToSelectionArray();
      if (selectionArray.Length == 0)
      {
        this._brandsList.AddRange(this.ParfumService.GetZenlaToBrands());
      }
      else
      {
        // Example: the selection array [["Aqua"], ["Blue", "Bleu"]] keeps a brand whose names set
        // holds "Bleu". The flag then breaks out of both loops, so each brand is added at most
        // once.
        foreach (Models.BrandPM brand in ParfumService.BrandsPM)
        {
          HashSet<string> allMeansNames = brand.GetAllMeansNames();
          bool flag = false;
          int index1 = 0;
          while (index1 < selectionArray.Length)
          {
            string[] group = selectionArray[index1];
            int index2 = 0;
            while (index2 < group.Length)
            {
              string str = group[index2];
              if (allMeansNames.Contains(str))
              {
                flag = true;
                break;
              }
              ++index2;
            }
            if (flag)
              break;
            ++index1;
          }
          if (flag)
            this._brandsList.Add(brand);
        }
      }
      // This second reset publishes the new row count.
      this.resetBrandGrid();
    }

    /// <summary>
    /// Collects the InputWord of every selected chip into a set that ignores case, including the
    /// pre-selected brand, gender and concentration words.
    /// </summary>
    private HashSet<string> selectedWordsForLines()
    {
      HashSet<string> stringSet = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
      foreach (ZenlaToCore.WordInfo wordInfo in this._nativeWordsCollection)
      {
        if (wordInfo.Selected)
          stringSet.Add(wordInfo.InputWord);
      }
      return stringSet;
    }

    /// <summary>
    /// Tokenizes source with the default delimiters and returns true on the first token found in
    /// hash; an empty source or an empty hash gives false.
    /// </summary>
    private bool isAnyExist(string source, HashSet<string> hash)
    {
      foreach (string str in StringUtils.Tokenize(source))
      {
        if (hash.Contains(str))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Lists the chosen brand's lines that pass both filters and share at least one token with the
    /// selected words. Without a chosen brand, the grid is left in line mode with no rows.
    /// </summary>
    private void fillAvailableLines(
      ParfumServiceOfferWizard2.LineListGenderFilter gender,
      ParfumServiceOfferWizard2.LineListConcentreeFilter conc)
    {
      this._linesList.Clear();
      this.resetLinesGrid();
      if (this._selectedBrand == null)
        return;
      HashSet<string> wordInfoStrings = this.selectedWordsForLines();
      foreach (Models.LinePM designerLine in this.ParfumService.GetZenlaToLines(this._selectedBrand.id))
      {
        // A line is dropped only when its sex is exactly the opposite value; lines with any other
        // sex value pass both gender filters.
        if (gender == ParfumServiceOfferWizard2.LineListGenderFilter.forMan && designerLine.sex == "female")
          continue;
        if (gender == ParfumServiceOfferWizard2.LineListGenderFilter.forWomen && designerLine.sex == "male")
          continue;
        // Each concentration filter drops lines whose name contains either of the other two
        // phrases, so names containing none of the three pass. Example with edt: "Aqua Eau de
        // Parfum" and "Aqua Hair Mist" are dropped, while "Aqua Intense" stays.
        if (conc == ParfumServiceOfferWizard2.LineListConcentreeFilter.edp && (designerLine.line.Contains("eau de toilette", StringComparison.CurrentCultureIgnoreCase) || designerLine.line.Contains("hair mist", StringComparison.CurrentCultureIgnoreCase)))
          continue;
        if (conc == ParfumServiceOfferWizard2.LineListConcentreeFilter.edt && (designerLine.line.Contains("eau de parfum", StringComparison.CurrentCultureIgnoreCase) || designerLine.line.Contains("hair mist", StringComparison.CurrentCultureIgnoreCase)))
          continue;
        if (conc == ParfumServiceOfferWizard2.LineListConcentreeFilter.hair && (designerLine.line.Contains("eau de parfum", StringComparison.CurrentCultureIgnoreCase) || designerLine.line.Contains("eau de toilette", StringComparison.CurrentCultureIgnoreCase)))
          continue;
        // A line that passes the filters is listed only if one of its name tokens equals a
        // selected word, ignoring case; with no words selected, no line is listed.
        if (this.isAnyExist(designerLine.line, wordInfoStrings))
          this._linesList.Add(designerLine);
      }
      this.resetLinesGrid();
    }

    /// <summary>
    /// Builds the exception set from the chosen line and the user list, then queries offer rows
    /// with the selected and excepted words. Only rows whose local identity is not yet complete are
    /// listed.
    /// </summary>
    private void fillAvailableOffers()
    {
      this._offerModelsList.Clear();
      // Switches to offer mode with zero rows before the query runs.
      this.resetOffersGrid();
      if (this._selectedLine != null)
      {
        // Line exceptions enter as excepted, selected chips; a word already in the collection is
        // not added again.
        foreach (string exception in this._selectedLine.exceptions)
        {
          if (this._exceptWordsCollection.Exists(exception))
            continue;
          Models.WordInfoParfum wordInfoParfum = new Models.WordInfoParfum(exception);
          wordInfoParfum.Excepted = true;
          wordInfoParfum.SetSelectedSilence(true);
          this._exceptWordsCollection.Add(wordInfoParfum);
        }
      }
      // User exceptions follow the same rule as line exceptions.
      foreach (string userException in this._userExceptionsHash)
      {
        if (!this._exceptWordsCollection.Exists(userException))
        {
          Models.WordInfoParfum wordInfoParfum = new Models.WordInfoParfum(userException);
          wordInfoParfum.Excepted = true;
          wordInfoParfum.SetSelectedSilence(true);
          this._exceptWordsCollection.Add(wordInfoParfum);
        }
      }
      this.nameByWordsViewControlExceptionLexems.SetWords(this._exceptWordsCollection);
      string[][] selectionArray = this._nativeWordsCollection.ToSelectionArray();
      // Excepted chips become the exclusion groups passed to SelectOffersRows alongside the
      // selection groups.
      string[][] exceptionArray = this._exceptWordsCollection.ToExceptionArray();
      List<IOfferRow> offerRowList = this.ParfumService.OfferService.SelectOffersRows(selectionArray, exceptionArray);
      this._offerModelsList.Clear();
      // The result is rejected when it has more than twice as many rows as there are offer
      // documents. Example: 3 documents allow up to 6 rows, while 7 rows raise the warning and
      // leave the grid empty. With no documents loaded, any non-empty result is rejected.
      if (offerRowList.Count > this.ParfumService.OfferService.OfferDocuments.Count * 2)
      {
        this.AppManager.SendPopupMessage("Слишком много товаров", this.GetDisplayName(), MessageLevel.Warning);
      }
      else
      {
        foreach (IOfferRow cachedOfferRow in offerRowList)
        {
          ParfumServiceLocalIdent offerIdent = this.ParfumService.GetOfferIdent(cachedOfferRow);
          // Rows whose identity GetOfferIdent reports as complete are skipped, so only offers that
          // still need a match are shown.
          if (offerIdent == null || !offerIdent.IsComplete())
          {
            Models.ParfumServiceOfferModel serviceOfferModel = new Models.ParfumServiceOfferModel(cachedOfferRow, this.ParfumService);
            // Negative pack and type IDs and a zero volume count as unknown, and are then detected
            // from the offer's native name.
            if (serviceOfferModel.PackID < 0)
              serviceOfferModel.PackID = this.ParfumService.DetectLocalPackID(cachedOfferRow.NativeName);
            if (serviceOfferModel.ProductTypeID < 0)
              serviceOfferModel.ProductTypeID = this.ParfumService.DetectLocalTypeID(cachedOfferRow.NativeName);
            if (serviceOfferModel.Volume == 0M)
              serviceOfferModel.Volume = this.ParfumService.DetectVolume(cachedOfferRow.NativeName);
            this._offerModelsList.Add(serviceOfferModel);
          }
        }
        this.resetOffersGrid();
      }
    }

    /// <summary>
    /// Returns the live list itself rather than a copy, so its contents change with every later
    /// offer query.
    /// </summary>
    public IEnumerable<Models.ParfumServiceOfferModel> SelectedOfferModels
    {
      get
      {
        return this._offerModelsList;
      }
    }

    /// <summary>
    /// Supplies cell values in virtual mode. It picks the list by GridMode, the row by RowIndex and
    /// the field by the column's DataPropertyName.
    /// </summary>
    private void gingerDataGridViewSelection_CellValueNeeded(
      object sender,
      DataGridViewCellValueEventArgs e)
    {
      // The column index is checked before it is used to index Columns; negative indices mean
      // header cells, which carry no row value.
      if (e.ColumnIndex < 0)
        return;
      string dataPropertyName = this.gingerDataGridViewSelection.Columns[e.ColumnIndex].DataPropertyName;
      if (e.RowIndex < 0)
        return;
      switch (this.GridMode)
      {
        case ParfumServiceOfferWizard2.GridDataMode.brand:
          // A row index past the end of the list leaves the cell empty instead of throwing.
          if (e.RowIndex >= this._brandsList.Count)
            break;
          Models.BrandPM brand = this._brandsList[e.RowIndex];
          if (dataPropertyName == "BrandExistDB")
          {
            // The star is green when the brand exists in the local database and grey otherwise.
            if (this.ParfumService.LocalAromatAdapter.BrandAdapter.LocalExists(brand))
            {
              e.Value = Resources.star_green;
              break;
            }
            e.Value = Resources.star_grey;
            break;
          }
          if (dataPropertyName == "BrandName")
          {
            e.Value = brand.ClearName;
            break;
          }
          if (dataPropertyName == "BrandCountry")
          {
            e.Value = brand.country;
            break;
          }
          break;
        case ParfumServiceOfferWizard2.GridDataMode.line:
          if (e.RowIndex >= this._linesList.Count)
            break;
          Models.LinePM line = this._linesList[e.RowIndex];
          if (dataPropertyName == "LineExistDB")
          {
            if (this.ParfumService.LocalAromatAdapter.LocalExists(line))
            {
              e.Value = Resources.star_green;
              break;
            }
            e.Value = Resources.star_grey;
            break;
          }
          if (dataPropertyName == "LineBrandName")
          {
            // The brand is found by designerID; an unknown brand shows an empty string.
            e.Value = this.ParfumService.BrandsPM.Find(line.designerID)?.ClearName ?? string.Empty;
            break;
          }
          if (dataPropertyName == "LineName")
          {
            e.Value = line.line;
            break;
          }
          if (dataPropertyName == "LineSex")
          {
            e.Value = line.sex;
            break;
          }
          if (dataPropertyName == "LineYear")
          {
            e.Value = line.year;
            break;
          }
          break;
        case ParfumServiceOfferWizard2.GridDataMode.offer:
          if (e.RowIndex >= this._offerModelsList.Count)
            break;
          Models.ParfumServiceOfferModel serviceOfferModel = this._offerModelsList[e.RowIndex];
          if (dataPropertyName == "OfferAromatDefineStatus")
          {
            // The star is grey when the offer has no aromat or none is chosen, green when it
            // matches the chosen ID, and red when it is tied to a different one. Example: with
            // chosen ID 42, an offer AromatID of 17 gives red and 42 gives green.
            if (serviceOfferModel.AromatID <= 0 || this._selectedAromatID == 0)
            {
              e.Value = Resources.star_grey;
              break;
            }
            if (serviceOfferModel.AromatID == this._selectedAromatID)
            {
              e.Value = Resources.star_green;
              break;
            }
            e.Value = Resources.star_red;
            break;
          }
          if (dataPropertyName == "OfferName")
          {
            e.Value = serviceOfferModel.OfferRow.NativeName;
            break;
          }
          if (dataPropertyName == "OfferConcentree")
          {
            e.Value = serviceOfferModel.ProductType;
            break;
          }
          if (dataPropertyName == "OfferDetail")
          {
            e.Value = serviceOfferModel.Comment;
            break;
          }
          if (dataPropertyName == "OfferPack")
          {
            e.Value = serviceOfferModel.Pack;
            break;
          }
          if (dataPropertyName == "OfferPostav")
          {
            e.Value = serviceOfferModel.OfferRow.Document.PartnerName;
            break;
          }
          if (dataPropertyName == "OfferPrice")
          {
            // The price shows two decimals in the current culture, so 12.5 appears as 12.50 or
            // 12,50.
            e.Value = serviceOfferModel.OfferRow.Price.ToString("0.00");
            break;
          }
          if (dataPropertyName == "OfferVolume")
          {
            e.Value = serviceOfferModel.Volume;
            break;
          }
          break;
      }
    }

    /// <summary>
    /// Tooltips use the same mode, row and column lookup as CellValueNeeded.
    /// </summary>
    private void gingerDataGridViewSelection_CellToolTipTextNeeded(
      object sender,
      DataGridViewCellToolTipTextNeededEventArgs e)
    {
      if (e.ColumnIndex < 0)
        return;
      string dataPropertyName = this.gingerDataGridViewSelection.Columns[e.ColumnIndex].DataPropertyName;
      if (e.RowIndex < 0)
        return;
      switch (this.GridMode)
      {
        case ParfumServiceOfferWizard2.GridDataMode.brand:
          if (e.RowIndex >= this._brandsList.Count)
            break;
          Models.BrandPM brand = this._brandsList[e.RowIndex];
          if (dataPropertyName == "BrandExistDB")
          {
            e.ToolTipText = !this.ParfumService.LocalAromatAdapter.BrandAdapter.LocalExists(brand) ? "Этот юренж пока отсутствует в БД" : "Этот бренд внесен в БД";
            break;
          }
          if (dataPropertyName != "BrandSelect")
            break;
          e.ToolTipText = "Нажмите для продолжения";
          break;
        case ParfumServiceOfferWizard2.GridDataMode.line:
          if (e.RowIndex >= this._linesList.Count)
            break;
          Models.LinePM line = this._linesList[e.RowIndex];
          if (dataPropertyName == "LineExistDB")
          {
            e.ToolTipText = !this.ParfumService.LocalAromatAdapter.LocalExists(line) ? "Этот аромат пока отсутствует в БД" : "Этот аромат уже внесен в БД";
            break;
          }
          if (dataPropertyName != "LineSelect")
            break;
          // The Select button tooltip depends on local existence: pick the existing aromat, or add
          // a new one and pick it.
          e.ToolTipText = this.ParfumService.LocalAromatAdapter.LocalExists(line) ? "Нажмите чтобы выбрать аромат из БД" : "Нажмите чтобы внести новый аромат в БД и выбрать";
          break;
        case ParfumServiceOfferWizard2.GridDataMode.offer:
          if (e.RowIndex >= this._offerModelsList.Count)
            break;
          Models.ParfumServiceOfferModel serviceOfferModel = this._offerModelsList[e.RowIndex];
          // The chosen aromat's name is looked up on every tooltip request for an offer row,
          // whichever column it is.
          string aromatName = this.ParfumService.LocalAromatAdapter.GetAromatName(this._selectedAromatID);
          if (!(dataPropertyName == "OfferAromatDefineStatus"))
            break;
          // AromatID 0 means the offer will be linked to the chosen aromat, and an equal ID means
          // it is already linked. Any other ID gives a warning that names the aromat the offer is
          // tied to.
          if (serviceOfferModel.AromatID == 0)
          {
            e.ToolTipText = "Предложение будет привязано к " + aromatName;
            break;
          }
          if (serviceOfferModel.AromatID == this._selectedAromatID)
          {
            e.ToolTipText = "Предложение уже привязано к " + aromatName;
            break;
          }
          e.ToolTipText = "ВНИМАНИЕ! Предложение уже привязано к " + this.ParfumService.LocalAromatAdapter.GetAromatName(serviceOfferModel.AromatID);
          break;
      }
    }

    /// <summary>
    /// Only the Select buttons of the brand and line layouts react; clicks in offer mode are
    /// ignored here.
    /// </summary>
    private void gingerDataGridViewSelection_CellContentClick(
      object sender,
      DataGridViewCellEventArgs e)
    {
      if (e.ColumnIndex < 0)
        return;
      string dataPropertyName = this.gingerDataGridViewSelection.Columns[e.ColumnIndex].DataPropertyName;
      if (e.RowIndex < 0)
        return;
      switch (this.GridMode)
      {
        case ParfumServiceOfferWizard2.GridDataMode.brand:
          if (e.RowIndex >= this._brandsList.Count || !(dataPropertyName == "BrandSelect"))
            break;
          // Moves the grid on to this brand's lines.
          this.setSelectedBrand(this._brandsList[e.RowIndex]);
          break;
        case ParfumServiceOfferWizard2.GridDataMode.line:
          if (e.RowIndex >= this._linesList.Count || !(dataPropertyName == "LineSelect"))
            break;
          // Fixes the aromat that offers are compared against; the grid stays on the lines.
          this.setSelectedAromat(this._linesList[e.RowIndex]);
          break;
      }
    }

    /// <summary>
    /// Uses the offer's native name as the source name, which restarts the screen at the brand
    /// stage.
    /// </summary>
    public void SetOffer(IOfferRow row)
    {
      this.SourceName = row.NativeName;
    }

    public bool Closeable
    {
      get
      {
        return true;
      }
    }

    public void Release()
    {
    }

    public bool AllowCloseNow()
    {
      return true;
    }

    public string Caption
    {
      get
      {
        // Falls back to a fixed caption when no configuration is set.
        return this._config?.DisplayName ?? "Пакетное сопоставление";
      }
    }

    public int ConfigID
    {
      get
      {
        return this._config?.ID ?? 0;
      }
    }

    public GingerAppManager AppManager { get; private set; }

    public void RefreshView()
    {
    }

    /// <summary>
    /// Connects the control to its host. It stores the manager, accepts only a
    /// ConfigGingerComponent, applies that config's extended properties to this control, then looks
    /// up ParfumService. It returns false at the first missing piece after reporting an error; the
    /// visual styler is optional.
    /// </summary>
    public bool SetAppManager(GingerAppManager value, ConfigItem config)
    {
      this.AppManager = value;
      if (this.AppManager == null)
        return false;
      this._config = config as ConfigGingerComponent;
      if (this._config == null)
      {
        this.AppManager.SendConfigurationError(this, config);
        return false;
      }
      // These property values are applied before the service lookup, so they are in place even
      // when the method then fails.
      this._config.GetExtendedConfigProperties().Apply(this);
      this.ParfumService = this.AppManager.GetService(typeof (RaltaTec.ParfumService)) as RaltaTec.ParfumService;
      if (this.ParfumService == null)
      {
        this.AppManager.SendMessage("Сервис парфюмерии не найден", this.GetDisplayName(), MessageLevel.Error);
        return false;
      }
      VisualStyler visualStyler = VisualStyler.TryGetVisualStyler(this.AppManager);
      if (visualStyler != null)
      {
        visualStyler.Apply(this.gingerDataGridViewSelection);
        visualStyler.ApplyControl(this);
      }
      return true;
    }

    /// <summary>
    /// Empty when no configuration is set; popup messages use this as their source name.
    /// </summary>
    public string GetDisplayName()
    {
      return this._config?.DisplayName ?? string.Empty;
    }

    public string GetDescription()
    {
      return this._config?.Description ?? string.Empty;
    }

    private void btnSaveData_Click(object sender, EventArgs e)
    {
      if (this._selectedAromatID == 0)
        return;
      foreach (Models.ParfumServiceOfferModel offerModel in this._offerModelsList)
      {
        offerModel.AromatID = this._selectedAromatID;
        this.ParfumService.PostOfferIdent(offerModel.OfferRow, offerModel.GetIdent());
      }
      this.gingerDataGridViewSelection.Invalidate();
    }

    /// <summary>
    /// Lines need a chosen brand. Without one, the user is told so and the grid goes back to the
    /// brand list.
    /// </summary>
    private void btnParfumData_Click(object sender, EventArgs e)
    {
      if (this._selectedBrand != null)
      {
        ParfumServiceOfferWizard2.LineListGenderFilter linesGenderFilter = this.getLinesGenderFilter();
        ParfumServiceOfferWizard2.LineListConcentreeFilter linesConcentreeFilter = this.getLinesConcentreeFilter();
        this.fillAvailableLines(linesGenderFilter, linesConcentreeFilter);
      }
      else
      {
        this.AppManager.SendPopupMessage("Вначале необходимо выбрать бренд", this.GetDisplayName(), MessageLevel.Info);
        this.fillAvailableBrands();
      }
    }

    private void btnOfferData_Click(object sender, EventArgs e)
    {
      this.fillAvailableOffers();
    }

    /// <summary>
    /// The panel grows by one minimum height per chip row, so with the 33-pixel minimum and 3 rows
    /// it becomes 99 pixels.
    /// </summary>
    private void nameByWordsViewControlSource_OnResetHeight(object sender, EventArgs e)
    {
      int rowCount = this.nameByWordsViewControlSource.GetRowCount();
      this.panelSourceName.Height = this.panelSourceName.MinimumSize.Height * rowCount;
    }

    private void btnBrandData_Click(object sender, EventArgs e)
    {
      this.fillAvailableBrands();
    }

    /// <summary>
    /// none is the default value before any grid layout is built.
    /// </summary>
    public enum GridDataMode
    {
      none,
      brand,
      line,
      offer,
    }

    /// <summary>
    /// all applies no gender restriction.
    /// </summary>
    public enum LineListGenderFilter
    {
      all,
      forMan,
      forWomen,
    }

    /// <summary>
    /// all applies no concentration restriction; each other value keeps only lines of one
    /// concentration.
    /// </summary>
    public enum LineListConcentreeFilter
    {
      all,
      edp,
      edt,
      hair,
    }
  }
}
