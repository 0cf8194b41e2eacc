using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Providers.ExchangeWebServices;
using System.Net;
using Zaldatec.Catalog.Settings;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using JalriZo.iCalendar.Properties;
using zca = JalriZo.iCalendar.Attributes;
using JalriZo.iCalendar.Components;
using System.Xml.Serialization;
using Zaldatec.Catalog.Classes;

namespace Zaldatec.Catalog.Providers {
	/// <summary>
	/// Initial ExchangeService 2007 Provider used to communicate with Exchange server
	/// </summary>
	public class Exchange2007 : Exchange {
		#region Protected variables

		protected String _smtpDomain;

		#endregion

		#region Private variables

		private ExchangeServiceBinding _serviceBinding;
		private Statics.ILogger _logger;

		#region logging purposes only

		private string _logUsername;
		private string _logPassword;
		private string _logExchangeUrl;
		private string _logSmtpDomain;

		#endregion

		#endregion

		#region ctors

		public Exchange2007(ExchangeSyncSettings settings, IAuditing audit)
			: this(settings, audit, Statics.GetLogger()) {
		}

		public Exchange2007(ExchangeSyncSettings settings, IAuditing audit, Statics.ILogger logger)
			: base(settings, audit) {
			this._logger = logger;
			// GetExchangeBinding reads exchangeSettings, _userName and _password, so the binding
			// is built only after base(settings, audit) has run.
			this.Initialise();
		}

		private void Initialise() {
			// The binding is created once per instance and shared by every call, impersonation
			// state included.
			this._serviceBinding = this.GetExchangeBinding();
		}

		#endregion

		#region Public methods and properties

		/// <summary>
		/// Method to get class values retrieved over webservice.
		/// Mainly used as an aid to debugging.
		/// </summary>
		/// <returns>String</returns>
		public override string GetLogValues()
		{
			return "Exchange url: " + this._logExchangeUrl + ", login username: " + this._logUsername + ", Domain: " + this._logSmtpDomain;
		}

		#endregion

		#region Public Interface Methods

		private ExchangeServiceBinding GetExchangeBinding() {
			ExchangeServiceBinding esb = new ExchangeWebServices.ExchangeServiceBinding();
			// Contacts-only sync returns a bare binding, with no credentials, URL or certificate
			// callback set on it.
			if (this.exchangeSettings.SyncContactsOnly) {
				return esb;
			}
			try
			{

				#region accept only certs that validate

				// ServerCertificateValidationCallback is process-wide, so this assignment applies
				// to every HTTPS request the process makes, not only to this binding. It is
				// reassigned each time a binding is built, and it accepts a certificate only when
				// no policy errors are reported.
				ServicePointManager.ServerCertificateValidationCallback = delegate(Object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
				{
					return errors == SslPolicyErrors.None;
				};
				#endregion

				// first assume the UPN
				// get the userName by itself
				string domain = "";
				string username = "";

				// Bit of a kludge, username passed has backslash, so split the user from the domain
				string[] splitName = new string[0];
				if (_userName.Contains(@"\"))
				{
					splitName = _userName.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
				}
				else
				{
					username = _userName;
				}

				// first assume the UPN
				if (splitName.Length > 1)
				{
					username = splitName[1];
					domain = splitName[0];
				}
				else
				{
					if (splitName.Length > 0)
					{
						username = splitName[0];
					}
					// This is used whenever no domain part was given, and it is lower-cased before
					// going into the credential.
					domain = CreateActiveDirectoryLayer().DefaultSMTPDomain.ToLower();
				}


				// add the credentials to the binding
				esb.Credentials = new System.Net.NetworkCredential(username, this._password, domain);

				// ensure that the exchange alternatives end with a "/" ready for the asmx append
				if (exchangeSettings._alternativeURI.EndsWith("/"))
				{
					esb.Url = exchangeSettings._alternativeURI + "exchange.asmx";
				}
				else
				{
					// Either branch leaves exactly one slash before exchange.asmx, whether or not
					// the configured base ends with one.
					esb.Url = exchangeSettings._alternativeURI + "/exchange.asmx";
				}
			
				// logging purposes only
				this._logUsername = username;
				this._logPassword = this._password;
				this._logExchangeUrl = esb.Url;
				this._logSmtpDomain = domain;
			}
			catch (Exception ex)
			{
				// The inner exception is folded into the message through ToString, stack trace
				// included, instead of being kept as InnerException.
				throw new Exception("Error creating exchange connection. Error message: " + ex);
			}
			return esb;
		}

		private ExchangeServiceBinding GetExchangeBindingForProxy(string userName, string password, string domain, string exchangeURL, string proxyAddress, bool bypassOnLocal, string[] bypassList)
		{
			ExchangeServiceBinding esb = new ExchangeWebServices.ExchangeServiceBinding();
			try
			{

				#region accept only certs that validate

				ServicePointManager.ServerCertificateValidationCallback = delegate(Object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
				{
					return errors == SslPolicyErrors.None;
				};
				#endregion

				System.Net.WebProxy proxy = new System.Net.WebProxy();
				// new Uri throws on a null or malformed proxy address, and the catch below wraps
				// that like any other failure.
				proxy.Address = new Uri(proxyAddress);
				proxy.BypassProxyOnLocal = bypassOnLocal;
				proxy.BypassList = bypassList;
				// The proxy authenticates with the process's default credentials, separately from
				// the Exchange credential set on the binding.
				proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;

				esb.Credentials = new System.Net.NetworkCredential(userName, password, domain);

				string url = exchangeURL;
				// A null or empty URL is rejected, and the catch below rewraps the
				// ArgumentNullException as a plain Exception.
				if (url == null || String.IsNullOrEmpty(url))
				{
					throw new ArgumentNullException("The Exchange server Url could not be found.");
				}
				esb.Url = url;
				System.Console.WriteLine("***** " + url);
				esb.Proxy = proxy;
			}
			catch (Exception ex)
			{
				throw new Exception("Error creating exchange connection. Error message: " + ex);
			}
			return esb;
		}

		/// <summary>
		/// Get Subscriptions for a specified user. Returns true if a change is detected. False if no changes are detected
		/// </summary>
		/// <returns></returns>
		public override bool PollSubscriptions(vCard vCard, ref string subscriptionWatermark, string subscriptionID) {
			return GetSubscriptionEvents(this._serviceBinding, subscriptionID, ref subscriptionWatermark, vCard);
		}

		/// <summary>
		/// Gets the users SubscriptionId
		/// </summary>
		/// <param name="VCard">User being accessed.</param>
		public override string GetSubscriptionId(vCard VCard) {
			return "";
		}

		/// <summary>
		/// Not implemented in Exchange 2007
		/// </summary>
		/// <param name="folderURI">Folder being accessed.</param>
		/// <param name="SubscriptionID">Subscription being renewed.</param>
		public override void RenewSubscription(String folderURI, String SubscriptionID) {
		}

		/// <summary>
		/// Cancel subscription that was made for the user
		/// </summary>
		/// <param name="subscriptionID">SubscriptionId made for the user.</param>
		public override void UnSubscribe(vCard vCard, string folderURI, string subscriptionID) {
			CancelSubscription(this._serviceBinding, subscriptionID);
		}

		#region Entire Diary Archive - requires impersonation 

		/// <summary>
		/// Get calendar for the user between dateFrom and dateTo and register a subscription for it
		/// </summary>
		/// <param name="vCard"></param>
		/// <param name="dateFrom"></param>
		/// <param name="dateTo"></param>
		/// <param name="subscriptionList"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public override JalriZo.iCalendar.Calendar GetCalendar(vCard vCard, DateTime dateFrom, DateTime dateTo, URISubscriptions<SubscriptionUri> subscriptionList, int timeout) {
			///Register this users calender for subscriptions
			try {
				string subId = "";
				string subWater = "";

				JalriZo.iCalendar.Calendar calendar;

				calendar = this.GetCalendar(vCard, dateFrom, dateTo);
				if (calendar == null)
					return null;

				// The timeout goes through integer division, so 60000 gives 10 + 2 = 12 and
				// anything below 6000 gives 2. Reaching this line means the calendar was built.
				// That only happens when the first email address passed Statics.IsEmail, so
				// Emails.Item(0) exists here.
				EstablishCalendarSubscription(this._serviceBinding, (timeout / 6000) + 2, out subId, out subWater, vCard.Emails.Item(0).EmailAddress);
				subscriptionList.Add(new SubscriptionUri(subWater, subId, vCard));

				return calendar;
			}
			catch (Exception ex) {
				// Only ex.Message is kept here, unlike the other wrappers, which append the whole
				// exception text.
				throw new Exception("Error getting folder items for subscription. User: " + vCard.FormattedName + ". Error message: " + ex.Message);
			}
		}

		/// <summary>
		/// Get calendar from exchange without subscription
		/// </summary>
		/// <returns></returns>
		public override JalriZo.iCalendar.Calendar GetCalendar(vCard VCard
			, DateTime dateFrom
			, DateTime dateTo) {
			try {
				JalriZo.iCalendar.Calendar calendar = new JalriZo.iCalendar.Calendar(new JalriZo.iCalendar.Properties.PropertyCollection(), new JalriZo.iCalendar.Components.ComponentCollection());

				string tmpPrincipalName = "";

				// With no email, or a first address that fails Statics.IsEmail, the method returns
				// null and nothing is fetched.
				if (VCard.Emails.Count > 0)
					tmpPrincipalName = VCard.Emails.Item(0).EmailAddress; //primary email address

				if (Statics.IsEmail(tmpPrincipalName)) {
					ExchangeImpersonationType smtpImpersonation = new ExchangeImpersonationType();
					ConnectingSIDType connectingType = new ConnectingSIDType();

					connectingType.PrimarySmtpAddress = tmpPrincipalName;
					smtpImpersonation.ConnectingSID = connectingType;
					// The impersonation is stored on the shared binding and stays in force for
					// every later call through it until another method overwrites it.
					// ListCalendarItems, GetMeetingBody and GetAdditionalCalendarItemProperties
					// all rely on it being set here first.
					this._serviceBinding.ExchangeImpersonation = smtpImpersonation;

					// A null list means no successful response carried items. The calendar is then
					// returned with no events but still with its owner property.
					List<CalendarItemType> calendarItems = this.ListCalendarItems(this._serviceBinding, dateFrom, dateTo);

					if (calendarItems != null) {
						List<ItemIdType> itemIDs = new List<ItemIdType>();
						foreach (CalendarItemType item in calendarItems) {
							itemIDs.Add(item.ItemId);
						}

						// Each item has already cost one GetItem call for its body inside
						// ListCalendarItems, and here all of them are fetched again in one batch.
						// Ten items mean one FindItem plus eleven GetItem requests.
						List<CalendarItemType> calendarItemTypes = this.GetAdditionalCalendarItemProperties(this._serviceBinding, itemIDs);

						if (calendarItemTypes != null) {
							foreach (CalendarItemType calendarItemType in calendarItemTypes) {
								// A failing item is logged and skipped, so one bad event does not
								// lose the rest of the calendar.
								try {
									calendar.Components.Add(ConvertCalendarItemTypeToVEvent(calendarItemType));
								}
								catch (Exception ex) {
									string temp = (ex.InnerException == null) ? ex.Message : String.Format("{0}\n{1}", ex.Message, ex.InnerException.Message);
									this._logger.Log(String.Format("Message:{0}\nEvent: Subject - {1}, StartDate - {2}", temp, calendarItemType.Subject, calendarItemType.Start.ToString()), EventLogEntryType.Error);
									continue;
								}
							}
						}
					}
				}
				else {
					return null;
				}

				// This is added to every non-null result, including an empty calendar.
				calendar.Properties.Add(new NonstandardProperty("X-CARROT-CAL-OWNER", VCard.UniqueIdentifier));

				return calendar;
			}
			catch (Exception ex) {
				throw new Exception("Error getting folder items for " + VCard.FormattedName + ". Error message: " + ex);
			}
		}




		#endregion

		#endregion

		#region Private items

		/// <summary>
		/// List the calendar items for the specified user - does not include recurring events
		/// </summary>
		/// <param name="serviceBinding">binding</param>
		/// <param name="startTime">calendar start time</param>
		/// <param name="endTime">calendar end time</param>
		/// <returns>collection of calendar items</returns>
		private List<CalendarItemType> ListCalendarItems(ExchangeServiceBinding serviceBinding, DateTime startTime, DateTime endTime) {
			List<CalendarItemType> calendarItems = null;

			FindItemType findItemRequest = new FindItemType();
			findItemRequest.Traversal = ItemQueryTraversalType.Shallow;

			ItemResponseShapeType itemProperties = new ItemResponseShapeType();
			itemProperties.BaseShape = DefaultShapeNamesType.AllProperties;
			findItemRequest.ItemShape = itemProperties;

			// get the calendar folder
			findItemRequest.ParentFolderIds = new DistinguishedFolderIdType[] { new DistinguishedFolderIdType() {
				Id = DistinguishedFolderIdNameType.calendar } };

			findItemRequest.Item = new CalendarViewType() {
				StartDate = startTime,
				EndDate = endTime,
			};

			FindItemResponseType findResponse = serviceBinding.FindItem(findItemRequest);
			// Only the calendar folder is requested, so one response message is expected. Any
			// message that is not Success aborts the whole listing with its text.
			foreach (ResponseMessageType responseMessage in findResponse.ResponseMessages.Items) {
				FindItemResponseMessageType findItemResponse = responseMessage as FindItemResponseMessageType;
				if (findItemResponse.ResponseClass == ResponseClassType.Success) {
					ArrayOfRealItemsType itemArray = findItemResponse.RootFolder.Item as ArrayOfRealItemsType;
					// Items is null when the window holds no items, and calendarItems then stays
					// null.
					if (itemArray.Items != null) {
						calendarItems = new List<CalendarItemType>(itemArray.Items.Length);
						CalendarItemType calendarItem = null;
						foreach (ItemType itemType in itemArray.Items) {
							if (itemType is CalendarItemType) {
								calendarItem = itemType as CalendarItemType;
								// FindItem does not return the body even with AllProperties, so
								// the body is fetched per item with GetItem.
								calendarItem.Body = this.GetMeetingBody(serviceBinding, calendarItem);

								calendarItems.Add(calendarItem);
							}
						}
					}
				}
				else {
					throw new Exception(findItemResponse.MessageText);
				}
			}

			return calendarItems;
		}

		/// <summary>
		/// Retrieve the body of a meeting
		/// </summary>
		/// <param name="binding">binding</param>
		/// <param name="meeting">Meeting request</param>
		/// <returns>Body of meeting request</returns>
		private BodyType GetMeetingBody(ExchangeServiceBinding binding, CalendarItemType meeting) {
			// prepare the request
			GetItemType iRequest = new GetItemType();

			iRequest.ItemShape = new ItemResponseShapeType();
			iRequest.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

			// assign the query constraints
			iRequest.ItemIds = new BaseItemIdType[1];
			iRequest.ItemIds[0] = meeting.ItemId;

			// submit the request

			CalendarItemType calendarItemRequested = null;

			// Only the first response message is read, and a failure at any step returns null
			// instead of throwing.
			ItemInfoResponseMessageType getItemResponseTemp
				= binding.GetItem(iRequest).ResponseMessages.Items[0] as ItemInfoResponseMessageType;

			if (getItemResponseTemp != null) {
				if (getItemResponseTemp.ResponseClass == ResponseClassType.Success) {
					// ensure we have the body
					if ((getItemResponseTemp.Items.Items != null) &&
						(getItemResponseTemp.Items.Items.Length != 0)) {
						// update mail id to the latest saved in the mail box
						calendarItemRequested = (CalendarItemType)getItemResponseTemp.Items.Items[0];

						if (calendarItemRequested.Body != null) {
							return calendarItemRequested.Body;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Get additional properties for calendar items
		/// </summary>
		/// <param name="binding">binding</param>
		/// <param name="itemIDs">collection of IDs to retrieve additional properties for</param>
		/// <returns>collection of modified calendar items</returns>
		private List<CalendarItemType> GetAdditionalCalendarItemProperties(ExchangeServiceBinding binding, List<ItemIdType> itemIDs) {
			// prepare the request
			GetItemType iRequest = new GetItemType();

			iRequest.ItemShape = new ItemResponseShapeType();
			iRequest.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

			// assign the query constraints
			iRequest.ItemIds = itemIDs.ToArray();

			List<CalendarItemType> calendarItemCollection = new List<CalendarItemType>();

			// submit the request
			foreach (ResponseMessageType responseMessage in binding.GetItem(iRequest).ResponseMessages.Items) {
				ItemInfoResponseMessageType getItemResponse = responseMessage as ItemInfoResponseMessageType;

				foreach (ItemType itemResponse in (getItemResponse.Items.Items)) {
					CalendarItemType calendarItemRequested = itemResponse as CalendarItemType;
					calendarItemCollection.Add(calendarItemRequested);
				}
			}

			return calendarItemCollection;
		}

		/// <summary>
		/// Establish calendar subscription for specified user
		/// </summary>
		/// <param name="serviceBinding">binding to communicate with</param>
		/// <param name="subscriptionId">subscriptionId for the subscription</param>
		/// <param name="subWatermark">watermark for the subscription</param>
		private void EstablishCalendarSubscription(ExchangeServiceBinding serviceBinding, int timeOut, out string subscriptionId, out string subWatermark, string eMailAddress) {
			// An address that fails Statics.IsEmail creates no subscription and hands back an
			// empty id and watermark. The caller still adds them to its subscription list.
			if (Statics.IsEmail(eMailAddress)) {
				ExchangeImpersonationType smtpImpersonation = new ExchangeImpersonationType();
				ConnectingSIDType connectingType = new ConnectingSIDType();
				connectingType.PrimarySmtpAddress = eMailAddress;
				smtpImpersonation.ConnectingSID = connectingType;
				serviceBinding.ExchangeImpersonation = smtpImpersonation;

				BaseFolderIdType[] folder = new BaseFolderIdType[1];
				DistinguishedFolderIdType calendarDistinguishedFolder = new DistinguishedFolderIdType();
				calendarDistinguishedFolder.Id = DistinguishedFolderIdNameType.calendar;
				folder[0] = calendarDistinguishedFolder;

				// These three kinds are the ones GetSubscriptionEvents counts as a change.
				NotificationEventTypeType[] eventType = new NotificationEventTypeType[3];
				eventType[0] = NotificationEventTypeType.CreatedEvent;
				eventType[1] = NotificationEventTypeType.ModifiedEvent;
				eventType[2] = NotificationEventTypeType.DeletedEvent;

				EstablishPullSubscription(serviceBinding, folder, eventType, timeOut, out subscriptionId, out subWatermark);
			}
			else {
				subscriptionId = "";
				subWatermark = "";
			}
		}

		/// <summary>
		/// Establish pull subscription for specified folder and notification types
		/// </summary>
		/// <param name="serviceBinding">Web service binding for connecting to exchange server</param>
		/// <param name="folders">Collection of folders to subscribe to</param>
		/// <param name="eventTypes">Notification types to receive events for</param>
		/// <param name="subscriptionId">subscription Id generated for this pull subscription</param>
		/// <param name="timeOut">time to time out this pull subscription</param>
		/// <returns>true when subscription is successfully created</returns>
		private void EstablishPullSubscription(ExchangeServiceBinding serviceBinding, BaseFolderIdType[] folders, NotificationEventTypeType[] eventTypes, int timeOut, out string subscriptionId, out string subscriptionWatermark) {
			subscriptionId = "";
			subscriptionWatermark = "";

			SubscribeType subscribeRequest = new SubscribeType();
			PullSubscriptionRequestType pullSubscription = new PullSubscriptionRequestType();

			pullSubscription.FolderIds = folders;
			pullSubscription.EventTypes = eventTypes;
			// The pull subscription timeout is given in minutes.
			pullSubscription.Timeout = 1000;

			subscribeRequest.Item = pullSubscription;

			SubscribeResponseType subscribeResponse = serviceBinding.Subscribe(subscribeRequest);
			// One subscription is requested, so only the first response message is checked.
			if (subscribeResponse.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success) {
				SubscribeResponseMessageType subscriptionResponse = subscribeResponse.ResponseMessages.Items[0] as SubscribeResponseMessageType;
				subscriptionId = subscriptionResponse.SubscriptionId;
				subscriptionWatermark = subscriptionResponse.Watermark;
			}
			else {
				throw new Exception(subscribeResponse.ResponseMessages.Items[0].ToString() + " EWSWrap.EstablishPullSubscription"); // Unable to create subscription
			}
		}

		/// <summary>
		/// Cancel subscription
		/// </summary>
		/// <param name="serviceBinding">Web service binding for connecting to exchange server</param>
		/// <param name="subscriptionId">subscription id to be cancelled</param>
		private void CancelSubscription(ExchangeServiceBinding serviceBinding, string subscriptionId) {
			// This sets no impersonation of its own, so the unsubscribe runs as whichever mailbox
			// was impersonated last on the binding.
			try {
				UnsubscribeType unsubscribeRequest = new UnsubscribeType();
				unsubscribeRequest.SubscriptionId = subscriptionId;

				UnsubscribeResponseType unsubscribeResponse = serviceBinding.Unsubscribe(unsubscribeRequest);
				if (unsubscribeResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success) {
					throw new Exception(unsubscribeResponse.ResponseMessages.Items[0].ToString() + " DataSync.CancelSubscription");
				}
			}
			catch (Exception ex) {
				throw new Exception("Error cancelling subscription. Error message: " + ex);
			}
		}

		/// <summary>
		/// Check if any changes are available for subscription specified
		/// </summary>
		/// <param name="serviceBinding">Web service binding for connecting to exchange server</param>
		/// <param name="subscriptionId">the subscription id for which events are being looked for</param>
		/// <param name="subscriptionWatermark">watermark to be used to look for events</param>
		/// <returns>true if there are changes, false if none was found</returns>
		public bool GetSubscriptionEvents(ExchangeServiceBinding serviceBinding, string subscriptionId, ref string subscriptionWatermark, vCard vCard) {
			bool fFoundChange = false;
			try {
				//check for events in the users mailbox
				string tmpPrincipalName = vCard.Emails.Item(0).EmailAddress; //primary email address

				// Impersonation is set again here because the shared binding may still carry
				// another user's mailbox from an earlier call.
				ExchangeImpersonationType smtpImpersonation = new ExchangeImpersonationType();
				ConnectingSIDType connectingType = new ConnectingSIDType();
				connectingType.PrimarySmtpAddress = tmpPrincipalName;
				smtpImpersonation.ConnectingSID = connectingType;
				serviceBinding.ExchangeImpersonation = smtpImpersonation;

				GetEventsType getEventsRequest = new GetEventsType();
				getEventsRequest.SubscriptionId = subscriptionId;
				getEventsRequest.Watermark = subscriptionWatermark;

				GetEventsResponseType getEventsResponse = serviceBinding.GetEvents(getEventsRequest);

				if (getEventsResponse.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success) {
					GetEventsResponseMessageType getEventsResponseMessage = getEventsResponse.ResponseMessages.Items[0] as GetEventsResponseMessageType;

					// The watermark moves on for every notification, not only for changes. After
					// the loop it holds the last one received, and through the ref parameter the
					// next poll carries on from there. A batch holding only other event kinds
					// still advances the watermark but returns false.
					for (int i = 0; i < getEventsResponseMessage.Notification.ItemsElementName.Length; ++i) {
						subscriptionWatermark = getEventsResponseMessage.Notification.Items[i].Watermark;

						if (getEventsResponseMessage.Notification.ItemsElementName[i] == ItemsChoiceType.CreatedEvent ||
							getEventsResponseMessage.Notification.ItemsElementName[i] == ItemsChoiceType.ModifiedEvent ||
							getEventsResponseMessage.Notification.ItemsElementName[i] == ItemsChoiceType.DeletedEvent) {
							fFoundChange = true;
						}
					}
				}
				else {
					throw new Exception("Error occured during fetching of subscription events " + getEventsResponse.ResponseMessages.Items[0].MessageText);
				}
			}
			catch (Exception ex) {
				throw new Exception("Error getting subscription events. Error message: " + ex);
			}
			return fFoundChange;
		}

		/// <summary>
		/// Convert calendarItemType to VEvent for Http transfer
		/// </summary>
		/// <param name="calendarItemType">the calendar item type to be converted.</param>
		/// <returns>The converted vEvent object</returns>		
		private VEvent ConvertCalendarItemTypeToVEvent(CalendarItemType calendarItemType) {
			try {
				JalriZo.iCalendar.Properties.PropertyCollection properties = new JalriZo.iCalendar.Properties.PropertyCollection();

				VEvent vEvent = new VEvent(properties);
				int tempSens = 0;

				String strSubject = "";
				String strBody = "";
				strSubject = calendarItemType.Subject;

				Location locationProp = new Location(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.Location);
				properties.Add(locationProp);

				if (calendarItemType.RequiredAttendees != null) {
					foreach (AttendeeType attendeeTypeInstance in calendarItemType.RequiredAttendees) {
						if (attendeeTypeInstance.Mailbox != null) {
							if (Statics.IsEmail(attendeeTypeInstance.Mailbox.EmailAddress)) {
								// Only required attendees whose address passes Statics.IsEmail are
								// exported, each as a mailto: value.
								vEvent.Attendees.Add(new Attendee(new JalriZo.iCalendar.ParameterCollection(), String.Format("mailto:{0}", attendeeTypeInstance.Mailbox.EmailAddress)));
							}
						}
					}
				}

				if (calendarItemType.Organizer != null) {
					string organiserMailbox = calendarItemType.Organizer.Item.EmailAddress;
					if (Statics.IsEmail(organiserMailbox)) {
						string organizerString = String.Format("mailto:{0}", organiserMailbox);
						properties.Add(new JalriZo.iCalendar.Properties.Organizer(new JalriZo.iCalendar.ParameterCollection(), organizerString));
					}
				}

				// High maps to Priority.Hign, Low to Priority.Low, and every other importance,
				// Normal included, to Priority.Medium.
				Priority priorityProperty = new Priority(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.Importance == ImportanceChoicesType.High ? Priority.Hign : calendarItemType.Importance == ImportanceChoicesType.Low ? Priority.Low : Priority.Medium);
				properties.Add(priorityProperty);

				// A missing body or body value becomes an empty description rather than null.
				if (calendarItemType.Body == null)
					strBody = "";
				else if (calendarItemType.Body.Value == null)
					strBody = "";
				else
					strBody = Statics.HtmlToTextWithNewLineTrim(calendarItemType.Body.Value);

				JalriZo.iCalendar.Properties.DateTimeStart dtStart = new JalriZo.iCalendar.Properties.DateTimeStart(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.Start);
				JalriZo.iCalendar.Properties.DateTimeEnd dtEnd = new JalriZo.iCalendar.Properties.DateTimeEnd(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.End);
				JalriZo.iCalendar.Properties.Created createdProp = new JalriZo.iCalendar.Properties.Created(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.DateTimeCreated);
				JalriZo.iCalendar.Properties.LastModified lastModProp = new JalriZo.iCalendar.Properties.LastModified(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.DateTimeCreated);
				properties.Add(dtStart);
				properties.Add(dtEnd);
				properties.Add(createdProp);
				properties.Add(lastModProp);

				bool isRecurring = calendarItemType.IsRecurring;
				properties.Add(new JalriZo.iCalendar.Properties.Sequence(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.AppointmentSequenceNumber));
				if (calendarItemType.ItemId != null) {
					properties.Add(new JalriZo.iCalendar.Properties.UniqueIdentifier(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.ItemId.Id.ToString()));
				}

				// The enum name is upper-cased, so Tentative becomes TENTATIVE and Busy becomes
				// BUSY. The transparency test below depends on these exact spellings, while the
				// Status property gets the name unchanged.
				String strBusyStatus = calendarItemType.LegacyFreeBusyStatus.ToString().ToUpper();
				properties.Add(new JalriZo.iCalendar.Properties.NonstandardProperty("X-CARROT-BUSYSTATUS", strBusyStatus));
				// Free and tentative time is marked TRANSPARENT, and every other status is OPAQUE.
				JalriZo.iCalendar.Properties.TimeTransparency ttProp = new JalriZo.iCalendar.Properties.TimeTransparency(new JalriZo.iCalendar.ParameterCollection(), (strBusyStatus == "FREE" || strBusyStatus == "TENTATIVE") ? "TRANSPARENT" : "OPAQUE");

				properties.Add(ttProp);

				properties.Add(new JalriZo.iCalendar.Properties.Status(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.LegacyFreeBusyStatus.ToString()));

				tempSens = (int)calendarItemType.Sensitivity;
				// Normal, Personal, Private, Confidential (0-3): PUBLIC, PRIVATE, PRIVATE, CONFIDENTIAL
				properties.Add(new JalriZo.iCalendar.Properties.Classification(new JalriZo.iCalendar.ParameterCollection(), EnumEx.GetValues(typeof(Exchange.ExchangeSensitivityValues))[(tempSens + 1) / 2].ToString()));

				if (isRecurring) {
					// A recurring item gets a RECURRENCE-ID equal to its own start.
					properties.Add(new JalriZo.iCalendar.Properties.RecurrenceIdentifier(new JalriZo.iCalendar.ParameterCollection(), calendarItemType.Start));
				}

				// Subject and body are exported only for Normal sensitivity (0). Personal, Private
				// and Confidential items carry times, status and attendees but no summary or
				// description.
				if (tempSens == 0) {
					JalriZo.iCalendar.Properties.Summary summaryProp = new JalriZo.iCalendar.Properties.Summary(new JalriZo.iCalendar.ParameterCollection(), strSubject);
					JalriZo.iCalendar.Properties.Description descriptProp = new JalriZo.iCalendar.Properties.Description(new JalriZo.iCalendar.ParameterCollection(), strBody);
					properties.Add(summaryProp);
					properties.Add(descriptProp);
				}

				return vEvent;
			}
			catch (Exception ex) {
				throw new Exception("Failed to convert CalendarItemType data to VEvent!", ex);
			}
		}



		/// <summary>
		/// Format the input date time by adding an hour or two based on whether BST applies
		/// </summary>
		/// <param name="datetime">The date time to convert</param>
		/// <returns>The formatted date time</returns>
		private DateTime FormatTimeForTimezone(DateTime datetime) {
			// Two hours are added from the day after the last Saturday in March through the last
			// Saturday in October, and one hour for the rest of the year. For a year with no
			// entry, FindLastSaturdayOfMonth returns the input date, which is never later than
			// itself. March then always adds one hour and October always adds two.
			if (datetime.Month >= 3 && datetime.Month <= 10) {
				if (datetime.Month == 3) {
					if (datetime.Date > FindLastSaturdayOfMonth(datetime).Date) {
						return datetime.AddHours(2);
					}
					else {
						return datetime.AddHours(1);
					}
				}
				else if (datetime.Month == 10) {
					if (datetime.Date > FindLastSaturdayOfMonth(datetime).Date) {
						return datetime.AddHours(1);
					}
					else {
						return datetime.AddHours(2);
					}
				}
				else {
					return datetime.AddHours(2);
				}
			}
			else {
				return datetime.AddHours(1);
			}
		}

		/// <summary>
		/// Get the last modified time for an item
		/// </summary>
		/// <param name="itemID">The aforementioned item ID</param>
		/// <returns>The last modified time</returns>
		private DateTime GetLastModifiedTime(String itemID) {
			// The default DateTime is returned when the request fails or the property value cannot
			// be parsed.
			DateTime lastModifiedTime = new DateTime();
			PathToExtendedFieldType[] getModifTimeProp = new PathToExtendedFieldType[1];
			getModifTimeProp[0] = new PathToExtendedFieldType();
			getModifTimeProp[0].PropertyTag = "0x3008";
			getModifTimeProp[0].PropertyType = MapiPropertyTypeType.SystemTime;

			// item properties
			ItemResponseShapeType itemProperties = new ItemResponseShapeType();
			// IdOnly plus the single extended property keeps the response down to the id and that
			// one value.
			itemProperties.BaseShape = DefaultShapeNamesType.IdOnly;
			itemProperties.AdditionalProperties = getModifTimeProp;

			ItemIdType[] itemIDs = new ItemIdType[1];
			itemIDs[0] = new ItemIdType();
			itemIDs[0].Id = itemID;

			GetItemType call = new GetItemType
			{
				ItemShape = itemProperties,
				ItemIds = itemIDs,
			};

			// dispatch the request
			GetItemResponseType response = this._serviceBinding.GetItem(call);
			ItemType items = null;
			if (response.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success) {
				items = (((ItemInfoResponseMessageType)response.ResponseMessages.Items[0])).Items.Items[0];
			}
			if (items != null) {
				DateTime.TryParse(items.ExtendedProperty[0].Item.ToString(), out lastModifiedTime);
			}

			return lastModifiedTime;
		}

		/// <summary>
		/// Get users Principal Name for a specific user
		/// </summary>
		/// <param name="VCard">the user</param>
		/// <returns>string</returns>
		private String GetPrincipalName(vCard VCard) {
			return VCard.UniqueIdentifier;
		}

		/// <summary>
		/// Find the last Saturday of the month
		/// </summary>
		/// <param name="currentDate">Current date for which last Saturday of Month should be found.</param>
		/// <returns>The date of the last Saturday of a month.</returns>
		private DateTime FindLastSaturdayOfMonth(DateTime currentDate) {

			// Has to be hard baked in, too difficult to work these dates out programmatically.
			if (currentDate.Year == 2008) {
				// Only years in this table, and only months 3 and 10, get a fixed day; any other
				// input is returned as given. The caller only asks about months 3 and 10.
				if (currentDate.Month == 3) {
					return new DateTime(currentDate.Year, currentDate.Month, 29); //BST
				}
				else if (currentDate.Month == 10) {
					return new DateTime(currentDate.Year, currentDate.Month, 25);
				}
				else
					return currentDate;
			}
			else if (currentDate.Year == 2009) {
				if (currentDate.Month == 3) {
					return new DateTime(currentDate.Year, currentDate.Month, 28); //BST
				}
				else if (currentDate.Month == 10) {
					return new DateTime(currentDate.Year, currentDate.Month, 24);
				}
				else
					return currentDate;
			}
			else if (currentDate.Year == 2010) {
				if (currentDate.Month == 3) {
					return new DateTime(currentDate.Year, currentDate.Month, 27); //BST
				}
				else if (currentDate.Month == 10) {
					return new DateTime(currentDate.Year, currentDate.Month, 30);
				}
				else
					return currentDate;
			}
			else
				return currentDate;
		}

		#endregion
	}
}
