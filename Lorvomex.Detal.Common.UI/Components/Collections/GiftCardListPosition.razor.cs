/*
 * Code-behind for a Blazor component that shows one gift card entry. The parent passes in a
 * GiftCardViewModel, two callbacks that receive that view model back, and display options. Blazor
 * injects the application services into the private properties.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Common.UI.Pages;
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Lorvomex.Detal.Common.UI.Components.Collections
{
    public partial class GiftCardListPosition
    {
		#region Injects

		/// <summary>
		/// Blazor fills these [Inject] properties from the service container after it constructs
		/// the component, so they are null inside a constructor and usable from OnInitialized
		/// onward.
		/// </summary>
		[Inject] private IReceiptQueueService ReceiptQueue { get; set; }
		[Inject] private IOSKService OSKService { get; set; }
		[Inject] private INavigationService NavigationService { get; set; }
		[Inject] private IWaiterService WaiterService { get; set; }
		[Inject] private IDialogMessageService DialogMessageService { get; set; }
		[Inject] private IMediator Mediator { get; set; }
		[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
		[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

		#endregion

		#region Parameters

		/// <summary>
		/// Both callbacks carry the view model back to the parent. If the parent binds no handler,
		/// invoking one simply completes without doing anything.
		/// </summary>
		[Parameter] public EventCallback<GiftCardViewModel> OnAddClick { get; set; }
		[Parameter] public EventCallback<GiftCardViewModel> OnItemClick { get; set; }
		[Parameter] public GiftCardViewModel Model { get; set; }
        [Parameter] public string IconStyle { get; set; }
		/// <summary>
		/// Defaults to true, so the quantity shows unless the parent explicitly passes false.
		/// </summary>
		[Parameter] public bool ShowQuantity { get; set; }= true;

		#endregion
    }
}
