/*
 * Wraps the catalog REST API over RestSharp. A fresh client is built for each call against the
 * configured base URL, or against an auth URL. Each catalog request carries a bearer token, and
 * responses pass two checks in turn: transport status, then the Code in the JSON envelope.
 * Authenticate keeps the access and refresh tokens in ApplicationCache under a profile key, so
 * later calls reuse or renew them instead of logging in again. The single-appointment methods wrap
 * their item in a one-element array, and all appointment changes share one POST path that differs
 * only in its last segment.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using log4net;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using RestSharp;

	internal class CatalogApiClient : ICatalogApiClient
	{
		#region Fields

		private readonly string apiUrl;
		private readonly string userAgentHeader;
		private readonly ILog log = LogManager.GetLogger(typeof(CatalogApiClient));

		#endregion

		#region Constructors

		public CatalogApiClient(string apiUrl)
		{
			if (string.IsNullOrEmpty(apiUrl))
			{
				throw new ArgumentException("API URL must not be empty");
			}

			this.apiUrl = apiUrl;
			this.userAgentHeader = "OnPremCatalogSync/" + typeof(CatalogApiClient).Assembly.GetName().Version.Major + "." 
                                                        + typeof(CatalogApiClient).Assembly.GetName().Version.Minor + "." 
                                                        + typeof(CatalogApiClient).Assembly.GetName().Version.Build;
		}
		#endregion
		#region Methods

		/// <summary>
		/// Derives the token endpoint by replacing "LogIn" in the login URL with "GetAccessToken";
		/// the replace is case-sensitive, and without a match authUrl is used as is. The refresh
		/// token is posted as a JSON string, and the response body is read back as a JSON string.
		/// </summary>
		public string RenewAccessToken(string refreshToken, string authUrl)
		{
			var myAuthUrl = authUrl.Replace("LogIn", "GetAccessToken");
			var client = this.CreateClient(myAuthUrl);

			var request = new RestSharp.RestRequest();
			request.RequestFormat = RestSharp.DataFormat.Json;
			request.Method = RestSharp.Method.POST;
			request.AddBody(refreshToken);

			var response = client.Execute(request);
			this.ValidateResponse(response);
			// ValidateResponse only throws on transport errors and on 400, so any other
			// unsuccessful status is caught here.
			if (!response.IsSuccessful)
			{
				throw new RestApiConnectorException("renewing the access token failed: " + response.Content);
			}

			return JsonConvert.DeserializeObject<string>(response.Content);
		}
		
		/// <summary>
		/// Tries three steps in order. A cached, unexpired access token is returned first.
		/// Otherwise an unexpired cached refresh token is exchanged for a new access token. Only
		/// when neither applies, or nothing is cached, are the credentials posted to authUrl.
		/// Single throws if the cached list does not hold exactly one token of the requested type.
		/// </summary>
		public string Authenticate(string customerKey, string username, string password, string authUrl, string profileFileName)
		{
			try
			{
				if (ApplicationCache.Instance.TryGetItem<List<Token>>(profileFileName, out List<Token> cachedTokenList))
				{
					var cachedAccessTokenItem = cachedTokenList.Single(token => token.Type == TokenTypes.Access);
					if (!cachedAccessTokenItem.IsExpired)
					{
						// Only this path strips double quotes; renewed and newly issued tokens are
						// returned as stored.
						return cachedAccessTokenItem.Value.Replace("\"","");
					}

					var cachedRefreshTokenItem = cachedTokenList.Single(token => token.Type == TokenTypes.Refresh);
					if (!cachedRefreshTokenItem.IsExpired)
					{
						var newAccessToken = this.RenewAccessToken(cachedRefreshTokenItem.Value, authUrl);
						var cachedAccessToken = cachedTokenList.Single(token => token.Type == TokenTypes.Access);
						// Updates the cached Token object in place, then stores a new list holding
						// both tokens under the same profile key.
						cachedAccessToken.Value = newAccessToken;
						var tokenList = new List<Token> {cachedAccessToken, cachedRefreshTokenItem};
						ApplicationCache.Instance.SetItem(profileFileName, tokenList);
						return cachedAccessToken.Value;
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			
			var client = this.CreateClient(authUrl);

			// Indexing [1] relies on the User-Agent containing a '/', which the constructor always
			// includes.
			var userAgentSplit = client.UserAgent.Split('/');

			var requestData = new AuthRequestData {
				UserName = username,
				Password = password,
				CustomerKey = customerKey,
				ClientName = userAgentSplit[0],
				ClientVersion = userAgentSplit[1]
			};

			var request = new RestSharp.RestRequest();
			request.RequestFormat = RestSharp.DataFormat.Json;
			request.Method = RestSharp.Method.POST;
			request.AddBody(requestData);

			var response = client.Execute<ResponseData<string>>(request);
			this.ValidateResponse(response);

			if (string.IsNullOrEmpty(response.Content))
			{
				throw new RestApiConnectorException("authentication failed: Content = " + response.Content);
			}

			// The body must be a JSON object with both accessToken and refreshToken. If either is
			// missing, a RestApiConnectorException is thrown carrying the raw body.
			var result = (JObject)JsonConvert.DeserializeObject(response.Content);
			if (result == null || !result.TryGetValue("accessToken", out JToken accessToken))
			{
				throw new RestApiConnectorException("authentication failed: " + response.Content);
			}
			
			if (result == null || !result.TryGetValue("refreshToken", out JToken refreshToken))
			{
				throw new RestApiConnectorException("authentication failed: " + response.Content);
			}

			// Caching both tokens under profileFileName lets the next Authenticate call with the
			// same key skip this login.
			var tokens = new List<Token>
			{
				new Token(accessToken.ToString(),TokenTypes.Access), 
				new Token(refreshToken.ToString(),TokenTypes.Refresh)
			};
			ApplicationCache.Instance.SetItem(profileFileName, tokens);

			return accessToken.ToString();
		}
		
		
		public AccessTokenInformationResponseData GetAccessTokenInformation(string accessToken)
		{
			if (string.IsNullOrEmpty(accessToken))
			{
				throw new ArgumentException("accessToken must not be empty");
			}

			// Unlike CreateRequest, this sets User-Agent explicitly and passes a prefix to
			// ValidateResponseData, giving messages such as "Failed to get access token
			// information: (Invalid token)".
			var request = new RestRequest("/accesstokeninformation");
			request.AddHeader("User-Agent", this.userAgentHeader);
			request.AddHeader("Authorization", string.Format("Bearer {0}", accessToken));
			request.RequestFormat = RestSharp.DataFormat.Json;

			var client = this.CreateClient();
			var response = client.Execute<ResponseData<AccessTokenInformationResponseData>>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data, "Failed to get access token information: ");

			return response.Data.Result;
		}

		/// <summary>
		/// Only jobId is checked for emptiness; customerKey and accessToken pass through unchecked.
		/// </summary>
		public JobStatusResponseData GetJobStatus(string jobId, string customerKey, string accessToken)
		{
			if (string.IsNullOrEmpty(jobId))
			{
                    throw new ArgumentException();
			}
			var request = this.CreateRequest("/{CustomerKey}/catalog/jobs/{JobId}/status", accessToken);
			request.AddUrlSegment("CustomerKey", customerKey);
			request.AddUrlSegment("JobId", jobId);

			var client = this.CreateClient();
			var response = client.Execute<ResponseData<JobStatusResponseData>>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data);

			return response.Data.Result;
		}

		/// <summary>
		/// Sends the CSV text as a UTF-8 file part named contacts.csv, with replace written as
		/// "True" or "False". A successful envelope with an empty Result still counts as a failure.
		/// </summary>
		public string UploadContacts(string data, bool replace, string customerKey, string accessToken)
		{
			var request = this.CreateRequest("/{CustomerKey}/catalog/contacts/upload", accessToken);
			request.AddUrlSegment("CustomerKey", customerKey);
			request.AddQueryParameter("replace", replace.ToString());
			request.Method = RestSharp.Method.POST;
			AttachFile(request, "contacts.csv", data);

			var client = this.CreateClient();
			var response = client.Execute<ResponseData<string>>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data);

			if (string.IsNullOrEmpty(response.Data.Result))
			{
				throw new RestApiConnectorException("Failed to upload contacts: " + response.Data.Message);
			}

			return response.Data.Result;
		}

		/// <summary>
		/// Follows the same flow as UploadContacts, differing only in the calendars path and file
		/// name.
		/// </summary>
		public string UploadCalendars(string data, bool replace, string customerKey, string accessToken)
		{
			var request = this.CreateRequest("/{CustomerKey}/catalog/calendars/upload", accessToken);
			request.AddUrlSegment("CustomerKey", customerKey);
			request.AddQueryParameter("replace", replace.ToString());
			request.Method = RestSharp.Method.POST;
			CatalogApiClient.AttachFile(request, "calendars.csv", data);

			var client = this.CreateClient();
			var response = client.Execute<ResponseData<string>>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data);

			if (string.IsNullOrEmpty(response.Data.Result))
			{
				throw new RestApiConnectorException("Failed to upload calendars: " + response.Data.Message);
			}

			return response.Data.Result;
		}

		public void AddAppointments(Appointment[] appointments, string customerKey, string accessToken)
		{
			this.ChangeAppointments(appointments, customerKey, accessToken, "add");
		}

		public void UpdateAppointments(Appointment[] appointments, string customerKey, string accessToken)
		{
			this.ChangeAppointments(appointments, customerKey, accessToken, "update");
		}

		public void DeleteAppointments(Appointment[] appointments, string customerKey, string accessToken)
		{
			this.ChangeAppointments(appointments, customerKey, accessToken, "delete");
		}

		public void AddAppointment(Appointment appointment, string customerKey, string accessToken)
		{
			this.AddAppointments(new Appointment[] { appointment }, customerKey, accessToken);
		}

		public void UpdateAppointment(Appointment appointment, string customerKey, string accessToken)
		{
			this.UpdateAppointments(new Appointment[] { appointment }, customerKey, accessToken);
		}

		public void DeleteAppointment(Appointment appointment, string customerKey, string accessToken)
		{
			this.DeleteAppointments(new Appointment[] { appointment }, customerKey, accessToken);
		}

		/// <summary>
		/// The method string becomes the last path segment, so "add" posts to
		/// /{CustomerKey}/catalog/calendars/add. The doubled braces survive string.Format as the
		/// literal {CustomerKey} placeholder that AddUrlSegment then fills. The customer key is
		/// sent both in the path and in the body.
		/// </summary>
		private void ChangeAppointments(Appointment[] appointments, string customerKey, string accessToken, string method)
		{
			var requestData = new AppointmentRequestData { CustomerKey = customerKey, Calendars = appointments };

			var request = this.CreateRequest(string.Format("/{{CustomerKey}}/catalog/calendars/{0}", method), accessToken);
			request.AddUrlSegment("CustomerKey", customerKey);
			request.Method = RestSharp.Method.POST;
			request.AddBody(requestData);

			var client = this.CreateClient();
			var response = client.Execute<ResponseData>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data);
		}

		public int GetTimezone(string customerKey, string accessToken)
		{
			var request = this.CreateRequest("/{CustomerKey}/catalog/timezone", accessToken);
			request.AddUrlSegment("CustomerKey", customerKey);

			var client = this.CreateClient();
			var response = client.Execute<ResponseData<int>>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data);

			return response.Data.Result;
		}

		public void UpdateTimezone(int offset, string customerKey, string accessToken)
		{
			var requestData = new TimezoneUpdateRequestData { CustomerKey = customerKey, Offset = offset };

			var request = this.CreateRequest("/{CustomerKey}/catalog/timezone/update", accessToken);
			request.AddUrlSegment("CustomerKey", customerKey);
			request.Method = RestSharp.Method.POST;
			request.AddBody(requestData);

			var client = this.CreateClient();
			var response = client.Execute<ResponseData>(request);
			this.ValidateResponse(response);
			this.ValidateResponseData(response.Data);
		}

		private static void AttachFile(RestSharp.IRestRequest request, string name, string data)
		{
			// Converts the text to UTF-8 bytes and attaches them as a file part, using name for
			// both the parameter and the file name.
			var bytes = Encoding.UTF8.GetBytes(data);
			request.AddFile(name, bytes, name);
		}

		private RestSharp.RestRequest CreateRequest(string resource, string accessToken)
		{
			var request = new RestSharp.RestRequest(resource);
			request.RequestFormat = RestSharp.DataFormat.Json;
			request.AddHeader("Authorization", string.Format("Bearer {0}", accessToken));

			return request;
		}

		/// <summary>
		/// An empty or null overrideApiUrl falls back to apiUrl. Only the auth calls pass an
		/// override.
		/// </summary>
		private RestSharp.IRestClient CreateClient(string overrideApiUrl = null)
		{
			return new RestSharp.RestClient(string.IsNullOrEmpty(overrideApiUrl) ? this.apiUrl : overrideApiUrl)
				{
					UserAgent = this.userAgentHeader
				};
		}

		/// <summary>
		/// Transport errors are rethrown unless their exception comes from Newtonsoft.Json. In that
		/// case the data failed to deserialize, and ValidateResponseData then reports the null
		/// Data. An error with no exception gets one built from ErrorMessage. Among HTTP statuses,
		/// only 400 is turned into an exception here.
		/// </summary>
		private void ValidateResponse(RestSharp.IRestResponse response)
		{
			if (response.ResponseStatus == RestSharp.ResponseStatus.Error
				&& (response.ErrorException == null || response.ErrorException.Source != "Newtonsoft.Json"))
			{
				if (response.ErrorException == null)
				{
					response.ErrorException = new RestApiConnectorException(response.ErrorMessage);
				}

				throw response.ErrorException;
			}

			if (response.StatusCode == HttpStatusCode.BadRequest)
			{
				throw new RestApiConnectorException(response.StatusDescription);
			}
		}

		/// <summary>
		/// Null data fails with "no data in response". Any nonzero Code fails with the server
		/// message, placed in parentheses after message when a prefix is given.
		/// </summary>
		private void ValidateResponseData(ResponseData data, string message = "")
		{
			if (data == null)
			{
				throw new RestApiConnectorException("no data in response");
			}

			if (data.Code != 0)
			{
				throw new RestApiConnectorException(!string.IsNullOrEmpty(message) ? message + "(" + data.Message + ")" : data.Message);
			}
		}

		#endregion
	}
}
