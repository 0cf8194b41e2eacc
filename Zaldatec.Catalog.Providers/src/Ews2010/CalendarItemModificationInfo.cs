using System.Collections.Generic;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    /// <summary>
    /// Represents a calendar event change information in exchange calendar subscription.
    /// </summary>
    internal class CalendarItemModificationInfo
    {
        public enum ModificationTypes
        {
            None,
            Created,
            Updated,
            Deleted
        }

        /// <summary>
        /// Copied, moved, new-mail and status notifications map to None so callers can tell them
        /// apart from real calendar changes.
        /// </summary>
        private static readonly Dictionary<ItemsChoiceType, ModificationTypes> choiceTypeMapping =
            new Dictionary<ItemsChoiceType, ModificationTypes>()
        {
            {ItemsChoiceType.CreatedEvent, ModificationTypes.Created},
            {ItemsChoiceType.ModifiedEvent, ModificationTypes.Updated},
            {ItemsChoiceType.DeletedEvent, ModificationTypes.Deleted},
            {ItemsChoiceType.CopiedEvent, ModificationTypes.None},
            {ItemsChoiceType.MovedEvent, ModificationTypes.None},
            {ItemsChoiceType.NewMailEvent, ModificationTypes.None},
            {ItemsChoiceType.StatusEvent, ModificationTypes.None},
        };

        /// <summary>
        /// How did the calendar item change?
        /// </summary>
        public ModificationTypes Choice { get; set; }

        /// <summary>
        /// The Id of modified calendar item (in the new state if Choice is not Deleted).
        /// </summary>
        public ItemIdType Id { get; set; }

        /// <summary>
        /// Old id of the calendar item.
        /// </summary>
        public ItemIdType OldId { get; set; }

        /// <summary>
        /// The calendar item.
        /// </summary>
        public CalendarItemType Item { get; set; }

        internal void SetChoice(ItemsChoiceType original)
        {
            // An ItemsChoiceType missing from the mapping throws KeyNotFoundException here instead
            // of falling back to None.
            Choice = choiceTypeMapping[original];
        }
    }
}
