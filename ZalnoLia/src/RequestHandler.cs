/*
 * Adds headers to each request as it passes through this handler on its way out of an HttpClient,
 * then lets the base handler send it.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ZalnoLia
{
    /// <summary>
    /// Puts Headers, Accept and Authorization on every request that it sends; its cookie is the
    /// CookieContainer that it uses.
    /// </summary>
    public class RequestHandler : HttpClientHandler
    {
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public CookieContainer cookie => this.CookieContainer;

        public string Accept { get; set; }

        public string Authorization { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            foreach (KeyValuePair<string, string> header in this.Headers)
            {
                // TryAddWithoutValidation skips value checks and returns false instead of
                // throwing, so a name that does not belong on request headers, such as
                // Content-Type, is dropped without notice.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            // This is added after Headers, so an Accept entry in Headers and this one both end up
            // on the request.
            if (this.Accept != null) request.Headers.TryAddWithoutValidation("Accept", this.Accept);
            if (this.Authorization != null) request.Headers.TryAddWithoutValidation("Authorization", this.Authorization);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
