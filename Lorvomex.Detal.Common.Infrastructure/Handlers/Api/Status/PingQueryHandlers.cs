using Lorvomex.Detal.Common.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Status;

// Ping zalogowanego stanowiska (wskaźnik połączenia).
public class PingQueryHandler(IHttpClientFactory httpClientFactory, ILogger<PingQueryHandler> logger)
    : ApiHandler<PingQuery, PongResponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync("/api/Status/Ping", ct));

// Test adresu serwera podanego w kreatorze / edycji firmy, przed zalogowaniem: Status/Alive nie wymaga tokenu.
public class CustomAddressPingQueryHandler(ILogger<CustomAddressPingQueryHandler> logger)
    : IRequestHandler<CustomAddressPingQuery, IResult<PongResponse>>
{
    /// <summary>
    /// Skips the factory because the base address comes from the request rather than from a named
    /// client. The relative path relies on ApiUri, since a missing base address makes the GET
    /// throw.
    /// </summary>
    public Task<IResult<PongResponse>> Handle(CustomAddressPingQuery request, CancellationToken cancellationToken)
        => new HttpClient { BaseAddress = request.ApiUri }.SendToApiAsync<PongResponse>(request, logger,
            x => x.GetAsync("api/Status/Alive", cancellationToken));
}
