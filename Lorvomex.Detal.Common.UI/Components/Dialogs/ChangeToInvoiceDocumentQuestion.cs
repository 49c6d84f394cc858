/*
 * Renders a three-button MudBlazor dialog that tells the user they are issuing a receipt with a
 * tax number for more than 450 zł and asks whether to continue, switch to a VAT invoice, or
 * cancel. BuildRenderTree wraps a MudItem around RenderDialog, which plugs RenderContent and
 * RenderActions into MudDialog's content and action slots. Each button built by ActionButton calls
 * Change, Submit or Cancel, and each of those closes the cascaded dialog instance with a
 * ChangeToInvoiceQuestion value.
 */
using System;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using MudBlazor;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class ChangeToInvoiceDocumentQuestion : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog, so the close methods below need the component to
    /// be shown as a dialog; otherwise this is null when a button is clicked.
    /// </summary>
    [CascadingParameter]
    public MudDialogInstance MudDialog { get; set; }
    public void Change() => MudDialog.Close(DialogResult.Ok(ChangeToInvoiceQuestion.ChangeToInvoice));
    public void Submit() => MudDialog.Close(DialogResult.Ok(ChangeToInvoiceQuestion.Continue));
    /// <summary>
    /// Cancel is still reported as DialogResult.Ok, so the caller must check the
    /// ChangeToInvoiceQuestion value and not the result's Canceled flag.
    /// </summary>
    public void Cancel() => MudDialog.Close(DialogResult.Ok(ChangeToInvoiceQuestion.Cancel));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A value-less attribute that applies this component's isolated CSS scope to the outer
        // div.
        builder.AddAttribute(1, "b-c8qxl4b46e");
        builder.OpenComponent<MudItem>(2);
        builder.AddComponentParameter(3, "Class", "main");
        // Sequence numbers restart at 0 inside each RenderFragment because each fragment has its
        // own frame sequence, and they must stay constant per call site for render diffing.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderDialog);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "Class", "container");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudItem>(0);
            content.AddComponentParameter(1, "Class", "dialogIcon");
            content.AddAttribute(2, "ChildContent", (RenderFragment)(icon =>
            {
                icon.OpenComponent<MudIcon>(0);
                icon.AddComponentParameter(1, "Icon", CustomIcons.ExclamationMark);
                icon.CloseComponent();
            }));
            content.CloseComponent();
            // Literal spacing between the icon block and the message text.
            content.AddMarkupContent(3, " ");
            content.OpenComponent<MudText>(4);
            content.AddComponentParameter(5, "Class", "textLabel");
            content.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
                text.AddContent(0, "Wystawiasz paragon z NIP na kwotę powyżej 450 zł. Chcesz kontynuować czy zamienić dokument na fakturę VAT?")));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        // Button order and colours decide the on-screen order: invoice, continue, cancel.
        builder.AddContent(0, ActionButton(Change, Color.Primary, "Zamień na fakturę"));
        builder.AddMarkupContent(1, " ");
        builder.AddContent(2, ActionButton(Submit, Color.Secondary, "Kontynuuj"));
        builder.AddMarkupContent(3, " ");
        builder.AddContent(4, ActionButton(Cancel, Color.Error, "Anuluj"));
    }

    /// <summary>
    /// Returns a new fragment per call, with the click handler and label captured in the closure.
    /// </summary>
    private RenderFragment ActionButton(Action onClick, Color color, string text) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        // Passing this as the receiver makes Blazor re-render this component after the handler
        // runs.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Color", color);
        builder.AddComponentParameter(4, "Class", "d-inline button");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(label =>
        {
            label.OpenComponent<MudText>(0);
            label.AddAttribute(1, "ChildContent", (RenderFragment)(value => value.AddContent(0, text)));
            label.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Resolved from dependency injection when the component is created, and creation fails if a
    /// service isn't registered.
    /// </summary>
    [Inject]
    IReceiptQueueService ReceiptQueue { get; set; }
    [Inject]
    IOSKService OSKService { get; set; }
    [Inject]
    INavigationService NavigationService { get; set; }
    [Inject]
    IWaiterService WaiterService { get; set; }
    [Inject]
    IDialogMessageService DialogMessageService { get; set; }
    [Inject]
    IMediator Mediator { get; set; }
    [Inject]
    IBarcodeScannerService BarcodeScanner { get; set; }
    [Inject]
    IWebApplicationStyleSupplier StyleSupplier { get; set; }
}
