/*
 * Asks the user to scan a gift card or client card in a modal waiting dialog and returns the
 * scanned number. Both public methods share one private routine, which passes title and message as
 * component parameters and reads the dialog's result data.
 */
using MudBlazor;

using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public interface ICardScannerDialogService
{
    Task<string> GetGiftCardNumberAsync();
    Task<string> GetClientCardNumberAsync();
}

public class CardScannerDialogService : ICardScannerDialogService
{
    private IDialogMessageService _dialogMessageService;


    public CardScannerDialogService(IDialogMessageService dialogMessageService)
    {
        _dialogMessageService = dialogMessageService;
    }

    public async Task<string> GetGiftCardNumberAsync()
    {
        return await ShowCardScanDialog("Skanowanie karty", "Proszę zeskanować kartę podarunkową");
    }

    public async Task<string> GetClientCardNumberAsync()
    {
        return await ShowCardScanDialog("Skanowanie karty", "Proszę zeskanować kartę klienta");
    }

    /// <summary>
    /// The parameter keys are taken from the dialog's property names with nameof, so renaming those
    /// properties keeps them in step.
    /// </summary>
    private async Task<string> ShowCardScanDialog(string title, string message)
    {
        DialogParameters parameters = new()
        {
            { nameof(WaitingForCardScanDialog.Title), title },
            { nameof(WaitingForCardScanDialog.Message), message }
        };

        // Backdrop clicks are ignored, so the dialog closes only when it produces a result or is
        // cancelled.
        var result = await _dialogMessageService.ShowNotification<WaitingForCardScanDialog>(null, parameters, new DialogOptions()
        {
            BackdropClick = false,
            NoHeader = false,
            FullScreen = false
        }).Result;

        // On cancel the caller gets null rather than an empty string.
        if (result.Canceled || result == null)
        {
            return null;
        }

        // A completed dialog must carry the scanned number as a string.
        return (string)result.Data;
    }
}
