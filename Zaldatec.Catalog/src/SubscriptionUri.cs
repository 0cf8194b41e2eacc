namespace Zaldatec.Catalog
{
    /// <summary>
    /// A change subscription on a contact's calendar: where it is polled and whether changes are waiting.
    /// </summary>
    public class SubscriptionUri
    {
        public SubscriptionUri(string uri, string subscriptionId, vCard vc)
        {
            Uri = uri;
            SubscriptionId = subscriptionId;
            VC = vc;
        }

        /// <summary>
        /// Only Uri can change after construction; the id and the contact stay fixed.
        /// </summary>
        public string Uri { get; set; }
        public string SubscriptionId { get; private set; }
        public vCard VC { get; private set; }

        /// <summary>
        /// Gets or sets whether the calendar changed since it was last sent.
        /// </summary>
        public bool Updated { get; set; }
    }
}
