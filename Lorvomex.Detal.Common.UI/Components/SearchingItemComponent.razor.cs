/*
 * Renders one product search result and passes clicks on its name or add control up to the parent
 * as event callbacks, each carrying the bound Model, so the parent decides what happens.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Components;

public partial class SearchingItemComponent : ComponentBase
{
	/// <summary>
	/// Set by the parent; both handlers below send this same instance back unchanged.
	/// </summary>
	[Parameter]
	public ProductViewModel Model { get; set; }

	[Parameter]
	public EventCallback<ProductViewModel> OnAddClick { get; set; }

	[Parameter]
	public EventCallback<ProductViewModel> OnItemClicked { get; set; }

	[Inject] private Application.Interfaces.IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] private Interfaces.IOSKService OSKService { get; set; }
	[Inject] private Interfaces.INavigationService NavigationService { get; set; }
	[Inject] private Interfaces.IWaiterService WaiterService { get; set; }
	[Inject] private Interfaces.IDialogMessageService DialogMessageService { get; set; }
	[Inject] private MediatR.IMediator Mediator { get; set; }
	[Inject] private Interfaces.IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] Interfaces.IWebApplicationStyleSupplier StyleSupplier { get; set; }

	/// <summary>
	/// If the parent bound no OnItemClicked handler, InvokeAsync completes without doing anything.
	/// </summary>
	private async Task NameClicked()
	{
		await OnItemClicked.InvokeAsync(this.Model);
	}

	/// <summary>
	/// Works like NameClicked, but raises OnAddClick instead.
	/// </summary>
	private async Task AddClicked()
	{
		await OnAddClick.InvokeAsync(Model);
	}

}
