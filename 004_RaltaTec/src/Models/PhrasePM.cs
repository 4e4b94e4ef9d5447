using GingerCore;
using GingerCore.Drawings;

namespace RaltaTec.Models {
    public class PhrasePM {
        public string name { get; set; }

        public string phrase { get { return name; } }
    }
}
