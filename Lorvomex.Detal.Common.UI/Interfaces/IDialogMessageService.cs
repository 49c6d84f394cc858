/*
 * Shows modal messages, errors and yes/no questions, each with an optional title and description.
 * It also opens and closes notification dialogs of any component type.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Components.Dialogs;

namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public interface IDialogMessageService
    {
        Task Message(string Message, string title = null, string? description = null);
        Task Error(string message, string title = null, string? description = null);
        /// <summary>
        /// The returned reference is what HideNotification takes to close this notification.
        /// </summary>
        IDialogReference ShowNotification<T>(string title = null, DialogParameters parameters = null, DialogOptions options = null) where T : ComponentBase;
        void HideNotification(IDialogReference dialogReference);
        Task<DialogResult> ShowQuestionDialog(CustomizableDialogType type, string question, string title = null, string submitText = "Tak", string cancelText = "Nie", string? additionalText = null);
    }
}
