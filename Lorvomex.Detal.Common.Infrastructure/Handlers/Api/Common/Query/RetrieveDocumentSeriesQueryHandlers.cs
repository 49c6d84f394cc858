/*
 * Looks up document series for one document type by calling the server's HTTP API with that type
 * in the path, and wraps the reply in a Result. It is the only one of these handlers whose URL
 * depends on its request: the type is placed in the last path segment. The reply goes through
 * ApiResponseAsync, whose success flag picks between the payload and a failure made from the API's
 * messages and error code. Any exception is logged and returned as a failed Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query;

public class RetrieveDocumentSeriesByDocumentTypeQueryHandler : IRequestHandler<RetrieveDocumentSeriesByDocumentTypeQuery, IResult<RetrieveDocumentSeriesByDocumentTypeQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveDocumentSeriesByDocumentTypeQueryHandler> logger;

    public RetrieveDocumentSeriesByDocumentTypeQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveDocumentSeriesByDocumentTypeQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveDocumentSeriesByDocumentTypeQueryResponse>> Handle(RetrieveDocumentSeriesByDocumentTypeQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // DocumentType is inserted with its default string form and is not URL-escaped. A
            // numeric value such as 3 would give "api/DocumentSeries/ByDocumentType/3".
            var result = await httpClient.ApiResponseAsync<RetrieveDocumentSeriesByDocumentTypeQueryResponse>(x => x.GetAsync($"api/DocumentSeries/ByDocumentType/{request.DocumentType}"));
            // The success branch hands the payload on untouched; the failure branch joins the
            // messages line by line and keeps the error code.
            if (result.IsSuccess)
                return Result<RetrieveDocumentSeriesByDocumentTypeQueryResponse>.Success(result.Result!);
            else
                return Result<RetrieveDocumentSeriesByDocumentTypeQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
        }
        catch (Exception ex)
        {
            // Errors from reading the request, building the URL or sending it all land here; the
            // caller receives only the exception message.
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveDocumentSeriesByDocumentTypeQuery");
            return Result<RetrieveDocumentSeriesByDocumentTypeQueryResponse>.Fail(ex.Message);
        }
    }
}
