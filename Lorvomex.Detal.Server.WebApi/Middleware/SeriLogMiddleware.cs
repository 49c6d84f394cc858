/*
 * Middleware that tags every log entry written during a request with a request id and a
 * per-request handler id through Serilog's LogContext.
 */
using Microsoft.AspNetCore.Http;
using Serilog.Context;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Server.WebApi.Middleware;

public class SeriLogMiddleware(RequestDelegate next)
{
    readonly string reqIdKey = "ReqId";
    readonly string handlerKey = "HndId";

    public async Task InvokeAsync(HttpContext context)
    {
        var reqId = string.Empty;
        var hndId = GuidExt.NewShortGuid();

        // Only the first value of the x-req-id header is used.
        if (context.Request.Headers.TryGetValue("x-req-id", out var ids)) 
            reqId = ids.FirstOrDefault();
        // A missing, empty or blank header value all fall back to a new short guid.
        if (string.IsNullOrWhiteSpace(reqId)) 
            reqId = GuidExt.NewShortGuid();
        
        // The properties stay in the log context while the rest of the pipeline runs and are
        // removed when next returns or throws.
        using (LogContext.PushProperty(reqIdKey, reqId))
        using (LogContext.PushProperty(handlerKey, hndId))
        {
            await next.Invoke(context);
        }
    }
}
