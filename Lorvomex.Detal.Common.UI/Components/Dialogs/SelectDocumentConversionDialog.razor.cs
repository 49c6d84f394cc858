/*
 * Dialog code-behind that offers a choice between two document conversion types and returns the
 * chosen one to the code that opened the dialog. Each of the three handlers ends the dialog
 * through the cascaded MudDialog instance, with either an Ok result carrying a
 * DocumentConversionType value or a cancel, and then calls WaiterService.HideWaiter.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class SelectDocumentConversionDialog
{
	#region Properties

	/// <summary>
	/// The handlers use this without a null check, so the component only works when it is shown as
	/// a MudBlazor dialog that cascades its instance.
	/// </summary>
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; }
	[Inject] IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] IOSKService OSKService { get; set; }
	[Inject] INavigationService NavigationService { get; set; }
	[Inject] IWaiterService WaiterService { get; set; }
	[Inject] IDialogMessageService DialogMessageService { get; set; }
	[Inject] IMediator Mediator { get; set; }
	[Inject] IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }

	#endregion

	void SelectInvoice()
	{
		MudDialog.Close(DialogResult.Ok(DocumentConversionType.Invoice));
		WaiterService.HideWaiter();
	}

	void SelectWarehouseDocument()
	{
		MudDialog.Close(DialogResult.Ok(DocumentConversionType.WarehouseDocument));
		WaiterService.HideWaiter();
	}

	/// <summary>
	/// This gives the caller a canceled result instead of Ok, so the caller can tell it apart from
	/// either choice.
	/// </summary>
	void Cancel()
	{
		MudDialog.Cancel();
		WaiterService.HideWaiter();
	}
}
