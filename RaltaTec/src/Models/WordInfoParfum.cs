/*
 * WordInfo subtype that adds a settable ParfumType; both constructors defer to WordInfo.
 */
using GingerCore;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Models {
    public class WordInfoParfum : WordInfo {


        public WordInfoParfum() {
        }

        public WordInfoParfum(string word) : base(word) {
        }

        public WordInfoParfumType ParfumType { get; set; }






    }
}
