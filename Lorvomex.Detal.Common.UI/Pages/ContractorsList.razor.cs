/*
 * Shows a searchable contractor list, with a drawer that sets sorting and a dialog that adds a
 * contractor. The first load sends one mediator query; later searches send
 * RetrieveContractorsByFiltersQuery with the current phrase and sorting, and the mapped view
 * models replace Contractors. Each search opens a scope on liveSearchGate, and its results, the
 * loading flag and the rerender are applied only while that scope still reports IsCurrent, so a
 * stale request cannot overwrite a newer list. The search, filter and add handlers return early
 * once isDisposed is set.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Server.Shared.Utilty;
using FilterType = Lorvomex.Detal.Common.UI.ViewModels.FilterType;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.Icons;

namespace Lorvomex.Detal.Common.UI.Pages;

public class ContractorsList : ComponentBase, IDisposable
{
	[Inject]
	private IReceiptQueueService ReceiptQueue { get; set; }

	[Inject]
	private IOSKService OSKService { get; set; }

	[Inject]
	private INavigationService NavigationService { get; set; }

	[Inject]
	private IWaiterService WaiterService { get; set; }

	[Inject]
	private IDialogMessageService DialogMessageService { get; set; }

	[Inject]
	private IMediator Mediator { get; set; }

	// Inject AutoMapper via Blazor DI - resolves automatically
	[Inject] protected IMapper Mapper { get; set; }

	[Inject]
	private IBarcodeScannerService BarcodeScanner { get; set; }

	[Inject]
	private IWebApplicationStyleSupplier StyleSupplier { get; set; }

	/// <summary>
	/// AutoMapper output replaces this whole list; Search and ClearSearch empty it, and
	/// AddNewContractor appends to it in place without a refetch.
	/// </summary>
	public List<ContractorViewModel> Contractors { get; set; } = new();
	public bool openFilters = false;
	public bool isLoading = false;
	public List<FiltersViewModel> Filters { get; set; } = new();
	/// <summary>
	/// Takes the first Sorting-type filter, or None when there is none. AddFilter keeps at most one
	/// filter, so this is effectively the last submitted sorting.
	/// </summary>
	private SortingOptions sortingFilter => Filters.FirstOrDefault(x => x.FilterType == FilterType.Sorting)?.Sorting ?? SortingOptions.None;
	/// <summary>
	/// Set by the component reference capture in BuildRenderTree, not by a parameter.
	/// </summary>
	public FilterDrawer filterDrawer { get; set; }
	public string SearchingPhrase { get; set; }
	/// <summary>
	/// Hands out a scope with IsCurrent and a cancellation Token for each search, and is released
	/// in Dispose(bool).
	/// </summary>
	private readonly LatestSearchGate liveSearchGate = new();
	private bool isDisposed;

	/// <summary>
	/// If the query fails, Contractors stays empty; the finally block clears isLoading even when
	/// the send throws.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		try
		{
			isLoading = true;
			var contractors = await Mediator.Send(new RetrieveContracotrsQuery());
			if (contractors.IsSuccess)
			{
				Contractors = Mapper.Map<List<ContractorViewModel>>(contractors.Data);
			}
			await base.OnInitializedAsync();
		}
		finally
		{
			isLoading = false;
		}
	}

	public async Task Search()
	{
		if (isDisposed) return;

		// The scope is checked at once, and the finally block checks it again, so only the newest
		// search turns the spinner off.
		var search = liveSearchGate.Begin();
		if (!search.IsCurrent) return;

		try
		{
			isLoading = true;
			// Renders the spinner before the await; otherwise it would not show until the handler
			// finished.
			StateHasChanged();
			Contractors.Clear();
			await RetrieveContractors(search);
		}
		finally
		{
			// A superseded search leaves isLoading alone, so the spinner stays up for the newer
			// request.
			if (!isDisposed && search.IsCurrent)
			{
				isLoading = false;
				StateHasChanged();
			}
		}
	}

	private async Task ClearSearch()
	{
		// Clears the phrase to null, so the following Search sends the query with no phrase and
		// only the current sorting.
		if (isDisposed) return;
		Contractors.Clear();
		SearchingPhrase = null;
		await Search();
	}

	private async Task SearchingPhraseChanged(string searchingPhrase)
	{
		if (isDisposed) return;
		SearchingPhrase = searchingPhrase;
		// Typing uses the overload without a spinner, so the list updates live while the user
		// edits the phrase.
		await RetrieveContractors();
	}

	/// <summary>
	/// This path never sets isLoading itself, but it can still clear it. For example, if Search
	/// starts (isLoading true) and then a keystroke calls this method, Search's finally skips the
	/// reset because its scope is stale, so this method resets the flag instead.
	/// </summary>
	public async Task RetrieveContractors()
	{
		if (isDisposed) return;
		var search = liveSearchGate.Begin();
		await RetrieveContractors(search);
		if (!isDisposed && search.IsCurrent && isLoading)
		{
			isLoading = false;
			StateHasChanged();
		}
	}

	private async Task RetrieveContractors(LatestSearchScope search)
	{
		// Skips the call when a newer scope has already taken over, so no request goes out for a
		// stale search.
		if (isDisposed || !search.IsCurrent) return;

		IResult<List<ContractorResponse>> contractors;
		try
		{
			contractors = await Mediator.Send(new RetrieveContractorsByFiltersQuery(SearchingPhrase, (int?)sortingFilter), search.Token);
			// Checked again after the await, because another search can start while the query is
			// in flight.
			if (!search.IsCurrent) return;
			if (contractors.IsSuccess)
			{
				Contractors = Mapper.Map<List<ContractorViewModel>>(contractors.Data);
			}
		}
		catch (OperationCanceledException) when (search.Token.IsCancellationRequested)
		{
		}
	}

	public void Back()
	{
		NavigationService.Navigate(ApplicationPage.CardIndex);
	}

	/// <summary>
	/// Toggles the drawer, so the same method both opens it and closes it. On opening, it pushes
	/// the current sorting into the drawer before the drawer refreshes.
	/// </summary>
	public async Task FilterStateChanged()
	{
		openFilters = !openFilters;
		if (openFilters)
		{
			filterDrawer.PrepareFilterValues(sorting: sortingFilter);
			await filterDrawer.RefreshMe();
		}
	}

	public async Task AddNewContractor()
	{
		if (isDisposed) return;
		DialogParameters parameters = new DialogParameters();
		// The dialog starts from an empty view model; a filled one returned in the result's Data
		// is appended locally.
		parameters.Add("Model", new ContractorViewModel());
		parameters.Add("IsFormCardIndex", true);


		var dialog = DialogMessageService.ShowNotification<AddEditContractor>(parameters: parameters,
			options: new DialogOptions { BackdropClick = false, NoHeader = true, FullScreen = true });

		var result = await dialog.Result;
		if (result.Canceled)
		{
			return;
		}
		var addedContractor = result.Data as ContractorViewModel;
		// A result that isn't canceled but whose Data is not a ContractorViewModel adds nothing,
		// though the page still rerenders.
		if (addedContractor is not null)
		{
			Contractors.Add(addedContractor);
		}

		StateHasChanged();
	}

	public async Task AddFilter(FilterSubmitEventArgs args)
	{
		if (isDisposed) return;

		// Takes a new scope at once, before the filters change, so an in-flight live search goes
		// stale and cannot apply results under the old sorting.
		liveSearchGate.Begin();
		Filters.Clear();
		// Choosing None leaves Filters empty, so FilterCount shows 0 and the query gets
		// SortingOptions.None.
		if (args.Sorting != SortingOptions.None)
		{
			Filters.Add(new FiltersViewModel(FilterType.Sorting, args.Sorting.GetDescription(), sorting: args.Sorting));
		}

		// The drawer is open when it submits, so this toggle closes it before the new search runs.
		await FilterStateChanged();
		await Search();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		// Repeat calls do nothing, so the gate is released at most once.
		if (isDisposed) return;

		if (disposing)
		{
			liveSearchGate.Dispose();
		}

		isDisposed = true;
	}

	/// <summary>
	/// Sequence numbers are fixed constants so the renderer can match frames between renders;
	/// reusing or reordering them breaks diffing.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "style", "width:100%; height:100%;");
		builder.AddAttribute(2, "b-a2a0926c78");

		builder.OpenComponent<MudItem>(3);
		builder.AddAttribute(4, "Class", "contractorsContent");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenComponent<MudItem>(6);
			content.AddAttribute(7, "ChildContent", (RenderFragment)(searchItem =>
			{
				searchItem.OpenComponent<SearchBar>(8);
				// SearchBar gets the phrase and a change callback, which is two-way binding by
				// hand. LiveMode routes keystrokes to SearchingPhraseChanged.
				searchItem.AddAttribute(9, "SearchingPhrase", SearchingPhrase);
				searchItem.AddAttribute(10, "SearchingPhraseChanged", EventCallback.Factory.Create<string>(this, SearchingPhraseChanged));
				searchItem.AddAttribute(11, "OnSearchClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
				searchItem.AddAttribute(12, "OnClearClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
				searchItem.AddAttribute(13, "SearchEnable", false);
				searchItem.AddAttribute(14, "FilterButtonEnabled", true);
				searchItem.AddAttribute(15, "OnFilterClick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterStateChanged));
				searchItem.AddAttribute(16, "LiveMode", true);
				searchItem.AddAttribute(17, "FilterCount", Filters.Count);
				searchItem.AddAttribute(18, "ModeButtonEnabled", false);
				searchItem.AddAttribute(19, "QuickSaleButtonEnabled", false);
				searchItem.CloseComponent();
			}));
			content.CloseComponent();

			// While loading, only the spinner replaces the top bar, the add button and the list;
			// the search bar above stays in place.
			if (isLoading)
			{
				content.OpenComponent<MudProgressCircular>(20);
				content.AddAttribute(21, "Class", "progress-center");
				content.AddAttribute(22, "Size", Size.Large);
				content.AddAttribute(23, "Color", Color.Primary);
				content.AddAttribute(24, "Indeterminate", true);
				content.CloseComponent();
			}
			else
			{
				content.OpenComponent<MudGrid>(25);
				content.AddAttribute(26, "Class", "managmentBarContractorList");
				content.AddAttribute(27, "ChildContent", (RenderFragment)(grid =>
				{
					grid.OpenComponent<MudItem>(28);
					grid.AddAttribute(29, "md", 7);
					grid.AddAttribute(30, "Class", "topButtonWithText");
					grid.AddAttribute(31, "ChildContent", (RenderFragment)(topBar =>
					{
						topBar.OpenComponent<MudButton>(32);
						topBar.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
						topBar.AddAttribute(34, "Class", "managmentButtonColors topBarManagmentButton");
						topBar.AddAttribute(35, "Variant", Variant.Filled);
						topBar.AddAttribute(36, "ChildContent", (RenderFragment)(backButton =>
						{
							backButton.OpenComponent<MudIcon>(37);
							backButton.AddAttribute(38, "Color", Color.Primary);
							backButton.AddAttribute(39, "Icon", CustomIcons.ChevronLeft);
							backButton.CloseComponent();
						}));
						topBar.CloseComponent();

						topBar.OpenComponent<MudText>(40);
						topBar.AddAttribute(41, "Color", Color.Primary);
						topBar.AddAttribute(42, "Class", "contractorInfo");
						topBar.AddAttribute(43, "Typo", Typo.h6);
						topBar.AddAttribute(44, "ChildContent", (RenderFragment)(title =>
						{
							title.AddContent(45, "Lista kontrahentów");
						}));
						topBar.CloseComponent();
					}));
					grid.CloseComponent();
				}));
				content.CloseComponent();

				content.OpenComponent<MudItem>(46);
				content.AddAttribute(47, "Style", "width:12%; margin:5px 10px 5px 15px;");
				content.AddAttribute(48, "Class", "filerButtonList");
				content.AddAttribute(49, "ChildContent", (RenderFragment)(addItem =>
				{
					addItem.OpenComponent<MudButton>(50);
					addItem.AddAttribute(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewContractor));
					addItem.AddAttribute(52, "FullWidth", true);
					addItem.AddAttribute(53, "Class", "managmentBarContractorList");
					addItem.AddAttribute(54, "Style", "min-height:6vh; margin-bottom: 5px");
					addItem.AddAttribute(55, "Color", Color.Primary);
					addItem.AddAttribute(56, "Variant", Variant.Filled);
					addItem.AddAttribute(57, "ChildContent", (RenderFragment)(addButton =>
					{
						addButton.OpenComponent<MudText>(58);
						addButton.AddAttribute(59, "ChildContent", (RenderFragment)(addText =>
						{
							addText.AddContent(60, "Nowy kontrahent");
						}));
						addButton.CloseComponent();
					}));
					addItem.CloseComponent();
				}));
				content.CloseComponent();

				content.OpenComponent<MudItem>(61);
				content.AddAttribute(62, "Class", "contractorList");
				content.AddAttribute(63, "ChildContent", (RenderFragment)(listItem =>
				{
					listItem.OpenComponent<ContractorList>(64);
					listItem.AddAttribute(65, "Contractors", Contractors);
					listItem.AddAttribute(66, "SearchPhrase", "null");
					listItem.CloseComponent();
				}));
				content.CloseComponent();
			}
		}));
		builder.CloseComponent();

		builder.OpenComponent<MudDrawerContainer>(67);
		builder.AddAttribute(68, "Class", "mud-height-full");
		builder.AddAttribute(69, "ChildContent", (RenderFragment)(container =>
		{
			container.OpenComponent<MudDrawer>(70);
			container.AddAttribute(71, "Width", "30%");
			container.AddAttribute(72, "Fixed", false);
			container.AddAttribute(73, "Anchor", Anchor.Right);
			container.AddAttribute(74, "Elevation", 0);
			container.AddAttribute(75, "Variant", DrawerVariant.Temporary);
			container.AddAttribute(76, "Open", openFilters);
			// Sets the flag directly rather than toggling, so a drawer closed from outside (for
			// example by its backdrop) stays in step with openFilters.
			container.AddAttribute(77, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { openFilters = value; }));
			container.AddAttribute(78, "ChildContent", (RenderFragment)(drawer =>
			{
				drawer.OpenComponent<FilterDrawer>(79);
				// Closing from inside the drawer goes through the same toggle as the filter
				// button.
				drawer.AddAttribute(80, "OnCloseClick", EventCallback.Factory.Create(this, FilterStateChanged));
				drawer.AddAttribute(81, "OnSubmitClick", EventCallback.Factory.Create<FilterSubmitEventArgs>(this, AddFilter));
				drawer.AddAttribute(82, "PriceFilterEnabled", false);
				drawer.AddComponentReferenceCapture(83, value => filterDrawer = (FilterDrawer)value);
				drawer.CloseComponent();
			}));
			container.CloseComponent();
		}));
		builder.CloseComponent();

		builder.CloseElement();
	}
}
