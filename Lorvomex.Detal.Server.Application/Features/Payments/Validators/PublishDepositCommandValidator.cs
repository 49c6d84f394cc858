/*
 * FluentValidation rules for PublishDepositCommand: Value must be strictly positive, so 0 or -5
 * fail, and PaymentType must be a defined AppEnums.PaymentType member.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Validators;

public class PublishDepositCommandValidator : AbstractValidator<PublishDepositCommand>
{
    public PublishDepositCommandValidator()
    {
        RuleFor(x => x.Value).GreaterThan(0);
        RuleFor(x => x.PaymentType).IsInEnum();
    }
}
