/*
 * Reads person documents from a Domino directory database into vCards, reads one user's mail-file
 * calendar into an iCalendar Calendar, and narrows the contact list to users whose busy-time data
 * has changed. GetAllCatalogItems walks the people view and uses CreatevCard and GetValue to build
 * cards. CreatevCard stores the mail file name in UniqueIdentifier and the server in MailServer,
 * and GetCalendar later uses both to open that user's mailbox. Each calendar document goes through
 * getElementsInCalender, which expands repeating entries and calls MapAndAddEvent once per
 * occurrence. Every entry point opens its own NotesSession, initialized with the stored password,
 * against the host in dominoSettings.
 */
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using JalriZo.iCalendar;

namespace Zaldatec.Catalog.Providers
{
    /// <summary>
    /// Directory and calendar provider built on Domino COM objects. Every read opens a fresh
    /// session, so no connection state is kept between calls.
    /// </summary>
    public class Domino : ProviderBase, ICatalogProvider, ICalendarProvider
    {
        /// <summary>
        /// Holds the host name and the country-code option. The second constructor fills in only
        /// the host.
        /// </summary>
        protected Settings.DominoSyncSettings dominoSettings;
        /// <summary>
        /// The base class receives the settings and audit sink, and _audit may later be
        /// null-checked before each use.
        /// </summary>
        public Domino(Settings.DominoSyncSettings settings, IAuditing audit) : base(settings, audit)
        {
            dominoSettings = settings;
            Statics.Log("About to connect to Domino on server " + dominoSettings._dominoHost, EventLogEntryType.Information, true);
        }

        /// <summary>
        /// Builds a provider with explicit credentials and host. No audit sink is passed, so
        /// GetCalendar skips its audit lines, and _excludeCountryCode keeps the default of a
        /// freshly created settings object.
        /// </summary>
        public Domino(string UserName, string Password, string dominoHost)
        {
            _userName = UserName;
            _password = Password;
            dominoSettings = new Settings.DominoSyncSettings();
            dominoSettings._dominoHost = dominoHost;
        }

        public override string GetLogValues()
        {
            return "";
        }

        /// <summary>
        /// Returns a card for every person document that CreatevCard accepts. Documents that yield
        /// null are skipped, so the count can be lower than the number of documents in the view.
        /// </summary>
        public override vCards GetAllCatalogItems()
        {
            vCards vCards = new vCards();
            vCard vCard;

            Statics.Log("About to connect to Domino on server " + dominoSettings._dominoHost, EventLogEntryType.Information, true);
            global::Domino.NotesSession Session;
            Session = new global::Domino.NotesSession();
            // The session is initialized with the password alone, and it must be initialized
            // before GetDatabase can be called.
            Session.Initialize(_password);
            Statics.Log("Connect OK", EventLogEntryType.Information, true);
            Session.UserName.ToString();

            // Opens the directory database on the configured host. A null result stops the run
            // with an exception, so no partial list is ever returned.
            global::Domino.NotesDatabase notesDB = Session.GetDatabase(dominoSettings._dominoHost, "names.nsf", false);

            if (notesDB == null)
            {
                throw new Exception("Kunne ikke åpne database. Name.nsf på server " + dominoSettings._dominoHost);
            }

            Statics.Log("Got Notes names.nsf", EventLogEntryType.Information, true);
            // Reads the "($people)" view and walks it with GetFirstDocument and GetNextDocument.
            // The loop ends when GetNextDocument returns null.
            global::Domino.NotesView notesView = notesDB.GetView("($people)");
            global::Domino.NotesDocument notesDocument = notesView.GetFirstDocument();
            Statics.Log("Got first document, retrieving vcards", EventLogEntryType.Information, true);

            while (notesDocument != null)
            {
                vCard = CreatevCard(notesDocument, dominoSettings._excludeCountryCode);
                if (vCard != null)
                {
                    vCards.Add(vCard);
                }
                notesDocument = notesView.GetNextDocument(notesDocument);
            }

            Statics.Log(String.Format("Returning {0} vcards", vCards.Count), EventLogEntryType.Information, true);

            notesDocument = null;
            notesView = null;
            return vCards;
        }

        /// <summary>
        /// Maps one person document to a vCard, or returns null when the person has no usable
        /// mailbox. Every field goes through GetValue, so an absent field becomes "" instead of
        /// null.
        /// </summary>
        static vCard CreatevCard(global::Domino.NotesDocument nDoc, bool excludeCountryCode)
        {
            vCard vCard = new vCard();
            vCard.vAddress vAddress = new vCard.vAddress();
            string OfficeTelephoneNumber = "";

            // When mailFile is empty, unid becomes exactly ".nsf". The check below uses that value
            // to detect a person with no mailbox.
            string unid = GetValue(nDoc, "mailFile") + ".nsf";
            string MailServer = GetValue(nDoc, "MailServer");
            vCard.MailServer = MailServer;
            vCard.UniqueIdentifier = unid;
            // A card is kept only when MailSystem is exactly "1" and a mail file is named. For
            // example, mailFile "jdoe" with MailSystem "1" gives UniqueIdentifier "jdoe.nsf".
            if (!GetValue(nDoc, "MailSystem").Equals("1") || unid.Equals(".nsf"))
            {
                Statics.LogDebug(String.Format("People document with UniqueID {0} has empty mailbox or wrong mailsystem, and is not included in. Returning null", nDoc.UniversalID));
                return null;
            }

            vCard.LastName = GetValue(nDoc, "LastName");
            vCard.MiddleName = GetValue(nDoc, "MiddleInitial");
            vCard.FirstName = GetValue(nDoc, "FirstName");
            vCard.Suffix = GetValue(nDoc, "Suffix");
            vCard.Agent = GetValue(nDoc, "Assistant");

            // Prefers MailAddress and falls back to InternetAddress. The address is added as the
            // preferred email even when both fields are empty.
            string emailaddress = GetValue(nDoc, "MailAddress");

            if (emailaddress.Equals(""))
                emailaddress = GetValue(nDoc, "InternetAddress");


            vCard.Emails.Add(new vCard.vEmail(emailaddress, true));

            // Puts the middle initial between first and last name only when it is present. For
            // example, "A", "B", "C" gives "A B C", and "A", "", "C" gives "A C".
            if (vCard.MiddleName.Equals(""))
                vCard.FormattedName = (vCard.FirstName.ToString() + " " + vCard.LastName.ToString());
            else
                vCard.FormattedName = (vCard.FirstName.ToString() + " " + vCard.MiddleName.ToString() + " " + vCard.LastName.ToString());

            vCard.JobTitle = GetValue(nDoc, "JobTitle");
            vCard.Nickname = GetValue(nDoc, "AltFullName");
            vCard.Organization = GetValue(nDoc, "CompanyName");
            vCard.OrganizationalUnit = GetValue(nDoc, "Department");
            vCard.Title = GetValue(nDoc, "Title");

            // Both branches add the same three telephone entries in the same order: office as
            // preferred work voice, office phone as work voice, and cell. Only the number text
            // differs between the branches.
            if (excludeCountryCode)
            {
                // Check for urther possible telephone-number-fields
                List<string> listOfFieldsToCheck = new List<string>();
                // The field names are compared again inside the loop, so the work or cell type and
                // the preferred flag depend on the name, not on the position in this list.
                listOfFieldsToCheck.Add("OfficeNumber");
                listOfFieldsToCheck.Add("OfficePhoneNumber");
                listOfFieldsToCheck.Add("CellPhoneNumber");
                foreach (var field in listOfFieldsToCheck)
                {
                    // Strips one leading prefix from the number. "004712345678" becomes
                    // "12345678", "+4712345678" becomes "12345678", and any other value is kept
                    // unchanged, including "".
                    if (GetValue(nDoc, field).StartsWith("0047"))
                        OfficeTelephoneNumber = GetValue(nDoc, field).Substring(4);
                    else if (GetValue(nDoc, field).StartsWith("+47"))
                        OfficeTelephoneNumber = GetValue(nDoc, field).Substring(3);
                    else
                        OfficeTelephoneNumber = GetValue(nDoc, field);

                    // OfficeTelephoneNumber is reassigned on each pass, so a value from one field
                    // never carries over to the next.
                    if (field.Equals("OfficeNumber"))
                        vCard.Telephones.Add(new vCard.vTelephone(OfficeTelephoneNumber, vCard.vLocations.Work, vCard.vPhoneTypes.Voice, true));
                    else if (field.Equals("OfficePhoneNumber"))
                        vCard.Telephones.Add(new vCard.vTelephone(OfficeTelephoneNumber, vCard.vLocations.Work, vCard.vPhoneTypes.Voice, false));
                    else if (field.Equals("CellPhoneNumber"))
                        vCard.Telephones.Add(new vCard.vTelephone(OfficeTelephoneNumber, vCard.vLocations.Cell, vCard.vPhoneTypes.Voice, false));
                }
            }
            else
            {
                vCard.Telephones.Add(new vCard.vTelephone(GetValue(nDoc, "OfficeNumber"), vCard.vLocations.Work, vCard.vPhoneTypes.Voice, true));
                vCard.Telephones.Add(new vCard.vTelephone(GetValue(nDoc, "OfficePhoneNumber"), vCard.vLocations.Work, vCard.vPhoneTypes.Voice, false));
                vCard.Telephones.Add(new vCard.vTelephone(GetValue(nDoc, "CellPhoneNumber"), vCard.vLocations.Cell, vCard.vPhoneTypes.Voice, false));
            }

            // A single work address is always added, even when all of its parts are empty.
            vAddress.Location = vCard.vLocations.Work;
            vAddress.StreetAddress = GetValue(nDoc, "OfficeStreetAddress");
            vAddress.City = GetValue(nDoc, "OfficeCity");
            vAddress.Country = GetValue(nDoc, "OfficeCountry");
            vAddress.Zip = GetValue(nDoc, "OfficeZIP");
            vAddress.State = GetValue(nDoc, "OfficeState");
            vCard.Addresses.Add(vAddress);

            return vCard;
        }

        /// <summary>
        /// Returns an item's Text, or "" when the item is missing or its Text is null. Callers can
        /// therefore call Equals and StartsWith on the result without a null check.
        /// </summary>
        private static string GetValue(global::Domino.NotesDocument doc, string itemName)
        {
            try
            {
                if (doc.GetFirstItem(itemName) != null)
                {
                    return (((doc.GetFirstItem(itemName)).Text) == null ? "" : (doc.GetFirstItem(itemName)).Text);
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                // Any COM error is wrapped with the original exception as InnerException, and the
                // error propagates out of CreatevCard and GetAllCatalogItems.
                throw new Exception("GetValue failed. ", ex);
            }
        }

        /// <summary>
        /// Reads events from caltender and add the to the Calendar
        /// </summary>
        /// <param name="VCard">the vCard of the user whose calendar is to be read</param>
        public string GetNotesCalendar(vCard VCard)
        {
            // Start and end are both the current time. Because GetCalendar's search also matches
            // entries that contain today's date text, this mainly returns today's entries,
            // serialized as text.
            return GetCalendar(VCard, DateTime.Now, DateTime.Now).ToString();
        }

        /// <summary>
        /// The directory read stores the mail file name plus ".nsf" in UniqueIdentifier, and here
        /// it is read back as the database path.
        /// </summary>
        private string getMailFileName(vCard vc)
        {
            return vc.UniqueIdentifier.ToString();
        }

        /// <summary>
        /// Builds a Calendar holding the events from the card owner's mail file between From and
        /// To. When the mailbox does not open, an empty Calendar without the owner property is
        /// returned. Any exception is rethrown wrapped, with the cause as InnerException.
        /// </summary>
        public override JalriZo.iCalendar.Calendar GetCalendar(vCard VCard, DateTime From, DateTime To)
        {
            try
            {
                JalriZo.iCalendar.Calendar ncc = new JalriZo.iCalendar.Calendar(new JalriZo.iCalendar.Properties.PropertyCollection(), new JalriZo.iCalendar.Components.ComponentCollection());
                string mailFileName = getMailFileName(VCard);
                // ".nsf" on its own means the card had no mail file.
                if (mailFileName.Equals("") || (mailFileName.Equals(".nsf")))
                {
                    throw new Exception("Could not get UniqueIdentifier from vcard");
                }
                // When the card has no server, the configured host is used instead.
                string MailServerName = getMailServer(VCard);
                if ((MailServerName == null) || (MailServerName.Equals("")))
                {
                    MailServerName = dominoSettings._dominoHost;
                }

                global::Domino.NotesSession Session;
                Session = new global::Domino.NotesSession();
                Session.Initialize(_password);

                if (_audit != null)
                {
                    _audit.WriteLine(string.Format("Opening mailfile {0} on server {1}", mailFileName, MailServerName));
                }
                global::Domino.NotesDatabase mailBox = Session.GetDatabase(MailServerName, mailFileName, true);
                // A failed open is only audited and does not throw, so callers cannot tell it
                // apart from an empty calendar.
                if (mailBox.IsOpen)
                {
                    // Builds a formula that matches a document when CalendarDateTime or
                    // EndDateTime lies strictly between the short dates of From and To. It also
                    // matches when the CalendarDateTime text, with dots turned into slashes,
                    // contains From or To as dd/MM/yyyy. That last part catches entries on the
                    // boundary days that the strict comparisons leave out.
                    string sel = "SELECT (CalendarDateTime > [" + From.ToShortDateString() + "]) &(CalendarDateTime < [" + To.ToShortDateString() + "]) | (EndDateTime > [" + From.ToShortDateString() + "]) &(EndDateTime < [" + To.ToShortDateString() + "]) |@Contains(@ReplaceSubstring(@Text(CalendarDateTime); \".\";\"/\"); \"" + From.ToString("dd/MM/yyyy") + "\")|@Contains(@ReplaceSubstring(@Text(CalendarDateTime); \".\";\"/\"); \"" + To.ToString("dd/MM/yyyy") + "\")";
                    // A null date and a zero limit are passed, so all matching documents are
                    // returned.
                    global::Domino.NotesDocumentCollection notesDocuments = mailBox.Search(sel, null, 0);
                    ArrayList listOfEvents = new ArrayList();
                    ArrayList listOfUids = new ArrayList();

                    global::Domino.NotesDocument curDoc;
                    curDoc = notesDocuments.GetFirstDocument();
                    while (curDoc != null)
                    {
                        // NoticeType is read as "" when the item or its text is missing, so the
                        // Equals checks below cannot fail on null.
                        string noticeType = (curDoc.GetFirstItem("NoticeType") == null || curDoc.GetFirstItem("NoticeType").Text == null ? "" : curDoc.GetFirstItem("NoticeType").Text);
                        // Skips documents already seen by UniversalID, documents that carry an
                        // InviteeName item, and notices of type R, T or U. Only the remaining
                        // documents are turned into events.
                        if (!listOfUids.Contains(curDoc.UniversalID) && curDoc.GetFirstItem("InviteeName") == null && (!noticeType.Equals("R") && !noticeType.Equals("T") && !noticeType.Equals("U")))
                        {
                            listOfUids.Add(curDoc.UniversalID);
                            foreach (JalriZo.iCalendar.Components.VEvent e in getElementsInCalender(curDoc, From, To))
                            {
                                ncc.Components.Add(e);

                            }
                        }
                        curDoc = notesDocuments.GetNextDocument(curDoc);
                    }
                    // Tags the calendar with the owner's mail file name so consumers can tell
                    // whose calendar it is.
                    ncc.Properties.Add(new JalriZo.iCalendar.Properties.NonstandardProperty("X-CARROT-CAL-OWNER", VCard.UniqueIdentifier));
                    curDoc = null;
                    notesDocuments = null;
                }
                else
                {
                    if (_audit != null)
                    {
                        _audit.WriteLine(string.Format("Open of mailfile {0} on server {1} failed", mailFileName, MailServerName));
                    }

                }
                mailBox = null;
                return ncc;
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting calendar( GetCalendar )!", ex);
            }
        }

        /// <summary>
        /// Returns the cards whose busy-time documents changed after startFrom. When no busy-time
        /// database can be opened, all cards are returned. Any exception is logged and an empty
        /// list is returned.
        /// </summary>
        public override vCards GetContactsWithUpdatedCalender(DateTime startFrom)
        {
            global::Domino.NotesSession Session;
            global::Domino.NotesDatabase busyTime;
            global::Domino.NotesDocumentCollection notesDocuments;
            try
            {
                Statics.Log("Entering GetContactsWithUpdatedCalendar", EventLogEntryType.Information);

                // The full directory is loaded first because busy-time documents are matched to
                // cards by name only.
                vCards vcardList = GetAllCatalogItems();
                Statics.Log(String.Format("Got all ({0})catalog items", vcardList.Count), EventLogEntryType.Information);

                if (vcardList.Count == 0)
                {
                    return new vCards();
                }

                // Get all the items from busytime.nsf
                Session = new global::Domino.NotesSession();
                Session.Initialize(_password);
                busyTime = Session.GetDatabase(dominoSettings._dominoHost, "busytime.nsf", false);

                if (busyTime == null)
                {
                    Statics.Log("Unable to open busytime.nsf, trying clubusy.nsf", EventLogEntryType.Information);
                    // clubusy.nsf is tried only after busytime.nsf fails to open.
                    busyTime = Session.GetDatabase(dominoSettings._dominoHost, "clubusy.nsf", false);
                }
                if (busyTime == null)
                {
                    Statics.Log("Unable to open database with updated calendar info. Returning all users instead of only updated ones", EventLogEntryType.Warning);
                    return vcardList;
                }

                // startFrom is written with the current culture's default DateTime format inside
                // the formula.
                string sel = "SELECT (LastModTime > [" + startFrom.ToString() + "])";
                notesDocuments = busyTime.Search(sel, null, 0);
                Statics.Log(String.Format("Got {0} updated catalog items", notesDocuments.Count), EventLogEntryType.Information);

                vCards returnList = new vCards();

                global::Domino.NotesDocument curDoc;
                curDoc = notesDocuments.GetFirstDocument();
                while (curDoc != null)
                {
                    // Turns a canonical name into the form used by FormattedName. For example,
                    // "CN=A B/O=C" becomes "a b" after lowercasing, removing "cn=" and keeping the
                    // text before the first '/'.
                    string canonicalName = curDoc.GetFirstItem("$Name").Text.ToLower();
                    string formattedName = canonicalName.Replace("cn=", "");
                    formattedName = formattedName.Split('/')[0];
                    // The match is case-insensitive on the full formatted name. A busy-time entry
                    // with no matching card is dropped.
                    vCard foundCard = vcardList.Find(record => record.FormattedName.ToLower().Equals(formattedName));
                    if (foundCard != null)
                    {
                        returnList.Add(foundCard);
                    }
                    curDoc = notesDocuments.GetNextDocument(curDoc);
                }
                Statics.Log(String.Format("Returning {0} updated cards", returnList.Count), EventLogEntryType.Information);
                return returnList;
            }
            catch (Exception e)
            {
                Statics.Log("Exception has occured: " + e.ToString(), EventLogEntryType.Error);
                return new vCards();
            }
            finally
            {
                notesDocuments = null;
                busyTime = null;
                Session = null;
            }
        }

        /// <summary>
        /// Turns one calendar document into events that fall inside the range. Missing date items,
        /// unparsable dates or any other failure give an empty list, so one bad document never
        /// stops GetCalendar.
        /// </summary>
        private List<JalriZo.iCalendar.Components.VEvent> getElementsInCalender(global::Domino.NotesDocument doc, DateTime rangeStart, DateTime rangeEnd)
        {
            try
            {
                List<JalriZo.iCalendar.Components.VEvent> eventList = new List<JalriZo.iCalendar.Components.VEvent>();

                // Both items must exist, otherwise the document yields no events.
                if ((doc.GetFirstItem("StartDateTime") == null) || (doc.GetFirstItem("EndDateTime") == null))
                {
                    Statics.Log(string.Format("CalendarDateTime or EndDateTime is null for entry"), EventLogEntryType.Warning);
                    return eventList;
                }
                string startDateTimes = doc.GetFirstItem("StartDateTime").Text;
                string endDateTimes = doc.GetFirstItem("EndDateTime").Text;

                // The document is treated as repeating when Repeats is "1", or when both date
                // texts are ';'-separated lists.
                if (((doc.GetFirstItem("Repeats") != null) && (doc.GetFirstItem("Repeats").Text != null) && (doc.GetFirstItem("Repeats").Text.Equals("1"))) || ((startDateTimes.IndexOf(';') > -1) && (endDateTimes.IndexOf(';') > -1)))
                {
                    List<DateTime> startDateTimesExtracted = ExtractRepeatDates(doc, "StartDateTime");
                    List<DateTime> endDateTimesExtracted = ExtractRepeatDates(doc, "EndDateTime");

                    // Start and end values are paired by index. If the end list is shorter, the
                    // index throws and the outer catch returns an empty list.
                    for (int i = 0; i < startDateTimesExtracted.Count; i++)
                    {
                        DateTime startDateTime = startDateTimesExtracted[i];
                        DateTime endDateTime = endDateTimesExtracted[i];
                        // Repeat instances are kept only when they fall strictly inside the range,
                        // so an instance starting exactly at rangeStart is dropped.
                        if (startDateTime > rangeStart && endDateTime < rangeEnd)
                        {
                            MapAndAddEvent(startDateTime, endDateTime, eventList, doc);
                        }
                    }

                }
                else
                {
                    try
                    {
                        // A single entry is not checked against the range, because the search
                        // formula has already selected it. Both texts are parsed with the current
                        // culture.
                        DateTime startDateTime = DateTime.Parse(doc.GetFirstItem("StartDateTime").Text, CultureInfo.CurrentCulture.DateTimeFormat);
                        DateTime endDateTime = DateTime.Parse(doc.GetFirstItem("EndDateTime").Text, CultureInfo.CurrentCulture.DateTimeFormat);
                        MapAndAddEvent(startDateTime, endDateTime, eventList, doc);
                    }
                    catch (FormatException e)
                    {
                        Statics.Log(String.Format("FormatException while formatting date, returning empty eventList. StartDateTime is {0}, EndDateTime is {1}, " +
                                                    "Exception: {2} ", doc.GetFirstItem("StartDateTime").Text, doc.GetFirstItem("EndDateTime").Text, e.ToString()), EventLogEntryType.Error);
                        return eventList;
                    }
                }
                return eventList;
            }
            catch (Exception e)
            {
                Statics.Log(String.Format("Failed to convert doc {0} with UniversalID {1} to VEvent, exception {2}", doc.ToString(), doc.UniversalID, e.ToString()), EventLogEntryType.Error);
                return new List<JalriZo.iCalendar.Components.VEvent>();
            }
        }

        /// <summary>
        /// Builds one VEvent for one occurrence and appends it to eventList. Every occurrence of a
        /// repeating document gets the same properties, and only the start and end differ.
        /// </summary>
        private void MapAndAddEvent(DateTime startDateTime, DateTime endDateTime, List<JalriZo.iCalendar.Components.VEvent> eventList, global::Domino.NotesDocument doc)
        {
            JalriZo.iCalendar.Components.VEvent vEvent = new JalriZo.iCalendar.Components.VEvent(new JalriZo.iCalendar.Properties.PropertyCollection());

            if ((doc.GetFirstItem("$Revisions") != null) && (doc.GetFirstItem("$Revisions").Text != null))
            {
                // The last ';'-separated entry in $Revisions is parsed as the last-modified time.
                string[] restOfList = doc.GetFirstItem("$Revisions").Text.Split(';');
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.LastModified(new JalriZo.iCalendar.ParameterCollection(), DateTime.Parse(restOfList[restOfList.Length - 1].ToString())));
            }
            // A $BusyPriority of "1" marks the time as busy (OPAQUE). Any other or missing value
            // marks it as free (TRANSPARENT).
            if ((doc.GetFirstItem("$BusyPriority") != null) && (doc.GetFirstItem("$BusyPriority").Text != null) && (doc.GetFirstItem("$BusyPriority").Text.Equals("1")))
            {
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.TimeTransparency(new JalriZo.iCalendar.ParameterCollection(), JalriZo.iCalendar.Properties.TimeTransparency.Opaque));
            }
            else
            {
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.TimeTransparency(new JalriZo.iCalendar.ParameterCollection(), JalriZo.iCalendar.Properties.TimeTransparency.Transp));
            }
            // Entries are PRIVATE unless $PublicAccess is exactly "1".
            string publicAccess = "PRIVATE";
            if ((doc.GetFirstItem("$PublicAccess") != null) && (doc.GetFirstItem("$PublicAccess").Text != null) && (doc.GetFirstItem("$PublicAccess").Text.Equals("1")))
            {
                publicAccess = "PUBLIC";
            }


            vEvent.Properties.Add(new JalriZo.iCalendar.Properties.Classification(new JalriZo.iCalendar.ParameterCollection(), publicAccess));

            // Subject and body are exported only for public entries. Private entries keep their
            // time, location and attendees without any text content.
            if (publicAccess.Equals("PUBLIC"))
            {
                // Subject of the appointment
                string subject = "";
                if (doc.GetFirstItem("Subject") != null)
                {
                    subject = (doc.GetFirstItem("Subject")).Text;
                    if (subject != null)
                    {
                        // Line breaks are replaced by the two-character markers "¤n" and "¤r", so
                        // the text stays on one line in the property value.
                        subject = subject.Replace("\n", "¤n").Replace("\r", "¤r");
                    }
                }
                // A public entry always gets a Summary, with "" when there is no Subject item.
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.Summary(new JalriZo.iCalendar.ParameterCollection(), subject));

                // Add description from Body
                if (doc.GetFirstItem("Body") != null)
                {
                    // The body text is escaped the same way as the subject.
                    string description = (doc.GetFirstItem("Body")).Text;
                    if (description != null)
                    {
                        description = description.Replace("\n", "¤n").Replace("\r", "¤r");
                    }
                    vEvent.Properties.Add(new JalriZo.iCalendar.Properties.Description(new JalriZo.iCalendar.ParameterCollection(), description));
                }
            }

            // Location is exported for private entries as well.
            if (doc.GetFirstItem("Location") != null)
            {
                string location = (doc.GetFirstItem("Location")).Text;
                if (location != null)
                {
                    location = location.Replace("\n", "¤n").Replace("\r", "¤r");
                }
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.Location(new JalriZo.iCalendar.ParameterCollection(), location));
            }
            vEvent.Properties.Add(new JalriZo.iCalendar.Properties.DateTimeStart(new JalriZo.iCalendar.ParameterCollection(), startDateTime));
            vEvent.Properties.Add(new JalriZo.iCalendar.Properties.DateTimeEnd(new JalriZo.iCalendar.ParameterCollection(), endDateTime));

            if (doc.GetFirstItem("ApptUNID") != null)
            {
                // ApptUNID becomes the event UID, so repeat instances of the same document share
                // one UID.
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.UniqueIdentifier(new JalriZo.iCalendar.ParameterCollection(), doc.GetFirstItem("ApptUNID").Text));
            }

            if (doc.GetFirstItem("SequenceNum") != null)
            {
                // The SequenceNum text is passed as is, without being parsed as a number.
                vEvent.Properties.Add(new JalriZo.iCalendar.Properties.Sequence(new JalriZo.iCalendar.ParameterCollection(), doc.GetFirstItem("SequenceNum").Text));
            }

            if ((doc.GetFirstItem("AltRequiredNames") != null) && (doc.GetFirstItem("AltRequiredNames").Text != null))
            {
                // Only ';'-separated entries that pass Statics.IsEmail become attendees, each
                // written as a mailto: value. All other names are skipped.
                foreach (object listElem in doc.GetFirstItem("AltRequiredNames").Text.ToString().Split(';'))
                {
                    if (Statics.IsEmail(listElem.ToString()))
                        vEvent.Attendees.Add(new JalriZo.iCalendar.Properties.Attendee(new JalriZo.iCalendar.ParameterCollection(), String.Format("mailto:{0}", listElem)));
                }
            }

            vEvent.Properties.Add(new JalriZo.iCalendar.Properties.CalendarScale(new JalriZo.iCalendar.ParameterCollection(), "GREGORIAN"));
            eventList.Add(vEvent);
            // Logs the event at debug level after it has been appended.
            Statics.LogDebug(String.Format("Added item: \n{0}", vEvent.ToString()));
        }

        /// <summary>
        /// Reads every value of a multi-value date item and parses each one with the current
        /// culture. A missing item or a value that does not parse throws to the caller.
        /// </summary>
        private List<DateTime> ExtractRepeatDates(global::Domino.NotesDocument doc, string propertyName)
        {
            global::Domino.NotesItem multValue = doc.GetFirstItem(propertyName);
            List<DateTime> repeatDates = new List<DateTime>();
            // Values is cast to object[], so each value is parsed from its ToString text.
            foreach (object o in (multValue.Values as object[]))
            {
                repeatDates.Add(DateTime.Parse(o.ToString(), CultureInfo.CurrentCulture.DateTimeFormat));
            }
            return repeatDates;
        }

        private string getMailServer(vCard VCard)
        {
            // Removes the CN=, OU= and O= labels from the hierarchical server name. For example,
            // "CN=Mail01/OU=East/O=Org" becomes "Mail01/East/Org", which is passed to GetDatabase.
            return VCard.MailServer.Replace("CN=", "").Replace("OU=", "").Replace("O=", "");
        }
    }
}
