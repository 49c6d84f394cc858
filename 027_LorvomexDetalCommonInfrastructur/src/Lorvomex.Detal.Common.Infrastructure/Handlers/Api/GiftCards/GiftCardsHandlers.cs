using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.GiftCards;

public class AddGiftCardTransactionCommandHandler(IHttpClientFactory f, ILogger<AddGiftCardTransactionCommandHandler> l)
    : ApiHandler<AddGiftCardTransactionCommand, AddGiftCardTransactionCommand.Response>(f, l, (x, r, ct) => x.PostAsJsonAsync("/api/GiftCards/Transaction", r, ct));

public class DeleteGiftCardTransactionCommandHandler(IHttpClientFactory f, ILogger<DeleteGiftCardTransactionCommandHandler> l)
    : ApiHandler<DeleteGiftCardTransactionCommand>(f, l, (x, r, ct) => x.DeleteAsync($"/api/GiftCards/Transaction/{r.GiftCardTransactionId}", ct));

public class ReleaseGiftCardCommandHandler(IHttpClientFactory f, ILogger<ReleaseGiftCardCommandHandler> l)
    : ApiHandler<ReleaseGiftCardCommand>(f, l, (x, r, ct) => x.PostAsJsonAsync("/api/GiftCards/Release", r, ct));
