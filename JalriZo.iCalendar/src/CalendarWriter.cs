/*
 * Writes one rendering of a calendar (text, XML or RDF) to a new file; each public method passes
 * its OutputType to WriteCalendar, which creates the file, writes one string and closes it.
 */
namespace JalriZo.iCalendar {
using System.IO;

	/// <summary>
	/// Writes a calendar to a file as text, XML or RDF.
	/// </summary>
	public class CalendarWriter {
		
		enum OutputType {
			Text,
			XML,
			RDF
		}

		public CalendarWriter() {
		}

		public void Write(Calendar calendar, string output) {
			WriteCalendar(calendar, output, OutputType.Text);
		}

		public void WriteRDF(Calendar calendar, string output) {
			WriteCalendar(calendar, output, OutputType.RDF);
		}

		public void WriteXML(Calendar calendar, string output) {
			WriteCalendar(calendar, output, OutputType.XML);
		}
		
		private void WriteCalendar(Calendar calendar, string output, OutputType type) {
			// CreateNew throws an IOException if the file already exists, so no file is
			// overwritten.
			FileStream fs = new FileStream(output, FileMode.CreateNew);
			StreamWriter writer = new StreamWriter(fs);

			switch(type) {
				case OutputType.Text:
					writer.Write(calendar.ToString());
					break;
				case OutputType.XML:
					writer.Write(calendar.ToXML());
					break;
				case OutputType.RDF:
					writer.Write(calendar.ToRDF());
					break;
				default:
					break;
			}

			// Closing flushes the buffered text and closes the FileStream too.
			writer.Close();
		}
	}
}
