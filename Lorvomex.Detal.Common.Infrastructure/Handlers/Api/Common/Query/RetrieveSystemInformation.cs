/*
 * Fetches system information from a server whose address comes from the query rather than from the
 * named client. The handler builds a client on request.ApiUri, issues GET api/SystemInformation
 * and returns the response or a failure. Errors are logged and reported through the result's
 * message instead of being thrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query;
public class RetrieveSystemInformationHandler : IRequestHandler<CustomRetrieveSystemInformationQuery, IResult<RetrieveSystemInformationQuery.Response>>
{
    private readonly ILogger<RetrieveSystemInformationHandler> logger;

    public RetrieveSystemInformationHandler(ILogger<RetrieveSystemInformationHandler> logger)
    {
        this.logger = logger;
    }

    public async Task<IResult<RetrieveSystemInformationQuery.Response>> Handle(CustomRetrieveSystemInformationQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // A new HttpClient is built here because the base address comes from each query. It is
            // disposed when the method returns.
            using var httpClient = new HttpClient();
            httpClient.BaseAddress = request.ApiUri;
            // The relative path has no leading slash, so it is resolved against ApiUri's path. A
            // base path of /app/ gives /app/api/SystemInformation, while /app without a trailing
            // slash loses its last segment and gives /api/SystemInformation.
            var apiResult = await httpClient.ApiResponseAsync<RetrieveSystemInformationQuery.Response>(x => x.GetAsync("api/SystemInformation"));

            if (apiResult.IsSuccess)
                return Result<RetrieveSystemInformationQuery.Response>.Success(apiResult.Result);
            else
                return Result<RetrieveSystemInformationQuery.Response>.Fail(string.Join(Environment.NewLine, apiResult.FailedResponse.Messages), apiResult.FailedResponse.ErrorCode);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania EditCompanyCommand");
            // Only the exception message reaches the caller; the full exception goes to the log.
            return Result<RetrieveSystemInformationQuery.Response>.Fail(ex.Message);
        }
    }
}
