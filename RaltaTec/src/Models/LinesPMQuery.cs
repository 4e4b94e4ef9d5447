/*
 * A list of one brand's lines, loaded from the parfum service and indexed in a LineNamesDictionary
 * for matching. DetectInfo works only after exactly one brand has been detected; it matches the
 * input right to left within the detected gender and drops extra matches that repeat the brand
 * word. Load must run before DetectInfo, because the index is empty until then.
 */
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using System;
using GingerCore.ZenlaTo;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Models
{
    public class LinesPMQuery : List<LinePM>, IZenlaToGingerItemsCollection
    {
        public LinesPMQuery(ParfumService service)
        {
            ParfumService = service;
        }
        
        private Dictionary<string, LinePM> _namesIndex = new Dictionary<string, LinePM>(StringComparer.CurrentCultureIgnoreCase);
        private LexemJoinManager _joiner = new LexemJoinManager();
        private LineNamesDictionary _lineIndex = new LineNamesDictionary();

        /// <summary>
        /// Clears the indexes and the list before refilling, so each call replaces the previous
        /// brand's lines.
        /// </summary>
        public void Load(long brandPMID)
        {
            _namesIndex.Clear();
            _lineIndex.Clear();
            Clear();
            AddRange(ParfumService.GetZenlaToLines(brandPMID));
            foreach (LinePM line in this)
            {
                _lineIndex.Append(line);
            }
        }

        public ParfumService ParfumService { get; }

        public ILexemJoiner Joiner => _joiner;

        public Dictionary<string, LinePM> IndexNames => _namesIndex;

        public void DetectInfo(DefineInfo info, string inputName)
        {
            info.LineLexems.Clear();

            if (info.BrandLexems.Count != 1)
                return;


            string[] lexems = GetTestingLexems(inputName);

            List<ParfumPropertyLexem<LinePM>> result = _lineIndex.FindRelevantRightToLeft(lexems, (int)info.GenderID);
            // The first result is always kept. Later results whose lexem equals the detected brand
            // lexem are removed.
            if (result.Count > 1 && info.BrandLexems.Count == 1)
            {
                List<ParfumPropertyLexem<LinePM>> duppedBrand = new List<ParfumPropertyLexem<LinePM>>();
                for (int i = 1; i < result.Count; i++)
                {
                    if (result[i].Lexem.Equals(info.BrandLexems[0].Lexem))
                        duppedBrand.Add(result[i]);
                }
                foreach (var item in duppedBrand)
                {
                    result.Remove(item);
                }
            }

            foreach (ParfumPropertyLexem<LinePM> pair in result)
            {
                info.LineLexems.Add(new DefineLexemInfo(pair.Lexem, pair.Start, pair.Item));
            }
        }

        /// <summary>
        /// Appends every item with the given id to the line index again; nothing is removed from
        /// the index first.
        /// </summary>
        public void UpdateIndexNames(int id)
        {
            foreach (LinePM item in this)
            {
                if(item.id == id)
                {
                    _lineIndex.Append(item);
                }
            }
        }

        public List<IGingerItem> GetList()
        {
            List<IGingerItem> items = new List<IGingerItem>(Count);
            items.AddRange(this);
            return items;
        }

        public string[] GetTestingLexems(string inputName)
        {
            return ParfumService.LexemsWithoutPackAndVolume(inputName);
        }
    }

}
