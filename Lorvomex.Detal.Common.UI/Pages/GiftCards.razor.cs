/*
 * Lists the gift card denominations a cashier can sell, checks a scanned card's balance and issues
 * a new card against payment. All server work goes through MediatR queries and commands, and
 * results and errors are shown through the dialog service. Issuing runs in this order: stock
 * check, card scan, duplicate check, payment collection, release command, and then the gift card
 * printout. The page also handles the combined payment service's card payment event to print
 * terminal receipts, so it subscribes on initialization and unsubscribes on disposal. A shared
 * flag stops the balance and issue flows from overlapping.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Business.Data;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Common.UI.Pages;

public partial class GiftCards : ComponentBase, IDisposable
{
    [Inject]
    private IReceiptQueueService ReceiptQueue { get; set; } = default!;

    [Inject]
    private ICombinedPaymentService CombinedPaymentService { get; set; } = default!;

    [Inject]
    private IOSKService OSKService { get; set; } = default!;

    [Inject]
    private INavigationService NavigationService { get; set; } = default!;

    [Inject]
    private IWaiterService WaiterService { get; set; } = default!;

    [Inject]
    private IDialogMessageService DialogMessageService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; } = default!;

    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

    [Inject]
    public ICardScannerDialogService CardScannerDialogService { get; set; } = default!;

    [Inject]
    public IFiscalPrinterService FiscalPrinterService { get; set; } = default!;

    [Inject]
    public ICurrentUserPermission CurrentUserPermission { get; set; } = default!;

    [Inject]
    private IPaymentService PaymentService { get; set; } = default!;

    /// <summary>
    /// Set once on initialization from the PTD001 permission check.
    /// </summary>
    private bool canIssueGiftCard;

    private bool isDisposed;
    /// <summary>
    /// True while a balance or issue flow is waiting on the scanner or server. A second click
    /// during that time returns at once instead of opening another scanner dialog.
    /// </summary>
    private bool waitingForCardScanned;

    /// <summary>
    /// Stays unassigned if the initial query fails, because the list is only created after a
    /// successful response.
    /// </summary>
    public List<GiftCardViewModel> GiftCardsList { get; set; } = null!;

    private bool IsLoading { get; set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            IsLoading = true;
            canIssueGiftCard = await CurrentUserPermission.HasAccessAsync(Permission.PTD001);
            var request = new RetrieveAllGiftCardsQuery();
            var response = await Mediator.Send(request);

            // The handler is attached before the response is checked, so it is registered even
            // when loading fails; Dispose detaches it either way.
            CombinedPaymentService.CardPaymentRealized += PrintCardConfirmation;

            if (!response.IsSuccess)
            {
                await DialogMessageService.Message("Nie udało się pobrać towarów do szybkiej sprzedaży.");
                return;
            }

            GiftCardsList = [];
            // Highest value first, for example values 50, 200 and 100 are listed as 200, 100, 50.
            foreach (var item in response.Data.GiftCards.OrderByDescending(x => x.Value))
            {
                GiftCardsList.Add(new GiftCardViewModel
                {
                    Id = item.Id,
                    ProductId = item.ProductId,
                    Value = item.Value,
                    Code = item.Code,
                    Name = item.Name
                });
            }
            await base.OnInitializedAsync();
        }
        finally
        {
            // Runs on the early return and on exceptions too, so the loading state is always
            // cleared.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Handler for a completed card payment. It returns true only when it printed the seller copy.
    /// It prints only for the two Satel terminal models that have no built-in printer and only when
    /// a card brand was reported. A successful payment first asks whether to print a customer copy;
    /// declining skips that copy but the seller copy is still printed. The waiter is hidden in all
    /// cases.
    /// </summary>
    private async Task<bool> PrintCardConfirmation(TerminalPaymentDetails terminalPaymentDetails)
    {
        using var cts = new CancellationTokenSource();
        try
        {
            await WaiterService.ShowDelayedWaiter(cts.Token);
            // Any unmet condition ends the method with false before any dialog is shown. The
            // printer check passes only when IsTerminalWithPrinter is exactly false.
            if (!(PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.SatelP25 ||
                PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.SatelP21)
                || terminalPaymentDetails == null || PaymentService.IsTerminalWithPrinter != false || string.IsNullOrEmpty(terminalPaymentDetails.CardBrandName))
                return false;

            DialogResult? result = null;
            // The question is asked only for a successful transaction, so result stays null
            // otherwise.
            if (terminalPaymentDetails != null && terminalPaymentDetails.TransactionResult == TransactionResult.Success)
            {
                result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
                    "Czy chcesz wydrukować kopię dla klienta?", "Potwierdzenie płatności", "Tak", "Nie");
            }

            // Cancelled transactions and contactless reads without a masked card number print
            // nothing, even if the cashier has already answered the question.
            if (terminalPaymentDetails == null || terminalPaymentDetails.TransactionResult == TransactionResult.Cancelled
                || (terminalPaymentDetails.CardReaderType == CardReaderType.Contactless && string.IsNullOrEmpty(terminalPaymentDetails.MaskedCardNumber)))
            {
                return false;
            }

            // A null result, from a non-success transaction that was not cancelled, still prints
            // the customer copy. Only an explicit cancel in the dialog skips it.
            if (result?.Canceled != true)
            {
                await FiscalPrinterService.PrintTerminalPaymentClient(terminalPaymentDetails);
            }

            // The seller copy is told whether PIN authorization was used.
            var usePin = terminalPaymentDetails.AuthorizationMethod == AuthorizationMethod.PIN;
            await FiscalPrinterService.PrintTerminalPaymentSeller(terminalPaymentDetails, usePin);
            return true;
        }
        catch (Exception ex)
        {
            // Print or dialog errors are shown to the cashier and reported as not printed.
            await DialogMessageService.Message(ex.Message);
            return false;
        }
        finally
        {
            cts.Cancel();
            WaiterService.HideWaiter();
        }
    }

    public async Task GiftCardBalanceClicked()
    {
        if (waitingForCardScanned)
        {
            return;
        }
        try
        {
            waitingForCardScanned = true;
            // Null means no card number was obtained, so the flow ends quietly.
            var cardNumber = await CardScannerDialogService.GetGiftCardNumberAsync();
            if (cardNumber == null)
            {
                return;
            }

            var result = await Mediator.Send(new RetrieveGiftCardBalanceQuery(cardNumber));
            if (result.IsSuccess)
            {
                await DialogMessageService.Message($"Na karcie pozostało {result.Data.CardBalance:n2} PLN");
            }
            else
            {
                // A 404 error names the scanned number; every other error code gets one generic
                // message.
                var message = result.ErrorCode switch
                {
                    404 => $"Nie odnaleziono zeskanowanej karty podarunkowej o numerze {cardNumber}",
                    _ => "Wystąpił nieoczekiwany błąd podczas pobierania salda karty podarunkowej."
                };
                await DialogMessageService.Error(message);
            }
        }
        finally
        {
            waitingForCardScanned = false;
        }
    }

    /// <summary>
    /// Issues one card of the chosen denomination. Any exception is reported as a message, and the
    /// flag is cleared in finally so the buttons work again.
    /// </summary>
    public async Task ReleaseGiftCard(GiftCardViewModel giftCardModel)
    {
        if (waitingForCardScanned)
        {
            return;
        }
        try
        {
            waitingForCardScanned = true;
            // Null means the stock could not be read, and false means less than one unit is
            // available for sale; each case has its own message.
            var canReleaseGiftCard = await VerifyIsProductOnStock(giftCardModel.ProductId);

            if (canReleaseGiftCard == null)
            {
                await DialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                return;
            }

            if (!canReleaseGiftCard.Value)
            {
                await DialogMessageService.Error("Brak wystarczającego stanu towaru. Karta podarunkowa nie może zostać wydana.");
                return;
            }

            var cardNumber = await CardScannerDialogService.GetGiftCardNumberAsync();
            if (cardNumber == null)
            {
                return;
            }

            // Stored on the view model because FinalizeReleaseGiftCard and the printout read the
            // card number from it.
            giftCardModel.ScannedBarcode = cardNumber;

            // A successful balance lookup means the card already exists, so it must not be issued
            // again. Any failed lookup lets the issue continue.
            var providedArticleResult = await Mediator.Send(new RetrieveGiftCardBalanceQuery(cardNumber));
            if (providedArticleResult.IsSuccess)
            {
                await DialogMessageService.Error("Ta karta została już wydana, nie można wydać jej ponownie.");
                return;
            }

            var value = giftCardModel.Value;
            var paymentsDto = await CombinedPaymentService.GetCombinedPayments(giftCardModel.Value, true);
            // An empty payment list ends the flow without a message or a release command.
            var payments = GiftCardReleasePaymentNormalizer.Normalize(value, paymentsDto);

            if (payments.Count == 0)
            {
                return;
            }

            await FinalizeReleaseGiftCard(giftCardModel, payments);
        }
        catch (Exception ex)
        {
            await DialogMessageService.Message("Wystąpił nieoczekiwany błąd: " + ex.Message);
        }
        finally
        {
            waitingForCardScanned = false;
        }

    }

    /// <summary>
    /// Sends the release command with the collected payments and prints the card only after the
    /// server accepts it. It has no catch, so exceptions reach ReleaseGiftCard after the waiter has
    /// been hidden.
    /// </summary>
    private async Task FinalizeReleaseGiftCard(GiftCardViewModel giftCard, List<CombinedPaymentDto> payments)
    {
        using var cts = new CancellationTokenSource();
        try
        {
            await WaiterService.ShowDelayedWaiter(cts.Token);

            // Each combined payment becomes one command payment, keeping its type, amount and
            // additional method id.
            var result = await Mediator.Send(new ReleaseGiftCardCommand(giftCard.Id, giftCard.ScannedBarcode,
                payments.Select(x => new ReleaseGiftCardCommand.Payment(x.PaymentType, x.PaymentValue, x.AdditionalPaymentMethodId)).ToList()));

            if (result.IsSuccess)
            {
                await FiscalPrinterService.PrintGiftCard(new GiftCard { CardNumber = giftCard.ScannedBarcode, Value = giftCard.Value });
                await DialogMessageService.Message("Pomyślnie wydano kartę podarunkową.");
                return;
            }

            // Known error codes get specific messages, and any other code falls back to a generic
            // failure message.
            var message = result.ErrorCode switch
            {
                401 => "Nie odnaleziono stacji roboczej.",
                ErrorCode.SETTINGS_NOT_INIT => "Niepoprawna konfiguracja ustawień kart podarunkowych.",
                404 => "Nie odnaleziono konfiguracji karty podarunkowej.",
                ErrorCode.GIFT_CARD_ALREADY_RELEASED => "Ta karta została już wydana, nie można wydać jej ponownie.",
                ErrorCode.WAREHOUSE_DOCUMENT_PRODUCT_NOT_FOUND => "Nie odnaleziono towaru w bazie danych Symfonii przyporządkowanego do karty.",
                ErrorCode.WAREHOUSE_DOCUMENT_INSUFFICIENT_STOCK => "Brak wystarczającego stanu towaru. Karta podarunkowa nie może zostać wydana.",
                _ => "Wystąpił nieoczekiwany błąd podczas wydawania karty podarunkowej.",
            };
            await DialogMessageService.Error(message);
        }
        finally
        {
            cts.Cancel();
            WaiterService.HideWaiter();
        }
    }

    private async Task<bool?> VerifyIsProductOnStock(int productId)
    {
        var response = await Mediator.Send(new RetrieveProductInventoryStateQuery(productId));

        if (!response.IsSuccess || response.Data?.DefaultWarehouse == null)
        {
            return null;
        }

        // At least one whole unit is required. For example, 0.5 available gives false and 1 gives
        // true.
        return response.Data.DefaultWarehouse.ForSale >= decimal.One;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls do nothing after the first. Detaching the handler stops the payment service
    /// from calling back into a disposed page.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (isDisposed)
        {
            return;
        }

        if (disposing)
        {
            CombinedPaymentService.CardPaymentRealized -= PrintCardConfirmation;
        }

        isDisposed = true;
    }
}
