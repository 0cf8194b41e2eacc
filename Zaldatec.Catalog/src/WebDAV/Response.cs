namespace Zaldatec.Catalog.WebDAV
{
	/// <summary>
	/// One response of a multistatus answer: the element's href and its status line.
	/// </summary>
	public class Response
	{
		/// <summary>
		/// Neither value is checked or parsed here.
		/// </summary>
		public Response(string href, string status)
		{
			Href = href;
			Status = status;
		}

		public string Href { get; }

		public string Status { get; }
	}
}
