/*
 * Renders the confirmation shown after a successful card payment: a heading, a check icon, a line
 * stating the paid gross amount, and a single Ok button. BuildRenderTree nests BuildDialogContent
 * and BuildDialogActions inside a MudBlazor dialog. The button's click runs Submit, which closes
 * the dialog and hides the waiter indicator. The amount comes only from the ValueGross parameter,
 * and the dialog returns no chosen value.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    public class CardPaymentOkDialog : ComponentBase
    {
        /// <summary>
        /// The gross amount printed in the success line. The component neither rounds nor formats
        /// it.
        /// </summary>
        [Parameter] public decimal ValueGross { get; set; }
        [CascadingParameter] public MudDialogInstance MudDialog { get; set; }
        [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] private IOSKService OSKService { get; set; }
        [Inject] private INavigationService NavigationService { get; set; }
        [Inject] private IWaiterService WaiterService { get; set; }
        [Inject] private IDialogMessageService DialogMessageService { get; set; }
        [Inject] private IMediator Mediator { get; set; }
        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

        /// <summary>
        /// Closes the dialog with a plain Ok result, then hides the waiter through the injected
        /// service and requests a rerender of this component.
        /// </summary>
        public void Submit()
        {
            MudDialog.Close();
            WaiterService.HideWaiter();
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "cardPaymentNotificationMainContent");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudBlazor.MudDialog>(5);
                container.AddAttribute(6, "DialogContent", (RenderFragment)BuildDialogContent);
                container.AddAttribute(31, "DialogActions", (RenderFragment)BuildDialogActions);
                container.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildDialogContent(RenderTreeBuilder content)
        {
            content.OpenComponent<MudText>(7);
            content.AddComponentParameter(8, "Color", Color.Primary);
            content.AddComponentParameter(9, "Class", "cardPaymentInfoLabel");
            content.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(11, "Płatność kartą")));
            content.CloseComponent();
            content.OpenComponent<MudItem>(13);
            content.AddComponentParameter(14, "Class", "cardPaymentBillPaidContainer");
            content.AddAttribute(15, "ChildContent", (RenderFragment)(paidContainer =>
            {
                paidContainer.OpenComponent<MudItem>(16);
                paidContainer.AddComponentParameter(17, "Class", "billPaidNotificationIcon");
                paidContainer.AddAttribute(18, "ChildContent", (RenderFragment)(iconItem =>
                {
                    iconItem.OpenComponent<MudIcon>(19);
                    iconItem.AddComponentParameter(20, "Icon", CustomIcons.Check);
                    iconItem.CloseComponent();
                }));
                paidContainer.CloseComponent();
                paidContainer.OpenComponent<MudItem>(22);
                paidContainer.AddComponentParameter(23, "Class", "billPaidNotification");
                paidContainer.AddAttribute(24, "ChildContent", (RenderFragment)(notification =>
                {
                    notification.OpenComponent<MudText>(25);
                    notification.AddComponentParameter(26, "Color", Color.Success);
                    notification.AddAttribute(27, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(28, " Rachunek na kwotę ");
                        // The decimal goes through AddContent's object overload, which uses its
                        // ToString. The current culture and the value's own scale therefore decide
                        // the text: 12.5m shows as 12.5 or 12,5, and 12.50m keeps both decimals.
                        text.AddContent(29, ValueGross);
                        text.AddMarkupContent(30, " zł został opłacony");
                    }));
                    notification.CloseComponent();
                }));
                paidContainer.CloseComponent();
            }));
            content.CloseComponent();
        }

        private void BuildDialogActions(RenderTreeBuilder actions)
        {
            actions.OpenComponent<MudButton>(32);
            // The factory wraps the parameterless void Submit. Because the callback is created
            // with this as receiver, the click also triggers a render of this component.
            actions.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddComponentParameter(34, "Color", Color.Primary);
            actions.AddComponentParameter(35, "Variant", Variant.Filled);
            actions.AddComponentParameter(36, "Class", "d-inline okButton");
            actions.AddAttribute(37, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(38);
                button.AddAttribute(39, "ChildContent", (RenderFragment)(text => text.AddContent(40, "Ok")));
                button.CloseComponent();
            }));
            actions.CloseComponent();
        }
    }
}
