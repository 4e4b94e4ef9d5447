/*
 * Groups a brand's fragrance lines by the key that ParfumServiceAromatModel.GetComparedName
 * derives, and matches keys case-insensitively in the current culture. The constructor loads the
 * brand's lines sorted by year and creates one model per line. It marks the first model of each
 * key as default, so the default is the earliest-year variant. RootLines yields that earliest line
 * for each key and AllLines yields every line; both are ordered by LineNameComparer and rebuilt on
 * each access.
 */
using GingerCore;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;

namespace RaltaTec.Models {
    public class LineNameComparer : IComparer<LinePM> {

        /// <summary>
        /// Orders by line text, then YearNum, then id. The same instance always compares equal, and
        /// two distinct lines that match on all three also compare equal, so a SortedSet keeps only
        /// one of them.
        /// </summary>
        public int Compare(LinePM x, LinePM y) {
            int result = x.line.CompareTo(y.line);
            if(result != 0 || ReferenceEquals(x, y)) {
                return result;
            }
            result = x.YearNum.CompareTo(y.YearNum);
            if(result != 0) {
                return result;
            }
            return x.id.CompareTo(y.id);
        }
    }

    public class ParfumServiceAromatModelCollection : Dictionary<string, List<ParfumServiceAromatModel>> {




        private static int sortByYear(LinePM l1, LinePM l2) {
            return l1.YearNum.CompareTo(l2.YearNum);
        }

        private List<LinePM> getSortedYearLines(List<ParfumServiceAromatModel> source) {
            List<LinePM> lines = new List<LinePM>();
            foreach(ParfumServiceAromatModel model in source) {
                lines.Add(model.Line);
            }
            lines.Sort(sortByYear);
            return lines;
        }


        public BrandPM BrandPM { get; }

        public IEnumerable<LinePM> RootLines { get { return getRootModels(); } }

        public IEnumerable<LinePM> AllLines { get { return getAllLines(); } }
        public ParfumServiceAromatModelCollection(ParfumService service, int brandID) : base(StringComparer.CurrentCultureIgnoreCase) {
            // An unknown brandID leaves BrandPM null and the collection empty.
            this.BrandPM = service.BrandsPM.Find(brandID);
            if(this.BrandPM != null) {
                List<LinePM> lines = new List<LinePM>(service.GetZenlaToLines(BrandPM.id));
                // List.Sort is not stable, so among lines with the same year the order, and with
                // it the choice of default, is not fixed.
                lines.Sort(sortByYear);
                foreach(LinePM linePM in lines) {
                    ParfumServiceAromatModel model = new ParfumServiceAromatModel(linePM, this);
                    if(this.ContainsKey(model.ComparedLineName) == false) {
                        this.Add(model.ComparedLineName, new List<ParfumServiceAromatModel>());
                        model.setDefault();
                    }
                    this[model.ComparedLineName].Add(model);
                }
            }
        }




        /// <summary>
        /// Returns a fresh year-sorted list of the key's lines, or an empty list for an unknown
        /// key, so callers may change the result freely.
        /// </summary>
        public List<LinePM> GetLines(string comparedName) {
            if(this.ContainsKey(comparedName) == false) {
                return new List<LinePM>();
            }
            return getSortedYearLines(this[comparedName]);
        }

        private SortedSet<LinePM> getRootModels() {
            SortedSet<LinePM> ret = new SortedSet<LinePM>(new LineNameComparer());
            foreach(string s in this.Keys) {
                List<LinePM> list = GetLines(s);
                if(list.Count > 0) {
                    ret.Add(list[0]);
                }
            }
            return ret;
        }

        private SortedSet<LinePM> getAllLines() {
            SortedSet<LinePM> ret = new SortedSet<LinePM>(new LineNameComparer());
            foreach(string s in this.Keys) {
                List<LinePM> list = GetLines(s);
                if(list.Count > 0) {
                    foreach(LinePM model in list) {
                        ret.Add(model);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Концентрация из названия линии
        /// </summary>
        public string GenConcentree(LinePM line) {
            // Returns the concentration part when SpliteConcentree succeeds and null otherwise;
            // namePart is discarded.
            return line.SpliteConcentree(out string namePart, out string concPart) ? concPart : null;
        }

        /// <summary>
        /// Accepts any line, derives its key and counts the models stored under that key; returns 0
        /// when no model shares it.
        /// </summary>
        public int GetVaraintsCount(LinePM line) {
            string name = ParfumServiceAromatModel.GetComparedName(line);
            if(this.ContainsKey(name)) {
                return this[name].Count;
            }
            return 0;
        }






    }

}
