/*
 * Code-behind for a component that lists one category's products and lets the user open a
 * product's details or add it to the receipt. Opening details navigates to the product details
 * page. Adding goes through the cascaded layout view model and then switches to the sell page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Common.UI.Models;

using System.Net.NetworkInformation;
using MediatR;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Collections;
using Lorvomex.Detal.Common.UI.Components.Dialogs;

namespace Lorvomex.Detal.Common.UI.Components;

public partial class CategoryProductsList
{

	[Inject] private Application.Interfaces.IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] private IOSKService OSKService { get; set; }
	[Inject] private INavigationService NavigationService { get; set; }
	[Inject] private IWaiterService WaiterService { get; set; }
	[Inject] private IDialogMessageService DialogMessageService { get; set; }
	[Inject] private IMediator Mediator { get; set; }
	[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }
	[Parameter] public List<ProductViewModel> Products { get; set; }
	[Parameter] public CategoryModel Category { get; set; }
	[Parameter] public string SearchPhrase { get; set; }
	[Parameter] public bool CanPrintLabels { get; set; }
	[Parameter] public bool IsLoading { get; set; }
	[CascadingParameter]
	public MainLayoutViewModel MainLayoutViewModel { get; set; }


	public void OpenProductDetails(ProductViewModel model)
	{

		// The category and search phrase go along with the product, so the details page receives
		// the context the list was opened in.
		NavigationService.Navigate(ApplicationPage.ProductDetails, new Dictionary<string, object> { { "Product", model }, { "Category", Category }, { "SearchPhrase", SearchPhrase } });

	}
	public async Task AddProductToReceipt(ProductViewModel model)
	{
		// An ancestor must cascade MainLayoutViewModel; if none does, this line throws a
		// NullReferenceException.
		await MainLayoutViewModel.AddNewProduct(model.ProductId, model.Quantity, model.UnitOfMeasure);
		// Runs only after the add has finished, so if adding throws, the sell page is not opened.
		NavigationService.Navigate(ApplicationPage.Sell, null);


	}


}
