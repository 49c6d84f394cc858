/*
 * Holds the result of a daily reconciliation behind IDailyReport. It carries the terminal's
 * response, the per-transaction totals, the reconciliation type and the reconciliation ID, all as
 * public fields.
 */
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Adyen.Enums;
using zaltelin.Payments.Adyen.Models.DailyReportModels;

namespace zaltelin.Payments.Adyen.Models;

public class AdyenDailyReport : IDailyReport
{
    public TerminalDataResponse Response;
    public List<PaymentTransactionTotal> TransactionTotals;
    public AdyenReconciliationType ReconciliationType;
    public string POIReconciliationID;
}
