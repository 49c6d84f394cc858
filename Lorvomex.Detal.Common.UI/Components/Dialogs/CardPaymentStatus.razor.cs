/*
 * Shows a card payment waiting dialog with a title, a status message and one cancel button. The
 * code that opened it can update the message while the terminal works. OnParametersSet fills in a
 * default title when none is given. Pressing the button runs CancelTransaction, which asks the
 * payment service to cancel the transaction and then signals the caller's CancellationTokenSource,
 * unless an Avio35 terminal confirmed the cancel. For a close-day request it only signals the
 * token.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Abstractions;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Server.Shared.Utilty;
using zaltelin.Payments.Abstractions;
using zaltelin.Payments.eService.Models;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    public class CardPaymentStatus : ComponentBase
    {
        [Parameter] public bool IsLongMessage { get; set; }
        [Parameter] public string? Message { get; set; }
        [Parameter] public string? Title { get; set; }
		[Parameter] public bool IsCloseDayRequest { get; set; } = false;
		/// <summary>
		/// Signalled by CancelTransaction to stop the caller's waiting work; when null, the payment
		/// service call is the only effect of pressing cancel.
		/// </summary>
		[Parameter] public CancellationTokenSource? CancellationTokenSource { get; set; } = null;
		[CascadingParameter] public MudDialogInstance? MudDialog { get; set; }

		[Inject] protected IPaymentService PaymentService { get; set; } = null!;
		[Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;
		[Inject] private IOSKService OSKService { get; set; } = null!;
		[Inject] private INavigationService NavigationService { get; set; } = null!;
		[Inject] private IWaiterService WaiterService { get; set; } = null!;
		[Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
		[Inject] private IMediator Mediator { get; set; } = null!;
		[Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
		[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

		protected override void OnParametersSet()
		{
			base.OnParametersSet();

			// Runs on every parameter update, so an empty or null title from the parent is
			// replaced by the fixed default each time, not just on first display.
			if(string.IsNullOrEmpty(Title))
			{
				Title = "Płatność kartą";
			}
		}

		/// <summary>
		/// For a close-day request the terminal is not asked to cancel and the token is signalled
		/// straight away. Otherwise the payment service cancel is awaited first. When it succeeds
		/// on an Avio35 terminal, the method returns without touching the token; a failed cancel or
		/// any other terminal model still signals it. Example: Avio35 with success true leaves the
		/// token untouched, while the same terminal returning false cancels it.
		/// </summary>
		public async Task CancelTransaction()
		{
			if (IsCloseDayRequest is false)
			{
				var success = await PaymentService.CancelTransactionAsync();

				if (success && PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.Avio35)
				{
					return;
				}
			}

			CancellationTokenSource?.Cancel();
		}

		/// <summary>
		/// Called directly by the dialog's opener to swap the text while the dialog stays open;
		/// isLongMessage selects the taller 320px container in BuildRenderTree instead of 250px. If
		/// the parent later passes Message or IsLongMessage as parameters again, those values
		/// overwrite the ones set here.
		/// </summary>
		public void ChangeMessage(string message, bool isLongMessage)
		{
			Message = message;
			IsLongMessage = isLongMessage;

			// A plain method call does not trigger a render by itself, so this queues one to show
			// the new text and height.
			StateHasChanged();
		}

		/// <summary>
		/// Builds the markup by hand: a MudItem whose height follows IsLongMessage wraps a
		/// MudDialog with the title and message as two text rows and a single cancel button. The
		/// integer passed with each call is a fixed sequence number that the renderer uses to match
		/// frames between renders, so reusing or reordering numbers would break the diffing.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "b-s2591zo1d0");

			builder.OpenComponent<MudItem>(2);
			builder.AddComponentParameter(3, "Class", "waitingForCardPaymentMainContainer");
			builder.AddComponentParameter(4, "Style", IsLongMessage ? "height:320px;" : "height: 250px;");
			builder.AddAttribute(5, "ChildContent", (RenderFragment)(dialogBuilder =>
			{
				dialogBuilder.OpenComponent<MudBlazor.MudDialog>(6);
				dialogBuilder.AddAttribute(7, "DialogContent", (RenderFragment)(contentBuilder =>
				{
					contentBuilder.OpenComponent<MudItem>(8);
					contentBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						itemBuilder.OpenComponent<MudText>(10);
						itemBuilder.AddComponentParameter(11, "Class", "waitingForCardPaymentInfoText");
						itemBuilder.AddComponentParameter(12, "Color", Color.Primary);
						itemBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(14, Title)));
						itemBuilder.CloseComponent();
					}));
					contentBuilder.CloseComponent();

					contentBuilder.OpenComponent<MudItem>(16);
					contentBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						itemBuilder.OpenComponent<MudText>(18);
						itemBuilder.AddComponentParameter(19, "Class", "waitingForCardPaymentInfoText");
						itemBuilder.AddComponentParameter(20, "Color", Color.Primary);
						itemBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(22, Message)));
						itemBuilder.CloseComponent();
					}));
					contentBuilder.CloseComponent();
				}));
				dialogBuilder.AddAttribute(23, "DialogActions", (RenderFragment)(actionsBuilder =>
				{
					actionsBuilder.OpenComponent<MudItem>(24);
					actionsBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						itemBuilder.OpenComponent<MudButton>(26);
						// The EventCallback is created with this component as receiver, so it
						// re-renders after CancelTransaction completes.
						itemBuilder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelTransaction));
						itemBuilder.AddComponentParameter(28, "Class", "waitingForCardPinButton");
						itemBuilder.AddComponentParameter(29, "Variant", Variant.Outlined);
						itemBuilder.AddComponentParameter(30, "Color", Color.Primary);
						itemBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(buttonBuilder =>
						{
							buttonBuilder.OpenComponent<MudText>(32);
							buttonBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(34, "Anuluj")));
							buttonBuilder.CloseComponent();
						}));
						itemBuilder.CloseComponent();
					}));
					actionsBuilder.CloseComponent();
				}));
				dialogBuilder.CloseComponent();
			}));
			builder.CloseComponent();

			builder.CloseElement();
		}
	}
}
