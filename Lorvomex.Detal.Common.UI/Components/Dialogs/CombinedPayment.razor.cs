/*
 * Code-behind for a Blazor dialog in which a cashier splits one receipt total across cash, card,
 * gift card and additional payment methods. Accepted parts gather in Payments, and AddNewPayment
 * recomputes LeftToPay and Rest after each one. Submit sends card and gift card entries through
 * their own flows, which record the part only after the terminal or the balance check agrees;
 * other types are recorded at once. The card flow confirms with the cashier, sends the amount to
 * the terminal behind a progress dialog and, on failure, offers retry, manual acceptance or a
 * status check. Once LeftToPay reaches zero, Submit closes the dialog with the Payments list as
 * its result.
 */
using zaltelin.Payments.eService.Exceptions;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Helpers;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class CombinedPayment
{
    private bool isLoading = false;
    /// <summary>
    /// Set to true in AddNewPayment when the recorded type is Card; nothing in this class sets it
    /// back to false.
    /// </summary>
    private bool disableBackButton = false;

    [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
    [Inject] private ICurrentCompanyService CurrentCompanyService { get; set; }
    [Inject] private IOSKService OSKService { get; set; }
    [Inject] private INavigationService NavigationService { get; set; }
    [Inject] private IWaiterService WaiterService { get; set; }
    [Inject] private IDialogMessageService DialogMessageService { get; set; }
    [Inject] private IConnectionsInfo ConnectionsInfo { get; set; }
    [Inject] private IPaymentService PaymentService { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private IAdditionalPaymentPicker AdditionalPaymentPicker { get; set; }
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }
    [Inject] private ICardScannerDialogService CardScannerDialogService { get; set; }
    [Inject] private IWorkstationConfigurationService WorkstationConfigurationService { get; set; }
    [Inject] private ICurrentUserPermission CurrentUserPermission { get; set; }

    /// <summary>
    /// Accepted partial payments, in the order they were recorded; the whole list becomes the
    /// dialog result in Submit.
    /// </summary>
    private List<CombinedPaymentModel> Payments { get; } = new();
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    /// <summary>
    /// Receipt total: it seeds LeftToPay and caps the combined card and gift card amounts in
    /// VerifyCardPaymentsSum.
    /// </summary>
    [Parameter] public decimal ToPay { get; set; }
    [Parameter] public bool DisallowGiftCardPayment { get; set; }
    /// <summary>
    /// Invoked with the terminal data after a successful card payment, after a failed one, and
    /// after a status check that succeeds or whose print question is answered yes.
    /// </summary>
    [Parameter] public CardPaymentRealized CardPaymentRealized { get; set; }
    /// <summary>
    /// Amount being typed for SelectedPaymentType; cleared after every recorded payment and
    /// whenever another payment button is chosen.
    /// </summary>
    private decimal CurrentPaymentValue { get; set; }
    /// <summary>
    /// Outstanding amount, kept at zero or above by AddNewPayment even when the payments exceed
    /// ToPay.
    /// </summary>
    private decimal LeftToPay { get; set; }
    /// <summary>
    /// Change to hand back, worked out in AddNewPayment from the cash and non-cash totals.
    /// </summary>
    private decimal Rest { get; set; }
    /// <summary>
    /// Returns to None after each recorded payment, so the cashier picks a method again for the
    /// next part.
    /// </summary>
    private CombinedPaymentModel.CombinedPaymentType SelectedPaymentType { get; set; } = CombinedPaymentModel.CombinedPaymentType.None;
    /// <summary>
    /// Kept across payments; only ButtonChanged replaces it, and only with a method that is not
    /// null.
    /// </summary>
    public AdditionalPaymentMethod SelectedAdditionalPayment { get; private set; }

    /// <summary>
    /// Submit stays enabled at a zero amount once everything is paid, because Submit then closes
    /// the dialog instead of recording.
    /// </summary>
    private bool SubmitButtonDisabled => CurrentPaymentValue <= decimal.Zero && !PaymentsFinished;
    /// <summary>
    /// Because LeftToPay is clamped at zero, an overpayment also counts as finished.
    /// </summary>
    private bool PaymentsFinished => LeftToPay == decimal.Zero;
    /// <summary>
    /// Falls back to false when the company service is not available.
    /// </summary>
    private bool IsDemo => CurrentCompanyService?.IsDemo ?? false;
    private bool IsGiftCardEnable => CurrentCompanyService.IsGiftCardEnable && !DisallowGiftCardPayment;
    /// <summary>
    /// The card button counts as available when the terminal reports a connection, or always in
    /// demo mode.
    /// </summary>
    private bool IsPosEnable => ConnectionsInfo.POS.Connected || IsDemo;
    private bool IsAdditionalPaymentEnable => CurrentCompanyService.IsAdditionalPaymentEnable;

    /// <summary>
    /// Copies the whole remaining amount into the amount field, so one payment can settle the rest.
    /// </summary>
    private void InsertLeftToPay()
    {
        CurrentPaymentValue = LeftToPay;
    }

    /// <summary>
    /// Cash is always available, so the count is 1 to 4; e.g. a connected terminal and gift cards
    /// without additional payments give 1 + 1 + 0 + 1 = 3.
    /// </summary>
    private int ButtonCount => 1 + (IsPosEnable ? 1 : 0) + (IsAdditionalPaymentEnable ? 1 : 0) + (IsGiftCardEnable ? 1 : 0);

    /// <summary>
    /// Inline width for the button grid, chosen by ButtonCount; the default branch covers the
    /// cash-only case.
    /// </summary>
    private string GridContainerWidth => ButtonCount switch
    {
        //Cash, Card, GiftCard,  AdditionalPayment
        4 => "width: min(90%, 860px)",
        //Cash, Card, AdditionalPayment + Cash, Card, GiftCard
        3 => "width: min(90%, 640px)",
        //Cash, Card + Cash, AdditionalPayment + Cash, GiftCard
        2 => "width: min(90%, 440px)",
        // There will be no case when ButtonCount == 0
        // Cash
        _ => "width: min(90%, 220px)",
    };

    /// <summary>
    /// CSS class for the button container, chosen by ButtonCount in the same way as
    /// GridContainerWidth.
    /// </summary>
    private string ButtonsContainerCss => ButtonCount switch
    {
        //Cash, Card, GiftCard,  AdditionalPayment
        4 => "cashButtonsContainer4",
        3 => "cashButtonsContainer3",
        //Cash, Card + Cash, AdditionalPayment + Cash, GiftCard
        2 => "cashButtonsContainer2",
        // There will be no case when ButtonCount == 0
        // Cash
        _ => "cashButtonsContainer1",
    };

    /// <summary>
    /// Holds the failed card payment dialog opened in TryGetCardPayment, so that CheckPaymentStatus
    /// can close it after a successful status check.
    /// </summary>
    public IDialogReference DialogReference { get; private set; }

    /// <summary>
    /// With only cash available the title is the plain payment title rather than the combined one.
    /// </summary>
    private string PageTitleText => ButtonCount == 1 ? "Płatność" : "Płatność łączona";

    /// <summary>
    /// Prompt shown above the amount field; for an additional payment it includes the chosen
    /// method's name, and it is null while nothing is selected.
    /// </summary>
    private string SelectedPaymentString => SelectedPaymentType switch
    {
        CombinedPaymentModel.CombinedPaymentType.Card => "Podaj kwotę karty",
        CombinedPaymentModel.CombinedPaymentType.Cash => "Podaj kwotę gotówki",
        CombinedPaymentModel.CombinedPaymentType.AdditionalPayment => $"Podaj kwotę {SelectedAdditionalPayment?.Name}",
        CombinedPaymentModel.CombinedPaymentType.GiftCard => "Podaj kwotę karty podarunkowej",
        _ => null
    };

    /// <summary>
    /// Label for a recorded payment; an additional payment shows its method's name, which is null
    /// if no method is attached, and None gives null.
    /// </summary>
    private string GetPaymentCode(CombinedPaymentModel paymentModel)
    {
        return paymentModel.Type switch
        {
            CombinedPaymentModel.CombinedPaymentType.Card => "Karta",
            CombinedPaymentModel.CombinedPaymentType.Cash => "Gotówka",
            CombinedPaymentModel.CombinedPaymentType.AdditionalPayment => paymentModel?.AdditionalPayment?.Name,
            CombinedPaymentModel.CombinedPaymentType.GiftCard => "Karta podarunkowa",
            _=> null,
        };
    }

    /// <summary>
    /// LeftToPay must be seeded from ToPay before any payment is added; the permission lookup runs
    /// once here and is cached for MarkPaymentAsCompleted.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LeftToPay = ToPay;
        canMarkPaymentAsCompleted = await CurrentUserPermission.HasAccessAsync(Permission.POS_AcceptPayments);
        base.OnInitialized();
    }


    /// <summary>
    /// Card and gift card parts, counting the amount now being entered, may not exceed ToPay; cash
    /// and additional payments are not checked here. E.g. ToPay 100 with 60 already on card and 50
    /// entered for a gift card gives 110 &gt; 100, so a message is shown and false is returned.
    /// </summary>
    private async Task<bool> VerifyCardPaymentsSum()
    {
        var sum = Payments.Where(x => x.Type is CombinedPaymentModel.CombinedPaymentType.GiftCard or
                                      CombinedPaymentModel.CombinedPaymentType.Card).Sum(x => x.Value);

        if (sum + CurrentPaymentValue > ToPay)
        {
            await DialogMessageService.Message($"Suma wpłat kartą{(IsGiftCardEnable ? " i kartą podarunkową" : string.Empty)} ({sum + CurrentPaymentValue:n2} zł) nie może być większa niż wartość paragonu ({ToPay:n2} zł).");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Records the current entry and recomputes LeftToPay and Rest; the card flow, manual
    /// acceptance and the status check call it while SelectedPaymentType is still Card.
    /// </summary>
    private async Task AddNewPayment()
    {
        if (SelectedPaymentType == CombinedPaymentModel.CombinedPaymentType.Card)
        {
            disableBackButton = true;
        }

        // An additional payment with no method chosen, or one the workstation configuration
        // rejects, ends here without recording anything.
        if (SelectedPaymentType == CombinedPaymentModel.CombinedPaymentType.AdditionalPayment)
        {
            if (!await VerifyAdditionalPaymentConfiguration())
                return;
        }

        if (SelectedPaymentType == CombinedPaymentModel.CombinedPaymentType.AdditionalPayment)
        {
            Payments.Add(new CombinedPaymentModel(SelectedPaymentType, CurrentPaymentValue)
            {
                AdditionalPayment = SelectedAdditionalPayment
            });
        }
        else if (SelectedPaymentType != CombinedPaymentModel.CombinedPaymentType.GiftCard)
        {
            Payments.Add(new CombinedPaymentModel(SelectedPaymentType, CurrentPaymentValue));
        }

        // E.g. ToPay 100 with 30 by card and 80 in cash gives Math.Max(0, -10) = 0.
        LeftToPay = Math.Max(0, ToPay - Payments.Sum(x => x.Value));


        // If card and additional payments cover the total by themselves, all of the cash is
        // change: ToPay 100, card 100, cash 20 gives 0 <= 0, so Rest = 20. Otherwise only the
        // overpayment is change: card 30, cash 80 gives 70 > 0, so Rest = Math.Max(0, 110 - 100) =
        // 10. Gift cards are not in the first sum.
        if (ToPay - Payments.Where(x => x.Type == CombinedPaymentModel.CombinedPaymentType.Card || x.Type == CombinedPaymentModel.CombinedPaymentType.AdditionalPayment).Sum(x => x.Value) <=
            decimal.Zero)
        {
            Rest = Payments.Where(x => x.Type == CombinedPaymentModel.CombinedPaymentType.Cash).Sum(x => x.Value);
        }
        else
        {
            Rest = Math.Max(0, Payments.Sum(x => x.Value) - ToPay);
        }

        // Clearing both values disables Submit until the next method and amount are entered.
        CurrentPaymentValue = decimal.Zero;
        SelectedPaymentType = CombinedPaymentModel.CombinedPaymentType.None;
    }

    /// <summary>
    /// Once the total is paid, the dialog closes with the list. Before that, the recorded total
    /// plus the current entry must stay below 100,000,000; reaching it shows a message and records
    /// nothing.
    /// </summary>
    private async Task Submit()
    {
        if (PaymentsFinished)
        {
            MudDialog.Close(DialogResult.Ok(Payments));
            return;
        }

        if (Payments.Sum(x => x.Value) + CurrentPaymentValue >= 100 * 1000 * 1000)
        {
            await DialogMessageService.Message($"Przyjęta kwota nie może być większa niż {100 * 1000 * 1000:n2} zł.");
            return;
        }

        // Card and gift card amounts go through the sum check and their own flows, which record
        // the part only after they succeed.
        if (SelectedPaymentType == CombinedPaymentModel.CombinedPaymentType.Card)
        {
            if (!await VerifyCardPaymentsSum())
                return;
            await CardPayment();
        }
        else if (SelectedPaymentType == CombinedPaymentModel.CombinedPaymentType.GiftCard)

        {
            if (!await VerifyCardPaymentsSum())
                return;
            await GiftCardPayment();
        }
        else
        {
            await AddNewPayment();
        }
    }

    /// <summary>
    /// For an additional payment, a single configured method is taken directly; with more than one,
    /// the picker asks. A null pick returns before the selected type changes.
    /// </summary>
    private async Task ButtonChanged(CombinedPaymentModel.CombinedPaymentType paymentType)
    {
        if (paymentType == CombinedPaymentModel.CombinedPaymentType.AdditionalPayment)
        {
            var additionalPayment = CurrentCompanyService.AdditionalPaymentMethods.Count == 1
                ? CurrentCompanyService.AdditionalPaymentMethods[0]
                : await AdditionalPaymentPicker.PickAdditionalPayment();

            if (additionalPayment == null)
                return;
            SelectedAdditionalPayment = additionalPayment;
        }

        // Any amount typed for the previous method is discarded when the method changes.
        if (CurrentPaymentValue > decimal.Zero)
        {
            CurrentPaymentValue = decimal.Zero;
        }

        SelectedPaymentType = paymentType;

        // The numeric on-screen keyboard opens for the amount field, after a 50 ms delay, only
        // while something is still left to pay.
        if (LeftToPay > decimal.Zero)
        {
            await Task.Delay(50).ContinueWith(async _ =>
            {
                await JS.InvokeVoidAsync("OSK.showNumericKeyboardForField", "cashInputField");
            });
        }
    }

    /// <summary>
    /// Stops a second scanner dialog from opening while one is waiting; the finally below clears it
    /// whether the scan returns a number, returns null or throws.
    /// </summary>
    private bool waitingForCardScanned;

    /// <summary>
    /// Gift card flow: checks the workstation configuration, scans the card number, queries its
    /// balance, rejects a reused card or a balance that is too low, then records the part.
    /// </summary>
    private async Task GiftCardPayment()
    {
        if (waitingForCardScanned)
            return;

        if(!await WorkstationConfigurationService.VerifyGiftCardConfiguration())
        {
            return;
        }

        string cardNumber;

        try
        {
            waitingForCardScanned = true;
            cardNumber = await CardScannerDialogService.GetGiftCardNumberAsync();
            // A null number ends the flow without a message.
            if (cardNumber == null)
                return;
        }
        finally
        {
            waitingForCardScanned = false;
        }

        // The balance comes from a MediatR query; error code 404 means the card was not found, and
        // any other failure gets a general message.
        var result = await Mediator.Send(new RetrieveGiftCardBalanceQuery(cardNumber));
        if (!result.IsSuccess)
        {
            var message = result.ErrorCode is 404
                ? $"Nie odnaleziono zeskanowanej karty podarunkowej o numerze {cardNumber}"
                : "Wystąpił nieoczekiwany błąd podczas pobierania salda karty podarunkowej.";

            await DialogMessageService.Error(message);
            return;
        }

        // The same gift card release may be used only once in one combined payment; it is matched
        // by GiftCardReleaseId.
        if (Payments.Any(x => x.Type == CombinedPaymentModel.CombinedPaymentType.GiftCard && x.GiftCardReleaseId == result.Data.GiftCardRelease))
        {
            await DialogMessageService.Message("Nie można wykorzystać ponownie tej samej karty podarunkowej do łączonej płatności.");
            return;
        }

        // The balance must cover the entered amount; e.g. a balance of 50.00 against an entry of
        // 60.00 shows an error and records nothing.
        if (result.Data.CardBalance < CurrentPaymentValue)
        {
            await DialogMessageService.Error($"Kwota na karcie {result.Data.CardBalance:n2} PLN nie pozwala na zapłatę w wysokości {CurrentPaymentValue:n2} PLN");
            return;
        }

        // Added here with its release id; AddNewPayment skips gift card types, so this part is not
        // added twice, and it still updates the totals and resets the entry.
        Payments.Add(new CombinedPaymentModel(SelectedPaymentType, CurrentPaymentValue) { GiftCardReleaseId = result.Data.GiftCardRelease });
        await AddNewPayment();
    }

    //CARD PAYMENT
    private async Task CardPayment()
    {
        // Exceptions from either prompt or from the terminal flow are shown as a message, and the
        // waiter is hidden on every path.
        try
        {
        bool isBlikPayment = false;
        // The Castles_EasyLink terminal gets a dialog for choosing between card and Blik; other
        // terminals get a yes/no confirmation. Cancelling either sends nothing.
        if (PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.Castles_EasyLink)
        {
            var diagParams = new DialogParameters { { "ValueGross", CurrentPaymentValue } };
            DialogOptions diagOptions = new() { MaxWidth = MaxWidth.ExtraLarge, NoHeader = true };
            var result = await DialogMessageService.ShowNotification<SelectCardPaymentOptionDialog>(parameters: diagParams, options: diagOptions).Result;

            if (result.Canceled) return;

            isBlikPayment = (PaymentOption)result.Data == PaymentOption.Blik;
        }
        else
        {
            var result = await DialogMessageService.ShowQuestionDialog(
                CustomizableDialogType.Information,
                $"Czy chcesz wysłać płatność na kwotę {CurrentPaymentValue} do terminala?",
                "Potwierdź wysłanie płatności"
                );

            await Task.Delay(10); //For some reason, result modal closes dispatched modal without animation

            if (result.Canceled) return;
        }

        await TryGetCardPayment(isBlikPayment);
        }
        catch (Exception ex)
        {
            await DialogMessageService.Message($"Wystąpił nieoczekiwany błąd: {ex.Message}");
        }
        finally
        {
            WaiterService.HideWaiter();
        }
    }



        /// <summary>
        /// Sends the current amount to the terminal. On success it notifies CardPaymentRealized and
        /// records the card part. On failure it opens a dialog offering retry with the same Blik
        /// choice, manual acceptance, a status check where supported, or a change of method.
        /// </summary>
        private async Task TryGetCardPayment(bool isBlikPayment)
    {

        var result = await RealiseCardPayment(CurrentPaymentValue, isBlikPayment);
        await Task.Delay(10); //For some reason, result modal closes dispatched modal without animation
        // A null result ends the attempt without any message.
        if (result is null)
            return;

        if (result.Succedeed)
        {
            CardPaymentRealized?.Invoke(result.TerminalData);
            await AddNewPayment();
        }
        else
        {
            string message = null;
            string description = null;
            string statusMessage = null;
            EventCallback<MouseEventArgs> onCheckPaymentStatus = default;

            // Only the failure type picks the texts; the FailedDetails from RealiseCardPayment are
            // not shown in this dialog.
            switch (result.FailedType)
            {
                case PaymentFailedType.DeclinedByTerminal:
                    message = "Transakcja odrzucona";
                    description = "Płatność kartą nie powiodła się";
                    break;
                case PaymentFailedType.CancelledByTerminal:
                    message = "Transakcja anulowana";
                    description = "Sprawdź status transakcji na terminalu";
                    break;
                case PaymentFailedType.TimedOutOnTerminal:
                    message = "Minął czas oczekiwania na odpowiedź";
                    description = "Sprawdź status transakcji na terminalu";
                    break;
                case PaymentFailedType.TerminalBusy:
                    message = "Terminal zajęty";
                    description = "Anuluj wszystkie transakcje na terminalu i spróbuj ponownie";
                    break;
                default:
                    message = "Wystąpił nieznany błąd";
                    description = "Sprawdź status transakcji na terminalu";
                    break;
            }

            // The status check button is offered only for these three terminal models, and only
            // when the terminal did not simply decline; otherwise its text stays null and its
            // callback stays default.
            switch (PaymentService.TerminalModel)
            {
                case POSSettingsModel.TerminalModelType.Paymentworld:
                case POSSettingsModel.TerminalModelType.Ingenico7600:
                case POSSettingsModel.TerminalModelType.Castles_EasyLink:
                    if (result.FailedType is not PaymentFailedType.DeclinedByTerminal)
                    {
                        statusMessage = "Sprawdź status płatności";
                        onCheckPaymentStatus = EventCallback.Factory.Create<MouseEventArgs>(this, CheckPaymentStatus);
                    }
                    break;
            }


            // The terminal data is passed on even though the payment failed.
            CardPaymentRealized?.Invoke(result.TerminalData);
            DialogReference = DialogMessageService.ShowNotification<CardPaymentDeclinedDialog>(
                    parameters: new DialogParameters
                    {
                        { nameof(CardPaymentDeclinedDialog.Title), "Płatność kartą" },
                        { nameof(CardPaymentDeclinedDialog.Messsage), message },
                        { nameof(CardPaymentDeclinedDialog.Description), description },
                        { nameof(CardPaymentDeclinedDialog.RetryText), "Ponów płatność" },
                        { nameof(CardPaymentDeclinedDialog.AcceptPaymentText), "Oznacz płatność jako zakończona" },
                        { nameof(CardPaymentDeclinedDialog.PaymentStatusText), statusMessage },
                        { nameof(CardPaymentDeclinedDialog.CancelText), "Zmień metodę płatności" },
                        { nameof(CardPaymentDeclinedDialog.OnRetry), EventCallback.Factory.Create<MouseEventArgs>(this, _ => TryGetCardPayment(isBlikPayment) ) },
                        { nameof(CardPaymentDeclinedDialog.OnAcceptPayment), EventCallback.Factory.Create<MouseEventArgs>(this, MarkPaymentAsCompleted) },
                        { nameof(CardPaymentDeclinedDialog.OnCheckPaymentStatus), onCheckPaymentStatus },
                    },
                    options: new DialogOptions
                    {
                        BackdropClick = false,
                        NoHeader = true,
                    }
                );
        }
    }

    /// <summary>
    /// Shows a progress dialog that holds the CancellationTokenSource passed to the terminal call,
    /// and sends terminal progress messages to that dialog on the renderer through InvokeAsync.
    /// Exceptions become failed results: an invalid terminal state maps to TerminalBusy, and every
    /// other exception maps to DeclinedByTerminal with its own details text.
    /// </summary>
    private async Task<PaymentResult> RealiseCardPayment(decimal cardPaymentValue, bool isBlikPayment)
    {
        DialogReference dialogReference = null;
        try
        {
            var progressHandler = new SynchronousProgress<PaymentStatusMessage>();
            progressHandler.ProgressChanged +=
                (sender, e) =>
                {
                    InvokeAsync(() =>
                    {
                        if (dialogReference.Dialog is CardPaymentStatus cps)
                            cps.ChangeMessage(e.Message, e.IsLongMessage);
                    });
                };
            var cts = new CancellationTokenSource();
            dialogReference = (DialogReference)DialogMessageService.ShowNotification<CardPaymentStatus>( parameters: new DialogParameters
            {
                { nameof(CardPaymentStatus.Message), "Realizacja płatności w toku..." },
                { nameof(CardPaymentStatus.IsLongMessage), false },
                { nameof(CardPaymentStatus.CancellationTokenSource), cts },
            }, options: new DialogOptions
                {
                    BackdropClick = false,
                    NoHeader = true,
                });

            var result = await PaymentService.SendCardPaymentAsync(cardPaymentValue, isBlikPayment, cts.Token, progressHandler);

            if (dialogReference is not null)
                DialogMessageService.HideNotification(dialogReference);

            return result;
        }
        catch (TerminalIsInInvalidStateException)
        {
            return new PaymentResult { FailedType = PaymentFailedType.TerminalBusy, FailedDetails = $"Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie", Succedeed = false };
        }
        catch (ConnectionException)
        {
            return new PaymentResult { FailedType = PaymentFailedType.DeclinedByTerminal, FailedDetails = "Błąd połączenia z terminalem. Nie można przyjąć płatności.", Succedeed = false };
        }
        catch (ArgumentException ex)
        {
            return new PaymentResult { FailedType = PaymentFailedType.DeclinedByTerminal, FailedDetails = "Kwota nie może być mniejsza lub równa 0", Succedeed = false };
        }
        catch (Exception ex)
        {
            return new PaymentResult { FailedType = PaymentFailedType.DeclinedByTerminal, FailedDetails = "Wystąpił nieoczekiwany błąd: " + ex.Message, Succedeed = false };
        }
        finally
        {
            // The status dialog is also closed on every exception path, before the failed result
            // is returned.
            if (dialogReference is not null)
                DialogMessageService.HideNotification(dialogReference);
        }
    }

    /// <summary>
    /// No chosen method shows a message and returns false; otherwise the workstation configuration
    /// for that method's Id decides.
    /// </summary>
    private async Task<bool> VerifyAdditionalPaymentConfiguration()
    {
        if (SelectedAdditionalPayment == null)
        {
            await DialogMessageService.Message("Nie wybrano dodatkowej metody płatności");
            return false;
        }
        return await WorkstationConfigurationService.VerifyAdditionalPaymentConfiguration(SelectedAdditionalPayment.Id);
    }

    /// <summary>
    /// Cached once in OnInitializedAsync from the POS_AcceptPayments permission.
    /// </summary>
    private bool canMarkPaymentAsCompleted;

    /// <summary>
    /// Records the current card amount without terminal confirmation. A cashier without
    /// POS_AcceptPayments must first pass the upgrade dialog for that permission; cancelling it
    /// records nothing. Any exception ends the method without a message.
    /// </summary>
    private async Task MarkPaymentAsCompleted()
    {
        try
        {
            if(!canMarkPaymentAsCompleted)
            {
                var result = await DialogMessageService.ShowNotification<UpgradeUserDialog>(parameters: new DialogParameters
                {
                    { nameof(UpgradeUserDialog.Permission), Permission.POS_AcceptPayments },
                }, options: new DialogOptions
                {
                    BackdropClick = false,
                    NoHeader = true,
                }).Result;

                if (result.Canceled)
                    return;
            }

            await AddNewPayment();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Asks the terminal for the last payment. A success is announced, the failed payment dialog is
    /// closed, the data is passed on and the card part is recorded. A failure is reported, and the
    /// sale is not completed.
    /// </summary>
    private async Task CheckPaymentStatus()
    {
        try
        {
            var result = await PaymentService.CheckLastPaymentStatus();

            DialogResult dialogResult = null;

            if (!result.Succedeed)
            {
                // The print question appears only when the terminal returned a card brand and has
                // no printer of its own; answering yes passes the terminal data to
                // CardPaymentRealized.
                if (!string.IsNullOrEmpty(result.TerminalData.CardBrandName) && PaymentService.IsTerminalWithPrinter is false)
                {
                    dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Nie udało się zrealizować płatności! Nie można dokończyć sprzedaży",
                         "Status ostatniej płatności",
                                        "Tak",
                                        "Nie",
                                        "Czy chcesz wydrukować potwierdzenie płatności?"
                                        );
                }
                else
                    await DialogMessageService.Error("Nie udało się zrealizować płatności! Nie można dokończyć sprzedaży");

                // A plain error leaves dialogResult null; setting it to Cancel means the callback
                // below is skipped.
                dialogResult ??= DialogResult.Cancel();

                if (dialogResult is not null && !dialogResult.Canceled)
                    CardPaymentRealized?.Invoke(result.TerminalData);
            }
            else
            {
                await DialogMessageService.Message("Transakcja zakończona pomyślnie! Nastąpi dokończenie procesu sprzedaży",
                    "Status ostatniej płatności");
                DialogMessageService.HideNotification((DialogReference)DialogReference);
                CardPaymentRealized?.Invoke(result.TerminalData);
                await AddNewPayment();
            }
        }
        catch (TerminalIsInInvalidStateException _)
        {
            await DialogMessageService.Error("Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie");
        }
        catch (Exception _)
        {
            await DialogMessageService.Error("Wystąpił błąd podczas wykonywania operacji! Sprawdź status transakcji na terminalu!");
        }
    }
}
