using System;
using System.DirectoryServices.Protocols;
using System.DirectoryServices;

namespace Zaldatec.Catalog.FrontEnd
{
	public class LdapHelper
	{
		readonly string _server;
		readonly string _user;
		readonly string _pwd;

		public string OrganisationUnit { get; set; }
		public string LDAPFilter { get; set; }

		public LdapHelper(string server, string user, string pwd)
		{
			_server = server;
			_user = user;
			_pwd = pwd;
		}

		/// <summary>
		/// Failures arrive as exceptions from Bind or FindOne; otherwise this returns true.
		/// </summary>
		private bool LdapOk(string user, string pwd, string ldapserver, string port = null)
		{
			// A non-empty port becomes a suffix, e.g. "dc1" and "389" give "dc1:389"; null or
			// empty leaves the server name unchanged.
			port = string.IsNullOrEmpty(port) ? "": (":" + port);

			using (var ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(ldapserver + port)))
			{
				var searchTimeout = new TimeSpan(0, 0, 0, 2);  // Perform the bind with a timeout of 2 seconds

				ldapConnection.AuthType = AuthType.Anonymous;
				ldapConnection.AutoBind = false;
				ldapConnection.Timeout = searchTimeout;
				ldapConnection.Bind();
			}

			// We only check anonymous as we do not want to bind to the server outside the domain
			if (string.IsNullOrEmpty(user))
			{
				return true;
			}

			// Check that username and password is correct
			using (var connection = new DirectoryEntry(string.Format("LDAP://{0}", ldapserver), user, pwd, AuthenticationTypes.Secure))
			{
				// DirectoryEntry binds lazily, so running a search is what makes the credentials
				// get checked.
				new DirectorySearcher(connection) { PageSize = 2500, SizeLimit = 50000, CacheResults = false }.FindOne();
			}

			return true;
		}

		public void Check()
		{
			if (!LdapOk(_user, _pwd, _server))
			{
				throw new Exception();
			}
		}
	}
}
