/*
 * Wraps an Exchange changes container and exposes its created, changed and deleted calendar items,
 * each passed through the caller's filter-and-handler function. Each category is built lazily on
 * first access and cached in a Lazy, so the container and the function run at most once per
 * category. The count and Has properties force the matching list to be built. The Get methods then
 * convert the cached items with the caller's converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.Providers.Exchange2010ChangesCollector;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources
{
	internal class Exchange2010CalendarChangesDataContainer : ICalendarChangesDataContainer<CalendarItemType>
	{
		/// <summary>
		/// Identity converter: items read from the container pass through unchanged.
		/// </summary>
		private class NoConverter : IExchange2010CalendarItemConverter<CalendarItemType>
		{
			public CalendarItemType Convert(CalendarItemType source)
			{
				return source;
			}
		}

		/// <summary>
		/// Used only for deleted items. It sets LegacyFreeBusyStatus to NoData on the item object
		/// itself before the filters and handlers see it.
		/// </summary>
		private class NoConverterForDelete : IExchange2010CalendarItemConverter<CalendarItemType>
		{
			public CalendarItemType Convert(CalendarItemType source)
			{
				source.LegacyFreeBusyStatus = LegacyFreeBusyType.NoData;
				return source;
			}
		}

		private readonly IExchange2010CalendarChangesContainer data;
		private readonly Lazy<List<CalendarItemType>> createdItems;
		private readonly Lazy<List<CalendarItemType>> changedItems;
		private readonly Lazy<List<CalendarItemType>> deletedItems;

		public Exchange2010CalendarChangesDataContainer(IExchange2010CalendarChangesContainer data, Func<IEnumerable<CalendarItemType>, IEnumerable<CalendarItemType>> applyFiltersAndHandlers)
		{
			this.data = data;
			createdItems = 
				new Lazy<List<CalendarItemType>>(
					() => new List<CalendarItemType>(
						applyFiltersAndHandlers((data.GetCreatedItems(new NoConverter())))));
			changedItems =
				new Lazy<List<CalendarItemType>>(
					() => new List<CalendarItemType>(
						applyFiltersAndHandlers((data.GetChangedItems(new NoConverter())))));
			deletedItems =
				new Lazy<List<CalendarItemType>>(
					() => new List<CalendarItemType>(
						applyFiltersAndHandlers((data.GetDeletedItems(new NoConverterForDelete())))));
		}


		public bool HasCreatedItems => CreatedItemsCount > 0;
		public bool HasChangedItems => ChangedItemsCount > 0;
		public bool HasDeletedItems => DeletedItemsCount > 0;
		/// <summary>
		/// Sums all three categories, which builds all three lazy lists. For example, 2 created, 0
		/// changed and 1 deleted gives 3.
		/// </summary>
		public int Count => CreatedItemsCount + ChangedItemsCount + DeletedItemsCount;

		private int CreatedItemsCount => createdItems.Value.Count;
		private int ChangedItemsCount => changedItems.Value.Count;
		private int DeletedItemsCount => deletedItems.Value.Count;

		/// <summary>
		/// Returns a new list on every call. The converter runs once per cached item each time,
		/// while the filtered items themselves are not recomputed.
		/// </summary>
		public IEnumerable<T> GetCreatedItems<T>(ICalendarItemConverter<CalendarItemType, T> converter)
		{
			return new List<T>(createdItems.Value.Select(x => converter.Convert(x)));
		}

		public IEnumerable<T> GetChangedItems<T>(ICalendarItemConverter<CalendarItemType, T> converter)
		{
			return new List<T>(changedItems.Value.Select(x => converter.Convert(x)));
		}

		public IEnumerable<T> GetDeletedItems<T>(ICalendarItemConverter<CalendarItemType, T> converter)
		{
			return new List<T>(deletedItems.Value.Select(x => converter.Convert(x)));
		}
	}
}
