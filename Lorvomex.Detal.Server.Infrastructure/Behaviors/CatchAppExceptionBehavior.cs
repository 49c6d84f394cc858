/*
 * MediatR pipeline step that runs the rest of the pipeline and logs every exception it catches at
 * critical level. When IFailedResultFactory supports the response type, it turns the exception
 * into a failed result. Otherwise it rethrows the exception unchanged, so callers see it as if
 * this step were not there.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Behaviors;
public class CatchAppExceptionBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse> where TRequest : IRequest<TResponse>
{
    private readonly IFailedResultFactory failedResultFactory;
    private readonly ILogger<TRequest> logger;
    public CatchAppExceptionBehavior(IFailedResultFactory failedResultFactory, ILogger<TRequest> logger)
    {
        this.failedResultFactory = failedResultFactory;
        this.logger = logger;
    }



    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        // This default is never returned: each path either assigns response or rethrows.
        TResponse response = default!;
        try
        {
            response = await next().ConfigureAwait(false);
        }
        catch (DetalApiUnavailableException ex)
        {
            // The API-unavailable exception is caught before the general one, so its own message
            // reaches the caller inside the failed result.
            logger.LogCritical(ex, "Service is not working properly. Please contant system administrator and try again later", typeof(TRequest).Name);
            if (failedResultFactory.IsSupportedResponse<TResponse>())
            {
                response = failedResultFactory.CreateExceptionResponse<TResponse>(new List<string> { ex.Message });
            }
            else
            {
                // A bare throw keeps the original stack trace for handlers further out.
                throw;
            }
        }
        catch (Exception exception)
        {
            logger.LogCritical(exception, "Unexpected error occured while handling request {RequestName}", typeof(TRequest).Name);
            if (failedResultFactory.IsSupportedResponse<TResponse>())
            {
                // Any other exception yields a fixed message, so its details stay in the log and
                // are not put into the response.
                response = failedResultFactory.CreateExceptionResponse<TResponse>(new List<string> { "Unexpected error occured while handling request" });
            }
            else
            {
                throw;
            }
        }

        return response;
    }

}
