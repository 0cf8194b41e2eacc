/*
 * Sends Exchange-style SUBSCRIBE, UNSUBSCRIBE and POLL requests over HTTP and records the outcome
 * in static fields. The three public methods map their arguments onto Action, which builds
 * credentials, sets method-specific headers, sends an empty body and reads the response text.
 * Action stores the last request, response body, subscription id and interpreted result in shared
 * static fields, so concurrent callers overwrite each other's values and callers read them right
 * after the call.
 */
using System;
using System.Text;
using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.Net;

using System.Xml.XPath;
using System.Net.Security;

namespace Zaldatec.Catalog.WebDAV
{
	public class WebDavAccessor
	{

		/// <summary>
		/// Shared by all calls; holds the request of the most recent Action.
		/// </summary>
		public static HttpWebRequest Request;
		public static string LastResponseXML;
		public static string LastSubscriptionID;
		public static bool LastInterpretedResult;
		public static int LastPollResult;
        private WebDavAccessor()
		{ 
			// this class only has STATIC functions
		}

		/// <summary>
		/// Each notify type selects a Notification-type header value; AnyChanges and
		/// HierarchicalObject both send "Update".
		/// </summary>
		public static string Subscribe(string Uri, SubscriptionNotifyType NotifyType, string SubscriptionID, Credential cred)
		{
			string notificationtype = "";
			string methodType = "SUBSCRIBE";
			switch (NotifyType)
			{
				case SubscriptionNotifyType.NewMailOnly:
					notificationtype = "pragma/<http://schemas.microsoft.com/exchange/newmail>";
					break;
				case SubscriptionNotifyType.AnyDeletions:
					notificationtype = "Delete";
					break;
				case SubscriptionNotifyType.AnyChanges:
				case SubscriptionNotifyType.HierarchicalObject:
					notificationtype = "Update";
					break;
				case SubscriptionNotifyType.AnyChangeExceptProperties:
					notificationtype = "Update/newmember";
					break;
			}
			return Action(Uri, methodType, notificationtype, SubscriptionID, cred);
		}

		public static string Unsubscribe(string Uri, string subscriptionID, Credential cred)
		{
			string methodType = "UNSUBSCRIBE";
			return Action(Uri, methodType, "", subscriptionID, cred);
		}

		public static string Poll(string Uri, string subscriptionID, Credential cred)
		{
			string methodType = "POLL";
			return Action(Uri, methodType, "", subscriptionID, cred);
		}

		private static string Action(string Uri, string Method, string NotificationType, string SubscriptionID, Credential credential)
		{
			string Result = "";
			Request = null;

			byte[] body = null;
			WebResponse Response = null;

			try
			{
				CredentialCache myCache = new CredentialCache();
				string[] credentials = (credential.Username ?? "").Split(new char[] { '\\' }, 2);
				if (credentials.Length == 2)
				{
					myCache.Add(new Uri(Uri),
						credential.AuthenticationType.ToString(),
						new NetworkCredential(credentials[1], credential.Password, credentials[0]));
				}
				else
				{
					myCache.Add(new Uri(Uri),
						credential.AuthenticationType.ToString(),
						new NetworkCredential(credentials[0], credential.Password, ""));
				}

				Request = (HttpWebRequest)System.Net.WebRequest.Create(Uri);
				// A null username uses the process's default credentials, leaving the built cache
				// unused.
				Request.Credentials = credential.Username == null ? CredentialCache.DefaultCredentials : myCache;

				switch (Method)
				{
					case ("UNSUBSCRIBE"):
						Request.Method = "UNSUBSCRIBE";
						Request.Headers.Add("subscription-id", SubscriptionID);
						break;

					case ("POLL"):
						Request.Method = "POLL";
						Request.Headers.Add("subscription-id", SubscriptionID);
						break;

					case ("SUBSCRIBE"):
						Request.Method = "SUBSCRIBE";
						// An id of "0" asks for a new subscription with type, lifetime and depth
						// headers; any other id is sent to renew that subscription.
						if (SubscriptionID != "0")
							Request.Headers.Add("Subscription-id", SubscriptionID);
						else
						{
							Request.Headers.Add("Notification-type", NotificationType);
							Request.Headers.Add("Subscription-lifetime", "3600");
							Request.Headers.Add("Depth", "1");
						}
						break;
					default:
						Statics.LogDebug("Warning: Case missed in Action method");
						Request.Method = Method;
						Request.Headers.Add("translate", "f");
						Request.ContentType = "text/xml";
						Request.Headers.Add("Overwrite", "t");
						break;
				}

				string strMethodString = "";
				// Every method sends an empty body, so ContentLength is 0.
				body = Encoding.UTF8.GetBytes(strMethodString);
				Request.ContentLength = body.Length;
				Stream certRequestStream;
				certRequestStream = Request.GetRequestStream();
				certRequestStream.Write(body, 0, body.Length);
				certRequestStream.Close();
			}
			catch (Exception e)
			{
				Statics.LogDebug("Exiting Action with an EXCEPTION when handling stream: " + e.Message);
				throw;
			}
			try
			{

				Response = Request.GetResponse();

				if (Response.ContentLength == 0)
					LastInterpretedResult = false;
				try
				{
					// A missing or unreadable Subscription-ID header is stored as "0", the same
					// value that requests a new subscription.
					LastSubscriptionID = Response.Headers.Get("Subscription-ID");
					if (LastSubscriptionID == null)
						LastSubscriptionID = "0";
				}
				catch
				{
					LastSubscriptionID = "0";

				}

				Stream stream = Response.GetResponseStream();
				Encoding encode = Encoding.GetEncoding("utf-8");
				StreamReader streamReader = new StreamReader(stream, encode);
				Result = streamReader.ReadToEnd();
				// Status phrases are matched with IndexOf greater than 0, so text at the very
				// start of the body does not count; a 412 marks the id as "-1".
				if (Result.IndexOf("412 Precondition Failed") > 0)
					LastSubscriptionID = "-1";
				// A body containing "200 OK" counts as a change notification; otherwise "No
				// Content" maps to NoFolder and anything else to NotifyFalse.
				if (Result.IndexOf("200 OK") > 0)
				{
					LastInterpretedResult = true;
					LastPollResult = (int)LastPollEnum.NotifyTrue;
				}
				else
				{
					if (Result.IndexOf("No Content") > 0)
						LastPollResult = (int)LastPollEnum.NoFolder;
					else
						LastPollResult = (int)LastPollEnum.NotifyFalse;
					LastInterpretedResult = false;
				}


			}
			catch (Exception ex)
			{
				if (Response != null)
					Response.Close();
				// A server 500 is rethrown as an ApplicationException with a fixed message; other
				// failures are logged and rethrown unchanged.
				if ((ex as WebException)?.Response is HttpWebResponse error && error.StatusCode == HttpStatusCode.InternalServerError)
					throw new ApplicationException("An internal server error occured, unable to complete request.");
				Statics.LogDebug("Warning: Exiting Action with an exception: " + ex.Message);
				throw;
			}

			// free up connection (not done in .Net 1.1)
			Response.Close();

			// Kept in a static field as well as returned, so it reflects only the latest call.
			LastResponseXML = Result;
			return Result;
		}

		#region Enums (NotifyType, NotifyResult)
		public enum SubscriptionNotifyType
		{
			NewMailOnly = 1,
			AnyDeletions = 2,
			AnyChanges = 3,
			AnyChangeExceptProperties = 4,
			HierarchicalObject = 5
		}

		/// <summary>
		/// Values stored as ints in LastPollResult.
		/// </summary>
		public enum LastPollEnum
		{
			NotifyTrue = 1,
			NotifyFalse = 2,
			NoFolder = 3
		}
        #endregion
    }
}
