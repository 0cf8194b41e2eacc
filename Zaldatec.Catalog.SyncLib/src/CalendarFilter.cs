using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Settings;
using JalriZo.iCalendar;
using JalriZo.iCalendar.Components;
using JalriZo.iCalendar.Properties;

namespace Zaldatec.Catalog.SyncLib
{
    /// <summary>
    /// Applies a profile's excluded names, filters and replacements to the contacts and iCalendar calendars of the legacy providers.
    /// </summary>
    public class CalendarFilter
    {
        /// <summary>
        /// Non-standard iCalendar property read for an event's busy status.
        /// </summary>
        private const string BusyStatusProperty = "X-CARROT-BUSYSTATUS";

        private readonly SyncSettings _settings;

        public CalendarFilter(SyncSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Removes the contacts whose unique identifier is one of the excluded names, ignoring case.
        /// </summary>
        /// <returns>The number of contacts removed.</returns>
        public int RemoveExcludedvCards(vCards vcards)
        {
            // Lower-cased once so matching ignores case; a null excluded name or contact
            // identifier throws.
            var excludedNames = new List<string>(_settings.GetExcludedNames().Select(en => en.ToLower()));
            return vcards.RemoveAll(vc => excludedNames.Contains(vc.UniqueIdentifier.ToLower()));
        }

        /// <summary>
        /// Drops the free and tentative events when the settings exclude them, and replaces the summary, description and location
        /// of the others when the settings say so.
        /// </summary>
        public void ProcessCalendarRemoveAndReplace(Calendar cal)
        {
            // ToList copies the events first, since the loop removes from cal.Components while
            // going through them.
            foreach (VEvent vEvent in cal.Components.OfType<VEvent>().ToList())
            {
                Property busyStatus = vEvent.Properties.FindPropertyByName(BusyStatusProperty);
                // Events without the busy-status property are never dropped.
                if (busyStatus != null
                    && ((_settings._excludeFreeItems && string.Equals(busyStatus.Value, "FREE", StringComparison.OrdinalIgnoreCase))
                        || (_settings._excludeTentativeItems && string.Equals(busyStatus.Value, "TENTATIVE", StringComparison.OrdinalIgnoreCase))))
                {
                    cal.Components.Remove(vEvent);
                    continue;
                }

                if (_settings._summaryReplaceEnabled)
                {
                    Replace(vEvent, new Summary(new ParameterCollection(), _settings._summaryReplaceText));
                }
                if (_settings._descriptionReplaceEnabled)
                {
                    Replace(vEvent, new Description(new ParameterCollection(), _settings._descriptionReplaceText));
                }
                if (_settings._locationReplaceEnabled)
                {
                    Replace(vEvent, new Location(new ParameterCollection(), _settings._locationReplaceText));
                }
            }
        }

        private static void Replace(Component component, Property replacement)
        {
            // Every property of that name is removed, so the event ends with exactly one; ToList
            // again because removal happens during the walk.
            foreach (Property property in component.Properties.OfType<Property>().Where(p => p.Name == replacement.Name).ToList())
            {
                component.Properties.Remove(property);
            }
            // Added even when the event had no such property.
            component.Properties.Add(replacement);
        }
    }
}
