using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Workstations;

// Rejestracja stanowiska odbywa się w kreatorze firmy, przed zalogowaniem: klient publiczny.
public class IsWorkstationExistByMachineNameQueryHandler(IHttpClientFactory httpClientFactory, ILogger<IsWorkstationExistByMachineNameQueryHandler> logger)
    : ApiHandler<IsWorkstationExistByMachineNameQuery>(httpClientFactory, logger, (x, r, ct) =>
        x.SendAsync(new HttpRequestMessage(HttpMethod.Head, $"/api/Workstations?machineName={Uri.EscapeDataString(r.MachineName)}"), ct), "LorvomexDetalPublic");

/// <summary>
/// Also uses the public client, because saving happens in the company wizard before any token
/// exists.
/// </summary>
public class SaveWorkstationCommandHandler(IHttpClientFactory httpClientFactory, ILogger<SaveWorkstationCommandHandler> logger)
    : ApiHandler<SaveWorkstationCommand, SaveWorkstationCommandResponse>(httpClientFactory, logger, (x, r, ct) => x.PostAsJsonAsync("/api/Workstations", r, ct), "LorvomexDetalPublic");

/// <summary>
/// Uses the default LorvomexDetal client, not the public one.
/// </summary>
public class SaveWorkstationSettingsCommandHandler(IHttpClientFactory httpClientFactory, ILogger<SaveWorkstationSettingsCommandHandler> logger)
    : ApiHandler<SaveWorkstationSettingsCommand>(httpClientFactory, logger, (x, r, ct) => x.PutAsJsonAsync("/api/Workstations", r, ct));

public class RetrieveCurrentWorkStationSettingsQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveCurrentWorkStationSettingsQueryHandler> logger)
    : ApiHandler<RetrieveCurrentWorkStationSettingsQuery, RetrieveCurrentWorkStationSettingsQueryResponse>(httpClientFactory, logger, (x, r, ct) => x.GetAsync("/api/Workstations/Settings", ct));

/// <summary>
/// The method id goes into the path. No payload comes back; whether it is configured shows only as
/// success or failure.
/// </summary>
public class CheckAdditionalPaymentConfigurationQueryHandler(IHttpClientFactory httpClientFactory, ILogger<CheckAdditionalPaymentConfigurationQueryHandler> logger)
    : ApiHandler<CheckAdditionalPaymentConfigurationQuery>(httpClientFactory, logger, (x, r, ct) => x.GetAsync($"/api/Workstations/AdditionalPaymentConfiguration/{r.AdditionalPaymentMethodId}", ct));

/// <summary>
/// Only success or failure tells whether gift cards are configured for this workstation.
/// </summary>
public class CheckGiftCardConfigurationQueryHandler(IHttpClientFactory httpClientFactory, ILogger<CheckGiftCardConfigurationQueryHandler> logger)
    : ApiHandler<CheckGiftCardConfigurationQuery>(httpClientFactory, logger, (x, r, ct) => x.GetAsync("/api/Workstations/GiftCardConfiguration", ct));
