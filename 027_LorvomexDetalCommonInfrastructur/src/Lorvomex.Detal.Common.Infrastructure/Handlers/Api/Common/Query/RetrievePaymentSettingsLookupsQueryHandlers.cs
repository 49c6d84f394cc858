using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query;

// Słowniki kroku ustawień dokumentów i płatności w kreatorze firmy.
public class RetrieveAllDepartmentsQueryHandler(IHttpClientFactory f, ILogger<RetrieveAllDepartmentsQueryHandler> l)
    : ApiHandler<RetrieveAllDepartmentsQuery, RetrieveAllDepartmentsQueryReponse>(f, l, (x, r, ct) => x.GetAsync("api/Departments", ct));

public class RetrieveAllPaymentRegistriesQueryHandler(IHttpClientFactory f, ILogger<RetrieveAllPaymentRegistriesQueryHandler> l)
    : ApiHandler<RetrieveAllPaymentRegistriesQuery, RetrieveAllPaymentRegistriesQueryReponse>(f, l, (x, r, ct) => x.GetAsync("api/PaymentRegistries", ct));

public class RetrieveAllPaymentFormsByPaymentRegistryQueryHandler(IHttpClientFactory f, ILogger<RetrieveAllPaymentFormsByPaymentRegistryQueryHandler> l)
    : ApiHandler<RetrieveAllPaymentFormsByPaymentRegistryQuery, RetrieveAllPaymentFormsByPaymentRegistryQueryReponse>(f, l, (x, r, ct) =>
        x.GetAsync($"api/PaymentForms/ByPaymentRegister/{r.PaymentRegistryId}", ct));
