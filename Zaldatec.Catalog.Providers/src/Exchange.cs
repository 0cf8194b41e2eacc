/*
 * Reads users and groups from Active Directory and converts each search result into a vCard or
 * adGroup, then reaches each user's Exchange calendar over WebDAV and turns the items it finds
 * into iCalendar events. For a catalog sync, one directory layer is built per semicolon-separated
 * organizational unit and the results from all of them are joined. For calendars, the vCard's
 * UniqueIdentifier leads to a mailbox URI found in AD. A PROPFIND on that mailbox returns the
 * calendar folder URI, and a WebDAV search with a date-range condition returns the items, each of
 * which ConvertToVEvent maps to a VEvent. Subscription methods store and reuse the ID that
 * WebDavAccessor holds after each Subscribe call. The shared state is exchangeSettings, plus the
 * authentication mode and credentials kept by the base class.
 */
using System;
using System.DirectoryServices;
using Zaldatec.Catalog.WebDAV;
using JalriZo.iCalendar;
using JalriZo.iCalendar.Properties;
using JalriZo.iCalendar.Components;
using Zaldatec.Catalog.DataAccess;
using Zaldatec.Catalog.ActiveDirectory;
using Zaldatec.Catalog.Classes;
using System.Diagnostics;
using Zaldatec.Catalog.Settings;
using System.Collections.Generic;
using Zaldatec.Catalog.HelperClasses;
using System.Linq;
using PropertyCollection = JalriZo.iCalendar.Properties.PropertyCollection;

namespace Zaldatec.Catalog.Providers
{
    public class Exchange : ProviderBase, ICatalogProvider, ICalendarProvider
    {
        // Sync settings used when accessing AD and Exchange
        protected ExchangeSyncSettings exchangeSettings;

        /// <summary>
        /// Indexed by casting an ExchangeFolderType to int, so the first ten entries must stay in
        /// the same order as that enum. The last two entries have no enum member and are never
        /// selected through it.
        /// </summary>
        public string[] ExchangeFolderTypeNames =
             new string[] {"urn:schemas:httpmail:calendar",
                      "urn:schemas:httpmail:contacts",
                      "urn:schemas:httpmail:deleteditems",
                      "urn:schemas:httpmail:drafts",
                      "urn:schemas:httpmail:inbox",
                      "urn:schemas:httpmail:journal",
                      "urn:schemas:httpmail:notes",
                      "urn:schemas:httpmail:outbox",
                      "urn:schemas:httpmail:sentitems",
                      "urn:schemas:httpmail:tasks",
                      "urn:schemas:httpmail:sendmsg",
                      "urn:schemas:httpmail:msgfolderroot",
                 };

        /// <summary>
        /// Order must match ExchangeCalendarProperties, because ConvertToVEvent turns a returned
        /// property name back into the enum through its array position. The whole array is also the
        /// list of properties the WebDAV search asks for, so adding a name here adds it to every
        /// query.
        /// </summary>
        public string[] ExchangeCalendarPropertyNames =
             new string[] {"urn:schemas:httpmail:subject",
                      "urn:schemas:httpmail:textdescription",
                      "urn:schemas:httpmail:priority",
                      "urn:schemas:calendar:dtstart",
                      "urn:schemas:calendar:dtend",
                      "urn:schemas:calendar:instancetype",
                      "urn:schemas:calendar:busystatus",
                      "urn:schemas:calendar:meetingstatus",
                      "urn:schemas:calendar:method",
                      "urn:schemas:calendar:organizer",
                      "urn:schemas:calendar:location",
                      "urn:schemas:calendar:sequence",
                      "urn:schemas:calendar:uid",
                      "DAV:getlastmodified",
                      "urn:schemas:calendar:created",
                      "http://schemas.microsoft.com/mapi/allattendeesstring",
                      "http://schemas.microsoft.com/exchange/sensitivity"
                 };

        /// <summary>
        /// Each member's value is its index into ExchangeFolderTypeNames. Calendar is 0, and that
        /// entry is the property the PROPFIND requests.
        /// </summary>
        public enum ExchangeFolderType
        {
            Calendar = 0,
            Contacts,
            DeletedItems,
            Drafts,
            Inbox,
            Journal,
            Notes,
            Outbox,
            SentItems,
            Tasks,
        }

        /// <summary>
        /// ConvertToVEvent uses the member names, through ToString, as the iCalendar classification
        /// text, picking one by its position in the enum.
        /// </summary>
        public enum ExchangeSensitivityValues
        {
            PUBLIC = 0,
            PRIVATE = 1,
            CONFIDENTIAL = 2
        }

        /// <summary>
        /// The 17 members line up one-to-one with the 17 entries of ExchangeCalendarPropertyNames.
        /// Reordering one without the other maps properties to the wrong cases.
        /// </summary>
        public enum ExchangeCalendarProperties
        {
            Subject = 0,
            TextDescription,
            Priority,
            DateStart,
            DateEnd,
            InstanceType,
            BusyStatus,
            MeetingStatus,
            Method,
            Organizer,
            Location,
            Sequence,
            UniqueIdentifier,
            LastModified,
            Created,
            AllAttendes,
            Sensitivity,
        }

        /// <summary>
        /// Initialize Exchange provider with provided ExchangeSyncSettings defining the settings to use when Syncing
        /// </summary>
        /// <param name="settings">The sync settings</param>
        /// <param name="audit">Audit object used to report audits</param>
        public Exchange(ExchangeSyncSettings settings, IAuditing audit)
            : base(settings, audit)
        {
            // Kept as the derived settings type so that Exchange-specific fields can be read
            // without casting what the base class stores.
            exchangeSettings = settings;
        }

        /// <summary>
        /// Adds no extra text to log output for this provider.
        /// </summary>
        public override string GetLogValues()
        {
            return "";
        }

        /// <summary>
        /// Get all groups in the AD defined by settings for this sync.
        /// </summary>
        /// <returns>collection of adGroups</returns>
        public override adGroups GetAllGroupItems()
        {
            // Results from every organizational unit layer are added to this one collection in
            // turn.
            adGroups Result = new adGroups();
            // The layer, its group search and the result collection are all disposed when each
            // organizational unit is finished. An exception while converting one entry is
            // swallowed with no log, so that entry is simply left out.
            foreach (var adLayer in this.CreateActiveDirectoryLayers())
                using (adLayer)
                    using (ADSearch AllGroups = adLayer.AllGroups)
                        using (SearchResultCollection coll = AllGroups.SearchResult)
                            foreach (SearchResult result in coll)
                                try
                                {
                                    adGroup NewGroup = CreateadGroup(result);
                                    if (NewGroup != null)
                                        Result.Add(NewGroup);
                                }
                                catch { }

            return Result;
        }

        /// <summary>
        /// Get all users in the AD defined by settings for this sync.
        /// </summary>
        /// <returns>collection of vCards</returns>
        public override vCards GetAllCatalogItems()
        {
            // Collects the users from every organizational unit layer, in the order the layers
            // were created.
            vCards Result = new vCards();
            
            // All layers are built before the loop starts. Each one is disposed by the using
            // statement as its own iteration ends.
            var adLayers = CreateActiveDirectoryLayers();
            Statics.Log($"Using LDAPFilter: '{exchangeSettings._ldapFilter}'.", EventLogEntryType.Information, true);

            foreach (var adLayer in adLayers)
                using (adLayer)
                    
                    if (Convert.ToBoolean(exchangeSettings._useGroup))
                    {
                        string[] sGroups = exchangeSettings._includedGroups;

                        // With no-mailbox sync on, every user in the groups is searched, otherwise
                        // only mail-enabled ones. This branch does not read SyncContactsOnly,
                        // unlike the branch without groups.
                        using (ADSearch Persons = exchangeSettings._SyncUsersWithNoMailbox ? adLayer.AllUsersInGroup(sGroups) : adLayer.AllMailEnabledUsersInGroup(sGroups))
                            using (SearchResultCollection coll = Persons.SearchResult)
                            {
                                // Logged once per organizational unit layer, not once per user,
                                // and only for information. Which URI is actually used is decided
                                // later in GetMailBoxURI.
                                if (exchangeSettings._alternativeURIEnabled)
                                {
                                    Statics.Log($"Using fixed URI: '{exchangeSettings._alternativeURI}'.", EventLogEntryType.Information, true);
                                }
                                else
                                {
                                    Statics.Log($"Default SMTP domain: '{adLayer.DefaultSMTPDomain.ToLower()}'. This domain is searched for in users email adresses to determine mailbox. First matching email found is used to access mailbox.", EventLogEntryType.Information, true);
                                }

                                // A user whose conversion throws is logged and skipped, so one bad
                                // directory entry does not stop the rest of the sync.
                                foreach (SearchResult result in coll)
                                {
                                    try
                                    {
                                        vCard v = CreatevCard(result, exchangeSettings._excludeCountryCode);
                                        if (v != null)
                                            Result.Add(v);
                                    }
                                    catch (Exception e)
                                    {
                                        Statics.LogError($"Error occured while converting {result.ToString()} to vcard. Error {e.ToString()}");
                                    }
                                }
                            }
                    }
                    else
                    {
                        // All users are searched only when no-mailbox sync is on and
                        // SyncContactsOnly is off. For example, no-mailbox sync on with
                        // contacts-only also on still searches just the mail-enabled users.
                        using (ADSearch Persons = exchangeSettings._SyncUsersWithNoMailbox && !exchangeSettings.SyncContactsOnly ? adLayer.AllUsers : adLayer.AllMailEnabledUsers)
                            using (SearchResultCollection coll = Persons.SearchResult)
                            {
                                if (exchangeSettings._alternativeURIEnabled)
                                {
                                    Statics.Log($"Using fixed URI: '{exchangeSettings._alternativeURI}'.", EventLogEntryType.Information, true);
                                }
                                else
                                {
                                    Statics.Log($"Default SMTP domain: '{adLayer.DefaultSMTPDomain.ToLower()}'. This domain is searched for in users email adresses to determine mailbox. First matching email found is used to access mailbox.", EventLogEntryType.Information, true);
                                }

                                foreach (SearchResult result in coll)
                                {
                                    try
                                    {
                                        vCard v = CreatevCard(result, exchangeSettings._excludeCountryCode);
                                        if (v != null)
                                            Result.Add(v);
                                    }
                                    catch (Exception e)
                                    {
                                        Statics.LogError($"Error occured while converting {result.ToString()} to vcard. Error {e.ToString()}");
                                    }
                                }
                            }
                    }

            // No duplicates are removed here, so a user returned by two organizational unit layers
            // appears twice.
            return Result;
        }

        /// <summary>
        /// Builds a single layer over the whole, unsplit organizational unit string, for mailbox
        /// lookups. With integrated authentication no credentials are passed; otherwise the base
        /// class's user name and password are sent.
        /// </summary>
        protected ADLayer CreateActiveDirectoryLayer()
        {
            ADLayerFactory factory =
                new ADLayerFactory();
            ADLayer Result;
            string ldapfilter = exchangeSettings._ldapFilter;

            if (_authentication == AuthenticationMethod.Integrated)
                Result = factory
                    .Create(exchangeSettings._ldapServer, exchangeSettings._organizationUnit, exchangeSettings.RequiredADProperties(), ldapfilter);
            else
                Result = factory
                    .Create(exchangeSettings._ldapServer, exchangeSettings._organizationUnit
                    , _userName, _password, true, exchangeSettings.RequiredADProperties(), ldapfilter);
            return Result;
            
            
        }
        /// <summary>
        /// Builds one layer per organizational unit, using the same server, filter and required
        /// properties for each. The caller owns the returned layers and must dispose them.
        /// </summary>
        protected IEnumerable<ADLayer> CreateActiveDirectoryLayers()
        {
            
            ADLayerFactory factory = new ADLayerFactory();
            string ldapfilter = exchangeSettings._ldapFilter;
            List<ADLayer> retList = new List<ADLayer>();

            

            // For example, "OU=A,DC=x;OU=B,DC=x" gives two layers. A trailing ';' yields an empty
            // segment, which still gets a layer with an empty organizational unit.
            foreach (string ou in exchangeSettings._organizationUnit.Split(';'))
            {
                ADLayer Result;
                if (_authentication == AuthenticationMethod.Integrated)
                    Result = factory
                        .Create(exchangeSettings._ldapServer, ou, exchangeSettings.RequiredADProperties(), ldapfilter);
                else
                    Result = factory
                        .Create(exchangeSettings._ldapServer, ou
                        , _userName, _password, true, exchangeSettings.RequiredADProperties(), ldapfilter);
                retList.Add(Result);
            }
            return retList;
        }
        /// <summary>
        /// Only the name and distinguishedname attributes are copied. An attribute that is missing
        /// keeps the adGroup default, and one with no values becomes "".
        /// </summary>
        private static adGroup CreateadGroup(SearchResult result)
        {
            adGroup retVal = new adGroup();
            ResultPropertyCollection Coll = result.Properties;

            foreach (string Name in Coll.PropertyNames)
            {
                ResultPropertyValueCollection Values = Coll[Name];
                switch (Name)
                {
                    case "name":
                        retVal.Name = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "distinguishedname":
                        retVal.DistinguishedName = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Copies the first value of each returned attribute into the Values dictionary and maps
        /// the known attributes onto vCard fields. Phone numbers go through the optional prefix
        /// strip first, and exactly one address is always added.
        /// </summary>
        protected static vCard CreatevCard(SearchResult result, bool excludeCountryCode)
        {
            // Values receives only attributes that have at least one value, keyed by attribute
            // name, so later readers can reach attributes that the switch does not map.
            vCard Result = new vCard() { Values = new Dictionary<string, object>() };
            ResultPropertyCollection Coll = result.Properties;
            vCard.vAddress Address = new vCard.vAddress();
            // Holds the number of the attribute being handled in the current iteration. It is set
            // just before the switch, so each phone case adds its own attribute's number.
            string telno = "";
            // Starts as "" so the distinguishedname case can tell whether userprincipalname has
            // already filled it in.
            Result.UniqueIdentifier = "";
            foreach (string Name in Coll.PropertyNames)
            {
                ResultPropertyValueCollection Values = Coll[Name];
                if (Values.Count != 0)
                    Result.Values.Add(Name, Values[0]);

                // Matched by substring, so telephonenumber, homephone and facsimiletelephonenumber
                // all count as phones along with mobile and pager. Other attributes whose names
                // contain "phone" also set telno, but no case adds them.
                if (Name.Contains("phone")|| Name.Contains("pager")||Name.Contains("mobile"))
                {
                    if (excludeCountryCode)
                    {
                        // With the flag on, "004712345678" becomes "12345678" and "+4712345678"
                        // becomes "12345678". Any other prefix is kept unchanged.
                        if (Values[0].ToString().StartsWith("0047"))
                            telno = Values[0].ToString().Substring(4);
                        else if (Values[0].ToString().StartsWith("+47"))
                            telno = Values[0].ToString().Substring(3);
                        else
                            telno = Values[0].ToString();
                    }
                    else
                        telno = Values[0].ToString();
                }
                switch (Name)
                {
                    case "givenname":
                        Result.FirstName = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "sn":
                        Result.LastName = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "displayname":
                        Result.FormattedName = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "distinguishedname":
                        // userprincipalname always wins. If it came first, this case leaves the
                        // value alone; if distinguishedname came first, the userprincipalname case
                        // overwrites it.
                        if (!Result.UniqueIdentifier.Equals("")) break;
                        Result.UniqueIdentifier = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "userprincipalname":
                        // The value set here is what GetPrincipalName returns later, and
                        // GetMailBoxURI uses it to find the user.
                        Result.UniqueIdentifier = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "title":
                        Result.JobTitle = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "company":
                        Result.Organization = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "department":
                        Result.OrganizationalUnit = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "assistant":
                        Result.Agent = Values.Count == 0 ? "" : Values[0].ToString();
                        break;

                    // Phones
                    case "homephone":
                        // Added only when the attribute has a value. telno here is the possibly
                        // stripped homephone value set above.
                        if (Values.Count > 0)
                            Result.Telephones.Add(new vCard.vTelephone(telno,
                                                                    vCard.vLocations.AT_HOME,
                                                                    vCard.vPhoneTypes.VOICE, false));
                        break;
                    case "facsimiletelephonenumber":
                        if (Values.Count > 0)
                            Result.Telephones.Add(new vCard.vTelephone(telno,
                                                                    vCard.vLocations.AT_WORK,
                                                                    vCard.vPhoneTypes.FAX, false));
                        break;
                    case "mobile":
                        if (Values.Count > 0)
                            Result.Telephones.Add(new vCard.vTelephone(telno,
                                                                    vCard.vLocations.OTHER,
                                                                    vCard.vPhoneTypes.VOICE, false));
                        break;
                    case "pager":
                        if (Values.Count > 0)
                            Result.Telephones.Add(new vCard.vTelephone(telno,
                                                                    vCard.vLocations.OTHER,
                                                                    vCard.vPhoneTypes.PAGER,
                                                                    false));
                        break;
                    case "telephonenumber":
                        if (Values.Count > 0)
                            Result.Telephones.Add(new vCard.vTelephone(telno,
                                                                    vCard.vLocations.AT_WORK,
                                                                    vCard.vPhoneTypes.VOICE, true));
                        // Of all the phone entries, only telephonenumber is built with the final
                        // flag set to true.
                        break;
                    case "mail":
                        // Only the first mail value is used, and it is always built with the flag
                        // set to true.
                        if (Values.Count > 0)
                            Result.Emails.Add(new vCard.vEmail(Values[0].ToString(), true));
                        break;
                    case "info":
                        Result.Note = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "streetaddress":
                        Address.StreetAddress = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "postalcode":
                        Address.Zip = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "l":
                        Address.City = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "st":
                        Address.State = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                    case "co":
                        Address.Country = Values.Count == 0 ? "" : Values[0].ToString();
                        break;
                }

            }
            // Added even when no address attribute was present, so every vCard carries one
            // address, whose fields may be left at their defaults.
            Result.Addresses.Add(Address);
            
            return Result;
        }
        /// <summary>
        /// Returns null when the mailbox cannot be resolved or the fallback lookup fails. Returns
        /// "" when the folder property is absent or on errors that are only logged. Throws for a
        /// 404 or a connection failure reaching the outer handler.
        /// </summary>
        public string GetFolderURI(vCard VCard, ExchangeFolderType FolderType)
        {
            string MailBoxURI;
            try
            {
                // GetMailBoxURI already turns most failures into null. This catch handles the
                // blank principal case, which it throws.
                MailBoxURI = GetMailBoxURI(VCard);
                if (MailBoxURI == null)
                {
                    return null;
                }
                Statics.LogDebug($"Mailbox URI for user '{VCard.FormattedName}' is '{MailBoxURI}'");
            }
            catch (Exception MailBoxURIException)
            {
                Statics.Log($"Error getting mailbox URI. Error: {MailBoxURIException.ToString()}",
                    EventLogEntryType.Error);
                return null;
            }

            try
            {


                // Credentials come from the current authentication mode, and a new connection is
                // built on every call.
                WebDAVLayer WebDAV = CreateWebDAVLayer();

                // Get all the properties of the folder
                IElement PropertiesOfFolder = null;
                try
                {
                    // Asks the mailbox root only for the calendar folder property. The folder type
                    // requested by the caller is looked up later in whatever properties come back.
                    PropertiesOfFolder =
                        WebDAV.PropFind(MailBoxURI, new string[] { ExchangeFolderTypeNames[(int)ExchangeFolderType.Calendar] });
                }
                catch (System.Net.WebException webexception)
                {
                    // Matches the exact text of the exception message. A 404 reported with
                    // different wording goes to the rethrow branch instead.
                    if (webexception.Message == "The remote server returned an error: (404) Not Found.")
                    {
                        Statics.LogDebug($"Mailbox {MailBoxURI} is not found, trying {MailBoxURI.Substring(0, MailBoxURI.IndexOf('@'))}");
                        // Drops everything from the first '@' on, so a URI ending in "name@domain"
                        // ends in "name". With no '@', Substring throws, and the outer catch logs
                        // that and returns "".
                        MailBoxURI = MailBoxURI.Substring(0, MailBoxURI.IndexOf('@'));
                        try
                        {
                            PropertiesOfFolder =
                                WebDAV.PropFind(MailBoxURI, new string[] { ExchangeFolderTypeNames[(int)ExchangeFolderType.Calendar] });
                        }
                        catch (Exception)
                        {
                            // Any failure of the second attempt is treated as no mailbox, the same
                            // as when GetMailBoxURI fails.
                            Statics.LogDebug($"Mailbox {MailBoxURI} not found");
                            // return failed
                            return null;
                        }
                    }
                    else
                    {
                        // Other web errors go to the outer catch, which decides between throwing
                        // and returning "".
                        throw webexception;
                    }
                }
                

                // Stays "" when the response lacks the requested folder property, and callers
                // treat "" as blank.
                string FolderURI = "";
                if (PropertiesOfFolder.Properties.Contains(ExchangeFolderTypeNames[(int)FolderType]))
                    FolderURI = PropertiesOfFolder.Properties[ExchangeFolderTypeNames[(int)FolderType]].Value.ToString();

                if (FolderURI == "")
                    Statics.Log($"FolderURI could not be found", EventLogEntryType.Error);
                else
                    Statics.Log($"FolderURI is {FolderURI}", EventLogEntryType.Information, true);
                return FolderURI;
            }
            catch (Exception e)
            {
                Statics.Log($"Error getting folder type property. Error: {e.ToString()}", EventLogEntryType.Error);
                // A 404 here means the retry was never taken or did not apply. It is rethrown
                // wrapped, so callers see an exception rather than "".
                if (e.Message == "The remote server returned an error: (404) Not Found.")
                {
                    Statics.Log($"There is probably not a calendar at this uri ({MailBoxURI})", EventLogEntryType.Error);
                    throw new Exception("Error getting FolderURI!", e);

                }

                // A 401 is only logged and ends up returning "". A connection failure is rethrown
                // wrapped, and any other message also returns "".
                if (e.Message == "The remote server returned an error: (401) Unauthorized.")
                {
                    Statics.Log($"The user has probably not logged in yet at this uri ({MailBoxURI})", EventLogEntryType.Error, true);
                }
                else if (e.Message == "Unable to connect to the remote server")
                {
                    Statics.Log($"Couldn't connect to server. Please check URI manually. ({MailBoxURI})", EventLogEntryType.Error, true);
                    throw new Exception("Error getting FolderURI!", e);
                }
                return "";
            }
        }

        /// <summary>
        /// Reports true only when "200 OK" appears after the first character of the poll response.
        /// The URI passed by reference is not changed here.
        /// </summary>
        public override bool PollSubscriptions(vCard vCard, ref string URI, string SubscriptionID)
        {
            WebDAVLayer WebDAV = CreateWebDAVLayer();
            string Result = WebDavAccessor.Poll(URI, SubscriptionID, WebDAV.Credential);
            if (Result.IndexOf("200 OK") > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Resolves the calendar folder first, then opens a new subscription on it and returns the
        /// ID WebDavAccessor holds afterwards. Returns null when the mailbox cannot be resolved and
        /// "" when the folder URI is blank.
        /// </summary>
        public override string GetSubscriptionId(vCard VCard)
        {
            string MailBoxURI = "";
            try
            {
                MailBoxURI = GetFolderURI(VCard, ExchangeFolderType.Calendar);
                if (MailBoxURI == null)
                {
                    return null;
                }
            }
            catch (Exception MailBoxURIException)
            {
                Statics.Log($"Could not get mailbox URI for user '{VCard.FormattedName}'", EventLogEntryType.Error);
                throw new Exception($"Could not get mailbox URI for user '{VCard.FormattedName}'", MailBoxURIException);
            }
            if (!Statics.IsBlank(MailBoxURI))
            {
                WebDAVLayer WebDAV = CreateWebDAVLayer();
                // "0" asks for a new subscription, while RenewSubscription passes an existing ID
                // instead. LastSubscriptionID must be read right after this call, because any
                // later Subscribe replaces it.
                WebDavAccessor.Subscribe(MailBoxURI,
                     WebDavAccessor.SubscriptionNotifyType.HierarchicalObject, "0", WebDAV.Credential);
                return WebDavAccessor.LastSubscriptionID;
            }
            else
                return "";
        }

        /// <summary>
        /// Renews by subscribing again to the same folder, passing the existing subscription ID
        /// rather than "0".
        /// </summary>
        public override void RenewSubscription(string folderURI, string SubscriptionID)
        {
            WebDAVLayer WebDAV = CreateWebDAVLayer();
            WebDavAccessor.Subscribe(folderURI,
                 WebDavAccessor.SubscriptionNotifyType.HierarchicalObject,
                 SubscriptionID /* We provide the ID of the original subscription */
                 , WebDAV.Credential);
        }


        /// <summary>
        /// Cancels the given subscription with credentials matching the current authentication
        /// mode.
        /// </summary>
        public override void UnSubscribe(vCard vCard, string folderURI, string SubscriptionID)
        {
            WebDAVLayer WebDAV = CreateWebDAVLayer();
            WebDavAccessor.Unsubscribe(folderURI, SubscriptionID, WebDAV.Credential);
        }

        /// <summary>
        /// Returns null when the mailbox cannot be resolved and an empty calendar when the folder
        /// URI is blank. Any exception comes out wrapped in "Error getting folder items!".
        /// </summary>
        public override Calendar GetCalendar(vCard VCard, DateTime From, DateTime To)
        {
            try
            {
                Calendar Result = new Calendar(new PropertyCollection(), new ComponentCollection());

                string MailBoxURI = "";
                try
                {
                    MailBoxURI = GetFolderURI(VCard, ExchangeFolderType.Calendar);
                    if (MailBoxURI == null)
                    {
                        return null;
                    }
                    Statics.LogDebug($"URI for '{VCard.FormattedName}' = '{MailBoxURI}'");
                }
                catch (Exception MailBoxURIException)
                {
                    Statics.Log($"Could not get mailbox URI for user '{VCard.FormattedName}'", EventLogEntryType.Error);
                    throw new Exception($"Could not get mailbox URI for user '{VCard.FormattedName}'", MailBoxURIException);
                }
                if (!Statics.IsBlank(MailBoxURI))
                {
                    WebDAVLayer WebDAV = CreateWebDAVLayer();

                    // Keeps instance types 0 and 2, where 2 is the type ConvertToVEvent gives a
                    // recurrence ID. An item matches when its start lies in [From, To], its end
                    // lies in [From, To], or it starts before From and ends after To.
                    string Conditions = $"(\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.InstanceType]}\" = 0";
                    Conditions += $" OR \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.InstanceType]}\" = 2)";
                    Conditions += $" AND (";
                    // Both bounds are inclusive. An item that starts exactly at To is still
                    // matched by this first clause.
                    Conditions += $" (\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateStart]}\" >= '{From.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    Conditions += $" AND \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateStart]}\" <= '{To.ToString("yyyy-MM-dd HH:mm:ss")}')";
                    Conditions += $" OR (\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateEnd]}\" >= '{From.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    Conditions += $" AND \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateEnd]}\" <= '{To.ToString("yyyy-MM-dd HH:mm:ss")}')";
                    Conditions += $" or (\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateStart]}\" < '{From.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    Conditions += $" AND \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateEnd]}\" > '{To.ToString("yyyy-MM-dd HH:mm:ss")}'))";

                    IElement[] WebDAVFolderItems = null;
                    try
                    {
                        // Every name in ExchangeCalendarPropertyNames is requested, so each
                        // returned element carries the properties that ConvertToVEvent switches
                        // on.
                        WebDAVFolderItems = GetWebDAVFolderItems(WebDAV, MailBoxURI,
                             Conditions,
                             ExchangeCalendarPropertyNames);
                    }
                    catch (Exception GetWebDAVFolderItemsException)
                    {
                        throw new Exception($"Error getting items for '{VCard.FormattedName}' in '{MailBoxURI}'. {GetWebDAVFolderItemsException.Message}.", GetWebDAVFolderItemsException);
                    }

                    // A single item that fails to convert throws, and the whole calendar fails
                    // instead of that item being skipped.
                    foreach (IElement Item in WebDAVFolderItems)
                        Result.Components.Add(ConvertToVEvent(Item));
                }

                // The owner is taken from the vCard's UniqueIdentifier and added even when the
                // folder URI was blank, so an empty calendar still names its owner.
                Result.Properties.Add(new NonstandardProperty("X-CARROT-CAL-OWNER", VCard.UniqueIdentifier));

                return Result;
            }
            catch (Exception CalendarException)
            {
                throw new Exception("Error getting folder items!", CalendarException);
            }
        }

        /// <summary>
        /// Same query as the other overload, but after a successful fetch it also subscribes to the
        /// folder and adds the URI, subscription ID and vCard to subscriptionList. The timeout
        /// argument is not read here.
        /// </summary>
        public override Calendar GetCalendar(vCard VCard, DateTime From, DateTime To, URISubscriptions <SubscriptionUri> subscriptionList, int timeout)
        {
            try
            {
                Calendar Result = new Calendar(new PropertyCollection(), new ComponentCollection());

                string MailBoxURI = "";
                try
                {
                    MailBoxURI = GetFolderURI(VCard, ExchangeFolderType.Calendar);
                    if (MailBoxURI == null)
                    {
                        return null;
                    }
                    // Logged at information level, where the other overload uses debug logging.
                    Statics.Log($"URI for '{VCard.FormattedName}' = '{MailBoxURI}'", EventLogEntryType.Information, true);
                }
                catch (Exception MailBoxURIException)
                {
                    Statics.Log($"Could not get mailbox URI for user '{VCard.FormattedName}'", EventLogEntryType.Error);
                    throw new Exception($"Could not get mailbox URI for user '{VCard.FormattedName}'", MailBoxURIException);
                }
                if (!Statics.IsBlank(MailBoxURI))
                {
                    WebDAVLayer WebDAV = CreateWebDAVLayer();

                    string Conditions = $"(\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.InstanceType]}\" = 0";
                    Conditions += $" OR \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.InstanceType]}\" = 2)";
                    Conditions += $" AND (";
                    Conditions += $" (\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateStart]}\" >= '{From.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    Conditions += $" AND \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateStart]}\" <= '{To.ToString("yyyy-MM-dd HH:mm:ss")}')";
                    Conditions += $" OR (\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateEnd]}\" >= '{From.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    Conditions += $" AND \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateEnd]}\" <= '{To.ToString("yyyy-MM-dd HH:mm:ss")}')";
                    Conditions += $" or (\"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateStart]}\" < '{From.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    Conditions += $" AND \"{ExchangeCalendarPropertyNames[(int)ExchangeCalendarProperties.DateEnd]}\" > '{To.ToString("yyyy-MM-dd HH:mm:ss")}'))";

                    IElement[] WebDAVFolderItems = null;
                    try
                    {
                        WebDAVFolderItems = GetWebDAVFolderItems(WebDAV, MailBoxURI,
                             Conditions,
                             ExchangeCalendarPropertyNames);
                    }
                    catch (Exception GetWebDAVFolderItemsException)
                    {
                        string errMsg = $"Error getting items for '{VCard.FormattedName}' in '{MailBoxURI}'. {GetWebDAVFolderItemsException.Message}.";
                        // The inner exception's text is logged as well, because the thrown message
                        // carries only the outer message.
                        Statics.Log(errMsg +"\n"+
                            GetWebDAVFolderItemsException.InnerException?.ToString(), EventLogEntryType.Error);
                        throw new Exception(errMsg, GetWebDAVFolderItemsException);
                    }

                    foreach (IElement Item in WebDAVFolderItems)
                        Result.Components.Add(ConvertToVEvent(Item));

                    // Ok, so far so good, next part in this - create WebDAV subscription for this folder

                    WebDavAccessor.Subscribe(MailBoxURI,
                    WebDavAccessor.SubscriptionNotifyType.HierarchicalObject, "0", WebDAV.Credential);

                    // Read immediately after Subscribe, because WebDavAccessor keeps only the ID
                    // from its most recent subscription.
                    string subID = WebDavAccessor.LastSubscriptionID;

                    subscriptionList.Add(new SubscriptionUri(MailBoxURI, subID, VCard));
                }

                    Result.Properties.Add(new NonstandardProperty("X-CARROT-CAL-OWNER", VCard.UniqueIdentifier));

                return Result;
            }
            catch (Exception CalendarException)
            {
                throw new Exception("Error getting folder items!", CalendarException);
            }
        }
        

        /// <summary>
        /// Builds one VEvent from a WebDAV element. Summary, description, recurrence ID and
        /// sensitivity are gathered during the loop and applied after it, so the order the
        /// properties arrive in does not matter.
        /// </summary>
        private VEvent ConvertToVEvent(IElement WebDAVElement)
        {
            try
            {
                PropertyCollection Props = new PropertyCollection();
                VEvent Result = new VEvent(Props);
                int InstanceType = -1;
                DateTime DateStart = DateTime.MinValue;
                // Defaults to 0, so an item without a sensitivity property is treated as public
                // and keeps its summary and description.
                int SensitivityValue = 0;
                string Summary = "", Description = "";
                foreach (IProperty Prop in WebDAVElement.Properties)
                {
                    // A name not in the array gives -1, which matches no case, and the Method
                    // property has no case either. Both are ignored.
                    ExchangeCalendarProperties ExchangeCalendarProperty =
                        (ExchangeCalendarProperties)Array.IndexOf<string>(ExchangeCalendarPropertyNames,
                             Prop.Name);
                    switch (ExchangeCalendarProperty)
                    {
                        case ExchangeCalendarProperties.Subject:
                            // Line breaks are replaced with "¤n" and "¤r" markers rather than
                            // kept. Location and description get the same treatment, so consumers
                            // must reverse it.
                            Summary = Prop.Value.ToString().Replace("\n", "¤n").Replace("\r", "¤r");

                            break;

                        case ExchangeCalendarProperties.Location:
                            Props.Add(new JalriZo.iCalendar.Properties.Location(new ParameterCollection(),
                                 Prop.Value.ToString().Replace("\n", "¤n").Replace("\r", "¤r")));
                            break;
                        case ExchangeCalendarProperties.AllAttendes:
                            // Every ';'-separated piece becomes an attendee, empty ones included.
                            // For example, "a@x;b@y;" gives "mailto:a@x", "mailto:b@y" and
                            // "mailto:".
                            foreach (string email in Prop.Value.ToString().Split(';'))
                            {
                                Result.Attendees.Add(
                                     new Attendee(new ParameterCollection(), $"mailto:{email}")
                                );
                            }
                            break;

                        case ExchangeCalendarProperties.Organizer:
                            string OrganizerEmail = Prop.Value.ToString();
                            // Without an '@' no organizer is added. "Name <a@b>" is reduced to
                            // "a@b", a '<' at position 0 skips extraction, and '>' before '<'
                            // skips the organizer entirely.
                            if (OrganizerEmail.IndexOf('@') > -1)
                            {
                                if (OrganizerEmail.IndexOf('<') > 0 && OrganizerEmail.IndexOf('>') > 0)
                                {
                                    if (OrganizerEmail.IndexOf('<') < OrganizerEmail.IndexOf('>'))
                                    {
                                        OrganizerEmail = OrganizerEmail.Substring(OrganizerEmail.IndexOf('<') + 1, OrganizerEmail.IndexOf('>') - OrganizerEmail.IndexOf('<') - 1);
                                    }
                                    else
                                        break;
                                }

                                // Only an address that passes IsEmail becomes the organizer, so a
                                // string of text that merely contains an '@' is left out.
                                if (Statics.IsEmail(OrganizerEmail))
                                {
                                    string email = $"mailto:{OrganizerEmail}";
                                    Props.Add(new Organizer(new ParameterCollection(), email));
                                }
                            }

                            break;

                        case ExchangeCalendarProperties.Priority:
                            // Low, Normal, High (-1, 0, 1)
                            int PriorityValue = int.Parse(Prop.Value.ToString());
                            Props.Add(new JalriZo.iCalendar.Properties.Priority(new ParameterCollection(),
                                 PriorityValue > 0 ? JalriZo.iCalendar.Properties.Priority.Hign : PriorityValue < 0 ? JalriZo.iCalendar.Properties.Priority.Low : JalriZo.iCalendar.Properties.Priority.Medium));

                            break;

                        case ExchangeCalendarProperties.TextDescription:
                            Description = Prop.Value.ToString().Replace("\n", "¤n").Replace("\r", "¤r");
                            break;

                        case ExchangeCalendarProperties.DateStart:
                            // Kept as well as added, because after the loop it becomes the
                            // recurrence ID for instance-type 2 items.
                            DateStart = DateTime.Parse(Prop.Value.ToString());
                            Props.Add(new DateTimeStart(new ParameterCollection(),
                                 DateTime.Parse(Prop.Value.ToString())));
                            break;

                        case ExchangeCalendarProperties.DateEnd:
                            Props.Add(new DateTimeEnd(new ParameterCollection(),
                                 DateTime.Parse(Prop.Value.ToString())));

                            break;

                        case ExchangeCalendarProperties.Created:
                            Props.Add(new JalriZo.iCalendar.Properties.Created(new ParameterCollection(),
                                 DateTime.Parse(Prop.Value.ToString())));
                            break;

                        case ExchangeCalendarProperties.LastModified:
                            Props.Add(new JalriZo.iCalendar.Properties.LastModified(new ParameterCollection(),
                                 DateTime.Parse(Prop.Value.ToString())));
                            break;

                        case ExchangeCalendarProperties.InstanceType:
                            InstanceType = int.Parse(Prop.Value.ToString());
                            break;
                        case ExchangeCalendarProperties.Sequence:

                            Props.Add(new JalriZo.iCalendar.Properties.Sequence(new ParameterCollection(),
                                 int.Parse(Prop.Value.ToString())));

                            break;
                        case ExchangeCalendarProperties.UniqueIdentifier:

                            Props.Add(new JalriZo.iCalendar.Properties.UniqueIdentifier(new ParameterCollection(),
                                 Prop.Value.ToString()));
                            break;
                        case ExchangeCalendarProperties.BusyStatus:
                            String busyStatus = Prop.Value.ToString();
                            Props.Add(new NonstandardProperty("X-CARROT-BUSYSTATUS",busyStatus));
                            // The raw Exchange status is kept in a nonstandard property. FREE and
                            // TENTATIVE become TRANSPARENT, and every other status becomes OPAQUE.
                            Props.Add(new JalriZo.iCalendar.Properties.TimeTransparency(new ParameterCollection(), busyStatus=="FREE" || busyStatus == "TENTATIVE" ? "TRANSPARENT" : "OPAQUE"));
                            break;

                        case ExchangeCalendarProperties.MeetingStatus:
                            Props.Add(new JalriZo.iCalendar.Properties.Status(new ParameterCollection(), 
                                Prop.Value.ToString()));
                            break;
                        case ExchangeCalendarProperties.Sensitivity:
                            // The index (v+1)/2 gives 0, 1, 1, 2 for inputs 0 through 3, selecting
                            // by position among the three enum members.
                            SensitivityValue = int.Parse(Prop.Value.ToString());
                            // Normal, Personal, Private, Confidential (0-3): PUBLIC, PRIVATE, PRIVATE, CONFIDENTIAL
                            Props.Add(new JalriZo.iCalendar.Properties.Classification(new ParameterCollection(),
                                 EnumEx.GetValues(typeof(ExchangeSensitivityValues))[(SensitivityValue + 1) / 2].ToString()));
                            break;
                    }
                }

                // Uses whichever start was parsed. If the item had no dtstart, DateTime.MinValue
                // is used.
                if (InstanceType == 2)
                    Props.Add(new JalriZo.iCalendar.Properties.RecurrenceIdentifier(new ParameterCollection(),
                         DateStart));

                // Summary and description are published only when sensitivity is 0, so private and
                // confidential items carry neither.
                if (SensitivityValue == 0)
                {
                    Props.Add(new JalriZo.iCalendar.Properties.Summary(new ParameterCollection(), Summary));
                    Props.Add(new JalriZo.iCalendar.Properties.Description(new ParameterCollection(), Description));
                }
                return Result;
            }
            catch (Exception ConvertToVEventException)
            {
                // Wraps any parse or index failure. GetCalendar then wraps it a second time.
                throw new Exception("Failed to convert WebDAV data to VEvent!", ConvertToVEventException);
            }
        }

        /// <summary>
        /// Integrated authentication passes null user and password. Either way, the authentication
        /// type comes from the settings.
        /// </summary>
        private WebDAVLayer CreateWebDAVLayer()
        {
            Connection ConnectToExchange = null;
            if (_authentication == AuthenticationMethod.Integrated)
                ConnectToExchange =
                    new Connection(new Credential(null, null, exchangeSettings._authType));
            else
                ConnectToExchange = new Connection(new Credential(_userName, _password, exchangeSettings._authType));

            WebDAVLayer Result = new WebDAVLayer(ConnectToExchange);

            return Result;
        }

        /// <summary>
        /// Throws only when the principal name is blank. Every other failure, including a user not
        /// found, a missing mail attribute or an empty URI, is logged or silently ends as null.
        /// </summary>
        private string GetMailBoxURI(vCard VCard)
        {

            var PrincipalName = GetPrincipalName(VCard);

            if (PrincipalName == "")
            {
                Statics.Log("PrincipalName was blank!", EventLogEntryType.Error);
                throw new Exception("VCard is missing UID value!");
            }

            // Uses the single layer over the unsplit organizational unit string, which is disposed
            // when the lookup ends.
            using (ADLayer ad = CreateActiveDirectoryLayer())
            {
                string mailboxURI = "";
                System.DirectoryServices.DirectoryEntry user = null;
                try
                {
                    if (exchangeSettings._alternativeURIEnabled)
                    {
                        // A value starting with "CN=" is a distinguishedname, which CreatevCard
                        // stores when there is no userprincipalname, so it is opened directly
                        // instead of searched for.
                        if (PrincipalName.ToUpper().StartsWith("CN="))
                            user = ad.GetDirectoryEntry(PrincipalName);
                        else
                            user = ad.FindUser(PrincipalName, false);
                        if (user.Properties["mail"].Value == null) return null;
                        // The fixed prefix and the user's first mail value are joined with no
                        // separator added, so the prefix must end where the address should begin.
                        mailboxURI = exchangeSettings._alternativeURI + user.Properties["mail"].Value.ToString();
                    }
                    else
                    {
                        mailboxURI = ad.GetMailboxUri(PrincipalName, false);
                    }

                    if (mailboxURI == "")
                    {
                        Statics.Log("MailBoxURI was blank!", EventLogEntryType.Error);
                        // Thrown inside the try, so the catch below turns it into a logged null
                        // return.
                        throw new Exception("Could not get URI for WebDAV request!");
                    }
                    if (mailboxURI == null)
                    {
                        return null;
                    }
                    Statics.LogDebug($"MailBox URI is found; {mailboxURI}");

                }
                catch (Exception mailboxURIException)
                {
                    Statics.Log($"Error getting mailbox URI. Error: {mailboxURIException.Message}",
                        EventLogEntryType.Error);

                    return null;
                }
                finally
                {
                    // Runs on every path out of the try, including the early null return for a
                    // missing mail value.
                    if (user != null)
                        user.Dispose();
                }
                return mailboxURI;
            }
        }

        /// <summary>
        /// Searches the folder with the given condition and properties, always passing the fixed
        /// range string "0-999".
        /// </summary>
        private IElement[] GetWebDAVFolderItems(WebDAVLayer WebDAV, string URI, string Conditions,
             string[] PropertiesToLoad)
        {

            IElement[] RetVal = WebDAV.Search(URI, "0-999", Conditions, PropertiesToLoad);
            return RetVal;
        }

        /// <summary>
        /// Returns the userprincipalname, or the distinguishedname when there was none, as stored
        /// by CreatevCard.
        /// </summary>
        private string GetPrincipalName(vCard VCard)
        {
            return VCard.UniqueIdentifier;
        }


        /// <summary>
        /// Always resolves the calendar folder, with the same null, "" and exception results as the
        /// two-argument overload.
        /// </summary>
        public override string GetFolderURI(vCard VCard)
        {
            return GetFolderURI(VCard, ExchangeFolderType.Calendar);
        }
    }

}
