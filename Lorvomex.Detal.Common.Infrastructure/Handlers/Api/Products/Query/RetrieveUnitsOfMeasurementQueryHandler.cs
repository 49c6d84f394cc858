/*
 * Loads the list of units of measurement from the backend API and returns it as a generic result.
 * Nothing from the query is used here. The shared ApiResponseAsync extension performs the GET and
 * parses the reply, and its success flag decides whether the payload or the joined failure
 * messages with error code are returned.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query
{
    public class RetrieveUnitsOfMeasurementQueryHandler : IRequestHandler<RetrieveUnitsOfMeasurementQuery, IResult<RetrieveUnitsOfMeasurementQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;

        public RetrieveUnitsOfMeasurementQueryHandler(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public async Task<IResult<RetrieveUnitsOfMeasurementQueryResponse>> Handle(RetrieveUnitsOfMeasurementQuery request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // A fixed path with a trailing slash; no value from the request is sent.
            var response = await httpClient.ApiResponseAsync<RetrieveUnitsOfMeasurementQueryResponse>(x => x.GetAsync("/api/UnitsOfMeasure/"));

            if (response.IsSuccess)
                return Result<RetrieveUnitsOfMeasurementQueryResponse>.Success(response.Result!);

            // An empty message list yields an empty failure message, while the error code is still
            // carried over.
            return Result<RetrieveUnitsOfMeasurementQueryResponse>.Fail(string.Join(Environment.NewLine, response.FailedResponse!.Messages), response.FailedResponse!.ErrorCode);
        }
    }
}
