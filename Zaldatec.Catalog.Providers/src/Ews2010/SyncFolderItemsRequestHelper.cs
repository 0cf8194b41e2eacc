/*
 * Fetches the item changes of one distinguished folder in a mailbox through the EWS
 * SyncFolderItems operation, paging until the server reports the last change in range.
 * CreateSyncFolderItemsRequest builds the request and ExecAndValidate sends and checks it.
 * GetSyncFolderItemsChanges reuses one request object across pages, feeding each reply's sync
 * state back in. The collected pairs of change kind and payload, together with the final sync
 * state, go into a GetSyncFolderItemsRequestResult. That result lazily splits the changes into
 * created, updated and deleted arrays on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class SyncFolderItemsRequestHelper
    {
        private const int maxChangesReturned = 500;
        private readonly ExchangeServiceBinding binding;
        private readonly DistinguishedFolderIdNameType targetFolder;
        private readonly BasePathToElementType[] additionalProperties;

        public SyncFolderItemsRequestHelper(ExchangeServiceBinding binding, DistinguishedFolderIdNameType targetFolder, IEnumerable<BasePathToElementType> additionalProperties = null)
        {
            this.binding = binding;
            this.targetFolder = targetFolder;
            // A null argument leaves the item shape with the id-only base shape and no extra
            // properties.
            this.additionalProperties = additionalProperties != null ? additionalProperties.ToArray() : null;
        }

        public SyncFolderItemsType CreateSyncFolderItemsRequest(string email, string syncState = null)
        {
            // Each call asks for at most 500 changes; SyncScopeSpecified has to be true, or the
            // XML serializer omits SyncScope.
            var request = new SyncFolderItemsType
            {
                MaxChangesReturned = maxChangesReturned,
                ItemShape = new ItemResponseShapeType
                {
                    BaseShape = DefaultShapeNamesType.IdOnly,
                    AdditionalProperties = additionalProperties
                },
                SyncFolderId = new TargetFolderIdType
                {
                    Item = new DistinguishedFolderIdType
                    {
                        Id = targetFolder,
                        Mailbox = new EmailAddressType { EmailAddress = email }
                    }
                },
                SyncScopeSpecified = true,
                SyncScope = SyncFolderItemsScopeType.NormalAndAssociatedItems
            };

            // A null or empty sync state leaves the field unset, so the request carries no prior
            // state.
            if (!string.IsNullOrEmpty(syncState))
            {
                request.SyncState = syncState;
            }

            return request;
        }

        public SyncFolderItemsResponseMessageType ExecAndValidate(SyncFolderItemsType request, string operation)
        {
            SyncFolderItemsResponseType response = binding.SyncFolderItems(request);
            new EwsResponseValidator().ValidateResponseAndThrowOnError(response, operation);
            return response.ResponseMessages.Items.Cast<SyncFolderItemsResponseMessageType>().Single();
        }

        public GetSyncFolderItemsRequestResult GetSyncFolderItemsChanges(string email, string syncState = null, IEnumerable<ItemIdType> ignoreItemIds = null)
        {
            var request = CreateSyncFolderItemsRequest(email, syncState);
            // The ignore list stays on the request object, so it is sent again on every later
            // page.
            if(ignoreItemIds != null && ignoreItemIds.Any())
            {
                request.Ignore = ignoreItemIds.ToArray();
            }
            SyncFolderItemsResponseMessageType responseMessage = ExecAndValidate(request, "GetSyncFolderItemsChanges");
            // With no changes on the first page the method returns at once, with the returned sync
            // state and an empty change list.
            if (responseMessage.Changes.Items == null)
            {
                return new GetSyncFolderItemsRequestResult(responseMessage.SyncState, new Tuple<ItemsChoiceType2, object>[0]);
            }
            // Zip pairs each element name with the item at the same position; its arguments are
            // read now, so reassigning responseMessage later does not alter this sequence.
            var items = responseMessage.Changes.ItemsElementName.Zip(
                        responseMessage.Changes.Items, (x1, x2) => new Tuple<ItemsChoiceType2, object>(x1, x2));

            // Paging continues only while the server states that more remain, e.g. 1200 pending
            // changes with full pages come back as 500, 500 and 200.
            while (responseMessage.IncludesLastItemInRangeSpecified && !responseMessage.IncludesLastItemInRange)
            {
                request.SyncState = responseMessage.SyncState;
                responseMessage = ExecAndValidate(request, "GetSyncFolderItemsChanges");
                if (responseMessage.Changes.Items == null)
                {
                    // An empty page adds nothing, but the loop condition is still checked against
                    // this newer message.
                    continue;
                }

                items = items.Concat(responseMessage.Changes.ItemsElementName.Zip(
                            responseMessage.Changes.Items, (x1, x2) => new Tuple<ItemsChoiceType2, object>(x1, x2)));
            }
            // The returned sync state is the one from the last page fetched.
            return new GetSyncFolderItemsRequestResult(responseMessage.SyncState, items);
        }

        public class GetSyncFolderItemsRequestResult
        {
            private readonly List<Tuple<ItemsChoiceType2, object>> changes;

            private readonly Lazy<ItemType[]> createdItems;
            private readonly Lazy<ItemType[]> updatedItems;
            private readonly Lazy<ItemIdType[]> deletedItems;

            /// <summary>
            /// This mapping is used only to check that the generic type asked for matches the
            /// change kind's payload type.
            /// </summary>
            private readonly Dictionary<ItemsChoiceType2, Type> changeTypeMapping = new Dictionary<ItemsChoiceType2, Type>
            {
                {ItemsChoiceType2.Create, typeof (SyncFolderItemsCreateOrUpdateType)},
                {ItemsChoiceType2.Update, typeof (SyncFolderItemsCreateOrUpdateType)},
                {ItemsChoiceType2.Delete, typeof (SyncFolderItemsDeleteType)},
                {ItemsChoiceType2.ReadFlagChange, typeof (SyncFolderItemsReadFlagType)}
            };

            public GetSyncFolderItemsRequestResult(string syncState, IEnumerable<Tuple<ItemsChoiceType2, object>> changes)
            {
                SyncState = syncState;
                // Copying into a list runs the deferred Zip and Concat chain once, here, rather
                // than on each later query.
                this.changes = new List<Tuple<ItemsChoiceType2, object>>(changes);
                // Each array is built on first access to its property and then cached.
                createdItems = new Lazy<ItemType[]>(GetCreatedItems);
                updatedItems = new Lazy<ItemType[]>(GetUpdatedItems);
                deletedItems = new Lazy<ItemIdType[]>(GetDeletedItems);
            }

            public string SyncState { get; private set; }

            public ItemType[] CreatedItems
            {
                get { return createdItems.Value; }
            }

            public ItemType[] UpdatedItems
            {
                get { return updatedItems.Value; }
            }

            public ItemIdType[] DeletedItems
            {
                get { return deletedItems.Value; }
            }

            private ItemType[] GetCreatedItems()
            {
                return GetItems<SyncFolderItemsCreateOrUpdateType>(ItemsChoiceType2.Create).Select(x => x.Item).ToArray();
            }

            private ItemType[] GetUpdatedItems()
            {
                return GetItems<SyncFolderItemsCreateOrUpdateType>(ItemsChoiceType2.Update).Select(x => x.Item).ToArray();
            }

            private ItemIdType[] GetDeletedItems()
            {
                return GetItems<SyncFolderItemsDeleteType>(ItemsChoiceType2.Delete).Select(x => x.ItemId).ToArray();
            }

            /// <summary>
            /// The type check runs before filtering; matching payloads are then cast to T.
            /// </summary>
            private IEnumerable<T> GetItems<T>(ItemsChoiceType2 changeType)
            {
                ValidateType<T>(changeType);

                return changes.Where(x => x.Item1 == changeType).Select(x => x.Item2).Cast<T>();
            }

            private void ValidateType<T>(ItemsChoiceType2 changeType)
            {
                // A change kind missing from the mapping makes the dictionary indexer throw
                // KeyNotFoundException instead.
                if (typeof(T) != changeTypeMapping[changeType])
                {
                    throw new InvalidOperationException("requested type does not match specified changeType");
                }
            }
        }
    }
}
