// Stand-in for Thinktecture.IdentityModel.Client: OAuth2 token requests (form POST, client credentials in Basic auth).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Thinktecture.IdentityModel.Client
{
    public class OAuth2Client
    {
        public enum ClientAuthenticationStyle
        {
            BasicAuthentication
        }

        private readonly Uri _address;
        private readonly HttpClient _client;

        public OAuth2Client(Uri address, string clientId, string clientSecret, HttpMessageHandler innerHttpClientHandler,
            ClientAuthenticationStyle style)
        {
            _address = address;
            _client = new HttpClient(innerHttpClientHandler);
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret)));
        }

        public Task<TokenResponse> RequestClientCredentialsAsync(string scope)
        {
            return RequestAsync(new Dictionary<string, string> { { "grant_type", "client_credentials" }, { "scope", scope } });
        }

        public Task<TokenResponse> RequestRefreshTokenAsync(string refreshToken)
        {
            return RequestAsync(new Dictionary<string, string> { { "grant_type", "refresh_token" }, { "refresh_token", refreshToken } });
        }

        private async Task<TokenResponse> RequestAsync(Dictionary<string, string> form)
        {
            var response = await _client.PostAsync(_address, new FormUrlEncodedContent(form)).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return new TokenResponse(body, response.IsSuccessStatusCode ? null : response.ReasonPhrase);
        }
    }

    public class TokenResponse
    {
        internal TokenResponse(string raw, string httpError)
        {
            var json = httpError == null || raw.TrimStart().StartsWith("{") ? JObject.Parse(raw) : null;
            AccessToken = (string)json?["access_token"];
            // The library reports HTTP failures through separate IsHttpError and HttpErrorReason
            // properties; here, on a failed status, Error takes the body's JSON error if there is
            // one and otherwise the reason phrase, so IsError covers both cases.
            Error = (string)json?["error"] ?? httpError;
        }

        public string AccessToken { get; }

        public string Error { get; }

        public bool IsError => Error != null;
    }
}
