/*
 * Builds and sends an Exchange Web Services pull-subscription request for one mailbox, using a set
 * of folders and event types fixed when the helper is constructed. Subscribe chains CreateRequest,
 * which builds the request, with ExecAndValidate, which sends it through the shared binding and
 * checks the reply. The result carries only the subscription id and watermark taken from the
 * single response message.
 */
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class SubscribeRequestHelper
    {
        private const int timeout = 1000;
        private readonly ExchangeServiceBinding binding;
        private readonly IEnumerable<DistinguishedFolderIdNameType> folders;
        private readonly NotificationEventTypeType[] eventTypes;

        public SubscribeRequestHelper(ExchangeServiceBinding binding, IEnumerable<DistinguishedFolderIdNameType> folders, IEnumerable<NotificationEventTypeType> eventTypes)
        {
            // Empty folder or event-type sequences are rejected here, so every request built later
            // names at least one folder and one event type.
            if (folders == null || !folders.Any())
            {
                throw new System.ArgumentException("folders must be specified");
            }
            if (eventTypes == null || !eventTypes.Any())
            {
                throw new System.ArgumentException("eventTypes must be specified");
            }
            this.binding = binding;
            // The folder sequence is stored as given and enumerated again on each CreateRequest,
            // while event types are copied once into an array.
            this.folders = folders;
            this.eventTypes = eventTypes.ToArray();
        }

        public SubscribeType CreateRequest(string email)
        {
            var mailbox = new EmailAddressType { EmailAddress = email };
            // Each configured folder becomes one folder id bound to the same mailbox object, e.g.
            // two folders give two ids that both point at the email's mailbox.
            var folderIDs = folders.Select(x => new DistinguishedFolderIdType { Id = x, Mailbox = mailbox });

            var pullSubscriptionRequest = new PullSubscriptionRequestType
            {
                FolderIds = folderIDs.ToArray(),
                EventTypes = this.eventTypes,
                Timeout = timeout
            };

            return new SubscribeType { Item = pullSubscriptionRequest };
        }

        public SubscribeResponseMessageType ExecAndValidate(SubscribeType request, string operation)
        {
            SubscribeResponseType response = binding.Subscribe(request);
            new EwsResponseValidator().ValidateResponseAndThrowOnError(response, operation);
            // Single throws unless exactly one message came back, and Cast throws if that message
            // is not a subscribe response message.
            return response.ResponseMessages.Items.Cast<SubscribeResponseMessageType>().Single();
        }

        public SubscribeRequestResult Subscribe(string email)
        {
            SubscribeType request = CreateRequest(email);
            SubscribeResponseMessageType responseMessage = ExecAndValidate(request, "Subscribe");
            return new SubscribeRequestResult
            {
                SubscriptionId = responseMessage.SubscriptionId,
                SubscriptionWatermark = responseMessage.Watermark
            };
        }

        public class SubscribeRequestResult
        {
            public string SubscriptionId { get; set; }
            public string SubscriptionWatermark { get; set; }
        }
    }
}
