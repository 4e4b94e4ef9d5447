/*
 * Models one fragrance line within its brand's ParfumServiceAromatModelCollection. The static
 * helpers derive a grouping key by stripping a trailing "eau de parfum", "eau de toilette" or
 * "hair mist" and appending the sex, and they read a concentration from the same suffix. Lines
 * that share a key are variants of each other. Concentree infers a missing concentration from the
 * other variants in the group and caches it. The collection sets IsDefault on the first model it
 * adds for each key.
 */
using GingerCore;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;

namespace RaltaTec.Models {
    public class ParfumServiceAromatModel {

        #region Static

        /// <summary>
        /// Only one suffix is stripped; the suffixes are checked in this order, case-insensitively
        /// in the current culture. Example: the line "Alpha Eau de Parfum" with sex "female" gives
        /// "Alpha (female)". A line without a known suffix keeps its full text, so "Alpha" with the
        /// same sex gives the same key.
        /// </summary>
        public static string GetComparedName(LinePM linePM) {
            string name = linePM.line;
            if(linePM.line.EndsWith("eau de parfum", StringComparison.CurrentCultureIgnoreCase)) {
                name = linePM.line.Substring(0, linePM.line.Length - "eau de parfum".Length).Trim();
            }
            else if(linePM.line.EndsWith("eau de toilette", StringComparison.CurrentCultureIgnoreCase)) {
                name = linePM.line.Substring(0, linePM.line.Length - "eau de toilette".Length).Trim();
            }
            else if(linePM.line.EndsWith("hair mist", StringComparison.CurrentCultureIgnoreCase)) {
                name = linePM.line.Substring(0, linePM.line.Length - "hair mist".Length).Trim();
            }
            return name + " (" + linePM.sex + ")";
        }

        /// <summary>
        /// A line without one of the three suffixes stays unkown.
        /// </summary>
        public static ParfumServiceAromatModelConcentree GetLineConcentree(LinePM linePM) {
            ParfumServiceAromatModelConcentree ret = ParfumServiceAromatModelConcentree.unkown;
            if(linePM.line.EndsWith("eau de parfum", StringComparison.CurrentCultureIgnoreCase)) {
                ret = ParfumServiceAromatModelConcentree.edp;
            }
            else if(linePM.line.EndsWith("eau de toilette", StringComparison.CurrentCultureIgnoreCase)) {
                ret = ParfumServiceAromatModelConcentree.edt;
            }
            else if(linePM.line.EndsWith("hair mist", StringComparison.CurrentCultureIgnoreCase)) {
                ret = ParfumServiceAromatModelConcentree.hair;
            }
            return ret;
        }
        #endregion


        private string _comparedName;

        private bool _default;

        private ParfumServiceAromatModelConcentree _concentree = ParfumServiceAromatModelConcentree.unkown;


        private ParfumServiceAromatModelSex _sex;


        private List<LinePM> getVaraiants() {
            return Collection.GetLines(_comparedName);
        }

        /// <summary>
        /// Counts the models stored under this model's key, itself included, and returns 0 when the
        /// key is absent.
        /// </summary>
        private int getVariantsCount() {
            if(Collection.ContainsKey(_comparedName)) {
                return Collection[_comparedName].Count;
            }
            return 0;
        }

        private List<ParfumServiceAromatModel> getOtherVariants() {
            List<ParfumServiceAromatModel> ret = new List<ParfumServiceAromatModel>();
            foreach(ParfumServiceAromatModel model in Collection[_comparedName]) {
                if(model != this) {
                    ret.Add(model);
                }
            }
            return ret;
        }

        /// <summary>
        /// A concentration that is already known, whether set from the name or by an earlier call,
        /// is returned as is, and a lone variant stays unkown.
        /// </summary>
        private ParfumServiceAromatModelConcentree getConcentree() {
            if(_concentree != ParfumServiceAromatModelConcentree.unkown) {
                return _concentree;
            }
            if(VariantsCount == 1) {
                return _concentree;
            }
            bool haveEdt = false;
            bool haveEdp = false;
            bool haveHair = false;
            foreach(ParfumServiceAromatModel model in getOtherVariants()) {
                if(model._concentree == ParfumServiceAromatModelConcentree.edt) {
                    haveEdt = true;
                }
                else if(model._concentree == ParfumServiceAromatModelConcentree.edp) {
                    haveEdp = true;
                }
                else if(model._concentree == ParfumServiceAromatModelConcentree.hair) {
                    haveHair = true;
                }
            }
            // With two variants the missing concentration is the counterpart of the other one: edt
            // gives edp and edp gives edt. A partner that is hair or unkown leaves the result
            // unkown.
            if(VariantsCount == 2) {
                if(haveEdt) {
                    _concentree = ParfumServiceAromatModelConcentree.edp;
                }
                else if(haveEdp) {
                    _concentree = ParfumServiceAromatModelConcentree.edt;
                }
            }
            // With three variants the missing concentration is the one not yet taken. Example: the
            // key "Alpha (female)" holding "Alpha", "Alpha Eau de Toilette" and "Alpha Eau de
            // Parfum" makes the plain "Alpha" hair. Groups of four or more variants are never
            // inferred.
            if(VariantsCount == 3) {
                if(haveEdp && haveHair) {
                    _concentree = ParfumServiceAromatModelConcentree.edt;
                }
                else if(haveEdt && haveHair) {
                    _concentree = ParfumServiceAromatModelConcentree.edp;
                }
                else if(haveEdt && haveEdp) {
                    _concentree = ParfumServiceAromatModelConcentree.hair;
                }
            }
            // The result is stored in _concentree, so later calls skip inference even if the group
            // changes.
            return _concentree;
        }



        public LinePM Line { get; }

        public string ComparedLineName { get { return _comparedName; } }

        public int VariantsCount { get { return getVariantsCount(); } }

        public bool IsDefault { get { return _default; } }

        public ParfumServiceAromatModelConcentree Concentree { get { return getConcentree(); } }

        public ParfumServiceAromatModelCollection Collection { get; }

        public ParfumServiceAromatModel(LinePM line, ParfumServiceAromatModelCollection collection) {
            this.Line = line;
            this.Collection = collection;
            _comparedName = GetComparedName(line);
            _concentree = GetLineConcentree(line);
            // Sex matching is exact and case-sensitive: only "female" and "male" map to their own
            // values, and anything else becomes uni.
            if(line.sex.Equals("female")) {
                _sex = ParfumServiceAromatModelSex.female;
            }
            else if(line.sex.Equals("male")) {
                _sex = ParfumServiceAromatModelSex.male;
            }
            else {
                _sex = ParfumServiceAromatModelSex.uni;
            }
        }

        /// <summary>
        /// Internal, so only code in the assembly can call it; here the collection's constructor
        /// uses it to mark the earliest-year model of each key.
        /// </summary>
        internal void setDefault() {
            _default = true;
        }


    }
}
