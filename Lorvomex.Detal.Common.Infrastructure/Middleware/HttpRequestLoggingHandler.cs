/*
 * Outgoing HttpClient pipeline handler that writes one information log line per request before
 * passing it on, giving the method, path, request body length and correlation id. Paths accepted
 * by RequestLogging.ShouldSkip pass through without a log entry.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.WellKnown;

namespace Lorvomex.Detal.Common.Infrastructure.Middleware
{
    public class HttpRequestLoggingHandler : DelegatingHandler
    {
        private readonly ILogger<HttpRequestLoggingHandler> logger;

        public HttpRequestLoggingHandler(
            ILogger<HttpRequestLoggingHandler> logger
        )
        {
            this.logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken
        )
        {
            var path = request.RequestUri?.AbsolutePath ?? string.Empty;
            if (RequestLogging.ShouldSkip(path))
            {
                return await base.SendAsync(request, cancellationToken);
            }

            // The correlation id comes from the x-req-id header. When that header is absent, null
            // is logged, and the same happens when the content length is unknown.
            request.Headers.TryGetValues("x-req-id", out var corrId);
            logger.LogInformation(
                "HTTP request {Method} {Path}; RequestBytes={RequestBytes}; CorrelationId={CorrelationId}",
                request.Method.Method,
                path,
                request.Content?.Headers.ContentLength,
                corrId?.FirstOrDefault()
            );

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
