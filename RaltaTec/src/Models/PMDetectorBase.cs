/*
 * Base class for detectors that split a source name into lexems with a ParfumService available.
 * GetLexems delegates to the subclass's getLexems, and GetString joins the lexems back together
 * with single spaces.
 */
using GingerCore;
using RaltaTec.ZenlaToCore;
using System.Collections.Generic;
using System.Text;

namespace RaltaTec.Models {
    public abstract class PMDetectorBase {

        /// <summary>
        /// The delimiters are static, so every subclass shares one array, filled once when the type
        /// is initialized.
        /// </summary>
        protected static char[] splitChars = StringUtils.TokenizeDelimeters();



        public PMDetectorBase(IZenlaToGingerItemsCollection collection) {
            this.ParfumService = collection.ParfumService;
        }

        public PMDetectorBase(ParfumService service) {
            this.ParfumService = service;
        }

        public ParfumService ParfumService { get; }

        public List<string> GetLexems(string source) {
            return getLexems(source);
        }

        public string GetString(List<string> lexems) {
            StringBuilder ret = new StringBuilder();
            // Example: ["Alpha", "EDP"] gives "Alpha EDP", and an empty list gives an empty
            // string.
            for(int i = 0; i < lexems.Count; i++) {
                if(ret.Length > 0) {
                    ret.Append(' ');
                }
                ret.Append(lexems[i]);
            }
            return ret.ToString();
        }

        protected abstract List<string> getLexems(string source);



    }
}
