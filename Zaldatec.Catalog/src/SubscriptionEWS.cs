/*
 * Mutable struct pairing a subscription ID and watermark with its vCard.
 */
namespace Zaldatec.Catalog
{
    public struct SubscriptionEWS
    {
        public string subscriptionID;
        public string subscriptionWatermark;
        public vCard vCard;
    }
}
