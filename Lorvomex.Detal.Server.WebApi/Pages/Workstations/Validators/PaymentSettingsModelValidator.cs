using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

public class PaymentSettingsModelValidator : AbstractValidator<PaymentSettingsModel>
{
    public PaymentSettingsModelValidator()
    {
        // As in the gift card validator, errors are reported under the selected property while the
        // matching Id is tested for null.
        RuleFor(s => s.Registry).Must((x, y) => x.RegistryId is not null).WithMessage("Pole 'Rejestr pieniężny' jest wymagane");
        RuleFor(s => s.PaymentDocumentType).Must((x, y) => x.PaymentDocumentTypeId is not null).WithMessage("Pole 'Typ dokumentu wpłaty' jest wymagane");
        RuleFor(s => s.PaymentDocumentSerie).Must((x, y) => x.PaymentDocumentSerieId is not null).WithMessage("Pole 'Seria dokumentu wpłaty' jest wymagane");
        RuleFor(s => s.WithdrawalDocumentType).Must((x, y) => x.WithdrawalDocumentTypeId is not null).WithMessage("Pole 'Typ dokumentu wypłaty' jest wymagane");
        RuleFor(s => s.WithdrawalDocumentSerie).Must((x, y) => x.WithdrawalDocumentSerieId is not null).WithMessage("Pole 'Seria dokumentu wypłaty' jest wymagane");
    }
}
