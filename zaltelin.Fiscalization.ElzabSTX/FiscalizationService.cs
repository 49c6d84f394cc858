/*
 * Drives a fiscal printer through numbered commands whose fields are lettered by their position.
 * Every public operation runs inside Guard, which turns printer error replies into a failed result
 * carrying the error code, or rethrows them when configured. For receipts and invoices Guard first
 * sends a cancel command. Each command flows through Fields (field encoding), then Send (framing,
 * transport, empty-reply check and storing lastResponse), then Command or Query for parsing the
 * reply. Non-fiscal printouts are collected by Printout as 40-column lines and sent between a
 * begin and an end command. The constructor reads the unique number once and reuses it in every
 * counters result.
 */
using System.Globalization;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.ElzabSTX.Enums;
using zaltelin.Fiscalization.ElzabSTX.Exceptions;
using zaltelin.Fiscalization.ElzabSTX.Extensions;
using zaltelin.Fiscalization.ElzabSTX.Interface;
using zaltelin.Fiscalization.ElzabSTX.Models;
using zaltelin.Fiscalization.ElzabSTX.Services;
using zaltelin.Fiscalization.ElzabSTX.Utils;

namespace zaltelin.Fiscalization.ElzabSTX
{
    /// <summary>Numery rozkazów protokołu STX wysyłane w polu numeru ramki.</summary>
    public enum StxCommand
    {
        /// <summary>
        /// Each value is written as the number between STX and FS; a receipt sends 10, 11, 14 and
        /// 15 and is followed by 3 for the counters.
        /// </summary>
        VatRates = 1, Status = 2, LastReceiptNumber = 3, UniqueNumber = 4,
        ReceiptBegin = 10, ReceiptLine = 11, ReturnablePackage = 12, BillDiscount = 13, Payment = 14, ReceiptEnd = 15, ReceiptFooterLine = 16, Cancel = 17,
        InvoiceBegin = 20, InvoiceFreeLine = 21,
        DailyReport = 30, MonthlyReport = 31, OpenDrawer = 40,
        NonFiscalBegin = 50, NonFiscalLine = 51, NonFiscalEnd = 52,
    }

    /// <summary>
    /// Sterownik drukarki Elzab w protokole STX: ramka STX + nr rozkazu + FS + pola + CRC + ETX,
    /// pola to litera (A, B, C...) i wartość, rozdzielone RS. Odpowiedź: STX + nr + FS + kod błędu [+ GS + dane] + CRC + ETX.
    /// </summary>
    public class FiscalizationService : IFiscalizationService
    {
        /// <summary>
        /// Used only to format amounts on printouts; for example, 50 is printed as "50,00".
        /// </summary>
        private static readonly CultureInfo Pl = CultureInfo.GetCultureInfo("pl-PL");
        private readonly IElzabSTXCommunicationService communication;
        private readonly EncodingService encoding;
        private readonly ResponseParser parser;
        private readonly bool throwOnPrinterError;
        /// <summary>
        /// Set only by the constructor. It stays null when that query fails, and every
        /// CountersStatus then carries a null IdentificationNumber.
        /// </summary>
        private readonly string uniqueNumber;
        /// <summary>
        /// Raw reply of the most recent Send, including a failing one. Guard copies it into every
        /// result.
        /// </summary>
        private string lastResponse;
        private bool disposed;

        /// <param name="throwOnPrinterError">true: błędy drukarki są rzucane jako wyjątki zamiast zwracane w wyniku.</param>
        public FiscalizationService(IElzabSTXCommunicationService communication, PageCoding pageCoding, ResponseParser parser, bool throwOnPrinterError)
        {
            this.communication = communication;
            this.encoding = new EncodingService(pageCoding);
            this.parser = parser;
            this.throwOnPrinterError = throwOnPrinterError;

            // Runs before any other command. Because throwOnPrinterError is already set, an error
            // reply here throws out of the constructor when it is true.
            var unique = Guard(() => Query(StxCommand.UniqueNumber));
            if (unique.Succeded)
            {
                uniqueNumber = unique.Result;
            }
        }

        public bool IsConnected => communication.IsConnected;

        public IFiscalizationResult<Dictionary<PTU, VatRate>> GetVatRatesList() => Guard(() =>
        {
            var match = parser.ParseVatRatesListResponse(Send(StxCommand.VatRates));
            var rates = new Dictionary<PTU, VatRate>();
            // Seven rates for PTU A to G come from regex groups 3 to 9. "23,00" becomes 23m, and
            // an empty group becomes the marker 101.
            for (int i = 0; i < 7; i++)
            {
                var value = match.Groups[3 + i].Value;
                var rate = value == string.Empty ? 101m : decimal.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
                // The marker 100 maps to ZW and 101 to NotUsed; any other value becomes a
                // percentage VatRate.
                rates.Add((PTU)i, rate == 100m ? VatRate.ZW : rate == 101m ? VatRate.NotUsed : new VatRate(rate));
            }
            return rates;
        });

        // Słowo statusu SA1: bit0 pokrywa otwarta, bit1 błąd mechanizmu, bit2 brak papieru, bit3 kończy się papier,
        // bit4 drukarka w menu, bit5 oczekiwanie na operatora, bit6 drukarka zajęta.
        private uint ReadStatus() => Convert.ToUInt32(parser.ParseMainStatusResponse(Send(StxCommand.Status))[0], 16);

        /// <summary>
        /// Checked in priority order: paper out (mask 4) wins over a mechanism error (mask 2),
        /// which wins over cover open (mask 1). A status of 0x5 therefore gives PaperOut.
        /// </summary>
        public IFiscalizationResult<MechanismStatus?> GetMechanismStatus() => Guard<MechanismStatus?>(() =>
        {
            var status = ReadStatus();
            return (status & 4) != 0 ? MechanismStatus.PaperOut : (status & 2) != 0 ? MechanismStatus.PrintingMechanismError : (status & 1) != 0 ? MechanismStatus.PrinterCoverOpen : MechanismStatus.Ok;
        });

        public IFiscalizationResult<DeviceMainStatus> GetMainStatus() => Guard(() =>
        {
            var status = ReadStatus();
            // Menu mode (16) wins, then either of the two lowest bits (mask 3) gives Error, then
            // 32 gives WaitingForUser. A status of 0x28 gives PaperRunningOut true and
            // WaitingForUser. The queue counts as empty while bit 64 is clear.
            return new DeviceMainStatus
            {
                PaperRunningOut = (status & 8) != 0,
                CommandQueueEmpty = (status & 64) == 0,
                DeviceStatus = (status & 16) != 0 ? DeviceStatus.PrinterInMenuMode : (status & 3) != 0 ? DeviceStatus.Error : (status & 32) != 0 ? DeviceStatus.WaitingForUser : DeviceStatus.ReadyForFiscalOperations,
            };
        });

        /// <summary>
        /// The date goes into field A as yyyy-MM-dd.
        /// </summary>
        public IFiscalizationResult DailyReport(DateTime date) => Guard(() => Command(StxCommand.DailyReport, date.ToString("yyyy-MM-dd")));

        public IFiscalizationResult MonthlyReport(YearMonth date, bool isNotFiscal = false)
        {
            // Reports run from day 1 to the day before the next month's first day, so month 4
            // gives days 1 to 30. isNotFiscal goes into field C as "1" or "0".
            var from = new DateTime(date.Year, date.Month, 1);
            return Guard(() => Command(StxCommand.MonthlyReport, from.ToString("yyyy-MM-dd"), from.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"), isNotFiscal));
        }

        /// <summary>
        /// Cancel 17 is also what Guard sends after a receipt or invoice fails.
        /// </summary>
        public IFiscalizationResult CancelTransaction() => Guard(() => Command(StxCommand.Cancel));

        public IFiscalizationResult OpenDrawer() => Guard(() => Command(StxCommand.OpenDrawer));

        /// <summary>
        /// Sends begin with A the line count, B the contractor id and C "P" only for a PESEL. It
        /// then sends the lines, returnable packages, an optional bill discount, the payments, the
        /// end command, an optional footer and finally the counters query. With cancelOnError, any
        /// printer error midway is followed by a cancel.
        /// </summary>
        public IFiscalizationResult<CountersStatus> PrintReceipt(Receipt model) => Guard(() =>
        {
            var id = model.ContractorIdentifier;
            Command(StxCommand.ReceiptBegin, model.Lines.Count, id?.Value, id is PeselIdentifier ? "P" : null);
            model.Lines.ForEach(SendLine);
            model.ReturnablePackages.ForEach(x => Command(StxCommand.ReturnablePackage, x.PackageName, x.Quantity, x.Price, x.Value));
            var discount = model.DiscountMarkup;
            if (discount != null)
            {
                Command(StxCommand.BillDiscount, discount.Type == DiscountType.Markup, discount.Name, discount.PercentAmount, discount.ValueAmount);
            }
            model.Payments.ForEach(x => Command(StxCommand.Payment, x.PaymentMethod.ToElzabPaymentType(), x.PaymentValue, x.PaymentMethodName));

            // The bill discount's value amount is subtracted from the amount due before it goes to
            // the end command.
            var valueToPay = model.CalculateValueToPay() - (discount?.ValueAmount ?? 0m);
            var packages = model.CalculateReturnablePackageValueToPay();
            var given = model.Payments.Sum(x => x.PaymentValue);
            // The end fields are A due, B packages, C given and D change, where change is never
            // negative. For example 6.98, 0 and 10 give 3.02, and paying less than due gives
            // change 0.
            Command(StxCommand.ReceiptEnd, valueToPay, packages, given, Math.Max(0m, given - (valueToPay + packages)));
            // The split-payment footer is sent only after the end command.
            if (model.SplitPayment)
            {
                Command(StxCommand.ReceiptFooterLine, "Mechanizm podzielonej płatności");
            }
            return Counters();
        }, cancelOnError: true);

        public IFiscalizationResult<CountersStatus> PrintInvoice(Invoice model, bool printKsefInfo = true) => Guard(() =>
        {
            var id = model.Contractor.Identifier;
            // A PESEL id is prefixed with "P:". The payment form defaults to "gotówka", and the
            // copy count is the additional copies plus one.
            Command(StxCommand.InvoiceBegin, model.InvoiceNumber, model.Contractor.ContractorName, id is PeselIdentifier ? "P:" + id.Value : id.Value,
                model.Contractor.Address, model.PaymentForm ?? "gotówka", model.AdditionalCopies + 1);
            // Copies the list so that adding lines never changes the model's own list; a null list
            // starts empty.
            var freeLines = new List<string>(model.NonfiscalDataList ?? new List<string>());
            if (printKsefInfo)
            {
                freeLines.Add("-------------------KSeF-----------------");
                // Without a KSeF number the invoice prints a two-line notice; with one it prints
                // the number and its issue date.
                freeLines.AddRange(string.IsNullOrEmpty(model.KSeFNumber)
                    ? new[] { "POTWIERDZENIE TRANSAKCJI", "-DOKUMENT JESZCZE NIE JEST W KSeF" }
                    : new[] { "Nr. KSeF: " + model.KSeFNumber, "Data KSeF: " + model.KSeFIssueDate });
                freeLines.Add(new string('-', 40));
            }
            if (model.SplitPayment)
            {
                freeLines.Add("Mechanizm podzielonej płatności");
            }
            freeLines.ForEach(x => Command(StxCommand.InvoiceFreeLine, x));
            model.Lines.ForEach(SendLine);
            var valueToPay = model.CalculateValueToPay();
            // An invoice closes with the given amount equal to the amount due, and zero packages
            // and change.
            Command(StxCommand.ReceiptEnd, valueToPay, 0m, valueToPay, 0m);
            return Counters();
        }, cancelOnError: true);

        /// <summary>
        /// "0.##" with the invariant culture prints 10.5 as "10.5" and 10 as "10".
        /// </summary>
        public IFiscalizationResult PrintPayment(Payment model) => Print(p => p
            .Line(model.Type == Payment.PaymentType.Payment ? "POKWITOWANIE WPŁATY" : "POKWITOWANIE WYPŁATY", true, true)
            .Line(new string('-', 40))
            .Line(model.Number, true, true)
            .Columns("Kwota:", "PLN " + model.PaymentValue.ToString("0.##", CultureInfo.InvariantCulture))
            .Columns("Opis:", model.Description));

        public IFiscalizationResult PrintGiftCard(GiftCard model) => Print(p => p
            .Line("POTWIERDZENIE WYDANIA KARTY PODARUNKOWEJ", true, true)
            .Columns("Numer karty:", model.CardNumber)
            .Columns("Wartość:", model.Value.ToString("N2", Pl) + " PLN"));

        /// <summary>
        /// The expiry is printed as two-digit month and year. A null date interpolates as empty
        /// text, so only "/" is printed.
        /// </summary>
        public IFiscalizationResult PrintCardConfirmation(CardConfirmation model) => Print(p =>
        {
            p.Line(model.Type == ConfirmationType.Client ? "DLA KLIENTA" : "DLA SPRZEDAWCY", true, true)
                .Columns("Kasa: " + model.CashRegisterNumber, "Kasjer: " + model.CashierNumber)
                .Columns(model.Date.ToShortDateString(), model.Date.ToString("HH:mm:ss"))
                .Columns("TID: " + model.TID, "MID: " + model.MID)
                .Line("Nr transakcji: " + model.TransactionNumber)
                .Line(model.CardName)
                .Columns(model.CardNumber, $"{model.CardExpirationDate?.Month:00}/{model.CardExpirationDate?.Year % 100:00}")
                .Line("Sprzedaż", true, true)
                .Columns("Kwota:", model.PaymentAmount.ToString("N2", Pl) + " zł")
                .Line(model.PaymentTitle)
                .Line("Kod autoryzacji: " + model.AuhtorizationCode)
                .Line("AID: " + model.AIDCode);
            // The signature block is added only to the Payment copy.
            if (model.Type == ConfirmationType.Payment)
            {
                p.Line("PROSZĘ OBCIĄŻYĆ MÓJ RACHUNEK", center: true).Line("").Line(new string('.', 40), center: true).Line("Podpis posiadacza karty", center: true);
            }
        });

        public IFiscalizationResult PrintReturnConfirmation(ReturnPrintModel model) => Print(p =>
        {
            // Blank or whitespace text yields the fallback, otherwise the trimmed text. With a
            // null fallback, the `is { }` checks below print only the fields that are present.
            string Or(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
            var items = model.Items ?? new List<ReturnPrintModel.ReturnPrintItem>();
            // A null list counts as empty and null items count as zero. The same total is printed
            // as the sum and as the settled amount.
            var total = items.Sum(x => x?.Value ?? 0m).ToString("N2", Pl);
            p.Line("ZWROT TOWARU", true, true).Line("");
            if (Or(model.ContractorName, null) is { } name) p.Line(name, center: true);
            if (Or(model.ContractorAddress, null) is { } address) p.Line(address, center: true);
            if (Or(model.ContractorNip, null) is { } nip) p.Line("NIP: " + nip, true, true);
            // The return reason sits right-aligned on its own row below its label.
            p.Columns("Nr fiskalny:", Or(model.FiscalReceiptNumber, "-"))
                .Columns("Nr dokumentu:", Or(model.ErpDocumentNumber, "-"))
                .Columns("Data sprzedaży:", $"{model.SaleDate:yyyy-MM-dd}")
                .Columns("Data zwrotu:", $"{DateTime.Now:yyyy-MM-dd}")
                .Columns("Powód zwrotu:", "").Columns("", Or(model.ReturnReason, "-"))
                .Line(new string('-', 40));
            // An empty list prints a placeholder line instead of the item rows.
            if (items.Count == 0) p.Line("Brak pozycji do zwrotu");
            foreach (var item in items)
            {
                // Each item takes two rows: its code, then right-aligned quantity, price and value
                // in pl-PL format.
                p.Line(Or(item?.Code, "-")).Columns("", $"{(item?.Quantity ?? 0m).ToString("N2", Pl)} x{(item?.Price ?? 0m).ToString("N2", Pl)} {(item?.Value ?? 0m).ToString("N2", Pl)}");
            }
            p.Line(new string('-', 40)).Columns("Suma PLN:", total)
                .Line("Rozliczenie zwrotu").Columns(model.ReturnMethod == ReturnPrintModel.ReturnPaymentMethod.Card ? "KARTA" : "GOTÓWKA", total + " PLN")
                .Line(new string('-', 40))
                .Line("Podpis klienta:").Line("").Line(new string('.', 40))
                .Line("Podpis sprzedawcy:").Line("").Line(new string('.', 40));
        });

        public IFiscalizationResult PrintTerminalPaymentClient(TerminalPaymentDetails model) => PrintTerminalPayment(model, false, false);

        public IFiscalizationResult PrintTerminalPaymentSeller(TerminalPaymentDetails model, bool printSecondPayment = false)
        {
            // For non-Payten terminals a second seller copy is printed only for a failed signature
            // transaction. Otherwise a result with no response and no error is returned and
            // nothing is sent.
            if (model.TerminalType != TerminalType.Payten && printSecondPayment
                && (model.TransactionResult != TransactionResult.Failed || model.AuthorizationMethod != AuthorizationMethod.Signature))
            {
                return new Models.FiscalizationResult(null, null);
            }
            return PrintTerminalPayment(model, true, printSecondPayment);
        }

        public IFiscalizationResult PrintTerminalReturnClientConfirmation(TerminalReturnPrintModel model) => throw new NotSupportedException();

        public IFiscalizationResult PrintTerminalReturnSellerConfirmation(TerminalReturnPrintModel model) => throw new NotSupportedException();

        public IFiscalizationResult TerminalDailyReport(TerminalDailyRaportData terminalDailyRaportData) => Print(p =>
        {
            p.Line("ZAMKNIĘCIE DNIA", true, true);
            // Ten rows in a fixed order; index 6 is the total and index 7 starts the
            // pre-authorization group.
            var rows = new (string Text, int Quantity, decimal Value)[]
            {
                (terminalDailyRaportData.SalesText, terminalDailyRaportData.SalesQuantity, terminalDailyRaportData.SalesValue), (terminalDailyRaportData.SalesVoidsText, terminalDailyRaportData.SalesVoidsQuantity, terminalDailyRaportData.SalesVoidsValue),
                (terminalDailyRaportData.RefundsText, terminalDailyRaportData.RefundsQuantity, terminalDailyRaportData.RefundsValue), (terminalDailyRaportData.RefundsVoidsText, terminalDailyRaportData.RefundsVoidsQuantity, terminalDailyRaportData.RefundsVoidsValue),
                (terminalDailyRaportData.CompletionsText, terminalDailyRaportData.CompletionsQuantity, terminalDailyRaportData.CompletionsValue), (terminalDailyRaportData.CompletionsVoidsText, terminalDailyRaportData.CompletionsVoidsQuantity, terminalDailyRaportData.CompletionsVoidsValue),
                (terminalDailyRaportData.TotalText, terminalDailyRaportData.TotalQuantity, terminalDailyRaportData.TotalValue),
                (terminalDailyRaportData.PreAuthText, terminalDailyRaportData.PreAuthQuantity, terminalDailyRaportData.PreAuthValue), (terminalDailyRaportData.IncPreAuthText, terminalDailyRaportData.IncPreAuthQuantity, terminalDailyRaportData.IncPreAuthValue), (terminalDailyRaportData.PreAuthVoidText, terminalDailyRaportData.PreAuthVoidQuantity, terminalDailyRaportData.PreAuthVoidValue),
            };
            // When every quantity is 0, a short no-transactions body replaces the table.
            if (rows.All(x => x.Quantity == 0))
            {
                p.Line("").Line("Brak Transakcji do Rozliczenia", center: true).Line("Terminal Gotowy do Pracy", center: true);
            }
            else
            {
                p.Line($"OD RACH NR: {terminalDailyRaportData.NumberOfFirstTransaction} DO RACH NR: {terminalDailyRaportData.NumberOfLastTransaction}", center: true)
                    .Line("WYSYŁKA OK", true, true).Line("").Line(terminalDailyRaportData.SummaryText, true).Line("")
                    .Columns("", "ILOŚĆ", "KWOTA");
                for (int i = 0; i < rows.Length; i++)
                {
                    // A blank line is inserted before the total row and before the
                    // pre-authorization rows.
                    if (i == 6 || i == 7) p.Line("");
                    p.Columns(rows[i].Text, rows[i].Quantity.ToString(), rows[i].Value.ToString("N2", Pl) + " PLN");
                }
                p.Line("").Line("WYSYŁKA OK", true, true);
            }
            p.Line("").Line("SALDA UZGODNIONE", center: true).Line("PROSIMY ZACHOWAĆ WYDRUK", center: true);
        });

        private IFiscalizationResult PrintTerminalPayment(TerminalPaymentDetails model, bool seller, bool printSecondPayment) => Print(p =>
        {
            var payten = model.TerminalType == TerminalType.Payten;
            var accepted = model.TransactionResult == TransactionResult.Success;
            var chargeText = model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek";
            // Shared tail for signed copies: two blank lines, a dotted line and the caption.
            void SignatureLines() => p.Line("").Line("").Line(new string('.', 40), center: true).Line("Podpis posiadacza karty", center: true);

            p.Line("POS ID: " + model.TerminalId);
            if (payten && !string.IsNullOrEmpty(model.PTID)) p.Line("PTID: " + model.PTID);
            if (!string.IsNullOrEmpty(model.Mid)) p.Line("MID: " + model.Mid);
            // Without a BLIK code the card number and expiry are printed. With one, the masked
            // number is printed only for a non-refund.
            if (string.IsNullOrEmpty(model.BlikEnteredCode)) p.Columns(model.MaskedCardNumber ?? "", $"Ważna do: {model.CardExpiryDate?.Month:00}/{model.CardExpiryDate?.Year % 100:00}");
            else if (!string.IsNullOrWhiteSpace(model.MaskedCardNumber) && !model.IsRefund) p.Line(model.MaskedCardNumber);
            if (model.CardReaderType == CardReaderType.Contactless || model.CardReaderType == CardReaderType.Fallback) p.Line("AID: " + model.EmvApplicationId);
            if (payten && !string.IsNullOrEmpty(model.PanSeq)) p.Line("PAN seq: " + model.PanSeq);
            if (payten && !string.IsNullOrEmpty(model.PreferredName)) p.Line("Pref. nazwa: " + model.PreferredName);
            // For a card the reader type is printed as its char value in parentheses; otherwise
            // the BLIK code is printed.
            p.Line(model.CardBrandName + " " + (string.IsNullOrEmpty(model.BlikEnteredCode) ? $"({(char)model.CardReaderType})" : model.BlikEnteredCode));
            if (payten && !string.IsNullOrEmpty(model.CardReaderTypeString)) p.Line("Tryb wprowadzania: " + model.CardReaderTypeString);
            p.Line(model.IsRefund ? "ZWROT" : "SPRZEDAŻ", true, true);
            if (payten && !string.IsNullOrEmpty(model.CurrencyRateString)) p.Columns("Kurs:", model.CurrencyRateString);
            // ValuePLN is in minor units, so 1234 prints as "12,34".
            p.Columns("Kwota:", (model.ValuePLN / 100m).ToString("N2", Pl) + " " + model.TransactionCurrency);
            if (!seller) p.Line("RACHUNEK DLA KLIENTA", center: true);

            // The chain picks one verification block: accepted by PIN, accepted without signature,
            // accepted with signature, declined but signed with an authorization code, or any
            // other decline.
            if (accepted && model.AuthorizationMethod == AuthorizationMethod.PIN)
            {
                // A 9-character BLIK code prints the password confirmation instead of the PIN
                // confirmation.
                p.Line(model.BlikEnteredCode?.Length == 9 ? "HASŁO PRAWIDŁOWE" : "ZWERYFIKOWANO KOD PIN", true, true);
            }
            else if (accepted && model.AuthorizationMethod == AuthorizationMethod.NoSignature)
            {
                p.Line("PODPIS NIEWYMAGANY", center: true);
                if (seller && !model.IsRefund) p.Line("PROSZĘ OBCIĄŻYĆ MÓJ RACHUNEK", center: true);
                else if (seller && string.IsNullOrEmpty(model.BlikReferenceCode)) p.Line("PROSZĘ UZNAĆ MÓJ RACHUNEK", center: true);
            }
            else if (accepted && model.AuthorizationMethod == AuthorizationMethod.Signature)
            {
                if (!seller && payten) p.Line("Zweryfikowano", center: true);
                else
                {
                    if (seller) p.Line(chargeText, center: true);
                    SignatureLines();
                }
            }
            else if (!accepted && model.AuthorizationMethod == AuthorizationMethod.Signature && !string.IsNullOrEmpty(model.AuthorizationCode)
                && (seller || model.CardReaderType == CardReaderType.Contact))
            {
                // On a declined signed transaction, the seller's first copy gets the charge text
                // and signature lines. The second copy and the client copy say the transaction was
                // voided.
                if (seller && !printSecondPayment) { p.Line(chargeText, center: true); SignatureLines(); }
                else
                {
                    if (seller && !model.IsRefund) p.Line(chargeText, center: true);
                    p.Line("Transakcja unieważniona", center: true);
                }
            }
            else if (!accepted)
            {
                p.Line("ODMOWA", true, true);
            }

            p.Line("");
            // The authorization code is printed except for a failed contactless transaction.
            if (!string.IsNullOrEmpty(model.AuthorizationCode) && (model.TransactionResult != TransactionResult.Failed || model.CardReaderType != CardReaderType.Contactless))
                p.Line($"KOD AUTORYZACYJNY: ({model.PrintingIndicator}) {model.AuthorizationCode}");
            if (!string.IsNullOrEmpty(model.BlikReferenceCode))
            {
                p.Line("KOD REFERENCYJNY: " + model.BlikReferenceCode);
                if (model.TerminalType == TerminalType.Ingenico && !model.IsRefund) p.Line("Operator: " + model.OperatorName);
                else if (payten && !string.IsNullOrEmpty(model.AuthorizationMessageNumber)) p.Line("Tender: " + model.AuthorizationMessageNumber);
                if (payten && !string.IsNullOrEmpty(model.TransactionReferenceNumber)) p.Line("Nr ref. transakcji: " + model.TransactionReferenceNumber);
            }
            // Accepted sales print ARQC for contactless with a cryptogram. Otherwise they print
            // the TC counter for a non-contact, non-BLIK card with a positive counter. A failed or
            // refunded contactless or fallback transaction prints AAC instead.
            if (accepted && !model.IsRefund)
            {
                if (model.CardReaderType == CardReaderType.Contactless && !string.IsNullOrEmpty(model.EmvTransactionCryptogram)) p.Line("ARQC: " + model.EmvTransactionCryptogram);
                else if (model.CardReaderType != CardReaderType.Contact && model.CardBrandName?.ToLower().Contains("blik") != true && model.EmvCardTransactionCounter > 0) p.Line($"TC: {model.EmvCardTransactionCounter}");
            }
            else if ((model.TransactionResult == TransactionResult.Failed || model.IsRefund)
                && (model.CardReaderType == CardReaderType.Contactless || model.CardReaderType == CardReaderType.Fallback) && !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
            {
                p.Line("AAC: " + model.EmvTransactionCryptogram);
            }

            p.Line("").Columns($"DATA: {model.TransactionDate.ToShortDateString()}", $"GODZINA: {model.TransactionTime}")
                .Line("DZIĘKUJEMY ZA UŻYCIE KARTY", center: true).Line("PROSIMY ZACHOWAĆ RACHUNEK", center: true);
        });

        #region Protokół

        /// <summary>Wydruk niefiskalny: otwarcie, linie (tekst, pogrubienie, wyśrodkowanie), zamknięcie.</summary>
        private IFiscalizationResult Print(Action<Printout> build) => Guard(() =>
        {
            // The whole printout is built before begin is sent, so an exception inside build sends
            // nothing.
            var printout = new Printout();
            build(printout);
            Command(StxCommand.NonFiscalBegin);
            try
            {
                printout.Lines.ForEach(x => Command(StxCommand.NonFiscalLine, x.Text, x.Bold, x.Center));
            }
            catch
            {
                // If a line fails, end is still attempted to close the form and its own error is
                // swallowed. The original exception is then rethrown so Guard reports the line's
                // error.
                try { Command(StxCommand.NonFiscalEnd); } catch (Exception) { }
                throw;
            }
            // The reply to end becomes the result value.
            return Command(StxCommand.NonFiscalEnd);
        });

        private void SendLine(ReceiptLine line)
        {
            var discount = line.DiscountMarkup;
            // The value is rounded half away from zero, so 0.5 × 1.01 = 0.505 becomes 0.51. Field
            // F is true only when Storno is set. Field G is true for a markup and false for a
            // discount, and is left out when there is none.
            Command(StxCommand.ReceiptLine, line.ProductName, line.ProductQuantity, line.VatRate.ToString(), line.PriceGross, Math.Round(line.PriceGross * line.ProductQuantity, 2, MidpointRounding.AwayFromZero),
                line.Storno.HasValue ? true : null, discount == null ? null : discount.Type == DiscountType.Markup, discount?.PercentAmount, discount?.ValueAmount, line.UnitOfMeasure, line.ProductDescription);
        }

        /// <summary>
        /// The receipt number is parsed from the counter query's data; the identification number is
        /// the cached one.
        /// </summary>
        private CountersStatus Counters() => new() { LastReceiptNumber = int.Parse(Query(StxCommand.LastReceiptNumber)), IdentificationNumber = uniqueNumber };

        /// <summary>Pola rozkazu: litera kolejnego pola i wartość, rozdzielone RS; null pomija pole.</summary>
        private byte[] Fields(object[] values)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < values.Length; i++)
            {
                // A null skips its field, but the letter still follows the position, so ["Mleko",
                // null, "A"] gives "AMleko", RS, "CA".
                if (values[i] == null) continue;
                // RS goes only between fields, never before the first one.
                if (bytes.Count > 0) bytes.Add(ConstFlags.RS);
                bytes.Add((byte)('A' + i));
                // Decimals go through DecimalToBytes, which the receipt test expects as "2,00";
                // bools become "1" or "0". Anything else is its ToString text in the configured
                // page coding.
                bytes.AddRange(values[i] switch
                {
                    decimal value => encoding.DecimalToBytes(value),
                    bool flag => encoding.GetBytes(flag ? "1" : "0"),
                    var value => encoding.GetBytes(value.ToString()),
                });
            }
            return bytes.ToArray();
        }

        private string Send(StxCommand command, params object[] fields)
        {
            // PrepareMessage adds the framing and checksum. The reply is stored before any check
            // so Guard can report it.
            lastResponse = communication.SendData(encoding.PrepareMessage((int)command, Fields(fields)));
            if (string.IsNullOrEmpty(lastResponse))
            {
                // A null or empty reply becomes a NoResponse exception, which Guard handles like
                // any printer error.
                throw new ElzabResponseException((int)ElzabError.NoResponse, ElzabError.NoResponse.GetDescription());
            }
            return lastResponse;
        }

        /// <summary>Rozkaz bez danych w odpowiedzi.</summary>
        private string Command(StxCommand command, params object[] fields) => parser.ParseOpenCloseResponse(Send(command, fields));

        /// <summary>Rozkaz zwracający dane (pole po GS); odpowiedź bez danych niesie kod błędu.</summary>
        private string Query(StxCommand command, params object[] fields)
        {
            var response = Send(command, fields);
            // Returns the data after GS when there is any. Otherwise the reply goes through
            // ParseOpenCloseResponse so its error code is checked as for a plain command.
            return parser.ParseResponse(response) ?? parser.ParseOpenCloseResponse(response);
        }

        /// <summary>
        /// On success the result pairs lastResponse with the value and carries no error.
        /// </summary>
        private FiscalizationResult<T> Guard<T>(Func<T> action, bool cancelOnError = false)
        {
            try
            {
                var result = action();
                return new FiscalizationResult<T>(lastResponse, result, null);
            }
            catch (Exception ex) when (ex is ElzabResponseException or UnknownResponseFrameException)
            {
                // Saved before the cancel, because CancelTransaction's own Send overwrites
                // lastResponse; the result therefore shows the failing reply.
                var response = lastResponse;
                if (cancelOnError)
                {
                    // CancelTransaction runs through its own Guard without cancelOnError, so it
                    // never triggers a further cancel.
                    CancelTransaction();
                }
                if (throwOnPrinterError)
                {
                    // The rethrow happens only after the cancel has been sent.
                    throw;
                }
                // UnknownResponseFrameException maps to the UnknownFrame code. Exception types
                // other than the two filtered ones are not caught here.
                var code = ex is ElzabResponseException error ? error.ErrorCode : (int)ElzabError.UnknownFrame;
                return new FiscalizationResult<T>(response, default, new FiscalizationError(code));
            }
        }

        /// <summary>
        /// Collects lines in order; Line and Columns return the same instance so calls can be
        /// chained.
        /// </summary>
        private sealed class Printout
        {
            public List<(string Text, bool Bold, bool Center)> Lines { get; } = new();

            public Printout Line(string text, bool bold = false, bool center = false)
            {
                // A null text is stored as an empty line.
                Lines.Add((text ?? string.Empty, bold, center));
                return this;
            }

            /// <summary>Linia z kolumnami: lewa, (środkowa), prawa, szerokość 40 znaków.</summary>
            public Printout Columns(string left, string center, string right = null)
            {
                // With two arguments the second becomes the right column and the middle is empty.
                if (right == null) (center, right) = (string.Empty, center);
                left ??= string.Empty;
                right ??= string.Empty;
                // For "Kwota:" and "PLN 10": (40 - 6 - 6 + 0) / 2 = 14 spaces in the middle,
                // widened below to 28, for 40 characters in total.
                var middle = center.PadLeft((40 - left.Length - right.Length + center.Length) / 2);
                // For "", "ILOŚĆ" and "KWOTA": the middle is padded left to 20 so the text ends at
                // column 20, then right to 35, and 35 + 5 = 40.
                return Line(left + middle.PadRight(Math.Max(middle.Length, 40 - left.Length - right.Length)) + right);
            }
        }

        #endregion

        public void Dispose()
        {
            // The flag makes repeat calls dispose the communication service only once.
            if (!disposed)
            {
                communication?.Dispose();
                disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
