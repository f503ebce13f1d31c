// Stand-in for ModernHttpClient's NativeMessageHandler: sends every request to the stand-in server at ACTIONCENTER_SERVER.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        private static readonly Uri Server = new Uri(Environment.GetEnvironmentVariable("ACTIONCENTER_SERVER") ?? "http://127.0.0.1:5080");
        private static int _requestsInFlight;

        public static int RequestsInFlight => Volatile.Read(ref _requestsInFlight);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Unlike ModernHttpClient, this sends each request's path and query to the
            // ACTIONCENTER_SERVER host instead of the request's own host.
            request.RequestUri = new Uri(Server.GetLeftPart(UriPartial.Authority) + request.RequestUri.PathAndQuery);
            Interlocked.Increment(ref _requestsInFlight);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                Interlocked.Decrement(ref _requestsInFlight);
            }
        }
    }
}
