/*
 * Calls the app's API for the signed-in user. App.Environment picks the server: "SAT" and "PRD"
 * each map to their own host. Every request carries the user's access token and, for a staff user
 * with a mask, the mask's header. Offline, or on any failure, a read returns null (or an empty list
 * where callers iterate it; the action items throw instead) and a write returns false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ActionCenter.Helpers;
using ActionCenter.Models;
using ModernHttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALBEVIA.ActionCenter.Entities;
using TALBEVIA.ActionCenter.Entities.ServerToClientEntities;
using Xamarin.Forms;

namespace ActionCenter.Services
{
    public static class TalbeviaSmartApiService
    {
        /// <summary>
        /// With DateParseHandling.None, date-like strings in responses stay as text instead of
        /// being turned into DateTime values, so string fields keep the server's exact text.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static Task<List<UtilityAlertResponseReason>> GetUtilityAlertResponseOptionsAsync()
        {
            return GetAsync<List<UtilityAlertResponseReason>>("utilityalerts/reasons");
        }

        public static async Task<List<ActionItem>> GetActionItemsAsync()
        {
            // GetAsync gives null when offline, on any HTTP failure or for an empty body. This
            // read turns that null into an HttpRequestException for callers to catch. A response
            // without a list still returns null.
            var response = await GetAsync<ActionResponse>("actionitems");
            if (response == null)
            {
                throw new HttpRequestException("The action items could not be loaded.");
            }
            return response.ActionItemsList;
        }

        public static Task<List<PropertyDetail>> GetPropertiesAsync()
        {
            return GetAsync<List<PropertyDetail>>("properties");
        }

        /// <summary>
        /// Both registration calls send the push token with the platform name and the stored device
        /// id. Their bool result is returned only as a plain Task, so callers cannot see a failure.
        /// </summary>
        public static Task PostRegistrationIdAsync(string token)
        {
            return SendAsync(HttpMethod.Post, "registrations",
                new { RegistrationId = token, Platform = GetPlatform(), DeviceId = Settings.DeviceId });
        }

        public static Task UpdateRegistrationIdAsync(string oldToken, string newToken)
        {
            return SendAsync(HttpMethod.Put, "registrations",
                new { OldRegistrationId = oldToken, RegistrationId = newToken, Platform = GetPlatform(), DeviceId = Settings.DeviceId });
        }

        public static Task<bool> ApprovePrebillingAsync(string instanceId, int propertyId)
        {
            return SendAsync(HttpMethod.Post, $"prebillings/{instanceId}/approve",
                new { PropertyId = propertyId });
        }

        public static Task<bool> RejectPrebillingAsync(string instanceId, int propertyId, string reason, string notes)
        {
            return SendAsync(HttpMethod.Post, $"prebillings/{instanceId}/reject",
                new { PropertyId = propertyId, Reason = reason, Notes = notes });
        }

        public static Task<string> GetBillingPreviewUrlAsync(int propertyId, string perEndDt)
        {
            // perEndDt is escaped because it goes into the query string. A null value makes
            // Uri.EscapeDataString throw before any request is made, outside the try in GetAsync.
            return GetAsync<string>($"prebillings/previewurl?propertyId={propertyId}&perEndDt={Uri.EscapeDataString(perEndDt)}");
        }

        public static Task<List<UtilityAllocation>> GetPrebillingAllocationsPageAsync(string instanceId, int propertyId)
        {
            return GetAsync<List<UtilityAllocation>>($"prebillings/{instanceId}/allocations?propertyId={propertyId}");
        }

        public static async Task<LocalChart> GetChartDataAsync(string instanceId, int propertyId)
        {
            var chart = await GetAsync<PrebillingChart>($"prebillings/{instanceId}/chart?propertyId={propertyId}");
            if (chart?.Chart == null)
            {
                return null;
            }

            // The chart comes as a sequence of key/value maps. They are merged into one JObject,
            // where a later duplicate key overwrites an earlier one, and then mapped by name onto
            // LocalChartData. Keys that match no property are ignored, and a missing key leaves
            // its count at 0. Example: maps {Count_0_10: 3} and {Count_GT60: 1} set those two
            // counts and leave the rest at 0.
            var counts = new JObject();
            foreach (var pair in chart.Chart.SelectMany(c => c))
            {
                counts[pair.Key] = pair.Value;
            }
            return new LocalChart { Chart = counts.ToObject<LocalChartData>() };
        }

        public static async Task<List<ResidentPrebillDetail>> GetResPrebillDetails(int propertyId, string instanceId, double lowerBound, double upperBound)
        {
            // The bounds are formatted with the invariant culture, so a device whose decimal
            // separator is a comma still sends 12.5, not 12,5.
            var details = await GetAsync<List<ResidentPrebillDetail>>(
                $"prebillings/{instanceId}/residents?propertyId={propertyId}" +
                $"&lowerBound={lowerBound.ToString(CultureInfo.InvariantCulture)}&upperBound={upperBound.ToString(CultureInfo.InvariantCulture)}");
            return details ?? new List<ResidentPrebillDetail>();
        }

        public static async Task<List<NamedEntity>> GetAllPropertiesAsync()
        {
            return await GetAsync<List<NamedEntity>>("properties/all") ?? new List<NamedEntity>();
        }

        public static async Task<List<NamedEntity>> GetAllPortfoliosAsync()
        {
            return await GetAsync<List<NamedEntity>>("portfolios/all") ?? new List<NamedEntity>();
        }

        public static Task<bool> SaveUtilityAlertAsync(int dailyId, string taskId, string reasonId, string notes, bool isClosed)
        {
            return SendAsync(HttpMethod.Post, $"utilityalerts/{dailyId}",
                new { TaskId = taskId, ReasonId = reasonId, Notes = notes, IsClosed = isClosed });
        }

        public static Task<string> GetPdfUrlAsync(string url)
        {
            // A null url (or taskId below) is sent as an empty value instead of making
            // Uri.EscapeDataString throw.
            return GetAsync<string>("utilityalerts/pdfurl?url=" + Uri.EscapeDataString(url ?? ""));
        }

        public static Task<string> GetUtilityAlertNotes(string taskId)
        {
            return GetAsync<string>("utilityalerts/notes?taskId=" + Uri.EscapeDataString(taskId ?? ""));
        }

        private static string GetPlatform()
        {
            // Any platform other than iOS is reported as Android.
            return Device.RuntimePlatform == Device.iOS ? Constants.iOSString : Constants.AndroidString;
        }

        private static async Task<T> GetAsync<T>(string path)
        {
            // The flag is read on each call, so while it is false no request is made and no
            // exception reaches the caller.
            if (!App.IsWifiEnabled)
            {
                return default(T);
            }

            try
            {
                using (var client = CreateClient())
                {
                    var response = await client.GetAsync(path);
                    // A non-success status throws here and the catch turns it into default(T), so
                    // a 404 and a network error look the same to callers. For T string the body
                    // must be a quoted JSON string, because bare text fails to parse and also
                    // gives null.
                    response.EnsureSuccessStatusCode();
                    var body = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<T>(body, JsonSettings);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private static async Task<bool> SendAsync(HttpMethod method, string path, object body)
        {
            if (!App.IsWifiEnabled)
            {
                return false;
            }

            try
            {
                using (var client = CreateClient())
                {
                    var request = new HttpRequestMessage(method, path)
                    {
                        Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                    };
                    var response = await client.SendAsync(request);
                    // Only the status code is used: the response body is ignored, and any 2xx
                    // status counts as success.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static HttpClient CreateClient()
        {
            // Each call gets a new client, which the callers' using blocks dispose. It carries the
            // token and mask header read at that moment, so a change in Settings takes effect on
            // the next request.
            var client = new HttpClient(new NativeMessageHandler());
            // For any other environment value no BaseAddress is set, so the callers' relative
            // paths cannot form a request URI. HttpClient then throws, and GetAsync or SendAsync
            // turns that into null or false.
            if (App.Environment == "SAT")
            {
                // The trailing slash on the base lets relative paths add to its last segment
                // instead of replacing it.
                client.BaseAddress = new Uri("https://apisat.example/actioncenter/api/");
            }
            else if (App.Environment == "PRD")
            {
                client.BaseAddress = new Uri("https://api.example/actioncenter/api/");
            }

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Settings.AccessToken);

            // TalbeviaAuthority chooses which one of the three mask headers is added. Any other
            // value adds none.
            if (Settings.IsTalbeviaUser)
            {
                switch (Settings.TalbeviaAuthority)
                {
                    case "portfolio":
                        client.DefaultRequestHeaders.Add(Constants.TalbeviaPortfolioHeader, Settings.TalbeviaPortfolio);
                        break;
                    case "property":
                        client.DefaultRequestHeaders.Add(Constants.TalbeviaPropertyHeader, Settings.TalbeviaProperty);
                        break;
                    case "username":
                        client.DefaultRequestHeaders.Add(Constants.TalbeviaUserHeader, Settings.TalbeviaUser);
                        break;
                }
            }

            return client;
        }
    }
}
