/*
 * Validates an invoice-issuing command with FluentValidation. The outer validator checks header
 * fields and requires the gross total to match the sum of positions, the sum of payments, and net
 * plus VAT. Nested validators check the buyer, each position and each payment.
 */
using System.Linq;
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Validators;

public class IssueInvoiceCommandValidator : AbstractValidator<IssueInvoiceCommand>
{
  public IssueInvoiceCommandValidator()
  {
    RuleFor(x => x.Guid).NotEmpty();
    RuleFor(x => x.IssueDateUtc).BetweenSqlDateTime();

    RuleFor(x => x.Buyer).NotNull().SetValidator(new ContractorValidator());

    RuleFor(x => x.Positions)
      .NotEmpty()
      .DependentRules(() =>
      {
        // Decimal equality is exact, with no rounding tolerance: positions of 10.00 and 5.50 gross
        // require ValueGross of exactly 15.50.
        RuleFor(x => x.ValueGross)
          .Must((x, y) => x.Positions.Sum(z => z.ValueGross) == y)
          .WithMessage("'{PropertyName}' must be equals to sum of positions 'ValueGross'.");
      });

    RuleFor(x => x.Payments)
      .NotEmpty()
      .DependentRules(() =>
      {
        // Together with the positions rule, ValueGross must equal both sums at once, so positions
        // and payments must balance each other.
        RuleFor(x => x.ValueGross)
          .Must((x, y) => x.Payments.Sum(z => z.PaymentValue) == y)
          .WithMessage("'{PropertyName}' must be equals to sum of payments 'PaymentValue'.");
      });

    RuleFor(x => x.ValueGross)
      .GreaterThan(decimal.Zero)
      .Must((x, y) => (x.ValueNet + x.ValueVat) == y)
      .WithMessage("'{PropertyName}' must be equals to sum of 'ValueNet' and 'ValueVat'.");

    RuleFor(x => x.ValueNet)
      .GreaterThan(decimal.Zero);

    RuleFor(x => x.ValueVat)
      .GreaterThanOrEqualTo(decimal.Zero);

    RuleForEach(x => x.Positions).SetValidator(new PositionValidator());

    RuleForEach(x => x.Payments).SetValidator(new PaymentValidator());
  }

  public class ContractorValidator : AbstractValidator<IssueInvoiceCommand.Contractor>
  {
    public ContractorValidator()
    {
      RuleFor(x => x.Id).Id();
    }
  }

  public class PositionValidator : AbstractValidator<IssueInvoiceCommand.Position>
  {
    public PositionValidator()
    {
      RuleFor(x => x.Guid).NotEmpty();
      RuleFor(x => x.No).GreaterThan(0);
      RuleFor(x => x.ProductId).Id();
      RuleFor(x => x.VatRateId).Id();

      RuleFor(x => x.UserQuantity).GreaterThan(decimal.Zero);
      RuleFor(x => x.UserUnit).NotEmpty();

      RuleFor(x => x.PriceGross)
        .GreaterThan(decimal.Zero);

      RuleFor(x => x.ValueNet)
        .GreaterThan(decimal.Zero);

      RuleFor(x => x.ValueGross)
        .GreaterThan(decimal.Zero)
        .Must((x, y) => (x.ValueNet + x.ValueVat) == y)
        .WithMessage("'{PropertyName}' must be equals to sum of 'ValueNet' and 'ValueVat'.");

      RuleFor(x => x.ValueVat)
        .GreaterThanOrEqualTo(decimal.Zero);
    }
  }

  public class PaymentValidator : AbstractValidator<IssueInvoiceCommand.Payment>
  {
    public PaymentValidator()
    {
      RuleFor(x => x.PaymentType).IsInEnum();
      RuleFor(x => x.PaymentValue).GreaterThan(decimal.Zero);
      RuleFor(x => x.AdditionalPaymentMethodId)
        .NotNull()
        .When(x => x.PaymentType == AppEnums.PaymentType.AdditionalPayment)
        .WithMessage("{PropertyName} must not be null when 'PaymentType' equals AdditionalPayment.");
    }
  }
}
