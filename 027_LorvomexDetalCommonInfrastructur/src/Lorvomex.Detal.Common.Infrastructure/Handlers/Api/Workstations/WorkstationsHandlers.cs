using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Workstations;

// Rejestracja stanowiska odbywa się w kreatorze firmy, przed zalogowaniem: klient publiczny.
public class IsWorkstationExistByMachineNameQueryHandler(IHttpClientFactory f, ILogger<IsWorkstationExistByMachineNameQueryHandler> l)
    : ApiHandler<IsWorkstationExistByMachineNameQuery>(f, l, (x, r, ct) =>
        x.SendAsync(new HttpRequestMessage(HttpMethod.Head, $"/api/Workstations?machineName={Uri.EscapeDataString(r.MachineName)}"), ct), "LorvomexDetalPublic");

public class SaveWorkstationCommandHandler(IHttpClientFactory f, ILogger<SaveWorkstationCommandHandler> l)
    : ApiHandler<SaveWorkstationCommand, SaveWorkstationCommandResponse>(f, l, (x, r, ct) => x.PostAsJsonAsync("/api/Workstations", r, ct), "LorvomexDetalPublic");

public class SaveWorkstationSettingsCommandHandler(IHttpClientFactory f, ILogger<SaveWorkstationSettingsCommandHandler> l)
    : ApiHandler<SaveWorkstationSettingsCommand>(f, l, (x, r, ct) => x.PutAsJsonAsync("/api/Workstations", r, ct));

public class RetrieveCurrentWorkStationSettingsQueryHandler(IHttpClientFactory f, ILogger<RetrieveCurrentWorkStationSettingsQueryHandler> l)
    : ApiHandler<RetrieveCurrentWorkStationSettingsQuery, RetrieveCurrentWorkStationSettingsQueryResponse>(f, l, (x, r, ct) => x.GetAsync("/api/Workstations/Settings", ct));

public class CheckAdditionalPaymentConfigurationQueryHandler(IHttpClientFactory f, ILogger<CheckAdditionalPaymentConfigurationQueryHandler> l)
    : ApiHandler<CheckAdditionalPaymentConfigurationQuery>(f, l, (x, r, ct) => x.GetAsync($"/api/Workstations/AdditionalPaymentConfiguration/{r.AdditionalPaymentMethodId}", ct));

public class CheckGiftCardConfigurationQueryHandler(IHttpClientFactory f, ILogger<CheckGiftCardConfigurationQueryHandler> l)
    : ApiHandler<CheckGiftCardConfigurationQuery>(f, l, (x, r, ct) => x.GetAsync("/api/Workstations/GiftCardConfiguration", ct));
