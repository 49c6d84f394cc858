/*
 * Partial code-behind for a Blazor page that lists the products of one category, filtered by a
 * search phrase and a list of filter chips, with label printing for checked products. Every
 * product load sends a MediatR query built from Category.Id, SearchingPhrase and values read from
 * Filters, then maps the result through ProductViewModelMapper using VAT rates and units of
 * measure from the cache. Typing goes through a 250 ms debounce before Search runs. Each search
 * gets a scope from liveSearchGate, and results are applied only while that scope is still
 * current. Dispose sets isDisposed, which makes every public handler return early.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Services;
using System.Threading;


namespace Lorvomex.Detal.Common.UI.Pages.SubPages;

public partial class ProductsListOfCategory : IDisposable
{
	#region Properties

	#region Injected services

	[Inject] public ICacheService CacheService { get; set; }
	[Inject] public IUserSettings UserSettings { get; set; }
	[Inject] public ICurrentCompanyService CurrentCompanyService { get; set; }
	[Inject] public IDialogService DialogService { get; private set; }
	[Inject] private IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] private IOSKService OSKService { get; set; }
	[Inject] private INavigationService NavigationService { get; set; }
	[Inject] private IWaiterService WaiterService { get; set; }
	[Inject] private IDialogMessageService DialogMessageService { get; set; }
	[Inject] private IMediator Mediator { get; set; }
	[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }
	[Inject] public IProductViewModelMapper ProductViewModelMapper { get; set; }
	[Inject] private ICurrentUserPermission CurrentUserPermission { get; set; }
	[Inject] private ILabelPrinterConfigurationService labelPrinterConfigurationService { get; set; }

	#endregion

	#region Parameters

	[Parameter]
	public CategoryModel Category { get; set; }

	#endregion

	#region CascadingParameters

	[CascadingParameter]
	public MainLayoutViewModel MainLayoutViewModel { get; set; }

	#endregion

	#region Private

	/// <summary>
	/// Each derived filter value scans Filters on every read; with no chip of that type the result
	/// is null, SortingOptions.None or false, so the query runs unfiltered for that criterion.
	/// </summary>
	private decimal? maxPriceFilter => Filters.FirstOrDefault(x => x.FilterType == FilterType.MaxPrice)?.MaxPrice;
	private decimal? minPriceFilter => Filters.FirstOrDefault(x => x.FilterType == FilterType.MinPrice)?.MinPrice;

	private SortingOptions sortingFilter =>
		Filters.FirstOrDefault(x => x.FilterType == FilterType.Sorting)?.Sorting ?? SortingOptions.None;

	private bool outOfStockProduct =>
		Filters.FirstOrDefault(x => x.FilterType == FilterType.OutOfStockProduct)?.OutOfStockProduct ?? false;

	private bool isDisposed;
	private readonly LatestSearchGate liveSearchGate = new();
	/// <summary>
	/// Replaced by ResetLiveSearchDebounce on every keystroke, so only the most recent delay can
	/// complete.
	/// </summary>
	private CancellationTokenSource liveSearchDebounceCts = new();

	#endregion

	#region Public

	public string SearchingPhrase { get; set; }

	public bool openFilters;
	private int labelsToPrint = 1;
	private bool canPrintLabels = false;
	private bool isLabelPrinterConfigured = false;
	public FilterDrawer filterDrawer { get; set; }
	private bool showPrintMenu = false;

	public List<ProductViewModel> ProductsDataSource { get; set; } = new();

	public List<ProductViewModel> Products { get; set; } = new();
	public List<FiltersViewModel> Filters { get; set; } = new();

	public bool isLoading = false;

	/// <summary>
	/// Label printing needs both the permission and a printer whose IP is not blank.
	/// </summary>
	private bool canUseLabelPrinting => canPrintLabels && isLabelPrinterConfigured;

	#endregion

	#endregion

	protected override async Task OnInitializedAsync()
	{
		try
		{
			// The finally block clears isLoading even if the query, mapping or permission checks
			// throw.
			isLoading = true;
			await InvokeAsync(StateHasChanged);

			// Restores the out-of-stock chip from the setting that Search saves.
			if (UserSettings.OutOfStockProduct)
			{
				Filters.Add(new FiltersViewModel(FilterType.OutOfStockProduct,
					"Pokaż towary z zerowym stanem",
					outOfStockProduct: UserSettings.OutOfStockProduct));
			}

			// This first load goes straight through Mediator, without a gate scope or cancellation
			// token.
			var retrieveProductsResult = await Mediator.Send(new RetrieveProductsByGroupAndFiltersQuery(
				Category.Id,
				SearchingPhrase,
				minPriceFilter, 
				maxPriceFilter, 
				(int)sortingFilter, 
				outOfStockProduct));

			if (retrieveProductsResult.IsSuccess)
			{
				Products = ProductViewModelMapper.Map(retrieveProductsResult.Data.Products,
					CurrentCompanyService.SalePriceType,
					await CacheService.GetVatRates(),
					await CacheService.GetUnitsOfMeasure()).ToList();
				
				// A separate copy of the initial list; later searches replace only Products.
				ProductsDataSource = Products.ToList();
			}

			// Sprawdź czy użytkownik ma prawa do drukowania etykiet
			canPrintLabels = await CurrentUserPermission.HasAccessAsync(Permission.LabelPrinting);
			
			// Sprawdź czy drukarka etykiet jest skonfigurowana
			var printerConfig = await labelPrinterConfigurationService.GetConfigurationAsync();
			// A null configuration or a blank PrinterIP both leave the printer counted as not
			// configured.
			isLabelPrinterConfigured = !string.IsNullOrWhiteSpace(printerConfig?.PrinterIP);

			await base.OnInitializedAsync();
		}
		finally
		{
			isLoading = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	#region Public methods

	public async Task ClearSearch()
	{
		if (isDisposed)
		{
			return;
		}

		SearchingPhrase = null;

		await Search();
	}

	/// <summary>
	/// Szukanie po wciśnięciu enter i guziku, działa też na zmienie filtrów
	/// </summary>
	/// <returns></returns>
	public async Task Search()
	{
		if (isDisposed)
		{
			return;
		}

		var search = liveSearchGate.Begin();
		if (!search.IsCurrent)
		{
			return;
		}

		allSelected = false;
		// Saves the current out-of-stock choice so the next OnInitializedAsync re-creates the
		// chip.
		UserSettings.OutOfStockProduct = outOfStockProduct;

		await RetrieveProducts(search);
	}

	public async Task SearchingPhraseChanged(string searchingPhrase)
	{
		if (isDisposed)
		{
			return;
		}

		SearchingPhrase = searchingPhrase;
		allSelected = false;
		isLoading = true;
		await InvokeAsync(StateHasChanged);

		// For example, typing "a" and then "ab" 100 ms later cancels the first delay, so only "ab"
		// reaches Search, 250 ms after the last keystroke.
		var debounceToken = ResetLiveSearchDebounce();

		try
		{
			// The filter catches only cancellation from this token, so any other exception still
			// propagates.
			await Task.Delay(250, debounceToken);
		}
		catch (OperationCanceledException) when (debounceToken.IsCancellationRequested)
		{
			return;
		}

		if (isDisposed || debounceToken.IsCancellationRequested)
		{
			return;
		}

		await Search();
	}

	public async Task RetrieveProducts()
	{
		if (isDisposed)
		{
			return;
		}

		// Unlike Search, this reloads without resetting allSelected or writing UserSettings.
		await RetrieveProducts(liveSearchGate.Begin());
	}

	private async Task RetrieveProducts(LatestSearchScope search)
	{
		if (isDisposed || !search.IsCurrent)
		{
			return;
		}

		try
		{
			isLoading = true;
			await InvokeAsync(StateHasChanged);
			// Yields so the loading state can render before the query starts.
			await Task.Yield();

			var result = await Mediator.Send(new RetrieveProductsByGroupAndFiltersQuery(
				Category.Id,
				SearchingPhrase,
				minPriceFilter,
				maxPriceFilter,
				(int)sortingFilter,
				outOfStockProduct), search.Token);

			// Every await is followed by a currency check, so a scope that stopped being current
			// never overwrites Products.
			if (!search.IsCurrent)
			{
				return;
			}

			if (result.IsSuccess)
			{
				var vatRates = await CacheService.GetVatRates();
				if (!search.IsCurrent)
				{
					return;
				}

				var unitsOfMeasure = await CacheService.GetUnitsOfMeasure();
				if (!search.IsCurrent)
				{
					return;
				}

				Products = ProductViewModelMapper.Map(result.Data.Products,
					CurrentCompanyService.SalePriceType,
					vatRates,
					unitsOfMeasure).ToList();
			}
		}
		catch (OperationCanceledException) when (search.Token.IsCancellationRequested)
		{
			// A newer search replaced this request.
		}
		finally
		{
			// Only the current scope clears isLoading, so a stale request finishing late cannot
			// hide the spinner of a newer one.
			if (!isDisposed && search.IsCurrent)
			{
				isLoading = false;
				await InvokeAsync(StateHasChanged);
			}
		}
	}

	public void Back()
	{
		NavigationService.Navigate(ApplicationPage.Categories);
	}

	#region Filters

	public async Task FilterStateChanged()
	{
		if (isDisposed)
		{
			return;
		}

		// Closing the drawer only flips the flag. Opening it seeds the drawer with the active
		// filter values.
		openFilters = !openFilters;

		if (openFilters == true)
		{
			allSelected = false;
			filterDrawer.PrepareFilterValues(minPriceFilter, maxPriceFilter, sortingFilter, outOfStockProduct);

			await filterDrawer.RefreshMe();
		}
	}

	public async Task RemoveFilter(FiltersViewModel item)
	{
		if (isDisposed)
		{
			return;
		}

		// Removing a chip drops its criterion, and Search re-queries without it.
		Filters.Remove(item);
		allSelected = false;
		await Search();
	}
	
	public async Task AddFilter(FilterSubmitEventArgs args)
	{
		if (isDisposed)
		{
			return;
		}

		// A submission replaces every chip, including the out-of-stock one added at start. For
		// example, MaxPrice 50 with Sorting None and OutOfStockProduct false leaves one chip:
		// maxPriceFilter 50, minPriceFilter null, sortingFilter None.
		Filters.Clear();

		if (args.MaxPrice != null)
		{
			Filters.Add(new FiltersViewModel(FilterType.MaxPrice,
				$"Cena do: {args.MaxPrice}",
				maxPrice: args.MaxPrice));
		}

		if (args.MinPrice != null)
		{
			Filters.Add(new FiltersViewModel(FilterType.MinPrice,
				$"Cena od: {args.MinPrice}",
				minPrice: args.MinPrice));
		}

		if (args.Sorting != SortingOptions.None)
		{
			Filters.Add(new FiltersViewModel(FilterType.Sorting, args.Sorting.GetDescription(), sorting: args.Sorting));
		}

		if (args.OutOfStockProduct)
		{
			Filters.Add(new FiltersViewModel(FilterType.OutOfStockProduct,
				"Pokaż towary z zerowym stanem",
				outOfStockProduct: args.OutOfStockProduct));
		}

		FilterStateChanged();

		await Search();
	}

	#endregion

	#region Labels

	public async Task PrintLabels()
	{
		if (isDisposed)
		{
			return;
		}

		try
		{
			// Only products in the current Products list whose CheckedPrint is set are sent.
			var productsToPrint = Products
				.Where(x => x.CheckedPrint)
				.Select(x => x.ProductId)
				.ToList();

			// With nothing checked, the user gets a message and no dialog opens.
			if(!productsToPrint.Any())
			{
				await DialogMessageService.Message("Nie zaznaczono towarów do wydruku etykiet");

				return;
			}

			// MudBlazor matches these keys by name to the dialog's parameter properties.
			var parameters = new DialogParameters
			{
				{ "Quantity", labelsToPrint },
				{ "ProductIds", productsToPrint }
			};

			await DialogService.ShowAsync<PrintLabelsConfirmationDialog>("Potwierdzenie wydruku etykiet", parameters);
		}
		catch (Exception ex)
		{
			Console.WriteLine("Błąd podczas otwierania dialogu: " + ex.ToString());
		}
	}

	private bool allSelected = false;

	/// <summary>
	/// Keeps labelsToPrint in the range 1 to 999; at 999 an increase leaves it unchanged.
	/// </summary>
	private void IncreaseLabelCount()
	{
		if (labelsToPrint < 999)
		{
			labelsToPrint++;
		}
	}

	private void DecreaseLabelCount()
	{
		if (labelsToPrint > 1)
		{
			labelsToPrint--;
		}
	}

	/// <summary>
	/// Applies the toggled state to every listed product. Searches and filter changes set
	/// allSelected back to false, so the button offers to select all again.
	/// </summary>
	private void CheckUncheckAll()
	{
		allSelected = !allSelected;

		foreach (var product in Products)
		{
			product.CheckedPrint = allSelected;
		}
	}
	
	private string checkUncheckButtonText => allSelected ? "Odznacz wszystko" : "Zaznacz wszystko";

	#endregion

	#endregion

	/// <summary>
	/// isDisposed is set first so handlers that are still awaiting return at their next check.
	/// Cancelling also ends any pending debounce delay.
	/// </summary>
	public void Dispose()
	{
		isDisposed = true;
		liveSearchDebounceCts.Cancel();
		liveSearchDebounceCts.Dispose();
		liveSearchGate.Dispose();
	}

	/// <summary>
	/// Cancels the previous delay before creating a fresh source, then returns a token that only
	/// the next call can cancel.
	/// </summary>
	private CancellationToken ResetLiveSearchDebounce()
	{
		liveSearchDebounceCts.Cancel();
		liveSearchDebounceCts.Dispose();
		liveSearchDebounceCts = new CancellationTokenSource();

		return liveSearchDebounceCts.Token;
	}
}
