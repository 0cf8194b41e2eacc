/*
 * Joins strings with a comma and a space, as an extension on string sequences.
 */
namespace Zaldatec.Catalog.HelperClasses
{
    using System.Collections.Generic;

    public static class StringFormatHelpers
    {
        public static string GetCsvString(this IEnumerable<string> values)
        {
            return string.Join(", ", values);
        }
    }
}
