/*
 * Validates a SettingsModel with FluentValidation. The contact fields must be filled in and well
 * formed. The sale price type must be chosen and must be a gross price. Each additional payment
 * method and each gift card is checked by its own validator, and one instance of each validator is
 * reused for every list item. The payment method validator can also check a single named property
 * and return its error messages as plain strings.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Settings.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Settings.Validators;

public class SettingModelValidator : AbstractValidator<SettingsModel>
{
    private readonly AdditionalPaymentMethodModelValidator additionalPaymentMethodValidator;
    private readonly GiftCardModelValidator giftCardModelValidator;

    public SettingModelValidator()
    {
        additionalPaymentMethodValidator = new AdditionalPaymentMethodModelValidator();
        giftCardModelValidator = new GiftCardModelValidator();
        
        RuleFor(s => s.ClientNumber)
            .NotEmpty()
            .WithMessage("Pole 'Numer klienta' jest wymagane");

        RuleFor(s => s.AccountManagerName)
            .NotEmpty()
            .WithMessage("Pole 'Nazwa opiekuna' jest wymagane");

        RuleFor(s => s.AccountManagerPhone)
            .NotEmpty()
            .WithMessage("Pole 'Numer telefonu' jest wymagane")
            .Must(s => new PhoneAttribute().IsValid(s))
            .WithMessage("Wprowadzono nieprawidłowy numer telefonu");

        RuleFor(s => s.AccountManagerEmail)
            .NotEmpty()
            .WithMessage("Pole 'Adres email' jest wymagane")
            .EmailAddress()
            .WithMessage("Wprowadzono nieprawidłowy adres email");

        RuleFor(s => s.SalePriceType)
            .NotEmpty()
            .WithMessage("Pole 'Typ cena sprzedaży' jest wymagane")
            .Must(s => s is null || s.Kind is Server.Shared.WellKnown.LorvomexEnums.PriceKind.Gross)
            .WithMessage("Wybrano nieprawidłową cenę sprzedaży. Cena sprzedaży musi być ceną brutto");
        
        // Each item is validated separately, and its errors carry the item's index in the property
        // path, such as AdditionalPaymentMethods[0].Name.
        RuleForEach(x => x.AdditionalPaymentMethods)
            .SetValidator(additionalPaymentMethodValidator);

        RuleForEach(x => x.GiftCards)
            .SetValidator(giftCardModelValidator);
    }
}

public class GiftCardModelValidator : AbstractValidator<GiftCardModel>
{
    public GiftCardModelValidator()
    {
        RuleFor(x => x.Product)
            .NotEmpty()
            .WithMessage("Pole 'Towar' jest wymagane");

        // Both zero and negative values fail this rule.
        RuleFor(x => x.Value)
            .GreaterThan(decimal.Zero)
            .WithMessage("Pole 'Wartość' musi być większe od 0");
    }
}

public class AdditionalPaymentMethodModelValidator : AbstractValidator<AdditionalPaymentMethodModel>
{
    public AdditionalPaymentMethodModelValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage("Pole 'Nazwa' jest wymagane");
    }

    /// <summary>
    /// Runs only the rules for the named property, for example "Name". It returns that property's
    /// error messages, or an empty array when the property is valid. The model is cast without a
    /// type check, so it must be an AdditionalPaymentMethodModel.
    /// </summary>
    public async Task<IEnumerable<string>> ValidateValueAsync(object? model, string propertyName)
    {
        var result = await ValidateAsync(
            ValidationContext<AdditionalPaymentMethodModel>.CreateWithOptions((AdditionalPaymentMethodModel)model!, x => x.IncludeProperties(propertyName))
        );

        if (result.IsValid)
            return Array.Empty<string>();
        
        return result.Errors.Select(e => e.ErrorMessage);
    }
}
