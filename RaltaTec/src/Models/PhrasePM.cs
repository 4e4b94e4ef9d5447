/*
 * Phrase holder whose phrase property reads back the settable name.
 */
using GingerCore;

namespace RaltaTec.Models {
    public class PhrasePM {
        public string name { get; set; }

        public string phrase { get { return name; } }
    }
}
