using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

public class GiftCardSettingsModelValidator : AbstractValidator<GiftCardSettingsModel>
{
    public GiftCardSettingsModelValidator()
    {
        // Each rule is keyed to the selected property, so its error appears under that name, but
        // the check reads the matching Id. The selected value itself is ignored.
        RuleFor(s => s.Registry).Must((x, y) => x.RegistryId is not null).WithMessage("Pole 'Rejestr pieniężny' jest wymagane");
        RuleFor(s => s.PaymentDocumentType).Must((x, y) => x.PaymentDocumentTypeId is not null).WithMessage("Pole 'Typ dokumentu wpłaty' jest wymagane");
        RuleFor(s => s.PaymentDocumentSerie).Must((x, y) => x.PaymentDocumentSerieId is not null).WithMessage("Pole 'Seria dokumentu wpłaty' jest wymagane");
        RuleFor(s => s.Department).Must((x, y) => x.DepartmentId is not null).WithMessage("Pole 'Dział' jest wymagane");
        RuleFor(s => s.WarehouseDocumentType).Must((x, y) => x.WarehouseDocumentTypeId is not null).WithMessage("Pole 'Typ dokumentu wydania' jest wymagane");
        RuleFor(s => s.WarehouseDocumentSerie).Must((x, y) => x.WarehouseDocumentSerieId is not null).WithMessage("Pole 'Seria dokumentu wydania' jest wymagane");
    }

    /// <summary>
    /// propertyName must be a rule's property, e.g. "Registry" rather than "RegistryId". Otherwise
    /// no rule runs and the result is empty. model must be a GiftCardSettingsModel or the cast
    /// throws.
    /// </summary>
    public async Task<IEnumerable<string>> ValidateValue(object model, string propertyName)
    {
        var result = await ValidateAsync(ValidationContext<GiftCardSettingsModel>.CreateWithOptions((GiftCardSettingsModel)model, x => x.IncludeProperties(propertyName)));
        return result.IsValid ? Array.Empty<string>() : result.Errors.Select(e => e.ErrorMessage);
    }
}
