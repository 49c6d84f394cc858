/*
 * Sends commands to a fiscal device and reads its replies. Each operation builds a parameter
 * string, a command code and CR-separated text, has EncodingService encode and frame it, sends it
 * through Send to the injected communication service, and parses the reply with regular
 * expressions. SendAndCheckState is the common path. It succeeds only when the reply carries code
 * 0 and echoes the command that was sent. Receipts, invoices, card confirmations and non-fiscal
 * printouts are sent in order as a header, their lines and then a closing command, and receipts
 * and invoices call CancelTransaction when a header, line or closing step fails. The constructor
 * reads the device's unique number once, GetPTU caches the VAT table on first use, and status
 * queries go through GetExtendedStatus, which sends one control byte instead of a framed command.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.NovitusOnline.Extensions;
using zaltelin.Fiscalization.NovitusOnline.Interface;
using zaltelin.Fiscalization.NovitusOnline.Models;
using zaltelin.Fiscalization.NovitusOnline.Services;
using zaltelin.Fiscalization.NovitusOnline.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace zaltelin.Fiscalization.NovitusOnline
{
    /// <summary>
    /// The commands for one document are spread over many calls to Send, so the device keeps the
    /// document's state between those calls.
    /// </summary>
    public class FiscalizationService : IFiscalizationService, IDisposable
    {
        /// <summary>
        /// Printed one entry per footer line on split-payment receipts, after the closing "$y"
        /// command. Each entry is sent as its own "$z" command at line
        /// AdditionalReceiptFooterDescriptionLine.
        /// </summary>
        private static readonly string[] SplitPaymentReceiptFooterLines = new[]
        {
            "Mechanizm podzielonej",
            "płatności"
        };

        /// <summary>
        /// Single-line form of the same text, added by BuildInvoiceAdditionalInfo to the invoice's
        /// additional-info block, where lines are joined with \n.
        /// </summary>
        private const string SplitPaymentMessage = "Mechanizm podzielonej płatności";

        /// <summary>
        /// Numer wiersza opisu dodatkowego stopki paragonu.
        /// </summary>
        private const int AdditionalReceiptFooterDescriptionLine = 33;

        ///<inheritdoc/>
        public bool IsConnected => comunicationService.IsConnected;

        /// <summary>
        /// Read once in the constructor from group 25 of the device information reply. It stays
        /// null if that query fails and is copied into every CountersStatus returned by
        /// PrintReceipt and PrintInvoice.
        /// </summary>
        private readonly string uniqueNumber;
        /// <summary>
        /// Disposed together with this instance in Dispose(bool).
        /// </summary>
        private readonly INovitusCommunicationsService comunicationService;
        /// <summary>
        /// Built from the PageCoding passed to the constructor; it turns command text into bytes
        /// and frames them, with or without a checksum.
        /// </summary>
        private readonly EncodingService encodingService;

        /// <summary>
        /// Lazy cache for GetPTU, filled on the first lookup; it is null until then and stays null
        /// while the device query keeps failing.
        /// </summary>
        private Dictionary<PTU, VatRate> vatRates;

        /// <summary>
        /// Constructing an instance already talks to the device: one command is sent and then the
        /// unique number is requested.
        /// </summary>
        public FiscalizationService(INovitusCommunicationsService comunicationService, PageCoding pageCoding)
        {
            this.comunicationService = comunicationService;
            this.encodingService = new EncodingService(pageCoding);

            // The "3#e" command goes out first, with a checksum, and its reply is not inspected;
            // only after it is the unique number requested.
            var response = this.Send(this.encodingService.PrepareMessage(this.encodingService.GetBytes("3#e"), true));
            var uniqueNumberResult = this.GetUniqueNumber();
            // On failure uniqueNumber keeps its default null and no exception is thrown, so
            // construction completes even when the device gives no usable answer.
            if (((IFiscalizationResult)uniqueNumberResult).Succeded)
            {
                this.uniqueNumber = uniqueNumberResult.Result;
            }
        }

        ///<inheritdoc/>
        public IFiscalizationResult CancelTransaction()
        {
            // Sends parameter "0" with command "$e" and no text. PrintReceipt and PrintInvoice
            // call this to abandon a half-built document after a failed step, and they ignore its
            // outcome.
            var result = this.SendAndCheckState(parameters: "0", command: "$e", texts: string.Empty);

            if (result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage);
            }

            // The failure result keeps the raw reply and wraps the device error code, so callers
            // can inspect both.
            return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
        }

        ///<inheritdoc/>
        public IFiscalizationResult CashStateReport()
        {
            // Sends parameter "23" and command "#k", followed by three empty CR-terminated text
            // fields.
            var result = this.SendAndCheckState(parameters: "23", command: "#k", texts: "\r\r\r");

            if (result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage);
            }

            return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
        }

        ///<inheritdoc/>
        public IFiscalizationResult DailyReport(DateTime date)
        {
            // The fields are "1", the two-digit year, the month and the day, separated by ';'.
            // Example: 2024-03-05 gives "1;24;3;5". TrimStart('0') changes nothing for int month
            // and day strings, and the year keeps its leading zero, so 2005 gives "05".
            string textsData = "1;" + date.Year.ToString().Substring(2) + ";" + date.Month.ToString().TrimStart('0') + ";" + date.Day.ToString().TrimStart('0');
            var result = this.SendAndCheckState(parameters: textsData, command: "#r", texts: "\r\r");
            if (result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage);
            }

            return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
        }

        ///<inheritdoc/>
        public IFiscalizationResult DiscountTypeSet(CalculatingDiscountType type)
        {
            // Throws for every input; this device offers no discount-type setting through this
            // service.
            throw new NotSupportedException();
        }

        ///<inheritdoc/>
        public IFiscalizationResult<CalculatingDiscountType?> GetDiscountType()
        {
            throw new NotSupportedException();
        }

        ///<inheritdoc/>
        public IFiscalizationResult<bool?> GetFiscalizationStatus()
        {
            throw new NotSupportedException();
        }

        ///<inheritdoc/>
        public IFiscalizationResult<int> GetLastReciptNumber()
        {
            // The counter is read from the extended status instead of a dedicated command, and the
            // result carries no raw reply.
            var response = this.GetExtendedStatus();
            return new FiscalizationResult<int>(null, response.LastPrintNumber);
        }

        ///<inheritdoc/>
        public IFiscalizationResult<DeviceMainStatus> GetMainStatus()
        {
            var current = this.GetExtendedStatus();
            if (current is null)
            {
                // A missing or unparseable status reply becomes an error result with the fixed
                // code 9999 and no raw message.
                return new FiscalizationResult<DeviceMainStatus>(null, null, new FiscalizationError(9999));
            }

            // PaperRunningOut copies PaperOut directly, and the queue counts as empty whenever
            // command processing is not disabled.
            var status = new DeviceMainStatus { PaperRunningOut = current.PaperOut, CommandQueueEmpty = !current.ProcessingCommandsDisabled };

            // The order of the checks decides the outcome when several flags are set. Menu mode
            // wins over a mechanism error or an open cover, and those win over waiting for the
            // user. Only when none of them is set is the device reported ready.
            if (current.PrinterInMenu)
            {
                status.DeviceStatus = DeviceStatus.PrinterInMenuMode;
            }
            else if (current.PrintingMechanismError || current.PrinterCoverOpen)
            {
                status.DeviceStatus = DeviceStatus.Error;
            }
            else if (current.AwaitingUserInteraction)
            {
                status.DeviceStatus = DeviceStatus.WaitingForUser;
            }
            else
            {
                status.DeviceStatus = DeviceStatus.ReadyForFiscalOperations;
            }

            return new FiscalizationResult<DeviceMainStatus>(null, status);
        }

        ///<inheritdoc/>
        public IFiscalizationResult<MechanismStatus?> GetMechanismStatus()
        {
            var current = this.GetExtendedStatus();
            var status = MechanismStatus.Ok;

            // The same priority rule applies here: out of paper hides a mechanism error, which
            // hides an open cover. With no flag set the result stays Ok.
            if (current.PaperOut)
                status = MechanismStatus.PaperOut;
            else if (current.PrintingMechanismError)
                status = MechanismStatus.PrintingMechanismError;
            else if (current.PrinterCoverOpen)
                status = MechanismStatus.PrinterCoverOpen;

            return new FiscalizationResult<MechanismStatus?>(null, status);
        }

        ///<inheritdoc/>
        public IFiscalizationResult<Dictionary<PTU, VatRate>> GetVatRatesList()
        {
            // This is the same "22#s" query as GetUniqueNumber. Both parse the reply with
            // ConstRegex.CashRegisterInformation; this method reads groups 9 to 15.
            byte[] rawMessage = this.encodingService.PrepareMessage(this.encodingService.GetBytes("22#s"), true);
            string response = this.Send(rawMessage);

            if (string.IsNullOrEmpty(response))
            {
                // No reply gives a result built without arguments. GetPTU reads its Result, so an
                // empty reply leaves that cache null.
                return new FiscalizationResult<Dictionary<PTU, VatRate>>();
            }

            // TrimStart and TrimEnd remove every leading ESC or 'P' character and every trailing
            // ESC or backslash, not just one pair, which strips the reply's framing before the
            // regex runs.
            response = response.TrimStart('\x1b', 'P');
            response = response.TrimEnd('\x1b', '\\');


            Match match = ConstRegex.CashRegisterInformation.Match(response);
            // No match, or fewer than 26 groups, returns the stripped reply with no rates.
            if (!match.Success || match.Groups.Count < 26)
            {
                return new FiscalizationResult<Dictionary<PTU, VatRate>>(response);
            }

            // Rates are parsed with en-US culture, so a dot is the decimal separator whatever the
            // machine culture is. For example "23.00" becomes 23.00, which getVatRate turns into a
            // VatRate of 23. Groups 9 to 15 map in order to PTU letters A to G.
            var vatRates = new Dictionary<PTU, VatRate>(7)
            {
                { PTU.A, getVatRate(Convert.ToDecimal(match.Groups[9].Value, CultureInfo.GetCultureInfo("en-US")))},
                { PTU.B, getVatRate(Convert.ToDecimal(match.Groups[10].Value, CultureInfo.GetCultureInfo("en-US")))},
                { PTU.C, getVatRate(Convert.ToDecimal(match.Groups[11].Value, CultureInfo.GetCultureInfo("en-US")))},
                { PTU.D, getVatRate(Convert.ToDecimal(match.Groups[12].Value, CultureInfo.GetCultureInfo("en-US")))},
                { PTU.E, getVatRate(Convert.ToDecimal(match.Groups[13].Value, CultureInfo.GetCultureInfo("en-US")))},
                { PTU.F, getVatRate(Convert.ToDecimal(match.Groups[14].Value, CultureInfo.GetCultureInfo("en-US")))},
                { PTU.G, getVatRate(Convert.ToDecimal(match.Groups[15].Value, CultureInfo.GetCultureInfo("en-US")))},
            };

            return new FiscalizationResult<Dictionary<PTU, VatRate>>(response, vatRates);

            // Two reserved values replace numeric rates: 100 maps to VatRate.ZW and 101 to
            // VatRate.NotUsed. Any other value becomes a plain rate, so 8 becomes new VatRate(8).
            VatRate getVatRate(decimal value)
            {
                var vatValue = value;
                if (vatValue == 100)
                {
                    return VatRate.ZW;
                }
                else if (vatValue == 101)
                {
                    return VatRate.NotUsed;
                }

                return new VatRate(vatValue);
            }
        }

        ///<inheritdoc/>
        public IFiscalizationResult<string> GetUniqueNumber()
        {
            byte[] rawMessage = this.encodingService.PrepareMessage(this.encodingService.GetBytes("22#s"), true);
            string response = this.Send(rawMessage);

            if (string.IsNullOrEmpty(response))
            {
                // An empty reply and a non-matching reply both give a result without a value, and
                // the constructor then leaves uniqueNumber null.
                return new FiscalizationResult<string>(null);
            }

            response = response.TrimStart('\x1b', 'P');
            response = response.TrimEnd('\x1b', '\\');


            Match match = ConstRegex.CashRegisterInformation.Match(response);
            if (!match.Success || match.Groups.Count < 26)
            {
                return new FiscalizationResult<string>(response);
            }

            // Group 25 holds the identifier; the check above guarantees that the group exists.
            return new FiscalizationResult<string>(response, match.Groups[25].Value);
        }

        ///<inheritdoc/>
        public IFiscalizationResult MonthlyReport(YearMonth date, bool isNotFiscal = false)
        {
            // The range runs from the first of the month to the day before the next month's first
            // day, so DateTime supplies month lengths and leap years.
            DateTime startDate = new DateTime(date.Year, date.Month, 1);
            DateTime endTime;

            // December needs its own branch because date.Month + 1 would be 13. Example: 2023-12
            // ends on 2023-12-31, which is 2024-01-01 minus one day.
            if (date.Month == 12)
            {
                endTime = new DateTime(date.Year + 1, 1, 1).AddDays(-1);
            }
            else
            {
                endTime = new DateTime(date.Year, date.Month + 1, 1).AddDays(-1);
            }

            // The fields are start year, month and day, then end year, month and day, then a mode.
            // Example: February 2024 gives "24;2;1;24;2;29;6". Unlike DailyReport, the two-digit
            // year is trimmed here, so 2007 becomes "7".
            var textsData = startDate.Year.ToString().Substring(2).TrimStart('0') + ";" + startDate.Month.ToString().TrimStart('0') + ";" + startDate.Day.ToString().TrimStart('0') + ";";
            textsData += endTime.Year.ToString().Substring(2).TrimStart('0') + ";" + endTime.Month.ToString().TrimStart('0') + ";" + endTime.Day.ToString().TrimStart('0') + ";";
            // The final field is 7 when isNotFiscal is set and 6 otherwise.
            textsData += $"{(isNotFiscal ? 7 : 6)}";

            var result = this.SendAndCheckState(parameters: textsData, command: "#o", texts: "\r\r");
            if (result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage);
            }

            return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
        }

        ///<inheritdoc/>
        public IFiscalizationResult OpenDrawer()
        {
            // Sent with addChecksum false, so PrepareMessage frames this command without a
            // checksum.
            var result = this.SendAndCheckState(parameters: "1", command: "$d", texts: string.Empty, false);

            if (result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage);
            }

            return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
        }

        ///<inheritdoc/>
        public IFiscalizationResult PrintCardConfirmation(CardConfirmation model)
        {
            // The confirmation type picks the third field of the opening command: 0 for a payment
            // and 3 for any other type.
            var file = model.Type == ConfirmationType.Payment ? 0 : 3;

            // The card confirmation is a chain of "$w" commands: an opening "0;108;..." command,
            // one "108;N;..." command with that line's text for each line, and a closing
            // "1;108;0;0". The method returns at the first failure, and the later lines and the
            // closing command are then not sent.
            var result = this.SendAndCheckState(parameters: $"0;108;{file};0;0;0", command: "$w", string.Empty);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState("108;1;0;0;0;0;0", "$w", model.CashRegisterNumber + "\r" + model.CashierNumber + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState("108;2;0;0;0;0;0", "$w", model.TransactionNumber + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState("108;4;0;0;0;0;0", "$w", model.TID + "\r" + model.MID + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState("108;7;0;0;0;0;0", "$w", model.CardName + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            // The expiry date prints as a two-digit month and a two-digit year; for example,
            // August 2027 gives "08" and "27".
            var month = model.CardExpirationDate.Month.ToString("00");
            var year = model.CardExpirationDate.Year.ToString("0000").Substring(2);
            result = this.SendAndCheckState("108;8;0;0;0;0;0", "$w", model.CardNumber + "\r" + month + "\r" + year + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            // The amount goes through the ToDecimalString extension, the same formatter used for
            // receipt and invoice amounts.
            result = this.SendAndCheckState("108;10;1;0;0;0;0", "$w", model.PaymentAmount.ToDecimalString() + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            if (model.Type == ConfirmationType.Payment)
            {
                result = this.SendAndCheckState(parameters: "108;17;0;0;0;0;0", "$w", string.Empty);
                if (!result.IsSuccess)
                {
                    return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
                }

                result = this.SendAndCheckState(parameters: "108;23;1;0;0;0;0", "$w", string.Empty);
                if (!result.IsSuccess)
                {
                    return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
                }
            }
            else
            {
                result = this.SendAndCheckState(parameters: "108;20;1;1;0;0;0", "$w", string.Empty);
                if (!result.IsSuccess)
                {
                    return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
                }
            }

            result = this.SendAndCheckState(parameters: "108;29;0;0;0;0;0", "$w", model.AuhtorizationCode + "\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState(parameters: "108;38;0;0;0;0;0", "$w", string.Empty);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState(parameters: "1;108;0;0", "$w", string.Empty);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            return new FiscalizationResult(result.RawMessage);
        }

        ///<inheritdoc/>
        public IFiscalizationResult PrintTerminalReturnClientConfirmation(TerminalReturnPrintModel model)
        {
            throw new NotSupportedException();
        }

        ///<inheritdoc/>
        public IFiscalizationResult PrintTerminalReturnSellerConfirmation(TerminalReturnPrintModel model)
        {
            throw new NotSupportedException();
        }

        ///<inheritdoc/>
        public IFiscalizationResult<CountersStatus> PrintInvoice(Invoice model, bool printKsefInfo = true)
        {
            // Validation runs before anything is sent, so these exceptions leave the device
            // untouched.
            if (model.Lines is null)
            {
                throw new ArgumentException("Wiersze są wymagane", nameof(model));
            }

            // At most 255 lines are accepted; the line count itself is sent in the header command.
            if (model.Lines.Count > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(model), "Liczba linii paragonu nie może być większa niż 256.");
            }

            // The payment forms "INNE" and "INNA" are rejected only when written exactly like
            // this; other spellings or casing pass.
            if (model.PaymentForm == "INNE" || model.PaymentForm == "INNA")
            {
                throw new ArgumentOutOfRangeException(nameof(Invoice.PaymentForm), "Nie można użyć formy płatności INNA lub INNE");
            }

            // The "$h" header carries the line count and AdditionalCopies among fixed fields. The
            // text gives the invoice number, the address (a placeholder when it is empty), the
            // identifier, the payment form ("gotówka" by default), the invoice number again and
            // the contractor name, each CR-terminated, with empty fields between them.
            var result = this.SendAndCheckState(parameters: $"{ model.Lines.Count };1;1;2;0;3;{model.AdditionalCopies};0;0;1;0", command: "$h", model.InvoiceNumber + "\r" + (string.IsNullOrEmpty(model.Contractor.Address) ? "==brak danych adresowych==\r" : model.Contractor.Address + "\r") + model.Contractor.Identifier.Value + "\r" + "\r" + (model.PaymentForm ?? "gotówka") + "\r" + "\r" + "\r" + model.InvoiceNumber + "\r" + model.Contractor.ContractorName + "\r");
            if (!result.IsSuccess)
            {
                return CancelAndReturn(result);
            }

            // The KSeF and split-payment block becomes one text field of the following "@c"
            // command and is capped at 512 characters.
            var additionalInfo = BuildInvoiceAdditionalInfo(
                model.KSeFNumber,
                model.KSeFIssueDate,
                printKsefInfo,
                model.SplitPayment);

            // The "@c" command repeats AdditionalCopies and the payment form, then puts the
            // additional info and the contractor name into later text fields.
            result = this.SendAndCheckState(
                parameters: $"{model.AdditionalCopies};2;2;0;0;0;0;0;0;0;0;0",
                command: "@c",
                texts: "\r" + (model.PaymentForm ?? "gotówka") + "\r\r\r\r\r" + additionalInfo + "\r" + model.Contractor.ContractorName + "\r");
            if (!result.IsSuccess)
            {
                return CancelAndReturn(result);
            }

            // Lines are numbered from 1 in list order, and a failed line cancels the whole
            // invoice.
            int number = 1;
            foreach (var line in model.Lines)
            {
                result = this.SendReceiptLine(number++, line);
                if (!result.IsSuccess)
                {
                    return CancelAndReturn(result);
                }
            }

            // CalculateValueToPay supplies the total that the closing command prints twice.
            var valueToPay = model.CalculateValueToPay();

            // In the closing "$e" command, the third field is the count of non-fiscal lines. The
            // text lists each of those lines CR-terminated, then the total twice, each followed by
            // '/'. A null list sends count 0 and no lines.
            result = this.SendAndCheckState(parameters: $"1;0;{model.NonfiscalDataList?.Count ?? 0};0;0;0;1;2;2;0;0;0;0;0;0", command: "$e", texts: "\r" + (model.NonfiscalDataList?.Aggregate("", (current, next) => current + next + "\r") ?? "") + "\r\r\r" + valueToPay.ToDecimalString() + "/" + valueToPay.ToDecimalString() + "/");
            // Unlike the earlier steps, a failure that reports error code 0 does not cancel; the
            // method then goes on to the status read and returns success.
            if (!result.IsSuccess && result.ErrorCode != 0)
            {
                return CancelAndReturn(result);
            }

            // The invoice number returned is LastPrintNumber from the extended status, while
            // PrintReceipt returns LastReceiptNumber; a null status gives 0.
            var status = this.GetExtendedStatus();
            return new FiscalizationResult<CountersStatus>(null, new CountersStatus { IdentificationNumber = this.uniqueNumber, LastReceiptNumber = status?.LastPrintNumber ?? 0 });

            // Calls CancelTransaction, ignores its result, and turns the failed step's status into
            // the error result the caller receives.
            FiscalizationResult<CountersStatus> CancelAndReturn(SendMessageStatus s)
            {
                this.CancelTransaction();
                return s.ToFiscalizationResult<CountersStatus>(null);
            }
        }


        ///<inheritdoc/>
        public IFiscalizationResult PrintReturnConfirmation(ReturnPrintModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Blank contractor fields become null and are skipped, and non-blank ones are trimmed.
            // A blank reason prints as "-".
            var contractorName = string.IsNullOrWhiteSpace(model.ContractorName) ? null : model.ContractorName.Trim();
            var contractorNip = string.IsNullOrWhiteSpace(model.ContractorNip) ? null : model.ContractorNip.Trim();
            var contractorAddress = string.IsNullOrWhiteSpace(model.ContractorAddress) ? null : model.ContractorAddress.Trim();
            var reason = string.IsNullOrWhiteSpace(model.ReturnReason) ? "-" : model.ReturnReason.Trim();
            // Only the Card return method prints "KARTA"; every other value prints "GOTÓWKA".
            var paymentMethod = model.ReturnMethod == ReturnPrintModel.ReturnPaymentMethod.Card ? "KARTA" : "GOTÓWKA";
            // A null item list behaves like an empty one. Null items inside the list count as 0 in
            // the total and print as "-" with zero amounts.
            var items = model.Items ?? new List<ReturnPrintModel.ReturnPrintItem>();
            var totalValue = items.Sum(x => x?.Value ?? 0m);
            // The contractor block and its trailing blank line print only when at least one of the
            // three fields is present.
            bool isHeaderPresent = !string.IsNullOrWhiteSpace(contractorName)
                                    || !string.IsNullOrWhiteSpace(contractorNip)
                                    || !string.IsNullOrWhiteSpace(contractorAddress);

            // Opens non-fiscal printout 200. Every line below uses print number 200, and
            // "1;200;0;0;0;0" at the end closes the printout.
            var openNonFiscal = this.SendAndCheckState("0;200;1;0;0;0", "$w", "");
            if (!openNonFiscal.IsSuccess)
            {
                return new FiscalizationResult(openNonFiscal.RawMessage,
                    new FiscalizationError(openNonFiscal.ErrorCode));
            }

            // From here on, each failed step returns its error at once, and the closing command at
            // the end is then not sent.
            var result = this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "ZWROT TOWARU");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // Line number 255 with no text prints an empty-text line, which this method uses as a
            // spacer throughout.
            result = this.PrintNonFiscalLine(200, 255, false, false, false);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            if (isHeaderPresent)
            {
                if (!string.IsNullOrWhiteSpace(contractorName))
                {
                    result = this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, contractorName);
                    if (!result.IsSuccess)
                    {
                        return new FiscalizationResult(result.RawMessage,
                            new FiscalizationError(result.ErrorCode));
                    }
                }

                if (!string.IsNullOrWhiteSpace(contractorAddress))
                {
                    result = this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, contractorAddress);
                    if (!result.IsSuccess)
                    {
                        return new FiscalizationResult(result.RawMessage,
                            new FiscalizationError(result.ErrorCode));
                    }
                }

                if (!string.IsNullOrWhiteSpace(contractorNip))
                {
                    result = this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, $"NIP: {contractorNip}");
                    if (!result.IsSuccess)
                    {
                        return new FiscalizationResult(result.RawMessage,
                            new FiscalizationError(result.ErrorCode));
                    }
                }

                result = this.PrintNonFiscalLine(200, 255, false, false, false);
                if (!result.IsSuccess)
                {
                    return new FiscalizationResult(result.RawMessage,
                        new FiscalizationError(result.ErrorCode));
                }
            }

            // Justified lines pad the space between label and value to 60 columns, as worked
            // through in PrintNonFiscalJustifiedLine.
            result = this.PrintNonFiscalJustifiedLine(200, 0, bold: false, left: "Nr fiskalny:", right: model.FiscalReceiptNumber, normalLineHeight: 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, bold: false, left: "Nr dokumentu:", right: model.ErpDocumentNumber, normalLineHeight: 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // The sale date comes from the model, while the return date below is the local current
            // date at print time.
            result = this.PrintNonFiscalJustifiedLine(200, 0, bold: false, left: "Data sprzedaży:", right: $"{model.SaleDate:yyyy-MM-dd}", normalLineHeight: 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, bold: false, left: "Data zwrotu:", right: DateTime.Now.ToString("yyyy-MM-dd"), normalLineHeight: 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // The label and the reason print on separate lines: the label on the left and the
            // reason pushed to the right edge.
            result = this.PrintNonFiscalJustifiedLine(200, 0, bold: false, left: "Powód zwrotu:", right: string.Empty, normalLineHeight: 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, bold: false, left: string.Empty, right: reason, normalLineHeight: 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(200, 255, false, false, false);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // The separator is line number 254, sent through PrintNonFiscalSeparator.
            result = this.PrintNonFiscalSeparator(200);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            if (items.Any())
            {
                foreach (var item in items)
                {
                    var code = string.IsNullOrWhiteSpace(item?.Code) ? "-" : item!.Code!.Trim();
                    // Amounts use pl-PL "N2" formatting, with a comma as the decimal separator and
                    // two decimals, so 2.5 prints as 2,50.
                    var quantity = (item?.Quantity ?? 0m).ToString("N2", CultureInfo.GetCultureInfo("pl-PL"));
                    var price = (item?.Price ?? 0m).ToString("N2", CultureInfo.GetCultureInfo("pl-PL"));
                    var value = (item?.Value ?? 0m).ToString("N2", CultureInfo.GetCultureInfo("pl-PL"));

                    result = this.PrintNonFiscalJustifiedLine(200, 0, false, left: code, right: string.Empty, normalLineHeight: 60);
                    if (!result.IsSuccess)
                    {
                        return new FiscalizationResult(result.RawMessage,
                            new FiscalizationError(result.ErrorCode));
                    }

                    // The second line of each item right-aligns "quantity xprice value", for
                    // example "2,00 x3,50 7,00".
                    result = this.PrintNonFiscalJustifiedLine(200, 0, false, left: string.Empty, right: $"{quantity} x{price} {value}", normalLineHeight: 60);
                    if (!result.IsSuccess)
                    {
                        return new FiscalizationResult(result.RawMessage,
                            new FiscalizationError(result.ErrorCode));
                    }
                }
            }
            else
            {
                // With no items, this single placeholder line replaces the item list.
                result = this.PrintNonFiscalJustifiedLine(200, 0, false, "Brak pozycji do zwrotu", string.Empty, 60);
                if (!result.IsSuccess)
                {
                    return new FiscalizationResult(result.RawMessage,
                        new FiscalizationError(result.ErrorCode));
                }
            }

            result = this.PrintNonFiscalSeparator(200);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(200, 255, false, false, false);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // The sum prints totalValue, which adds up item Value fields and is not recomputed
            // from quantity times price.
            result = this.PrintNonFiscalJustifiedLine(200, 0, false, "Suma PLN:", totalValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")), 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, false, "Rozliczenie zwrotu", "", 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // Prints the return method label on the left and the same total followed by " PLN" on
            // the right.
            result = this.PrintNonFiscalJustifiedLine(200, 0, false, paymentMethod, totalValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalSeparator(200);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, false, "Podpis klienta:", "", 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(200, 255, false, false, false);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // The dotted signature line carries its own trailing \r, and PrintNonFiscalLine adds
            // another one, so the field ends with two CRs.
            result = this.PrintNonFiscalLine(200, 0, false, false, false,
                ".......................................................................\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, false, "Podpis sprzedawcy:", "", 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(200, 255, false, false, false);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(200, 0, false, false, false,
                ".......................................................................\r");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            // Closes printout 200; only after this does the method return success, with no raw
            // message.
            result = this.SendAndCheckState("1;200;0;0;0;0", "$w", "");
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage,
                    new FiscalizationError(result.ErrorCode));
            }

            return new FiscalizationResult();
        }


        ///<inheritdoc/>
        public IFiscalizationResult PrintPayment(Payment model)
        {
            // Opens printout 200, prints a header, a separator, the document number, the amount
            // and the description, then closes it. Any failure returns at once.
            var result = this.SendAndCheckState(parameters: "0;200;1;0;0;0", command: "$w", string.Empty);

            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            // Only PaymentType.Payment prints the deposit header; every other type prints the
            // withdrawal header.
            var header = model.Type == Payment.PaymentType.Payment ? "POKWITOWANIE WPŁATY" : "POKWITOWANIE WYPŁATY";
            result = this.PrintNonFiscalLine(200, 0, true, true, false, header);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalSeparator(200);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(200, 0, true, true, false, model.Number);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            // The amount uses format "0.##" in the current culture with commas replaced by dots,
            // so 12.5 prints "PLN 12.5" and 12 prints "PLN 12". The line is bold, so
            // PrintNonFiscalJustifiedLine pads it to 30 columns.
            result = this.PrintNonFiscalJustifiedLine(200, 0, true, "Kwota:", "PLN " + model.PaymentValue.ToString("0.##").Replace(',', '.'), 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalJustifiedLine(200, 0, false, "Opis:", model.Description, 60);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            // The closing parameters here are "1;200;0;0", shorter than the "1;200;0;0;0;0" that
            // PrintReturnConfirmation sends.
            result = this.SendAndCheckState(parameters: "1;200;0;0", command: "$w", string.Empty);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            return new FiscalizationResult();
        }

        ///<inheritdoc/>
        public IFiscalizationResult PrintGiftCard(GiftCard model)
        {
            var result = this.SendAndCheckState(parameters: "0;180;0;0;0", command: "$w", string.Empty);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.PrintNonFiscalLine(180, 4, false, false, false, model.CardNumber);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            // The value uses the current culture's default ToString, not the pl-PL or dot formats
            // used elsewhere in this class.
            result = this.PrintNonFiscalLine(180, 17, false, false, false, model.Value.ToString());
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            result = this.SendAndCheckState(parameters: "1;180;0;0", command: "$w", string.Empty);
            if (!result.IsSuccess)
            {
                return new FiscalizationResult(result.RawMessage, new FiscalizationError(result.ErrorCode));
            }

            return new FiscalizationResult();
        }

        ///<inheritdoc/>
        public IFiscalizationResult PrintTerminalPaymentClient(TerminalPaymentDetails model)
        {
            // Every command result in this method is discarded, and it returns an empty result
            // whatever the device answers.
            this.SendAndCheckState("0;200;1;0;0;0", "$w", "");

            // The header is shared with the seller copy; PrintTerminalPaymentHeader sets the order
            // of its lines.
            this.PrintTerminalPaymentHeader(model);

            // RACHUNEK DLA KLIENTA
            this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "RACHUNEK DLA KLIENTA\r");

            if (model.TransactionResult == TransactionResult.Success)
            {
                if (model.AuthorizationMethod == AuthorizationMethod.PIN)
                {
                    // A 9-character BLIK entered code switches the PIN message to the
                    // password-accepted text.
                    if (!string.IsNullOrEmpty(model.BlikEnteredCode) && model.BlikEnteredCode.Length == 9)
                    {
                        this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "HASŁO PRAWIDŁOWE\r");
                    }
                    else
                    {
                        this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "ZWERYFIKOWANO KOD PIN\r");
                    }
                }
                else if (model.AuthorizationMethod == AuthorizationMethod.NoSignature)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PODPIS NIEWYMAGANY\r");
                }
                else if (model.AuthorizationMethod == AuthorizationMethod.Signature)
                {
                    // For Payten terminals, a signature transaction prints a short verification
                    // note instead of the spacers, dotted line and cardholder caption.
                    if (model.TerminalType == TerminalType.Payten)
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Zweryfikowano\r");
                    }
                    else
                    {
                        this.PrintNonFiscalLine(200, 255, false, false, false);
                        this.PrintNonFiscalLine(200, 255, false, false, false);
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "..........................................\r");
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Podpis posiadacza karty\r");
                    }
                }
            }
            else
            {
                // When the result is not success, a contact-card signature transaction that
                // already has an authorization code prints as voided, and every other case prints
                // a refusal.
                if (model.CardReaderType == CardReaderType.Contact &&
                   model.AuthorizationMethod == AuthorizationMethod.Signature &&
                   !string.IsNullOrEmpty(model.AuthorizationCode))
                {
                    this.PrintNonFiscalLine(200, 0, false, true, false, "Transakcja unieważniona\r");
                }
                else
                {
                    this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "ODMOWA\r");
                }
            }

            // Empty line
            this.PrintNonFiscalLine(200, 255, false, false, false);

            // AUTHORIZATION CODE
            if (!string.IsNullOrEmpty(model.AuthorizationCode))
            {
                // The code is skipped only for a failed contactless transaction. Example: a
                // successful transaction with indicator "1" and code "123456" prints "KOD
                // AUTORYZACYJNY: (1) 123456".
                if (model.TransactionResult != TransactionResult.Failed || model.CardReaderType != CardReaderType.Contactless)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "KOD AUTORYZACYJNY: (" + model.PrintingIndicator + ") " + model.AuthorizationCode + "\r");
                }
            }

            // REFERENCE CODE
            if (!string.IsNullOrEmpty(model.BlikReferenceCode))
            {
                // The reference block prints only when there is a BLIK reference code. Ingenico
                // adds the operator for non-refunds, and Payten adds the tender and transaction
                // reference when they are present.
                this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                    "KOD REFERENCYJNY: " + model.BlikReferenceCode + "\r");

                if (model.TerminalType == TerminalType.Ingenico && !model.IsRefund)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "Operator: " + model.OperatorName);
                }
                else if (model.TerminalType == TerminalType.Payten)
                {
                    if (!string.IsNullOrEmpty(model.AuthorizationMessageNumber))
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                            "Tender: " + model.AuthorizationMessageNumber);
                    }
                    if (!string.IsNullOrEmpty(model.TransactionReferenceNumber))
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                            "Nr ref. transakcji: " + model.TransactionReferenceNumber);
                    }
                }
            }

            // TRACER
            if (model.TransactionResult == TransactionResult.Success && !model.IsRefund)
            {
                // For a successful non-refund, a contactless read with a cryptogram prints ARQC.
                // Otherwise a non-contact read whose brand name does not contain "blik" in any
                // casing, with a positive counter, prints TC.
                if (model.CardReaderType == CardReaderType.Contactless && !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "ARQC: " + model.EmvTransactionCryptogram + "\r");
                }
                else if (model.CardReaderType != CardReaderType.Contact &&
                         !(model.CardBrandName.ToLower().Contains("blik")) &&
                         model.EmvCardTransactionCounter > 0)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        $"TC: {model.EmvCardTransactionCounter}\r");
                }
            }
            else if (model.TransactionResult == TransactionResult.Failed || model.IsRefund)
            {
                // Failed or refund transactions print AAC only for contactless or fallback reads
                // that carry a cryptogram.
                if ((model.CardReaderType == CardReaderType.Contactless ||
                    model.CardReaderType == CardReaderType.Fallback) &&
                    !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "AAC: " + model.EmvTransactionCryptogram + "\r");
                }
            }

            // Footer and closing command; their results are ignored as well.
            this.PrintTerminalPaymentFooter(model);
            this.SendAndCheckState("1;200;0;0", "$w", "");

            return new FiscalizationResult();
        }

        ///<inheritdoc/>
        public IFiscalizationResult PrintTerminalPaymentSeller(TerminalPaymentDetails model, bool printSecondPayment)
        {
            // The early exit applies only to non-Payten terminals asked for the second copy. That
            // copy prints only when the transaction failed with signature authorization; otherwise
            // nothing is sent and an empty result is returned. Example: Ingenico with
            // printSecondPayment true and a successful transaction prints nothing, while Payten
            // always prints.
            if (model.TerminalType != TerminalType.Payten && printSecondPayment)
            {
                if (!printSecondPayment || model.TransactionResult != TransactionResult.Failed || model.AuthorizationMethod != AuthorizationMethod.Signature)
                {
                    return new FiscalizationResult();
                }
            }

            // As in the client copy, the results of individual commands are discarded.
            this.SendAndCheckState("0;200;1;0;0;0", "$w", "");

            this.PrintTerminalPaymentHeader(model);

            if (model.TransactionResult == TransactionResult.Success)
            {
                if (model.AuthorizationMethod == AuthorizationMethod.PIN)
                {
                    if (!string.IsNullOrEmpty(model.BlikEnteredCode) && model.BlikEnteredCode.Length == 9)
                    {
                        this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "HASŁO PRAWIDŁOWE\r");
                    }
                    else
                    {
                        this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "ZWERYFIKOWANO KOD PIN\r");
                    }
                }
                else if (model.AuthorizationMethod == AuthorizationMethod.NoSignature)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PODPIS NIEWYMAGANY\r");

                    // Sales print the debit request text. For refunds, the credit request text
                    // prints only when there is no BLIK reference code.
                    if (!model.IsRefund)
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PROSZĘ OBCIĄŻYĆ MÓJ RACHUNEK\r");
                    }
                    else if (string.IsNullOrEmpty(model.BlikReferenceCode))
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PROSZĘ UZNAĆ MÓJ RACHUNEK\r");
                    }
                }
                else if (model.AuthorizationMethod == AuthorizationMethod.Signature)
                {
                    // The seller copy always shows the debit or credit request above the signature
                    // block, whatever the terminal type.
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek");

                    this.PrintNonFiscalLine(200, 255, false, false, false);
                    this.PrintNonFiscalLine(200, 255, false, false, false);
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "..........................................\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Podpis posiadacza karty\r");
                }
            }
            else
            {
                if (model.AuthorizationMethod == AuthorizationMethod.Signature && !string.IsNullOrEmpty(model.AuthorizationCode))
                {
                    // The first copy of a failed signature transaction with an authorization code
                    // prints the request and a signature block. The second copy prints the voided
                    // notice instead, with the debit request before it for sales.
                    if (!printSecondPayment)
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek");
                        this.PrintNonFiscalLine(200, 255, false, false, false); // Pusta linia
                        this.PrintNonFiscalLine(200, 255, false, false, false); // Pusta linia
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "........................................");
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Podpis posiadacza karty");
                    }
                    else
                    {
                        if (!model.IsRefund)
                        {
                            this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek");
                        }
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Transakcja unieważniona");
                    }
                }
                else
                {
                    // Unlike the client copy, this refusal text has no trailing \r, so
                    // PrintNonFiscalLine supplies the only terminator.
                    this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "ODMOWA");
                }
            }

            // Empty line
            this.PrintNonFiscalLine(200, 255, false, false, false);

            // AUTHORIZATION CODE
            if (!string.IsNullOrEmpty(model.AuthorizationCode))
            {
                // The authorization code, reference block and tracer lines below follow the same
                // rules as in the client copy.
                if (model.TransactionResult != TransactionResult.Failed || model.CardReaderType != CardReaderType.Contactless)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "KOD AUTORYZACYJNY: (" + model.PrintingIndicator + ") " + model.AuthorizationCode + "\r");
                }
            }

            // REFERENCE CODE
            if (!string.IsNullOrEmpty(model.BlikReferenceCode))
            {
                this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                    "KOD REFERENCYJNY: " + model.BlikReferenceCode + "\r");

                if (model.TerminalType == TerminalType.Ingenico && !model.IsRefund)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "Operator: " + model.OperatorName);
                }
                else if (model.TerminalType == TerminalType.Payten)
                {
                    if (!string.IsNullOrEmpty(model.AuthorizationMessageNumber))
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                            "Tender: " + model.AuthorizationMessageNumber);
                    }
                    if (!string.IsNullOrEmpty(model.TransactionReferenceNumber))
                    {
                        this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                            "Nr ref. transakcji: " + model.TransactionReferenceNumber);
                    }
                }
            }

            // TRACER
            if (model.TransactionResult == TransactionResult.Success && !model.IsRefund)
            {
                if (model.CardReaderType == CardReaderType.Contactless && !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "ARQC: " + model.EmvTransactionCryptogram + "\r");
                }
                else if (model.CardReaderType != CardReaderType.Contact &&
                         !(model.CardBrandName.ToLower().Contains("blik")) &&
                         model.EmvCardTransactionCounter > 0)
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        $"TC: {model.EmvCardTransactionCounter}\r");
                }
            }
            else if (model.TransactionResult == TransactionResult.Failed || model.IsRefund)
            {
                if ((model.CardReaderType == CardReaderType.Contactless ||
                    model.CardReaderType == CardReaderType.Fallback) &&
                    !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                {
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                        "AAC: " + model.EmvTransactionCryptogram + "\r");
                }
            }

            this.PrintTerminalPaymentFooter(model);
            this.SendAndCheckState("1;200;0;0", "$w", "");

            return new FiscalizationResult();
        }

        ///<inheritdoc/>
        public IFiscalizationResult TerminalDailyReport(TerminalDailyRaportData terminalDailyRaportData)
        {
            // The whole printout runs inside a try block whose catch discards any exception, so an
            // empty result comes back even when a step throws. Device-reported failures are not
            // checked either.
            try
            {
                this.SendAndCheckState("0;200;1;0;0;0", "$w", "");
                this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "ZAMKNIĘCIE DNIA\r");

                // When all ten quantities are zero, a short no-transactions printout replaces the
                // table; the amounts play no part in this choice.
                if (terminalDailyRaportData.SalesQuantity == 0 &&
                    terminalDailyRaportData.SalesVoidsQuantity == 0 &&
                    terminalDailyRaportData.RefundsQuantity == 0 &&
                    terminalDailyRaportData.RefundsVoidsQuantity == 0 &&
                    terminalDailyRaportData.CompletionsQuantity == 0 &&
                    terminalDailyRaportData.CompletionsVoidsQuantity == 0 &&
                    terminalDailyRaportData.TotalQuantity == 0 &&
                    terminalDailyRaportData.PreAuthQuantity == 0 &&
                    terminalDailyRaportData.IncPreAuthQuantity == 0 &&
                    terminalDailyRaportData.PreAuthVoidQuantity == 0)
                {
                    this.PrintNonFiscalLine(200, 255, false, false, false);
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Brak Transakcji do Rozliczenia\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "Terminal Gotowy do Pracy\r");
                    this.PrintNonFiscalLine(200, 255, false, false, false);
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "SALDA UZGODNIONE\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PROSIMY ZACHOWAĆ WYDRUK\r");
                }
                else
                {
                    // The first and last transaction numbers are printed as given, each after its
                    // label.
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "OD RACH NR: " + terminalDailyRaportData.NumberOfFirstTransaction + " DO RACH NR: " + terminalDailyRaportData.NumberOfLastTransaction + "\r");
                    this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "WYSYŁKA OK\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "\r");
                    this.PrintNonFiscalLine(200, 0, bold: true, centered: false, inverted: false, terminalDailyRaportData.SummaryText + "\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "\r");

                    // Table rows are 56-character strings built by DailyReportFormatLine and sent
                    // with the centered flag; this first row is the column heading.
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(left: "", center: "ILOŚĆ", right: "KWOTA", width: 56));

                    // Wpłaty handlowe (Sales)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.SalesText,
                        center: terminalDailyRaportData.SalesQuantity.ToString(),
                        right: terminalDailyRaportData.SalesValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Storna wpłat handlowych (Sales Voids)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.SalesVoidsText,
                        center: terminalDailyRaportData.SalesVoidsQuantity.ToString(),
                        right: terminalDailyRaportData.SalesVoidsValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Zwroty towarów (Refunds)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.RefundsText,
                        center: terminalDailyRaportData.RefundsQuantity.ToString(),
                        right: terminalDailyRaportData.RefundsValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Storna zwrotów (Refunds Voids)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.RefundsVoidsText,
                        center: terminalDailyRaportData.RefundsVoidsQuantity.ToString(),
                        right: terminalDailyRaportData.RefundsVoidsValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Autoryzacje wcześniejsze (Completions)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.CompletionsText,
                        center: terminalDailyRaportData.CompletionsQuantity.ToString(),
                        right: terminalDailyRaportData.CompletionsValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Storna autoryzacji wcześniejszych (Completions Voids)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.CompletionsVoidsText,
                        center: terminalDailyRaportData.CompletionsVoidsQuantity.ToString(),
                        right: terminalDailyRaportData.CompletionsVoidsValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Lines of text "\r" separate the groups; they use line number 0, not the 255
                    // spacer.
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "\r");

                    // Zestawienie transakcji (Total)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.TotalText,
                        center: terminalDailyRaportData.TotalQuantity.ToString(),
                        right: terminalDailyRaportData.TotalValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    this.PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "\r");

                    // Preautoryzacje (PreAuth)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.PreAuthText,
                        center: terminalDailyRaportData.PreAuthQuantity.ToString(),
                        right: terminalDailyRaportData.PreAuthValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Preautoryzacje przyrostowe (InCrPreAuth)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.IncPreAuthText,
                        center: terminalDailyRaportData.IncPreAuthQuantity.ToString(),
                        right: terminalDailyRaportData.IncPreAuthValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    // Storna preautoryzacji (PreAuth Voids)
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, DailyReportFormatLine(
                        left: terminalDailyRaportData.PreAuthVoidText,
                        center: terminalDailyRaportData.PreAuthVoidQuantity.ToString(),
                        right: terminalDailyRaportData.PreAuthVoidValue.ToString("N2", CultureInfo.GetCultureInfo("pl-PL")) + " PLN", 56));

                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "\r");
                    this.PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, "WYSYŁKA OK\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "SALDA UZGODNIONE\r");
                    this.PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PROSIMY ZACHOWAĆ WYDRUK\r");
                }
                // Closing command for printout 200; it is not reached if an earlier step threw.
                this.SendAndCheckState("1;200;0;0", "$w", "");
            }
            catch (Exception)
            {
            }

            return new FiscalizationResult();
        }

        private SendMessageStatus PrintNonFiscalLine(int printNumber, int lineNumber, bool bold, bool centered, bool inverted, params string[] parameters)
        {
            // Each string becomes one CR-terminated text field; with no strings, or a null array,
            // the text is empty.
            var rawData = parameters?.Aggregate("", (current, next) => current + next + "\r") ?? "";
            // The parameter order is print number, line number, bold, inverted, 0, centered, 0.
            // Example: (200, 0, bold true, centered true, inverted false, "X") sends
            // "200;0;1;0;0;1;0$wX\r" before framing.
            return this.SendAndCheckState(parameters: $"{printNumber};{lineNumber};{(bold ? 1 : 0)};{(inverted ? 1 : 0)};0;{(centered ? 1 : 0)};0", command: "$w", rawData);
        }

        /// <summary>
        /// Drukuje linie z wyrównaniem do lewej i prawej.
        /// </summary>
        /// <param name="left">Część lewa.</param>
        /// <param name="right">Część prawa.</param>
        /// <param name="normalLineHeight">Szerokość zwykłej linii (dla wyrównywania pogrubionych wierszy).</param>
        private SendMessageStatus PrintNonFiscalJustifiedLine(int printNumber, int lineNumber, bool bold, string left, string right, int normalLineHeight = 60)
        {
            left = left ?? string.Empty;
            right = right ?? string.Empty;
            // The target width is normalLineHeight, halved for bold text. Example: bold "Kwota:"
            // (6 characters) and "PLN 12.5" (8) with 60 give 30 - 14 = 16 spaces. When left and
            // right together exceed the width, no spaces are added. A trailing \r in right counts
            // toward its length.
            var line = left + new string(' ', Math.Max(0, (bold ? normalLineHeight / 2 : normalLineHeight) - left.Count() - right.Count())) + right;
            return this.PrintNonFiscalLine(printNumber, lineNumber, bold, false, false, line);
        }

        /// <summary>
        /// Formatuje linię raportu dobowego z kolumnami (Lewa, Środek, Prawa).
        /// </summary>
        private static string DailyReportFormatLine(string left, string center, string right, int width = 56)
        {
            // The center text starts halfway into the width it leaves free, and the right text
            // ends flush with the last column. Example with width 56, center "3" and right "12,00
            // PLN": centerStart is 27 and rightStart is 47.
            int centerStart = (width - center.Length) / 2;
            int rightStart = width - right.Length;

            char[] buffer = new string(' ', width).ToCharArray();

            // Umiejscowienie lewej kolumny
            for (int i = 0; i < left.Length && i < centerStart; i++)
            {
                // The left text is cut off before centerStart, so a long label never overwrites
                // the quantity.
                buffer[i] = left[i];
            }
            // Umiejscowienie środkowej kolumny
            for (int i = 0; i < center.Length && centerStart + i < width; i++)
            {
                // Center text that would run past the width is truncated.
                buffer[centerStart + i] = center[i];
            }
            // Umiejscowienie prawej kolumny
            for (int i = 0; i < right.Length && rightStart + i < width; i++)
            {
                // The right text is written last, so where it overlaps the center text it wins.
                buffer[rightStart + i] = right[i];
            }

            return new string(buffer);
        }


        /// <summary>
        /// Buduje dodatkową informację z danymi KSeF dla wydruku faktury.
        /// </summary>
        /// <param name="ksefNumber">Numer KSeF faktury.</param>
        /// <param name="ksefDate">Data przyjęcia faktury przez KSeF.</param>
        /// <returns>Tekst do wydrukowania; dla braku danych KSeF zwraca informację o braku wysyłki.</returns>
        private static string BuildKsefInfo(string ksefNumber, DateTimeOffset? ksefDate)
        {
            // KSeF data counts as present only with a non-blank number and a date; otherwise the
            // fixed two-line notice is returned.
            var hasKsefData = !string.IsNullOrWhiteSpace(ksefNumber) && ksefDate.HasValue;

            if (!hasKsefData)
            {
                return "POTWIERDZENIE TRANSAKCJI\nDOKUMENT JESZCZE NIE JEST W KSeF";
            }

            var ksefPart = ksefNumber!.Trim();
            // Only the date part of the offset is printed, in yyyy-MM-dd form, as the date stands
            // in that offset.
            var ksefDatePart = ksefDate!.Value.ToString("yyyy-MM-dd");
            var result = $"KSeF: {ksefPart}\nData KSeF: {ksefDatePart}";

            // Capped at 512 characters, the same limit BuildInvoiceAdditionalInfo applies to the
            // combined text.
            return result.Length > 512 ? result.Substring(0, 512) : result;
        }

        private static string BuildInvoiceAdditionalInfo(
            string ksefNumber,
            DateTimeOffset? ksefDate,
            bool printKsefInfo,
            bool splitPayment)
        {
            // KSeF info comes first when requested, then the split-payment text. Blank entries are
            // dropped and the rest are joined with \n, so with neither flag set the result is an
            // empty string.
            List<string> lines = [];

            if (printKsefInfo)
            {
                lines.Add(BuildKsefInfo(ksefNumber, ksefDate));
            }

            if (splitPayment)
            {
                lines.Add(SplitPaymentMessage);
            }

            var result = string.Join("\n", lines.Where(x => !string.IsNullOrWhiteSpace(x)));

            return result.Length > 512 ? result.Substring(0, 512) : result;
        }

        private IFiscalizationResult PrintTerminalPaymentHeader(TerminalPaymentDetails model)
        {
            // Without an expiry date both parts are null, and the validity line prints as "Ważna
            // do: /".
            string monthString = model.CardExpiryDate?.Month.ToString("00");
            string yearString = model.CardExpiryDate?.Year.ToString("0000").Substring(2);

            PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "POS ID: " + model.TerminalId + "\r");

            if (model.TerminalType == TerminalType.Payten)
            {
                if (!string.IsNullOrEmpty(model.PTID))
                {
                    PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "PTID: " + model.PTID + "\r");
                }
            }

            if (!string.IsNullOrEmpty(model.Mid))
            {
                PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "MID: " + model.Mid + "\r");
            }

            // Without a BLIK code, the masked card number and the expiry date share one justified
            // line. With a BLIK code, the masked number prints alone and only for non-refunds.
            if (string.IsNullOrEmpty(model.BlikEnteredCode))
            {
                PrintNonFiscalJustifiedLine(200, 0, bold: false, model.MaskedCardNumber ?? "", "Ważna do: " + monthString + "/" + yearString + "\r");
            }
            else if (!string.IsNullOrWhiteSpace(model.MaskedCardNumber) && !model.IsRefund)
            {
                PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, model.MaskedCardNumber + "\r");
            }

            if (model.CardReaderType == CardReaderType.Contactless || model.CardReaderType == CardReaderType.Fallback)
            {
                PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "AID: " + model.EmvApplicationId + "\r");
            }

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.PanSeq))
            {
                PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "PAN seq: " + model.PanSeq + "\r");
            }

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.PreferredName))
            {
                PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "Pref. nazwa: " + model.PreferredName + "\r");
            }

            // Without a BLIK code, the reader type shows as its enum value cast to a char inside
            // parentheses. With a BLIK code, the code is shown instead.
            PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false,
                model.CardBrandName + " " + (string.IsNullOrEmpty(model.BlikEnteredCode) ?
                $"({(char)model.CardReaderType})" : model.BlikEnteredCode) + "\r");

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.CardReaderTypeString))
            {
                PrintNonFiscalLine(200, 0, bold: false, centered: false, inverted: false, "Tryb wprowadzania: " + model.CardReaderTypeString + "\r");
            }

            // Refunds print "ZWROT" and everything else prints "SPRZEDAŻ", bold and centered.
            PrintNonFiscalLine(200, 0, bold: true, centered: true, inverted: false, (model.IsRefund ? "ZWROT" : "SPRZEDAŻ") + "\r");

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.CurrencyRateString))
            {
                PrintNonFiscalJustifiedLine(200, 0, true, "Kurs: ", model.CurrencyRateString + "\r");
            }

            // ValuePLN is divided by 100 before pl-PL "N2" formatting and is followed by the
            // transaction currency. The line is bold, so it is justified to 30 columns.
            PrintNonFiscalJustifiedLine(200, 0, true, "Kwota: ", (model.ValuePLN / 100).ToString("N2",  CultureInfo.GetCultureInfo("pl-PL")) + " " + model.TransactionCurrency + "\r");

            // Returns an empty result; the results of the individual lines are not checked.
            return new FiscalizationResult();
        }

        private IFiscalizationResult PrintTerminalPaymentFooter(TerminalPaymentDetails model)
        {
            // Pusta linia
            PrintNonFiscalLine(200, 255, false, false, false);

            // The date uses the current culture's short date pattern, and the time prints as the
            // model stores it.
            PrintNonFiscalJustifiedLine(200, 0, false, $"DATA: {model.TransactionDate.Date.ToShortDateString()}", $"GODZINA: {model.TransactionTime}\r");


            PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "DZIĘKUJEMY ZA UŻYCIE KARTY\r");
            PrintNonFiscalLine(200, 0, bold: false, centered: true, inverted: false, "PROSIMY ZACHOWAĆ RACHUNEK\r");

            return new FiscalizationResult();
        }

        /// <summary>
        /// Drukuje linię separatora w dokumentach bezfiskalnych.
        /// </summary>
        private SendMessageStatus PrintNonFiscalSeparator(int printNumber)
        {
            // Line number 254 with empty text, and zeros in the remaining fields.
            return this.SendAndCheckState($"{printNumber};254;0;0;0;0;0", "$w", string.Empty);
        }

        ///<inheritdoc/>
        public IFiscalizationResult<CountersStatus> PrintReceipt(Receipt model)
        {
            // Validation runs before anything is sent to the device.
            if (model.Lines is null)
            {
                throw new ArgumentException("Wiersze są wymagane", nameof(model));
            }

            if (model.Payments is null)
            {
                throw new ArgumentException("Formy płatności są wymagane", nameof(model));
            }

            if (model.Lines.Count > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(model), "Liczba linii paragonu nie może być większa niż 256.");
            }

            // Receipt-level discounts are refused before anything is sent; only per-line markups
            // are handled, in SendReceiptLine.
            if (model.DiscountMarkup is not null)
            {
                throw new NotSupportedException("Rabaty do paragonu nie są obsługiwane.");
            }

            SendMessageStatus result;

            // There are three header variants. No identifier sends only the line count. A PESEL
            // identifier puts 3 in the fourth field and any other identifier puts 1 there; both
            // send the identifier as text.
            if (model.ContractorIdentifier is null)
            {
                result = this.SendAndCheckState(parameters: $"{model.Lines.Count}", command: "$h", "");
            }
            else if (model.ContractorIdentifier is PeselIdentifier)
            {
                result = this.SendAndCheckState(parameters: $"{model.Lines.Count};0;0;3;0", command: "$h", model.ContractorIdentifier.Value + "\r");
            }
            else
            {
                result = this.SendAndCheckState(parameters: $"{model.Lines.Count};0;0;1;0", command: "$h", model.ContractorIdentifier.Value + "\r");
            }

            if (!result.IsSuccess)
            {
                return CancelAndReturn(result);
            }

            var number = 1;

            foreach (var line in model.Lines)
            {
                result = this.SendReceiptLine(number++, line);
                if (!result.IsSuccess)
                {
                    return CancelAndReturn(result);
                }
            }

            // Split-payment receipts announce each payment with its own "$b" command before
            // closing. The type comes from ToNovitusPaymentType and the text is "value/name\r".
            if (model.SplitPayment)
            {
                foreach (var payment in model.Payments)
                {
                    result = this.SendAndCheckState(parameters: $"1;{payment.PaymentMethod.ToNovitusPaymentType()}", command: "$b", payment.PaymentValue.ToDecimalString() + "/" + payment.PaymentMethodName + "\r");
                    if (!result.IsSuccess)
                    {
                        return CancelAndReturn(result);
                    }
                }
            }

            var valueToPay = model.CalculateValueToPay();
            var givenAmount = model.Payments.Sum(x => x.PaymentValue);
            // Change is the amount given minus the amount to pay plus returnable packages, floored
            // at 0. Example: to pay 47.50, packages 2.50 and payments of 60 give change 10 and
            // changeGiven 1; payments of 50 give change 0 and changeGiven 0.
            var changeMade = Math.Max(0, givenAmount - (valueToPay + model.CalculateReturnablePackageValueToPay()));
            var changeMoney = changeMade > 0 ? changeMade : 0;
            var changeGiven = changeMade > 0 ? 1 : 0;

            // Cash payments are collected as packagePayments and their sum is sent as the cash
            // total, while each non-cash payment is listed on its own in the closing command.
            var packagePayments = model.Payments.Where(x => x.PaymentMethod == PaymentMethod.Cash).ToList();
            var otherPayments = model.Payments.Where(x => x.PaymentMethod != PaymentMethod.Cash).ToList();
            var packageCashValue = packagePayments.Sum(x => x.PaymentValue);

            // 1 when at least one cash payment exists, else 0.
            int packageIsCashOrCard = packagePayments.Any() ? 1 : 0;
            bool hasPackages = model.ReturnablePackages.Any();
            int totalPackageLines = model.ReturnablePackages.Count;
            // The total package quantity is truncated to int.
            int totalPackageQty = hasPackages ? (int)model.ReturnablePackages.Sum(x => x.Quantity) : 0;
            decimal totalPackageValue = hasPackages ? model.ReturnablePackages.Sum(x => x.Value) : 0;

            // This local function is declared midway through the method but is callable from the
            // earlier steps; it cancels the receipt and returns the failed step's status as an
            // error.
            FiscalizationResult<CountersStatus> CancelAndReturn(SendMessageStatus s)
            {
                this.CancelTransaction();
                return s.ToFiscalizationResult<CountersStatus>(null);
            }

            if (model.SplitPayment)
            {
                // The split-payment close uses fixed fields with changeGiven in the tenth
                // position. Its text is three empty lines, then the total, two zeros, the amount
                // given, the change and two more zeros, each ending in '/'.
                result = this.SendAndCheckState($"0;3;0;0;0;0;0;0;0;{changeGiven};1", "$y",
                    "\r" +
                    "\r" +
                    "\r" +
                    valueToPay.ToDecimalString() + "/" +
                    "0/" +
                    "0/" +
                    givenAmount.ToDecimalString() + "/" +
                    changeMoney.ToDecimalString() + "/" +
                    "0/" +
                    "0/");
            }
            else
            {
                // The non-split close parameters are fixed fields, with the package line count in
                // position 6, the number of non-cash payments in position 9 and the cash flag in
                // position 11, followed by one payment type per non-cash payment. Example: one
                // package line and one card payment plus cash give "0;0;1;0;0;1;0;0;1;0;1;"
                // followed by the card's type.
                var changeGivenParams = new List<string> { "0", "0", "1", "0", "0", totalPackageLines.ToString(), "0", "0" };
                var paymentTypesCount = otherPayments.Count;
                changeGivenParams.Add(paymentTypesCount.ToString());
                changeGivenParams.Add("0");
                changeGivenParams.Add(packageIsCashOrCard.ToString());

                if (otherPayments.Any())
                {
                    var payments = otherPayments.Select(x => x.PaymentMethod.ToNovitusPaymentType().ToString());
                    changeGivenParams.AddRange(payments);
                }

                var changeGivenCommand = string.Join(";", changeGivenParams);
                var nonCashPayment = PrepareTransactionEndData(otherPayments, model.ReturnablePackages, totalPackageQty, valueToPay, packageCashValue, totalPackageValue);
                result = this.SendAndCheckState(changeGivenCommand, "$y", nonCashPayment);
            }

            if (!result.IsSuccess)
            {
                return CancelAndReturn(result);
            }

            if (model.SplitPayment)
            {
                foreach (var splitPaymentReceiptFooterLine in SplitPaymentReceiptFooterLines)
                {
                    result = this.SendAndCheckState($"20;{AdditionalReceiptFooterDescriptionLine}", "$z", splitPaymentReceiptFooterLine + "\r");
                    if (!result.IsSuccess)
                    {
                        this.SendAndCheckState("28;0", "$z", string.Empty);
                        return result.ToFiscalizationResult<CountersStatus>(null);
                    }
                }

                result = this.SendAndCheckState("28;0", "$z", string.Empty);
                if (!result.IsSuccess)
                {
                    return result.ToFiscalizationResult<CountersStatus>(null);
                }
            }

            // The receipt counter comes from LastReceiptNumber in the extended status, or 0 when
            // the status cannot be read.
            var status = this.GetExtendedStatus();
            return new FiscalizationResult<CountersStatus>(null, new CountersStatus { IdentificationNumber = this.uniqueNumber, LastReceiptNumber = status?.LastReceiptNumber ?? 0 });

        }

        /// <summary>
        /// Builds the text for the non-split "$y" command; the counts of payment and package lines
        /// must match the counts PrintReceipt puts in the parameters. Example with one card payment
        /// and one package of quantity 2: "\r\r\r", "\r", "1\r", "2\r", then total "/", "//", cash
        /// "/", card amount "/", "0/" and package value "/".
        /// </summary>
        private string PrepareTransactionEndData(List<ReceiptPaymentMethod> nonCashPayments, List<ReturnablePackageLine> packages, int packageQty, decimal totalAmount, decimal totalCashValue, decimal packageValue)
        {
            var sb = new StringBuilder();

            // Always start with empty payment datalines
            sb.Append("\r");
            sb.Append("\r");

            sb.Append("\r");

            // For each payment, data is passed in payment datalines
            foreach (var p in nonCashPayments)
            {
                // One empty data line per non-cash payment, matching the payment count sent in the
                // parameters.
                sb.Append("\r");
            }

            // Package names
            int i = 1;
            foreach (var pkg in packages)
            {
                // Packages are named by their 1-based position.
                sb.Append($"{i++}\r");
            }
            // Package quantities
            foreach (var pkg in packages)
            {
                // Invariant culture keeps a dot as the decimal separator; for example, 2.5 gives
                // "2.5".
                sb.Append($"{pkg.Quantity.ToString(CultureInfo.InvariantCulture)}\r");
            }

            // Total amount payable (T1)
            sb.Append(totalAmount.ToDecimalString() + "/");
            // Two empty amount fields lie between the total (T1) and the cash total (T2).
            sb.Append("/");
            sb.Append("/");
            // Total amount payable in cash (T2)
            sb.Append(totalCashValue.ToDecimalString() + "/");

            foreach (var p in nonCashPayments)
            {
                // The non-cash amounts follow in the same order as their payment types in the
                // parameter list.
                sb.Append(p.PaymentValue.ToDecimalString() + "/");
            }

            // Package value
            sb.Append("0/");

            // Package prices
            foreach (var pkg in packages)
            {
                sb.Append((pkg.Value).ToDecimalString() + "/");
            }

            return sb.ToString();
        }

        private SendMessageStatus SendReceiptLine(int number, ReceiptLine item)
        {
            // Product names longer than 60 characters are cut to their first 60.
            var name = item.ProductName.Length > 60 ? item.ProductName.Substring(0, 60) : item.ProductName;

            if (item.DiscountMarkup is null)
            {
                // For a plain line, the parameter is the line number. The text is the name, the
                // quantity, then the VAT rate, the unit gross price and the line total, each
                // ending in '/'. The quantity uses "0.####" with commas replaced by dots: 1.5
                // gives "1.5", 2 gives "2" and 0.33333 gives "0.3333". The total is PriceGross ×
                // ProductQuantity, for example 3.50 × 2 = 7.00.
                return this.SendAndCheckState(parameters: $"{number}", command: "$l", $"{name}\r{item.ProductQuantity.ToString("0.####").Replace(',', '.')}\r{item.VatRate}/{item.PriceGross.ToDecimalString()}/{(item.PriceGross * item.ProductQuantity).ToDecimalString()}/");
            }

            // A value markup adds ";1" and its amount as an extra '/' field, and a percent markup
            // adds ";2" and its percent. Discounts, and markups with both or neither amount set,
            // fall through to NotSupportedException.
            if (item.DiscountMarkup.Type == DiscountType.Markup && item.DiscountMarkup.PercentAmount is null && item.DiscountMarkup.ValueAmount is not null)
            {
                return this.SendAndCheckState(parameters: $"{number};1", command: "$l", $"{name}\r{item.ProductQuantity.ToString("0.####").Replace(',', '.')}\r{item.VatRate}/{item.PriceGross.ToDecimalString()}/{(item.PriceGross * item.ProductQuantity).ToDecimalString()}/{item.DiscountMarkup.ValueAmount.Value.ToDecimalString()}/");
            }

            if (item.DiscountMarkup.Type == DiscountType.Markup && item.DiscountMarkup.PercentAmount is not null && item.DiscountMarkup.ValueAmount is null)
            {
                return this.SendAndCheckState(parameters: $"{number};2", command: "$l", $"{name}\r{item.ProductQuantity.ToString("0.####").Replace(',', '.')}\r{item.VatRate}/{item.PriceGross.ToDecimalString()}/{(item.PriceGross * item.ProductQuantity).ToDecimalString()}/{item.DiscountMarkup.PercentAmount.Value.ToDecimalString()}/");
            }

            throw new NotSupportedException();
        }

        public SendMessageStatus SendAndCheckState(string parameters, string command, string texts, bool addChecksum = true)
        {
            // Parameters, command and text are joined with no separator, then encoded and framed
            // by EncodingService, with or without a checksum.
            byte[] rawMessage = this.encodingService.PrepareMessage(this.encodingService.GetBytes(parameters + command + texts), addChecksum);
            string response = this.Send(rawMessage);

            // No reply is a failure with no device code.
            if (string.IsNullOrEmpty(response))
            {
                return new SendMessageStatus(false, response);
            }

            response = response.TrimStart('\x1b', 'P');
            response = response.TrimEnd('\x1b', '\\');

            // ConstRegex.Result captures the code in group 1 and the echoed command in group 2; a
            // reply that does not match is a failure.
            Match match = ConstRegex.Result.Match(response);
            if (!match.Success)
            {
                return new SendMessageStatus(false, response);
            }
            var code = Convert.ToInt32(match.Groups[1].Value);

            // Success needs both code 0 and an echoed command that contains the sent one. A code-0
            // reply for a different command still fails, carrying code 0.
            if (match.Groups[2].Value.Contains(command) && code == 0)
            {
                return new SendMessageStatus(true, response);
            }

            // A nonzero code is passed on so that callers can build a FiscalizationError from it.
            return new SendMessageStatus(false, response, code);
        }

        public ExtendedStatus GetExtendedStatus()
        {
            // The status request is the single DLE2 byte, sent without EncodingService framing.
            string response = this.Send(new byte[] { ConstFlags.DLE2 });
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            response = response.TrimStart('\x1b', 'P');
            response = response.TrimEnd('\x1b', '\\');

            Match match = ConstRegex.ExtStatus.Match(response);
            // A missing reply, a failed match or fewer than 9 groups all give null.
            if (!match.Success || match.Groups.Count < 9)
            {
                return null;
            }

            // Groups 1 to 3 are decimal counters. Groups 4 to 7 are hexadecimal bytes stored in
            // reverse, so group 7 becomes Flags[0] and group 4 Flags[3]. Example: groups 4 to 7 of
            // "01", "00", "A0", "0F" give Flags {0x0F, 0xA0, 0x00, 0x01}.
            var result = new ExtendedStatus
            {
                LastError = Convert.ToInt32(match.Groups[1].Value),
                LastPrintNumber = Convert.ToInt32(match.Groups[2].Value),
                LastReceiptNumber = Convert.ToInt32(match.Groups[3].Value),
                Flags = new byte[]
                {
                    Convert.ToByte(match.Groups[7].Value, 16),
                    Convert.ToByte(match.Groups[6].Value, 16),
                    Convert.ToByte(match.Groups[5].Value, 16),
                    Convert.ToByte(match.Groups[4].Value, 16)
                }
            };

            return result;
        }

        public string Send(byte[] data)
        {
            // The single path to the communication service: every command and the status query
            // pass through here, and the reply comes back as a string.
            return this.comunicationService.SendData(data);
        }

        #region IDisposable
        private bool disposedValue;

        /// <summary>
        /// The communication service is disposed only when this is called with disposing true, and
        /// later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.comunicationService?.Dispose();
                }
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Finds the PTU letter whose rate equals vatRate, loading the table from the device on the
        /// first call.
        /// </summary>
        public PTU? GetPTU(VatRate vatRate)
        {
            if (this.vatRates is null)
            {
                // A failed load leaves the cache null, so the next call asks the device again.
                this.vatRates = this.GetVatRatesList().Result;
            }

            if (this.vatRates is null || !this.vatRates.ContainsValue(vatRate))
            {
                return null;
            }

            // If several letters share the rate, the first matching entry in the dictionary's
            // enumeration wins.
            return this.vatRates.FirstOrDefault(x => x.Value == vatRate).Key;
        }
    }
}
