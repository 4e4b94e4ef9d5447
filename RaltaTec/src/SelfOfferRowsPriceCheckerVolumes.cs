/*
 * Flags rows that share a name apart from a volume word, where the larger volume is not priced
 * higher. Init turns the semicolon-separated Volumes setting into _volumesSet. CheckRow and
 * CheckList both gather rows with the same non-volume words, sort them by ascending Price, and
 * compare neighbours by volume. A row is marked when it costs at least as much as the previous row
 * yet has a smaller volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.Config;
using GingerCore;

namespace RaltaTec
{
    [ConfigDisplayName("Проверка - объемы")]
    [ConfigDescription("Проверка цен на такое же название с другим объемом")]
    public class SelfOfferRowsPriceCheckerVolumes : SelfOfferRowsPriceChecker
    {
        /// <summary>
        /// Filled by Init and read only by the row-based helper overloads used from CheckRow.
        /// </summary>
        private HashSet<string> _volumesSet = new HashSet<string>();
        /// <summary>
        /// Drops only the last volume word found, scanning from the end, and returns the other
        /// words in reverse order. Example: ["a","50","b","30"] with volumes {30,50} gives
        /// ["b","50","a"].
        /// </summary>
        private string[] ExtractLexemWithoutVolume(string[] lexems, string[] volumeLexems)
        {
            List<string> list = new List<string>(lexems.Length);
            bool found = false;
            for (int i = lexems.Length-1; i >= 0; i--)
            {
                if (!found && volumeLexems.Contains(lexems[i]))
                {
                    found = true;
                }
                else
                {
                    list.Add(lexems[i]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Unlike the array overload, this removes every word in _volumesSet and keeps the original
        /// order.
        /// </summary>
        private List<string> ExtractLexemWithoutVolume(SelfOfferRow row)
        {
            List<string> retValue = new List<string>();
            foreach (string item in row.Lexems)
            {
                if (!_volumesSet.Contains(item))
                {
                    retValue.Add(item);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Takes the last word that is listed as a volume and parses as a decimal, which depends on
        /// the current culture; it returns 0 when none is found, so a row with no volume sorts as
        /// the smallest.
        /// </summary>
        private decimal ExtractVolume(string[] lexems, string[] volumeLexems)
        {
            for (int i = lexems.Length - 1; i >= 0; i--)
            {
                if (volumeLexems.Contains(lexems[i]))
                {
                    decimal d;
                    if (decimal.TryParse(lexems[i], out d))
                    {
                        return d;
                    }
                }
            }
            return 0;
        }

        private decimal ExtractVolume(SelfOfferRow row)
        {
            for (int i = row.Lexems.Length - 1; i >= 0; i--)
            {
                if (_volumesSet.Contains(row.Lexems[i]))
                {
                    decimal d;
                    if (decimal.TryParse(row.Lexems[i], out d))
                    {
                        return d;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the rows GetSame returns for this row's words with one volume word removed.
        /// </summary>
        private SelfOfferRow[] GetOfferAromats(SelfOfferRow row, SelfOfferRowList list, string[] volumeLexems)
        {
            string[] lexems = ExtractLexemWithoutVolume(row.Lexems, volumeLexems);
            return list.GetSame(lexems);
        }

        private static int compare_row_by_price(SelfOfferRow r1, SelfOfferRow r2)
        {
            return r1.Price.CompareTo(r2.Price);
        }


        /// <summary>
        /// A group of fewer than 2 rows is left alone and its rows are not marked as checked. After
        /// sorting by ascending price, each row whose volume is below the previous row's is flagged
        /// against that cheaper row. Example: "духи 50" at 100 followed by "духи 30" at 120 flags
        /// the 30 row. List.Sort is not stable, so rows with equal prices may come in either order.
        /// </summary>
        private void CheckAromats(SelfOfferRow[] rows, string[] volumeLexems, SelfOfferSuspiciouseDict dict)
        {
            List<SelfOfferRow> list = new List<SelfOfferRow>();
            list.AddRange(rows);
            if (list.Count < 2)
            {
                return;
            }
            list.Sort(compare_row_by_price);
            decimal volume = ExtractVolume(list[0].Lexems, volumeLexems);
            _checkedRows.Add(list[0]);
            for (int i = 1; i < list.Count; i++)
            {
                decimal rowVolume = ExtractVolume(list[i].Lexems, volumeLexems);
                if (rowVolume < volume)
                {
                    dict.AddSuspiciouse(list[i], ConfigID, list[i - 1]);
                }
                volume = rowVolume;
                _checkedRows.Add(list[i]);
            }
        }

        #region GingerConfigImplementation
        /// <summary>
        /// The set is cleared so a re-init starts fresh; an empty setting fails Init with a
        /// configuration error.
        /// </summary>
        protected override bool Init()
        {
            _volumesSet.Clear();
            if (string.IsNullOrWhiteSpace(Volumes))
            {
                AppManager.SendConfigurationError("Не заданы объемы для проверки", GetDisplayName());
                return false;
            }
            string[] volumes = Volumes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in volumes)
            {
                _volumesSet.Add(item.Trim());
            }
            return true;
        }

        [ConfigurableAttribute]
        [PropertyDisplayNameAttribute("Объемы")]
        [PropertyDescription("Объемы для проверки через ';'. Если такое же название но больший объем имеет и цену меньше или равную, то проверяемая позиция дополняет список подозрительных")]
        [PropertyDefaultValueAttribute("10;15;20;25;30;35;40;45;50;60;75;90;100;110;125;150")]
        public string Volumes { get; set; }
        #endregion
        /// <summary>
        /// Neighbours in the price-sorted group are compared, and any row with a smaller volume
        /// than the cheaper row before it is flagged. The result is false when anything was
        /// flagged. Every row in the group is then marked as checked, so later calls for any of
        /// them return true at once.
        /// </summary>
        public override bool CheckRow(SelfOfferRow row)
        {
            if (_checkedRows.Contains(row))
            {
                return true;
            }
            HashSet<SelfOfferRow> same = row.OwnerList.SelectHashIntersect(ExtractLexemWithoutVolume(row), 1);
            List<SelfOfferRow> sameList = new List<SelfOfferRow>(same);
            sameList.Sort(compare_row_by_price);
            bool retValue = true;
            for (int i = 0; i < sameList.Count-1 ; i++)
            {
                if (ExtractVolume(sameList[i + 1]) < ExtractVolume(sameList[i]))
                {
                    row.OwnerList.SuspiciouseDictionary.AddSuspiciouse(sameList[i + 1], ConfigID, sameList[i]);
                    retValue = false;
                }
            }
            foreach (var item in same)
            {
                _checkedRows.Add(item);
            }
            return retValue;
        }

        /// <summary>
        /// Matches volume words against the raw split strings rather than _volumesSet. Rows already
        /// placed in a checked group are skipped, so each group is examined once per checker
        /// instance.
        /// </summary>
        public override void CheckList(SelfOfferRowList list, SelfOfferSuspiciouseDict dict)
        {
            if (string.IsNullOrEmpty(Volumes))
            {
                AppManager.SendConfigurationError("Не задан список объемов", this);
                return;
            }
            string[] asStrings = Volumes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<decimal> volumes = new List<decimal>();
            foreach (var item in asStrings)
            {
                decimal v;
                if (decimal.TryParse(item, out v))
                {
                    volumes.Add(v);
                }
            }
            volumes.Sort();
            list.ResetIndexIfRequied();
            //allready checked rows
            for (int i = 0; i < list.Count; i++)
            {
                if (_checkedRows.Contains(list[i]))
                {
                    continue;
                }
                SelfOfferRow[] aromats = GetOfferAromats(list[i], list, asStrings);
                CheckAromats(aromats,asStrings, dict);
            }
        }
    }
}
