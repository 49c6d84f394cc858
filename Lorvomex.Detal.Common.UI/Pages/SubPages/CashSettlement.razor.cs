/*
 * Code-behind for a cash settlement page that starts with fixed income, outcome and final-state
 * amounts and a loading flag that is cleared after a short delay during initialization. Both the
 * back button and the submit button return the user to the settlements page.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Pages.SubPages
{
    public partial class CashSettlement
    {

        [Inject]
        public NavigationManager navigationManager { get; set; }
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
        [Inject]
        private IBarcodeScannerService BarcodeScanner { get; set; }
        [Inject]
        private IWebApplicationStyleSupplier StyleSupplier { get; set; }
        public decimal Income { get; set; } = 134.90m;
        public decimal Outcome { get; set; } = 93.76m;
        private bool isLoading = true;
        public decimal FinalState { get; set; } = 0m;



        /// <summary>
        /// The await yields before isLoading is cleared, so the first render sees isLoading as true
        /// and the component renders again once the 100 ms delay has finished.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(100);
            isLoading = false;
        }
        /// <summary>
        /// Passing false for forceLoad keeps navigation inside the client-side router instead of
        /// reloading the whole page.
        /// </summary>
        private void buttonGoBack_Clicked()
        {
            navigationManager.NavigateTo("/Settlements", false);
        }
        /// <summary>
        /// Submit performs the same navigation as going back.
        /// </summary>
        private void buttonSubmit_Clicked()
        {
            navigationManager.NavigateTo("/Settlements", false);
        }

    }
}
