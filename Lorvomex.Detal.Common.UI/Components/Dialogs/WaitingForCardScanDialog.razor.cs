/*
 * Shows a dialog with a title and a warning message that waits for the next barcode scan and
 * closes with the scanned code as an Ok result. While it is open,
 * ApplicationState.CanAddProductFromScannedBarCode is switched off, so a scan is not also taken as
 * a product. The previous value is saved in previousState first. The scan handler, Cancel and
 * Dispose each write that saved value back, so the flag is restored whichever way the dialog ends.
 */
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Icons;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using MediatR;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Services;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class WaitingForCardScanDialog : ComponentBase, IDisposable
{
	/// <summary>
	/// Value of the flag before this dialog changed it; it is written back on scan, on cancel and
	/// on disposal.
	/// </summary>
	bool previousState;
	/// <summary>
	/// Guards Dispose(bool) so that a second call does nothing.
	/// </summary>
	bool isDisposed;

	[CascadingParameter]
	public MudDialogInstance MudDialog { get; set; } = null!;

	[Parameter]
	public string Title { get; set; } = null!;
	[Parameter]
	public string Message { get; set; } = null!;


	protected override async Task OnInitializedAsync()
	{
		// Must be read before the flag is cleared; otherwise every restore would write back false.
		previousState = ApplicationState.CanAddProductFromScannedBarCode;
		ApplicationState.CanAddProductFromScannedBarCode = false;
		// This subscription is removed only in Dispose(bool).
		BarcodeScanner.NewBarcodeScanned += BarcodeScanned;
		await base.OnInitializedAsync();
	}

	private async Task BarcodeScanned(string code)
	{
		// The first scan closes the dialog, and the caller reads the code from the Ok result's
		// data.
		MudDialog.Close(DialogResult.Ok(code));
		ApplicationState.CanAddProductFromScannedBarCode = previousState;
	}


	public void Cancel()
	{
		// Cancels rather than closes, so the caller gets a cancelled result with no code.
		MudDialog.Cancel();
		ApplicationState.CanAddProductFromScannedBarCode = previousState;
		WaiterService.HideWaiter();
		StateHasChanged();
	}

	[Inject]
	private IReceiptQueueService ReceiptQueue { get; set; } = null!;

	[Inject]
	private IOSKService OSKService { get; set; } = null!;

	[Inject]
	private INavigationService NavigationService { get; set; } = null!;

	[Inject]
	private IWaiterService WaiterService { get; set; } = null!;

	[Inject]
	private IDialogMessageService DialogMessageService { get; set; } = null!;

	[Inject]
	private IMediator Mediator { get; set; } = null!;

	[Inject]
	private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

	[Inject]
	private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

	[Inject]
	private IApplicationState ApplicationState { get; set; } = null!;

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only the disposing path touches managed state. It detaches the scan handler and restores the
	/// flag. Restoring again after a scan or cancel changes nothing, because the same saved value
	/// is written.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (isDisposed)
		{
			return;
		}

		if (disposing)
		{
			BarcodeScanner.NewBarcodeScanned -= BarcodeScanned;
			ApplicationState.CanAddProductFromScannedBarCode = previousState;
		}

		isDisposed = true;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.OpenComponent<MudItem>(1);
		builder.AddComponentParameter(2, "Class", "cardPaymentNotificationMainContent");
		builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(container =>
		{
			container.OpenComponent<MudDialog>(10);
			container.AddComponentParameter(11, "DialogContent", (RenderFragment)RenderDialogContent);
			container.AddComponentParameter(12, "DialogActions", (RenderFragment)RenderDialogActions);
			container.CloseComponent();
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void RenderDialogContent(RenderTreeBuilder builder)
	{
		// RenderText uses sequences 20 to 23 here, staying below the item opened at 30.
		RenderText(builder, 20, "cardPaymentInfoLabel", Color.Primary, Title);

		builder.OpenComponent<MudItem>(30);
		builder.AddComponentParameter(31, "Class", "cardPaymentBillPaidContainer");
		builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(notification =>
		{
			notification.OpenComponent<MudItem>(40);
			notification.AddComponentParameter(41, "Class", "billPaidNotificationIcon");
			notification.AddComponentParameter(42, "ChildContent", (RenderFragment)(iconContainer =>
			{
				iconContainer.OpenComponent<MudIcon>(50);
				// Warning icon shown beside the message, taken from the CustomIcons set.
				iconContainer.AddComponentParameter(51, "Icon", CustomIcons.Warrning);
				iconContainer.CloseComponent();
			}));
			notification.CloseComponent();

			notification.OpenComponent<MudItem>(60);
			notification.AddComponentParameter(61, "Class", "billPaidNotification");
			notification.AddComponentParameter(62, "ChildContent", (RenderFragment)(messageContainer => RenderText(messageContainer, 70, null, Color.Info, Message)));
			notification.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderDialogActions(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudButton>(100);
		builder.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
		builder.AddComponentParameter(102, "Color", Color.Primary);
		builder.AddComponentParameter(103, "Variant", Variant.Filled);
		builder.AddComponentParameter(104, "Class", "d-inline okButton");
		// The label fragment has its own sequence space, so 110 does not clash with the button's
		// 100 to 105.
		builder.AddComponentParameter(105, "ChildContent", (RenderFragment)(button => RenderText(button, 110, null, null, "Anuluj")));
		builder.CloseComponent();
	}

	/// <summary>
	/// Adds Color at sequence+1 and Class at sequence+2 only when given, then the text at
	/// sequence+3; any omitted parameter keeps its MudText default.
	/// </summary>
	private static void RenderText(RenderTreeBuilder builder, int sequence, string? cssClass, Color? color, string text)
	{
		builder.OpenComponent<MudText>(sequence);
		if (color.HasValue)
		{
			builder.AddComponentParameter(sequence + 1, "Color", color.Value);
		}
		if (cssClass != null)
		{
			builder.AddComponentParameter(sequence + 2, "Class", cssClass);
		}
		builder.AddComponentParameter(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
		builder.CloseComponent();
	}
}
