using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.ViewModels;
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.Business.Receipt;

namespace Lorvomex.Detal.Common.UI.Pages
{
    /// <summary>
    /// Builds its markup in code through BuildRenderTree rather than from a template. It implements
    /// IDisposable so that event callbacks arriving after teardown are ignored and the search gate
    /// is released.
    /// </summary>
    public class SellPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shared by every search-related handler, each of which calls Begin on it before it
        /// touches search state. It is released in Dispose, after which isDisposed keeps the
        /// handlers from reaching it again.
        /// </summary>
        private readonly LatestSearchGate liveSearchGate = new();

        /// <summary>
        /// Filled by the Blazor dependency container before OnInitializedAsync runs.
        /// CurrentCompanyService provides the demo flag and the gift-card and additional-payment
        /// switches that the render methods read. ConnectionsInfo provides the printer and POS
        /// connection states behind the Allow properties.
        /// </summary>
        [Inject] private ICurrentCompanyService CurrentCompanyService { get; set; }
        [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] private IOSKService OSKService { get; set; }
        [Inject] private INavigationService NavigationService { get; set; }
        [Inject] private IWaiterService WaiterService { get; set; }
        [Inject] private IDialogMessageService DialogMessageService { get; set; }
        [Inject] private IMediator Mediator { get; set; }
        [Inject] private IConnectionsInfo ConnectionsInfo { get; set; }
        [Inject] private ICacheService CacheService { get; set; }
        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
        [Inject] private ICurrentUserPermission CurrentUserPermission { get; set; }
        [Inject] private IUserSettings UserSettings { get; set; }
        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

        /// <summary>
        /// Supplied by an ancestor component and used as the single source of sale state:
        /// positions, totals, contractor, client card and document type. The render methods
        /// dereference it without null checks, so it must be present before the first render. Only
        /// hasPositions tolerates null.
        /// </summary>
        [CascadingParameter] public MainLayoutViewModel MainLayoutViewModel { get; set; }
        /// <summary>
        /// The parent component owns all of the actions below. This page only forwards button
        /// clicks to them, so an unbound callback turns the matching button into a no-op.
        /// </summary>
        [Parameter] public EventCallback<MouseEventArgs> OnAddNIPClick { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> OnDeleteNIPClick { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> OnDeleteClientCardClick { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> OnAddClientCardClick { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> OnAddDiscountToDocumentClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnCancelSaleClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnCardPaymentClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnCashPaymentClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnCombinedPaymentClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnAdditionalPaymentClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnGiftCardPaymentClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnOpenDrawerClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnChangeToInvoiceClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnIssueWarehouseDocumentClick { get; set; }
        /// <summary>
        /// Raised with the view model of the row whose remove button was pressed. The page does not
        /// alter Positions itself; it relies on the parent to do so.
        /// </summary>
        [Parameter] public EventCallback<SaleDocumentPositionViewModel> OnRemovePositionClick { get; set; }

        /// <summary>
        /// Set only in Dispose. Every public and event handler checks it first, so a callback that
        /// fires after teardown, such as a dialog result or a late SearchBar event, does nothing.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// These three flags start false and are filled in OnInitializedAsync. Because Blazor can
        /// render while that method is still awaiting, the discount button and the row edit
        /// controls may show as not allowed until the permission checks finish.
        /// </summary>
        private bool canSetDiscount = false;
        private bool canSetPrice = false;
        private bool canRemovePosition = false;
        /// <summary>
        /// Mirrors the drawer's Open state. It is flipped by FilterStateChanged and written back by
        /// the drawer's OpenChanged callback, so clicking outside the temporary drawer keeps the
        /// field in step with the UI.
        /// </summary>
        public bool openFilters = false;


        /// <summary>
        /// Runs the three permission checks one after another and stores each result in its flag.
        /// When the persisted setting asks to show zero-stock products, it seeds Filters with that
        /// filter. Filters is then non-empty from the start, so a later Search with an empty phrase
        /// still enters search mode, and the filter badge count starts at 1.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            canSetDiscount = await CurrentUserPermission.HasAccessAsync(Permission.SellPage_SetDiscount);
            canSetPrice = await CurrentUserPermission.HasAccessAsync(Permission.SellPage_SetPrice);
            canRemovePosition = await CurrentUserPermission.HasAccessAsync(Permission.SellPage_RemovePosition);
            if(UserSettings.OutOfStockProduct)
                Filters.Add(new FiltersViewModel(FilterType.OutOfStockProduct, "Pokaż towary z zerowym stanem", null, null, SortingOptions.None, UserSettings.OutOfStockProduct, null, null));
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// SearchingPhrase follows the text in SearchBar. SearchingItemPhrase is the phrase last
        /// handed to the result list, and it is updated only when search mode is turned on.
        /// Clearing the search therefore leaves SearchingItemPhrase holding the old text.
        /// </summary>
        public List<ProductViewModel> SearchedProduct { get; set; }
        public string SearchingItemPhrase { get; set; }
        public string SearchingPhrase { get; set; }
        public List<FiltersViewModel> Filters { get; set; } = [];
        public bool IsInSearchMode { get; set; }

        /// <summary>
        /// Receives the outer MudItem that wraps the positions list. It is captured during
        /// BuildLeftContent only when Positions is not null and search mode is off.
        /// </summary>
        public MudItem ProdutListDiv { get; set; }

        /// <summary>
        /// Leaves search mode without touching Filters or SearchingItemPhrase. The next render
        /// swaps the result list back for the positions list.
        /// </summary>
        public void ClearSearch()
        {
            if (isDisposed) return;

            liveSearchGate.Begin();
            IsInSearchMode = false;
            SearchingPhrase = null;
        }

        /// <summary>
        /// Opens a full-screen picker that cannot be dismissed by clicking the backdrop. If the
        /// user confirms and the dialog returns a ProductViewModel, exactly one unit of it is added
        /// in its own unit of measure. A cancelled dialog, or data of any other type, leaves the
        /// sale unchanged.
        /// </summary>
        public async Task QuickSale()
        {
            if (isDisposed) return;

            var dialog = DialogMessageService.ShowNotification<SelectQuickSaleProduct>(null, new DialogParameters(), new DialogOptions
            {
                BackdropClick = false,
                NoHeader = true,
                FullScreen = true
            });
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                if (result.Data is ProductViewModel product)
                {
                    await MainLayoutViewModel.AddNewProduct(product.ProductId, 1, product.UnitOfMeasure);
                }
            }
        }

        /// <summary>
        /// Runs when the search button is pressed. Search mode turns on if there is a phrase or at
        /// least one filter. For example, an empty phrase with a single price filter still turns
        /// search mode on, but SearchingItemPhrase keeps its previous value because only the else
        /// branch copies the phrase.
        /// </summary>
        public void Search()
        {
            if (isDisposed) return;

            liveSearchGate.Begin();
            if (string.IsNullOrEmpty(SearchingPhrase) && Filters.Count == 0)
            {
                IsInSearchMode = false;
            }
            else
            {
                IsInSearchMode = true;
                SearchingItemPhrase = SearchingPhrase;
            }

            // Saves the current zero-stock filter state as the user default on every search,
            // including searches that end with search mode off. OnInitializedAsync reads this
            // setting to restore the filter the next time the page opens.
            UserSettings.OutOfStockProduct = outOfStockProduct;
        }

        /// <summary>
        /// Runs on each change of the search box text. Unlike Search, it ignores Filters: an empty
        /// phrase always leaves search mode, even when filters are set. A non-empty phrase is
        /// passed straight to the already-rendered list through RefreshMe.
        /// </summary>
        private async Task SearchingPhraseChanged(string searchingPhrase)
        {
            if (isDisposed) return;

            liveSearchGate.Begin();
            SearchingPhrase = searchingPhrase;
            if (string.IsNullOrEmpty(searchingPhrase))
            {
                IsInSearchMode = false;
            }
            else
            {
                IsInSearchMode = true;
                SearchingItemPhrase = searchingPhrase;
            }
            // The list reference is captured only after the list has been rendered in search mode.
            // On the first keystroke that turns search mode on it can still be null; in that case
            // the refresh is skipped and the list receives the phrase through its SearchPhrase
            // parameter when it renders.
            if (SearchingItemListComponent is not null)
            {
                await SearchingItemListComponent?.RefreshMe(SearchingPhrase);
            }
        }

        private SearchBar SearchBarElement;
        private SearchingItemListComponent SearchingItemListComponent;
        /// <summary>
        /// Adds the chosen product using the quantity and unit set in the result list, then resets
        /// the search. DisableSearchMode depends on SearchBarElement, which BuildLeftContent
        /// captures on every render because the SearchBar is always part of the tree.
        /// </summary>
        public async Task SearchAddClicked(ProductViewModel product)
        {
            if (isDisposed) return;

            liveSearchGate.Begin();
            await MainLayoutViewModel.AddNewProduct(product.ProductId, product.Quantity, product.UnitOfMeasure);
            SearchingPhrase = null;
            IsInSearchMode = false;
            SearchBarElement.DisableSearchMode();
        }

        /// <summary>
        /// Clears the search state before navigating, so the page is not still in search mode if it
        /// is shown again. The details page receives the product, with the category and search
        /// phrase entries explicitly set to null.
        /// </summary>
        public void SearchProductOpen(ProductViewModel product)
        {
            if (isDisposed) return;

            liveSearchGate.Begin();

            SearchingPhrase = null;
            IsInSearchMode = false;

            NavigationService.Navigate(ApplicationPage.ProductDetails, new Dictionary<string, object>()
            {
                { "Product", product },
                { "Category", null },
                { "SearchPhrase", null }
            });
        }

        /// <summary>
        /// Serves both as the filter button handler and as the drawer's close callback, so each
        /// call toggles openFilters. Opening prepares the drawer from the current Filters values,
        /// then refreshes it. filterDrawer is captured when the drawer is rendered, so it must
        /// exist before the first toggle. The result list is refreshed whether the drawer opened or
        /// closed.
        /// </summary>
        public async Task FilterStateChanged()
        {
            if (isDisposed) return;

            liveSearchGate.Begin();
            openFilters = !openFilters;
            if (openFilters)
            {
                // Values come from the derived properties below, so the drawer shows what is
                // already applied. With no filters set this passes null prices,
                // SortingOptions.None and false.
                filterDrawer.PrepareFilterValues(minPriceFilter, maxPriceFilter, sortingFilter, outOfStockProduct, null, null);
                await filterDrawer.RefreshMe();
            }
            if (SearchingItemListComponent is not null)
            {
                await SearchingItemListComponent?.RefreshMe(SearchingPhrase);
            }
        }

        /// <summary>
        /// Replaces all filters with those from the submitted drawer values, adding them in a fixed
        /// order: max price, min price, sorting, zero-stock. For example, MaxPrice 50 with
        /// OutOfStockProduct true produces two entries, a max-price filter and a zero-stock filter,
        /// so FilterCount becomes 2.
        /// </summary>
        public async Task AddFilter(FilterSubmitEventArgs args)
        {
            if (isDisposed) return;

            liveSearchGate.Begin();
            Filters.Clear();
            if (args.MaxPrice != null)
                Filters.Add(new FiltersViewModel(FilterType.MaxPrice, $"Cena do: {args.MaxPrice}", null, args.MaxPrice, SortingOptions.None, false, null, null));
            if (args.MinPrice != null)
                Filters.Add(new FiltersViewModel(FilterType.MinPrice, $"Cena od: {args.MinPrice}", args.MinPrice, null, SortingOptions.None, false, null, null));
            if (args.Sorting != SortingOptions.None)
                Filters.Add(new FiltersViewModel(FilterType.Sorting, args.Sorting.GetDescription(), null, null, args.Sorting, false, null, null));
            // A false zero-stock flag adds no entry. outOfStockProduct then falls back to false,
            // and Search saves false as the user default.
            if (args.OutOfStockProduct != false)
                Filters.Add(new FiltersViewModel(FilterType.OutOfStockProduct, "Pokaż towary z zerowym stanem", null, null, SortingOptions.None, args.OutOfStockProduct, null, null));

            // Toggling here closes the drawer when it was open at submit. Search then runs with
            // the rebuilt list, so any filter alone is enough to enter search mode.
            await FilterStateChanged();
            Search();
        }

        /// <summary>
        /// True only when the layout model exists, there is at least one position, every position's
        /// gross-after-discount value is above zero, and the document gross is above zero.
        /// Positions worth 10 and 5 with a gross of 15 pass. One position at 0 fails. An empty list
        /// passes All() but fails the Count check.
        /// </summary>
        private bool hasPositions =>
            MainLayoutViewModel?.Positions?.All(x => x.ValueGrossAfterDiscount > 0) == true &&
            MainLayoutViewModel.Positions.Count > 0 &&
            MainLayoutViewModel.ValueGross > 0;

        /// <summary>
        /// Demo companies skip the device-connection requirements in AllowSell, AllowCardSell and
        /// ShowCombinedPayment, but not in AllowOpenDrawer.
        /// </summary>
        private bool isDemo => CurrentCompanyService?.IsDemo ?? false;

        public FilterDrawer filterDrawer { get; set; }

        /// <summary>
        /// Each of these four values reads the first Filters entry of its type and falls back to
        /// null, None or false when there is none. AddFilter adds at most one entry of each type,
        /// so the first entry is the only one.
        /// </summary>
        private decimal? maxPriceFilter => Filters.FirstOrDefault(x => x.FilterType == FilterType.MaxPrice)?.MaxPrice;

        private decimal? minPriceFilter => Filters.FirstOrDefault(x => x.FilterType == FilterType.MinPrice)?.MinPrice;

        private SortingOptions sortingFilter => Filters.FirstOrDefault(x => x.FilterType == FilterType.Sorting)?.Sorting ?? SortingOptions.None;

        private bool outOfStockProduct => Filters.FirstOrDefault(x => x.FilterType == FilterType.OutOfStockProduct)?.OutOfStockProduct ?? false;

        /// <summary>
        /// Cash and other non-card payments need sellable positions plus either a connected printer
        /// or a demo company. For example, positions present with the printer disconnected and a
        /// non-demo company gives false, so the cash button is disabled.
        /// </summary>
        public bool AllowSell => hasPositions && 
            (
                ConnectionsInfo.Printer.Connected || 
                IsDebug ||
                isDemo
            );

        /// <summary>
        /// Card payment additionally needs the POS device. With the printer connected but the POS
        /// disconnected, a non-demo company gets false, while AllowSell can still be true.
        /// </summary>
        public bool AllowCardSell => hasPositions && 
            (
				(ConnectionsInfo.Printer.Connected && 
	            ConnectionsInfo.POS.Connected) || 
                IsDebug || 
                isDemo
            );

        /// <summary>
        /// Issuing a warehouse document needs no device connection, only sellable positions. It is
        /// blocked while the layout model reports that an issue is already in progress, which stops
        /// the button from triggering a second submission.
        /// </summary>
        public bool AllowIssueWarehouseDocument => hasPositions && !MainLayoutViewModel.IsIssuingWarehouseDocument;

        /// <summary>
        /// Decides only whether the combined-payment button appears; AllowSell decides whether it
        /// is enabled. It is shown when gift cards or additional payments are enabled for the
        /// company, when the POS is connected, or when the company is a demo.
        /// </summary>
        public bool ShowCombinedPayment =>
            CurrentCompanyService.IsGiftCardEnable ||
            CurrentCompanyService.IsAdditionalPaymentEnable ||
	        ConnectionsInfo.POS.Connected ||
	        IsDebug ||
	        isDemo;

        /// <summary>
        /// Opening the drawer depends only on the printer connection; unlike the other Allow
        /// properties, the demo flag does not count here.
        /// </summary>
        public bool AllowOpenDrawer => ConnectionsInfo.Printer.Connected || IsDebug;

        /// <summary>
        /// Returns the constant false, so each "|| IsDebug" term above has no effect and the
        /// connection and demo checks alone decide.
        /// </summary>
        public bool IsDebug => false;

        /// <summary>
        /// Sets the flag before releasing the gate, so any handler that runs afterwards returns at
        /// its isDisposed check and never reaches the released gate.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            liveSearchGate.Dispose();
        }

        /// <summary>
        /// Builds three pieces: a full-size wrapper div, the two-column MudItem whose columns come
        /// from BuildLeftContent and BuildRightContent, and a drawer container holding the filter
        /// drawer. The numeric arguments are sequence numbers that Blazor's diffing uses to match
        /// frames between renders, so they must stay fixed and unique within each builder; new
        /// frames need unused numbers, as the gaps from 51 to 329 leave room for.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:100%; height:100%; max-height: 100%;");

            // The child-content lambda runs each time this fragment renders, so the left and right
            // methods re-read the page state on every render.
            builder.OpenComponent<MudItem>(3);
            builder.AddComponentParameter(4, "Class", "sellMainContainer");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(main =>
            {
                main.OpenComponent<MudItem>(6);
                main.AddComponentParameter(7, "Class", "leftMainContent");
                main.AddAttribute(8, "ChildContent", (RenderFragment)BuildLeftContent);
                main.CloseComponent();

                main.OpenComponent<MudItem>(49);
                main.AddComponentParameter(50, "Class", "rightMainContent");
                main.AddAttribute(51, "ChildContent", (RenderFragment)BuildRightContent);
                main.CloseComponent();
            }));
            builder.CloseComponent();

            // A temporary drawer anchored on the right at half the width, not fixed. Its open
            // state is driven entirely by openFilters.
            builder.OpenComponent<MudDrawerContainer>(329);
            builder.AddComponentParameter(330, "Class", "mud-height-full");
            builder.AddAttribute(331, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudDrawer>(332);
                container.AddComponentParameter(333, "Width", "50%");
                container.AddComponentParameter(334, "Fixed", false);
                container.AddComponentParameter(335, "Anchor", Anchor.Right);
                container.AddComponentParameter(336, "Elevation", 0);
                container.AddComponentParameter(337, "Variant", DrawerVariant.Temporary);
                container.AddComponentParameter(338, "Open", openFilters);
                // Fires when the drawer closes itself, for example on an outside click. It only
                // updates the field; it does not refresh the result list the way
                // FilterStateChanged does.
                container.AddComponentParameter(339, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { openFilters = value; }));
                container.AddAttribute(340, "ChildContent", (RenderFragment)(drawer =>
                {
                    drawer.OpenComponent<FilterDrawer>(341);
                    // Closing from inside the drawer goes through FilterStateChanged, which
                    // toggles openFilters off and refreshes the list. Submitting goes through
                    // AddFilter, which rebuilds Filters before toggling.
                    drawer.AddComponentParameter(342, "OnCloseClick", EventCallback.Factory.Create(this, FilterStateChanged));
                    drawer.AddComponentParameter(343, "OnSubmitClick", EventCallback.Factory.Create<FilterSubmitEventArgs>(this, AddFilter));
                    drawer.AddComponentParameter(344, "PriceFilterEnabled", true);
                    drawer.AddComponentParameter(345, "OutOfStockFilterEnabled", true);
                    // Stores the drawer instance so FilterStateChanged can call
                    // PrepareFilterValues and RefreshMe on it.
                    drawer.AddComponentReferenceCapture(346, value => filterDrawer = (FilterDrawer)value);
                    drawer.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Always renders the SearchBar. Below it, it renders either the search results (returning
        /// early) or the header and the virtualized positions list.
        /// </summary>
        private void BuildLeftContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SearchBar>(9);
            // The phrase goes down through SearchingPhrase and comes back through
            // SearchingPhraseChanged, which makes this a two-way binding. Every keystroke
            // therefore passes through the handler that switches search mode.
            builder.AddComponentParameter(10, "SearchingPhrase", SearchingPhrase);
            builder.AddComponentParameter(11, "SearchingPhraseChanged", EventCallback.Factory.Create<string>(this, SearchingPhraseChanged));
            builder.AddComponentParameter(12, "OnSearchClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
            builder.AddComponentParameter(13, "OnClearClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddComponentParameter(14, "OnQuickSaleClick", EventCallback.Factory.Create<MouseEventArgs>(this, QuickSale));
            builder.AddComponentParameter(15, "OnFilterClick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterStateChanged));
            builder.AddComponentParameter(16, "FilterButtonEnabled", true);
            // Live mode with the search button turned off leaves SearchingPhraseChanged as the
            // usual way to search. Search itself runs through OnSearchClick and, after a filter
            // submit, through AddFilter.
            builder.AddComponentParameter(17, "SearchEnable", false);
            builder.AddComponentParameter(18, "LiveMode", true);
            builder.AddComponentParameter(19, "ModeButtonEnabled", false);
            builder.AddComponentParameter(20, "QuickSaleButtonEnabled", true);
            // The badge shows the number of entries in Filters. It counts zero-stock as a filter
            // only when that flag is true, because AddFilter and OnInitializedAsync add that entry
            // only in that case.
            builder.AddComponentParameter(21, "FilterCount", Filters.Count);
            builder.AddComponentReferenceCapture(22, value => SearchBarElement = (SearchBar)value);
            builder.CloseComponent();

            // In search mode the result list takes the place of both the header and the positions.
            // The early return keeps either of them from rendering under the list.
            if (IsInSearchMode)
            {
                builder.OpenComponent<SearchingItemListComponent>(23);
                builder.AddComponentParameter(24, "OnAddClicked", EventCallback.Factory.Create<ProductViewModel>(this, SearchAddClicked));
                builder.AddComponentParameter(25, "OnProductOpenClicked", EventCallback.Factory.Create<ProductViewModel>(this, SearchProductOpen));
                builder.AddComponentParameter(26, "SearchPhrase", SearchingItemPhrase);
                // Passes the same Filters list instance that AddFilter clears and refills in
                // place, rather than a copy.
                builder.AddComponentParameter(27, "Filters", Filters);
                builder.AddComponentReferenceCapture(28, value => SearchingItemListComponent = (SearchingItemListComponent)value);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MainPageHeaderList>(29);
            builder.CloseComponent();

            // With no Positions collection, only the header is shown. An empty but non-null
            // collection still renders the scroll container.
            if (MainLayoutViewModel.Positions != null)
            {
                builder.OpenComponent<MudItem>(30);
                builder.AddComponentParameter(31, "id", "receiptProductList");
                builder.AddComponentParameter(32, "Class", "productList scroll-container");
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(list =>
                {
                    list.OpenComponent<MudItem>(34);
                    list.AddComponentParameter(35, "Class", "scrolled-content");
                    list.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
                    {
                        // Virtualization renders only the rows in view, so a long receipt does not
                        // create a SaleDocumentPosition for every item.
                        content.OpenComponent<MudVirtualize<SaleDocumentPositionViewModel>>(37);
                        content.AddComponentParameter(38, "Items", MainLayoutViewModel.Positions);
                        content.AddComponentParameter(39, "ChildContent", (RenderFragment<SaleDocumentPositionViewModel>)(item => row =>
                        {
                            row.OpenComponent<SaleDocumentPosition>(40);
                            row.AddComponentParameter(41, "CanSetPrice", canSetPrice);
                            row.AddComponentParameter(42, "CanRemovePosition", canRemovePosition);
                            row.AddComponentParameter(43, "CanSetDiscount", canSetDiscount);
                            row.AddComponentParameter(44, "Model", item);
                            // Alternates the row background by position number. For example, No 2
                            // gets white and No 3 gets the light grey.
                            row.AddComponentParameter(45, "BgColor", item.No % 2 == 0 ? "#FFFFFF" : "#FAFAFC");
                            // Forwards the remove click to OnRemovePositionClick with this row's
                            // model. The remove button itself is governed by CanRemovePosition
                            // above.
                            row.AddComponentParameter(46, "OnRemoveClick", EventCallback.Factory.Create<SaleDocumentPositionViewModel>(this, () => { OnRemovePositionClick.InvokeAsync(item); }));
                            // Keys each row by its view model instance, so after an insert or
                            // removal Blazor reuses the component that belongs to the same
                            // position and does not move state between rows.
                            row.SetKey(item);
                            row.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    list.CloseComponent();
                }));
                // This reference capture belongs to the outer MudItem opened at sequence 30,
                // because it is added after that component's child content and before its close.
                builder.AddComponentReferenceCapture(47, value => ProdutListDiv = (MudItem)value);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Stacks the option buttons above the totals and payment buttons. Both totals are read
        /// from MainLayoutViewModel on every render.
        /// </summary>
        private void BuildRightContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(52);
            builder.AddComponentParameter(53, "Class", "firstButtonContainer");
            builder.AddAttribute(54, "ChildContent", (RenderFragment)BuildOptionButtons);
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(205);
            builder.AddComponentParameter(206, "Class", "bottomButtonContainer");
            builder.AddAttribute(207, "ChildContent", (RenderFragment)(bottom =>
            {
                bottom.OpenComponent<MudItem>(208);
                bottom.AddComponentParameter(209, "Class", "toPayContainer");
                bottom.AddAttribute(210, "ChildContent", (RenderFragment)(toPay =>
                {
                    toPay.OpenComponent<MudItem>(211);
                    toPay.AddComponentParameter(212, "Class", "incomeContainer");
                    toPay.AddAttribute(213, "ChildContent", (RenderFragment)(income =>
                    {
                        income.OpenComponent<MudText>(214);
                        income.AddComponentParameter(215, "Color", Color.Primary);
                        income.AddComponentParameter(216, "Class", "d-inline");
                        income.AddComponentParameter(217, "Typo", Typo.h6);
                        income.AddAttribute(218, "ChildContent", (RenderFragment)(text => text.AddContent(219, "Rabat")));
                        income.CloseComponent();

                        income.OpenComponent<MudText>(221);
                        income.AddComponentParameter(222, "Color", Color.Primary);
                        income.AddComponentParameter(223, "Class", "incomeInfoCash");
                        income.AddComponentParameter(224, "Typo", Typo.h6);
                        income.AddAttribute(225, "ChildContent", (RenderFragment)(text =>
                        {
                            // "n2" formats with the current culture's group and decimal separators
                            // and exactly two decimals. For example, 1234.5 shows as 1,234.50
                            // under an English culture, followed by the currency suffix.
                            text.AddContent(226, MainLayoutViewModel.TotalDiscounValueGross.ToString("n2"));
                            text.AddMarkupContent(227, " zł");
                        }));
                        income.CloseComponent();
                    }));
                    toPay.CloseComponent();

                    toPay.OpenComponent<MudItem>(229);
                    toPay.AddComponentParameter(230, "Class", "outcomeContainer");
                    toPay.AddAttribute(231, "ChildContent", (RenderFragment)(outcome =>
                    {
                        outcome.OpenComponent<MudText>(232);
                        outcome.AddComponentParameter(233, "Color", Color.Primary);
                        outcome.AddComponentParameter(234, "Class", "d-inline outcomeTextInfo");
                        outcome.AddComponentParameter(235, "Typo", Typo.h6);
                        outcome.AddAttribute(236, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(237, "Do zapłaty")));
                        outcome.CloseComponent();

                        outcome.OpenComponent<MudText>(239);
                        outcome.AddComponentParameter(240, "Color", Color.Primary);
                        outcome.AddComponentParameter(241, "Class", "outcomeInfoCash");
                        // Switches to the smaller h5 style once the gross value passes 999999. For
                        // example, 1,000,000.00 renders in h5 and 999,999.00 in h4, so seven-digit
                        // totals fit the box.
                        outcome.AddComponentParameter(242, "Typo", MainLayoutViewModel.ValueGross > 999999m ? Typo.h5 : Typo.h4);
                        outcome.AddAttribute(243, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(244, MainLayoutViewModel.ValueGross.ToString("n2"));
                            text.AddMarkupContent(245, " zł");
                        }));
                        outcome.CloseComponent();
                    }));
                    toPay.CloseComponent();
                }));
                bottom.CloseComponent();

                bottom.OpenComponent<MudItem>(247);
                bottom.AddAttribute(248, "ChildContent", (RenderFragment)BuildPaymentButtons);
                bottom.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The contractor block has two forms. With no identifier and no contractor it shows an add
        /// button. Otherwise it shows a details box chosen by document type, plus a delete button
        /// and, for receipts only, a change-to-invoice button. The client-card, discount and
        /// clear-sale controls follow in every case.
        /// </summary>
        private void BuildOptionButtons(RenderTreeBuilder builder)
        {
            // Both conditions must hold, so a contractor object without an identifier string still
            // takes the else branch and shows its details.
            if (string.IsNullOrEmpty(MainLayoutViewModel.ContractorIdentifier) && MainLayoutViewModel.Contractor is null)
            {
                builder.OpenComponent<MudButton>(55);
                builder.AddComponentParameter(56, "Class", "optionButtons itemsAlignLeft");
                builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddNIPClick));
                builder.AddComponentParameter(58, "IconColor", Color.Primary);
                builder.AddComponentParameter(59, "StartIcon", CustomIcons.FileAdd);
                builder.AddComponentParameter(60, "EndIcon", CustomIcons.ChevronRight);
                builder.AddAttribute(61, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(62);
                    button.AddComponentParameter(63, "Class", "optionButtonsText");
                    button.AddAttribute(64, "ChildContent", (RenderFragment)(text => text.AddContent(65, "Dodaj NIP/PESEL")));
                    button.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "style", "width:100%; display:flex; align-items: center; gap: 8px; margin-bottom: 10px;");

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "style", "flex-grow: 1; min-width: 0;");
                // The branches are checked in order: Invoice, then WarehouseDocument, then any
                // document with a Contractor object, then a plain identifier. An invoice with a
                // contractor therefore uses the invoice layout, not the receipt one.
                if (MainLayoutViewModel.DocumentType == enumDocumentType.Invoice)
                {
                    builder.OpenComponent<MudItem>(72);
                    builder.AddComponentParameter(73, "Class", "optionButtons companyInvoiceNIPContainer");
                    builder.AddComponentParameter(74, "Style", "width: 100%; margin-bottom: 0;");
                    builder.AddAttribute(75, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(76);
                        item.AddComponentParameter(77, "Class", "companyInvoiceNIP mud-typography-body2 text-truncate");
                        item.AddAttribute(78, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(79, "Faktura ");
                            text.AddContent(80, MainLayoutViewModel.ContractorShortIdentifierText);
                            text.AddContent(81, ": ");
                            text.AddContent(82, MainLayoutViewModel.ContractorIdentifier);
                        }));
                        item.CloseComponent();

                        item.OpenComponent<MudText>(84);
                        item.AddComponentParameter(85, "Class", "companyInvoiceName mud-typography-body2 text-truncate");
                        item.AddAttribute(86, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(87, "Nazwa: ");
                            text.AddContent(88, MainLayoutViewModel.ContractorName);
                        }));
                        item.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else if (MainLayoutViewModel.DocumentType == enumDocumentType.WarehouseDocument)
                {
                    // Warehouse documents show the identifier under a fixed "WZ" label instead of
                    // the short identifier text the other layouts use.
                    builder.OpenComponent<MudItem>(89);
                    builder.AddComponentParameter(90, "Class", "optionButtons companyInvoiceNIPContainer");
                    builder.AddComponentParameter(91, "Style", "width: 100%; margin-bottom: 0;");
                    builder.AddAttribute(92, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(93);
                        item.AddComponentParameter(94, "Class", "companyInvoiceNIP mud-typography-body2 text-truncate");
                        item.AddAttribute(95, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(96, "WZ: ");
                            text.AddContent(97, MainLayoutViewModel.ContractorIdentifier);
                        }));
                        item.CloseComponent();

                        item.OpenComponent<MudText>(99);
                        item.AddComponentParameter(100, "Class", "companyInvoiceName mud-typography-body2 text-truncate");
                        item.AddAttribute(101, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(102, "Nazwa: ");
                            text.AddContent(103, MainLayoutViewModel.ContractorName);
                        }));
                        item.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else if (MainLayoutViewModel.Contractor is not null)
                {
                    // Receipts with a contractor object fall back to "Brak" when the identifier
                    // string is empty, so the label never ends in a bare colon.
                    builder.OpenComponent<MudItem>(104);
                    builder.AddComponentParameter(105, "Class", "optionButtons companyInvoiceNIPContainer");
                    builder.AddComponentParameter(106, "Style", "width: 100%; margin-bottom: 0;");
                    builder.AddAttribute(107, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(108);
                        item.AddComponentParameter(109, "Class", "companyInvoiceNIP mud-typography-body2 text-truncate");
                        item.AddAttribute(110, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(111, "Paragon ");
                            text.AddContent(112, MainLayoutViewModel.ContractorShortIdentifierText);
                            text.AddContent(113, ":");
                            text.AddContent(114, !string.IsNullOrEmpty(MainLayoutViewModel.ContractorIdentifier) ? MainLayoutViewModel.ContractorIdentifier : "Brak");
                        }));
                        item.CloseComponent();

                        item.OpenComponent<MudText>(116);
                        item.AddComponentParameter(117, "Class", "companyInvoiceName mud-typography-body2 text-truncate");
                        item.AddAttribute(118, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(119, "Nazwa: ");
                            text.AddContent(120, MainLayoutViewModel.ContractorName);
                        }));
                        item.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    // Reached only with an identifier and no Contractor object on a non-invoice,
                    // non-warehouse document. It shows just the identifier with its label and no
                    // name line.
                    builder.OpenComponent<MudItem>(121);
                    builder.AddComponentParameter(122, "Class", "optionButtons companyNIPContainer");
                    builder.AddComponentParameter(123, "Style", "width: 100%; margin-bottom: 0; justify-content: flex-start;");
                    builder.AddAttribute(124, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(125);
                        item.AddComponentParameter(126, "Class", "text-truncate");
                        item.AddAttribute(127, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(128, MainLayoutViewModel.ContractorIdentifierText);
                            text.AddContent(129, ": ");
                            text.AddContent(130, MainLayoutViewModel.ContractorIdentifier);
                        }));
                        item.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "style", "display: flex; gap: 8px; flex-shrink: 0;");
                // Only receipts can be switched to an invoice here. The delete button below is
                // rendered for every document type that reaches this branch.
                if (MainLayoutViewModel.DocumentType == enumDocumentType.Receipt)
                {
                    builder.OpenComponent<MudButton>(135);
                    builder.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeToInvoiceClick));
                    builder.AddComponentParameter(137, "Class", "deleteNIPButton optionButtons");
                    builder.AddComponentParameter(138, "Style", "width: 50px; min-width: 50px; margin-bottom: 0;");
                    builder.AddAttribute(139, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudIcon>(140);
                        button.AddComponentParameter(141, "Icon", CustomIcons.FileAdd);
                        button.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                builder.OpenComponent<MudButton>(142);
                builder.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteNIPClick));
                builder.AddComponentParameter(144, "Class", "deleteNIPButton closeButtons");
                builder.AddComponentParameter(145, "Style", "width: 50px; min-width: 50px; margin-bottom: 0;");
                builder.AddAttribute(146, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudIcon>(147);
                    button.AddComponentParameter(148, "Icon", CustomIcons.RedTrashCan);
                    button.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            // An empty or null card number shows the add-card button. Otherwise the number is
            // shown with a delete button that raises OnDeleteClientCardClick.
            if (string.IsNullOrEmpty(MainLayoutViewModel.ClientCardNumber))
            {
                builder.OpenComponent<MudButton>(149);
                builder.AddComponentParameter(150, "Class", "optionButtons itemsAlignLeft");
                builder.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClientCardClick));
                builder.AddComponentParameter(152, "IconColor", Color.Primary);
                builder.AddComponentParameter(153, "StartIcon", CustomIcons.BankCardAdd);
                builder.AddComponentParameter(154, "EndIcon", CustomIcons.ChevronRight);
                builder.AddAttribute(155, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(156);
                    button.AddComponentParameter(157, "Class", "optionButtonsText");
                    button.AddAttribute(158, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(159, "Dodaj kartę")));
                    button.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(160, "div");
                builder.AddAttribute(161, "style", "width:100%; display:flex; align-items: center; gap: 8px; margin-bottom: 10px;");

                builder.OpenComponent<MudItem>(163);
                builder.AddComponentParameter(164, "Class", "optionButtons companyNIPContainer");
                builder.AddComponentParameter(165, "Style", "flex-grow: 1; margin-bottom: 0; margin-right: 0;");
                builder.AddAttribute(166, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(167);
                    item.AddComponentParameter(168, "Class", "text-truncate");
                    item.AddAttribute(169, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(170, "Karta: ");
                        text.AddContent(171, MainLayoutViewModel.ClientCardNumber);
                    }));
                    item.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudButton>(173);
                builder.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClientCardClick));
                builder.AddComponentParameter(175, "Class", "deleteNIPButton closeButtons");
                builder.AddComponentParameter(176, "Style", "width: 50px; min-width: 50px; margin-bottom: 0; flex-shrink: 0;");
                builder.AddAttribute(177, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudIcon>(178);
                    button.AddComponentParameter(179, "Icon", CustomIcons.RedTrashCan);
                    button.CloseComponent();
                }));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.OpenComponent<MudButton>(180);
            builder.AddComponentParameter(181, "Class", "optionButtons itemsAlignLeft");
            // Rendered whether or not the user may set discounts, but disabled unless the
            // permission check in OnInitializedAsync granted it.
            builder.AddComponentParameter(182, "Disabled", !canSetDiscount);
            builder.AddComponentParameter(183, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddDiscountToDocumentClick));
            builder.AddComponentParameter(184, "IconColor", Color.Primary);
            builder.AddComponentParameter(185, "StartIcon", CustomIcons.CouponDiscount);
            builder.AddComponentParameter(186, "EndIcon", CustomIcons.ChevronRight);
            builder.AddAttribute(187, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(188);
                button.AddComponentParameter(189, "Class", "optionButtonsText");
                button.AddAttribute(190, "ChildContent", (RenderFragment)(text => text.AddContent(191, "Dodaj rabat")));
                button.CloseComponent();
            }));
            builder.CloseComponent();

            // Always enabled: clearing the sale depends on no permission or device state checked
            // here.
            builder.OpenComponent<MudButton>(193);
            builder.AddComponentParameter(194, "Class", "optionButtons itemsAlignLeft");
            builder.AddComponentParameter(195, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelSaleClick));
            builder.AddComponentParameter(196, "IconColor", Color.Primary);
            builder.AddComponentParameter(197, "StartIcon", CustomIcons.RedCross);
            builder.AddAttribute(198, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(199);
                button.AddComponentParameter(200, "Class", "optionButtonsText");
                button.AddComponentParameter(201, "Color", Color.Error);
                button.AddAttribute(202, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(203, "Wyczyść sprzedaż")));
                button.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Warehouse documents get a single issue button in place of every payment option. All
        /// other document types get card and cash buttons, optional gift-card, additional-payment
        /// and combined buttons, and the drawer button, which is rendered in every case.
        /// </summary>
        private void BuildPaymentButtons(RenderTreeBuilder builder)
        {
            if (MainLayoutViewModel.DocumentType == enumDocumentType.WarehouseDocument)
            {
                builder.OpenComponent<MudButton>(249);
                builder.AddComponentParameter(250, "id", "sell-issue-warehouse-document-button");
                // Enabled only while AllowIssueWarehouseDocument holds, which becomes false as
                // soon as the layout model flags an issue as in progress.
                builder.AddComponentParameter(251, "Disabled", !AllowIssueWarehouseDocument);
                builder.AddComponentParameter(252, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnIssueWarehouseDocumentClick));
                builder.AddComponentParameter(253, "Color", Color.Primary);
                builder.AddComponentParameter(254, "Variant", Variant.Filled);
                builder.AddComponentParameter(255, "Class", "optionButtons paymentsButtons");
                builder.AddAttribute(256, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(257);
                    button.AddAttribute(258, "ChildContent", (RenderFragment)(text => text.AddContent(259, "Wystaw")));
                    button.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Card uses the stricter AllowCardSell, which needs both printer and POS. Cash and
                // the remaining options use AllowSell.
                builder.OpenComponent<MudButton>(260);
                builder.AddComponentParameter(261, "id", "sell-card-button");
                builder.AddComponentParameter(262, "Disabled", !AllowCardSell);
                builder.AddComponentParameter(263, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCardPaymentClick));
                builder.AddComponentParameter(264, "Color", Color.Primary);
                builder.AddComponentParameter(265, "Variant", Variant.Filled);
                builder.AddComponentParameter(266, "Class", "optionButtons paymentsButtons");
                builder.AddAttribute(267, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(268);
                    button.AddAttribute(269, "ChildContent", (RenderFragment)(text => text.AddContent(270, "Karta")));
                    button.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudButton>(272);
                builder.AddComponentParameter(273, "id", "sell-cash-button");
                builder.AddComponentParameter(274, "Disabled", !AllowSell);
                builder.AddComponentParameter(275, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCashPaymentClick));
                builder.AddComponentParameter(276, "Color", Color.Primary);
                builder.AddComponentParameter(277, "Variant", Variant.Filled);
                builder.AddComponentParameter(278, "Class", "optionButtons paymentsButtons");
                builder.AddAttribute(279, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(280);
                    button.AddAttribute(281, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(282, "Gotówka")));
                    button.CloseComponent();
                }));
                builder.CloseComponent();

                // Shown only when the company has gift cards turned on; it is enabled under the
                // same rule as cash.
                if (CurrentCompanyService.IsGiftCardEnable)
                {
                    builder.OpenComponent<MudButton>(283);
                    builder.AddComponentParameter(284, "id", "sell-additional-payment-button");
                    builder.AddComponentParameter(285, "Disabled", !AllowSell);
                    builder.AddComponentParameter(286, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGiftCardPaymentClick));
                    builder.AddComponentParameter(287, "Color", Color.Primary);
                    builder.AddComponentParameter(288, "Variant", Variant.Filled);
                    builder.AddComponentParameter(289, "Class", "optionButtons paymentsButtons");
                    builder.AddAttribute(290, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudText>(291);
                        button.AddAttribute(292, "ChildContent", (RenderFragment)(text => text.AddContent(293, "Karta podarunkowa")));
                        button.CloseComponent();
                    }));
                    builder.CloseComponent();
                }

                // Shown only when the company has additional payment methods turned on; it is
                // enabled under the same rule as cash.
                if (CurrentCompanyService.IsAdditionalPaymentEnable)
                {
                    builder.OpenComponent<MudButton>(294);
                    builder.AddComponentParameter(295, "id", "sell-additional-payment-button");
                    builder.AddComponentParameter(296, "Disabled", !AllowSell);
                    builder.AddComponentParameter(297, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdditionalPaymentClick));
                    builder.AddComponentParameter(298, "Color", Color.Primary);
                    builder.AddComponentParameter(299, "Variant", Variant.Filled);
                    builder.AddComponentParameter(300, "Class", "optionButtons paymentsButtons");
                    builder.AddAttribute(301, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudText>(302);
                        button.AddAttribute(303, "ChildContent", (RenderFragment)(text => text.AddContent(304, "Inne")));
                        button.CloseComponent();
                    }));
                    builder.CloseComponent();
                }

                // For example, a company without gift cards or additional payments whose POS is
                // disconnected, outside demo mode, gets no combined-payment button.
                if (ShowCombinedPayment)
                {
                    builder.OpenComponent<MudButton>(305);
                    builder.AddComponentParameter(306, "id", "sell-combined-button");
                    builder.AddComponentParameter(307, "Disabled", !AllowSell);
                    builder.AddComponentParameter(308, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCombinedPaymentClick));
                    builder.AddComponentParameter(309, "Color", Color.Primary);
                    builder.AddComponentParameter(310, "Variant", Variant.Filled);
                    builder.AddComponentParameter(311, "Class", "optionButtons paymentsButtons");
                    builder.AddAttribute(312, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudText>(313);
                        button.AddAttribute(314, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(315, "Płatność łączona")));
                        button.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }

            // Rendered for every document type, warehouse documents included. It is enabled only
            // while the printer is connected, whatever the demo flag says.
            builder.OpenComponent<MudButton>(316);
            builder.AddComponentParameter(317, "id", "sell-open-drawer-button");
            builder.AddComponentParameter(318, "Disabled", !AllowOpenDrawer);
            builder.AddComponentParameter(319, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenDrawerClick));
            builder.AddComponentParameter(320, "Color", Color.Secondary);
            builder.AddComponentParameter(321, "Variant", Variant.Filled);
            builder.AddComponentParameter(322, "Class", "optionButtons");
            builder.AddAttribute(323, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudText>(324);
                button.AddComponentParameter(325, "Color", Color.Primary);
                button.AddAttribute(326, "ChildContent", (RenderFragment)(text => text.AddContent(327, "Szuflada")));
                button.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
