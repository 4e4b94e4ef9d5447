/*
 * Contract for a component that holds an IOfferService and accepts MobilePMOrderDocument
 * instances.
 */
namespace RaltaTec
{
    public interface IMobilePMOrderProcessingComponent
    {
        IOfferService Service { get; set; }

        void SetMobilePMOrder(MobilePMOrderDocument doc);
    }
}
