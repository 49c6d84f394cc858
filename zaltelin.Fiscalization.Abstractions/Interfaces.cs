/*
 * Contracts between fiscal printer drivers and their callers. Each IFiscalizationService operation
 * returns an IFiscalizationResult carrying the raw response and an optional error. The result is
 * typed when the call yields data such as VAT rates, status or counters. ICommunicationService is
 * a byte channel that sends data and returns the reply as a string.
 */
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.Abstractions.Enums;

namespace zaltelin.Fiscalization.Abstractions.Interfaces
{
    /// <summary>Wynik operacji na drukarce fiskalnej.</summary>
    public interface IFiscalizationResult
    {
        bool Succeded { get; }
        IFiscalizationError Error { get; }
        string Response { get; }
    }

    /// <summary>
    /// Covariant in T, so a result of a derived type can be used where a result of its base type is
    /// expected.
    /// </summary>
    public interface IFiscalizationResult<out T> : IFiscalizationResult
    {
        T Result { get; }
    }

    public interface IFiscalizationError
    {
        int Number { get; }
        string Code { get; }
        string Description { get; }
    }

    /// <summary>Kanał komunikacji z drukarką (np. TCP).</summary>
    public interface ICommunicationService : IDisposable
    {
        bool IsConnected { get; }
        /// <summary>
        /// Returns the reply as a string in the same call, with no asynchronous form.
        /// </summary>
        string SendData(byte[] data);
    }

    /// <summary>Identyfikator nabywcy (NIP lub PESEL).</summary>
    public interface IIdentifier
    {
        string Value { get; }
    }

    /// <summary>Sterownik drukarki fiskalnej.</summary>
    public interface IFiscalizationService : IDisposable
    {
        bool IsConnected { get; }
        IFiscalizationResult<Dictionary<PTU, VatRate>> GetVatRatesList();
        /// <summary>
        /// MechanismStatus is nullable inside the result, so a successful call may still carry no
        /// status.
        /// </summary>
        IFiscalizationResult<MechanismStatus?> GetMechanismStatus();
        IFiscalizationResult<DeviceMainStatus> GetMainStatus();
        IFiscalizationResult DailyReport(DateTime date);
        IFiscalizationResult MonthlyReport(YearMonth date, bool isNotFiscal = false);
        IFiscalizationResult CancelTransaction();
        IFiscalizationResult OpenDrawer();
        IFiscalizationResult<CountersStatus> PrintReceipt(Receipt model);
        /// <summary>
        /// printKsefInfo defaults to true when the caller omits it.
        /// </summary>
        IFiscalizationResult<CountersStatus> PrintInvoice(Invoice model, bool printKsefInfo = true);
        IFiscalizationResult PrintPayment(Payment model);
        IFiscalizationResult PrintCardConfirmation(CardConfirmation model);
        IFiscalizationResult PrintGiftCard(GiftCard model);
        IFiscalizationResult PrintReturnConfirmation(ReturnPrintModel model);
        IFiscalizationResult PrintTerminalPaymentClient(TerminalPaymentDetails model);
        IFiscalizationResult PrintTerminalPaymentSeller(TerminalPaymentDetails model, bool printSecondPayment = false);
        IFiscalizationResult PrintTerminalReturnClientConfirmation(TerminalReturnPrintModel model);
        IFiscalizationResult PrintTerminalReturnSellerConfirmation(TerminalReturnPrintModel model);
        IFiscalizationResult TerminalDailyReport(TerminalDailyRaportData terminalDailyRaportData);
    }
}
