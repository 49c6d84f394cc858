/*
 * Dialog code-behind that loads the products meant for quick sale when it starts and lets the user
 * pick one, which is returned as the dialog's Ok result. OnInitializedAsync sends a
 * RetrieveProductsForQucikSaleQuery through MediatR. It then copies each returned product into a
 * ProductViewModel, sorted by Order from highest to lowest and then by Name. If the query fails, a
 * message is shown and Products stays null.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class SelectQuickSaleProduct
{
	#region Properties
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; }
	/// <summary>
	/// This is not a parameter. Only OnInitializedAsync fills it, so it is null until the query
	/// succeeds and stays null if the query fails.
	/// </summary>
	public List<ProductViewModel> Products { get; set; }
	[Inject] IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] IOSKService OSKService { get; set; }
	[Inject] INavigationService NavigationService { get; set; }
	[Inject] IWaiterService WaiterService { get; set; }
	[Inject] IDialogMessageService DialogMessageService { get; set; }
	[Inject] IMediator Mediator { get; set; }
	[Inject] IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }

	#endregion

	#region Methods
	void Submit(ProductViewModel selected)
	{
		MudDialog.Close(DialogResult.Ok(selected));
	}

    protected override async Task OnInitializedAsync()
    {
        var request = new RetrieveProductsForQucikSaleQuery();
        var result = await Mediator.Send(request);

        // The early return skips building the list and also skips the base initialization call.
        if (!result.IsSuccess)
        {
	        await DialogMessageService.Message("Nie udało się pobrać towarów do szybkiej sprzedaży.", null, null);
            return;
        }

		Products = new();

        // For example, Orders 5 "B", 5 "A" and 2 "C" come out as A, B, C: the higher Order comes
        // first, and equal Orders are sorted by name.
        foreach (var product in result.Data.Products.OrderByDescending(x => x.Order).ThenBy((x => x.Name)))
        {
	        Products.Add(new()
	        {
				Price = product.Price,
				ProductName = product.Name,
				ProductCode = product.Code,
				UnitOfMeasure = product.RecordUnitMeasure,
				ProductId = product.Id,
				AmountToSale = product.AmountToSale,
				ProductType = product.Type
	        });
        }

        await base.OnInitializedAsync();
    }

    #endregion
}
