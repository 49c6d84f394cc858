/*
 * Shows a MudBlazor dialog whose only rendered content is an action bar with a single primary "Ok"
 * button, and pressing it closes the surrounding dialog instance. The markup is built by hand in
 * BuildRenderTree instead of Razor markup, and the injected services are resolved by the container
 * when the component is created.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using MediatR;
using MudBlazor;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    public class ErrorInfoDialog : ComponentBase
    {
        [CascadingParameter] MudDialogInstance MudDialog { get; set; } = null!;

        [Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;

        [Inject] private IOSKService OSKService { get; set; } = null!;

        [Inject] private INavigationService NavigationService { get; set; } = null!;

        [Inject] private IWaiterService WaiterService { get; set; } = null!;

        [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;

        [Inject] private IMediator Mediator { get; set; } = null!;

        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

        private void Confirm()
        {
            // Closes the cascaded dialog instance without passing any data back to the caller.
            MudDialog.Close();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match each frame to the
            // same source position on every render, and they must not be computed.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(2);
                actions.AddAttribute(3, "Color", Color.Primary);
                actions.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                actions.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, "Ok")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
