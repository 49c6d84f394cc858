/*
 * Shows a product search result list. LoadData sends a MediatR query built from the SearchPhrase
 * parameter and the filter entries, maps the returned products to view models using units of
 * measure from the cache service, and stores them in Products. OnInitializedAsync runs the first
 * load and a caller uses RefreshMe for later ones. Each load takes a ticket from one shared
 * LatestSearchGate and checks it after every await, so only a load that is still current fills the
 * list or clears IsLoading. The render tree shows a spinner, a virtualized list of
 * SearchingItemComponent rows, or an empty-state text, and forwards row clicks to the parent's
 * callbacks.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;

namespace Lorvomex.Detal.Common.UI.Components;

public class SearchingItemListComponent : ComponentBase, IDisposable
{
    [Inject]
    public ICacheService CacheService { get; set; } = null!;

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

    [Parameter]
    public EventCallback<ProductViewModel> OnAddClicked { get; set; }
    [Parameter]
    public EventCallback<ProductViewModel> OnProductOpenClicked { get; set; }
    [Parameter]
    public List<FiltersViewModel> Filters { get; set; } = new();
    [Parameter]
    public EventCallback OnFilterChangeClicked { get; set; }
    [Parameter]
    public EventCallback OnFilterClearClicked { get; set; }

    [Parameter]
    public string SearchPhrase { get; set; }

    private string searchPhrase = string.Empty;

    public List<ProductViewModel> Products { get; set; } = new();

    /// <summary>
    /// Each filter getter reads the first entry of Filters with the matching FilterType, so
    /// duplicate entries after the first are ignored; with no entry the price bounds come back
    /// null.
    /// </summary>
    private decimal? maxPriceFilter
    {
        get { return Filters.FirstOrDefault(x => x.FilterType == FilterType.MaxPrice)?.MaxPrice; }
    }

    private decimal? minPriceFilter
    {
        get { return Filters.FirstOrDefault(x => x.FilterType == FilterType.MinPrice)?.MinPrice; }
    }

    /// <summary>
    /// Falls back to SortingOptions.None when no sorting entry exists; LoadData passes this value
    /// to the query cast to int.
    /// </summary>
    private SortingOptions sortingFilter
    {
        get { return Filters.FirstOrDefault(x => x.FilterType == FilterType.Sorting)?.Sorting ?? SortingOptions.None; }
    }

    /// <summary>
    /// Defaults to false when Filters holds no out-of-stock entry.
    /// </summary>
    private bool outOfStockProduct
    {
        get { return Filters.FirstOrDefault(x => x.FilterType == FilterType.OutOfStockProduct)?.OutOfStockProduct ?? false; }
    }

    public bool IsLoading { get; set; } = false;

    /// <summary>
    /// One gate serves every LoadData call for the life of the component; Dispose disposes it.
    /// </summary>
    private readonly LatestSearchGate liveSearchGate = new();

    /// <summary>
    ///  Initializes the component and loads the data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (isDisposed)
        {
            return;
        }

        searchPhrase = SearchPhrase;
        await LoadData();
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Loads search results whose freshness is controlled by LatestSearchGate.
    /// </summary>
    private async Task LoadData()
    {
        IsLoading = true;
        if (isDisposed)
        {
            return;
        }

        // Each call starts a new search from the gate; IsCurrent is checked again after every
        // await below, and whenever it is false the call returns without touching Products.
        var search = liveSearchGate.Begin();
        if (!search.IsCurrent)
        {
            return;
        }

        try
        {
            // Cleared before the query runs, so the old results are gone before the new ones
            // arrive.
            Products.Clear();

            // Reads the SearchPhrase property, which RefreshMe sets, plus the current filter
            // values; the ticket's token is handed to MediatR so the request can be cancelled.
            var result = await Mediator.Send(new RetrieveProductsBySearchingPhraseAndFiltersQuery(SearchPhrase, minPriceFilter, maxPriceFilter, (int) sortingFilter, outOfStockProduct), search.Token);
            if (!search.IsCurrent)
            {
                return;
            }

            if (result.IsSuccess)
            {
                var units = await CacheService.GetUnitsOfMeasure();
                if (!search.IsCurrent)
                {
                    return;
                }
                // Select is lazy, so the mapping runs inside AddRange. A product is marked as
                // weighed only when a cached unit's Shortcut equals its RecordUnitMeasure and that
                // unit has IsWeight set: a unit 'kg' with IsWeight true gives true for a 'kg'
                // product, while a null unit list or no matching shortcut gives false. Quantity
                // starts at 1 and EANCode is left null.
                var products = result.Data.Products.Select(x => new ProductViewModel
                {
                    ProductId = x.Id,
                    ProductName = x.Name,
                    ProductCode = x.Code,
                    EANCode = null,
                    Price = x.Price,
                    UnitOfMeasure = x.RecordUnitMeasure,
                    IsWeightUnitOfMeasure = units?.FirstOrDefault(y => y.Shortcut == x.RecordUnitMeasure)?.IsWeight ?? false,
                    Quantity = 1,
                    AmountToSale = x.AmountToSale,
                    ProductType = x.Type
                });
                Products.AddRange(products);
            }
        }
        catch (OperationCanceledException) when (search.Token.IsCancellationRequested)
        {
        }
        finally
        {
            // Also runs when a non-cancellation exception escapes. Only the current search of a
            // component that is not disposed turns the spinner off and re-renders, so a late older
            // call cannot hide the spinner of a newer one. StateHasChanged is needed because
            // RefreshMe runs outside Blazor's lifecycle methods.
            if (!isDisposed && search.IsCurrent)
            {
                IsLoading = false;
                StateHasChanged();
            }
        }

    }

    /// <summary>
    ///  Refreshes the search phrase and loads the data.
    /// </summary>
    public async Task RefreshMe(string searchPhrase)
    {
        if (isDisposed)
        {
            return;
        }

        // Overwrites the parameter value so the next LoadData queries with the new phrase.
        SearchPhrase = searchPhrase;
        await LoadData();
    }

    /// <summary>
    ///  Handles the item clicked event.
    /// </summary>
    private async Task ItemClicked(ProductViewModel model)
    {
        await OnProductOpenClicked.InvokeAsync(model);
    }

    /// <summary>
    ///  Handles the add clicked event.
    /// </summary>
    private async Task AddClicked(ProductViewModel model)
    {
        await OnAddClicked.InvokeAsync(model);
    }

    private bool isDisposed;

    /// <summary>
    /// Disposes of the component resources.
    /// </summary>
    public void Dispose()
    {
        // The flag is set before the gate is disposed, so a LoadData still awaiting sees
        // isDisposed in its finally block and skips StateHasChanged.
        isDisposed = true;
        liveSearchGate.Dispose();
    }

    /// <summary>
    /// Sequence numbers are fixed literals for each call site, as Blazor's diffing expects; each
    /// branch of BuildListContent uses its own numeric range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "height: 100%;");
        builder.OpenComponent<MudItem>(2);
        builder.AddComponentParameter(3, "Class", "search-list-container scroll-container");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildListContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildListContent(RenderTreeBuilder builder)
    {
        // Loading takes precedence: while IsLoading is true only the spinner is drawn.
        if (IsLoading)
        {
            builder.OpenComponent<MudProgressCircular>(10);
            builder.AddComponentParameter(11, "Class", "progress-center");
            builder.AddComponentParameter(12, "Size", Size.Large);
            builder.AddComponentParameter(13, "Color", Color.Primary);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        if (Products != null && Products.Count > 0)
        {
            builder.OpenComponent<MudItem>(20);
            builder.AddComponentParameter(21, "Class", "scrolled-content search-list-content");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
            {
                // The whole Products list is handed to MudVirtualize, which renders one
                // SearchingItemComponent for each item it shows.
                content.OpenComponent<MudVirtualize<ProductViewModel>>(23);
                content.AddComponentParameter(24, "Items", Products);
                content.AddComponentParameter(25, "ChildContent", (RenderFragment<ProductViewModel>)(item => itemBuilder =>
                {
                    itemBuilder.OpenComponent<SearchingItemComponent>(26);
                    // Both callbacks use this component as receiver, so it is re-rendered after
                    // the parent's handler runs.
                    itemBuilder.AddComponentParameter(27, "OnItemClicked", EventCallback.Factory.Create<ProductViewModel>(this, ItemClicked));
                    itemBuilder.AddComponentParameter(28, "OnAddClick", EventCallback.Factory.Create<ProductViewModel>(this, AddClicked));
                    itemBuilder.AddComponentParameter(29, "Model", item);
                    itemBuilder.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // Reached when a load finished with no products, which includes a query whose result was
        // not successful.
        builder.OpenComponent<MudItem>(30);
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(32);
            content.AddComponentParameter(33, "Class", "d-block no-items-text");
            content.AddComponentParameter(34, "Color", Color.Secondary);
            content.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(36, "Brak elementów do wyświetlenia")));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
