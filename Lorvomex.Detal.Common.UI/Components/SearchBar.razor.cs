/*
 * Code-behind of a Blazor search bar component. The parent drives it through parameters and gets
 * each button click back through an event callback. The only state the component owns is the mode
 * label and ClearEnabled, which decides whether the clear button appears and, together with the
 * three button flags, which CSS grid class lays out the form. The mode label is first taken from
 * AvailableModes[0] on initialization, then refreshed from CurrentMode on every parameter update
 * while the mode button is enabled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Components
{
	public partial class SearchBar
	{

        #region Inject
        [Inject]
		private IReceiptQueueService ReceiptQueue { get; set; }
		[Inject]
		IOSKService OSKService { get; set; }
        [Inject]
        INavigationService NavigationService { get; set; }
        [Inject]
		private IWaiterService WaiterService { get; set; }
        [Inject]
        IDialogMessageService DialogMessageService { get; set; }
		[Inject]
		IMediator Mediator { get; set; }
		[Inject]
		private IBarcodeScannerService BarcodeScanner { get; set; }
		[Inject]
		private IWebApplicationStyleSupplier StyleSupplier { get; set; }
		#endregion

		/// <summary>
		/// Label of the active mode, kept in step with CurrentMode by OnInitializedAsync,
		/// OnParametersSetAsync and ModeClicked.
		/// </summary>
		private string currentModeText = string.Empty;

		private string searchingPhrase;
		[Parameter] public string SearchingPhrase 
		{ 
			get => searchingPhrase; 
			// In LiveMode the clear button follows every phrase the parent binds, so setting ""
			// hides it and "abc" shows it; outside LiveMode only a search click or a clear updates
			// it.
			set
			{
				if (LiveMode)
					ClearEnabled = !string.IsNullOrEmpty(value);

				searchingPhrase = value;
			}
		}


		[Parameter] public bool FilterButtonEnabled { get; set; }
		[Parameter] public bool QuickSaleButtonEnabled { get; set; }
		[Parameter] public bool ModeButtonEnabled { get; set; }
		[Parameter] public bool SearchEnable { get; set; }
		[Parameter] public int CurrentMode { get; set; }
		[Parameter] public int FilterCount { get; set; }
		[Parameter] public bool IsSaleDocumentSearchBar { get; set; }
		[Parameter] public bool LiveMode { get; set; }

		[Parameter] public EventCallback<string> SearchingPhraseChanged { get; set; }
		[Parameter] public EventCallback<MouseEventArgs> OnQuickSaleClick { get; set; }
		[Parameter] public EventCallback<MouseEventArgs> OnSearchClick { get; set; }
		[Parameter] public EventCallback<MouseEventArgs> OnClearClick { get; set; }
		[Parameter] public EventCallback<MouseEventArgs> OnFilterClick { get; set; }
		[Parameter] public EventCallback<int> OnModeClick { get; set; }
		/// <summary>
		/// The default single empty entry keeps AvailableModes[0] in OnInitializedAsync from
		/// throwing when no modes are passed.
		/// </summary>
		[Parameter] public string[] AvailableModes { get; set; } = [string.Empty];


		/// <summary>
		/// Chooses the grid class from the four flags. Any combination with both the mode and
		/// quick-sale buttons enabled throws NotSupportedException. With quick sale on, the filter
		/// flag only matters while clear is shown: filter on, clear off and filter off, clear off
		/// both give searchBarGridAndQuickSale.
		/// </summary>
		private string gridFormStyle 
        {
			get
			{
				if (FilterButtonEnabled && ClearEnabled && ModeButtonEnabled && QuickSaleButtonEnabled)
					throw new NotSupportedException();
				
				else if (FilterButtonEnabled && !ClearEnabled && ModeButtonEnabled && QuickSaleButtonEnabled)
					throw new NotSupportedException();
				
				else if (!FilterButtonEnabled && ClearEnabled && ModeButtonEnabled && QuickSaleButtonEnabled)
					throw new NotSupportedException();

				else if (!FilterButtonEnabled && !ClearEnabled && ModeButtonEnabled && QuickSaleButtonEnabled)
					throw new NotSupportedException();



				else if (FilterButtonEnabled && ClearEnabled && !ModeButtonEnabled && QuickSaleButtonEnabled)
					return "mainSearchBarGrid clearBarGridWithFilter form";

				else if (FilterButtonEnabled && !ClearEnabled && !ModeButtonEnabled && QuickSaleButtonEnabled)
					return "mainSearchBarGrid searchBarGridAndQuickSale form";

				else if (!FilterButtonEnabled && ClearEnabled && !ModeButtonEnabled && QuickSaleButtonEnabled)
					return "mainSearchBarGrid clearBarGrid form";

				else if (!FilterButtonEnabled && !ClearEnabled && !ModeButtonEnabled && QuickSaleButtonEnabled)
					return "mainSearchBarGrid searchBarGridAndQuickSale form";


				else if (FilterButtonEnabled && ClearEnabled && ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid clearBarGridWithFilterAndMode form";

				else if (FilterButtonEnabled && !ClearEnabled && ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid searchBarGridWithFilterAndMode form";

				else if (!FilterButtonEnabled && ClearEnabled && ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid clearBarGridWithMode form";

				else if (!FilterButtonEnabled && !ClearEnabled && ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid searchBarGridWithMode form";


				else if (FilterButtonEnabled && ClearEnabled && !ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid clearBarGridWithFilter form";

				else if (FilterButtonEnabled && !ClearEnabled && !ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid searchBarGridWithFilter form";

				else if (!FilterButtonEnabled && ClearEnabled && !ModeButtonEnabled && !QuickSaleButtonEnabled)
					return "mainSearchBarGrid clearBarGrid form";

				else 
					return "mainSearchBarGrid searchBarGrid form";

			}
		}

		/// <summary>
		/// Internal state, not a parameter. It is set by the LiveMode setter and SearchClicked, and
		/// reset by ClearClicked and DisableSearchMode.
		/// </summary>
		private bool ClearEnabled { get; set; }
		protected override Task OnInitializedAsync()
		{
			currentModeText = AvailableModes[0];
			return base.OnInitializedAsync();
		}
		protected override Task OnParametersSetAsync()
		{
			// CurrentMode must lie in 0..AvailableModes.Length-1 here, or indexing throws.
			if (ModeButtonEnabled)
				currentModeText = AvailableModes[CurrentMode];
			
			return base.OnParametersSetAsync();
		}
		private async Task SearchClicked(MouseEventArgs args)
		{
			// The phrase check runs only after the parent's search handler has completed, so the
			// clear button shows whenever the phrase is non-empty at that point.
			await OnSearchClick.InvokeAsync(args);

			ClearEnabled = !string.IsNullOrEmpty(SearchingPhrase);
		}
		private async Task QuickSaleClicked(MouseEventArgs args)
		{
			await OnQuickSaleClick.InvokeAsync(args);
		}
		private async Task ClearClicked(MouseEventArgs args)
		{
			// Reset before awaiting the parent, so the clear button is already marked hidden when
			// the parent's handler runs.
			ClearEnabled = false;
			
			await OnClearClick.InvokeAsync(args);
		}

		private async Task ModeClicked(MouseEventArgs args)
		{
			// Wraps to the first mode. With three modes, 0 goes to 1, 1 to 2 and 2 to 0. The new
			// index is passed to OnModeClick.
			CurrentMode = (CurrentMode + 1) >= AvailableModes.Length ? 0 : CurrentMode + 1;

			currentModeText = AvailableModes[CurrentMode];

			await OnModeClick.InvokeAsync(CurrentMode);
        }

		/// <summary>
		/// Called from outside Blazor's event pipeline, so StateHasChanged is needed to rerender
		/// without the clear button.
		/// </summary>
		public void DisableSearchMode()
		{
            ClearEnabled = false;
            StateHasChanged();
        }
	}
}
