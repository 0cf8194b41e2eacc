/*
 * Turns rows into delimited text, either from value sequences or from name-to-value dictionaries
 * mapped through a field list whose entries are column names or constants. Every value is
 * converted with the invariant culture and wrapped in the quotation string, with inner quotation
 * strings doubled, and rows are joined by Environment.NewLine. FormatInBatches yields the same
 * text split into chunks whose UTF-8 size stays within byteSize.
 */
namespace Zaldatec.Catalog.HelperClasses.Csv
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Writes rows in the format CsvParser reads: rows separated by new lines, every value quoted, quotes doubled.
    /// </summary>
    public class CsvFormatter : ICsvFormatter
    {
        public string Format(IEnumerable<IEnumerable<object>> data, string delimiterValue, string quotationValue)
        {
            return string.Join(Environment.NewLine, data.Select(row => FormatRow(row, delimiterValue, quotationValue)));
        }

        public string Format(IEnumerable<Dictionary<string, object>> data,
            Tuple<string, bool>[] fields,
            string delimiterValue,
            string quotationValue)
        {
            return Format(data.Select(values => GetRowValues(values, fields)), delimiterValue, quotationValue);
        }

        public IEnumerable<string> FormatInBatches(IEnumerable<Dictionary<string, object>> data,
            Tuple<string, bool>[] fields,
            int byteSize,
            string delimiterValue,
            string quotationValue)
        {
            StringBuilder batch = new StringBuilder();
            int batchRows = 0;
            int batchBytes = 0;
            int newLineBytes = Encoding.UTF8.GetByteCount(Environment.NewLine);
            foreach (Dictionary<string, object> values in data)
            {
                string row = FormatRow(GetRowValues(values, fields), delimiterValue, quotationValue);
                int rowBytes = Encoding.UTF8.GetByteCount(row);
                // Starts a new batch when the separator plus this row would pass byteSize; because
                // batchRows must be above zero, a row larger than byteSize still goes out alone.
                // Example: byteSize 100, batch at 90 bytes, newline 2, row 10 gives 102 > 100, so
                // the 90-byte batch is yielded first.
                if (batchRows > 0 && batchBytes + newLineBytes + rowBytes > byteSize)
                {
                    yield return batch.ToString();
                    batch.Clear();
                    batchRows = 0;
                    batchBytes = 0;
                }

                if (batchRows > 0)
                {
                    batch.Append(Environment.NewLine);
                    batchBytes += newLineBytes;
                }

                batch.Append(row);
                batchRows++;
                batchBytes += rowBytes;
            }

            // Yields the last partial batch; empty data yields nothing at all.
            if (batchRows > 0)
            {
                yield return batch.ToString();
            }
        }

        private static IEnumerable<object> GetRowValues(Dictionary<string, object> values, Tuple<string, bool>[] fields)
        {
            // a constant field is its own value; any other names a value, looked up ignoring case (missing: empty)
            return fields.Select(field => field.Item2
                ? field.Item1
                : values.FirstOrDefault(value => string.Equals(value.Key, field.Item1, StringComparison.OrdinalIgnoreCase)).Value);
        }

        private static string FormatRow(IEnumerable<object> row, string delimiterValue, string quotationValue)
        {
            // A null value converts to an empty string, so it still becomes a quoted empty column.
            // Example: delimiter , and quotation " with values a"b and 5 give "a""b","5".
            return string.Join(delimiterValue, row.Select(value => quotationValue
                + Convert.ToString(value, CultureInfo.InvariantCulture).Replace(quotationValue, quotationValue + quotationValue)
                + quotationValue));
        }
    }
}
