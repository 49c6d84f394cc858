/*
 * Fetches the document types for a given document character from the server's HTTP API and wraps
 * them in a Result. The character from the request is cast to int and placed in the URL. One GET
 * is sent through the named client by ApiResponseAsync, and its success flag chooses between the
 * payload and a failure carrying the joined messages and the error code. Exceptions are logged and
 * turned into a failed Result.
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

public class RetrieveDocumentTypesByCharacterQueryHandler : IRequestHandler<RetrieveDocumentTypesByCharacterQuery, IResult<RetrieveDocumentTypesByCharacterQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveDocumentTypesByCharacterQueryHandler> logger;

    public RetrieveDocumentTypesByCharacterQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveDocumentTypesByCharacterQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveDocumentTypesByCharacterQueryResponse>> Handle(RetrieveDocumentTypesByCharacterQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // The (int) cast puts the underlying number in the path; for an enum, its name would
            // be what ToString gives. A value of 2 gives "api/DocumentTypes/ByCharacter/2".
            var result = await httpClient.ApiResponseAsync<RetrieveDocumentTypesByCharacterQueryResponse>(x => x.GetAsync($"api/DocumentTypes/ByCharacter/{(int)request.DocumentCharacter}"));
            // On success the payload is forwarded; on failure each message takes its own line and
            // the API's error code is kept.
            if (result.IsSuccess)
                return Result<RetrieveDocumentTypesByCharacterQueryResponse>.Success(result.Result!);
            else
                return Result<RetrieveDocumentTypesByCharacterQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
        }
        catch (Exception ex)
        {
            // The exception is logged in full, but only its message reaches the caller, with no
            // error code.
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveDocumentTypesByCharacterQuery");
            return Result<RetrieveDocumentTypesByCharacterQueryResponse>.Fail(ex.Message);
        }
    }
}
