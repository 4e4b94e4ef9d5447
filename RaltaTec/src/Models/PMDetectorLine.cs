/*
 * Line detector that holds a fixed list of LinePM entries. Its getLexems splits a name on the
 * shared delimiters and keeps only the tokens that ParfumService reports as neither a pack nor a
 * volume.
 */
using GingerCore;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;

namespace RaltaTec.Models {
    public class PMDetectorLine : PMDetectorBase {
        private List<LinePM> listLines;

        public PMDetectorLine(IEnumerable<LinePM> lines, ParfumService service) : base(service) {
            // The lines are copied into a private list, so later changes to the caller's sequence
            // are not seen here.
            listLines = new List<LinePM>(lines);
        }


        private class MatchedLine {
            public MatchedLine(LinePM line, int matchesCount) {
                this.Line = line;
                this.MatchesCount = matchesCount;
            }
            private LinePM Line { get; }

            private int MatchesCount { get; }
        }

        private bool isGenderValid(LinePM line, DefineInfo info) {
            if(info.GenderLexems.Count == 0) {
                return true;
            }
            if(info.GenderLexems[0].Item.ItemID == 0) {
                return true;
            }
            if(line.SexID == 0) {
                return true;
            }
            return line.SexID.Equals(info.DetectedGender());
        }

        protected override List<string> getLexems(string sourceName) {
            // RemoveEmptyEntries drops the empty tokens that adjacent delimiters would produce.
            string[] arr = sourceName.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
            List<string> ret = new List<string>(arr.Length);
            for(int i = 0; i < arr.Length; i++) {
                // Example: if a name contains one pack token and one volume token, both are
                // removed and the remaining words keep their order.
                if(ParfumService.LexemIsPack(arr[i]) == false &&
                    ParfumService.LexemIsVolume(arr[i]) == false) {
                    ret.Add(arr[i]);
                }
            }
            return ret;
        }

        private string[] getNextRightLexems(string[] lexems) {
            string[] ret = new string[lexems.Length - 1];
            for(int i = 1; i < lexems.Length; i++) {
                ret[i - 1] = lexems[i];
            }
            return ret;

        }
    }
}
