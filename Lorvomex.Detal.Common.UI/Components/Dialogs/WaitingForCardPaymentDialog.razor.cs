/*
 * Shows a card-payment waiting dialog whose MudBlazor markup is built by hand in C#. It renders
 * two fixed lines of primary-coloured text and one outlined button. Clicking that button runs
 * CancelTransaction, which closes the hosting dialog and hides the shared waiter overlay. The
 * MudDialogInstance cascade is present only when the component is opened through the MudBlazor
 * dialog service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class WaitingForCardPaymentDialog : ComponentBase
{
    #region Services

    [Inject] private IReceiptQueueService ReceiptQueue { get; set; } = default!;
    [Inject] private IOSKService OSKService { get; set; } = default!;
    [Inject] private INavigationService NavigationService { get; set; } = default!;
    [Inject] private IWaiterService WaiterService { get; set; } = default!;
    [Inject] private IDialogMessageService DialogMessageService { get; set; } = default!;
    [Inject] private MediatR.IMediator Mediator { get; set; }
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = default!;

    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

    #endregion

    #region Parameters

    [Parameter]
    public decimal ValueGross { get; set; }

    #endregion

    #region Control reference

    /// <summary>
    /// Cascaded by the MudBlazor dialog host; calling Close on it removes this dialog from the
    /// dialog provider.
    /// </summary>
    [CascadingParameter]
    public MudDialogInstance MudDialog { get; set; }

    #endregion

    #region Methods
    /// <summary>
    /// Closes the dialog, then hides the waiter, so both the modal and the overlay disappear on
    /// cancel.
    /// </summary>
    public void CancelTransaction()
    {
        MudDialog.Close();
        WaiterService.HideWaiter();
        // Asks Blazor to re-render this component after the dialog and waiter state have changed.
        StateHasChanged();
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed literals that rise in source order, so Blazor's diff can match
    /// frames between renders. They must stay constant and must not be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "b-zc8a3rtfp0");
        builder.OpenComponent<MudItem>(2);
        builder.AddComponentParameter(3, "Class", "waitingForCardPaymentMainContainer");
        // Each nested RenderFragment is a separate builder region that MudItem, MudDialog or
        // MudButton renders as its own child content.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(containerBuilder =>
        {
            containerBuilder.OpenComponent<MudDialog>(5);
            containerBuilder.AddAttribute(6, "DialogContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<MudItem>(7);
                contentBuilder.AddAttribute(8, "ChildContent", InfoText("Płatność kartą"));
                contentBuilder.CloseComponent();
                contentBuilder.OpenComponent<MudItem>(9);
                contentBuilder.AddAttribute(10, "ChildContent", InfoText("Czeka na PIN..."));
                contentBuilder.CloseComponent();
            }));
            containerBuilder.AddAttribute(11, "DialogActions", (RenderFragment)(actionsBuilder =>
            {
                actionsBuilder.OpenComponent<MudItem>(12);
                actionsBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudButton>(14);
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after the click. The MouseEventArgs are discarded because
                    // CancelTransaction takes no arguments.
                    itemBuilder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelTransaction));
                    itemBuilder.AddComponentParameter(16, "Class", "waitingForCardPinButton");
                    itemBuilder.AddComponentParameter(17, "Variant", Variant.Outlined);
                    itemBuilder.AddComponentParameter(18, "Color", Color.Primary);
                    itemBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.OpenComponent<MudText>(20);
                        buttonBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(22, "Anuluj")));
                        buttonBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                actionsBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Static, so the fragment captures only the given text. MudItem renders each returned fragment
    /// in its own region, so restarting the sequence numbers at 0 does not clash with the caller's
    /// numbers.
    /// </summary>
    private static RenderFragment InfoText(string text) => textBuilder =>
    {
        textBuilder.OpenComponent<MudText>(0);
        textBuilder.AddComponentParameter(1, "Class", "waitingForCardPaymentInfoText");
        textBuilder.AddComponentParameter(2, "Color", Color.Primary);
        textBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(4, text)));
        textBuilder.CloseComponent();
    };

    #endregion
}
