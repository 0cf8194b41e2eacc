namespace JalriZo.iCalendar.Attributes
{
	/// <summary>
	/// Attributes of the iCalendar library. The namespace is kept for the providers,
	/// which alias it (Exchange2007: zca); this documentation class is its only type.
	/// </summary>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal class NamespaceDoc
	{
	}
}
