using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query;

// Słowniki kroku ustawień dokumentów i płatności w kreatorze firmy.
public class RetrieveAllDepartmentsQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllDepartmentsQueryHandler> logger)
    : ApiHandler<RetrieveAllDepartmentsQuery, RetrieveAllDepartmentsQueryReponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync("api/Departments", ct));

/// <summary>
/// Departments and registries take no parameters; the request object is ignored.
/// </summary>
public class RetrieveAllPaymentRegistriesQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllPaymentRegistriesQueryHandler> logger)
    : ApiHandler<RetrieveAllPaymentRegistriesQuery, RetrieveAllPaymentRegistriesQueryReponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync("api/PaymentRegistries", ct));

/// <summary>
/// Forms are listed per payment registry, so a registry id has to be chosen before this query is
/// sent.
/// </summary>
public class RetrieveAllPaymentFormsByPaymentRegistryQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllPaymentFormsByPaymentRegistryQueryHandler> logger)
    : ApiHandler<RetrieveAllPaymentFormsByPaymentRegistryQuery, RetrieveAllPaymentFormsByPaymentRegistryQueryReponse>(httpClientFactory, logger, (x, r, ct) =>
        x.GetAsync($"api/PaymentForms/ByPaymentRegister/{r.PaymentRegistryId}", ct));
