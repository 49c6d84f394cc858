using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.GiftCards;

/// <summary>
/// The whole command is posted, and the created transaction comes back as its nested Response.
/// </summary>
public class AddGiftCardTransactionCommandHandler(IHttpClientFactory httpClientFactory, ILogger<AddGiftCardTransactionCommandHandler> logger)
    : ApiHandler<AddGiftCardTransactionCommand, AddGiftCardTransactionCommand.Response>(httpClientFactory, logger, (x, r, ct) => x.PostAsJsonAsync("/api/GiftCards/Transaction", r, ct));

/// <summary>
/// Deletes by transaction id in the path; no body is returned.
/// </summary>
public class DeleteGiftCardTransactionCommandHandler(IHttpClientFactory httpClientFactory, ILogger<DeleteGiftCardTransactionCommandHandler> logger)
    : ApiHandler<DeleteGiftCardTransactionCommand>(httpClientFactory, logger, (x, r, ct) => x.DeleteAsync($"/api/GiftCards/Transaction/{r.GiftCardTransactionId}", ct));

/// <summary>
/// No response payload; the caller sees only success or failure.
/// </summary>
public class ReleaseGiftCardCommandHandler(IHttpClientFactory httpClientFactory, ILogger<ReleaseGiftCardCommandHandler> logger)
    : ApiHandler<ReleaseGiftCardCommand>(httpClientFactory, logger, (x, r, ct) => x.PostAsJsonAsync("/api/GiftCards/Release", r, ct));
