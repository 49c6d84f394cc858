/*
 * Declares the fiscal printer contract the rest of the application talks to. It exposes connection
 * state through the OnConnectionStateChanged event together with IsConnected and CurrentProtocol.
 * It prints receipts and invoices, whose results carry CountersStatus, as well as non-fiscal
 * confirmations, reports and gift cards. It also reads device status and opens the drawer.
 * Document lines and payments come in as IFiscalReceiptPosition and IFiscalReceiptPayment values,
 * and every operation reports its outcome as an IFiscalizationResult.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.Abstractions.Models;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Application.Interfaces;
/// <summary>
/// The delegate carries no arguments, so handlers must read IsConnected or CurrentProtocol
/// themselves once the event fires.
/// </summary>
public delegate void StateChanged();


public interface IFiscalPrinterService
{
    public event StateChanged OnConnectionStateChanged;
    Task<bool> CheckIsConfigured();
    /// <summary>
    /// Nullable, so callers must handle the case where no protocol value is available.
    /// </summary>
    Protocol? CurrentProtocol { get; }
    bool IsConnected { get; }
    /// <summary>
    /// Returnable packaging is passed as its own list, separate from the sold positions.
    /// </summary>
    Task<IFiscalizationResult<CountersStatus>> PrintReceipt(
        List<IFiscalReceiptPosition> positions,
        List<IFiscalReceiptPayment> payments,
        string NIP,
        string PESEL,
        List<IFiscalReceiptPosition> returnablePackagingPositions
    );
    /// <summary>
    /// nonfiscalData defaults to null, so callers that print no extra text can omit it.
    /// </summary>
    Task<IFiscalizationResult<CountersStatus>> PrintInvoice(
        int additionalCopies,
        InvoiceContractor Contractor,
        string invoiceNumber,
        List<IFiscalReceiptPosition> positions,
        string paymentForm,
        List<IFiscalReceiptPosition> returnablePackagingPositions,
        List<string>? nonfiscalData = null
    );
    Task<IFiscalizationResult> PrintPayment(Payment model);
    Task<IFiscalizationResult> PrintCardConfirmation(
        CardConfirmation model
    );
    Task<IFiscalizationResult<DeviceMainStatus>> GetMainStatus();
    /// <summary>
    /// The status inside the result is nullable, so a result can come back without any mechanism
    /// status.
    /// </summary>
    Task<IFiscalizationResult<MechanismStatus?>> GetMechanismStatus();
    Task<IFiscalizationResult> PrintMonthlyReport();
    Task<IFiscalizationResult> PrintDailyReport();
    Task<IFiscalizationResult> PrintTerminalDailyReport(TerminalDailyRaportData terminalDailyRaportData);
    Task<IFiscalizationResult> OpenDrawer();
    Task<IFiscalizationResult> PrintGiftCard(GiftCard giftCard);
    Task<IFiscalizationResult> PrintTerminalPaymentClient(TerminalPaymentDetails model);
    Task<IFiscalizationResult> PrintTerminalPaymentSeller(TerminalPaymentDetails model, bool printSecondPayment);
    Task<IFiscalizationResult> PrintReturnConfirmation(ReturnPrintModel model);
    Task<IFiscalizationResult> PrintTerminalReturnClientConfirmation(TerminalReturnPrintModel model);
    Task<IFiscalizationResult> PrintTerminalReturnSellerConfirmation(TerminalReturnPrintModel model);
    void Disconnect();
}

public interface IFiscalReceiptPayment
{
    AppEnums.PaymentType PaymentType { get; }
    decimal PaymentValue { get; }
}
public interface IFiscalReceiptPosition
{
    /// <summary>
    /// Each position carries the VAT rate both as a code and as a numeric value.
    /// </summary>
    string VatRateCode { get; set; }
    decimal VatRateValue { get; set; }
    string ProductName { get; set; }
    decimal Price { get; set; }
    decimal DiscountValueGross { get; set; }
    decimal Quantity { get; set; }
    string FiscalName { get; set; }
}
