/*
 * Wraps MudBlazor's IDialogService to show information and warning messages, open any dialog
 * component, close it, and ask yes/no-style questions. Message and Error both go through
 * ShowMessage and differ only in the MessageDialogType they pass. ShowMessage and
 * ShowQuestionDialog open their dialog through ShowNotification and await its Result, so they
 * finish only when the user closes it.
 */
using Microsoft.AspNetCore.Components;

using MudBlazor;

using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;

using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Services;

public class DialogMessageService : IDialogMessageService
{
    private readonly IDialogService dialogService;

    public DialogMessageService(IDialogService dialogService)
    {
        this.dialogService = dialogService;
    }

    /// <summary>
    /// The returned task completes only after the user closes the message.
    /// </summary>
    public Task Message(string message, string? title = null, string? description = null)
    {
        return ShowMessage(MessageDialogType.Information, message, title, description);
    }

    /// <summary>
    /// An error is shown with the Warning dialog type; there is no separate error type.
    /// </summary>
    public Task Error(string message, string? title = null, string? description = null)
    {
        return ShowMessage(MessageDialogType.Warning, message, title, description);
    }

    /// <summary>
    /// Null title or description are still passed as parameters, so the dialog receives them as
    /// null.
    /// </summary>
    async Task ShowMessage(MessageDialogType type, string message, string? title = null, string? description = null)
    {
        var dialogOptions = new DialogOptions()
        {
            BackdropClick = false,    // uniemożliwienie zamknięcia dialogu poprzez klikniecie w ekran
            NoHeader = true
        };
        var dialogParameters = new DialogParameters()
        {
            {nameof(MessageDialog.HeaderText), title},
            {nameof(MessageDialog.QuestionText), message},
            {nameof(MessageDialog.AdditionalText), description},
            {nameof(MessageDialog.Type), type}
        };

        await ShowNotification<MessageDialog>(null, dialogParameters, dialogOptions).Result;
    }

    /// <summary>
    /// A null parameters object selects the Show overload without parameters. Otherwise the
    /// parameters are forwarded. The title passed here is handed straight to MudBlazor.
    /// </summary>
    public IDialogReference ShowNotification<T>(string title, DialogParameters parameters, DialogOptions options) where T : ComponentBase
    {
        return parameters is { } ? dialogService.Show<T>(title, parameters, options) : dialogService.Show<T>(title, options);
    }

    /// <summary>
    /// Closes the dialog through the same MudBlazor service that opened it.
    /// </summary>
    public void HideNotification(IDialogReference dialogReference)
    {
        dialogService.Close(dialogReference);
    }

    /// <summary>
    /// Returns the raw DialogResult, so callers read Canceled to tell submit from cancel. The
    /// submit and cancel labels can be overridden.
    /// </summary>
    public async Task<DialogResult> ShowQuestionDialog(CustomizableDialogType type, string question, string title = null, string submitText = "Tak", string cancelText = "Nie", string? additionalText = null)
    {
        var dialogOptions = new DialogOptions()
        {
            BackdropClick = false,    // uniemożliwienie zamknięcia dialogu poprzez klikniecie w ekran
            NoHeader = true
        };
        var dialogParameters = new DialogParameters()
        {
            {nameof(CustomizableQuestionDialog.HeaderText), title},
            {nameof(CustomizableQuestionDialog.QuestionText), question},
            {nameof(CustomizableQuestionDialog.CancelText), cancelText},
            {nameof(CustomizableQuestionDialog.SubmitText), submitText},
            {nameof(CustomizableQuestionDialog.AdditionalText), additionalText},
            {nameof(CustomizableQuestionDialog.Type), type}
        };

        return await ShowNotification<CustomizableQuestionDialog>(null, dialogParameters, dialogOptions).Result;
    }
}
