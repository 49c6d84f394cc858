using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api;

// Wspólna obsługa wywołania API serwera: błąd serwera (FailedResponse) staje się wynikiem klienta.
internal static class ApiHandlerExt
{
    public static Task<IResult<T>> SendToApiAsync<T>(this HttpClient httpClient, object request, ILogger logger, Func<HttpClient, Task<HttpResponseMessage>> send)
        => SendAsync(httpClient, request, logger, async () => await httpClient.ApiResponseAsync<T>(send),
            r => Result<T>.Success(((ApiResult<T>)r).Result!), Result<T>.Fail);

    public static Task<IResult> SendToApiAsync(this HttpClient httpClient, object request, ILogger logger, Func<HttpClient, Task<HttpResponseMessage>> send)
        => SendAsync(httpClient, request, logger, () => httpClient.ApiResponseAsync(send), _ => Result.Success(), Result.Fail);

    private static async Task<TResult> SendAsync<TResult>(HttpClient httpClient, object request, ILogger logger,
        Func<Task<ApiResult>> call, Func<ApiResult, TResult> onSuccess, Func<string?, int?, TResult> onFail)
    {
        try
        {
            // Disposes the factory-created client after a single call, so a client passed in here
            // must not be reused.
            using (httpClient)
            {
                var apiResult = await call();
                if (apiResult.IsSuccess)
                    return onSuccess(apiResult);
                // A server failure keeps all of its messages, one per line, along with the server
                // error code.
                return onFail(string.Join(Environment.NewLine, apiResult.FailedResponse!.Messages), apiResult.FailedResponse.ErrorCode);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania {Request}", request.GetType().Name);
            return onFail(ex.Message, null);
        }
    }
}

// Handler żądania, które obsługuje API serwera: send wysyła żądanie na trasę serwera.
public abstract class ApiHandler<TRequest, TResponse>(IHttpClientFactory httpClientFactory, ILogger logger,
    Func<HttpClient, TRequest, CancellationToken, Task<HttpResponseMessage>> send, string clientName = "LorvomexDetal")
    : IRequestHandler<TRequest, IResult<TResponse>> where TRequest : IRequest<IResult<TResponse>>
{
    public Task<IResult<TResponse>> Handle(TRequest request, CancellationToken cancellationToken)
        => httpClientFactory.CreateClient(clientName).SendToApiAsync<TResponse>(request, logger, x => send(x, request, cancellationToken));
}

public abstract class ApiHandler<TRequest>(IHttpClientFactory httpClientFactory, ILogger logger,
    Func<HttpClient, TRequest, CancellationToken, Task<HttpResponseMessage>> send, string clientName = "LorvomexDetal")
    : IRequestHandler<TRequest, IResult> where TRequest : IRequest<IResult>
{
    public Task<IResult> Handle(TRequest request, CancellationToken cancellationToken)
        => httpClientFactory.CreateClient(clientName).SendToApiAsync(request, logger, x => send(x, request, cancellationToken));
}
