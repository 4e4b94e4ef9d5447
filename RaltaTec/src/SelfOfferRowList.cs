/*
 * Builds and maintains an own price list of product rows from partner offer documents. Each
 * Calculate overload clears the list, optionally reloads stale documents, and groups offer rows by
 * a product key. It then picks a purchase price for each key, either by position in the
 * price-sorted offers or through an ISelfOfferPriceRule, and derives the retail Price through
 * AverageList. A lexeme index is built from row names with the service's default parser and feeds
 * set-style lookups and price checkers, which report suspicious rows. OfferService and AverageList
 * must be set before calculating, and the document array from the last calculation drives the
 * partner split in Except.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace RaltaTec
{
    /// <summary>
    /// Rows are the list items themselves, so inherited List members such as Add, Remove and Clear
    /// change the rows without raising ObjectsListChanged; only the methods that invoke it
    /// explicitly notify listeners.
    /// </summary>
    public class SelfOfferRowList : List<SelfOfferRow>, IGingerObjectList, IGingerElement
    {
        /// <summary>
        /// Default column names that ToDataTableEx uses when the caller passes no name for the
        /// self-price or offer-row-ID column.
        /// </summary>
        public const string SELF_PRICE_EXPORT_NAME = "SelfPrice";
        public const string OFFER_ROWID_EXPORT_NAME = "OfferRowID";
        
        /// <summary>
        /// Maps each lexeme, compared case-insensitively under the current culture, to the rows
        /// whose names contain it. A row is added once per occurrence, so a name that repeats a
        /// lexeme puts the row in that list twice; the select methods collapse this through
        /// HashSet.
        /// </summary>
        private Dictionary<string, List<SelfOfferRow>> _lexemDict = new Dictionary<string, List<SelfOfferRow>>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Maps ProductID to row; when several rows share an ID, the last one indexed wins.
        /// </summary>
        private Dictionary<string, SelfOfferRow> _productIDDict = new Dictionary<string, SelfOfferRow>();
        /// <summary>
        /// Filled during price testing, counted by RunTests, emptied by RunTests,
        /// RemoveAllSuspicious and Release, and exposed through SuspiciouseDictionary.
        /// </summary>
        private SelfOfferSuspiciouseDict _suspDict = new SelfOfferSuspiciouseDict();
        /// <summary>
        /// Property chosen by SortBy and read by compareRowByDataProperty; it persists between
        /// sorts.
        /// </summary>
        private PropertyInfo _comparedProperty = null;

        private OfferServiceDB _service = null;
        /// <summary>
        /// Documents passed to the most recent Calculate; Except uses it to decide which partners
        /// took part in that calculation.
        /// </summary>
        private IOfferDocument[] _currentDocArray = null;
        /// <summary>
        /// Set only by ResetIndexes and cleared by ClearIndexes, so GetSame and ResetIndexIfRequied
        /// rebuild the index lazily after any recalculation.
        /// </summary>
        private bool _indexCreated = false;

        #region Comparison functions
        /// <summary>
        /// Default ordering used after the index-based Calculate and by SortByName. Rows with an
        /// empty or whitespace GroupName come before all grouped rows, groups compare with
        /// culture-sensitive string.CompareTo, and ties fall back to ProductName.
        /// </summary>
        private int compareRows(SelfOfferRow r1, SelfOfferRow r2)
        {
            int c = 0;
            // Example: groups "" and "Tools" give -1, so the ungrouped row sorts first; "Tools"
            // and "Tools" give 0 and the product names decide.
            if((string.IsNullOrWhiteSpace(r1.GroupName) && string.IsNullOrWhiteSpace(r2.GroupName)))
            {
                c = 0;
            }else if(string.IsNullOrWhiteSpace(r1.GroupName) && !string.IsNullOrWhiteSpace(r2.GroupName))
            {
                c = -1;
            }else if(!string.IsNullOrWhiteSpace(r1.GroupName) && string.IsNullOrWhiteSpace(r2.GroupName))
            {
                c = 1;
            }else
            {
                c = r1.GroupName.CompareTo(r2.GroupName);
            }
            if (c == 0) return r1.ProductName.CompareTo(r2.ProductName);
            return c;
        }
        
        /// <summary>
        /// Unlike compareRows, this compares the ValueUtils string forms of the group names
        /// directly, with no special placement for blank groups, then breaks ties by ProductName.
        /// </summary>
        private int compareRowByGroup(SelfOfferRow r1, SelfOfferRow r2)
        {
            int c = ValueUtils.ValueToString(r1.GroupName).CompareTo(ValueUtils.ValueToString(r2.GroupName));
            if (c == 0) return r1.ProductName.CompareTo(r2.ProductName);
            return c;
        }
        
        /// <summary>
        /// Compares two rows by the property SortBy selected. With no property set it reports every
        /// pair as equal, which leaves List.Sort free to reorder them because that sort is not
        /// stable.
        /// </summary>
        private int compareRowByDataProperty(SelfOfferRow r1, SelfOfferRow r2)
        {
            if (_comparedProperty == null) return 0;
            // Numeric properties are compared as decimals, with decimal.Zero passed as the
            // fallback value, so a numeric order is kept (9 before 10) instead of the text order
            // that would put "10" before "9".
            if(ReflectionUtils.IsNumericDataType(_comparedProperty.PropertyType))
            {
                return ValueUtils.ValueAsDecimal(_comparedProperty.GetValue(r1), decimal.Zero).CompareTo(ValueUtils.ValueAsDecimal(_comparedProperty.GetValue(r2), decimal.Zero));
            }else
            {
                return ValueUtils.ValueToString(_comparedProperty.GetValue(r1)).CompareTo(ValueUtils.ValueToString(_comparedProperty.GetValue(r2)));
            }
        }

        #endregion Comparison functions

        #region Indexing
        /// <summary>
        /// Decimal places used when the index-based Calculate rounds converted prices; that
        /// Calculate forces the value into the range 0 to 2, and Except copies it into its
        /// temporary list.
        /// </summary>
        public int Rounding { get; set; } = 2;
        /// <summary>
        /// Empties both indexes and marks them unbuilt, so the next ResetIndexIfRequied or GetSame
        /// rebuilds them from the current rows.
        /// </summary>
        private void ClearIndexes()
        {
            _lexemDict.Clear();
            _productIDDict.Clear();
            _indexCreated = false;
        }

        /// <summary>
        /// Rebuilds both indexes from scratch. For every row it splits ProductName with the
        /// service's default parser and stores the result in the row's Lexems, which the equalSet
        /// and ignoredLexemsCount filters read later. It then registers the row under each lexeme
        /// and under its ProductID. _service must be set before this runs.
        /// </summary>
        private void ResetIndexes()
        {
            //Очищаем индексы
            ClearIndexes();

            //По всем записям запусккаем индексы
            for (int i = 0; i < this.Count; i++)
            {
                //Получаем лексемы записи
                this[i].Lexems = _service.GetDefaultParser().Split(this[i].ProductName, false);

                //Добавляем в индекс по лексемам
                foreach (string lx in this[i].Lexems)
                {
                    // The first occurrence of a lexeme creates its bucket, and later rows with the
                    // same lexeme, in any letter case, join that bucket.
                    if (_lexemDict.ContainsKey(lx))
                    {
                        _lexemDict[lx].Add(this[i]);
                    }
                    else
                    {
                        List<SelfOfferRow> l = new List<SelfOfferRow>();
                        l.Add(this[i]);
                        _lexemDict.Add(lx, l);
                    }
                }

                //Добавляем в индекс по ID продукта
                _productIDDict[this[i].ProductID] = this[i];
            }
            // Set only after every row is indexed, so an exception from the parser leaves the
            // index marked unbuilt.
            _indexCreated = true;
        }
        #endregion Indexing

        #region Lexem working
        /// <summary>
        /// Выяляет все записи содержащие лексему
        /// </summary>
        /// <param name="lexem">Лексема</param>
        /// <returns>Хеш шаблонов, содержащих лексему</returns>
        public HashSet<SelfOfferRow> SelectHash(string lexem)
        {
            // Returns a fresh set rather than the index bucket, so callers such as
            // SelectHashIntersect can intersect the result in place without changing _lexemDict;
            // an unknown lexeme or an unbuilt index yields an empty set.
            if (_lexemDict.ContainsKey(lexem)) return new HashSet<SelfOfferRow>(_lexemDict[lexem]);
            else return new HashSet<SelfOfferRow>();
        }

        /// <summary>
        /// Выбирает записи содержащие хоть одну лексему из переданного множества.
        /// </summary>
        /// <param name="lexems">Множество лексем</param>
        /// <returns>Хеш шаблонов</returns>
        public HashSet<SelfOfferRow> SelectHashJoin(IEnumerable<string> lexems)
        {
            // Union of the buckets of all given lexemes; unknown lexemes add nothing, and an empty
            // input returns an empty set.
            HashSet<SelfOfferRow> result = new HashSet<SelfOfferRow>();
            if (lexems.Count() == 0) return result;            
            foreach (string s in lexems)
                if (_lexemDict.ContainsKey(s))
                {
                    result.UnionWith(_lexemDict[s]);
                }
            return result;
        }

        /// <summary>
        /// Выбирает записи содержащие все лексемы в каждом наборе переданного массива.
        /// </summary>
        /// <param name="lexems">Массив наборов.</param>
        public HashSet<SelfOfferRow> SelectHashIntersect(string[][] lexems)
        {
            // Each inner array is a set of alternatives and the outer array requires all of them.
            // Example: {{"a","b"},{"c"}} returns rows containing ("a" or "b") and "c". An empty
            // outer array, or any inner array with no known lexeme, gives an empty set.
            if (lexems.Length == 0) return new HashSet<SelfOfferRow>();
            HashSet<SelfOfferRow> result = SelectHashJoin(lexems[0]);
            for (int i = 1; i < lexems.Length; i++)
            {
                result.IntersectWith(SelectHashJoin(lexems[i]));
            }
            return result;
        }

        /// <summary>
        /// Выбор шаблонов содержащих все лексемы.
        /// </summary>
        /// <param name="lexems">Множество лексем.</param>
        /// <param name="equalSet">True - каждый шаблон должен содержать только ту последовательность лексем, что подана на вход</param>
        /// <returns>Выбраные шаблоны.</returns>
        public HashSet<SelfOfferRow> SelectHashIntersect(IEnumerable<string> lexems, bool equalSet = false)
        {
            // Starts from the first lexeme's bucket and narrows it by intersecting with each next
            // bucket, so only rows containing every input lexeme remain.
            HashSet<SelfOfferRow> result = new HashSet<SelfOfferRow>();
            if (lexems.Count() == 0) return result;
            bool first = false;
            foreach (string s in lexems)
            {
                if (!first)
                {
                    // SelectHash returns a copy, so later IntersectWith calls never alter the
                    // index.
                    result = SelectHash(s);
                    first = true;
                }
                else
                {
                    result.IntersectWith(SelectHash(s));
                }

                // Stops as soon as the intersection is empty, since no later lexeme can add rows
                // back.
                if (result.Count == 0) return result;
            }
            // With equalSet, a row is kept only if its Lexems count equals the number of input
            // lexemes, meaning it has no lexemes beyond those searched. Example: input ("23","мм")
            // keeps a row with lexemes {"23","мм"} and drops one with {"23","мм","100"}. Duplicate
            // inputs count each time.
            if (equalSet)
            {
                // Rows to drop are collected first because removing from a HashSet while
                // enumerating it with foreach throws InvalidOperationException.
                List<SelfOfferRow> removers = new List<SelfOfferRow>();
                foreach (SelfOfferRow p in result)
                {
                    if (p.Lexems.Length != lexems.Count()) removers.Add(p);
                }
                foreach (SelfOfferRow p in removers)
                {
                    result.Remove(p);
                }
                removers.Clear();
            }
            return result;
        }

        /// <summary>
        /// Выбор шаблонов содержащих все лексемы.
        /// </summary>
        /// <param name="lexems">Множество лексем.</param>
        /// <param name="ignoredLexemsCount">
        ///     <para>Число игнорируемых лексем в шаблонах.</para>
        ///     <para>Т.е. подаются лексмы ("23", "мм") и для того что бы выдать строку "23,5мм, 100LB" ставим 2.
        ///     Алгоритм подразумевает что для выдачи игнорируется 2 лексемы помимо тех что являются входными.</para>
        /// </param>
        /// <returns>Выбраные шаблоны.</returns>
        public HashSet<SelfOfferRow> SelectHashIntersect(IEnumerable<string> lexems, int ignoredLexemsCount)
        {
            HashSet<SelfOfferRow> result = new HashSet<SelfOfferRow>();
            if (lexems.Count() == 0) return result;
            bool first = false;
            foreach (string s in lexems)
            {
                if (!first)
                {
                    result = SelectHash(s);
                    first = true;
                }
                else
                {
                    result.IntersectWith(SelectHash(s));
                }

                if (result.Count == 0) return result;
            }

            // Keeps rows with exactly the input count plus ignoredLexemsCount lexemes. Example:
            // two input lexemes with ignoredLexemsCount 2 give a target of 4, so a matching row
            // with 4 lexemes stays and one with 3 or 5 is removed.
            int targetLexemsCount = lexems.Count() + ignoredLexemsCount;
            List<SelfOfferRow> removers = new List<SelfOfferRow>();
            foreach (SelfOfferRow p in result)
            {
                if (p.Lexems.Length != targetLexemsCount) removers.Add(p);
            }
            foreach (SelfOfferRow p in removers)
            {
                result.Remove(p);
            }
            removers.Clear();

            return result;
        }
        public SelfOfferRow[] GetSame(string[] lexems)
        {
            // Builds the index on first use, then matches through the (IEnumerable<string>, bool)
            // overload with equalSet false, so any row containing all the lexemes is returned.
            if (!_indexCreated) ResetIndexes();
            return SelectHashIntersect(lexems).ToArray();
        }

        public void RunPriceTests(SelfOfferRowsPriceChecker[] rowPriceCheckers)
        {
            // Always rebuilds the index, even when one exists, then hands every row to every
            // checker, including rows RunPriceTesting would skip as undefined.
            ResetIndexes();
            for (int i = 0; i < this.Count; i++)
            {
                foreach (SelfOfferRowsPriceChecker checker in rowPriceCheckers)
                {
                    checker.CheckRow(this[i]);
                }
            }
        }

        #endregion Lexem working

        #region properties

        /// <summary>
        /// Средняя таблица бренд-ценник
        /// </summary>
        public SelfOfferAverageList AverageList { get; set; }

        /// <summary>
        /// Источник данных
        /// </summary>
        public OfferServiceDB OfferService
        {
            get
            {
                return _service;
            }
            set
            {
                SetService(value);
            }
        }

        /// <summary>
        /// Коэффициент обмена валют
        /// </summary>
        public decimal ExRate { get; set; } = decimal.One;

        /// <summary>
        /// Имя полня группы продуктов
        /// </summary>
        public string ProductGroupFieldName { get; set; } = null;

        /// <summary>
        /// Включать в собственный прайс не распознанные позиции
        /// </summary>
        public bool IncludeUndefinedRows { get; set; } = false;

        /// <summary>
        /// Использовать наименование из предложения.
        /// </summary>
        public bool UseNativeName { get; set; } = false;

        /// <summary>
        /// Проверять документы перед расчетом.
        /// </summary>
        public bool CheckDocumentsBeforeCalculating { get; set; } = false;

        /// <summary>
        /// Определяет источник наценки
        /// </summary>
        public int PriceMarkupRuleID { get; set; } = 0;

        #endregion properties

        #region members

        /// <summary>
        /// Index-based build: for each product, offers are sorted by price and the one at
        /// minPriceIndex sets SelfPrice. Price then comes from AverageList, is converted by ExRate
        /// and is rounded, and the list is finally sorted with compareRows. AverageList must be
        /// set, and _service must be set unless UseNativeName is on and no group field is named.
        /// </summary>
        public void Calculate(int minPriceIndex, IOfferDocument[] docs, decimal discount = 0)
        {
            //Проверка корректности округления
            if (Rounding > 2) Rounding = 2;
            // Rounding is clamped before use; for example, 5 becomes 2 and -1 becomes 0, and the
            // clamped value stays in the property afterwards.
            if (Rounding < 0) Rounding = 0;

            //Стираем все данные
            Clear();
            ClearIndexes();

            //Получаем поле группы из справочника продуктов
            DataField groupDataField = null;
            // When a group field name is given, the first additional product field whose name
            // matches it case-insensitively supplies group values; if none matches, every row gets
            // an empty group.
            if (!string.IsNullOrWhiteSpace(this.ProductGroupFieldName))
            {
                //Поиск поля по заданному имени.
                DataField[] fields = _service.SericeProduct.GetAdditionalFields();
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].FieldName.Equals(this.ProductGroupFieldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        groupDataField = fields[i];
                        break;
                    }
            }

            //Запоминаем массив документов.
            _currentDocArray = docs;
            
            //Проверка актуальнсоти перечня товаров в документах
            if (this.CheckDocumentsBeforeCalculating)
            {
                // Stale documents are reloaded before their rows are read, so the grouping below
                // sees current offers; progress steps are counted from 1.
                this.OfferService.AppManager.SendProgressStart("Проверка актуальности предложений", docs.Length, true);
                int currentIndex = 1;
                foreach(var doc in docs)
                {
                    this.OfferService.AppManager.SendProgressStep(currentIndex);
                    if(!this.OfferService.CheckDocumentIsActual(doc))
                    {
                        doc.ReloadAll();
                    }
                    currentIndex++;
                }
                this.OfferService.AppManager.SendProgressEnd();
            }

            //Создаем словарь записей и собираем все в нем
            Dictionary<string, List<IOfferRow>> idRowDict = new Dictionary<string, List<IOfferRow>>();
            // Defined offer rows are grouped by the string form of ProductID, so offers for one
            // product from several documents end up in one list.
            foreach (IOfferDocument doc in docs)
                for (int i = 0; i < doc.Rows.Count; i++)
                {
                    //Выбираем только идентифицированные записи.
                    if (doc.Rows[i].Defined)
                    {
                        if (!idRowDict.ContainsKey(doc.Rows[i].ProductID.ToString())) idRowDict.Add(doc.Rows[i].ProductID.ToString(), new List<IOfferRow>());
                        idRowDict[doc.Rows[i].ProductID.ToString()].Add(doc.Rows[i]);
                    }else
                    {
                        if(this.IncludeUndefinedRows)
                        {
                            // Unrecognised offers become standalone rows with ProductID "0", the
                            // offer's own name and price, and no group; they are added to the list
                            // before any grouped product.
                            SelfOfferRow newR = new SelfOfferRow(this);
                            newR.ProductID = "0";
                            newR.FixedPrice = false;
                            newR.SelfPrice = doc.Rows[i].Price;
                            newR.ProductName = doc.Rows[i].NativeName;
                            newR.GroupName = string.Empty;
                            newR.SelectedOffer = doc.Rows[i];
                            Add(newR);
                        }
                    }
                }


            //Пробегаем весь словарь выбирая минимальную запись в списках
            foreach (string key in idRowDict.Keys)
            {
                // One SelfOfferRow per product key, holding all its offers in AvailableOffersList
                // for later use by FitPrices2Second.
                SelfOfferRow r = new SelfOfferRow(this);
                
                r.ProductID = key;
                r.FixedPrice = false;
                r.AvailableOffersList.AddRange(idRowDict[key].ToArray());
                // Sorting by price makes minPriceIndex a rank among the offers, as interpreted by
                // OfferServiceBase.SortOfferRowsByPrice.
                OfferServiceBase.SortOfferRowsByPrice(r.AvailableOffersList);

                // When the requested rank does not exist, the last offer in sorted order is used.
                // Example: minPriceIndex 2 with offers [90, 95] selects 95; minPriceIndex 1 with
                // [90, 95, 99] also selects 95.
                if (r.AvailableOffersList.Count <= minPriceIndex)
                {
                    r.SelfPrice = r.AvailableOffersList[r.AvailableOffersList.Count - 1].Price;
                    if(this.UseNativeName)
                    {
                        r.ProductName = r.AvailableOffersList[r.AvailableOffersList.Count - 1].NativeName;
                    }
                    else
                    {
                        r.ProductName = _service.SericeProduct.GetProductName(key);
                    }
                    
                }
                else
                {
                    r.SelfPrice = r.AvailableOffersList[minPriceIndex].Price;
                    if(this.UseNativeName)
                    {
                        r.ProductName = r.AvailableOffersList[minPriceIndex].NativeName;
                    }
                    else
                    {
                        r.ProductName = r.ProductName = _service.SericeProduct.GetProductName(key);
                    }
                }
                // Group values come from the matched additional field for this product ID and are
                // stored in their ToString form.
                if (groupDataField == null) r.GroupName = string.Empty;
                else
                {
                    r.GroupName = _service.SericeProduct.GetAdditionalFormatValue(groupDataField, r.ProductID).ToString();
                }                
                Add(r);
            }

            // Every row, including unrecognised ones, gets its Price from AverageList based on
            // SelfPrice.
            foreach(SelfOfferRow r in this)
            {
                //Производим расчет средней цены
                r.Price = AverageList.Calculate(r.SelfPrice);
                // A zero ExRate leaves the AverageList result unconverted and unrounded.
                // Otherwise, for example, a result of 12.345 with ExRate 2 and Rounding 2 becomes
                // 24.69.
                if(ExRate!=0)
                {
                    r.Price = decimal.Round(r.Price * ExRate ,Rounding);
                }
            }

            //Сортируем по названиям
            Sort(compareRows);

            //Вызываем событие о том что список был обновлен
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Собирает собственный прайс
        /// </summary>
        /// <param name="minPriceIndex">Индекс цены которая будет выбираться по умолчанию</param>
        /// <param name="partnersID">Выбираемые партнеры</param>
        public void Calculate(int minPriceIndex, int[] partnersID)
        {
            // A null partner list empties the rows and returns without raising ObjectsListChanged;
            // otherwise the documents of the listed partners are passed on.
            if(partnersID==null)
            {
                Clear();
                return;
            }
            this.Calculate(minPriceIndex, this.SelectDocs(partnersID));
        }

        /// <summary>
        /// Rule-based build: grouping and undefined-row handling match the index-based overload,
        /// but the rule chooses each product's price and offer. Rows come out unsorted, with no
        /// ExRate conversion and no Rounding step.
        /// </summary>
        public void Calculate(IOfferDocument[] docs, ISelfOfferPriceRule rule,ISelfOfferPriceRule alterRule = null)
        {
            Clear();
            ClearIndexes();

            //Получаем поле группы из справочника продуктов
            DataField groupDataField = null;
            if (!string.IsNullOrWhiteSpace(this.ProductGroupFieldName))
            {
                //Поиск поля по заданному имени.
                DataField[] fields = _service.SericeProduct.GetAdditionalFields();
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].FieldName.Equals(this.ProductGroupFieldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        groupDataField = fields[i];
                        break;
                    }
            }

            //Запоминаем массив документов.
            _currentDocArray = docs;

            //Создаем словарь записей и собираем все в нем
            Dictionary<string, List<IOfferRow>> idRowDict = new Dictionary<string, List<IOfferRow>>();
            //Проверка актуальнсоти перечня товаров в документах
            if (this.CheckDocumentsBeforeCalculating)
            {
                this.OfferService.AppManager.SendProgressStart("Проверка актуальности предложений", docs.Length, true);
                int currentIndex = 1;
                foreach (var doc in docs)
                {
                    this.OfferService.AppManager.SendProgressStep(currentIndex);
                    if (!this.OfferService.CheckDocumentIsActual(doc))
                    {
                        doc.ReloadAll();
                    }
                    currentIndex++;
                }
                this.OfferService.AppManager.SendProgressEnd();
            }
            foreach (IOfferDocument doc in docs)
                for (int i = 0; i < doc.Rows.Count; i++)
                {
                    //Выбираем только идентифицированные записи.
                    if (doc.Rows[i].Defined)
                    {
                        if (!idRowDict.ContainsKey(doc.Rows[i].ProductID.ToString())) idRowDict.Add(doc.Rows[i].ProductID.ToString(), new List<IOfferRow>());
                        idRowDict[doc.Rows[i].ProductID.ToString()].Add(doc.Rows[i]);
                    }
                    else
                    {
                        if(this.IncludeUndefinedRows)
                        {
                            SelfOfferRow newR = new SelfOfferRow(this);
                            newR.ProductID = "0";
                            newR.FixedPrice = false;
                            newR.SelfPrice = doc.Rows[i].Price;
                            newR.ProductName = doc.Rows[i].NativeName;
                            newR.GroupName = string.Empty;
                            newR.SelectedOffer = doc.Rows[i];
                            Add(newR);
                        }
                    }
                }

            //Пробегаем весь словарь выбирая минимальную запись в списках
            foreach (string key in idRowDict.Keys)
            {
                SelfOfferRow r = new SelfOfferRow(this);
                r.ProductID = key;
                r.FixedPrice = false;
                r.AvailableOffersList.AddRange(idRowDict[key].ToArray());

                decimal price = 0;
                IOfferRow rateRow = null;

                // The rule receives this list, the product's offers and the optional alternative
                // rule; a product is dropped when SelectPrice returns false, so the result can
                // hold fewer products than the documents mention.
                if (rule.SelectPrice(this, r.AvailableOffersList,out price,out rateRow,alterRule))
                {

                    r.SelfPrice = price;
                    r.SelectedOffer = rateRow;

                    if (this.UseNativeName)
                    {
                        r.ProductName = rateRow.NativeName;
                    }
                    else
                    {
                        r.ProductName = _service.SericeProduct.GetProductName(key);
                    }

                    if (groupDataField == null) r.GroupName = string.Empty;
                    else
                    {
                        r.GroupName = _service.SericeProduct.GetAdditionalFormatValue(groupDataField, r.ProductID).ToString();
                    }
                    Add(r);
                }
            }

            // With UseSalePrice, any row that has a selected offer, including unrecognised rows,
            // takes that offer's SalePrice as its Price.
            if(rule.UseSalePrice)
            {
                foreach(SelfOfferRow r in this)
                {
                    if(r.SelectedOffer!=null)
                    {
                        r.Price = r.SelectedOffer.SalePrice;
                    }
                }
            }

            foreach(SelfOfferRow r in this)
            {
                // AverageList fills in only rows whose Price is still zero and whose SelfPrice is
                // positive, so sale prices set above are kept and zero purchase prices produce no
                // retail price.
                if(r.Price==0 && r.SelfPrice> 0)
                {
                    r.Price = AverageList.Calculate(r.SelfPrice);
                }
            }

            //Вызываем событие о том что список был обновлен
            ObjectsListChanged?.Invoke(this, new EventArgs());

        }

        public void Calculate(int[] partnersID, ISelfOfferPriceRule rule, ISelfOfferPriceRule alterRule = null)
        {
            if(partnersID==null)
            {
                Clear();
                return;
            }
            this.Calculate(this.SelectDocs(partnersID), rule, alterRule);
        }

        /// <summary>
        /// Формирует собственный прайс из предложений с учетом анализатора наименований ParfumService.
        /// </summary>
        public void CalculateWithParfumService(ParfumService pservice, IOfferDocument[] docs, ISelfOfferPriceRule rule, ISelfOfferPriceRule alterRule = null)
        {
            // Works like the rule-based Calculate, except that products are keyed by the
            // ParfumService identification of each offer rather than by ProductID, and name and
            // brand are parsed back out of that key.
            Clear();
            ClearIndexes();

            //Запоминаем массив документов.
            _currentDocArray = docs;

            //Создаем словарь записей и собираем все в нем
            Dictionary<string, List<IOfferRow>> idRowDict = new Dictionary<string, List<IOfferRow>>();
            //Проверка актуальнсоти перечня товаров в документах
            if (this.CheckDocumentsBeforeCalculating)
            {
                this.OfferService.AppManager.SendProgressStart("Проверка актуальности предложений", docs.Length, true);
                int currentIndex = 1;
                foreach (var doc in docs)
                {
                    this.OfferService.AppManager.SendProgressStep(currentIndex);
                    if (!this.OfferService.CheckDocumentIsActual(doc))
                    {
                        doc.ReloadAll();
                    }
                    currentIndex++;
                }
                this.OfferService.AppManager.SendProgressEnd();
            }

            //Собираем все записи в словарь
            foreach (IOfferDocument doc in docs)
                for (int i = 0; i < doc.Rows.Count; i++)
                {
                    //Выбираем только идентифицированные записи.
                    if (pservice.OfferIsIdented(doc.Rows[i]))
                    {
                        ParfumServiceLocalIdent indent;
                        // An offer that is identified but yields a usable, complete identification
                        // is grouped under that identification's string. An identified offer whose
                        // identification is incomplete is skipped entirely, not even kept as an
                        // undefined row.
                        if (pservice.TryGetOfferIdent(doc.Rows[i], out indent))
                        {
                            if (indent.IsComplete())
                            {
                                // This string becomes the row's ProductID, so rows from this
                                // method carry identification strings rather than
                                // product-directory IDs.
                                string key = indent.ToString();
                                if (!idRowDict.ContainsKey(key)) idRowDict.Add(key, new List<IOfferRow>());
                                idRowDict[key].Add(doc.Rows[i]);
                            }
                        }
                        else
                        {
                            // An identified offer whose identification cannot be retrieved is
                            // treated like an unidentified one.
                            if (this.IncludeUndefinedRows)
                            {
                                SelfOfferRow newR = new SelfOfferRow(this);
                                newR.ProductID = "0";
                                newR.FixedPrice = false;
                                newR.SelfPrice = doc.Rows[i].Price;
                                newR.ProductName = doc.Rows[i].NativeName;
                                newR.GroupName = string.Empty;
                                newR.SelectedOffer = doc.Rows[i];
                                Add(newR);
                            }
                        }
                    }
                    else
                    {
                        if(this.IncludeUndefinedRows)
                        {
                            SelfOfferRow newR = new SelfOfferRow(this);
                            newR.ProductID = "0";
                            newR.FixedPrice = false;
                            newR.SelfPrice = doc.Rows[i].Price;
                            newR.ProductName = doc.Rows[i].NativeName;
                            newR.GroupName = string.Empty;
                            newR.SelectedOffer = doc.Rows[i];
                            Add(newR);
                        }
                    }
                }

            //Обрабатываем собранные продукты
            foreach (string key in idRowDict.Keys)
            {
                SelfOfferRow r = new SelfOfferRow(this);
                r.ProductID = key;
                r.FixedPrice = false;
                r.AvailableOffersList.AddRange(idRowDict[key].ToArray());

                decimal price = 0;
                IOfferRow rateRow = null;

                if (rule.SelectPrice(this, r.AvailableOffersList, out price, out rateRow, alterRule))
                {
                    r.SelfPrice = price;
                    r.SelectedOffer = rateRow;

                    if (this.UseNativeName)
                    {
                        r.ProductName = rateRow.NativeName;
                        r.GroupName = string.Empty;
                    }else
                    {
                        string name, brand;
                        // The brand goes into GroupName, so SortByGroup and
                        // ToDataTableWithParfumService order and export by brand; if the key
                        // cannot be parsed, the selected offer's own name is used with no brand.
                        if (pservice.TryParseNameOfIdentString(key, out name, out brand))
                        {
                            r.ProductName = name;
                            r.GroupName = brand;
                        }
                        else
                        {
                            r.ProductName = rateRow.NativeName;
                            r.GroupName = string.Empty;
                        }
                    }
                    Add(r);
                }
            }

            if (rule.UseSalePrice)
            {
                foreach (SelfOfferRow r in this)
                {
                    if (r.SelectedOffer != null)
                    {
                        r.Price = r.SelectedOffer.SalePrice;
                    }
                }
            }

            foreach (SelfOfferRow r in this)
            {
                if (r.Price == 0 && r.SelfPrice > 0)
                {
                    r.Price = AverageList.Calculate(r.SelfPrice);
                }
            }

            //Вызываем событие о том что список был обновлен
            ObjectsListChanged?.Invoke(this, new EventArgs());

        }

        /// <summary>
        /// Keeps only rows whose ProductID appears in productsID. Each row is looked up with a
        /// linear Contains, and an empty array removes every row.
        /// </summary>
        public void LeaveProducts(string[] productsID)
        {
            List<SelfOfferRow> removers = new List<SelfOfferRow>();
            foreach(var row in this)
            {
                if(!productsID.Contains(row.ProductID))
                {
                    removers.Add(row);
                }
            }
            // Removal happens after the scan because removing from a List while enumerating it
            // with foreach throws InvalidOperationException.
            foreach(var remover in removers)
            {
                Remove(remover);
            }
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Провести сортирововку по наименованию товара
        /// </summary>
        public void SortByName()
        {
            Sort(compareRows);
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Провести сортировку по группам, внутри групп сортировать по имени
        /// </summary>
        public void SortByGroup()
        {
            Sort(compareRowByGroup);
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Провести сортировку по переданному имени свойства DataField
        /// </summary>
        public void SortBy(string dataPropertyName)
        {
            // An unknown property name sets _comparedProperty to null and returns without sorting
            // or raising the event.
            _comparedProperty = typeof(SelfOfferRow).GetProperty(dataPropertyName);
            if (_comparedProperty == null) return;
            Sort(compareRowByDataProperty);
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }
        #endregion members

        #region export

        /// <summary>
        /// Exports ID, name, Price and, when a group field name is set, the group column. It first
        /// re-sorts the list itself (by group or by name), which also raises ObjectsListChanged.
        /// </summary>
        public DataTable ToDataTable()
        {
            bool withGroup = false;
            DataTable result = new DataTable();
            result.Columns.Add(OfferService.FieldNameProductID, typeof(string));
            result.Columns.Add(OfferService.FieldNameProductName, typeof(string));
            result.Columns.Add(OfferService.FieldNamePrice, typeof(decimal));           
            if (!string.IsNullOrWhiteSpace(ProductGroupFieldName))
            {
                result.Columns.Add(ProductGroupFieldName, typeof(string));
                withGroup = true;
                SortByGroup();
            }
            else
            {
                SortByName();
            }

            for (int i = 0; i < this.Count; i++)
            {
                DataRow dr = result.NewRow();
                // Values are written by position, which matches the column order added above; the
                // group column, when present, is index 3.
                dr[0] = this[i].ProductID;
                dr[1] = this[i].ProductName;
                dr[2] = this[i].Price;
                if(withGroup)
                {
                    dr[3] = this[i].GroupName;
                }                
                result.Rows.Add(dr);
            }
            result.AcceptChanges();
            return result;
        }

        /// <summary>
        /// Extends ToDataTable with self-price and offer-row-ID columns appended after the optional
        /// group column. Their indexes are looked up because the group column shifts them: without
        /// a group they are 3 and 4, with a group 4 and 5.
        /// </summary>
        public DataTable ToDataTableEx(string selPriceColumnName, string offerRowIDColumnName, bool onlyDefinedRows = false)
        {
            bool withGroup = false;
            DataTable result = new DataTable();
            result.Columns.Add(OfferService.FieldNameProductID, typeof(string));
            result.Columns.Add(OfferService.FieldNameProductName, typeof(string));
            result.Columns.Add(OfferService.FieldNamePrice, typeof(decimal));
            if (!string.IsNullOrWhiteSpace(ProductGroupFieldName))
            {
                result.Columns.Add(ProductGroupFieldName, typeof(string));
                withGroup = true;
                SortByGroup();
            }
            else
            {
                SortByName();
            }
            int selSellingPriceColIndex = -1;
            // The self-price name is replaced only when null or empty, while the row-ID name below
            // is replaced when null, empty or whitespace.
            if (!string.IsNullOrEmpty(selPriceColumnName))
            {
                result.Columns.Add(selPriceColumnName, typeof(decimal));
                selSellingPriceColIndex = result.Columns.IndexOf(selPriceColumnName);
            }
            else
            {
                result.Columns.Add(SELF_PRICE_EXPORT_NAME, typeof(decimal));
                selSellingPriceColIndex = result.Columns.IndexOf(SELF_PRICE_EXPORT_NAME);
            }
            int offerRowIDColIndex = -1;
            if(!string.IsNullOrWhiteSpace(offerRowIDColumnName))
            {
                result.Columns.Add(offerRowIDColumnName, typeof(int));
                offerRowIDColIndex = result.Columns.IndexOf(offerRowIDColumnName);
            }else
            {
                result.Columns.Add(OFFER_ROWID_EXPORT_NAME, typeof(int));
                offerRowIDColIndex = result.Columns.IndexOf(OFFER_ROWID_EXPORT_NAME);
            }
            for (int i = 0; i < this.Count; i++)
            {
                if(onlyDefinedRows && !this[i].IsDefined())
                {
                    continue;
                }
                DataRow dr = result.NewRow();
                dr[0] = this[i].ProductID;
                dr[1] = this[i].ProductName;
                dr[2] = this[i].Price;
                if (withGroup)
                {
                    dr[3] = this[i].GroupName;
                }
                dr[selSellingPriceColIndex] = this[i].SelfPrice;
                // Rows without a selected offer leave the offer-row-ID cell at its DBNull default.
                if(this[i].SelectedOffer!=null)
                {
                    dr[offerRowIDColIndex] = this[i].SelectedOffer.GetRowID();
                }
                result.Rows.Add(dr);
            }
            result.AcceptChanges();
            return result;
        }

        public DataTable ToDataTableEx()
        {
          return  this.ToDataTableEx(string.Empty, string.Empty, false);
        }

        /// <summary>
        /// Fixed layout for ParfumService results: ID, GroupName exported as "Brand", name and
        /// Price, always ordered by group and then name.
        /// </summary>
        public DataTable ToDataTableWithParfumService()
        {
            DataTable result = new DataTable();
            result.Columns.Add(OfferService.FieldNameProductID, typeof(string));
            result.Columns.Add("Brand", typeof(string));
            result.Columns.Add(OfferService.FieldNameProductName, typeof(string));
            result.Columns.Add(OfferService.FieldNamePrice, typeof(decimal));
            SortByGroup();
            for(int i=0;i<this.Count;i++)
            {
                DataRow dr = result.NewRow();
                dr[0] = this[i].ProductID;
                dr[1] = this[i].GroupName;
                dr[2] = this[i].ProductName;
                dr[3] = this[i].Price;
                result.Rows.Add(dr);
            }
            result.AcceptChanges();
            return result;
        }

        #endregion export

        #region Subsets operations/ Операции с подмножествами

        /// <summary>
        /// Провести корректировку ценника на заданную стоимость относительно выбранного ценника.
        /// </summary>
        /// <param name="fitPriceIndex">Номер ценника, на который производится подгон</param>
        /// <param name="koef">Коэффициент изменения</param>
        /// <param name="discount">Дополнительная фиксированная величина на которую уменьшается ценник</param>
        public void FitPrices2Second(int fitPriceIndex, decimal koef, decimal discount)
        {
            // Raises prices toward a chosen competitor rank. Rows with fewer than fitPriceIndex +
            // 1 offers are skipped, and a price is only ever raised, never lowered.
            for (int i = 0; i < this.Count; i++)
            {
                SelfOfferRow r = this[i];
                if (r.AvailableOffersList.Count > fitPriceIndex)
                {
                    // Example: offer at fitPriceIndex priced 200, koef 0.98 and discount 5 give
                    // 191. A current Price of 180 becomes 191.00, while a current Price of 195 is
                    // left unchanged.
                    decimal price = r.AvailableOffersList[fitPriceIndex].Price * koef - discount;
                    if (price > r.Price)
                    {
                        // decimal.Round without a mode rounds midpoints to even, and this step
                        // ignores the Rounding property.
                        r.Price = decimal.Round(price, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Установить значения фиксированных цен
        /// </summary>
        public void SetFixedPrices(DataTable fixPriceTable)
        {
            // Every row loses its fixed flag first, so a null table clears all fixed prices.
            for(int i=0;i<this.Count;i++)
            {
                this[i].FixedPrice = false;
            }
            if (fixPriceTable == null) return;
            for(int i=0;i< fixPriceTable.Rows.Count;i++)
            {
                // Rows are matched by the DN_PRODUCT_ID column; table rows whose product is not in
                // the list are ignored.
                SelfOfferRow r = FindByProduct(fixPriceTable.Rows[i][OfferServiceBase.DN_PRODUCT_ID]);
                if(r!=null)
                {
                    // A cell that cannot be read as a decimal leaves the current Price in place,
                    // because that Price is passed as the fallback, but the row is still flagged
                    // as fixed.
                    r.Price = ValueUtils.ValueAsDecimal(fixPriceTable.Rows[i][OfferServiceBase.DN_PRICE], r.Price);
                    r.FixedPrice = true;
                }
            }
        }

        /// <summary>
        /// Merges an external price table by product ID: unknown products are appended as new rows,
        /// and known ones get only their Price overwritten. groupName names a column in the table,
        /// not a group value. No event is raised and the lexeme index is not updated.
        /// </summary>
        public void AppendTable(DataTable priceTable,string productIDField,string productNameField, string productPriceField, string groupName = null)
        {
       
            for (int i = 0; i < priceTable.Rows.Count; i++)
            {
                SelfOfferRow r = FindByProduct(priceTable.Rows[i][productIDField]);
                if(r==null)
                {
                    SelfOfferRow newR = new SelfOfferRow(this);
                    newR.ProductID = priceTable.Rows[i][productIDField].ToString();
                    newR.ProductName = priceTable.Rows[i][productNameField].ToString();
                    newR.Price = ValueUtils.ValueAsDecimal(priceTable.Rows[i][productPriceField], decimal.Zero);
                    if (!string.IsNullOrWhiteSpace(groupName))
                    {
                        newR.GroupName = priceTable.Rows[i][groupName].ToString();
                        this.Add(newR);
                    }
                    else
                    {
                        newR.GroupName = string.Empty;
                        this.Add(newR);
                    }
                }else
                {
                    // An unreadable price cell sets Price to zero for an existing row, just as it
                    // does for a new one.
                    r.Price =  ValueUtils.ValueAsDecimal(priceTable.Rows[i][productPriceField], decimal.Zero);
                }
            }
        }
        #endregion Subsets operations/ Операции с подмножествами

        #region DataGrid support
        /// <summary>
        /// Grid columns are every public SelfOfferRow property that
        /// ReflectionUtils.PropertyIsVisible accepts, in the order reflection returns them.
        /// </summary>
        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {            
            DataFieldSet dfs = new DataFieldSet(appManager);
            PropertyInfo[] pis = typeof(SelfOfferRow).GetProperties();
            foreach(var pi in pis)
            {
                if(ReflectionUtils.PropertyIsVisible(pi,true))
                {
                    DataField df = appManager.CreateDataField(pi);
                    dfs.Add(df);
                }
            }
            return dfs;
        }

        /// <summary>
        /// Cells are read by matching the field name to a SelfOfferRow property; an unknown name
        /// yields null, while an out-of-range row index throws from the List indexer.
        /// </summary>
        public object GetValue(DataField df, int rowIndex)
        {
            PropertyInfo pi = typeof(SelfOfferRow).GetProperty(df.FieldName);
            if (pi == null) return null;
            return pi.GetValue(this[rowIndex]);
        }

        /// <summary>
        /// Unlike GetValue, this checks bounds and returns null for an index outside the list.
        /// </summary>
        public object GetObject(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Count) return null;
            return this[rowIndex];
        }
        #endregion DataGrid support

        #region Utils
        /// <summary>
        /// Проводит поиск записи собственного предложения по идентификатору продукта
        /// </summary>
        public SelfOfferRow FindSelfOfferByProductID(string productID)
        {
            // Linear scan returning the first row whose ProductID equals the argument exactly,
            // with case-sensitive ordinal comparison.
            foreach(SelfOfferRow sor in this)
            {
                if (sor.ProductID.Equals(productID))
                    return sor;
            }
            return null;
        }
        #endregion Utils

        #region private functions

        /// <summary>
        /// Удаляет записи, продукты которых присутствуют у указанных партнеров
        /// </summary>
        /// <param name="partners">ID партнеров, присутствие в которых удаляет запись</param>
        public void ExceptAssortment(int[] partners)
        {
            // Removes every row whose product appears in any document of the given partners. Each
            // document's product index is used when it has been built, and the document's rows are
            // scanned otherwise.
            List<SelfOfferRow> removers = new List<SelfOfferRow>();
            for (int i = 0; i < this.Count; i++)
            {
                foreach (int p in partners)
                    foreach (IOfferDocument od in this._service.GetOfferDocumentsByPartnerID(p))
                    {
                        if (od.Rows.IndexProductID.IndexCreated)
                        {
                            if (od.Rows.IndexProductID.Contains(this[i].ProductID))
                                removers.Add(this[i]);
                        }
                        else
                        {
                            // Without an index, each offer row's ProductID is compared in string
                            // form against the own row's ProductID.
                            foreach (IOfferRow or in od.Rows)
                            {
                                if (or.ProductID.ToString().Equals(this[i].ProductID))
                                {
                                    removers.Add(this[i]);
                                }
                            }
                        }
                    }

            }
            foreach (SelfOfferRow r in removers)
            {
                Remove(r);
            }
        }

        /// <summary>
        /// Null or DBNull IDs find nothing; other IDs are compared through their string form, so
        /// the integer 15 matches ProductID "15".
        /// </summary>
        private SelfOfferRow FindByProduct(object prodID)
        {
            if (ValueUtils.IsNullOrDBNull(prodID)) return null;
            for(int i=0;i<this.Count;i++)
            {
                // The first matching row wins, so when IDs repeat (for example, several "0"
                // undefined rows) later ones are never found here.
                if (this[i].ProductID.Equals(prodID.ToString())) return this[i];
            }
            return null;
        }
        /// <summary>
        /// Заполняет ценники записей минимальным ценником из предложений не указанных в исключении.
        /// </summary>
        /// <param name="partners">ID партнеров не участвующих в выборе минимального предложения</param>
        /// <param name="discount">Размер скидки которая вычитается из ценника</param>
        /// <param name="setConcurentPrice">True - заполняет ценники из предложений исключений</param>
        public void Except(int[] partners, decimal discount = 0, bool setConcurentPrice = false)
        {

            //Исключаем все товары присутсвующие у указанных партнеров
            int[] existPartners = GetExistPartners(partners);
            // Partners not in the last calculation's documents lose every product they carry.
            // Partners that were in it are treated as competitors and priced against below. Before
            // any Calculate has run, every partner counts as absent.
            int[] notExistPartners = GetNotExistPartners(partners);
            if (notExistPartners.Length != 0) ExceptAssortment(notExistPartners);
            //Получаем минимальные цены по документам
            SelfOfferRowList m = new SelfOfferRowList();
            // The competitor list copies service, averaging, exchange rate and rounding, but keeps
            // default flags, so it has no group field and no undefined rows.
            m.OfferService = this.OfferService;
            m.AverageList = this.AverageList;
            m.ExRate = this.ExRate;
            m.Rounding = this.Rounding;

            // Rank 0 selects each product's cheapest offer among the competing partners; with no
            // such partners the list stays empty and nothing below changes.
            m.Calculate(0, existPartners);

            foreach (SelfOfferRow r in m)
            {
                SelfOfferRow or = FindByProduct(r.ProductID);
                if (or != null)
                {
                    // Compares the own retail Price with the competitor's cheapest purchase price
                    // converted by ExRate.
                    if (or.Price >= r.SelfPrice * this.ExRate)
                    {
                        // Example with ExRate 1, discount 1 and a competitor price of 100: an own
                        // Price of 110 with SelfPrice 100 or more removes the row; SelfPrice 95
                        // undercuts it to 99.
                        if (or.SelfPrice >= r.SelfPrice)
                        {
                            Remove(or);
                        }
                        else
                        {
                            or.Price = r.SelfPrice * this.ExRate - discount;
                        }
                    }
                    else
                    {
                        // When the own price is already below the competitor, it is raised to
                        // competitor minus discount only if setConcurentPrice is true; for
                        // example, 90 becomes 99.
                        if (setConcurentPrice)
                        {
                            or.Price = r.SelfPrice * this.ExRate - discount;
                        }
                    }
                }
            }
            m.Clear();
        }
        private IOfferDocument[] SelectDocs(int[] partnersID)
        {
            // With no service, no documents are selected, so Calculate builds an empty list.
            if (this.OfferService == null) return new IOfferDocument[0];
            List<IOfferDocument> result = new List<IOfferDocument>();
            foreach (int id in partnersID)
            {
                result.AddRange(OfferService.OfferDocuments.SelectDocumentByPartnerID(id));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Checks partner membership against the documents remembered by the last Calculate; it is
        /// false when no calculation has run.
        /// </summary>
        private bool IsPartnerInSelectedDocs(int partnerID)
        {
            if (_currentDocArray == null) return false;
                
            for(int i=0;i<_currentDocArray.Length;i++)
            {
                if (_currentDocArray[i].GetPartnerID() == partnerID)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// GetExistPartners and GetNotExistPartners split the input by that check, preserving input
        /// order, so together they cover every given ID exactly once.
        /// </summary>
        private int[] GetExistPartners(int[] partners)
        {
            List<int> partnersIDList = new List<int>();
            foreach (int id in partners)
            {
                if (IsPartnerInSelectedDocs(id)) partnersIDList.Add(id);
            }
            return partnersIDList.ToArray();
        }

        private int[] GetNotExistPartners(int[] partners)
        {
            List<int> partnersIDList = new List<int>();
            foreach (int id in partners)
            {
                if (!IsPartnerInSelectedDocs(id)) partnersIDList.Add(id);
            }
            return partnersIDList.ToArray();
        }

        /// <summary>
        /// Lets callers notify grids after in-place changes made by members that do not raise the
        /// event themselves, such as FitPrices2Second, SetFixedPrices, AppendTable, SetExRate,
        /// SetRound and Except.
        /// </summary>
        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Multiplies the current prices, so repeated calls compound; for example, two calls with 2
        /// quadruple every price. No rounding is applied.
        /// </summary>
        public void SetExRate(decimal exrate)
        {

            foreach (var x in this)
            {
                x.Price = x.Price * exrate;
            }

        }
        /// <summary>
        /// Decimals above 2 round to 2 places, and 1 or 2 round with the given midpoint mode. Zero
        /// and negative values instead round up with Ceiling. Example for 123.41: 0 gives 124, -1
        /// gives 130, and -2 or lower gives 200.
        /// </summary>
        public void SetRound(int decimals, MidpointRounding rounding = MidpointRounding.AwayFromZero)
        {

            foreach (var x in this)
            {
                if (decimals > 2)
                {
                    x.Price = decimal.Round(x.Price, 2, rounding);
                }
                else if (decimals > 0 && decimals < 3)
                {
                    x.Price = decimal.Round(x.Price, decimals, rounding);
                }
                else if (decimals == 0)
                {
                    x.Price = decimal.Ceiling(x.Price);
                }
                else if (decimals == -1)
                {
                    x.Price = decimal.Ceiling(x.Price / 10) * 10;

                }
                else if (decimals <= -2)
                {
                    x.Price = decimal.Ceiling(x.Price / 100) * 100;
                }
            }

        }

        #endregion private functions

        #region IGInGerOBjectList
        /// <summary>
        /// Raised after recalculation, filtering, sorting, suspicious-row removal and explicit
        /// RaiseListChanged calls.
        /// </summary>
        public event EventHandler ObjectsListChanged;
        public bool AllowFilter { get { return false; } }


        /// <summary>
        /// Delegates to the row at the given index, so an out-of-range index throws from the List
        /// indexer.
        /// </summary>
        public IGingerValuesContext GetContext(int rowIndex)
        {
            return this[rowIndex].GetContext();
        }

        #endregion

        #region Toolks 
        private void SetService(OfferServiceDB value)
        {
            _service = value;
        }
        /// <summary>
        /// Empties both indexes, the suspicious-row dictionary and the rows themselves.
        /// </summary>
        public void Release()
        {
            _lexemDict.Clear();
            _productIDDict.Clear();           
            _suspDict.Clear();   
            Clear();
        }

       
        /// <summary>
        /// Interactive price test. The user picks checker configurations, each is instantiated by
        /// its ID, and all are run over the defined rows. The number of suspicious rows then found
        /// in _suspDict is reported.
        /// </summary>
        public void RunTests()
        {
            //Выбор тестов записей
            SelectingViewModel svm = new SelectingViewModel(typeof(ConfigGingerComponent), "DisplayName", new string[] { "Description" });
            svm.Title = "Выберите тесты";
            svm.Description = "Тестирование может занять длителльное время.";
            ConfigGingerComponent[] configs = _service.AppManager.ConfigManager.GetConfigComponentsOfType(typeof(SelfOfferRowsPriceChecker));
            object[] selected;
            // Cancelling the selection ends the test with no message and no change to earlier
            // results.
            if (!_service.AppManager.SelectObjects(configs, svm, out selected, configs))
                return;
            List<SelfOfferRowsPriceChecker> checkers = new List<SelfOfferRowsPriceChecker>();
            foreach(ConfigGingerComponent component in selected)
            {
                int id = component.ID;
                // A configuration that does not produce a SelfOfferRowsPriceChecker is reported
                // and skipped, and the run continues with the rest.
                SelfOfferRowsPriceChecker checker = _service.AppManager.CreateComponent(id) as SelfOfferRowsPriceChecker;
                if(checker==null)
                {
                    _service.AppManager.SendMessage("Не удалось создать тестер цены с ID" + id.ToString(),"Ошибка",MessageLevel.Info);
                }else
                {
                    checkers.Add(checker);
                }
            }
            // Results from earlier runs are discarded, so the reported count covers only this run.
            _suspDict.Clear();
            RunPriceTesting(_service.AppManager, checkers);
            if (this._suspDict.Keys.Count > 0)
                _service.AppManager.SendMessage("Тест завершен. Найдено подозрительных записей: " + this._suspDict.Keys.Count.ToString(),"Результат", MessageLevel.Info);
            else _service.AppManager.SendMessage("Тест завершен. Подозрительных записей не найдено.", "Результат",MessageLevel.Normal) ;
        }

        /// <summary>
        /// Builds the lexeme index if needed, then runs every checker on each defined row,
        /// reporting progress in the wait window and progress bar.
        /// </summary>
        private void RunPriceTesting(GingerAppManager appManager, IEnumerable<SelfOfferRowsPriceChecker> checkerList)
        {
            appManager.WaitBegin("Индексирование записей");
            ResetIndexIfRequied();
            appManager.WaitEnd();
            int percent = 0;            
            appManager.SendProgressStart("Проверка цен", this.Count, true);
            string waitMessageFormat = "Проврка цен {0} из {1}";
            appManager.WaitBegin(string.Format(waitMessageFormat, 0, this.Count));
            for(int i =0;i<this.Count;i++)
            {
                // The counter increases on every row but is checked only on defined rows. Progress
                // is therefore reported at the first defined row once 99 or more rows have passed
                // since the last report, for example at index 98 when all rows are defined.
                percent++;
                if (this[i].IsDefined())
                {
                    foreach(SelfOfferRowsPriceChecker checker in checkerList)
                    {
                        checker.CheckRow(this[i]);
                    }
                    if (percent >= 99)
                    {
                        percent = 0;
                        appManager.SendProgressStep(i);
                        appManager.WaitUpdate(string.Format(waitMessageFormat, i, this.Count));
                    }
                }
            }
            appManager.SendProgressEnd();
            appManager.WaitEnd();
        }

        /// <summary>
        /// Rebuilds the index only if it is not currently built, so repeated lookups after one
        /// build reuse it until the next Calculate clears it.
        /// </summary>
        public void ResetIndexIfRequied()
        {
            if (_indexCreated) return;
            this.ResetIndexes();
        }

        /// <summary>
        /// Every row recorded as suspicious is removed from the list, the record is cleared, and
        /// listeners are notified once at the end.
        /// </summary>
        public void RemoveAllSuspicious()
        {
            foreach (var r in _suspDict.Keys)
            {
                this.Remove(r);
            }
            _suspDict.Clear();
            this.RaiseListChanged();
        }
        public SelfOfferSuspiciouseDict SuspiciouseDictionary { get { return _suspDict; } }

        #endregion
    }
}
