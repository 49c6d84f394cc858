/*
 * Lets the user pick one additional payment method from a dialog. The dialog is opened through
 * IDialogMessageService, and the call waits until it closes. A cancelled dialog gives null.
 * Otherwise the result is the AdditionalPaymentMethod that the AdditionalPaymentPickerDialog put
 * into its result data.
 */
using MudBlazor;

using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;

using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Services;

public class AdditionalPaymentPicker : IAdditionalPaymentPicker
{
    private readonly IDialogMessageService dialogMessageService;

    public AdditionalPaymentPicker(IDialogMessageService dialogMessageService)
    {
        this.dialogMessageService = dialogMessageService;
    }

    public async Task<AdditionalPaymentMethod?> PickAdditionalPayment()
    {
        // The close button is shown and backdrop clicks are ignored, so the dialog ends only
        // through that button or through the dialog's own result; awaiting Result suspends until
        // then.
        var dialogResult = await dialogMessageService.ShowNotification<AdditionalPaymentPickerDialog>(null,
                                                                                                       new DialogParameters(),
                                                                                                       new DialogOptions()
                                                                                                       {
                                                                                                           CloseButton = true,
                                                                                                           BackdropClick = false,
                                                                                                           NoHeader = false,
                                                                                                           FullScreen = false
                                                                                                       }).Result;

        // Closing through the close button counts as a cancel, so callers get null and must treat
        // it as "no method chosen".
        if (dialogResult.Canceled) return null;

        // The dialog must close with an AdditionalPaymentMethod as its data, because this cast
        // fails for any other type.
        return (AdditionalPaymentMethod)dialogResult.Data;
    }
}
