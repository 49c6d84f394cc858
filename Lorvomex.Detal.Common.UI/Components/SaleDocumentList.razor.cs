/*
 * Runs a customer return for a listed sale document and, for card refunds, the payment terminal
 * exchange that follows. MakeReturn loads the sale through MediatR and checks it against
 * correction verification data. It then asks whether the return is partial or full: a partial
 * return navigates to another page with the loaded sale, and a full return is handled here by
 * FullReturn. FullReturn verifies the cash withdrawal and issues the correction, then, for card
 * refunds, calls TryGetRefund, which sends the refund through RealiseRefund and on failure opens a
 * dialog whose buttons retry, accept or run CheckRefundStatus. DialogReference is shared state:
 * TryGetRefund sets it and CheckRefundStatus closes it after a confirmed status.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Common.Application.Helpers;
using MediatR;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using Lorvomex.Detal.Common.Infrastructure.Services;
using zaltelin.Payments.eService.Exceptions;
using Microsoft.AspNetCore.Components.Web;
using Lorvomex.Detal.Server.Application.Features;
using ProductType = Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums.ProductType;
using ReturnKind = Lorvomex.Detal.Server.Shared.WellKnown.AppEnums.ReturnKind;
using RefundType = Lorvomex.Detal.Server.Shared.WellKnown.AppEnums.RefundType;

namespace Lorvomex.Detal.Common.UI.Components;
public partial class SaleDocumentList : ComponentBase
{
    [Parameter] public List<SaleDocumentsViewModel> SaleDocuments { get; set; } = null!;
    [Parameter] public string? SearchPhrase { get; set; }
    /// <summary>
    /// Raised with true before a full return starts its server work and with false afterwards, only
    /// when a handler is attached.
    /// </summary>
    [Parameter] public EventCallback<bool> LoadingChanged { get; set; }


    [Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;
    [Inject] private IOSKService OSKService { get; set; } = null!;
    [Inject] private INavigationService NavigationService { get; set; } = null!;
    [Inject] private IWaiterService WaiterService { get; set; } = null!;
    [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
    [Inject] public Lorvomex.Detal.Common.Application.Interfaces.IPaymentService PaymentService { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Inject] public Lorvomex.Detal.Common.Application.Interfaces.IFiscalPrinterService FiscalPrinterService { get; set; } = null!;
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

    /// <summary>
    /// Holds the failed card refund dialog opened by TryGetRefund, so that CheckRefundStatus can
    /// close it once the terminal reports success.
    /// </summary>
    public IDialogReference DialogReference { get; private set; } = null!;

    /// <summary>
    /// Each failed step shows a message and returns early, in this order: load the sale, require at
    /// least one position, load verification info, run the validation rules, ask for the return
    /// kind. Any exception ends in a generic error dialog, and the finally re-renders whether or
    /// not the flow completed.
    /// </summary>
    public async Task MakeReturn(SaleDocumentsViewModel saleDocumentsViewModel)
    {
        try
        {
            var saleDocumentResult = await Mediator.Send(new RetrieveSaleByIdQuery(saleDocumentsViewModel.Id));
            if (!saleDocumentResult.IsSuccess)
            {
                await DialogMessageService.Message($"Nie udało się pobrać dokumentu źródłowego. {string.Join("; ", saleDocumentResult.Messages)}");
                return;
            }

            if (saleDocumentResult.Data.Positions.Count == 0)
            {
                await DialogMessageService.Message("Dokument nie zawiera pozycji towarowych do zwrotu.");
                return;
            }

            // True only when every position is a sale item or the listed service fee; the
            // verification query receives it. An empty list, for which All would give true, cannot
            // reach here because of the count check above.
            var withReason = saleDocumentResult.Data.Positions.All(x => x.ProductType == ProductType.SaleItem || x.ProductType == ProductType.FoodbackServiceFee);

            var verificationInfoResult = await Mediator.Send(new RetrieveVerificationInfoForSaleDocumentCorrectionQuery(saleDocumentsViewModel.Id, withReason));
            if (!verificationInfoResult.IsSuccess)
            {
                await DialogMessageService.Error("Błąd podczas pobierania danych do zwrotu");
                return;
            }

            // The document code is used only to fill in the messages.
            var validationError = GetReturnValidationError(verificationInfoResult.Data, saleDocumentsViewModel.Code);
            if (!string.IsNullOrEmpty(validationError))
            {
                await DialogMessageService.Error(validationError);
                return;
            }

            // A null result means the user closed the kind dialog; the method ends and the finally
            // still re-renders.
            var returnKind = await ShowReturnKindDialog();
            if (!returnKind.HasValue)
                return;
            switch (returnKind.Value)
            {
                case ReturnKind.PartialReturn:
                    // Not awaited because it only navigates, passing the loaded sale along.
                    PartialReturn(saleDocumentResult.Data);
                    break;

                case ReturnKind.FullReturn:
                    await FullReturn(saleDocumentResult.Data);
                    break;
            }
        }
        catch(Exception)
        {
            await DialogMessageService.Error("Wystąpił nieoczekiwany błąd, skontaktuj się z Adniminstratorem");
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the message of the first rule whose condition holds, checked in the order written,
    /// or null when none hold. FirstOrDefault on the value tuples yields a default tuple when
    /// nothing matches, and its Item2 is null, which the caller treats as valid. Example: a
    /// document that is still buffered and also already corrected reports only the buffered
    /// message. The two sale correction checks share one message, and so do the two warehouse
    /// checks.
    /// </summary>
    private static string? GetReturnValidationError(RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse verificationInfo, string saleDocumentCode)
    {
        return new[]
        {
            (verificationInfo.IsSaleDocumentBuffer,
                $"Dokument sprzedaży {saleDocumentCode} nie został wystawiony. Nie można dokonać zwrotu."),

            (verificationInfo.SaleDocumentHasCorrection,
                $"Towar z dokumentu sprzedaży {saleDocumentCode} został już zwrócony. Nie można dokonać zwrotu."),

            (verificationInfo.SaleDocumentCorrectionTypeId is null,
                $"Błędna konfiguracja typu dokumentu dla korekty sprzedaży sprawdź ustawienia typów dokumentów w Lorvomex ERP Handel"),

            (verificationInfo.SaleDocumentCorrectionSerieId is null,
                $"Błędna konfiguracja typu dokumentu dla korekty sprzedaży sprawdź ustawienia typów dokumentów w Lorvomex ERP Handel"),

            (verificationInfo.IsWarehouseDocumentBuffer,
                $"Dokument magazynowy dla dokumentu sprzedaży {saleDocumentCode} nie został wystawiony. Nie można dokonać zwrotu."),

            (verificationInfo.WarehouseDocumentHasCorrection,
                $"Towar z dokumentu magazynowego {saleDocumentCode} został już zwrócony. Nie można dokonać zwrotu."),

            (verificationInfo.WarehouseCorrectionTypeId is null,
                $"Błędna konfiguracja typu dokumentu dla korekty dokumentu magazynowego sprawdź ustawienia typów dokumentów w Lorvomex ERP Handel"),

            (verificationInfo.WarehouseCorrectionSerieId is null,
                $"Błędna konfiguracja typu dokumentu dla korekty dokumentu magazynowego sprawdź ustawienia typów dokumentów w Lorvomex ERP Handel")
        }.FirstOrDefault(x => x.Item1).Item2;
    }

    /// <summary>
    /// Backdrop clicks are disabled so the user must choose or cancel. The as cast gives null when
    /// the dialog data is not a ReturnKind, so that case and cancellation look the same to the
    /// caller.
    /// </summary>
    private async Task<ReturnKind?> ShowReturnKindDialog()
    {
        var result = await DialogMessageService.ShowNotification<SelectReturnKindDialog>(null, new DialogParameters(), new DialogOptions 
        { 
            BackdropClick = false, 
            NoHeader = true, 
            FullScreen = false 
        }).Result;
        if (result.Canceled)
            return null;
        return result.Data as ReturnKind?;

    }

    /// <summary>
    /// Returns every position at its full quantity. The refund dialog is shown the document gross
    /// value, while verification gets the sum of the position gross values. A card refund requires
    /// a connected terminal, and this is checked before loading is raised, so no loading state is
    /// left on.
    /// </summary>
    private async Task FullReturn(RetrieveSaleByIdQueryResponse saleDocument)
    {
        var result = await DialogMessageService.ShowNotification<FullReturnDialog>(null, new DialogParameters { ["RefundValue"] = saleDocument.GrossValue },
        new DialogOptions { BackdropClick = false, NoHeader = true, FullScreen = false }).Result;
        if (result.Canceled || result.Data is not FullReturnDialogResult dialogResult)
            return;
        if (dialogResult.RefundType == RefundType.CardRefund && !PaymentService.IsConnected)
        {
            await DialogMessageService.Message("Brak połączenia z terminalem płatniczym.");
            return;
        }

        // Lets the finally send false only when true was actually sent.
        var isLoadingActivated = false;
        try
        {
            if (LoadingChanged.HasDelegate)
            {
                await LoadingChanged.InvokeAsync(true);
                isLoadingActivated = true;
            }

            // Each correction position keeps its source id and full quantity. An empty Guid is
            // replaced with a new one, so no position is sent with an empty identifier.
            var positions = saleDocument.Positions.Select(x => new IssueSaleDocumentCorrectionCommand.Position
            {
                Guid = x.Guid == Guid.Empty ? Guid.NewGuid() : x.Guid,
                SourcePositionId = x.Id,
                ReturnQuantity = x.Quantity,
                ProductType = x.ProductType
            }).ToList();

            // Example: positions worth 12.50 and 7.50 give 20.00, used for verification and as the
            // fallback refund value after issuing.
            var refundValue = saleDocument.Positions.Sum(x => x.GrossValue);

            // Returning here still runs the finally, which clears the loading state.
            if (positions.Count == 0)
            {
                await DialogMessageService.Message("Dokument nie zawiera pozycji towarowych do zwrotu.");
                return;
            }

            // Checks on the server that this refund type and value can be paid out before the
            // correction exists. The two known error codes get specific messages, and any other
            // failure gets a general one.
            var verifyResult = await Mediator.Send(new VerifySaleDocumentCorrectionWithdrawalQuery(saleDocument.Id, dialogResult.RefundType, refundValue));
            if (!verifyResult.IsSuccess)
            {
                if (verifyResult.ErrorCode == ErrorCode.WITHDRAWAL_IN_MINUS)
                {
                    await DialogMessageService.Message("Brak wystarczającej ilości gotówki w kasie. Nie można dokonać zwrotu.");
                    return;
                }
                if (verifyResult.ErrorCode == ErrorCode.WITHDRAWAL_EXCEED_LIMIT)
                {
                    await DialogMessageService.Message("Wystawienie korekty spowodowałoby przekroczenie limitu kredytu rejestru");
                    return;
                }
                await DialogMessageService.Message("Nie udało się zweryfikować możliwości zwrotu.");
                return;
            }

            // The command carries a new Guid and the current UTC time. The result is mapped to
            // messages in the same way as the verification above.
            var wystawienieKorektyResult = await Mediator.Send(new IssueSaleDocumentCorrectionCommand
            {
                SaleDocumentId = saleDocument.Id,
                Guid = Guid.NewGuid(),
                IssueDateUtc = DateTime.UtcNow,
                CorrectionReason = dialogResult.Reason.Shortcut,
                RefundType = dialogResult.RefundType,
                Positions = positions
            });

            if (!wystawienieKorektyResult.IsSuccess)
            {
                if (wystawienieKorektyResult.ErrorCode == ErrorCode.WITHDRAWAL_IN_MINUS)
                {
                    await DialogMessageService.Message("Brak wystarczającej ilości gotówki w kasie. Nie można dokonać zwrotu.");
                    return;
                }
                if (wystawienieKorektyResult.ErrorCode == ErrorCode.WITHDRAWAL_EXCEED_LIMIT)
                {
                    await DialogMessageService.Message("Wystawienie korekty spowodowałoby przekroczenie limitu kredytu rejestru");
                    return;
                }
                await DialogMessageService.Message("Nie udało się wystawić korekty. Sprawdź ustawienia typów dokumentów w Lorvomex ERP Handel");
                return;
            }

            // The value reported by the issued correction is preferred; when the response has no
            // data, the locally summed value is used for the terminal amount and the messages.
            var issuedRefundValue = wystawienieKorektyResult.Data?.RefundValue ?? refundValue;

            // The terminal refund runs only after the correction is issued. If it is not treated
            // as completed, the correction stays issued and the user is told to settle in cash.
            // The return confirmation is then printed with the cash method instead of card.
            if (dialogResult.RefundType == RefundType.CardRefund && !await TryGetRefund(issuedRefundValue, saleDocument, positions, dialogResult.Reason?.Shortcut, dialogResult.RefundType))
            {
                await DialogMessageService.Message($"Korekta dla dokumentu {saleDocument.DocumentNumber} została wystawiona, ale zwrot na kartę nie został zrealizowany. Zwrot należy rozliczyć gotówką. Kwota: {issuedRefundValue:n2} zł");
                await TryPrintReturnConfirmation(saleDocument, positions, dialogResult.Reason?.Shortcut, RefundType.Cash);
                NavigationService.Navigate(ApplicationPage.SaleDocuments);
                return;
            }

            // Cash refunds and completed card refunds reach here. Printing failures are handled
            // inside, so the success message and navigation still happen.
            await TryPrintReturnConfirmation(saleDocument, positions, dialogResult.Reason?.Shortcut, dialogResult.RefundType);
            await DialogMessageService.Message($"Pomyślnie wystawiono korektę dla dokumentu {saleDocument.DocumentNumber}. Kwota zwrotu: {issuedRefundValue:n2} zł");
            NavigationService.Navigate(ApplicationPage.SaleDocuments);
        }
        finally
        {
            if (isLoadingActivated)
            {
                if (LoadingChanged.HasDelegate)
                    await LoadingChanged.InvokeAsync(false);
            }
        }
    }

    /// <summary>
    /// Passes the loaded sale to the partial return page under the SaleDocument key; no server call
    /// is made here.
    /// </summary>
    private void PartialReturn(RetrieveSaleByIdQueryResponse saleDocument)
    {
        NavigationService.Navigate(ApplicationPage.PartialReturn, new Dictionary<string, object>
        {
            ["SaleDocument"] = saleDocument
        });
    }

    /// <summary>
    /// Builds a print model from the source sale and the returned positions and sends it to the
    /// fiscal printer. Any exception, including one raised while building the model, becomes a
    /// message, so the caller continues whether or not printing worked.
    /// </summary>
    private async Task TryPrintReturnConfirmation(
        RetrieveSaleByIdQueryResponse sourceDocument,
        IReadOnlyCollection<IssueSaleDocumentCorrectionCommand.Position> returnedPositions,
        string? returnReason,
        RefundType refundType)
    {
        try
        {
            // ToDictionary throws on duplicate position ids; the catch below handles that
            // exception as well.
            var positionById = sourceDocument.Positions.ToDictionary(x => x.Id);
            // Positions with a quantity of zero or less are left off the printout. A position
            // whose source id is not found prints with code "-" and price 0. Example: quantity 3
            // at unit price 4.20 gives a value of 12.60.
            var returnItems = returnedPositions
                .Where(x => x.ReturnQuantity > 0)
                .Select(x =>
                {
                    positionById.TryGetValue(x.SourcePositionId, out var sourcePosition);
                    var unitPrice = sourcePosition?.PriceValuePln ?? 0m;

                    return new ReturnPrintModel.ReturnPrintItem
                    {
                        Code = sourcePosition?.Code ?? "-",
                        Quantity = x.ReturnQuantity,
                        Price = unitPrice,
                        Value = x.ReturnQuantity * unitPrice
                    };
                })
                .ToList();

            // Blank contractor fields become null, and blank document fields become "-". A receipt
            // number of zero or less prints as "-". The contractor name is filled from the
            // contractor code. Any refund type other than card prints as cash.
            var returnPrintModel = new ReturnPrintModel
            {
                ContractorName = string.IsNullOrWhiteSpace(sourceDocument.ContractorCode) ? null : sourceDocument.ContractorCode,
                ContractorNip = string.IsNullOrWhiteSpace(sourceDocument.ContractorNip) ? null : sourceDocument.ContractorNip,
                ContractorAddress = string.IsNullOrWhiteSpace(sourceDocument.ContractorAddress) ? null : sourceDocument.ContractorAddress,
                FiscalReceiptNumber = sourceDocument.ReceiptNumber <= 0 ? "-" : sourceDocument.ReceiptNumber.ToString(),
                ErpDocumentNumber = string.IsNullOrWhiteSpace(sourceDocument.DocumentNumber) ? "-" : sourceDocument.DocumentNumber,
                ReturnReason = string.IsNullOrWhiteSpace(returnReason) ? "-" : returnReason,
                ReturnMethod = refundType == RefundType.CardRefund
                    ? ReturnPrintModel.ReturnPaymentMethod.Card
                    : ReturnPrintModel.ReturnPaymentMethod.Cash,
                SaleDate = sourceDocument.SaleDate,
                Items = returnItems
            };

            await FiscalPrinterService.PrintReturnConfirmation(returnPrintModel);
        }
        catch
        {
            await DialogMessageService.Message("Zwrot zostal zrealizowany, ale nie udalo sie wydrukowac potwierdzenia zwrotu.");
        }
    }

    /// <summary>
    /// Makes one terminal refund attempt and returns true only when the refund is treated as done.
    /// On success it prints the terminal confirmation and returns. On failure it prints the
    /// terminal data and shows a dialog whose buttons set a shared TaskCompletionSource: retry runs
    /// this method again and passes on its result, accept sets true, and the status check sets true
    /// only when the terminal confirms. The parameters other than the amount are used only for the
    /// retry.
    /// </summary>
    private async Task<bool> TryGetRefund(
        decimal grossValue,
        RetrieveSaleByIdQueryResponse sourceDocument,
        IReadOnlyCollection<IssueSaleDocumentCorrectionCommand.Position> returnedPositions,
        string? returnReason,
        RefundType refundType)
    {
        try
        {
            var paymentResult = await RealiseRefund(grossValue);
            await Task.Delay(10);
            // RealiseRefund turns exceptions into failed results, so a null here can only come
            // from the payment service; it counts as failure and no dialog is shown.
            if (paymentResult == null)
                return false;

            if (paymentResult.Succedeed)
            {
                await PrintTerminalRefundConfirmation(paymentResult.TerminalData!);
                return true;
            }

            await PrintTerminalRefundConfirmation(paymentResult.TerminalData!);
            string? message = null;
            string? description = null;
            string? paymentStatusText = null;
            EventCallback<MouseEventArgs> onCheckPaymentStatus = default;
            // RunContinuationsAsynchronously stops the await below from continuing inline inside
            // the button handler that sets the result. TrySetResult makes any later button presses
            // after the first result have no effect.
            var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Maps the failure type to a heading and a hint; any type not listed gets the unknown
            // error text.
            if (paymentResult.FailedType == PaymentFailedType.PaymentDeclined)
            {
                message = "Transakcja odrzucona.";
                description = "Zwrot na kartę nie powiódł się.";
            }
            else if (paymentResult.FailedType == PaymentFailedType.CanceledByUser)
            {
                message = "Transakcja anulowana.";
                description = "Sprawdź status transakcji na terminalu.";
            }
            else if (paymentResult.FailedType == PaymentFailedType.Timeout)
            {
                message = "Minął czas oczekiwania na odpowiedź.";
                description = "Sprawdź status transakcji na terminalu.";
            }
            else if (paymentResult.FailedType == PaymentFailedType.TerminalBusy)
            {
                message = "Terminal zajęty.";
                description = "Anuluj wszystkie transakcje na terminalu i spróbuj ponownie.";
            }
            else
            {
                message = "Wystąpił nieznany błąd.";
                description = "Sprawdź status transakcji na terminalu.";
            }

            // The status check button is offered only for the two terminal models tested here and
            // never for a declined refund. Otherwise the callback stays default and its text stays
            // null.
            if ((PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.Ingenico || PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.Ingenico5000)
                && paymentResult.FailedType != PaymentFailedType.PaymentDeclined)
            {
                paymentStatusText = "Sprawdź status zwrotu";
                onCheckPaymentStatus = EventCallback.Factory.Create<MouseEventArgs>(this, async _ =>
                {
                    if (await CheckRefundStatus())
                        completionSource.TrySetResult(true);
                });
            }

            // Choosing the cash option cancels the dialog. This method then returns false, and
            // FullReturn takes the cash settlement path.
            DialogReference = DialogMessageService.ShowNotification<CardPaymentDeclinedDialog>(null, new DialogParameters
            {
                ["Title"] = "Zwrot na kartę",
                ["Messsage"] = message,
                ["Description"] = description,
                ["RetryText"] = "Ponów zwrot",
                ["AcceptPaymentText"] = "Oznacz zwrot jako zrealizowany",
                ["PaymentStatusText"] = paymentStatusText,
                ["CancelText"] = "Przerwij i rozlicz gotówką",
                ["OnRetry"] = EventCallback.Factory.Create<MouseEventArgs>(this, async _ =>
                {
                    completionSource.TrySetResult(await TryGetRefund(
                        grossValue,
                        sourceDocument,
                        returnedPositions,
                        returnReason,
                        refundType));
                }),
                ["OnAcceptPayment"] = EventCallback.Factory.Create<MouseEventArgs>(this, async _ =>
                {
                    completionSource.TrySetResult(true);
                }),
                ["OnCheckPaymentStatus"] = onCheckPaymentStatus,
            }, new DialogOptions
            {
                BackdropClick = false,
                NoHeader = true,
            });

            // A canceled dialog returns false even if a button already set the completion source.
            // Otherwise the result set by a button is returned.
            var cancelThisResult = await DialogReference.Result;
            if (cancelThisResult.Canceled)
                return false;

            return await completionSource.Task;
        }
        catch (Exception ex)
        {
            // Exceptions become a message and fall through to return false. The finally hides the
            // waiter in every case.
            await DialogMessageService.Message($"Wystąpił nieoczekiwany błąd: {ex.Message}");
        }
        finally
        {
            WaiterService.HideWaiter();
        }

        return false;
    }

    /// <summary>
    /// Prints terminal receipts only when all of these hold: the terminal is one of the two models
    /// checked, the details are non-null, IsTerminalWithPrinter is exactly false (so null also
    /// skips), and a card brand is present. Otherwise it returns false without printing. The
    /// customer copy question is asked only for a successful transaction. When it is not asked,
    /// dialgRes stays null, the comparison with true fails, and the customer copy is printed.
    /// </summary>
    private async Task<bool> PrintTerminalRefundConfirmation(TerminalPaymentDetails model)
    {
        using var cts = new CancellationTokenSource();
        try
        {
            if ((PaymentService.TerminalModel != POSSettingsModel.TerminalModelType.Ingenico &&
                 PaymentService.TerminalModel != POSSettingsModel.TerminalModelType.Ingenico5000) ||
                model == null || PaymentService.IsTerminalWithPrinter != false ||
                string.IsNullOrEmpty(model.CardBrandName))
            {
                return false;
            }

            DialogResult dialgRes = null!;
            if(model != null && model.TransactionResult == TransactionResult.Success)
                dialgRes = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Czy chcesz wydrukować kopię dla klienta?", "Potwierdzenie zwrotu", "Tak", "Nie");

            await PrintRefundConfirmation(model, dialgRes?.Canceled != true);
            return true;
        }
        catch (Exception ex)
        {
            await DialogMessageService.Message(ex.Message);
            return false;
        }
        finally
        {
            cts?.Cancel();
        }
    }

    /// <summary>
    /// Nothing prints when the transaction result is unknown, or when neither a card reader type
    /// nor a masked card number is known. Past that check the customer copy is optional and the
    /// seller copy always prints, with a flag set when authorization was by PIN.
    /// </summary>
    private async Task PrintRefundConfirmation(TerminalPaymentDetails model, bool clientCopy)
    {
        if (model == null || model.TransactionResult == TransactionResult.Unknown || (model.CardReaderType == CardReaderType.Unknown && string.IsNullOrEmpty(model.MaskedCardNumber)))
            return;

        if (clientCopy)
        {
            await FiscalPrinterService.PrintTerminalPaymentClient(model);
        }

        bool poNip = model.AuthorizationMethod == AuthorizationMethod.PIN;

        await FiscalPrinterService.PrintTerminalPaymentSeller(model, poNip);
    }

    /// <summary>
    /// Asks the terminal for its last transaction and marks it as a refund. On failure it offers to
    /// print a confirmation only when the terminal has no printer and a card brand is known;
    /// otherwise it shows an error. On success it closes the failed refund dialog, prints, and
    /// returns whether the result is Success. Terminal state and connection exceptions get their
    /// own messages, and every exception ends in false.
    /// </summary>
    private async Task<bool> CheckRefundStatus()
    {
        try
        {
            var result = await PaymentService.CheckLastPaymentStatus();
            DialogResult? result2 = null;
            result.TerminalData!.IsRefund = true;
            if (!result.Succedeed)
            {
                if (!string.IsNullOrEmpty(result.TerminalData.CardBrandName) &&
                    PaymentService.IsTerminalWithPrinter == false)
                {
                    result2 = await DialogMessageService.ShowQuestionDialog(type: CustomizableDialogType.Information,
                        question: "Nie udało się zrealizować zwrotu!",
                        title: "Status ostatniej transakcji",
                        submitText: "Tak",
                        cancelText: "Nie",
                        additionalText: "Czy chcesz wydrukować potwierdzenie?");
                }
                else
                {
                    await DialogMessageService.Error("Nie udało się zrealizować zwrotu! Nie można dokończyć zwrotu");
                    // A canceled result means the print step below is skipped.
                    result2 = DialogResult.Cancel();
                }

                if (result2 != null && !result2.Canceled)
                {
                    await PrintTerminalRefundConfirmation(result.TerminalData!);
                }

                return false;
            }

            await DialogMessageService.Message("Transakcja zakończona pomyślnie! Nastąpi dokończenie procesu sprzedaży", "Status ostatniej płatności");
            // Closes the dialog opened by TryGetRefund. The outcome reaches TryGetRefund through
            // this method's return value, which the button handler passes on.
            DialogMessageService.HideNotification((MudBlazor.DialogReference)DialogReference);
            await PrintTerminalRefundConfirmation(result.TerminalData!);

            return result.TerminalData!.TransactionResult == TransactionResult.Success;
        }
        catch (TerminalIsInInvalidStateException tiiex)
        {
            await DialogMessageService.Error($"Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie");
        }
        catch (ConnectionException cpe)
        {
            await DialogMessageService.Error($"Błąd połączenia z terminalem. Nie można sprawdzić statusu ostatniej transakcji.");
        }
        catch (Exception e)
        {
            await DialogMessageService.Error($"Wystąpił błąd podczas wykonywania operacji! Sprawdź status transakcji na terminalu!");
        }

        return false;
    }

    /// <summary>
    /// Shows a progress dialog and sends the card refund with a progress reporter and a token
    /// source handed to that dialog, then closes the dialog. Exceptions are returned as failed
    /// results instead of being thrown: a terminal state exception maps to TerminalBusy, and
    /// connection, argument and all other exceptions map to PaymentDeclined. The finally closes the
    /// dialog again whenever it was opened.
    /// </summary>
    private async Task<Lorvomex.Detal.Common.Application.Interfaces.PaymentResult> RealiseRefund(decimal value)
    {
        MudBlazor.DialogReference dialogReference = null;

        try
        {
            var progress = new SynchronousProgress<Lorvomex.Detal.Common.Application.Interfaces.PaymentStatusMessage>();
            // Progress messages are moved onto the renderer with InvokeAsync and forwarded only
            // when the open dialog is the CardPaymentStatus component.
            progress.ProgressChanged += (sender, e) =>
            {
                InvokeAsync(() =>
                {
                    if (dialogReference.Dialog is Lorvomex.Detal.Common.UI.Components.Dialogs.CardPaymentStatus cps)
                    {
                        cps.ChangeMessage(e.Message, e.IsLongMessage);
                    }
                });
            };

            // The same source goes to the dialog as a parameter, and its token goes to the refund
            // call.
            var cts = new CancellationTokenSource();
            dialogReference = (MudBlazor.DialogReference)DialogMessageService.ShowNotification<Lorvomex.Detal.Common.UI.Components.Dialogs.CardPaymentStatus>(null, new DialogParameters
            {
                ["Title"] = "Zwrot na kartę",
                ["Message"] = "Realizacja zwrotu w toku...",
                ["CancellationTokenSource"] = cts,
            }, new DialogOptions
            {
                BackdropClick = false,
                NoHeader = true,
            });

            var result = await PaymentService.SendCardRefundAsync(value, progress, cts.Token);

            if (dialogReference != null)
                DialogMessageService.HideNotification(dialogReference);

            return result;
        }
        catch (TerminalIsInInvalidStateException tiiex)
        {
            return new Lorvomex.Detal.Common.Application.Interfaces.PaymentResult()
                { FailedType = Lorvomex.Detal.Common.Application.Interfaces.PaymentFailedType.TerminalBusy, FailedDetails = $"Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie", Succedeed = false };
        }
        catch (ConnectionException cpe)
        {
            return new Lorvomex.Detal.Common.Application.Interfaces.PaymentResult()
                { FailedType = Lorvomex.Detal.Common.Application.Interfaces.PaymentFailedType.PaymentDeclined, FailedDetails = $"Błąd połączenia z terminalem. Nie można przyjąć płatności.", Succedeed = false };
        }
        catch (ArgumentException ex)
        {
            // An argument exception is reported with a message that the amount must be greater
            // than zero.
            return new Lorvomex.Detal.Common.Application.Interfaces.PaymentResult()
                { FailedType = Lorvomex.Detal.Common.Application.Interfaces.PaymentFailedType.PaymentDeclined, FailedDetails = $"Kwota nie może być mniejsza lub równa 0", Succedeed = false };
        }
        catch (Exception e)
        {
            return new Lorvomex.Detal.Common.Application.Interfaces.PaymentResult()
                { FailedType = Lorvomex.Detal.Common.Application.Interfaces.PaymentFailedType.PaymentDeclined, FailedDetails = $"Wystąpił nieoczekiwany błąd: {e.Message}", Succedeed = false };
        }
        finally
        {
            if (dialogReference != null)
                DialogMessageService.HideNotification(dialogReference);
        }
    }
}
