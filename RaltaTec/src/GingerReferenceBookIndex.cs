/*
 * Extends GingerReferenceBook with a private ZenlaToCore.NameParser property.
 */
using GingerCore;

namespace RaltaTec
{
    public class GingerReferenceBookIndex : GingerReferenceBook
    {
        private ZenlaToCore.NameParser Parser { get; set; }
    }
}
