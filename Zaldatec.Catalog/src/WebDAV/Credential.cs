namespace Zaldatec.Catalog.WebDAV
{
	/// <summary>
	/// The account used against the WebDAV server; a null user name means the current user.
	/// </summary>
	public class Credential
	{
		/// <summary>
		/// All values are fixed at construction; a different account needs a new Credential.
		/// </summary>
		public Credential(string username, string password, AuthenticationType authenticationType)
		{
			Username = username;
			Password = password;
			AuthenticationType = authenticationType;
		}

		public string Username { get; }

		public string Password { get; }

		public AuthenticationType AuthenticationType { get; }
	}
}
