/*
 * Code-behind for a component that shows a list of categories. A click on a category navigates to
 * the products-of-category page, with that category as the only navigation value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.ViewModels;
using System.Net.Http.Headers;


namespace Lorvomex.Detal.Common.UI.Components;

public partial class CategoryTable
{

	private bool isLoading;

	[Inject] private Application.Interfaces.IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] private IOSKService OSKService { get; set; }
	[Inject] private INavigationService NavigationService { get; set; }
	[Inject] private IWaiterService WaiterService { get; set; }
	[Inject] private IDialogMessageService DialogMessageService { get; set; }
	[Inject] private  MediatR.IMediator Mediator { get; set; }
	[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }
	[Parameter] public List<CategoryModel> Categories { get; set; }
	protected override Task OnInitializedAsync()
	{
		try
		{
			isLoading = true;
			// The base task is returned rather than awaited.
			return base.OnInitializedAsync();

		}
		finally
		{
			// Because the task is not awaited, this runs as soon as the method returns, not when
			// the base initialization completes.
			isLoading = false;
		}
	}



	public void CategoryClicked(CategoryModel category)
	{
		// Only the clicked category is passed; no search phrase is carried to the products page.
		NavigationService.Navigate(ApplicationPage.ProductsOfCategory, new Dictionary<string, object> { { "Category", category } });
	}






}
