using System;
using System.Collections.Generic;
using Zaldatec.Catalog.Providers.Exchange2010ChangesCollector;
using JalriZo.iCalendar;

namespace Zaldatec.Catalog.SyncLib
{
	public class Exchange2010ChangesWorkItem : WorkItem<IExchange2010CalendarChangesContainer>
	{
		public Exchange2010ChangesWorkItem(IExchange2010CalendarChangesContainer data) : base(data) { }
	}

    /// <summary>
    /// Each payload pairs a vCard with its Calendar.
    /// </summary>
    public class FullCalendarSyncWorkItem : WorkItem<IEnumerable<Tuple<vCard, Calendar>>>
    {
        public FullCalendarSyncWorkItem(IEnumerable<Tuple<vCard, Calendar>> data) : base(data) { }
    }

    /// <summary>
    /// Wrapper class for all items sent to the queue in worker thread
    /// </summary>
    public class WorkItem<T> : WorkItem
    {
        private T _data;
        /// <summary>
        /// Actual data wrapped in this object.
        /// </summary>
        public T Data { get { return _data; } }

        public WorkItem(T Data):base()
        {
            this._data = Data;
        }

    }
    
    public class WorkItem
    {
        private int _retries;
        /// <summary>
        /// Number of sent attempts that were made for this item.
        /// </summary>
        public int Retries
        {
            get
            {
                return _retries;
            }
            set
            {
                // No bounds check; negative or decreasing counts are stored as given.
                _retries = value;
            }
        }
        private DateTime _enqueued;
        private DateTime _successfullysent;

        public WorkItem()
        {
            // Stamped with local time at construction, so it marks when the wrapper was built
            // rather than when a queue accepted it.
            _enqueued = DateTime.Now;
        }

    }
}
