// Stand-in for Xamarin.Auth's WebRedirectAuthenticator: follows the sign-in redirects until the redirect URL and reports the result.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ModernHttpClient;

namespace Xamarin.Auth
{
    public class WebRedirectAuthenticator
    {
        private readonly Uri _initialUrl;
        private readonly Uri _redirectUrl;
        private bool _completed;

        public WebRedirectAuthenticator(Uri initialUrl, Uri redirectUrl)
        {
            _initialUrl = initialUrl;
            _redirectUrl = redirectUrl;
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        /// <summary>
        /// Xamarin.Auth shows these pages in a web view from GetUI for the user to sign in. Here
        /// each page is requested directly with redirects turned off until its path matches the
        /// redirect URL. A response without a Location header completes unauthenticated.
        /// </summary>
        public async Task StartAsync()
        {
            using (var client = new HttpClient(new NativeMessageHandler { AllowAutoRedirect = false }))
            {
                var url = _initialUrl;
                while (url.GetLeftPart(UriPartial.Path) != _redirectUrl.GetLeftPart(UriPartial.Path))
                {
                    var response = await client.GetAsync(url);
                    if (_completed)
                        return;
                    if (response.Headers.Location == null)
                    {
                        Complete(null);
                        return;
                    }
                    url = new Uri(url, response.Headers.Location);
                }
                var values = new Dictionary<string, string>();
                var data = url.Fragment.Length > 1 ? url.Fragment : url.Query;
                foreach (var pair in data.TrimStart('#', '?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    values[WebUtility.UrlDecode(keyValue[0])] = keyValue.Length > 1 ? WebUtility.UrlDecode(keyValue[1]) : "";
                }
                Complete(values.ContainsKey("access_token") ? new Account(values) : null);
            }
        }

        public void Cancel()
        {
            Complete(null);
        }

        private void Complete(Account account)
        {
            if (_completed)
                return;
            _completed = true;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }

        public bool IsAuthenticated => Account != null;
    }

    public class Account
    {
        public Account(Dictionary<string, string> properties)
        {
            Properties = properties;
        }

        public Dictionary<string, string> Properties { get; }
    }
}
