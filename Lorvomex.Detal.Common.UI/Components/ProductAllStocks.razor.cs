/*
 * Loads and shows the stock levels of one product across warehouses. On initialization it sends a
 * MediatR query using the Id of the cascaded ProductDetailsViewModel and turns each returned stock
 * into a numbered row view model. It then builds the MudBlazor markup by hand with
 * RenderTreeBuilder: a header grid of four column titles sits above a virtualized list, and each
 * row uses the same column widths. If the query fails, a dialog message is shown and the list is
 * not built.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;

namespace Lorvomex.Detal.Common.UI.Components;

public class ProductAllStocks : ComponentBase
{
    /// <summary>
    /// Must be set before initialization, because its Id drives the query and its
    /// DefaultUnitMeasure is added to every quantity cell.
    /// </summary>
    [CascadingParameter] 
    public ProductDetailsViewModel ProductDetail { get; set; }

    /// <summary>
    /// Stays null until a successful query fills it, and is then passed as Items to MudVirtualize.
    /// </summary>
    public List<ProductStocksViewModel> ProductStocksList { get; set; }

    [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
    [Inject] private IOSKService OSKService { get; set; }
    [Inject] private INavigationService NavigationService { get; set; }
    [Inject] private IWaiterService WaiterService { get; set; }
    [Inject] private IDialogMessageService DialogMessageService { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

    /// <summary>
    /// Running row number given to each mapped stock. It is a field, so numbering carries on across
    /// calls to RetrieveStocks.
    /// </summary>
    private int count = 0;

    protected override async Task OnInitializedAsync()
    {
        await RetrieveStocks();
    }

    private async Task RetrieveStocks()
    {
        var response = await Mediator.Send(new RetrieveProductStocksByIdQuery(ProductDetail.Id));

        // On failure the method returns before creating the list, so no re-render is requested
        // here.
        if (!response.IsSuccess)
        {
            await DialogMessageService.Message("Nie udało się pobrać wszystkich stanów magazynowych dla towaru.");
            return;
        }

        ProductStocksList = new List<ProductStocksViewModel>();

        foreach (var stock in response.Data.Stocks)
        {
            // The increment comes before the assignment, so the first stock gets No = 1, the
            // second No = 2, and so on.
            count++;

            ProductStocksList.Add(new ProductStocksViewModel()
            {
                No = count,
                WarehouseName = stock.WarehouseName,
                WarehouseAddress = stock.WarehouseAddress,
                QuantityInWarehouse = stock.QuantityInWarehouse,
                QuantityForSale = stock.QuantityForSale
            });
        }
        
        // Asks Blazor to render again so the newly filled list appears.
        StateHasChanged();
    }

    /// <summary>
    /// Nests a div, an outer MudItem and an inner MudItem that holds the header and list
    /// containers. Each call site uses a fixed sequence number so the diffing can match frames
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudItem>(1);
        builder.AddComponentParameter(2, "Class", "mainInfoContainer");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(main =>
        {
            main.OpenComponent<MudItem>(0);
            main.AddComponentParameter(1, "Class", "mainHeaderListContainer");
            main.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudItem>(0);
                container.AddComponentParameter(1, "Class", "headerListContainer");
                container.AddAttribute(2, "ChildContent", (RenderFragment)RenderHeader);
                container.CloseComponent();

                // Numbering continues at 3 because these frames share one fragment with the header
                // container's 0–2.
                container.OpenComponent<MudItem>(3);
                container.AddComponentParameter(4, "Class", "stocksListContainer");
                container.AddAttribute(5, "ChildContent", (RenderFragment)RenderStocksList);
                container.CloseComponent();
            }));
            main.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "mt-2");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            RenderHeaderCell(grid, 0, 2, "Magazyn");
            RenderHeaderCell(grid, 1, 3, "Adres magazynu");
            RenderHeaderCell(grid, 2, 4, "Stan magazynowy");
            RenderHeaderCell(grid, 3, 3, "Stan handlowy");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region gives each call its own sequence scope, so the inner numbers 0–2 can repeat
    /// across the four calls. The width is the MudItem xs span: 2+3+4+3 = 12, which fills one
    /// MudGrid row.
    /// </summary>
    private static void RenderHeaderCell(RenderTreeBuilder builder, int region, int width, string text)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", width);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudText>(0);
            cell.AddComponentParameter(1, "Class", "stockHeaderText");
            cell.AddComponentParameter(2, "Color", Color.Info);
            cell.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderStocksList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "Class", "productStocksList");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(list =>
        {
            // MudVirtualize renders only the items in view. For each item, its template calls
            // RenderStockRow.
            list.OpenComponent<MudVirtualize<ProductStocksViewModel>>(0);
            list.AddComponentParameter(1, "Items", ProductStocksList);
            list.AddAttribute(2, "ChildContent", (RenderFragment<ProductStocksViewModel>)(item => row => RenderStockRow(row, item)));
            list.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderStockRow(RenderTreeBuilder builder, ProductStocksViewModel item)
    {
        builder.OpenComponent<MudGrid>(0);
        // Odd numbers get the extra background class. No 1 gives "stocksListItem listItemBGColor",
        // and No 2 gives "stocksListItem".
        builder.AddComponentParameter(1, "Class", item.No % 2 == 1 ? "stocksListItem listItemBGColor" : "stocksListItem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            RenderStockCell(grid, 0, 2, item.WarehouseName);
            RenderStockCell(grid, 1, 3, item.WarehouseAddress);
            // "n2" formats with group separators and two decimals in the current culture. Under an
            // English culture, 1234.5 shows as "1,234.50" followed by the unit.
            RenderStockCell(grid, 2, 4, $"{item.QuantityInWarehouse.ToString("n2")} {ProductDetail.DefaultUnitMeasure}");
            RenderStockCell(grid, 3, 3, $"{item.QuantityForSale.ToString("n2")} {ProductDetail.DefaultUnitMeasure}");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Mirrors RenderHeaderCell, including its region and width rules, but leaves out the header
    /// class and the Info color.
    /// </summary>
    private static void RenderStockCell(RenderTreeBuilder builder, int region, int width, string text)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", width);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudText>(0);
            cell.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
