/*
 * Exports a SelfOfferRowList and reports the outcome as a bool.
 */
namespace RaltaTec
{
    public interface ISelfOfferExporter
    {
        bool Export(SelfOfferRowList lst);
    }
}
