/*
 * Parses CSV text into rows of strings, or into dictionaries keyed by a given field list.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.HelperClasses.Csv
{
    public interface ICsvParser
    {
        IEnumerable<IEnumerable<string>> Parse(string data, string delimiter, string quotationCharacter);
        IEnumerable<Dictionary<string, string>> Parse(string data, string[] fields, string delimiter, string quotationCharacter);
    }
}
