/*
 * Outgoing HttpClient pipeline handler that stamps each request with a fresh short GUID in the
 * x-req-id header. The request and response logging handlers read that header as the correlation
 * id.
 */
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Common.Infrastructure.Middleware
{
    public class ReqIdHandler : DelegatingHandler
    {
        public ReqIdHandler()
        {

        }
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken
        )
        {
            // Headers.Add appends a value rather than replacing one. A request that already
            // carries x-req-id ends up with two values, and the logging handlers log only the
            // first.
            request.Headers.Add("x-req-id", GuidExt.NewShortGuid());
            return await base.SendAsync(request, cancellationToken);
        }

        private class HttpRequestLogInfo
        {
            public class Header
            {
                public string Name { get; set; } = default!;
                public string Value { get; set; } = default!;
            }

            public string Method { get; set; } = default!;
            public string Uri { get; set; } = default!;
            public List<Header> Headers { get; set; } = default!;
            public string Body { get; set; } = default!;
        }

    }
}
