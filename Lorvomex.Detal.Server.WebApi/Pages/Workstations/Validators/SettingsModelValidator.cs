/*
 * Validates a workstation's settings: the warehouse must be filled, the receipt, invoice,
 * card-payment and cash-payment sections are always passed to their own nested validators, and the
 * gift card, standalone warehouse document and additional payment sections are checked only while
 * their enable flags are true.
 */
using FluentValidation;
using MudBlazor;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

public class SettingsModelValidator : AbstractValidator<SettingsModel>
{
    public SettingsModelValidator()
    {
        RuleFor(s => s.Warehouse)
            .NotEmpty().WithMessage("Pole 'Magazyn' jest wymagane");

        RuleFor(s => s.ReceiptDocumentSettings)
            .SetValidator(new DocumentSettingsModelValidator());

        RuleFor(s => s.InvoiceDocumentSettings)
            .SetValidator(new DocumentSettingsModelValidator());

        RuleFor(s => s.CardPaymentSettings)
            .SetValidator(new PaymentSettingsModelValidator());

        RuleFor(s => s.CashPaymentSettings)
            .SetValidator(new PaymentSettingsModelValidator());

        // While the flag is false, gift card values in the model produce no errors, however
        // incomplete.
        When(s => s.IsGiftCardEnable, () =>
        {
            RuleFor(s => s.GiftCardSettings)
                .SetValidator(new GiftCardSettingsModelValidator());
        });

        When(s => s.IsStandaloneWarehouseDocumentEnable, () =>
        {
            RuleFor(s => s.StandaloneWarehouseDocumentSettings)
                .SetValidator(new StandaloneWarehouseDocumentSettingsModelValidator());
        });

        When(s => s.IsAdditionalPaymentEnable, () =>
        {
            // Each list element is checked separately by the payment validator, so an empty list
            // yields no errors.
            RuleForEach(s => s.AdditionalPaymentSettings)
                .SetValidator(new PaymentSettingsModelValidator());
        });
    }
}
