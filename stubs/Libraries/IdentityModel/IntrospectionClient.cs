// Stand-in for IdentityModel.Client: token introspection (form POST, client in Basic auth) and the token response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IdentityModel.Client
{
    public class IntrospectionClient
    {
        private readonly string _endpoint;
        private readonly HttpClient _client;

        public IntrospectionClient(string endpoint, string clientId, string clientSecret, HttpMessageHandler innerHttpMessageHandler)
        {
            _endpoint = endpoint;
            _client = new HttpClient(innerHttpMessageHandler);
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret)));
        }

        public async Task<IntrospectionResponse> SendAsync(IntrospectionRequest request)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "token", request.Token } });
            // Unlike IdentityModel, which returns a failed send or an unreadable body as an error
            // response, this stub lets those exceptions escape. That includes a successful reply
            // that is not a JSON object.
            var response = await _client.PostAsync(_endpoint, form).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return new IntrospectionResponse(body, response.IsSuccessStatusCode ? null : response.ReasonPhrase);
        }
    }

    public class IntrospectionRequest
    {
        public string Token { get; set; }
    }

    public class IntrospectionResponse
    {
        internal IntrospectionResponse(string raw, string httpError)
        {
            if (httpError != null && !raw.TrimStart().StartsWith("{"))
            {
                Error = httpError;
                return;
            }
            JObject json;
            using (var reader = new JsonTextReader(new StringReader(raw)) { DateParseHandling = DateParseHandling.None })
            {
                json = JObject.Load(reader);
            }
            Error = (string)json["error"] ?? httpError;
            IsActive = (bool?)json["active"] == true;
            Claims = json.Properties()
                .Where(p => p.Name != "active")
                .SelectMany(p => p.Value is JArray array ? array : (IEnumerable<JToken>)new[] { p.Value }, (p, v) => Tuple.Create(p.Name, Text(v)))
                .ToList();
        }

        public bool IsError => Error != null;

        public string Error { get; }

        public bool IsActive { get; }

        public IEnumerable<Tuple<string, string>> Claims { get; } = Enumerable.Empty<Tuple<string, string>>();

        private static string Text(JToken value)
        {
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }
    }

    public class TokenResponse
    {
        public TokenResponse(string raw)
        {
            Raw = raw;
            // Non-JSON text throws here, while IdentityModel's TokenResponse records it as an
            // error.
            AccessToken = (string)JObject.Parse(raw)["access_token"];
        }

        public string Raw { get; }

        public string AccessToken { get; }
    }
}
