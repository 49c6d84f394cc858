/*
 * Retrieves the sale price types from the server's HTTP API for the matching in-process query and
 * returns them wrapped in a Result. One GET is sent through the "LorvomexDetal" named client by
 * the ApiResponseAsync extension. Its success flag chooses between returning the payload and
 * returning a failure made from the API's messages and error code. Exceptions are caught, logged
 * and turned into a failure holding only their message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query;

public class RetrieveAllSalePriceTypesQueryHandler : IRequestHandler<RetrieveAllSalePriceTypesQuery, IResult<RetrieveAllSalePriceTypesQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveAllSalePriceTypesQueryHandler> logger;

    public RetrieveAllSalePriceTypesQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllSalePriceTypesQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveAllSalePriceTypesQueryResponse>> Handle(RetrieveAllSalePriceTypesQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // The relative path depends on the named client's BaseAddress to form a full URL.
            var result = await httpClient.ApiResponseAsync<RetrieveAllSalePriceTypesQueryResponse>(x => x.GetAsync("api/SalePriceTypes"));

            if (result.IsSuccess)
                return Result<RetrieveAllSalePriceTypesQueryResponse>.Success(result.Result!);
            else
                return Result<RetrieveAllSalePriceTypesQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
        }
        catch (Exception ex)
        {
            // No rethrow follows, so the query's caller never observes the exception itself.
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveAllSalePriceTypesQuery");
            return Result<RetrieveAllSalePriceTypesQueryResponse>.Fail(ex.Message);
        }
    }
}
