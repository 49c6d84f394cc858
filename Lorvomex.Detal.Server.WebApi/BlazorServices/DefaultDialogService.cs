/*
 * Opens a MudBlazor DefaultDialog with the given title, text, button caption and color, and waits
 * for the user to close it.
 */
using MudBlazor;
using Lorvomex.Detal.Server.WebApi.Components;

namespace Lorvomex.Detal.Server.WebApi.BlazorServices;

public class DefaultDialogService
{
    public DefaultDialogService(IDialogService dialogService)
    {
        DialogService = dialogService;
    }

    /// <summary>
    ///     CustomDialog Service.
    /// </summary>
    public IDialogService DialogService { get; }

    /// <summary>
    ///     Corfim Dialog.
    /// </summary>
    public async Task<DialogResult> ShowDialog(string title, string contextText, string buttontext, Color color)
    {
        // The keys are matched by name to DefaultDialog's parameters, while the title goes to Show
        // as the dialog caption instead.
        var parameters = new DialogParameters
        {
            { "ContentText", contextText },
            { "ButtonText", buttontext },
            { "Color", color }
        };

        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
        // Awaiting Result means this completes only once the dialog closes, whether by its button
        // or by the close button.
        return await DialogService.Show<DefaultDialog>(title, parameters, options).Result;
    }
}
