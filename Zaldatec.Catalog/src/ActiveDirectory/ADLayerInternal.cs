using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.DirectoryServices;


namespace Zaldatec.Catalog.ActiveDirectory
{
    #region Implementation
    /// <summary>
    /// Directory access over System.DirectoryServices. It builds LDAP or GC paths against an
    /// optional fixed server, using the stored credentials and bind flags, and caches RootDSE and
    /// the configuration naming context until Server changes.
    /// </summary>
    internal class ADLayerInternal : ADLayer
    {
        #region private variables
        private string _Server;
        private string _Username;
        private string _Password;
        private AuthenticationTypes _AuthenticationType;
        private DirectoryEntry _ConfigurationNamingContext;
        private DirectoryEntry _RootDse;
        private string _OrganizationUnit;
        private bool _SyncUsersWithNoMailbox;
        #endregion

        #region private ADLayerInternal properties
        public IEnumerable<string> PropertiesToLoad { get; set; }

        public string Server
        {
            get { return _Server; }
            set
            {
                // Both cached entries are dropped so that the next use binds them against the new
                // server.
                _Server = value;
                _ConfigurationNamingContext = null;
                _RootDse = null;
            }
        }

        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string OrganizationUnit
        {
            get { return _OrganizationUnit; }
            set { _OrganizationUnit = value; }
        }

        public string AuthenticationType
        {
            get { return _AuthenticationType.ToString(); }
            // The enum name is case-insensitive, and several flags may be given comma-separated,
            // e.g. "Secure, Sealing". This replaces every flag set earlier.
            set { _AuthenticationType = (AuthenticationTypes)Enum.Parse(typeof(AuthenticationTypes), value, true); }
        }

        public bool SyncUsersWithNoMailbox
        {
            get { return _SyncUsersWithNoMailbox; }
            set { _SyncUsersWithNoMailbox = value; }
        }
        #endregion

        #region constructor internal
        /// <summary>
        /// Creates an instance of the ADLayer class.
        /// </summary>
        /// <param name="server">Server that will be the target for all requests.</param>
        /// <param name="organizationUnit">Distinguished name of the OU that all requests will be restricted to.</param>
        /// <param name="username">Username used when authenticating.</param>
        /// <param name="password">Password used when authenticating.</param>
        /// <param name="authenticationType">Authentication method to be used when binding to the directory.</param>
        internal ADLayerInternal(string server, string organizationUnit, string username, string password, string authenticationType, string ldapFilter)
            : this(server, organizationUnit, username, password, false, ldapFilter)
        {
            AuthenticationType = authenticationType;
        }

        /// <summary>
        /// Creates an anonymous instance of the ADLayer class.
        /// </summary>
        /// <param name="readOnly">Set this to true to avoid unnecessary locks on the domain controller.</param>
        internal ADLayerInternal(bool readOnly)
            : this(null, null, null, null, readOnly, null)
        {
        }

        /// <summary>
        /// Creates an instance of the ADLayer class.
        /// </summary>
        /// <param name="server">Server that will be the target for all requests.</param>
        /// <param name="organizationUnit">Distinguished name of the OU that all requests will be restricted to.</param>
        /// <param name="username">Username used when authenticating.</param>
        /// <param name="password">Password used when authenticating.</param>
        /// <param name="readOnly">Set this to true to avoid unnecessary locks on the domain controller.</param>
        internal ADLayerInternal(string server, string organizationUnit, string username, string password, bool readOnly, string ldapFilter)
        {
            Username = username;
            Password = password;
            Server = server;
            OrganizationUnit = organizationUnit;
            LDAPFilter = ldapFilter;

            // Secure is always set. ReadonlyServer allows a read-only server, and ServerBind is
            // added because the path will name a specific server.
            _AuthenticationType = AuthenticationTypes.Secure;
            if (readOnly)
            {
                _AuthenticationType |= AuthenticationTypes.ReadonlyServer;
            }

            if (server != null)
            {
                _AuthenticationType |= AuthenticationTypes.ServerBind;
            }
        }

        /// <summary>
        /// This must be a complete parenthesized filter, since it is spliced into "(&amp;...)" as
        /// is. For example, "(objectClass=user)" becomes
        /// "(&amp;(objectClass=user)(msExchHomeServerName=*))" when mailbox-less users are
        /// excluded.
        /// </summary>
        public string LDAPFilter { get; set; }

        /// <summary>
        /// Modifies the ldap filter according to switch
        /// </summary>
        /// <param name="pbIncludeUsersWithNoMailbox"></param>
        /// <returns></returns>
        private string AdaptedLDAPFilter(bool pbIncludeUsersWithNoMailbox)
        {
            // if need to include users with no mailbox, just return the regular filter
            if (pbIncludeUsersWithNoMailbox)
            {
                return this.LDAPFilter;
            }

            // if no need to include non mailbox users, add the home server name so only users with a
            // mailbox will be scanned
            // note! not sure if msExchHomeServerName is automatically set when creating a non-mailbox user, but tested on 1 account and it worked
            return "(&" + LDAPFilter + "(msExchHomeServerName=*))";
        }

        /// <summary>
        /// No explicit credentials, so binds use the process's own security context, read-only.
        /// </summary>
        internal ADLayerInternal(string server, string organizationUnit, string ldapFilter)
            : this(server, organizationUnit, null, null, true, ldapFilter)
        {
        }
        #endregion

        #region public ADLayer methods

        /// <summary>
        /// Gets the mailbox uri for a specific user
        /// </summary>
        /// <param name="name">either distinguishedname or principalname of user</param>
        /// <param name="useGC">specifies if default context should be GC://, normally needed if user is in another forest/domain</param>
        /// <returns></returns>
        public string GetMailboxUri(string name, bool useGC)
        {
            // Declared up front so the finally block can dispose whichever of these were created.
            DirectoryEntry user = null;
            DirectoryEntry mailbox = null;
            DirectoryEntry protocols = null;
            DirectorySearcher httpServerSearcher = null;
            SearchResultCollection httpServer = null;
            DirectoryEntry httpVirtualServer = null;

            try
            {
                StringBuilder debugLog = new StringBuilder();

                if (name == null)
                {
                    throw new ArgumentException("name must not be null", "name");
                }

                if (name.ToUpper().StartsWith("CN="))
                {
                    user = GetDirectoryEntry(name);
                }
                else
                {
                    user = FindUser(name, useGC);
                }

                if (user == null)
                {
                    throw new Exception("User object could not be found within the forrest.");
                }

                // make sure that the account has a mailbox
                if (user.Properties["homeMDB"].Value == null)
                {
                    // A user without homeMDB has no mailbox. This is logged as a warning and
                    // returns null rather than throwing.
                    Statics.Log(string.Format("{0} does not have a homeMDB property (mailbox). Skipping.", name),
                        System.Diagnostics.EventLogEntryType.Warning, false);
                    return null;
                }

                mailbox = GetDirectoryEntry((string)user.Properties["homeMDB"].Value);
                string exServerDn = (string)mailbox.Properties["msExchOwningServer"].Value;

                debugLog.AppendFormat("homeMDB={0}, exServerDn={1}", mailbox.Name, exServerDn);

                protocols = GetDirectoryEntry("CN=http, CN=Protocols, " + exServerDn);
                httpServerSearcher = new DirectorySearcher(protocols, "(objectClass=protocolCfgHttpServer)",
                    new string[] { "msExchServerBindings", "msExchDefaultDomain" }, SearchScope.OneLevel);
                httpServer = httpServerSearcher.FindAll();
                debugLog.AppendFormat("Found {0} virtual http servers. ", httpServer.Count);
                httpVirtualServer = GetDefaultHttpVirtualServer(httpServer);
                if (httpVirtualServer == null)
                {
                    // no default http virtual server available
                    throw new Exception("Unable to find default http virtual server!");
                }

                // read the defaults domain
                string DefaultSMTPDomain = this.DefaultSMTPDomain.ToLower();

                // loop through all proxy addresses to find SMTP entries
                string sSMTPAddr, smtpserver;
                string[] lback;
                // uri comes from an address in the default SMTP domain, while backupuri keeps the
                // first address in any other domain.
                string uri = "";
                string backupuri = "";

                foreach (string oProxyAddress in user.Properties["proxyAddresses"])
                {
                    sSMTPAddr = oProxyAddress.ToLower();
                    // Compared after lowering, so both "SMTP:" and "smtp:" entries count.
                    if (sSMTPAddr.StartsWith("smtp:"))
                    {
                        smtpserver = sSMTPAddr.Substring(5);
                        // Of the binding's parts, [2] is used as host first, then [0], and [1] is
                        // the port. Only when both hosts are empty is the server's networkAddress
                        // used. For example, ":80:srv" gives host srv and port 80.
                        lback = ((string)httpVirtualServer.Properties["msExchServerBindings"][0]).Split(new Char[] { ':' });
                        if (sSMTPAddr.IndexOf(DefaultSMTPDomain) != -1)
                        {
                            if (lback[2] != "") uri = string.Format("http://{0}:{1}/exchange/{2}", lback[2], lback[1], smtpserver);
                            else if (lback[0] != "") uri = string.Format("http://{0}:{1}/exchange/{2}", lback[0], lback[1], smtpserver);
                            else
                            {
                                using (DirectoryEntry server = GetDirectoryEntry(exServerDn))
                                {
                                    uri = string.Format("http://{0}:{1}/exchange/{2}",
                                        GetExchangeServerTcpIpAddress(server), lback[1], smtpserver);
                                }
                            }
                        }
                        else if (backupuri == "")
                        {
                            if (lback[2] != "") backupuri = string.Format("http://{0}:{1}/exchange/{2}", lback[2], lback[1], smtpserver);
                            else if (lback[0] != "") backupuri = string.Format("http://{0}:{1}/exchange/{2}", lback[0], lback[1], smtpserver);
                            else
                            {
                                using (DirectoryEntry server = GetDirectoryEntry(exServerDn))
                                {
                                    backupuri = string.Format("http://{0}:{1}/exchange/{2}",
                                        GetExchangeServerTcpIpAddress(server), lback[1], smtpserver);
                                }
                            }
                        }

                    }
                }

                // if uri is empty, loop through the httpservers and their domains and find one
                // if none were found, use backup server
                if (uri == "")
                {
                    debugLog.Append("Uri is empty, will try all http servers. ");
                    foreach (string oProxyAddress in user.Properties["proxyAddresses"])
                    {
                        sSMTPAddr = oProxyAddress.ToLower();
                        if (sSMTPAddr.StartsWith("smtp:"))
                        {
                            sSMTPAddr = sSMTPAddr.ToLower();
                            smtpserver = sSMTPAddr.Substring(5, sSMTPAddr.IndexOf("@") - 5);
                            string domain = sSMTPAddr.Substring(sSMTPAddr.IndexOf("@") + 1);

                            foreach (SearchResult sr in httpServer)
                            {
                                if (sr.Properties.Contains("msExchDefaultDomain"))
                                {
                                    debugLog.AppendFormat("Httpserver: {0}", (string)sr.Properties["msExchDefaultDomain"][0]);

                                    if ((string)sr.Properties["msExchDefaultDomain"][0] != domain)
                                    {
                                        debugLog.Append("Leaving. ");
                                        continue;
                                    }
                                    else
                                    {
                                        debugLog.Append("Trying. ");
                                    }

                                    lback = ((string)sr.Properties["msExchServerBindings"][0]).Split(new Char[] { ':' });
                                    if (lback[2] != "") uri = string.Format("http://{0}:{1}/{2}", lback[2], lback[1], smtpserver);
                                    else if (lback[0] != "") uri = string.Format("http://{0}:{1}/{2}", lback[0], lback[1], smtpserver);
                                    else
                                    {
                                        using (DirectoryEntry server = GetDirectoryEntry(exServerDn))
                                        {
                                            uri = string.Format("http://{0}:{1}/{2}",
                                                GetExchangeServerTcpIpAddress(server), lback[1], smtpserver);
                                        }
                                    }
                                }
                            }

                            debugLog.Append("No more http servers found.");

                        }
                    }



                }

                if (uri == "")
                {
                    debugLog.AppendFormat("GetMailboxUri: Returning backupuri={0}", backupuri);
                }
                else
                {
                    debugLog.AppendFormat("GetMailboxUri: Returning uri={0}", uri);
                }

                Statics.LogDebug(debugLog.ToString());
                // Returns the empty string when no smtp address produced a URI; null comes only
                // from the no-mailbox case.
                return (uri == "" ? backupuri : uri);
            }
            catch (Exception ex)
            {
                // Every failure is logged and then rethrown unchanged, including the argument and
                // not-found errors above.
                Statics.Log(string.Format("Error getting mailbox URI. {0}", ex.Message),
                    System.Diagnostics.EventLogEntryType.Error, true);
                throw;
            }
            finally
            {
                // Disposed in the finally block so that every exit, including the early null
                // return, releases them.
                if (user != null) user.Dispose();
                if (mailbox != null) mailbox.Dispose();
                if (protocols != null) protocols.Dispose();
                if (httpServerSearcher != null) httpServerSearcher.Dispose();
                if (httpServer != null) httpServer.Dispose();
                if (httpVirtualServer != null) httpVirtualServer.Dispose();
            }
        }

        /// <summary>
        /// Binds CN=&lt;netbiosName&gt;,CN=Partitions under the configuration naming context and
        /// returns its nCName, the domain's DN.
        /// </summary>
        public string ResolveNetBiosNameToDN(string netbiosName)
        {
            try
            {
                using (DirectoryEntry domain = GetDirectoryEntry(string.Format("CN={0}, CN=Partitions, {1}",
                    netbiosName, ((string)this.ConfigurationNamingContext.Properties["distinguishedName"].Value))))
                {
                    return (string)domain.Properties["nCName"].Value;
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                if (e.ErrorCode == unchecked((int)0x80072030)) // No such object, when the netbios name of the domain is not found
                    throw new ArgumentException("The given NetBIOS name was invalid", "netbiosName", e);
                else
                    throw;
            }
        }



        private DirectoryEntry GetDefaultHttpVirtualServer(SearchResultCollection httpServer)
        {

            // Skips results that have msExchDefaultDomain, so the first one without it is the
            // default. Returns null when all of them have it or the collection is empty.
            int i = 0;
            while (i < httpServer.Count && httpServer[i].Properties.Contains("msExchDefaultDomain"))
            {
                i++;
            }


            if (i >= httpServer.Count)
            {
                return null;
            }

            // The caller owns and disposes the returned entry.
            return httpServer[i].GetDirectoryEntry();
        }

        public DirectoryEntry FindUser(string principalname, bool useGC)
        {
            DirectoryEntry root = null;
            DirectorySearcher userSearcher = null;

            try
            {
                // The user@domain form is searched by userPrincipalName under the default naming
                // context. Otherwise the NetBIOS domain is resolved to a DN and sAMAccountName is
                // searched there; useGC applies only to that form.
                if (principalname.IndexOf('@') > -1)
                {
                    root = GetDirectoryEntry(RootDse.Properties["defaultNamingContext"].Value.ToString());
                    string searchFilter = string.Format("(userprincipalname={0})", EscapeLdapFilterValue(principalname));
                    userSearcher = new DirectorySearcher(root, searchFilter,
                        new string[] { "distinguishedName" }, SearchScope.Subtree);
                }
                else
                {
                    // Exactly one backslash is required, so "a\b\c" and a bare name are both
                    // rejected.
                    string[] parts = principalname.Split(new char[] { '\\' });

                    if (parts.Length != 2)
                    {
                        throw new ArgumentException("principalname is not in the correct format", "principalname");
                    }

                    string dn = ResolveNetBiosNameToDN(parts[0]);
                    root = GetDirectoryEntry(dn, useGC);
                    userSearcher = new DirectorySearcher(root,
                        string.Format("(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))", EscapeLdapFilterValue(parts[1])),
                        new string[] { "distinguishedName" }, SearchScope.Subtree);
                }

                // A fresh entry is bound to the found path with this layer's credentials, so it
                // outlives the searcher and root disposed below; the caller disposes it.
                return new DirectoryEntry(FindOne(userSearcher).Path, Username, Password, _AuthenticationType);
            }
            catch (NullReferenceException e)
            {
                // When nothing matches, FindOne returns null and reading Path throws; that is
                // reported as an ArgumentException.
                throw new ArgumentException("The given username was not found", "principalname", e);
            }
            finally
            {
                if (root != null) root.Dispose();
                if (userSearcher != null) userSearcher.Dispose();
            }
        }

        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    // Each special character becomes a backslash and its two-digit hex code, e.g.
                    // "a*(b)" becomes "a\2a\28b\29". The backslash itself must be escaped too, or
                    // it would start an escape.
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        private SearchResult FindOne(DirectorySearcher ds)
        {
            SearchResult result = null;
            // Returns null when nothing matched; with several matches, the first one returned is
            // used.
            using (SearchResultCollection src = ds.FindAll())
            {
                if (src.Count > 0)
                {
                    result = src[0];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the TcpIpAddress for the given exchange server
        /// </summary>
        /// <param name="serverObject">DirectoryEntry to the ms-exch-ex-server class in the configuration naming context.</param>
        /// <returns>A string containing an IP address</returns>
        public string GetExchangeServerTcpIpAddress(DirectoryEntry serverObject)
        {
            //just return the first TCP/IP address found

            IList networkAddress = serverObject.Properties["networkAddress"];
            // Takes the first "ncacn_ip_tcp:" entry and strips that 13-character prefix, e.g.
            // "ncacn_ip_tcp:srv01" gives "srv01". Throws when there is no such entry.
            int i = 0;
            while (!((string)networkAddress[i]).StartsWith("ncacn_ip_tcp:")) i++;
            return ((string)networkAddress[i]).Substring(13);
        }

        /// <summary>
        /// Gets an ADSearch object with all groups.
        /// </summary>
        public ADSearch AllGroups
        {
            get
            {
                DirectorySearcher search;
                DirectoryEntry root;

                // if organizational unit is specified, use that as root
                if (!string.IsNullOrEmpty(this._OrganizationUnit))
                {
                    root = GetDirectoryEntry(_OrganizationUnit + "," + RootDse.Properties["defaultNamingContext"].Value.ToString());
                }
                else // if ou is not specified, use root of namespace as searchpath
                {
                    root = GetDirectoryEntry(RootDse.Properties["defaultNamingContext"].Value.ToString());
                }

                string ldapFilter = "(&(objectCategory=group))";

                search = new DirectorySearcher(root, ldapFilter);

                // A non-zero PageSize turns on paged search, so results beyond the server's
                // per-query limit are still returned.
                search.PageSize = 20000;
                return new ADSearch("Groups", search);
            }
        }


        /// <summary>
        /// Gets an ADSearch object with all mail enabled users in the given groups.
        /// </summary>
        public ADSearch AllMailEnabledUsersInGroup(string[] adgs)
        {
            return GetAllUsersInGroup(adgs, false);
        }

        public ADSearch AllUsersInGroup(string[] adgs)
        {
            return GetAllUsersInGroup(adgs, true);
        }

        private ADSearch GetAllUsersInGroup(string[] adgs, bool pbIncUsersWithNoMailbox)
        {
            DirectorySearcher search;
            DirectoryEntry root;

            // if organizational unit is specified, use that as root
            if (!string.IsNullOrEmpty(this._OrganizationUnit))
            {
                root = GetDirectoryEntry(_OrganizationUnit + "," + RootDse.Properties["defaultNamingContext"].Value.ToString());
            }
            else // if ou is not specified, use root of namespace as searchpath
            {
                root = GetDirectoryEntry(RootDse.Properties["defaultNamingContext"].Value.ToString());
            }

            // Builds an OR of memberOf tests over full group DNs, matching direct members only.
            // For example, two groups give "(|(memberOf=CN=A,...)(memberOf=CN=B,...))".
            string ldapFilter = "(|";

            foreach (string adg in adgs)
            {
                ldapFilter = ldapFilter + "(memberOf=" + EscapeLdapFilterValue(adg) + ")";
            }

            ldapFilter += ")";

            // combine filters
            string completeFilter = "(&" + this.AdaptedLDAPFilter(pbIncUsersWithNoMailbox) + ldapFilter + ")";

            Statics.Log(string.Format("Using LDAPFilter: '{0}'.", completeFilter), System.Diagnostics.EventLogEntryType.Information, true);

            search = new DirectorySearcher(root, completeFilter);

            search.PageSize = 2500;
            return new ADSearch(pbIncUsersWithNoMailbox ? "All users in group" : "Mail enabled users in group", search);
        }

        /// <summary>
        /// Gets an ADSearch object with all mail enabled users and their AD attributes.
        /// </summary>
        public ADSearch AllMailEnabledUsers
        {
            get
            {
                return GetAllUsers(false);
            }
        }

        /// <summary>
        /// Gets an ADSearch object with all users and their AD attributes.
        /// </summary>
        public ADSearch AllUsers
        {
            get
            {
                return GetAllUsers(true);
            }
        }

        private ADSearch GetAllUsers(bool pbIncludeUsersWithNoMailbox)
        {
            DirectorySearcher search;
            DirectoryEntry root;

            // if organizational unit is specified, use that as root
            if (!string.IsNullOrEmpty(_OrganizationUnit))
            {
                root = GetDirectoryEntry(_OrganizationUnit + "," + RootDse.Properties["defaultNamingContext"].Value.ToString());
            }
            else // if ou is not specified, use root of namespace as searchpath
            {
                root = GetDirectoryEntry(RootDse.Properties["defaultNamingContext"].Value.ToString());
            }

            // ldap filter must be modified according to switch
            string ldapFilter = this.AdaptedLDAPFilter(pbIncludeUsersWithNoMailbox);

            search = new DirectorySearcher(root, ldapFilter);

            // PropertiesToLoad must be non-null by now, since a foreach over null throws.
            foreach (string property in PropertiesToLoad)
            {
                search.PropertiesToLoad.Add(property);
            }
            // SizeLimit caps the total count even with paging. With CacheResults off, the result
            // collection can be enumerated only once.
            search.SizeLimit = 50000;
            search.PageSize = 2500;
            search.CacheResults = false;
            return new ADSearch(pbIncludeUsersWithNoMailbox ? "All users" : "All mail enabled users", search);
        }


        /// <summary>
        /// Gets the DirectoryEntry object for the given Distinguished Name.
        /// </summary>
        /// <param name="distinguishedName">DN for the object</param>
        /// <returns>A DirectoryEntry object for the given DN</returns>
        public DirectoryEntry GetDirectoryEntry(string distinguishedName)
        {
            return GetDirectoryEntry(distinguishedName, false);
        }

        /// <summary>
        /// Gets the DirectoryEntry object for the given Distinguished Name.
        /// </summary>
        /// <param name="distinguishedName">DN for the object</param>
        /// <param name="useGC">Determines if request should be performed against a Global Catalog server.</param>
        /// <returns>A DirectoryEntry object for the given DN</returns>
        public DirectoryEntry GetDirectoryEntry(string distinguishedName, bool useGC)
        {
            string LDAPpath = (useGC) ? "GC://" : "LDAP://";
            if (_Server != null)
                LDAPpath = LDAPpath + _Server;
            if (!LDAPpath.EndsWith("/") && distinguishedName != "")
                LDAPpath = LDAPpath + "/";
            LDAPpath = LDAPpath + distinguishedName;
            if (LDAPpath.EndsWith("//"))
                LDAPpath = LDAPpath.Remove(LDAPpath.Length - 2, 2);

            // Every entry shares this layer's credentials and bind flags; the caller owns and
            // disposes it.
            return new DirectoryEntry(LDAPpath, Username, Password, _AuthenticationType);
        }

        public DirectoryEntry ConfigurationNamingContext
        {
            get
            {
                if (_ConfigurationNamingContext == null)
                {
                    _ConfigurationNamingContext = GetDirectoryEntry((string)RootDse.Properties["configurationNamingContext"][0]);
                }
                return _ConfigurationNamingContext;
            }
        }

        public DirectoryEntry RootDse
        {
            get
            {
                if (_RootDse == null)
                {
                    _RootDse = GetDirectoryEntry("");
                }
                return _RootDse;
            }
        }

        /// <summary>
        /// Gets the SMTP domain for the given parameters
        /// </summary>
        /// <param name="organization">Name of the organization (CN).</param> 
        /// <returns>Mail domain for the given organization (default SMTP).</returns>
        public string GetDefaultSMTPDomain(string organization)
        {
            using (DirectoryEntry org = GetDirectoryEntry(string.Format("CN={0}, CN=Microsoft Exchange, CN=Services, {1}",
                organization, ((string)this.ConfigurationNamingContext.Properties["distinguishedName"].Value))))
            {
                return GetDefaultSMTPDomain(org);
            }
        }

        //fix for having mulitple virtual directories - need to loop up the tree to find a msExchServerBinding
        public string GetUriForVirtualDirectory(DirectoryEntry virtualDirectory)
        {
            DirectoryEntry fallback = null;

            try
            {

                string smtpserver;
                string[] lback = null;

                if (virtualDirectory.Properties.Contains("msExchServerBindings"))
                {
                    lback = ((string)virtualDirectory.Properties["msExchServerBindings"][0]).Split(new Char[] { ':' });
                    smtpserver = "";
                }
                else
                {
                    // Walks up parents until an entry has msExchServerBindings, prefixing each
                    // skipped name without its 3-character "CN=" to the path. For example, CN=b
                    // under CN=a gives "a/b/".
                    fallback = virtualDirectory;
                    smtpserver = "";
                    while (!fallback.Properties.Contains("msExchServerBindings"))
                    {
                        smtpserver = fallback.Name.Substring(3) + "/" + smtpserver;
                        fallback = fallback.Parent;
                    }
                    lback = ((string)fallback.Properties["msExchServerBindings"][0]).Split(new Char[] { ':' });
                }

                string s;
                int i;
                // Uses the binding's host part first, then its address part; when both are empty,
                // it falls back to the owning server's networkAddress.
                string server = lback[2] != "" ? lback[2] : lback[0];
                string port = lback[1];

                if (server == "")
                {
                    // Climbs to the Protocols container, whose parent is the server entry holding
                    // networkAddress.
                    fallback = virtualDirectory.Parent;
                    while (((string)fallback.Properties["name"][0]) != "Protocols")
                    {
                        fallback = fallback.Parent;
                    }
                    fallback = fallback.Parent;

                    PropertyValueCollection smtpcol = fallback.Properties["networkAddress"];
                    // Takes the first ncacn_ip_tcp entry and keeps the text after its first ':',
                    // e.g. "ncacn_ip_tcp:srv01" gives "srv01".
                    for (i = 0; !((string)smtpcol[i]).StartsWith("ncacn_ip_tcp"); i++) { };
                    s = (string)smtpcol[i];
                    server = s.Substring(s.IndexOf(":") + 1);
                    if (server == "")
                    {
                        fallback = fallback.Parent;
                        server = (string)fallback.Properties["name"][0];
                    }
                }


                return string.Format("http://{0}:{1}/{2}", server, port, smtpserver);
            }
            finally
            {
                if (fallback != null) fallback.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Gets the default SMTP domain for the entire organization.
        /// </summary>
        public string DefaultSMTPDomain
        {
            get
            {
                // Finds the organization container one level under the services container, then
                // reads its default recipient policy. Nothing is cached, so each read queries the
                // directory.
                using (DirectoryEntry exch = GetDirectoryEntry(string.Format("CN=Microsoft Exchange, CN=Services, {0}", ConfigurationNamingContext.Properties["distinguishedName"].Value)))
                using (DirectorySearcher search = new DirectorySearcher(exch, "(objectClass=msExchOrganizationContainer)", new string[] { "distinguishedName" }, SearchScope.OneLevel))
                {
                    return GetDefaultSMTPDomain(FindOne(search).GetDirectoryEntry());
                }
            }
        }

        public string GetDefaultSMTPDomain(DirectoryEntry organization)
        {
            DirectoryEntry defaultpolicy = GetDirectoryEntry("CN=Default Policy,CN=Recipient Policies, " + (string)organization.Properties["distinguishedName"][0]);
            try
            {
                // The first entry containing uppercase "SMTP:", the primary address, is used; the
                // test is case-sensitive.
                IList ProxyAddresses = defaultpolicy.Properties["gatewayProxy"];

                int i = 0;
                while (i < ProxyAddresses.Count && ((string)ProxyAddresses[i]).IndexOf("SMTP:") == -1)
                {
                    i++;
                }

                if (i < ProxyAddresses.Count)
                {
                    string address = (string)ProxyAddresses[i];
                    // Keeps the '@', e.g. "SMTP:@b.com" gives "@b.com"; GetMailboxUri matches
                    // addresses on that.
                    return address.Substring(address.IndexOf('@'));
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                if (defaultpolicy != null) defaultpolicy.Dispose();
            }
        }

        #region IDisposable members and related methods
        /// <summary>
        /// Only the cached RootDSE and configuration naming context are released here; entries
        /// handed out by other methods belong to their callers.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_ConfigurationNamingContext != null) _ConfigurationNamingContext.Dispose();
            if (_RootDse != null) _RootDse.Dispose();
        }
        #endregion
    }
    #endregion
}
