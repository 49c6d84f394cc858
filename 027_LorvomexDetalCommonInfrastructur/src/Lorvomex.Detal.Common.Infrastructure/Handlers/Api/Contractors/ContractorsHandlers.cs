using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Contractors;

public class RetrieveContracotrsQueryHandler(IHttpClientFactory f, ILogger<RetrieveContracotrsQueryHandler> l)
    : ApiHandler<RetrieveContracotrsQuery, List<ContractorResponse>>(f, l, (x, r, ct) => x.GetAsync("/api/Contractors", ct));

public class RetrieveContractorsByFiltersQueryHandler(IHttpClientFactory f, ILogger<RetrieveContractorsByFiltersQueryHandler> l)
    : ApiHandler<RetrieveContractorsByFiltersQuery, List<ContractorResponse>>(f, l, (x, r, ct) =>
        x.GetAsync($"/api/Contractors/ByFilters?searchingPhrase={Uri.EscapeDataString(r.SearchingPhrase ?? "")}&sorting={r.Sorting}", ct));

public class RetrieveContractorsFromGUSQueryHandler(IHttpClientFactory f, ILogger<RetrieveContractorsFromGUSQueryHandler> l)
    : ApiHandler<RetrieveContractorsFromGUSQuery, RetrieveContractorsFromGUSQueryResponse>(f, l, (x, r, ct) => x.GetAsync($"/api/Contractors/ByNip/{r.Nip}/GUS", ct));

public class RetrieveContractorsFromLorvomexByNipQueryHandler(IHttpClientFactory f, ILogger<RetrieveContractorsFromLorvomexByNipQueryHandler> l)
    : ApiHandler<RetrieveContractorsFromLorvomexByNipQuery, RetrieveContractorsFromLorvomexQueryResponse>(f, l, (x, r, ct) => x.GetAsync($"/api/Contractors/ByNip/{r.Nip}", ct));

public class RetrieveContractorsFromLorvomexByPeselQueryHandler(IHttpClientFactory f, ILogger<RetrieveContractorsFromLorvomexByPeselQueryHandler> l)
    : ApiHandler<RetrieveContractorsFromLorvomexByPeselQuery, RetrieveContractorsFromLorvomexQueryResponse>(f, l, (x, r, ct) => x.GetAsync($"/api/Contractors/ByPesel/{r.Pesel}", ct));

public class AddContractorCommandHandler(IHttpClientFactory f, ILogger<AddContractorCommandHandler> l)
    : ApiHandler<AddContractorCommand, ContractorResponse>(f, l, (x, r, ct) => x.PostAsJsonAsync("/api/Contractors", r, ct));

public class UpdateContractorCommandHandler(IHttpClientFactory f, ILogger<UpdateContractorCommandHandler> l)
    : ApiHandler<UpdateContractorCommand, ContractorResponse>(f, l, (x, r, ct) => x.PutAsJsonAsync("/api/Contractors", r, ct));

public class UpdateContractorClientCardCommandHandler(IHttpClientFactory f, ILogger<UpdateContractorClientCardCommandHandler> l)
    : ApiHandler<UpdateContractorClientCardCommand>(f, l, (x, r, ct) => x.PutAsJsonAsync("/api/Contractors/UpdateClientCard", r, ct));
