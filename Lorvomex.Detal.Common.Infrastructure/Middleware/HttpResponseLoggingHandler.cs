/*
 * Outgoing HttpClient pipeline handler that times each call through the inner handlers and logs
 * one information line after the response arrives. The line gives the status, the duration, the
 * request and response body lengths and the correlation id. Paths accepted by
 * RequestLogging.ShouldSkip are neither timed nor logged.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.WellKnown;

namespace Lorvomex.Detal.Common.Infrastructure.Middleware
{
    public class HttpResponseLoggingHandler : DelegatingHandler
    {
        private readonly ILogger<HttpResponseLoggingHandler> logger;

        public HttpResponseLoggingHandler(
            ILogger<HttpResponseLoggingHandler> logger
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

            // The stopwatch covers the inner handlers and the network round trip. If that call
            // throws, nothing is logged and the exception propagates.
            var stopwatch = Stopwatch.StartNew();
            var response = await base.SendAsync(request, cancellationToken);
            stopwatch.Stop();

            // The header is read after the call, so an x-req-id that an inner handler added to
            // this request is included.
            request.Headers.TryGetValues("x-req-id", out var corrId);
            logger.LogInformation(
                "HTTP response {Method} {Path}; Status={StatusCode}; DurationMs={DurationMs}; RequestBytes={RequestBytes}; ResponseBytes={ResponseBytes}; CorrelationId={CorrelationId}",
                request.Method.Method,
                path,
                (int)response.StatusCode,
                stopwatch.ElapsedMilliseconds,
                request.Content?.Headers.ContentLength,
                response.Content?.Headers.ContentLength,
                corrId?.FirstOrDefault()
            );

            return response;
        }
    }
}
