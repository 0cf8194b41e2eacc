/*
 * Builds, sends and unpacks EWS FindItem requests against distinguished folders of one mailbox.
 * FindItemsByStartAndEndTime runs the whole path: CreateFindItemRequest shapes the request, a
 * calendar view adds the date range, ExecAndValidate sends it and throws on any error message, and
 * GetRealItems flattens the items of every returned folder into one array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class FindItemRequestHelper
    {
        private readonly ExchangeServiceBinding binding;

        private readonly IEnumerable<DistinguishedFolderIdNameType> searchFolders;

        private readonly BasePathToElementType[] additionalProperties;

        public FindItemRequestHelper(ExchangeServiceBinding binding,
            IEnumerable<DistinguishedFolderIdNameType> searchFolders,
            IEnumerable<BasePathToElementType> additionalProperties)
        {
            // At least one folder is required; additional properties may be null, in which case
            // only ids are requested.
            if (searchFolders == null || !searchFolders.Any())
            {
                throw new ArgumentException("searchFolders must be specified");
            }

            this.binding = binding;
            this.searchFolders = searchFolders;
            this.additionalProperties = additionalProperties != null ? additionalProperties.ToArray() : null;
        }

        public FindItemType CreateFindItemRequest(string email)
        {
            // Each folder is tagged with the mailbox address, so the search targets that mailbox's
            // folder rather than the binding account's own.
            var folders = searchFolders
                .Select(x => new DistinguishedFolderIdType() { Id = x, Mailbox = new EmailAddressType() { EmailAddress = email } }).ToArray();

            var itemShapeType = new ItemResponseShapeType();
            // IdOnly plus the extra paths limits each returned item to its id and the listed
            // fields.
            itemShapeType.BaseShape = DefaultShapeNamesType.IdOnly;
            itemShapeType.AdditionalProperties = additionalProperties;

            var findItemRequest = new FindItemType();
            // Shallow searches only the listed folders themselves, not their subfolders.
            findItemRequest.Traversal = ItemQueryTraversalType.Shallow;
            findItemRequest.ParentFolderIds = folders;
            findItemRequest.ItemShape = itemShapeType;

            return findItemRequest;
        }

        public FindItemResponseType ExecAndValidate(FindItemType request, string operation)
        {
            var responseMessage = this.binding.FindItem(request);

            new EwsResponseValidator().ValidateResponseAndThrowOnError(responseMessage, operation);

            return responseMessage;
        }

        public IEnumerable<ItemType> GetRealItems(FindItemResponseType findItemResponse)
        {
            // Each message is cast to FindItemResponseMessageType and its root folder content to
            // ArrayOfRealItemsType; any other content type makes Cast throw InvalidCastException.
            // A message whose Items is null adds nothing.
            return findItemResponse.ResponseMessages.Items
                .Cast<FindItemResponseMessageType>()
                .Select(x => x.RootFolder.Item)
                .Cast<ArrayOfRealItemsType>()
                .SelectMany(x => x.Items ?? new ItemType[] { }).ToArray();
        }

        public IEnumerable<ItemType> FindItemsByStartAndEndTime(string email, DateTime startTime, DateTime endTime)
        {
            var findItemRequest = this.CreateFindItemRequest(email);
            // The calendar view limits results to items between StartDate and EndDate.
            findItemRequest.Item = new CalendarViewType { StartDate = startTime, EndDate = endTime };
            var findItemResponse = this.ExecAndValidate(findItemRequest, "FindItemsByStartAndEndTime");
            return this.GetRealItems(findItemResponse);
        }

        public IEnumerable<T> FindItemsByStartAndEndTime<T>(string email, DateTime startTime, DateTime endTime) where T : ItemType
        {
            var items = this.FindItemsByStartAndEndTime(email, startTime, endTime);

            return items.OfType<T>();
        }
    }
}
