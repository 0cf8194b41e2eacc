/*
 * Turns rows into CSV text with caller-chosen delimiter and quotation strings; dictionary rows
 * take a field list, and one overload splits output into batches by a byte-size argument.
 */
using System;
using System.Collections.Generic;

namespace Zaldatec.Catalog.HelperClasses.Csv
{
    public interface ICsvFormatter
    {
        string Format(IEnumerable<IEnumerable<object>> data, string delimiterValue, string quotationValue);
        string Format(IEnumerable<Dictionary<string, object>> data, Tuple<string, bool>[] fields, string delimiterValue, string quotationValue);
        IEnumerable<string> FormatInBatches(IEnumerable<Dictionary<string, object>> data, Tuple<string, bool>[] fields, int byteSize, string delimiterValue, string quotationValue);
    }
}
