/*
 * Reads the user's role and name from App.UserClaims and fetches tokens from the identity server.
 * GetClaimsForAccessToken posts a user token to the server's access-token validation endpoint and
 * turns each top-level field of the JSON reply into a CustomClaim. RequestManagerTokenAsync uses
 * the client-credentials grant and stores the result in Settings.ManagerToken. RefreshToken
 * exchanges a refresh token through a client built by ConfigureIdentityClient. App.Environment
 * picks the server: "SAT" and "PRD" each map to their own host. Every network method checks
 * App.IsWifiEnabled first; the claims fetch returns null when it is off, and the token methods
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using ModernHttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Thinktecture.IdentityModel.Client;

namespace ActionCenter.Services
{
    /// <summary>
    /// Static, so all callers share the same App.UserClaims and Settings state, and nothing here is
    /// per instance.
    /// </summary>
    public static class TokenHelper
    {
        /// <summary>
        /// Gets boolean indicating whether the current user has AD portfolio access
        /// </summary>
        /// <returns></returns>
        public static bool IsAdmin()
        {
            // Starts false, so a null claim list or a missing claim both give false.
            bool isAdmin = false;

            if(App.UserClaims != null)
            {
                // If the type repeats, only the first "nwpusertype" claim counts. The string
                // comparison is ordinal and case-sensitive, so "ad" does not match.
                CustomClaim type = App.UserClaims.FirstOrDefault(a => a.ClaimType == "nwpusertype");

                if (type != null)
                {
                    isAdmin = (type.ClaimValue == "AD");
                }
            }
            return isAdmin;
        }

        /// <summary>
        /// Gets boolean indicating whether the current user has property manager portfolio access
        /// </summary>
        /// <returns></returns>
        public static bool IsPropertyManager()
        {
            // Reads the same claim as IsAdmin, so a single user can never be both "AD" and "PR".
            bool isPropertyManager = false;

            if(App.UserClaims != null)
            {
                CustomClaim type = App.UserClaims.FirstOrDefault(a => a.ClaimType == "nwpusertype");

                if (type != null)
                {
                    isPropertyManager = (type.ClaimValue == "PR");
                }
            }
            return isPropertyManager;
        }


        /// <summary>
        /// Gets list of claims from the user access token provided
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public static async Task<List<CustomClaim>> GetClaimsForAccessToken(string accessToken)
        {
            // Returns null when offline, which is the same result as a failed call, so callers
            // cannot tell the two apart.
            if (!App.IsWifiEnabled)
            {
                return null;
            }

            try
            {
                // The ModernHttpClient NativeMessageHandler sends the request through the
                // platform's native HTTP stack.
                var client = new HttpClient(new NativeMessageHandler());
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                if (App.Environment == "SAT")
                {
                    client.BaseAddress = new Uri("https://idsat.auth.example/identity/");
                }
                else if (App.Environment == "PRD")
                {
                    client.BaseAddress = new Uri("https://id.auth.example/identity/");
                }

                // The server expects the token as a form field named "token".
                var form = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("token", accessToken)
                });

                var response = await client.PostAsync("connect/accesstokenvalidation", form);
                    
                // A non-success status throws here; the catch below turns that into a null result.
                response.EnsureSuccessStatusCode();

                var body = await response.Content.ReadAsStringAsync();
                // The reply must be a JSON object. Any other top-level shape makes Parse throw,
                // and the method then returns null.
                var jsonObject = JObject.Parse(body);
                var accessTokenValidationResponse = new List<CustomClaim>();

                // Each top-level property becomes one claim. For example,
                // {"nwpusertype":"PR","scope":["a","b"]} gives ("nwpusertype","PR") and ("scope",
                // the array written out as JSON text), because JToken.ToString leaves plain
                // strings unquoted.
                foreach (var res in jsonObject.Properties())
                {
                    accessTokenValidationResponse.Add(new CustomClaim()
                    {
                        ClaimType = res.Name,
                        ClaimValue = jsonObject[res.Name].ToString()
                    });
                }

                return accessTokenValidationResponse;
            }
            catch (Exception ex)
            {
                // Any failure, whether network, status or parsing, comes back as null, not as an
                // exception.
                return null;
            }
        }

        /// <summary>
        /// Gets the current user name from the user's claims
        /// </summary>
        /// <returns></returns>
        public static string GetUsername()
        {
            if(App.UserClaims != null)
            {
                // Returns the first "name" claim. A missing claim or a null list gives "" rather
                // than null.
                CustomClaim type = App.UserClaims.FirstOrDefault(a => a.ClaimType == "name");

                if (type != null)
                {
                    return type.ClaimValue;
                }
            }
            return "";
        }

        /// <summary>
        /// Gets the user's claims as a dictionary to be used to display to the end user when in debug mode
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetClaimsDictionary()
        {
            var claims = new Dictionary<string, string>();

            if (App.UserClaims != null)
            {
                // The running counter makes every key unique, e.g. "Claims-1 (name)", "Claims-2
                // (name)". Because of this, Add never throws when claim types repeat.
                int i = 1;
                foreach (var claim in App.UserClaims)
                {
                    claims.Add(string.Format("Claims-{0} ({1})", i++, claim.ClaimType), claim.ClaimValue);
                }
            }
            return claims;
        }

        /// <summary>
        /// Get a manager token using client credentials
        /// </summary>
        /// <returns></returns>
        public static async Task RequestManagerTokenAsync()
        {
            // Unlike the claims fetch, this throws when offline, so callers must catch it.
            if (!App.IsWifiEnabled)
            {
                throw new Exception("No internet access");
            }

            try
            {
                Uri authority = null;
                if(App.Environment == "SAT")
                {
                    authority = new Uri("https://idsat.auth.example/identity/connect/token");
                }
                else if(App.Environment == "PRD")
                {
                    authority = new Uri("https://id.auth.example/identity/connect/token");
                }

                // Uses the client-credentials grant for scope "managerapi", with the client
                // authenticated by Basic auth. ConfigureAwait(false) means the steps that follow,
                // including the Settings write, may run off the UI thread.
                var tokens = await new OAuth2Client(authority, "<manager-client-id>",
                    "<manager-client-secret>", new NativeMessageHandler(),
                        OAuth2Client.ClientAuthenticationStyle.BasicAuthentication)
                            .RequestClientCredentialsAsync("managerapi").ConfigureAwait(false);
                

                // The server's error text becomes the exception message.
                if (tokens.IsError)
                {
                    throw new Exception(tokens.Error);
                }
                // Written only after a successful response, so a failed request leaves the
                // previously stored token in place.
                ActionCenter.Helpers.Settings.ManagerToken = tokens.AccessToken;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows with the original stack intact; this catch changes
                // nothing.
                throw;
            }
        }

        /// <summary>
        /// Requests new tokens
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public static async Task<TokenResponse> RefreshToken(string refreshToken)
        {
            if (!App.IsWifiEnabled)
            {
                throw new Exception("No internet access");
            }

            try
            { 
                // The TokenResponse is returned without checking IsError, so a rejected refresh
                // arrives as a response and not as an exception; callers must check it.
                return await ConfigureIdentityClient().RequestRefreshTokenAsync(refreshToken);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the OauthClient with the proper configuration
        /// </summary>
        /// <returns></returns>
        private static OAuth2Client ConfigureIdentityClient()
        {
            // Each call builds a new client. It uses the app's own client credentials, which
            // differ from the manager client's.
            Uri authority = null;
            if (App.Environment == "SAT")
            {
                authority = new Uri("https://idsat.auth.example/identity/connect/token");
            }
            else if (App.Environment == "PRD")
            {
                authority = new Uri("https://id.auth.example/identity/connect/token");
            }

            return new OAuth2Client(authority, "<app-client-id>",
                    "<app-client-secret>", new NativeMessageHandler(),
                        OAuth2Client.ClientAuthenticationStyle.BasicAuthentication);
        }
    }
}
