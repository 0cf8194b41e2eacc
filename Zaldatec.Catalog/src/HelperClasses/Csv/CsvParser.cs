/*
 * Parses delimited text into rows of values, or into one dictionary per row keyed by the given
 * field names. Rows are split on Environment.NewLine and values on the delimiter, both through
 * SplitWithQuotedTextFix, so separators inside quotes stay part of a value. Each value is then
 * trimmed and unquoted. The first Parse is lazy, so format errors appear only when its rows are
 * enumerated.
 */
namespace Zaldatec.Catalog.HelperClasses.Csv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class CsvParser : ICsvParser
    {
        public IEnumerable<IEnumerable<string>> Parse(string data, string delimiter, string quotationValue)
        {
            if (data == null)
            {
                return new[] { new string[0] };
            }

            return
                SplitWithQuotedTextFix(data.Trim(), Environment.NewLine, quotationValue)
                    .Select(row => SplitWithQuotedTextFix(row, delimiter, quotationValue))
                    .Select(values => values.Select(value => value.Trim())
                        .Select(value =>
                        {
                            string trimmed = value.Trim();

                            // A value that starts and ends with the quotation mark loses both
                            // marks and has doubled marks collapsed, so "say ""hi""" becomes say
                            // "hi".
                            return trimmed.Length > 0 &&
                                   trimmed.Substring(0, quotationValue.Length) == quotationValue &&
                                   trimmed.Substring(trimmed.Length - quotationValue.Length, quotationValue.Length) ==
                                   quotationValue
                                ? trimmed.Substring(quotationValue.Length,
                                        trimmed.Length - quotationValue.Length - 1)
                                    .Replace(quotationValue + quotationValue, quotationValue)
                                : trimmed;
                        }));
        }

        public IEnumerable<Dictionary<string, string>> Parse(string data,
            string[] fields,
            string delimiter,
            string quotationCharacter)
        {
            // Enumerates all rows at once. A row whose value count differs from fields.Length
            // throws, and a repeated field name makes Add throw.
            IList<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            IEnumerable<IEnumerable<string>> rows = Parse(data, delimiter, quotationCharacter);
            foreach (IEnumerable<string> row in rows)
            {
                Dictionary<string, string> parsedRow = new Dictionary<string, string>();
                List<string> values = new List<string>(row);
                if (values.Count != fields.Length)
                {
                    throw new InvalidOperationException(
                        "Number of fields in the data row does not match the number of expected fields");
                }

                for (int i = 0; i < fields.Length; i++)
                {
                    parsedRow.Add(fields[i], values[i]);
                }

                result.Add(parsedRow);
            }

            return result;
        }

        private IEnumerable<string> SplitWithQuotedTextFix(string data, string splitValue, string quotationValue)
        {
            string[] result = data.Split(new[] { splitValue }, StringSplitOptions.None);
            for (int i = 0; i < result.Length; i++)
            {
                // Splitting on the quote yields one more part than there are quote marks, so an
                // even count means an unclosed quote. For a,"b,c",d split on commas, the piece "b
                // has 2 parts and is joined with c" into "b,c", which has 3 parts and is kept.
                int splitLength = result[i].Split(new[] { quotationValue }, StringSplitOptions.None).Length;
                if (splitLength % 2 == 0)
                {
                    // An unclosed quote in the last piece has nothing to join with.
                    if (i >= result.Length - 1)
                    {
                        throw new FormatException("Input string is not properly formatted");
                    }

                    result[i + 1] = string.Join(splitValue, result[i], result[i + 1]);
                    // Null marks a piece already merged forward, so the loop below skips it.
                    result[i] = null;
                }
            }

            foreach (string res in result)
            {
                if (res != null)
                {
                    yield return res;
                }
            }
        }
    }
}
