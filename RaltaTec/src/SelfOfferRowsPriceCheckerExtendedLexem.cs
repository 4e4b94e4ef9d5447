/*
 * Flags rows whose names differ only by a marker word such as "tester", where the marked variant
 * does not cost less than the plain one. Init builds a case-insensitive marker set from the
 * semicolon list, optionally widened with synonyms from an offer service. CheckRow starts from one
 * row: it removes each marker word it contains and compares the row against rows found by the
 * remaining words. CheckList works the other way, adding the single ExtendedLexem to each row's
 * words and looking for a row that has exactly that one extra word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;


namespace RaltaTec
{
    /// <summary>
    /// Проверка на слово с дополнительной лексемой
    /// </summary>
    [ConfigDisplayName ("Проверка - тестеры")]
    [ConfigDescription ("Проверка цен на такое же название с дополнительной лексемой")]        
    public class SelfOfferRowsPriceCheckerExtendedLexem : SelfOfferRowsPriceChecker
    {
        /// <summary>
        /// Used only by CheckList; an empty value makes CheckList report an error and return
        /// without checking.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Дополнительная лексема")]
        [PropertyDescription ("Лексема дополняет слова из проверяемого товара. При полном сооответствии полученного набора с другим товаром дполняет список подозрительных если цена другого больше или равна цене проверяемого. (Напр. тестер)")]
        [ConfigImportant()]
        [PropertyDefaultValue ("тестер")]
        public string ExtendedLexem { get; set; }

        /// <summary>
        /// Used only by CheckRow, through _testerLexems, which Init builds from this string.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Дополнительные лексемы")]
        [PropertyDescription("Если название товара содержит одну из лексем, то идет поиск названия без нее. Если цена найденого товара меньше, то текущий помещается в список подозрительных")]
        [ConfigImportant()]
        [PropertyDefaultValue ("tester;test;testor;тест;тестер;тестор;уценка")]
        public string ExtendedLesemArrayInString { get; set; }

        [Configurable]
        [PropertyDisplayName ("Использовать синонимы")]
        [PropertyDescription ("Использовать синонимы из словаря обработчика прайсов. Должен быть указан сервис предложений")]
        [PropertyDefaultValue(false)]
        public bool UseSynonims { get; set; }

        [Configurable(typeof(ConfigService))]
        [PropertyDisplayName ("Сервис предложений")]
        [PropertyDescription ("Для получения дополнительных синонимов")]
        [ConfigOptional()]
        [ConfigDisposable(0)]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// Uses the current culture and ignores case, so a name word in any capitalisation matches
        /// a configured marker.
        /// </summary>
        private HashSet<string> _testerLexems = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);


        /// <summary>
        /// List.Remove drops only the first occurrence, so ["крем","тестер","тестер"] without
        /// "тестер" gives ["крем","тестер"].
        /// </summary>
        private List<string> GetLexemsWithout(string[] sourceLexems, string withoutLexem)
        {
            List<string> lst = new List<string>(sourceLexems);
            lst.Remove(withoutLexem);
            return lst;
        }



        /// <summary>
        /// The set is cleared first, so re-initialising does not keep markers from an earlier
        /// configuration. An empty list fails Init. When UseSynonims is on but the service ID does
        /// not resolve to an IOfferService, synonyms are skipped without an error.
        /// </summary>
        protected override bool Init()
        {
            this._testerLexems.Clear();

            if (string.IsNullOrWhiteSpace(this.ExtendedLesemArrayInString))
            {
                AppManager.SendConfigurationError("Не заданы проверочные слова", this.GetDisplayName());
                return false;
            }

            foreach (string l in this.ExtendedLesemArrayInString.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                _testerLexems.Add(l.Trim());
            }

            if (this.UseSynonims)
            {
                IOfferService offerService = AppManager.GetService(this.OfferServiceID) as IOfferService;
                if (offerService != null)
                {
                    offerService.Engine.FillWithSynonims(_testerLexems);

                }
            }


            return true;
        }

        /// <summary>
        /// Each of the row's words that is a marker triggers its own search, from the last word
        /// back. Every row the owner list returns for the remaining words is recorded as suspicious
        /// against this row when this row's Price is greater than or equal to that row's. Example:
        /// "крем 50 тестер" at 120 against "крем 50" at 100 is flagged. The method returns true in
        /// every case.
        /// </summary>
        public override bool CheckRow(SelfOfferRow row)
        {
            if (_checkedRows.Contains(row)) return true;

            bool res = true;

            // ищем лексему начала тестера
            for (int i = row.Lexems.Length - 1; i >= 0; i--)
            {                
                if (_testerLexems.Contains(row.Lexems[i]))
                {
                    // найден маркер тестера
                    var lexemsWithoutTester = GetLexemsWithout(row.Lexems, row.Lexems[i]);

                    // Ищем похожие без слова
                    var withouts = row.OwnerList.SelectHashIntersect(lexemsWithoutTester,true);
                    foreach (var without in withouts)
                    {
                        // какие соответствуют - их отмечаем
                        if (row.Price >= without.Price)
                            row.OwnerList.SuspiciouseDictionary.AddSuspiciouse(row, this.ConfigID, without);

                    }
                }
            }


            // Marked only after the scan, so the early return above skips rows on later calls.
            this._checkedRows.Add(row);
            return res;
        }

        /// <summary>
        /// For each row, its words plus ExtendedLexem form a case-insensitive set, which
        /// deduplicates repeats, and GetSame is queried with it. A result is flagged only if it is
        /// a different row, has exactly one more word than the base row, and costs at least as
        /// much. The suspicion goes into the passed dict, not the owner list's dictionary.
        /// </summary>
        public override void CheckList(SelfOfferRowList list, SelfOfferSuspiciouseDict dict)
        {
            if (string.IsNullOrWhiteSpace(this.ExtendedLexem))
            {
                AppManager.SendConfigurationError("Не задана дополнительня лексема", this);
                return;
            }
            list.ResetIndexIfRequied();
            
            for (int i = 0; i < list.Count; i++)
            {
                HashSet<string> lexemsWithExtended = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (var c in list[i].Lexems)
                {
                    lexemsWithExtended.Add(c);
                }
                lexemsWithExtended.Add(this.ExtendedLexem);

                var withlexem = list.GetSame(lexemsWithExtended.ToArray());
                foreach (var wi in withlexem)
                {
                    if (!wi.Equals (list[i]) && wi.Lexems.Length == list[i].Lexems.Length + 1 && wi.Price >= list[i].Price)
                    {
                        dict.AddSuspiciouse(wi, ConfigID, list[i]);
                    }
                }
            }
            
        }


    }
}
