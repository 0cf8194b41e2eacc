/*
 * Reads and watches one mailbox's calendar over Exchange Web Services. Every public operation
 * first asks the binding factory for a binding for the target email, then hands request building
 * to a FindItem, SyncFolderItems, Subscribe or GetItem helper. Item lists from both the date-range
 * search and the change sync pass through LoadAdditionalCalendarItemPropertiesForPublicEvents,
 * which fetches bodies only for normal-sensitivity items. An EwsSubscription carries the sync
 * state and subscription id between calls: EstablishCalendarSubscription creates it,
 * GetSubscriptionEvents advances its SyncState in place, and CancelCalendarSubscription ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class Ews2010Connector : IEwsConnector
    {
        private readonly IExchangeServiceBindingFactory bindingFactory;
        /// <summary>
        /// Fields requested in the first pass of date-range searches and change syncs, so items
        /// come back with their id plus these fields only.
        /// </summary>
        private readonly PathToUnindexedFieldType[] requiredProperties =
        {
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.itemSubject},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.calendarStart},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.calendarEnd},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.itemSensitivity},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.calendarLegacyFreeBusyStatus},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.itemImportance},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.calendarLocation},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.itemLastModifiedTime},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.calendarCalendarItemType},
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.itemHasAttachments}
            };

        /// <summary>
        /// Appended to requiredProperties only for the second GetItem pass, so bodies are loaded
        /// just for normal-sensitivity items.
        /// </summary>
        private readonly PathToUnindexedFieldType[] additionalProperties =
        {
            new PathToUnindexedFieldType() {FieldURI = UnindexedFieldURIType.itemBody},
        };

        public Ews2010Connector(IExchangeServiceBindingFactory bindingFactory)
        {
            this.bindingFactory = bindingFactory;
        }

        public IEnumerable<CalendarItemType> GetCalendarItems(string email, DateTime startTime, DateTime endTime)
        {
            var binding = bindingFactory.Create(email);

            var findItemRequestHelper = new FindItemRequestHelper(binding,
                new[] { DistinguishedFolderIdNameType.calendar },
                requiredProperties);

            // Only CalendarItemType results are kept; any other item type found in the calendar
            // folder is dropped by the generic overload's OfType filter.
            IEnumerable<CalendarItemType> items = findItemRequestHelper.FindItemsByStartAndEndTime<CalendarItemType>(
                email, startTime, endTime);

            return LoadAdditionalCalendarItemPropertiesForPublicEvents(binding, items);

        }

        public IEnumerable<CalendarItemModificationInfo> GetSubscriptionEvents(IEwsSubscription subscription)
        {
            // A subscription not created by this connector is rejected before any request is sent.
            return GetCalendarChanges(UnwrapSubscription(subscription, "GetSubscriptionEvents"));
        }

        private IEnumerable<CalendarItemModificationInfo> GetCalendarChanges(EwsSubscription ewsSubscription)
        {
            var binding = bindingFactory.Create(ewsSubscription.Email);

            var syncFolderItemsRequestHelper = new SyncFolderItemsRequestHelper(binding,
                DistinguishedFolderIdNameType.calendar,
                requiredProperties);

            SyncFolderItemsRequestHelper.GetSyncFolderItemsRequestResult syncResult =
                syncFolderItemsRequestHelper.GetSyncFolderItemsChanges(ewsSubscription.Email, ewsSubscription.SyncState, null);

            // The new state is written back into the caller's subscription object, so the next
            // call reports only changes after this one; the caller must keep and reuse that same
            // object.
            ewsSubscription.SyncState = syncResult.SyncState;

            Func<CalendarItemType, CalendarItemModificationInfo.ModificationTypes, CalendarItemModificationInfo>
                createModificationInfo = (calendarItem, type) => new CalendarItemModificationInfo
                {
                    Choice = type,
                    Id = calendarItem.ItemId,
                    Item = calendarItem,
                };

            // Created and updated items each get the second property pass; deleted items skip it
            // because only their ids are returned.
            var createdItems = LoadAdditionalCalendarItemPropertiesForPublicEvents(binding,
                syncResult.CreatedItems.OfType<CalendarItemType>());

            var updatedItems = LoadAdditionalCalendarItemPropertiesForPublicEvents(binding,
                syncResult.UpdatedItems.OfType<CalendarItemType>());

            IEnumerable<CalendarItemModificationInfo> createdItemsMapped = createdItems.Select(
                x => createModificationInfo(x, CalendarItemModificationInfo.ModificationTypes.Created));
            IEnumerable<CalendarItemModificationInfo> updatedItemsMapped = updatedItems.Select(
                x => createModificationInfo(x, CalendarItemModificationInfo.ModificationTypes.Updated));
            // Deleted entries carry only an id, so an empty CalendarItemType is built around it to
            // keep Item non-null.
            IEnumerable<CalendarItemModificationInfo> deletedItemsMapped = syncResult.DeletedItems.Select(
                x => createModificationInfo(new CalendarItemType() {ItemId = x}, CalendarItemModificationInfo.ModificationTypes.Deleted));

            // Order is created, then updated, then deleted; ToArray runs all the lazy queries
            // here, so every GetItem request happens before the method returns.
            return createdItemsMapped.Concat(updatedItemsMapped).Concat(deletedItemsMapped).ToArray();
        }

        public IEwsSubscription EstablishCalendarSubscription(string email)
        {
            var binding = bindingFactory.Create(email);

            var syncFolderItemsRequestHelper = new SyncFolderItemsRequestHelper(binding,
                DistinguishedFolderIdNameType.calendar,
                null);

            // With no prior sync state and no property list, this sync only obtains a starting
            // SyncState; later GetSubscriptionEvents calls report changes made after this point.
            SyncFolderItemsRequestHelper.GetSyncFolderItemsRequestResult syncResult =
                syncFolderItemsRequestHelper.GetSyncFolderItemsChanges(email, null, null);

            var ewsSubscription = new EwsSubscription()
            {
                Email = email,
                SyncState = syncResult.SyncState,
                IgnoreItemIds = null,
            };

            // Fills in Id and Watermark on the new subscription object before it is returned.
            CreateCalendarSubscription(ewsSubscription);

            return ewsSubscription;
        }

        public void CancelCalendarSubscription(IEwsSubscription subscription)
        {
            CancelCalendarSubscription(UnwrapSubscription(subscription, "CancelSubscription"));
        }

        private IEnumerable<CalendarItemType> LoadAdditionalCalendarItemPropertiesForPublicEvents(
            ExchangeServiceBinding binding, IEnumerable<CalendarItemType> items)
        {
            // Items split on sensitivity: those with a specified non-Normal sensitivity keep only
            // the first-pass fields, while items whose sensitivity is Normal or not specified are
            // fetched again with the body.
            var nonPublicItems = items.Where(x => x.SensitivitySpecified && x.Sensitivity != SensitivityChoicesType.Normal);
            var itemsWithSensitivitySetToNormal = items.Where(x => !x.SensitivitySpecified || x.Sensitivity == SensitivityChoicesType.Normal);

            var properties = requiredProperties.Concat(additionalProperties);

            var requestHelper = new GetItemRequestHelper(binding, properties.Cast<BasePathToElementType>());
            var publicItemIds = itemsWithSensitivitySetToNormal.Select(x => x.ItemId).ToArray();

            IEnumerable<CalendarItemType> itemsWithAdditionalProperties = requestHelper.GetItemsSkipErrors<CalendarItemType>(publicItemIds);

            var itemsWithAdditionalPropertiesIds = new List<ItemIdType>(itemsWithAdditionalProperties.Select(x => x.ItemId));

            // An item counts as loaded only if an item with the same Id and ChangeKey came back.
            // Example: A is Private, B and C are Normal, and only B returns from GetItem; the
            // result is A, then B with its body, then C with the placeholder text body set below.
            IEnumerable<CalendarItemType> notLoadedItems = itemsWithSensitivitySetToNormal
                .Where(x => itemsWithAdditionalPropertiesIds.Find(f => Equals(x.ItemId.Id, f.Id) && Equals(x.ItemId.ChangeKey, f.ChangeKey)) == null);

            foreach (var item in notLoadedItems)
            {
                item.Body = new BodyType()
                {
                    BodyType1 = BodyTypeType.Text,
                    Value = "<skipped>",
                };
            }

            // Result order differs from input order: non-public items first, then reloaded items,
            // then items with the placeholder body.
            return nonPublicItems.Concat(itemsWithAdditionalProperties).Concat(notLoadedItems);
        }

        private void CreateCalendarSubscription(EwsSubscription subscription)
        {
            // Created, modified, deleted and moved events in the calendar folder are subscribed
            // to; copied, new-mail and status events are not requested.
            NotificationEventTypeType[] eventTypes =
            {
                NotificationEventTypeType.CreatedEvent,
                NotificationEventTypeType.ModifiedEvent,
                NotificationEventTypeType.DeletedEvent,
                NotificationEventTypeType.MovedEvent,
            };

            var subscribeRequestHelper = new SubscribeRequestHelper(bindingFactory.Create(subscription.Email),
                new DistinguishedFolderIdNameType[]
                {
                    DistinguishedFolderIdNameType.calendar
                },
                eventTypes);

            var result = subscribeRequestHelper.Subscribe(subscription.Email);

            // The Id is what CancelCalendarSubscription later sends; the watermark is stored but
            // not read in this class.
            subscription.Id = result.SubscriptionId;
            subscription.Watermark = result.SubscriptionWatermark;
        }

        private void CancelCalendarSubscription(EwsSubscription subscription)
        {
            var binding = bindingFactory.Create(subscription.Email);

            var request = new UnsubscribeType()
            {
                SubscriptionId = subscription.Id
            };

            // An Error response class on any message becomes an Ews2010ConnectorException labelled
            // with the operation name.
            ValidateEwsResponseAndThrowOnError(binding.Unsubscribe(request), "CancelSubscription");
        }

        private static EwsSubscription UnwrapSubscription(IEwsSubscription subscription, string operation)
        {
            var ewsSubscription = subscription as EwsSubscription;

            // A null subscription also fails this test and gets the same InvalidSubscription
            // error.
            if (!(subscription is EwsSubscription))
            {
                throw new Ews2010ConnectorException(Ews2010ConnectorException.ErrorCodes.InvalidSubscription,
                    "Invalid subscription",
                    operation);
            }

            return ewsSubscription;
        }

        private static void ValidateEwsResponseAndThrowOnError(
            BaseResponseMessageType response,
            string operation = "Operation")
        {
            var ewsResponseValidator = new EwsResponseValidator();

            ewsResponseValidator.ValidateResponseAndThrowOnError(response, operation);
        }
    }
}
