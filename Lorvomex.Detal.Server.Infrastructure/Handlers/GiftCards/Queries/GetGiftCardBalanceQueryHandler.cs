/*
 * Answers a gift card balance query by looking the card number up in the gift card repository and
 * wrapping the outcome in a result object. A missing record becomes a failure; otherwise the
 * response carries the record's GiftCardRelease and CardBalance, in that order.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;
using System;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Domain.Common.Repositories;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.GiftCards.Queries;

public class GetGiftCardBalanceQueryHandler : IRequestHandler<RetrieveGiftCardBalanceQuery, IResult<RetrieveGiftCardBalanceQuery.Response>>
{
    private readonly IGiftCardRepository giftCardRepository;

    public GetGiftCardBalanceQueryHandler(IGiftCardRepository giftCardRepository)
    {
        this.giftCardRepository = giftCardRepository;
    }

    public async Task<IResult<RetrieveGiftCardBalanceQuery.Response>> Handle(RetrieveGiftCardBalanceQuery request, CancellationToken cancellationToken)
    {
        var result = await giftCardRepository.GetBalanceByCardNumber(request.CardNumber);

        // A null from the repository is the only explicit failure path, and it returns NOT_FOUND
        // with no message text.
        if (result == null)
        {
            return Result<RetrieveGiftCardBalanceQuery.Response>.Fail(ErrorCode.NOT_FOUND);
        }

        return Result<RetrieveGiftCardBalanceQuery.Response>.Success(new(result.GiftCardRelease, result.CardBalance));
    }
}
