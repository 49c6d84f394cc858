using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;


namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Query;

/// <summary>
/// Handler dla zapytania RetrieveSaleByIdQuery z odwoływaniem się do API.
/// </summary>
internal class RetrieveSaleByIdQueryHandler : IRequestHandler<RetrieveSaleByIdQuery, IResult<RetrieveSaleByIdQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveSaleByIdQueryHandler> logger;

    /// <summary>
    /// Konstruktor klasy RetrieveSaleByIdQueryHandler, który tworzy jego
    /// nową instancję z wymaganymi zależnościami.
    /// </summary>
    /// <param name="httpClientFactory">Klient HTTP użyty do wysyłania zapytań i
    /// obsługi odpowiedzi z serwera.</param>
    /// <param name="logger">Logger użyty do logowanio procesu przetwarzania zapytania.</param>
    public RetrieveSaleByIdQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveSaleByIdQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrieveSaleByIdQueryResponse>> Handle(
        RetrieveSaleByIdQuery request,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
            // The document id is put straight into the path.
            ApiResult<RetrieveSaleByIdQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrieveSaleByIdQueryResponse>(x =>
                x.GetAsync($"/api/SaleDocuments/{request.Id}", cancellationToken));

            // The "as" casts line both branches up on the interface type. The status code is
            // passed on, so a 404 response becomes code 404.
            return apiResult.IsSuccess
                ? await Result<RetrieveSaleByIdQueryResponse>.SuccessAsync(apiResult.Result!) as IResult<RetrieveSaleByIdQueryResponse>
                : await Result<RetrieveSaleByIdQueryResponse>.FailAsync(
                    message: apiResult.FailureResult!,
                    code: (int)apiResult.StatusCode) as IResult<RetrieveSaleByIdQueryResponse>;
        }
        catch (Exception ex)
        {
            // Network errors, failed deserialization and cancellation all end here: they are
            // logged and returned as a failure with no message, never rethrown.
            logger.LogError(ex, "Wystąpił błąd podczas pobierania dokumentu sprzedaży");
            return await Result<RetrieveSaleByIdQueryResponse>.FailAsync();
        }
    }
}
