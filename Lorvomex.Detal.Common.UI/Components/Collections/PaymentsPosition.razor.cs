/*
 * Code-behind holding the inputs of a Razor component for one payment position. The parent sets
 * the payment view model and a background colour, and the other members are services filled in by
 * dependency injection.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Components.Collections;

public partial class PaymentsPosition : ComponentBase
{
	/// <summary>
	/// Blazor sets injected properties when it creates the component and throws if a service isn't
	/// registered, so null! only silences the nullable warning until then.
	/// </summary>
	[Inject]
	private ICurrentCompanyService CurrentCompanyService { get; set; } = null!;
	
	[Parameter]
	public PaymentViewModel Model { get; set; } = null!;

	[Parameter]
	public string BgColor { get; set; } = null!;
	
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
