/*
 * Backs a contractor list with two actions: assigning a scanned client card to a contractor, and
 * adding a contractor to the current sale. Card assignment checks the user's permission first and
 * may ask for an elevation through a dialog. It then opens the card scanner and sends an update
 * command through the mediator. Adding to a sale warns on invoices when the contractor has no tax
 * identifiers, then hands the contractor to the layout view model and navigates to the sell page.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Common.UI.Components
{
    public partial class ContractorList
    {
        [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
        [Inject] private IMediator Mediator { get; set; } = null!;
        [Inject] private INavigationService NavigationService { get; set; } = null!;
        [Parameter]
        public List<ContractorViewModel> Contractors { get; set; }
        [Parameter]
        public string SearchPhrase { get; set; }
        [CascadingParameter]
        public MainLayoutViewModel MainLayoutViewModel { get; set; }

        [Inject]
        private ICardScannerDialogService CardScannerDialogService { get; set; }
        [Inject]
        private ICurrentUserPermission CurrentUserPermission { get; set; }
        [Inject]
        private IApplicationState ApplicationState { get; set; }

        /// <summary>
        /// True while the scanner dialog is open, so a second click cannot start a parallel scan.
        /// </summary>
        bool waitingForClientCardScanned;

        public async Task SignCardToContractor(ContractorViewModel model)
        {
            var hasAccess = await CurrentUserPermission.HasAccessAsync(Permission.UpgradeCustomer);
            // The upgrade dialog opens only when the user lacks the permission; the method exits
            // if a scan is already running or the upgrade is cancelled.
            if (waitingForClientCardScanned || (!hasAccess && !await UpgradeUserPermission(Permission.UpgradeCustomer)))
                return;

            string cardNumber;
            try
            {
                // The flag is reset in finally, so an exception or an empty scan cannot leave the
                // list locked.
                waitingForClientCardScanned = true;
                cardNumber = await CardScannerDialogService.GetClientCardNumberAsync();
                // A null or empty number means nothing was scanned, so no command is sent.
                if (string.IsNullOrEmpty(cardNumber))
                    return;
            }
            finally
            {
                waitingForClientCardScanned = false;
            }

            var result = await Mediator.Send(new UpdateContractorClientCardCommand(model.Id, cardNumber));
            if (result.IsSuccess)
            {
                // The bound model is updated only on success, so the list shows the new card
                // without reloading.
                model.CardNumber = cardNumber;
                StateHasChanged();
            }
            else if (result.ErrorCode == ErrorCode.CLIENT_CARD_ALREADY_IN_USE)
            {
                await DialogMessageService.Message("Zeskanowana karta została już przypisana do innego kontrahenta",
                    "Przypisz kartę");
            }
            else
            {
                await DialogMessageService.Message("Wystąpił nieoczekiwany błąd! Spróbuj ponownie", "Przypisz kartę");
            }
        }

        public async Task AddContractorToSale(ContractorViewModel model)
        {
            // An invoice needs a PESEL or a NIP; the question is asked only when both are empty.
            if (MainLayoutViewModel.DocumentType == enumDocumentType.Invoice
                && (string.IsNullOrEmpty(model.Pesel) && string.IsNullOrEmpty(model.NIP)))
            {
                var result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Warning,
                    "Kontrahent nie posiada NIP-u ani PESEL-u. Czy chcesz dodać kontrahenta i zmienić typ dokumentu na paragon?",
                    "Dodaj do sprzedaży", "Tak", "Nie");
                // Cancelling leaves the sale unchanged.
                if (result.Canceled)
                    return;

                MainLayoutViewModel.ClearNIP();
            }

            MainLayoutViewModel.AddContractorToSale(model);
            NavigationService.Navigate(ApplicationPage.Sell);
        }

        async Task<bool> UpgradeUserPermission(Permission permission)
        {
            // Scanned barcodes are blocked while the dialog is open so they do not add products;
            // the previous value is restored in finally, even on exception.
            var previousState = ApplicationState.CanAddProductFromScannedBarCode;
            ApplicationState.CanAddProductFromScannedBarCode = false;

            try
            {
                var dialog = DialogMessageService.ShowNotification<UpgradeUserDialog>(null, new DialogParameters
            {
                { "Permission", permission }
            }, new DialogOptions { BackdropClick = false, NoHeader = true });

                var result = await dialog.Result;
                // Returns false on cancel; otherwise true once the state is restored.
                if (result.Canceled)
                    return false;
            }
            finally
            {
                ApplicationState.CanAddProductFromScannedBarCode = previousState;
            }

            return true;
        }
    }
}
