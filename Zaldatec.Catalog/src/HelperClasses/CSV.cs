namespace Zaldatec.Catalog.HelperClasses
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Zaldatec.Catalog.HelperClasses.Csv;

    /// <summary>
    /// Reads a comma separated user list (the GroupWise CSV address book) one entry at a time.
    /// </summary>
    public class CSV
    {
        private IEnumerator<IEnumerable<string>> rows;

        public void openCatalogFile(string fileName)
        {
            // Turns every line end into Environment.NewLine, because CsvParser splits rows on
            // exactly that string. A lone '\r' is left as it is.
            string data = File.ReadAllText(fileName, Encoding.Default).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            // Rows are parsed lazily as the enumerator moves, so a FormatException for an unclosed
            // quote comes out of getCatalogEntry.
            this.rows = new CsvParser().Parse(data, ",", "\"").GetEnumerator();
        }

        /// <summary>
        /// Returns the next entry as column number -> text (empty columns are left out), or null at the end of the file.
        /// </summary>
        public Hashtable getCatalogEntry()
        {
            // openCatalogFile must have been called first, and closeCatalogFile not yet.
            if (!this.rows.MoveNext())
            {
                return null;
            }

            Hashtable entry = new Hashtable();
            int column = 0;
            foreach (string value in this.rows.Current)
            {
                if (value.Length > 0)
                {
                    // Keys are int column numbers from 0, and skipped empty columns still count.
                    // E.g. "a,,c" gives 0->a, 2->c.
                    entry.Add(column, value);
                }

                column++;
            }

            return entry;
        }

        public void closeCatalogFile()
        {
            this.rows.Dispose();
            this.rows = null;
        }
    }
}
