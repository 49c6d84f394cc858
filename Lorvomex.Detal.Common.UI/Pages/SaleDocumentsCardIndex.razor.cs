/*
 * Shows a searchable list of sale documents with a right-hand filter drawer. On startup it loads
 * every document without filters. After that, typing in the search bar, pressing search, clearing,
 * or submitting filters sends a filtered query through the mediator, built from the current phrase
 * and the Filters list. Each query runs inside a scope from liveSearchGate, and a reply whose
 * scope is no longer current is dropped. The isLoading flag switches the content between a spinner
 * and the list, and isDisposed makes callbacks that arrive after disposal do nothing.
 */
using System;
using System.Collections.Generic;
using MudBlazor;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using System.Timers;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Common.UI.Components;
using zaltelin.Payments.eService;
using Lorvomex.Detal.Client.Auth;

namespace Lorvomex.Detal.Common.UI.Pages;

public class SaleDocumentsCardIndex : ComponentBase, IDisposable
{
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
    protected IMapper Mapper { get; set; } = null!;

    [Inject]
    private IMediator Mediator { get; set; } = null!;

    public List<SaleDocumentsViewModel> SaleDocuments { get; set; } = [];
    public List<FiltersViewModel> Filters { get; set; } = [];
    /// <summary>
    /// Bound to the drawer's Open parameter and toggled by FilterStateChanged; the drawer's
    /// OpenChanged callback also writes it directly.
    /// </summary>
    public bool openFilters = false;

    [Inject] 
    private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

    /// <summary>
    /// Each derived value comes from the first Filters entry of its type. Sorting falls back to
    /// None, and the others fall back to null, which the query receives as unset bounds.
    /// </summary>
    private SortingOptions sortingFilter =>
	    Filters.FirstOrDefault(x => x.FilterType == FilterType.Sorting)?.Sorting ?? SortingOptions.None;
    private decimal? minValue =>
	    Filters.FirstOrDefault(x => x.FilterType == FilterType.MinPrice)?.MinPrice;
    private decimal? maxValue =>
	    Filters.FirstOrDefault(x => x.FilterType == FilterType.MaxPrice)?.MaxPrice;
    private DateTime? minDate =>
	    Filters.FirstOrDefault(x => x.FilterType == FilterType.MinDate)?.MinDate;
    private DateTime? maxDate =>
	    Filters.FirstOrDefault(x => x.FilterType == FilterType.MaxDate)?.MaxDate;

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the drawer has
    /// rendered once.
    /// </summary>
    public FilterDrawer filterDrawer { get; set; } = null!;
    public string SearchingPhrase { get; set; }
    public bool isLoading = false;
    /// <summary>
    /// Hands out scopes that carry a cancellation token and an IsCurrent flag; callers use the flag
    /// to drop responses from superseded searches.
    /// </summary>
    private readonly LatestSearchGate liveSearchGate = new();
    private bool isDisposed;

    /// <summary>
    /// The first load ignores the phrase and Filters and asks for every sale document. A failed
    /// result leaves SaleDocuments as the empty list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
	    try
	    {
		    isLoading = true;
		    var retrieveDocuments = await Mediator.Send(new RetrieveAllSaleDocumentsQuery());

		    if (retrieveDocuments.IsSuccess)
		    {
			    SaleDocuments = Mapper.Map<List<SaleDocumentsViewModel>>(retrieveDocuments.Data);
		    }

		    await base.OnInitializedAsync();
	    }
	    finally
	    {
		    isLoading = false;
	    }
    }

    /// <summary>
    /// Entry point for live typing and clearing, which never set isLoading themselves. If a
    /// superseded Search left the spinner on, because its finally block skips the reset when no
    /// longer current, the newest live search turns it off here.
    /// </summary>
    public async Task RetrieveSaleDocuments()
    {
	    if (isDisposed) return;

	    var search = liveSearchGate.Begin();
	    await RetrieveSaleDocuments(search);
	    if (!isDisposed && search.IsCurrent && isLoading)
	    {
		    isLoading = false;
		    StateHasChanged();
	    }
    }

	/// <summary>
	/// Shared by Search and the public overload, with the caller's scope passed through so both use
	/// the same currency check and token.
	/// </summary>
	private async Task RetrieveSaleDocuments(LatestSearchScope search)
	{
		if (isDisposed || !search.IsCurrent)
		{
			return;
		}

		try
		{
			// The sorting enum is cast to int for the query. With no sorting filter this sends the
			// int value of SortingOptions.None.
			var retrieveDocuments = await Mediator.Send(new RetrieveAllSaleDocumentsByFiltersQuery(
				SearchingPhrase, (int)sortingFilter, minValue, maxValue, minDate, maxDate), search.Token);

			// If a later Begin made this scope stale while the query was in flight, the reply is
			// thrown away. For example, typing "a" then "ab" starts two scopes, and the answer for
			// "a" must not overwrite the list for "ab".
			if (!search.IsCurrent)
			{
				return;
			}

			if (retrieveDocuments.IsSuccess)
			{
				SaleDocuments = Mapper.Map<List<SaleDocumentsViewModel>>(retrieveDocuments.Data);
			}
		}
		catch (OperationCanceledException) when (search.Token.IsCancellationRequested)
		{
		}
	}

    public async Task Search()
    {
	    if (isDisposed) return;

	    var search = liveSearchGate.Begin();
	    // Checked at once so that a scope which is already stale does not show the spinner or
	    // clear the list.
	    if (!search.IsCurrent) return;

	    try
	    {
		    isLoading = true;
		    // Rendering before the await shows the spinner while the query runs.
		    StateHasChanged();
		    SaleDocuments.Clear();
		    await RetrieveSaleDocuments(search);
	    }
	    finally
	    {
		    // Only the still-current search may hide the spinner, so an older Search that finishes
		    // late cannot hide it under a newer one.
		    if (!isDisposed && search.IsCurrent)
		    {
			    isLoading = false;
			    StateHasChanged();
		    }
	    }
    }

    /// <summary>
    /// Only the phrase is reset. Filters stay, so the reload still applies sorting, price and date
    /// bounds.
    /// </summary>
    private async Task ClearSearch()
    {
	    if (isDisposed) return;

	    SaleDocuments.Clear();
	    SearchingPhrase = null;
	    await RetrieveSaleDocuments();
    }

    public void Back()
    {
	    NavigationService.Navigate(ApplicationPage.CardIndex, null);
    }

    /// <summary>
    /// Opening the drawer seeds it with the values currently held in Filters, so it reflects what
    /// the list is filtered by.
    /// </summary>
    public async Task FilterStateChanged()
    {
	    if (isDisposed) return;

	    openFilters = !openFilters;
	    if (openFilters)
	    {
		    // Throws if the drawer has not rendered yet, since filterDrawer is only assigned by
		    // the reference capture.
		    filterDrawer.PrepareFilterValues(minValue, maxValue, sortingFilter, false, minDate, maxDate);
		    await filterDrawer.RefreshMe();
	    }
    }

    /// <summary>
    /// Rebuilds Filters from scratch, one entry per value that is set. For example, Sorting None,
    /// MinPrice 10 and MaxDate set gives two entries, so FilterCount shows 2, minValue is 10,
    /// maxValue is null and sortingFilter is None.
    /// </summary>
    public async Task AddFilter(FilterSubmitEventArgs args)
    {
	    if (isDisposed) return;

	    Filters.Clear();
	    // None means no sorting was chosen, so it gets no chip and sortingFilter falls back to
	    // None anyway.
	    if (args.Sorting != SortingOptions.None)
	    {
		    Filters.Add(new FiltersViewModel(FilterType.Sorting, args.Sorting.GetDescription(), sorting: args.Sorting));
	    }

	    if (args.MinPrice != null)
	    {
		    Filters.Add(new FiltersViewModel(FilterType.MinPrice, $"Cena od: {args.MinPrice}",
			    minPrice: args.MinPrice));
	    }

	    if (args.MaxPrice != null)
	    {
		    Filters.Add(new FiltersViewModel(FilterType.MaxPrice, $"Cena do: {args.MaxPrice}",
			    maxPrice: args.MaxPrice));
	    }

	    if (args.MinDate != null)
	    {
		    Filters.Add(new FiltersViewModel(FilterType.MinDate, $"Data od: {args.MinDate}",
			    minDate: args.MinDate));
	    }

	    if (args.MaxDate != null)
	    {
		    Filters.Add(new FiltersViewModel(FilterType.MaxDate, $"Data do: {args.MaxDate}",
			    maxDate: args.MaxDate));
	    }

	    // Submitting comes from the open drawer, so this toggle closes it before the search runs.
	    await FilterStateChanged();
	    await Search();
    }
    
	/// <summary>
	/// Raised by SaleDocumentList to drive the page spinner. InvokeAsync runs the rerender on the
	/// renderer's dispatcher.
	/// </summary>
	private async Task OnFullReturnLoadingChanged(bool value)
	{
		if (isDisposed) return;

		isLoading = value;
		await InvokeAsync(StateHasChanged);
	}
	/// <summary>
	/// Live mode: every phrase change from the search bar starts a new filtered retrieval at once.
	/// </summary>
	private async Task SearchingPhraseChanged(string searchingPhrase)
	{
		if (isDisposed) return;

		SearchingPhrase = searchingPhrase;
		await RetrieveSaleDocuments();
    }

    /// <summary>
    /// Setting the flag first makes any pending callback or finishing search skip StateHasChanged
    /// on a disposed component.
    /// </summary>
    public void Dispose()
    {
	    isDisposed = true;
	    liveSearchGate.Dispose();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the diffing stays stable across renders. They must
    /// stay unique and unchanged when parts are edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
	    builder.OpenElement(0, "div");
	    builder.AddAttribute(1, "style", "width:100%; height:100%;");

	    builder.OpenComponent<MudItem>(2);
	    builder.AddComponentParameter(3, "Class", "sale-documents-content");
	    builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
	    {
		    content.OpenComponent<MudItem>(5);
		    content.AddAttribute(6, "ChildContent", (RenderFragment)(searchItem =>
		    {
			    searchItem.OpenComponent<SearchBar>(7);
			    searchItem.AddComponentParameter(8, "SearchingPhrase", SearchingPhrase);
			    searchItem.AddComponentParameter(9, "SearchingPhraseChanged",
				    EventCallback.Factory.Create<string>(this, SearchingPhraseChanged));
			    searchItem.AddComponentParameter(10, "OnSearchClick",
				    EventCallback.Factory.Create<MouseEventArgs>(this, Search));
			    searchItem.AddComponentParameter(11, "OnClearClick",
				    EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
			    searchItem.AddComponentParameter(12, "SearchEnable", false);
			    searchItem.AddComponentParameter(13, "FilterButtonEnabled", true);
			    searchItem.AddComponentParameter(14, "OnFilterClick",
				    EventCallback.Factory.Create<MouseEventArgs>(this, FilterStateChanged));
			    // The badge count equals the number of Filters entries, and AddFilter adds at most
			    // five.
			    searchItem.AddComponentParameter(15, "FilterCount", Filters.Count);
			    searchItem.AddComponentParameter(16, "LiveMode", true);
			    searchItem.AddComponentParameter(17, "ModeButtonEnabled", false);
			    searchItem.AddComponentParameter(18, "QuickSaleButtonEnabled", false);
			    searchItem.AddComponentParameter(19, "IsSaleDocumentSearchBar", true);
			    searchItem.CloseComponent();
		    }));
		    content.CloseComponent();

		    // Returning from the fragment skips the header and list while loading. The drawer
		    // container is built outside this fragment, so it still renders.
		    if (isLoading)
		    {
			    content.OpenComponent<MudProgressCircular>(20);
			    content.AddComponentParameter(21, "Class", "progress-center");
			    content.AddComponentParameter(22, "Size", Size.Large);
			    content.AddComponentParameter(23, "Color", Color.Primary);
			    content.AddComponentParameter(24, "Indeterminate", true);
			    content.CloseComponent();
			    return;
		    }

		    content.OpenComponent<MudGrid>(25);
		    content.AddComponentParameter(26, "Class", "managment-bar-sale-document-list");
		    content.AddAttribute(27, "ChildContent", (RenderFragment)(grid =>
		    {
			    grid.OpenComponent<MudItem>(28);
			    grid.AddComponentParameter(29, "md", 7);
			    grid.AddComponentParameter(30, "Class", "topButtonWithText");
			    grid.AddAttribute(31, "ChildContent", (RenderFragment)(topBar =>
			    {
				    topBar.OpenComponent<MudButton>(32);
				    topBar.AddComponentParameter(33, "OnClick",
					    EventCallback.Factory.Create<MouseEventArgs>(this, Back));
				    topBar.AddComponentParameter(34, "Class", "managmentButtonColors topBarManagmentButton");
				    topBar.AddComponentParameter(35, "Variant", Variant.Filled);
				    topBar.AddAttribute(36, "ChildContent", (RenderFragment)(button =>
				    {
					    button.OpenComponent<MudIcon>(37);
					    button.AddComponentParameter(38, "Color", Color.Primary);
					    button.AddComponentParameter(39, "Icon", CustomIcons.ChevronLeft);
					    button.CloseComponent();
				    }));
				    topBar.CloseComponent();

				    topBar.OpenComponent<MudText>(40);
				    topBar.AddComponentParameter(41, "Color", Color.Primary);
				    topBar.AddComponentParameter(42, "Class", "sale-document-info");
				    topBar.AddComponentParameter(43, "Typo", Typo.h6);
				    topBar.AddAttribute(44, "ChildContent", (RenderFragment)(text =>
				    {
					    text.AddMarkupContent(45, "Lista dokumentów sprzedaży");
				    }));
				    topBar.CloseComponent();
			    }));
			    grid.CloseComponent();
		    }));
		    content.CloseComponent();

		    content.OpenComponent<MudItem>(46);
		    content.AddComponentParameter(47, "Class", "sale-document-list");
		    content.AddAttribute(48, "ChildContent", (RenderFragment)(list =>
		    {
			    list.OpenComponent<SaleDocumentList>(49);
			    // The list receives the same List instance that Search and ClearSearch clear in
			    // place.
			    list.AddComponentParameter(50, "SaleDocuments", SaleDocuments);
			    list.AddComponentParameter(51, "SearchPhrase", "null");
			    list.AddComponentParameter(52, "LoadingChanged",
				    EventCallback.Factory.Create<bool>(this, OnFullReturnLoadingChanged));
			    list.CloseComponent();
		    }));
		    content.CloseComponent();
	    }));
	    builder.CloseComponent();

	    builder.OpenComponent<MudDrawerContainer>(53);
	    builder.AddComponentParameter(54, "Class", "mud-height-full");
	    builder.AddAttribute(55, "ChildContent", (RenderFragment)(container =>
	    {
		    container.OpenComponent<MudDrawer>(56);
		    container.AddComponentParameter(57, "Width", "50%");
		    container.AddComponentParameter(58, "Fixed", false);
		    container.AddComponentParameter(59, "Anchor", Anchor.Right);
		    container.AddComponentParameter(60, "Elevation", 0);
		    container.AddComponentParameter(61, "Variant", DrawerVariant.Temporary);
		    container.AddComponentParameter(62, "Open", openFilters);
		    // Keeps openFilters in line when the drawer changes its own open state, so the next
		    // FilterStateChanged toggles from the real state.
		    container.AddComponentParameter(63, "OpenChanged",
			    EventCallback.Factory.Create<bool>(this, value => openFilters = value));
		    container.AddAttribute(64, "ChildContent", (RenderFragment)(drawer =>
		    {
			    drawer.OpenComponent<FilterDrawer>(65);
			    // Closing from inside the drawer goes through the same toggle as the filter
			    // button.
			    drawer.AddComponentParameter(66, "OnCloseClick",
				    EventCallback.Factory.Create(this, FilterStateChanged));
			    drawer.AddComponentParameter(67, "OnSubmitClick",
				    EventCallback.Factory.Create<FilterSubmitEventArgs>(this, AddFilter));
			    drawer.AddComponentParameter(68, "PriceFilterEnabled", true);
			    drawer.AddComponentParameter(69, "OutOfStockFilterEnabled", false);
			    drawer.AddComponentParameter(70, "IsSaleDocumentFilter", true);
			    drawer.AddComponentParameter(71, "DateFilterEnable", true);
			    // The captured instance is what FilterStateChanged calls to prepare values and
			    // refresh the drawer.
			    drawer.AddComponentReferenceCapture(72, value => filterDrawer = (FilterDrawer)value);
			    drawer.CloseComponent();
		    }));
		    container.CloseComponent();
	    }));
	    builder.CloseComponent();

	    builder.CloseElement();
    }
}
