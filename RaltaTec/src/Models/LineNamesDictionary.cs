/*
 * Extends the line-name dictionary with a search that can filter by gender and then narrows the
 * candidates found in a tokenized name. The overload fills the shared _exceptedID list with items
 * of the opposite sex and runs the base right-to-left search, which skips those items and clears
 * the list before returning, so the filter lasts for one call only. The candidates are then pruned
 * in three passes: entries whose text lies inside another candidate's text go first, then every
 * entry not starting at the rightmost position, then every entry with fewer spaces than the
 * most-spaced one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore.ZenlaTo;
using GingerCore;

namespace RaltaTec.Models
{
    public class LineNamesDictionary : ParfumPropertyNamesDictionary<LinePM>
    {
        /// <summary>
        /// Returns true when any other entry's text contains the checked text, ignoring case. For
        /// example, "DF" inside "DF GG" gives true. The entry itself is skipped by reference
        /// equality, so two distinct entries with the same text mark each other and both are
        /// removed.
        /// </summary>
        private bool IsPartOfOther(ParfumPropertyLexem<LinePM> checkedItem, List<ParfumPropertyLexem<LinePM>> list)
        {
            foreach (var j in list)
            {
                if (j.Equals(checkedItem))
                {
                    continue;
                }

                if (j.Lexem.Contains(checkedItem.Lexem, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public List<ParfumPropertyLexem<LinePM>> FindRelevantRightToLeft(string[] orderedLexem, int genderID)
        {
            _exceptedID.Clear();
            // A genderID of zero or less applies no filter.
            if (genderID > 0)
            {
                // genderID 2 hides items with SexID 1, and any other positive value hides SexID 2.
                // Items with any other SexID are never hidden.
                int exclusiveSexID = 2;
                if (genderID == 2)
                {
                    exclusiveSexID = 1;
                }
                foreach (var h in Values)
                {
                    foreach (var i in h)
                    {
                        if (i.SexID == exclusiveSexID)
                        {
                            _exceptedID.Add(i.ItemID);
                        }
                    }
                }
            }
            // The base search reads _exceptedID while collecting candidates and clears it
            // afterwards.
            var result = FindRelevantRightToLeft(orderedLexem);

            if (result.Count > 1)
            {
                // Removals are collected first and applied afterwards, because removing from
                // result while enumerating it would throw.
                List<ParfumPropertyLexem<LinePM>> list = new List<ParfumPropertyLexem<LinePM>>();
                foreach (var item in result)
                {
                    if (IsPartOfOther(item, result))
                    {
                        list.Add(item);
                    }
                }

                foreach (var item in list)
                {
                    result.Remove(item);
                }
                //бывает что после удаления вхождений двух типов DF и DG например остается DG и DF. Разбираем эту ситуацию
                list.Clear();
                if (result.Count > 1)
                {
                    // Start is never negative, so 0 is a valid seed for the maximum. For example,
                    // with starts 0 and 2 only the entries at 2 are kept, and all entries tied at
                    // 2 survive.
                    int maxStart = 0;

                    foreach (var item in result)
                    {
                        if (maxStart < item.Start)
                        {
                            maxStart = item.Start;
                        }
                    }


                    foreach (var item in result)
                    {
                        if (item.Start < maxStart)
                        {
                            list.Add(item);
                        }
                    }
                    foreach (var item in list)
                    {
                        result.Remove(item);
                    }


                }
                list.Clear();
                //более приоритетный первый
                if (result.Count > 1)
                {
                    // Keeps the entries that join the most words. Ties survive, so result can
                    // still hold more than one entry.
                    int maxSpaces = 0;
                    foreach (var item in result)
                    {
                        if (maxSpaces < item.SpacesCount)
                        {
                            maxSpaces = item.SpacesCount;
                        }
                    }
                    foreach (var item in result)
                    {
                        if (item.SpacesCount < maxSpaces)
                        {
                            list.Add(item);
                        }
                    }
                    foreach (var item in list)
                    {
                        result.Remove(item);
                    }
                }
                list.Clear();
            }


            return result;
        }

    }
}
