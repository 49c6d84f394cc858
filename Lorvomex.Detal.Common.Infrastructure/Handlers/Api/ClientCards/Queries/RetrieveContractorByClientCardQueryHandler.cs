/*
 * Looks up the contractor linked to a client card with a GET to /api/Contractors/ByClientCard/
 * followed by the card number. It wraps either the returned contractor or the server's failure in
 * a typed result.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.ClientCards.Queries;

internal class RetrieveContractorByClientCardQueryHandler : IRequestHandler<RetrieveContractorByClientCardQuery, IResult<ContractorResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveContractorByClientCardQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<ContractorResponse>> Handle(RetrieveContractorByClientCardQuery request, CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // The card number is placed straight into the path, so a card number 1234 yields
        // /api/Contractors/ByClientCard/1234.
        var apiResult = await httpClient.ApiResponseAsync<ContractorResponse>(x => x.GetAsync($"/api/Contractors/ByClientCard/{request.CardNumber}"));

        if (apiResult.IsSuccess)
            return Result<ContractorResponse>.Success(apiResult.Result);
        else
            return Result<ContractorResponse>.Fail(string.Join(Environment.NewLine, apiResult.FailedResponse.Messages), apiResult.FailedResponse.ErrorCode);
    }

}
