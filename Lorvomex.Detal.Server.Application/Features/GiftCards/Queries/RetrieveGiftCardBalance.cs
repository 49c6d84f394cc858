/*
 * MediatR query that looks a gift card up by its number string and answers with a release id and a
 * decimal balance wrapped in IResult.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;

public record RetrieveGiftCardBalanceQuery(string CardNumber) : IRequest<IResult<RetrieveGiftCardBalanceQuery.Response>>
{
    public record Response(int GiftCardRelease, decimal CardBalance);
}
