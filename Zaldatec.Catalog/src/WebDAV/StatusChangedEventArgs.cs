using System;
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
	/// <summary>
	/// Reports the progress (in percent) of an operation on several elements, and the element being processed.
	/// </summary>
	public class StatusChangedEventArgs : EventArgs
	{
		/// <summary>
		/// For progress that has no element; Element is then null.
		/// </summary>
		public StatusChangedEventArgs(int progress)
			: this(null, progress)
		{
		}

		public StatusChangedEventArgs(IElement element, int progress)
		{
			Element = element;
			Progress = progress;
		}

		public IElement Element { get; }

		public int Progress { get; }
	}
}
