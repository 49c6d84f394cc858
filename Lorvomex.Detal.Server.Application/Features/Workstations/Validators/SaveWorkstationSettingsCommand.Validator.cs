/*
 * Validates a command that saves a workstation's settings, using FluentValidation. The top-level
 * validator checks the workstation and warehouse identifiers. It then hands each settings section
 * to a nested validator: one for sales documents, one for payment methods, one for gift cards and
 * one for standalone warehouse documents. Gift-card settings and each entry in the list of
 * additional payment methods are checked only when the command's matching enabling flag is true.
 * Identifier fields go through the shared Id() rule and marker fields through Marker().
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Validators
{
    public class SaveWorkstationSettingsCommandValidator : AbstractValidator<SaveWorkstationSettingsCommand>
    {
        public SaveWorkstationSettingsCommandValidator()
        {
            RuleFor(x => x.WorkstationId)
                .Id();

            RuleFor(x => x.WarehouseId)
                .Id();

            // Apply validation rules to child objects
            RuleFor(x => x.ReceiptDocumentSettings).SetValidator(new DocumentSettingsValidator());
            // Invoice settings use the same validator as receipt settings, so a change to
            // DocumentSettingsValidator affects both sections; cash and card settings below
            // likewise share PaymentMethodSettingsValidator.
            RuleFor(x => x.InvoiceDocumentSettings).SetValidator(new DocumentSettingsValidator());
            RuleFor(x => x.CashPaymentSettings).SetValidator(new PaymentMethodSettingsValidator());
            RuleFor(x => x.CardPaymentSettings).SetValidator(new PaymentMethodSettingsValidator());
            // The When condition guards only this rule, so while isGiftCardsEnabled is false the
            // gift-card settings are not validated at all, whatever they contain.
            RuleFor(x => x.GiftCardsSettings).SetValidator(new GiftCardsSettingsValidator()).When(x => x.isGiftCardsEnabled);
            RuleFor(x => x.StandaloneWarehouseDocumentSettings).SetValidator(new WarehouseDocumentSettingsValidator());

            // Apply validation rules to child objects in lists
            RuleForEach(x => x.AdditionalPaymentSettings).SetValidator(new PaymentMethodSettingsValidator()).When(x => x.isAdditionalPaymentEnabled);
        }

        /// <summary>
        /// Every identifier and the marker are checked unconditionally here, unlike the payment
        /// validators, where the payment form is optional.
        /// </summary>
        public class DocumentSettingsValidator : AbstractValidator<SaveWorkstationSettingsCommand.DocumentSettings>
        {
            public DocumentSettingsValidator()
            {
                RuleFor(x => x.DocumentTypeId)
                    .Id();

                RuleFor(x => x.DocumentSerieId)
                    .Id();

                RuleFor(x => x.DepartmentId)
                    .Id();

                RuleFor(x => x.PaymentRegistryId)
                    .Id();

                RuleFor(x => x.PaymentFormId)
                    .Id();

                RuleFor(x => x.KindId)
                    .Id();

                RuleFor(x => x.CatalogId)
                    .Id();

                RuleFor(x => x.MarkerId)
                    .Marker();
            }
        }

        public class PaymentMethodSettingsValidator : AbstractValidator<SaveWorkstationSettingsCommand.PaymentMethodSettings>
        {
            public PaymentMethodSettingsValidator()
            {
                RuleFor(x => x.PaymentDocumentTypeId).Id();
                RuleFor(x => x.PaymentDocumentSerieId).Id();
                RuleFor(x => x.WithdrawalDocumentTypeId).Id();
                RuleFor(x => x.WithdrawalDocumentSerieId).Id();
                RuleFor(x => x.RegistryId).Id();

                // PaymentFormId is nullable and optional: a null value skips the Id() check
                // entirely and passes, while any set value must satisfy it.
                When(x => x.PaymentFormId.HasValue, () =>
                {
                    RuleFor(x => x.PaymentFormId).Id();
                });
            }
        }

        public class GiftCardsSettingsValidator : AbstractValidator<SaveWorkstationSettingsCommand.GiftCardSettings>
        {
            public GiftCardsSettingsValidator()
            {
                RuleFor(x => x.DepartmentId).Id();
                RuleFor(x => x.PaymentDocumentTypeId).Id();
                RuleFor(x => x.PaymentDocumentSerieId).Id();
                RuleFor(x => x.WarehouseDocumentTypeId).Id();
                RuleFor(x => x.WarehouseDocumentSerieId).Id();
                RuleFor(x => x.RegistryId).Id();

                // The payment form is handled the same way as in payment methods, while every
                // other gift-card identifier above is required to pass Id().
                When(x => x.PaymentFormId.HasValue, () =>
                {
                    RuleFor(x => x.PaymentFormId).Id();
                });
            }
        }

        /// <summary>
        /// Checks the same fields as DocumentSettingsValidator except the payment registry and
        /// payment form, which are not validated for standalone warehouse documents.
        /// </summary>
        public class WarehouseDocumentSettingsValidator : AbstractValidator<SaveWorkstationSettingsCommand.WarehouseDocumentSettings>
        {
            public WarehouseDocumentSettingsValidator()
            {
                RuleFor(x => x.DocumentTypeId).Id();
                RuleFor(x => x.DocumentSerieId).Id();
                RuleFor(x => x.DepartmentId).Id();
                RuleFor(x => x.KindId).Id();
                RuleFor(x => x.CatalogId).Id();
                RuleFor(x => x.MarkerId).Marker();
            }
        }
    }
}
