/*
 * Reads directory users, mailbox messages and calendar views from REST endpoints whose base URLs
 * come from the settings, and authenticates each call with a bearer token from a certificate-based
 * client assertion. Each public method builds a request path, passes it to one of two GetResponse
 * overloads, and, except Subscribe, deserializes the returned JSON into a model type. Each
 * GetResponse call requests a token for the resource URL it is given before sending the request.
 * The only shared state is the settings object supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Zaldatec.Catalog.HelperClasses;
using Zaldatec.Catalog.Providers.Model;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using RestSharp;

namespace Zaldatec.Catalog.Providers
{
    public class GraphService : IGraphService
    {
        /// <summary>
        /// These properties read the settings on every access, so they reflect the current values
        /// of the settings object rather than copies taken at construction.
        /// </summary>
        private string OfficeUrl => _settings.OfficeUrl;
        private string WinGraphUrl => _settings.GraphUrl;
        private const string GraphVersion = "api-version=1.6";
        private string WinLoginUrl => _settings.LoginUrl;
        private readonly ExchangeSyncSettings _settings;
        
        public GraphService(ExchangeSyncSettings settings)
        {
            _settings = settings;
        }

        
        public async Task<IEnumerable<AzureAdContact>> GetAllContactsAsync()
        {
            // With GraphUrl "G" and CompanyDomain "D" this yields "G/D/users?api-version=1.6";
            // only this request carries the version query.
            string requestString = $"{WinGraphUrl}/" + _settings.CompanyDomain + $"/users?{GraphVersion}";
            // The graph base URL is also the resource the token is requested for.
            return JsonConvert.DeserializeObject<AzureContactResponse>(GetResponse(requestString, WinGraphUrl)).AzureAdContacts;
        }

        public async Task<IEnumerable<AzureAdEmail>> GetAllUserMessages(string userId)
        {
            string requestString = $"{OfficeUrl}/api/v2.0/users/{userId}/messages";
            return JsonConvert.DeserializeObject<AzureAdEmailResponse>(GetResponse(requestString, OfficeUrl)).AzureAdEmails;
        }

        public AzureAdCalendarEventResponse GetUserCalendar(string userId, DateTime startDateTime, DateTime endDateTime)
        {
            // The "s" format writes dates as yyyy-MM-ddTHH:mm:ss with no offset, so the window is
            // sent as unqualified local values.
            string requestString = $"/api/v2.0/users/{userId}/calendarview?startDateTime={startDateTime:s}&endDateTime={endDateTime:s}";

            // The Prefer header asks for event times in the local machine's standard time zone
            // name.
            var headers = new Dictionary<string, string>
            {
                { "Prefer", "outlook.timezone=" + TimeZone.CurrentTimeZone.StandardName }
            };

            return JsonConvert.DeserializeObject<AzureAdCalendarEventResponse>(GetResponse(OfficeUrl, requestString, headers, OfficeUrl));
        }

        public AzureAdCalendarEventResponse GetUserCalendarDelta(string userId, DateTime startDateTime, DateTime endDateTime, string deltaToken)
        {
            // The delta token is appended as given, without URL escaping.
            string requestString = $"/api/v2.0/users/{userId}/calendarview?startDateTime={startDateTime:s}&endDateTime={endDateTime:s}&$deltaToken={deltaToken}";

            // The change-tracking preference takes the place of the time zone header used by
            // GetUserCalendar.
            var headers = new Dictionary<string, string>
            {
                { "Prefer", "odata.track-changes" }
            };

            return JsonConvert.DeserializeObject<AzureAdCalendarEventResponse>(GetResponse(OfficeUrl, requestString, headers, OfficeUrl));
        }

        public void Subscribe(string email)
        {
            string requestString = $"/api/v2.0/users/{email}/subscriptions";

            var headers = new Dictionary<string, string>();

            // The response is discarded.
            GetResponse(OfficeUrl, requestString, headers, OfficeUrl);
        }

        #region private

        private string GetCertAccessToken(string loginInstanceUrl)
        {
            // The authority is the login URL plus the company domain; passing false turns off
            // authority validation.
            AuthenticationContext authContext = new AuthenticationContext(WinLoginUrl + "/" + _settings.CompanyDomain + "/oauth2/authorize", false);

            // load cert .pfx from
            using (X509Certificate2 cert = new X509Certificate2(
                System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "cert", "dataSyncCert.pfx"),
                "CERTIFICATE_PASSWORD_PLACEHOLDER",
                X509KeyStorageFlags.MachineKeySet
                ))
            {
                // create JWT from cert
                IClientAssertionCertificate cac = new RsaClientAssertionCertificate(_settings.ApplicationId, cert);

                // Blocks on the asynchronous call until the token arrives; loginInstanceUrl is the
                // resource the token is scoped to.
                AuthenticationResult result = authContext.AcquireTokenAsync(loginInstanceUrl, cac).Result;

                return result.AccessToken;
            }
        }

        private string GetResponse(string requestString, string loginInstanceUrl)
        {
            // The whole URL serves as the client base, and the request adds no resource path.
            var restClient = new RestClient(requestString);
            string accessToken = GetCertAccessToken(loginInstanceUrl);

            RestRequest request = new RestRequest();
            request.AddHeader("Authorization", "Bearer " + accessToken);

            IRestResponse response = restClient.Execute(request);
            return response.Content;
        }

        private string GetResponse(string baseUrl, string requestString, Dictionary<string, string> headers, string loginInstanceUrl)
        {
            string accessToken = GetCertAccessToken(loginInstanceUrl);

            var restClient = new RestClient(baseUrl);
            var request = new RestRequest(requestString);
            request.AddHeader("Authorization", "Bearer " + accessToken);

            // Caller headers are added after Authorization; an empty dictionary adds nothing.
            foreach (KeyValuePair<string, string> kvp in headers)
            {
                request.AddHeader(kvp.Key, kvp.Value);
            }

            IRestResponse resp = null;

            try
            {
                // Any exception leaves resp null, so the method returns null instead of throwing.
                resp = restClient.ExecuteAsGet(request, "GET");
            }
            catch (Exception)
            {
            }

            if (resp == null)
            {
                return null;
            }

            // The body is returned whatever the HTTP status code, so error bodies reach the
            // deserializer too.
            return resp.Content;
        }

        #endregion
    }
}
