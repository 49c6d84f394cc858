/*
 * Renders the dialog shown when a card payment is declined: a message, an optional title and
 * description, and a column of action buttons whose presence depends on which text parameters are
 * filled. OnParametersSet supplies default retry and cancel labels and chooses the container
 * height from the optional buttons. BuildRenderTree then places BuildDialogContent and
 * BuildDialogActions into a MudBlazor dialog. Retry and accept close the dialog before invoking
 * the caller's callback, the status check leaves it open, and the last button cancels the dialog
 * instead of closing it.
 */
using System.Threading.Tasks;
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
    public class CardPaymentDeclinedDialog : ComponentBase
    {
        [Parameter] public string Title { get; set; } 
        /// <summary>
        /// The main message, shown in error color. Unlike Title and Description, it is rendered
        /// even when empty.
        /// </summary>
        [Parameter] public string Messsage { get; set; } 
        [Parameter] public string Description { get; set; } 
        [Parameter] public string RetryText { get; set; } 
        [Parameter] public string AcceptPaymentText { get; set; } 
        [Parameter] public string PaymentStatusText { get; set; } 
        [Parameter] public string CancelText { get; set; } 
        /// <summary>
        /// These three callbacks are nullable: if the caller passes none, the value stays null and
        /// the matching handler skips the invocation.
        /// </summary>
        [Parameter] public EventCallback<MouseEventArgs>? OnRetry { get; set; }
        [Parameter] public EventCallback<MouseEventArgs>? OnAcceptPayment { get; set; }
        [Parameter] public EventCallback<MouseEventArgs>? OnCheckPaymentStatus { get; set; }
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] private IOSKService OSKService { get; set; }
        [Inject] private INavigationService NavigationService { get; set; }
        [Inject] private IWaiterService WaiterService { get; set; }
        [Inject] private IDialogMessageService DialogMessageService { get; set; }
        [Inject] private IMediator Mediator { get; set; }
        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }
        /// <summary>
        /// Inline style for the outer item. It stays at 350px when neither optional button is
        /// requested.
        /// </summary>
        private string windowHeight = "height: 350px";

        /// <summary>
        /// Runs before each render that follows a parameter update. A null or empty retry or cancel
        /// label is replaced by a default, so both buttons get text. The status check runs after
        /// the accept check and wins: accept only gives 425px, while status only or both give
        /// 500px.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (string.IsNullOrEmpty(RetryText))
            {
                RetryText = "Spróbuj ponownie";
            }
            if (string.IsNullOrEmpty(CancelText))
            {
                CancelText = "Anuluj";
            }
            if (!string.IsNullOrEmpty(AcceptPaymentText))
            {
                windowHeight = "height: 425px";
            }
            if (!string.IsNullOrEmpty(PaymentStatusText))
            {
                windowHeight = "height: 500px";
            }
        }

        /// <summary>
        /// Closes the dialog with a plain Ok result first, then awaits the caller's callback, so
        /// that callback runs after the dialog is gone.
        /// </summary>
        private async Task MarkPaymentAsCompleted()
        {
            MudDialog.Close();
            if (OnAcceptPayment != null)
            {
                await OnAcceptPayment.Value.InvokeAsync();
            }
        }
        /// <summary>
        /// Unlike the other actions, it leaves the dialog open, so the user can still retry, accept
        /// or cancel after the status callback finishes.
        /// </summary>
        private async Task CheckPaymentStatus()
        {
            if (OnCheckPaymentStatus != null)
            {
                await OnCheckPaymentStatus.Value.InvokeAsync();
            }
        }
        /// <summary>
        /// Uses the same close-then-invoke order as MarkPaymentAsCompleted. An opener awaiting the
        /// result sees a normal close, and the retry itself happens in OnRetry.
        /// </summary>
        private async Task Retry()
        {
            MudDialog.Close();
            if (OnRetry != null)
            {
                await OnRetry.Value.InvokeAsync();
            }
        }

        /// <summary>
        /// Cancel gives a canceled dialog result, which lets the opener tell this choice apart from
        /// the closes made by Retry and MarkPaymentAsCompleted.
        /// </summary>
        private void ChangePaymentForm()
        {
            MudDialog.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "declinedNotification");
            builder.AddComponentParameter(4, "Style", windowHeight);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudBlazor.MudDialog>(6);
                // The method groups are cast to RenderFragment, so the dialog calls them when it
                // renders its content and actions slots.
                container.AddAttribute(7, "DialogContent", (RenderFragment)BuildDialogContent);
                container.AddAttribute(33, "DialogActions", (RenderFragment)BuildDialogActions);
                container.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildDialogContent(RenderTreeBuilder content)
        {
            // A null or empty title leaves the heading out entirely.
            if (!string.IsNullOrEmpty(Title))
            {
                content.OpenComponent<MudText>(8);
                content.AddComponentParameter(9, "Color", Color.Primary);
                content.AddComponentParameter(10, "Class", "cardPaymentInfoLabel");
                content.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, Title)));
                content.CloseComponent();
            }
            content.OpenComponent<MudItem>(13);
            content.AddComponentParameter(14, "Class", "cardPaymentBillPaidContainer");
            content.AddAttribute(15, "ChildContent", (RenderFragment)(paidContainer =>
            {
                paidContainer.OpenComponent<MudItem>(16);
                paidContainer.AddComponentParameter(17, "Class", "billPaidNotificationIcon");
                paidContainer.AddAttribute(18, "ChildContent", (RenderFragment)(iconItem =>
                {
                    iconItem.OpenComponent<MudIcon>(19);
                    iconItem.AddComponentParameter(20, "Icon", CustomIcons.ExclamationMark);
                    iconItem.CloseComponent();
                }));
                paidContainer.CloseComponent();
                paidContainer.OpenComponent<MudItem>(22);
                paidContainer.AddComponentParameter(23, "Class", "billPaidNotification");
                paidContainer.AddAttribute(24, "ChildContent", (RenderFragment)(notification =>
                {
                    notification.OpenComponent<MudText>(25);
                    notification.AddComponentParameter(26, "Color", Color.Error);
                    notification.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, Messsage)));
                    notification.CloseComponent();
                    // The description appears under the message, in the same error color, only
                    // when it is not empty.
                    if (!string.IsNullOrEmpty(Description))
                    {
                        notification.OpenComponent<MudText>(29);
                        notification.AddComponentParameter(30, "Color", Color.Error);
                        notification.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, Description)));
                        notification.CloseComponent();
                    }
                }));
                paidContainer.CloseComponent();
            }));
            content.CloseComponent();
        }

        private void BuildDialogActions(RenderTreeBuilder actions)
        {
            actions.OpenComponent<MudItem>(34);
            actions.AddAttribute(35, "ChildContent", (RenderFragment)(buttons =>
            {
                // Buttons appear in this order: payment status (optional), retry, accept payment
                // (optional), cancel.
                if (!string.IsNullOrEmpty(PaymentStatusText))
                {
                    buttons.OpenComponent<MudButton>(36);
                    buttons.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckPaymentStatus));
                    buttons.AddComponentParameter(38, "Variant", Variant.Filled);
                    buttons.AddComponentParameter(39, "Color", Color.Primary);
                    buttons.AddComponentParameter(40, "Class", "d-block changeMethodAndPayAgainButton");
                    buttons.AddAttribute(41, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudText>(42);
                        button.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, PaymentStatusText)));
                        button.CloseComponent();
                    }));
                    buttons.CloseComponent();
                }

                buttons.OpenComponent<MudButton>(45);
                buttons.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Retry));
                // When the status button is present it takes the filled style and retry drops to
                // outlined. Either way, exactly one button is filled.
                buttons.AddComponentParameter(47, "Variant", !string.IsNullOrEmpty(PaymentStatusText) ? Variant.Outlined : Variant.Filled);
                buttons.AddComponentParameter(48, "Color", Color.Primary);
                buttons.AddComponentParameter(49, "Class", "d-block changeMethodAndPayAgainButton");
                buttons.AddAttribute(50, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(51);
                    button.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, RetryText)));
                    button.CloseComponent();
                }));
                buttons.CloseComponent();

                // Shown only when AcceptPaymentText is set, which matches the taller height chosen
                // in OnParametersSet.
                if (!string.IsNullOrEmpty(AcceptPaymentText))
                {
                    buttons.OpenComponent<MudButton>(54);
                    buttons.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MarkPaymentAsCompleted));
                    buttons.AddComponentParameter(56, "Variant", Variant.Outlined);
                    buttons.AddComponentParameter(57, "Color", Color.Primary);
                    buttons.AddComponentParameter(58, "Class", "d-block changeMethodAndPayAgainButton");
                    buttons.AddAttribute(59, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudText>(60);
                        button.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, AcceptPaymentText)));
                        button.CloseComponent();
                    }));
                    buttons.CloseComponent();
                }

                // The cancel button is always rendered, with CancelText or its default label.
                buttons.OpenComponent<MudButton>(63);
                buttons.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangePaymentForm));
                buttons.AddComponentParameter(65, "Class", "d-block changeMethodAndPayAgainButton");
                buttons.AddComponentParameter(66, "Variant", Variant.Outlined);
                buttons.AddComponentParameter(67, "Color", Color.Primary);
                buttons.AddAttribute(68, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(69);
                    button.AddAttribute(70, "ChildContent", (RenderFragment)(text => text.AddContent(71, CancelText)));
                    button.CloseComponent();
                }));
                buttons.CloseComponent();
            }));
            actions.CloseComponent();
        }
    }
}
