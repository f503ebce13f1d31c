/*
 * Adds nothing to Xamarin.Auth's WebRedirectAuthenticator and only forwards the start and redirect
 * URIs.
 */
using Xamarin.Auth;

namespace ActionCenter.Models
{
    public class WebAuthHelper : WebRedirectAuthenticator
    {
        public WebAuthHelper(System.Uri initialUrl, System.Uri redirectUrl)
            : base(initialUrl, redirectUrl)
        {
        }
    }
}
