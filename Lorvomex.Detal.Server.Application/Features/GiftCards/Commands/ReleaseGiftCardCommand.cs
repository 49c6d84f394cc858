/*
 * Command that releases a gift card, given its id and card number, together with a list of
 * payments. Each payment names a payment type, a value and an optional additional payment method
 * id.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;

public record ReleaseGiftCardCommand
	(int GiftCardId, string CardNumber, IReadOnlyList<ReleaseGiftCardCommand.Payment> Payments)
	: IRequest<IResult>
{
	public record Payment
		(AppEnums.PaymentType PaymentType, decimal PaymentValue, int? AdditionalPaymentMethodId);
}
