/*
 * Builds a Calendar for one vCard between the From and To dates.
 */
using System;
using JalriZo.iCalendar;

namespace Zaldatec.Catalog
{
    public interface ICalendarProvider
    {
        Calendar GetCalendar(vCard VCard, DateTime From, DateTime To);
    }
}
