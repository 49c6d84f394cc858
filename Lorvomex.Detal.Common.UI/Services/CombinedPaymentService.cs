/*
 * Runs the full-screen combined-payment dialog and turns its result into CombinedPaymentDto items.
 * The amount to pay, the gift-card restriction and the current CardPaymentRealized handlers are
 * passed to the dialog as parameters. The dialog reports card terminal payments back through those
 * handlers while it is open. When it closes, each CombinedPaymentModel is mapped to an
 * AppEnums.PaymentType together with its value, its additional-payment id and its gift-card
 * release id.
 */
using MudBlazor;
using zaltelin.Fiscalization.Abstractions.Models;

using Lorvomex.Detal.Common.Business.Data;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Services;

/// <summary>
/// Handler that the dialog invokes with the terminal's payment details once a card payment goes
/// through; it answers asynchronously with a bool.
/// </summary>
public delegate Task<bool> CardPaymentRealized(TerminalPaymentDetails terminalPaymentDetails);

public interface ICombinedPaymentService
{
    event CardPaymentRealized CardPaymentRealized;

    /// <summary>
    /// Only calls made through this interface get the default of false for
    /// disallowGiftCardPayments; the class method has no default.
    /// </summary>
    Task<List<CombinedPaymentDto>> GetCombinedPayments(decimal valueToPay, bool disallowGiftCardPayments = false);
}

public class CombinedPaymentService : ICombinedPaymentService
{
    private readonly IDialogMessageService _dialogMessageService;

    /// <summary>
    /// Subscribe before calling GetCombinedPayments. The delegate value is read when the parameters
    /// are built, so handlers added later never reach an open dialog.
    /// </summary>
    public event CardPaymentRealized? CardPaymentRealized;

    public CombinedPaymentService(IDialogMessageService dialogMessageService)
    {
        _dialogMessageService = dialogMessageService;
    }

    public async Task<List<CombinedPaymentDto>> GetCombinedPayments(decimal valueToPay, bool disallowGiftCardPayments)
    {
        // The dialog has no header, fills the screen and ignores backdrop clicks. It closes only
        // with a result or a cancel.
        var dialogResult = await _dialogMessageService.ShowNotification<CombinedPayment>(null,
                                                                                          new DialogParameters
                                                                                          {
                                                                                              { nameof(CombinedPayment.CardPaymentRealized), CardPaymentRealized },
                                                                                              { nameof(CombinedPayment.ToPay), valueToPay },
                                                                                              { nameof(CombinedPayment.DisallowGiftCardPayment), disallowGiftCardPayments }
                                                                                          },
                                                                                          new DialogOptions()
                                                                                          {
                                                                                              BackdropClick = false,
                                                                                              NoHeader = true,
                                                                                              FullScreen = true,
                                                                                          }).Result;

        // A cancel returns an empty list, the same as a completed dialog with no payments.
        if (dialogResult.Canceled) return new List<CombinedPaymentDto>();

        // A completed dialog must return a List<CombinedPaymentModel> as its data.
        var paymentModels = (List<CombinedPaymentModel>)dialogResult.Data;

        var payments = new List<CombinedPaymentDto>();
        foreach (var payment in paymentModels)
        {
            // Each of the four model types maps to the payment type of the same name. Any other
            // value throws NotImplementedException, which aborts the whole conversion.
            var paymentType = payment.Type switch
            {
                CombinedPaymentModel.CombinedPaymentType.Card => AppEnums.PaymentType.Card,
                CombinedPaymentModel.CombinedPaymentType.Cash => AppEnums.PaymentType.Cash,
                CombinedPaymentModel.CombinedPaymentType.AdditionalPayment => AppEnums.PaymentType.AdditionalPayment,
                CombinedPaymentModel.CombinedPaymentType.GiftCard => AppEnums.PaymentType.GiftCard,
                _ => throw new NotImplementedException()
            };
            // AdditionalPaymentMethodId is null when the model has no additional payment attached.
            payments.Add(new CombinedPaymentDto(paymentType, payment.Value)
            {
                AdditionalPaymentMethodId = payment.AdditionalPayment?.Id,
                GiftCardReleaseId = payment.GiftCardReleaseId
            });
        }

        return payments;
    }
}
