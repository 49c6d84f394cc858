/*
 * Adyen reconciliation totals for one group of transactions. They are held as public fields with
 * no initializers, so lists and strings start null.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.DailyReportModels;

/// <summary>
/// Sumy transakcji z raportu uzgodnienia (ReconciliationResponse.TransactionTotals)
/// </summary>
public class PaymentTransactionTotal
{
    public AdyenPaymentInstrumentType PaymentInstrumentType;
    public string AcquirerID;
    public AdyenErrorConditionType? ErrorCondition;
    /// <summary>
    /// A nullable flag kept beside the nullable ErrorCondition. Nothing here links the two.
    /// </summary>
    public bool? ErrorConditionSpecified;
    public string HostReconciliationID;
    public string CardBrand;
    public string POIID;
    public string SaleID;
    public string OperatorID;
    public string ShiftNumber;
    public string TotalsGroupID;
    public string PaymentCurrency;
    public AdyenLoyaltyUnitType? LoyaltyUnit;
    public string LoyaltyCurrency;
    public List<TerminalPaymentTotal> PaymentTotals;
    public List<TerminalLoyalityTotal> LoyaltyTotals;
}

public class TerminalPaymentTotal
{
    public AdyenTransactionType TransactionType;
    public int TransactionCount;
    public decimal TransactionAmount;
}

/// <summary>
/// Has the same transaction type, count and amount fields as TerminalPaymentTotal and is the
/// element type of LoyaltyTotals.
/// </summary>
public class TerminalLoyalityTotal : TerminalPaymentTotal { }
