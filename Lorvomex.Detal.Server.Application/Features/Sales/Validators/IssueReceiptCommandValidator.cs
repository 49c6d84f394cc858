/*
 * Validates a receipt-issuing command with FluentValidation: header fields and totals are checked
 * here, and the buyer, each position and each payment go to nested validators. Gross is
 * cross-checked three ways: it must equal net plus VAT, the sum of position gross values, and the
 * sum of payment values. Both sum checks are dependent rules, so each runs only after its
 * collection passed NotEmpty, which keeps Sum off a null list.
 */
using System.Linq;
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Validators;

public class IssueReceiptCommandValidator : AbstractValidator<IssueReceiptCommand>
{
    public IssueReceiptCommandValidator()
    {
        RuleFor(x => x.Guid)
            .NotEmpty();

        RuleFor(x => x.IssueDateUtc)
            .BetweenSqlDateTime();

        RuleFor(x => x.FiscalNumber)
            .GreaterThan(0);

        // FluentValidation does not run a child validator on a null property, so a command without
        // a buyer passes this rule.
        RuleFor(x => x.Buyer)
            .SetValidator(new ContractorValidator());

        RuleFor(x => x.Positions)
            .NotEmpty()
            .DependentRules(() =>
            {
                // Equality is exact, with no rounding tolerance. Example: positions worth 10.00
                // and 5.50 require ValueGross 15.50, and 15.49 fails.
                RuleFor(x => x.ValueGross)
                    .Must((x, y) => x.Positions.Sum(z => z.ValueGross) == y)
                        .WithMessage("'{PropertyName}' must be equals to sum of positions 'ValueGross'.");
            });

        RuleFor(x => x.Payments)
            .NotEmpty()
            .DependentRules(() =>
            {
                // A receipt split into payments of 20.00 and 3.00 needs ValueGross 23.00, so
                // payments must cover the total exactly, no more and no less.
                RuleFor(x => x.ValueGross)
                    .Must((x, y) => x.Payments.Sum(z => z.PaymentValue) == y)
                        .WithMessage("'{PropertyName}' must be equals to sum of payments 'PaymentValue'.");
            });

        // Example: net 100.00 and VAT 23.00 require gross 123.00.
        RuleFor(x => x.ValueGross)
            .GreaterThan(0)
                .Must((x, y) => x.ValueNet + x.ValueVat == y)
                    .WithMessage("'{PropertyName}' must be equals to sum of 'ValueNet' and 'ValueVat'.");

        RuleFor(x => x.ValueNet)
            .GreaterThan(0);

        // Zero is allowed here, unlike net and gross, so VAT-exempt totals pass.
        RuleFor(x => x.ValueVat)
            .GreaterThanOrEqualTo(0);

        RuleForEach(x => x.Positions)
            .SetValidator(new PositionValidator());

        RuleForEach(x => x.Payments)
            .SetValidator(new PaymentValidator());
    }

    public class ContractorValidator : AbstractValidator<IssueReceiptCommand.Contractor>
    {
        public ContractorValidator()
        {
            // NIP and PESEL are checked only when filled in and no Id is given; once an Id is
            // present, either field may hold any text.
            When(x => !string.IsNullOrWhiteSpace(x.Nip) && !x.Id.HasValue,
                () =>
                {
                    RuleFor(x => x.Nip).Nip();
                });

            When(x => !string.IsNullOrWhiteSpace(x.Pesel) && !x.Id.HasValue,
                () =>
                {
                    RuleFor(x => x.Pesel).Pesel();
                });
        }
    }

    public class PositionValidator : AbstractValidator<IssueReceiptCommand.Position>
    {
        public PositionValidator()
        {
            RuleFor(x => x.Guid)
                .NotEmpty();

            RuleFor(x => x.No)
                .GreaterThan(0);

            RuleFor(x => x.ProductId)
                .Id();

            RuleFor(x => x.VatRateId)
                .Id();

            RuleFor(x => x.UserQuantity)
                .GreaterThan(decimal.Zero);

            RuleFor(x => x.UserUnit)
                .NotEmpty();

            RuleFor(x => x.PriceGross)
                .GreaterThan(0);

            RuleFor(x => x.ValueNet)
                .GreaterThan(0);

            // Same net plus VAT rule as the header, applied to each position on its own.
            RuleFor(x => x.ValueGross)
                .GreaterThan(0)
                    .Must((x, y) => x.ValueNet + x.ValueVat == y)
                        .WithMessage("'{PropertyName}' must be equals to sum of 'ValueNet' and 'ValueVat'.");

            RuleFor(x => x.ValueVat)
                .GreaterThanOrEqualTo(0);
        }
    }

    public class PaymentValidator : AbstractValidator<IssueReceiptCommand.Payment>
    {
        public PaymentValidator()
        {
            // Rejects numeric values that match no PaymentType member.
            RuleFor(x => x.PaymentType)
                .IsInEnum();

            RuleFor(x => x.PaymentValue)
                .GreaterThan(0);

            // Only AdditionalPayment needs a method id; for other types the id is not checked and
            // may be set or null.
            When(x => x.PaymentType == AppEnums.PaymentType.AdditionalPayment, () =>
             {
                 RuleFor(x => x.AdditionalPaymentMethodId)
                     .NotNull()
                         .WithMessage("{PropertyName} must not be null when 'PaymentType' equals AdditionalPayment.");
             });
        }
    }
}
