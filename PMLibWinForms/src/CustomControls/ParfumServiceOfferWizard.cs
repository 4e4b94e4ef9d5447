/*
 * Runs a four-tab wizard that matches a supplier offer name to a catalogue brand and line, gathers
 * the offers that share those words, and turns them into editable specification models. SetOffer
 * passes the offer name to setNativeName, which builds the brand and line word sets. Choosing a
 * brand fills the lines grid, and choosing a line rebuilds the offer word set; every change to
 * that set reruns setSelectedOffers. The four grids run in virtual mode and read only from their
 * private lists, so each list change must be followed by the matching reset method. SetAppManager
 * must succeed before anything else, because nearly every step goes through the service it looks
 * up.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using RaltaTec.Models;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using GingerWinForms;
using GingerWinForms.Grids;

namespace PMLibWinForms.CustomControls
{
    public partial class ParfumServiceOfferWizard : UserControl, IVisualGingerComponent
    {
        /// <summary>
        /// Column keys for the brands grid. The constructor copies each key into its column's
        /// DataPropertyName, and the value, click and tooltip handlers dispatch on that name rather
        /// than on column index. Reordering columns in the designer is therefore harmless, but a
        /// renamed key must be changed in the constructor and the handlers together.
        /// </summary>
        private static string DATA_PROPERTY_BRAND_NAME = "BrandName";
        private static string DATA_PROPERTY_BRAND_COUNTRY_NAME = "CountryName";
        private static string DATA_PROPERTY_BRAND_NEXT = "Next";
        private static string DATA_PROPERTY_BRAND_ADD_SYNONIM = "AddSynonim";

        /// <summary>
        /// Keys for the lines grid. DATA_PROPERTY_LINE_NEXT and DATA_PROPERTY_LINE_ADD_SYNONIM hold
        /// the same text as their brand counterparts. This causes no clash, because each handler
        /// only looks up columns of its own grid.
        /// </summary>
        private static string DATA_PROPERTY_LINE_NAME = "LineName";
        private static string DATA_PROPERTY_LINE_SEX = "Sex";
        private static string DATA_PROPERTY_LINE_YEAR = "LineYear";
        private static string DATA_PROPERTY_LINE_NEXT = "Next";
        private static string DATA_PROPERTY_LINE_ADD_SYNONIM = "AddSynonim";
        private static string DATA_PROPERTY_LINE_LINK = "LineLink";
        private static string DATA_PROPERTY_LINE_EXIST_BASE = "BaseExists";
        private static string DATA_PROPERTY_LINE_VARIANTS_COUNT = "LineVariantsCount";

        /// <summary>
        /// Keys for the offers grid. The delete and flanker keys are matched in the click handler;
        /// the status, name, price and partner keys are matched in the value handler.
        /// </summary>
        private static string DATA_PROPERTY_OFFER_ROW_STATUS = "OfferRowStatus";
        private static string DATA_PROPERTY_OFFER_ROW_NAME = "OfferRowName";
        private static string DATA_PROPERTY_OFFER_ROW_PRICE = "OfferRowPrice";
        private static string DATA_PROPERTY_OFFER_ROW_PARTNER = "OfferRowPartner";
        private static string DATA_PROPERTY_OFFER_ROW_DELETE = "OfferRowDelete";
        private static string DATA_PROPERTY_OFFER_ROW_ADD_FLANKER = "OfferAddFlanker";

        /// <summary>
        /// Keys for the specifications grid, where one row is one ParfumServiceOfferModel. The
        /// type, volume, pack and spec keys also drive the single-cell edit path, the right-click
        /// edit path and the header sort.
        /// </summary>
        private static string DATA_PROPERTY_OFFER_MODEL_NAME = "OfferNativeName";
        private static string DATA_PROPERTY_OFFER_MODEL_TYPE = "OfferModelType";
        private static string DATA_PROPERTY_OFFER_MODEL_VOLUME = "OfferModelVolume";
        private static string DATA_PROPERTY_OFFER_MODEL_PACK = "OfferModelPack";
        private static string DATA_PROPERTY_OFFER_MODEL_SPEC = "OfferModelSpec";
        private static string DATA_PROPERTY_OFFER_MODEL_REMOVE = "OfferModelRemove";
        private static string DATA_PROPERTY_OFFER_MODEL_PRICE = "OfferModelPrice";
        private static string DATA_PROPERTY_OFFER_MODEL_PARTNER = "OfferModelPartner";
        private static string LINE_AUTO_SELECT = "Автоподбор";

        /// <summary>
        /// Format for the specifications tab header. updateDescription fills {0} with the count of
        /// _selectedOffersList, so with 7 listed offers the header says 7 even when some of them
        /// got no model.
        /// </summary>
        private static string HEADER_SELECT_MODELS = "Уточните спецификации для выбранных {0} предложений.";



        /// <summary>
        /// Raised by btnModelsApply_Click when UseProductModel is false. A handler can read
        /// SelectedOfferModels and SelectedAromatID at that moment.
        /// </summary>
        public event EventHandler OnModelApply;

        /// <summary>
        /// Это событие предназначено для использования в формах и диалогах где пользователю нужно применить только часть моделей из заданного списка
        /// При не нажатии на кнопку применить недоступно событие выбора линий для моделей но выбрать линию все-же можно через список
        /// </summary>
        public event EventHandler<BooleanEventArgs> OnModelApplyNotClose;

        /// <summary>
        /// Raised in OnlyLines mode by the ignore-brand, skip-line and send-query buttons, so the
        /// host can close the wizard.
        /// </summary>
        public event EventHandler OnCancel;

        /// <summary>
        /// Read by btnModelsApply_Click: when true, pressing apply raises no event from this
        /// control.
        /// </summary>
        [Configurable]
        [PropertyDescription("При нажатии кнопки применить в списке моделей для спецификации генерируется OnModelApply иначе переход в список товаров")]
        public bool UseProductModel { get; set; }

        /// <summary>
        /// Records where the offer filter words came from. line means tokenizeLine built them from
        /// the chosen catalogue line; native means tokenizeName built them from the offer name;
        /// none means no words were built. The status column and btnSaveLineInPM act only in line
        /// mode.
        /// </summary>
        public enum SelectionOffersMode { none, line, native }

        /// <summary>
        /// Rows of the brands grid. The fill methods and SetAppManager refill it.
        /// </summary>
        private List<BrandPM> _brandsList = new List<BrandPM>();
        /// <summary>
        /// Words of the offer name offered as brand filters; a selection change reruns
        /// fillBrandsListBySelection.
        /// </summary>
        private WordInfoCollectionEx _brandWordInfoCollection = new WordInfoCollectionEx();

        /// <summary>
        /// Rows of the lines grid. They come from the brand's aromat model collection, from the
        /// brand's own lines, or from GetZenlaToLines.
        /// </summary>
        private List<LinePM> _linesList = new List<LinePM>();
        /// <summary>
        /// Words of the offer name used as line filters; a selection change reruns
        /// fillLinesByLexems.
        /// </summary>
        private WordInfoCollectionEx _lineWordInfoCollection = new WordInfoCollectionEx();

        /// <summary>
        /// Offers that passed setSelectedOffers and were not deleted by hand. They are the rows of
        /// the offers grid and the input of setSelectedOfferModels.
        /// </summary>
        private List<IOfferRow> _selectedOffersList = new List<IOfferRow>();
        /// <summary>
        /// Word set that drives the offer search. Selected words become selection lexems and
        /// excepted words become exception lexems. tokenizeLine or tokenizeName rebuilds it, and
        /// the exception buttons extend it.
        /// </summary>
        private WordInfoCollectionEx _offersWordInfoCollection = new WordInfoCollectionEx();
        /// <summary>
        /// Specification rows built from the chosen offers. SelectedOfferModels exposes them, and
        /// the specifications grid edits them in place.
        /// </summary>
        private List<ParfumServiceOfferModel> _offerModelsList = new List<ParfumServiceOfferModel>();

        ConfigGingerComponent _config = null;
        ParfumService _parfumService = null;
        /// <summary>
        /// Aromat models for one brand. The two line-fill methods rebuild it only when its BrandPM
        /// id differs from the selected brand. tokenizeLine and the lines grid read from it only
        /// when it exists.
        /// </summary>
        ParfumServiceAromatModelCollection _aromatModelsCollection = null;

        bool _onlyLines = false;

        BrandPM _selectedBrand = null;
        LinePM _selectedLine = null;
        /// <summary>
        /// Name of the offer being matched, set only by setNativeName. The auto line fill, the
        /// flanker check and tokenizeName all compare against it.
        /// </summary>
        string _nativeName = null;

        IOfferRow _mainOffer = null;

        /// <summary>
        /// Local aromat chosen for the specifications; 0 means none. setSelectedLine resets it, and
        /// btnSelectedOffersNext and btnSelectAromat set it.
        /// </summary>
        int _selectedAromatID = 0;

        SelectionOffersMode _selectionOfferMode = SelectionOffersMode.none;
        int _offersNameFilterRowCount = 1;

        public ParfumServiceOfferWizard()
        {
            // Column keys are assigned after InitializeComponent so the handlers can tell columns
            // apart by DataPropertyName. The word collections are never reassigned, so the three
            // subscriptions below stay attached even after a collection is cleared.
            InitializeComponent();
            colBrandName.DataPropertyName = DATA_PROPERTY_BRAND_NAME;
            colCountry.DataPropertyName = DATA_PROPERTY_BRAND_COUNTRY_NAME;
            colSelectBrand.DataPropertyName = DATA_PROPERTY_BRAND_NEXT;
            colBrandAddSynonim.DataPropertyName = DATA_PROPERTY_BRAND_ADD_SYNONIM;

            colLineName.DataPropertyName = DATA_PROPERTY_LINE_NAME;
            colGenderLine.DataPropertyName = DATA_PROPERTY_LINE_SEX;
            colYear.DataPropertyName = DATA_PROPERTY_LINE_YEAR;
            colSelOffersToApply.DataPropertyName = DATA_PROPERTY_LINE_NEXT;
            colAppendLineSynonim.DataPropertyName = DATA_PROPERTY_LINE_ADD_SYNONIM;
            colLineLink.DataPropertyName = DATA_PROPERTY_LINE_LINK;
            colLineBaseExists.DataPropertyName = DATA_PROPERTY_LINE_EXIST_BASE;
            colVariantsLineCount.DataPropertyName = DATA_PROPERTY_LINE_VARIANTS_COUNT;

            colOfferAromatStatus.DataPropertyName = DATA_PROPERTY_OFFER_ROW_STATUS;
            colOfferName.DataPropertyName = DATA_PROPERTY_OFFER_ROW_NAME;
            colOfferPrice.DataPropertyName = DATA_PROPERTY_OFFER_ROW_PRICE;
            colPostav.DataPropertyName = DATA_PROPERTY_OFFER_ROW_PARTNER;
            colDelete.DataPropertyName = DATA_PROPERTY_OFFER_ROW_DELETE;
            colOfferGlobalFlanker.DataPropertyName = DATA_PROPERTY_OFFER_ROW_ADD_FLANKER;
            colOfferNativeName.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_NAME;
            colParfumType.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_TYPE;
            colPack.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_PACK;
            colVolume.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_VOLUME;
            colOfferSpec.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_SPEC;
            colRemoveOfferSpec.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_REMOVE;
            colOfferModelPrice.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_PRICE;
            colOfferModelPartner.DataPropertyName = DATA_PROPERTY_OFFER_MODEL_PARTNER;

            _brandWordInfoCollection.SelectionChanged += brandWordInfoCollection_SelectionChanged;
            _lineWordInfoCollection.SelectionChanged += lineWordInfoCollection_SelectionChanged;
            _offersWordInfoCollection.SelectionChanged += offersWordInfoCollection_SelectionChanged;
        }

        public bool OnlyLines
        {
            get
            {
                return _onlyLines;
            }
            set
            {
                // The setter also swaps the captions of the ignore-brand and skip-line buttons.
                setOnlyLines(value);
            }
        }

        public IEnumerable<RaltaTec.Models.ParfumServiceOfferModel> SelectedOfferModels
        {
            get
            {
                // Returns the live list, not a copy, so later edits or BackToBegin change what a
                // caller already holds.
                return _offerModelsList;
            }
        }
        public int SelectedAromatID
        {
            get
            {
                return _selectedAromatID;
            }
        }

        public ParfumService Service
        {
            get
            {
                return _parfumService;
            }
        }

        private string[] tokenize(string input)
        {
            // Splits text with the shared tokenizer and its default delimiters. Every word set in
            // this control is built on it.
            return StringUtils.Tokenize(input, StringUtils.TokenizeDelimeters());
        }


        private string[] tokenizeLineName(string input)
        {
            string[] words = tokenize(input);
            return _parfumService.LexemJoiner.Combine(words, false);
        }

        /// <summary>
        /// True when any element equals any lexem, ignoring case under the current culture. An
        /// empty array on either side gives false. For example, {"Blue","Night"} against {"night"}
        /// gives true.
        /// </summary>
        private static bool arrayContainsAny(string[] array, string[] lexems)
        {
            foreach (string elem in array)
            {
                foreach (string lex in lexems)
                {
                    if (elem.Equals(lex, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Three steps joined by &amp;&amp;. The user picks a translation of the offer name, the
        /// translation is stored as a brand synonym, and then the brand is reset. A cancelled
        /// dialog or a failed step stops the chain and returns false, so the caller rebuilds the
        /// brand words only after all three steps succeed.
        /// </summary>
        private bool addSynonimBrand(RaltaTec.Models.BrandPM brand, string nativeName)
        {
            string translate;
            return _parfumService.OfferService.VisualManager.SelectTranslation(nativeName, out translate)
                && _parfumService.AppendSynonimBrandPM(brand.id, translate)
                && _parfumService.ResetZenlaToBrand(brand);
        }

        /// <summary>
        /// Same chain as addSynonimBrand, but for a line. On true, the lines click handler reruns
        /// the auto fill so the new synonym can match.
        /// </summary>
        private bool addSynonimLine(RaltaTec.Models.LinePM line, string nativeName)
        {
            string translate;
            return _parfumService.OfferService.VisualManager.SelectTranslation(nativeName, out translate)
                && _parfumService.AppendSynonimLinePM(line.id, translate)
                && _parfumService.ResetZenlaToLine(line);
        }

        /// <summary>
        /// Keeps a brand when any word in any selected group is one of the brand's names from
        /// GetAllMeansNames, so groups are joined by OR. The synonym column starts visible and is
        /// hidden by the first brand the loop matches. It therefore stays available when the
        /// selected words matched nothing or nothing was selected.
        /// </summary>
        private void fillBrandsListBySelection()
        {
            _brandsList.Clear();
            resetBrandsGrid();

            colBrandAddSynonim.Visible = true;

            string[][] lexems = _brandWordInfoCollection.ToSelectionArray();

            // With an empty selection, every brand is listed. The loop below then has no words to
            // compare and leaves the list as it is.
            if (lexems.Length == 0)
            {
                _brandsList.AddRange(_parfumService.BrandsPM);
                resetBrandsGrid();
            }

            foreach (BrandPM brand in _parfumService.BrandsPM)
            {
                HashSet<string> brandNames = brand.GetAllMeansNames();
                bool compareSuccess = false;

                foreach (string[] words in lexems)
                {
                    foreach (string word in words)
                    {
                        // HashSet.Contains uses the set's own comparer, so case handling depends
                        // on how GetAllMeansNames built the set.
                        if (brandNames.Contains(word))
                        {
                            compareSuccess = true;
                            break;
                        }
                    }
                    if (compareSuccess)
                    {
                        break;
                    }
                }

                if (compareSuccess)
                {

                    if (colBrandAddSynonim.Visible)
                    {
                        colBrandAddSynonim.Visible = false;
                    }
                    _brandsList.Add(brand);
                }
            }

            resetBrandsGrid();
        }

        /// <summary>
        /// Clears the chosen brand and line so the description labels fall back to their
        /// placeholders, then lists every brand.
        /// </summary>
        private void fillAllBrands()
        {
            _selectedBrand = null;
            _selectedLine = null;

            _brandsList.Clear();
            resetBrandsGrid();
            _brandsList.AddRange(_parfumService.BrandsPM);

            updateDescription();
            resetBrandsGrid();
        }

        /// <summary>
        /// Clears brand and line like fillAllBrands, then keeps brands whose filtering_name
        /// contains the pattern, ignoring case. For example, the pattern "ac" keeps a brand
        /// filtered as "Acme".
        /// </summary>
        private void fillBrandsByText(string pattern)
        {
            _selectedBrand = null;
            _selectedLine = null;

            _brandsList.Clear();
            resetBrandsGrid();

            foreach (BrandPM brand in _parfumService.BrandsPM)
            {
                if (brand.filtering_name.Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                {
                    _brandsList.Add(brand);
                }
            }

            updateDescription();
            resetBrandsGrid();
        }

        /// <summary>
        /// Lists the brand's lines whose name, or any non-empty translation, occurs in the offer
        /// name, ignoring case. For the offer "Acme Blue Night EDT 100ml", a line named "Blue
        /// Night" is kept by its name, and a line with the translation "Night" is kept through that
        /// translation. All line words are first deselected without events, so the word filter
        /// shows nothing selected while the grid holds the automatic result.
        /// </summary>
        private void fillLinesListAuto()
        {
            foreach (WordInfo info in _lineWordInfoCollection)
            {
                info.SetSelectedSilence(false);
            }

            _linesList.Clear();
            resetLinesGrid();

            // With no brand or no offer name, the grid stays empty.
            if (_selectedBrand == null || _nativeName == null)
            {
                return;
            }

            this.Cursor = Cursors.WaitCursor;

            // The collection is reused while the brand id matches and rebuilt on a brand change,
            // so lines of another brand never stay in it.
            if (_aromatModelsCollection == null)
            {
                _aromatModelsCollection = new ParfumServiceAromatModelCollection(_parfumService, _selectedBrand.id);
            }
            else if (_aromatModelsCollection.BrandPM.id != _selectedBrand.id)
            {
                _aromatModelsCollection = new ParfumServiceAromatModelCollection(_parfumService, _selectedBrand.id);
            }

            List<LinePM> allLines = new List<LinePM>();
            allLines.AddRange(_aromatModelsCollection.AllLines);

            foreach (LinePM line in allLines)
            {
                if (_nativeName.Contains(line.line, StringComparison.CurrentCultureIgnoreCase))
                {
                    _linesList.Add(line);
                }
                else
                {
                    foreach (string translation in line.translations)
                    {
                        if (string.IsNullOrEmpty(translation)) { continue; }

                        if (_nativeName.Contains(translation, StringComparison.CurrentCultureIgnoreCase))
                        {
                            _linesList.Add(line);
                            // break keeps a line from being added twice when several translations
                            // match.
                            break;
                        }
                    }
                }
            }

            resetLinesGrid();

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Filters lines by the selected line words. Each selected group must share at least one
        /// word with the tokenized line name, ignoring case: groups are joined by AND and words
        /// inside a group by OR. With groups {"blue"} and {"night","nuit"}, "Blue Nuit" passes,
        /// while "Blue Sky" fails the second group. An empty selection lists every line of the
        /// aromat model collection; a non-empty one scans _selectedBrand.lines.
        /// </summary>
        private void fillLinesByLexems()
        {
            _linesList.Clear();
            resetLinesGrid();

            if (_selectedBrand == null)
            {
                return;
            }

            if (_aromatModelsCollection == null)
            {
                _aromatModelsCollection = new ParfumServiceAromatModelCollection(_parfumService, _selectedBrand.id);
            }
            else if (_aromatModelsCollection.BrandPM.id != _selectedBrand.id)
            {
                _aromatModelsCollection = new ParfumServiceAromatModelCollection(_parfumService, _selectedBrand.id);
            }

            string[][] lexems = _lineWordInfoCollection.ToSelectionArray();

            if ((lexems != null) && (lexems.Length == 0))
            {
                _linesList.AddRange(_aromatModelsCollection.AllLines);
            }
            else
            {
                foreach (LinePM line in _selectedBrand.lines)
                {
                    string[] lineWords = tokenize(line.line);

                    bool compareSuccess = false;

                    // compareSuccess turns true when a group has no word in the line, and the line
                    // is then left out.
                    foreach (string[] words in lexems)
                    {
                        if (!arrayContainsAny(lineWords, words))
                        {
                            compareSuccess = true;
                            break;
                        }
                    }

                    if (!compareSuccess)
                    {
                        _linesList.Add(line);
                    }
                }
            }

            resetLinesGrid();
        }

        /// <summary>
        /// Rebuilds the offer word set from a catalogue line instead of the offer name. Brand words
        /// go in deselected, each with the brand's clear name and translations as outputs. The
        /// engine's parser splits the line's base_name. The concentration found for the line goes
        /// in selected, and the gender goes in deselected. Each stored line exception goes in as a
        /// selected excepted word. A null line empties the set and sets mode none; the view is
        /// refreshed in both cases.
        /// </summary>
        private void tokenizeLine(LinePM line)
        {
            _offersWordInfoCollection.Clear();

            if (line != null)
            {
                //Бренд

                BrandPM brand = _parfumService.BrandsPM.Find(line.BrandPMID);

                if (brand != null)
                {
                    string brandClearName = brand.ClearName;

                    string[] brandWords = tokenize(brandClearName);
                    foreach (string word in brandWords)
                    {
                        WordInfo brandWordInfo = new WordInfo(word);
                        brandWordInfo.OutputWords.Add(brandClearName);
                        foreach (string translation in brand.translations)
                        {
                            brandWordInfo.OutputWords.Add(translation);
                        }
                        brandWordInfo.SetSelectedSilence(false);
                        _offersWordInfoCollection.Add(brandWordInfo);
                    }
                }

                //Линия или аромат

                string lineName = line.base_name;

                foreach (string word in _parfumService.OfferService.Engine.CreateParser(true).Split(lineName, false))
                {
                    WordInfo nameWordInfo = _parfumService.OfferService.Engine.ProduceWordInfo(word);
                    _offersWordInfoCollection.Add(nameWordInfo);
                }

                ConcPM conc;

                // The concentration word is added only when the aromat model collection exists and
                // the service resolves what GenConcentree returns for the line to a ConcPM.
                if ((_aromatModelsCollection != null) && _parfumService.TryGetLexemConcentree(_aromatModelsCollection.GenConcentree(line), out conc))
                {
                    WordInfo concWordInfo = new WordInfo(conc.base_name);
                    foreach (string translation in conc.translations)
                    {
                        concWordInfo.OutputWords.Add(translation);
                    }

                    concWordInfo.SetSelectedSilence(true);
                    _offersWordInfoCollection.Add(concWordInfo);
                }

                GenderPM gender = _parfumService.GendersPM.Find(line.sex);
                if (gender != null)
                {
                    WordInfo genWordInfo = new WordInfo(line.sex);
                    foreach (string translation in gender.translations)
                    {
                        genWordInfo.OutputWords.Add(translation);
                    }
                    genWordInfo.SetSelectedSilence(false);
                    _offersWordInfoCollection.Add(genWordInfo);
                }

                //Исключения из аромата
                foreach (string exception in line.exceptions)
                {
                    // Blank exceptions are skipped so they cannot become empty exclusion words.
                    if (!string.IsNullOrWhiteSpace(exception))
                    {
                        WordInfo expWordInfo = new WordInfo(exception);
                        expWordInfo.Excepted = true;
                        expWordInfo.SetSelectedSilence(true);
                        _offersWordInfoCollection.Add(expWordInfo);
                    }
                }

                _selectionOfferMode = SelectionOffersMode.line;
            }
            else
            {
                _selectionOfferMode = SelectionOffersMode.none;
            }

            nameByWordsViewControlOffers.SetWords(_offersWordInfoCollection);
        }

        /// <summary>
        /// Rebuilds the offer word set from the offer name through the engine's FillCollection,
        /// which also decides the initial selection. A blank name leaves the set empty and sets
        /// mode none.
        /// </summary>
        private void tokenizeName(string nativeName)
        {
            _offersWordInfoCollection.Clear();

            if (string.IsNullOrWhiteSpace(nativeName))
            {
                _selectionOfferMode = SelectionOffersMode.none;
            }
            else
            {
                string[] words = tokenize(nativeName);

                _parfumService.OfferService.Engine.FillCollection(_offersWordInfoCollection, words);
                _selectionOfferMode = SelectionOffersMode.native;
            }

            nameByWordsViewControlOffers.SetWords(_offersWordInfoCollection);
        }

        /// <summary>
        /// Lets the user pick a translation of an offer's name and adds it as an excepted word. The
        /// word is added to the collection before it is selected with event, so the rerun offer
        /// search already includes the new exclusion.
        /// </summary>
        private void addExceptionInOfferList(string nativeName)
        {
            string translate;

            if (_parfumService.OfferService.VisualManager.SelectTranslation(nativeName, out translate))
            {
                WordInfo expWordInfo = new WordInfo(translate);
                expWordInfo.Excepted = true;
                _offersWordInfoCollection.Add(expWordInfo);
                expWordInfo.SetSelectedWithEvent(true);
                nameByWordsViewControlOffers.SetWords(_offersWordInfoCollection);
            }
        }

        /// <summary>
        /// True when the offer name contains a flanker, by base name or non-empty translation, that
        /// is not in existFlankersList, that is, a flanker the reference name lacks. If the
        /// reference "Acme Blue Intense" gives {Intense}, the offer "Acme Blue Intense Sport"
        /// returns true through Sport, and "Acme Blue Intense 50ml" returns false.
        /// </summary>
        private bool offerHasFlanker(IOfferRow row, List<FlankerPM> existFlankersList)
        {
            foreach (FlankerPM flanker in _parfumService.FlankersPM)
            {
                if (row.NativeName.Contains(flanker.base_name, StringComparison.CurrentCultureIgnoreCase) && !existFlankersList.Contains(flanker))
                {
                    return true;
                }
                foreach (string translation in flanker.translations)
                {
                    if (string.IsNullOrWhiteSpace(translation)) continue;

                    if (row.NativeName.Contains(translation, StringComparison.CurrentCultureIgnoreCase) && !existFlankersList.Contains(flanker))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the flankers whose base name or some non-empty translation occurs in the name,
        /// ignoring case. Each flanker is added at most once: the translation check runs only when
        /// the base name did not match, and it stops at the first hit.
        /// </summary>
        private List<FlankerPM> extractFlankers(string inputName)
        {
            List<FlankerPM> flankers = new List<FlankerPM>();

            foreach (FlankerPM flanker in _parfumService.FlankersPM)
            {
                if (inputName.Contains(flanker.base_name, StringComparison.CurrentCultureIgnoreCase))
                {
                    flankers.Add(flanker);
                }
                else
                {
                    bool haveSyn = false;
                    foreach (string translation in flanker.translations)
                    {
                        if (string.IsNullOrWhiteSpace(translation)) continue;
                        if (inputName.Contains(translation, StringComparison.CurrentCultureIgnoreCase))
                        {
                            haveSyn = true;
                            break;
                        }
                    }

                    if (haveSyn)
                    {
                        flankers.Add(flanker);
                    }
                }
            }

            return flankers;
        }

        private void setNativeName(string name)
        {
            // Entry point for a new reference offer name. It drops any chosen brand and line. On a
            // blank name it clears all three word sets. Otherwise it builds the brand words, which
            // also refills the brands grid, and the line words, with every line word deselected.
            // The offer word view is only refreshed here; setSelectedLine builds the offer words
            // themselves later.
            _nativeName = name;

            _selectedBrand = null;
            _selectedLine = null;

            if (string.IsNullOrWhiteSpace(_nativeName))
            {
                _brandWordInfoCollection.Clear();
                _lineWordInfoCollection.Clear();
                _offersWordInfoCollection.Clear();
            }
            else
            {
                string[] wordsArray = tokenize(_nativeName);

                setBrandWordInfos(_nativeName);
                _parfumService.OfferService.Engine.FillCollection(_lineWordInfoCollection, wordsArray);

                foreach (WordInfo info in _lineWordInfoCollection)
                {
                    info.SetSelectedSilence(false);
                }

                nameByWordsViewControlLines.SetWords(_lineWordInfoCollection);
                nameByWordsViewControlOffers.SetWords(_offersWordInfoCollection);
            }
            updateDescription();
        }

        /// <summary>
        /// Joins adjacent tokens with the brand joiner so multi-word brand names become one word,
        /// then marks each result. A known brand name is preselected and shows the brand's base
        /// name as its output. An unknown one is flagged NotPresent and left unselected.
        /// SetSelectedSilence avoids a refill per word; the single fillBrandsListBySelection call
        /// at the end applies the whole selection.
        /// </summary>
        private void setBrandWordInfos(string name)
        {
            _brandWordInfoCollection.Clear();

            string[] tokenWords = tokenize(name);

            string[] combinatedWords = _parfumService.BrandsPM.Joiner.Combine(tokenWords, false);

            for (int i = 0; i < combinatedWords.Length; i++)
            {
                WordInfo brandWordInfo = new WordInfo(combinatedWords[i]);

                if (_parfumService.BrandsPM.IndexNames.ContainsKey(combinatedWords[i]))
                {
                    brandWordInfo.OutputWords.Add(_parfumService.BrandsPM.IndexNames[combinatedWords[i]].base_name);
                    brandWordInfo.SetSelectedSilence(true);
                }
                else
                {
                    brandWordInfo.NotPresent = true;
                    brandWordInfo.SetSelectedSilence(false);
                }
                _brandWordInfoCollection.Add(brandWordInfo);
            }

            fillBrandsListBySelection();

            updateDescription();
        }

        private void setLineWordInfos(string name)
        {
            _lineWordInfoCollection.Clear();

            string[] words = tokenize(name);

            foreach (string word in words)
            {
                WordInfo lineWordInfo = new WordInfo(word);
                lineWordInfo.SetSelectedWithEvent(false);
                _lineWordInfoCollection.Add(lineWordInfo);
            }

            nameByWordsViewControlLines.SetWords(_lineWordInfoCollection);
        }

        private void brandWordInfoCollection_SelectionChanged(object sender, WordInfoEventArgs e)
        {
            fillBrandsListBySelection();
        }

        private void lineWordInfoCollection_SelectionChanged(object sender, WordInfoEventArgs e)
        {
            // fillLinesByLexems already resets the grid, so the second reset only repaints.
            fillLinesByLexems();
            resetLinesGrid();
        }

        private void offersWordInfoCollection_SelectionChanged(object sender, WordInfoEventArgs e)
        {
            setSelectedOffers();
        }

        /// <summary>
        /// Choosing a brand clears the line, rebuilds the offer words from the offer name and fills
        /// the lines grid automatically. When no line name occurs in the offer name, the lines from
        /// GetZenlaToLines are shown instead of an empty grid. A null brand empties the lines
        /// grid.
        /// </summary>
        private void setSelectedBrand(BrandPM brand)
        {
            if (brand == null)
            {
                _selectedBrand = null;
                setSelectedLine(null, SelectionOffersMode.native);

                _linesList.Clear();
                resetLinesGrid();
            }
            else
            {
                _selectedBrand = brand;
                setSelectedLine(null, SelectionOffersMode.native);

                _linesList.Clear();

                fillLinesListAuto();

                if (_linesList.Count == 0)
                {
                    _linesList.AddRange(_parfumService.GetZenlaToLines(_selectedBrand.ItemID));
                }

                resetLinesGrid();
            }

            updateDescription();
        }

        private void setSelectedLine(LinePM line, SelectionOffersMode mode)
        {
            // Resets the chosen aromat ID first, because it belonged to the previous line. A null
            // line rebuilds the offer words from the offer name whatever the mode. For a real
            // line, line mode builds the words from the line, native mode from the offer name, and
            // mode none keeps the current words. The offer list is always reselected afterwards.
            _selectedAromatID = 0;

            if (line == null)
            {
                _selectedLine = null;

                tokenizeName(_nativeName);
                setSelectedOffers();
            }
            else
            {
                _selectedLine = line;

                if (mode == SelectionOffersMode.line)
                {
                    tokenizeLine(line);
                }
                else
                {
                    if (mode == SelectionOffersMode.native)
                    {
                        tokenizeName(_nativeName);
                    }
                }

                setSelectedOffers();
            }

            updateDescription();
        }

        /// <summary>
        /// Runs the offer search with the selected and excepted words, then drops two kinds of
        /// rows. It drops offers carrying a flanker the reference name lacks. It also drops offers
        /// the service already identified, unless the show-linked box is ticked. The reference
        /// name's flankers are extracted once per run, not once per row.
        /// </summary>
        private void setSelectedOffers()
        {
            _selectedOffersList.Clear();
            List<FlankerPM> extractedNameFlankers = extractFlankers(_nativeName ?? string.Empty);

            string[][] selectionLexems = _offersWordInfoCollection.ToSelectionArray();
            string[][] exceptionLexems = _offersWordInfoCollection.ToExceptionArray();

            foreach (IOfferRow row in _parfumService.OfferService.SelectOffersRows(selectionLexems, exceptionLexems))
            {
                if (offerHasFlanker(row, extractedNameFlankers)) continue;

                if (checkBoxShowLinked.Checked || !_parfumService.OfferIsIdented(row))
                {
                    _selectedOffersList.Add(row);
                }
            }

            resetOffersGrid();
        }

        /// <summary>
        /// Builds one model per offer that has no local ident or an incomplete one. Offers with a
        /// complete ident are skipped, so the model list can be shorter than the offer list.
        /// Missing properties are guessed from the offer name, with a negative PackID or
        /// ProductTypeID and a zero Volume counting as unset. For "Acme Blue EDT 100ml", a model
        /// with Volume 0 gets whatever DetectVolume finds in that name.
        /// </summary>
        private void setSelectedOfferModels(IEnumerable<IOfferRow> offers)
        {
            _offerModelsList.Clear();
            foreach (IOfferRow row in offers)
            {
                ParfumServiceLocalIdent ident = _parfumService.GetOfferIdent(row);

                if (ident == null || !ident.IsComplete())
                {
                    ParfumServiceOfferModel model = new ParfumServiceOfferModel(row, _parfumService);

                    //Пытаемся определить свойства из названия
                    if (model.PackID < 0)
                    {
                        model.PackID = _parfumService.DetectLocalPackID(row.NativeName);
                    }
                    if (model.ProductTypeID < 0)
                    {
                        model.ProductTypeID = _parfumService.DetectLocalTypeID(row.NativeName);
                    }
                    if (model.Volume == 0)
                    {
                        model.Volume = _parfumService.DetectVolume(row.NativeName);
                    }

                    _offerModelsList.Add(model);
                }
            }
            resetSpecGrid();
        }

        private void setOnlyLines(bool value)
        {
            // Changes only the two button captions; the buttons check OnlyLines themselves when
            // clicked.
            _onlyLines = value;
            if (_onlyLines)
            {
                btnIgnoreBrand.Text = "Закрыть";
                btnSkipLine.Text = "Закрыть";
            }
            else
            {
                btnIgnoreBrand.Text = "Пропустить";
                btnSkipLine.Text = "Пропустить";
            }
        }


        private void resetBrandsGrid()
        {
            // Setting RowCount to zero first discards every virtual row, so the grid calls
            // CellValueNeeded again for all cells even when the count is unchanged. The other
            // three reset methods work the same way.
            gingerDataGridViewBrands.RowCount = 0;
            gingerDataGridViewBrands.RowCount = _brandsList.Count;
            gingerDataGridViewBrands.Invalidate();
        }

        private void resetLinesGrid()
        {
            gingerDataGridViewLines.RowCount = 0;
            gingerDataGridViewLines.RowCount = _linesList.Count;
            gingerDataGridViewLines.Invalidate();
        }

        private void resetOffersGrid()
        {
            gingerDataGridViewOffers.RowCount = 0;
            gingerDataGridViewOffers.RowCount = _selectedOffersList.Count;
            gingerDataGridViewOffers.Invalidate();
        }



        private void resetSpecGrid()
        {
            gingerDataGridViewSpecifications.RowCount = 0;
            gingerDataGridViewSpecifications.RowCount = _offerModelsList.Count;
            gingerDataGridViewSpecifications.Invalidate();
        }


        /// <summary>
        /// Writes the header and the brand and line labels. A blank offer name shows a prompt and
        /// returns early, leaving the brand and line labels unchanged. Tabs 0 to 2 show the offer
        /// name, tab 3 shows the specification prompt with the offer count, and any other index
        /// clears the text.
        /// </summary>
        private void updateDescription()
        {

            if (string.IsNullOrWhiteSpace(_nativeName))
            {
                labelDescription.Text = "Необходимо выбрать предложение для образца";
                return;
            }

            if (tabControl1.SelectedIndex == 0)
            {
                labelDescription.Text = _nativeName;
            }
            else if (tabControl1.SelectedIndex == 1)
            {
                labelDescription.Text = _nativeName;
            }
            else if (tabControl1.SelectedIndex == 2)
            {
                labelDescription.Text = _nativeName;
            }
            else if (tabControl1.SelectedIndex == 3)
            {
                labelDescription.Text = string.Format(HEADER_SELECT_MODELS, _selectedOffersList.Count);
            }
            else
            {
                labelDescription.Text = string.Empty;
            }

            // Null-propagation gives placeholder text when no brand or line is chosen.
            lblSelectedBrandName.Text = _selectedBrand?.name ?? "Бренд не выбран";
            lblSelectedAromatName.Text = _selectedLine?.line ?? "Линия не выбрана";
        }

        public bool Closeable => true;

        public GingerAppManager AppManager { get; private set; }

        /// <summary>
        /// Until SetAppManager stores a config, the caption falls back to fixed text and the ID to
        /// 0.
        /// </summary>
        public string Caption => _config?.DisplayName ?? "Сервис парфюмерии";

        public int ConfigID => _config?.ID ?? 0;

        public bool AllowCloseNow()
        {
            return true;
        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public void RefreshView()
        {
        }

        public void Release()
        {
            // Drops only the app manager reference; the service and the lists stay as they are.
            if (AppManager != null)
            {
                AppManager = null;
            }
        }

        public void SetOffer(IOfferRow row)
        {
            // The row is kept as the main offer, and its name is matched.
            _mainOffer = row;
            setNativeName(row.NativeName);
        }

        public IEnumerable<IOfferRow> GetOffers()
        {
            // Adds _mainOffer to the live selection list when it is not already there, then
            // returns that same list. A second call therefore adds nothing more, and the caller
            // sees later edits.
            if (!_selectedOffersList.Contains(_mainOffer))
            {
                _selectedOffersList.Add(_mainOffer);
            }

            return _selectedOffersList;
        }

        /// <summary>
        /// Connects the control to its host. The manager is stored first so a config error can be
        /// reported through it. The method returns false when the manager is null, when the config
        /// is not a ConfigGingerComponent, or when no ParfumService is registered. On success it
        /// loads all brands and applies the host's visual style to the four grids and the control.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;

            if (AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;

            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (_parfumService == null)
            {
                return false;
            }

            _brandsList.Clear();
            _brandsList.AddRange(_parfumService.BrandsPM);
            resetBrandsGrid();

            VisualStyler visualStyler = VisualStyler.TryGetVisualStyler(AppManager);
            if (visualStyler != null)
            {
                visualStyler.Apply(gingerDataGridViewBrands);
                visualStyler.Apply(gingerDataGridViewLines);
                visualStyler.Apply(gingerDataGridViewOffers);
                visualStyler.Apply(gingerDataGridViewSpecifications);
                visualStyler.ApplyControl(this);
            }

            updateDescription();

            return true;
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            updateDescription();
        }

        // brands grid
        private void gingerDataGridViewBrands_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Rows outside the list are ignored, which also covers the moment between the two
            // RowCount assignments. Button columns get no value here because they use their column
            // text.
            if (e.RowIndex < 0 || e.RowIndex >= _brandsList.Count) return;

            // The ?? keeps Equals from running on null for a column without a DataPropertyName.
            string dataPropertyName = gingerDataGridViewBrands.Columns[e.ColumnIndex].DataPropertyName ?? string.Empty;

            if (dataPropertyName.Equals(DATA_PROPERTY_BRAND_NAME))
            {
                e.Value = _brandsList[e.RowIndex].ClearName;
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_BRAND_COUNTRY_NAME))
            {
                e.Value = _brandsList[e.RowIndex].country;
            }
            else
            {
                return;
            }
        }

        // lines grid
        private void gingerDataGridViewLines_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _linesList.Count) return;

            LinePM line = _linesList[e.RowIndex];

            string dataPropertyName = gingerDataGridViewLines.Columns[e.ColumnIndex].DataPropertyName;

            // Sex maps to an icon: "male" and "female" each pick their own, and any other value
            // picks the unisex icon. The base column shows whether the line already exists
            // locally. The variants column stays blank until the aromat model collection is
            // loaded.
            if (dataPropertyName.Equals(DATA_PROPERTY_LINE_SEX))
            {
                if (line.sex == "male")
                {
                    e.Value = GingerWinForms.Properties.Resources.male_16;
                }
                else if (line.sex == "female")
                {
                    e.Value = GingerWinForms.Properties.Resources.female_16;
                }
                else
                {
                    e.Value = GingerWinForms.Properties.Resources.unisex_16;
                }
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_LINE_NAME))
            {
                e.Value = line.name;
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_LINE_YEAR))
            {
                e.Value = line.year;
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_LINE_EXIST_BASE))
            {
                if (_parfumService.LocalAromatAdapter.LocalExists(line))
                {
                    e.Value = PMLibWinForms.Properties.Resources.element_ok;
                }
                else
                {
                    e.Value = PMLibWinForms.Properties.Resources.element_new;
                }
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_LINE_VARIANTS_COUNT))
            {
                if (_aromatModelsCollection != null)
                {
                    e.Value = _aromatModelsCollection.GetVaraintsCount(line);
                }
            }
            else
            {
                return;
            }
        }

        // offers grid
        private void gingerDataGridViewOffers_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _selectedOffersList.Count) return;

            IOfferRow row = _selectedOffersList[e.RowIndex];

            string dataPropertyName = gingerDataGridViewOffers.Columns[e.ColumnIndex].DataPropertyName;

            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_STATUS))
            {
                // The status star is drawn only in line mode with a chosen line. Grey means the
                // offer has no local aromat. Yellow means the aromat has no catalogue id. Green
                // means the aromat maps to the chosen line, and red means it maps to another line.
                if ((_selectedLine != null) && (_selectionOfferMode == SelectionOffersMode.line))
                {
                    int aromatID = _parfumService.GetOfferIdent(_selectedOffersList[e.RowIndex]).AromatID;

                    if (aromatID > 0)
                    {
                        int linePmID = _parfumService.LocalAromatAdapter.GetZenlaToID(aromatID);

                        if (linePmID > 0)
                        {
                            if (linePmID == _selectedLine.id)
                            {
                                e.Value = Properties.Resources.star_green;
                            }
                            else
                            {
                                e.Value = Properties.Resources.star_red;
                            }
                        }
                        else
                        {
                            e.Value = Properties.Resources.star_yellow;
                        }
                    }
                    else
                    {
                        e.Value = Properties.Resources.star_grey;
                    }
                }
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_NAME))
            {
                e.Value = row.NativeName;
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_PRICE))
            {
                // Shows two decimals in the current culture, so 12.5 shows as 12.50.
                e.Value = row.Price.ToString("0.00");
            }
            else if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_PARTNER))
            {
                e.Value = row.Document.PartnerName;
            }
        }

        private void gingerDataGridViewSpecifications_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _offerModelsList.Count) return;

            ParfumServiceOfferModel model = _offerModelsList[e.RowIndex];

            string dataPropertyName = gingerDataGridViewSpecifications.Columns[e.ColumnIndex].DataPropertyName;

            // Each branch returns at once, so only one property is read per cell. The price is
            // passed as the raw value, not formatted as in the offers grid.
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_NAME))
            {
                e.Value = model.OfferRow.NativeName; return;
            }


            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PACK))
            {
                e.Value = model.Pack; return;
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_TYPE))
            {
                e.Value = model.ProductType; return;
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_VOLUME))
            {
                e.Value = model.Volume; return;
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_SPEC))
            {
                e.Value = model.Comment; return;
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PRICE))
            {
                e.Value = model.OfferRow.Price;
                return;
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PARTNER))
            {
                e.Value = model.OfferRow.Document.PartnerName;
                return;
            }
        }

        private void gingerDataGridViewBrands_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _brandsList.Count) return;

            string dataPropertyName = gingerDataGridViewBrands.Columns[e.ColumnIndex].DataPropertyName ?? string.Empty;

            // Select moves to the lines tab after setSelectedBrand has filled it. A successful
            // synonym save rebuilds the brand words from the offer name, which refilters the brand
            // list using the new synonym.
            if (dataPropertyName.Equals(DATA_PROPERTY_BRAND_NEXT))
            {
                setSelectedBrand(_brandsList[e.RowIndex]);
                tabControl1.SelectedIndex = 1;
            }
            else
            {
                if (dataPropertyName.Equals(DATA_PROPERTY_BRAND_ADD_SYNONIM))
                {
                    if (addSynonimBrand(_brandsList[e.RowIndex], _nativeName))
                    {
                        setBrandWordInfos(_nativeName);
                    }
                }
            }
        }

        private void openLineLink(LinePM line)
        {
            ShellUtils.OpenFile(line.link);
        }

        private void gingerDataGridViewLines_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex > _linesList.Count) return;

            string dataPropertyName = gingerDataGridViewLines.Columns[e.ColumnIndex].DataPropertyName ?? string.Empty;

            // Select sets the line in line mode, so the offer words come from the catalogue line,
            // then opens the offers tab. The synonym button reruns the auto fill after a
            // successful save, and the site button opens the line's link.
            if (dataPropertyName.Equals(DATA_PROPERTY_LINE_NEXT))
            {
                setSelectedLine(_linesList[e.RowIndex], SelectionOffersMode.line);
                setSelectedOffers();
                tabControl1.SelectedIndex = 2;
            }
            else
            {
                if (dataPropertyName.Equals(DATA_PROPERTY_LINE_ADD_SYNONIM))
                {
                    if (addSynonimLine(_linesList[e.RowIndex], _nativeName))
                    {
                        fillLinesListAuto();
                    }
                }
                else
                {
                    if (dataPropertyName.Equals(DATA_PROPERTY_LINE_LINK))
                    {
                        openLineLink(_linesList[e.RowIndex]);
                    }
                }
            }
        }

        private void gingerDataGridViewOffers_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _selectedOffersList.Count) return;

            IOfferRow row = _selectedOffersList[e.RowIndex];

            int rowIndex = e.RowIndex;
            int columnIndex = e.ColumnIndex;

            string dataPropertyName = gingerDataGridViewOffers.Columns[e.ColumnIndex].DataPropertyName;

            // Delete removes the row from the current result only; the next setSelectedOffers run
            // can bring it back. The current cell stays on the same index, or on the last row when
            // the removed row was last. With 5 rows, deleting index 4 leaves 4 rows and selects
            // index 3.
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_DELETE)) //Удалить из списка
            {
                _selectedOffersList.Remove(row);
                resetOffersGrid();
                if (_selectedOffersList.Count == 0) return;
                if (rowIndex >= _selectedOffersList.Count) rowIndex = _selectedOffersList.Count - 1;
                gingerDataGridViewOffers.CurrentCell = gingerDataGridViewOffers[columnIndex, rowIndex];
            }
            else
            {
                if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_ADD_FLANKER))
                {
                    // Turns a translation of this row's name into an exclusion word, which reruns
                    // the search.
                    addExceptionInOfferList(_selectedOffersList[e.RowIndex].NativeName);
                }
            }
        }

        /// <summary>
        /// Removes a model, or edits one property of one model through a dialog. Type and pack use
        /// the local adapters' pickers with the current ID preselected. Volume uses a decimal
        /// editor, and the spec uses a short text editor with known detail strings as suggestions.
        /// A cancelled dialog changes nothing.
        /// </summary>
        private void gingerDataGridViewSpecifications_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _offerModelsList.Count) return;


            string dataPropertyName = gingerDataGridViewSpecifications.Columns[e.ColumnIndex].DataPropertyName;

            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_REMOVE))
            {
                int rowIndex = e.RowIndex;
                int columnIndex = e.ColumnIndex;
                _offerModelsList.RemoveAt(rowIndex);

                resetSpecGrid();

                if (_offerModelsList.Count == 0)
                {
                    return;
                }

                // When the removed row was the last one, no current cell is set.
                if (rowIndex >= _offerModelsList.Count) return;
                gingerDataGridViewSpecifications.CurrentCell = gingerDataGridViewSpecifications[columnIndex, rowIndex];
                return;
            }

            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_TYPE))
            {
                int parfumTypeID;
                if (_parfumService.LocalProductTypeAdapter.SelectLocalID(out parfumTypeID, _offerModelsList[e.RowIndex].ProductTypeID))
                {
                    _offerModelsList[e.RowIndex].ProductTypeID = parfumTypeID;
                }
            }
            else
            {
                if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PACK))
                {
                    int parfumPackID;
                    if (_parfumService.LocalPackAdapter.SelectLocalID(out parfumPackID, _offerModelsList[e.RowIndex].PackID))
                    {
                        _offerModelsList[e.RowIndex].PackID = parfumPackID;
                    }
                }
                else
                {
                    if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_VOLUME))
                    {
                        decimal newValue;
                        if (AppManager.VisualComponentsManager.EditDecimal(_offerModelsList[e.RowIndex].Volume, "Объем / вес", "Изменить значение в ячейке", out newValue))
                        {
                            _offerModelsList[e.RowIndex].Volume = newValue;
                        }
                    }
                    else
                    {
                        if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_SPEC))
                        {
                            string newDetail;
                            if (AppManager.VisualComponentsManager.EditStringShort(_offerModelsList[e.RowIndex].Comment, "Спецификация", "Изменить значение в ячейке", out newDetail, _parfumService.GetOfferIdentDetailStrings()))
                            {
                                // Append returns an ID for the detail text, and the model stores
                                // it as DetailID.
                                _offerModelsList[e.RowIndex].DetailID = _parfumService.LocalDetailAdapter.Append(newDetail);
                            }
                        }
                    }
                }
            }
        }

        private void gingerDataGridViewSpecifications_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A right-click with several cells selected sets one value for all of them. All cells
            // must be in one column, and only type, pack and volume are handled; other columns do
            // nothing. The dialog starts from the clicked row's value, and the chosen value is
            // written to every selected row before the grid repaints.
            if (e.Button == MouseButtons.Right && gingerDataGridViewSpecifications.SelectedCells.Count > 1)
            {
                int[] selectedColumns = selectectCellColumnIndex(gingerDataGridViewSpecifications);

                if (selectedColumns.Length > 1)
                {
                    AppManager.SendPopupMessage("Для изменения значений выберите ячейки в одной колонке", GetDisplayName(), MessageLevel.Warning);

                    return;
                }

                // selectedColumns holds exactly one entry here: more than one returned above, and
                // a selection of more than one cell gives at least one.
                string dataPropertyName = gingerDataGridViewSpecifications.Columns[selectedColumns[0]].DataPropertyName;

                int[] selectedRows = selectedCellRowsIndex(gingerDataGridViewSpecifications);

                if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_TYPE))
                {
                    int parfumTypeID;
                    if (_parfumService.LocalProductTypeAdapter.SelectLocalID(out parfumTypeID, _offerModelsList[e.RowIndex].ProductTypeID))
                    {
                        foreach (int rowIndex in selectedRows)
                        {
                            _offerModelsList[rowIndex].ProductTypeID = parfumTypeID;
                        }
                        gingerDataGridViewSpecifications.Invalidate();
                        return;
                    }
                    return;
                }
                if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PACK))
                {
                    int parfumPackID;
                    if (_parfumService.LocalPackAdapter.SelectLocalID(out parfumPackID, _offerModelsList[e.RowIndex].PackID))
                    {
                        foreach (int rowIndex in selectedRows)
                        {
                            _offerModelsList[rowIndex].PackID = parfumPackID;
                        }
                        gingerDataGridViewSpecifications.Invalidate();
                    }
                    return;
                }
                if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_VOLUME))
                {
                    decimal newValue;
                    if (AppManager.VisualComponentsManager.EditDecimal(_offerModelsList[e.RowIndex].Volume, "Объем / вес", "Проставить значение во все выбранные ячейки", out newValue))
                    {
                        foreach (int rowIndex in selectedRows)
                        {
                            _offerModelsList[rowIndex].Volume = newValue;
                        }
                        gingerDataGridViewSpecifications.Invalidate();
                    }
                    return;
                }
            }
        }


        /// <summary>
        /// Comparers for the header sort; each sorts ascending by one property.
        /// </summary>
        private static int compare_offer_modela_type(ParfumServiceOfferModel m1, ParfumServiceOfferModel m2)
        {
            return m1.ProductType.CompareTo(m2.ProductType);
        }
        private static int compare_offer_modela_vol(ParfumServiceOfferModel m1, ParfumServiceOfferModel m2)
        {
            return m1.Volume.CompareTo(m2.Volume);
        }
        private static int compare_offer_modela_pack(ParfumServiceOfferModel m1, ParfumServiceOfferModel m2)
        {
            return m1.Pack.CompareTo(m2.Pack);
        }
        private static int compare_offer_modela_detail(ParfumServiceOfferModel m1, ParfumServiceOfferModel m2)
        {
            return m1.Comment.CompareTo(m2.Comment);
        }
        private static int compare_offer_modela_offer_name(ParfumServiceOfferModel m1, ParfumServiceOfferModel m2)
        {
            return m1.OfferRow.NativeName.CompareTo(m2.OfferRow.NativeName);
        }
        private static int compare_offer_modela_price(ParfumServiceOfferModel m1, ParfumServiceOfferModel m2)
        {
            return m1.OfferRow.Price.CompareTo(m2.OfferRow.Price);
        }

        /// <summary>
        /// Sorts the models by the clicked column, always ascending, so a second click sorts again
        /// without reversing. List.Sort is not stable, so rows with equal keys may swap. The remove
        /// and partner columns are not matched and only cause a repaint.
        /// </summary>
        private void gingerDataGridViewSpecifications_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex < 0 || e.ColumnIndex >= gingerDataGridViewSpecifications.ColumnCount)
            {
                return;
            }

            string dataPropertyName = gingerDataGridViewSpecifications.Columns[e.ColumnIndex].DataPropertyName;

            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_NAME))
            {
                _offerModelsList.Sort(compare_offer_modela_offer_name);
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PACK))
            {
                _offerModelsList.Sort(compare_offer_modela_pack);
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_TYPE))
            {
                _offerModelsList.Sort(compare_offer_modela_type);
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_VOLUME))
            {
                _offerModelsList.Sort(compare_offer_modela_vol);
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_SPEC))
            {
                _offerModelsList.Sort(compare_offer_modela_detail);
            }
            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_PRICE))
            {
                _offerModelsList.Sort(compare_offer_modela_price);
            }
            gingerDataGridViewSpecifications.Invalidate();
        }

        /// <summary>
        /// Tooltips are given only for the two button columns; the select tooltip names the brand
        /// in that row.
        /// </summary>
        private void gingerDataGridViewBrands_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _brandsList.Count) return;

            string dataPropertyName = gingerDataGridViewBrands.Columns[e.ColumnIndex].DataPropertyName ?? string.Empty;

            if (dataPropertyName.Equals(DATA_PROPERTY_BRAND_ADD_SYNONIM))
            {
                e.ToolTipText = "Добавить синоним бренда для дальнейшего использования";
            }
            else
            {
                if (dataPropertyName.Equals(DATA_PROPERTY_BRAND_NEXT))
                {
                    e.ToolTipText = "Перейти к выбору аромата " + _brandsList[e.RowIndex].ClearName;
                }
            }
        }

        private void gingerDataGridViewOffers_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _selectedOffersList.Count) return;

            string dataPropertyName = gingerDataGridViewOffers.Columns[e.ColumnIndex].DataPropertyName;

            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_ROW_DELETE))
            {
                e.ToolTipText = "Исключить из списка";
            }
        }

        private void gingerDataGridViewSpecifications_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _offerModelsList.Count) return;

            string dataPropertyName = gingerDataGridViewSpecifications.Columns[e.ColumnIndex].DataPropertyName;

            if (dataPropertyName.Equals(DATA_PROPERTY_OFFER_MODEL_REMOVE))
            {
                e.ToolTipText = "Исключить из списка";
            }
        }

        /// <summary>
        /// Clears brand and line, which rebuilds the offer words from the offer name; the tab does
        /// not change. In OnlyLines mode it then tells the host to close.
        /// </summary>
        private void btnIgnoreBrand_Click(object sender, EventArgs e)
        {
            setSelectedBrand(null);

            if (OnlyLines)
            {
                OnCancel?.Invoke(this, EventArgs.Empty);
            }
        }

        private void btnAutoFillLines_Click(object sender, EventArgs e)
        {
            fillLinesListAuto();
        }

        /// <summary>
        /// Outside OnlyLines mode, continues without a line: offers are searched by the offer name
        /// and the offers tab opens.
        /// </summary>
        private void btnSkipLine_Click(object sender, EventArgs e)
        {
            if (OnlyLines)
            {
                OnCancel?.Invoke(this, new EventArgs());
            }
            else
            {
                setSelectedLine(null, SelectionOffersMode.native);
                setSelectedOffers();
                tabControl1.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Deselects every line word without events and resets the word buttons. fillLinesByLexems
        /// then sees an empty selection and lists all lines of the brand.
        /// </summary>
        private void btnShowAllLines_Click(object sender, EventArgs e)
        {
            foreach (WordInfo info in _lineWordInfoCollection)
            {
                info.SetSelectedSilence(false);
            }

            nameByWordsViewControlLines.ResetButtonsState();
            fillLinesByLexems();
            resetLinesGrid();
        }

        private void btnBackToBrands_Click(object sender, EventArgs e)
        {
            // With a null line, setSelectedLine ignores the mode, so mode none still rebuilds the
            // offer words from the offer name.
            setSelectedLine(null, SelectionOffersMode.none);
            tabControl1.SelectedIndex = 0;
        }

        /// <summary>
        /// Offers the words of every listed offer as suggestions, with duplicates removed by the
        /// HashSet. The entered text is added as an excepted word and selected with event, which
        /// reruns the offer search.
        /// </summary>
        private void btnAddMinusOffers_Click(object sender, EventArgs e)
        {
            HashSet<string> lexems = new HashSet<string>();

            foreach (IOfferRow offer in _selectedOffersList)
            {
                IEnumerable<string> offerL = offer.GetLexems(true);

                foreach (string word in offerL)
                {
                    lexems.Add(word);
                }
            }

            string exceptWord;

            if (AppManager.VisualComponentsManager.EditStringShort(string.Empty, "Исключить", "Добавить слово / фразу для исключения предложений из списка", out exceptWord, lexems.ToArray()))
            {
                WordInfo expWordInfo = new WordInfo(exceptWord);
                expWordInfo.Excepted = true;
                _offersWordInfoCollection.Add(expWordInfo);
                expWordInfo.SetSelectedWithEvent(true);
                nameByWordsViewControlOffers.SetWords(_offersWordInfoCollection);
            }
        }

        /// <summary>
        /// With a chosen line, flips the offer words between the line's words and the offer name's
        /// words. Without a line, it always uses the offer name. The tokenize methods also set the
        /// mode themselves.
        /// </summary>
        private void btnSwitchToNativeNameWords_Click(object sender, EventArgs e)
        {
            if (_selectedLine != null)
            {
                if (_selectionOfferMode == SelectionOffersMode.line)
                {
                    _selectionOfferMode = SelectionOffersMode.native;
                    tokenizeName(_nativeName);
                }
                else
                {
                    _selectionOfferMode = SelectionOffersMode.line;
                    tokenizeLine(_selectedLine);
                }

                setSelectedOffers();
            }
            else
            {
                _selectionOfferMode = SelectionOffersMode.native;
                tokenizeName(_nativeName);
                setSelectedOffers();
            }
        }

        /// <summary>
        /// Resolves the local aromat of the chosen line and shows its name. Without a line, the ID
        /// is 0 and the label turns red to prompt a choice. Models are built from the current offer
        /// list before the specifications tab opens.
        /// </summary>
        private void btnSelectedOffersNext_Click(object sender, EventArgs e)
        {
            if (_selectedLine != null)
            {
                _selectedAromatID = _parfumService.LocalAromatAdapter.GetLocalID(_selectedLine);
                labelSelectedBaseAromat.ForeColor = SystemColors.ControlText;
                labelSelectedBaseAromat.Text = _parfumService.LocalAromatAdapter.GetAromatName(_selectedAromatID);
            }
            else
            {
                _selectedAromatID = 0;
                labelSelectedBaseAromat.ForeColor = Color.Red;
                labelSelectedBaseAromat.Text = "Выберите аромат!";
            }

            setSelectedOfferModels(_selectedOffersList);
            tabControl1.SelectedIndex = 3;
        }

        /// <summary>
        /// Saves to the catalogue line every excepted word it does not already hold, compared
        /// ignoring case, then resets the line. This is allowed only in line mode, because in
        /// native mode the words do not belong to a line.
        /// </summary>
        private void btnSaveLineInPM_Click(object sender, EventArgs e)
        {
            if ((_selectedLine != null) && (_selectionOfferMode == SelectionOffersMode.line))
            {
                HashSet<string> currentExceptionWords = new HashSet<string>(_selectedLine.exceptions, StringComparer.CurrentCultureIgnoreCase);

                foreach (WordInfo info in _offersWordInfoCollection)
                {
                    if (info.Excepted)
                    {
                        if (!currentExceptionWords.Contains(info.InputWord))
                        {
                            _parfumService.AppendExceptionLinePM(_selectedLine.ItemID, info.InputWord);
                        }
                    }
                }

                _parfumService.ResetZenlaToLine(_selectedLine);
            }
            else
            {
                AppManager.SendMessage("Сохранять можно только ароматы ZenlaTo", MessageLevel.Warning);
            }
        }

        private void btnBackToAromat_Click(object sender, EventArgs e)
        {
            // Clears the line and rebuilds the offer words from the offer name. It then returns to
            // the lines tab when a brand is chosen, and to the brands tab otherwise.
            setSelectedLine(null, SelectionOffersMode.line);
            if (_selectedBrand != null)
            {
                tabControl1.SelectedIndex = 1;
            }
            else
            {
                tabControl1.SelectedIndex = 0;
            }
        }

        private void checkBoxShowLinked_CheckedChanged(object sender, EventArgs e)
        {
            // Reruns the search so already identified offers are shown or hidden.
            setSelectedOffers();
        }

        private void btnSelectAromat_Click(object sender, EventArgs e)
        {
            int newLocalID;
            // Opens the local aromat picker with the current ID; the label is updated only on
            // confirm.
            if (_parfumService.LocalAromatAdapter.SelectLocalID(out newLocalID, _selectedAromatID))
            {
                _selectedAromatID = newLocalID;
                labelSelectedBaseAromat.Text = _parfumService.LocalAromatAdapter.GetAromatName(_selectedAromatID);
            }
        }

        /// <summary>
        /// Distinct column indexes of the selected cells; the order of the result is not defined.
        /// </summary>
        private int[] selectectCellColumnIndex(DataGridView grid)
        {
            HashSet<int> columns = new HashSet<int>();

            foreach (DataGridViewCell cell in grid.SelectedCells)
            {
                columns.Add(cell.ColumnIndex);
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Distinct row indexes of the selected cells, used as the targets of a bulk edit.
        /// </summary>
        private int[] selectedCellRowsIndex(DataGridView grid)
        {
            HashSet<int> rows = new HashSet<int>();

            foreach (DataGridViewCell cell in grid.SelectedCells)
            {
                rows.Add(cell.RowIndex);
            }

            return rows.ToArray();
        }


        private void nameByWordsViewControlLines_Resize(object sender, EventArgs e)
        {
            // Fits the filter panel to the word rows. With the 40-pixel minimum height and 3 rows,
            // the panel becomes 120 pixels high.
            panelLineFilter.Height = nameByWordsViewControlLines.GetRowCount() * nameByWordsViewControlLines.MinimumSize.Height;
        }

        private void nameByWordsViewControlOffers_Resize(object sender, EventArgs e)
        {
            // Same fit for the offers filter panel, so wrapped word buttons stay visible above the
            // grid.
            panelOfferFilter.Height = nameByWordsViewControlOffers.GetRowCount() * nameByWordsViewControlOffers.MinimumSize.Height;
        }

        private void btnModelsApply_Click(object sender, EventArgs e)
        {
            // Raises OnModelApply only when UseProductModel is false; otherwise the click does
            // nothing here.
            if (!UseProductModel)
            {
                OnModelApply?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Public reset for the host: empties the models, clears brand and line, and shows the
        /// brands tab. The offer name and its word sets are kept.
        /// </summary>
        public void BackToBegin()
        {
            _offerModelsList.Clear();
            resetSpecGrid();
            setSelectedBrand(null);
            tabControl1.SelectedIndex = 0;
        }

        private void nameByWordsViewControlOffers_WordInfoDetail(object sender, WordInfoEventArgs e)
        {
            // Opens the word editor for the clicked offer word. On confirm the word is selected
            // with event, which reruns the offer search.
            if (_parfumService.OfferService.EditWordInfoDialog(e.Info))
            {
                e.Info.SetSelectedWithEvent(true);
            }
        }

        private void btnSendQueryPM_Click(object sender, EventArgs e)
        {
            // Sends a rescan request for the chosen brand through MobilePMService when that
            // service is registered. Without a brand or the service, nothing happens. In OnlyLines
            // mode the wizard then closes.
            MobilePMService mobileService = AppManager.GetService(typeof(MobilePMService)) as MobilePMService;

            if ((mobileService != null) && (_selectedBrand != null))
            {
                mobileService.SendUpdateLinesRequest(_selectedBrand.id);

                if (OnlyLines)
                {
                    OnCancel?.Invoke(this, new EventArgs());
                }
            }
        }

        private void btnReloadLinesFromSite_Click(object sender, EventArgs e)
        {
            // Refills the lines only when the service reports new lines for the brand.
            if (_selectedBrand != null && (_parfumService.CheckNewZenlaToBrandLines(_selectedBrand) > 0))
            {
                fillLinesByLexems();
            }
        }

        private void nameByWordsViewControlOffers_SizeChanged(object sender, EventArgs e)
        {
            if (nameByWordsViewControlOffers.GetRowCount() != _offersNameFilterRowCount)
            {
                _offersNameFilterRowCount = nameByWordsViewControlOffers.GetRowCount();

                nameByWordsViewControlOffers.ResetHeight();
            }
        }

        private void nameByWordsViewControlOffers_OnResetHeight(object sender, EventArgs e)
        {
            panelOfferFilter.Height = nameByWordsViewControlOffers.Height;
        }

        private void btnModelApplyAndReturnLines_Click(object sender, EventArgs e)
        {
            // The host sets args.Result to true to accept. Only then is the line cleared and the
            // wizard returned to the lines or brands tab. With no handler or a false result, the
            // wizard stays on the specifications tab.
            BooleanEventArgs args = new BooleanEventArgs(false);

            OnModelApplyNotClose?.Invoke(this, args);

            if (args.Result)
            {
                setSelectedLine(null, SelectionOffersMode.line);
                if (_selectedBrand != null)
                {
                    tabControl1.SelectedIndex = 1;
                }
                else
                {
                    tabControl1.SelectedIndex = 0;
                }
            }
        }

        private void btnShowAllBrands_Click(object sender, EventArgs e)
        {
            // Clears the search box and lists every brand.
            textBoxBrandSearch.Text = string.Empty;
            fillAllBrands();
        }

        private void btnExecBrandSearch_Click(object sender, EventArgs e)
        {
            // A blank query only shows a warning. A query with no match shows a notice and
            // restores the full list instead of leaving the grid empty.
            if (string.IsNullOrWhiteSpace(textBoxBrandSearch.Text))
            {
                AppManager.SendPopupMessage("Введите несколько символов для фильтра брендов", GetDisplayName(), MessageLevel.Warning);
                return;
            }

            fillBrandsByText(textBoxBrandSearch.Text);

            if (_brandsList.Count == 0)
            {
                AppManager.SendPopupMessage("Совпадения не найдены", GetDisplayName(), MessageLevel.Info);
                fillAllBrands();
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Opens the chosen line's link when there is one, and the brand's link otherwise. The
            // two ifs cannot both run, because the line does not change between them.
            if (_selectedBrand == null)
            {
                AppManager.SendPopupMessage("Выберите бренд или аромат для выбора страницы на Фрагрантике", GetDisplayName(), MessageLevel.Warning);
            }
            else
            {
                if (_selectedLine == null)
                {
                    ShellUtils.OpenFile(_selectedBrand.link);
                }
                if (_selectedLine != null)
                {
                    ShellUtils.OpenFile(_selectedLine.link);
                }
            }
        }

        private void textBoxBrandSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // The search box is multiline, so Enter is suppressed to keep it from adding a line
            // break, and the brand search runs instead.
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                btnExecBrandSearch_Click(btnExecBrandSearch, new EventArgs());
            }
        }
    }
}
