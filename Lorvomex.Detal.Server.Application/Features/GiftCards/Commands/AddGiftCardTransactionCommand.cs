/*
 * MediatR request to record a transaction of the given value against a gift card release id; the
 * answer wraps an integer id in IResult.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;

public record AddGiftCardTransactionCommand(int GiftCardReleaseId, decimal TransactionValue)
    : IRequest<IResult<AddGiftCardTransactionCommand.Response>>
{
    public record Response(int Id);
}
