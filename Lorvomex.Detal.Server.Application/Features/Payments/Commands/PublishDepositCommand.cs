/*
 * MediatR command to post a deposit, validated by PublishDepositCommandValidator; the optional
 * AdditionalPaymentMethodId is set only through an object initializer and stays null otherwise.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Commands;

public record PublishDepositCommand(decimal Value, string Description, AppEnums.PaymentType PaymentType) : IRequest<IResult>
{
    public int? AdditionalPaymentMethodId { get; init; }
}
