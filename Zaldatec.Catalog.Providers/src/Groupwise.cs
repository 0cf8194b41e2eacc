/*
 * Reads users and their calendar appointments from a groupware server through the
 * GroupwareTypeLibrary COM API and turns them into vCards and iCalendar data. The user list comes
 * from one of two places: a named address book, read after logging in with the configured
 * credentials, or a CSV file when CSV mode is set. Calendars are read one user at a time, through
 * a trusted-application login as that user, by a query for appointments that touch the requested
 * window. When change transfer is on, the query also keeps only appointments created or modified
 * since a timestamp stored in a custom date field on the user's calendar folder. That timestamp is
 * read before the query and written back afterwards, but only when no auditing object was
 * supplied.
 */
using System;

namespace Zaldatec.Catalog.Providers {
    public class Groupwise : ProviderBase, ICatalogProvider, ICalendarProvider {
        #region Private Variables
        /// <summary>
        /// Passed with the configured trusted-application key to SetTrustedApplicationCredentials
        /// before each login in this class.
        /// </summary>
        private const string TRUSTED_APP_NAME = "CarrotAktivKalender";
        /// <summary>
        /// The same settings object the constructor hands to the base class, kept with its specific
        /// type so provider flags such as debug, CSV mode, change transfer and weeks ahead can be
        /// read without casting.
        /// </summary>
        protected Zaldatec.Catalog.Settings.GroupwiseSyncSettings groupwiseSettings;
        /// <summary>
        /// Builds the date strings placed in server query filters. A newly constructed
        /// DateTimeFormatInfo is culture-invariant, so the output does not depend on the machine's
        /// regional settings.
        /// </summary>
        private class GWDateTime {
            private System.Globalization.DateTimeFormatInfo dtfi;
            public GWDateTime() {
                dtfi = new System.Globalization.DateTimeFormatInfo();
                // The "D" format uses this pattern. A and T are not custom format specifiers, so
                // they are written literally: year/month/day with no leading zeros on month and
                // day, then AT, then the 24-hour time with seconds.
                dtfi.LongDatePattern = "yyyy/M/d AT HH:mm:ss";
                dtfi.ShortDatePattern = "yyyy/M/d";
            }

            public string getGWQueryFormatDateTime(System.DateTime pdtWork) {
                return pdtWork.ToString("D", dtfi);
            }
            public string getGWQueryFormatDate(System.DateTime pdtWork) {
                return pdtWork.ToString("d", dtfi);
            }
            /// <summary>
            /// LongTimePattern is never set here, so "T" uses the invariant default HH:mm:ss.
            /// </summary>
            public string getGWQueryFormatTime(System.DateTime pdtWork) {
                return pdtWork.ToString("T", dtfi);
            }
        }
        /// <summary>
        /// Name of a date-typed custom field on the user's calendar folder that holds the last
        /// transfer time. getLastSyncTS reads it (and creates it if missing); setLastSyncTS writes
        /// it.
        /// </summary>
        private const string LAST_SYNC_FIELD = "DataSyncCalCP";
        private const string DEFAULT_ADDRESSBOOK = "Novell GroupWise Address Book";
        private vCard vc = new vCard();
        #endregion

        #region constructor
        /// <summary>
        /// Keeps the typed settings next to the base copy and logs construction only when debug
        /// logging is on.
        /// </summary>
        public Groupwise(Zaldatec.Catalog.Settings.GroupwiseSyncSettings settings,
            IAuditing audit)
            : base(settings, audit) {
            groupwiseSettings = settings;
            if (groupwiseSettings._debug) {
                Statics.Log("Instanciating Groupwise provider", System.Diagnostics.EventLogEntryType.Information);
            }
        }
        #endregion
        #region public method overrides
        /// <summary>
        /// Picks the source of the user list on each call: the CSV file when CSV mode is set,
        /// otherwise the server address book.
        /// </summary>
        public override vCards GetAllCatalogItems() {
            if (groupwiseSettings._AddressBookCSVMode) {
                return GetAllCatalogItemsFromCSV();
            } else {
                return GetAllCatalogItemsFromNovell();
            }
        }
        #region private methods overrides
        /// <summary>
        /// Logs in with the base class's user name and password, finds the configured address book
        /// and converts each entry of user type into a vCard. Entries of any other ObjType are
        /// skipped.
        /// </summary>
        private vCards GetAllCatalogItemsFromNovell() {
            vCards resVCards = new vCards();
            vCard vc = new vCard();
            Statics.Log("About to connect to Groupwise server ", System.Diagnostics.EventLogEntryType.Information, true);
            GroupwareTypeLibrary.Application3Class gwApplication = new GroupwareTypeLibrary.Application3Class();
            Statics.Log("Setting trusted credentials ", System.Diagnostics.EventLogEntryType.Information, true);
            // Trusted credentials must be set on this application object before Login is called.
            gwApplication.SetTrustedApplicationCredentials(TRUSTED_APP_NAME, groupwiseSettings._trustedAppKey);
            gwApplication.MultiLoginAddressBookSupport = true; //to make sense of shared addressbooks
            // Passes "/ntservice" as the command-line argument when there is no auditing object
            // and an empty string otherwise. Login failures propagate to the caller.
            GroupwareTypeLibrary.Account3 gwAccounts = (GroupwareTypeLibrary.Account3)gwApplication.Login(_userName, _audit == null ? "/ntservice" : "", _password, GroupwareTypeLibrary.LoginConstants.gwLOGIN_NONE);
            // Throws when no address book with the configured name exists, so no vCards are
            // returned in that case.
            GroupwareTypeLibrary.AddressBook gwAddressBook = getSyncAddressBook(gwAccounts);

            if (groupwiseSettings._debug)
                Statics.Log("DEBUG:Retrieved AddressBook", System.Diagnostics.EventLogEntryType.Information);
            foreach (GroupwareTypeLibrary.AddressBookEntry2 gwAddrBookEntry in gwAddressBook.AddressBookEntries) {
                if (gwAddrBookEntry.ObjType == GroupwareTypeLibrary.AddressTypeConstants.gwADDRESS_TYPE_USER) {
                    vc = CreatevCard(gwAddrBookEntry);
                    if (vc != null) {
                        resVCards.Add(vc);
                    }
                }
            }
            Statics.Log(string.Format("Returning {0} vcards", resVCards.Count), System.Diagnostics.EventLogEntryType.Information, true);
            return resVCards;
        }
        /// <summary>
        /// The entry's primary e-mail is added first, then each field is copied by name. Any field
        /// whose name contains Number is first normalised into lsPhoneNumber.
        /// </summary>
        private vCard CreatevCard(GroupwareTypeLibrary.AddressBookEntry2 pGWAddrBookEntry) {
            vCard resVCard = new vCard();
            vCard.vAddress resVCardAddress = new vCard.vAddress();
            resVCard.FormattedName = pGWAddrBookEntry.DisplayName;
            string lsPhoneNumber = "";
            string lsEmailAddress = pGWAddrBookEntry.EMailAddress;
            resVCard.Emails.Add(new vCard.vEmail(pGWAddrBookEntry.EMailAddress));
            foreach (GroupwareTypeLibrary.Field gwField in pGWAddrBookEntry.Fields) {
                // Runs before the switch so that, when the Fax Number or Office Phone Number case
                // adds lsPhoneNumber, it holds the current field's value. Other fields containing
                // Number also overwrite it but are never added.
                if (gwField.Name.Contains("Number")) {
                    if (groupwiseSettings._excludeCountryCode) {
                        // With the exclude setting, "004712345678" and "+4712345678" both become
                        // "12345678"; any other value is kept as it is.
                        if (gwField.Value.ToString().StartsWith("0047")) lsPhoneNumber = gwField.Value.ToString().Substring(4);
                        else if (gwField.Value.ToString().StartsWith("+47")) lsPhoneNumber = gwField.Value.ToString().Substring(3);
                        else lsPhoneNumber = gwField.Value.ToString();
                    } else lsPhoneNumber = gwField.Value.ToString();
                }
                // Names match exactly and case-sensitively, and unknown fields are ignored. Each
                // case casts Value to string, so a non-string value throws InvalidCastException.
                switch (gwField.Name) {
                    case "User ID":
                        resVCard.sUserIdent = (string)gwField.Value;
                        break;
                    case "First Name":
                        resVCard.FirstName = (string)gwField.Value;
                        break;
                    case "Last Name":
                        resVCard.LastName = (string)gwField.Value;
                        break;
                    case "Middle Name":
                        resVCard.MiddleName = (string)gwField.Value;
                        break;
                    case "GUID":
                        resVCard.UniqueIdentifier = (string)gwField.Value;
                        break;
                    case "Department" :
                        resVCard.OrganizationalUnit = (string)gwField.Value;
                        break;
                    case "Title":
                        resVCard.Title = (string)gwField.Value;
                        break;
                    case "Fax Number":
                        resVCard.Telephones.Add(new vCard.vTelephone(lsPhoneNumber));
                        break;
                    case "Office Phone Number":
                        resVCard.Telephones.Add(new vCard.vTelephone(lsPhoneNumber));
                        break;
                    case "E-Mail Address":
                        // The address is added only when it differs, ignoring case, from the
                        // primary address already added, which avoids a duplicate e-mail.
                        if (String.Compare((string)gwField.Value, lsEmailAddress, true) != 0) resVCard.Emails.Add(new vCard.vEmail((string)gwField.Value));
                        break;
                }
            }
            return resVCard;
        }
        /// <summary>
        /// Reads rows until getCatalogEntry returns null and turns each row that has a column 0
        /// value into a vCard.
        /// </summary>
        private vCards GetAllCatalogItemsFromCSV() {
            vCards resultCards = new vCards();
            Statics.Log("About to read CSV user list", System.Diagnostics.EventLogEntryType.Information, true);
            Zaldatec.Catalog.HelperClasses.CSV csv = new Zaldatec.Catalog.HelperClasses.CSV();
            csv.openCatalogFile(groupwiseSettings._CSVFilename);
            System.Collections.Hashtable htCSV;
            while ((htCSV = csv.getCatalogEntry()) != null) {
                // Rows without key 0, the user ID column, are skipped.
                if (htCSV.ContainsKey(0)) {
                    resultCards.Add(CreatevCard(htCSV));
                }
            }
            csv.closeCatalogFile();
            return resultCards;
        }
        /// <summary>
        /// Copies CSV columns by index: 0 user ID, 1 GUID, 2 e-mail, 3 first, 4 middle and 5 last
        /// name, 6 formatted name, 7 home and 8 work phone. Other indexes are ignored. Hashtable
        /// key order is not defined, so the two phone numbers may be added in either order.
        /// </summary>
        private vCard CreatevCard(System.Collections.Hashtable phtCSV) {
            vCard resCard = new vCard();
            System.Collections.IEnumerator Myenm = phtCSV.Keys.GetEnumerator();
            while (Myenm.MoveNext()) {
                // Keys must be boxed ints; any other key type throws InvalidCastException here.
                int idx = (int)Myenm.Current;
                switch (idx) {
                    case 0: // sUserIdent
                        resCard.sUserIdent = (string)phtCSV[idx];
                        break;
                    case 3: // FirstName
                        resCard.FirstName = (string)phtCSV[idx];
                        break;
                    case 5: // LastName
                        resCard.LastName = (string)phtCSV[idx];
                        break;
                    case 4: // MiddleName
                        resCard.MiddleName = (string)phtCSV[idx];
                        break;
                    case 2: // Email
                        resCard.Emails.Add(new vCard.vEmail((string)phtCSV[idx]));
                        break;
                    case 7: // Home Phone
                        resCard.Telephones.Add(new vCard.vTelephone((string)phtCSV[idx]));
                        break;
                    case 8: // Work Phone
                        resCard.Telephones.Add(new vCard.vTelephone((string)phtCSV[idx]));
                        break;
                    case 1: // GUID
                        resCard.UniqueIdentifier = (string)phtCSV[idx];
                        break;
                    case 6: // FormattedName
                        resCard.FormattedName = (string)phtCSV[idx];
                        break;
                }
            }
            // When the row had no GUID, the identifier is built from the UID prefix setting and
            // the user ID. For example, prefix gw and user ID u42 give gw-u42.
            if (resCard.UniqueIdentifier == "") {
                resCard.UniqueIdentifier = string.Format("{0}-{1}", groupwiseSettings._UIDPrefix, resCard.sUserIdent);
            }
            // A formatted name is composed only when none was given and a first name exists, and
            // empty parts are skipped. For example, first Kim, no middle and last Lee give "Kim
            // Lee".
            if (resCard.FormattedName == "" && resCard.FirstName.Length > 0) {
                resCard.FormattedName = resCard.FirstName;
                if (resCard.MiddleName.Length > 0) resCard.FormattedName = resCard.FormattedName + " " + resCard.MiddleName;
                if (resCard.LastName.Length > 0) resCard.FormattedName = resCard.FormattedName + " " + resCard.LastName;
            }
            return resCard;
        }
        /// <summary>
        /// Passes null as the start-time argument; all retrieval work happens in retrieveCalendar.
        /// </summary>
        public override JalriZo.iCalendar.Calendar GetCalendar(vCard VCard, System.DateTime From, System.DateTime To) {
            return retrieveCalendar(VCard, From, To, null);
        }
        /// <summary>
        /// Logs in as the vCard's sUserIdent through the trusted application and runs one query for
        /// appointments touching the From–To window. Each match is converted to a VEvent, and the
        /// calendar is tagged with the owner's UniqueIdentifier. Exceptions are logged and rethrown
        /// wrapped; conversion failures for single appointments are absorbed by ConvertToVEvent
        /// instead.
        /// </summary>
        private JalriZo.iCalendar.Calendar retrieveCalendar(vCard pvCard, System.DateTime pdtFrom, System.DateTime pdtTo, object poStartTime) {
            try {
                // Captured before the query, so the stored sync time is the start of this run.
                // Appointments changed while the query runs still satisfy CREATE_DATE or
                // MODIFY_DATE >= this value next time.
                System.DateTime dtLatestSync = System.DateTime.Now;
                if (groupwiseSettings._debug) Statics.Log("DEBUG:Starting Retrieve calendar", System.Diagnostics.EventLogEntryType.Information);
                JalriZo.iCalendar.Calendar resICal = new JalriZo.iCalendar.Calendar(new JalriZo.iCalendar.Properties.PropertyCollection(), new JalriZo.iCalendar.Components.ComponentCollection());
                GWDateTime myGWDateTime = new GWDateTime();
                string lsStartDate = "";
                GroupwareTypeLibrary.Application3Class myGWApp = new GroupwareTypeLibrary.Application3Class();
                myGWApp.SetTrustedApplicationCredentials(TRUSTED_APP_NAME, groupwiseSettings._trustedAppKey);
                myGWApp.MultiLoginAddressBookSupport = true;//to make sense of shared addressbooks
                // MultiLogin with gwLOGIN_USE_TRUSTED and a null password depends on the trusted
                // credentials set two lines above.
                GroupwareTypeLibrary.Account gwAccounts = myGWApp.MultiLogin(pvCard.sUserIdent, _audit == null ? "/ntservice" : "", null, GroupwareTypeLibrary.LoginConstants.gwLOGIN_USE_TRUSTED);
                string lsFromDateQuery = myGWDateTime.getGWQueryFormatDateTime(pdtFrom);
                string lsToDateQuery = myGWDateTime.getGWQueryFormatDateTime(pdtTo);
                string lsNewAppsFilter = "";
                string lsChangedAppsFilter = "";
                string lsFilterForward = "";
                string lsCalendarFilter = "";
                // getLastSyncTS here may create the sync field when it is missing. This audit path
                // never writes the timestamp back.
                if (_audit != null) {
                    //audit is not null so we're using the robat, which writes the snapshot in this case.
                    _audit.WriteLine(string.Format("Last sync for user {0} was {1}",
                        ((GroupwareTypeLibrary.DIGWAddress)gwAccounts.Owner).DisplayName,
                        myGWDateTime.getGWQueryFormatDateTime(this.getLastSyncTS(gwAccounts))));
                }
                // Without change transfer the fixed floor date is used, so the create and modify
                // conditions match every appointment created or modified on or after it, and the
                // date window does the filtering.
                DateTime LatestSync = groupwiseSettings._TransferChanges ? this.getLastSyncTS(gwAccounts) : new DateTime(1980, 1, 1);
                lsStartDate = myGWDateTime.getGWQueryFormatDateTime(LatestSync);
                // Both filters share the same base conditions and differ only in which timestamp
                // is compared with the last sync.
                lsNewAppsFilter = "APPOINTMENT AND ON_CALENDAR AND NOT HIDDEN AND CREATE_DATE >= " + lsStartDate;
                lsChangedAppsFilter = "APPOINTMENT AND ON_CALENDAR AND NOT HIDDEN AND MODIFY_DATE >= " + lsStartDate;
                lsFilterForward = "";
                if (groupwiseSettings._TransferChanges) {
                    // Adds appointments inside the window that start at least _weeksAhead weeks
                    // after the last sync, whatever their create or modify date. For example, 4
                    // weeks ahead puts the cut-off 28 days after the last sync.
                    string lsForwardCutOffEndDate = myGWDateTime.getGWQueryFormatDateTime(LatestSync.AddDays(groupwiseSettings._weeksAhead * 7));
                    lsFilterForward = " OR (APPOINTMENT AND ON_CALENDAR AND NOT HIDDEN"
                        + " AND START_DATE >= " + lsForwardCutOffEndDate
                        + " AND START_DATE >= " + lsFromDateQuery
                        + " AND START_DATE <= " + lsToDateQuery + ")";
                }

                // Six alternatives are ORed together, then joined with the optional forward
                // clause. Each pairs a new or changed appointment with one window test: starts
                // inside the window, ends inside it, or starts before and ends after it.
                lsCalendarFilter = "(" + lsNewAppsFilter + " AND START_DATE >= " + lsFromDateQuery
                    + " AND START_DATE <= " + lsToDateQuery + ") OR ("
                    + lsChangedAppsFilter + " AND START_DATE >= " + lsFromDateQuery
                    + " AND START_DATE <= " + lsToDateQuery + ") OR ("
                    + lsNewAppsFilter + " AND DUEEND_DATE >= " + lsFromDateQuery
                    + " AND DUEEND_DATE <= " + lsToDateQuery + ") OR ("
                    + lsChangedAppsFilter + " AND DUEEND_DATE >= " + lsFromDateQuery
                    + " AND DUEEND_DATE <= " + lsToDateQuery + ") OR ("
                    + lsNewAppsFilter + " AND START_DATE <= " + lsFromDateQuery
                    + " AND DUEEND_DATE >= " + lsToDateQuery + ") OR ("
                    + lsChangedAppsFilter + " AND START_DATE <= " + lsFromDateQuery
                    + " AND DUEEND_DATE >= " + lsToDateQuery + ")"
                    + lsFilterForward;
                if (groupwiseSettings._debug) Statics.Log("DEBUG:Cal query (" + lsCalendarFilter + ")", System.Diagnostics.EventLogEntryType.Information);
                // Runs the filter on the logged-in user's calendar folder. After conversion, the
                // sync timestamp is written back only when there is no auditing object and change
                // transfer is on.
                GroupwareTypeLibrary.MessageList gwCalMsgs = gwAccounts.Calendar.FindMessages(lsCalendarFilter);
                int liNrOfCalendarEntries = 0;
                foreach (GroupwareTypeLibrary.Message gwmsg in gwCalMsgs) {
                    // This cast sits outside ConvertToVEvent's try block, so a message that is not
                    // an Appointment6 throws into the outer catch and ends the whole retrieval. A
                    // null from a failed conversion only skips that item.
                    JalriZo.iCalendar.Components.VEvent resVEvent = ConvertToVEvent((GroupwareTypeLibrary.Appointment6)gwmsg);
                    if (resVEvent == null) continue;
                    resICal.Components.Add(resVEvent);
                    liNrOfCalendarEntries++;
                }
                //add PCU helper property so that subscription engine can decide based on calendar owner which synced cal element to update.
                resICal.Properties.Add(new JalriZo.iCalendar.Properties.NonstandardProperty("X-CARROT-CAL-OWNER", pvCard.UniqueIdentifier));
                //only update timestamp if process was a service, not a robat
                if (_audit == null && groupwiseSettings._TransferChanges)
                    this.setLastSyncTS(gwAccounts, dtLatestSync);
                if (groupwiseSettings._debug) Statics.Log("DEBUG:Exiting Retrieve calendar(" + liNrOfCalendarEntries.ToString() + ")", System.Diagnostics.EventLogEntryType.Information);
                return resICal;
            } catch (System.Exception e) {
                Statics.Log("ERROR:Retrieving calendar" + e.ToString(), System.Diagnostics.EventLogEntryType.Information);
                // The caught exception is kept as InnerException, and the caller gets no partial
                // calendar.
                throw new System.Exception("Error getting calendar( GetCalendar )!", e);
            }
        }
        /// <summary>
        /// Builds one VEvent from an appointment: times, location, attendees other than the sender,
        /// classification, transparency and a busy-status text. Any exception, for example from
        /// ConvertEOL when a text value is null, is logged and null is returned so the caller skips
        /// this appointment.
        /// </summary>
        private JalriZo.iCalendar.Components.VEvent ConvertToVEvent(GroupwareTypeLibrary.Appointment6 pGWAppointment) {
            try {
                if (groupwiseSettings._debug) Statics.Log("DEBUG:Starting convert to vEvent", System.Diagnostics.EventLogEntryType.Information);
                JalriZo.iCalendar.Properties.PropertyCollection resICalProperties = new JalriZo.iCalendar.Properties.PropertyCollection();
                JalriZo.iCalendar.Components.VEvent resVEvent = new JalriZo.iCalendar.Components.VEvent(resICalProperties);
                // Each date goes through ToString and then DateTime.Parse, so both steps use the
                // current culture's formats.
                resICalProperties.Add(new JalriZo.iCalendar.Properties.DateTimeStart(new JalriZo.iCalendar.ParameterCollection(), System.DateTime.Parse(pGWAppointment.StartDate.ToString())));
                resICalProperties.Add(new JalriZo.iCalendar.Properties.DateTimeEnd(new JalriZo.iCalendar.ParameterCollection(), System.DateTime.Parse(pGWAppointment.EndDate.ToString())));
                resICalProperties.Add(new JalriZo.iCalendar.Properties.LastModified(new JalriZo.iCalendar.ParameterCollection(), System.DateTime.Parse(pGWAppointment.ModifiedDate.ToString())));
                resICalProperties.Add(new JalriZo.iCalendar.Properties.Created(new JalriZo.iCalendar.ParameterCollection(), System.DateTime.Parse(pGWAppointment.CreationDate.ToString())));
                resICalProperties.Add(new JalriZo.iCalendar.Properties.Location(new JalriZo.iCalendar.ParameterCollection(), ConvertEOL(pGWAppointment.Place)));
                string lsCxInfoLines = "Organizer:" + pGWAppointment.Sender.EMailAddress + System.Environment.NewLine;
                // Recipients whose address matches the sender's, ignoring case, are left out;
                // every other recipient becomes an attendee with a mailto: URI.
                foreach (GroupwareTypeLibrary.Recipient gwRecipient in pGWAppointment.Recipients) {
                    if (String.Compare(gwRecipient.EMailAddress, pGWAppointment.Sender.EMailAddress, true) != 0)
                        resVEvent.Attendees.Add(new JalriZo.iCalendar.Properties.Attendee(new JalriZo.iCalendar.ParameterCollection(), string.Format("mailto:{0}", gwRecipient.EMailAddress)));
                }
                // Subject and body are copied only when the appointment is neither personal nor
                // private, so such events carry no summary or description.
                if ((!pGWAppointment.Personal) && (!pGWAppointment.Private)) {
                    resICalProperties.Add(new JalriZo.iCalendar.Properties.Summary(new JalriZo.iCalendar.ParameterCollection(), ConvertEOL(pGWAppointment.Subject.PlainText)));
                    resICalProperties.Add(new JalriZo.iCalendar.Properties.Description(new JalriZo.iCalendar.ParameterCollection(), ConvertEOL(pGWAppointment.BodyText.PlainText)));
                }
                // PRIVATE whenever either flag is set, otherwise PUBLIC, matching the check above.
                resICalProperties.Add(new JalriZo.iCalendar.Properties.Classification(new JalriZo.iCalendar.ParameterCollection(), (pGWAppointment.Personal || pGWAppointment.Private) ? "PRIVATE" : "PUBLIC"));
                // Clear and tentative time give TRANSPARENT; reserved, unavailable and any other
                // busy type give OPAQUE.
                resICalProperties.Add(new JalriZo.iCalendar.Properties.TimeTransparency(new JalriZo.iCalendar.ParameterCollection(), ((pGWAppointment.BusyType == GroupwareTypeLibrary.TimeBlockConstants.gwTIME_BLOCK_CLEAR) || (pGWAppointment.BusyType == GroupwareTypeLibrary.TimeBlockConstants.gwTIME_BLOCK_TENTATIVE)) ? "TRANSPARENT" : "OPAQUE"));
                string lsBusyStatus = "";
                // An unlisted busy type leaves the status empty, and it is still written as
                // X-CARROT-BUSYSTATUS.
                switch (pGWAppointment.BusyType) {
                    case GroupwareTypeLibrary.TimeBlockConstants.gwTIME_BLOCK_CLEAR: lsBusyStatus = "Free"; break;
                    case GroupwareTypeLibrary.TimeBlockConstants.gwTIME_BLOCK_RESERVED: lsBusyStatus = "Blocked"; break;
                    case GroupwareTypeLibrary.TimeBlockConstants.gwTIME_BLOCK_UNAVAILABLE: lsBusyStatus = "Out of office"; break;
                    case GroupwareTypeLibrary.TimeBlockConstants.gwTIME_BLOCK_TENTATIVE: lsBusyStatus = "Tentative"; break;
                }
                resICalProperties.Add(new JalriZo.iCalendar.Properties.NonstandardProperty("X-CARROT-BUSYSTATUS", lsBusyStatus));

                if (groupwiseSettings._debug) Statics.Log("DEBUG:Ending convert to vEvent", System.Diagnostics.EventLogEntryType.Information);
                return resVEvent;
            } catch(Exception e) {
                Statics.Log("ERROR:Converting appointment to vEvent" + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return null;
            }
        }
        #endregion
        #region generic support functions
        /// <summary>
        /// Returns the first of the account's address books whose name equals, case-sensitively,
        /// the configured name, or the default name when the setting is empty. Throws when none
        /// matches.
        /// </summary>
        private GroupwareTypeLibrary.AddressBook getSyncAddressBook(GroupwareTypeLibrary.Account3 pGWAccount) {
            GroupwareTypeLibrary.AddressBook resAddressBook = null;
            string lsAddressBookName = groupwiseSettings._addressBook == "" ? DEFAULT_ADDRESSBOOK : groupwiseSettings._addressBook;
            if (groupwiseSettings._debug) Statics.Log("Scanning for address book:" + lsAddressBookName, System.Diagnostics.EventLogEntryType.Information);
            GroupwareTypeLibrary.AddressBooks gwabs = pGWAccount.Application.RootAccount.AddressBooks;
            GroupwareTypeLibrary.AddressBooks2 gwabs2 = (GroupwareTypeLibrary.AddressBooks2)pGWAccount.AddressBooks;
            foreach (GroupwareTypeLibrary.AddressBook gwab in pGWAccount.AddressBooks) {
                if (groupwiseSettings._debug) Statics.Log("Found address book:" + gwab.Name, System.Diagnostics.EventLogEntryType.Information);
                if (gwab.Name == lsAddressBookName) {
                    resAddressBook = gwab;
                    break;
                }
            }
            if (resAddressBook == null)
                throw new System.Exception("Unable to locate the Address Book:" + lsAddressBookName);
            return resAddressBook;
        }
        /// <summary>
        /// Reads the last-sync date from the calendar folder's custom field. If that read fails for
        /// any reason, the field definition is added to the account when missing, the field is
        /// added to the folder with the floor date, and the floor is returned. Stored values
        /// earlier than the floor are raised to it.
        /// </summary>
        private System.DateTime getLastSyncTS(GroupwareTypeLibrary.Account pGWAccount) {
            GroupwareTypeLibrary.Folder gwCalender = pGWAccount.Calendar;
            DateTime DEFAULT_LASTSYNC = new DateTime(1980, 1, 1);
            DateTime LastSync = DEFAULT_LASTSYNC;
            try {
                LastSync = (DateTime)((GroupwareTypeLibrary.Field)gwCalender.Fields.Item(LAST_SYNC_FIELD, GroupwareTypeLibrary.FieldTypeConstants.gwFIELDTYPE_DATE)).Value;
            } catch (System.Exception) {
                try {
                    // This lookup only checks whether the definition exists; a throw means it is
                    // missing, and the catch adds it.
                    pGWAccount.FieldDefinitions.Item(LAST_SYNC_FIELD, GroupwareTypeLibrary.FieldTypeConstants.gwFIELDTYPE_DATE);
                } catch (System.Exception) {
                    pGWAccount.FieldDefinitions.Add(LAST_SYNC_FIELD, GroupwareTypeLibrary.FieldTypeConstants.gwFIELDTYPE_DATE);
                }
                // Creates the field so that a later setLastSyncTS can find it. An exception here
                // propagates to the caller.
                gwCalender.Fields.Add(LAST_SYNC_FIELD, GroupwareTypeLibrary.FieldTypeConstants.gwFIELDTYPE_DATE, DEFAULT_LASTSYNC);
            }
            if (LastSync < DEFAULT_LASTSYNC) LastSync = DEFAULT_LASTSYNC;
            return LastSync;
        }
        /// <summary>
        /// Overwrites the existing sync field but never creates it, so it depends on getLastSyncTS
        /// having run earlier in the same retrieval. A failure is only logged.
        /// </summary>
        private void setLastSyncTS(GroupwareTypeLibrary.Account pGWAccount, System.DateTime pDTLatestSync) {
            GroupwareTypeLibrary.Folder gwCalender = pGWAccount.Calendar;
            try {
                ((GroupwareTypeLibrary.Field)gwCalender.Fields.Item(LAST_SYNC_FIELD, GroupwareTypeLibrary.FieldTypeConstants.gwFIELDTYPE_DATE)).Value = pDTLatestSync;
            } catch (System.Exception) {
                Statics.Log("Unable to update sync timestamp for " + pGWAccount.Owner.DisplayName, System.Diagnostics.EventLogEntryType.Error);
            }
            return;
        }
        #endregion
        #endregion
    }
}
