/*
 * Holds the full payment outcome behind ITerminalData: the terminal response, sale and POI data,
 * the payment result, and lists of loyalty results, receipts and customer orders. Nothing here
 * initializes the lists, so each stays null until assigned.
 */
using System.Collections.Generic;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Adyen.Models.TerminalDataModels;

namespace zaltelin.Payments.Adyen.Models;

public class AdyenTerminalData : ITerminalData
{
    public TerminalDataResponse Response { get; set; }
    public TerminalSaleData SaleData { get; set; }
    public TerminalPOIData POIData { get; set; }
    public AdyenPaymentResult PaymentResult { get; set; }
    public List<PaymentLoyaltyResult> LoyaltyResults { get; set; }
    public List<PaymentReceipt> PaymentReceipts { get; set; }
    public List<PaymentCustomerOrder> CustomerOrders { get; set; }
}
