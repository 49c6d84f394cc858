/*
 * Shows a modal list of the company's additional payment methods and returns the one the user
 * picks. BuildRenderTree reads CurrentCompanyService.AdditionalPaymentMethods on every render and
 * emits one button per method. Clicking a button closes the hosting MudBlazor dialog with an Ok
 * result that carries that method, so the opener receives the choice through the dialog result.
 * The component keeps no state of its own.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{

    public class AdditionalPaymentPickerDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by the MudBlazor dialog host; every button's click handler closes through it.
        /// </summary>
        [CascadingParameter] public MudDialogInstance MudDialog { get; set; }
        [Inject] public ICurrentCompanyService CurrentCompanyService { get; set; }
        [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] private IOSKService OSKService { get; set; }
        [Inject] private INavigationService NavigationService { get; set; }
        [Inject] private IWaiterService WaiterService { get; set; }
        [Inject] private IDialogMessageService DialogMessageService { get; set; }
        [Inject] private IMediator Mediator { get; set; }
        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin: 20px");
            builder.AddMarkupContent(3, "<h3 style=\"margin-bottom:20px\">Wybierz dodatkową metodę płatności</h3>");
            // An empty collection renders only the heading. Sequence numbers 4 to 13 repeat for
            // every button, as Blazor expects for output built by a loop at one source position.
            foreach (AdditionalPaymentMethod item in CurrentCompanyService.AdditionalPaymentMethods)
            {
                builder.OpenComponent<MudButton>(4);
                builder.AddComponentParameter(5, "id", "sell-additional-payment-button");
                // The foreach variable is fresh for each iteration, so each lambda captures its
                // own method: with three methods, clicking the second returns the second object,
                // not the last.
                builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => MudDialog.Close(DialogResult.Ok(item))));
                builder.AddComponentParameter(7, "Color", Color.Primary);
                builder.AddComponentParameter(8, "Variant", Variant.Filled);
                builder.AddComponentParameter(9, "Class", "optionButtons paymentsButtons");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(11);
                    button.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, item.Name)));
                    button.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
