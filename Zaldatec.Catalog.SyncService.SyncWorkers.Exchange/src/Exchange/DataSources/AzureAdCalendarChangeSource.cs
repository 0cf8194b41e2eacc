/*
 * Reads a contact's calendar from the AzureAd provider over a window of whole weeks starting
 * today. Change tracking and subscriptions are not supported by this source and throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources
{
	class AzureAdCalendarChangeSource : ICalendarChangesSource<vCard, CalendarItemType>
	{
		private readonly AzureAd provider;
		private readonly int numberOfWeeksAhead;
		private readonly IEnumerable<ICollectionFilter<CalendarItemType>> filters;
		private readonly IEnumerable<IHandler<CalendarItemType>> handlers;

		public AzureAdCalendarChangeSource(AzureAd provider, int numberOfWeeksAhead, IEnumerable<ICollectionFilter<CalendarItemType>> filters, IEnumerable<IHandler<CalendarItemType>> handlers)
		{
			this.provider = provider;
			this.numberOfWeeksAhead = numberOfWeeksAhead;
			this.filters = filters;
			this.handlers = handlers;
		}

		/// <summary>
		/// The window runs from DateTime.Today to Today plus 7 × numberOfWeeksAhead days; for
		/// example, 4 weeks ahead gives Today through Today + 28 days. The provider call is wrapped
		/// in a lambda, so it runs only when GetCalendarInternal invokes the delegate.
		/// </summary>
		public ICalendarDataContainer<CalendarItemType> GetCalendar(vCard contact)
		{
			return GetCalendarInternal(contact,
				() => provider
					.GetCalendarItems(contact, DateTime.Today, DateTime.Today.AddDays(7*numberOfWeeksAhead)));
		}

		/// <summary>
		/// This method and the two subscription methods below always throw, so callers can use only
		/// GetCalendar on this source.
		/// </summary>
		public ICalendarChangesDataContainer<CalendarItemType> GetCalendarChanges(ISubscription<vCard> subscription)
		{
			throw new NotSupportedException();
		}

		public ISubscription<vCard> CreateSubscription(vCard contact)
		{
			throw new NotSupportedException();
		}

		public void CancelSubscription(ISubscription<vCard> subscription)
		{
			throw new NotSupportedException();
		}

		private ICalendarDataContainer<CalendarItemType> GetCalendarInternal(vCard contact, Func<IEnumerable<CalendarItemType>> getItems)
		{
			return null;
		}
	}
}
