/*
 * Drives a fiscal printer over an ICommunicationService. Each command is built as a text frame: a
 * command name, then two-letter fields, each with its value and a tab. The frame is encoded
 * through one shared CRC16CCITT instance, sent, and the reply is parsed with regex patterns from
 * Consts. Queries and reports send one frame and return the raw reply with either a parsed value
 * or an error read from that reply. Receipts and invoices are sent as an ordered chain of
 * transaction commands ending in trend, and a device error at any step stops the chain. Non-fiscal
 * printouts open a form, add lines and end it; the only state kept between calls is the cached VAT
 * table and the disposal flag.
 */
using zaltelin.Fiscalization.Abstractions;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.PosnetOnline.Exceptions;
using zaltelin.Fiscalization.PosnetOnline.Extensions;
using zaltelin.Fiscalization.PosnetOnline.Helpers;
using zaltelin.Fiscalization.PosnetOnline.Models;
using zaltelin.Fiscalization.PosnetOnline.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace zaltelin.Fiscalization.PosnetOnline
{
    /// <inheritdoc/>
    public class FiscalizationService : IFiscalizationService, IDisposable
    {
        /// <summary>
        /// Transport for every frame. Send forwards to it and Dispose disposes it, so this service
        /// owns the connection once constructed.
        /// </summary>
        private readonly ICommunicationService comunication;
        /// <summary>
        /// Shared encoder for all commands. GetBytes turns each command name, field tag and value
        /// into bytes using the page coding given to the constructor, and PrepareMessage wraps each
        /// finished frame before it is sent.
        /// </summary>
        private readonly CRC16CCITT CRC16CCITT;
        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose call does nothing.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Cache of the device's PTU-to-rate table, filled by GetPTU on first use and kept
        /// afterwards. It stays null while the device read fails, so the next GetPTU call tries the
        /// read again.
        /// </summary>
        private Dictionary<PTU, VatRate> vatRates;

        /// <summary>
        /// The page coding reaches the frames only through the CRC16CCITT instance built here, so
        /// it applies to every piece of text this service sends.
        /// </summary>
        public FiscalizationService(ICommunicationService comunication, PageCoding pageCoding)
        {
            this.comunication = comunication;
            CRC16CCITT = new CRC16CCITT(pageCoding);
        }

        /// <inheritdoc/>
        public string Send(byte[] data)
        {
            // Sends one prepared frame and returns the device's reply text. Every command in this
            // class is a single synchronous request and reply through here, in call order.
            return comunication.SendData(data);
        }

        /// <inheritdoc/>
        public bool IsConnected
        {
            get
            {
                // Reports the transport's state only; no frame is sent to the device.
                return comunication.IsConnected;
            }
        }

        //Commands API
        #region Get API

        /// <inheritdoc/>
        public IFiscalizationResult<Dictionary<PTU, VatRate>> GetVatRatesList()
        {
            Dictionary<PTU, VatRate> result = null;
            FiscalizationError error = null;
            // The frame is the command name followed by a tab. Commands without fields all use
            // this shape; fields are appended as a two-letter tag, its value and another tab.
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"sfsk")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));
            // Each match of the rate pattern is one rate entry, and the loop below walks them in
            // reply order.
            var match = Consts.VatRatePattern.Match(respose);

            if (match.Success)
            {
                // PTU keys are assigned by position: the first match becomes (PTU)0, the second
                // (PTU)1, and so on. The order of rates in the reply therefore decides the
                // mapping.
                int i = 0;
                result = new Dictionary<PTU, VatRate>();

                for (; match.Success; match = match.NextMatch())
                {
                    // Substring(2) drops the two-character prefix of the match, and the rest is
                    // parsed with Polish number format, where the decimal separator is a comma.
                    // 100 is read as the exempt rate ZW and 101 as an unused slot. Any other
                    // number becomes an ordinary rate, for example 23,00 gives new VatRate(23.00).
                    if (Convert.ToDecimal(match.Value.Substring(2), CultureInfo.GetCultureInfo("pl-PL")) == 100)
                    {
                        result.Add((PTU)i++, VatRate.ZW);
                    }
                    else if (Convert.ToDecimal(match.Value.Substring(2), CultureInfo.GetCultureInfo("pl-PL")) == 101)
                    {
                        result.Add((PTU)i++, VatRate.NotUsed);
                    }
                    else
                    {
                        result.Add((PTU)i++, new VatRate(Convert.ToDecimal(match.Value.Substring(2), CultureInfo.GetCultureInfo("pl-PL"))));
                    }
                }
            }
            else
            {
                // With no rate in the reply, the result stays null and the error is taken from the
                // reply. If the reply also matches no error pattern, both the result and the error
                // are null.
                error = Error(respose);
            }

            // The raw reply is kept in every result so callers can see what the device answered.
            return FiscalizationResult<Dictionary<PTU, VatRate>>.Create(respose, result, error);
        }

        /// <inheritdoc/>
        public IFiscalizationResult<CalculatingDiscountType?> GetDiscountType()
        {
            CalculatingDiscountType? result = null;
            FiscalizationError error = null;
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"discounttypeget")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));
            var match = Consts.DiscountTypeGetPattern.Match(respose);

            if (match.Success)
            {
                // A reply ending in 'T' means discounts are calculated from the amount. Any other
                // final character is taken as from quantity.
                result = match.Value.Last() == 'T' ? CalculatingDiscountType.FromAmount : CalculatingDiscountType.FromQuantity;
            }
            else
            {
                error = Error(respose);
            }

            return FiscalizationResult<CalculatingDiscountType?>.Create(respose, result, error);
        }

        /// <inheritdoc/>
        public IFiscalizationResult<MechanismStatus?> GetMechanismStatus()
        {
            MechanismStatus? result = null;
            FiscalizationError error = null;
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes("sprn")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));
            var match = Consts.MechanismStatus.Match(respose);

            if (match.Success)
            {
                // Drops the first three characters of the match and casts the remaining integer
                // straight to the enum. An integer with no named member still casts without error.
                result = (MechanismStatus)Convert.ToInt32(match.Value.Substring(3));
            }
            else
            {
                error = Error(respose);
            }

            return FiscalizationResult<MechanismStatus?>.Create(respose, result, error);
        }

        /// <inheritdoc/>
        public IFiscalizationResult<DeviceMainStatus> GetMainStatus()
        {
            FiscalizationError error = null;
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes("sdev")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            // The status object is returned even when parsing fails, so fields that were not
            // matched keep their defaults.
            DeviceMainStatus returnValue = new DeviceMainStatus();

            var match = Consts.MainStatusDeviceState.Match(respose);
            if (match.Success)
            {
                // Only the device-state field decides the error. The charger, queue, paper and
                // interface fields below are optional and stay at their defaults when absent.
                returnValue.DeviceStatus = (DeviceStatus)Convert.ToInt32(match.Value.Substring(3));
            }
            else
            {
                error = Error(respose);
            }

            match = Consts.MainStatusCharger.Match(respose);
            if (match.Success)
            {
                // Boolean flags in replies are true only when the matched text ends with 'T'.
                returnValue.ChargerConnected = match.Value.Last() == 'T';
            }

            match = Consts.MainStatusCommandQueue.Match(respose);
            if (match.Success)
            {
                returnValue.CommandQueueEmpty = match.Value.Last() == 'T';
            }

            match = Consts.MainStatusPaperRunningOut.Match(respose);
            if (match.Success)
            {
                returnValue.PaperRunningOut = match.Value.Last() == 'T';
            }

            match = Consts.MainStatusCommunicationState.Match(respose);
            if (match.Success)
            {
                returnValue.CommunicationInterfaceStatus = (CommunicationInterfaceStatus)Convert.ToInt32(match.Value.Substring(3));
            }

            return FiscalizationResult<DeviceMainStatus>.Create(respose, returnValue, error);
        }

        /// <inheritdoc/>
        public IFiscalizationResult<bool?> GetFiscalizationStatus()
        {
            bool? result = null;
            FiscalizationError error = null;
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"strns")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));
            var match = Consts.FiscalizationStatusPattern.Match(respose);

            if (match.Success)
            {
                // True when the match ends in 'T', otherwise false. The result is null only when
                // the pattern is not found.
                result = match.Value.Last() == 'T';
            }
            else
            {
                error = Error(respose);
            }

            return FiscalizationResult<bool?>.Create(respose, result, error);
        }

        #endregion Get API

        #region Set API

        public IFiscalizationResult DailyReport(DateTime date)
        {
            // Frame: dailyrep, a tab, then field da with the date formatted yyyy-MM-dd. The time
            // part of date is not sent.
            byte[] frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"dailyrep")).AddTab(), CRC16CCITT.GetBytes(@"da")), CRC16CCITT.GetBytes(string.Format("{0:yyyy-MM-dd}", date))).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            // Set commands return no data, so the only check is whether the reply matches an error
            // pattern; no match means success.
            FiscalizationError error = Error(respose);

            return FiscalizationResult.Create(respose, error);
        }

        public IFiscalizationResult MonthlyReport(Abstractions.Models.YearMonth date, bool isNotFiscal = false)
        {
            // Sends monthlyrep with da set to the first day of the requested month as yyyy-MM-dd.
            // Field su is '1' for a non-fiscal report and '0' otherwise.
            byte[] frame = Extensions.Extensions.AddByte(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"monthlyrep")).AddTab(), CRC16CCITT.GetBytes(@"da")), CRC16CCITT.GetBytes(string.Format("{0:yyyy-MM-dd}", new DateTime(date.Year, date.Month, 1)))).AddTab(), CRC16CCITT.GetBytes(@"su")), (byte)(isNotFiscal ? '1' : '0')).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            FiscalizationError error = Error(respose);

            return FiscalizationResult.Create(respose, error);
        }

        public IFiscalizationResult CancelTransaction()
        {
            // trcancel takes no fields. It is only sent through this public call; PrintReceipt
            // does not send it when a step fails.
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trcancel")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            FiscalizationError error = Error(respose);

            return FiscalizationResult.Create(respose, error);
        }

        public IFiscalizationResult CashStateReport()
        {
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"cashstaterep")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            FiscalizationError error = Error(respose);

            return FiscalizationResult.Create(respose, error);
        }

        public IFiscalizationResult OpenDrawer()
        {
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"opendrwr")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            FiscalizationError error = Error(respose);

            return FiscalizationResult.Create(respose, error);
        }

        public IFiscalizationResult DiscountTypeSet(CalculatingDiscountType type)
        {
            // Field dt is '1' for FromAmount and '0' for any other type.
            byte[] frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"discounttypeset")).AddTab(), CRC16CCITT.GetBytes(@"dt")).AddByte(type == CalculatingDiscountType.FromAmount ? (byte)'1' : (byte)'0').AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));

            FiscalizationError error = Error(respose);

            return FiscalizationResult.Create(respose, error);
        }

        #endregion Set API

        #region Receipt API

        public IFiscalizationResult<int> GetLastReciptNumber()
        {
            FiscalizationError error = null;
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"scnt")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));
            var match = Consts.LastFiscalizedReceiptNumberPattern.Match(respose);
            // Defaults to 0, so a failed read returns 0 together with the error rather than a null
            // value.
            var returnValue = 0;

            if (match.Success)
            {
                // Drops a three-character prefix and parses the rest. A non-numeric remainder
                // throws FormatException, which is not caught here.
                returnValue = Convert.ToInt32(match.Value.Substring(3));
            }
            else
            {
                error = Error(respose);
            }

            return FiscalizationResult<int>.Create(respose, returnValue, error);
        }

        public IFiscalizationResult<CountersStatus> PrintReceipt(Receipt model)
        {
            // Turns any device error into a FiscalizationServicePrintReceiptErrorException that
            // carries the reply and the step label, which aborts the remaining steps. The catch at
            // the end of the method converts it back into a failed result.
            void checkError(string response, string owneErrorMessage)
            {
                var error = Error(response, owneErrorMessage);
                if (error != null && error != null)
                {
                    throw new FiscalizationServicePrintReceiptErrorException(error, response);
                }
            }

            try
            {
                // i numbers items from 1 within each list for the step label; for example, a
                // failure on the third sale line is labelled 'Linia rachunku (3)'.
                var i = 1;
                // trinit must be the first step. A null TransactionType is sent as the enum's zero
                // value.
                checkError(TransactionInitialize(model.TransactionType.GetValueOrDefault()), "Inicjalizacja transakcji");
                foreach (var line in model.Lines)
                {
                    checkError(TransactionLine(line), $"Linia rachunku ({i++})");
                }
                i = 1;
                // Returnable packages follow the sale lines and come before the bill discount and
                // the payments.
                foreach (var line in model.ReturnablePackages)
                {
                    checkError(ReturnablePackagesLines(line), $"Linia opakowań zwrotnych ({i++})");
                }

                if (model.DiscountMarkup != null)
                {
                    // The bill-level discount is optional and is sent before any payment.
                    checkError(BillDiscount(model.DiscountMarkup), "Dodanie rabatu do rachunku");
                }

                // Worked totals: value to pay 100 with a discount value of 10 gives 90. Adding
                // returnable packages worth 5, the customer owes 95, so payments of 100 leave 5 of
                // change. When ValueAmount is null, 0 is subtracted.
                var customerValue = model.Payments.Sum(x => x.PaymentValue);
                var returnablePackageValue = model.CalculateReturnablePackageValueToPay();

                var valueToPay = model.CalculateValueToPay();
                var discountValue = model.DiscountMarkup?.ValueAmount ?? 0;
                var valueToPayAfterDiscount = valueToPay - discountValue;

                i = 1;
                // Each customer payment is sent as given, before any change line.
                foreach (var line in model.Payments)
                {
                    checkError(TransactionPayment(line), $"Płatność rachunku ({i++})");
                }

                // When payments exceed what is owed, the excess is sent as an extra cash payment
                // named RESZTA with the re flag set; in the example above this is a cash line of
                // 5. Paying the exact amount or less sends no change line.
                if (customerValue > valueToPayAfterDiscount + returnablePackageValue)
                {
                    checkError(TransactionPayment(new ReceiptPaymentMethod(PaymentMethod.Cash, customerValue - (valueToPayAfterDiscount + returnablePackageValue)) { PaymentMethodName = "RESZTA" }, true), "Dodanie reszty do rachunku");
                }

                // The buyer identifier is attached after the payments. AddNipToBill labels PESEL
                // numbers separately.
                if (model.ContractorIdentifier != null)
                {
                    checkError(AddNipToBill(model.ContractorIdentifier), "Dodanie NIP do rachunku");
                }

                // A QR code is sent only when a footer config exists, asks for 2D barcode printing
                // and a QrCode is supplied. The footer config itself is sent whenever it is
                // present, after the QR code.
                if (model.FooterConfig != null && model.FooterConfig.Barcode2dPrinting != Barcode2dPrinting.None && model.QrCode != null)
                {
                    checkError(PrepareQrCode(model.QrCode), "QrCode");
                }

                if (model.FooterConfig != null)
                {
                    checkError(ConfigureFooter(model.FooterConfig), "Konfiguracja stopki");
                }

                // trend closes the receipt with the discounted total, the returnable package
                // value, the sum paid and the change, which is 0 when nothing was overpaid. With
                // the example figures it sends to 90, op 5, fp 100 and re 5. SplitPayment also
                // adds fe 0, and only then are the footer line and trftrend sent below.
                checkError(TransactionEnd(valueToPayAfterDiscount, returnablePackageValue, customerValue, customerValue > valueToPayAfterDiscount + returnablePackageValue ? customerValue - (valueToPayAfterDiscount + returnablePackageValue) : decimal.Zero, model.SplitPayment), "Zakończenie transakcji");

                if (model.SplitPayment)
                {
                    checkError(AddReceiptFooterLine("Mechanizm podzielonej płatności"), "Niefiskalna linia paragonu");
                    checkError(FinishReceiptFooter(), "Zakończenie stopki paragonu");
                }

                // The counters are read afterwards with scnt, and that reply, not the trend reply,
                // is the one returned.
                return GetCountersStatus();
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                // Commands the device already accepted are not undone here. The result carries
                // only the failing reply and its error.
                return FiscalizationResult<CountersStatus>.Create(error.Response, null, error.Error);
            }
        }

        public IFiscalizationResult<CountersStatus> PrintInvoice(Invoice model, bool printKsefInfo = true)
        {
            void checkError(string response, string owneErrorMessage)
            {
                var error = Error(response, owneErrorMessage);
                if (error != null && error != null)
                {
                    throw new FiscalizationServicePrintReceiptErrorException(error, response);
                }
            }

            try
            {
                var i = 1;
                // Invoice steps run in a fixed order: trfvinit, the number, the buyer, the
                // free-text lines, then the sale lines and trend. A failure at any step stops the
                // rest through checkError.
                checkError(InvoiceInitialize(model), "Inicjalizacja transakcji");
                checkError(AddInvoiceNumber(model.InvoiceNumber), "Numeru faktury");
                checkError(AddInvoiceContractorData(model.Contractor), "Dane kontrachenta");

                // A null NonfiscalDataList skips the loop; each entry becomes one trfvfreedata
                // line.
                if (model.NonfiscalDataList != null)
                {
                    foreach (var nonfiscalData in model.NonfiscalDataList)
                    {
                        checkError(AddInvoiceNonFiscalData(nonfiscalData), "Niefiskalne dane");
                    }
                }

                // With printKsefInfo set, a framed block is printed. It shows the KSeF number and
                // issue date when a number is present, otherwise two lines saying the document is
                // not yet in KSeF.
                if (printKsefInfo)
                {
                    checkError(AddInvoiceNonFiscalData("-------------------KSeF-----------------"), "Niefiskalne dane");

                    if (!string.IsNullOrEmpty(model.KSeFNumber))
                    {
                        checkError(AddInvoiceNonFiscalData("Nr. KSeF: " + model.KSeFNumber), "Niefiskalne dane");
                        checkError(AddInvoiceNonFiscalData("Data KSeF: " + (model.KSeFIssueDate.ToString() ?? string.Empty)), "Niefiskalne dane");
                    }
                    else
                    {
                        checkError(AddInvoiceNonFiscalData("POTWIERDZENIE TRANSAKCJI"), "Niefiskalne dane");
                        checkError(AddInvoiceNonFiscalData("-DOKUMENT JESZCZE NIE JEST W KSeF"), "Niefiskalne dane");
                    }

                    checkError(AddInvoiceNonFiscalData("----------------------------------------"), "Niefiskalne dane");
                }

                if (model.SplitPayment)
                {
                    checkError(AddInvoiceNonFiscalData("Mechanizm podzielonej płatności"), "Niefiskalne dane");
                }

                foreach (var line in model.Lines)
                {
                    checkError(TransactionLine(line), $"Linia rachunku ({i++})");
                }

                // Invoices send no payment commands. trend gets only the total, so its op, fp and
                // re fields are left out.
                var valueToPay = model.CalculateValueToPay();

                checkError(TransactionEnd(valueToPay), "Zakończenie transakcji");

                return GetCountersStatus();
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return FiscalizationResult<CountersStatus>.Create(error.Response, null, error.Error);
            }
        }

        public IFiscalizationResult PrintPayment(Payment model)
        {
            try
            {
                // Builds a form-200 printout whose header type is the numeric value of model.Type.
                // Every Form call throws on a device error, which the catch turns into a failed
                // result; for line errors, SendFormCommand has already tried to close the form.
                FormInitialize("200", ((int)model.Type).ToString());
                FormLine("423", model.Number);
                FormLine("424", "--------------------");
                // Form lines given null send only their line number, with no s1 text.
                FormLine("425", null);
                FormLine("688", model.Description);
                // PaymentValue is formatted with the current culture here, not with the pl-PL
                // culture used in the return and terminal printouts.
                FormLine("438", model.PaymentValue.ToString() + " zł");
                FormLine("439", null);
                FormLine("440", null);
                FormLine("441", null);
                FormEnd();

                // Success carries no reply, because the form helpers do not return their replies.
                return FiscalizationResult.Create(null, null);
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return FiscalizationResult.Create(error.Response, error.Error);
            }
        }

        public IFiscalizationResult PrintCardConfirmation(CardConfirmation model)
        {
            try
            {
                // Time parts are not zero-padded: 9:05:03 becomes "9:5:3".
                var dateTime = model.Date.Hour + ":" + model.Date.Minute + ":" + model.Date.Second;
                var cardExpirationMonth = model.CardExpirationDate.Month.ToString("00");
                // The expiry month is two digits. The year is formatted to four digits and only
                // its last two are kept.
                var cardExpirationYear = model.CardExpirationDate.Year.ToString("0000").Substring(2);

                FormInitialize("200", "52");
                FormFormattedLine("&b&cDLA KLIENTA&c&b");
                // Two values are joined through AddLFByte into the s1 text of a single form line.
                FormLine("169", model.CashRegisterNumber.AddLFByte() + model.CashierNumber);
                FormLine("516", model.Date.Date.ToShortDateString().AddLFByte() + dateTime);
                FormLine("563", null);
                FormLine("173", model.TID.AddLFByte() + model.MID);
                FormLine("637", model.TransactionNumber);
                FormLine("177", model.CardName);
                FormLine("178", model.CardNumber.AddLFByte() + cardExpirationMonth.AddLFByte() + cardExpirationYear);
                FormFormattedLine("&b&cSprzedaż&c&b");
                FormLine("602", model.PaymentAmount.ToString() + "zł");
                FormLine("580", model.PaymentTitle);
                FormLine("186", model.AuhtorizationCode);
                FormLine("684", model.AIDCode);
                FormFormattedLine("&b&c &c&b");
                FormLine("618", null);
                // The "223" form line is printed only for ConfirmationType.Client.
                if (model.Type == ConfirmationType.Client)
                {
                    FormLine("223", null);
                }

                FormFormattedLine("&b&c &c&b");
                FormLine("300", null);
                FormLine("301", null);
                FormEnd();
                return FiscalizationResult.Create(null, null);
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return Abstractions.FiscalizationResult.Create(error.Response, error.Error);
            }
        }

        public IFiscalizationResult PrintGiftCard(GiftCard model)
        {
            try
            {
                // Header 84 with an extra description passed in the al field. The card number and
                // value follow as two form lines, and the value uses the current culture.
                FormInitialize("200", "84", "POTWIERDZENIE WYDANIA KARTY PODARUNKOWEJ");
                FormLine("334", model.CardNumber);
                FormLine("109", model.Value.ToString());
                FormEnd();

                return FiscalizationResult.Create(null, null);
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return FiscalizationResult.Create(error.Response, error.Error);
            }
        }

        public IFiscalizationResult PrintReturnConfirmation(ReturnPrintModel model)
        {
            try
            {
                // A null model throws ArgumentNullException. The catch below handles only the
                // device-error exception, so this one reaches the caller.
                if (model == null)
                {
                    throw new ArgumentNullException(nameof(model));
                }

                // Blank contractor fields become null and are left off the printout, while blank
                // document numbers and a blank reason print as "-".
                var contractorName = string.IsNullOrWhiteSpace(model.ContractorName) ? null : model.ContractorName.Trim();
                var contractorNip = string.IsNullOrWhiteSpace(model.ContractorNip) ? null : model.ContractorNip.Trim();
                var contractorAddress = string.IsNullOrWhiteSpace(model.ContractorAddress) ? null : model.ContractorAddress.Trim();
                var fiscalReceiptNumber = string.IsNullOrWhiteSpace(model.FiscalReceiptNumber) ? "-" : model.FiscalReceiptNumber.Trim();
                var erpDocumentNumber = string.IsNullOrWhiteSpace(model.ErpDocumentNumber) ? "-" : model.ErpDocumentNumber.Trim();
                var returnReason = string.IsNullOrWhiteSpace(model.ReturnReason) ? "-" : model.ReturnReason.Trim();
                // Any method other than Card is printed as cash.
                var returnMethod = model.ReturnMethod == ReturnPrintModel.ReturnPaymentMethod.Card ? "KARTA" : "GOTÓWKA";
                // A null Items list is treated as empty, and null entries count as 0. For example,
                // values 10.5 and 2 sum to 12.5, which prints N2 in pl-PL as 12,50.
                var items = model.Items ?? new List<ReturnPrintModel.ReturnPrintItem>();
                var totalValue = items.Sum(x => x?.Value ?? decimal.Zero);

                bool hasHeaderData = !string.IsNullOrWhiteSpace(contractorName) ||
                                     !string.IsNullOrWhiteSpace(contractorNip) ||
                                     !string.IsNullOrWhiteSpace(contractorAddress);

                // Form 200 with header type 85, the same header the terminal printouts and the
                // terminal daily report use.
                FormInitialize("200", "85");
                FormFormattedLine("&b&cZWROT TOWARU&c&b");
                FormFormattedLine(" ");

                // The contractor block and its trailing blank line appear only when at least one
                // contractor field is set. Each of its lines is centred with &c markers.
                if (hasHeaderData)
                {
                    if (!string.IsNullOrWhiteSpace(contractorName))
                    {
                        FormFormattedLine($"&c{contractorName}&c");
                    }

                    if (!string.IsNullOrWhiteSpace(contractorAddress))
                    {
                        FormFormattedLine($"&c{contractorAddress}&c");
                    }

                    if (!string.IsNullOrWhiteSpace(contractorNip))
                    {
                        FormFormattedLine($"&b&cNIP: {contractorNip}&c&B");
                    }

                    FormFormattedLine(" ");
                }

                // Each row is padded to 39 columns, with the label on the left and the value
                // right-aligned to end at the last column.
                FormFormattedLine(FormatedLine("Nr fiskalny:", "", fiscalReceiptNumber));
                FormFormattedLine(FormatedLine("Nr dokumentu:", "", erpDocumentNumber));
                FormFormattedLine(FormatedLine("Data sprzedaży:", "", string.Format("{0:yyyy-MM-dd}", model.SaleDate)));
                // The return date is the local clock at print time, not a model field.
                FormFormattedLine(FormatedLine("Data zwrotu:", "", string.Format("{0:yyyy-MM-dd}", DateTime.Now)));

                FormFormattedLine(FormatedLine("Powód zwrotu:", "", ""));

                // The reason goes on its own right-aligned row under its label.
                FormFormattedLine(FormatedLine("", "", returnReason));

                FormFormattedLine("---------------------------------------");

                // An empty list prints a single notice instead of item lines.
                if (!items.Any())
                {
                    FormFormattedLine("Brak pozycji do zwrotu");
                }
                else
                {
                    foreach (var item in items)
                    {
                        // Each item takes two lines: its code, then "quantity xprice value"
                        // right-aligned, all N2 in pl-PL. For example, 2 items at 3.5 worth 7
                        // print as "2,00 x3,50 7,00".
                        var code = string.IsNullOrWhiteSpace(item?.Code) ? "-" : item.Code.Trim();
                        var qty = (item?.Quantity ?? decimal.Zero).ToString("N2", new CultureInfo("pl-PL"));
                        var price = (item?.Price ?? decimal.Zero).ToString("N2", new CultureInfo("pl-PL"));
                        var val = (item?.Value ?? decimal.Zero).ToString("N2", new CultureInfo("pl-PL"));

                        FormFormattedLine(code);
                        FormFormattedLine(FormatedLine("", "", $"{qty} x{price} {val}"));
                    }
                }

                FormFormattedLine("---------------------------------------");
                // The total is printed twice: once as the sum, and once against the settlement
                // method.
                FormFormattedLine(FormatedLine("Suma PLN:", "", totalValue.ToString("N2", new CultureInfo("pl-PL"))));

                FormFormattedLine("Rozliczenie zwrotu");
                FormFormattedLine(FormatedLine(returnMethod, "", totalValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));

                FormFormattedLine("---------------------------------------");
                FormFormattedLine("Podpis klienta:");
                FormFormattedLine(" ");
                FormFormattedLine(".......................................");
                FormFormattedLine("Podpis sprzedawcy:");
                FormFormattedLine(" ");
                FormFormattedLine(".......................................");
                // FormEnd is the last step; its failure is also reported through the catch.
                FormEnd();

                return FiscalizationResult.Create(null, null);
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return Abstractions.FiscalizationResult.Create(error.Response, error.Error);
            }
        }

        public IFiscalizationResult PrintTerminalPaymentClient(TerminalPaymentDetails model)
        {
            try
            {
                // The header opens the form. The client copy then adds its own label, the outcome
                // lines, the codes and the shared footer, which ends the form.
                PrintTerminalPaymentHeader(model);

                FormFormattedLine("&cRACHUNEK DLA KLIENTA&c");

                if (model.TransactionResult == Abstractions.Enums.TransactionResult.Success)
                {
                    // On success with PIN, a nine-character BLIK code prints the password-accepted
                    // line; anything else prints the PIN-verified line.
                    if (model.AuthorizationMethod == AuthorizationMethod.PIN)
                    {
                        if (!string.IsNullOrEmpty(model.BlikEnteredCode) && model.BlikEnteredCode.Length == 9)
                        {
                            FormFormattedLine("&b&cHASŁO PRAWIDŁOWE&b&c");
                        }
                        else
                        {
                            FormFormattedLine("&b&cZWERYFIKOWANO KOD PIN&c&b");
                        }
                    }
                    else if (model.AuthorizationMethod == AuthorizationMethod.NoSignature)
                    {
                        FormFormattedLine("&cPODPIS NIEWYMAGANY&c");
                    }
                    else if (model.AuthorizationMethod == AuthorizationMethod.Signature)
                    {
                        // With a signature on a non-Payten terminal, two blank lines and form
                        // lines "194" and "195" are printed instead of a verified note.
                        if (model.TerminalType == TerminalType.Payten)
                        {
                            FormFormattedLine("&cZweryfikowano&c");
                        }
                        else
                        {
                            FormFormattedLine(string.Empty);
                            FormFormattedLine(string.Empty);
                            FormLine("194", null);
                            FormLine("195", null);
                        }
                    }
                }
                else
                {
                    // When the transaction did not succeed, a contact card with signature and an
                    // authorization code prints as voided. Every other case prints ODMOWA.
                    if (model.CardReaderType == Abstractions.Enums.CardReaderType.Contact &&
                        model.AuthorizationMethod == AuthorizationMethod.Signature &&
                        !string.IsNullOrEmpty(model.AuthorizationCode))
                    {
                        // To specyficzna sytuacja, ta podpinamy pod tytuł faktury
                        FormFormattedLine("&cTransakcja unieważniona&c");
                    }
                    else
                    {
                        // To jest domyślne, i obejmuje teżż przypadek transakcji kopmletnie nieudanej, kiedy karta nawet nie supportowana przez terminal
                        FormFormattedLine("&c&bODMOWA&c&b");
                    }
                }

                FormFormattedLine("&b&c &c&b");

                if (!string.IsNullOrEmpty(model.AuthorizationCode))
                {
                    // The authorization code prints with its printing indicator, unless the
                    // transaction failed on a contactless reader.
                    if (model.TransactionResult != Abstractions.Enums.TransactionResult.Failed ||
                        model.CardReaderType != Abstractions.Enums.CardReaderType.Contactless)
                    {
                        FormLine("186", "(" + model.PrintingIndicator + ") " + model.AuthorizationCode);
                    }
                }

                // The BLIK reference block adds the operator for Ingenico sales, or the tender and
                // transaction reference numbers for Payten when they are present.
                if (!string.IsNullOrEmpty(model.BlikReferenceCode))
                {
                    FormFormattedLine("KOD REFERENCYJNY: " + model.BlikReferenceCode);

                    if (model.TerminalType == TerminalType.Ingenico && model.IsRefund == false)
                    {
                        FormFormattedLine("Operator: " + model.OperatorName);
                    }
                    else if (model.TerminalType == TerminalType.Payten)
                    {
                        if (!string.IsNullOrEmpty(model.AuthorizationMessageNumber))
                        {
                            FormFormattedLine("Tender: " + model.AuthorizationMessageNumber);
                        }

                        if (!string.IsNullOrEmpty(model.TransactionReferenceNumber))
                        {
                            FormFormattedLine("Nr ref. transakcji: " + model.TransactionReferenceNumber);
                        }
                    }
                }

                // On a successful sale, a contactless card with a cryptogram prints ARQC.
                // Otherwise a non-contact, non-BLIK card with a positive counter prints TC, so a
                // contactless sale without a cryptogram can still show TC. A failed or refunded
                // transaction prints AAC only for contactless or fallback reads that have a
                // cryptogram.
                if (model.TransactionResult == Abstractions.Enums.TransactionResult.Success && !model.IsRefund)
                {
                    // CardBrandName must be non-null for any reader type other than Contact,
                    // because ToLower is called on it in the branch below.
                    if (model.CardReaderType == Abstractions.Enums.CardReaderType.Contactless &&
                        !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                    {
                        FormFormattedLine("ARQC: " + model.EmvTransactionCryptogram);
                    }
                    else if (model.CardReaderType != Abstractions.Enums.CardReaderType.Contact &&
                        !model.CardBrandName.ToLower().Contains("blik") &&
                        model.EmvCardTransactionCounter > 0)
                    {
                        FormFormattedLine(string.Format("TC: {0}", model.EmvCardTransactionCounter));
                    }
                }
                else if (model.TransactionResult == Abstractions.Enums.TransactionResult.Failed || model.IsRefund)
                {
                    if (model.CardReaderType == Abstractions.Enums.CardReaderType.Contactless ||
                        model.CardReaderType == Abstractions.Enums.CardReaderType.Fallback)
                    {
                        if (!string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                        {
                            FormFormattedLine("AAC: " + model.EmvTransactionCryptogram);
                        }
                    }
                }

                PrintTerminalPaymentFooter(model);

                return FiscalizationResult.Create(null, null);
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return FiscalizationResult.Create(error.Response, error.Error);
            }
        }

        public IFiscalizationResult PrintTerminalPaymentSeller(TerminalPaymentDetails model, bool printSecondPayment = false)
        {
            try
            {
                // Effective rule: on a non-Payten terminal with printSecondPayment set, nothing is
                // printed unless the transaction failed with signature authorization. Payten
                // terminals and first copies always print. For example, a successful PIN sale with
                // printSecondPayment true on another terminal returns an empty success at once.
                if (model.TerminalType != TerminalType.Payten &&
                    printSecondPayment &&
                    (printSecondPayment == false ||
                    model.TransactionResult != Abstractions.Enums.TransactionResult.Failed ||
                    model.AuthorizationMethod != AuthorizationMethod.Signature))
                {
                    return FiscalizationResult.Create(null, null);
                }

                PrintTerminalPaymentHeader(model);

                if (model.TransactionResult == Abstractions.Enums.TransactionResult.Success)
                {
                    if (model.AuthorizationMethod == AuthorizationMethod.PIN)
                    {
                        if (!string.IsNullOrEmpty(model.BlikEnteredCode) && model.BlikEnteredCode.Length == 9)
                        {
                            FormFormattedLine("&b&cHASŁO PRAWIDŁOWE&b&c");
                        }
                        else
                        {
                            FormFormattedLine("&b&cZWERYFIKOWANO KOD PIN&c&b");
                        }
                    }
                    else if (model.AuthorizationMethod == AuthorizationMethod.NoSignature)
                    {
                        // NoSignature on a sale adds the charge-consent line. On a refund, the
                        // credit-consent line is added only when there is no BLIK code.
                        FormFormattedLine("&cPODPIS NIEWYMAGANY&c");
                        if (!model.IsRefund)
                        {
                            FormFormattedLine("&cPROSZĘ OBCIĄŻYĆ MÓJ RACHUNEK&c");
                        }
                        else if (string.IsNullOrEmpty(model.BlikEnteredCode) || string.IsNullOrWhiteSpace(model.BlikEnteredCode))
                        {
                            FormFormattedLine("&cPROSZĘ UZNAĆ MÓJ RACHUNEK&c");
                        }
                    }
                    else if (model.AuthorizationMethod == AuthorizationMethod.Signature)
                    {
                        // A successful signature transaction prints the consent text, two blank
                        // lines and form lines "194" and "195".
                        FormFormattedLine("&c" + (model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek") + "&c");
                        FormFormattedLine(string.Empty);
                        FormFormattedLine(string.Empty);
                        FormLine("194", null);
                        FormLine("195", null);
                    }
                }
                else
                {
                    // Failed signature transactions with an authorization code: the first copy
                    // prints the consent and signature lines. The second copy prints the charge
                    // line for a sale and then marks the transaction as voided.
                    if (model.AuthorizationMethod == AuthorizationMethod.Signature &&
                        !string.IsNullOrEmpty(model.AuthorizationCode))
                    {
                        // Specyficzna sytuacja, ta podpinamy pod tytuł faktury
                        if (!printSecondPayment)
                        {
                            FormFormattedLine("&c" + (model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek") + "&c");
                            FormFormattedLine(string.Empty);
                            FormFormattedLine(string.Empty);
                            FormLine("194", null);
                            FormLine("195", null);
                        }
                        else
                        {
                            if (!model.IsRefund)
                            {
                                FormFormattedLine("&c" + (model.IsRefund ? "Proszę uznać mój rachunek" : "Proszę obciążyć mój rachunek") + "&c");
                            }

                            FormFormattedLine("&cTransakcja unieważniona&c");
                        }
                    }
                    else
                    {
                        // To jest domyślne, i obejmuje teżż przypadek transakcji kopmletnie nieudanej, kiedy karta nawet nie supportowana przez terminal
                        FormFormattedLine("&b&cODMOWA&c&b");
                    }
                }

                FormFormattedLine("&b&c &c&b");

                if (!string.IsNullOrEmpty(model.AuthorizationCode))
                {
                    if (model.TransactionResult != Abstractions.Enums.TransactionResult.Failed ||
                        model.CardReaderType != Abstractions.Enums.CardReaderType.Contactless)
                    {
                        // Unlike the client copy, the authorization code is printed as free text
                        // rather than through form line "186".
                        FormFormattedLine($"KOD AUTORYZACYJNY: ({model.PrintingIndicator}) {model.AuthorizationCode}");
                    }
                }

                if (!string.IsNullOrEmpty(model.BlikReferenceCode))
                {
                    FormFormattedLine("KOD REFRENCYJNY: " + model.BlikReferenceCode);

                    if (model.TerminalType == TerminalType.Ingenico && model.IsRefund == false)
                    {
                        FormFormattedLine("Operator: " + model.OperatorName);
                    }
                    else if (model.TerminalType == TerminalType.Payten)
                    {
                        if (!string.IsNullOrEmpty(model.AuthorizationMessageNumber))
                        {
                            FormFormattedLine("Tender: " + model.AuthorizationMessageNumber);
                        }

                        if (!string.IsNullOrEmpty(model.TransactionReferenceNumber))
                        {
                            FormFormattedLine("Nr ref. transakcji: " + model.TransactionReferenceNumber);
                        }
                    }
                }

                // The same EMV rules as the client copy apply, including the non-null
                // CardBrandName requirement.
                if (model.TransactionResult == Abstractions.Enums.TransactionResult.Success && !model.IsRefund)
                {
                    if (model.CardReaderType == Abstractions.Enums.CardReaderType.Contactless &&
                        !string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                    {
                        FormFormattedLine("ARQC: " + model.EmvTransactionCryptogram);
                    }
                    else if (model.CardReaderType != Abstractions.Enums.CardReaderType.Contact
                        && !model.CardBrandName.ToLower().Contains("blik") &&
                        model.EmvCardTransactionCounter > 0)
                    {
                        FormFormattedLine(string.Format("TC: {0}", model.EmvCardTransactionCounter));
                    }
                }
                else if (model.TransactionResult == Abstractions.Enums.TransactionResult.Failed || model.IsRefund)
                {
                    if (model.CardReaderType == Abstractions.Enums.CardReaderType.Contactless ||
                        model.CardReaderType == Abstractions.Enums.CardReaderType.Fallback)
                    {
                        if (!string.IsNullOrEmpty(model.EmvTransactionCryptogram))
                        {
                            FormFormattedLine("AAC: " + model.EmvTransactionCryptogram);
                        }
                    }
                }

                PrintTerminalPaymentFooter(model);

                return FiscalizationResult.Create(null, null);
            }
            catch (FiscalizationServicePrintReceiptErrorException error)
            {
                return FiscalizationResult.Create(error.Response, error.Error);
            }
        }

        public IFiscalizationResult PrintTerminalReturnClientConfirmation(TerminalReturnPrintModel model)
        {
            // Both terminal return confirmations are not supported by this service and always
            // throw NotSupportedException.
            throw new NotSupportedException();
        }

        public IFiscalizationResult PrintTerminalReturnSellerConfirmation(TerminalReturnPrintModel model)
        {
            throw new NotSupportedException();
        }

        public IFiscalizationResult TerminalDailyReport(TerminalDailyRaportData terminalDailyRaportData)
        {
            try
            {
                FormInitialize("200", "85");
                FormFormattedLine("&c&bZAMKNIĘCIE DNIA&c&b");

                // All ten quantities at zero means there is nothing to settle, and a short notice
                // is printed instead of the table.
                if (terminalDailyRaportData.SalesQuantity == 0
                    && terminalDailyRaportData.SalesVoidsQuantity == 0
                    && terminalDailyRaportData.RefundsQuantity == 0
                    && terminalDailyRaportData.RefundsVoidsQuantity == 0
                    && terminalDailyRaportData.CompletionsQuantity == 0
                    && terminalDailyRaportData.CompletionsVoidsQuantity == 0
                    && terminalDailyRaportData.TotalQuantity == 0
                    && terminalDailyRaportData.PreAuthQuantity == 0
                    && terminalDailyRaportData.IncPreAuthQuantity == 0
                    && terminalDailyRaportData.PreAuthVoidQuantity == 0)
                {
                    FormFormattedLine(" ");
                    FormFormattedLine("&cBrak Transakcji do Rozliczenia&c");
                    FormFormattedLine("&cTerminal Gotowy do Pracy&c");
                    FormFormattedLine(" ");
                    FormFormattedLine("&cSALDA UZGODNIONE&c");
                    FormFormattedLine("&cPROSIMY ZACHOWAĆ WYDRUK&c");
                }
                else
                {
                    // Otherwise the report prints a transaction range, the status and a table.
                    // Each row is the label, the quantity centred and the value with PLN
                    // right-aligned, in 39 columns.
                    FormFormattedLine("&cOD RACH NR: " + terminalDailyRaportData.NumberOfFirstTransaction + " DO RACH NR: " + terminalDailyRaportData.NumberOfLastTransaction + " &c");
                    FormFormattedLine("&c&bWYSYŁKA OK&c&b");
                    FormFormattedLine(" ");
                    FormFormattedLine("&b" + terminalDailyRaportData.SummaryText + "&b");
                    FormFormattedLine(" ");
                    // The column headings line up with the rows: the left is empty, ILOŚĆ starts
                    // at column (39-5)/2 = 17, and KWOTA ends at the last column.
                    FormFormattedLine(FormatedLine("", "ILOŚĆ", "KWOTA"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.SalesText, terminalDailyRaportData.SalesQuantity.ToString(), terminalDailyRaportData.SalesValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.SalesVoidsText, terminalDailyRaportData.SalesVoidsQuantity.ToString(), terminalDailyRaportData.SalesVoidsValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.RefundsText, terminalDailyRaportData.RefundsQuantity.ToString(), terminalDailyRaportData.RefundsValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.RefundsVoidsText, terminalDailyRaportData.RefundsVoidsQuantity.ToString(), terminalDailyRaportData.RefundsVoidsValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.CompletionsText, terminalDailyRaportData.CompletionsQuantity.ToString(), terminalDailyRaportData.CompletionsValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.CompletionsVoidsText, terminalDailyRaportData.CompletionsVoidsQuantity.ToString(), terminalDailyRaportData.CompletionsVoidsValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(" ");
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.TotalText, terminalDailyRaportData.TotalQuantity.ToString(), terminalDailyRaportData.TotalValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(" ");
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.PreAuthText, terminalDailyRaportData.PreAuthQuantity.ToString(), terminalDailyRaportData.PreAuthValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.IncPreAuthText, terminalDailyRaportData.IncPreAuthQuantity.ToString(), terminalDailyRaportData.IncPreAuthValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(FormatedLine(terminalDailyRaportData.PreAuthVoidText, terminalDailyRaportData.PreAuthVoidQuantity.ToString(), terminalDailyRaportData.PreAuthVoidValue.ToString("N2", new CultureInfo("pl-PL")) + " PLN"));
                    FormFormattedLine(" ");
                    FormFormattedLine("&c&bWYSYŁKA OK&c&b");
                    FormFormattedLine(" ");
                    FormFormattedLine("&cSALDA UZGODNIONE&c");
                    FormFormattedLine("&cPROSIMY ZACHOWAĆ WYDRUK&c");
                }

                FormEnd();

                return Abstractions.FiscalizationResult.Create(null, null);
            }
            catch (Exception)
            {
            }

            // Reached only after an exception is caught above. It returns the same empty result as
            // the success path.
            return FiscalizationResult.Create(null, null);
        }
        #endregion Receipt API

        #region Private

        private void PrintTerminalPaymentHeader(TerminalPaymentDetails model)
        {
            // Both expiry parts are null when CardExpiryDate is null.
            var cardExpirationMonth = model.CardExpiryDate?.Month.ToString("00");
            var cardExpirationYear = model.CardExpiryDate?.Year.ToString("0000").Substring(2);

            // Every terminal printout starts form 200 with header 85 here. The caller must end the
            // form, which PrintTerminalPaymentFooter does.
            FormInitialize("200", "85");
            FormLine("680", model.TerminalId);

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.PTID))
            {
                FormFormattedLine($"PTID: {model.PTID}");
            }

            if (!string.IsNullOrEmpty(model.Mid))
            {
                FormLine("681", model.Mid);
            }

            // Without a BLIK code, the masked card number and the expiry month and year go into
            // form line "178". With a BLIK code, only the masked number is printed, and only when
            // it is not blank.
            if (string.IsNullOrEmpty(model.BlikEnteredCode))
            {
                FormLine("178", model.MaskedCardNumber.AddLFByte() + cardExpirationMonth.AddLFByte() + cardExpirationYear);
            }
            else if (!string.IsNullOrWhiteSpace(model.MaskedCardNumber))
            {
                FormFormattedLine(model.MaskedCardNumber ?? "");
            }

            if (model.CardReaderType == Abstractions.Enums.CardReaderType.Contactless ||
                model.CardReaderType == Abstractions.Enums.CardReaderType.Fallback)
            {
                // The application ID is printed for contactless and fallback reads only.
                FormLine("684", model.EmvApplicationId);
            }

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.PanSeq))
            {
                FormFormattedLine($"PAN seq: {model.PanSeq}");
            }

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.PreferredName))
            {
                FormFormattedLine($"Pref. nazwa: {model.PreferredName}");
            }

            // The card brand is followed either by the reader type in parentheses, printed as the
            // character whose code is the enum value, or by the BLIK code when one was entered.
            FormFormattedLine(model.CardBrandName + " " + ((string.IsNullOrEmpty(model.BlikEnteredCode) ? ("(" + (char)model.CardReaderType + ")") : model.BlikEnteredCode)));

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.CardReaderTypeString))
            {
                FormFormattedLine("Tryb wprowadzania: " + model.CardReaderTypeString);
            }

            FormFormattedLine("&b&c &c&b");
            FormFormattedLine("&b&c" + (model.IsRefund ? "ZWROT" : "SPRZEDAŻ") + "&c&b");

            if (model.TerminalType == TerminalType.Payten && !string.IsNullOrEmpty(model.CurrencyRateString))
            {
                FormFormattedLine(FormatedLine("&Kurs:", "", model.CurrencyRateString + "&b", 24));
            }

            // The amount uses a 24-column row: ValuePLN divided by 100, formatted N2 in pl-PL,
            // followed by the transaction currency. The &b markers are part of the text and count
            // towards the width.
            FormFormattedLine(FormatedLine("&bKwota:", "", (model.ValuePLN / 100).ToString("N2", new CultureInfo("pl-PL")) + " " + model.TransactionCurrency + "&b", 24));
            FormFormattedLine("&b&c &c&b");
        }

        private void PrintTerminalPaymentFooter(TerminalPaymentDetails model)
        {
            FormFormattedLine("&b&c &c&b");
            // The date uses the current culture's short date form. FormEnd here closes the form
            // that the header opened, so header and footer must be used as a pair.
            FormLine("576", model.TransactionDate.Date.ToShortDateString().AddLFByte() + model.TransactionTime.ToString());
            FormFormattedLine("&cDZIĘKUJEMY ZA UŻYCIE KARTY&c");
            FormFormattedLine("&cPROSIMY ZACHOWAĆ RACHUNEK&c");
            FormEnd();
        }

        #region Private Get

        /// <summary>
        /// Zwraca numer PTU dla odpowiedniej stawki.
        /// </summary>
        /// <param name="vatRate">Stawka, dla której szukany jest PTU.</param>
        /// <returns>Wartość PTU lub null, jeżeli PTU nie znaleziono.</returns>
        public PTU? GetPTU(VatRate vatRate)
        {
            // The first call fetches the rate table from the device and caches it. Later calls use
            // the cache, even if the device table has changed since.
            if (vatRates == null)
            {
                vatRates = GetVatRatesList().Result;
            }
            // Null is returned both when the table could not be read and when no PTU carries this
            // rate.
            if (vatRates == null || !vatRates.ContainsValue(vatRate))
            {
                return null;
            }
            // If several PTUs carry the same rate, the first pair in the dictionary's enumeration
            // wins.
            return vatRates.FirstOrDefault(x => x.Value == vatRate).Key;
        }

        private IFiscalizationResult<CountersStatus> GetCountersStatus()
        {
            CountersStatus returnValue = null;
            FiscalizationError error = null;
            // Sends the same scnt command as GetLastReciptNumber but reads two other patterns.
            // Both must match; otherwise the result is null, with the error taken from the reply.
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"scnt")).AddTab().ToArray();

            string respose = Send(CRC16CCITT.PrepareMessage(frame));
            var lastReceiptNumberMatch = Consts.LastReceiptNumberPattern.Match(respose);
            var identificationNumberMatch = Consts.IdentificationNumber.Match(respose);

            if (lastReceiptNumberMatch.Success && identificationNumberMatch.Success)
            {
                // The receipt number and the identification number each drop a three-character
                // prefix; the identification number is kept as text.
                returnValue = new CountersStatus { LastReceiptNumber = Convert.ToInt32(lastReceiptNumberMatch.Value.Substring(3)), IdentificationNumber = identificationNumberMatch.Value.Substring(3) };
            }
            else
            {
                error = Error(respose);
            }

            return FiscalizationResult<CountersStatus>.Create(respose, returnValue, error);
        }

        #endregion Private Get

        #region Private Set

        private string TransactionInitialize(TransactionType type)
        {
            // Field bm is '1' only for SuspenedTransaction.
            byte[] frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trinit")).AddTab(), CRC16CCITT.GetBytes(@"bm")).AddByte(type == TransactionType.SuspenedTransaction ? (byte)'1' : (byte)'0').AddTab().ToArray();

            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private string TransactionLine(ReceiptLine model)
        {
            List<byte> frame;

            // Mandatory fields: na is the product name, vt is the line's VatRate as an integer,
            // and pr is the gross price through GetPrintValue. Optional fields are appended after
            // them.
            frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trline")).AddTab(), CRC16CCITT.GetBytes(@"na")), CRC16CCITT.GetBytes(model.ProductName)).AddTab(), CRC16CCITT.GetBytes(@"vt")).AddBytes(CRC16CCITT.GetBytes(((int)model.VatRate).ToString())).AddTab(), CRC16CCITT.GetBytes(@"pr")).AddBytes(CRC16CCITT.GetBytes(model.PriceGross.GetPrintValue())).AddTab();

            if (model.Storno.HasValue)
            {
                // Field st is '1' for CancelEntireBill and '0' for any other storno type. A
                // missing Storno sends no st field.
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"st")).AddByte(model.Storno.GetValueOrDefault() == StornoType.CancelEntireBill ? (byte)'1' : (byte)'0').AddTab();
            }

            // Quantity is sent only when positive, and with invariant culture, so 1.5 goes as
            // "1.5", never "1,5". Zero or a negative quantity omits il.
            if (model.ProductQuantity > 0)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"il")).AddBytes(CRC16CCITT.GetBytes(model.ProductQuantity.ToString(CultureInfo.InvariantCulture))).AddTab();
            }

            if (!string.IsNullOrEmpty(model.ProductDescription))
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"op")).AddBytes(CRC16CCITT.GetBytes(model.ProductDescription)).AddTab();
            }

            if (!string.IsNullOrEmpty(model.UnitOfMeasure))
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"jm")).AddBytes(CRC16CCITT.GetBytes(model.UnitOfMeasure)).AddTab();
            }

            if (model.DiscountMarkup != null)
            {
                // Line discount: rd is '1' for a markup and '0' for a discount. A percent is sent
                // as rp and takes priority; otherwise ValueAmount is sent as rw. ValueAmount must
                // then be set, because reading Value of an empty nullable throws
                // InvalidOperationException.
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"rd")).AddByte(model.DiscountMarkup.Type == DiscountType.Markup ? (byte)'1' : (byte)'0').AddTab();

                if (!string.IsNullOrEmpty(model.DiscountMarkup.Name))
                {
                    frame = frame.AddBytes(CRC16CCITT.GetBytes(@"rn")).AddBytes(CRC16CCITT.GetBytes(model.DiscountMarkup.Name)).AddTab();
                }

                if (model.DiscountMarkup.PercentAmount.HasValue)
                {
                    var val = model.DiscountMarkup.PercentAmount.Value.GetPrintValue();
                    frame = frame.AddBytes(CRC16CCITT.GetBytes(@"rp")).AddBytes(CRC16CCITT.GetBytes(val)).AddTab();
                }
                else
                {
                    var val = model.DiscountMarkup.ValueAmount.Value.GetPrintValue();
                    frame = frame.AddBytes(CRC16CCITT.GetBytes(@"rw")).AddBytes(CRC16CCITT.GetBytes(val)).AddTab();
                }
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string ReturnablePackagesLines(ReturnablePackageLine item)
        {
            var price = item.Price.GetPrintValue();
            var quantity = item.Quantity.ToString(CultureInfo.InvariantCulture);
            var value = item.Value.GetPrintValue();
            // trpack sends the price, the quantity with invariant culture, the value, and the
            // package name as de, in that order.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes("trpack")).AddTab(), CRC16CCITT.GetBytes("pr")).AddBytes(CRC16CCITT.GetBytes(price)).AddTab(), CRC16CCITT.GetBytes("il")).AddBytes(CRC16CCITT.GetBytes(quantity)).AddTab(), CRC16CCITT.GetBytes("wa")).AddBytes(CRC16CCITT.GetBytes(value)).AddTab(), CRC16CCITT.GetBytes("de")).AddBytes(CRC16CCITT.GetBytes(item.PackageName)).AddTab();

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string TransactionPayment(ReceiptPaymentMethod model, bool isRest = false)
        {
            // Field ty is the payment method's integer value and wa is the amount. Field na names
            // the method, and re '1' marks the change line that PrintReceipt adds.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trpayment")).AddTab(), CRC16CCITT.GetBytes(@"ty")).AddBytes(CRC16CCITT.GetBytes(((int)model.PaymentMethod).ToString())).AddTab(), CRC16CCITT.GetBytes(@"wa")).AddBytes(CRC16CCITT.GetBytes(model.PaymentValue.GetPrintValue())).AddTab();

            if (!string.IsNullOrEmpty(model.PaymentMethodName))
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"na")).AddBytes(CRC16CCITT.GetBytes(model.PaymentMethodName)).AddTab();
            }

            if (isRest)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"re")).AddByte((byte)'1').AddTab();
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string BillDiscount(ReceiptDiscountMarkup model)
        {
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trdiscntbill")).AddTab(), CRC16CCITT.GetBytes(@"rd")).AddByte(model.Type == DiscountType.Markup ? (byte)'1' : (byte)'0').AddTab();

            // Unlike the line discount, an empty name is still sent here; only null omits na. The
            // percent-over-value rule is the same as for line discounts.
            if (model.Name != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"na")).AddBytes(CRC16CCITT.GetBytes(model.Name)).AddTab();
            }

            if (model.PercentAmount.HasValue)
            {
                var val = model.PercentAmount.Value.GetPrintValue();
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"rp")).AddBytes(CRC16CCITT.GetBytes(val)).AddTab();
            }
            else
            {
                var val = model.ValueAmount.Value.GetPrintValue();
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"rw")).AddBytes(CRC16CCITT.GetBytes(val)).AddTab();
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string AddNipToBill(IIdentifier identifier)
        {
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trnipset")).AddTab(), CRC16CCITT.GetBytes(@"ni")).AddBytes(CRC16CCITT.GetBytes(identifier.Value)).AddTab();

            // For a PESEL, a ds description labels the number. Other identifiers send the ni field
            // alone.
            if (identifier is PeselIdentifier)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"ds")).AddBytes(CRC16CCITT.GetBytes(@"PESEL NABYWCY:")).AddTab();
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string TransactionEnd(decimal valueToPay, decimal? returnPackageValue = null, decimal? customerDeposit = null, decimal? rest = null, bool printAdditionalLines = false)
        {
            // Optional parts: op is sent when a package value is given, fp and re together when a
            // deposit is given, and fe '0' when printAdditionalLines is set. PrintInvoice passes
            // only the total.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trend")).AddTab(), CRC16CCITT.GetBytes(@"to")).AddBytes(CRC16CCITT.GetBytes(valueToPay.GetPrintValue())).AddTab();

            if (returnPackageValue.HasValue)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"op")).AddBytes(CRC16CCITT.GetBytes(returnPackageValue.GetPrintValue())).AddTab();
            }

            if (customerDeposit.HasValue)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"fp")).AddBytes(CRC16CCITT.GetBytes(customerDeposit.GetPrintValue())).AddTab().AddBytes(CRC16CCITT.GetBytes(@"re")).AddBytes(CRC16CCITT.GetBytes(rest.GetPrintValue())).AddTab();
            }

            if (printAdditionalLines)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"fe")).AddByte((byte)'0').AddTab();
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string AddReceiptFooterLine(string content)
        {
            // A footer line with the fixed id 25 and the given text. PrintReceipt follows it with
            // FinishReceiptFooter.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trftrln")).AddTab(), CRC16CCITT.GetBytes(@"id")).AddBytes(CRC16CCITT.GetBytes("25")).AddTab(), CRC16CCITT.GetBytes(@"na")).AddBytes(CRC16CCITT.GetBytes(content)).AddTab().ToArray();
            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private string FinishReceiptFooter()
        {
            byte[] frame = Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trftrend")).AddTab().ToArray();
            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private string InvoiceInitialize(Invoice model)
        {
            // Field cc is the total number of printouts, AdditionalCopies plus one, so 0 extra
            // copies sends 1. Field co is always '1'.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trfvinit")).AddTab(), CRC16CCITT.GetBytes(@"cc")).AddBytes(CRC16CCITT.GetBytes((model.AdditionalCopies + 1).ToString())).AddTab(), CRC16CCITT.GetBytes(@"co")).AddByte((byte)'1').AddTab().ToArray();
            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private string AddInvoiceContractorData(InvoiceContractor model)
        {
            // PESEL identifiers are prefixed with "P:"; others send their value unchanged.
            // Identifier must not be null.
            string id = model.Identifier is PeselIdentifier ? ("P:" + model.Identifier.Value) : model.Identifier.Value;

            // Fields sc and at carry the fixed values 0 and 64. The address is added only when it
            // is not null.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trfvbuyer")).AddTab(), CRC16CCITT.GetBytes(@"na")).AddBytes(CRC16CCITT.GetBytes(model.ContractorName)).AddTab(), CRC16CCITT.GetBytes(@"ni")).AddBytes(CRC16CCITT.GetBytes(id)).AddTab(), CRC16CCITT.GetBytes(@"sc")).AddBytes(CRC16CCITT.GetBytes((0).ToString())).AddTab(), CRC16CCITT.GetBytes(@"at")).AddBytes(CRC16CCITT.GetBytes((64).ToString())).AddTab();

            if (model.Address != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"ad")).AddBytes(CRC16CCITT.GetBytes(model.Address)).AddTab();
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string AddInvoiceNumber(string number)
        {
            // Sends the number with the fixed values sc 0 and at 16.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trfvnumber")).AddTab(), CRC16CCITT.GetBytes(@"nb")).AddBytes(CRC16CCITT.GetBytes(number)).AddTab(), CRC16CCITT.GetBytes(@"sc")).AddBytes(CRC16CCITT.GetBytes((0).ToString())).AddTab(), CRC16CCITT.GetBytes(@"at")).AddBytes(CRC16CCITT.GetBytes((16).ToString())).AddTab().ToArray();

            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private string AddInvoiceNonFiscalData(string content)
        {
            // Each call prints one free-text line with sc 2.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"trfvfreedata")).AddTab(), CRC16CCITT.GetBytes(@"tx")).AddBytes(CRC16CCITT.GetBytes(content)).AddTab(), CRC16CCITT.GetBytes(@"sc")).AddBytes(CRC16CCITT.GetBytes((2).ToString())).AddTab().ToArray();

            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private void FormInitialize(string formType, string headerType, string aditionalDescription = null)
        {
            // formstart carries the form number and the header type, plus al text when given. On
            // error it throws without trying formend, unlike the line commands.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"formstart")).AddTab(), CRC16CCITT.GetBytes(@"fn")).AddBytes(CRC16CCITT.GetBytes(formType)).AddTab(), CRC16CCITT.GetBytes(@"fh")).AddBytes(CRC16CCITT.GetBytes(headerType)).AddTab();

            if (aditionalDescription != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"al")).AddBytes(CRC16CCITT.GetBytes(aditionalDescription)).AddTab();
            }

            var bytes = frame.ToArray();
            SendFormCommand(bytes, endFormOnError: false);
        }

        private void FormLine(string lineNumber, string lineData = null)
        {
            // The form number here is always "200", whatever formType was given to FormInitialize;
            // every caller also passes "200" there.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"formline")).AddTab(), CRC16CCITT.GetBytes(@"fn")).AddBytes(CRC16CCITT.GetBytes("200")).AddTab(), CRC16CCITT.GetBytes(@"fl")).AddBytes(CRC16CCITT.GetBytes(lineNumber)).AddTab();

            if (lineData != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"s1")).AddBytes(CRC16CCITT.GetBytes(lineData)).AddTab();
            }

            var bytes = frame.ToArray();
            SendFormCommand(bytes);
        }

        private void FormFormattedLine(string lineData)
        {
            // Free text with markers such as &b and &c is sent as s1. Null sends the command
            // without text, while an empty string sends an empty s1.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"formformattedline")).AddTab(), CRC16CCITT.GetBytes(@"fn")).AddBytes(CRC16CCITT.GetBytes("200")).AddTab();

            if (lineData != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"s1")).AddBytes(CRC16CCITT.GetBytes(lineData)).AddTab();
            }

            var bytes = frame.ToArray();
            SendFormCommand(bytes);
        }

        private void SendFormCommand(byte[] bytes, bool endFormOnError = true)
        {
            // Checks each form reply. On error it first tries formend when asked, ignoring any
            // failure of that attempt, and then throws the original error for the caller's catch
            // to report.
            string respose = Send(CRC16CCITT.PrepareMessage(bytes));
            var error = Error(respose);
            if (error != null)
            {
                if (endFormOnError)
                {
                    // FormEnd itself sends with endFormOnError false, so a failing formend cannot
                    // call FormEnd again.
                    try { FormEnd(); } catch (Exception) { }
                }
                throw new FiscalizationServicePrintReceiptErrorException(error, respose);
            }
        }

        /// <summary>
        /// Lays out three texts in a row of spaces width characters wide. Left starts at column 0
        /// and is cut before the centre start; centre starts at (width - length)/2; right ends at
        /// the last column and overwrites anything under it. With width 39, a 9-character right
        /// text starts at 30. A right text longer than width gives a negative start, and the write
        /// throws IndexOutOfRangeException. All three arguments must be non-null.
        /// </summary>
        private static string FormatedLine(string left, string center, string right, int width = 39)
        {
            // Integer division rounds down, so a 5-character centre text in 39 columns starts at
            // 17.
            int centerPosition = (width - center.Length) / 2;
            int rightPosition = width - right.Length;

            char[] line = new string(' ', width).ToCharArray();

            for (int i = 0; i < left.Length && i < centerPosition; i++)
            {
                line[i] = left[i];
            }

            for (int i = 0; i < center.Length && centerPosition + i < width; i++)
            {
                line[centerPosition + i] = center[i];
            }

            for (int i = 0; i < right.Length && rightPosition + i < width; i++)
            {
                line[rightPosition + i] = right[i];
            }

            return new string(line);
        }

        private void FormEnd()
        {
            // formend for form 200 closes the form that the Form* calls opened.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"formend")).AddTab(), CRC16CCITT.GetBytes(@"fn")).AddBytes(CRC16CCITT.GetBytes("200")).AddTab().ToArray();
            SendFormCommand(frame, endFormOnError: false);
        }

        private string ConfigureFooter(FooterConfig model)
        {
            // Mandatory fields: bb is the barcode printing mode as an integer, lb is '1' or '0'
            // for the information-line flag, and fe is the footer end as an integer. The remaining
            // fields are added only when set.
            var frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"ftrcfg")).AddTab(), CRC16CCITT.GetBytes(@"bb")).AddBytes(CRC16CCITT.GetBytes(((int)model.Barcode2dPrinting).ToString())).AddTab(), CRC16CCITT.GetBytes(@"lb")).AddByte(model.InformationLineRange ? (byte)'1' : (byte)'0').AddTab(), CRC16CCITT.GetBytes(@"fe")).AddBytes(CRC16CCITT.GetBytes(((int)model.FooterEnd).ToString())).AddTab();

            if (model.CashierName != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"cc")).AddBytes(CRC16CCITT.GetBytes(model.CashierName)).AddTab();
            }

            if (model.CashRegisterNumber != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"cn")).AddBytes(CRC16CCITT.GetBytes(model.CashRegisterNumber)).AddTab();
            }

            if (model.CashierNameAndNumberRange.HasValue)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"ca")).AddByte(model.CashierNameAndNumberRange.Value ? (byte)'1' : (byte)'0').AddTab();
            }

            if (!string.IsNullOrEmpty(model.SystemNumber))
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"sn")).AddBytes(CRC16CCITT.GetBytes(model.SystemNumber)).AddTab();
            }

            if (!string.IsNullOrEmpty(model.BarcodeData))
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"bc")).AddBytes(CRC16CCITT.GetBytes(model.BarcodeData)).AddTab();
            }

            if (model.InformationLine != null)
            {
                frame = frame.AddBytes(CRC16CCITT.GetBytes(@"ln")).AddBytes(CRC16CCITT.GetBytes(model.InformationLine)).AddTab();
            }

            var bytes = frame.ToArray();
            return Send(CRC16CCITT.PrepareMessage(bytes));
        }

        private string PrepareQrCode(QrCode model)
        {
            // Sends qrcode with point size px, error correction level el, hx '1' for hex data, and
            // tx with the data itself. Numeric values use the model properties' ToString.
            byte[] frame = Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(Extensions.Extensions.AddBytes(new List<byte>() { }, CRC16CCITT.GetBytes(@"qrcode")).AddTab(), CRC16CCITT.GetBytes(@"px")).AddBytes(CRC16CCITT.GetBytes(model.SingleBarcodePointLength.ToString())).AddTab(), CRC16CCITT.GetBytes(@"el")).AddBytes(CRC16CCITT.GetBytes(model.ErrorCorrelationLevel.ToString())).AddTab(), CRC16CCITT.GetBytes(@"hx")).AddByte(model.Hex ? (byte)'1' : (byte)'0').AddTab(), CRC16CCITT.GetBytes(@"tx")).AddBytes(CRC16CCITT.GetBytes(model.QrcodeData)).AddTab().ToArray();

            return Send(CRC16CCITT.PrepareMessage(frame));
        }

        private FiscalizationError Error(string response, string ownErrorMessage = null)
        {
            FiscalizationError error = null;
            // Checks the frame-level error pattern first, and the command error pattern only if
            // that does not match. Null means the reply matches neither, which callers treat as
            // success; ownErrorMessage is passed on as the step label.
            var errorFram = Consts.ErrorFramePattern.Match(response);

            if (errorFram.Success)
            {
                // The frame error code drops a five-character prefix and the command code drops
                // two. The parsed number is cast to PosnetOnlineErrors without checking that it
                // names a member.
                error = FiscalizationError.Create((PosnetOnlineErrors)Convert.ToInt32(errorFram.Value.Substring(5)), ownErrorMessage);
            }
            else
            {
                var errorCommand = Consts.ErrorCommandPattern.Match(response);
                if (errorCommand.Success)
                {
                    error = FiscalizationError.Create((PosnetOnlineErrors)Convert.ToInt32(errorCommand.Value.Substring(2)), ownErrorMessage);
                }
            }

            return error;
        }

        #endregion Private Set

        #endregion Private
        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            // The transport is disposed only on the disposing path, and only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    comunication?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
