/*
 * Stand-in for the maker's HttpClientFactory (Netpower.Common.Utils). When the environment variable
 * HTTPCLIENTFACTORY_REDIRECT holds an address such as http://127.0.0.1:5080, every request goes to
 * that scheme, host and port, keeping its path and query, so the config-service stand-in answers.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Netpower.Common.Utils
{
    public class HttpClientFactory
    {
        public static HttpClientFactory Instance { get; } = new HttpClientFactory();

        public HttpClient Get()
        {
            var redirect = Environment.GetEnvironmentVariable("HTTPCLIENTFACTORY_REDIRECT");
            if (string.IsNullOrEmpty(redirect))
                return new HttpClient();

            return new HttpClient(new RedirectHandler(new Uri(redirect)));
        }

        private class RedirectHandler : HttpClientHandler
        {
            private readonly Uri _target;

            public RedirectHandler(Uri target)
            {
                _target = target;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new UriBuilder(request.RequestUri)
                {
                    Scheme = _target.Scheme,
                    Host = _target.Host,
                    Port = _target.Port,
                }.Uri;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
