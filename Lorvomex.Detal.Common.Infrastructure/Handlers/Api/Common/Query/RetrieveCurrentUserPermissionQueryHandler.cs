/*
 * Asks the server's HTTP API for the permissions of the current user and returns them as a Result.
 * Handle sends one GET through the named client and maps the extension's success or failure into
 * the Result wrapper. Exceptions are logged and converted into a failed Result holding only their
 * message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query
{
	public class RetrieveCurrentUserPermissionQueryHandler : IRequestHandler<RetrieveCurrentUserPermissionQuery, IResult<RetrieveUserPermissionQueryResponse>>
	{
		private readonly IHttpClientFactory httpClientFactory;
		private readonly ILogger<RetrieveCurrentUserPermissionQueryHandler> logger;

		public RetrieveCurrentUserPermissionQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveCurrentUserPermissionQueryHandler> logger)
		{
			this.httpClientFactory = httpClientFactory;
			this.logger = logger;
		}

		public async Task<IResult<RetrieveUserPermissionQueryResponse>> Handle(RetrieveCurrentUserPermissionQuery request, CancellationToken cancellationToken)
		{
			try
			{
				using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

				// The interpolated string has no placeholders and the request object is never
				// read, so every call sends the same URL with no user id in it.
				var result = await httpClient.ApiResponseAsync<RetrieveUserPermissionQueryResponse>(x => x.GetAsync($"api/Permissions/CurrentUser"));

				// A failed reply keeps the API's error code and joins its messages line by line.
				if (result.IsSuccess)
					return Result<RetrieveUserPermissionQueryResponse>.Success(result.Result!);
				else
					return Result<RetrieveUserPermissionQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
			}
			catch (Exception ex)
			{
				// After logging, the exception is swallowed and only its message is passed back.
				logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveCurrentUserPermissionQuery");
				return Result<RetrieveUserPermissionQueryResponse>.Fail(ex.Message);
			}
		}
	}
}
