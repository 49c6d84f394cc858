/*
 * Fetches the warehouse list from the server's HTTP API for the warehouses query and returns it as
 * a Result. The named client sends one GET through ApiResponseAsync, and the success flag decides
 * between the payload and a failure built from the API's messages and error code. Exceptions are
 * logged and become a failed Result instead of propagating.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query
{
	public class RetrieveAllWarehousesQueryHandler : IRequestHandler<RetrieveAllWarehousesQuery, IResult<RetrieveAllWarehousesQueryReponse>>
	{
		private readonly IHttpClientFactory httpClientFactory;
		private readonly ILogger<RetrieveAllWarehousesQueryHandler> logger;

		public RetrieveAllWarehousesQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllWarehousesQueryHandler> logger)
		{
			this.httpClientFactory = httpClientFactory;
			this.logger = logger;
		}

		public async Task<IResult<RetrieveAllWarehousesQueryReponse>> Handle(RetrieveAllWarehousesQuery request, CancellationToken cancellationToken)
		{
			try
			{
				using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

				// This path has no leading slash, so it is appended below any path part of the
				// client's BaseAddress.
				var result = await httpClient.ApiResponseAsync<RetrieveAllWarehousesQueryReponse>(x => x.GetAsync("api/Warehouses"));

				// On success the payload is passed on as-is; on failure the messages are joined
				// one per line and the error code is kept.
				if (result.IsSuccess)
					return Result<RetrieveAllWarehousesQueryReponse>.Success(result.Result!);
				else
					return Result<RetrieveAllWarehousesQueryReponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveAllWarehousesQuery");
				// Only the message of the exception is returned, without any error code.
				return Result<RetrieveAllWarehousesQueryReponse>.Fail(ex.Message);
			}
		}
	}
}
