/*
 * Code-behind for a Blazor page that lists active product groups as categories and can switch to a
 * product search, filtered by price, sorting and stock. OnInitializedAsync loads the categories
 * once from the cache into CategoriesDataSource. Category searches filter that list into
 * Categories. Product searches send a MediatR query built from SearchPhrase and the Filters list.
 * Typing is debounced through liveSearchDebounceCts. Each product search takes a handle from
 * liveSearchGate and stops touching page state once that handle is no longer current. Barcode
 * scans force product mode, and every entry point returns early after Dispose has set isDisposed.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Pages
{
    public partial class CategoriesList : IDisposable
    {
        #region '        [ PROPERTIES - INJECT ]        '

        [Inject]
        private IReceiptQueueService ReceiptQueue { get; set; } = default!;

        [Inject]
        private IOSKService OSKService { get; set; } = default!;

        [Inject]
        private INavigationService NavigationService { get; set; } = default!;

        [Inject]
        private IWaiterService WaiterService { get; set; } = default!;

        [Inject]
        private IDialogMessageService DialogMessageService { get; set; } = default!;

        [Inject]
        public ICacheService CacheService { get; set; } = default!;

        [Inject]
        private IMediator Mediator { get; set; } = default!;

        [Inject]
        private IBarcodeScannerService BarcodeScanner { get; set; } = default!;

        [Inject]
        private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

        /// <summary>
        /// SearchProduct begins a search here on every call; the handle's IsCurrent is rechecked
        /// after each await so a superseded search neither fills Products nor clears isLoading.
        /// </summary>
        private readonly LatestSearchGate liveSearchGate = new();
        /// <summary>
        /// Replaced on every keystroke by ResetLiveSearchDebounce, so only a phrase left unchanged
        /// for 250 ms reaches a search.
        /// </summary>
        private CancellationTokenSource liveSearchDebounceCts = new();

        /// <summary>
        /// Set at the start of each search and reset in finally blocks; SearchingPhraseChanged also
        /// sets it during the debounce wait.
        /// </summary>
        private bool isLoading = false;

        /// <summary>
        /// Set once by Dispose; each handler and each post-await step checks it so no rendering or
        /// search runs after teardown.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Unfiltered snapshot built once in OnInitializedAsync; searches read from it and never
        /// change it.
        /// </summary>
        protected IReadOnlyList<CategoryModel> CategoriesDataSource { get; set; } = new List<CategoryModel>();

        /// <summary>
        /// The list actually shown; refilled from CategoriesDataSource and emptied while in product
        /// mode.
        /// </summary>
        protected List<CategoryModel> Categories { get; } = new List<CategoryModel>();

        protected List<ProductViewModel> Products { get; set; } = new List<ProductViewModel>();

        protected string[] AvailableModes = Enum<SearchMode>.ToList().Select(x => x.Description).ToArray();

        #endregion

        #region '        [ PROPERTIES - PARAMETER ]        '

        [Parameter]
        public string? SearchPhrase { get; set; }

        [Parameter]
        public SearchMode CurrentMode { get; set; } = SearchMode.Category;

        #endregion

        #region '        [ PROPERTIES - COMPONENT ]        '

        [Inject]
        public IUserSettings UserSettings { get; set; } = default!;

        /// <summary>
        /// Rebuilt whole by AddFilter; the properties below read filter values from it.
        /// </summary>
        public List<FiltersViewModel> Filters { get; set; } = new();
        /// <summary>
        /// Toggled by FilterStateChanged; the drawer is given current values only on the transition
        /// to open.
        /// </summary>
        public bool openFilters = false;

        private int currentModeIndex => (int)CurrentMode;

        /// <summary>
        /// Must be assigned before FilterStateChanged opens the drawer, since that call uses it
        /// directly.
        /// </summary>
        public FilterDrawer filterDrawer { get; set; }
        #endregion

        #region '        [ PROPERTIES - COMPONENT ]        '

        private decimal? maxPriceFilter
        {
            get
            {
                // Takes the first MaxPrice entry, or null when none exists; AddFilter adds at most
                // one entry per filter type.
                return Filters.FirstOrDefault(x => x.FilterType == FilterType.MaxPrice)?.MaxPrice;
            }
        }

        private decimal? minPriceFilter
        {
            get
            {
                return Filters.FirstOrDefault(x => x.FilterType == FilterType.MinPrice)?.MinPrice;
            }
        }

        private SortingOptions sortingFilter
        {
            get
            {
                // Falls back to SortingOptions.None when no sorting entry is present, so the query
                // always gets a value.
                return Filters.FirstOrDefault(x => x.FilterType == FilterType.Sorting)?.Sorting ?? SortingOptions.None;
            }
        }

        private bool outOfStockProduct 
        { 
            get 
            { 
                // True only when an OutOfStockProduct entry exists and its flag is set; a missing
                // entry yields false.
                return Filters.FirstOrDefault(x => x.FilterType == FilterType.OutOfStockProduct) is { OutOfStockProduct: true };
            } 
        }

        #endregion

        #region '        [ METHODS - DERIVED ]        '

        protected override async Task OnInitializedAsync()
        {
            try
            {
                isLoading = true;
                StateHasChanged();

                // Only active groups are shown, highest Order first, with ties broken by name.
                var productGroups = (await CacheService.GetProductGroups()).Where(x => x.IsActive).OrderByDescending(x => x.Order).ThenBy(x => x.Name);

                foreach (ProductGroup p in productGroups)
                {
                    var model = new CategoryModel();
                    model.Id = p.ErpId;
                    model.CategoryName = p.Name;
                    // Stored with diacritics removed so SearchCategory can compare it against a
                    // phrase stripped the same way.
                    model.SearchName = p.Name.RemoveDiacritics();
                    model.CategoryDescription = p.Description;
                    // Photo bytes are embedded as a JPEG data URL; a group without a photo gets a
                    // null Image.
                    model.Image = p.Photo is not null ? "data:image/jpeg;base64," + Convert.ToBase64String(p.Photo) : null;

                    Categories.Add(model);
                }

                // A separate copy, so clearing Categories later leaves the master list intact.
                CategoriesDataSource = new List<CategoryModel>(Categories.ToArray());

                // Restores the saved out-of-stock choice as a filter, so the first product search
                // already includes it.
                if (UserSettings.OutOfStockProduct)
                    Filters.Add(new FiltersViewModel(FilterType.OutOfStockProduct, "Pokaż towary z zerowym stanem", outOfStockProduct : UserSettings.OutOfStockProduct));

                // Unsubscribed in Dispose; without that the scanner would keep calling into a dead
                // page.
                BarcodeScanner.NewBarcodeScanned += BarcodeScanned;

                await base.OnInitializedAsync();
            }
            finally
            {
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Re-runs the product query on every parameter update while in product mode; category mode
        /// keeps the list built at initialization.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (isDisposed)
                return;

            if (CurrentMode == SearchMode.Product)
                await SearchProduct();
        }

        #endregion

        #region '        [ METHODS - SEARCH ]        '

        private async Task ClearSearch()
        {
            if (isDisposed)
                return;

            // Restores the full category list before the mode-specific search reruns with no
            // phrase.
            Categories.Clear();
            Categories.AddRange(CategoriesDataSource);

            Products.Clear();

            SearchPhrase = null;

            if (CurrentMode == SearchMode.Category)
                await SearchCategory();
            else
                await SearchProduct();
        }

        private async Task SearchCategory()
        {
            try
            {
                isLoading = true;
                await InvokeAsync(StateHasChanged);

                // Yields so the loading state can render before the list is filtered.
                await Task.Yield();

                if (isDisposed)
                    return;

                Categories.Clear();
                Products.Clear();

                if (string.IsNullOrEmpty(SearchPhrase))
                    Categories.AddRange(CategoriesDataSource);
                else
                    Categories.AddRange(CategoriesDataSource.Where(x => x.SearchName.Contains(SearchPhrase.RemoveDiacritics(), StringComparison.InvariantCultureIgnoreCase)));
            }
            finally
            {
                isLoading = false;

                // Skips the re-render once disposed, since the component may no longer be
                // attached.
                if (!isDisposed)
                    await InvokeAsync(StateHasChanged);
            }
        }
        private async Task SearchProduct()
        {
            if (isDisposed)
                return;

            var search = liveSearchGate.Begin();
            // Returns at once if the new handle is already not current.
            if (!search.IsCurrent)
                return;

            try
            {
                isLoading = true;
                await InvokeAsync(StateHasChanged);

                Categories.Clear();
                Products.Clear();
                // Persists the out-of-stock choice so it survives into the next initialization.
                UserSettings.OutOfStockProduct = outOfStockProduct;

                var result = await Mediator.Send(new RetrieveProductsBySearchingPhraseAndFiltersQuery(
                    SearchPhrase,
                    minPriceFilter,
                    maxPriceFilter,
                    (int)sortingFilter,
                    outOfStockProduct),
                    search.Token);

                // Another search began while this query ran; its results are dropped so the newer
                // search owns Products.
                if (!search.IsCurrent)
                    return;

                if (result.IsSuccess)
                {
                    // Units are used only to flag weight-based products by matching Shortcut; a
                    // missing unit or null list gives false.
                    var units = await CacheService.GetUnitsOfMeasure();

                    if (!search.IsCurrent)
                        return;

                    foreach (var item in result.Data.Products)
                    {
                        Products.Add(new ProductViewModel
                        {
                            ProductId = item.Id,
                            ProductName = item.Name,
                            ProductCode = item.Code,
                            EANCode = null,
                            Price = item.Price,
                            UnitOfMeasure = item.RecordUnitMeasure,
                            IsWeightUnitOfMeasure = units?.FirstOrDefault(x => x.Shortcut == item.RecordUnitMeasure)?.IsWeight ?? false,
                            Quantity = 1,
                            AmountToSale = item.AmountToSale,
                            ProductType = item.Type
                        });
                    }
                }
            }
            catch (OperationCanceledException) when (search.Token.IsCancellationRequested)
            {
            }
            finally
            {
                // Only the current search clears isLoading, so an older search finishing late
                // cannot hide the spinner of a newer one.
                if (!isDisposed && search.IsCurrent)
                {
                    isLoading = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        #endregion

        #region '        [ METHODS - EVENT ]        '

        /// <summary>
        /// The int index is cast back to SearchMode and saved to user settings before the matching
        /// search runs.
        /// </summary>
        private Task ChangeMode(int mode)
        {
            if (isDisposed)
                return Task.CompletedTask;

            CurrentMode = (SearchMode)mode;
            UserSettings.CategorySearchMode = CurrentMode;

            if (CurrentMode == SearchMode.Category)
                return SearchCategory();

            return SearchProduct();
        }

        /// <summary>
        /// Each keystroke stores the phrase, shows loading and restarts a 250 ms wait; typing "a",
        /// "ab", "abc" within that window runs one search for "abc".
        /// </summary>
        private async Task SearchingPhraseChanged(string searchingPhrase)
        {
            if (isDisposed)
                return;

            SearchPhrase = searchingPhrase;
            isLoading = true;
            await InvokeAsync(StateHasChanged);

            // Cancels the previous keystroke's pending delay, which then exits through the catch
            // below.
            var debounceToken = ResetLiveSearchDebounce();
            try
            {
                await Task.Delay(250, debounceToken);
            }
            catch (OperationCanceledException) when (debounceToken.IsCancellationRequested)
            {
                return;
            }

            // Checked again because cancellation or disposal can land after the delay has already
            // completed.
            if (isDisposed || debounceToken.IsCancellationRequested)
                return;

            switch (CurrentMode)
            {
                case SearchMode.Category:
                    await SearchCategory();
                    break;
                case SearchMode.Product:
                    await SearchProduct();
                    break;
            }
        }
        #endregion

        #region '        [ METHODS - FILTER ]        '

        /// <summary>
        /// Replaces all filters with those submitted, toggles the drawer state and then runs a
        /// product search whatever the current mode.
        /// </summary>
        public async Task AddFilter(FilterSubmitEventArgs args)
        {
            if (isDisposed)
                return;

            Filters.Clear();
            if (args.MaxPrice is not null)
                Filters.Add(new FiltersViewModel(FilterType.MaxPrice, $"Cena do: {args.MaxPrice}", maxPrice : args.MaxPrice));

            if (args.MinPrice is not null)
                Filters.Add(new FiltersViewModel(FilterType.MinPrice, $"Cena od: {args.MinPrice}", minPrice : args.MinPrice));

            if (args.Sorting is not SortingOptions.None)
                Filters.Add(new FiltersViewModel(FilterType.Sorting, sorting : args.Sorting, filterName : args.Sorting.GetDescription()));

            if (args.OutOfStockProduct)
                Filters.Add(new FiltersViewModel(FilterType.OutOfStockProduct, "Pokaż towary z zerowym stanem", outOfStockProduct : args.OutOfStockProduct));

            await FilterStateChanged();
            await SearchProduct();
        }

        public async Task FilterStateChanged()
        {
            if (isDisposed)
                return;

            // When the toggle closes the drawer, nothing else happens; opening it first loads the
            // current filter values into it.
            openFilters = !openFilters;

            if (openFilters == true)
            {
                filterDrawer.PrepareFilterValues(minPriceFilter, maxPriceFilter, sortingFilter, outOfStockProduct);
                await filterDrawer.RefreshMe();
            }
        }

        #endregion

        #region '        [ METHODS - SCAN ]        '
        /// <summary>
        /// A scan always searches products by the scanned code, switching to product mode and
        /// saving that mode when needed.
        /// </summary>
        private async Task BarcodeScanned(string barcode)
        {
            if (isDisposed)
                return;

            if (CurrentMode != SearchMode.Product)
            {
                SearchPhrase = barcode;
                CurrentMode = SearchMode.Product;
                UserSettings.CategorySearchMode = CurrentMode;
                await SearchProduct();
            }
            else
            {
                SearchPhrase = barcode;
                await SearchProduct();
            }
            // Extra render after the search; unlike the search methods it is not marshalled
            // through InvokeAsync.
            StateHasChanged();
        }

        #endregion

        /// <summary>
        /// Cancels and disposes the old source before creating a new one, so at most one debounce
        /// delay is live.
        /// </summary>
        private CancellationToken ResetLiveSearchDebounce()
        {
            liveSearchDebounceCts.Cancel();
            liveSearchDebounceCts.Dispose();
            liveSearchDebounceCts = new CancellationTokenSource();
            return liveSearchDebounceCts.Token;
        }

        #region '        [ METHODS - DISPOSE ]        '
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing branch releases managed resources: the scanner handler, the debounce
        /// source and the gate. The flag is set last, so repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            if (disposing)
            {
                BarcodeScanner.NewBarcodeScanned -= BarcodeScanned;
                liveSearchDebounceCts.Cancel();
                liveSearchDebounceCts.Dispose();
                liveSearchGate.Dispose();
            }

            isDisposed = true;
        }
        #endregion
    }
}
