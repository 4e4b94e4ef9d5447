/*
 * Component contract that saves or writes an offer document's source, or returns that source as
 * bytes.
 */
using GingerCore;

namespace RaltaTec
{
    public interface IOfferSourceManager : IGingerComponent
    {
        bool SaveSource(string fileName, IOfferDocument document);

        bool WriteSource(IOfferDocument document, string fileName = null);

        byte[] GetSourceBytes(IOfferDocument document);

    }
}
