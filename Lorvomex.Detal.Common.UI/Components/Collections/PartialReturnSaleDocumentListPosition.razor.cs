/*
 * Code-behind holding the inputs of a Razor component for one position of a partial-return sale
 * document. The parent sets the position view model, a background colour and two callbacks for
 * lowering or raising the return quantity, each typed to carry that view model. The other members
 * are services filled in by dependency injection.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Components.Collections;

public partial class PartialReturnSaleDocumentListPosition : ComponentBase
{
	/// <summary>
	/// Built once per component instance from a new Guid, so each rendered row gets its own
	/// identifier string.
	/// </summary>
	private string quantityFieldId = $"q_{Guid.NewGuid()}";
	
	[Parameter]
	public PartialReturnSaleDocumentPositionsViewModel Model { get; set; } = null!;

	[Parameter] public string BgColor { get; set; } = null!;
	
	/// <summary>
	/// If the parent sets no handler, this stays a default EventCallback, and calling InvokeAsync
	/// on it finishes without doing anything.
	/// </summary>
	[Parameter] public EventCallback<PartialReturnSaleDocumentPositionsViewModel> DecrementReturnQuantity { get; set; }
	
	[Parameter] public EventCallback<PartialReturnSaleDocumentPositionsViewModel> IncrementReturnQuantity { get; set; }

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

}
