/*
 * Positional record command that deletes one gift card transaction by its id and returns a plain
 * IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;

public record DeleteGiftCardTransactionCommand
	(int GiftCardTransactionId)
	: IRequest<IResult>
{ }
