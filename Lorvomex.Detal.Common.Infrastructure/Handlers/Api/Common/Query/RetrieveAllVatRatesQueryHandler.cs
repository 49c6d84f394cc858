/*
 * Loads the VAT rates from the server's HTTP API and wraps the reply in a Result. Only the HTTP
 * client factory is injected: there is no logger and no try/catch, so an exception from the
 * request or from the extension propagates to whoever sent the query.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query
{
	public class RetrieveAllVatRatesQueryHandler : IRequestHandler<RetrieveAllVatRatesQuery, IResult<RetrieveAllVatRatesQueryReponse>>
	{
		private readonly IHttpClientFactory httpClientFactory;

		public RetrieveAllVatRatesQueryHandler(IHttpClientFactory httpClientFactory)
		{
			this.httpClientFactory = httpClientFactory;
		}

		public async Task<IResult<RetrieveAllVatRatesQueryReponse>> Handle(RetrieveAllVatRatesQuery request, CancellationToken cancellationToken)
		{
			using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

			var result = await httpClient.ApiResponseAsync<RetrieveAllVatRatesQueryReponse>(x => x.GetAsync("/api/VatRates"));

			if (result.IsSuccess)
				return Result<RetrieveAllVatRatesQueryReponse>.Success(result.Result!);
			else
				return Result<RetrieveAllVatRatesQueryReponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
		}
	}
}
