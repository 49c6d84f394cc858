using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Contractors;

/// <summary>
/// Full list with no filtering or paging.
/// </summary>
public class RetrieveContracotrsQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveContracotrsQueryHandler> logger)
    : ApiHandler<RetrieveContracotrsQuery, List<ContractorResponse>>(httpClientFactory, logger, (x, r, ct) => x.GetAsync("/api/Contractors", ct));

/// <summary>
/// The phrase is escaped so spaces, '&amp;' or '?' in the search text cannot split the query
/// string. A null phrase is sent as empty, and Sorting is sent in its string form.
/// </summary>
public class RetrieveContractorsByFiltersQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveContractorsByFiltersQueryHandler> logger)
    : ApiHandler<RetrieveContractorsByFiltersQuery, List<ContractorResponse>>(httpClientFactory, logger, (x, r, ct) =>
        x.GetAsync($"/api/Contractors/ByFilters?searchingPhrase={Uri.EscapeDataString(r.SearchingPhrase ?? "")}&sorting={r.Sorting}", ct));

/// <summary>
/// Same NIP route with "/GUS" on the end; the ByNip route without it is the other source.
/// </summary>
public class RetrieveContractorsFromGUSQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveContractorsFromGUSQueryHandler> logger)
    : ApiHandler<RetrieveContractorsFromGUSQuery, RetrieveContractorsFromGUSQueryResponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync($"/api/Contractors/ByNip/{r.Nip}/GUS", ct));

/// <summary>
/// NIP and PESEL go into the path as given, without escaping.
/// </summary>
public class RetrieveContractorsFromLorvomexByNipQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveContractorsFromLorvomexByNipQueryHandler> logger)
    : ApiHandler<RetrieveContractorsFromLorvomexByNipQuery, RetrieveContractorsFromLorvomexQueryResponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync($"/api/Contractors/ByNip/{r.Nip}", ct));

public class RetrieveContractorsFromLorvomexByPeselQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveContractorsFromLorvomexByPeselQueryHandler> logger)
    : ApiHandler<RetrieveContractorsFromLorvomexByPeselQuery, RetrieveContractorsFromLorvomexQueryResponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync($"/api/Contractors/ByPesel/{r.Pesel}", ct));

/// <summary>
/// Add uses POST and Update uses PUT on the same route. The whole command is sent as the JSON body.
/// </summary>
public class AddContractorCommandHandler(IHttpClientFactory httpClientFactory, ILogger<AddContractorCommandHandler> logger)
    : ApiHandler<AddContractorCommand, ContractorResponse>(httpClientFactory, logger, (x, r, ct) => x.PostAsJsonAsync("/api/Contractors", r, ct));

public class UpdateContractorCommandHandler(IHttpClientFactory httpClientFactory, ILogger<UpdateContractorCommandHandler> logger)
    : ApiHandler<UpdateContractorCommand, ContractorResponse>(httpClientFactory, logger, (x, r, ct) => x.PutAsJsonAsync("/api/Contractors", r, ct));

/// <summary>
/// No response payload; only success or failure comes back.
/// </summary>
public class UpdateContractorClientCardCommandHandler(IHttpClientFactory httpClientFactory, ILogger<UpdateContractorClientCardCommandHandler> logger)
    : ApiHandler<UpdateContractorClientCardCommand>(httpClientFactory, logger, (x, r, ct) => x.PutAsJsonAsync("/api/Contractors/UpdateClientCard", r, ct));
